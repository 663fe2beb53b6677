namespace DorleVan;

/// <summary>
/// The rules of the account widget: which of its three layouts shows for a status, and the
/// texts it shows. Each layout is decided on its own, so a status may show none or several.
/// </summary>
public static class AccountStatusFormatter
{
    public static bool IsSignedIn(AccountStatus status) => status == AccountStatus.SignedIn;

    public static bool IsSignedOut(AccountStatus status) =>
        status == AccountStatus.SignedOut || status == AccountStatus.Unknown;

    /// <summary>Every status that is neither signed in nor signed out: being checked, or held up.</summary>
    public static bool IsTransientFaultState(AccountStatus status) => !IsSignedIn(status) && !IsSignedOut(status);

    /// <summary>Try again is offered while the account is held up, not while it is being checked.</summary>
    public static bool CanTryAgain(AccountStatus status) =>
        IsTransientFaultState(status) && status != AccountStatus.Checking;

    public static string ResolveCompactLabel(AccountStatus status, string displayName, string email)
    {
        switch (status)
        {
            case AccountStatus.SignedIn:
                return ResolvePrimaryName(displayName, email) ?? "Signed in";
            case AccountStatus.SignedOut:
            case AccountStatus.Unknown:
                return "Sign in";
            case AccountStatus.Checking:
                return "Checking account…";
            case AccountStatus.NotVerified:
                return "Email not confirmed";
            case AccountStatus.Suspended:
                return "Account suspended";
            default:
                return "Account not confirmed";
        }
    }

    /// <summary>The name when there is one, else the email, else null.</summary>
    public static string ResolvePrimaryName(string displayName, string email)
    {
        if (!string.IsNullOrWhiteSpace(displayName)) return displayName.Trim();
        return string.IsNullOrWhiteSpace(email) ? null : email.Trim();
    }

    /// <summary>The email as a second line, only under a name; alone it is already the first line.</summary>
    public static string ResolveEmailLine(string displayName, string email) =>
        string.IsNullOrWhiteSpace(displayName) || string.IsNullOrWhiteSpace(email) ? null : email.Trim();

    public static string ResolveStatusDetail(AccountStatus status)
    {
        switch (status)
        {
            case AccountStatus.SignedIn:
            case AccountStatus.SignedOut:
            case AccountStatus.Unknown:
                return null;
            case AccountStatus.Checking:
                return "DorleVan is checking your account with the server.";
            case AccountStatus.NotVerified:
                return "Confirm your email address from the message the server sent, then try again.";
            case AccountStatus.Suspended:
                return "Your DorleVan account is suspended. Contact support.";
            default:
                return "DorleVan could not confirm your account with the server. Check the connection and try again.";
        }
    }
}
