/*
 * Defines the request and reply for checking a bridge grant token with the server, tying the check
 * to a session id, a package hash, a feature key and the server nonce.
 */
namespace DorleVan
{
    // =============================================================
    //  Bridge grant validation wire DTOs
    // =============================================================
    public class ValidateBridgeGrantRequest
    {
        public int CoreSessionId { get; set; }

        public string GrantToken { get; set; } = string.Empty;

        public string PackageHashSha256 { get; set; } = string.Empty;

        public string FeatureKey { get; set; } = string.Empty;

        public string ServerNonce { get; set; } = string.Empty;
    }

    public class ValidateBridgeGrantResponse
    {
        public bool Allowed { get; set; }
        /// <summary>
        /// Uses the same reason-code enum as the protected-session replies.
        /// </summary>
        public ProtectedActionReasonCode ReasonCode { get; set; }
        public string Message { get; set; } = string.Empty;
    }
}
