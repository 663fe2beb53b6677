using System;

namespace DorleVan;

/// <summary>
/// Allowed is zero, so an unset gate reads as Allowed.
/// </summary>
public enum CoreReserveGate
{
    Allowed = 0,
    InsufficientBalance = 1,
    ReauthRequired = 2,
    Unavailable = 3,
    Refused = 4,
    ChargeOutcomeUncertain = 5,
    EmailNotConfirmed = 6,
    TooManyUnfinishedOperations = 7,
}

public enum UsageSessionErrorKind
{
    None = 0,
    Concurrency = 1,
    ChargeOutcomeUncertain = 2,
    ClientVersionUnsupported = 3,
}

public enum UsageSessionFinalizeOutcome
{
    Consumed = 1,
    InsufficientBalance = 2,
    NotReserved = 3,
    OwedButUnbillable = 4,
}

/// <summary>
/// Values 1–4 match UsageSessionFinalizeOutcome by name and number. Casting between the two keeps
/// their meaning only for 1–4.
/// </summary>
public enum UsageSessionFinalizeStatus
{
    Consumed = 1,
    InsufficientBalance = 2,
    NotReserved = 3,
    OwedButUnbillable = 4,
    AlreadyConsumed = 5,
    InvalidRequest = 6,
    RecoveryExpired = 7,
    /// <summary>What the tolerant converter reads for a status it cannot map.</summary>
    Error = 99,
}

/// <summary>
/// Starts at 1, so zero is not a member.
/// </summary>
public enum UsageSessionReserveStatus
{
    Reserved = 1,
    AlreadyConsumed = 2,
    InsufficientBalance = 3,
    InvalidRequest = 4,
    EmailNotConfirmed = 5,
    TooManyUnfinishedOperations = 6,
    AttemptAlreadyUsed = 7,
    /// <summary>What the tolerant converter reads for a status it cannot map.</summary>
    Error = 99,
}

/// <summary>
/// A status is known when the enum names it; the converters write any other value as its number.
/// </summary>
public static class UsageSessionReserveStatusExtensions
{
    public static bool IsKnown(this UsageSessionReserveStatus status) => Enum.IsDefined(status);
}

public static class UsageSessionFinalizeStatusExtensions
{
    public static bool IsKnown(this UsageSessionFinalizeStatus status) => Enum.IsDefined(status);
}
