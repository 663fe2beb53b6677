/*
 * A modal dialog that collects a slab's thickness, usage, drawing mode and structural type. The
 * public properties keep their defaults until OK succeeds, so a cancelled dialog leaves them as
 * they were. The constructor fills the usage list and presets every control from its arguments.
 */
using System.Collections.Generic;
using System.Windows;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.Views
{
    public partial class SlabDefinitionDialog : Window
    {
        public double ThicknessMm   { get; private set; } = 200.0;
        public string UsageName     { get; private set; } = "Define Later";
        public SlabDrawingMode DrawingMode { get; private set; } = SlabDrawingMode.Rectangular;
        public SlabStructuralType StructuralType { get; private set; } = SlabStructuralType.RC;

        public SlabDefinitionDialog(
            IEnumerable<SlabUsageDefinition> usages,
            SlabDrawingMode initialMode = SlabDrawingMode.Rectangular,
            double initialThickness    = 200.0,
            string initialUsage        = "",
            SlabStructuralType initialType = SlabStructuralType.RC)
        {
            InitializeComponent();
            foreach (var u in usages)
                UsageComboBox.Items.Add(u.Name);
            // A fractional thickness is truncated for display, so 250.7 shows as "250". Zero or a
            // negative value shows "200".
            ThicknessBox.Text = initialThickness > 0 ? ((int)initialThickness).ToString() : "200";
            // Selects the requested usage only if it is actually in the list. Otherwise it falls
            // back to the first entry, or to no selection when the list is empty.
            if (!string.IsNullOrEmpty(initialUsage) && UsageComboBox.Items.Contains(initialUsage))
                UsageComboBox.SelectedItem = initialUsage;
            else if (UsageComboBox.Items.Count > 0)
                UsageComboBox.SelectedIndex = 0;
            RectRadio.IsChecked     = initialMode == SlabDrawingMode.Rectangular;
            FreeSketchRadio.IsChecked = initialMode == SlabDrawingMode.FreeSketch;
            RCRadio.IsChecked       = initialType == SlabStructuralType.RC;
            PTRadio.IsChecked       = initialType == SlabStructuralType.PT;
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // The text is parsed with the current culture. On invalid or non-positive input the
            // dialog stays open with an error, and no property is changed.
            if (!double.TryParse(ThicknessBox.Text, out double t) || t <= 0)
            { ErrorText.Text = "Thickness must be a positive number."; return; }
            ThicknessMm   = t;
            // When no usage is selected, the name falls back to "Define Later".
            UsageName     = UsageComboBox.SelectedItem?.ToString() ?? "Define Later";
            // Any state other than Rectangular being checked counts as FreeSketch, and any state
            // other than PT being checked counts as RC.
            DrawingMode   = RectRadio.IsChecked == true ? SlabDrawingMode.Rectangular : SlabDrawingMode.FreeSketch;
            StructuralType = PTRadio.IsChecked == true ? SlabStructuralType.PT : SlabStructuralType.RC;
            DialogResult  = true;
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
