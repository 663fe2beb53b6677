/*
 * Holds the server connection settings with their built-in defaults, and the request and reply
 * bodies for client login, token creation, identity lookup and device registration.
 */
using System.IO.Pipes;
using System.Net.Http;
using Newtonsoft.Json;

namespace DorleVan
{
    // ─────────────────────────────────────────────────────────────────────
    //  Server options and client login wire DTOs
    // ─────────────────────────────────────────────────────────────────────
    public static class DorleVanServerDefaults
    {
        /// <summary>
        /// No server address is built in: until server-settings.json names one, the client is
        /// unconfigured and refuses protected actions. Official builds use their own fixed origin.
        /// </summary>
        public const string FallbackBaseUrl = "";
    }

    public class DorleVanServerOptions
    {
        /// <summary>
        /// Starts from the empty fallback, so a new options object names no server until BaseUrl is
        /// set.
        /// </summary>
        public string BaseUrl { get; set; } = DorleVanServerDefaults.FallbackBaseUrl;
        /// <summary>
        /// A new instance starts with 15 here and 120 for the heartbeat interval, both in seconds
        /// as the names state.
        /// </summary>
        public int RequestTimeoutSeconds { get; set; } = 15;
        public int HeartbeatIntervalSeconds { get; set; } = 120;
    }
    public class ClientLoginRequest
    {
        public string Email { get; set; } = string.Empty;
        public string Password { get; set; } = string.Empty;
        public string TokenName { get; set; } = string.Empty;
    }

    public class CreateClientTokenResponse
    {
        public bool Success { get; set; }
        public string Message { get; set; } = string.Empty;
        public string Token { get; set; } = string.Empty;
        public string LastFour { get; set; } = string.Empty;
        public string FullName { get; set; } = string.Empty;
    }

    public class ClientIdentityResponse
    {
        public string FullName { get; set; } = string.Empty;
        public string Email { get; set; } = string.Empty;
    }

    public class RegisterDeviceRequest
    {
        public string FriendlyName { get; set; }
        public string Platform { get; set; }
        public string AppVersion { get; set; }
        /// <summary>
        /// Defaults to empty rather than null, so a request built without a fingerprint still
        /// carries the field as an empty string.
        /// </summary>
        public string MachineFingerprintHash { get; set; } = string.Empty;
    }
}
