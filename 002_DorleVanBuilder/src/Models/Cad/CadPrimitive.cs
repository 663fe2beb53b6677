namespace DorleVan.Builder.Models.Cad;

/// <summary>
/// DorleVan Builder (WPF): one snappable piece of an imported drawing, kept in
/// <see cref="CadGeometryStore.Primitives"/>. Each subclass sets <see cref="Bounds"/> in its constructor.
/// </summary>
public abstract class CadPrimitive
{
    /// <summary>Import order number.</summary>
    public int Id { get; init; }
    /// <summary>The source entity's handle; empty for pieces derived from a larger entity.</summary>
    public string SourceHandle { get; init; } = "";
    /// <summary>The chain of block names it was expanded from ("" in model space).</summary>
    public string SourceBlock { get; init; } = "";
    public string Layer { get; init; } = "0";
    /// <summary>Packed ARGB; light grey by default.</summary>
    public uint ColorArgb { get; init; } = 0xFF_CCCCCC;
    public Aabb Bounds { get; protected set; }
    public abstract CadEntityKind Kind { get; }

    /// <summary>The open ends; none for a closed curve.</summary>
    public abstract IReadOnlyList<Vec2> Endpoints();
}

/// <summary>A straight segment from A to B.</summary>
public sealed class CadLine : CadPrimitive
{
    public Vec2 A { get; }
    public Vec2 B { get; }
    public Vec2 Midpoint => (A + B) * 0.5;

    public override CadEntityKind Kind => CadEntityKind.Line;

    public CadLine(Vec2 a, Vec2 b)
    {
        A = a; B = b;
        Bounds = Aabb.FromPoints(new[] { a, b });
    }

    public override IReadOnlyList<Vec2> Endpoints() => new[] { A, B };
}

/// <summary>A full circle.</summary>
public sealed class CadCircle : CadPrimitive
{
    public Vec2 Center { get; }
    public double Radius { get; }

    public override CadEntityKind Kind => CadEntityKind.Circle;

    public CadCircle(Vec2 center, double radius)
    {
        Center = center; Radius = radius;
        Bounds = new Aabb(center.X - radius, center.Y - radius, center.X + radius, center.Y + radius);
    }

    public override IReadOnlyList<Vec2> Endpoints() => Array.Empty<Vec2>();
}

/// <summary>A circular arc running counter-clockwise from StartAngle to EndAngle (radians).</summary>
public sealed class CadArc : CadPrimitive
{
    public Vec2 Center { get; }
    public double Radius { get; }
    public double StartAngle { get; }
    public double EndAngle { get; }

    public override CadEntityKind Kind => CadEntityKind.Arc;

    public CadArc(Vec2 center, double radius, double startAngle, double endAngle)
    {
        Center = center; Radius = radius; StartAngle = startAngle; EndAngle = endAngle;
        // The box covers both ends and every axis point (0, π/2, π, 3π/2) inside the sweep.
        var pts = new List<Vec2> { Start, End };
        for (int k = 0; k < 4; k++)
        {
            double a = k * Math.PI / 2.0;
            if (CadAngles.InCcwSweep(a, StartAngle, EndAngle)) pts.Add(PointAt(a));
        }
        Bounds = Aabb.FromPoints(pts);
    }

    public Vec2 PointAt(double angle) => Center + new Vec2(Math.Cos(angle), Math.Sin(angle)) * Radius;
    public Vec2 Start => PointAt(StartAngle);
    public Vec2 End => PointAt(EndAngle);
    public Vec2 Midpoint => PointAt(StartAngle + CadAngles.Norm(EndAngle - StartAngle) * 0.5);

    public override IReadOnlyList<Vec2> Endpoints() => new[] { Start, End };
}
