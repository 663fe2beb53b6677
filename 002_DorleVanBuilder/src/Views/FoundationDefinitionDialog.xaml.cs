/*
 * Edits a foundation definition. For every type it holds the type and thickness, with width and
 * length for isolated footings and a draw reference for strip footings. The constructor fills both
 * combos in code, maps the initial enum values to combo indexes and writes the initial sizes with
 * no decimals. UpdateFieldVisibility shows only the fields the selected type uses and runs again
 * on every type change. Ok_Click maps the indexes back to enum values, checks the input and sets
 * the read-only results only when the input is valid.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.Views
{
    public partial class FoundationDefinitionDialog : Window
    {
        public double ThicknessMm { get; private set; }
        public double WidthMm { get; private set; }
        public double LengthMm { get; private set; }
        public DrawReference DrawReference { get; private set; }
        public FoundationType FoundationType { get; private set; }

        public FoundationDefinitionDialog(
            FoundationType initialType = FoundationType.IsolatedFooting,
            double initialThicknessMm = 500.0,
            double initialWidthMm = 1000.0,
            double initialLengthMm = 1000.0,
            DrawReference initialDrawRef = DrawReference.Centerline)
        {
            InitializeComponent();

            FoundationTypeCombo.Items.Add(new ComboBoxItem { Content = "Isolated Footing" });
            FoundationTypeCombo.Items.Add(new ComboBoxItem { Content = "Strip Footing" });
            FoundationTypeCombo.Items.Add(new ComboBoxItem { Content = "Pile Cap" });
            FoundationTypeCombo.Items.Add(new ComboBoxItem { Content = "Raft" });
            // These indexes must match the order the items were added above. Any type not listed
            // falls back to Isolated Footing at index 0.
            FoundationTypeCombo.SelectedIndex = initialType switch
            {
                FoundationType.StripFooting => 1,
                FoundationType.PileCap => 2,
                FoundationType.Raft => 3,
                _ => 0
            };
            ApplyComboStyle(FoundationTypeCombo);

            // "F0" rounds to whole millimetres, so 500.6 is shown as "501".
            ThicknessBox.Text = initialThicknessMm.ToString("F0");
            WidthBox.Text = initialWidthMm.ToString("F0");
            LengthBox.Text = initialLengthMm.ToString("F0");

            DrawRefCombo.Items.Add("Centerline");
            DrawRefCombo.Items.Add("Left Edge");
            DrawRefCombo.Items.Add("Right Edge");
            DrawRefCombo.SelectedIndex = initialDrawRef switch
            {
                DrawReference.LeftEdge => 1,
                DrawReference.RightEdge => 2,
                _ => 0
            };
            ApplyComboStyle(DrawRefCombo);

            UpdateFieldVisibility();
        }

        /// <summary>
        /// Sets the background, foreground and border brushes from fixed hex colour strings, and
        /// fixes the combo height at 28.
        /// </summary>
        private void ApplyComboStyle(ComboBox cb)
        {
            cb.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#0A1520"));
            cb.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#EAF2FF"));
            cb.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1E3048"));
            cb.Height = 28;
        }

        private void FoundationTypeCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateFieldVisibility();
        }

        private void UpdateFieldVisibility()
        {
            // This index-to-type mapping is repeated in Ok_Click and must stay in step with the
            // constructor's item order.
            FoundationType selType = FoundationTypeCombo.SelectedIndex switch
            {
                1 => FoundationType.StripFooting,
                2 => FoundationType.PileCap,
                3 => FoundationType.Raft,
                _ => FoundationType.IsolatedFooting,
            };

            // Width and length are shown only for isolated footings, and the draw reference only
            // for strip footings.
            WidthPanel.Visibility = selType == FoundationType.IsolatedFooting ? Visibility.Visible : Visibility.Collapsed;
            LengthPanel.Visibility = selType == FoundationType.IsolatedFooting ? Visibility.Visible : Visibility.Collapsed;
            DrawRefPanel.Visibility = selType == FoundationType.StripFooting ? Visibility.Visible : Visibility.Collapsed;
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            // Clears any earlier message, so the text shown always belongs to the current attempt.
            ErrorText.Text = string.Empty;
            // Text that cannot be parsed, and values of zero or less, are both rejected.
            if (!double.TryParse(ThicknessBox.Text, out double t) || t <= 0)
            {
                ErrorText.Text = "Thickness must be a positive number.";
                return;
            }

            FoundationType selType = FoundationTypeCombo.SelectedIndex switch
            {
                1 => FoundationType.StripFooting,
                2 => FoundationType.PileCap,
                3 => FoundationType.Raft,
                _ => FoundationType.IsolatedFooting,
            };

            // Other types skip the width and length checks and always return 1000 for each. For
            // example, a Raft with "abc" in WidthBox still succeeds with WidthMm 1000.
            double w = 1000.0, l = 1000.0;
            if (selType == FoundationType.IsolatedFooting)
            {
                if (!double.TryParse(WidthBox.Text, out w) || w <= 0)
                {
                    ErrorText.Text = "Width must be a positive number.";
                    return;
                }
                if (!double.TryParse(LengthBox.Text, out l) || l <= 0)
                {
                    ErrorText.Text = "Length must be a positive number.";
                    return;
                }
            }

            ThicknessMm = t;
            WidthMm = w;
            LengthMm = l;
            FoundationType = selType;
            // This is read from the combo even when its panel is hidden, so a Raft still returns
            // whatever reference was last selected.
            DrawReference = DrawRefCombo.SelectedIndex switch
            {
                1 => DrawReference.LeftEdge,
                2 => DrawReference.RightEdge,
                _ => DrawReference.Centerline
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
