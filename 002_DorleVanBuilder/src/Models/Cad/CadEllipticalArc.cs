namespace DorleVan.Builder.Models.Cad;

using DorleVan.Builder.Models.Cad;

/// <summary>
/// An ellipse or elliptical arc, given by its center and two basis vectors (the half-axes). Only an arc has
/// endpoints; a full ellipse has none.
/// </summary>
public sealed class CadEllipticalArc : CadPrimitive
{
    public Vec2 Center { get; }
    public Vec2 BasisX { get; }
    public Vec2 BasisY { get; }
    public double StartParam { get; }
    public double EndParam { get; }
    /// <summary>A full ellipse; the end parameter is then unused.</summary>
    public bool IsFullEllipse { get; }
    /// <summary>+1 = counter-clockwise, −1 = clockwise (the angle-to-parameter orientation).</summary>
    public int OrientationSign { get; }

    public override CadEntityKind Kind => CadEntityKind.EllipticalArc;

    public CadEllipticalArc(Vec2 center, Vec2 basisX, Vec2 basisY, double startParam, double endParam, bool isFull,
        int orientationSign)
    {
        Center = center; BasisX = basisX; BasisY = basisY; StartParam = startParam; EndParam = endParam;
        IsFullEllipse = isFull; OrientationSign = orientationSign;
        // ComputeBounds reads the properties, so it must run after they are assigned. They are
        // get-only, so the box stays valid.
        Bounds = ComputeBounds();
    }

    public Vec2 PointAt(double t) => Center + BasisX * Math.Cos(t) + BasisY * Math.Sin(t);
    public Vec2 Start => PointAt(StartParam);
    public Vec2 End   => PointAt(EndParam);
    /// <summary>
    /// A full ellipse has no end parameter, so its midpoint is taken half a turn past the start.
    /// </summary>
    public double MidParam => StartParam + (IsFullEllipse ? Math.PI : CadAngles.Norm(EndParam - StartParam) * 0.5);
    public Vec2 Midpoint => PointAt(MidParam);

    public override IReadOnlyList<Vec2> Endpoints() => IsFullEllipse ? Array.Empty<Vec2>() : new[] { Start, End };

    // The bounding box covers the endpoints of an arc plus every x/y extremum that lies inside its sweep.
    private Aabb ComputeBounds()
    {
        var pts = new List<Vec2>();
        if (!IsFullEllipse) { pts.Add(Start); pts.Add(End); }
        // x(t) = BasisX.X·cos t + BasisY.X·sin t has zero slope where tan t = BasisY.X / BasisX.X,
        // so this angle and the one half a turn away are the x minimum and maximum.
        AddCritical(pts, Math.Atan2(BasisY.X, BasisX.X)); // x-extremes
        AddCritical(pts, Math.Atan2(BasisY.Y, BasisX.Y)); // y-extremes
        if (pts.Count == 0) pts.Add(Center);              // defensive — a vanishing arc
        return Aabb.FromPoints(pts);
    }

    /// <summary>Add the point(s) at `t0` (and its opposite) when inside the CCW sweep — the local extremum.</summary>
    private void AddCritical(List<Vec2> pts, double t0)
    {
        for (int k = 0; k < 2; k++)
        {
            // Each atan2 result gives one extremum; k = 1 adds the opposite one, π further on.
            double t = t0 + k * Math.PI;
            if (IsFullEllipse || CadAngles.InCcwSweep(t, StartParam, EndParam)) pts.Add(PointAt(t));
        }
    }

    /// <summary>The four local-axis parameters (0, π/2, π, 3π/2) that fall inside a partial arc's sweep — the snap
    /// candidates for Horizontal/Vertical (a full ellipse tests all four).</summary>
    public IEnumerable<Vec2> AxisCandidates()
    {
        for (int k = 0; k < 4; k++)
        {
            // These parameters land on the basis vectors: t = 0 gives Center + BasisX, and π/2
            // gives Center + BasisY.
            double a = k * Math.PI / 2.0;
            if (IsFullEllipse || CadAngles.InCcwSweep(a, StartParam, EndParam)) yield return PointAt(a);
        }
    }
}
