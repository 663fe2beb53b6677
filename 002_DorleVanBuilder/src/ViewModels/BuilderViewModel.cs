/*
 * Holds the whole state of one structural building project for the builder window, and converts it
 * to and from the DorleVanBuilderProject file model. The settings objects, observable collections
 * and per-level element dictionaries are created once and live as long as the view model.
 * NewProject and ApplyProject empty them with ClearAll and refill them from SeedDefaults or from a
 * loaded file, rather than replacing them. Most commands only build a child view model over these
 * collections and raise an event for the host window to handle. ToProject flattens everything into
 * DTOs and is also the input for the unsaved-changes signature. UpdatePreview rebuilds cached 3D
 * model groups, and ApplyVisibility, the Show3D toggles and the selection methods decide which
 * groups are exposed and which piece of geometry is highlighted.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Text.Json;
using System.Windows;
using System.Windows.Media.Media3D;
using HelixToolkit.Wpf;
using DorleVan.Builder.Models;
using DorleVan.Builder.Models.Cad;
using DorleVan.Builder.Services;
using DorleVan.Builder.Elements.Beams;
using DorleVan.Builder.Elements.Columns;
using DorleVan.Builder.Elements.Piles;
using DorleVan.Builder.Elements.Slabs;
using DorleVan.Builder.Services.ColumnReinforcement;
using DorleVan.Builder.Views;
using SWTextBox = System.Windows.Controls.TextBox;

namespace DorleVan.Builder.ViewModels
{
    /// <summary>
    /// Implements INotifyPropertyChanged by hand through OnPropertyChanged at the bottom of the
    /// class. Every bindable setter raises its own name, and some also raise names derived from
    /// them. The public collections and dictionaries have getters only, so callers and child view
    /// models always see the same instances. A reload mutates those instances in place rather than
    /// replacing them.
    /// </summary>
    public class BuilderViewModel : INotifyPropertyChanged
    {
        // Project-wide selected tie bar for the column reinforcement design.
        private string? _selectedColumnTieBarId;
        /// <summary>
        /// Raises PropertyChanged on every assignment, even when the value is unchanged.
        /// SeedDefaults sets it to "T10" only when a rebar size with that id exists, otherwise to
        /// null. ClearAll resets it to null. ApplyProject takes the saved id through the legacy
        /// bar-id migration, so a stored "10" comes back as "T10".
        /// </summary>
        public string? SelectedColumnTieBarId
        {
            get => _selectedColumnTieBarId;
            set { _selectedColumnTieBarId = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Hands the persisted group records, the columns on every level and the level list to
        /// ColumnGrouper, which brings ColumnGroupRecords into line with the current columns.
        /// ToProject calls this before it writes the records, so a save always stores the
        /// reconciled list.
        /// </summary>
        public void ReconcileColumnGroups()
        {
            ColumnGrouper.ReconcileGroupRecords(ColumnGroupRecords, ColumnsByLevel, Levels);
        }

        /// <summary>
        /// Lazily enumerated each time it is read, with one entry per wall across all levels and no
        /// de-duplication. Two 200 mm walls on different levels therefore yield 200 twice.
        /// ToProject passes it to WallReinforcement.EnsureRows and CreateWallReinforcementViewModel
        /// passes it to the wall reinforcement dialog.
        /// </summary>
        public IEnumerable<double> WallThicknessesMm =>
            WallsByLevel.Values.SelectMany(list => list).Select(w => w.ThicknessMm);

        private string? _currentFilePath;
        /// <summary>
        /// Null for a project that has never been saved or opened. The private setter is reached
        /// only through SetCurrentFilePath and NewProject, and it also raises ProjectDisplayName
        /// because that name is taken from this path when one is set.
        /// </summary>
        public string? CurrentFilePath
        {
            get => _currentFilePath;
            private set
            {
                _currentFilePath = value;
                OnPropertyChanged();
                // The project name (derived from the save path) changed too.
                OnPropertyChanged(nameof(ProjectDisplayName));
            }
        }

        /// <summary>Gives this project a brand-new identity.</summary>
        public void AssignNewProjectId()
        {
            // The "N" format writes the Guid as 32 hex digits with no hyphens or braces. ToProject
            // and ApplyProject both fall back to this method when the id is blank, so every
            // written project carries a non-empty id.
            CurrentProjectId = Guid.NewGuid().ToString("N");
        }

        // The model name. Derived from the save file name; a brand-new model
        // starts as "Untitled Project".
        private string _projectName = "Untitled Project";
        /// <summary>
        /// The private setter also raises ProjectDisplayName. The name changes only in NewProject,
        /// which sets "Untitled Project", and in SetCurrentFilePath with a non-null path, which
        /// sets the file name without its extension.
        /// </summary>
        public string ProjectName
        {
            get => _projectName;
            private set
            {
                _projectName = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(ProjectDisplayName));
            }
        }

        /// <summary>
        /// Prefers the saved file's name over ProjectName. For a path whose file name is "Tower"
        /// plus any extension, the result is "Tower". With no path it falls back to ProjectName,
        /// which is "Untitled Project" for a new model.
        /// </summary>
        public string ProjectDisplayName =>
            CurrentFilePath == null ? ProjectName : Path.GetFileNameWithoutExtension(CurrentFilePath);

        // Signature of the project as it was when last marked clean.
        private string? _cleanStateSignature;

        /// <summary>
        /// Runs the full ToProject conversion, so it carries ToProject's side steps: group
        /// reconciliation, diaphragm, temperature and wall-reinforcement row filling, and bar-id
        /// normalization. The resulting signature string is then kept for later comparison by
        /// HasUnsavedChanges.
        /// </summary>
        public void MarkProjectStateClean()
        {
            _cleanStateSignature = ProjectStateSignature.ComputeSignature(ToProject());
        }

        /// <summary>
        /// Answers by building a fresh project, hashing it with ProjectStateSignature and comparing
        /// it ordinally with the stored clean signature. Any difference in the computed strings,
        /// including differences in case, counts as a change.
        /// </summary>
        public bool HasUnsavedChanges()
        {
            // Before MarkProjectStateClean has run even once there is nothing to compare against,
            // so the project is reported as unchanged rather than dirty.
            if (_cleanStateSignature == null)
                return false;

            return !string.Equals(
                _cleanStateSignature,
                ProjectStateSignature.ComputeSignature(ToProject()),
                StringComparison.Ordinal);
        }
        /// <summary>
        /// These events hand a prepared child view model, settings object or export data to
        /// whichever window subscribes. The view model itself opens no window and writes no file
        /// through them. Raising with no subscriber does nothing because of the null-conditional
        /// invoke.
        /// </summary>
        public event Action<GridManagerViewModel>? OpenGridManagerRequested;
        public event Action<LevelManagerViewModel>? OpenLevelManagerRequested;
        public event Action<QuickStartViewModel>? OpenQuickStartRequested;
        public event Action<StructurePlansViewModel>? OpenStructurePlansRequested;
        public event Action<BuilderViewModel>? Show3DViewRequested;
        public event Action<UsageManagerViewModel>? OpenUsageManagerRequested;
        public event Action<MaterialLibraryViewModel>? OpenMaterialLibraryRequested;
        public event Action<ElementMaterialSettingsViewModel>? OpenElementMaterialSettingsRequested;
        public event Action<RebarSizesViewModel>? OpenRebarSizesRequested;
        public event Action<RebarSizesViewModel>? OpenRftSettingsRequested;
        /// <summary>
        /// The Revit export receives the project name, both grid lists, the levels, and flattened
        /// column and beam lists gathered from all levels. The ExportToRevitCommand handler builds
        /// these lists at the moment the command runs.
        /// </summary>
        public event Action<string, IReadOnlyList<BuilderGrid>, IReadOnlyList<BuilderGrid>, IReadOnlyList<BuilderLevel>, IReadOnlyList<ColumnElement>, IReadOnlyList<BeamElement>>? ExportRevitJsonRequested;
        public event Action<IReadOnlyList<BuilderGrid>, IReadOnlyList<BuilderGrid>, IReadOnlyList<BuilderLevel>>? ExportToEtabsRequested;
        public event Action<IReadOnlyList<ConcreteMaterial>, IReadOnlyList<RebarMaterial>, IReadOnlyList<SteelMaterial>, IReadOnlyList<RebarSize>>? ExportToEtabsMaterialsRequested;
        public event Action<string>? ExportEtabsDatabaseRequested;
        public event Action<string>? ExportEtabsDatabaseWithLoadsRequested;
        public event Action<LoadingPlansViewModel>? OpenLoadingPlansRequested;
        public event Action? EtabsWriteFullModelRequested;
        public event Action<BaseRestraintViewModel>? OpenBaseRestraintRequested;
        public event Action<RevitMappingViewModel>? OpenRevitMappingRequested;
        public event Action<CoverSettingsViewModel>? OpenCoverSettingsRequested;
        public event Action<PropertyModifiersViewModel>? OpenPropertyModifiersRequested;
        public event Action<ProjectParameters>? OpenReinforcementRatioRequested;
        public event Action<ProjectParameters>? OpenPierSpandrelRequested;
        public event Action<LoadPatternsViewModel>? OpenLoadPatternsRequested;
        public event Action<UsageLoadPatternMappingViewModel>? OpenUsageLoadPatternMappingRequested;
        public event Action<LoadCombinationsViewModel>? OpenLoadCombinationsRequested;
        public event Action<LineLoadsViewModel>? OpenLineLoadsRequested;
        public event Action<SeismicWindViewModel>? OpenSeismicWindRequested;
        public event Action<ProjectParametersViewModel>? OpenProjectParametersRequested;
        public event Action<DiaphragmSettings, IReadOnlyList<string>>? OpenDiaphragmRequested;
        public event Action<PDeltaSettings, IReadOnlyList<string>>? OpenPDeltaRequested;
        public event Action<MassSourceSettings, IReadOnlyList<string>>? OpenMassSourceRequested;
        public event Action<DrawingOutputSetupViewModel>? OpenDrawingOutputSetupRequested;
        public event Action<BuilderViewModel>? OpenColumnGroupingRequested;
        public event Action? NewProjectRequested;
        public event Action? OpenProjectRequested;
        public event Action? SaveProjectRequested;
        public event Action? SaveAsProjectRequested;
        public event Action<string, string>? ElementSelected3D;    // (type, id)
        public event Action? ElementDeselected3D;

        /// <summary>
        /// Each command is created once in the constructor. Every command listed here has its
        /// action assigned there, so none of them is null after construction.
        /// </summary>
        public RelayCommand Show3DViewCommand { get; }
        public RelayCommand OpenRevitMappingCommand { get; }
        public RelayCommand OpenCoverSettingsCommand { get; }
        public RelayCommand OpenPropertyModifiersCommand { get; }
        public RelayCommand OpenReinforcementRatioCommand { get; }
        public RelayCommand OpenPierSpandrelCommand { get; }
        public RelayCommand OpenLoadPatternsCommand { get; }
        public RelayCommand OpenUsageLoadPatternMappingCommand { get; }
        public RelayCommand OpenLoadCombinationsCommand { get; }
        public RelayCommand OpenLineLoadsCommand { get; }
        public RelayCommand OpenSeismicWindCommand { get; }
        public RelayCommand OpenProjectParametersCommand { get; }
        public RelayCommand OpenDiaphragmCommand { get; }
        public RelayCommand OpenPDeltaCommand { get; }
        public RelayCommand OpenMassSourceCommand { get; }
        public RelayCommand OpenDrawingOutputSetupCommand { get; }
        public RelayCommand OpenColumnGroupingCommand { get; }
        public RelayCommand QuickStartCommand { get; }
        public RelayCommand DefineGridsCommand { get; }
        public RelayCommand DefineLevelsCommand { get; }
        public RelayCommand StructurePlansCommand { get; }
        public RelayCommand OpenUsageManagerCommand { get; }
        public RelayCommand OpenMaterialLibraryCommand { get; }
        public RelayCommand OpenElementMaterialSettingsCommand { get; }
        public RelayCommand OpenRebarSizesCommand { get; }
        public RelayCommand OpenRftSettingsCommand { get; }
        public RelayCommand RefreshCommand { get; }
        public RelayCommand ExportToRevitCommand { get; }
        public RelayCommand ExportToEtabsCommand { get; }
        public RelayCommand ExportToEtabsMaterialsCommand { get; }
        public RelayCommand ExportEtabsDatabaseCommand { get; }
        public RelayCommand ExportEtabsDatabaseWithLoadsCommand { get; }
        public RelayCommand LoadingPlansCommand { get; }
        public RelayCommand EtabsWriteFullModelCommand { get; }
        public RelayCommand OpenBaseRestraintCommand { get; }
        public RelayCommand NewProjectCommand { get; }
        public RelayCommand OpenProjectCommand { get; }
        public RelayCommand SaveProjectCommand { get; }
        public RelayCommand SaveAsProjectCommand { get; }

        /// <summary>
        /// Unique identifier for this project. Regenerated on New Project.
        /// </summary>
        public string CurrentProjectId { get; private set; } = Guid.NewGuid().ToString("N");

        /// <summary>
        /// Grid-derived frame members produced by StructureFramer from levels and grid lines.
        /// UpdatePreview turns them into ColumnPoints and BeamPoints line segments. They are
        /// separate from the drawn elements in ColumnsByLevel and BeamsByLevel, and ClearAll
        /// empties them.
        /// </summary>
        private List<BuilderColumn> _columns = new();
        private List<BuilderBeam> _beams = new();
        private Point3DCollection _columnPoints = new();
        private Point3DCollection _beamPoints = new();
        /// <summary>
        /// Element stores keyed by level name, each holding a list of that level's elements.
        /// AddToDict creates a list the first time a level name appears. ToProject walks every key
        /// and flattens the lists into the project's element lists.
        /// </summary>
        public Dictionary<string, List<SlabElement>> SlabsByLevel { get; } = new();
        public Dictionary<string, List<SlabOpening>> OpeningsByLevel { get; } = new();
        public Dictionary<string, List<ColumnElement>> ColumnsByLevel { get; } = new();
        public Dictionary<string, List<BeamElement>> BeamsByLevel { get; } = new();
        public Dictionary<string, List<StructureWall>> WallsByLevel { get; } = new();
        public Dictionary<string, List<FoundationElement>> FoundationsByLevel { get; } = new();
        public Dictionary<string, List<RetainingWallElement>> RetainingWallsByLevel { get; } = new();
        public Dictionary<string, List<PileElement>> PilesByLevel { get; } = new();
        public Dictionary<string, List<DetailLineElement>> DetailLinesByLevel { get; } = new();
        public Dictionary<string, List<LineLoadPlacement>> LineLoadPlacementsByLevel { get; } = new();
        /// <summary>
        /// Observable lists of definitions and settings that the project owns. ClearAll empties
        /// them, and SeedDefaults or ApplyProject fills them again. Because the getters are
        /// read-only, child view models built from these lists stay bound to the same instances
        /// across a reload.
        /// </summary>
        public ObservableCollection<SlabTypeDefinition> SlabTypes { get; } = new();
        public ObservableCollection<SlabUsageDefinition> UsageDefinitions { get; } = new();
        public ObservableCollection<ConcreteMaterial> ConcreteMaterials { get; } = new();
        public ObservableCollection<RebarMaterial> RebarMaterials { get; } = new();
        public ObservableCollection<SteelMaterial> SteelMaterials { get; } = new();
        public ObservableCollection<ElementTypeMaterialSettings> ElementMaterialSettings { get; } = new();
        public ObservableCollection<RebarSize> RebarSizes { get; } = new();
        public ObservableCollection<BuilderLevel> Levels { get; } = new();
        public ObservableCollection<BuilderGrid> XGrids { get; } = new();
        public ObservableCollection<BuilderGrid> YGrids { get; } = new();
        public ObservableCollection<DrawnGrid> DrawnGrids { get; } = new();
        public ObservableCollection<DrawingOutputDefinition> DrawingOutputs { get; } = new();
        public ExportSettings ExportSettings { get; } = new();
        public BaseRestraintSettings BaseRestraintSettings { get; } = new();
        public PdfBackgroundState PdfState { get; } = new();
        public CadReferenceState CadState { get; } = new();
        // Selected reinforcement solution index per column group.
        public Dictionary<string, int> ColumnGroupSelectedSolutions { get; } = new();

        // The signature each group's recorded selection was made against.
        public Dictionary<string, string> ColumnGroupSelectionSignatures { get; } = new();

        /// <summary>
        /// The reinforcement last accepted for each column group, keyed by
        /// group name.
        /// </summary>
        public Dictionary<string, ReinforcementDesign> ColumnGroupAcceptedReinf { get; } = new(StringComparer.Ordinal);

        /// <summary>
        /// A group's user-defined reinforcement, keyed by group name.
        /// Persisted with the project.
        /// </summary>
        public Dictionary<string, ColumnGroupCardViewModel.UserDefinedSelection> ColumnGroupUserDefined { get; } = new(StringComparer.Ordinal);

        // Persisted identity records for column groups.
        public List<ColumnGroupRecord> ColumnGroupRecords { get; } = new();
        /// <summary>
        /// Settings objects created once and mutated in place. ClearAll resets their fields and
        /// lists rather than swapping the objects, and ToProject reads their current values into
        /// DTOs.
        /// </summary>
        public RevitMappingSettings RevitMapping { get; } = new();
        public CoverSettings CoverSettings { get; } = new();
        public PropertyModifierSettings PropertyModifiers { get; } = new();
        // ETABS object naming templates. Defaults come from
        // EtabsNamingDefaults.
        public EtabsNamingSettings EtabsNaming { get; } = EtabsNamingSettings.CreateDefaults();
        // Shear-wall / core-wall label naming — a display-label layer,
        // separate from EtabsNaming.
        public WallLabelNamingSettings WallLabelNaming { get; } = new();
        /// <summary>
        /// Load patterns are referred to elsewhere by name only. This includes usage definitions,
        /// P-Delta rows, mass source rows and the temperature rows filled from
        /// TemperatureLoadViewModel.TemperaturePatternNames. Renaming a pattern here does not
        /// rename those references in this class.
        /// </summary>
        public ObservableCollection<LoadPatternDefinition> LoadPatterns { get; } = new();
        public ObservableCollection<UsageLoadPatternMapping> UsageLoadMappings { get; } = new();
        public ObservableCollection<LoadCombinationDefinition> LoadCombinations { get; } = new();
        public ObservableCollection<LineLoadDefinition> LineLoads { get; } = new();
        public SeismicWindSettings SeismicWind { get; } = new();
        public ProjectParameters ProjectParameters { get; } = new();
        public DiaphragmSettings DiaphragmSettings { get; } = new();
        public PDeltaSettings PDeltaSettings { get; } = new();
        public MassSourceSettings MassSourceSettings { get; } = new();
        public BeamColumnModelingSettings BeamColumnModeling { get; } = new();
        public TemperatureLoadSettings TemperatureLoad { get; } = new();
        public WallReinforcementSettings WallReinforcement { get; } = new();

        /// <summary>
        /// Backing fields for the model groups the 3D view binds to. ApplyVisibility fills each one
        /// either with the matching cached group or with a new empty group when that layer is
        /// hidden.
        /// </summary>
        private Model3DGroup _slabModel3DGroup = new();
        private Model3DGroup _columnModel3DGroup = new();
        private Model3DGroup _beamModel3DGroup = new();
        private Model3DGroup _wallModel3DGroup = new();
        private Model3DGroup _foundationModel3DGroup = new();
        private Model3DGroup _retainingWallModel3DGroup = new();
        private Model3DGroup _pileModel3DGroup = new();
        private Model3DGroup _miniPreviewModel = new();
        private Point3DCollection _levelLinePoints = new();
        private IList<BillboardTextItem> _levelLabelItems = new List<BillboardTextItem>();
        private Point3DCollection _openingLinePoints = new();

        /// <summary>
        /// The last models built by UpdatePreview. They are kept so that turning a layer off and
        /// back on only swaps references in ApplyVisibility without rebuilding any geometry.
        /// </summary>
        private Model3DGroup _cachedSlabModel = new();
        private Model3DGroup _cachedColumnModel = new();
        private Model3DGroup _cachedBeamModel = new();
        private Model3DGroup _cachedWallModel = new();
        private Model3DGroup _cachedFoundationModel = new();
        private Model3DGroup _cachedRetainingWallModel = new();
        private Model3DGroup _cachedPileModel = new();
        private Point3DCollection _cachedOpeningLines = new();
        private Point3DCollection _cachedLevelLines = new();
        private IList<BillboardTextItem> _cachedLevelLabels = new List<BillboardTextItem>();

        /// <summary>
        /// The geometry currently highlighted and the material it had before. Select3DElement and
        /// Deselect3DElement use them to put the original material back before a new highlight or
        /// on deselection.
        /// </summary>
        private GeometryModel3D? _prevHighlightGeo;
        private System.Windows.Media.Media3D.Material? _prevHighlightMat;

        /// <summary>
        /// Every setter raises PropertyChanged. ApplyVisibility therefore announces each group on
        /// every call, even when the same cached instance is reassigned.
        /// </summary>
        public Model3DGroup SlabModel3DGroup { get => _slabModel3DGroup; private set { _slabModel3DGroup = value; OnPropertyChanged(); } }
        public Model3DGroup ColumnModel3DGroup { get => _columnModel3DGroup; private set { _columnModel3DGroup = value; OnPropertyChanged(); } }
        public Model3DGroup BeamModel3DGroup { get => _beamModel3DGroup; private set { _beamModel3DGroup = value; OnPropertyChanged(); } }
        public Model3DGroup WallModel3DGroup { get => _wallModel3DGroup; private set { _wallModel3DGroup = value; OnPropertyChanged(); } }
        public Model3DGroup FoundationModel3DGroup { get => _foundationModel3DGroup; private set { _foundationModel3DGroup = value; OnPropertyChanged(); } }
        public Model3DGroup RetainingWallModel3DGroup { get => _retainingWallModel3DGroup; private set { _retainingWallModel3DGroup = value; OnPropertyChanged(); } }
        public Model3DGroup PileModel3DGroup { get => _pileModel3DGroup; private set { _pileModel3DGroup = value; OnPropertyChanged(); } }
        public Model3DGroup MiniPreviewModel { get => _miniPreviewModel; private set { _miniPreviewModel = value; OnPropertyChanged(); } }
        /// <summary>
        /// Line-segment point lists built from the grid-derived _columns and _beams by
        /// GeometryBuilder in UpdatePreview. They are not affected by the Show3D toggles.
        /// </summary>
        public Point3DCollection ColumnPoints
        {
            get => _columnPoints;
            private set { _columnPoints = value; OnPropertyChanged(); }
        }
        public Point3DCollection BeamPoints
        {
            get => _beamPoints;
            private set { _beamPoints = value; OnPropertyChanged(); }
        }
        public Point3DCollection LevelLinePoints { get => _levelLinePoints; private set { _levelLinePoints = value; OnPropertyChanged(); } }
        public IList<BillboardTextItem> LevelLabelItems { get => _levelLabelItems; private set { _levelLabelItems = value; OnPropertyChanged(); } }
        public Point3DCollection OpeningLinePoints { get => _openingLinePoints; private set { _openingLinePoints = value; OnPropertyChanged(); } }

        // ── 3D visibility toggles ──
        private bool _show3DSlabs = true, _show3DColumns = true, _show3DBeams = true, _show3DWalls = true, _show3DOpenings = true;
        /// <summary>
        /// All nine layer toggles start visible. ToProject writes the slab, column, beam, wall,
        /// opening, level and pile toggles, and ApplyProject reads the same seven back.
        /// </summary>
        private bool _show3DFoundations = true, _show3DRetainingWalls = true, _show3DPiles = true;
        private bool _show3DLevels = true;
        /// <summary>
        /// Each toggle setter calls ApplyVisibility straight away. Flipping one layer therefore
        /// swaps every exposed group reference and rebuilds the whole mini preview, not just the
        /// changed layer.
        /// </summary>
        public bool Show3DSlabs { get => _show3DSlabs; set { _show3DSlabs = value; OnPropertyChanged(); ApplyVisibility(); } }
        public bool Show3DColumns { get => _show3DColumns; set { _show3DColumns = value; OnPropertyChanged(); ApplyVisibility(); } }
        public bool Show3DBeams { get => _show3DBeams; set { _show3DBeams = value; OnPropertyChanged(); ApplyVisibility(); } }
        public bool Show3DWalls { get => _show3DWalls; set { _show3DWalls = value; OnPropertyChanged(); ApplyVisibility(); } }
        public bool Show3DOpenings { get => _show3DOpenings; set { _show3DOpenings = value; OnPropertyChanged(); ApplyVisibility(); } }
        public bool Show3DFoundations { get => _show3DFoundations; set { _show3DFoundations = value; OnPropertyChanged(); ApplyVisibility(); } }
        public bool Show3DRetainingWalls { get => _show3DRetainingWalls; set { _show3DRetainingWalls = value; OnPropertyChanged(); ApplyVisibility(); } }
        public bool Show3DPiles { get => _show3DPiles; set { _show3DPiles = value; OnPropertyChanged(); ApplyVisibility(); } }
        public bool Show3DLevels { get => _show3DLevels; set { _show3DLevels = value; OnPropertyChanged(); ApplyVisibility(); } }

        // ── Selection sync ──
        private string _selected3DElementId = string.Empty;
        /// <summary>
        /// Empty strings mean nothing is selected. Select3DElement fills these fields, while
        /// UpdatePreview and Deselect3DElement clear all three.
        /// </summary>
        private string _selected3DElementType = string.Empty;
        private string _selected3DDisplayText = string.Empty;
        public string Selected3DElementId { get => _selected3DElementId; private set { _selected3DElementId = value; OnPropertyChanged(); } }
        public string Selected3DElementType { get => _selected3DElementType; private set { _selected3DElementType = value; OnPropertyChanged(); } }
        public string Selected3DDisplayText { get => _selected3DDisplayText; private set { _selected3DDisplayText = value; OnPropertyChanged(); } }

        /// <summary>
        /// Wires every command, adds one drawing-output row per DrawingOutputType value, and
        /// finally seeds the default project. The drawing-output rows are created only here:
        /// ClearAll later resets their fields but never removes or adds rows, and
        /// ProjectReader.ApplyDrawingOutputs writes into these same rows.
        /// </summary>
        public BuilderViewModel()
        {
            // Plain method-group commands run private methods that build the child view model at
            // the moment the command executes. The dialog therefore sees the collections as they
            // are at that time.
            QuickStartCommand = new RelayCommand(OpenQuickStart);
            DefineGridsCommand = new RelayCommand(OpenGridManager);
            DefineLevelsCommand = new RelayCommand(OpenLevelManager);
            StructurePlansCommand = new RelayCommand(OpenStructurePlans);
            OpenUsageManagerCommand = new RelayCommand(OpenUsageManager);
            // The material, element-material and rebar-size commands build their view model inside
            // the lambda. Each execution creates a new child view model over the project's lists.
            OpenMaterialLibraryCommand = new RelayCommand(() => OpenMaterialLibraryRequested?.Invoke(CreateMaterialLibraryViewModel()));
            OpenElementMaterialSettingsCommand = new RelayCommand(() => OpenElementMaterialSettingsRequested?.Invoke(CreateElementMaterialSettingsViewModel()));
            OpenRebarSizesCommand = new RelayCommand(() => OpenRebarSizesRequested?.Invoke(CreateRebarSizesViewModel()));
            OpenRftSettingsCommand = new RelayCommand(() => OpenRftSettingsRequested?.Invoke(CreateRebarSizesViewModel()));
            RefreshCommand = new RelayCommand(GenerateView);
            // Ensures the three shaped column mapping rows exist before the export data is
            // gathered. The column and beam lists are flattened from every level into new lists at
            // execution time.
            ExportToRevitCommand = new RelayCommand(() =>
            {
                PrepareCurrentProjectPackageExport();
                ExportRevitJsonRequested?.Invoke(
                    ProjectName,
                    XGrids, YGrids,
                    Levels,
                    ColumnsByLevel.SelectMany(kv => kv.Value).ToList(),
                    BeamsByLevel.SelectMany(kv => kv.Value).ToList());
            });
            // The ETABS grid export receives new List copies of the grids and levels taken when
            // the command runs. The materials export just below receives the live observable
            // collections themselves.
            ExportToEtabsCommand = new RelayCommand(() =>
            {
                ExportToEtabsRequested?.Invoke(XGrids.ToList(), YGrids.ToList(), Levels.ToList());
            });
            ExportToEtabsMaterialsCommand = new RelayCommand(() =>
            {
                ExportToEtabsMaterialsRequested?.Invoke(ConcreteMaterials, RebarMaterials, SteelMaterials, RebarSizes);
            });
            ExportEtabsDatabaseCommand = new RelayCommand(() =>
            {
                ExportEtabsDatabaseRequested?.Invoke(ProjectName);
            });
            ExportEtabsDatabaseWithLoadsCommand = new RelayCommand(() =>
            {
                ExportEtabsDatabaseWithLoadsRequested?.Invoke(ProjectName);
            });
            LoadingPlansCommand = new RelayCommand(OpenLoadingPlans);
            EtabsWriteFullModelCommand = new RelayCommand(() => EtabsWriteFullModelRequested?.Invoke());
            // A new BaseRestraintViewModel is wrapped around the project's single
            // BaseRestraintSettings object on each execution.
            OpenBaseRestraintCommand = new RelayCommand(() =>
            {
                OpenBaseRestraintRequested?.Invoke(CreateBaseRestraintViewModel());
            });
            // The 3D view and the column-grouping window both receive this view model itself, not
            // a child view model, so they read the live model groups and group dictionaries
            // directly.
            Show3DViewCommand = new RelayCommand(() => Show3DViewRequested?.Invoke(this));
            OpenRevitMappingCommand = new RelayCommand(() => OpenRevitMappingRequested?.Invoke(CreateRevitMappingViewModel()));
            OpenCoverSettingsCommand = new RelayCommand(() => OpenCoverSettingsRequested?.Invoke(CreateCoverSettingsViewModel()));
            OpenPropertyModifiersCommand = new RelayCommand(() => OpenPropertyModifiersRequested?.Invoke(CreatePropertyModifiersViewModel()));
            OpenReinforcementRatioCommand = new RelayCommand(() => OpenReinforcementRatioRequested?.Invoke(ProjectParameters));
            OpenPierSpandrelCommand = new RelayCommand(() => OpenPierSpandrelRequested?.Invoke(ProjectParameters));
            OpenLoadPatternsCommand = new RelayCommand(() => OpenLoadPatternsRequested?.Invoke(CreateLoadPatternsViewModel()));
            // The usage-to-pattern mapping dialog is built from the usage definitions, load
            // patterns and existing mappings every time the command runs.
            OpenUsageLoadPatternMappingCommand = new RelayCommand(() =>
                OpenUsageLoadPatternMappingRequested?.Invoke(new UsageLoadPatternMappingViewModel(UsageDefinitions, LoadPatterns, UsageLoadMappings)));
            OpenLoadCombinationsCommand = new RelayCommand(() => OpenLoadCombinationsRequested?.Invoke(CreateLoadCombinationsViewModel()));
            OpenLineLoadsCommand = new RelayCommand(() => OpenLineLoadsRequested?.Invoke(CreateLineLoadsViewModel()));
            OpenSeismicWindCommand = new RelayCommand(() => OpenSeismicWindRequested?.Invoke(CreateSeismicWindViewModel()));
            OpenProjectParametersCommand = new RelayCommand(() => OpenProjectParametersRequested?.Invoke(CreateProjectParametersViewModel()));
            // The diaphragm, P-Delta and mass source dialogs get their settings object plus a name
            // list snapshot. For the diaphragm it is the level names, and for the other two it is
            // the load pattern names, captured when the command executes.
            OpenDiaphragmCommand = new RelayCommand(() =>
                OpenDiaphragmRequested?.Invoke(DiaphragmSettings, Levels.Select(l => l.Name).ToList()));
            OpenPDeltaCommand = new RelayCommand(() =>
                OpenPDeltaRequested?.Invoke(PDeltaSettings, LoadPatterns.Select(lp => lp.Name).ToList()));
            OpenMassSourceCommand = new RelayCommand(() =>
                OpenMassSourceRequested?.Invoke(MassSourceSettings, LoadPatterns.Select(lp => lp.Name).ToList()));
            OpenDrawingOutputSetupCommand = new RelayCommand(() => OpenDrawingOutputSetupRequested?.Invoke(CreateDrawingOutputSetupViewModel()));
            OpenColumnGroupingCommand = new RelayCommand(() => OpenColumnGroupingRequested?.Invoke(this));
            // New, open, save and save-as only raise events. The host performs the file dialogs
            // and calls back into NewProject, ApplyProject, SetCurrentFilePath and ToProject.
            NewProjectCommand = new RelayCommand(() => NewProjectRequested?.Invoke());
            OpenProjectCommand = new RelayCommand(() => OpenProjectRequested?.Invoke());
            SaveProjectCommand = new RelayCommand(() => SaveProjectRequested?.Invoke());
            SaveAsProjectCommand = new RelayCommand(() => SaveAsProjectRequested?.Invoke());

            // One drawing output row per output type.
            foreach (DrawingOutputType t in Enum.GetValues<DrawingOutputType>())
                DrawingOutputs.Add(new DrawingOutputDefinition { Type = t });

            // Runs after the drawing-output rows exist. SeedDefaults itself does not touch those
            // rows.
            SeedDefaults();
        }

        /// <summary>
        /// Fills the empty collections with a starter project: five levels, a 3 by 2 grid, slab
        /// types, usages, materials, rebar sizes, element materials, load patterns, analysis
        /// settings, Revit mapping, cover values and property modifiers. It assumes the lists are
        /// empty. The constructor and NewProject, after ClearAll, are its only callers.
        /// </summary>
        private void SeedDefaults()
        {
            // Each level's elevation is the running sum of the storey heights above Base: 0, then
            // 0+4 = 4, 8, 12 and 16 metres for Story1 to Story4. Only Base has IsBase set.
            Levels.Add(new BuilderLevel { Name = "Base", IsBase = true, Height = 0, Elevation = 0, StoryColor = "#4A90D9" });
            Levels.Add(new BuilderLevel { Name = "Story1", IsBase = false, Height = 4.0, Elevation = 4.0, StoryColor = "#5BA85C" });
            Levels.Add(new BuilderLevel { Name = "Story2", IsBase = false, Height = 4.0, Elevation = 8.0, StoryColor = "#C0392B" });
            Levels.Add(new BuilderLevel { Name = "Story3", IsBase = false, Height = 4.0, Elevation = 12.0, StoryColor = "#8E44AD" });
            Levels.Add(new BuilderLevel { Name = "Story4", IsBase = false, Height = 4.0, Elevation = 16.0, StoryColor = "#D68910" });

            XGrids.Add(new BuilderGrid { GridId = "1", Direction = GridDirection.X, Position = 0.0 });
            XGrids.Add(new BuilderGrid { GridId = "2", Direction = GridDirection.X, Position = 5.0 });
            XGrids.Add(new BuilderGrid { GridId = "3", Direction = GridDirection.X, Position = 10.0 });
            YGrids.Add(new BuilderGrid { GridId = "A", Direction = GridDirection.Y, Position = 0.0 });
            YGrids.Add(new BuilderGrid { GridId = "B", Direction = GridDirection.Y, Position = 5.0 });

            // Four slab thicknesses plus "Define Later" with a thickness of 0, for slabs whose
            // type is not decided yet.
            SlabTypes.Add(new SlabTypeDefinition { Name = "Slab 150", ThicknessMm = 150 });
            SlabTypes.Add(new SlabTypeDefinition { Name = "Slab 200", ThicknessMm = 200 });
            SlabTypes.Add(new SlabTypeDefinition { Name = "Slab 250", ThicknessMm = 250 });
            SlabTypes.Add(new SlabTypeDefinition { Name = "Slab 300", ThicknessMm = 300 });
            SlabTypes.Add(new SlabTypeDefinition { Name = "Define Later", ThicknessMm = 0 });

            // The usages name their load patterns by string: SDL and LL1 for most, LLP for
            // Parking, LLR for Roof and LLM for MEP. Each of these names is added to LoadPatterns
            // further down in this method.
            UsageDefinitions.Add(new SlabUsageDefinition { Name = "Residential", SuperDeadLoadKNPerM2 = 3.0, LiveLoadKNPerM2 = 3.0, SuperDeadLoadPatternName = "SDL", LiveLoadPatternName = "LL1" });
            UsageDefinitions.Add(new SlabUsageDefinition { Name = "Landscape", SuperDeadLoadKNPerM2 = 7.5, LiveLoadKNPerM2 = 10.0, SuperDeadLoadPatternName = "SDL", LiveLoadPatternName = "LL1" });
            UsageDefinitions.Add(new SlabUsageDefinition { Name = "Corridor", SuperDeadLoadKNPerM2 = 3.0, LiveLoadKNPerM2 = 5.0, SuperDeadLoadPatternName = "SDL", LiveLoadPatternName = "LL1" });
            UsageDefinitions.Add(new SlabUsageDefinition { Name = "Balcony", SuperDeadLoadKNPerM2 = 3.0, LiveLoadKNPerM2 = 5.0, SuperDeadLoadPatternName = "SDL", LiveLoadPatternName = "LL1" });
            UsageDefinitions.Add(new SlabUsageDefinition { Name = "Parking", SuperDeadLoadKNPerM2 = 3.0, LiveLoadKNPerM2 = 5.0, SuperDeadLoadPatternName = "SDL", LiveLoadPatternName = "LLP" });
            UsageDefinitions.Add(new SlabUsageDefinition { Name = "Roof", SuperDeadLoadKNPerM2 = 3.0, LiveLoadKNPerM2 = 1.5, SuperDeadLoadPatternName = "SDL", LiveLoadPatternName = "LLR" });
            UsageDefinitions.Add(new SlabUsageDefinition { Name = "MEP", SuperDeadLoadKNPerM2 = 3.0, LiveLoadKNPerM2 = 5.0, SuperDeadLoadPatternName = "SDL", LiveLoadPatternName = "LLM" });

            // Three concrete grades share the same Revit material name and differ in Fc and
            // ElasticModulus. Element material settings refer to these grades by DorleVanName, for
            // example "C40/50".
            ConcreteMaterials.Add(new ConcreteMaterial { DorleVanName = "C32/40", RevitName = "Concrete, Cast-in-Place gray", EtabsName = "C32/40", Fc = 32, ElasticModulus = 33346, PoissonRatio = 0.2, UnitWeight = 25, ThermalCoeff = 1.0E-5 });
            ConcreteMaterials.Add(new ConcreteMaterial { DorleVanName = "C40/50", RevitName = "Concrete, Cast-in-Place gray", EtabsName = "C40/50", Fc = 40, ElasticModulus = 36283, PoissonRatio = 0.2, UnitWeight = 25, ThermalCoeff = 1.0E-5 });
            ConcreteMaterials.Add(new ConcreteMaterial { DorleVanName = "C50/60", RevitName = "Concrete, Cast-in-Place gray", EtabsName = "C50/60", Fc = 50, ElasticModulus = 37278, PoissonRatio = 0.2, UnitWeight = 25, ThermalCoeff = 1.0E-5 });

            // FY500 and FY420 are the rebar grade names that SeedElementMaterialSettings assigns
            // as Rebar1 and Rebar2.
            RebarMaterials.Add(new RebarMaterial { DorleVanName = "FY500", RevitName = "FY500", EtabsName = "FY500", Fy = 500, Fu = 550, ElasticModulus = 200000, UnitWeight = 78.5, ThermalCoeff = 1.17E-5 });
            RebarMaterials.Add(new RebarMaterial { DorleVanName = "FY420", RevitName = "FY420", EtabsName = "FY420", Fy = 420, Fu = 490, ElasticModulus = 200000, UnitWeight = 78.5, ThermalCoeff = 1.17E-5 });

            SteelMaterials.Add(new SteelMaterial { DorleVanName = "S355", RevitName = "Steel - S355", EtabsName = "S355", Fy = 355, Fu = 490, ElasticModulus = 210000, PoissonRatio = 0.3, UnitWeight = 78.5, ThermalCoeff = 1.2E-5 });
            SteelMaterials.Add(new SteelMaterial { DorleVanName = "S275", RevitName = "Steel - S275", EtabsName = "S275", Fy = 275, Fu = 430, ElasticModulus = 210000, PoissonRatio = 0.3, UnitWeight = 78.5, ThermalCoeff = 1.2E-5 });

            // Copies the six default T-series bars. The tie default just below looks up "T10"
            // among them, so this fill has to come first.
            foreach (var rs in DefaultRebarSizes())
                RebarSizes.Add(rs);

            // Default tie bar for the column reinforcement design.
            SelectedColumnTieBarId = RebarSizes.FirstOrDefault(r => r.BarId == "T10")?.BarId;

            // Runs after the materials are seeded. The rows it adds refer to materials such as
            // C40/50, FY500 and S355 by name.
            SeedElementMaterialSettings();

            // Thirteen default patterns. The P-Delta and mass source rows below, and the usage
            // definitions above, refer to them by name.
            LoadPatterns.Add(new LoadPatternDefinition { Name = "Dead", Type = "Dead" });
            LoadPatterns.Add(new LoadPatternDefinition { Name = "SDL", Type = "Super Dead" });
            LoadPatterns.Add(new LoadPatternDefinition { Name = "LL1", Type = "Live" });
            LoadPatterns.Add(new LoadPatternDefinition { Name = "LL2", Type = "Live" });
            LoadPatterns.Add(new LoadPatternDefinition { Name = "LLM", Type = "Live" });
            LoadPatterns.Add(new LoadPatternDefinition { Name = "LLP", Type = "Live" });
            LoadPatterns.Add(new LoadPatternDefinition { Name = "LLR", Type = "Roof Live" });
            LoadPatterns.Add(new LoadPatternDefinition { Name = "EQ X", Type = "Seismic" });
            LoadPatterns.Add(new LoadPatternDefinition { Name = "EQ Y", Type = "Seismic" });
            LoadPatterns.Add(new LoadPatternDefinition { Name = "Wind X", Type = "Wind" });
            LoadPatterns.Add(new LoadPatternDefinition { Name = "Wind Y", Type = "Wind" });
            LoadPatterns.Add(new LoadPatternDefinition { Name = "T+", Type = "Temperature" });
            LoadPatterns.Add(new LoadPatternDefinition { Name = "T-", Type = "Temperature" });

            // P-Delta defaults
            PDeltaSettings.Method = PDeltaMethod.IterativeBasedOnLoads;
            // The row list is cleared before the defaults are added, so calling this more than
            // once leaves a single set of seven rows, each a pattern name with its scale factor.
            PDeltaSettings.RelativeConvergenceTolerance = 0.001;
            PDeltaSettings.LoadPatternRows.Clear();
            // Each tuple is a load pattern name and a P-Delta scale factor, for example Dead at
            // 1.2 and LL1 at 0.5. Every name used here is one of the patterns added above.
            foreach ((string pat, double sf) in new[]
            {
                ("Dead", 1.2), ("SDL", 1.2), ("LL1", 0.5), ("LL2", 1.0), ("LLP", 1.0), ("LLR", 0.5), ("LLM", 1.0),
            })
                PDeltaSettings.LoadPatternRows.Add(new PDeltaLoadPatternRow { LoadPattern = pat, ScaleFactor = sf });

            // Mass Source defaults
            MassSourceSettings.Name = "MsSrc1";
            // The mass source defaults count lateral mass only, lumped at storey levels. The rows
            // below are cleared first and then given five pattern multipliers.
            MassSourceSettings.IncludeLateralMass = true;
            MassSourceSettings.IncludeVerticalMass = false;
            MassSourceSettings.LumpLateralMassAtStoryLevels = true;
            MassSourceSettings.LoadPatternRows.Clear();
            // Each tuple is a pattern name and a mass multiplier. LL2 at 0.25 means only a quarter
            // of that live load is counted as mass. LL1 and LLR are left out of the mass source.
            foreach ((string pat, double mult) in new[]
            {
                ("Dead", 1.0), ("SDL", 1.0), ("LL2", 0.25), ("LLM", 1.0), ("LLP", 1.0),
            })
                MassSourceSettings.LoadPatternRows.Add(new MassSourceLoadPatternRow { LoadPattern = pat, Multiplier = mult });

            // ClearAll also resets this method. NewProject therefore lands on CenterToCenter
            // twice, once in ClearAll and again here.
            BeamColumnModeling.Method = BeamColumnModelingMethod.CenterToCenter;
            // Wall Reinforcement: intentionally NOT pre-seeded — rows are
            // created per distinct wall thickness.

            SeedRevitMapping();
            // On a freshly seeded mapping all three shaped column rows already exist, so this
            // returns early. It is kept in the seed sequence so a seeded project meets the same
            // rule as a loaded one.
            EnsureShapeColumnRows();
            // Cover settings and modifiers are seeded last. In a new project the cover rows come
            // from CoverCategory.All, one row per category with its label and default thickness.
            SeedCoverAndModifiers();
        }

        /// <summary>
        /// Each BarArea is the circle area for its diameter, π·d²/4. For example T16 gives 3.1416 ×
        /// 16² / 4 ≈ 201.1 mm² and T10 gives ≈ 78.5 mm². The collection expression creates new
        /// RebarSize objects on each call.
        /// </summary>
        private static IEnumerable<RebarSize> DefaultRebarSizes() =>
        [
            new() { BarId = "T10", BarArea = 78.5, BarDiameter = 10 },
            new() { BarId = "T12", BarArea = 113.1, BarDiameter = 12 },
            new() { BarId = "T16", BarArea = 201.1, BarDiameter = 16 },
            new() { BarId = "T20", BarArea = 314.2, BarDiameter = 20 },
            new() { BarId = "T25", BarArea = 490.9, BarDiameter = 25 },
            new() { BarId = "T32", BarArea = 804.2, BarDiameter = 32 },
        ];

        /// <summary>Older BarIds were bare diameters ("10", "12"...).</summary>
        private static readonly HashSet<string> LegacyNumericRebarIds = new() { "10", "12", "16", "20", "25", "32", "40" };

        /// <summary>
        /// A bare diameter in the legacy set gains a "T" prefix, so "16" becomes "T16". Any other
        /// id is returned unchanged, so "T16" stays "T16" and a custom "H16" stays "H16". This
        /// makes the migration safe to apply to already-migrated ids.
        /// </summary>
        private static string MigrateLegacyRebarBarId(string barId) =>
            LegacyNumericRebarIds.Contains(barId) ? $"T{barId}" : barId;

        /// <summary>
        /// Cover rows carry a Key and a display name. Modifier rows are two frame entries (Column,
        /// Beam) and four area entries (Slab - RC, Slab - PT, Wall, Retaining Wall).
        /// </summary>
        private void SeedCoverAndModifiers()
        {
            foreach (var def in CoverCategory.All)
                CoverSettings.Items.Add(new CoverSetting { Key = def.Key, ElementName = def.Label, CoverMm = def.DefaultMm });

            // The modifier factories below are reused by ApplyProject, where a saved row whose
            // element name matches a built-in one starts from that factory's object.
            PropertyModifiers.FrameModifiers.Add(MakeDefaultColumnModifier());
            PropertyModifiers.FrameModifiers.Add(MakeDefaultBeamModifier());
            PropertyModifiers.AreaModifiers.Add(MakeDefaultSlabRCModifier());
            PropertyModifiers.AreaModifiers.Add(MakeDefaultSlabPTModifier());
            PropertyModifiers.AreaModifiers.Add(MakeDefaultWallModifier());
            PropertyModifiers.AreaModifiers.Add(MakeDefaultRetainingWallModifier());
        }

        /// <summary>
        /// With the argument order ApplyProject uses (axial area, shear 2, shear 3, torsion,
        /// inertia 2, inertia 3, mass, weight), the column keeps full area, shear, mass and weight,
        /// and reduces torsion and both inertias to 0.7.
        /// </summary>
        private static FramePropertyModifier MakeDefaultColumnModifier() =>
            new("Column", 1.0, 1.0, 1.0, 0.7, 0.7, 0.7, 1.0, 1.0);

        private static FramePropertyModifier MakeDefaultBeamModifier() =>
            new("Beam", 1.0, 1.0, 1.0, 0.35, 0.35, 0.35, 1.0, 1.0);

        /// <summary>
        /// In the area order ApplyProject uses (membrane F11, F22, F12, bending M11, M22, M12,
        /// shear V13, V23, mass, weight), the RC slab keeps membrane stiffness at 1.0 and reduces
        /// all three bending terms to 0.25.
        /// </summary>
        private static AreaPropertyModifier MakeDefaultSlabRCModifier() =>
            new("Slab - RC", 1.0, 1.0, 1.0, 0.25, 0.25, 0.25, 1.0, 1.0, 1.0, 1.0);

        private static AreaPropertyModifier MakeDefaultSlabPTModifier() =>
            new("Slab - PT", 1.0, 1.0, 1.0, 0.35, 0.35, 0.35, 1.0, 1.0, 1.0, 1.0);

        /// <summary>
        /// The wall reduces both membrane and bending terms to 0.7. The retaining wall below
        /// reduces the same six terms to 0.35. Shear, mass and weight stay at 1.0 for both.
        /// </summary>
        private static AreaPropertyModifier MakeDefaultWallModifier() =>
            new("Wall", 0.7, 0.7, 0.7, 0.7, 0.7, 0.7, 1.0, 1.0, 1.0, 1.0);

        private static AreaPropertyModifier MakeDefaultRetainingWallModifier() =>
            new("Retaining Wall", 0.35, 0.35, 0.35, 0.35, 0.35, 0.35, 1.0, 1.0, 1.0, 1.0);

        /// <summary>
        /// The first argument is the element-type key that ResolveLegacyElementMaterialKeys and
        /// ApplyProject match on. The other two are the labels for the first and second rebar
        /// material slots, and an empty label marks an unused slot. ApplyProject seeds these rows
        /// and then overwrites only their material names.
        /// </summary>
        private void SeedElementMaterialSettings()
        {
            // Concrete elements name their concrete and one or two rebar grades. The two steel
            // rows further down set only SteelMaterialName.
            ElementMaterialSettings.Add(new ElementTypeMaterialSettings("Column", "Long. / Vert. Rebar Material", "Ties / Confinement Rebar") { ConcreteMaterialName = "C40/50", Rebar1MaterialName = "FY500", Rebar2MaterialName = "FY420" });
            ElementMaterialSettings.Add(new ElementTypeMaterialSettings("Beam", "Longitudinal Rebar Material", "Stirrups / Confinement") { ConcreteMaterialName = "C40/50", Rebar1MaterialName = "FY500", Rebar2MaterialName = "FY420" });
            ElementMaterialSettings.Add(new ElementTypeMaterialSettings("RcSlab", "Rebar Material", "") { ConcreteMaterialName = "C32/40", Rebar1MaterialName = "FY500" });
            ElementMaterialSettings.Add(new ElementTypeMaterialSettings("PtSlab", "Rebar Material", "") { ConcreteMaterialName = "C32/40", Rebar1MaterialName = "FY500" });
            ElementMaterialSettings.Add(new ElementTypeMaterialSettings("ShearWall", "Rebar Material", "Rebar Shear Material") { ConcreteMaterialName = "C40/50", Rebar1MaterialName = "FY500", Rebar2MaterialName = "FY420" });
            ElementMaterialSettings.Add(new ElementTypeMaterialSettings("CoreWall", "Rebar Material", "Rebar Shear Material") { ConcreteMaterialName = "C40/50", Rebar1MaterialName = "FY500", Rebar2MaterialName = "FY420" });
            ElementMaterialSettings.Add(new ElementTypeMaterialSettings("RetainingWall", "Rebar Material", "Rebar Shear Material") { ConcreteMaterialName = "C32/40", Rebar1MaterialName = "FY500", Rebar2MaterialName = "FY420" });
            ElementMaterialSettings.Add(new ElementTypeMaterialSettings("Foundation", "Rebar Material", "") { ConcreteMaterialName = "C32/40", Rebar1MaterialName = "FY500" });
            ElementMaterialSettings.Add(new ElementTypeMaterialSettings("SteelColumns", "", "") { SteelMaterialName = "S355" });
            ElementMaterialSettings.Add(new ElementTypeMaterialSettings("SteelBeams", "", "") { SteelMaterialName = "S355" });
        }

        /// <summary>
        /// The current keys an old single-entry row maps to (e.g. an old
        /// "Slab" maps to the split "RcSlab" / "PtSlab" rows).
        /// </summary>
        private static IReadOnlyList<string> ResolveLegacyElementMaterialKeys(string elementType) => elementType switch
        {
            "Slab" => ["RcSlab", "PtSlab"],
            "Wall" => ["ShearWall", "CoreWall"],
            _ => [elementType],
        };

        /// <summary>
        /// The order of this table is the default row order. SeedRevitMapping adds the rows in this
        /// order, and EnsureNamingConventionRows uses the positions to decide where a missing row
        /// is inserted. Brace tokens such as {Width} are left as literal text here.
        /// </summary>
        private static readonly (string, string)[] DefaultNamingConventions =
        [
            ("Column - Rectangular", "OC_C_{Width}x{Length}"),
            ("Column - Square", "OC_C_{Size}x{Size}"),
            ("Column - Circular", "OC_C_Dia{Diameter}"),
            ("Beam", "OC_B_{Width}x{Depth}"),
            ("Wall", "OC_Wall_{Thickness}mm"),
            ("RC Slab", "OC_RC_Slab_{Thickness}mm"),
            ("PT Slab", "OC_PT_Slab_{Thickness}mm"),
            ("Foundation", "OC_F_{Width}x{Length}x{Depth}"),
            ("Retaining Wall", "OC_RetainingWall_{Thickness}mm"),
        ];

        /// <summary>
        /// Fills five mapping tables in a fixed order: model families, annotation families, view
        /// mappings, type naming conventions and parameter mappings. ClearAll empties all five, and
        /// ApplyProject refills them from the file instead of calling this method.
        /// </summary>
        private void SeedRevitMapping()
        {
            // The BuilderElement strings are matching keys. EnsureShapeColumnRows,
            // EnsureFoundationTypeRows and MigrateLegacyMappingDefaults look rows up by exactly
            // these texts, for example "Column - Square".
            RevitMapping.ModelFamilies.Add(new RevitModelFamilyMapping { BuilderElement = "Grid", RevitCategory = "Grids", FamilyName = "System Family: Grid", RevitType = "OC_Grid" });
            RevitMapping.ModelFamilies.Add(new RevitModelFamilyMapping { BuilderElement = "Level", RevitCategory = "Levels", FamilyName = "System Family: Level", RevitType = "OC_Level" });
            RevitMapping.ModelFamilies.Add(new RevitModelFamilyMapping { BuilderElement = "Column - Rectangular", RevitCategory = "Structural Columns", FamilyName = "OC_Concrete_Rectangular_Column", RevitType = "Auto-generated from Type Naming Convention" });
            RevitMapping.ModelFamilies.Add(new RevitModelFamilyMapping { BuilderElement = "Column - Square", RevitCategory = "Structural Columns", FamilyName = "OC_Concrete_Square_Column", RevitType = "Auto-generated from Type Naming Convention" });
            RevitMapping.ModelFamilies.Add(new RevitModelFamilyMapping { BuilderElement = "Column - Circular", RevitCategory = "Structural Columns", FamilyName = "OC_Concrete_Circular_Column", RevitType = "Auto-generated from Type Naming Convention" });
            RevitMapping.ModelFamilies.Add(new RevitModelFamilyMapping { BuilderElement = "Beam", RevitCategory = "Structural Framing", FamilyName = "OC_Concrete_Rectangular_Beam", RevitType = "Auto-generated from Type Naming Convention" });
            RevitMapping.ModelFamilies.Add(new RevitModelFamilyMapping { BuilderElement = "Wall", RevitCategory = "Walls", FamilyName = "System Family: Basic Wall", RevitType = "Auto-generated from Type Naming Convention" });
            RevitMapping.ModelFamilies.Add(new RevitModelFamilyMapping { BuilderElement = "Slab / Floor", RevitCategory = "Floors", FamilyName = "System Family: Floor", RevitType = "Auto-generated from Type Naming Convention" });
            RevitMapping.ModelFamilies.Add(new RevitModelFamilyMapping { BuilderElement = "Foundation - Isolated", RevitCategory = "Structural Foundations", FamilyName = "OC_Concrete_Isolated_Footing", RevitType = "Auto-generated from Type Naming Convention" });
            RevitMapping.ModelFamilies.Add(new RevitModelFamilyMapping { BuilderElement = "Foundation - Strip", RevitCategory = "Structural Foundations", FamilyName = "System Family: Wall Foundation", RevitType = "Auto-generated from Type Naming Convention" });
            RevitMapping.ModelFamilies.Add(new RevitModelFamilyMapping { BuilderElement = "Foundation - Raft", RevitCategory = "Structural Foundations", FamilyName = "System Family: Foundation Slab", RevitType = "Auto-generated from Type Naming Convention" });
            RevitMapping.ModelFamilies.Add(new RevitModelFamilyMapping { BuilderElement = "Retaining Wall", RevitCategory = "Walls", FamilyName = "System Family: Basic Wall", RevitType = "Auto-generated from Type Naming Convention" });

            // These annotation names already carry the "OC_" form that
            // MigrateLegacyMappingDefaults rewrites older unprefixed values into. Spot Elevation
            // Type is left with an empty family type name.
            RevitMapping.AnnotationFamilies.Add(new RevitAnnotationFamilyMapping { AnnotationItem = "Beam Tag", FamilyTypeName = "OC_Structural Framing Tag : Standard" });
            RevitMapping.AnnotationFamilies.Add(new RevitAnnotationFamilyMapping { AnnotationItem = "Column Tag", FamilyTypeName = "OC_Structural Column Tag : Standard" });
            RevitMapping.AnnotationFamilies.Add(new RevitAnnotationFamilyMapping { AnnotationItem = "Wall Tag", FamilyTypeName = "OC_Wall Tag" });
            RevitMapping.AnnotationFamilies.Add(new RevitAnnotationFamilyMapping { AnnotationItem = "Slab / Floor Tag", FamilyTypeName = "OC_Floor Tag" });
            RevitMapping.AnnotationFamilies.Add(new RevitAnnotationFamilyMapping { AnnotationItem = "Foundation Tag", FamilyTypeName = "OC_Structural Foundation Tag" });
            RevitMapping.AnnotationFamilies.Add(new RevitAnnotationFamilyMapping { AnnotationItem = "Grid Head", FamilyTypeName = "OC_Grid Head Circle" });
            RevitMapping.AnnotationFamilies.Add(new RevitAnnotationFamilyMapping { AnnotationItem = "Level Head", FamilyTypeName = "OC_Level Head" });
            RevitMapping.AnnotationFamilies.Add(new RevitAnnotationFamilyMapping { AnnotationItem = "Dimension Type", FamilyTypeName = "OC_Dim Linear" });
            RevitMapping.AnnotationFamilies.Add(new RevitAnnotationFamilyMapping { AnnotationItem = "Text Note Type", FamilyTypeName = "OC_Text 2.5mm" });
            RevitMapping.AnnotationFamilies.Add(new RevitAnnotationFamilyMapping { AnnotationItem = "Spot Elevation Type", FamilyTypeName = "" });
            RevitMapping.AnnotationFamilies.Add(new RevitAnnotationFamilyMapping { AnnotationItem = "Structure Framing Tag", FamilyTypeName = "OC_Structural Framing Tag : Standard" });
            RevitMapping.AnnotationFamilies.Add(new RevitAnnotationFamilyMapping { AnnotationItem = "Structure Column Tag", FamilyTypeName = "OC_Structural Column Tag : Standard" });
            RevitMapping.AnnotationFamilies.Add(new RevitAnnotationFamilyMapping { AnnotationItem = "Structure Foundation Tag", FamilyTypeName = "OC_Structural Foundation Tag" });

            // Each row sets the Revit view type, scale, discipline and detail level for one
            // builder view purpose. ViewTemplateName and Notes are left unset here, and ToProject
            // writes them as "" when null.
            RevitMapping.ViewMappings.Add(new RevitViewMapping { BuilderViewPurpose = "Structural Framing Plan", RevitViewType = "Floor Plan", Scale = "1:100", Discipline = "Structural", DetailLevel = "Medium" });
            RevitMapping.ViewMappings.Add(new RevitViewMapping { BuilderViewPurpose = "Foundation Plan", RevitViewType = "Floor Plan", Scale = "1:100", Discipline = "Structural", DetailLevel = "Medium" });
            RevitMapping.ViewMappings.Add(new RevitViewMapping { BuilderViewPurpose = "Loading Plan", RevitViewType = "Floor Plan", Scale = "1:100", Discipline = "Structural", DetailLevel = "Coarse" });
            RevitMapping.ViewMappings.Add(new RevitViewMapping { BuilderViewPurpose = "General Structural Plan", RevitViewType = "Floor Plan", Scale = "1:200", Discipline = "Structural", DetailLevel = "Coarse" });
            RevitMapping.ViewMappings.Add(new RevitViewMapping { BuilderViewPurpose = "Details / Drafting Views", RevitViewType = "Drafting View", Scale = "1:20", Discipline = "Structural", DetailLevel = "Fine" });

            // Copies every default naming convention in table order, so a seeded project already
            // holds all the rows EnsureNamingConventionRows looks for.
            foreach (var (element, naming) in DefaultNamingConventions)
                RevitMapping.TypeNamingConventions.Add(new RevitTypeNamingConvention { BuilderElement = element, NamingConvention = naming });

            // Each row maps one builder property of one element to a Revit parameter name. Width
            // and Length of a rectangular column become b and h, and a square column's Size and a
            // circular column's Diameter both go to b.
            RevitMapping.ParameterMappings.Add(new RevitParameterMapping { BuilderElement = "Column - Rectangular", BuilderProperty = "Width",     RevitParameterName = "b" });
            RevitMapping.ParameterMappings.Add(new RevitParameterMapping { BuilderElement = "Column - Rectangular", BuilderProperty = "Length",    RevitParameterName = "h" });
            RevitMapping.ParameterMappings.Add(new RevitParameterMapping { BuilderElement = "Column - Square",      BuilderProperty = "Size",      RevitParameterName = "b" });
            RevitMapping.ParameterMappings.Add(new RevitParameterMapping { BuilderElement = "Column - Circular",    BuilderProperty = "Diameter",  RevitParameterName = "b" });
            RevitMapping.ParameterMappings.Add(new RevitParameterMapping { BuilderElement = "Beam",                 BuilderProperty = "Width",     RevitParameterName = "b" });
            RevitMapping.ParameterMappings.Add(new RevitParameterMapping { BuilderElement = "Beam",                 BuilderProperty = "Depth",     RevitParameterName = "h" });
            RevitMapping.ParameterMappings.Add(new RevitParameterMapping { BuilderElement = "Wall",                 BuilderProperty = "Thickness", RevitParameterName = "Width" });
            RevitMapping.ParameterMappings.Add(new RevitParameterMapping { BuilderElement = "Slab / Floor",         BuilderProperty = "Thickness", RevitParameterName = "Thickness" });
            RevitMapping.ParameterMappings.Add(new RevitParameterMapping { BuilderElement = "Foundation",           BuilderProperty = "Width",     RevitParameterName = "Width" });
            RevitMapping.ParameterMappings.Add(new RevitParameterMapping { BuilderElement = "Foundation",           BuilderProperty = "Length",    RevitParameterName = "Length" });
            RevitMapping.ParameterMappings.Add(new RevitParameterMapping { BuilderElement = "Foundation",           BuilderProperty = "Depth",     RevitParameterName = "Depth" });
            RevitMapping.ParameterMappings.Add(new RevitParameterMapping { BuilderElement = "Retaining Wall",       BuilderProperty = "Thickness", RevitParameterName = "Width" });
        }

        /// <summary>
        /// Makes sure the Rectangular/Square/Circular column rows exist
        /// before the project is exported.
        /// </summary>
        public void PrepareCurrentProjectPackageExport()
        {
            EnsureShapeColumnRows();
        }

        /// <summary>
        /// Adds any missing "Column - Rectangular", "Column - Square" and "Column - Circular" model
        /// family rows with default values. It inserts them after the last "Column" or "Level" row,
        /// or at the end when neither exists. Existing rows are never changed.
        /// </summary>
        private void EnsureShapeColumnRows()
        {
            // Matches are exact and case-sensitive on BuilderElement, so a row spelled differently
            // does not count as present and a default row would be added next to it.
            bool hasRect = RevitMapping.ModelFamilies.Any(m => m.BuilderElement == "Column - Rectangular");
            bool hasSquare = RevitMapping.ModelFamilies.Any(m => m.BuilderElement == "Column - Square");
            bool hasCircular = RevitMapping.ModelFamilies.Any(m => m.BuilderElement == "Column - Circular");
            // The common case of a project that already has all three rows returns here, leaving
            // the list untouched.
            if (hasRect && hasSquare && hasCircular)
                return;

            // Starts at the end of the list. The loop below moves the point to just after the last
            // match. For example, with rows Grid, Level, Column and Beam, insertAt ends at 3,
            // between Column and Beam.
            int insertAt = RevitMapping.ModelFamilies.Count;
            for (int i = 0; i < RevitMapping.ModelFamilies.Count; i++)
            {
                string name = RevitMapping.ModelFamilies[i].BuilderElement;
                if (name is "Column" or "Level")
                    insertAt = i + 1;
            }

            // Inserted in reverse so they end up in Rectangular/Square/
            // Circular order after the chosen insert point.
            if (!hasCircular)
                RevitMapping.ModelFamilies.Insert(Math.Min(insertAt, RevitMapping.ModelFamilies.Count), new RevitModelFamilyMapping
                {
                    BuilderElement = "Column - Circular",
                    RevitCategory = "Structural Columns",
                    FamilyName = "OC_Concrete_Circular_Column",
                    RevitType = "Auto-generated from Type Naming Convention",
                });
            if (!hasSquare)
                RevitMapping.ModelFamilies.Insert(Math.Min(insertAt, RevitMapping.ModelFamilies.Count), new RevitModelFamilyMapping
                {
                    BuilderElement = "Column - Square",
                    RevitCategory = "Structural Columns",
                    FamilyName = "OC_Concrete_Square_Column",
                    RevitType = "Auto-generated from Type Naming Convention",
                });
            // Working through the case where all three rows are missing and insertAt is 2:
            // Circular goes to 2, Square to 2 pushes Circular to 3, and Rectangular to 2 pushes
            // both on. The result is Rectangular, Square, Circular from index 2. Math.Min keeps
            // each insert inside the current list.
            if (!hasRect)
                RevitMapping.ModelFamilies.Insert(Math.Min(insertAt, RevitMapping.ModelFamilies.Count), new RevitModelFamilyMapping
                {
                    BuilderElement = "Column - Rectangular",
                    RevitCategory = "Structural Columns",
                    FamilyName = "OC_Concrete_Rectangular_Column",
                    RevitType = "Auto-generated from Type Naming Convention",
                });
        }

        /// <summary>
        /// Fixes the "OC_Concrete-Square-Column" hyphen typo and gives the
        /// unprefixed annotation family type names their "OC_" form. Only
        /// rewrites a value when it still exactly matches the old literal —
        /// anything the user has since customized is left alone.
        /// </summary>
        private void MigrateLegacyMappingDefaults()
        {
            // Only a square-column row whose family name is still exactly the old hyphenated text
            // is renamed. Any other value is left as the user set it.
            var squareModel = RevitMapping.ModelFamilies.FirstOrDefault(m => m.BuilderElement == "Column - Square");
            if (squareModel != null && squareModel.FamilyName == "OC_Concrete-Square-Column")
                squareModel.FamilyName = "OC_Concrete_Square_Column";

            // Old unprefixed names paired with their replacements. Each annotation row is checked
            // against every pair, and only an exact whole-string match is rewritten.
            var annotationLegacyFixes = new (string OldValue, string NewValue)[]
            {
                ("Structural Framing Tag", "OC_Structural Framing Tag : Standard"),
                ("Structural Column Tag", "OC_Structural Column Tag : Standard"),
                ("Wall Tag", "OC_Wall Tag"),
                ("Floor Tag", "OC_Floor Tag"),
                ("Structural Foundation Tag", "OC_Structural Foundation Tag"),
            };
            // The break stops at the first pair that matched, so one row is rewritten at most once
            // per call, even if its new value happened to equal a later old value.
            foreach (var annot in RevitMapping.AnnotationFamilies)
            {
                foreach (var (oldValue, newValue) in annotationLegacyFixes)
                {
                    if (annot.FamilyTypeName == oldValue)
                    {
                        annot.FamilyTypeName = newValue;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Replaces an old single "Foundation" model family row with the
        /// Isolated/Strip/Raft rows. A customized old row is kept and
        /// reported.
        /// </summary>
        private void EnsureFoundationTypeRows()
        {
            // Works like EnsureShapeColumnRows but for the three foundation rows. It also handles
            // a single old "Foundation" row, which is removed only when it still holds the old
            // default family name.
            bool hasIsolated = RevitMapping.ModelFamilies.Any(m => m.BuilderElement == "Foundation - Isolated");
            bool hasStrip = RevitMapping.ModelFamilies.Any(m => m.BuilderElement == "Foundation - Strip");
            bool hasRaft = RevitMapping.ModelFamilies.Any(m => m.BuilderElement == "Foundation - Raft");
            if (hasIsolated && hasStrip && hasRaft)
                return;

            // A legacy row with its default "OC_Foundation" family is dropped because the three
            // new rows replace it. A customized one stays in the list and only a trace message is
            // written, so both the old row and the new defaults are present afterwards.
            var legacyFoundation = RevitMapping.ModelFamilies.FirstOrDefault(m => m.BuilderElement == "Foundation");
            if (legacyFoundation != null)
            {
                if (legacyFoundation.FamilyName == "OC_Foundation")
                    RevitMapping.ModelFamilies.Remove(legacyFoundation);
                else
                    System.Diagnostics.Trace.WriteLine($"[Load] Foundation mapping ambiguous — old custom value '{legacyFoundation.FamilyName}' kept; new Isolated/Strip/Raft rows added with defaults. Please review Model Families mapping.");
            }

            // The insert point follows the last "Foundation" or "Column - Circular" row, and is
            // worked out after any removal above. With rows Grid, Level, Rectangular, Square,
            // Circular and Beam, insertAt is 5, so the new rows go in before Beam.
            int insertAt = RevitMapping.ModelFamilies.Count;
            for (int i = 0; i < RevitMapping.ModelFamilies.Count; i++)
            {
                string name = RevitMapping.ModelFamilies[i].BuilderElement;
                if (name is "Foundation" or "Column - Circular")
                    insertAt = i + 1;
            }

            // Unlike the column rows, these are inserted forwards with a post-increment. In the
            // example above, Isolated goes to 5, Strip to 6 and Raft to 7, which keeps the order
            // Isolated, Strip, Raft. A row that already exists is skipped and does not move the
            // insert point.
            if (!hasIsolated)
                RevitMapping.ModelFamilies.Insert(Math.Min(insertAt++, RevitMapping.ModelFamilies.Count), new RevitModelFamilyMapping
                {
                    BuilderElement = "Foundation - Isolated",
                    RevitCategory = "Structural Foundations",
                    FamilyName = "OC_Concrete_Isolated_Footing",
                    RevitType = "Auto-generated from Type Naming Convention",
                });
            if (!hasStrip)
                RevitMapping.ModelFamilies.Insert(Math.Min(insertAt++, RevitMapping.ModelFamilies.Count), new RevitModelFamilyMapping
                {
                    BuilderElement = "Foundation - Strip",
                    RevitCategory = "Structural Foundations",
                    FamilyName = "System Family: Wall Foundation",
                    RevitType = "Auto-generated from Type Naming Convention",
                });
            if (!hasRaft)
                RevitMapping.ModelFamilies.Insert(Math.Min(insertAt, RevitMapping.ModelFamilies.Count), new RevitModelFamilyMapping
                {
                    BuilderElement = "Foundation - Raft",
                    RevitCategory = "Structural Foundations",
                    FamilyName = "System Family: Foundation Slab",
                    RevitType = "Auto-generated from Type Naming Convention",
                });
        }

        /// <summary>
        /// Adds any missing Revit Type Naming Convention rows, each inserted
        /// in its default position rather than appended at the end.
        /// Idempotent.
        /// </summary>
        private void EnsureNamingConventionRows()
        {
            // Checks each default row in table order. A default whose BuilderElement is already
            // present is skipped, whatever naming text it holds.
            for (int i = 0; i < DefaultNamingConventions.Length; i++)
            {
                var (element, naming) = DefaultNamingConventions[i];
                if (RevitMapping.TypeNamingConventions.Any(c => c.BuilderElement == element))
                    continue;

                // By default a missing row is appended. The search below moves it in front of the
                // first later default that is present.
                int insertAt = RevitMapping.TypeNamingConventions.Count;
                // For a missing "Wall" row, this looks at RC Slab, PT Slab, Foundation and
                // Retaining Wall in turn. If "RC Slab" sits at index 5, the wall row is inserted
                // at 5, so the default order is kept around it.
                for (int j = i + 1; j < DefaultNamingConventions.Length; j++)
                {
                    int index = -1;
                    for (int k = 0; k < RevitMapping.TypeNamingConventions.Count; k++)
                    {
                        if (RevitMapping.TypeNamingConventions[k].BuilderElement == DefaultNamingConventions[j].Item1)
                        {
                            index = k;
                            break;
                        }
                    }
                    if (index >= 0)
                    {
                        insertAt = index;
                        break;
                    }
                }

                // Math.Min guards the index against the list's current count. Because rows are
                // added as the outer loop goes, a later missing default can use a row inserted
                // earlier in the same call as its anchor.
                RevitMapping.TypeNamingConventions.Insert(Math.Min(insertAt, RevitMapping.TypeNamingConventions.Count),
                    new RevitTypeNamingConvention { BuilderElement = element, NamingConvention = naming });
            }
        }

        /// <summary>
        /// Each triple holds the element, its older naming text and the current default that
        /// replaces it. RC Slab and PT Slab have no older form, so they do not appear here.
        /// </summary>
        private static readonly (string, string, string)[] LegacyNamingConventions =
        [
            ("Column - Rectangular", "C {Width}x{Length}", "OC_C_{Width}x{Length}"),
            ("Column - Square",      "C {Size}x{Size}",    "OC_C_{Size}x{Size}"),
            ("Column - Circular",    "C Dia{Diameter}",    "OC_C_Dia{Diameter}"),
            ("Beam",                 "STR-BEAM {Width}x{Depth}", "OC_B_{Width}x{Depth}"),
            ("Wall",                 "STR-{Thickness}",    "OC_Wall_{Thickness}mm"),
            ("Foundation",           "F {Width}x{Length}x{Depth}", "OC_F_{Width}x{Length}x{Depth}"),
            ("Retaining Wall",       "RW {Thickness}",     "OC_RetainingWall_{Thickness}mm"),
        ];

        /// <summary>
        /// Replaces the older naming formats ("C {Width}x{Length}",
        /// "STR-BEAM ...", "STR-{Thickness}", "F ...", "RW ...") with the
        /// canonical defaults. Only rewrites a row when it still exactly
        /// matches the older literal — anything the user has since
        /// customized is left alone.
        /// </summary>
        private void MigrateLegacyNamingConventions()
        {
            // Runs in ApplyProject before EnsureNamingConventionRows. Old texts are therefore
            // upgraded on their existing rows before any missing rows are inserted.
            foreach (var (element, oldNaming, newNaming) in LegacyNamingConventions)
            {
                var row = RevitMapping.TypeNamingConventions.FirstOrDefault(c => c.BuilderElement == element);
                // The comparison is exact. A row whose text differs even slightly from the old
                // literal, or an element with no row at all, is left for the user or for
                // EnsureNamingConventionRows.
                if (row != null && row.NamingConvention == oldNaming)
                    row.NamingConvention = newNaming;
            }
        }

        /// <summary>
        /// Returns every store to an empty or default state so that SeedDefaults or ApplyProject
        /// can refill it. Collections and dictionaries are emptied, settings objects get literal
        /// default values, and fixed-row tables (ETABS naming templates, drawing outputs) keep
        /// their rows with reset values.
        /// </summary>
        private void ClearAll()
        {
            // Clears the grid, drawn-grid, level and definition lists, and resets the PDF and CAD
            // reference states through their own Reset methods.
            XGrids.Clear(); YGrids.Clear();
            DrawnGrids.Clear(); PdfState.Reset(); CadState.Reset(); Levels.Clear();
            SlabTypes.Clear(); UsageDefinitions.Clear();
            ConcreteMaterials.Clear(); RebarMaterials.Clear(); SteelMaterials.Clear();
            ElementMaterialSettings.Clear();
            RebarSizes.Clear();
            LoadPatterns.Clear(); UsageLoadMappings.Clear(); LoadCombinations.Clear(); LineLoads.Clear();
            SlabsByLevel.Clear(); OpeningsByLevel.Clear(); ColumnsByLevel.Clear(); BeamsByLevel.Clear(); WallsByLevel.Clear();
            FoundationsByLevel.Clear(); RetainingWallsByLevel.Clear(); PilesByLevel.Clear(); DetailLinesByLevel.Clear(); LineLoadPlacementsByLevel.Clear();
            // Diaphragm settings are cleared and then given back a primary definition through
            // EnsurePrimaryDefinition. The list therefore never stays empty, even before a project
            // fills it.
            DiaphragmSettings.Name = "D1"; DiaphragmSettings.Rigidity = DiaphragmRigidity.Rigid;
            DiaphragmSettings.Definitions.Clear(); DiaphragmSettings.StoryAssignments.Clear(); DiaphragmSettings.EnsurePrimaryDefinition();
            PDeltaSettings.Method = PDeltaMethod.IterativeBasedOnLoads; PDeltaSettings.RelativeConvergenceTolerance = 0.001; PDeltaSettings.LoadPatternRows.Clear();
            MassSourceSettings.Name = "MsSrc1"; MassSourceSettings.IncludeLateralMass = true; MassSourceSettings.IncludeVerticalMass = false; MassSourceSettings.LumpLateralMassAtStoryLevels = true; MassSourceSettings.LoadPatternRows.Clear();
            BeamColumnModeling.Method = BeamColumnModelingMethod.CenterToCenter;
            TemperatureLoad.Rows.Clear();
            WallReinforcement.Rows.Clear();
            RevitMapping.ModelFamilies.Clear(); RevitMapping.AnnotationFamilies.Clear(); RevitMapping.ViewMappings.Clear(); RevitMapping.TypeNamingConventions.Clear(); RevitMapping.ParameterMappings.Clear();
            CoverSettings.Items.Clear();
            // The ETABS naming rows stay in place, and each one has its template text reset to
            // EtabsNamingDefaults for its section type.
            foreach (var t in EtabsNaming.Templates)
                t.Template = EtabsNamingDefaults.Get(t.SectionType);
            PropertyModifiers.FrameModifiers.Clear(); PropertyModifiers.AreaModifiers.Clear(); PropertyModifiers.AssignmentMethod = ModifierAssignmentMethod.AssignInSectionDefinition;

            // Drawing-output rows are never removed. Each one is disabled, set to all levels, and
            // has its level list and text fields emptied.
            foreach (var d in DrawingOutputs)
            {
                d.Enabled = false;
                d.AllLevels = true;
                d.SelectedLevelNames.Clear();
                d.ViewNamePrefix = "";
                d.SheetGroup = "";
                d.Notes = "";
            }
            // Export settings return to fixed values. Revit export is on and ETABS export is off.
            // Geometry, materials, stories and grids are included in ETABS output, while loads and
            // combinations are not, and all output paths are empty.
            ExportSettings.ExportToRevit = true; ExportSettings.ExportToEtabs = false;
            ExportSettings.IncludeLevels = true; ExportSettings.IncludeDefinedGrids = true; ExportSettings.IncludeUserGrids = true;
            ExportSettings.IncludeColumns = true; ExportSettings.IncludeBeams = true; ExportSettings.IncludeWalls = true;
            ExportSettings.IncludeRetainingWalls = true; ExportSettings.IncludeSlabs = true; ExportSettings.IncludeOpenings = true;
            ExportSettings.IncludeFoundations = true; ExportSettings.IncludePiles = true;
            ExportSettings.EtabsStories = true; ExportSettings.EtabsGrids = true; ExportSettings.EtabsSectionDefinitions = true;
            ExportSettings.EtabsMaterials = true; ExportSettings.EtabsGeometry = true; ExportSettings.EtabsLoadPatternsAndCases = false;
            ExportSettings.EtabsLoadCombinations = false; ExportSettings.EtabsLineLoads = false; ExportSettings.EtabsAreaLoads = false;
            ExportSettings.EtabsModelSettings = true; ExportSettings.RunHealthCheckBeforeExport = false; ExportSettings.RunEtabsChecksBeforeExport = false;
            ExportSettings.StopOnCriticalErrors = false;
            ExportSettings.RevitOutputPath = ""; ExportSettings.EtabsTemplatePath = ""; ExportSettings.EtabsOutputPath = "";
            ExportSettings.DrawingOutput.CreateStructuralFramingPlans = true; ExportSettings.DrawingOutput.CreateLoadingPlans = true;
            ExportSettings.DrawingOutput.CreateColumnsAndAxesPlans = true; ExportSettings.DrawingOutput.CreateColumnSchedule = true; ExportSettings.DrawingOutput.CreateSections = true;
            BaseRestraintSettings.SelectedPreset = "Fixed"; BaseRestraintSettings.UX = BaseRestraintSettings.UY = BaseRestraintSettings.UZ = true; BaseRestraintSettings.RX = BaseRestraintSettings.RY = BaseRestraintSettings.RZ = true;

            // Clears the grid-derived frame lists and drops any 3D selection. Deselect3DElement
            // also restores a highlighted material and raises ElementDeselected3D.
            _columns.Clear(); _beams.Clear();
            // Deselection runs before the preview is rebuilt, so the highlighted geometry of the
            // old models gets its original material back first.
            Deselect3DElement();

            // Puts every seismic and wind field back to a literal value. The seismic direction
            // flags go through ApplySeismicDirectionSelection with the new-project selection from
            // SeismicWindOptions.
            SeismicWind.SeismicDesignCategory = ""; SeismicWind.SiteClass = "D"; SeismicWind.SeismicImportanceFactor = 1.0; SeismicWind.R = 5.0; SeismicWind.Ss = 0.85; SeismicWind.S1 = 0.25; SeismicWind.BasicWindSpeed = 0.0; SeismicWind.WindExposureCategory = "C"; SeismicWind.WindImportanceFactor = 1.0; SeismicWind.TopographicFactor = 1.0; SeismicWind.DirectionalityFactor = 0.85; SeismicWind.SeismicCode = "ASCE 7-16"; SeismicWind.SeismicDirection = "X Dir"; SeismicWind.ApplySeismicDirectionSelection(SeismicWindOptions.NewProjectSeismicDirectionSelection); SeismicWind.EccentricityRatio = 0.05; SeismicWind.OverwriteEccentricities = false; SeismicWind.TimePeriodOption = "Program Calculated"; SeismicWind.CtXOption = "0.02, 0.75"; SeismicWind.UserDefinedPeriod = 0.0; SeismicWind.TopStoryForSeismic = ""; SeismicWind.BottomStoryForSeismic = ""; SeismicWind.LongPeriodTransitionPeriod = 8.0; SeismicWind.SiteCoefficientFa = 1.0; SeismicWind.SiteCoefficientFv = 1.0; SeismicWind.SystemOverstrength = 3.0; SeismicWind.DeflectionAmplification = 5.5; SeismicWind.WindSpeedMph = 85.0; SeismicWind.WindCode = "ASCE 7-16"; SeismicWind.GroundElevationFactor = 1.0; SeismicWind.GustFactor = 0.85; SeismicWind.WindTopStory = ""; SeismicWind.WindBottomStory = ""; SeismicWind.IncludeParapet = false; SeismicWind.ParapetHeightM = 0.0;

            // Resets the project parameter text fields and counts to fixed literals. The line
            // after the next comment takes the remaining fields from fresh default instances.
            ProjectParameters.ProjectName = ""; ProjectParameters.ProjectLocation = ""; ProjectParameters.Units = "N, mm, C"; ProjectParameters.DesignCode = "ACI 318-19"; ProjectParameters.AnalysisCode = ""; ProjectParameters.PDeltaOption = "No"; ProjectParameters.NumberOfModes = 12; ProjectParameters.SiteClass = ""; ProjectParameters.SeismicDesignCategory = ""; ProjectParameters.WindExposure = ""; ProjectParameters.Notes = "";
            // The pier/spandrel label, the reinforcement ratios and the wall label naming go back to their classes' defaults.
            var defaultParameters = new ProjectParameters(); var defaultWallLabels = new WallLabelNamingSettings();
            ProjectParameters.PierSpandrelLabel = defaultParameters.PierSpandrelLabel; ProjectParameters.ColumnsReinfRatioPct = defaultParameters.ColumnsReinfRatioPct; ProjectParameters.WallsReinfRatioPct = defaultParameters.WallsReinfRatioPct; ProjectParameters.SlabsReinfRatioPct = defaultParameters.SlabsReinfRatioPct;
            WallLabelNaming.CoreNamePrefix = defaultWallLabels.CoreNamePrefix; WallLabelNaming.CoreSequenceType = defaultWallLabels.CoreSequenceType; WallLabelNaming.CoreWallSeparator = defaultWallLabels.CoreWallSeparator; WallLabelNaming.CoreWallNamePrefix = defaultWallLabels.CoreWallNamePrefix; WallLabelNaming.CoreWallSequenceType = defaultWallLabels.CoreWallSequenceType; WallLabelNaming.ShearWallNamePrefix = defaultWallLabels.ShearWallNamePrefix; WallLabelNaming.ShearWallSequenceType = defaultWallLabels.ShearWallSequenceType;

            // Column reinforcement state is dropped last: the tie bar choice, the selected
            // solutions, their signatures, the accepted and user-defined designs, and the group
            // records.
            SelectedColumnTieBarId = null;
            ColumnGroupSelectedSolutions.Clear();
            ColumnGroupSelectionSignatures.Clear();
            ColumnGroupAcceptedReinf.Clear();
            ColumnGroupUserDefined.Clear();
            ColumnGroupRecords.Clear();
        }

        public event Action? ProjectReloaded;

        /// <summary>
        /// Ordering matters. Stores are emptied and reseeded before the name and id change. The
        /// preview is rebuilt from the seeded data, and ProjectReloaded fires only once everything
        /// is in place.
        /// </summary>
        public void NewProject()
        {
            ClearAll();
            SeedDefaults();
            // Setting the path to null also raises ProjectDisplayName. The next line then restores
            // the untitled name.
            CurrentFilePath = null;
            ProjectName = "Untitled Project";
            // A new project always gets a new id. It is never left with the id of the project it
            // replaced.
            AssignNewProjectId();
            // Rebuilds the 3D models from the freshly seeded stores. UpdatePreview also clears the
            // selection fields.
            UpdatePreview();
            ProjectReloaded?.Invoke();
        }

        /// <summary>
        /// Used after a save or an open. A non-null path also renames the project to the file name
        /// without its extension. A null path only clears the path and leaves ProjectName as it
        /// was.
        /// </summary>
        public void SetCurrentFilePath(string? path)
        {
            CurrentFilePath = path;
            if (path != null)
                ProjectName = Path.GetFileNameWithoutExtension(path);
        }

        /// <summary>
        /// Builds a new DorleVanBuilderProject from the current state. It is not purely a read: it
        /// assigns an id if missing, reconciles column groups, fills diaphragm, temperature and
        /// wall-reinforcement rows, and normalizes wall bar ids before copying them.
        /// </summary>
        public DorleVanBuilderProject ToProject()
        {
            // Make sure the project has an identity before it is persisted.
            if (string.IsNullOrWhiteSpace(CurrentProjectId))
                AssignNewProjectId();

            // Both dates are set to the current time on every call, so two calls a moment apart
            // produce different date values.
            var project = new DorleVanBuilderProject
            {
                ProjectId = CurrentProjectId,
                ProjectName = ProjectName,
                CreatedDate = DateTime.Now, LastModifiedDate = DateTime.Now,
                Show3DSlabs = Show3DSlabs, Show3DColumns = Show3DColumns, Show3DBeams = Show3DBeams, Show3DWalls = Show3DWalls, Show3DOpenings = Show3DOpenings,
                Show3DLevels = Show3DLevels, Show3DPiles = Show3DPiles,
            };
            // Grids are written as an id and a position only. The direction is not stored per
            // grid, because it is known from which of the two lists a grid is in. ApplyProject
            // passes the direction back in.
            project.XGrids.AddRange(XGrids.Select(g => new GridDto(g.GridId, g.Position)));
            project.YGrids.AddRange(YGrids.Select(g => new GridDto(g.GridId, g.Position)));
            // Null SimilarTo and StoryColor values are written as empty strings. The usage
            // definitions below fall back to "SDL" and "LL1" when their pattern names are null.
            project.Levels.AddRange(Levels.Select(l => new LevelDto(l.Name, l.Height, l.Elevation, l.IsBase, l.IsMasterStory, l.SimilarTo ?? "", l.StoryColor ?? "")));
            project.SlabTypes.AddRange(SlabTypes.Select(s => new SlabTypeDto(s.Name, s.ThicknessMm)));
            project.UsageDefinitions.AddRange(UsageDefinitions.Select(u =>
                new UsageDto(u.Name, u.SuperDeadLoadKNPerM2, u.LiveLoadKNPerM2, u.SuperDeadLoadPatternName ?? "SDL", u.LiveLoadPatternName ?? "LL1")));
            project.ConcreteMaterials.AddRange(ConcreteMaterials.Select(m =>
                new ConcreteMaterialDto(m.DorleVanName, m.RevitName, m.EtabsName, m.Fc, m.ElasticModulus, m.PoissonRatio, m.UnitWeight, m.ThermalCoeff)));
            project.RebarMaterials.AddRange(RebarMaterials.Select(m =>
                new RebarMaterialDto(m.DorleVanName, m.RevitName, m.EtabsName, m.Fy, m.Fu, m.ElasticModulus, m.UnitWeight, m.ThermalCoeff)));
            project.SteelMaterials.AddRange(SteelMaterials.Select(m =>
                new SteelMaterialDto(m.DorleVanName, m.RevitName, m.EtabsName, m.Fy, m.Fu, m.ElasticModulus, m.PoissonRatio, m.UnitWeight, m.ThermalCoeff)));
            project.ElementMaterialSettings.AddRange(ElementMaterialSettings.Select(e =>
                new ElementMaterialDto(e.ElementType, e.ConcreteMaterialName ?? "", e.Rebar1MaterialName ?? "", e.Rebar2MaterialName ?? "", e.SteelMaterialName ?? "")));

            project.RebarSizes.AddRange(RebarSizes.Select(r => new RebarSizeDto(r.BarId, r.BarArea, r.BarDiameter, r.CanBeUsedAsMainBar, r.CanBeUsedAsTie)));
            project.SelectedColumnTieBarId = SelectedColumnTieBarId;
            // One DTO is written per entry in ColumnGroupSelectedSolutions. Accepted designs,
            // signatures and user-defined choices are only included for keys that also have a
            // selected solution.
            project.ColumnGroupSolutions = ColumnGroupSelectedSolutions.Select(kv =>
            {
                string? resultSignature = ColumnGroupSelectionSignatures.TryGetValue(kv.Key, out var sig) ? sig : null;
                // An accepted design is written only when IsValid is true. Otherwise all its
                // fields go out as null, and ApplyProject treats a null MainBarId as "no accepted
                // design".
                ReinforcementDesign? result = ColumnGroupAcceptedReinf.TryGetValue(kv.Key, out var acc) && acc.IsValid ? acc : null;
                ColumnGroupCardViewModel.UserDefinedSelection? ud = ColumnGroupUserDefined.TryGetValue(kv.Key, out var udSel) ? udSel : null;
                return new ColumnGroupSolutionDto(
                    kv.Key,
                    kv.Value,
                    resultSignature,
                    result?.MainBarId,
                    result?.MainBarDiameterMm,
                    result?.TotalBarCount,
                    result?.BarsAlongWidth,
                    result?.BarsAlongDepth,
                    result?.IsCircular,
                    result?.TieBarId,
                    result?.ActualRatio,
                    ud?.BarsWidth,
                    ud?.BarsDepth,
                    ud?.TotalBars,
                    ud?.MainBarId);
            }).ToList();

            // Reconciles before writing, so the records reflect the current columns. An empty
            // record list is stored as null rather than as an empty list.
            ReconcileColumnGroups();
            project.ColumnGroups = ColumnGroupRecords.Count == 0
                ? null
                : ColumnGroupRecords.Select(r => new ColumnGroupRecordDto(r.GroupKey, r.Shape.ToString(), r.DimA, r.DimB, r.BaseLevelName, r.TopLevelName, r.GroupName, r.GroupIndex)).ToList();

            project.LoadPatterns.AddRange(LoadPatterns.Select(lp => new LoadPatternDto(lp.Name, lp.Type.ToString())));
            project.UsageLoadMappings.AddRange(UsageLoadMappings.Select(m =>
                new UsageLoadMappingDto(m.UsageName, m.LoadComponent, m.Value, m.AssignedLoadPatternName ?? "")));
            project.LoadCombinations.AddRange(LoadCombinations.Select(c =>
                new LoadCombinationDto(c.Name, c.CombinationType.ToString(), c.Notes ?? "", c.Items.Select(i => new LoadCombItemDto(i.LoadPatternName, i.ScaleFactor)).ToList())));
            project.LineLoads.AddRange(LineLoads.Select(l =>
                new LineLoadDto(l.Name, l.LoadPatternName ?? "", l.Value, l.Unit ?? "", l.Direction ?? "", l.MomentValue)));

            project.SeismicWind = new SeismicWindDto(
                SeismicWind.SeismicDesignCategory, SeismicWind.SiteClass, SeismicWind.SeismicImportanceFactor, SeismicWind.R, SeismicWind.Ss, SeismicWind.S1, SeismicWind.SDS, SeismicWind.SD1,
                SeismicWind.BasicWindSpeed, SeismicWind.WindExposureCategory, SeismicWind.WindImportanceFactor, SeismicWind.TopographicFactor, SeismicWind.DirectionalityFactor,
                SeismicWind.SeismicCode, SeismicWind.SeismicDirection, SeismicWind.EccentricityRatio, SeismicWind.OverwriteEccentricities, SeismicWind.TimePeriodOption, SeismicWind.CtXOption, SeismicWind.UserDefinedPeriod, SeismicWind.TopStoryForSeismic, SeismicWind.BottomStoryForSeismic, SeismicWind.LongPeriodTransitionPeriod, SeismicWind.SiteCoefficientFa, SeismicWind.SiteCoefficientFv, SeismicWind.SystemOverstrength, SeismicWind.DeflectionAmplification,
                SeismicWind.WindCode, SeismicWind.GroundElevationFactor, SeismicWind.GustFactor, SeismicWind.WindTopStory, SeismicWind.WindBottomStory, SeismicWind.IncludeParapet, SeismicWind.ParapetHeightM,
                SeismicWind.WindSpeedMph,
                SeismicWind.SeismicDirXDir, SeismicWind.SeismicDirXDirPlusEcc, SeismicWind.SeismicDirXDirMinusEcc,
                SeismicWind.SeismicDirYDir, SeismicWind.SeismicDirYDirPlusEcc, SeismicWind.SeismicDirYDirMinusEcc);

            project.ProjectParameters = new ProjectParamsDto(ProjectParameters.ProjectName, ProjectParameters.ProjectLocation, ProjectParameters.Units, ProjectParameters.DesignCode, ProjectParameters.AnalysisCode, ProjectParameters.PDeltaOption, ProjectParameters.NumberOfModes, ProjectParameters.SiteClass, ProjectParameters.SeismicDesignCategory, ProjectParameters.WindExposure, ProjectParameters.Notes,
                ProjectParameters.PierSpandrelLabel, ProjectParameters.ColumnsReinfRatioPct, ProjectParameters.WallsReinfRatioPct, ProjectParameters.SlabsReinfRatioPct);

            project.RevitModelFamilies.AddRange(RevitMapping.ModelFamilies.Select(r => new RevitModelFamilyDto(r.BuilderElement, r.RevitCategory, r.FamilyName, r.RevitType)));
            project.RevitAnnotationFamilies.AddRange(RevitMapping.AnnotationFamilies.Select(r => new RevitAnnotFamilyDto(r.AnnotationItem, r.FamilyTypeName, r.Notes ?? "")));
            project.RevitViewMappings.AddRange(RevitMapping.ViewMappings.Select(r => new RevitViewDto(r.BuilderViewPurpose, r.RevitViewType, r.ViewTemplateName ?? "", r.Scale, r.Discipline, r.DetailLevel, r.Notes ?? "")));
            project.RevitTypeNamingConventions.AddRange(RevitMapping.TypeNamingConventions.Select(r => new RevitTypeNamingConventionDto(r.BuilderElement, r.NamingConvention)));
            project.RevitParameterMappings.AddRange(RevitMapping.ParameterMappings.Select(r => new RevitParamDto(r.BuilderElement, r.BuilderProperty, r.RevitParameterName, r.Unit)));
            // Cover rows are written as name, thickness and key. ApplyProject reads the same three
            // fields back.
            project.CoverSettings.AddRange(CoverSettings.Items.Select(c => new CoverSettingDto(c.ElementName, c.CoverMm, c.Key)));
            project.EtabsNamingTemplates.AddRange(EtabsNaming.Templates.Select(t => new EtabsNamingTemplateDto(t.SectionType, t.Template)));
            // The first four arguments are fixed literals. Only the seven naming fields after them
            // come from the current WallLabelNaming settings.
            project.WallLabelNaming = new WallLabelNamingSettingsDto(
                "C1-W1", "C{Core}-W{Wall}",
                "W1", "W{Wall}",
                WallLabelNaming.CoreNamePrefix, WallLabelNaming.CoreSequenceType, WallLabelNaming.CoreWallSeparator,
                WallLabelNaming.CoreWallNamePrefix, WallLabelNaming.CoreWallSequenceType,
                WallLabelNaming.ShearWallNamePrefix, WallLabelNaming.ShearWallSequenceType);
            project.PropertyModifiers = new PropertyModifierSettingsDto(
                PropertyModifiers.AssignmentMethod.ToString(),
                PropertyModifiers.FrameModifiers.Select(f => new FrameModifierDto(f.ElementName, f.Mode.ToString(), f.AxialArea, f.ShearArea2, f.ShearArea3, f.TorsionalConstant, f.MomentOfInertia2, f.MomentOfInertia3, f.Mass, f.Weight)).ToList(),
                PropertyModifiers.AreaModifiers.Select(a => new AreaModifierDto(a.ElementName, a.Mode.ToString(), a.MembraneF11, a.MembraneF22, a.MembraneF12, a.BendingM11, a.BendingM22, a.BendingM12, a.ShearV13, a.ShearV23, a.Mass, a.Weight)).ToList());

            // Each slab is written with its points flattened to Z = 0. Openings are nested inside
            // the slab whose InternalId equals the opening's ParentSlabId, and the opening search
            // runs across every level's list.
            foreach (var kv in SlabsByLevel)
                foreach (var s in kv.Value)
                    project.Slabs.Add(new SlabDto(s.Identity.InternalId,
                        s.Geometry.Points.Select(pt => new PointDto(pt.X, pt.Y, 0)).ToList(),
                        s.Definition.SlabType, s.Identity.LevelId, s.Geometry.ThicknessMm, s.Geometry.DrawingMode.ToString(),
                        s.Geometry.UsageName, s.Material.MaterialName,
                        OpeningsByLevel.Values.SelectMany(l => l).Where(o => o.ParentSlabId == s.Identity.InternalId)
                            .Select(o => new OpeningDto(o.Id, o.DrawingMode.ToString(), o.LevelName ?? "", o.ParentSlabId ?? "",
                                o.Points.Select(pt => new PointDto(pt.X, pt.Y, 0)).ToList(), o.BottomLevelName, o.TopLevelName, o.BottomOffsetMm, o.TopOffsetMm)).ToList(),
                        s.Geometry.StructuralType.ToString()));

            // For a square column, its width is also written as the size field. Any other shape
            // writes 0 there. Group name, key, index and display text are written with every
            // column.
            foreach (var kv in ColumnsByLevel)
                foreach (var c in kv.Value)
                    project.Columns.Add(new ColumnDto(c.Identity.InternalId, c.Identity.LevelId, c.LevelSpan.TopLevelId,
                        c.Geometry.Shape.ToString(), c.Geometry.WidthMm, c.Geometry.DepthMm,
                        c.Geometry.Shape == ColumnShape.Square ? c.Geometry.WidthMm : 0, c.Geometry.DiameterMm,
                        c.Material.MaterialName ?? "", c.Geometry.X, c.Geometry.Y,
                        c.Geometry.OrientationMode.ToString(), c.Geometry.RotationAngleDegrees, c.ColumnSystem.ToString(),
                        c.ColumnGroupName, c.ColumnGroupKey, c.ColumnGroupIndex, c.ColumnGroupDisplayText));

            foreach (var kv in BeamsByLevel)
                foreach (var b in kv.Value)
                    project.Beams.Add(new BeamDto(b.Identity.InternalId, b.Identity.LevelId,
                        b.Geometry.StartX, b.Geometry.StartY, b.Geometry.EndX, b.Geometry.EndY,
                        b.Geometry.WidthMm, b.Geometry.DepthMm, b.Material.MaterialName ?? "", b.Geometry.BeamType.ToString(), b.Geometry.OffsetMm));

            foreach (var kv in WallsByLevel)
                foreach (var w in kv.Value)
                    project.Walls.Add(new WallDto(w.Id, w.BaseLevelName, w.TopLevelName, w.StartX, w.StartY, w.EndX, w.EndY, w.ThicknessMm, w.MaterialName ?? "", w.WallDrawingType.ToString(), w.WallLabel ?? "", w.WallLabelMode ?? "Auto Label"));

            // A foundation's polygon is written only when it has points. An empty polygon becomes
            // null.
            foreach (var kv in FoundationsByLevel)
                foreach (var f in kv.Value)
                    project.Foundations.Add(new FoundationDto(f.Id, f.X1, f.Y1, f.X2, f.Y2, f.ThicknessMm, f.DepthMm, f.LevelName, f.MaterialName ?? "", f.FoundationType.ToString(), f.WidthMm, f.LengthMm, f.DrawReference.ToString(),
                        f.PolygonPoints.Count > 0 ? f.PolygonPoints.Select(pt => new PointDto(pt.X, pt.Y, 0)).ToList() : null));

            foreach (var kv in RetainingWallsByLevel)
                foreach (var rw in kv.Value)
                    project.RetainingWalls.Add(new RetainingWallDto(rw.Id, rw.StartX, rw.StartY, rw.EndX, rw.EndY, rw.ThicknessMm, rw.HeightMm, rw.BaseLevelName, rw.TopLevelName, rw.MaterialName ?? ""));

            foreach (var kv in PilesByLevel)
                foreach (var p in kv.Value)
                    project.Piles.Add(new PileDto(p.Identity.InternalId, p.Geometry.X, p.Geometry.Y, p.Geometry.DiameterMm, p.Geometry.LengthMm, p.Identity.LevelId, p.Material.MaterialName ?? ""));

            foreach (var d in DrawnGrids)
                project.DrawnGrids.Add(new DrawnGridDto(d.Id, d.Name, d.X1, d.Y1, d.X2, d.Y2));

            foreach (var kv in DetailLinesByLevel)
                foreach (var dl in kv.Value)
                    project.DetailLines.Add(new DetailLineDto(dl.Id, dl.Name, dl.LevelName, dl.StartX, dl.StartY, dl.EndX, dl.EndY));

            foreach (var kv in LineLoadPlacementsByLevel)
                foreach (var pl in kv.Value)
                    project.LineLoadPlacements.Add(new LineLoadPlacementDto(pl.Id, pl.Name, pl.LevelName, pl.LineLoadDefinitionName, pl.StartX, pl.StartY, pl.EndX, pl.EndY));

            // The PDF background state is always written. The CAD reference below is written only
            // while a CAD file is loaded, so an unloaded reference leaves CadReference unset.
            project.PdfBackground = new PdfBackgroundStateDto(
                PdfState.IsLoaded, PdfState.FilePath, PdfState.PageNumber,
                PdfState.OriginX, PdfState.OriginY, PdfState.ScaleX, PdfState.ScaleY, PdfState.Rotation,
                PdfState.Opacity, PdfState.IsVisible, PdfState.SnapEnabled, PdfState.QualityMode, PdfState.RenderDpi);

            // The layer visibility maps and layer lists are copied into new collections, so later
            // edits to CadState do not change the DTO after it is built.
            if (CadState.IsLoaded)
                project.CadReference = new CadReferenceStateDto(
                    CadState.IsLoaded, CadState.SourceFilePath, CadState.SourceFileHash,
                    (int)CadState.DetectedUnits, (int)CadState.ConfirmedUnits, CadState.UnitScaleToMeters,
                    CadState.LocalOriginOffsetX, CadState.LocalOriginOffsetY, (int)CadState.PlacementMode,
                    CadState.IsVisible, CadState.IsSnapEnabled, new Dictionary<string, bool>(CadState.LayerVisibility),
                    CadState.ImportStatus, CadState.UnsupportedEntitySummary, CadState.ParserVersion,
                    new List<string>(CadState.RemovedLayers), new List<string>(CadState.IsolatedLayers),
                    new Dictionary<string, bool>(CadState.PreIsolationVisibility),
                    CadState.MoveOffsetX, CadState.MoveOffsetY);

            // Guarantees a primary diaphragm and one story assignment per current level name
            // before writing, so newly added levels are covered in the saved file.
            DiaphragmSettings.EnsurePrimaryDefinition();
            DiaphragmSettings.EnsureStoryAssignments(Levels.Select(l => l.Name));
            project.DiaphragmSettings = new DiaphragmSettingsDto(
                DiaphragmSettings.Name, DiaphragmSettings.Rigidity.ToString(),
                DiaphragmSettings.Definitions.Select(d => new DiaphragmDefinitionDto(d.Name, d.Rigidity.ToString())).ToList(),
                DiaphragmSettings.StoryAssignments.Select(a => new StoryDiaphragmAssignmentDto(a.StoryName, a.DiaphragmName)).ToList());
            project.PDeltaSettings = new PDeltaSettingsDto(PDeltaSettings.Method.ToString(),
                PDeltaSettings.LoadPatternRows.Select(r => new PDeltaLoadPatternRowDto(r.LoadPattern, r.ScaleFactor)).ToList(),
                PDeltaSettings.RelativeConvergenceTolerance);
            project.MassSourceSettings = new MassSourceSettingsDto(MassSourceSettings.Name,
                MassSourceSettings.LoadPatternRows.Select(r => new MassSourceRowDto(r.LoadPattern, r.Multiplier)).ToList(),
                MassSourceSettings.IncludeLateralMass, MassSourceSettings.IncludeVerticalMass, MassSourceSettings.LumpLateralMassAtStoryLevels);
            project.BeamColumnModeling = new BeamColumnModelingSettingsDto(BeamColumnModeling.Method.ToString());
            // Before the temperature rows are written, EnsureRows is given the temperature pattern
            // names taken from the current load patterns.
            TemperatureLoad.EnsureRows(TemperatureLoadViewModel.TemperaturePatternNames(LoadPatterns));
            project.TemperatureLoad = new TemperatureLoadSettingsDto(
                TemperatureLoad.Rows.Select(r => new TemperatureLoadRowDto(r.LoadPattern, r.TemperatureChange)).ToList());
            // Fills wall reinforcement rows for the current wall thicknesses, then re-points each
            // bar id at a valid rebar size. No rows is written as null.
            WallReinforcement.EnsureRows(WallThicknessesMm);
            NormalizeWallReinfBarIds();
            project.WallReinforcement = WallReinforcement.Rows.Count == 0
                ? null
                : new WallReinforcementSettingsDto(
                    WallReinforcement.Rows.Select(r => new WallReinforcementRowDto(r.ThicknessMm, r.BarId, r.SpacingMm)).ToList());
            project.DrawingOutputs.AddRange(DrawingOutputs.Select(d =>
                new DrawingOutputDto(d.Type.ToString(), d.Enabled, d.AllLevels, d.SelectedLevelNames.ToList(), d.ViewNamePrefix, d.SheetGroup, d.Notes)));
            project.ExportSettings = new ExportSettingsDto(ExportSettings.ExportToRevit, ExportSettings.ExportToEtabs,
                ExportSettings.IncludeLevels, ExportSettings.IncludeDefinedGrids, ExportSettings.IncludeUserGrids,
                ExportSettings.IncludeColumns, ExportSettings.IncludeBeams, ExportSettings.IncludeWalls, ExportSettings.IncludeRetainingWalls,
                ExportSettings.IncludeSlabs, ExportSettings.IncludeOpenings, ExportSettings.IncludeFoundations, ExportSettings.IncludePiles,
                ExportSettings.EtabsStories, ExportSettings.EtabsGrids, ExportSettings.EtabsSectionDefinitions,
                ExportSettings.EtabsMaterials, ExportSettings.EtabsGeometry, ExportSettings.EtabsLoadPatternsAndCases,
                ExportSettings.EtabsLoadCombinations, ExportSettings.EtabsLineLoads, ExportSettings.EtabsAreaLoads,
                ExportSettings.EtabsModelSettings, ExportSettings.RunHealthCheckBeforeExport, ExportSettings.RunEtabsChecksBeforeExport,
                ExportSettings.StopOnCriticalErrors, ExportSettings.RevitOutputPath, ExportSettings.EtabsTemplatePath, ExportSettings.EtabsOutputPath);
            project.DrawingOutputSettings = new DrawingOutputSettingsDto(ExportSettings.DrawingOutput.CreateStructuralFramingPlans,
                ExportSettings.DrawingOutput.CreateLoadingPlans, ExportSettings.DrawingOutput.CreateColumnsAndAxesPlans,
                ExportSettings.DrawingOutput.CreateColumnSchedule, ExportSettings.DrawingOutput.CreateSections);

            project.BaseRestraint = new BaseRestraintSettingsDto(
                BaseRestraintSettings.SelectedPreset,
                BaseRestraintSettings.UX, BaseRestraintSettings.UY, BaseRestraintSettings.UZ,
                BaseRestraintSettings.RX, BaseRestraintSettings.RY, BaseRestraintSettings.RZ);

            return project;
        }

        /// <summary>
        /// Loads an opened project file into the live view-model: the counterpart of ToProject. The
        /// current project is emptied first, so nothing of it survives. Lists are what the file
        /// holds. The fixed tables (element materials, property modifiers, ETABS naming templates,
        /// drawing outputs) keep their rows and take the file's values, and the Revit mapping and
        /// legacy bar ids go through the same migrations as older files. The path names the project.
        /// As in NewProject, the preview is rebuilt and ProjectReloaded fires last.
        /// </summary>
        public void ApplyProject(DorleVanBuilderProject project, string path)
        {
            // Starts from an empty state, so any store the file does not mention stays empty or at
            // its ClearAll default. SeedDefaults is not called here.
            ClearAll();
            // A missing or blank id in the file gets a new one straight away, so the loaded
            // project is never without an id.
            CurrentProjectId = project.ProjectId;
            if (string.IsNullOrWhiteSpace(CurrentProjectId))
                AssignNewProjectId();
            // Sets both the path and the project name from the file path.
            SetCurrentFilePath(path);
            // Each toggle setter calls ApplyVisibility on the still-empty stores. The models are
            // properly rebuilt by UpdatePreview at the end of this method.
            Show3DSlabs = project.Show3DSlabs; Show3DColumns = project.Show3DColumns; Show3DBeams = project.Show3DBeams; Show3DWalls = project.Show3DWalls;
            Show3DOpenings = project.Show3DOpenings; Show3DLevels = project.Show3DLevels; Show3DPiles = project.Show3DPiles;

            // ProjectReader converts grids and levels. The direction of each grid comes from which
            // list it was saved in.
            foreach (var g in project.XGrids) XGrids.Add(ProjectReader.Grid(g, GridDirection.X));
            foreach (var g in project.YGrids) YGrids.Add(ProjectReader.Grid(g, GridDirection.Y));
            foreach (var l in project.Levels) Levels.Add(ProjectReader.Level(l));
            foreach (var st in project.SlabTypes) SlabTypes.Add(new SlabTypeDefinition { Name = st.Name, ThicknessMm = st.ThicknessMm });
            foreach (var u in project.UsageDefinitions)
                UsageDefinitions.Add(new SlabUsageDefinition { Name = u.Name, SuperDeadLoadKNPerM2 = u.SDL, LiveLoadKNPerM2 = u.LL, SuperDeadLoadPatternName = u.SdlPattern, LiveLoadPatternName = u.LlPattern });
            foreach (var m in project.ConcreteMaterials)
                ConcreteMaterials.Add(new ConcreteMaterial { DorleVanName = m.DorleVanName, RevitName = m.RevitName, EtabsName = m.EtabsName, Fc = m.Fc, ElasticModulus = m.ElasticModulus, PoissonRatio = m.PoissonRatio, UnitWeight = m.UnitWeight, ThermalCoeff = m.ThermalCoeff });
            foreach (var m in project.RebarMaterials)
                RebarMaterials.Add(new RebarMaterial { DorleVanName = m.DorleVanName, RevitName = m.RevitName, EtabsName = m.EtabsName, Fy = m.Fy, Fu = m.Fu, ElasticModulus = m.ElasticModulus, UnitWeight = m.UnitWeight, ThermalCoeff = m.ThermalCoeff });
            foreach (var m in project.SteelMaterials)
                SteelMaterials.Add(new SteelMaterial { DorleVanName = m.DorleVanName, RevitName = m.RevitName, EtabsName = m.EtabsName, Fy = m.Fy, Fu = m.Fu, ElasticModulus = m.ElasticModulus, PoissonRatio = m.PoissonRatio, UnitWeight = m.UnitWeight, ThermalCoeff = m.ThermalCoeff });

            // The rows carry their labels, so they are seeded and take the saved names; an old
            // single "Slab" or "Wall" row fills both of the rows it was split into.
            SeedElementMaterialSettings();
            // Each saved row is copied onto every current key it resolves to. A saved type with no
            // matching seeded row is silently skipped.
            foreach (var e in project.ElementMaterialSettings)
                foreach (var key in ResolveLegacyElementMaterialKeys(e.ElementType))
                    if (ElementMaterialSettings.FirstOrDefault(r => r.ElementType == key) is { } row)
                    {
                        row.ConcreteMaterialName = e.ConcreteMaterialName; row.Rebar1MaterialName = e.Rebar1MaterialName;
                        row.Rebar2MaterialName = e.Rebar2MaterialName; row.SteelMaterialName = e.SteelMaterialName;
                    }

            // Passes null through and migrates anything else. BarId(null) gives null and
            // BarId("16") gives "T16".
            string? BarId(string? id) => id is null ? null : MigrateLegacyRebarBarId(id);
            // Rebar sizes are loaded before the column group loop below, because that loop looks
            // up the tie bar's diameter in RebarSizes. Missing main-bar and tie flags default to
            // true.
            foreach (var r in project.RebarSizes)
                RebarSizes.Add(new RebarSize { BarId = MigrateLegacyRebarBarId(r.BarId), BarArea = r.BarArea, BarDiameter = r.BarDiameter, CanBeUsedAsMainBar = r.CanBeUsedAsMainBar ?? true, CanBeUsedAsTie = r.CanBeUsedAsTie ?? true });
            // Unlike a new project, there is no fallback to "T10" here. A file without a tie bar
            // id leaves the selection null.
            SelectedColumnTieBarId = BarId(project.SelectedColumnTieBarId);
            // A file without a ColumnGroupSolutions list loads no group state. Later entries with
            // the same GroupKey overwrite earlier ones through the indexer.
            foreach (var cg in project.ColumnGroupSolutions ?? [])
            {
                ColumnGroupSelectedSolutions[cg.GroupKey] = cg.SelectedSolution;
                if (cg.GenerationSignature is not null)
                    ColumnGroupSelectionSignatures[cg.GroupKey] = cg.GenerationSignature;
                // Only a valid accepted design is written, with its main bar. The tie diameter is
                // not written; it is the tie bar's own diameter.
                if (cg.MainBarId is not null)
                {
                    // The tie diameter comes from the current rebar list entry whose id equals the
                    // migrated tie id. When no bar matches, it is null. Counts and ratios missing
                    // from the file become 0, and the design is created with its last flag set to
                    // true.
                    var tieBarId = BarId(cg.TieBarId);
                    ColumnGroupAcceptedReinf[cg.GroupKey] = new ReinforcementDesign(
                        cg.IsCircular ?? false, BarId(cg.MainBarId)!, cg.MainBarDiameterMm ?? 0, cg.TotalBarCount ?? 0,
                        cg.BarsAlongWidth ?? 0, cg.BarsAlongDepth ?? 0, tieBarId,
                        RebarSizes.FirstOrDefault(r => r.BarId == tieBarId)?.BarDiameter, cg.ActualRatio ?? 0, true);
                }
                // A user-defined choice is restored only when all four saved values are present.
                // One null among them drops the whole choice.
                if (cg is { UserBarsWidth: { } barsWidth, UserBarsDepth: { } barsDepth, UserTotalBars: { } totalBars, UserMainBarId: { } mainBarId })
                    ColumnGroupUserDefined[cg.GroupKey] = new ColumnGroupCardViewModel.UserDefinedSelection(barsWidth, barsDepth, totalBars, BarId(mainBarId)!);
            }
            // A shape name that does not parse falls back to the enum's default value, and the
            // other fields are copied as saved.
            foreach (var g in project.ColumnGroups ?? [])
                ColumnGroupRecords.Add(new ColumnGroupRecord
                {
                    GroupKey = g.GroupKey, Shape = Enum.TryParse<ColumnShape>(g.Shape, out var shape) ? shape : default,
                    DimA = g.DimA, DimB = g.DimB, BaseLevelName = g.BaseLevelName, TopLevelName = g.TopLevelName,
                    GroupName = g.GroupName, GroupIndex = g.GroupIndex,
                });

            foreach (var lp in project.LoadPatterns) LoadPatterns.Add(new LoadPatternDefinition { Name = lp.Name, Type = lp.Type });
            foreach (var m in project.UsageLoadMappings)
                UsageLoadMappings.Add(new UsageLoadPatternMapping { UsageName = m.UsageName, LoadComponent = m.LoadComponent, Value = m.Value, AssignedLoadPatternName = m.AssignedLoadPatternName });
            foreach (var c in project.LoadCombinations) LoadCombinations.Add(ProjectReader.LoadCombination(c));
            foreach (var l in project.LineLoads)
                LineLoads.Add(new LineLoadDefinition { Name = l.Name, LoadPatternName = l.LoadPatternName, Value = l.Value, Unit = l.Unit, Direction = l.Direction, MomentValue = l.MomentValue });

            if (project.SeismicWind is { } seismicWind) ProjectReader.ApplySeismicWind(seismicWind, SeismicWind);
            if (project.ProjectParameters is { } parameters) ProjectReader.ApplyProjectParameters(parameters, ProjectParameters);

            // The saved mapping rows are loaded first. The migrations below then work on exactly
            // what the file held.
            foreach (var r in project.RevitModelFamilies)
                RevitMapping.ModelFamilies.Add(new RevitModelFamilyMapping { BuilderElement = r.BuilderElement, RevitCategory = r.RevitCategory, FamilyName = r.FamilyName, RevitType = r.RevitType });
            foreach (var r in project.RevitAnnotationFamilies)
                RevitMapping.AnnotationFamilies.Add(new RevitAnnotationFamilyMapping { AnnotationItem = r.AnnotationItem, FamilyTypeName = r.FamilyTypeName, Notes = r.Notes });
            foreach (var r in project.RevitViewMappings)
                RevitMapping.ViewMappings.Add(new RevitViewMapping { BuilderViewPurpose = r.BuilderViewPurpose, RevitViewType = r.RevitViewType, ViewTemplateName = r.ViewTemplateName, Scale = r.Scale, Discipline = r.Discipline, DetailLevel = r.DetailLevel, Notes = r.Notes });
            foreach (var r in project.RevitTypeNamingConventions)
                RevitMapping.TypeNamingConventions.Add(new RevitTypeNamingConvention { BuilderElement = r.BuilderElement, NamingConvention = r.NamingConvention });
            foreach (var r in project.RevitParameterMappings)
                RevitMapping.ParameterMappings.Add(new RevitParameterMapping { BuilderElement = r.BuilderElement, BuilderProperty = r.BuilderProperty, RevitParameterName = r.RevitParameterName, Unit = r.Unit });
            // Order matters. Old family and annotation texts are fixed first, then missing column
            // and foundation rows are inserted, then old naming texts are upgraded before missing
            // naming rows are added. An old naming text would otherwise remain next to a newly
            // added default.
            MigrateLegacyMappingDefaults();
            EnsureShapeColumnRows();
            EnsureFoundationTypeRows();
            MigrateLegacyNamingConventions();
            EnsureNamingConventionRows();

            // Cover rows are loaded exactly as saved. Unlike a new project, categories from
            // CoverCategory.All that are missing from the file are not added.
            foreach (var c in project.CoverSettings) CoverSettings.Items.Add(new CoverSetting { Key = c.Key, ElementName = c.ElementName, CoverMm = c.CoverMm });
            ProjectReader.ApplyEtabsNaming(project.EtabsNamingTemplates, EtabsNaming);
            if (project.WallLabelNaming is { } wallLabels) ProjectReader.ApplyWallLabelNaming(wallLabels, WallLabelNaming);
            if (project.PropertyModifiers is { } modifiers)
            {
                // An unknown assignment method name falls back to the enum default. This block
                // runs only when the file has a PropertyModifiers section, otherwise the lists
                // stay empty after ClearAll.
                PropertyModifiers.AssignmentMethod = Enum.TryParse<ModifierAssignmentMethod>(modifiers.AssignmentMethod, out var method) ? method : default;
                // A modifier keeps the default good values of the built-in one of its element; the
                // saved factors are its user values.
                foreach (var f in modifiers.FrameModifiers ?? [])
                {
                    // A saved "Column" or "Beam" row starts from a new factory default object, and
                    // any other name from a new object built from the saved factors. Either way
                    // the saved mode and all factors are copied on next, so the row holds the
                    // file's numbers.
                    var m = new[] { MakeDefaultColumnModifier(), MakeDefaultBeamModifier() }.FirstOrDefault(d => d.ElementName == f.ElementName)
                        ?? new FramePropertyModifier(f.ElementName, f.AxialArea, f.ShearArea2, f.ShearArea3, f.TorsionalConstant, f.MomentOfInertia2, f.MomentOfInertia3, f.Mass, f.Weight);
                    m.Mode = Enum.TryParse<ModifierMode>(f.Mode, out var mode) ? mode : default;
                    m.AxialArea = f.AxialArea; m.ShearArea2 = f.ShearArea2; m.ShearArea3 = f.ShearArea3; m.TorsionalConstant = f.TorsionalConstant;
                    m.MomentOfInertia2 = f.MomentOfInertia2; m.MomentOfInertia3 = f.MomentOfInertia3; m.Mass = f.Mass; m.Weight = f.Weight;
                    PropertyModifiers.FrameModifiers.Add(m);
                }
                foreach (var a in modifiers.AreaModifiers ?? [])
                {
                    // Matches "Slab - RC", "Slab - PT", "Wall" and "Retaining Wall" against the
                    // factory defaults in the same way. An unknown mode string becomes the default
                    // mode.
                    var m = new[] { MakeDefaultSlabRCModifier(), MakeDefaultSlabPTModifier(), MakeDefaultWallModifier(), MakeDefaultRetainingWallModifier() }.FirstOrDefault(d => d.ElementName == a.ElementName)
                        ?? new AreaPropertyModifier(a.ElementName, a.MembraneF11, a.MembraneF22, a.MembraneF12, a.BendingM11, a.BendingM22, a.BendingM12, a.ShearV13, a.ShearV23, a.Mass, a.Weight);
                    m.Mode = Enum.TryParse<ModifierMode>(a.Mode, out var mode) ? mode : default;
                    m.MembraneF11 = a.MembraneF11; m.MembraneF22 = a.MembraneF22; m.MembraneF12 = a.MembraneF12; m.BendingM11 = a.BendingM11;
                    m.BendingM22 = a.BendingM22; m.BendingM12 = a.BendingM12; m.ShearV13 = a.ShearV13; m.ShearV23 = a.ShearV23; m.Mass = a.Mass; m.Weight = a.Weight;
                    PropertyModifiers.AreaModifiers.Add(m);
                }
            }

            // Elements are filed per level as the plans file them. Openings are written inside
            // their slab and come back under their own level.
            foreach (var sd in project.Slabs)
            {
                // Slabs are filed under their saved level name. AddToDict creates the level's list
                // on first use.
                AddToDict(SlabsByLevel, sd.LevelName, ProjectReader.Slab(sd));
                foreach (var o in sd.Openings ?? [])
                {
                    // Each opening is read together with its parent slab DTO. After the offset fix
                    // it is filed under the opening's own LevelName, which can differ from the
                    // slab's level.
                    var opening = ProjectReader.Opening(o, sd);
                    opening.BottomOffsetMm = NormalizeLegacyOpeningBottomOffsetMm(opening.BottomOffsetMm);
                    AddToDict(OpeningsByLevel, opening.LevelName, opening);
                }
            }
            // Columns, walls and retaining walls are filed by base level name. Beams, foundations,
            // piles, detail lines and load placements are filed by their single level name.
            foreach (var c in project.Columns) AddToDict(ColumnsByLevel, c.BaseLevelName, ProjectReader.Column(c));
            foreach (var b in project.Beams) AddToDict(BeamsByLevel, b.LevelName, ProjectReader.Beam(b));
            foreach (var w in project.Walls) AddToDict(WallsByLevel, w.BaseLevelName, ProjectReader.Wall(w));
            foreach (var f in project.Foundations) AddToDict(FoundationsByLevel, f.LevelName, ProjectReader.Foundation(f));
            foreach (var rw in project.RetainingWalls) AddToDict(RetainingWallsByLevel, rw.BaseLevelName, ProjectReader.RetainingWall(rw));
            foreach (var p in project.Piles) AddToDict(PilesByLevel, p.LevelName, ProjectReader.Pile(p));
            foreach (var d in project.DrawnGrids) DrawnGrids.Add(ProjectReader.DrawnGrid(d));
            foreach (var dl in project.DetailLines) AddToDict(DetailLinesByLevel, dl.LevelName, ProjectReader.DetailLine(dl));
            foreach (var pl in project.LineLoadPlacements) AddToDict(LineLoadPlacementsByLevel, pl.LevelName, ProjectReader.LineLoadPlacement(pl));

            // Each optional section is applied only when present. A missing section leaves the
            // ClearAll default in place.
            if (project.PdfBackground is { } pdf) ProjectReader.ApplyPdfBackground(pdf, PdfState);
            if (project.CadReference is { } cad) ProjectReader.ApplyCadReference(cad, CadState);
            if (project.DiaphragmSettings is { } diaphragms) ProjectReader.ApplyDiaphragms(diaphragms, DiaphragmSettings);
            if (project.PDeltaSettings is { } pDelta) ProjectReader.ApplyPDelta(pDelta, PDeltaSettings);
            if (project.MassSourceSettings is { } massSource) ProjectReader.ApplyMassSource(massSource, MassSourceSettings);
            if (project.BeamColumnModeling is { } modeling)
                BeamColumnModeling.Method = Enum.TryParse<BeamColumnModelingMethod>(modeling.Method, out var modelingMethod) ? modelingMethod : default;
            // Temperature and wall reinforcement rows are loaded exactly as saved, with no bar-id
            // normalization. ToProject normalizes wall bar ids on the next save.
            foreach (var r in project.TemperatureLoad?.Rows ?? []) TemperatureLoad.Rows.Add(new TemperatureLoadRow { LoadPattern = r.LoadPattern, TemperatureChange = r.TemperatureChange });
            foreach (var r in project.WallReinforcement?.Rows ?? []) WallReinforcement.Rows.Add(new WallReinforcementRow { ThicknessMm = r.ThicknessMm, BarId = r.BarId, SpacingMm = r.SpacingMm });
            // Writes into the constructor-created drawing-output rows rather than adding new rows.
            ProjectReader.ApplyDrawingOutputs(project.DrawingOutputs, DrawingOutputs);
            if (project.ExportSettings is { } export) ProjectReader.ApplyExportSettings(export, ExportSettings);
            if (project.DrawingOutputSettings is { } drawingOutput) ProjectReader.ApplyDrawingOutputSettings(drawingOutput, ExportSettings.DrawingOutput);
            if (project.BaseRestraint is { } baseRestraint) ProjectReader.ApplyBaseRestraint(baseRestraint, BaseRestraintSettings);

            // The 3D models are rebuilt once, from the fully loaded stores. ProjectReloaded fires
            // after that, so subscribers see the finished project.
            UpdatePreview();
            ProjectReloaded?.Invoke();
        }

        /// <summary>
        /// The exact persisted value that marks a legacy sign error on an opening's bottom offset.
        /// </summary>
        private const double LegacyWrongOpeningBottomOffsetMm = 500;

        /// <summary>
        /// Restores the sign of an opening bottom offset that an earlier
        /// build saved as +500 instead of -500.
        /// </summary>
        private static double NormalizeLegacyOpeningBottomOffsetMm(double persistedMm)
        {
            // Only an exact +500 is flipped, so 500 becomes -500. Any other value is kept,
            // including 300 and -500. A bottom offset of exactly +500 therefore always loads as
            // -500.
            return persistedMm == LegacyWrongOpeningBottomOffsetMm
                ? -500
                : persistedMm;
        }

        /// <summary>
        /// Appends an item to the list stored under a key, creating and storing an empty list the
        /// first time that key is seen. Adding two slabs to "Story1" leaves one list of two items.
        /// </summary>
        private static void AddToDict<T>(
            Dictionary<string, List<T>> dict, string key, T item)
        {
            if (!dict.TryGetValue(key, out var list))
            {
                list = new List<T>();
                dict[key] = list;
            }
            list.Add(item);
        }

        /// <summary>
        /// The plans view model receives the project's levels, grids, PDF and CAD state,
        /// definitions and every per-level element dictionary. WallLabelNaming is set afterwards
        /// through its property.
        /// </summary>
        public StructurePlansViewModel CreateStructurePlansViewModel()
        {
            return new StructurePlansViewModel(
                Levels, XGrids, YGrids, DrawnGrids, PdfState,
                SlabsByLevel, SlabTypes, UsageDefinitions, OpeningsByLevel, ColumnsByLevel, ElementMaterialSettings,
                BeamsByLevel, WallsByLevel, FoundationsByLevel, RetainingWallsByLevel, PilesByLevel, DetailLinesByLevel, CadState)
            {
                WallLabelNaming = WallLabelNaming,
            };
        }

        private void OpenStructurePlans()
        {
            OpenStructurePlansRequested?.Invoke(CreateStructurePlansViewModel());
        }

        /// <summary>
        /// The loading plans view model receives the geometry stores plus the line load definitions
        /// and their per-level placements. Load patterns are not passed to it.
        /// </summary>
        public LoadingPlansViewModel CreateLoadingPlansViewModel()
        {
            return new LoadingPlansViewModel(
                Levels, XGrids, YGrids, DrawnGrids,
                SlabsByLevel, UsageDefinitions,
                OpeningsByLevel, ColumnsByLevel, BeamsByLevel,
                WallsByLevel, FoundationsByLevel, RetainingWallsByLevel,
                LineLoads, LineLoadPlacementsByLevel);
        }

        private void OpenLoadingPlans()
        {
            OpenLoadingPlansRequested?.Invoke(CreateLoadingPlansViewModel());
        }

        /// <summary>Creates a QuickStartViewModel for the current grids and levels.</summary>
        public QuickStartViewModel CreateQuickStartViewModel()
        {
            // CountLevelDependentElements is passed as a method group. The quick start view model
            // can therefore ask for the count when it needs it, rather than getting a number fixed
            // at creation time.
            return new QuickStartViewModel(
                XGrids, YGrids, Levels,
                CountLevelDependentElements);
        }

        /// <summary>
        /// Totals the element lists across all ten per-level dictionaries. Three slabs on two
        /// levels plus four columns give 7. Grids, levels and definitions are not counted.
        /// </summary>
        public int CountLevelDependentElements()
        {
            return SlabsByLevel.Sum(kv => kv.Value.Count)
                + OpeningsByLevel.Sum(kv => kv.Value.Count)
                + ColumnsByLevel.Sum(kv => kv.Value.Count)
                + BeamsByLevel.Sum(kv => kv.Value.Count)
                + WallsByLevel.Sum(kv => kv.Value.Count)
                + FoundationsByLevel.Sum(kv => kv.Value.Count)
                + RetainingWallsByLevel.Sum(kv => kv.Value.Count)
                + PilesByLevel.Sum(kv => kv.Value.Count)
                + DetailLinesByLevel.Sum(kv => kv.Value.Count)
                + LineLoadPlacementsByLevel.Sum(kv => kv.Value.Count);
        }

        private void OpenQuickStart()
        {
            OpenQuickStartRequested?.Invoke(CreateQuickStartViewModel());
        }

        /// <summary>Creates a GridManagerViewModel bound to the current project grids.</summary>
        public GridManagerViewModel CreateGridManagerViewModel()
        {
            return new GridManagerViewModel(XGrids, YGrids);
        }

        private void OpenGridManager()
        {
            OpenGridManagerRequested?.Invoke(CreateGridManagerViewModel());
        }

        /// <summary>Creates a LevelManagerViewModel bound to the current project levels.</summary>
        public LevelManagerViewModel CreateLevelManagerViewModel()
        {
            // The level manager also receives the slab, opening, column, beam and wall
            // dictionaries. Foundations, retaining walls, piles, detail lines and line load
            // placements are not passed.
            return new LevelManagerViewModel(Levels, SlabsByLevel, OpeningsByLevel, ColumnsByLevel, BeamsByLevel, WallsByLevel);
        }

        private void OpenLevelManager()
        {
            OpenLevelManagerRequested?.Invoke(CreateLevelManagerViewModel());
        }

        /// <summary>Creates a UsageManagerViewModel bound to the current project usage definitions.</summary>
        public UsageManagerViewModel CreateUsageManagerViewModel()
        {
            // The usage manager receives the slab dictionary and the load patterns along with the
            // usage definitions.
            return new UsageManagerViewModel(UsageDefinitions, SlabsByLevel, LoadPatterns);
        }

        private void OpenUsageManager()
        {
            OpenUsageManagerRequested?.Invoke(CreateUsageManagerViewModel());
        }

        public ElementMaterialSettingsViewModel CreateElementMaterialSettingsViewModel()
        {
            return new ElementMaterialSettingsViewModel(ElementMaterialSettings, ConcreteMaterials, RebarMaterials, SteelMaterials);
        }

        public LoadPatternsViewModel CreateLoadPatternsViewModel()
        {
            return new LoadPatternsViewModel(LoadPatterns);
        }

        public LoadCombinationsViewModel CreateLoadCombinationsViewModel()
        {
            return new LoadCombinationsViewModel(LoadPatterns, LoadCombinations);
        }

        public LineLoadsViewModel CreateLineLoadsViewModel()
        {
            return new LineLoadsViewModel(LoadPatterns, LineLoads);
        }

        /// <summary>Creates the Drawing Output Setup VM.</summary>
        public DrawingOutputSetupViewModel CreateDrawingOutputSetupViewModel()
        {
            return new DrawingOutputSetupViewModel(DrawingOutputs, Levels);
        }

        public CoverSettingsViewModel CreateCoverSettingsViewModel()
        {
            return new CoverSettingsViewModel(CoverSettings);
        }

        public SeismicWindViewModel CreateSeismicWindViewModel()
        {
            return new SeismicWindViewModel(SeismicWind, Levels);
        }

        public ProjectParametersViewModel CreateProjectParametersViewModel()
        {
            return new ProjectParametersViewModel(ProjectParameters);
        }

        /// <summary>
        /// Keeps accepted reinforcement BarIds in sync when the Rebar Sizes
        /// window renames a bar entry.
        /// </summary>
        private void RenameAcceptedReinfBarId(string oldId, string newId)
        {
            // Bar ids are compared after ColumnRebarHelpers normalization and case-insensitively.
            // The new id is stored as given, without normalization.
            string oldNorm = ColumnRebarHelpers.NormalizeBarId(oldId);
            // Loops over a snapshot of the keys because entries are replaced inside the loop.
            foreach (string key in ColumnGroupAcceptedReinf.Keys.ToList())
            {
                var result = ColumnGroupAcceptedReinf[key];
                bool mainHit = ColumnRebarHelpers.NormalizeBarId(result.MainBarId).Equals(oldNorm, StringComparison.OrdinalIgnoreCase);
                // A design with no tie bar can only match on its main bar.
                bool tieHit = result.TieBarId != null
                    && ColumnRebarHelpers.NormalizeBarId(result.TieBarId).Equals(oldNorm, StringComparison.OrdinalIgnoreCase);
                if (mainHit || tieHit)
                {
                    // A with-expression copy replaces the stored design. Only the main bar id, the
                    // tie bar id, or both change, and all other design fields are kept.
                    ColumnGroupAcceptedReinf[key] = result with
                    {
                        MainBarId = mainHit ? newId : result.MainBarId,
                        TieBarId = tieHit ? newId : result.TieBarId,
                    };
                }
            }
        }

        public RebarSizesViewModel CreateRebarSizesViewModel()
        {
            // The rebar sizes dialog gets the list plus callbacks. Through them it can read and
            // set the project's tie bar choice, rename bar ids in accepted column designs and wall
            // rows, and renormalize wall bar ids.
            return new RebarSizesViewModel(
                RebarSizes,
                () => SelectedColumnTieBarId,
                id => SelectedColumnTieBarId = id,
                RenameAcceptedReinfBarId,
                RenameWallReinfBarId,
                NormalizeWallReinfBarIds);
        }

        /// <summary>
        /// Re-points each Wall Reinforcement row's BarId at a valid entry of
        /// the project's rebar sizes, defaulting to "T16".
        /// </summary>
        private void NormalizeWallReinfBarIds()
        {
            // Each row's bar id goes through ChooseDefaultBarId against the current rebar sizes,
            // with "T16" passed as the fallback id.
            WallReinforcement.NormalizeBarIds(id =>
                ColumnRebarHelpers.ChooseDefaultBarId(RebarSizes, id, "T16"));
        }

        /// <summary>
        /// Re-points any Wall Reinforcement row's BarId matching <paramref name="oldId"/>
        /// at <paramref name="newId"/> — called when the Rebar Sizes window
        /// renames a bar entry. Both ids are normalized and compared
        /// case-insensitively.
        /// </summary>
        private void RenameWallReinfBarId(string oldId, string newId)
        {
            string oldNorm = ColumnRebarHelpers.NormalizeBarId(oldId);
            foreach (var row in WallReinforcement.Rows)
            {
                // Every row whose normalized id equals the old one is changed. Several rows can be
                // changed in one call.
                if (ColumnRebarHelpers.NormalizeBarId(row.BarId).Equals(oldNorm, StringComparison.OrdinalIgnoreCase))
                    row.BarId = newId;
            }
        }

        public MaterialLibraryViewModel CreateMaterialLibraryViewModel()
        {
            return new MaterialLibraryViewModel(ConcreteMaterials, RebarMaterials, SteelMaterials);
        }

        /// <summary>
        /// Missing shaped column rows are inserted before the dialog is built, so the dialog always
        /// shows them.
        /// </summary>
        public RevitMappingViewModel CreateRevitMappingViewModel()
        {
            // Ensures Square/Circular rows are present before the mapping is
            // shown.
            EnsureShapeColumnRows();
            return new RevitMappingViewModel(RevitMapping);
        }

        public BaseRestraintViewModel CreateBaseRestraintViewModel()
        {
            return new BaseRestraintViewModel(BaseRestraintSettings);
        }

        public EtabsNamingSettingsViewModel CreateEtabsNamingSettingsViewModel()
        {
            return new EtabsNamingSettingsViewModel(EtabsNaming, ConcreteMaterials, ElementMaterialSettings);
        }

        public ModelingTechniquesViewModel CreateModelingTechniquesViewModel()
        {
            return new ModelingTechniquesViewModel(BeamColumnModeling);
        }

        public WallReinforcementViewModel CreateWallReinforcementViewModel()
        {
            // The wall reinforcement dialog gets the current thickness sequence and the project's
            // rebar sizes to choose bars from.
            return new WallReinforcementViewModel(WallReinforcement, WallThicknessesMm, RebarSizes);
        }

        public TemperatureLoadViewModel CreateTemperatureLoadViewModel()
        {
            return new TemperatureLoadViewModel(TemperatureLoad, LoadPatterns);
        }

        public PropertyModifiersViewModel CreatePropertyModifiersViewModel()
        {
            return new PropertyModifiersViewModel(PropertyModifiers);
        }

        private void GenerateColumns() => _columns = StructureFramer.GenerateColumns(Levels, XGrids, YGrids);

        private void GenerateBeams() => _beams = StructureFramer.GenerateBeams(Levels, XGrids, YGrids);

        private void ResetGeometry()
        {
            _columns.Clear();
            _beams.Clear();
            ColumnPoints = new Point3DCollection();
            BeamPoints = new Point3DCollection();
        }

        /// <summary>
        /// Generates the grid-derived columns and beams only when their lists are empty. Repeated
        /// refreshes reuse the existing lists and rebuild only the 3D preview.
        /// </summary>
        private void GenerateView()
        {
            if (_columns.Count == 0)
                _columns = StructureFramer.GenerateColumns(Levels, XGrids, YGrids);
            if (_beams.Count == 0)
                _beams = StructureFramer.GenerateBeams(Levels, XGrids, YGrids);
            UpdatePreview();
        }

        private void RegenerateModel()
        {
            _columns = StructureFramer.GenerateColumns(Levels, XGrids, YGrids);
            _beams = StructureFramer.GenerateBeams(Levels, XGrids, YGrids);
            UpdatePreview();
        }

        /// <summary>
        /// Rebuilds every cached model and line set from the current stores, then lets
        /// ApplyVisibility publish them. All selection state is cleared on the way.
        /// </summary>
        private void UpdatePreview()
        {
            // The previous highlight belongs to models about to be replaced, so the saved material
            // is dropped instead of being put back.
            _prevHighlightGeo = null; _prevHighlightMat = null;
            Selected3DElementType = string.Empty; Selected3DElementId = string.Empty; Selected3DDisplayText = string.Empty;

            // The tag map is read and cleared, then passed to every builder below so element
            // geometry can be matched to "type:id" tags again. Select3DElement searches
            // GeometryBuilder.ElementTags for those tags.
            var tags = GeometryBuilder.ElementTags;
            GeometryBuilder.ClearElementTags();

            // Uses the grid-derived _columns and _beams lists, not the drawn column and beam
            // dictionaries used by the cached models below.
            ColumnPoints = GeometryBuilder.ColumnSegmentPoints(_columns);
            BeamPoints = GeometryBuilder.BeamSegmentPoints(_beams);

            // Each element kind gets its own model group built against the current levels. Slabs
            // also need SlabTypes for their thicknesses.
            _cachedSlabModel = GeometryBuilder.SlabModels(SlabsByLevel, Levels, SlabTypes, tags);
            _cachedColumnModel = GeometryBuilder.ColumnModels(ColumnsByLevel, Levels, tags);
            _cachedBeamModel = GeometryBuilder.BeamModels(BeamsByLevel, Levels, tags);
            _cachedWallModel = GeometryBuilder.WallModels(WallsByLevel, Levels, tags);
            _cachedFoundationModel = GeometryBuilder.FoundationModels(FoundationsByLevel, Levels, tags);
            _cachedRetainingWallModel = GeometryBuilder.RetainingWallModels(RetainingWallsByLevel, Levels, tags);
            _cachedPileModel = GeometryBuilder.PileModels(PilesByLevel, Levels, tags);
            _cachedOpeningLines = GeometryBuilder.SlabOpeningOutlines(OpeningsByLevel, Levels);
            _cachedLevelLines = GeometryBuilder.LevelGridLines(Levels, XGrids, YGrids);
            _cachedLevelLabels = GeometryBuilder.LevelLabels(Levels, XGrids, YGrids);
            // Called last, so the freshly cached groups replace the old ones in the bound
            // properties in one pass.
            ApplyVisibility();
        }

        public event Action? PlanRefreshRequested;

        /// <summary>
        /// Rebuilds the 3D models and also fires an event so the 2D plan
        /// canvas can redraw.
        /// </summary>
        public void RefreshPreview()
        {
            // Rebuilds the 3D models first and then raises PlanRefreshRequested, so a 2D plan
            // handler runs after the 3D data is current.
            UpdatePreview();
            PlanRefreshRequested?.Invoke();
        }

        /// <summary>
        /// A hidden layer is given a new empty group or point list rather than null. The cached
        /// model is kept, so showing the layer again needs no rebuild.
        /// </summary>
        private void ApplyVisibility()
        {
            SlabModel3DGroup = Show3DSlabs ? _cachedSlabModel : new Model3DGroup();
            ColumnModel3DGroup = Show3DColumns ? _cachedColumnModel : new Model3DGroup();
            BeamModel3DGroup = Show3DBeams ? _cachedBeamModel : new Model3DGroup();
            WallModel3DGroup = Show3DWalls ? _cachedWallModel : new Model3DGroup();
            FoundationModel3DGroup = Show3DFoundations ? _cachedFoundationModel : new Model3DGroup();
            RetainingWallModel3DGroup = Show3DRetainingWalls ? _cachedRetainingWallModel : new Model3DGroup();
            PileModel3DGroup = Show3DPiles ? _cachedPileModel : new Model3DGroup();
            OpeningLinePoints = Show3DOpenings ? _cachedOpeningLines : new Point3DCollection();
            LevelLinePoints = Show3DLevels ? _cachedLevelLines : new Point3DCollection();
            LevelLabelItems = Show3DLevels ? _cachedLevelLabels : new List<BillboardTextItem>();
            // The mini preview is rebuilt from the stores on every visibility change, not taken
            // from the cached groups.
            BuildMiniPreviewModels();
        }

        /// <summary>
        /// Builds new model groups for the visible element kinds and passes null tags, so this
        /// geometry is separate from the tagged models used for 3D picking. Level lines, labels and
        /// opening outlines are not part of it.
        /// </summary>
        private void BuildMiniPreviewModels()
        {
            var group = new Model3DGroup();
            if (Show3DSlabs)
                group.Children.Add(GeometryBuilder.SlabModels(SlabsByLevel, Levels, SlabTypes, null));
            if (Show3DColumns)
                group.Children.Add(GeometryBuilder.ColumnModels(ColumnsByLevel, Levels, null));
            if (Show3DBeams)
                group.Children.Add(GeometryBuilder.BeamModels(BeamsByLevel, Levels, null));
            if (Show3DWalls)
                group.Children.Add(GeometryBuilder.WallModels(WallsByLevel, Levels, null));
            if (Show3DFoundations)
                group.Children.Add(GeometryBuilder.FoundationModels(FoundationsByLevel, Levels, null));
            if (Show3DRetainingWalls)
                group.Children.Add(GeometryBuilder.RetainingWallModels(RetainingWallsByLevel, Levels, null));
            if (Show3DPiles)
                group.Children.Add(GeometryBuilder.PileModels(PilesByLevel, Levels, null));
            MiniPreviewModel = group;
        }

        /// <summary>
        /// Restores any earlier highlight, records the new selection, paints the matching geometry
        /// if one is tagged, sets the status text and raises ElementSelected3D. The event is raised
        /// even when no geometry carries the tag.
        /// </summary>
        public void Select3DElement(string type, string id)
        {
            // Both the front and back materials are restored from the single saved material.
            if (_prevHighlightGeo != null && _prevHighlightMat != null)
            { _prevHighlightGeo.Material = _prevHighlightMat; _prevHighlightGeo.BackMaterial = _prevHighlightMat; }
            _prevHighlightGeo = null; _prevHighlightMat = null;

            Selected3DElementType = type;
            Selected3DElementId = id;
            // Tags take the form type, a colon, then id. This is the value the builders store
            // against each geometry.
            string tag = $"{type}:{id}";

            // FirstOrDefault on a dictionary yields a default pair with a null Key when nothing
            // matches, so geo is null and no highlight is applied.
            var kvp = GeometryBuilder.ElementTags.FirstOrDefault(kv => kv.Value == tag);
            var geo = kvp.Key;
            // The original material is saved before both faces are painted with a new diffuse
            // highlight brush, so Deselect3DElement or the next selection can put it back.
            if (geo != null)
            {
                _prevHighlightGeo = geo;
                _prevHighlightMat = geo.Material;
                var highlight = new DiffuseMaterial(new System.Windows.Media.SolidColorBrush(
                    System.Windows.Media.Color.FromArgb(220, 255, 208, 64)));
                geo.Material = highlight;
                geo.BackMaterial = highlight;
            }

            // Shows the type and at most the first eight characters of the id followed by "...".
            // An id "abcdef1234" gives "abcdef12...", and a four-character id is shown whole with
            // the dots added.
            Selected3DDisplayText = $"{type}  |  {id.Substring(0, Math.Min(8, id.Length))}...";
            ElementSelected3D?.Invoke(type, id);
        }

        /// <summary>
        /// Restores the highlighted geometry's material and clears all three selection fields.
        /// ElementDeselected3D is raised even when nothing was selected.
        /// </summary>
        public void Deselect3DElement()
        {
            if (_prevHighlightGeo != null && _prevHighlightMat != null)
            { _prevHighlightGeo.Material = _prevHighlightMat; _prevHighlightGeo.BackMaterial = _prevHighlightMat; }
            _prevHighlightGeo = null; _prevHighlightMat = null;
            Selected3DElementType = string.Empty; Selected3DElementId = string.Empty; Selected3DDisplayText = string.Empty;
            ElementDeselected3D?.Invoke();
        }

        private static void Placeholder(string feature)
        {
            DorleVanDialog.Show($"{feature}\n\nThis feature will be available in a future version.", "DorleVan Builder", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters call
        /// OnPropertyChanged() with no argument. Derived names such as ProjectDisplayName are
        /// passed explicitly.
        /// </summary>
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? name = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
