/*
 * Hosts a settings view whose cancel button hands closing back to whatever host assigned
 * CloseAction.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace DorleVan.Builder.Views.Settings
{
    public partial class BaseRestraintView : UserControl
    {
        public Action CloseAction { get; set; }

        public BaseRestraintView()
        {
            InitializeComponent();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // If no host set CloseAction, cancel does nothing.
            CloseAction?.Invoke();
        }
    }
}
