/*
 * Collects the level range, vertical offsets and drawing mode for a new opening. The constructor
 * fills both level combos from the same list, then preselects the default level as the bottom and
 * the next level as the top. Ok_Click checks the choices and copies them into the public
 * properties only when every check passes, then closes with DialogResult true. Callers should read
 * the properties only after a true result, because Cancel leaves them at their defaults.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.Views
{
    public partial class DrawOpeningDialog : Window
    {
        public SlabDrawingMode DrawingMode { get; private set; } = SlabDrawingMode.Rectangular;
        public string BottomLevelName { get; private set; } = "";
        public string TopLevelName { get; private set; } = "";
        /// <summary>
        /// These defaults stay in place when the dialog is cancelled or a check fails.
        /// </summary>
        public double BottomOffsetMm { get; private set; } = -500;
        public double TopOffsetMm { get; private set; } = 500;

        /// <summary>
        /// Both combos hold these names in this same order, and Ok_Click treats a higher index as a
        /// higher level.
        /// </summary>
        private readonly List<string> _levelNames;

        public DrawOpeningDialog(IEnumerable<string> levelNames, string defaultLevel)
        {
            InitializeComponent();

            _levelNames = levelNames.ToList();

            foreach (var name in _levelNames)
            {
                BottomLevelCombo.Items.Add(name);
                TopLevelCombo.Items.Add(name);
            }

            // With levels [L1, L2, L3] and default "L2", idx is 1, so the bottom is L2 and the top
            // is L3. With default "L3", idx is 2 and the top stays at L3, which Ok_Click rejects.
            // An unknown default gives index 0, and an empty list gives -1 and selects nothing.
            int idx = !string.IsNullOrEmpty(defaultLevel) && _levelNames.Contains(defaultLevel)
                ? _levelNames.IndexOf(defaultLevel)
                : _levelNames.Count > 0 ? 0 : -1;
            if (idx >= 0)
            {
                BottomLevelCombo.SelectedIndex = idx;
                TopLevelCombo.SelectedIndex = idx + 1 < _levelNames.Count ? idx + 1 : idx;
            }
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            string bottom = BottomLevelCombo.SelectedItem?.ToString() ?? "";
            string top = TopLevelCombo.SelectedItem?.ToString() ?? "";
            if (string.IsNullOrEmpty(bottom) || string.IsNullOrEmpty(top))
            {
                DorleVanDialog.Show(this, "Please select both Bottom Level and Top Level.",
                    "Opening", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            int bi = _levelNames.IndexOf(bottom), ti = _levelNames.IndexOf(top);
            // Equal indexes are rejected as well, because an opening from a level to itself has no
            // height.
            if (ti <= bi)
            {
                // This only picks the wording of the warning: pick a higher level, or add one
                // because the bottom is the last level in the list.
                bool hasLevelAbove = bi >= 0 && bi + 1 < _levelNames.Count;
                DorleVanDialog.Show(this, hasLevelAbove
                        ? "Top Level must be ABOVE Bottom Level.\n\nAn opening whose Top Level is the same as (or below) its Bottom Level has no height and cannot be created in Revit. Please pick a higher Top Level."
                        : $"Top Level must be ABOVE Bottom Level, but '{bottom}' is the highest level in this project.\n\nAdd a level above it before drawing this opening.",
                    "Opening", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Offsets are parsed with the current culture's number format.
            if (!double.TryParse(BottomOffsetBox.Text, out double bOff))
            {
                DorleVanDialog.Show(this, "Bottom Offset must be a valid number.",
                    "Opening", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            if (!double.TryParse(TopOffsetBox.Text, out double tOff))
            {
                DorleVanDialog.Show(this, "Top Offset must be a valid number.",
                    "Opening", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Any radio state other than Rect checked gives FreeSketch.
            DrawingMode = RectRadio.IsChecked == true ? SlabDrawingMode.Rectangular : SlabDrawingMode.FreeSketch;
            BottomLevelName = bottom;
            TopLevelName = top;
            BottomOffsetMm = bOff;
            TopOffsetMm = tOff;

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
