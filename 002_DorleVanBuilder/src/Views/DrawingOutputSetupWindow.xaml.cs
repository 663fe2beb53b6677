using System;
using System.Windows;
using DorleVan.Builder.Models;
using DorleVan.Builder.ViewModels;
using DorleVan.Builder.Views.Settings;

namespace DorleVan.Builder.Views
{
    /// <summary>
    /// Hosts <see cref="DrawingOutputSetupView"/> as a dialog. The page closes this window,
    /// and the window's data context is disposed when it closes.
    /// </summary>
    public partial class DrawingOutputSetupWindow : Window
    {
        public DrawingOutputSetupWindow()
        {
            InitializeComponent();
            PageHost.CloseAction = Close;
            // The data context is not assigned here. Whatever object ends up there is disposed on
            // close, but only if it implements IDisposable.
            Closed += (_, _) => (DataContext as IDisposable)?.Dispose();
        }
    }
}
