/*
 * Derives a circle's bounding square, a point-inside test and four compass points from a center
 * and a size value. All three derive the circle's radius from the same half extent that
 * ToHalfExtent computes.
 */
using DorleVan.Builder.Models;

namespace DorleVan.Builder.Geometry.Helpers;

/// <summary>
/// Geometry helpers for circles represented by a center point and a size value.
/// </summary>
public static class CircleGeometry
{
    /// <summary>
    /// The half extent is the size divided by 2000, so a size of 1000 gives 0.5.
    /// </summary>
    public static double ToHalfExtent(double size) => size / 2000.0;

    public static BoundingBox CreateBounds(double centerX, double centerY, double size)
    {
        double half = ToHalfExtent(size);
        return new BoundingBox(centerX - half, centerY - half, centerX + half, centerY + half);
    }

    public static bool IsWithinRadius(double centerX, double centerY, double size, double x, double y, double tolerance = 0)
    {
        double radius = ToHalfExtent(size) + tolerance;
        // A negative tolerance larger than the half extent would make the radius negative;
        // squaring it would hide that, so the method returns false instead.
        if (radius < 0)
            return false;
        double dx = x - centerX;
        double dy = y - centerY;
        // Squared distances are compared, so no square root is needed, and points exactly on the
        // circle count as inside.
        return dx * dx + dy * dy <= radius * radius;
    }

    public static BuilderPoint[] GetCardinalPoints(double centerX, double centerY, double size)
    {
        double half = ToHalfExtent(size);
        // The points are ordered +Y, +X, −Y, −X from the center, all with Z 0.
        return new[]
        {
            new BuilderPoint(centerX, centerY + half, 0),
            new BuilderPoint(centerX + half, centerY, 0),
            new BuilderPoint(centerX, centerY - half, 0),
            new BuilderPoint(centerX - half, centerY, 0)
        };
    }
}
