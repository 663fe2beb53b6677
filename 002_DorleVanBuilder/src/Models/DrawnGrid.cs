using System;

namespace DorleVan.Builder.Models;

/// <summary>
/// A grid line drawn on the plans between two points, beside the X/Y grids of
/// <see cref="BuilderGrid"/>. Ends are in metres.
/// </summary>
public class DrawnGrid
{
    public string Id { get; set; } = Guid.NewGuid().ToString();
    public string Name { get; set; } = string.Empty;
    public double X1 { get; set; }
    public double Y1 { get; set; }
    public double X2 { get; set; }
    public double Y2 { get; set; }
}
