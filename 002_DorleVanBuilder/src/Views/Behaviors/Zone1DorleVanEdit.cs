using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Threading;

namespace DorleVan.Builder.Views.Behaviors
{
    /// <summary>
    /// Attached behaviour for a DataGrid. Enabled on the grid hooks its mouse and text handlers;
    /// OpenDropDown, NeverAutoEdit and TypeToEdit are read from the columns, not from the grid.
    /// </summary>
    public static class Zone1DorleVanEdit
    {
        // ----------------------------------------------------------------------
        // Attached properties
        // ----------------------------------------------------------------------

        public static readonly DependencyProperty EnabledProperty =
            DependencyProperty.RegisterAttached("Enabled", typeof(bool), typeof(Zone1DorleVanEdit),
                new PropertyMetadata(false, OnEnabledChanged));

        public static void SetEnabled(DependencyObject o, bool v) => o.SetValue(EnabledProperty, v);
        public static bool GetEnabled(DependencyObject o) => (bool)o.GetValue(EnabledProperty);

        public static readonly DependencyProperty OpenDropDownProperty =
            DependencyProperty.RegisterAttached("OpenDropDown", typeof(bool), typeof(Zone1DorleVanEdit),
                new PropertyMetadata(false));

        public static void SetOpenDropDown(DependencyObject o, bool v) => o.SetValue(OpenDropDownProperty, v);
        public static bool GetOpenDropDown(DependencyObject o) => (bool)o.GetValue(OpenDropDownProperty);

        public static readonly DependencyProperty NeverAutoEditProperty =
            DependencyProperty.RegisterAttached("NeverAutoEdit", typeof(bool), typeof(Zone1DorleVanEdit),
                new PropertyMetadata(false));

        public static void SetNeverAutoEdit(DependencyObject o, bool v) => o.SetValue(NeverAutoEditProperty, v);
        public static bool GetNeverAutoEdit(DependencyObject o) => (bool)o.GetValue(NeverAutoEditProperty);

        public static readonly DependencyProperty TypeToEditProperty =
            DependencyProperty.RegisterAttached("TypeToEdit", typeof(bool), typeof(Zone1DorleVanEdit),
                new PropertyMetadata(false));

        public static void SetTypeToEdit(DependencyObject o, bool v) => o.SetValue(TypeToEditProperty, v);
        public static bool GetTypeToEdit(DependencyObject o) => (bool)o.GetValue(TypeToEditProperty);

        private static void OnEnabledChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            if (o is not DataGrid grid)
                return;

            // Unhook before hooking, so setting Enabled to true twice still leaves exactly one
            // handler of each kind, and setting it to false leaves none.
            grid.PreviewMouseLeftButtonDown -= OnPreviewMouseLeftButtonDown;
            grid.PreviewTextInput -= OnPreviewTextInputToEdit;

            if ((bool)e.NewValue)
            {
                grid.PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
                grid.PreviewTextInput += OnPreviewTextInputToEdit;
            }
        }

