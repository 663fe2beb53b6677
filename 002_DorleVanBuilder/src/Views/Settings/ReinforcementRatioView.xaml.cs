/*
 * Code-behind for a reinforcement-ratio settings control that exposes a window-hosted flag
 * (default false) and a command (default null) as dependency properties. Its only logic is a click
 * handler that runs the CloseAction delegate the host assigns.
 */
using System.Windows;
using System.Windows.Controls;

namespace DorleVan.Builder.Views.Settings;

public partial class ReinforcementRatioView : UserControl
{
    public static readonly DependencyProperty IsWindowHostedProperty =
        DependencyProperty.Register(nameof(IsWindowHosted), typeof(bool), typeof(ReinforcementRatioView),
            new PropertyMetadata(false));

    public bool IsWindowHosted
    {
        get => (bool)GetValue(IsWindowHostedProperty);
        set => SetValue(IsWindowHostedProperty, value);
    }

    public Action? CloseAction { get; set; }

    public static readonly DependencyProperty OpenLegacyCommandProperty =
        DependencyProperty.Register(nameof(OpenLegacyCommand), typeof(System.Windows.Input.ICommand),
            typeof(ReinforcementRatioView),
            new PropertyMetadata(null));

    public System.Windows.Input.ICommand OpenLegacyCommand
    {
        get => (System.Windows.Input.ICommand)GetValue(OpenLegacyCommandProperty);
        set => SetValue(OpenLegacyCommandProperty, value);
    }

    public ReinforcementRatioView() => InitializeComponent();

    /// <summary>
    /// The click does nothing when CloseAction was never set.
    /// </summary>
    private void Close_Click(object sender, RoutedEventArgs e) => CloseAction?.Invoke();
}
