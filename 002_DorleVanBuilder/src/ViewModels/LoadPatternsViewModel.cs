using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.ViewModels;

/// <summary>
/// Edits the project's load-pattern collection directly, with no staging, like the combinations
/// and line-load editors: the grid's committed edits are the project's patterns.
/// </summary>
public class LoadPatternsViewModel : INotifyPropertyChanged
{
    private LoadPatternDefinition? _selected;

    public ObservableCollection<LoadPatternDefinition> Patterns { get; }

    /// <summary>The pattern types the ETABS writers know; any other text is written as "Other".</summary>
    public IReadOnlyList<string> PatternTypes { get; } =
        ["Dead", "Super Dead", "Live", "Reducible Live", "Roof Live", "Seismic", "Wind", "Temperature", "Other"];

    public LoadPatternDefinition? Selected
    {
        get => _selected;
        set { _selected = value; OnPropertyChanged(); DeleteCommand.RaiseCanExecuteChanged(); }
    }

    public RelayCommand AddCommand { get; }
    public RelayCommand DeleteCommand { get; }

    public LoadPatternsViewModel(ObservableCollection<LoadPatternDefinition> patterns)
    {
        Patterns = patterns;

        AddCommand = new RelayCommand(() =>
        {
            var p = new LoadPatternDefinition { Name = "New Pattern", Type = "Dead" };
            Patterns.Add(p);
            Selected = p;
        });

        // Usages, combinations and line loads name patterns by text; deleting one leaves those
        // references pointing at nothing, as renaming does.
        DeleteCommand = new RelayCommand(() =>
        {
            if (Selected is null) return;
            Patterns.Remove(Selected);
            Selected = Patterns.LastOrDefault();
        }, () => Selected != null);
    }

    public event PropertyChangedEventHandler? PropertyChanged;
    private void OnPropertyChanged([CallerMemberName] string? name = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}
