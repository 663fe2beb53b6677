/*
 * A settings panel for one element-materials sub-tab, chosen through the SubTab dependency
 * property. The panel also has dependency properties for a window-hosted flag and a command. A
 * host creates the view, sets SubTab and the other properties, and assigns CloseAction so the
 * close button can dismiss the panel. The view itself holds no other state.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DorleVan.Builder.Views.Settings;

public partial class ElementMaterialSettingsView : UserControl
{
    /// <summary>Sub-tab this instance presents.</summary>
    public static readonly DependencyProperty SubTabProperty =
        DependencyProperty.Register("SubTab", typeof(ElementMaterialsSubTab), typeof(ElementMaterialSettingsView), new PropertyMetadata(ElementMaterialsSubTab.ConcreteElements));

    /// <summary>
    /// Defaults to ConcreteElements when the host does not set it.
    /// </summary>
    public ElementMaterialsSubTab SubTab
    {
        get => (ElementMaterialsSubTab)GetValue(SubTabProperty);
        set => SetValue(SubTabProperty, value);
    }

    public static readonly DependencyProperty IsWindowHostedProperty =
        DependencyProperty.Register("IsWindowHosted", typeof(bool), typeof(ElementMaterialSettingsView), new PropertyMetadata(false));

    public bool IsWindowHosted
    {
        get => (bool)GetValue(IsWindowHostedProperty);
        set => SetValue(IsWindowHostedProperty, value);
    }

    /// <summary>
    /// Set by the host. While it is null, clicking close does nothing.
    /// </summary>
    public Action? CloseAction { get; set; }

    public static readonly DependencyProperty OpenLegacyCommandProperty =
        DependencyProperty.Register("OpenLegacyCommand", typeof(ICommand), typeof(ElementMaterialSettingsView), new PropertyMetadata(null));

    /// <summary>
    /// Null by default, so the view has no command until the host assigns one.
    /// </summary>
    public ICommand? OpenLegacyCommand
    {
        get => (ICommand?)GetValue(OpenLegacyCommandProperty);
        set => SetValue(OpenLegacyCommandProperty, value);
    }

    public ElementMaterialSettingsView()
    {
        InitializeComponent();
    }

    private void Close_Click(object sender, RoutedEventArgs e) => CloseAction?.Invoke();
}
