/*
 * Exposes wall reinforcement rows from a WallReinforcementSettings object and the bar sizes that
 * can be assigned to them. The constructor fills BarSizes, adds rows for the given wall
 * thicknesses, then replaces bar ids using a default chosen from BarSizes with "T16" as fallback.
 */
using System.Collections.ObjectModel;
using System.Linq;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.ViewModels;

public class WallReinforcementViewModel : System.ComponentModel.INotifyPropertyChanged
{
    private readonly WallReinforcementSettings _settings;

    public WallReinforcementViewModel(WallReinforcementSettings settings, IEnumerable<double> wallThicknessesMm, IEnumerable<RebarSize> rebarSizes)
    {
        _settings = settings;
        // A null rebarSizes is treated as empty; bars with a blank id or non-positive diameter are
        // skipped. BarSizes exists already because property initializers run before this body.
        foreach (var bar in (rebarSizes ?? System.Array.Empty<RebarSize>()).Where(r => !string.IsNullOrWhiteSpace(r.BarId) && r.BarDiameter > 0))
            BarSizes.Add(bar);
        _settings.EnsureRows(wallThicknessesMm);
        // Must come after BarSizes is filled, since the callback picks its default from that list.
        _settings.NormalizeBarIds(id => DorleVan.Builder.Services.ColumnReinforcement.ColumnRebarHelpers.ChooseDefaultBarId(BarSizes, id, "T16"));
    }

    /// <summary>Bar sizes available to assign in the pier/spandrel reinforcement cells.</summary>
    public ObservableCollection<RebarSize> BarSizes { get; } = new();

    public ObservableCollection<WallReinforcementRow> Rows => _settings.Rows;
    /// <summary>
    /// Computed from Rows.Count on each read.
    /// </summary>
    public bool IsEmpty => Rows.Count == 0;

    public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;
    protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? name = null)
        => PropertyChanged?.Invoke(this, new(name));
}
