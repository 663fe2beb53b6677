using System.Threading.Tasks;
using System.Windows;

namespace DorleVan;

/// <summary>
/// Checks the stored sign-in with the DorleVan server and sets the account status the windows
/// show from the answer.
/// </summary>
public static class AuthController
{
    /// <summary>
    /// Without a usable server address the stored token cannot be checked: the status is parked
    /// as signed in but not validated (or signed out without a token) until one is set.
    /// </summary>
    public static void ParkMissingConfigurationStatusIfNeeded(Window owner)
    {
        if (ServerClient.LoginAllowed) return;
        var auth = AuthStatusService.Instance;
        auth.SetStatus(auth.HasToken ? AccountStatus.SignedInNotValidated : AccountStatus.SignedOut);
    }

    /// <summary>Checks the stored token again; when the server has ended the session, offers the sign-in.</summary>
    public static async void RetryStatusCheck(Window owner)
    {
        await RestoreSilentlyAsync(owner);
        if (AuthStatusService.Instance.SignedOutNoticePending && owner.IsLoaded)
            VerificationWindow.Show(owner);
    }

    /// <summary>
    /// Asks the server who the stored token belongs to: signed in on an answer, signed out (a
    /// session the server ended) when the token is refused, offline when the server cannot be
    /// reached. Shows nothing.
    /// </summary>
    public static async Task RestoreSilentlyAsync(Window owner)
    {
        var auth = AuthStatusService.Instance;
        if (!auth.HasToken)
        {
            auth.SetStatus(AccountStatus.SignedOut);
            return;
        }
        if (!ServerClient.LoginAllowed)
        {
            ParkMissingConfigurationStatusIfNeeded(owner);
            return;
        }

        auth.SetStatus(AccountStatus.Checking);
        var tokens = TokenManager.Instance;
        var reply = await ServerClient.GetIdentityAsync(tokens.Token);
        if (reply.Result.Succeeded && reply.Body != null)
        {
            auth.SignedIn(tokens.Token, tokens.LastFour, reply.Body.FullName, reply.Body.Email);
            return;
        }

        var failure = FailureDescriptor.FromResult(reply.Result);
        if (reply.Result.HttpStatus == 401)
            auth.SignedOut(endedByServer: true);
        else if (failure.MessageKey == MessageKey.UserSuspended)
            auth.SetStatus(AccountStatus.Suspended);
        else
            auth.SetStatus(AccountStatus.Offline);
    }
}

/// <summary>Signs in through the sign-in dialog, and signs out.</summary>
public static class AuthSignInHandler
{
    /// <summary>A successful sign-in stores the token and marks the account signed in.</summary>
    public static void SignIn(Window owner)
    {
        var dialog = new LoginDialog(ServerClient.Options) { Owner = owner };
        ThemeManager.ApplyTheme(dialog, ThemeManager.CurrentTheme);
        if (dialog.ShowDialog() == true)
            AuthStatusService.Instance.SignedIn(dialog.Token, dialog.LastFour, dialog.DisplayName, dialog.SignedInEmail);
    }

    /// <summary>Forgets the token here and asks the server to revoke it; the answer is not awaited.</summary>
    public static void SignOut()
    {
        string token = TokenManager.Instance.Token;
        AuthStatusService.Instance.SignedOut(endedByServer: false);
        if (!string.IsNullOrEmpty(token))
            _ = ServerClient.RevokeAsync(token);
    }
}
