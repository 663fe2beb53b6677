/*
 * Modal window that shows a list of BeamReportItem rows through its ResultView and closes when
 * that view requests it.
 */
using System.Collections.Generic;
using System.Windows;

namespace DorleVan
{
    public partial class ReportWindow : Window
    {
        public ReportWindow(List<BeamReportItem> reportItems)
        {
            InitializeComponent();
            ResultView.ShowResults(reportItems);
            ResultView.CloseRequested += (s, e) => Close();
        }
    }
}
