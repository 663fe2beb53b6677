using System;
using System.Windows;
using DorleVan.Builder.ViewModels;
using DorleVan.Builder.Views.Settings;

namespace DorleVan.Builder.Views
{
    /// <summary>
    /// Hosts <see cref="GridManagerView"/> as a dialog. The page closes this window,
    /// and the window's data context is disposed when it closes.
    /// </summary>
    public partial class GridManagerWindow : Window
    {
        public GridManagerWindow()
        {
            InitializeComponent();
            PageHost.CloseAction = Close;
            // Disposes the data context on close only if it implements IDisposable. It is not
            // assigned here.
            Closed += (_, _) => (DataContext as IDisposable)?.Dispose();
        }
    }
}
