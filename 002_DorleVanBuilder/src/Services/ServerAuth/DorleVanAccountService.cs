/*
 * Obtains and drops the server access token through a modal login dialog, keeping the token and
 * display name on the process-wide AuthSessionContext singleton. EnsureLoggedInAsync reuses a held
 * token and only prompts when none is held, while ForceReauthenticateAsync clears the session
 * first so the dialog is always shown. Both store the dialog's result and then refresh
 * AccountSessionVerifier.Current, in that order.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using DorleVan.Builder.Services.Authy;
using DorleVan.Builder.Views.Account;

namespace DorleVan.Builder.Services.ServerAuth;

/// <summary>
/// DorleVan account flow. Token + display name live on the process-wide
/// <see cref="AuthSessionContext"/>.
/// </summary>
public static class DorleVanAccountService
{
    /// <summary>
    /// Ensures an authenticated session for the current process.
    /// Returns the access token, or null if the user cancels.
    /// </summary>
    public static async Task<string?> EnsureLoggedInAsync(Window? owner)
    {
        var context = AuthSessionContext.Instance;
        if (context.HasToken)
        {
            return context.CurrentToken;
        }

        var result = await ShowLoginAsync(owner).ConfigureAwait(true);
        if (result is null)
        {
            return null;
        }

        context.SetAuthenticated(result.Value.Token, result.Value.DisplayName);
        AccountSessionVerifier.Current.RefreshAfterSignIn();
        return result.Value.Token;
    }

    public static async Task<string?> ForceReauthenticateAsync(Window? owner)
    {
        var context = AuthSessionContext.Instance;
        // Clearing before the prompt means a cancelled dialog leaves the process signed out
        // instead of keeping the old token.
        context.ClearAuthentication();
        var result = await ShowLoginAsync(owner).ConfigureAwait(true);
        if (result is null)
        {
            return null;
        }

        context.SetAuthenticated(result.Value.Token, result.Value.DisplayName);
        AccountSessionVerifier.Current.RefreshAfterSignIn();
        return result.Value.Token;
    }

    public static async Task SignOutAsync()
    {
        var context = AuthSessionContext.Instance;
        var token = context.CurrentToken;
        // A null or empty token skips revocation, but the session is still cleared below.
        if (!string.IsNullOrEmpty(token))
        {
            try
            {
                var options = ServerConfigService.Load();
                var client = new BuilderAuthClient(options);
                await client.RevokeAsync(token);
            }
            catch
            {
                // Best-effort revocation — ignore failures on sign-out.
            }
        }

        // Runs whether revocation succeeded, failed or was skipped.
        context.ClearAuthentication();
        context.DismissSignedOutNotice();
    }

    private static async Task<(string Token, string DisplayName)?> ShowLoginAsync(Window? owner)
    {
        var options = ServerConfigService.Load();
        var client = new BuilderAuthClient(options);
        var dialog = new LoginDialog(client) { Owner = owner };
        var accepted = dialog.ShowDialog();
        // An accepted dialog with a null or empty token is treated the same as a cancel.
        if (accepted != true || string.IsNullOrEmpty(dialog.Token))
        {
            return null;
        }

        // Awaiting an already completed task adds no wait, so the method completes synchronously
        // once the dialog closes.
        await Task.CompletedTask.ConfigureAwait(true);
        return (dialog.Token!, dialog.DisplayName!);
    }
}
