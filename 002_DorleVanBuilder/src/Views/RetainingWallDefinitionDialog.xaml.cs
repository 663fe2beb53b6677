/*
 * Dialog that collects retaining-wall input: a thickness in millimetres, a base and a top level,
 * and a draw reference. The constructor fills both level combos from the same names and applies
 * initial values. Ok_Click validates the thickness, copies the choices into the public properties
 * and closes with DialogResult true. The properties are set only on OK, so callers read them after
 * a true result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.Views
{
    public partial class RetainingWallDefinitionDialog : Window
    {
        public double ThicknessMm { get; private set; }
        public string BaseLevelName { get; private set; } = string.Empty;
        public string TopLevelName { get; private set; } = string.Empty;
        public double HeightMm { get; private set; }
        public DrawReference DrawReference { get; private set; }
        public string WallLabelMode => "Auto Label";

        public RetainingWallDefinitionDialog(
            IEnumerable<string> levelNames,
            double initialThicknessMm = 300,
            string initialBaseLevelName = "",
            string initialTopLevelName = "",
            DrawReference initialDrawReference = DrawReference.Centerline)
        {
            InitializeComponent();

            // Materialised once so the names can be enumerated, counted and searched without
            // re-reading the source sequence.
            var levels = levelNames.ToList();
            foreach (var ln in levels)
            {
                BaseLevelCombo.Items.Add(ln);
                TopLevelCombo.Items.Add(ln);
            }
            // By default base takes the first level and top the last; e.g. for levels A, B, C,
            // base is A and top is C.
            BaseLevelCombo.SelectedIndex = 0;
            TopLevelCombo.SelectedIndex = System.Math.Max(0, levels.Count - 1);

            // F0 shows whole millimetres, e.g. 300 shows as "300" and 250.6 as "251".
            ThicknessBox.Text = initialThicknessMm.ToString("F0");

            // An initial name overrides the default only when it matches an existing level; empty
            // or unknown names keep the first/last selection.
            if (!string.IsNullOrEmpty(initialBaseLevelName) && levels.Contains(initialBaseLevelName))
                BaseLevelCombo.SelectedItem = initialBaseLevelName;
            if (!string.IsNullOrEmpty(initialTopLevelName) && levels.Contains(initialTopLevelName))
                TopLevelCombo.SelectedItem = initialTopLevelName;

            DrawRefCombo.Items.Add(new System.Windows.Controls.ComboBoxItem { Content = "Centerline" });
            DrawRefCombo.Items.Add(new System.Windows.Controls.ComboBoxItem { Content = "Left Edge" });
            DrawRefCombo.Items.Add(new System.Windows.Controls.ComboBoxItem { Content = "Right Edge" });
            // Maps the enum to the order the items were added above; any other value falls back to
            // Centerline at index 0.
            DrawRefCombo.SelectedIndex = initialDrawReference switch
            {
                DrawReference.LeftEdge  => 1,
                DrawReference.RightEdge => 2,
                _ => 0,
            };
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            ErrorText.Text = string.Empty;

            // Non-numeric, zero or negative input shows an inline message and keeps the dialog
            // open; e.g. "0" and "abc" fail, while "250" passes.
            if (!double.TryParse(ThicknessBox.Text, out var t) || t <= 0)
            {
                ErrorText.Text = "Thickness must be a positive number.";
                return;
            }

            ThicknessMm = t;
            // A missing selection becomes an empty string instead of null.
            BaseLevelName = BaseLevelCombo.SelectedItem?.ToString() ?? string.Empty;
            TopLevelName  = TopLevelCombo.SelectedItem?.ToString()  ?? string.Empty;
            // Reverse of the constructor's mapping, so the item order must stay Centerline, Left
            // Edge, Right Edge.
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
            DialogResult = false;
            Close();
        }
    }
}
