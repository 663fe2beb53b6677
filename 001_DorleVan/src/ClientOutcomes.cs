/*
 * Declares the enums the client uses to label calls, user-facing message keys, outcome categories
 * and codes, server origin kinds and update notices. Each enum gives zero to its default member,
 * so an unset field reads as Login, None, Allowed, Success, Unconfigured or None.
 */
namespace DorleVan;

public enum CallKind
{
    Login = 0,
    AuthenticatedCall = 1,
    /// <summary>The classifier's name for a call made without a token: the sign-in call.</summary>
    Unauthenticated = Login,
}

/// <summary>
/// Explicit numbers run from 0 to 28 with no gaps. Casting a number outside that range gives an
/// undefined key, not an exception.
/// </summary>
public enum MessageKey
{
    None = 0,
    InvalidCredentials = 1,
    SignInRequired = 2,
    SignInExpired = 3,
    DeviceNotRegistered = 4,
    DeviceBlocked = 5,
    DeviceRemoved = 6,
    DeviceLimitReached = 7,
    FeatureNotInPlan = 8,
    LicenseExpired = 9,
    NoActiveLicense = 10,
    UserSuspended = 11,
    SessionExpired = 12,
    MaxActiveSessions = 13,
    QuotaExhausted = 14,
    ServerUnavailable = 15,
    ServerError = 16,
    SessionBusy = 17,
    RequestInvalid = 18,
    TooManyAttempts = 19,
    Generic = 20,
    ClientVersionUnsupported = 21,
    ServerTimeout = 22,
    NetworkUnavailable = 23,
    SecureConnectionFailed = 24,
    ClientFault = 25,
    ResponseUnreadable = 26,
    DeviceIdentityUnavailable = 27,
    ChargeOutcomeUncertain = 28,
}

public enum OutcomeCategory
{
    Allowed = 0,
    Authentication = 1,
    Device = 2,
    Entitlement = 3,
    Session = 4,
    Infrastructure = 5,
}

/// <summary>
/// These numbers do not line up with MessageKey. For example, FeatureNotInPlan is 9 here but 8
/// there, so casting from one enum to the other by number picks the wrong member.
/// </summary>
public enum OutcomeCode
{
    Success = 0,
    InvalidCredentials = 1,
    AuthenticationRequired = 2,
    TokenInvalid = 3,
    TokenExpired = 4,
    TokenRevoked = 5,
    DeviceDenied = 6,
    DeviceLimitReached = 7,
    FeatureAllowed = 8,
    FeatureNotInPlan = 9,
    NoActiveLicense = 10,
    LicenseExpired = 11,
    QuotaExhausted = 12,
    UserSuspended = 13,
    SessionStarted = 14,
    SessionLimitReached = 15,
    SessionExpired = 16,
    SessionRevoked = 17,
    InvalidNonce = 18,
    ServerUnavailable = 19,
    Timeout = 20,
    MalformedResponse = 21,
    UnexpectedServerError = 22,
    ClientVersionUnsupported = 23,
    TransportUnavailable = 24,
    RequestAbortedOrTimedOut = 25,
    ChargeOutcomeUncertain = 26,
}

public enum ServerOriginKind
{
    Unconfigured = 0,
    NonOfficial = 1,
    Official = 2,
}

public enum UpdateNoticeKind
{
    None = 0,
    UpdateAvailable = 1,
    UpdateRequired = 2,
}
