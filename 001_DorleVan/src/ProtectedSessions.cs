/*
 * Declares the license session types, the reason codes for a protected action, and the status
 * values for sessions and user devices. Every enum except the reason codes starts at one, so a
 * zero default matches none of their members. The reason codes use zero for Allowed and 99 for
 * Unknown.
 */
namespace DorleVan;

public enum LicenseSessionType
{
    Basic = 1,
    Advanced = 2,
    Ultimate = 3,
}

public enum ProtectedActionReasonCode
{
    Allowed = 0,
    SessionNotFound = 1,
    SessionNotOwnedByCaller = 2,
    SessionNotActive = 3,
    SessionStale = 4,
    SessionLifetimeExceeded = 5,
    DeviceNotFound = 6,
    DeviceBlocked = 7,
    DeviceRemoved = 8,
    LicenseNotFound = 9,
    LicenseNotActive = 10,
    LicenseNotYetStarted = 11,
    LicenseExpired = 12,
    FeatureUnknown = 13,
    FeatureInactive = 14,
    FeatureNotIncludedInPlan = 15,
    FeatureMismatch = 16,
    QuotaExhausted = 17,
    UserSuspended = 18,
    MaxDevicesReached = 19,
    MaxActiveSessionsReached = 20,
    ServerNonceMismatch = 21,
    GrantAlreadyConsumed = 22,
    BridgeGrantExpired = 23,
    BridgeGrantInvalid = 24,
    /// <summary>
    /// Unknown sits at 99, outside the consecutive 0 to 24 range of the other codes.
    /// </summary>
    Unknown = 99,
}

public enum ProtectedSessionStatus
{
    Active = 1,
    Ended = 2,
    Expired = 3,
    Revoked = 4,
}

public enum UserDeviceStatus
{
    Active = 1,
    Blocked = 2,
    Removed = 3,
}
