using System.Windows;

namespace DorleVan.Builder.Views
{
    /// <summary>Asks for the world point (metres) that the picked PDF point is moved to.</summary>
    public partial class PdfInsertionPointDialog : Window
    {
        public double TargetX { get; private set; }
        public double TargetY { get; private set; }

        public PdfInsertionPointDialog()
        {
            InitializeComponent();
            Loaded += (_, _) => { XBox.SelectAll(); XBox.Focus(); };
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // Both values are needed; a box that is not a number keeps the dialog open.
            if (!double.TryParse(XBox.Text, out double x) || !double.TryParse(YBox.Text, out double y))
            {
                ErrorText.Visibility = Visibility.Visible;
                return;
            }
            TargetX = x;
            TargetY = y;
            DialogResult = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e) => DialogResult = false;
    }
}
