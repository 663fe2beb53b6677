/*
 * Shows a caller-supplied view model as DataContext and lets PageHost close the window through
 * Close. On Closed, the view model is disposed if it implements IDisposable.
 */
using System;
using System.Windows;
using DorleVan.Builder.Views.Settings;
using DorleVan.Builder.ViewModels;

namespace DorleVan.Builder.Views
{
    public partial class PropertyModifiersWindow : Window
    {
        public PropertyModifiersWindow(PropertyModifiersViewModel vm)
        {
            InitializeComponent();
            DataContext = vm;
            PageHost.CloseAction = Close;
            Closed += (_, _) => (DataContext as IDisposable)?.Dispose();
        }
    }
}
