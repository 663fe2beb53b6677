/*
 * Code-behind for a usage settings control that a window can host. It exposes a window-hosted flag
 * and a command as bindable properties, takes a close callback from its host, and can discard
 * pending grid edits.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DorleVan.Builder.Views.Settings;

public partial class UsageManagerView : UserControl
{
    public static readonly DependencyProperty IsWindowHostedProperty =
        DependencyProperty.Register(nameof(IsWindowHosted), typeof(bool), typeof(UsageManagerView), new PropertyMetadata(false));

    public bool IsWindowHosted
    {
        get => (bool)GetValue(IsWindowHostedProperty);
        set => SetValue(IsWindowHostedProperty, value);
    }

    /// <summary>
    /// Supplied by the host. The close button only invokes it, so if no callback is set, clicking
    /// close does nothing.
    /// </summary>
    public Action? CloseAction { get; set; }

    public static readonly DependencyProperty OpenLegacyCommandProperty =
        DependencyProperty.Register(nameof(OpenLegacyCommand), typeof(ICommand), typeof(UsageManagerView), new PropertyMetadata(null));

    public ICommand? OpenLegacyCommand
    {
        get => (ICommand?)GetValue(OpenLegacyCommandProperty);
        set => SetValue(OpenLegacyCommandProperty, value);
    }

    public UsageManagerView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// The cell edit is cancelled before the row edit, so both levels of an edit in progress are
    /// dropped.
    /// </summary>
    public void CancelPendingEdit()
    {
        UsageGrid.CancelEdit(DataGridEditingUnit.Cell);
        UsageGrid.CancelEdit(DataGridEditingUnit.Row);
    }

    private void Close_Click(object sender, RoutedEventArgs e) => CloseAction?.Invoke();
}
