/*
 * Turns the DTOs of an opened project file into builder objects in two ways: the element methods
 * (Slab, Column, Beam and the rest) each return a new object, while the Apply methods copy a
 * settings DTO into the live instance they are given. Two helpers are shared throughout: ParseEnum
 * for every enum stored as text, and Points for every outline. Missing strings mostly become empty
 * strings. List-valued settings are cleared and refilled. Per-type settings (naming templates,
 * drawing outputs) only update entries that already exist and never add new ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorleVan.Builder.Elements.Beams;
using DorleVan.Builder.Elements.Columns;
using DorleVan.Builder.Elements.Common;
using DorleVan.Builder.Elements.Piles;
using DorleVan.Builder.Elements.Slabs;
using DorleVan.Builder.Models;
using DorleVan.Builder.Models.Cad;

namespace DorleVan.Builder.Services;

/// <summary>
/// Reads the parts of an opened project file back into the model objects the builder holds: the
/// counterpart, part by part, of what <c>BuilderViewModel.ToProject</c> writes. Elements are built
/// as the plan's own Load Plan builds them. Settings objects are written into in place, because
/// the screens hold the same instances; a value the file leaves out (null) keeps the value the
/// object already has. Enum names that do not parse give the enum's first value.
/// </summary>
public static class ProjectReader
{
    /// <summary>
    /// Enum.TryParse without the ignoreCase flag is case-sensitive, and it also accepts numeric
    /// text. A null, blank or unknown name fails and yields default(T), the member whose value is
    /// 0.
    /// </summary>
    private static T ParseEnum<T>(string? name) where T : struct, Enum =>
        Enum.TryParse<T>(name, out var value) ? value : default;

    /// <summary>
    /// A null list gives an empty list rather than null. Z is always 0, so outlines come back as
    /// plan positions and their height comes from the level they belong to.
    /// </summary>
    private static List<BuilderPoint> Points(IEnumerable<PointDto>? points) =>
        (points ?? []).Select(p => new BuilderPoint(p.X, p.Y, 0)).ToList();

    /// <summary>
    /// Every field is copied as saved. Elevation is not recomputed from Height here.
    /// </summary>
    public static BuilderLevel Level(LevelDto d) => new()
    {
        Name = d.Name, Height = d.Height, Elevation = d.Elevation, IsBase = d.IsBase, IsMasterStory = d.IsMasterStory,
        SimilarTo = d.SimilarTo, StoryColor = d.StoryColor,
    };

    /// <summary>
    /// The DTO carries no direction, so the caller supplies it, e.g. by reading the X and Y grid
    /// lists separately.
    /// </summary>
    public static BuilderGrid Grid(GridDto d, GridDirection direction) =>
        new() { GridId = d.GridId, Direction = direction, Position = d.Position };

    /// <summary>
    /// The slab's level is held by name in LevelId. A null slab type, usage or material becomes an
    /// empty string.
    /// </summary>
    public static SlabElement Slab(SlabDto s) => new()
    {
        Identity = new ElementIdentity { InternalId = s.Id, Category = "Structural.Slab", LevelId = s.LevelName },
        Definition = new SlabDefinition { SlabType = s.SlabType ?? string.Empty },
        Geometry = new SlabGeometry
        {
            Points = Points(s.Points),
            ThicknessMm = s.ThicknessMm,
            DrawingMode = ParseEnum<SlabDrawingMode>(s.DrawingMode),
            UsageName = s.UsageName ?? string.Empty,
            StructuralType = ParseEnum<SlabStructuralType>(s.StructuralType),
        },
        Material = new ElementMaterialReference { MaterialName = s.MaterialName ?? string.Empty },
    };

    /// <summary>
    /// An opening saved without a level is filed under its slab's level. The bottom offset is read
    /// as saved.
    /// </summary>
    public static SlabOpening Opening(OpeningDto o, SlabDto slab) => new()
    {
        Id = o.Id,
        DrawingMode = ParseEnum<SlabDrawingMode>(o.DrawingMode),
        LevelName = string.IsNullOrEmpty(o.LevelName) ? slab.LevelName : o.LevelName,
        ParentSlabId = o.ParentSlabId,
        Points = Points(o.Points),
        BottomLevelName = o.BottomLevelName ?? string.Empty,
        TopLevelName = o.TopLevelName ?? string.Empty,
        BottomOffsetMm = o.BottomOffsetMm,
        TopOffsetMm = o.TopOffsetMm,
    };

    /// <summary>A square column is written with its side in Width (and Size); an older file may carry it in Size only.</summary>
    public static ColumnElement Column(ColumnDto c)
    {
        // An unknown shape name falls back to default(ColumnShape), and the width and depth choice
        // below depends on that shape.
        var shape = ParseEnum<ColumnShape>(c.Shape);
        // Width wins when positive, otherwise Size is used. For example, Width 0 and Size 400 give
        // a side of 400, while Width 500 and Size 400 give 500. The side is only used for square
        // columns.
        double side = c.Width > 0 ? c.Width : c.Size;
        // For non-square shapes Width and Depth are taken as saved, and Diameter is copied
        // whatever the shape. The group key, index and display text are read back as stored and
        // are not rebuilt.
        return new ColumnElement
        {
            Identity = new ElementIdentity { InternalId = c.Id, Category = "Structural.Column", LevelId = c.BaseLevelName },
            LevelSpan = new ElementLevelSpan { TopLevelId = c.TopLevelName },
            Material = new ElementMaterialReference { MaterialName = c.MaterialName ?? string.Empty },
            Geometry = new ColumnGeometry
            {
                Shape = shape,
                WidthMm = shape == ColumnShape.Square ? side : c.Width,
                DepthMm = shape == ColumnShape.Square ? side : c.Depth,
                DiameterMm = c.Diameter,
                X = c.X,
                Y = c.Y,
                OrientationMode = ParseEnum<ColumnOrientationMode>(c.OrientationMode),
                RotationAngleDegrees = c.RotationAngleDegrees,
            },
            ColumnSystem = ParseEnum<ColumnSystem>(c.ColumnSystem),
            ColumnGroupName = c.ColumnGroupName ?? string.Empty,
            ColumnGroupKey = c.ColumnGroupKey ?? string.Empty,
            ColumnGroupIndex = c.ColumnGroupIndex,
            ColumnGroupDisplayText = c.ColumnGroupDisplayText ?? string.Empty,
        };
    }

    /// <summary>
    /// The beam's level is held by name in LevelId, as for slabs. OffsetMm and the start/end
    /// coordinates are copied unchanged.
    /// </summary>
    public static BeamElement Beam(BeamDto b) => new()
    {
        Identity = new ElementIdentity { InternalId = b.Id, Category = "Structural.Beam", LevelId = b.LevelName },
        Geometry = new BeamGeometry
        {
            StartX = b.StartX, StartY = b.StartY, EndX = b.EndX, EndY = b.EndY,
            WidthMm = b.WidthMm, DepthMm = b.DepthMm, BeamType = ParseEnum<BeamType>(b.BeamType), OffsetMm = b.OffsetMm,
        },
        Material = new ElementMaterialReference { MaterialName = b.MaterialName ?? string.Empty },
    };

    /// <summary>
    /// Unlike the other strings, a null label mode becomes "Auto Label" rather than an empty
    /// string. A null label becomes empty.
    /// </summary>
    public static StructureWall Wall(WallDto w) => new()
    {
        Id = w.Id, BaseLevelName = w.BaseLevelName, TopLevelName = w.TopLevelName,
        StartX = w.StartX, StartY = w.StartY, EndX = w.EndX, EndY = w.EndY,
        ThicknessMm = w.ThicknessMm, MaterialName = w.MaterialName ?? string.Empty,
        WallDrawingType = ParseEnum<WallDrawingType>(w.WallDrawingType),
        WallLabel = w.WallLabel ?? string.Empty, WallLabelMode = w.WallLabelMode ?? "Auto Label",
    };

    /// <summary>
    /// Both the corner coordinates and the polygon outline are read. Which of them applies is left
    /// to the object's FoundationType and DrawReference.
    /// </summary>
    public static FoundationElement Foundation(FoundationDto f) => new()
    {
        Id = f.Id, LevelName = f.LevelName, X1 = f.X1, Y1 = f.Y1, X2 = f.X2, Y2 = f.Y2,
        ThicknessMm = f.ThicknessMm, DepthMm = f.DepthMm, WidthMm = f.WidthMm, LengthMm = f.LengthMm,
        MaterialName = f.MaterialName ?? string.Empty,
        FoundationType = ParseEnum<FoundationType>(f.FoundationType),
        DrawReference = ParseEnum<DrawReference>(f.DrawReference),
        PolygonPoints = Points(f.PolygonPoints),
    };

    /// <summary>
    /// The wall spans from BaseLevelName to TopLevelName, copied as saved. A null material becomes
    /// empty.
    /// </summary>
    public static RetainingWallElement RetainingWall(RetainingWallDto r) => new()
    {
        Id = r.Id, StartX = r.StartX, StartY = r.StartY, EndX = r.EndX, EndY = r.EndY,
        ThicknessMm = r.ThicknessMm, HeightMm = r.HeightMm,
        BaseLevelName = r.BaseLevelName, TopLevelName = r.TopLevelName, MaterialName = r.MaterialName ?? string.Empty,
    };

    /// <summary>
    /// The pile's level is held by name in LevelId, with position, diameter and length copied
    /// unchanged.
    /// </summary>
    public static PileElement Pile(PileDto p) => new()
    {
        Identity = new ElementIdentity { InternalId = p.Id, Category = "Structural.Pile", LevelId = p.LevelName },
        Geometry = new PileGeometry { X = p.X, Y = p.Y, DiameterMm = p.DiameterMm, LengthMm = p.LengthMm },
        Material = new ElementMaterialReference { MaterialName = p.MaterialName ?? string.Empty },
    };

    /// <summary>
    /// A drawn grid is a free line between two points, unlike the positioned grids that Grid
    /// builds.
    /// </summary>
    public static DrawnGrid DrawnGrid(DrawnGridDto d) =>
        new() { Id = d.Id, Name = d.Name, X1 = d.X1, Y1 = d.Y1, X2 = d.X2, Y2 = d.Y2 };

    /// <summary>
    /// Coordinates and the level name are copied as saved.
    /// </summary>
    public static DetailLineElement DetailLine(DetailLineDto d) => new()
    {
        Id = d.Id, Name = d.Name, LevelName = d.LevelName, StartX = d.StartX, StartY = d.StartY, EndX = d.EndX, EndY = d.EndY,
    };

    /// <summary>
    /// The placement refers to its line-load definition by name only, so that definition must exist
    /// under the same name for the load to resolve.
    /// </summary>
    public static LineLoadPlacement LineLoadPlacement(LineLoadPlacementDto d) => new()
    {
        Id = d.Id, Name = d.Name, LevelName = d.LevelName, LineLoadDefinitionName = d.LineLoadDefinitionName,
        StartX = d.StartX, StartY = d.StartY, EndX = d.EndX, EndY = d.EndY,
    };

    /// <summary>
    /// An unknown combination type name gives default(CombinationType), and null notes become
    /// empty.
    /// </summary>
    public static LoadCombinationDefinition LoadCombination(LoadCombinationDto d)
    {
        var combination = new LoadCombinationDefinition
        {
            Name = d.Name, CombinationType = ParseEnum<CombinationType>(d.CombinationType), Notes = d.Notes ?? string.Empty,
        };
        // Items keep their saved order, and a null item list leaves the combination empty. Pattern
        // names are not checked against the defined load patterns here.
        foreach (var item in d.Items ?? [])
            combination.Items.Add(new LoadCombinationItem { LoadPatternName = item.LoadPatternName, ScaleFactor = item.ScaleFactor });
        return combination;
    }

    /// <summary>
    /// The six seismic-direction flags come back as saved; a file from before them holds only the
    /// single direction, which is migrated to the six flags.
    /// </summary>
    public static void ApplySeismicWind(SeismicWindDto d, SeismicWindSettings s)
    {
        // These core values are assigned unconditionally, unlike the optional ones below.
        s.SeismicDesignCategory = d.SeismicDesignCategory; s.SiteClass = d.SiteClass; s.SeismicImportanceFactor = d.SeismicImportanceFactor;
        s.R = d.R; s.Ss = d.Ss; s.S1 = d.S1;
        s.BasicWindSpeed = d.BasicWindSpeed; s.WindExposureCategory = d.WindExposureCategory; s.WindImportanceFactor = d.WindImportanceFactor;
        s.TopographicFactor = d.TopographicFactor; s.DirectionalityFactor = d.DirectionalityFactor;
        // From here on each value is only written when the file carries it, so a file without it
        // keeps the setting's current value.
        if (d.SeismicCode is not null) s.SeismicCode = d.SeismicCode;
        // This must run before ApplySeismicDirectionSelection below, because the legacy migration
        // reads s.SeismicDirection. That value is the saved direction when present, otherwise the
        // setting's existing one.
        if (d.SeismicDirection is not null) s.SeismicDirection = d.SeismicDirection;
        if (d.EccentricityRatio is { } ecc) s.EccentricityRatio = ecc;
        if (d.OverwriteEccentricities is { } overwrite) s.OverwriteEccentricities = overwrite;
        if (d.TimePeriodOption is not null) s.TimePeriodOption = d.TimePeriodOption;
        if (d.CtXOption is not null) s.CtXOption = d.CtXOption;
        if (d.UserDefinedPeriod is { } period) s.UserDefinedPeriod = period;
        if (d.TopStoryForSeismic is not null) s.TopStoryForSeismic = d.TopStoryForSeismic;
        if (d.BottomStoryForSeismic is not null) s.BottomStoryForSeismic = d.BottomStoryForSeismic;
        if (d.LongPeriodTransitionPeriod is { } tl) s.LongPeriodTransitionPeriod = tl;
        if (d.SiteCoefficientFa is { } fa) s.SiteCoefficientFa = fa;
        if (d.SiteCoefficientFv is { } fv) s.SiteCoefficientFv = fv;
        if (d.SystemOverstrength is { } omega) s.SystemOverstrength = omega;
        if (d.DeflectionAmplification is { } cd) s.DeflectionAmplification = cd;
        if (d.WindCode is not null) s.WindCode = d.WindCode;
        if (d.GroundElevationFactor is { } ke) s.GroundElevationFactor = ke;
        if (d.GustFactor is { } gust) s.GustFactor = gust;
        if (d.WindTopStory is not null) s.WindTopStory = d.WindTopStory;
        if (d.WindBottomStory is not null) s.WindBottomStory = d.WindBottomStory;
        if (d.IncludeParapet is { } parapet) s.IncludeParapet = parapet;
        if (d.ParapetHeightM is { } parapetHeight) s.ParapetHeightM = parapetHeight;
        if (d.WindSpeedMph is { } mph) s.WindSpeedMph = mph;

        // The six flags are used only when all six are present. If any one is null, the selection
        // is rebuilt from the single direction instead, and any partial flags are ignored.
        s.ApplySeismicDirectionSelection(
            d is { SeismicDirXDir: { } x, SeismicDirXDirPlusEcc: { } xPlus, SeismicDirXDirMinusEcc: { } xMinus,
                   SeismicDirYDir: { } y, SeismicDirYDirPlusEcc: { } yPlus, SeismicDirYDirMinusEcc: { } yMinus }
                ? new SeismicWindOptions.SeismicDirectionSelection(x, xPlus, xMinus, y, yPlus, yMinus)
                : SeismicWindOptions.MigrateLegacyDirection(s.SeismicDirection));
    }

    public static void ApplyProjectParameters(ProjectParamsDto d, ProjectParameters p)
    {
        // Every project parameter is assigned straight from the file, with no null check and no
        // guard.
        p.ProjectName = d.ProjectName; p.ProjectLocation = d.ProjectLocation; p.Units = d.Units; p.DesignCode = d.DesignCode;
        p.AnalysisCode = d.AnalysisCode; p.PDeltaOption = d.PDeltaOption; p.NumberOfModes = d.NumberOfModes; p.SiteClass = d.SiteClass;
        p.SeismicDesignCategory = d.SeismicDesignCategory; p.WindExposure = d.WindExposure; p.Notes = d.Notes;
        p.PierSpandrelLabel = d.PierSpandrelLabel; p.ColumnsReinfRatioPct = d.ColumnsReinfRatioPct;
        p.WallsReinfRatioPct = d.WallsReinfRatioPct; p.SlabsReinfRatioPct = d.SlabsReinfRatioPct;
    }

    public static void ApplyWallLabelNaming(WallLabelNamingSettingsDto d, WallLabelNamingSettings w)
    {
        // Each naming value is written only when the file holds it, so missing prefixes and
        // sequence types keep their current values.
        if (d.CoreNamePrefix is not null) w.CoreNamePrefix = d.CoreNamePrefix;
        if (d.CoreSequenceType is not null) w.CoreSequenceType = d.CoreSequenceType;
        if (d.CoreWallSeparator is not null) w.CoreWallSeparator = d.CoreWallSeparator;
        if (d.CoreWallNamePrefix is not null) w.CoreWallNamePrefix = d.CoreWallNamePrefix;
        if (d.CoreWallSequenceType is not null) w.CoreWallSequenceType = d.CoreWallSequenceType;
        if (d.ShearWallNamePrefix is not null) w.ShearWallNamePrefix = d.ShearWallNamePrefix;
        if (d.ShearWallSequenceType is not null) w.ShearWallSequenceType = d.ShearWallSequenceType;
    }

    /// <summary>Templates are kept one per section type; a saved template replaces the text of its type.</summary>
    public static void ApplyEtabsNaming(IEnumerable<EtabsNamingTemplateDto> templates, EtabsNamingSettings naming)
    {
        // Templates are matched on section type without regard to case. A saved type with no
        // existing template is dropped, and if one type appears twice the later text wins.
        foreach (var d in templates)
        {
            var template = naming.Templates.FirstOrDefault(t => string.Equals(t.SectionType, d.SectionType, StringComparison.OrdinalIgnoreCase));
            if (template is not null) template.Template = d.Template;
        }
    }

    public static void ApplyPdfBackground(PdfBackgroundStateDto d, PdfBackgroundState s)
    {
        // The PDF reference state is copied field by field, with no check that the file path still
        // exists.
        s.IsLoaded = d.IsLoaded; s.FilePath = d.FilePath; s.PageNumber = d.PageNumber; s.OriginX = d.OriginX; s.OriginY = d.OriginY;
        s.ScaleX = d.ScaleX; s.ScaleY = d.ScaleY; s.Rotation = d.Rotation; s.Opacity = d.Opacity; s.IsVisible = d.IsVisible;
        s.SnapEnabled = d.SnapEnabled; s.QualityMode = d.QualityMode; s.RenderDpi = d.RenderDpi;
    }

    /// <summary>The layer sets are kept case-insensitive, as the reference state builds them.</summary>
    public static void ApplyCadReference(CadReferenceStateDto d, CadReferenceState s)
    {
        // The hash and parser version are read back as stored, so a later check can compare them
        // against the source file.
        s.IsLoaded = d.IsLoaded; s.SourceFilePath = d.SourceFilePath; s.SourceFileHash = d.SourceFileHash;
        // Units and placement mode are stored as numbers and cast straight to their enums.
        s.DetectedUnits = (CadUnit)d.DetectedUnits; s.ConfirmedUnits = (CadUnit)d.ConfirmedUnits; s.UnitScaleToMeters = d.UnitScaleToMeters;
        s.LocalOriginOffsetX = d.LocalOriginOffsetX; s.LocalOriginOffsetY = d.LocalOriginOffsetY; s.PlacementMode = (CadPlacementMode)d.PlacementMode;
        // The visibility maps are copied into new dictionaries using the default, case-sensitive
        // comparer. A null map gives an empty one.
        s.IsVisible = d.IsVisible; s.IsSnapEnabled = d.IsSnapEnabled; s.LayerVisibility = new Dictionary<string, bool>(d.LayerVisibility ?? new());
        s.ImportStatus = d.ImportStatus; s.UnsupportedEntitySummary = d.UnsupportedEntitySummary; s.ParserVersion = d.ParserVersion;
        // Names that differ only in case collapse into one entry in these sets, and a null list
        // gives an empty set.
        s.RemovedLayers = new HashSet<string>(d.RemovedLayers ?? [], StringComparer.OrdinalIgnoreCase);
        s.IsolatedLayers = new HashSet<string>(d.IsolatedLayers ?? [], StringComparer.OrdinalIgnoreCase);
        s.PreIsolationVisibility = new Dictionary<string, bool>(d.PreIsolationVisibility ?? new());
        s.MoveOffsetX = d.MoveOffsetX; s.MoveOffsetY = d.MoveOffsetY;
    }

    /// <summary>Without saved definitions the name and rigidity make the primary one.</summary>
    public static void ApplyDiaphragms(DiaphragmSettingsDto d, DiaphragmSettings s)
    {
        // Name and Rigidity are set first because EnsurePrimaryDefinition below builds the primary
        // definition from them when no definitions were saved.
        s.Name = d.Name; s.Rigidity = ParseEnum<DiaphragmRigidity>(d.Rigidity);
        // Clearing before adding replaces the definitions outright, so none from the previous
        // project survive.
        s.Definitions.Clear();
        foreach (var def in d.Definitions ?? [])
            s.Definitions.Add(new DiaphragmDefinition { Name = def.Name, Rigidity = ParseEnum<DiaphragmRigidity>(def.Rigidity) });
        // This runs after the saved definitions are added, so it only has to fill the gap when the
        // file had none.
        s.EnsurePrimaryDefinition();
        // Assignments refer to diaphragms by name and are not checked against the definitions
        // here.
        s.StoryAssignments.Clear();
        foreach (var a in d.StoryAssignments ?? [])
            s.StoryAssignments.Add(new StoryDiaphragmAssignment { StoryName = a.StoryName, DiaphragmName = a.DiaphragmName });
    }

    public static void ApplyPDelta(PDeltaSettingsDto d, PDeltaSettings s)
    {
        // An unknown method name falls back to default(PDeltaMethod).
        s.Method = ParseEnum<PDeltaMethod>(d.Method); s.RelativeConvergenceTolerance = d.RelativeConvergenceTolerance;
        // The rows are replaced as a whole, and a null list leaves the P-Delta load set empty.
        s.LoadPatternRows.Clear();
        foreach (var r in d.Rows ?? [])
            s.LoadPatternRows.Add(new PDeltaLoadPatternRow { LoadPattern = r.LoadPattern, ScaleFactor = r.ScaleFactor });
    }

    public static void ApplyMassSource(MassSourceSettingsDto d, MassSourceSettings s)
    {
        // These flags are copied as saved. The rows below are then replaced as a whole, as for
        // P-Delta.
        s.Name = d.Name; s.IncludeLateralMass = d.IncludeLateralMass; s.IncludeVerticalMass = d.IncludeVerticalMass;
        s.LumpLateralMassAtStoryLevels = d.LumpLateralMassAtStoryLevels;
        // Clearing first means rows from a previously opened project do not carry over.
        s.LoadPatternRows.Clear();
        foreach (var r in d.Rows ?? [])
            s.LoadPatternRows.Add(new MassSourceLoadPatternRow { LoadPattern = r.LoadPattern, Multiplier = r.Multiplier });
    }

    /// <summary>Outputs are kept one per type; a saved output fills in the definition of its type.</summary>
    public static void ApplyDrawingOutputs(IEnumerable<DrawingOutputDto> outputs, IEnumerable<DrawingOutputDefinition> definitions)
    {
        // An output is applied only when its type name parses and a definition of that type
        // already exists; anything else is skipped.
        foreach (var d in outputs)
        {
            if (!Enum.TryParse<DrawingOutputType>(d.Type, out var type)) continue;
            var definition = definitions.FirstOrDefault(o => o.Type == type);
            if (definition is null) continue;
            definition.Enabled = d.Enabled; definition.AllLevels = d.AllLevels;
            // The level list is cleared and refilled rather than merged, and a null list leaves no
            // levels selected.
            definition.SelectedLevelNames.Clear(); definition.SelectedLevelNames.AddRange(d.SelectedLevelNames ?? []);
            definition.ViewNamePrefix = d.ViewNamePrefix ?? string.Empty; definition.SheetGroup = d.SheetGroup ?? string.Empty;
            definition.Notes = d.Notes ?? string.Empty;
        }
    }

    public static void ApplyExportSettings(ExportSettingsDto d, ExportSettings e)
    {
        // The include and ETABS flags are copied as saved. Only the three paths get a fallback to
        // an empty string when null.
        e.ExportToRevit = d.ExportToRevit; e.ExportToEtabs = d.ExportToEtabs;
        e.IncludeLevels = d.IncludeLevels; e.IncludeDefinedGrids = d.IncludeDefinedGrids; e.IncludeUserGrids = d.IncludeUserGrids;
        e.IncludeColumns = d.IncludeColumns; e.IncludeBeams = d.IncludeBeams; e.IncludeWalls = d.IncludeWalls;
        e.IncludeRetainingWalls = d.IncludeRetainingWalls; e.IncludeSlabs = d.IncludeSlabs; e.IncludeOpenings = d.IncludeOpenings;
        e.IncludeFoundations = d.IncludeFoundations; e.IncludePiles = d.IncludePiles;
        e.EtabsStories = d.EtabsStories; e.EtabsGrids = d.EtabsGrids; e.EtabsSectionDefinitions = d.EtabsSectionDefinitions;
        e.EtabsMaterials = d.EtabsMaterials; e.EtabsGeometry = d.EtabsGeometry; e.EtabsLoadPatternsAndCases = d.EtabsLoadPatternsAndCases;
        e.EtabsLoadCombinations = d.EtabsLoadCombinations; e.EtabsLineLoads = d.EtabsLineLoads; e.EtabsAreaLoads = d.EtabsAreaLoads;
        e.EtabsModelSettings = d.EtabsModelSettings; e.RunHealthCheckBeforeExport = d.RunHealthCheckBeforeExport;
        e.RunEtabsChecksBeforeExport = d.RunEtabsChecksBeforeExport; e.StopOnCriticalErrors = d.StopOnCriticalErrors;
        e.RevitOutputPath = d.RevitOutputPath ?? string.Empty; e.EtabsTemplatePath = d.EtabsTemplatePath ?? string.Empty;
        e.EtabsOutputPath = d.EtabsOutputPath ?? string.Empty;
    }

    public static void ApplyDrawingOutputSettings(DrawingOutputSettingsDto d, DrawingOutputSettings s)
    {
        // Each drawing flag is copied straight from the file.
        s.CreateStructuralFramingPlans = d.CreateStructuralFramingPlans; s.CreateLoadingPlans = d.CreateLoadingPlans;
        s.CreateColumnsAndAxesPlans = d.CreateColumnsAndAxesPlans; s.CreateColumnSchedule = d.CreateColumnSchedule;
        s.CreateSections = d.CreateSections;
    }

    /// <summary>The preset is set first: it leaves the six flags as they are.</summary>
    public static void ApplyBaseRestraint(BaseRestraintSettingsDto d, BaseRestraintSettings s)
    {
        // The six flags are written after the preset, so the object ends up holding exactly the
        // saved flags.
        s.SelectedPreset = d.SelectedPreset;
        s.UX = d.UX; s.UY = d.UY; s.UZ = d.UZ; s.RX = d.RX; s.RY = d.RY; s.RZ = d.RZ;
    }
}
