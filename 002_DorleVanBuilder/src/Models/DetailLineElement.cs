using System;

namespace DorleVan.Builder.Models;

/// <summary>
/// A drafting line drawn on one level; it is no structural element. Ends are in metres.
/// </summary>
public class DetailLineElement
{
    public string Id { get; set; } = Guid.NewGuid().ToString();
    public string Name { get; set; } = string.Empty;
    public string LevelName { get; set; } = string.Empty;
    public double StartX { get; set; }
    public double StartY { get; set; }
    public double EndX { get; set; }
    public double EndY { get; set; }
}
