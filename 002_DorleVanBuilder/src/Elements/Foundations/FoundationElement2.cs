/*
 * Holds a foundation's canonical data in three init-only parts: geometry, the Revit level name and
 * the ETABS story name. Each part defaults to a new empty instance, so a new element never has a
 * null part and every string or list in it starts empty.
 */
using DorleVan.Builder.Elements.Common;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.Elements.Foundations;

/// <summary>
/// The canonical form of the legacy <see cref="FoundationElement"/>, which the plans keep using.
/// Common fields live on <see cref="ElementBase"/>.
/// </summary>
public class FoundationElement2 : ElementBase
{
    public FoundationGeometry Geometry { get; init; } = new();
    public FoundationRevitData Revit { get; init; } = new();
    public FoundationEtabsData Etabs { get; init; } = new();
}

public class FoundationGeometry
{
    public double X1 { get; init; }
    public double Y1 { get; init; }
    public double X2 { get; init; }
    public double Y2 { get; init; }
    public double ThicknessMm { get; init; }
    public double DepthMm { get; init; }
    public double WidthMm { get; init; }
    public double LengthMm { get; init; }
    /// <summary>
    /// Unset, these take the first value of their enums, IsolatedFooting and Centerline.
    /// </summary>
    public FoundationType FoundationType { get; init; }
    public DrawReference DrawReference { get; init; }
    public List<BuilderPoint> PolygonPoints { get; init; } = new();
}

public class FoundationRevitData
{
    public string LevelName { get; init; } = string.Empty;
}

public class FoundationEtabsData
{
    public string StoryName { get; init; } = string.Empty;
}
