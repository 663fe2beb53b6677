/*
 * A settings panel with two dependency properties for its host to set: a window-hosted flag, false
 * by default, and a command, null by default. Its close button calls whatever delegate the host
 * assigns. The host can also discard an unfinished edit in the cover grid before the panel goes
 * away.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DorleVan.Builder.Views.Settings;

public partial class CoverSettingsView : UserControl
{
    public static readonly DependencyProperty IsWindowHostedProperty =
        DependencyProperty.Register("IsWindowHosted", typeof(bool), typeof(CoverSettingsView), new PropertyMetadata(false));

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
        DependencyProperty.Register("OpenLegacyCommand", typeof(ICommand), typeof(CoverSettingsView), new PropertyMetadata(null));

    public ICommand? OpenLegacyCommand
    {
        get => (ICommand?)GetValue(OpenLegacyCommandProperty);
        set => SetValue(OpenLegacyCommandProperty, value);
    }

    public CoverSettingsView()
    {
        InitializeComponent();
    }

    public void CancelPendingEdit()
    {
        // Cancels the cell edit first and then the row edit, so neither a half-typed cell value
        // nor a pending row edit is kept.
        CoverGridCtl.CancelEdit(DataGridEditingUnit.Cell);
        CoverGridCtl.CancelEdit(DataGridEditingUnit.Row);
    }

    private void Close_Click(object sender, RoutedEventArgs e) => CloseAction?.Invoke();
}
