/*
 * Lets the user pick one detected ETABS installation. The constructor fills the combo box from the
 * locator and preselects the first entry. The OK handler copies the choice into SelectedEtabs
 * before closing with true, while Cancel or finding no versions closes with false.
 */
using System.Windows;
using System.Windows.Controls;

namespace DorleVan
{
    public partial class EtabsVersionWindow : Window
    {
        /// <summary>
        /// Null until OK is accepted, so callers should read it only after ShowDialog returns true.
        /// </summary>
        public string SelectedEtabs { get; private set; }

        public EtabsVersionWindow()
        {
            InitializeComponent();

            var versions = ETABSInstallationLocator.FindInstalledVersions();
            if (versions == null || versions.Length == 0)
            {
                System.Windows.MessageBox.Show(
                    AppStringCatalog.EtabsDetectNoVersions,
                    AppStringCatalog.EtabsDetectTitle,
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
                // Setting DialogResult closes the window once it is shown as a dialog.
                Loaded += (s, e) => DialogResult = false;
                return;
            }

            EtabsCombo.ItemsSource = versions;
            // Preselecting the first version raises SelectionChanged, which enables the OK button.
            EtabsCombo.SelectedIndex = 0;
        }

        private void EtabsCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            OkButton.IsEnabled = EtabsCombo.SelectedItem != null;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // Guards against an empty selection, since the button can be clicked before any item
            // is chosen.
            if (EtabsCombo.SelectedItem == null)
            {
                System.Windows.MessageBox.Show(AppStringCatalog.EtabsChooseMessage);
                return;
            }

            SelectedEtabs = EtabsCombo.SelectedItem.ToString();
            DialogResult = true;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
