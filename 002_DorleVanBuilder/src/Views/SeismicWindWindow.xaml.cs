/*
 * Gives PageHost the window's Close as its CloseAction, and on Closed disposes the DataContext if
 * it implements IDisposable.
 */
using System;
using System.Windows;
using DorleVan.Builder.Views.Settings;

namespace DorleVan.Builder.Views
{
    public partial class SeismicWindWindow : Window
    {
        public SeismicWindWindow()
        {
            InitializeComponent();
            PageHost.CloseAction = Close;
            Closed += (_, _) => (DataContext as IDisposable)?.Dispose();
        }
    }
}
