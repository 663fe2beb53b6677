using DorleVan.Builder.Elements.Common;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.Elements.Beams;

/// <summary>
/// A beam on the plans; Identity.LevelId is its level. Common fields live on
/// <see cref="ElementBase"/>.
/// </summary>
public class BeamElement : ElementBase
{
    public BeamGeometry Geometry { get; init; } = new();
}

/// <summary>
/// Ends are plan coordinates in metres. Size defaults to 300 mm wide by 600 mm deep, as for
/// <see cref="StructureBeam"/>.
/// </summary>
public class BeamGeometry
{
    public double StartX { get; set; }
    public double StartY { get; set; }
    public double EndX { get; set; }
    public double EndY { get; set; }
    public double WidthMm { get; set; } = 300;
    public double DepthMm { get; set; } = 600;
    public BeamType BeamType { get; set; }
    public double OffsetMm { get; init; }
}
