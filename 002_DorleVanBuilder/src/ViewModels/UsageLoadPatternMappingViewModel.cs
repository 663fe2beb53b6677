/*
 * Edits the assignment of load patterns to the super dead and live load of each slab usage on a
 * working copy, writing it back to the shared mapping collection only when SaveCommand runs. The
 * constructor builds two rows per usage, taking each load value from the usage and each assigned
 * pattern name from an existing mapping with the same usage name and component. Saving clears the
 * stored mappings and rebuilds them from the rows.
 */
using System.Collections.ObjectModel;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.ViewModels;

public class UsageLoadPatternMappingViewModel : System.ComponentModel.INotifyPropertyChanged
{
    private readonly ObservableCollection<UsageLoadPatternMapping> _store;

    /// <summary>
    /// Each row in this view corresponds to one load component of one usage,
    /// so a usage's super dead load and live load can be bound to different
    /// load patterns.
    /// </summary>
    public ObservableCollection<UsageLoadPatternMapping> Rows { get; } = new();
    public IEnumerable<string> AvailablePatternNames { get; }
    public RelayCommand SaveCommand { get; }

    public UsageLoadPatternMappingViewModel(
        ObservableCollection<SlabUsageDefinition> usages,
        ObservableCollection<LoadPatternDefinition> patterns,
        ObservableCollection<UsageLoadPatternMapping> mappings)
    {
        _store = mappings;
        // Materialised once with ToList, so patterns added after construction are not offered.
        AvailablePatternNames = patterns.Select(p => p.Name).ToList();

        foreach (var usage in usages)
        {
            // Matches on usage name and component text exactly; the first match wins and a missing
            // one gives an empty assignment. Value is taken from the usage, not from a stored
            // mapping, so current usage loads always show.
            var sdlMapping = mappings.FirstOrDefault(m => m.UsageName == usage.Name && m.LoadComponent == "Super Dead Load");
            var llMapping = mappings.FirstOrDefault(m => m.UsageName == usage.Name && m.LoadComponent == "Live Load");
            Rows.Add(new UsageLoadPatternMapping { UsageName = usage.Name, LoadComponent = "Super Dead Load", Value = usage.SuperDeadLoadKNPerM2, AssignedLoadPatternName = sdlMapping?.AssignedLoadPatternName ?? "" });
            Rows.Add(new UsageLoadPatternMapping { UsageName = usage.Name, LoadComponent = "Live Load", Value = usage.LiveLoadKNPerM2, AssignedLoadPatternName = llMapping?.AssignedLoadPatternName ?? "" });
        }

        SaveCommand = new RelayCommand(() =>
        {
            // Clearing first means mappings for usages no longer in the list are dropped; for
            // example a store with entries for usages A and B, saved when only A exists, ends with
            // A's two rows.
            mappings.Clear();
            foreach (var r in Rows)
            {
                mappings.Add(new UsageLoadPatternMapping
                {
                    UsageName = r.UsageName,
                    LoadComponent = r.LoadComponent,
                    Value = r.Value,
                    AssignedLoadPatternName = r.AssignedLoadPatternName
                });
            }
        });
    }

    public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;
    private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? name = null)
        => PropertyChanged?.Invoke(this, new(name));
}
