using System.Windows;

namespace DorleVan.Builder.Views
{
    /// <summary>Asks for the real distance, in metres, between two points picked on the PDF background.</summary>
    public partial class PdfCalibrationDialog : Window
    {
        public double RealDistanceMeters { get; private set; }

        /// <param name="prompt">The question to show; null asks for the distance between the two picked points.</param>
        public PdfCalibrationDialog(string? prompt)
        {
            InitializeComponent();
            PromptText.Text = prompt ?? "Real distance between the two points (meters):";
            Loaded += (_, _) => DistanceBox.Focus();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // A scale comes from dividing by this distance, so only a positive number is taken; otherwise the
            // dialog stays open.
            if (!double.TryParse(DistanceBox.Text, out double d) || d <= 0)
            {
                ErrorText.Visibility = Visibility.Visible;
                return;
            }
            RealDistanceMeters = d;
            DialogResult = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e) => DialogResult = false;
    }
}
