/*
 * Holds the data for one wall element, on top of the shared ElementBase fields, in three groups:
 * plan geometry, Revit placement and ETABS metadata. Each group is created empty by default, so a
 * new WallElement never has a null group.
 */
namespace DorleVan.Builder.Elements.Walls;

/// <summary>
/// Type-specific data for wall elements: geometry, Revit placement and ETABS metadata.
/// Common fields live on <see cref="DorleVan.Builder.Elements.Common.ElementBase"/>.
/// </summary>
public class WallElement : DorleVan.Builder.Elements.Common.ElementBase
{
    /// <summary>
    /// The coordinates are plain doubles with no unit conversion here; thickness is the only value
    /// whose unit the name states.
    /// </summary>
    public WallGeometry Geometry { get; init; } = new();
    public RevitWallProperties Revit { get; init; } = new();
    public EtabsWallProperties Etabs { get; init; } = new();
}

public class EtabsWallProperties
{
    public string SectionName { get; init; } = string.Empty;
    public string StoryName { get; init; } = string.Empty;
    public string PierLabel { get; init; } = string.Empty;
    public string SpandrelLabel { get; init; } = string.Empty;
}

public class WallGeometry
{
    public double StartX { get; init; }
    public double StartY { get; init; }
    public double EndX { get; init; }
    public double EndY { get; init; }
    public DorleVan.Builder.Models.WallDrawingType WallDrawingType { get; init; }
    /// <summary>
    /// Defaults to 200 mm when an initializer does not set it.
    /// </summary>
    public double ThicknessMm { get; init; } = 200.0;
}

public class RevitWallProperties
{
    public string FamilyName { get; init; } = string.Empty;
    public string TypeName { get; init; } = string.Empty;
    public string BaseLevel { get; init; } = string.Empty;
    public string TopLevel { get; init; } = string.Empty;
    /// <summary>
    /// Uses the default string comparer, so keys are case-sensitive.
    /// </summary>
    public Dictionary<string, string> ParameterMapping { get; init; } = new();
}
