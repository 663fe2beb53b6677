using DorleVan.Builder.Models.Licensing;
using DorleVan.Builder.Models.ServerAuth;

namespace DorleVan.Builder.Services.Authy;

/// <summary>How one call ended on the wire: the kind of call, the HTTP status when the
/// server replied, transport failure or timeout, a malformed body, and the reason
/// codes the reply carried.</summary>
public sealed class ClientCallResult
{
	/// <summary>
	/// Unauthenticated selects the login rules in the classifier; every other kind uses the
	/// protected-call rules.
	/// </summary>
	public CallKind Kind { get; init; }
	public int? HttpStatus { get; init; }
	public bool TransportFailed { get; init; }
	public bool TimedOut { get; init; }
	public bool MalformedBody { get; init; }
	public bool Allowed { get; init; }
	public ProtectedActionReasonCode? ReasonCode { get; init; }
	public string ErrorReasonCode { get; init; }

	/// <summary>
	/// HttpStatus stays null; the classifier returns before it ever reads the status.
	/// </summary>
	public static ClientCallResult Transport(CallKind kind, bool timedOut = false) =>
		new() { Kind = kind, TransportFailed = true, TimedOut = timedOut };

	public static ClientCallResult Http(CallKind kind, int statusCode, bool allowed = false,
		ProtectedActionReasonCode? reasonCode = null, bool envelopeExceededCap = false, string errorReasonCode = null) =>
		new()
		{
			Kind = kind,
			HttpStatus = statusCode,
			Allowed = allowed,
			ReasonCode = reasonCode,
			MalformedBody = envelopeExceededCap,
			ErrorReasonCode = errorReasonCode
		};
}

/// <summary>What an outcome means for the *app* (authentication, an entitlement, the
/// version gate, …), as opposed to how the transport failed or returned — that part
/// is the <see cref="ClientCallResult"/>. Exactly one of these per result: the
/// network line is never generated from these messages and these messages are
/// never used to decide retry, refresh, re-upload or HTTP-cache behaviour.</summary>
public sealed class ProtectedOutcome
{
	public OutcomeCategory Category { get; init; }
	public OutcomeCode Code { get; init; }

	/// <summary>Whether this outcome clears the local authentication state. Only
	/// <see cref="ProtectedOutcomeClassifier"/> sets this, and only for a protected
	/// `unauthenticated`; every other outcome — denied, user_suspended, a charge-outcome
	/// reply, malformed output, an unrecognized status — leaves it false.</summary>
	public bool ClearsAuthentication { get; init; }

	public MessageKey MessageKey { get; init; }

	/// <summary><see cref="OutcomeCategory.Allowed"/> — the one outcome that marks a
	/// license or proof as valid and may update the shared allow cache.</summary>
	public bool IsAllowed => Category == OutcomeCategory.Allowed;

	public static ProtectedOutcome Of(OutcomeCategory category, OutcomeCode code, bool clearsAuth, MessageKey messageKey) =>
		new() { Category = category, Code = code, ClearsAuthentication = clearsAuth, MessageKey = messageKey };
}

/// <summary>Decides what an outcome means, from the transport result, the HTTP status,
/// the error reason code and the structured `reason_code`.
///
/// Pure input → output, no I/O, no UI: safe to unit-test without DPAPI, timers or a
/// live network.</summary>
public static class ProtectedOutcomeClassifier
{
	public static ProtectedOutcome Classify(ClientCallResult r)
	{
		// Transport failure is checked first, so a timed-out call is never judged by its missing
		// status.
		if (r.TransportFailed)
			return ProtectedOutcome.Of(OutcomeCategory.Infrastructure,
				r.TimedOut ? OutcomeCode.RequestAbortedOrTimedOut : OutcomeCode.TransportUnavailable,
				false, MessageKey.ServerUnavailable);

		return r.Kind == CallKind.Unauthenticated ? ClassifyLogin(r) : ClassifyAuthenticated(r);
	}

