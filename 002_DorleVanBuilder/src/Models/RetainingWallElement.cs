/*
 * Plain data record for a wall segment between a start point and an end point, with thickness,
 * height, level and material names. It raises no change notifications.
 */
using System;

namespace DorleVan.Builder.Models;

public class RetainingWallElement
{
    /// <summary>
    /// Defaults to a new GUID, but it has a public setter and can be replaced after construction.
    /// </summary>
    public string Id { get; set; } = Guid.NewGuid().ToString();
    public double StartX { get; set; }
    public double StartY { get; set; }
    public double EndX { get; set; }
    public double EndY { get; set; }
    public double ThicknessMm { get; set; } = 300;
    public double HeightMm { get; set; } = 4000;
    public string BaseLevelName { get; set; } = string.Empty;
    public string TopLevelName { get; set; } = string.Empty;
    public string MaterialName { get; set; } = string.Empty;
    public string WallLabelMode { get; set; } = "Auto Label";
}
