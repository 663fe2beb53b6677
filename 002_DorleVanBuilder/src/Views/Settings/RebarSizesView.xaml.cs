/*
 * Code-behind for a rebar-size table control that sends user actions to a RebarSizesViewModel. The
 * delete click passes the grid's selected row to the view model's delete command. The cell-edit
 * hook catches committed edits to the BarId column and applies them through the view model's
 * TryApplyBarIdEdit. If that call rejects the edit, the handler keeps the cell in edit mode and
 * shows the error in ValidationMessage. Other columns commit through their bindings as usual.
 */
using System.Windows;
using System.Windows.Controls;
using DorleVan.Builder.ViewModels;

namespace DorleVan.Builder.Views.Settings;

/// <summary>Rebar Sizes — rebar table with bar ID renames.</summary>
public partial class RebarSizesView : UserControl
{
    public static readonly DependencyProperty IsWindowHostedProperty =
        DependencyProperty.Register(nameof(IsWindowHosted), typeof(bool), typeof(RebarSizesView),
            new PropertyMetadata(false));

    public bool IsWindowHosted
    {
        get => (bool)GetValue(IsWindowHostedProperty);
        set => SetValue(IsWindowHostedProperty, value);
    }

    public Action? CloseAction { get; set; }

    public static readonly DependencyProperty OpenLegacyCommandProperty =
        DependencyProperty.Register(nameof(OpenLegacyCommand), typeof(System.Windows.Input.ICommand),
            typeof(RebarSizesView),
            new PropertyMetadata(null));

    public System.Windows.Input.ICommand OpenLegacyCommand
    {
        get => (System.Windows.Input.ICommand)GetValue(OpenLegacyCommandProperty);
        set => SetValue(OpenLegacyCommandProperty, value);
    }

    public RebarSizesView() => InitializeComponent();

    /// <summary>Cancels any pending cell and row edit in the rebar grid.</summary>
    public void CancelPendingEdit()
    {
        RebarGrid.CancelEdit(DataGridEditingUnit.Cell);
        RebarGrid.CancelEdit(DataGridEditingUnit.Row);
    }

    private void DeleteSelected_Click(object sender, RoutedEventArgs e)
    {
        // When no row is selected, or the selection is not a RebarSize, the command receives null.
        if (DataContext is RebarSizesViewModel vm)
            vm.DeleteSelectedCommand.Execute(RebarGrid.SelectedItem as Models.RebarSize);
    }

    private void Close_Click(object sender, RoutedEventArgs e) => CloseAction?.Invoke();

    private void RebarGrid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
    {
        // Only commits are checked; a cancelled edit just reverts and needs no validation.
        if (e.EditAction != DataGridEditAction.Commit) return;
        if (DataContext is not RebarSizesViewModel vm) return;
        if (e.Row?.Item is not Models.RebarSize row) return;
        // Only bound columns with a plain Binding can be matched by path, so template columns and
        // other binding kinds are passed over.
        if (e.Column is not DataGridBoundColumn bound || bound.Binding is not System.Windows.Data.Binding binding)
            return;
        // Only the BarId column goes through the view model; any other column's edit falls through
        // to its normal binding commit.
        if (binding.Path?.Path != nameof(Models.RebarSize.BarId)) return;

        // An editor that is not a TextBox counts as empty text.
        var newText = (e.EditingElement as TextBox)?.Text ?? string.Empty;
        // If TryApplyBarIdEdit fails, cancelling keeps the editor open with the rejected text, and
        // the error goes to ValidationMessage.
        if (!vm.TryApplyBarIdEdit(row, newText, out var err))
        {
            e.Cancel = true;
            vm.ValidationMessage = err;
            return;
        }

        // After a successful apply, if row.BarId differs from the typed text, the editor is
        // overwritten with row.BarId. The binding commit that follows then writes back the row's
        // value, not the raw input.
        if (e.EditingElement is TextBox tb && !string.Equals(tb.Text, row.BarId, StringComparison.Ordinal))
            tb.Text = row.BarId;
    }
}
