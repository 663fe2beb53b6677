using System.Collections.Generic;
using System.Windows;

namespace DorleVan.Builder.Views
{
    /// <summary>
    /// Asks for a pile's diameter, length and level before the plan places it.
    /// </summary>
    public partial class PileDefinitionDialog : Window
    {
        /// <summary>
        /// Filled only when OK passes validation. LevelName is empty when no level is chosen, and
        /// the plan then places the pile on the active level.
        /// </summary>
        public double DiameterMm { get; private set; }
        public double LengthMm { get; private set; }
        public string LevelName { get; private set; } = string.Empty;

        public PileDefinitionDialog(IEnumerable<string> levelNames, double initialDiameterMm, double initialLengthMm, string initialLevelName)
        {
            InitializeComponent();
            foreach (var ln in levelNames)
                LevelCombo.Items.Add(ln);
            // A level name not in the list leaves the combo with no selection.
            LevelCombo.SelectedItem = initialLevelName;
            DiameterBox.Text = initialDiameterMm.ToString("F0");
            LengthBox.Text = initialLengthMm.ToString("F0");
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            ErrorText.Text = string.Empty;
            if (!double.TryParse(DiameterBox.Text, out var d) || d <= 0)
            {
                ErrorText.Text = "Diameter must be a positive number.";
                return;
            }
            if (!double.TryParse(LengthBox.Text, out var l) || l <= 0)
            {
                ErrorText.Text = "Length must be a positive number.";
                return;
            }

            DiameterMm = d;
            LengthMm = l;
            LevelName = LevelCombo.SelectedItem?.ToString() ?? string.Empty;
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
