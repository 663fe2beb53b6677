/*
 * Dialog that lists levels as checkable entries and reports which ones were ticked. The
 * constructor adds one unticked item per level name and binds the collection to LevelsPanel. Each
 * item raises PropertyChanged when IsSelected changes, so bindings can follow it. After the dialog
 * returns, the caller reads SelectedLevelNames.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Runtime.CompilerServices;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.Views
{
    public partial class ReplicateDialog : Window
    {
        private readonly ObservableCollection<LevelCheckItem> _items = new();

        /// <summary>
        /// Builds a new list on every read, in the original level order, so it reflects the ticks
        /// at that moment; it is empty when nothing is ticked.
        /// </summary>
        public List<string> SelectedLevelNames =>
            _items.Where(i => i.IsSelected).Select(i => i.Name).ToList();

        public ReplicateDialog(IEnumerable<BuilderLevel> levels)
        {
            InitializeComponent();
            foreach (var lv in levels)
                _items.Add(new LevelCheckItem { Name = lv.Name });
            LevelsPanel.ItemsSource = _items;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // When the dialog is shown with ShowDialog, setting DialogResult closes it and becomes
            // the return value.
            DialogResult = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

        /// <summary>
        /// Per-row state; Name is fixed at creation while IsSelected changes and notifies.
        /// </summary>
        private sealed class LevelCheckItem : INotifyPropertyChanged
        {
            private bool _isSelected;
            public string Name { get; init; } = "";
            public bool IsSelected
            {
                get => _isSelected;
                set { _isSelected = value; OnPropertyChanged(); }
            }

            public event PropertyChangedEventHandler? PropertyChanged;
            private void OnPropertyChanged([CallerMemberName] string? n = null) =>
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(n));
        }
    }
}
