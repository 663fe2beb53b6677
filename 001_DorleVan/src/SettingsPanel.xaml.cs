/*
 * Edits the add-in's stored settings inside a panel hosted in Revit. On Loaded it reloads
 * AppSettings and copies the concrete covers, beam parameter names, design code and theme into the
 * controls. Save checks the three covers, writes every field back, picks the flexure and shear
 * table names from the design code and persists through AppSettings.Save. Choosing a theme writes
 * AppSettings.UiTheme at once, before any save. Separate buttons install shared parameters into
 * the active document and open a themed info window.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using Autodesk.Revit.UI;
using Microsoft.Win32;

namespace DorleVan
{
    public partial class SettingsPanel : System.Windows.Controls.UserControl
    {
        public SettingsPanel()
        {
            InitializeComponent();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Reloading first makes the controls show the persisted values rather than edits left
            // over from an earlier visit that was never saved.
            AppSettings.Reload();
            SharedParametersGenerator.EnsureSharedParametersFile();

            // Invariant formatting writes 25.5 as "25.5", which the first parse in TryReadCover
            // reads back unchanged.
            BeamCoverTextBox.Text = AppSettings.BeamConcreteCover.ToString(CultureInfo.InvariantCulture);
            ColumnCoverTextBox.Text = AppSettings.ColumnConcreteCover.ToString(CultureInfo.InvariantCulture);
            WallCoverTextBox.Text = AppSettings.WallConcreteCover.ToString(CultureInfo.InvariantCulture);

            BeamWidthParamTextBox.Text = AppSettings.BeamWidthParameterName;
            BeamHeightParamTextBox.Text = AppSettings.BeamHeightParameterName;

            // Matches by item text; if no item equals the stored code, FirstOrDefault returns null
            // and the box shows no selection.
            DesignCodeComboBox.SelectedItem = DesignCodeComboBox.Items
                .OfType<System.Windows.Controls.ComboBoxItem>()
                .FirstOrDefault(item => item.Content.ToString() == AppSettings.DesignCode);

            // Any theme other than Dark or DarkGray maps to the Light name.
            string theme = ThemeManager.CurrentTheme switch
            {
                AppTheme.Dark => AppStringCatalog.ThemeDarkName,
                AppTheme.DarkGray => AppStringCatalog.ThemeDarkGrayName,
                _ => AppStringCatalog.ThemeLightName
            };

            // Setting this raises ThemeComboBox_SelectionChanged, which writes the same theme back
            // into AppSettings.UiTheme.
            ThemeComboBox.SelectedItem = ThemeComboBox.Items
                .OfType<System.Windows.Controls.ComboBoxItem>()
                .FirstOrDefault(item => item.Content.ToString() == theme);
        }

        private void InstallSharedParameters_Click(object sender, RoutedEventArgs e)
        {
            var uidoc = RevitContext.UIDocument;

            // UIDocument is null when no project is open, and the generator needs that document.
            if (uidoc == null)
            {
                System.Windows.MessageBox.Show(
                    AppStringCatalog.OpenProjectBeforeInstall,
                    AppStringCatalog.NoActiveProject,
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);

                return;
            }

            try
            {
                var generator = new SharedParametersGenerator(uidoc.Document);
                generator.GenerateSharedParameters(SharedParametersGenerator.SharedParametersFile);
                TaskDialog.Show(AppStringCatalog.Success, AppStringCatalog.SharedParametersInstalled);
            }
            catch (Exception ex)
            {
                // A failure during generation is reported only by its message, and the panel stays
                // usable.
                TaskDialog.Show(AppStringCatalog.Error, ex.Message);
            }
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // Validate text inputs
            if (!TryReadCover(BeamCoverTextBox.Text, out double beams) ||
                !TryReadCover(ColumnCoverTextBox.Text, out double columns) ||
                !TryReadCover(WallCoverTextBox.Text, out double walls))
            {
                // Nothing is written unless all three covers pass; the || chain stops at the first
                // box that fails.
                System.Windows.MessageBox.Show(
                    AppStringCatalog.ConcreteCoverInvalid,
                    AppStringCatalog.Validation,
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);

                return;
            }

            // Update AppSettings
            AppSettings.BeamWidthParameterName = BeamWidthParamTextBox.Text.Trim();
            AppSettings.BeamHeightParameterName = BeamHeightParamTextBox.Text.Trim();
            AppSettings.BeamConcreteCover = beams;
            AppSettings.ColumnConcreteCover = columns;
            AppSettings.WallConcreteCover = walls;

            // With no design code selected, the stored code and both table names stay as they
            // were.
            if (DesignCodeComboBox.SelectedItem is System.Windows.Controls.ComboBoxItem selectedDesignCode)
            {
                AppSettings.DesignCode = selectedDesignCode.Content.ToString();
                // Only the exact ACI 318 text selects the ACI tables; every other code, selected
                // or unknown, gets the EC tables.
                if (AppSettings.DesignCode == AppStringCatalog.DesignCodeAci318)
                {
                    AppSettings.BeamFlexureTableName = ParameterConstants.ACILongTableName;
                    AppSettings.BeamShearTableName = ParameterConstants.ACIShearTableName;
                }
                else
                {
                    AppSettings.BeamFlexureTableName = ParameterConstants.ECLongTableName;
                    AppSettings.BeamShearTableName = ParameterConstants.ECShearTableName;
                }
            }

            // Repeats the mapping in ThemeComboBox_SelectionChanged, so text it does not recognise
            // falls back to Light.
            if (ThemeComboBox.SelectedItem is System.Windows.Controls.ComboBoxItem selectedTheme)
            {
                string theme = selectedTheme.Content.ToString();
                if (theme == AppStringCatalog.ThemeDarkName)
                    AppSettings.UiTheme = AppTheme.Dark;
                else if (theme == AppStringCatalog.ThemeDarkGrayName)
                    AppSettings.UiTheme = AppTheme.DarkGray;
                else
                    AppSettings.UiTheme = AppTheme.Light;
            }

            // Save settings
            try
            {
                // If saving throws, the properties above keep their new in-memory values and the
                // handler returns without the success message.
                AppSettings.Save();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(
                    ex.Message,
                    AppStringCatalog.SettingsSaveFailed,
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
                return;
            }

            System.Windows.MessageBox.Show(
                AppStringCatalog.SettingsSaved,
                AppStringCatalog.Success,
                MessageBoxButton.OK,
                MessageBoxImage.Information);
        }

        private void SharedParametersInfo_Click(object sender, RoutedEventArgs e)
        {
            // Owner ties the dialog to the hosting window, and the theme is applied before
            // ShowDialog so the window appears styled from the start.
            var infoWindow = new SharedParametersInfoWindow
            {
                Owner = System.Windows.Window.GetWindow(this)
            };

            ThemeManager.ApplyTheme(infoWindow, ThemeManager.CurrentTheme);
            infoWindow.ShowDialog();
        }

        private void ThemeComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Guards against the event firing before the named field is assigned while XAML loads,
            // and against a cleared selection with index -1.
            if (ThemeComboBox == null || ThemeComboBox.SelectedIndex < 0) return;

            if (ThemeComboBox.SelectedItem is System.Windows.Controls.ComboBoxItem item)
            {
                // Only AppSettings.UiTheme changes here; nothing is saved and no theme is applied
                // to open windows.
                string theme = item.Content.ToString();
                if (theme == AppStringCatalog.ThemeDarkName)
                    AppSettings.UiTheme = AppTheme.Dark;
                else if (theme == AppStringCatalog.ThemeDarkGrayName)
                    AppSettings.UiTheme = AppTheme.DarkGray;
                else
                    AppSettings.UiTheme = AppTheme.Light;
            }
        }

        private bool TryReadCover(string text, out double value)
        {
            // Invariant culture without group separators is tried first, so "25.5" reads as 25.5.
            // Otherwise the current culture decides, so "25,5" reads as 25.5 where the comma is the
            // decimal mark, and "1,000" as 1000 where it groups digits.
            bool ok = double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value)
                || double.TryParse(text, NumberStyles.Any, CultureInfo.CurrentCulture, out value);
            // Zero and negative results fail, so "0" or "-5" is rejected even though it parses;
            // NaN also fails because NaN > 0 is false.
            return ok && value > 0;
        }
    }
}
