namespace DorleVan.Builder.Models.Cad;

using DorleVan.Builder.Models.Cad;

/// <summary>
/// DorleVan Builder (WPF): one piece of NON-INTERACTIVE decoration a drawing carries, kept in
/// <see cref="CadGeometryStore.Visuals"/>.
/// </summary>
public abstract class CadVisual
{
    public string Layer { get; init; } = "0";
    /// <summary>Packed ARGB; light grey by default.</summary>
    public uint ColorArgb { get; init; } = 0xFF_CCCCCC;
    /// <summary>The authored entity kind's name.</summary>
    public string SourceType { get; init; } = "";
    public Aabb Bounds { get; protected set; }
    public abstract CadVisualKind Kind { get; }
}

/// <summary>Open or closed 2D polyline.</summary>
public sealed class CadVisualPolyline : CadVisual
{
    public IReadOnlyList<Vec2> Points { get; }
    public bool Closed { get; }

    public CadVisualPolyline(IReadOnlyList<Vec2> points, bool closed = false)
    {
        Points = points ?? Array.Empty<Vec2>();
        Closed = closed;
        Bounds = Aabb.FromPoints(Points);
    }

    public override CadVisualKind Kind => CadVisualKind.Polyline;
}

/// <summary>A filled area made of one or more rings; its bounds cover every ring, holes included.</summary>
public sealed class CadVisualFill : CadVisual
{
    public IReadOnlyList<IReadOnlyList<Vec2>> Rings { get; }

    public CadVisualFill(IReadOnlyList<IReadOnlyList<Vec2>> rings)
    {
        Rings = rings ?? Array.Empty<IReadOnlyList<Vec2>>();
        var b = Aabb.Empty;
        // Every ring is unioned, holes included.
        foreach (var ring in Rings) b = b.Union(Aabb.FromPoints(ring));
        Bounds = b;
    }

    public override CadVisualKind Kind => CadVisualKind.Fill;

    /// <summary>
    /// Even-odd ray-cast test over ALL rings: a point inside a hole ring is not covered.
    /// </summary>
    public bool CoversPoint(Vec2 p)
    {
        var covered = false;
        foreach (var ring in Rings)
        {
            var n = ring.Count;
            // Fewer than three vertices enclose no area.
            if (n < 3) continue;
            // b trails a, so the first edge runs from the last vertex to the first. This closes
            // the ring without a repeated vertex.
            for (int a = 0, b = n - 1; a < n; b = a++)
            {
                var pa = ring[a];
                var pb = ring[b];
                // Only edges that straddle the horizontal line through p count. Because the test
                // is strict on both ends, a vertex at exactly p.Y is counted once. Horizontal
                // edges are skipped, so the division below never divides by zero.
                if ((pa.Y > p.Y) == (pb.Y > p.Y)) continue;
                var xAtY = (pb.X - pa.X) * (p.Y - pa.Y) / (pb.Y - pa.Y) + pa.X;
                // The flag is not reset per ring. A point inside an outer ring and one hole flips
                // twice and ends uncovered.
                if (p.X < xAtY) covered = !covered;
            }
        }
        return covered;
    }
}

/// <summary>A text note: insertion point, cap height, rotation, and width factor, sized in WORLD units.</summary>
public sealed class CadVisualText : CadVisual
{
    public string Text { get; }
    public Vec2 Position { get; }
    public double Height { get; }         // world units — the authored cap height
    public double Rotation { get; }       // CCW radians
    public double WidthFactor { get; }    // 1.0 = unspecified/native

    public CadVisualText(string text, Vec2 position, double height, double rotation, double widthFactor)
    {
        Text = text ?? ""; Position = position; Height = height; Rotation = rotation;
        // A zero or negative width factor falls back to 1.0.
        WidthFactor = widthFactor <= 0 ? 1.0 : widthFactor;
        // Rough footprint (height × advance-ish × rotated): 0.6·h advance per glyph along the row
        var adv = Text.Length * height * 0.6 * WidthFactor;
        var h = Math.Abs(height);
        var along = new Vec2(Math.Cos(rotation), Math.Sin(rotation));
        // This is the baseline direction turned 90° counter-clockwise, so the box rises from the
        // baseline.
        var across = new Vec2(-Math.Sin(rotation), Math.Cos(rotation));
        var p0 = position; var p1 = position + along * adv;
        var p2 = position + along * adv + across * h; var p3 = position + across * h;
        // These are the four corners of the rotated text rectangle. The bounds are the
        // axis-aligned box around them.
        Bounds = Aabb.FromPoints(new[] { p0, p1, p2, p3 });
    }

    public override CadVisualKind Kind => CadVisualKind.Text;
}
