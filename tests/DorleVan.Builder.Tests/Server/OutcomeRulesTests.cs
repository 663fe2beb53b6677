/*
 * Table-driven checks of the client's outcome rules: each row builds a ClientCallResult by hand,
 * either a transport failure or an HTTP reply with its allowed flag, reason code, malformed flag
 * and error code, and asserts what ProtectedOutcomeClassifier makes of it. Two smaller tables
 * check ProtectedActionRunner's helpers: which reserve replies without a body rule out a held
 * reservation, and which finalize bodies confirm, keep or end a stored receipt. No server is
 * involved.
 */
using DorleVan.Builder.Services.Authy;
using DorleVan.Builder.Services.Licensing;
using Xunit;

namespace DorleVan.Builder.Tests.Server;

public sealed class OutcomeRulesTests
{
    /// <summary>Status 0 stands for no reply (a transport failure).</summary>
    [Theory]
    [InlineData(CallKind.AuthenticatedCall, 0, true, false, false, null, null, OutcomeCategory.Infrastructure, OutcomeCode.RequestAbortedOrTimedOut, false, MessageKey.ServerUnavailable)]
    [InlineData(CallKind.AuthenticatedCall, 0, false, false, false, null, null, OutcomeCategory.Infrastructure, OutcomeCode.TransportUnavailable, false, MessageKey.ServerUnavailable)]
    [InlineData(CallKind.Login, 401, false, false, false, null, null, OutcomeCategory.Authentication, OutcomeCode.InvalidCredentials, false, MessageKey.InvalidCredentials)]
    [InlineData(CallKind.Login, 429, false, false, false, null, null, OutcomeCategory.Authentication, OutcomeCode.InvalidCredentials, false, MessageKey.TooManyAttempts)]
    [InlineData(CallKind.Login, 403, false, false, false, null, null, OutcomeCategory.Infrastructure, OutcomeCode.UnexpectedServerError, false, MessageKey.UserSuspended)]
    [InlineData(CallKind.Login, 200, false, true, false, null, null, OutcomeCategory.Infrastructure, OutcomeCode.MalformedResponse, false, MessageKey.ServerError)]
    [InlineData(CallKind.AuthenticatedCall, 401, false, false, false, null, "CHARGE_OUTCOME_UNCERTAIN", OutcomeCategory.Authentication, OutcomeCode.AuthenticationRequired, true, MessageKey.SignInExpired)]
    [InlineData(CallKind.AuthenticatedCall, 409, false, false, false, null, "CHARGE_OUTCOME_UNCERTAIN", OutcomeCategory.Infrastructure, OutcomeCode.ChargeOutcomeUncertain, false, MessageKey.ChargeOutcomeUncertain)]
    [InlineData(CallKind.AuthenticatedCall, 409, false, false, false, null, null, OutcomeCategory.Infrastructure, OutcomeCode.UnexpectedServerError, false, MessageKey.SessionBusy)]
    [InlineData(CallKind.AuthenticatedCall, 426, false, false, false, null, "CLIENT_VERSION_UNSUPPORTED", OutcomeCategory.Infrastructure, OutcomeCode.ClientVersionUnsupported, false, MessageKey.ClientVersionUnsupported)]
    [InlineData(CallKind.AuthenticatedCall, 426, false, false, false, null, null, OutcomeCategory.Infrastructure, OutcomeCode.UnexpectedServerError, false, MessageKey.ServerError)]
    [InlineData(CallKind.AuthenticatedCall, 200, false, true, true, null, null, OutcomeCategory.Infrastructure, OutcomeCode.MalformedResponse, false, MessageKey.ServerError)]
    [InlineData(CallKind.AuthenticatedCall, 200, false, false, true, null, null, OutcomeCategory.Allowed, OutcomeCode.Success, false, MessageKey.None)]
    [InlineData(CallKind.AuthenticatedCall, 200, false, false, false, ProtectedActionReasonCode.MaxDevicesReached, null, OutcomeCategory.Device, OutcomeCode.DeviceLimitReached, false, MessageKey.DeviceLimitReached)]
    [InlineData(CallKind.AuthenticatedCall, 200, false, false, false, ProtectedActionReasonCode.LicenseNotYetStarted, null, OutcomeCategory.Entitlement, OutcomeCode.LicenseExpired, false, MessageKey.LicenseExpired)]
    [InlineData(CallKind.AuthenticatedCall, 200, false, false, false, ProtectedActionReasonCode.ServerNonceMismatch, null, OutcomeCategory.Session, OutcomeCode.InvalidNonce, false, MessageKey.SessionExpired)]
    [InlineData(CallKind.AuthenticatedCall, 200, false, false, false, null, null, OutcomeCategory.Infrastructure, OutcomeCode.UnexpectedServerError, false, MessageKey.Generic)]
    public void A_call_result_is_classified_by_transport_status_error_code_and_reason(
        CallKind kind, int status, bool timedOut, bool malformed, bool allowed, ProtectedActionReasonCode? reason,
        string? errorCode, OutcomeCategory category, OutcomeCode code, bool clearsAuthentication, MessageKey key)
    {
        // Status 0 goes to Transport with the timeout flag, which alone splits
        // RequestAbortedOrTimedOut from TransportUnavailable; both show ServerUnavailable.
        var result = status == 0
            ? ClientCallResult.Transport(kind, timedOut)
            : ClientCallResult.Http(kind, status, allowed, reason, malformed, errorCode);

        // The table shows the same status read differently by call kind and error code: 401 clears
        // authentication only on an authenticated call, not on Login; 409 and 426 give their own
        // codes only with the matching error code, else UnexpectedServerError; a malformed 200 is
        // MalformedResponse even when allowed; LicenseNotYetStarted maps to LicenseExpired; a
        // refusal with no reason gets the Generic message.
        var outcome = ProtectedOutcomeClassifier.Classify(result);

        // Comparing one tuple shows all four fields of a failing row at once.
        Assert.Equal((category, code, clearsAuthentication, key),
            (outcome.Category, outcome.Code, outcome.ClearsAuthentication, outcome.MessageKey));
    }

