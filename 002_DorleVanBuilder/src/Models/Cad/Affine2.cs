namespace DorleVan.Builder.Models.Cad;

/// <summary>
/// A 2D affine map: x' = M11·x + M12·y + tx, y' = M21·x + M22·y + ty, so (M11, M21) is the image of the x axis.
/// </summary>
public readonly struct Affine2
{
    public double M11 { get; }
    public double M12 { get; }
    public double M21 { get; }
    public double M22 { get; }
    private readonly double _tx;
    private readonly double _ty;

    private Affine2(double m11, double m12, double m21, double m22, double tx, double ty)
    {
        M11 = m11; M12 = m12; M21 = m21; M22 = m22; _tx = tx; _ty = ty;
    }

    public static Affine2 Identity { get; } = new(1, 0, 0, 1, 0, 0);

    public static Affine2 Translation(double dx, double dy) => new(1, 0, 0, 1, dx, dy);

    public static Affine2 Scale(double sx, double sy) => new(sx, 0, 0, sy, 0, 0);

    /// <summary>Counter-clockwise rotation about the origin.</summary>
    public static Affine2 Rotation(double radians)
    {
        double c = Math.Cos(radians), s = Math.Sin(radians);
        return new Affine2(c, -s, s, c, 0, 0);
    }

    /// <summary>Negative for a mirroring map, zero for a collapsing one.</summary>
    public double Determinant => M11 * M22 - M12 * M21;

    /// <summary>
    /// This map after <paramref name="inner"/>: read right to left, <c>M.Compose(X)</c> applies X first.
    /// </summary>
    public Affine2 Compose(Affine2 inner) => new(
        M11 * inner.M11 + M12 * inner.M21, M11 * inner.M12 + M12 * inner.M22,
        M21 * inner.M11 + M22 * inner.M21, M21 * inner.M12 + M22 * inner.M22,
        M11 * inner._tx + M12 * inner._ty + _tx, M21 * inner._tx + M22 * inner._ty + _ty);

    public Vec2 ApplyPoint(Vec2 p) => new(M11 * p.X + M12 * p.Y + _tx, M21 * p.X + M22 * p.Y + _ty);

    /// <summary>The linear part only: directions and lengths ignore the translation.</summary>
    public Vec2 ApplyVector(Vec2 v) => new(M11 * v.X + M12 * v.Y, M21 * v.X + M22 * v.Y);
}
