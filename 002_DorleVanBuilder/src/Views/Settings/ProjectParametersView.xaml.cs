/*
 * Code-behind for a settings control that adds two dependency properties a host can set or bind: a
 * window-hosted flag that defaults to false and a command that defaults to null. It also holds a
 * CloseAction delegate that the click handler runs, so the host decides what closing means.
 */
using System.Windows;
using System.Windows.Controls;

namespace DorleVan.Builder.Views.Settings;

public partial class ProjectParametersView : UserControl
{
    public static readonly DependencyProperty IsWindowHostedProperty =
        DependencyProperty.Register(nameof(IsWindowHosted), typeof(bool), typeof(ProjectParametersView),
            new PropertyMetadata(false));

    public static readonly DependencyProperty OpenLegacyCommandProperty =
        DependencyProperty.Register(nameof(OpenLegacyCommand), typeof(System.Windows.Input.ICommand),
            typeof(ProjectParametersView),
            new PropertyMetadata(null));

    public bool IsWindowHosted
    {
        get => (bool)GetValue(IsWindowHostedProperty);
        set => SetValue(IsWindowHostedProperty, value);
    }

    public Action? CloseAction { get; set; }

    public System.Windows.Input.ICommand OpenLegacyCommand
    {
        get => (System.Windows.Input.ICommand)GetValue(OpenLegacyCommandProperty);
        set => SetValue(OpenLegacyCommandProperty, value);
    }

    public ProjectParametersView() => InitializeComponent();

    /// <summary>
    /// If the host never set CloseAction, the click does nothing.
    /// </summary>
    private void Close_Click(object sender, RoutedEventArgs e) => CloseAction?.Invoke();
}
