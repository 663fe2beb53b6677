/*
 * Window code-behind that loads its XAML layout and closes itself from a button click.
 */
using System.Windows;

namespace DorleVan
{
    public partial class AnalysisResultsChecks : Window
    {
        public AnalysisResultsChecks()
        {
            InitializeComponent();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e) => Close();
    }
}
