/*
 * Runs column-detail creation for the active document and reports how many framing and column
 * details there are. The static ExecuteCreate is shared with the panel. The window's Create button
 * calls it and closes with a true dialog result only on success, while Close returns false.
 */
using System;
using System.Windows;
using Autodesk.Revit.DB.Structure;

namespace DorleVan
{
    /// <summary>
    /// Interaction logic for CreateColumnDetails.xaml
    /// </summary>
    public partial class CreateColumnDetails : Window
    {
        public CreateColumnDetails()
        {
            InitializeComponent();
        }

        public InternalLinksPairingMode SelectedPairingMode =>
            MirrorRadioButton.IsChecked == true
                ? InternalLinksPairingMode.Mirror
                : InternalLinksPairingMode.Nearest;

        // <summary>
        // Naming convention entered by the user.
        // </summary>
        public string NamingConvention => NamingConventionTextBox.Text?.Trim() ?? string.Empty;

        private void Create_Click(object sender, RoutedEventArgs e)
        {
            if (ExecuteCreate(SelectedPairingMode))
            {
                DialogResult = true;
                Close();
            }
        }

        public static bool ExecuteCreate(InternalLinksPairingMode pairingMode)
        {
            try
            {
                // Label metadata is reset and usage is logged at the start of every run, ahead of
                // the document check, so both happen even when no document is open.
                LabelMetadataRegistry.ResetLabelMetadata();
                MetadataUsageLog.LogMetadataUsage(true);
                var doc = RevitContext.UIDocument?.Document;
                if (doc == null)
                {
                    MessageBox.Show("No active document.");
                    return false;
                }

                ColumnDetailCreator.Execute(doc, pairingMode);

                // Both counts are read from ColumnDetailData after Execute returns; label groups
                // are reported as framing details and final types as column details.
                int uniqueLabelCount = ColumnDetailData.LabelGroups.Count;
                int typeCount = ColumnDetailData.FinalTypes.Count;
                MessageBox.Show(
                    "--------------------\n" +
                    "Framing Details:\n" +
                    $"{uniqueLabelCount}\n" +
                    "Column Details:\n" +
                    $"{typeCount}\n" +                
                    "--------------------",
                    "Created Successfully");

                return true;
            }
            catch (Exception ex)
            {
                // Any exception is shown as a message and turned into false, which keeps the
                // window open.
                MessageBox.Show("Error: " + ex.Message);
                return false;
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
