/*
 * Lets the user choose an installed ETABS version, connect to it, and see whether a connection
 * exists. On load the version list is filled and then RefreshConnectionStatus asks
 * EtabsConnector.IsAvailable and sets the status text, brushes, tile opacity and the open button
 * from the answer, then asks the hosting MainWindow, if there is one, to refresh its footer. The
 * open button is enabled only while not connected and with a version selected, a rule applied both
 * in RefreshConnectionStatus and in the selection handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Autodesk.Revit.UI;

namespace DorleVan
{
    /// <summary>
    /// "Link ETABS" panel: picks an installed ETABS version, opens it and
    /// shows the connection status between the ETABS and Revit tiles.
    /// </summary>
    public partial class CsiToolsPanel : UserControl
    {
        public CsiToolsPanel()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            PopulateEtabsVersions();
            RefreshConnectionStatus();
        }

        private void PopulateEtabsVersions()
        {
            string[]? versions = ETABSInstallationLocator.FindInstalledVersions();
            // With no versions found the combo box stays empty and the button disabled, so
            // OpenEtabs_Click has nothing to act on.
            if (versions == null || versions.Length == 0)
            {
                NoVersionsText.Visibility = Visibility.Visible;
                OpenEtabsBtn.IsEnabled = false;
                return;
            }

            NoVersionsText.Visibility = Visibility.Collapsed;
            EtabsVersionCombo.ItemsSource = versions;
            // The first version is preselected so the button can be enabled without a user choice.
            EtabsVersionCombo.SelectedIndex = 0;
            OpenEtabsBtn.IsEnabled = true;
        }

        private void RefreshConnectionStatus()
        {
            bool connected = EtabsConnector.IsAvailable();

            ConnectionStatusText.Text = connected
                ? AppLocalization.T("csi_tools_connected")
                : AppLocalization.T("csi_tools_not_connected");
            ConnectionStatusText.Foreground = (Brush)FindResource(connected
                ? "SapConnectedBrush"
                : "SapDisconnectedBrush");

            // Dim both tiles when disconnected; leaves the tools visually "locked".
            double tileOpacity = connected ? 1.0 : 0.35;
            EtabsLogoImg.Opacity = tileOpacity;
            DorleVanLogoImg.Opacity = tileOpacity;

            // The arrow is dimmed slightly less than the tiles (0.4 against 0.35).
            ConnectionArrowText.Opacity = connected ? 1.0 : 0.4;
            ConnectionArrowText.Foreground = (Brush)FindResource(connected
                ? "SapNoticeBrush"
                : "BorderSoftBrush");

            OpenEtabsBtn.IsEnabled = !connected && EtabsVersionCombo.SelectedItem != null;

            (Window.GetWindow(this) as MainWindow)?.RefreshEtabsFooterStatus();
        }

        private void EtabsVersionCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            OpenEtabsBtn.IsEnabled = EtabsVersionCombo.SelectedItem != null
                && !EtabsConnector.IsAvailable();
        }

        private void OpenEtabs_Click(object sender, RoutedEventArgs e)
        {
            // Items are the version strings from FindInstalledVersions, so ToString gives the
            // version passed to Connect.
            string? version = EtabsVersionCombo.SelectedItem?.ToString();
            if (string.IsNullOrEmpty(version))
                return;

            try
            {
                var accessor = new EtabsSapModelAccessor();
                accessor.Connect(version);
                // The status is refreshed only after Connect returns; if Connect throws, the
                // warning is shown and the display keeps its previous state.
                RefreshConnectionStatus();
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    AppLocalization.T("csi_tools_connection_failed_prefix") + ex.Message,
                    AppLocalization.T("csi_tools_connection_failed_title"),
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
            }
        }
    }
}
