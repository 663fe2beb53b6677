/*
 * Holds the outcome of one registration attempt: the call result and, where known, the server
 * DeviceId and the hash sent; a missing reason reads as Unknown.
 */
using DorleVan.Builder.Services.Authy;
using DorleVan.Builder.Models.ServerAuth;

namespace DorleVan.Builder.Services.ServerAuth
{
    public sealed class DeviceRegistrationResult
    {
        public required ClientCallResult CallResult { get; init; }

        public System.Nullable<int> DeviceId { get; init; }

        public string? MachineFingerprintHash { get; init; }

        public bool Allowed => CallResult.Allowed;

        public ProtectedActionReasonCode ReasonCode =>
            CallResult.ReasonCode ?? ProtectedActionReasonCode.Unknown;
    }
}
