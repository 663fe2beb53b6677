using DorleVan.Builder.Elements.Common;

namespace DorleVan.Builder.Elements.Piles;

/// <summary>
/// A pile on the plans, the canonical form of <see cref="DorleVan.Builder.Models.PileElement"/>.
/// Common fields live on <see cref="ElementBase"/>.
/// </summary>
public class PileElement : ElementBase
{
    public PileGeometry Geometry { get; init; } = new();
    public PileRevitData Revit { get; init; } = new();
    public PileEtabsData Etabs { get; init; } = new();
}

/// <summary>
/// The centre is in metres, the sizes in millimetres. BaseReferenceLevelId is set together with
/// Identity.LevelId.
/// </summary>
public class PileGeometry
{
    public double X { get; set; }
    public double Y { get; set; }
    public double DiameterMm { get; set; }
    public double LengthMm { get; set; }
    public string BaseReferenceLevelId { get; set; } = string.Empty;
}

public class PileRevitData
{
    public string LevelName { get; init; } = string.Empty;
}

/// <summary>
/// Section names look like "VPILE-DIA600".
/// </summary>
public class PileEtabsData
{
    public string StoryName { get; init; } = string.Empty;
    public string SectionName { get; init; } = string.Empty;
}
