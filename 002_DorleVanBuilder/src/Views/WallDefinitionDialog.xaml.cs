/*
 * A modal WPF window that collects a wall's thickness, base and top level, wall type and draw
 * reference. The constructor fills the combo boxes from the level list and the initial values, but
 * it does not set the public properties. Those properties are written only when OK passes
 * validation, so callers should read them only after ShowDialog returns true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.Views
{
    public partial class WallDefinitionDialog : Window
    {
        /// <summary>
        /// Stays 0 until a valid OK, including after Cancel.
        /// </summary>
        public double ThicknessMm { get; private set; }
        public string BaseLevelName { get; private set; } = string.Empty;
        public string TopLevelName { get; private set; } = string.Empty;
        public WallDrawingType WallDrawingType { get; private set; }
        public DrawReference DrawReference { get; private set; }
        /// <summary>
        /// Constant; no control in this window feeds it.
        /// </summary>
        public string WallLabelMode => "Auto Label";

        public WallDefinitionDialog(
            IEnumerable<string> levelNames,
            double initialThicknessMm = 200,
            string initialBaseLevelName = "",
            string initialTopLevelName = "",
            WallDrawingType initialWallDrawingType = WallDrawingType.ShearWall,
            DrawReference initialDrawReference = DrawReference.Centerline,
            bool hideTypeSelector = false)
        {
            InitializeComponent();

            WallTypeCombo.Items.Add(new System.Windows.Controls.ComboBoxItem { Content = "Shear Wall" });
            WallTypeCombo.Items.Add(new System.Windows.Controls.ComboBoxItem { Content = "Core Wall" });
            // Index 0 is Shear Wall and index 1 is Core Wall, which matches the mapping in
            // Ok_Click, so the item order must not change.
            WallTypeCombo.SelectedIndex = initialWallDrawingType == WallDrawingType.CoreWall ? 1 : 0;

            // With the row collapsed, the preselected type from initialWallDrawingType is what OK
            // returns.
            if (hideTypeSelector)
            {
                WallTypeRow.Visibility = Visibility.Collapsed;
                var typeName = initialWallDrawingType == WallDrawingType.CoreWall ? "Core Wall" : "Shear Wall";
                Title = $"{typeName} Definition";
                HeadingText.Text = $"{typeName} Definition";
            }

            // Materialized once because the list is both iterated and searched with Contains.
            var levels = levelNames.ToList();
            foreach (var l in levels)
            {
                BaseLevelCombo.Items.Add(l);
                TopLevelCombo.Items.Add(l);
            }

            // Defaults are the first level for base and the last for top; with three levels these
            // are indices 0 and 2, and Math.Max keeps the index at 0 for an empty list.
            BaseLevelCombo.SelectedIndex = 0;
            TopLevelCombo.SelectedIndex = Math.Max(0, levels.Count - 1);
            ThicknessBox.Text = initialThicknessMm.ToString("F0");

            // An initial name overrides the default only if it appears in the list; otherwise the
            // default stays.
            if (!string.IsNullOrEmpty(initialBaseLevelName) && levels.Contains(initialBaseLevelName))
                BaseLevelCombo.SelectedItem = initialBaseLevelName;
            if (!string.IsNullOrEmpty(initialTopLevelName) && levels.Contains(initialTopLevelName))
                TopLevelCombo.SelectedItem = initialTopLevelName;

            // Populate Draw Reference ComboBox
            DrawRefCombo.Items.Add(new System.Windows.Controls.ComboBoxItem { Content = "Centerline" });
            DrawRefCombo.Items.Add(new System.Windows.Controls.ComboBoxItem { Content = "Left Edge" });
            DrawRefCombo.Items.Add(new System.Windows.Controls.ComboBoxItem { Content = "Right Edge" });
            // The indices must follow the item order above and the reverse switch in Ok_Click; any
            // other value selects Centerline.
            DrawRefCombo.SelectedIndex = initialDrawReference switch
            {
                DrawReference.LeftEdge => 1,
                DrawReference.RightEdge => 2,
                _ => 0
            };
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            ErrorText.Text = string.Empty;
            // Parsing uses the current culture; zero, negative or unparsable text keeps the dialog
            // open with the properties unchanged.
            if (!double.TryParse(ThicknessBox.Text, out var t) || t <= 0)
            {
                ErrorText.Text = "Thickness must be a positive number.";
                return;
            }
            ThicknessMm = t;
            // With no selection (an empty level list), the name becomes an empty string.
            BaseLevelName = BaseLevelCombo.SelectedItem?.ToString() ?? string.Empty;
            TopLevelName = TopLevelCombo.SelectedItem?.ToString() ?? string.Empty;
            WallDrawingType = WallTypeCombo.SelectedIndex == 1 ? WallDrawingType.CoreWall : WallDrawingType.ShearWall;
            DrawReference = DrawRefCombo.SelectedIndex switch
            {
                1 => DrawReference.LeftEdge,
                2 => DrawReference.RightEdge,
                _ => DrawReference.Centerline,
            };
            DialogResult = true;
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // ShowDialog returns false, and every property keeps its initial value.
            DialogResult = false;
            Close();
        }
    }
}
