/*
 * Signs a user in to the license server and returns the result through the window's public
 * properties. The constructor reads any pending signed-out notice and shows or hides its text. The
 * Sign in button and Enter in the password box both run TrySignInAsync, while Cancel and Escape
 * close the dialog with DialogResult false. Token, LastFour and DisplayName are filled only just
 * before DialogResult is set to true, so callers should read them only after a true result.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using DorleVan.Builder.Models.ServerAuth;
using DorleVan.Builder.Services.Authy;
using DorleVan.Builder.Services.Licensing;
using DorleVan.Builder.Services.ServerAuth;

namespace DorleVan.Builder.Views.Account
{
    public partial class LoginDialog : Window
    {
        private readonly BuilderAuthClient _authClient;

        public string? Token { get; private set; }
        public string? LastFour { get; private set; }
        public string? DisplayName { get; private set; }

        public bool ShowsSignedOutNotice { get; }

        public LoginDialog(BuilderAuthClient authClient)
        {
            InitializeComponent();
            _authClient = authClient;
            // Focus waits for Loaded so the email box is part of the shown window when it takes
            // keyboard focus.
            Loaded += (_, _) => EmailBox.Focus();

            // The notice is read once here, and the property keeps that value for the life of the
            // dialog.
            ShowsSignedOutNotice = AuthSessionContext.Instance.ConsumeSignedOutNotice();
            SignedOutNoticeText.Text = SignedOutNoticeLine(ShowsSignedOutNotice);
            SignedOutNoticeText.Visibility =
                ShowsSignedOutNotice ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Text of the signed-out notice, or empty when no notice is pending.
        /// </summary>
        public static string SignedOutNoticeLine(bool noticePending)
            => noticePending
                ? "You've been signed out. This can happen after a server update. Please sign in again."
                : string.Empty;

        private async void SignInBtn_Click(object sender, RoutedEventArgs e)
            => await TrySignInAsync();

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
            => DialogResult = false;

        private async void PasswordBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                await TrySignInAsync();
            else if (e.Key == Key.Escape)
                DialogResult = false;
        }

        private async Task TrySignInAsync()
        {
            string email = EmailBox.Text.Trim();
            string password = PasswordBox.Password;

            // The email is trimmed but the password is not, so an email of only spaces is rejected
            // while a password of spaces is sent as typed.
            if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password))
            {
                ShowError("Please enter both email and password.");
                return;
            }

            // Both buttons stay disabled for the whole call and are re-enabled in finally, whether
            // the call succeeds, fails or throws.
            SignInBtn.IsEnabled = false;
            CancelBtn.IsEnabled = false;
            HideError();

            try
            {
                ServerCall<CreateClientTokenResponse> server =
                    await _authClient.LoginAsync(email, password, "DorleVan Builder");

                // Matches only a non-null body whose Success is true; a null body or Success false
                // falls to the else branch.
                if (server.Body is { Success: true } response)
                {
                    Token = response.Token;
                    LastFour = response.LastFour;
                    DisplayName = response.FullName;
                    DialogResult = true;
                }
                else
                {
                    // The message is chosen from the classified call result, not from the response
                    // body.
                    ProtectedOutcome outcome = ProtectedOutcomeClassifier.Classify(server.Result);
                    ShowError(LicensingErrorMessages.For(outcome.MessageKey));
                }
            }
            catch (Exception)
            {
                // Any exception from the call shows this connection message and leaves the dialog
                // open for another try.
                ShowError("Cannot reach the DorleVan license server. Protected features are unavailable until connection is restored.");
            }
            finally
            {
                SignInBtn.IsEnabled = true;
                CancelBtn.IsEnabled = true;
            }
        }

        private void ShowError(string message)
        {
            ErrorText.Text = message;
            ErrorText.Visibility = Visibility.Visible;
        }

        private void HideError()
        {
            ErrorText.Visibility = Visibility.Collapsed;
        }
    }
}
