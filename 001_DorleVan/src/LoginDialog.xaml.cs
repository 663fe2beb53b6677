/*
 * Collects an email and PIN and requests a client token from the server on a worker thread. On
 * success it exposes the token, last four, display name and email through read-only properties,
 * then closes with a true DialogResult. One in-flight flag links the handlers: while a request
 * runs, it blocks repeat sign-in, Cancel, Escape, other keys in the PIN box and window closing. On
 * failure the dialog stays open with an error message and the buttons are enabled again.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace DorleVan;

public partial class LoginDialog : Window
{
    private readonly DorleVanServerOptions _options;
    /// <summary>
    /// True from the moment validation passes until the request finishes; every input and closing
    /// handler reads it.
    /// </summary>
    private bool _signInInFlight;

    public string? Token { get; private set; }
    public string? LastFour { get; private set; }
    public string? DisplayName { get; private set; }
    public string? SignedInEmail { get; private set; }

    public LoginDialog(DorleVanServerOptions options)
    {
        InitializeComponent();
        _options = options;
        Loaded += (_, _) => EmailBox.Focus();

        // The signed-out notice appears only when an earlier session is on record.
        if (TokenManager.Instance.HasPreviousSession())
        {
            SignedOutNoticeText.Text = AppStringCatalog.LoginSignedOutNotice;
            SignedOutNoticeText.Visibility = Visibility.Visible;
        }
    }

    private void SignInBtn_Click(object sender, RoutedEventArgs e) => TrySignIn();

    private void CancelBtn_Click(object sender, RoutedEventArgs e)
    {
        if (_signInInFlight) return;
        DialogResult = false;
    }

    private void PasswordBox_KeyDown(object sender, KeyEventArgs e)
    {
        // Swallows every key while a request runs, including typing into the PIN box.
        if (_signInInFlight)
        {
            e.Handled = true;
            return;
        }
        if (e.Key == Key.Enter) TrySignIn();
        else if (e.Key == Key.Escape) DialogResult = false;
    }

    protected override void OnClosing(CancelEventArgs e)
    {
        if (_signInInFlight)
        {
            e.Cancel = true;
            return;
        }
        base.OnClosing(e);
    }

    private async void TrySignIn()
    {
        if (_signInInFlight) return;

        var email = EmailBox.Text.Trim();
        var pin = PasswordBox.Password;

        if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(pin))
        {
            ShowError(AppStringCatalog.LoginEmptyCredentials);
            return;
        }

        _signInInFlight = true;
        SignInBtn.IsEnabled = false;
        CancelBtn.IsEnabled = false;
        Cursor = Cursors.Wait;
        HideError();

        var signedInSuccessfully = false;
        try
        {
            var options = _options;
            // Task.Run keeps the network call off the UI thread, and the await resumes on the
            // dispatcher, so the controls below can be updated directly.
            var result = await Task.Run(() => ServerClient.CreateClientToken(options, email, pin, AppStringCatalog.VersionCurrent));
            // A null body and a body with Success false both go to the error branch.
            if (result.Body is { Success: true })
            {
                Token = result.Body.Token;
                LastFour = result.Body.LastFour;
                DisplayName = result.Body.FullName;
                SignedInEmail = email;
                signedInSuccessfully = true;
                // Cleared before DialogResult is set because setting it closes the window, and
                // OnClosing would cancel that close while the flag is still true.
                _signInInFlight = false;
                DialogResult = true;
            }
            else
            {
                var failure = FailureDescriptor.FromResult(result.Result);
                ShowError(FailurePresenter.Describe(failure.MessageKey));
            }
        }
        catch (Exception ex)
        {
            DiagnosticsCoordinator.ReportFailure(AppStringCatalog.LoginSignInFailureMessage, FailureKind.ClientFault, null, ex);
            ShowError(FailurePresenter.Describe(MessageKey.ClientFault));
        }
        finally
        {
            _signInInFlight = false;
            Cursor = null;
            // After a success the buttons stay disabled, since the window is already closing.
            if (!signedInSuccessfully)
            {
                SignInBtn.IsEnabled = true;
                CancelBtn.IsEnabled = true;
            }
        }
    }

    private void ShowError(string message)
    {
        ErrorText.Text = message;
        ErrorText.Visibility = Visibility.Visible;
    }

    private void HideError() => ErrorText.Visibility = Visibility.Collapsed;
}
