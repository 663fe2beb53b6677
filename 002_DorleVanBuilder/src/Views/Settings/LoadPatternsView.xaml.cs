/*
 * Code-behind for a load-patterns table panel. It exposes the bindable dependency properties
 * IsWindowHosted (false by default) and OpenLegacyCommand (null by default), and a host-supplied
 * CloseAction that the close button invokes. CancelPendingEdit lets the host discard an unfinished
 * edit in PatternsGrid.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DorleVan.Builder.Views.Settings
{
    public partial class LoadPatternsView : UserControl
    {
        public static readonly DependencyProperty IsWindowHostedProperty =
            DependencyProperty.Register(nameof(IsWindowHosted), typeof(bool), typeof(LoadPatternsView), new PropertyMetadata(false));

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
            DependencyProperty.Register(nameof(OpenLegacyCommand), typeof(ICommand), typeof(LoadPatternsView), new PropertyMetadata(null));

        public ICommand? OpenLegacyCommand
        {
            get => (ICommand?)GetValue(OpenLegacyCommandProperty);
            set => SetValue(OpenLegacyCommandProperty, value);
        }

        public LoadPatternsView()
        {
            InitializeComponent();
        }

        /// <summary>Lets the host close the window without acting on the edit.</summary>
        public void CancelPendingEdit()
        {
            // Cell first, then Row, so both an open cell editor and uncommitted row changes are
            // dropped instead of committed.
            PatternsGrid.CancelEdit(DataGridEditingUnit.Cell);
            PatternsGrid.CancelEdit(DataGridEditingUnit.Row);
        }

        private void Close_Click(object sender, RoutedEventArgs e) => CloseAction?.Invoke();
    }
}
