/*
 * Shows the column grouping page bound to the builder view model; the page closes the window
 * through CloseAction.
 */
using System.Windows;
using DorleVan.Builder.ViewModels;
using DorleVan.Builder.Views.Settings;

namespace DorleVan.Builder.Views
{
    public partial class ColumnGroupingWindow : Window
    {
        public ColumnGroupingWindow(BuilderViewModel bvm)
        {
            InitializeComponent();
            DataContext = bvm;
            PageHost.CloseAction = Close;
        }
    }
}
