/*
 * Hosts the column-details controls: the Create button turns the Mirror radio button state into a
 * pairing mode and passes it to the shared static creation routine.
 */
using System.Windows;
using System.Windows.Controls;

namespace DorleVan
{
    public partial class ColumnDetailsPanel : UserControl
    {
        public ColumnDetailsPanel()
        {
            InitializeComponent();
        }

        public InternalLinksPairingMode SelectedPairingMode =>
            MirrorRadioButton.IsChecked == true
                ? InternalLinksPairingMode.Mirror
                : InternalLinksPairingMode.Nearest;

        private void Create_Click(object sender, RoutedEventArgs e)
        {
            CreateColumnDetails.ExecuteCreate(SelectedPairingMode);
        }
    }
}
