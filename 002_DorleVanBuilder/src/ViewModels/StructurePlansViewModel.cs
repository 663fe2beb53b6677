/*
 * Holds the state of the structural plan view: the active level, which element layers are drawn,
 * the active tool, and per-level element lists that it shares by reference with whoever constructs
 * it. Changing the level or any visibility flag raises PropertyChanged and then ViewChanged, so
 * listeners can redraw; tool, snap and status changes raise only PropertyChanged. Toolbar commands
 * either switch ActiveTool at once or only raise a request event for a subscriber to open a
 * definition dialog. The Begin…Drawing methods set drawing modes directly, without going through a
 * command.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media.Media3D;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.ViewModels;

public class StructurePlansViewModel : INotifyPropertyChanged
{
    /// <summary>
    /// Every layer starts visible, so a new plan draws grids, slabs, openings and all element types
    /// until a flag is turned off.
    /// </summary>
    private bool _showGrids = true, _showSlabs = true, _showOpenings = true, _showColumns = true, _showBeams = true, _showWalls = true, _showFoundations = true, _showRetainingWalls = true, _showDrawnGrids = true;
    private bool _snapEnabled = true;
    private BuilderLevel _activeLevel;
    private StructureTool _activeTool;

    public ObservableCollection<BuilderLevel> Levels { get; }
    public ObservableCollection<BuilderGrid> XGrids { get; }
    public ObservableCollection<BuilderGrid> YGrids { get; }
    public ObservableCollection<DrawnGrid> DrawnGrids { get; }
    public PdfBackgroundState PdfState { get; }
    public DorleVan.Builder.Models.Cad.CadReferenceState CadState { get; }
    /// <summary>
    /// The per-level dictionaries are keyed by level name, the same key ActiveSlabs looks up with
    /// ActiveLevel.Name, so renaming a level without re-keying these entries detaches its elements
    /// from it.
    /// </summary>
    public Dictionary<string, List<DorleVan.Builder.Elements.Slabs.SlabElement>> SlabsByLevel { get; }
    public ObservableCollection<SlabTypeDefinition> SlabTypes { get; }
    public ObservableCollection<SlabUsageDefinition> UsageDefinitions { get; }
    public Dictionary<string, List<SlabOpening>> OpeningsByLevel { get; }
    public Dictionary<string, List<DorleVan.Builder.Elements.Columns.ColumnElement>> ColumnsByLevel { get; }
    public Dictionary<string, List<DorleVan.Builder.Elements.Beams.BeamElement>> BeamsByLevel { get; }
    public Dictionary<string, List<StructureWall>> WallsByLevel { get; }
    public Dictionary<string, List<FoundationElement>> FoundationsByLevel { get; }
    public Dictionary<string, List<RetainingWallElement>> RetainingWallsByLevel { get; }
    public Dictionary<string, List<DorleVan.Builder.Elements.Piles.PileElement>> PilesByLevel { get; }
    public Dictionary<string, List<DetailLineElement>> DetailLinesByLevel { get; }
    public ObservableCollection<ElementTypeMaterialSettings> ElementMaterialSettings { get; }

    /// <summary>
    /// Recomputed on every read; with a null ActiveLevel the key becomes "" and an unknown key
    /// yields a new empty list that is not stored in SlabsByLevel, so items added to it are not
    /// kept.
    /// </summary>
    public List<DorleVan.Builder.Elements.Slabs.SlabElement> ActiveSlabs =>
        SlabsByLevel.TryGetValue(ActiveLevel?.Name ?? "", out var s) ? s : [];

    public BuilderLevel ActiveLevel
    {
        get => _activeLevel;
        // The setter does not compare against the old value, so assigning the same level still
        // raises PropertyChanged and ViewChanged; the flag setters below behave the same way.
        set { _activeLevel = value; OnPropertyChanged(); ViewChanged?.Invoke(); }
    }

    public bool ShowGrids
    {
        get => _showGrids; set { _showGrids = value; OnPropertyChanged(); ViewChanged?.Invoke(); }
    }

    public bool ShowSlabs
    {
        get => _showSlabs; set { _showSlabs = value; OnPropertyChanged(); ViewChanged?.Invoke(); }
    }

    public bool ShowOpenings
    {
        get => _showOpenings; set { _showOpenings = value; OnPropertyChanged(); ViewChanged?.Invoke(); }
    }

    public bool ShowColumns
    {
        get => _showColumns; set { _showColumns = value; OnPropertyChanged(); ViewChanged?.Invoke(); }
    }

    public bool ShowBeams
    {
        get => _showBeams; set { _showBeams = value; OnPropertyChanged(); ViewChanged?.Invoke(); }
    }

    public bool ShowWalls
    {
        get => _showWalls; set { _showWalls = value; OnPropertyChanged(); ViewChanged?.Invoke(); }
    }

    public bool ShowFoundations
    {
        get => _showFoundations; set { _showFoundations = value; OnPropertyChanged(); ViewChanged?.Invoke(); }
    }

    public bool ShowRetainingWalls
    {
        get => _showRetainingWalls;
        set { _showRetainingWalls = value; OnPropertyChanged(); ViewChanged?.Invoke(); }
    }

    public bool ShowDrawnGrids
    {
        get => _showDrawnGrids; set { _showDrawnGrids = value; OnPropertyChanged(); ViewChanged?.Invoke(); }
    }

    /// <summary>
    /// Only raises PropertyChanged, not ViewChanged, so switching tools notifies bindings but does
    /// not raise the redraw event.
    /// </summary>
    public StructureTool ActiveTool
    {
        get => _activeTool;
        set { _activeTool = value; OnPropertyChanged(); }
    }
    /// <summary>
    /// Raised after ActiveLevel or any Show… flag changes.
    /// </summary>
    public event Action? ViewChanged;
    public event Action? FitViewRequested;
    public event Action? OpenSlabDefinitionDialogRequested;
    public event Action? OpenDrawOpeningDialogRequested;
    public event Action? OpenColumnDefinitionDialogRequested;
    public event Action? OpenBeamDefinitionDialogRequested;
    public event Action? OpenWallDefinitionDialogRequested;
    public event Action? OpenShearWallDialogRequested;
    public event Action? OpenCoreWallDialogRequested;
    public event Action? OpenFoundationDefinitionDialogRequested;
    public event Action? OpenRetainingWallDefinitionDialogRequested;
    public event Action? OpenPileDefinitionDialogRequested;
    public event Action? OpenDetailLineDrawingRequested;

    public RelayCommand SelectToolCommand { get; }
    public RelayCommand DrawColumnToolCommand { get; }
    public RelayCommand DrawBeamToolCommand { get; }
    public RelayCommand DrawWallToolCommand { get; }
    public RelayCommand DrawShearWallToolCommand { get; }
    public RelayCommand DrawCoreWallToolCommand { get; }
    public RelayCommand DrawSlabToolCommand { get; }
    public RelayCommand DrawOpeningToolCommand { get; }
    public RelayCommand DrawFoundationToolCommand { get; }
    public RelayCommand DrawRetainingWallToolCommand { get; }
    public RelayCommand DrawPileToolCommand { get; }
    public RelayCommand DrawGridToolCommand { get; }
    public RelayCommand DrawDetailLineToolCommand { get; }
    public RelayCommand FitViewCommand { get; }
    public WallLabelNamingSettings WallLabelNaming { get; set; } = new();
    public SnapOptions SnapOptions { get; } = new();
    public RelayCommand MoveToolCommand { get; }
    public RelayCommand CopyToolCommand { get; }
    public RelayCommand AlignToolCommand { get; }
    public RelayCommand RotateToolCommand { get; }
    private string _statusMessage = "";
    /// <summary>
    /// The last edit the properties panel made, shown in the plan's status bar.
    /// </summary>
    public string StatusMessage
    {
        get => _statusMessage; set { _statusMessage = value; OnPropertyChanged(); }
    }

    /// <summary>
    /// Draws the openings of every level, not only the active one.
    /// </summary>
    public bool DebugShowAllLevelOpenings { get; set; }

    /// <summary>
    /// Like ActiveTool, only raises PropertyChanged.
    /// </summary>
    public bool SnapEnabled
    {
        get => _snapEnabled;
        set { _snapEnabled = value; OnPropertyChanged(); }
    }

    public StructurePlansViewModel(ObservableCollection<BuilderLevel> levels, ObservableCollection<BuilderGrid> xGrids, ObservableCollection<BuilderGrid> yGrids, ObservableCollection<DrawnGrid> drawnGrids, PdfBackgroundState pdfState, Dictionary<string, List<DorleVan.Builder.Elements.Slabs.SlabElement>> slabsByLevel, ObservableCollection<SlabTypeDefinition> slabTypes, ObservableCollection<SlabUsageDefinition> usageDefinitions, Dictionary<string, List<SlabOpening>> openingsByLevel, Dictionary<string, List<DorleVan.Builder.Elements.Columns.ColumnElement>> columnsByLevel, ObservableCollection<ElementTypeMaterialSettings> elementMaterialSettings, Dictionary<string, List<DorleVan.Builder.Elements.Beams.BeamElement>> beamsByLevel, Dictionary<string, List<StructureWall>> wallsByLevel, Dictionary<string, List<FoundationElement>> foundationsByLevel, Dictionary<string, List<RetainingWallElement>> retainingWallsByLevel, Dictionary<string, List<DorleVan.Builder.Elements.Piles.PileElement>> pilesByLevel, Dictionary<string, List<DetailLineElement>> detailLinesByLevel, DorleVan.Builder.Models.Cad.CadReferenceState cadState)
    {
        // All collections and dictionaries are stored as given rather than copied, so elements
        // added or removed through this view model appear in the caller's collections and the
        // reverse.
        Levels = levels; XGrids = xGrids; YGrids = yGrids; DrawnGrids = drawnGrids; PdfState = pdfState; CadState = cadState; SlabsByLevel = slabsByLevel; SlabTypes = slabTypes; UsageDefinitions = usageDefinitions; OpeningsByLevel = openingsByLevel; ColumnsByLevel = columnsByLevel; ElementMaterialSettings = elementMaterialSettings; BeamsByLevel = beamsByLevel; WallsByLevel = wallsByLevel; FoundationsByLevel = foundationsByLevel; RetainingWallsByLevel = retainingWallsByLevel; PilesByLevel = pilesByLevel; DetailLinesByLevel = detailLinesByLevel;
        // Assigned to the field so no events fire during construction; an empty levels collection
        // leaves it null despite the non-nullable type, which ActiveSlabs tolerates through
        // ActiveLevel?.Name.
        _activeLevel = levels.FirstOrDefault()!;
        // Select, DrawGrid, Move, Copy, Align and Rotate switch the tool directly in these
        // commands.
        SelectToolCommand = new(() => ActiveTool = StructureTool.Select);
        // The element commands only raise their request event and leave ActiveTool unchanged; with
        // no subscriber, running one does nothing.
        DrawColumnToolCommand = new(() => OpenColumnDefinitionDialogRequested?.Invoke());
        DrawBeamToolCommand = new(() => OpenBeamDefinitionDialogRequested?.Invoke());
        DrawWallToolCommand = new(() => OpenWallDefinitionDialogRequested?.Invoke());
        DrawShearWallToolCommand = new(() => OpenShearWallDialogRequested?.Invoke());
        DrawCoreWallToolCommand = new(() => OpenCoreWallDialogRequested?.Invoke());
        DrawSlabToolCommand = new(() => OpenSlabDefinitionDialogRequested?.Invoke());
        DrawOpeningToolCommand = new(() => OpenDrawOpeningDialogRequested?.Invoke());
        DrawFoundationToolCommand = new(() => OpenFoundationDefinitionDialogRequested?.Invoke());
        DrawRetainingWallToolCommand = new(() => OpenRetainingWallDefinitionDialogRequested?.Invoke());
        DrawPileToolCommand = new(() => OpenPileDefinitionDialogRequested?.Invoke());
        DrawGridToolCommand = new(() => ActiveTool = StructureTool.DrawGrid);
        DrawDetailLineToolCommand = new(() => OpenDetailLineDrawingRequested?.Invoke());
        FitViewCommand = new(() => FitViewRequested?.Invoke());
        MoveToolCommand = new(() => ActiveTool = StructureTool.Move);
        CopyToolCommand = new(() => ActiveTool = StructureTool.Copy);
        AlignToolCommand = new(() => ActiveTool = StructureTool.Align);
        RotateToolCommand = new(() => ActiveTool = StructureTool.Rotate);
    }

    /// <summary>
    /// These set ActiveTool to a drawing mode directly, which the element Draw…ToolCommand commands
    /// never do themselves.
    /// </summary>
    public void BeginGridDrawing() => ActiveTool = StructureTool.DrawGrid;
    public void BeginSlabDrawing() => ActiveTool = StructureTool.DrawSlab;
    public void BeginBeamDrawing() => ActiveTool = StructureTool.DrawBeam;
    public void BeginWallDrawing() => ActiveTool = StructureTool.DrawWall;
    public void BeginFoundationDrawing() => ActiveTool = StructureTool.DrawFoundation;
    public void BeginRetainingWallDrawing() => ActiveTool = StructureTool.DrawRetainingWall;
    public void BeginPileDrawing() => ActiveTool = StructureTool.DrawPile;

    public event PropertyChangedEventHandler? PropertyChanged;
    protected void OnPropertyChanged([CallerMemberName] string? name = null) => PropertyChanged?.Invoke(this, new(name));
}
