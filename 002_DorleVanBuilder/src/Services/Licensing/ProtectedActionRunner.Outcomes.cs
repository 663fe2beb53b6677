using System;
using DorleVan.Builder.Services.Authy;

namespace DorleVan.Builder.Services.Licensing
{
    /// <summary>
    /// The reserve and finalize answers the ETABS session reconcile also reads; no window here.
    /// </summary>
    public static partial class ProtectedActionRunner
    {
        /// <summary>True when the answer proves no reservation can exist for the attempt:
        /// HTTP 400, 401, 403 or 426, or a 409 other than CHARGE_OUTCOME_UNCERTAIN.</summary>
        internal static bool NoHoldPossible(ClientCallResult result)
        {
            // Without an HTTP status the request may have reached the server, so a hold is never
            // ruled out and the intent is kept.
            if (result.TransportFailed || result.HttpStatus is not { } status) return false;
            if (status is 400 or 401 or 403 or 426) return true;
            // The reason code is matched case-sensitively. Any other spelling counts as a plain
            // 409, and the intent is cleared.
            return status == 409 &&
                   !string.Equals(result.ErrorReasonCode,
                       "CHARGE_OUTCOME_UNCERTAIN", StringComparison.Ordinal);
        }

        /// <summary>What a finalize answer decides about the reserved press.</summary>
        internal enum FinalizeDecision
        {
            /// <summary>A consumed, successful state came back — the charge stands confirmed.</summary>
            Confirmed,
            /// <summary>NOT_RESERVED / RECOVERY_EXPIRED: a terminal answer.</summary>
            Terminal,
            /// <summary>No usable terminal answer — the intent is kept.</summary>
            Keep
        }

        /// <summary>The finalize body-to-decision mapping in one place.</summary>
        internal static FinalizeDecision ClassifyFinalizeBody(FinalizeUsageSessionResponse body) =>
            body.Status switch
            {
                UsageSessionFinalizeStatus.Consumed or UsageSessionFinalizeStatus.AlreadyConsumed
                    => body.Success ? FinalizeDecision.Confirmed : FinalizeDecision.Keep,
                UsageSessionFinalizeStatus.NotReserved or UsageSessionFinalizeStatus.RecoveryExpired
                    => FinalizeDecision.Terminal,
                _ => FinalizeDecision.Keep
            };
    }
}
