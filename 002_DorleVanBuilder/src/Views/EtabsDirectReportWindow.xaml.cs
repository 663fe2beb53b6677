using System.Windows;

namespace DorleVan.Builder.Views
{
    /// <summary>
    /// Passive report dialog: shows the given report text under the given title.
    /// </summary>
    public partial class EtabsDirectReportWindow : Window
    {
        public EtabsDirectReportWindow(string title, string report)
        {
            InitializeComponent();
            Title = title;
            // The report is shown as plain text.
            ReportBox.Text = report;
        }

        /// <summary>
        /// Closes without setting DialogResult, so the report returns no answer.
        /// </summary>
        private void Close_Click(object sender, RoutedEventArgs e) => Close();
    }
}
