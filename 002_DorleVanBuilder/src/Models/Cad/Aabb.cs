namespace DorleVan.Builder.Models.Cad;

/// <summary>
/// An axis-aligned bounding box. <see cref="Empty"/> holds no point (its minimum lies above its maximum), so it is
/// the neutral start for <see cref="Union"/> and intersects nothing.
/// </summary>
public readonly struct Aabb
{
    public double MinX { get; }
    public double MinY { get; }
    public double MaxX { get; }
    public double MaxY { get; }

    public Aabb(double minX, double minY, double maxX, double maxY)
    {
        MinX = minX; MinY = minY; MaxX = maxX; MaxY = maxY;
    }

    public static Aabb Empty { get; } =
        new(double.PositiveInfinity, double.PositiveInfinity, double.NegativeInfinity, double.NegativeInfinity);

    public bool IsEmpty => MinX > MaxX || MinY > MaxY;

    /// <summary>0 for an empty box.</summary>
    public double Width => IsEmpty ? 0 : MaxX - MinX;
    public double Height => IsEmpty ? 0 : MaxY - MinY;

    /// <summary>The box around the points; <see cref="Empty"/> when there are none.</summary>
    public static Aabb FromPoints(IEnumerable<Vec2> points)
    {
        var b = Empty;
        foreach (var p in points)
            b = new Aabb(Math.Min(b.MinX, p.X), Math.Min(b.MinY, p.Y), Math.Max(b.MaxX, p.X), Math.Max(b.MaxY, p.Y));
        return b;
    }

    public Aabb Union(Aabb other) => new(Math.Min(MinX, other.MinX), Math.Min(MinY, other.MinY),
                                         Math.Max(MaxX, other.MaxX), Math.Max(MaxY, other.MaxY));

    /// <summary>True when the boxes overlap or touch; an empty box intersects nothing.</summary>
    public bool Intersects(Aabb other) =>
        MinX <= other.MaxX && other.MinX <= MaxX && MinY <= other.MaxY && other.MinY <= MaxY;
}
