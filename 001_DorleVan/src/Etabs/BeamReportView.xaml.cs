using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace DorleVan
{
    /// <summary>The beam comparison's rows in a grid, with a Close button that asks the host to close it.</summary>
    public partial class BeamReportView : UserControl
    {
        public BeamReportView()
        {
            InitializeComponent();
        }

        public event EventHandler CloseRequested;

        public void ShowResults(List<BeamReportItem> items)
        {
            ResultsGrid.ItemsSource = items;
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            CloseRequested?.Invoke(this, EventArgs.Empty);
        }
    }
}
