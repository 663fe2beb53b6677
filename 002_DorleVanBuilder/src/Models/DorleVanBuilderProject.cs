/*
 * Defines the saved shape of a Builder project as small positional records for grids, levels, slab
 * types and drawing flags, plus one mutable root class that System.Text.Json reads and writes
 * property by property. The root runs in groups: identity and dates, 3D visibility, grids and
 * levels, materials, loads, Revit and ETABS naming, element lists, per-feature settings, and
 * finally parts carried over as raw JSON. The records compare by value, field by field, while the
 * root class compares by reference.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace DorleVan.Builder.Models;

/// <summary>
/// GridId and Position become the JSON field names, and record equality makes two grids with the
/// same id and position equal.
/// </summary>
public record GridDto(string GridId, double Position);

/// <summary>
/// IsBase, IsMasterStory and SimilarTo are separate fields, so nothing in this record ties a master
/// story to the levels that name it in SimilarTo; Height and Elevation are also stored
/// independently of each other.
/// </summary>
public record LevelDto(string Name, double Height, double Elevation, bool IsBase, bool IsMasterStory, string SimilarTo, string StoryColor);

public record SlabTypeDto(string Name, double ThicknessMm);

/// <summary>
/// Carries the same five flags, in the same order, as DrawingOutputSettings; as a positional record
/// it is filled through its constructor when read, with parameter names matched to the JSON fields.
/// </summary>
public record DrawingOutputSettingsDto(
    bool CreateStructuralFramingPlans, bool CreateLoadingPlans, bool CreateColumnsAndAxesPlans,
    bool CreateColumnSchedule, bool CreateSections);

/// <summary>
/// The project file: everything a Builder project saves, as DTOs, serialized as JSON. The lists
/// start empty; a settings part left null was not written.
/// </summary>
public class DorleVanBuilderProject
{
    public string ProjectId { get; set; } = string.Empty;
    public string ProjectName { get; set; } = string.Empty;
    /// <summary>
    /// Both stay DateTime.MinValue until set; System.Text.Json writes them in ISO 8601, and the
    /// value's Kind decides whether a Z, an offset or nothing follows.
    /// </summary>
    public DateTime CreatedDate { get; set; }
    public DateTime LastModifiedDate { get; set; }

    /// <summary>
    /// All seven toggles start true, and a file without one of them keeps the initializer's value,
    /// so such a file opens with that 3D category shown.
    /// </summary>
    public bool Show3DSlabs { get; set; } = true;
    public bool Show3DColumns { get; set; } = true;
    public bool Show3DBeams { get; set; } = true;
    public bool Show3DWalls { get; set; } = true;
    public bool Show3DOpenings { get; set; } = true;
    public bool Show3DLevels { get; set; } = true;
    public bool Show3DPiles { get; set; } = true;

    public List<GridDto> XGrids { get; set; } = new();
    public List<GridDto> YGrids { get; set; } = new();
    public List<LevelDto> Levels { get; set; } = new();
    public List<SlabTypeDto> SlabTypes { get; set; } = new();
    public List<UsageDto> UsageDefinitions { get; set; } = new();

    public List<ConcreteMaterialDto> ConcreteMaterials { get; set; } = new();
    public List<RebarMaterialDto> RebarMaterials { get; set; } = new();
    public List<SteelMaterialDto> SteelMaterials { get; set; } = new();
    public List<ElementMaterialDto> ElementMaterialSettings { get; set; } = new();
    public List<RebarSizeDto> RebarSizes { get; set; } = new();
    public string? SelectedColumnTieBarId { get; set; }
    /// <summary>
    /// Unlike the other lists, these two have no initializer, so null (key absent or written as
    /// null) stays distinct from an empty list, and code reading them has to handle null.
    /// </summary>
    public List<ColumnGroupSolutionDto>? ColumnGroupSolutions { get; set; }
    public List<ColumnGroupRecordDto>? ColumnGroups { get; set; }

    public List<LoadPatternDto> LoadPatterns { get; set; } = new();
    public List<UsageLoadMappingDto> UsageLoadMappings { get; set; } = new();
    public List<LoadCombinationDto> LoadCombinations { get; set; } = new();
    public List<LineLoadDto> LineLoads { get; set; } = new();

    /// <summary>
    /// Like every nullable settings part below, this stays null when the file has no such key.
    /// </summary>
    public SeismicWindDto? SeismicWind { get; set; }
    public ProjectParamsDto? ProjectParameters { get; set; }

    public List<RevitModelFamilyDto> RevitModelFamilies { get; set; } = new();
    public List<RevitAnnotFamilyDto> RevitAnnotationFamilies { get; set; } = new();
    public List<RevitViewDto> RevitViewMappings { get; set; } = new();
    public List<RevitTypeNamingConventionDto> RevitTypeNamingConventions { get; set; } = new();
    public List<RevitParamDto> RevitParameterMappings { get; set; } = new();

    public List<CoverSettingDto> CoverSettings { get; set; } = new();
    public List<EtabsNamingTemplateDto> EtabsNamingTemplates { get; set; } = new();
    public WallLabelNamingSettingsDto? WallLabelNaming { get; set; }
    public PropertyModifierSettingsDto? PropertyModifiers { get; set; }

    public List<SlabDto> Slabs { get; set; } = new();
    public List<ColumnDto> Columns { get; set; } = new();
    public List<BeamDto> Beams { get; set; } = new();
    public List<WallDto> Walls { get; set; } = new();
    public List<FoundationDto> Foundations { get; set; } = new();
    public List<RetainingWallDto> RetainingWalls { get; set; } = new();
    public List<PileDto> Piles { get; set; } = new();
    public List<DrawnGridDto> DrawnGrids { get; set; } = new();
    public List<DetailLineDto> DetailLines { get; set; } = new();
    public List<LineLoadPlacementDto> LineLoadPlacements { get; set; } = new();

    public PdfBackgroundStateDto? PdfBackground { get; set; }
    public CadReferenceStateDto? CadReference { get; set; }
    public DiaphragmSettingsDto? DiaphragmSettings { get; set; }
    public PDeltaSettingsDto? PDeltaSettings { get; set; }
    public MassSourceSettingsDto? MassSourceSettings { get; set; }
    public BeamColumnModelingSettingsDto? BeamColumnModeling { get; set; }
    public TemperatureLoadSettingsDto? TemperatureLoad { get; set; }
    public WallReinforcementSettingsDto? WallReinforcement { get; set; }
    /// <summary>
    /// Per-type drawing outputs, kept apart from the five global flags in DrawingOutputSettings;
    /// this list starts empty, while the flags part stays null until it is written.
    /// </summary>
    public List<DrawingOutputDto> DrawingOutputs { get; set; } = new();
    public ExportSettingsDto? ExportSettings { get; set; }
    public DrawingOutputSettingsDto? DrawingOutputSettings { get; set; }
    public BaseRestraintSettingsDto? BaseRestraint { get; set; }

    // Parts this version does not write but keeps when a file holds them. They are left out of
    // the state signature (OpenParameterDefinitionIdForEdit) or compared regardless of order
    // (the lists), and their items are carried as raw JSON.
    public string? OpenParameterDefinitionIdForEdit { get; set; }
    /// <summary>
    /// A JsonElement read by JsonSerializer is a clone that does not depend on the parsed document,
    /// so these items stay usable after reading and are written back with the same JSON content.
    /// </summary>
    public List<JsonElement>? LoadDefinitions { get; set; }
    public List<JsonElement>? GroupDefinitions { get; set; }
    public List<JsonElement>? CombinationCases { get; set; }
    public List<JsonElement>? LoadGroupAssignments { get; set; }
    public List<JsonElement>? CombinationCaseTypes { get; set; }
    public List<JsonElement>? SummaryBarOrientationOverrides { get; set; }
    public List<JsonElement>? ParameterDefinitions { get; set; }
    public List<JsonElement>? MaterialDefinitions { get; set; }
    public List<JsonElement>? BaseFloors { get; set; }
    public List<JsonElement>? BasementFloors { get; set; }
    public List<JsonElement>? FirstAboveGradeFloors { get; set; }
    public List<JsonElement>? TypicalFloors { get; set; }
    public List<JsonElement>? UniqueFloors { get; set; }
    public List<JsonElement>? RoofFloors { get; set; }
}
