using System.Windows;

namespace DorleVan;

/// <summary>Tells the user that the server ended their session, and offers to sign in again.</summary>
public static class VerificationWindow
{
    public static void Show(Window owner)
    {
        AuthStatusService.Instance.AcknowledgeSignedOutNotice();
        var window = NoticeWindow.Create(AppStringCatalog.AuthenticationTitle, AppStringCatalog.LoginSignedOutNotice,
            ("Sign in", () => AuthSignInHandler.SignIn(owner)));
        window.Owner = owner;
        window.ShowDialog();
    }
}
