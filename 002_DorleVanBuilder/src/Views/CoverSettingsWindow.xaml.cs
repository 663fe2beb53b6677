/*
 * Shows cover settings bound to the given view model. The page closes the window via CloseAction,
 * and closing disposes the view model if it is IDisposable.
 */
using System;
using System.Windows;
using DorleVan.Builder.ViewModels;
using DorleVan.Builder.Views.Settings;

namespace DorleVan.Builder.Views
{
    public partial class CoverSettingsWindow : Window
    {
        public CoverSettingsWindow(CoverSettingsViewModel vm)
        {
            InitializeComponent();
            DataContext     = vm;
            PageHost.CloseAction = Close;
            Closed += (_, _) => (DataContext as IDisposable)?.Dispose();
        }
    }
}
