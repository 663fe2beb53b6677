/*
 * Lets the user edit and persist add-in settings: concrete covers for beams, columns and walls,
 * the beam width and height parameter names, the design code and the UI theme. It can also install
 * shared parameters into the active document. The constructor reloads and normalizes AppSettings
 * before filling the controls. Save checks all three covers first and assigns nothing if any of
 * them fails. Otherwise it copies every field into AppSettings, picks the flexure and shear table
 * names from the design code, persists with AppSettings.Save, and closes the window only if that
 * succeeds.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DorleVan
{
    public partial class SettingsWindow : Window
    {
        public SettingsWindow()
        {
            InitializeComponent();

            // Reload runs before Normalize, so normalization works on the freshly loaded values
            // and not on whatever was left in memory.
            AppSettings.Reload();
            AppSettings.Normalize();

            // Covers are written with the invariant culture, so 25.5 shows as "25.5", which is the
            // first form TryReadCover accepts when saving.
            BeamCoverTextBox.Text = AppSettings.BeamConcreteCover.ToString(CultureInfo.InvariantCulture);
            ColumnCoverTextBox.Text = AppSettings.ColumnConcreteCover.ToString(CultureInfo.InvariantCulture);
            WallCoverTextBox.Text = AppSettings.WallConcreteCover.ToString(CultureInfo.InvariantCulture);

            BeamWidthParamTextBox.Text = AppSettings.BeamWidthParameterName;
            BeamHeightParamTextBox.Text = AppSettings.BeamHeightParameterName;

            // Items are matched by their displayed text. If no item equals AppSettings.DesignCode,
            // FirstOrDefault gives null and nothing is selected, and Save then leaves DesignCode
            // and both table names as they were.
            DesignCodeComboBox.SelectedItem = DesignCodeComboBox.Items.OfType<ComboBoxItem>()
                .FirstOrDefault(item => item.Content.ToString() == AppSettings.DesignCode);
            // The label comes from ThemeManager.CurrentTheme rather than AppSettings.UiTheme, and
            // any theme other than Dark or DarkGray maps to the light label.
            string themeName = ThemeManager.CurrentTheme switch { AppTheme.Dark => AppStringCatalog.ThemeDarkName, AppTheme.DarkGray => AppStringCatalog.ThemeDarkGrayName, _ => AppStringCatalog.ThemeLightName };
            ThemeComboBox.SelectedItem = ThemeComboBox.Items.OfType<ComboBoxItem>()
                .FirstOrDefault(item => item.Content.ToString() == themeName);
        }

        private void InstallSharedParameters_Click(object sender, RoutedEventArgs e)
        {
            // A null UIDocument means no project is open, so a warning is shown and nothing is
            // installed.
            UIDocument uiDoc = RevitContext.UIDocument;
            if (uiDoc == null)
            {
                MessageBox.Show(AppStringCatalog.OpenProjectBeforeInstall, AppStringCatalog.NoActiveProject, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            Document doc = uiDoc.Document;

            try
            {
                // Any exception from the generator is caught and its message is shown in a
                // TaskDialog, so a failed install does not escape the click handler.
                var installer = new SharedParametersGenerator(doc);
                installer.GenerateSharedParameters(SharedParametersGenerator.SharedParametersFile);
                TaskDialog.Show(AppStringCatalog.Success, AppStringCatalog.SharedParametersInstalled);
            }
            catch (Exception ex)
            {
                TaskDialog.Show(AppStringCatalog.Error, ex.Message);
            }
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // The checks short-circuit, so the first invalid cover stops reading the rest, and all
            // failures share one generic message.
            if (!TryReadCover(BeamCoverTextBox.Text, out double beamCover) ||
                !TryReadCover(ColumnCoverTextBox.Text, out double columnCover) ||
                !TryReadCover(WallCoverTextBox.Text, out double wallCover))
            {
                MessageBox.Show(AppStringCatalog.ConcreteCoverInvalid, AppStringCatalog.Validation, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Parameter names are trimmed, so text made only of spaces is stored as an empty
            // string.
            AppSettings.BeamWidthParameterName = BeamWidthParamTextBox.Text.Trim();
            AppSettings.BeamHeightParameterName = BeamHeightParamTextBox.Text.Trim();
            AppSettings.BeamConcreteCover = beamCover;
            AppSettings.ColumnConcreteCover = columnCover;
            AppSettings.WallConcreteCover = wallCover;

            if (DesignCodeComboBox.SelectedItem is ComboBoxItem selectedDesignCode)
            {
                AppSettings.DesignCode = selectedDesignCode.Content.ToString();
                // Only the EuroCode label selects the EC tables. Any other selected code, for
                // example the BS entry, falls through to the BS tables, and both table names
                // always change together.
                if (AppSettings.DesignCode == AppStringCatalog.DesignCodeEuroCode)
                {
                    AppSettings.BeamFlexureTableName = ParameterConstants.ECLongTableName;
                    AppSettings.BeamShearTableName = ParameterConstants.ECShearTableName;
                }
                else
                {
                    AppSettings.BeamFlexureTableName = ParameterConstants.BSLongTableName;
                    AppSettings.BeamShearTableName = ParameterConstants.BSShearTableName;
                }
            }

            // Uses the same label-to-theme mapping as ThemeComboBox_SelectionChanged, where an
            // unrecognised label becomes Light.
            if (ThemeComboBox.SelectedItem is ComboBoxItem selectedTheme)
            {
                string themeText = selectedTheme.Content.ToString();
                if (themeText == AppStringCatalog.ThemeDarkName)
                    AppSettings.UiTheme = AppTheme.Dark;
                else if (themeText == AppStringCatalog.ThemeDarkGrayName)
                    AppSettings.UiTheme = AppTheme.DarkGray;
                else
                    AppSettings.UiTheme = AppTheme.Light;
            }
            // If saving fails, the error is shown and the window stays open, while the values
            // assigned above remain in AppSettings in memory.
            try
            {
                AppSettings.Save();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, AppStringCatalog.SettingsSaveFailed, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            MessageBox.Show(AppStringCatalog.SettingsSaved, AppStringCatalog.Success, MessageBoxButton.OK, MessageBoxImage.Information);
            Close();
        }
        /// <summary>
        /// The info window is owned by this one and themed before the modal ShowDialog call, so it
        /// opens already styled.
        /// </summary>
        private void SharedParametersInfo_Click(object sender, RoutedEventArgs e)
        {
            var infoWindow = new SharedParametersInfoWindow();
            infoWindow.Owner = this;
            ThemeManager.ApplyTheme(infoWindow, ThemeManager.CurrentTheme);

            infoWindow.ShowDialog();
        }
        private void ThemeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectedIndex is -1 when the selection is cleared, and in that case the theme is
            // left unchanged.
            if (ThemeComboBox.SelectedIndex < 0) return;
            if (ThemeComboBox.SelectedItem is ComboBoxItem selected)
            {
                string label = selected.Content.ToString();
                if (label == AppStringCatalog.ThemeDarkName)
                    AppSettings.UiTheme = AppTheme.Dark;
                else if (label == AppStringCatalog.ThemeDarkGrayName)
                    AppSettings.UiTheme = AppTheme.DarkGray;
                else
                    AppSettings.UiTheme = AppTheme.Light;
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// For example, in an en-US culture "1,000" fails the invariant Float parse because commas
        /// are not allowed there, and then parses as 1000 under NumberStyles.Any.
        /// </summary>
        private bool TryReadCover(string text, out double value)
        {
            // Invariant culture without group separators is tried first, so "25.5" reads as 25.5.
            // Otherwise the current culture decides, so "25,5" reads as 25.5 where the comma is the
            // decimal mark. Zero, negatives and NaN fail the > 0 test.
            return (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value)
                || double.TryParse(text, NumberStyles.Any, CultureInfo.CurrentCulture, out value)) && value > 0;
        }
    }
}
