/*
 * Immutable positional records that carry project settings, element cover values and frame section
 * modifiers, compared by value.
 */
namespace DorleVan.Builder.Models;

/// <summary>
/// Parameters after Notes have defaults, so callers may stop at Notes and take the shown label and
/// ratios.
/// </summary>
public record ProjectParamsDto(
    string  ProjectName,
    string  ProjectLocation,
    string  Units,
    string  DesignCode,
    string  AnalysisCode,
    string  PDeltaOption,
    int     NumberOfModes,
    string  SiteClass,
    string  SeismicDesignCategory,
    string  WindExposure,
    string  Notes,
    string  PierSpandrelLabel           = "Auto Label",
    double  ColumnsReinfRatioPct        = 1.0,
    double  WallsReinfRatioPct          = 0.25,
    double  SlabsReinfRatioPct          = 0.18);

/// <summary>
/// Key is null whenever the caller leaves it out.
/// </summary>
public record CoverSettingDto(
    string  ElementName,
    double  CoverMm,
    string? Key = null);

public record FrameModifierDto(
    string ElementName,
    string Mode,
    double AxialArea,
    double ShearArea2,
    double ShearArea3,
    double TorsionalConstant,
    double MomentOfInertia2,
    double MomentOfInertia3,
    double Mass,
    double Weight);
