using System.Windows;

namespace DorleVan.Builder.Views
{
    /// <summary>
    /// Explains the column insertion points; opened from the column definition dialog.
    /// </summary>
    public partial class InsertionPointInfoWindow : Window
    {
        public InsertionPointInfoWindow()
        {
            InitializeComponent();
        }

        private void Close_Click(object sender, RoutedEventArgs e) => Close();
    }
}