    /// <summary>Only an answer that proves no reservation exists lets a kept intent go.</summary>
    [Theory]
    [InlineData(0, null, false)]
    [InlineData(500, null, false)]
    [InlineData(400, null, true)]
    [InlineData(426, null, true)]
    [InlineData(409, null, true)]
    [InlineData(409, "CHARGE_OUTCOME_UNCERTAIN", false)]
    public void A_reserve_answer_without_a_body_rules_out_a_hold_only_when_definite(int status, string? errorCode, bool noHold)
    {
        // Only the status and error code vary; every other Http argument keeps its default.
        var result = status == 0
            ? ClientCallResult.Transport(CallKind.AuthenticatedCall)
            : ClientCallResult.Http(CallKind.AuthenticatedCall, status, errorReasonCode: errorCode);

        // No reply and 500 leave a hold possible, so the intent stays; 400, 426 and a plain 409
        // rule it out, but 409 with CHARGE_OUTCOME_UNCERTAIN does not.
        Assert.Equal(noHold, ProtectedActionRunner.NoHoldPossible(result));
    }

    /// <summary>
    /// Success alone never confirms: Error with Success true is kept, and only Consumed with
    /// Success true is Confirmed; the decision is compared by its enum name.
    /// </summary>
    [Theory]
    [InlineData(UsageSessionFinalizeStatus.Consumed, true, "Confirmed")]
    [InlineData(UsageSessionFinalizeStatus.AlreadyConsumed, false, "Keep")]
    [InlineData(UsageSessionFinalizeStatus.RecoveryExpired, false, "Terminal")]
    [InlineData(UsageSessionFinalizeStatus.Error, true, "Keep")]
    public void A_finalize_answer_confirms_only_a_successful_consumed_state(UsageSessionFinalizeStatus status, bool success, string decision)
        => Assert.Equal(decision, ProtectedActionRunner.ClassifyFinalizeBody(
            new FinalizeUsageSessionResponse { Status = status, Success = success }).ToString());
}
