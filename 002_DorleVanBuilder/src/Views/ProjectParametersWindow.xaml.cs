/*
 * Code-behind for a settings window: PageHost gets the window's Close as its CloseAction, and any
 * disposable DataContext is disposed once the window closes.
 */
using System;
using System.Windows;
using DorleVan.Builder.Views.Settings;

namespace DorleVan.Builder.Views
{
    public partial class ProjectParametersWindow : Window
    {
        public ProjectParametersWindow()
        {
            InitializeComponent();
            PageHost.CloseAction = Close;
            Closed += (_, _) => (DataContext as IDisposable)?.Dispose();
        }
    }
}
