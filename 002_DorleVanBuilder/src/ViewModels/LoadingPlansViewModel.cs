/*
 * Holds the Loading Plans page state: the active level, the active tool, the chosen line-load
 * definition, the selected placement and slab, and one visibility flag per layer. The constructor
 * keeps the project's per-level dictionaries and collections by reference and starts on the first
 * level and the first line-load definition. ActiveSlabs and ActiveLineLoadPlacements look up the
 * active level's name in those dictionaries each time they are read. Level and layer setters
 * notify through both PropertyChanged and ViewChanged. Tool and selection setters notify only
 * through PropertyChanged. The three commands switch ActiveTool or raise FitViewRequested.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using DorleVan.Builder.Elements.Beams;
using DorleVan.Builder.Elements.Columns;
using DorleVan.Builder.Elements.Slabs;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.ViewModels;

/// <summary>
/// Holds the loading-plan state. The collections it keeps are the project's own, stored as passed, so a
/// line-load placement the plan commits into <see cref="LineLoadPlacementsByLevel"/> is the one
/// the exports read. ViewChanged fires for level and visibility changes only, as on the
/// structure plans.
/// </summary>
public partial class LoadingPlansViewModel : INotifyPropertyChanged
{
    /// <summary>
    /// All eight layers start visible; the Show setters have no equality check, so setting a flag
    /// to its current value still raises PropertyChanged and ViewChanged.
    /// </summary>
    private bool _showGrids = true, _showSlabs = true, _showOpenings = true, _showColumns = true, _showBeams = true, _showWalls = true, _showFoundations = true, _showRetainingWalls = true;
    private BuilderLevel? _activeLevel;
    /// <summary>
    /// Never assigned in the constructor, so the page opens on LoadingTool.Select, the enum's
    /// default first member.
    /// </summary>
    private LoadingTool _activeTool;
    private LineLoadDefinition? _activeLineLoadDefinition;
    private LineLoadPlacement? _selectedPlacement;
    private SlabElement? _selectedSlab;

    public ObservableCollection<BuilderLevel> Levels { get; }
    public ObservableCollection<BuilderGrid> XGrids { get; }
    public ObservableCollection<BuilderGrid> YGrids { get; }
    /// <summary>
    /// Every per-level dictionary is keyed by BuilderLevel.Name, the same key the Active properties
    /// build from ActiveLevel.
    /// </summary>
    public Dictionary<string, List<SlabElement>> SlabsByLevel { get; }
    public Dictionary<string, List<SlabOpening>> OpeningsByLevel { get; }
    public Dictionary<string, List<ColumnElement>> ColumnsByLevel { get; }
    public Dictionary<string, List<BeamElement>> BeamsByLevel { get; }
    public Dictionary<string, List<StructureWall>> WallsByLevel { get; }
    public Dictionary<string, List<FoundationElement>> FoundationsByLevel { get; }
    public Dictionary<string, List<RetainingWallElement>> RetainingWallsByLevel { get; }
    public ObservableCollection<LineLoadDefinition> LineLoads { get; }
    public Dictionary<string, List<LineLoadPlacement>> LineLoadPlacementsByLevel { get; }

    /// <summary>
    /// With no active level or no entry for it, a new empty list that is not stored.
    /// </summary>
    public List<SlabElement> ActiveSlabs =>
        SlabsByLevel.TryGetValue(ActiveLevel?.Name ?? "", out var s) ? s : [];

    /// <summary>
    /// Like ActiveSlabs, a missing entry yields a fresh list, so a placement added to it is lost;
    /// to keep a placement, it must go into LineLoadPlacementsByLevel under the level's name.
    /// </summary>
    public List<LineLoadPlacement> ActiveLineLoadPlacements =>
        LineLoadPlacementsByLevel.TryGetValue(ActiveLevel?.Name ?? "", out var p) ? p : [];

    public BuilderLevel? ActiveLevel
    {
        get => _activeLevel;
        // Raises both events on every set, even for the same level; SelectedSlab and
        // SelectedPlacement are left as they were.
        set { _activeLevel = value; OnPropertyChanged(); ViewChanged?.Invoke(); }
    }

    public LoadingTool ActiveTool
    {
        get => _activeTool;
        // Only PropertyChanged is raised, so switching tools does not trigger the ViewChanged
        // redraw path.
        set { _activeTool = value; OnPropertyChanged(); }
    }

    /// <summary>The definition new placements name; drawing does nothing while it is null.</summary>
    public LineLoadDefinition? ActiveLineLoadDefinition
    {
        get => _activeLineLoadDefinition;
        set { _activeLineLoadDefinition = value; OnPropertyChanged(); }
    }

    public LineLoadPlacement? SelectedPlacement
    {
        get => _selectedPlacement;
        // Selection changes reach listeners through PropertyChanged only, never through
        // ViewChanged.
        set { _selectedPlacement = value; OnPropertyChanged(); }
    }

    public SlabElement? SelectedSlab
    {
        get => _selectedSlab;
        set { _selectedSlab = value; OnPropertyChanged(); }
    }

    public bool ShowGrids { get => _showGrids; set { _showGrids = value; OnPropertyChanged(); ViewChanged?.Invoke(); } }
    public bool ShowSlabs { get => _showSlabs; set { _showSlabs = value; OnPropertyChanged(); ViewChanged?.Invoke(); } }
    public bool ShowOpenings { get => _showOpenings; set { _showOpenings = value; OnPropertyChanged(); ViewChanged?.Invoke(); } }
    public bool ShowColumns { get => _showColumns; set { _showColumns = value; OnPropertyChanged(); ViewChanged?.Invoke(); } }
    public bool ShowBeams { get => _showBeams; set { _showBeams = value; OnPropertyChanged(); ViewChanged?.Invoke(); } }
    public bool ShowWalls { get => _showWalls; set { _showWalls = value; OnPropertyChanged(); ViewChanged?.Invoke(); } }
    public bool ShowFoundations { get => _showFoundations; set { _showFoundations = value; OnPropertyChanged(); ViewChanged?.Invoke(); } }
    public bool ShowRetainingWalls { get => _showRetainingWalls; set { _showRetainingWalls = value; OnPropertyChanged(); ViewChanged?.Invoke(); } }

    public event Action? ViewChanged;
    /// <summary>
    /// Raised only by FitViewCommand; the view model holds no view extent of its own and leaves
    /// fitting to whoever subscribes.
    /// </summary>
    public event Action? FitViewRequested;

    public RelayCommand SelectToolCommand { get; }
    public RelayCommand DrawLineLoadToolCommand { get; }
    public RelayCommand FitViewCommand { get; }

    public LoadingPlansViewModel(
        ObservableCollection<BuilderLevel> levels, ObservableCollection<BuilderGrid> xGrids, ObservableCollection<BuilderGrid> yGrids,
        ObservableCollection<DrawnGrid> drawnGrids, Dictionary<string, List<SlabElement>> slabsByLevel,
        ObservableCollection<SlabUsageDefinition> usageDefinitions, Dictionary<string, List<SlabOpening>> openingsByLevel,
        Dictionary<string, List<ColumnElement>> columnsByLevel, Dictionary<string, List<BeamElement>> beamsByLevel,
        Dictionary<string, List<StructureWall>> wallsByLevel, Dictionary<string, List<FoundationElement>> foundationsByLevel,
        Dictionary<string, List<RetainingWallElement>> retainingWallsByLevel, ObservableCollection<LineLoadDefinition> lineLoads,
        Dictionary<string, List<LineLoadPlacement>> lineLoadPlacementsByLevel)
    {
        Levels = levels; XGrids = xGrids; YGrids = yGrids; SlabsByLevel = slabsByLevel;
        OpeningsByLevel = openingsByLevel; ColumnsByLevel = columnsByLevel;
        BeamsByLevel = beamsByLevel; WallsByLevel = wallsByLevel; FoundationsByLevel = foundationsByLevel;
        RetainingWallsByLevel = retainingWallsByLevel; LineLoads = lineLoads; LineLoadPlacementsByLevel = lineLoadPlacementsByLevel;
        // Set on the fields, so no events fire during construction.
        _activeLevel = levels.FirstOrDefault();
        // Each field is null when its collection is empty. A null ActiveLevel makes both Active
        // lists empty, and a null definition keeps drawing off until one is chosen.
        _activeLineLoadDefinition = lineLoads.FirstOrDefault();
        SelectToolCommand = new(() => ActiveTool = LoadingTool.Select);
        DrawLineLoadToolCommand = new(() => ActiveTool = LoadingTool.DrawLineLoad);
        FitViewCommand = new(() => FitViewRequested?.Invoke());
    }

    public event PropertyChangedEventHandler? PropertyChanged;
    /// <summary>
    /// Shared by every setter; CallerMemberName supplies the property's name, so each setter calls
    /// it without arguments.
    /// </summary>
    private void OnPropertyChanged([CallerMemberName] string? name = null) => PropertyChanged?.Invoke(this, new(name));
}
