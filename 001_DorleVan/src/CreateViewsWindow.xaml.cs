/*
 * Serves as a launcher window whose buttons open the plan-creation dialogs for the active Revit
 * document. The framing, loading and column-and-axes handlers each read the document from
 * RevitContext and stop with a message when there is none. If a document is found, they pass it to
 * a new dialog, apply the current theme and show that dialog modally. The column details handler
 * needs no document: it opens its dialog and, only when the dialog returns true, reports the
 * chosen pairing mode and naming convention.
 */
using Autodesk.Revit.DB.Architecture;
using System.Windows;
using System.Windows.Controls;

namespace DorleVan
{
    public partial class CreateViews : Window
    {
        public CreateViews()
        {
            InitializeComponent();
        }

        private void CreateFramingPlans_Click(object sender, RoutedEventArgs e)
        {
            var doc = RevitContext.UIDocument?.Document;
            if (doc == null)
            {
                System.Windows.MessageBox.Show("No active Revit document found.");
                return;
            }

            CreateFramingPlans createFramingPlansWindow = new CreateFramingPlans(doc);
            // The theme is applied before ShowDialog so the dialog first appears already themed.
            ThemeManager.ApplyTheme(createFramingPlansWindow, ThemeManager.CurrentTheme);
            createFramingPlansWindow.ShowDialog();
        }

        private void CreateLoadingPlans_Click(object sender, RoutedEventArgs e)
        {
            var doc = RevitContext.UIDocument?.Document;
            if (doc == null)
            {
                System.Windows.MessageBox.Show("No active Revit document found.");
                return;
            }

            CreateLoadingPlans createLoadingPlansWindow = new CreateLoadingPlans(doc);
            ThemeManager.ApplyTheme(createLoadingPlansWindow, ThemeManager.CurrentTheme);
            createLoadingPlansWindow.ShowDialog();
        }

        private void CreateColumnAndAxes_Click(object sender, RoutedEventArgs e)
        {
            var doc = RevitContext.UIDocument?.Document;
            if (doc == null)
            {
                System.Windows.MessageBox.Show("No active Revit document found.", "Error",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var createColumnsAxesWindow = new CreateColumnsAxesPlans(doc);
            ThemeManager.ApplyTheme(createColumnsAxesWindow, ThemeManager.CurrentTheme);
            createColumnsAxesWindow.ShowDialog();
        }

        private void CreateColumnDetails_Click(object sender, RoutedEventArgs e)
        {
            CreateColumnDetails createColumnDetailsWindow = new CreateColumnDetails();
            ThemeManager.ApplyTheme(createColumnDetailsWindow, ThemeManager.CurrentTheme);
            // ShowDialog returns a nullable bool; only an explicit true, not false or null, leads
            // to reading the dialog's choices.
            if (createColumnDetailsWindow.ShowDialog() == true)
            {
                var _selectedPairingMode = createColumnDetailsWindow.SelectedPairingMode;
                var _namingConvention = createColumnDetailsWindow.NamingConvention;
                // The two choices are shown in an info message, and this handler makes no other
                // use of them.
                System.Windows.MessageBox.Show(
                    $"Starting Create ColumnDetails Wizard\nSelected Pairing Mode: {_selectedPairingMode}\nNaming Convention: {_namingConvention}",
                    "Info");
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // Every dialog opened here was modal and has already closed, so closing the launcher
            // affects only this window.
            this.Close();
        }
    }
}