	private static ProtectedOutcome ClassifyLogin(ClientCallResult r)
	{
		// A missing status becomes 0, which matches no rule until the final fallback.
		var status = r.HttpStatus ?? 0;
		if (status == 401) return ProtectedOutcome.Of(OutcomeCategory.Authentication, OutcomeCode.InvalidCredentials, false, MessageKey.InvalidCredentials);
		if (status == 429) return ProtectedOutcome.Of(OutcomeCategory.Authentication, OutcomeCode.InvalidCredentials, false, MessageKey.TooManyAttempts);
		// A 403 on sign-in carries the suspended message but is classed as infrastructure and
		// clears nothing.
		if (status == 403) return ProtectedOutcome.Of(OutcomeCategory.Infrastructure, OutcomeCode.UnexpectedServerError, false, MessageKey.UserSuspended);
		if (status == 400) return ProtectedOutcome.Of(OutcomeCategory.Infrastructure, OutcomeCode.UnexpectedServerError, false, MessageKey.RequestInvalid);
		// Checked after the specific statuses: a malformed 401, 429, 403 or 400 keeps its status
		// meaning, while a malformed 2xx is never success.
		if (r.MalformedBody) return ProtectedOutcome.Of(OutcomeCategory.Infrastructure, OutcomeCode.MalformedResponse, false, MessageKey.ServerError);
		if (status >= 500) return ProtectedOutcome.Of(OutcomeCategory.Infrastructure, OutcomeCode.UnexpectedServerError, false, MessageKey.ServerError);
		if (status is >= 200 and < 300) return ProtectedOutcome.Of(OutcomeCategory.Allowed, OutcomeCode.Success, false, MessageKey.None);
		return ProtectedOutcome.Of(OutcomeCategory.Infrastructure, OutcomeCode.UnexpectedServerError, false, MessageKey.ServerError);
	}

	private static ProtectedOutcome ClassifyAuthenticated(ClientCallResult r)
	{
		var status = r.HttpStatus ?? 0;
		// 401 comes first, so it clears authentication even when the body also says
		// CHARGE_OUTCOME_UNCERTAIN. It is the only rule that sets clearsAuth.
		if (status == 401) return ProtectedOutcome.Of(OutcomeCategory.Authentication, OutcomeCode.AuthenticationRequired, true, MessageKey.SignInExpired);
		// `CHARGE_OUTCOME_UNCERTAIN` on any non-success status is reported on its own.
		if (status is < 200 or >= 300 && string.Equals(r.ErrorReasonCode, "CHARGE_OUTCOME_UNCERTAIN", StringComparison.Ordinal))
			return ProtectedOutcome.Of(OutcomeCategory.Infrastructure, OutcomeCode.ChargeOutcomeUncertain, false, MessageKey.ChargeOutcomeUncertain);
		// A 426 without this exact code falls through and is reported as a server error.
		if (status == 426 && string.Equals(r.ErrorReasonCode, "CLIENT_VERSION_UNSUPPORTED", StringComparison.Ordinal))
			return ProtectedOutcome.Of(OutcomeCategory.Infrastructure, OutcomeCode.ClientVersionUnsupported, false, MessageKey.ClientVersionUnsupported);
		if (status == 403) return ProtectedOutcome.Of(OutcomeCategory.Infrastructure, OutcomeCode.UnexpectedServerError, false, MessageKey.UserSuspended);
		if (status == 409) return ProtectedOutcome.Of(OutcomeCategory.Infrastructure, OutcomeCode.UnexpectedServerError, false, MessageKey.SessionBusy);
		if (status == 400) return ProtectedOutcome.Of(OutcomeCategory.Infrastructure, OutcomeCode.UnexpectedServerError, false, MessageKey.RequestInvalid);
		// Same order as on sign-in: the status rules above take precedence over a malformed body.
		if (r.MalformedBody) return ProtectedOutcome.Of(OutcomeCategory.Infrastructure, OutcomeCode.MalformedResponse, false, MessageKey.ServerError);
		if (status >= 500) return ProtectedOutcome.Of(OutcomeCategory.Infrastructure, OutcomeCode.UnexpectedServerError, false, MessageKey.ServerError);
		// From here on the status is 2xx; Allowed is read only for a successful reply.
		if (status is < 200 or >= 300) return ProtectedOutcome.Of(OutcomeCategory.Infrastructure, OutcomeCode.UnexpectedServerError, false, MessageKey.ServerError);

		if (r.Allowed) return ProtectedOutcome.Of(OutcomeCategory.Allowed, OutcomeCode.Success, false, MessageKey.None);
		// A 2xx that is not allowed and has no reason code maps to Unknown, which gives the
		// generic message.
		return ClassifyReason(r.ReasonCode ?? ProtectedActionReasonCode.Unknown);
	}

