/*
 * Shows a caller-supplied RebarSizesViewModel and lets PageHost close the window; the view model
 * is not disposed on close.
 */
using System.Windows;
using DorleVan.Builder.Views.Settings;
using DorleVan.Builder.ViewModels;

namespace DorleVan.Builder.Views
{
    public partial class RftSettingsWindow : Window
    {
        public RftSettingsWindow(RebarSizesViewModel vm)
        {
            InitializeComponent();
            DataContext = vm;
            PageHost.CloseAction = Close;
        }
    }
}
