using System;

namespace DorleVan;

/// <summary>How one call to the DorleVan server ended on the wire.</summary>
public sealed class ServerCallOutcome
{
    public CallKind Kind { get; set; }
    /// <summary>Null when no reply came.</summary>
    public int? HttpStatus { get; set; }
    public bool TransportFailed { get; set; }
    public bool TimedOut { get; set; }
    public bool SecureConnectionFailed { get; set; }
    public bool MalformedBody { get; set; }
    /// <summary>The reason code of an error reply's envelope, e.g. INVALID_CREDENTIALS.</summary>
    public string ErrorReasonCode { get; set; }

    public bool Succeeded => HttpStatus >= 200 && HttpStatus < 300 && !MalformedBody;
}

/// <summary>What a failed call means for the user: the message to show and the kind of failure.</summary>
public sealed class FailureDescriptor
{
    public MessageKey MessageKey { get; private set; }
    public FailureKind Kind { get; private set; }

    private static FailureDescriptor Of(MessageKey key, FailureKind kind = FailureKind.None) =>
        new FailureDescriptor { MessageKey = key, Kind = kind };

    /// <summary>
    /// Transport problems are judged first (no status to read), then an unreadable body, then the
    /// reply's reason code and status. A refused client version also raises the update notice.
    /// </summary>
    public static FailureDescriptor FromResult(ServerCallOutcome r)
    {
        if (r == null) return Of(MessageKey.ClientFault, FailureKind.ClientFault);
        if (r.TransportFailed)
        {
            if (r.TimedOut) return Of(MessageKey.ServerTimeout, FailureKind.Timeout);
            return r.SecureConnectionFailed
                ? Of(MessageKey.SecureConnectionFailed, FailureKind.SecureConnection)
                : Of(MessageKey.NetworkUnavailable, FailureKind.Network);
        }
        if (r.MalformedBody) return Of(MessageKey.ResponseUnreadable, FailureKind.ResponseUnreadable);

        string reason = (r.ErrorReasonCode ?? string.Empty).ToUpperInvariant();
        if (reason == "CLIENT_VERSION_UNSUPPORTED" || r.HttpStatus == 426)
        {
            UpdateChecker.Report(UpdateNoticeKind.UpdateRequired);
            return Of(MessageKey.ClientVersionUnsupported);
        }
        switch (reason)
        {
            case "USER_SUSPENDED": return Of(MessageKey.UserSuspended);
            case "DEVICE_BLOCKED": return Of(MessageKey.DeviceBlocked);
            case "DEVICE_REMOVED": return Of(MessageKey.DeviceRemoved);
            case "TOO_MANY_ATTEMPTS": return Of(MessageKey.TooManyAttempts);
        }

        switch (r.HttpStatus)
        {
            case 400:
            case 422:
                return Of(MessageKey.RequestInvalid);
            case 401:
                return Of(r.Kind == CallKind.Login ? MessageKey.InvalidCredentials : MessageKey.SignInExpired);
            case 409:
                return Of(MessageKey.SessionBusy);
            case 429:
                return Of(MessageKey.TooManyAttempts);
            case 502:
            case 503:
            case 504:
                return Of(MessageKey.ServerUnavailable);
        }
        return r.HttpStatus >= 500 ? Of(MessageKey.ServerError) : Of(MessageKey.Generic);
    }
}

/// <summary>The text the windows show for a message key.</summary>
public static class FailurePresenter
{
    public static string Describe(MessageKey key)
    {
        switch (key)
        {
            case MessageKey.None: return string.Empty;
            case MessageKey.InvalidCredentials: return "The email or PIN is not correct.";
            case MessageKey.SignInRequired: return "Sign in to DorleVan to continue.";
            case MessageKey.SignInExpired: return "Your sign-in has expired. Sign in again.";
            case MessageKey.DeviceNotRegistered: return "This computer is not registered with your account.";
            case MessageKey.DeviceBlocked: return "This computer is blocked for your account.";
            case MessageKey.DeviceRemoved: return "This computer was removed from your account.";
            case MessageKey.DeviceLimitReached: return "Your account has reached its number of computers.";
            case MessageKey.FeatureNotInPlan: return "Your plan does not include this feature.";
            case MessageKey.LicenseExpired: return "Your licence has expired.";
            case MessageKey.NoActiveLicense: return "Your account has no active licence.";
            case MessageKey.UserSuspended: return "Your account is suspended. Contact support.";
            case MessageKey.SessionExpired: return "The session has expired.";
            case MessageKey.MaxActiveSessions: return "Your account has reached its number of open sessions.";
            case MessageKey.QuotaExhausted: return "Your account has used up its quota.";
            case MessageKey.ServerUnavailable: return "The DorleVan server is not available. Try again later.";
            case MessageKey.ServerError: return "The DorleVan server ran into an error. Try again later.";
            case MessageKey.SessionBusy: return "Another operation is still running for this account.";
            case MessageKey.RequestInvalid: return "The server refused the request as invalid.";
            case MessageKey.TooManyAttempts: return "Too many attempts. Wait a moment and try again.";
            case MessageKey.ClientVersionUnsupported: return "This version of DorleVan is no longer supported. Install the current version.";
            case MessageKey.ServerTimeout: return "The DorleVan server did not answer in time.";
            case MessageKey.NetworkUnavailable: return "The DorleVan server could not be reached. Check the connection.";
            case MessageKey.SecureConnectionFailed: return "A secure connection to the DorleVan server could not be made.";
            case MessageKey.ClientFault: return "DorleVan ran into an error. Try again.";
            case MessageKey.ResponseUnreadable: return "The server's answer could not be read.";
            case MessageKey.DeviceIdentityUnavailable: return "This computer's identity could not be read.";
            default: return "Something went wrong. Try again.";
        }
    }
}

/// <summary>Writes a failure the user was told about to the add-in's log.</summary>
public static class DiagnosticsCoordinator
{
    public static void ReportFailure(string message, FailureKind kind, string detail, Exception exception)
    {
        DorleVanLog.Write($"{message} [{kind}]" + (string.IsNullOrEmpty(detail) ? string.Empty : " " + detail)
            + (exception == null ? string.Empty : Environment.NewLine + exception));
    }
}