	/// <summary>Maps one structured `reason_code` to its category, contract code and
	/// user-facing message. Any code not listed yields
	/// <c>UnexpectedServerError</c>.</summary>
	public static ProtectedOutcome ClassifyReason(ProtectedActionReasonCode code) => code switch
	{
		// Device — have the device register first.
		ProtectedActionReasonCode.DeviceNotFound => Dev(OutcomeCode.DeviceDenied, MessageKey.DeviceNotRegistered),
		ProtectedActionReasonCode.DeviceBlocked => Dev(OutcomeCode.DeviceDenied, MessageKey.DeviceBlocked),
		ProtectedActionReasonCode.DeviceRemoved => Dev(OutcomeCode.DeviceDenied, MessageKey.DeviceRemoved),
		ProtectedActionReasonCode.MaxDevicesReached => Dev(OutcomeCode.DeviceLimitReached, MessageKey.DeviceLimitReached),

		// Entitlement — licence and plan.
		ProtectedActionReasonCode.LicenseNotFound => Ent(OutcomeCode.NoActiveLicense, MessageKey.NoActiveLicense),
		ProtectedActionReasonCode.LicenseNotActive
			or ProtectedActionReasonCode.LicenseNotYetStarted
			or ProtectedActionReasonCode.LicenseExpired => Ent(OutcomeCode.LicenseExpired, MessageKey.LicenseExpired),
		ProtectedActionReasonCode.UserSuspended => Ent(OutcomeCode.UserSuspended, MessageKey.UserSuspended),
		ProtectedActionReasonCode.FeatureUnknown
			or ProtectedActionReasonCode.FeatureInactive
			or ProtectedActionReasonCode.FeatureNotIncludedInPlan
			or ProtectedActionReasonCode.FeatureMismatch => Ent(OutcomeCode.FeatureNotInPlan, MessageKey.FeatureNotInPlan),
		ProtectedActionReasonCode.QuotaExhausted => Ent(OutcomeCode.QuotaExhausted, MessageKey.QuotaExhausted),

		// Session — token, ownership, nonce state.
		ProtectedActionReasonCode.SessionNotFound
			or ProtectedActionReasonCode.SessionNotOwnedByCaller
			or ProtectedActionReasonCode.SessionNotActive
			or ProtectedActionReasonCode.SessionStale
			or ProtectedActionReasonCode.SessionLifetimeExceeded => Ses(OutcomeCode.SessionExpired, MessageKey.SessionExpired),
		ProtectedActionReasonCode.MaxActiveSessionsReached => Ses(OutcomeCode.SessionLimitReached, MessageKey.MaxActiveSessions),
		ProtectedActionReasonCode.ServerNonceMismatch => Ses(OutcomeCode.InvalidNonce, MessageKey.SessionExpired),

		// Unknown or unexpected — keep internals out of the user message.
		_ => ProtectedOutcome.Of(OutcomeCategory.Infrastructure, OutcomeCode.UnexpectedServerError, false, MessageKey.Generic)
	};

	/// <summary>
	/// None of these helpers sets clearsAuth; only a 401 on a protected call clears authentication.
	/// </summary>
	private static ProtectedOutcome Dev(OutcomeCode code, MessageKey key) =>
		ProtectedOutcome.Of(OutcomeCategory.Device, code, false, key);
	private static ProtectedOutcome Ent(OutcomeCode code, MessageKey key) =>
		ProtectedOutcome.Of(OutcomeCategory.Entitlement, code, false, key);
	private static ProtectedOutcome Ses(OutcomeCode code, MessageKey key) =>
		ProtectedOutcome.Of(OutcomeCategory.Session, code, false, key);
}

/// <summary>The one value every protected checkpoint and network branch receives:
/// the body on success, the transport result, and the parsed error body when the
/// server replied.</summary>
public sealed class ServerCall<T> where T : class
{
	/// <summary>
	/// Required, so every call, including one never sent, carries a result for the classifier.
	/// </summary>
	public required ClientCallResult Result { get; init; }
	public T Body { get; init; }
	public ClientApiErrorEnvelope Error { get; init; }
}