        /// <summary>
        /// Typing a single printable character into a current cell that is not editing starts
        /// the edit and forwards the character to the cell's TextBox. Only columns that opted in
        /// via Zone1DorleVanEdit.TypeToEdit="True" take part, and never on a read-only grid,
        /// column or cell.
        /// </summary>
        private static void OnPreviewTextInputToEdit(object sender, TextCompositionEventArgs e)
        {
            if (sender is not DataGrid grid)
                return;

            if (grid.IsReadOnly)
                return;

            string text = e.Text;
            // Only a single printable character qualifies. Control characters such as backspace,
            // tab or Enter, and multi-character compositions, pass to the grid unchanged.
            if (string.IsNullOrEmpty(text) || text.Length != 1 || char.IsControl(text[0]))
                return;

            DataGridColumn column = grid.CurrentColumn;
            if (column is null || column.IsReadOnly)
                return;

            if (!GetTypeToEdit(column))
                return;

            DataGridCell cell = CurrentCellContainer(grid, column);
            if (cell is null || cell.IsReadOnly || cell.IsEditing || !cell.IsEnabled)
                return;

            // If the grid refuses to begin the edit, the keystroke is not marked handled and
            // routes as usual.
            if (!grid.BeginEdit())
                return;
            // The original keystroke stops here because the editor doesn't exist yet. The
            // character is re-sent to the editor in the hop below.
            e.Handled = true;

            // Loaded priority runs after pending layout and render work, by which time the editing
            // template's TextBox has been generated.
            grid.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
            {
                // If the edit already ended before this hop runs, the typed character is dropped.
                if (!cell.IsEditing)
                    return;

                TextBox box = FindDescendant<TextBox>(cell);
                if (box is null || !box.IsEnabled || !box.IsVisible || box.IsReadOnly)
                    return;

                box.Focus();
                // Selecting everything first means the typed character replaces the old value
                // instead of being inserted into it.
                box.SelectAll();
                // Re-raise the character as PreviewTextInput on the box so that input filters
                // attached to the editor see it and can reject it by handling it. Raising only the
                // preview event inserts nothing by itself.
                var forward = new TextCompositionEventArgs(e.Device,
                    new TextComposition(InputManager.Current, box, text))
                {
                    RoutedEvent = TextCompositionManager.PreviewTextInputEvent,
                };
                box.RaiseEvent(forward);

                // A filter claimed the character, so nothing is inserted.
                if (forward.Handled)
                    return;
                // Overwrites the selection, which is the whole old text. Example: the cell holds
                // "12.5" and "7" is typed; the result is "7" with the caret at 1.
                box.SelectedText = text;
                box.CaretIndex = box.Text.Length;
            }));
        }

        // ----------------------------------------------------------------------
        // Cell lookup
        // ----------------------------------------------------------------------
        private static DataGridCell CurrentCellContainer(DataGrid grid, DataGridColumn column)
        {
            // No current item means there is no row container to look up.
            if (grid.CurrentItem is null)
                return null;
            // Null when the current row is virtualized and has no container.
            var row = grid.ItemContainerGenerator.ContainerFromItem(grid.CurrentItem) as DataGridRow;
            if (row is null)
                return null;
            DataGridCellsPresenter presenter = FindDescendant<DataGridCellsPresenter>(row);
            // Null when the row has no cells presenter yet or no cell container at the column's
            // index in grid.Columns.
            return presenter?.ItemContainerGenerator.ContainerFromIndex(grid.Columns.IndexOf(column)) as DataGridCell;
        }

        // ----------------------------------------------------------------------
        // Click gate (Zone 1 only)
        // ----------------------------------------------------------------------

        /// <summary>
        /// Decides what a left click on a cell does. With Ctrl or Shift held, on anything
        /// read-only or disabled, on a cell already editing, on a column that opted out, or on a
        /// row that was not already current, the click only selects. Otherwise it starts the edit
        /// and either opens the column's drop-down or focuses the TextBox.
        /// </summary>
        public static Zone1CellClickAction DecideClickAction(
            bool modifierHeld,
            bool gridIsReadOnly,
            bool cellIsReadOnly,
            bool cellIsEditing,
            bool cellIsEnabled,
            bool columnIsReadOnly,
            bool columnNeverAutoEdit,
            bool rowWasAlreadyCurrent,
            bool columnOpensDropDown)
        {
            // Ctrl and Shift clicks are left to the grid's own multi-select and range selection.
            if (modifierHeld)
                return Zone1CellClickAction.SelectOnly;
            if (gridIsReadOnly || cellIsReadOnly || !cellIsEnabled || columnIsReadOnly)
                return Zone1CellClickAction.SelectOnly;
            if (cellIsEditing)
                return Zone1CellClickAction.SelectOnly;
            if (columnNeverAutoEdit)
                return Zone1CellClickAction.SelectOnly;
            // The check compares rows only. A first click on a row just selects it, while a click
            // on another column of the current row still edits.
            if (!rowWasAlreadyCurrent)
                return Zone1CellClickAction.SelectOnly;
            return columnOpensDropDown
                ? Zone1CellClickAction.EditAndOpenDropDown
                : Zone1CellClickAction.EditAndFocusTextBox;
        }

        /// <summary>
        /// Which of the two re-issues the caller still owes after the click has been routed and
        /// one more dispatcher hop has passed. BeginEdit, when still owed, always runs before the
        /// focus hop — see <see cref="OnPreviewMouseLeftButtonDown"/>.
        /// </summary>
        public readonly record struct Zone1EditHopPlan(bool BeginEdit, bool RunFocusHop);

        /// <summary>
        /// Dispatcher hop 1, decided by everything observed after the routed click: BeginEdit()
        /// is owed only when the cell is not yet editing and grid.CurrentCell already points at
        /// this cell. The focus hop always follows.
        /// </summary>
        public static Zone1EditHopPlan PlanEditHops(bool cellIsEditing, bool gridCurrentCellAgrees)
            => new(BeginEdit: !cellIsEditing && gridCurrentCellAgrees, RunFocusHop: true);

        /// <summary>Dispatcher hop 2: focus the editor only when it can take input and doesn't have focus yet.</summary>
        public static bool ShouldFocusEditor(
            bool cellIsEditing,
            bool editorExists,
            bool editorIsEnabled,
            bool editorIsVisible,
            bool editorIsReadOnly,
            bool editorAlreadyFocused)
            => cellIsEditing && editorExists && editorIsEnabled && editorIsVisible
                && editorIsReadOnly == false
                && !editorAlreadyFocused;

        /// <summary>Dispatcher hop 2 for drop-down columns: open the editor's drop-down only when it is usable.</summary>
        public static bool ShouldOpenEditorDropDown(
            bool cellIsEditing,
            bool editorExists,
            bool editorIsEnabled,
            bool editorIsVisible)
            => cellIsEditing && editorExists && editorIsEnabled && editorIsVisible;

        /// <summary>
        /// Runs in the tunnelling phase, before the grid's own handling selects the cell and moves
        /// CurrentCell. The event is never marked handled, so that handling still runs.
        /// </summary>
        private static void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is not DataGrid grid)
                return;

            DataGridCell cell = FindCellUnlessBlocked(e.OriginalSource as DependencyObject);
            if (cell is null)
                return;

            DataGridColumn column = cell.Column;
            if (column is null)
                return;

            // Read now, before the grid moves CurrentItem to the clicked row; read after routing
            // it would nearly always match. Both sides are object, so == compares by reference.
            bool rowWasAlreadyCurrent = grid.CurrentItem is not null && grid.CurrentItem == cell.DataContext;

            Zone1CellClickAction action = DecideClickAction(
                (Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Shift)) != 0,
                grid.IsReadOnly,
                cell.IsReadOnly,
                cell.IsEditing,
                cell.IsEnabled,
                column.IsReadOnly,
                GetNeverAutoEdit(column),
                rowWasAlreadyCurrent,
                GetOpenDropDown(column));
            if (action == Zone1CellClickAction.SelectOnly)
                return;

            // Input priority lets the click finish routing through the grid, including the
            // CurrentCell update, before deciding anything.
            grid.Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
            {
                // BeginEdit acts on grid.CurrentCell, so it is only issued once CurrentCell is
                // this cell. Otherwise some other cell would start editing.
                Zone1EditHopPlan plan = PlanEditHops(cell.IsEditing,
                    grid.CurrentCell.Column == column && grid.CurrentCell.Item == cell.DataContext);
                if (plan.BeginEdit)
                    grid.BeginEdit();
                if (!plan.RunFocusHop)
                    return;

                // The second hop runs at Loaded so the editing template is built before its
                // ComboBox or TextBox is looked up.
                grid.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
                {
                    if (action == Zone1CellClickAction.EditAndOpenDropDown)
                    {
                        ComboBox combo = FindDescendant<ComboBox>(cell);
                        if (!ShouldOpenEditorDropDown(cell.IsEditing, combo is not null,
                                combo?.IsEnabled ?? false, combo?.IsVisible ?? false))
                            return;
                        combo.Focus();
                        combo.IsDropDownOpen = true;
                        return;
                    }

                    TextBox box = FindDescendant<TextBox>(cell);
                    // The defaults make a missing box fail the check, because read-only defaults
                    // to true.
                    if (!ShouldFocusEditor(cell.IsEditing, box is not null,
                            box?.IsEnabled ?? false, box?.IsVisible ?? false,
                            box?.IsReadOnly ?? true, box?.IsKeyboardFocusWithin ?? false))
                        return;
                    box.Focus();
                    // Selecting the whole value means typing replaces it.
                    box.SelectAll();
                }));
            }));
        }

        /// <summary>
        /// Walks up from the click source to its DataGridCell. Clicks on scroll bars, thumbs,
        /// column headers, buttons, or anything outside a cell within the grid yield null.
        /// </summary>
        private static DataGridCell FindCellUnlessBlocked(DependencyObject source)
        {
            for (DependencyObject node = source; node is not null; node = GetAnyParent(node))
            {
                if (node is DataGridCell cell)
                    return cell;

                // ButtonBase also covers CheckBox and ToggleButton, so a click on such a control
                // inside a cell keeps its own meaning and never starts an edit here.
                if (node is ScrollBar || node is Thumb || node is DataGridColumnHeader || node is ButtonBase)
                    return null;

                // The walk stops at the first DataGrid. A click on a row header or empty area
                // yields null, and a click inside a grid nested in another grid's cell never
                // resolves to the outer cell.
                if (node is DataGrid)
                    return null;
            }
            return null;
        }

        private static DependencyObject GetAnyParent(DependencyObject node)
        {
            // VisualTreeHelper.GetParent throws for non-visual nodes such as a Run inside a
            // TextBlock, so those climb through the logical tree instead.
            if (node is Visual || node is Visual3D)
                return VisualTreeHelper.GetParent(node);
            return LogicalTreeHelper.GetParent(node);
        }

        /// <summary>
        /// First element of type <typeparamref name="T"/> in the visual subtree, depth first.
        /// </summary>
        private static T FindDescendant<T>(DependencyObject root) where T : DependencyObject
        {
            // Each child is tested before its own subtree. A match deep under child 0 therefore
            // wins over child 1 even when child 1 is itself a match.
            int count = VisualTreeHelper.GetChildrenCount(root);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(root, i);
                if (child is T match)
                    return match;

                T nested = FindDescendant<T>(child);
                if (nested is not null)
                    return nested;
            }
            return null;
        }
    }
}
