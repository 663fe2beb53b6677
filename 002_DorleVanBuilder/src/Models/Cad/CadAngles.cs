namespace DorleVan.Builder.Models.Cad;

/// <summary>Angle helpers in radians; sweeps run counter-clockwise from start to end.</summary>
public static class CadAngles
{
    public const double TwoPi = 2.0 * Math.PI;

    /// <summary>The angle brought into [0, 2π).</summary>
    public static double Norm(double angle)
    {
        double r = angle % TwoPi;
        return r < 0 ? r + TwoPi : r;
    }

    /// <summary>
    /// True when <paramref name="angle"/> lies on the counter-clockwise sweep from <paramref name="start"/> to
    /// <paramref name="end"/>, both ends included (with a rounding slack of 1e-12 rad).
    /// </summary>
    public static bool InCcwSweep(double angle, double start, double end) =>
        Norm(angle - start) <= Norm(end - start) + 1e-12;
}
