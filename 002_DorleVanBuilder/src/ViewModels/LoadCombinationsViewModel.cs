/*
 * Lets the user edit a shared list of load combinations and their pattern/scale-factor items, with
 * add and delete commands whose enablement follows the current selection. Each combination's
 * PropertyChanged is hooked so that a rename runs name validation into ErrorText. The hooked
 * combinations are kept in a reference-keyed set, which collection changes (including Reset) keep
 * in step with Combinations. Pattern names are copied once at construction, and Dispose unhooks
 * every subscription.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.ViewModels;

public class LoadCombinationsViewModel : INotifyPropertyChanged, IDisposable
{
    private bool _disposed;
    private LoadCombinationDefinition? _selected;
    private LoadCombinationItem? _selectedItem;

    public ObservableCollection<LoadCombinationDefinition> Combinations { get; }
    public IEnumerable<CombinationType> CombinationTypes { get; } = Enum.GetValues<CombinationType>();
    public IEnumerable<string> AvailablePatternNames { get; }

    public LoadCombinationDefinition? Selected
    {
        get => _selected;
        // SelectedItems is derived from _selected, so it is re-announced here, and both
        // selection-dependent commands re-query CanExecute.
        set
        {
            _selected = value;
            OnPropertyChanged(nameof(Selected));
            OnPropertyChanged(nameof(SelectedItems));
            DeleteCombinationCommand.RaiseCanExecuteChanged();
            AddItemCommand.RaiseCanExecuteChanged();
        }
    }

    /// <summary>
    /// Null when no combination is selected.
    /// </summary>
    public ObservableCollection<LoadCombinationItem>? SelectedItems => _selected?.Items;

    public LoadCombinationItem? SelectedItem
    {
        get => _selectedItem;
        set
        {
            _selectedItem = value;
            OnPropertyChanged(nameof(SelectedItem));
            DeleteItemCommand.RaiseCanExecuteChanged();
        }
    }

    private string _errorText = string.Empty;
    public string ErrorText
    {
        get => _errorText;
        set { _errorText = value; OnPropertyChanged(nameof(ErrorText)); }
    }

    public RelayCommand AddCombinationCommand { get; }
    public RelayCommand DeleteCombinationCommand { get; }
    public RelayCommand AddItemCommand { get; }
    public RelayCommand DeleteItemCommand { get; }

    // Combinations whose PropertyChanged is currently subscribed, so they can
    // be detached cleanly when removed from the collection.
    private readonly HashSet<LoadCombinationDefinition> _tracked =
        new(ReferenceEqualityComparer.Instance);

    public LoadCombinationsViewModel(
        ObservableCollection<LoadPatternDefinition> patterns,
        ObservableCollection<LoadCombinationDefinition> combinations)
    {
        Combinations = combinations;
        // ToList copies the names, so patterns added or renamed later do not appear here.
        AvailablePatternNames = patterns.Select(p => p.Name).ToList();

        AddCombinationCommand = new RelayCommand(() =>
        {
            var c = new LoadCombinationDefinition { Name = "New Combination" };
            Combinations.Add(c);
            Selected = c;
            ErrorText = string.Empty;
        }, null);

        DeleteCombinationCommand = new RelayCommand(() =>
        {
            var c = Selected;
            if (c != null)
            {
                Combinations.Remove(c);
                // Falls back to the last remaining combination, or null when the list is now
                // empty, which disables the delete and add-item commands.
                Selected = Combinations.LastOrDefault();
                ErrorText = string.Empty;
            }
        }, () => Selected != null);

        AddItemCommand = new RelayCommand(() =>
        {
            // A new item points at the first pattern name, or at an empty string when there are no
            // patterns, with scale factor 1.0.
            var first = AvailablePatternNames.FirstOrDefault() ?? string.Empty;
            // The null-forgiving operator relies on the CanExecute predicate requiring Selected.
            Selected!.Items.Add(new LoadCombinationItem { LoadPatternName = first, ScaleFactor = 1.0 });
        }, () => Selected != null);

        DeleteItemCommand = new RelayCommand(() =>
        {
            var item = SelectedItem;
            if (item != null && Selected != null)
            {
                Selected.Items.Remove(item);
                // Clearing SelectedItem makes DeleteItemCommand report that it can no longer
                // execute.
                SelectedItem = null;
            }
        }, () => SelectedItem != null);

        // Existing combinations are hooked before collection notifications start, so both current
        // and future entries get the rename handler.
        foreach (var combo in Combinations) AttachItem(combo);
        Combinations.CollectionChanged += OnCombinationsCollectionChanged;
    }

    private void AttachItem(LoadCombinationDefinition c)
    {
        // HashSet.Add returns false for an instance already tracked, so the handler is never
        // attached twice; the reference comparer keeps two distinct but equal combinations apart.
        if (!_tracked.Add(c)) return;
        c.PropertyChanged += OnComboPropertyChanged;
    }

    private void DetachItem(LoadCombinationDefinition c)
    {
        if (!_tracked.Remove(c)) return;
        c.PropertyChanged -= OnComboPropertyChanged;
    }

    private void OnCombinationsCollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        // Reset supplies no OldItems, so every tracked instance is unhooked and the current
        // contents are hooked afresh.
        if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
        {
            foreach (var t in _tracked.ToList())
                t.PropertyChanged -= OnComboPropertyChanged;
            _tracked.Clear();
            foreach (var c in Combinations) AttachItem(c);
            return;
        }
        // Detaching runs before attaching, so a Replace or Move of the same instance ends up
        // tracked once.
        if (e.OldItems != null) foreach (LoadCombinationDefinition c in e.OldItems) DetachItem(c);
        if (e.NewItems != null) foreach (LoadCombinationDefinition c in e.NewItems) AttachItem(c);
    }

    // Idempotent teardown: detaches the collection and item subscriptions.
    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        Combinations.CollectionChanged -= OnCombinationsCollectionChanged;
        foreach (var c in _tracked) c.PropertyChanged -= OnComboPropertyChanged;
        _tracked.Clear();
    }

    // Validates a renamed combination: the name must be non-empty and unique
    // (case-insensitive) among all combinations.
    private void OnComboPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only Name changes are validated; edits to other properties leave ErrorText as it is.
        if (e.PropertyName != nameof(LoadCombinationDefinition.Name)) return;
        var changed = sender as LoadCombinationDefinition;
        if (changed == null) return;
        if (string.IsNullOrWhiteSpace(changed.Name))
        {
            ErrorText = "Combination name cannot be empty.";
            return;
        }
        // The combination being renamed is excluded from the check. For example, renaming to
        // "ULS1" while another combination is named "uls1" sets the duplicate message, and a
        // unique name clears it.
        bool dup = Combinations.Any(c => !ReferenceEquals(c, changed)
            && string.Equals(c.Name, changed.Name, StringComparison.OrdinalIgnoreCase));
        ErrorText = dup
            ? $"Duplicate name \"{changed.Name}\". Combination names must be unique."
            : string.Empty;
    }

    public event PropertyChangedEventHandler? PropertyChanged;
    /// <summary>
    /// CallerMemberName fills in the calling property's name when no name is passed.
    /// </summary>
    private void OnPropertyChanged([CallerMemberName] string? name = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}
