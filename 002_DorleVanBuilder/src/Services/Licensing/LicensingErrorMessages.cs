/*
 * Turns the license server's MessageKey values into text to show the user. The public constants
 * can be read directly, and the For switch picks one of them for each key it names. Two keys,
 * ChargeOutcomeUncertain and ClientVersionUnsupported, get inline text that no constant holds. Any
 * key the switch does not name falls through to the private Generic text, so For always returns a
 * non-empty string.
 */
using DorleVan.Builder.Services.Authy;

namespace DorleVan.Builder.Services.Licensing;

/// <summary>
/// Licensing error messages.
///
/// Every server-side <see cref="MessageKey"/> maps to one of these constants
/// via <see cref="For"/>; keys without a dedicated message fall back to a
/// generic one.
/// </summary>
public static class LicensingErrorMessages
{
    /// <summary>
    /// For returns this for MessageKey.SignInRequired. The constant's name and the key's name
    /// differ, so search by the key when tracing where this text comes from.
    /// </summary>
    public const string NotLoggedIn                    = "Please sign in to use this feature.";
    public const string LicenseExpired                 = "Your license has expired. Please renew to continue.";
    /// <summary>
    /// For returns this for MessageKey.FeatureNotInPlan. It is a different case from
    /// NoActiveLicense, which covers a user with no active license at all.
    /// </summary>
    public const string FeatureNotIncludedInPlan       = "This feature is not included in your plan. Upgrade to unlock it.";
    /// <summary>
    /// For returns this for MessageKey.DeviceLimitReached.
    /// </summary>
    public const string MaxDevicesReached              = "You have reached your device limit for this plan. Remove a device or upgrade.";
    public const string MaxActiveSessionsReached       = "You have reached the maximum number of active sessions. Close another session and try again.";
    /// <summary>
    /// For returns this only for MessageKey.SessionExpired. A sign-in that has expired gets
    /// SignedOutSessionInvalid instead.
    /// </summary>
    public const string SessionExpired                 = "Your session has expired. Please try again.";
    public const string ServerUnavailable              = "Cannot reach the DorleVan license server. Protected features are unavailable until connection is restored.";
    /// <summary>
    /// For returns this for MessageKey.SignInExpired, not for SessionExpired. Swapping the two
    /// would tell a signed-out user to simply try again.
    /// </summary>
    public const string SignedOutSessionInvalid        = "You've been signed out. This can happen after a server update. Please sign in again.";
    public const string QuotaExhausted                 = "You have used all sessions for this feature this month. Upgrade or wait until the next billing period.";
    public const string ServerError                    = "The DorleVan license server hit an unexpected error. Please try again.";
    /// <summary>
    /// For returns this for MessageKey.SessionBusy.
    /// </summary>
    public const string SessionBusy                    = "This project is already being processed. Please wait a moment and try again.";
    public const string RequestInvalid                 = "That request couldn't be processed. Please check your details and try again.";
    public const string TooManyAttempts                = "Too many sign-in attempts. Please wait a few minutes and try again.";
    /// <summary>
    /// This is private, so outside code can only get it by passing For a key the switch does not
    /// name, as the discard arm does. Adding a new MessageKey without adding a switch arm shows
    /// this text without any build error.
    /// </summary>
    private const string Generic                        = "This action is currently unavailable. Please try again.";
    /// <summary>
    /// For maps MessageKey.InvalidCredentials here. The wording does not say whether the email or
    /// the password was wrong.
    /// </summary>
    public const string InvalidCredentials              = "Email or password is incorrect.";
    public const string DeviceNotRegistered            = "This device isn't registered. Please restart the app.";
    public const string DeviceBlocked                   = "This device has been blocked. Contact support.";
    public const string DeviceRemoved                   = "This device was removed. Please try again.";
    public const string UserSuspended                   = "Your account is suspended. Contact support.";
    /// <summary>
    /// For returns this for MessageKey.NoActiveLicense.
    /// </summary>
    public const string NoActiveLicense                 = "You don't have an active license for this feature. Please contact support or upgrade.";
    /// <summary>
    /// For never returns this, or the two Bridge constants below. Callers must reference these
    /// three directly.
    /// </summary>
    public const string BridgeNotSignedIn               = "Builder must be signed in before sending a secure package to DorleVan Core.";
    public const string BridgeUnavailable               = "Unable to prepare a secure package for DorleVan Core. Please sign in and try again.";
    /// <summary>
    /// The wording overlaps with ServerUnavailable, but only ServerUnavailable is returned for
    /// MessageKey.ServerUnavailable.
    /// </summary>
    public const string BridgeServerUnavailable         = "Cannot reach the DorleVan license server. Builder cannot send a secure package to DorleVan Core.";

    /// <summary>
    /// Returns the user-facing message for a server message key. Keys without
    /// a dedicated message return a generic message.
    /// </summary>
    public static string For(MessageKey key) => key switch
    {
        MessageKey.InvalidCredentials   => InvalidCredentials,
        MessageKey.SignInRequired       => NotLoggedIn,
        MessageKey.SignInExpired        => SignedOutSessionInvalid,
        MessageKey.DeviceNotRegistered  => DeviceNotRegistered,
        MessageKey.DeviceBlocked        => DeviceBlocked,
        MessageKey.DeviceRemoved        => DeviceRemoved,
        MessageKey.DeviceLimitReached   => MaxDevicesReached,
        MessageKey.FeatureNotInPlan     => FeatureNotIncludedInPlan,
        MessageKey.LicenseExpired       => LicenseExpired,
        MessageKey.NoActiveLicense      => NoActiveLicense,
        MessageKey.UserSuspended        => UserSuspended,
        MessageKey.SessionExpired       => SessionExpired,
        MessageKey.MaxActiveSessions    => MaxActiveSessionsReached,
        MessageKey.QuotaExhausted       => QuotaExhausted,
        MessageKey.ServerUnavailable    => ServerUnavailable,
        MessageKey.ServerError          => ServerError,
        MessageKey.SessionBusy          => SessionBusy,
        MessageKey.ChargeOutcomeUncertain =>
            "DorleVan could not confirm whether this session was recorded. DorleVan will confirm it "
            + "automatically the next time you start the app or run an action, and a session that was "
            + "already recorded is never charged twice. Running the export again counts as a new session. "
            + "Your session balance shows the current state.",
        MessageKey.ClientVersionUnsupported =>
            "This version of DorleVan is no longer supported. Download the new version from https://downloads.example/downloads.",
        MessageKey.RequestInvalid    => RequestInvalid,
        MessageKey.TooManyAttempts   => TooManyAttempts,
        _                            => Generic,
    };
}
