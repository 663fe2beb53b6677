using System;
using System.Windows;
using DorleVan.Builder.ViewModels;
using DorleVan.Builder.Views.Settings;

namespace DorleVan.Builder.Views
{
    /// <summary>
    /// Hosts <see cref="ElementMaterialSettingsView"/> as a dialog bound to the given
    /// <see cref="ElementMaterialSettingsViewModel"/>, which is disposed when the window closes.
    /// </summary>
    public partial class ElementMaterialSettingsWindow : Window
    {
        public ElementMaterialSettingsWindow(ElementMaterialSettingsViewModel vm)
        {
            InitializeComponent();
            // Bound before the page gets its close action.
            DataContext = vm;
            PageHost.CloseAction = Close;
            // Disposes the passed view model on close, so the caller must not reuse it after the
            // window closes.
            Closed += (_, _) => (DataContext as IDisposable)?.Dispose();
        }
    }
}
