using System;
using System.Windows;
using DorleVan.Builder.Views.Settings;

namespace DorleVan.Builder.Views
{
    /// <summary>
    /// Hosts <see cref="LevelManagerView"/> as a dialog. The page closes this window, and the
    /// window's data context is disposed when it closes.
    /// </summary>
    public partial class LevelManagerWindow : Window
    {
        public LevelManagerWindow()
        {
            InitializeComponent();
            PageHost.CloseAction = Close;
            Closed += (_, _) => (DataContext as IDisposable)?.Dispose();
        }
    }
}
