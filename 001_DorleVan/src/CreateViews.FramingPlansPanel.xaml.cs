/*
 * Lets the user pick levels, a view template, a scale and a naming pattern, then hands them to
 * CreateFramingPlans.ExecuteCreate to build framing plans in the active Revit document.
 * LoadRevitData fills the controls when the panel loads and again on refresh. Each level becomes a
 * check box whose Tag holds the Level, and Create_Click reads the checked boxes back through that
 * Tag. Create_Click checks the session, document, levels and scale before calling the service and
 * showing its summary.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DorleVan
{
    public partial class FramingPlansPanel : UserControl
    {
        public FramingPlansPanel()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            LoadRevitData();
        }

        private void LoadRevitData()
        {
            // Index 2 preselects "1:20"; Create_Click later turns the chosen text into the number
            // after the colon.
            ScaleComboBox.ItemsSource = new List<string> { "1:100", "1:50", "1:20", "1:10", "1:5" };
            ScaleComboBox.SelectedIndex = 2;

            NamingModeComboBox.ItemsSource = new List<string> { "Use Level Name", "Custom Pattern" };
            NamingModeComboBox.SelectedIndex = 0;

            // The pattern box starts with the service's default pattern and stays disabled until
            // Custom Pattern is chosen in NamingMode_SelectionChanged.
            NamingPatternTextBox.Text = CreateFramingPlanService.PanelNamingPattern;
            NamingPatternTextBox.IsEnabled = false;

            Document doc = RevitContext.UIDocument?.Document;
            // Without a document only the notice is shown, and any existing level boxes and
            // template list are left untouched.
            if (doc == null)
            {
                NoDocumentText.Visibility = Visibility.Visible;
                return;
            }

            NoDocumentText.Visibility = Visibility.Collapsed;
            // Clearing first keeps a refresh from adding duplicate check boxes, but any earlier
            // ticks are lost.
            LevelsPanel.Children.Clear();

            foreach (Level level in new LevelCollector(doc).GetLevels())
            {
                // The Level is stored in Tag so Create_Click can get the element back from a
                // ticked box.
                CheckBox checkBox = new CheckBox
                {
                    Content = level.Name,
                    Margin = new Thickness(2),
                    Tag = level
                };
                // Style and brush are set as resource references, so they update if those
                // resources are replaced after the panel loads.
                checkBox.SetResourceReference(System.Windows.FrameworkElement.StyleProperty, "Tool.FlatCheckBoxStyle");
                checkBox.SetResourceReference(System.Windows.Controls.Control.ForegroundProperty, "Tool.TextBrush");
                LevelsPanel.Children.Add(checkBox);
            }

            List<View> templateOptions = new ViewTemplateCollector(doc).GetStructuralPlanTemplates();

            TemplateComboBox.ItemsSource = templateOptions;

            // A template named "04_Structure Plan Template" in any letter case is preferred.
            // Otherwise the first template is chosen, and with no templates nothing is selected,
            // so Create_Click may pass a null template.
            int preferredTemplateIndex = templateOptions.FindIndex(x =>
                string.Equals(x.Name, "04_Structure Plan Template", StringComparison.OrdinalIgnoreCase));

            if (preferredTemplateIndex >= 0)
            {
                TemplateComboBox.SelectedIndex = preferredTemplateIndex;
            }
            else if (templateOptions.Any())
            {
                TemplateComboBox.SelectedIndex = 0;
            }
        }

        private void SelectAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (CheckBox cb in LevelsPanel.Children.OfType<CheckBox>())
            {
                cb.IsChecked = true;
            }
        }

        private void ClearAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (CheckBox cb in LevelsPanel.Children.OfType<CheckBox>())
            {
                cb.IsChecked = false;
            }
        }

        private void NamingMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The guard skips the handler while the text box is still null.
            if (NamingPatternTextBox == null) return;
            // Only index 1, Custom Pattern, makes the pattern editable.
            NamingPatternTextBox.IsEnabled = NamingModeComboBox.SelectedIndex == 1;
        }

        private void RefreshLevels_Click(object sender, RoutedEventArgs e)
        {
            // Reloading also resets scale, naming mode and pattern text to their defaults.
            LoadRevitData();
        }

        private void Create_Click(object sender, RoutedEventArgs e)
        {
            // The session flag is checked before the document, so a disabled session shows the
            // open-a-project message even when a document exists.
            if (!RevitStylingToolSession.IsEnabled)
            {
                System.Windows.MessageBox.Show("Open a Revit project before using the current DorleVan Styling tool.",
                    "DorleVan", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            var doc = RevitContext.UIDocument?.Document;
            if (doc == null)
            {
                System.Windows.MessageBox.Show("No active Revit document found.", "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            List<Level> selectedLevels = LevelsPanel.Children.OfType<CheckBox>()
                .Where(cb => cb.IsChecked == true)
                .Select(cb => cb.Tag as Level)
                .ToList();

            if (!selectedLevels.Any())
            {
                System.Windows.MessageBox.Show("Please select at least one level.", "No Levels", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (ScaleComboBox.SelectedItem == null)
            {
                System.Windows.MessageBox.Show("Please select a scale.", "Missing Input", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            View selectedTemplate = TemplateComboBox.SelectedItem as View;
            // For "1:50", Split(':') gives "1" and "50", so scaleValue is 50; every item in the
            // fixed list has an integer after its colon.
            int scaleValue = int.Parse(ScaleComboBox.SelectedItem.ToString().Split(':')[1]);
            // A blank box falls back to the service default; otherwise its text is used whatever
            // naming mode is selected.
            string pattern = string.IsNullOrWhiteSpace(NamingPatternTextBox.Text)
                ? CreateFramingPlanService.PanelNamingPattern
                : NamingPatternTextBox.Text;

            var result = CreateFramingPlans.ExecuteCreate(doc, selectedLevels, selectedTemplate, scaleValue, pattern);
            // A null result skips the summary.
            if (result != null)
            {
                CreateFramingPlans.ShowCreateSummary(result);
            }
        }
    }
}
