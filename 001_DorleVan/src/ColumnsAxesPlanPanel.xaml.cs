/*
 * Lets the user pick levels, a scale, a floor plan view template and a naming pattern, then passes
 * them to CreateColumnsAxesPlans to build column-axes plans. LoadRevitData fills every input when
 * the control loads and again on Refresh, which resets the scale and naming choices. Each level
 * check box carries its Level in Tag, so Create can recover the levels from the checked boxes.
 * Create checks the active document, the level selection and the scale before calling the creator,
 * and shows a summary only when it returns a result.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DorleVan
{
    public partial class ColumnsAxesPlanPanel : UserControl
    {
        public ColumnsAxesPlanPanel()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            LoadRevitData();
        }

        /// <summary>
        /// The scale and naming lists are filled before the document check, so they appear even
        /// with no open document; in that case the levels panel and template list are left as they
        /// were.
        /// </summary>
        private void LoadRevitData()
        {
            // آپشن‌های مقیاس
            ScaleComboBox.ItemsSource = new List<string>
            {
                "Scale  1:50", "Scale  1:100", "Scale  1:200", "Scale  1:500", "Scale  1:1000"
            };
            // Index 2 is "Scale  1:200"; Create later parses the text after the colon, so this
            // default yields 200.
            ScaleComboBox.SelectedIndex = 2; // 1:200 پیش‌فرض

            // آپشن‌های نام‌گذاری
            NamingModeComboBox.ItemsSource = new List<string>
            {
                "Default: [Project Number]-A-[Type Name]-[Level Extents]",
                "Custom naming"
            };
            NamingModeComboBox.SelectedIndex = 0;
            // The text box starts with the default pattern and stays read-only until Custom naming
            // is chosen, but Create reads its text in either mode.
            NamingPatternTextBox.Text = ViewCreatorService.ColumnsAxesPattern;
            NamingPatternTextBox.IsEnabled = false;

            var doc = RevitContext.UIDocument?.Document;
            if (doc == null)
            {
                NoDocumentText.Visibility = Visibility.Visible;
                return;
            }
            NoDocumentText.Visibility = Visibility.Collapsed;

            // لود لول‌ها
            LevelsPanel.Children.Clear();
            // Each level becomes a check box whose Tag holds the Level itself, which Create reads
            // back; clearing the panel first keeps a refresh from adding duplicate boxes.
            foreach (Level level in new LevelCollector(doc).GetLevels())
            {
                var cb = new CheckBox
                {
                    Content = level.Name,
                    Margin = new Thickness(2),
                    Tag = level
                };
                cb.SetResourceReference(FrameworkElement.StyleProperty, "DorleVanCheckBox");
                cb.SetResourceReference(Control.ForegroundProperty, "TextPrimary");
                LevelsPanel.Children.Add(cb);
            }

            // لود Floor Plan templateها
            var templates = new ViewTemplateCollector(doc).GetFloorPlanTemplates();
            TemplateComboBox.ItemsSource = templates;

            // انتخاب پیش‌فرض
            int defaultIndex = DefaultViewTemplateMatcher.GetPreferredTemplateIndex(
                templates.Select(v => v.Name).ToList());
            // A negative index means no preferred template matched, so nothing is selected and
            // Create passes a null template.
            if (defaultIndex >= 0)
                TemplateComboBox.SelectedIndex = defaultIndex;
        }

        private void SelectAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (var cb in LevelsPanel.Children.OfType<CheckBox>())
                cb.IsChecked = true;
        }

        private void ClearAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (var cb in LevelsPanel.Children.OfType<CheckBox>())
                cb.IsChecked = false;
        }

        private void NamingMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Returns early while the text box field is still null, so a selection change before
            // the box exists does nothing.
            if (NamingPatternTextBox == null) return;
            NamingPatternTextBox.IsEnabled = NamingModeComboBox.SelectedIndex == 1;
        }

        private void RefreshLevels_Click(object sender, RoutedEventArgs e)
        {
            LoadRevitData();
        }

        private void Create_Click(object sender, RoutedEventArgs e)
        {
            var doc = RevitContext.UIDocument?.Document;
            if (doc == null) { MessageBox.Show("No active document.", "Columns Axes Plans", MessageBoxButton.OK, MessageBoxImage.Warning); return; }

            // Checked boxes are mapped back through Tag, and any box whose Tag is not a Level is
            // dropped.
            var selectedLevels = LevelsPanel.Children.OfType<CheckBox>()
                .Where(ex => ex.IsChecked == true)
                .Select(ex => ex.Tag as Level)
                .Where(l => l != null)
                .ToList();

            if (!selectedLevels.Any())
            {
                MessageBox.Show("Please select at least one level.", "Columns Axes Plans", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (ScaleComboBox.SelectedItem == null)
            {
                MessageBox.Show("Please select a scale.", "Columns Axes Plans", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Splits on the colon and parses the right side, so "Scale  1:500" gives 500.
            int selectedScale = int.Parse(ScaleComboBox.SelectedItem.ToString().Split(':')[1]);
            var selectedTemplate = TemplateComboBox.SelectedItem as View;
            string namingPattern = NamingPatternTextBox.Text.Trim();

            // A pattern without the [Type Name] token, including one left empty after trimming, is
            // replaced by the default pattern.
            if (!namingPattern.Contains("[Type Name]"))
                namingPattern = ViewCreatorService.ColumnsAxesPattern;

            var result = CreateColumnsAxesPlans.ExecuteCreate(doc, selectedLevels, selectedScale,
                selectedTemplate, namingPattern);
            if (result != null)
                CreateColumnsAxesPlans.ShowCreateSummary(result);
        }
    }
}
