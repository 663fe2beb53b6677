/*
 * A WPF panel that collects levels, a scale, a view template and a naming pattern from the user
 * and passes them to CreateLoadingPlans. LoadRevitData fills the controls from the active Revit
 * document, both when the panel loads and on refresh. Each level check box stores its Level in
 * Tag, and Create_Click reads it back from there. Create_Click validates its inputs in turn, then
 * awaits plan creation with the button disabled and shows the summary.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Autodesk.Revit.DB;

namespace DorleVan
{
    public partial class LoadingPlansPanel : System.Windows.Controls.UserControl
    {
        public LoadingPlansPanel()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            LoadRevitData();
        }

        /// <summary>
        /// Every call rebuilds the option lists and resets their selections and the pattern text,
        /// so a refresh discards the user's scale and naming choices.
        /// </summary>
        private void LoadRevitData()
        {
            // گزینه‌های مقیاس
            ScaleComboBox.ItemsSource = new List<string>
                { "1:10", "1:20", "1:50", "1:100", "1:200" };
            ScaleComboBox.SelectedIndex = 2; // پیش‌فرض 1:50

            // حالت‌های نام‌گذاری پلان‌ها
            NamingModeComboBox.ItemsSource = new List<string>
                { "Same as Level", "Custom Pattern" };
            NamingModeComboBox.SelectedIndex = 0;
            NamingPatternTextBox.Text = "Loading Plan - {levelName}";
            // Starts disabled to match index 0, "Same as Level". NamingMode_SelectionChanged
            // enables the box only for index 1.
            NamingPatternTextBox.IsEnabled = false;

            var doc = RevitContext.UIDocument?.Document;
            // Without an open document the method returns before LevelsPanel is cleared, so check
            // boxes from an earlier load stay visible.
            if (doc == null)
            {
                NoDocumentText.Visibility = Visibility.Visible;
                return;
            }
            NoDocumentText.Visibility = Visibility.Collapsed;

            // پر کردن لول‌ها
            LevelsPanel.Children.Clear();
            // Each level becomes a check box whose Tag holds the Level object, which Create_Click
            // later reads back.
            var levels = new LevelCollector(doc).GetLevels();
            foreach (var lvl in levels)
            {
                var cb = new System.Windows.Controls.CheckBox
                {
                    Content = lvl.Name,
                    Margin = new Thickness(2),
                    Tag = lvl
                };
                // Resource references act like dynamic resources, so these check boxes follow
                // style and brush changes made at run time.
                cb.SetResourceReference(FrameworkElement.StyleProperty, "ModernCheckBoxStyle");
                cb.SetResourceReference(Control.ForegroundProperty, "PrimaryTextBrush");
                LevelsPanel.Children.Add(cb);
            }

            // پر کردن View Templateها
            var templates = new ViewTemplateCollector(doc).GetFloorPlanTemplates();
            TemplateComboBox.ItemsSource = templates;
            // Selects the template whose name matches the fixed name, ignoring case. If none
            // matches, it takes the first template. With an empty list nothing is selected and
            // SelectedItem stays null.
            int idx = templates.FindIndex(v =>
                string.Equals(v.Name, "پلان - اصلی", System.StringComparison.OrdinalIgnoreCase));
            if (idx >= 0)
                TemplateComboBox.SelectedIndex = idx;
            else if (templates.Any())
                TemplateComboBox.SelectedIndex = 0;
        }

        private void SelectAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (var cb in LevelsPanel.Children.OfType<System.Windows.Controls.CheckBox>())
                cb.IsChecked = true;
        }

        private void ClearAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (var cb in LevelsPanel.Children.OfType<System.Windows.Controls.CheckBox>())
                cb.IsChecked = false;
        }

        private void NamingMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Guards against the event firing while the XAML is still loading, before the text box
            // field has been assigned.
            if (NamingPatternTextBox != null)
                NamingPatternTextBox.IsEnabled = NamingModeComboBox.SelectedIndex == 1;
        }

        private void RefreshLevels_Click(object sender, RoutedEventArgs e)
        {
            LoadRevitData();
        }

        /// <summary>
        /// Checks run in a fixed order: login permission, open document, at least one checked
        /// level, then a chosen scale. Each failed check shows a message and returns before any
        /// work starts.
        /// </summary>
        private async void Create_Click(object sender, RoutedEventArgs e)
        {
            // بررسی مجوز ورود
            if (!ServerClient.LoginAllowed)
            {
                System.Windows.MessageBox.Show(
                    "سرور پشتیبانی مجوز مطابق این نسخه برنامه را از این نشانی ارائه نمی‌دهد.",
                    "DorleVan Organizer",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
                return;
            }

            var doc = RevitContext.UIDocument?.Document;
            if (doc == null)
            {
                System.Windows.MessageBox.Show("پروژه‌ای باز نیست!", "خطا",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Only boxes that are checked count; a Tag that is not a Level becomes null in the
            // list.
            var selectedLevels = LevelsPanel.Children
                .OfType<System.Windows.Controls.CheckBox>()
                .Where(cb => cb.IsChecked == true)
                .Select(cb => cb.Tag as Level)
                .ToList();
            if (!selectedLevels.Any())
            {
                System.Windows.MessageBox.Show("هیچ لول فعالی انتخاب نمده!", "خطا",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            if (ScaleComboBox.SelectedItem == null)
            {
                System.Windows.MessageBox.Show("مقیاس را انتخاب کن!", "خطا",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // The template can be null when the template list is empty, and it is passed on as
            // null.
            var template = TemplateComboBox.SelectedItem as View;
            // Takes the number after the colon: "1:50" splits into "1" and "50", so scale becomes
            // 50.
            int scale = int.Parse(ScaleComboBox.SelectedItem.ToString().Split(':')[1]);
            // Empty or whitespace text falls back to the default pattern with the {levelName}
            // placeholder, even in "Same as Level" mode.
            string namingPattern = string.IsNullOrWhiteSpace(NamingPatternTextBox.Text)
                ? "Loading Plan - {levelName}"
                : NamingPatternTextBox.Text;

            // Disabling the button stops a second click from starting another run while this one
            // is awaited. The finally block re-enables it even if creation throws.
            CreateButton.IsEnabled = false;
            CreateLoadingPlans.Result result;
            try
            {
                result = await CreateLoadingPlans.ExecuteCreateAsync(
                    doc, selectedLevels, template, scale, namingPattern);
            }
            finally
            {
                CreateButton.IsEnabled = true;
            }
            // A null result skips the summary.
            if (result != null)
            {
                CreateLoadingPlans.ShowCreateSummary(result);
            }
        }
    }
}
