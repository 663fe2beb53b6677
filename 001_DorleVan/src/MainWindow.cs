/*
 * Hosts the main shell: a navigation rail that switches between five pages, an account popup
 * driven by the shared auth status service, an update notice, a test-build banner and a footer
 * with version and ETABS link status. The constructor only applies language and theme and
 * subscribes to auth changes, while most startup work runs in Window_Loaded once the named
 * controls exist. Results that arrive from background work, such as auth changes and update
 * decisions, are marshalled onto the dispatcher before they touch controls.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DorleVan
{
    public partial class MainWindow : Window, IEtabsStatusHost
    {
        public MainWindow()
        {
            InitializeComponent();
            global::DorleVan.UiLanguage.Apply();
            ThemeManager.ApplyTheme(this, AppSettings.UiTheme);
            UpdateAccountWidget();
            // The service is a shared singleton, so this subscription would keep the closed window
            // reachable and receiving calls; OnClosed removes it.
            AuthStatusService.Instance.AuthStateChanged += OnAuthStateChanged;
        }

        protected override void OnClosed(EventArgs e)
        {
            AuthStatusService.Instance.AuthStateChanged -= OnAuthStateChanged;
            base.OnClosed(e);
        }

        private void OnAuthStateChanged(object sender, EventArgs e)
        {
            // Auth state can change on a background thread, so BeginInvoke queues the refresh on
            // this window's dispatcher without blocking the sender.
            Dispatcher.BeginInvoke(new Action(UpdateAccountWidget));
        }

        public static void Open()
        {
            MainWindow w = new MainWindow();
            // ShowDialog blocks the caller until the window closes.
            w.ShowDialog();
        }

        /// <summary>
        /// Rebuilds the whole account widget from one snapshot of the service's status, name and
        /// email, so it can be called any number of times. The formatter decides which of the
        /// signed-in, transient-fault and signed-out panels is visible, and null texts become empty
        /// strings with their lines collapsed.
        /// </summary>
        private void UpdateAccountWidget()
        {
            var auth = AuthStatusService.Instance;
            var status = auth.Status;
            string fullName = auth.FullName;
            string email = auth.Email;

            AccountCompactLabel.Text = AccountStatusFormatter.ResolveCompactLabel(status, fullName, email);

            AccountSignedInPanel.Visibility = AccountStatusFormatter.IsSignedIn(status)
                ? Visibility.Visible
                : Visibility.Collapsed;
            AccountStatusPanel.Visibility = AccountStatusFormatter.IsTransientFaultState(status)
                ? Visibility.Visible
                : Visibility.Collapsed;
            AccountSignedOutPanel.Visibility = AccountStatusFormatter.IsSignedOut(status)
                ? Visibility.Visible
                : Visibility.Collapsed;

            AccountDisplayNameText.Text = AccountStatusFormatter.ResolvePrimaryName(fullName, email) ?? string.Empty;

            string emailLine = AccountStatusFormatter.ResolveEmailLine(fullName, email);
            AccountEmailText.Text = emailLine ?? string.Empty;
            AccountEmailText.Visibility = emailLine == null ? Visibility.Collapsed : Visibility.Visible;

            // The status line reuses the compact label text shown on the account button.
            AccountStatusText.Text = AccountStatusFormatter.ResolveCompactLabel(status, fullName, email);

            string detail = AccountStatusFormatter.ResolveStatusDetail(status);
            AccountStatusDetailText.Text = detail ?? string.Empty;
            AccountStatusDetailText.Visibility = detail == null ? Visibility.Collapsed : Visibility.Visible;

            AccountTryAgainButton.Content = AppStringCatalog.TryAgain;
            AccountTryAgainButton.Visibility = AccountStatusFormatter.CanTryAgain(status)
                ? Visibility.Visible
                : Visibility.Collapsed;
        }

        private void AccountButton_Click(object sender, RoutedEventArgs e)
        {
            // Refreshing before toggling keeps an opening popup from showing stale account data.
            UpdateAccountWidget();
            AccountPopup.IsOpen = !AccountPopup.IsOpen;
        }

        private void AccountPopup_Closed(object sender, EventArgs e)
        {
        }

        private void AccountSignIn_Click(object sender, RoutedEventArgs e)
        {
            AccountPopup.IsOpen = false;
            // With a stored token the session only needs its status rechecked, so a full sign-in
            // runs only when no token is held.
            if (AuthStatusService.Instance.HasToken)
                AuthController.RetryStatusCheck(this);
            else
                AuthSignInHandler.SignIn(this);
            // Shows whatever state the call left behind; later changes arrive through
            // AuthStateChanged.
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
            // Without a token there is nothing to sign out of, so the user is told and no
            // confirmation is asked.
            if (!AuthStatusService.Instance.HasToken)
            {
                MessageBox.Show(this, AppStringCatalog.NoActiveSession,
                    AppStringCatalog.AuthenticationTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // Any answer other than OK, including closing the box, leaves the session untouched.
            if (MessageBox.Show(
                    this,
                    AppStringCatalog.SignOutPrompt,
                    AppStringCatalog.SignOutTitle,
                    MessageBoxButton.OKCancel,
                    MessageBoxImage.Question) != MessageBoxResult.OK)
                return;

            AuthSignInHandler.SignOut();
            MessageBox.Show(this, AppStringCatalog.SignedOut,
                AppStringCatalog.AuthenticationTitle, MessageBoxButton.OK, MessageBoxImage.Information);
            UpdateAccountWidget();
        }

        private void NavCsiTools_Checked(object sender, RoutedEventArgs e)
        {
            ShowPage(PageCsiTools);
        }

        private void NavSyncCompare_Checked(object sender, RoutedEventArgs e)
        {
            ShowPage(PageSyncCompare);
        }

        private void NavStructuralDesign_Checked(object sender, RoutedEventArgs e)
        {
            ShowPage(PageStructuralDesign);
        }

        private void NavViewsPlans_Checked(object sender, RoutedEventArgs e)
        {
            ShowPage(PageViewsPlans);
        }

        private void NavSettings_Checked(object sender, RoutedEventArgs e)
        {
            ShowPage(PageSettings);
        }

        private void ShowPage(UIElement page)
        {
            // The page fields are assigned in XAML order, and a navigation button's Checked event
            // can fire during InitializeComponent before they are set. Returning early avoids
            // touching those fields while they are still null.
            if (PageCsiTools == null)
                return;

            PageCsiTools.Visibility = Visibility.Collapsed;
            PageSyncCompare.Visibility = Visibility.Collapsed;
            PageStructuralDesign.Visibility = Visibility.Collapsed;
            PageViewsPlans.Visibility = Visibility.Collapsed;
            PageSettings.Visibility = Visibility.Collapsed;
            // Collapsing all five pages first leaves exactly one page visible, even when the
            // argument is one of them.
            page.Visibility = Visibility.Visible;
        }

        private void ShowUpdateNoticeWhenKnown()
        {
            // The callback may run off the UI thread, so the decision is applied through the
            // dispatcher.
            UpdateChecker.CheckAsync(decision =>
                Dispatcher.BeginInvoke(new Action(() => ApplyUpdateNotice(decision))));
        }

        private void ApplyUpdateNotice(UpdateDecision decision)
        {
            // On any WPF initialization trouble we silently skip the notice; it's a
            // convenience banner and we don't want it to block the rest of the UI.
            try
            {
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
                // The banner shows only for non-official builds, and its detail line is collapsed
                // when the detail is null or empty.
                var bannerModel = BuildChannel.Current;
                TestBuildBannerText.Text = bannerModel.BannerText;
                TestBuildBannerDetail.Text = bannerModel.BannerDetail;
                TestBuildBannerDetail.Visibility = string.IsNullOrEmpty(bannerModel.BannerDetail)
                    ? Visibility.Collapsed
                    : Visibility.Visible;
                TestBuildBanner.Visibility = bannerModel.IsNonOfficial
                    ? Visibility.Visible
                    : Visibility.Collapsed;
            }
            catch
            {
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            FooterVersionText.Text = AppBuildInfo.FooterText;
            ApplyTestBuildBanner();
            // The check is started first, then ShowUpdateNoticeWhenKnown registers the callback
            // that applies its decision to the notice bar.
            UpdateChecker.EnsureCheckedAsync();
            ShowUpdateNoticeWhenKnown();
            // The silent restore is not awaited. The widget is drawn with the current state now
            // and redrawn through AuthStateChanged if the restore changes it.
            AuthController.RestoreSilentlyAsync(this);
            UpdateAccountWidget();

            RefreshEtabsFooterStatus();
        }

        /// <summary>Footer line under the tabs: last successful ETABS link (session only).</summary>
        public void RefreshEtabsFooterStatus()
        {
            // One availability check drives both the text and the colour, so the two cannot
            // disagree. FindResource throws if either brush key cannot be reached from this
            // window.
            bool linked = EtabsConnector.IsAvailable();
            FooterEtabsStatusText.Text = linked
                ? AppLocalization.T("main_footer_etabs_linked")
                : AppLocalization.T("main_footer_etabs_unlinked");
            FooterEtabsStatusText.Foreground = linked
                ? (Brush)FindResource("CsiOkBrush")
                : (Brush)FindResource("CsiErrBrush");
        }
    }
}
