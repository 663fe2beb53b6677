/*
 * Code-behind for a settings control whose only logic is a click handler that runs the host's
 * CloseAction, if one is set.
 */
using System.Windows;
using System.Windows.Controls;

namespace DorleVan.Builder.Views.Settings;

public partial class RftSettingsView : UserControl
{
    public Action? CloseAction { get; set; }

    public RftSettingsView() => InitializeComponent();

    private void Close_Click(object sender, RoutedEventArgs e) => CloseAction?.Invoke();
}
