/*
 * Edits a shared list of line load definitions in place, with add and delete commands and an error
 * message for blank names. Each item's PropertyChanged is hooked, and a reference-based set of
 * hooked items is kept in step with the collection's add, remove, replace and reset notifications,
 * so no item is subscribed twice. Dispose unhooks the collection and every tracked item.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.ViewModels
{
    public class LineLoadsViewModel : INotifyPropertyChanged, IDisposable
    {
        private bool _disposed;
        /// <summary>
        /// Reference equality gives each instance its own entry even if two definitions compare
        /// equal. Add and Remove return false for items already present or absent, which prevents
        /// double hooking or unhooking.
        /// </summary>
        private readonly HashSet<LineLoadDefinition> _tracked = new(ReferenceEqualityComparer.Instance);
        private LineLoadDefinition _selected;

        public ObservableCollection<LineLoadDefinition> LineLoads { get; }
        public IEnumerable<string> AvailablePatternNames { get; }

        public LineLoadDefinition Selected
        {
            get => _selected;
            set
            {
                _selected = value;
                OnPropertyChanged();
                DeleteCommand.RaiseCanExecuteChanged();
            }
        }

        private string _errorText = string.Empty;
        public string ErrorText
        {
            get => _errorText;
            set { _errorText = value; OnPropertyChanged(); }
        }

        public RelayCommand AddCommand { get; }
        public RelayCommand DeleteCommand { get; }

        public LineLoadsViewModel(
            ObservableCollection<LoadPatternDefinition> patterns,
            ObservableCollection<LineLoadDefinition> lineLoads)
        {
            LineLoads = lineLoads;

            // Pattern names are copied once, so patterns added to the source collection later are
            // not offered.
            AvailablePatternNames = patterns.Select(p => p.Name).ToList();

            AddCommand = new RelayCommand(() =>
            {
                // A new load defaults to the first pattern name, or an empty string when there are
                // no patterns.
                string defaultPattern = AvailablePatternNames.FirstOrDefault() ?? string.Empty;
                var newLl = new LineLoadDefinition
                {
                    Name = "New Line Load",
                    LoadPatternName = defaultPattern
                };
                LineLoads.Add(newLl);
                Selected = newLl;
                ErrorText = string.Empty;
            });

            // After deleting, the last remaining item is selected, or null when the list is empty,
            // which disables this command.
            DeleteCommand = new RelayCommand(
                () =>
                {
                    LineLoadDefinition toDelete = Selected;
                    if (toDelete == null) return;
                    LineLoads.Remove(toDelete);
                    Selected = LineLoads.LastOrDefault();
                    ErrorText = string.Empty;
                },
                () => Selected != null);

            foreach (LineLoadDefinition ll in LineLoads)
                AttachItem(ll);

            LineLoads.CollectionChanged += OnLineLoadsCollectionChanged;
        }

        private void AttachItem(LineLoadDefinition ll)
        {
            if (_tracked.Add(ll))
                ll.PropertyChanged += OnLineLoadPropertyChanged;
        }

        private void DetachItem(LineLoadDefinition ll)
        {
            if (_tracked.Remove(ll))
                ll.PropertyChanged -= OnLineLoadPropertyChanged;
        }

        private void OnLineLoadsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // A reset carries no old items, so all tracked handlers are dropped and the current
            // contents are hooked again.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
            {
                foreach (LineLoadDefinition ll in _tracked.ToList())
                    ll.PropertyChanged -= OnLineLoadPropertyChanged;
                _tracked.Clear();
                foreach (LineLoadDefinition ll in LineLoads)
                    AttachItem(ll);
                return;
            }

            // Replace and move notifications list items in both OldItems and NewItems, so they are
            // unhooked and then hooked again.
            if (e.OldItems != null)
                foreach (LineLoadDefinition ll in e.OldItems) DetachItem(ll);
            if (e.NewItems != null)
                foreach (LineLoadDefinition ll in e.NewItems) AttachItem(ll);
        }

        /// <summary>
        /// Safe to call more than once; it unhooks from the shared collection and every tracked
        /// item.
        /// </summary>
        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            LineLoads.CollectionChanged -= OnLineLoadsCollectionChanged;
            foreach (LineLoadDefinition ll in _tracked)
                ll.PropertyChanged -= OnLineLoadPropertyChanged;
            _tracked.Clear();
        }

        private void OnLineLoadPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only Name edits are checked, and the message reflects the item renamed most
            // recently.
            if (e.PropertyName != nameof(LineLoadDefinition.Name)) return;
            if (sender is not LineLoadDefinition ll) return;
            ErrorText = string.IsNullOrWhiteSpace(ll.Name) ? "Line load name cannot be empty." : string.Empty;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged([CallerMemberName] string name = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
