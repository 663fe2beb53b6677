/*
 * Hosts a module's UI inside shared chrome: a subtitle, an account popup, an update notice, a
 * test-build banner and a footer with the version and connector status. The constructor makes sure
 * the shared parameters file exists, applies the theme, sets the owner and subscribes to
 * AuthStatusService.AuthStateChanged, and OnClosed removes that subscription. Auth-change events
 * and update-check results are posted through Dispatcher.BeginInvoke before they touch any
 * control. The account handlers end by redrawing the widget with UpdateAccountWidget, which
 * rebuilds every account panel from the service's current state.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;

namespace DorleVan
{
    /// <summary>
    /// Hosts a module's content under a subtitle and the shared account/status
    /// chrome, with the module UI filling the remaining space.
    /// </summary>
    public partial class StationModuleWindow : Window, IThemeable
    {
        /// <summary>
        /// A zero ownerHandle skips the interop owner. ApplyRevitOwner is then called whichever way
        /// that check goes.
        /// </summary>
        public StationModuleWindow(string moduleTitle, UIElement content, IntPtr ownerHandle)
        {
            InitializeComponent();
            SharedParametersGenerator.EnsureSharedParametersFile();
            ThemeManager.ApplyTheme(this, AppSettings.UiTheme);

            ModuleSubtitleText.Text = moduleTitle;
            // A null or empty title collapses the subtitle instead of leaving a blank line.
            ModuleSubtitleText.Visibility = string.IsNullOrEmpty(moduleTitle)
                ? Visibility.Collapsed : Visibility.Visible;
            ModuleContent.Content = content;

            if (ownerHandle != IntPtr.Zero)
            {
                var helper = new WindowInteropHelper(this);
                helper.Owner = ownerHandle;
            }

            WindowOwnerHelper.ApplyRevitOwner(this);
            UpdateAccountWidget();
            // The service is a shared Instance, so this handler stays attached until OnClosed
            // removes it. Without that removal, the closed window would stay referenced and keep
            // being updated.
            AuthStatusService.Instance.AuthStateChanged +=
                OnAuthStateChanged;
        }

        protected override void OnClosed(EventArgs e)
        {
            AuthStatusService.Instance.AuthStateChanged -=
                OnAuthStateChanged;
            base.OnClosed(e);
        }

        private void OnAuthStateChanged(object sender, EventArgs e)
        {
            // BeginInvoke queues the refresh on the window's dispatcher and returns at once, so
            // whoever raised the event is not blocked while the UI updates.
            Dispatcher.BeginInvoke(new Action(UpdateAccountWidget));
        }

        private void ShowUpdateNoticeWhenKnown()
        {
            // The check runs asynchronously. Its decision is posted to the dispatcher, so
            // ApplyUpdateNotice runs on the window's thread whenever the result arrives.
            UpdateChecker.CheckAsync(decision =>
                Dispatcher.BeginInvoke(new Action(() => ApplyUpdateNotice(decision))));
        }

        private void ApplyUpdateNotice(UpdateDecision decision)
        {
            try
            {
                // A null decision or ShowsNotice being false hides the bar, and the text fields
                // are left untouched.
                if (decision == null || !decision.ShowsNotice)
                {
                    UpdateNoticeBar.Visibility = Visibility.Collapsed;
                    return;
                }

                UpdateNoticeText.Text = decision.Text;
                UpdateNoticeDownloadsButton.Content = AppStringCatalog.ShowDownloads;
                UpdateNoticeBar.Visibility = Visibility.Visible;
            }
            catch
            {
                // Non-essential notice surface; never affects the module UI.
            }
        }

        private void UpdateNoticeDownloads_Click(object sender, RoutedEventArgs e)
        {
            UpdateChecker.OpenDownloadsPage();
        }

        private void ApplyTestBuildBanner()
        {
            try
            {
                var buildInfo = BuildChannel.Current;
                TestBuildBannerText.Text = buildInfo.BannerText;
                TestBuildBannerDetail.Text = buildInfo.BannerDetail;
                TestBuildBannerDetail.Visibility =
                    string.IsNullOrEmpty(buildInfo.BannerDetail)
                        ? Visibility.Collapsed
                        : Visibility.Visible;
                // The banner texts are set for every build, but the banner is shown only when
                // IsNonOfficial is true.
                TestBuildBanner.Visibility = buildInfo.IsNonOfficial
                    ? Visibility.Visible
                    : Visibility.Collapsed;
            }
            catch
            {
                // Banner is cosmetic; never let a read failure break the UI.
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The footer and banner are filled first. The update check then starts without
            // waiting, and the auth state, account widget and connector status are read after it.
            FooterVersionText.Text = AppBuildInfo.FooterText;
            ApplyTestBuildBanner();
            ShowUpdateNoticeWhenKnown();
            // Order: update notice first, then auth.
            AuthController.ParkMissingConfigurationStatusIfNeeded(this);
            UpdateAccountWidget();
            RefreshEtabsFooterStatus();
        }

        /// <summary>
        /// This is public so callers can refresh the footer after the connector's availability
        /// changes.
        /// </summary>
        public void RefreshEtabsFooterStatus()
        {
            bool ready = EtabsConnector.IsAvailable();
            FooterEtabsStatusText.Text = ready ? AppStringCatalog.EtabsReady : AppStringCatalog.EtabsNotReady;
            // FindResource throws if the chosen brush key cannot be found, unlike TryFindResource,
            // which would return null.
            FooterEtabsStatusText.Foreground = (Brush)FindResource(ready ? "AiSuccessBrush" : "AiMutedTextBrush");
        }

        /// <summary>
        /// Each of the three account panels takes its visibility from its own formatter predicate.
        /// Any line the formatter returns as null is cleared and collapsed rather than shown empty.
        /// </summary>
        private void UpdateAccountWidget()
        {
            var auth = AuthStatusService.Instance;
            AccountStatus status = auth.Status;
            string displayName = auth.FullName;
            string email = auth.Email;

            AccountCompactLabel.Text = AccountStatusFormatter.ResolveCompactLabel(
                status, displayName, email);
            AccountSignedInPanel.Visibility =
                AccountStatusFormatter.IsSignedIn(status) ? Visibility.Visible : Visibility.Collapsed;
            AccountStatusPanel.Visibility =
                AccountStatusFormatter.IsTransientFaultState(status) ? Visibility.Visible : Visibility.Collapsed;
            AccountSignedOutPanel.Visibility =
                AccountStatusFormatter.IsSignedOut(status) ? Visibility.Visible : Visibility.Collapsed;

            AccountDisplayNameText.Text = AccountStatusFormatter.ResolvePrimaryName(displayName, email) ?? string.Empty;
            string emailDisplay = AccountStatusFormatter.ResolveEmailLine(displayName, email);
            AccountEmailText.Text = emailDisplay ?? string.Empty;
            AccountEmailText.Visibility =
                emailDisplay == null ? Visibility.Collapsed : Visibility.Visible;

            // The same compact label fills both the button caption and the status text inside the
            // popup.
            AccountStatusText.Text = AccountStatusFormatter.ResolveCompactLabel(
                status, displayName, email);
            string statusDetail = AccountStatusFormatter.ResolveStatusDetail(status);
            AccountStatusDetailText.Text = statusDetail ?? string.Empty;
            AccountStatusDetailText.Visibility =
                statusDetail == null ? Visibility.Collapsed : Visibility.Visible;

            AccountTryAgainButton.Content = AppStringCatalog.TryAgain;
            AccountTryAgainButton.Visibility =
                AccountStatusFormatter.CanTryAgain(status)
                    ? Visibility.Visible
                    : Visibility.Collapsed;
        }

        private void AccountButton_Click(object sender, RoutedEventArgs e)
        {
            // The widget is refreshed before the popup is toggled, so the popup always opens
            // showing the current account state.
            UpdateAccountWidget();
            AccountPopup.IsOpen = !AccountPopup.IsOpen;
        }

        private void AccountPopup_Closed(object sender, EventArgs e)
        {
        }

        private void AccountSignIn_Click(object sender, RoutedEventArgs e)
        {
            AccountPopup.IsOpen = false;
            // If a token already exists, the status is checked again instead of starting a new
            // sign-in.
            if (AuthStatusService.Instance.HasToken)
            {
                AuthController.RetryStatusCheck(this);
            }
            else
            {
                AuthSignInHandler.SignIn(this);
            }

            UpdateAccountWidget();
        }

        private void AccountTryAgain_Click(object sender, RoutedEventArgs e)
        {
            AccountPopup.IsOpen = false;
            AuthController.RetryStatusCheck(this);
            UpdateAccountWidget();
        }

        private void AccountSignOut_Click(object sender, RoutedEventArgs e)
        {
            AccountPopup.IsOpen = false;

            // Without a token there is nothing to sign out of, so the user only sees an
            // information message.
            if (!AuthStatusService.Instance.HasToken)
            {
                MessageBox.Show(
                    this,
                    AppStringCatalog.NoActiveSession,
                    AppStringCatalog.AuthenticationTitle,
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
                return;
            }

            var confirm = MessageBox.Show(
                this,
                AppStringCatalog.SignOutPrompt,
                AppStringCatalog.SignOutTitle,
                MessageBoxButton.OKCancel,
                MessageBoxImage.Question);

            // Cancel, or closing the dialog, returns anything other than OK, and in those cases
            // the session is kept.
            if (confirm != MessageBoxResult.OK)
                return;

            AuthSignInHandler.SignOut();
            MessageBox.Show(
                this,
                AppStringCatalog.SignedOut,
                AppStringCatalog.AuthenticationTitle,
                MessageBoxButton.OK,
                MessageBoxImage.Information);
            UpdateAccountWidget();
        }
    }
}
