/*
 * Declares the account status and failure kind enums. Their members get implicit values from zero
 * in declared order, so inserting a member renumbers every later one.
 */
using System.Runtime.CompilerServices;

namespace DorleVan;

public enum AccountStatus
{
    Unknown,
    SignedOut,
    Checking,
    SignedIn,
    NotVerified,
    Suspended,
    Offline,
    SignedInNotValidated,
}

public enum FailureKind
{
    None,
    Timeout,
    Network,
    SecureConnection,
    ClientFault,
    ResponseUnreadable,
    DeviceIdentityUnavailable,
}
