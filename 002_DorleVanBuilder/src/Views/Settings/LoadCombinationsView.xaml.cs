/*
 * Code-behind for a load-combinations panel with two tables, ItemsGrid and CombinationsGrid. It
 * exposes the bindable dependency properties IsWindowHosted (false by default) and
 * OpenLegacyCommand (null by default), plus a host-supplied CloseAction run by the close button.
 * CancelPendingEdit discards unfinished edits in both tables.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DorleVan.Builder.Views.Settings
{
    public partial class LoadCombinationsView : UserControl
    {
        public static readonly DependencyProperty IsWindowHostedProperty =
            DependencyProperty.Register(nameof(IsWindowHosted), typeof(bool), typeof(LoadCombinationsView), new PropertyMetadata(false));

        public bool IsWindowHosted
        {
            get => (bool)GetValue(IsWindowHostedProperty);
            set => SetValue(IsWindowHostedProperty, value);
        }

        /// <summary>
        /// Invoked by Close_Click; while null the close button does nothing.
        /// </summary>
        public Action? CloseAction { get; set; }

        public static readonly DependencyProperty OpenLegacyCommandProperty =
            DependencyProperty.Register(nameof(OpenLegacyCommand), typeof(ICommand), typeof(LoadCombinationsView), new PropertyMetadata(null));

        public ICommand? OpenLegacyCommand
        {
            get => (ICommand?)GetValue(OpenLegacyCommandProperty);
            set => SetValue(OpenLegacyCommandProperty, value);
        }

        public LoadCombinationsView()
        {
            InitializeComponent();
        }

        public void CancelPendingEdit()
        {
            // Each table is cancelled cell first, then row, so an open cell editor and uncommitted
            // row changes are both dropped; both tables are handled because an edit may be pending
            // in either.
            ItemsGrid.CancelEdit(DataGridEditingUnit.Cell);
            ItemsGrid.CancelEdit(DataGridEditingUnit.Row);
            CombinationsGrid.CancelEdit(DataGridEditingUnit.Cell);
            CombinationsGrid.CancelEdit(DataGridEditingUnit.Row);
        }

        private void Close_Click(object sender, RoutedEventArgs e) => CloseAction?.Invoke();
}
}
