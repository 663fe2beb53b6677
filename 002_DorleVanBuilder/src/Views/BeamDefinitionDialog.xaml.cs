/*
 * Collects a custom beam's width, depth, type and draw reference in a modal WPF window and exposes
 * them through read-only properties. The constructor fills both combo boxes and seeds the text
 * boxes from optional defaults, turning each enum value into a list position. Ok_Click checks both
 * numbers through TryParsePositive, turns the selected positions back into enum values, and sets
 * DialogResult to true. Callers should read the properties only after a true result, because
 * nothing else assigns them.
 */
using System.Windows;
using System.Windows.Controls;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.Views
{
    /// <summary>
    /// A small modal dialog that lets the engineer define a custom beam by
    /// entering its width and depth, choosing a beam type and selecting a draw
    /// reference (centerline, left edge, or right edge).
    /// </summary>
    public partial class BeamDefinitionDialog : Window
    {
        /// <summary>
        /// Assigned only in Ok_Click after validation succeeds, so WidthMm and DepthMm stay 0 until
        /// then.
        /// </summary>
        public double WidthMm { get; private set; }
        public double DepthMm { get; private set; }
        public BeamType SelectedBeamType { get; private set; }
        public DrawReference DrawReference { get; private set; }

        public BeamDefinitionDialog(
            double initialWidthMm = 300,
            double initialDepthMm = 600,
            BeamType initialBeamType = BeamType.StandardBeam,
            DrawReference initialDrawReference = DrawReference.Centerline)
        {
            InitializeComponent();

            BeamTypeCombo.Items.Add(new ComboBoxItem { Content = "Typical Beam" });
            BeamTypeCombo.Items.Add(new ComboBoxItem { Content = "Spandrel Beam" });
            BeamTypeCombo.Items.Add(new ComboBoxItem { Content = "Tie Beam" });
            // Positions must follow the Items order above, and Ok_Click reverses this same table.
            // StandardBeam and any unlisted type select index 0.
            BeamTypeCombo.SelectedIndex = initialBeamType switch {
                BeamType.SpandrelBeam => 1,
                BeamType.TieBeam => 2,
                _ => 0
            };

            // "F0" rounds to whole millimetres, so 300.6 shows as "301" and comes back as 301 if
            // accepted unedited.
            WidthBox.Text = initialWidthMm.ToString("F0");
            DepthBox.Text = initialDepthMm.ToString("F0");

            DrawRefCombo.Items.Add(new ComboBoxItem { Content = "Centerline" });
            DrawRefCombo.Items.Add(new ComboBoxItem { Content = "Left Edge" });
            DrawRefCombo.Items.Add(new ComboBoxItem { Content = "Right Edge" });
            DrawRefCombo.SelectedIndex = initialDrawReference switch {
                DrawReference.LeftEdge => 1,
                DrawReference.RightEdge => 2,
                _ => 0
            };
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            ErrorText.Text = string.Empty;
            // The check stops at the first failure, so a bad width hides any depth error.
            if (!TryParsePositive(WidthBox.Text, "Width") || !TryParsePositive(DepthBox.Text, "Depth")) return;
            // Parsing the same text again cannot fail here, since TryParse just accepted it.
            WidthMm = double.Parse(WidthBox.Text);
            DepthMm = double.Parse(DepthBox.Text);
            SelectedBeamType = BeamTypeCombo.SelectedIndex switch {
                1 => BeamType.SpandrelBeam,
                2 => BeamType.TieBeam,
                _ => BeamType.StandardBeam
            };
            DrawReference = DrawRefCombo.SelectedIndex switch {
                1 => DrawReference.LeftEdge,
                2 => DrawReference.RightEdge,
                _ => DrawReference.Centerline
            };
            DialogResult = true;
            Close();
        }

        private bool TryParsePositive(string text, string field)
        {
            // Empty or non-numeric text fails the parse, and "-5" or "0" parse but fail the
            // positivity test.
            if (!double.TryParse(text, out var v) || v <= 0)
            {
                ErrorText.Text = $"{field} must be a positive number.";
                return false;
            }
            return true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // The properties remain unassigned, so the caller should ignore them.
            DialogResult = false;
            Close();
        }
    }
}
