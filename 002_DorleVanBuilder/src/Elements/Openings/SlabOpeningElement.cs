using DorleVan.Builder.Elements.Common;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.Elements.Openings;

/// <summary>
/// The canonical form of <see cref="SlabOpening"/>: identity, display and geometry only.
/// </summary>
public class SlabOpeningElement : ElementBase
{
    public SlabOpeningGeometry Geometry { get; init; } = new();
}

public class SlabOpeningGeometry
{
    public List<BuilderPoint> Points { get; init; } = new();
    public SlabDrawingMode DrawingMode { get; init; }
    public string ParentSlabId { get; init; } = string.Empty;
}
