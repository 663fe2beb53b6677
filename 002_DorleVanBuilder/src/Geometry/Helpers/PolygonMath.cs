/*
 * Computes per-polygon values for a list of vertices: edges, vertex average, bounding box, edge
 * midpoints and shoelace signed area. Every method treats the list as a closed ring, so the last
 * vertex joins back to the first. Points built here have Z set to 0. Each method has its own
 * fallback for short lists: an empty array, the origin, an all-zero box or an area of 0.
 */
using DorleVan.Builder.Models;

namespace DorleVan.Builder.Geometry.Helpers;

/// <summary>
/// Shared geometry calculations for polygon-based building elements.
/// </summary>
public static class PolygonMath
{
    public static (BuilderPoint A, BuilderPoint B)[] GetEdges(IReadOnlyList<BuilderPoint> points)
    {
        // With exactly two points the wrap yields two edges, A→B and B→A.
        if (points.Count < 2) return Array.Empty<(BuilderPoint, BuilderPoint)>();
        int n = points.Count;
        var result = new (BuilderPoint, BuilderPoint)[n];
        for (int i = 0; i < n; i++)
            result[i] = (points[i], points[(i + 1) % n]);
        return result;
    }

    /// <summary>
    /// This is the plain mean of the vertices, not the area-weighted centroid, and it returns the
    /// origin for an empty list.
    /// </summary>
    public static BuilderPoint GetCentroid(IReadOnlyList<BuilderPoint> points)
    {
        if (points.Count == 0) return new BuilderPoint(0, 0, 0);
        double cx = 0, cy = 0;
        foreach (var p in points) { cx += p.X; cy += p.Y; }
        return new BuilderPoint(cx / points.Count, cy / points.Count, 0);
    }

    public static BoundingBox GetBounds(IReadOnlyList<BuilderPoint> points)
    {
        if (points.Count == 0) return new BoundingBox(0, 0, 0, 0);
        // The extremes start at the first point, so comparing it again in the loop changes
        // nothing.
        double minX = points[0].X, minY = points[0].Y, maxX = points[0].X, maxY = points[0].Y;
        foreach (var p in points)
        {
            if (p.X < minX) minX = p.X;
            if (p.X > maxX) maxX = p.X;
            if (p.Y < minY) minY = p.Y;
            if (p.Y > maxY) maxY = p.Y;
        }

        return new BoundingBox(minX, minY, maxX, maxY);
    }

    public static BuilderPoint[] GetEdgeMidpoints(IReadOnlyList<BuilderPoint> points)
    {
        if (points.Count < 2) return Array.Empty<BuilderPoint>();
        int n = points.Count;
        var mids = new BuilderPoint[n];
        for (int i = 0; i < n; i++)
        {
            var p1 = points[i];
            var p2 = points[(i + 1) % n];
            // With two points both midpoints coincide, because both edges join the same pair.
            mids[i] = new BuilderPoint((p1.X + p2.X) / 2.0, (p1.Y + p2.Y) / 2.0, 0);
        }
        return mids;
    }

    /// <summary>
    /// Shoelace formula: the sign gives the winding, positive for counterclockwise in a Y-up frame.
    /// The unit square (0,0),(1,0),(1,1),(0,1) sums 0+1+1+0=2, giving 1.
    /// </summary>
    public static double GetSignedArea(IReadOnlyList<BuilderPoint> points)
    {
        if (points.Count < 3) return 0;
        double area = 0;
        int n = points.Count;
        for (int i = 0; i < n; i++)
        {
            var p1 = points[i];
            var p2 = points[(i + 1) % n];
            area += p1.X * p2.Y - p2.X * p1.Y;
        }

        return area / 2.0;
    }
}
