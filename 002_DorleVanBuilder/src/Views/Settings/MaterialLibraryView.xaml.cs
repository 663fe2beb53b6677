/*
 * Backs a material library editor with three grids for concrete, rebar and steel materials, whose
 * collections live on the MaterialLibraryViewModel set as DataContext. The CellEditEnding handlers
 * reject a committed Name edit that would duplicate another row's name in the same grid. The
 * delete handlers remove the selected materials while keeping at least one in each list, and they
 * ask for confirmation when several rows are selected. CancelPendingEdit lets the host discard any
 * open edit, and Close_Click leaves closing to CloseAction. The three handler pairs differ only in
 * grid, material type and message text.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DorleVan.Builder.Models;
using DorleVan.Builder.ViewModels;

namespace DorleVan.Builder.Views.Settings
{
    public partial class MaterialLibraryView : UserControl
    {
        public static readonly DependencyProperty IsWindowHostedProperty =
            DependencyProperty.Register(nameof(IsWindowHosted), typeof(bool), typeof(MaterialLibraryView));
        public bool IsWindowHosted
        {
            get => (bool)GetValue(IsWindowHostedProperty);
            set => SetValue(IsWindowHostedProperty, value);
        }

        public Action? CloseAction { get; set; }

        /// <summary>
        /// Selects which material sub-tab is shown; defaults to Concrete when never set.
        /// </summary>
        public static readonly DependencyProperty SubTabProperty =
            DependencyProperty.Register(nameof(SubTab), typeof(MaterialLibrarySubTab), typeof(MaterialLibraryView),
                new PropertyMetadata(MaterialLibrarySubTab.Concrete));

        public MaterialLibrarySubTab SubTab
        {
            get => (MaterialLibrarySubTab)GetValue(SubTabProperty);
            set => SetValue(SubTabProperty, value);
        }

        /// <summary>
        /// Stored here only; nothing in this class executes the command.
        /// </summary>
        public static readonly DependencyProperty OpenLegacyCommandProperty =
            DependencyProperty.Register(nameof(OpenLegacyCommand), typeof(ICommand), typeof(MaterialLibraryView));

        public ICommand OpenLegacyCommand
        {
            get => (ICommand)GetValue(OpenLegacyCommandProperty);
            set => SetValue(OpenLegacyCommandProperty, value);
        }

        public MaterialLibraryView()
        {
            InitializeComponent();
        }

        public void CancelPendingEdit()
        {
            // In each grid the cell-level edit is cancelled before the row-level one, so both an
            // open cell editor and an uncommitted row are discarded.
            ConcreteGrid.CancelEdit(DataGridEditingUnit.Cell);
            ConcreteGrid.CancelEdit(DataGridEditingUnit.Row);
            RebarGrid.CancelEdit(DataGridEditingUnit.Cell);
            RebarGrid.CancelEdit(DataGridEditingUnit.Row);
            SteelGrid.CancelEdit(DataGridEditingUnit.Cell);
            SteelGrid.CancelEdit(DataGridEditingUnit.Row);
        }

        private void Close_Click(object sender, RoutedEventArgs e)
            => CloseAction?.Invoke();

        private void Concrete_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            // Cancelled edits pass through untouched, as do edits in any column whose header text
            // is not exactly "Name".
            if (e.EditAction != DataGridEditAction.Commit) return;
            if (e.Column.Header?.ToString() != "Name") return;

            // Assumes the editing element is a TextBox. The name is trimmed before comparing, so "
            // C30 " clashes with an existing "C30".
            var newName = ((TextBox)e.EditingElement).Text.Trim();
            var editing = (ConcreteMaterial)e.Row.Item;
            // The row being edited is excluded by reference, so keeping a material's own current
            // name is allowed. The comparison is ordinal and case-sensitive, so "c30" and "C30"
            // count as different names.
            bool duplicate = ConcreteGrid.Items.OfType<ConcreteMaterial>()
                .Any(m => !ReferenceEquals(m, editing) && string.Equals(m.DorleVanName, newName));
            if (duplicate)
            {
                // Setting Cancel keeps the cell in edit mode with the rejected text, and the
                // warning dialog is owned by the window that hosts this view.
                e.Cancel = true;
                DorleVanDialog.Show(Window.GetWindow(this),
                    $"A concrete material named '{newName}' already exists.",
                    "Duplicate Name", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
        }

        /// <summary>
        /// Runs the same duplicate-name check as the concrete handler, but only within the rebar
        /// grid, so a rebar and a concrete material may share a name.
        /// </summary>
        private void Rebar_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            if (e.EditAction != DataGridEditAction.Commit) return;
            if (e.Column.Header?.ToString() != "Name") return;

            var newName = ((TextBox)e.EditingElement).Text.Trim();
            var editing = (RebarMaterial)e.Row.Item;
            bool duplicate = RebarGrid.Items.OfType<RebarMaterial>()
                .Any(m => !ReferenceEquals(m, editing) && string.Equals(m.DorleVanName, newName));
            if (duplicate)
            {
                e.Cancel = true;
                DorleVanDialog.Show(Window.GetWindow(this),
                    $"A rebar material named '{newName}' already exists.",
                    "Duplicate Name", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
        }

        private void Steel_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            if (e.EditAction != DataGridEditAction.Commit) return;
            if (e.Column.Header?.ToString() != "Name") return;

            var newName = ((TextBox)e.EditingElement).Text.Trim();
            var editing = (SteelMaterial)e.Row.Item;
            bool duplicate = SteelGrid.Items.OfType<SteelMaterial>()
                .Any(m => !ReferenceEquals(m, editing) && string.Equals(m.DorleVanName, newName));
            if (duplicate)
            {
                e.Cancel = true;
                DorleVanDialog.Show(Window.GetWindow(this),
                    $"A steel material named '{newName}' already exists.",
                    "Duplicate Name", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
        }

        private void DeleteConcrete_Click(object sender, RoutedEventArgs e)
        {
            // The selection is copied to a list first, because removing materials from the bound
            // collection changes the grid's SelectedItems while it is being enumerated.
            var selected = ConcreteGrid.SelectedItems.OfType<ConcreteMaterial>().ToList();
            if (selected.Count == 0) return;

            // Requires DataContext to be a MaterialLibraryViewModel; the cast throws otherwise.
            var vm = (MaterialLibraryViewModel)DataContext;
            // For example, with 3 materials and all 3 selected, remainingAfter is 0 and nothing is
            // deleted; with 2 of 3 selected it is 1 and deletion proceeds.
            var remainingAfter = vm.ConcreteMaterials.Count - selected.Count;
            if (remainingAfter < 1)
            {
                DorleVanDialog.Show(Window.GetWindow(this),
                    "At least one concrete material must remain.",
                    "Cannot Delete", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // A single selected material is deleted without a prompt. Only multi-row deletes ask,
            // and any answer but Yes cancels the whole delete.
            if (selected.Count > 1)
            {
                var confirm = DorleVanDialog.Show(Window.GetWindow(this),
                    $"Delete {selected.Count} concrete materials?",
                    "Confirm Delete", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (confirm != MessageBoxResult.Yes) return;
            }

            foreach (var m in selected) vm.ConcreteMaterials.Remove(m);
        }

        private void DeleteRebar_Click(object sender, RoutedEventArgs e)
        {
            // Follows the concrete delete rules: snapshot the selection, keep at least one rebar
            // material, and confirm only when several are selected.
            var selected = RebarGrid.SelectedItems.OfType<RebarMaterial>().ToList();
            if (selected.Count == 0) return;

            var vm = (MaterialLibraryViewModel)DataContext;
            var remainingAfter = vm.RebarMaterials.Count - selected.Count;
            if (remainingAfter < 1)
            {
                DorleVanDialog.Show(Window.GetWindow(this),
                    "At least one rebar material must remain.",
                    "Cannot Delete", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            if (selected.Count > 1)
            {
                var confirm = DorleVanDialog.Show(Window.GetWindow(this),
                    $"Delete {selected.Count} rebar materials?",
                    "Confirm Delete", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (confirm != MessageBoxResult.Yes) return;
            }

            foreach (var m in selected) vm.RebarMaterials.Remove(m);
        }

        private void DeleteSteel_Click(object sender, RoutedEventArgs e)
        {
            var selected = SteelGrid.SelectedItems.OfType<SteelMaterial>().ToList();
            if (selected.Count == 0) return;

            var vm = (MaterialLibraryViewModel)DataContext;
            var remainingAfter = vm.SteelMaterials.Count - selected.Count;
            if (remainingAfter < 1)
            {
                DorleVanDialog.Show(Window.GetWindow(this),
                    "At least one steel material must remain.",
                    "Cannot Delete", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            if (selected.Count > 1)
            {
                var confirm = DorleVanDialog.Show(Window.GetWindow(this),
                    $"Delete {selected.Count} steel materials?",
                    "Confirm Delete", MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (confirm != MessageBoxResult.Yes) return;
            }

            foreach (var m in selected) vm.SteelMaterials.Remove(m);
        }
    }
}
