/*
 * Validates in-place DataGrid edits of slab types and reports problems through the view model's
 * `ErrorMessage`. Cancelling the edit keeps the cell in edit mode until the input is valid.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DorleVan.Builder.ViewModels;

namespace DorleVan.Builder.Views
{
    public partial class SlabTypeManagerWindow : Window
    {
        public SlabTypeManagerWindow()
        {
            InitializeComponent();
        }

        private void Grid_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            // Only committed edits made in a TextBox editor are checked, and only while the
            // DataContext is the expected view model.
            if (e.EditAction != DataGridEditAction.Commit) return;
            if (DataContext is not SlabTypeManagerViewModel vm) return;
            if (e.EditingElement is not TextBox tb) return;

            // Which rule applies depends on the column header text. If a header is renamed, that
            // column's validation is silently skipped.
            string field = e.Column.Header?.ToString() ?? "";
            var editing  = e.Row.Item as Models.SlabTypeDefinition;

            if (field == "Name")
            {
                string name = tb.Text.Trim();
                if (string.IsNullOrEmpty(name)) { e.Cancel = true; vm.ErrorMessage = "Name cannot be empty."; return; }
                // The row being edited is excluded by reference, so re-entering its own name
                // passes. The comparison is case-sensitive: "Slab" and "slab" count as different
                // names.
                if (vm.SlabTypes.Any(t => t != editing && t.Name == name))
                { e.Cancel = true; vm.ErrorMessage = $"'{name}' already exists."; return; }
            }
            else if (field == "Thickness (mm)")
            {
                // Zero is accepted here, unlike in the slab definition dialog.
                if (!double.TryParse(tb.Text, out double v) || v < 0)
                { e.Cancel = true; vm.ErrorMessage = "Thickness must be ≥ 0."; return; }
            }

            vm.ErrorMessage = string.Empty;
        }

        private void Close_Click(object sender, RoutedEventArgs e) => Close();
    }
}
