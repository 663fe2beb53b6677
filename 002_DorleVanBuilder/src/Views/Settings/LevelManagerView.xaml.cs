/*
 * Wires a levels table to its LevelManagerViewModel. It hooks the view model's RequestClose to the
 * host's CloseAction and passes the table's full selection to the view model. It also cancels any
 * edit of the elevation column on rows that are not the Base row. On each DataContext change the
 * previous view model is unhooked before the new one is hooked.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DorleVan.Builder.ViewModels;

namespace DorleVan.Builder.Views.Settings
{
    public partial class LevelManagerView : UserControl
    {
        public Action? CloseAction { get; set; }

        public LevelManagerView()
        {
            InitializeComponent();
            DataContextChanged += (_, _) => WireViewModel();
            LevelsGrid.SelectionChanged += OnLevelsSelectionChanged;
            LevelsGrid.BeginningEdit += LevelsGrid_BeginningEdit;
        }

        /// <summary>
        /// Returns true when an edit of the elevation column should be cancelled:
        /// the elevation cell is editable only on the Base row.
        /// </summary>
        public static bool ShouldCancelElevationEdit(bool isTheElevationColumn, object? rowItem)
        {
            if (!isTheElevationColumn) return false;
            return rowItem is LevelDisplayRow row && !row.IsBase;
        }

        private void LevelsGrid_BeginningEdit(object? sender,
            DataGridBeginningEditEventArgs e)
        {
            // Uses the row's DataContext when Item is null; if both are null the edit proceeds,
            // because the helper only cancels LevelDisplayRow items.
            var rowItem = e.Row?.Item ?? e.Row?.DataContext;
            // The column is identified by reference to the named ElevationColumn, so header text
            // or column order do not affect the check.
            if (ShouldCancelElevationEdit(
                    ReferenceEquals(e.Column, ElevationColumn), rowItem))
                e.Cancel = true;
        }

        // ── WireViewModel ─────────────────────────────────────────────────────

        // Tracks the current view model so the previous one can be unhooked when
        // DataContext swaps.
        private DorleVan.Builder.ViewModels.LevelManagerViewModel? _wiredVm;

        private void WireViewModel()
        {
            // Removing the handler stops a replaced view model from closing this view.
            if (_wiredVm != null)
            {
                _wiredVm.RequestClose -= OnRequestClose;
                _wiredVm = null;
            }

            if (DataContext is DorleVan.Builder.ViewModels.LevelManagerViewModel vm)
            {
                vm.RequestClose += OnRequestClose;
                _wiredVm = vm;
            }
        }

        // ── Row selection ─────────────────────────────────────────────────────

        private void OnLevelsSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Sends the whole selection each time, and the Cast expects every selected item to be
            // a LevelDisplayRow.
            if (DataContext is DorleVan.Builder.ViewModels.LevelManagerViewModel vm)
                vm.SetSelectedRows(LevelsGrid.SelectedItems.Cast<LevelDisplayRow>());
        }

        // ── Close ─────────────────────────────────────────────────────────────

        private void OnRequestClose(bool _) => CloseAction?.Invoke();
    }
}
