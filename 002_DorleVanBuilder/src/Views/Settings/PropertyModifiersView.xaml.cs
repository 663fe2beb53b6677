/*
 * Code-behind for a property-modifier settings control that holds two data grids, FrameGrid and
 * AreaGrid. It exposes dependency properties for a window-hosted flag (default false), the
 * selected sub-tab (default FrameElements) and a command (default null). The host can call
 * CancelPendingEdit to throw away unfinished grid edits. Closing goes through the CloseAction
 * delegate that the host assigns.
 */
using System.Windows;
using System.Windows.Controls;

namespace DorleVan.Builder.Views.Settings;

/// <summary>Property Modifiers — Frame Elements vs Areas sub-tabs.</summary>
public partial class PropertyModifiersView : UserControl
{
    public static readonly DependencyProperty IsWindowHostedProperty =
        DependencyProperty.Register(nameof(IsWindowHosted), typeof(bool), typeof(PropertyModifiersView),
            new PropertyMetadata(false));

    /// <summary>
    /// The sub-tab defaults to FrameElements, so a control whose host never sets SubTab opens on
    /// the frame-elements grid side.
    /// </summary>
    public static readonly DependencyProperty SubTabProperty =
        DependencyProperty.Register(nameof(SubTab), typeof(PropertyModifiersSubTab), typeof(PropertyModifiersView),
            new PropertyMetadata(PropertyModifiersSubTab.FrameElements));

    public bool IsWindowHosted
    {
        get => (bool)GetValue(IsWindowHostedProperty);
        set => SetValue(IsWindowHostedProperty, value);
    }

    public PropertyModifiersSubTab SubTab
    {
        get => (PropertyModifiersSubTab)GetValue(SubTabProperty);
        set => SetValue(SubTabProperty, value);
    }

    public Action? CloseAction { get; set; }

    public static readonly DependencyProperty OpenLegacyCommandProperty =
        DependencyProperty.Register(nameof(OpenLegacyCommand), typeof(System.Windows.Input.ICommand),
            typeof(PropertyModifiersView),
            new PropertyMetadata(null));

    public System.Windows.Input.ICommand OpenLegacyCommand
    {
        get => (System.Windows.Input.ICommand)GetValue(OpenLegacyCommandProperty);
        set => SetValue(OpenLegacyCommandProperty, value);
    }

    public PropertyModifiersView() => InitializeComponent();

    /// <summary>Cancels any pending cell and row edit in both grids.</summary>
    public void CancelPendingEdit()
    {
        // Each grid has its cell edit cancelled and then its row edit, FrameGrid first and then
        // AreaGrid. Neither grid keeps an open editor or an uncommitted row after the host calls
        // this.
        FrameGrid.CancelEdit(DataGridEditingUnit.Cell);
        FrameGrid.CancelEdit(DataGridEditingUnit.Row);
        AreaGrid.CancelEdit(DataGridEditingUnit.Cell);
        AreaGrid.CancelEdit(DataGridEditingUnit.Row);
    }

    /// <summary>
    /// Runs the host's CloseAction if one was set; otherwise the click has no effect.
    /// </summary>
    private void Close_Click(object sender, RoutedEventArgs e) => CloseAction?.Invoke();
}
