/*
 * A settings panel with two dependency properties for its host to set: a window-hosted flag, false
 * by default, and a command, null by default. Its close button calls the delegate the host
 * assigns. Check box clicks in the panel are marked handled in place.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DorleVan.Builder.Views.Settings;

public partial class DrawingOutputSetupView : UserControl
{
    public static readonly DependencyProperty IsWindowHostedProperty =
        DependencyProperty.Register("IsWindowHosted", typeof(bool), typeof(DrawingOutputSetupView), new PropertyMetadata(false));

    public bool IsWindowHosted
    {
        get => (bool)GetValue(IsWindowHostedProperty);
        set => SetValue(IsWindowHostedProperty, value);
    }

    /// <summary>
    /// Set by the host. While it is null, the close button does nothing.
    /// </summary>
    public Action? CloseAction { get; set; }

    public static readonly DependencyProperty OpenLegacyCommandProperty =
        DependencyProperty.Register("OpenLegacyCommand", typeof(ICommand), typeof(DrawingOutputSetupView), new PropertyMetadata(null));

    public ICommand? OpenLegacyCommand
    {
        get => (ICommand?)GetValue(OpenLegacyCommandProperty);
        set => SetValue(OpenLegacyCommandProperty, value);
    }

    public DrawingOutputSetupView()
    {
        InitializeComponent();
    }

    private void CloseButton_Click(object sender, RoutedEventArgs e) => CloseAction?.Invoke();

    /// <summary>
    /// Marking the click handled stops it from travelling further along its routed-event route to
    /// the panel's ancestors.
    /// </summary>
    private void CheckBox_Click(object sender, RoutedEventArgs e) => e.Handled = true;
}
