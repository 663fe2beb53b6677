using DorleVan.Builder.Elements.Common;

namespace DorleVan.Builder.Elements.Loads;

/// <summary>
/// The canonical form of a line load definition at one placement.
/// </summary>
public class LineLoadElement : ElementBase
{
    public LineLoadGeometry Geometry { get; init; } = new();
    public string LoadPatternName { get; init; } = string.Empty;
    public double Value { get; init; }
    public string Unit { get; init; } = string.Empty;
    public string Direction { get; init; } = string.Empty;
}

public class LineLoadGeometry
{
    public double StartX { get; init; }
    public double StartY { get; init; }
    public double EndX { get; init; }
    public double EndY { get; init; }
}
