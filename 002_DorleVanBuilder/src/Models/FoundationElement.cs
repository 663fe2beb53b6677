using System;
using System.Collections.Generic;

namespace DorleVan.Builder.Models;

/// <summary>
/// Plain data with no change notification; the plans store foundations in this form. Corners are
/// plan coordinates in metres. Isolated footings and pile caps use the two corners, strip footings
/// the line from corner 1 to corner 2 with ThicknessMm as its width, and a raft its PolygonPoints.
/// </summary>
public class FoundationElement
{
    public string Id { get; set; } = Guid.NewGuid().ToString();
    public string LevelName { get; set; } = string.Empty;
    public double X1 { get; set; }
    public double Y1 { get; set; }
    public double X2 { get; set; }
    public double Y2 { get; set; }
    public double ThicknessMm { get; set; }
    public double DepthMm { get; set; }
    public double WidthMm { get; set; }
    public double LengthMm { get; set; }
    public FoundationType FoundationType { get; set; }
    public DrawReference DrawReference { get; set; }
    public string MaterialName { get; set; } = string.Empty;
    public List<BuilderPoint> PolygonPoints { get; set; } = new List<BuilderPoint>();
}
