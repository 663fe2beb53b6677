using DorleVan.Builder.Elements.Common;

namespace DorleVan.Builder.Elements.RetainingWalls;

/// <summary>
/// The canonical form of the legacy <see cref="DorleVan.Builder.Models.RetainingWallElement"/>,
/// which the plans keep using. Common fields live on <see cref="ElementBase"/>.
/// </summary>
public class RetainingWallElement2 : ElementBase
{
    public RetainingWallGeometry Geometry { get; init; } = new();
    public RetainingWallRevitData Revit { get; init; } = new();
    public RetainingWallEtabsData Etabs { get; init; } = new();
}

public class RetainingWallGeometry
{
    public double StartX { get; init; }
    public double StartY { get; init; }
    public double EndX { get; init; }
    public double EndY { get; init; }
    public double ThicknessMm { get; init; }
    public double HeightMm { get; init; }
}

public class RetainingWallRevitData
{
    public string BaseLevel { get; init; } = string.Empty;
    public string TopLevel { get; init; } = string.Empty;
}

/// <summary>
/// Section names look like "VRWALL-250".
/// </summary>
public class RetainingWallEtabsData
{
    public string StoryName { get; init; } = string.Empty;
    public string SectionName { get; init; } = string.Empty;
}
