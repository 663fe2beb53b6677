/*
 * Manages the list of slab usages: adding a usage named "New Usage" and selecting it, and deleting
 * the selected one unless a slab on any level refers to it by name. The pattern-name lists for
 * super dead and live loads are filtered from the load patterns once, at construction. ErrorText
 * is cleared at the start of each add or delete and set only when a deletion is refused.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using DorleVan.Builder.Models;
using DorleVan.Builder.Elements.Slabs;

namespace DorleVan.Builder.ViewModels;

public class UsageManagerViewModel : INotifyPropertyChanged
{
    private readonly Dictionary<string, List<SlabElement>> _slabsByLevel;
    private string _errorText = string.Empty;
    private SlabUsageDefinition? _selectedUsage;

    public ObservableCollection<SlabUsageDefinition> Usages { get; }
    public ObservableCollection<string> SuperDeadPatternNames { get; } = new();
    public ObservableCollection<string> LivePatternNames { get; } = new();
    public SlabUsageDefinition? SelectedUsage { get => _selectedUsage; set { _selectedUsage = value; OnPropertyChanged(); } }
    public string ErrorText { get => _errorText; set { _errorText = value; OnPropertyChanged(); } }
    public RelayCommand AddCommand { get; }
    public RelayCommand DeleteCommand { get; }

    public UsageManagerViewModel(ObservableCollection<SlabUsageDefinition> usages, Dictionary<string, List<SlabElement>> slabsByLevel, ObservableCollection<LoadPatternDefinition> loadPatterns)
    {
        Usages = usages; _slabsByLevel = slabsByLevel;
        // Types are compared exactly and case-sensitively, so a pattern typed "super dead" is not
        // listed.
        foreach (var p in loadPatterns.Where(p => p.Type == "Super Dead")) SuperDeadPatternNames.Add(p.Name);
        foreach (var p in loadPatterns.Where(p => p.Type is "Live" or "Reducible Live" or "Roof Live")) LivePatternNames.Add(p.Name);

        // Usages[^1] is the item just appended; adding twice gives two usages both named "New
        // Usage".
        AddCommand = new(() => { Usages.Add(new SlabUsageDefinition { Name = "New Usage" }); SelectedUsage = Usages[^1]; ErrorText = string.Empty; });
        DeleteCommand = new(() =>
        {
            ErrorText = string.Empty;
            if (SelectedUsage is null) return;
            // A usage with a blank name is removed without the slab check.
            if (string.IsNullOrWhiteSpace(SelectedUsage.Name)) { Usages.Remove(SelectedUsage); return; }
            // Looks through every level's slabs and compares Geometry.UsageName to the selected
            // name with exact, case-sensitive equality.
            var inUse = _slabsByLevel.Values.SelectMany(l => l).Any(s => s.Geometry.UsageName == SelectedUsage.Name);
            if (inUse) { ErrorText = $"\"{SelectedUsage.Name}\" is used by one or more slabs and cannot be deleted."; return; }
            Usages.Remove(SelectedUsage);
        });
    }

    public event PropertyChangedEventHandler? PropertyChanged;
    private void OnPropertyChanged([CallerMemberName] string? n = null) => PropertyChanged?.Invoke(this, new(n));
}
