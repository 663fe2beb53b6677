/*
 * Static helpers over a polygon given as a list of points and treated as a closed ring, so the
 * last point joins back to the first through index (i + 1) % n. Edges, edge midpoints and the
 * shoelace area all walk that same wrap. IsSimple builds on SignedArea and on a strict
 * segment-crossing test made from Orientation. Only X and Y are read, and any point these helpers
 * return has Z = 0.
 */
using DorleVan.Builder.Models;

namespace DorleVan.Builder.Geometry.Helpers;

/// <summary>
/// Closed-polygon helpers: edge tuples, centroid, bounding box, edge midpoints, signed area and simplicity.
/// </summary>
public static class PolygonGeometry
{
    /// <summary>
    /// Returns n edges for n points, including the closing edge. With exactly two points this gives
    /// A to B and B to A, and fewer than two points give an empty array.
    /// </summary>
    public static (BuilderPoint A, BuilderPoint B)[] GetEdges(IReadOnlyList<BuilderPoint> polygon)
    {
        if (polygon.Count < 2)
        {
            return Array.Empty<(BuilderPoint A, BuilderPoint B)>();
        }

        int n = polygon.Count;
        var edges = new (BuilderPoint A, BuilderPoint B)[n];
        for (int i = 0; i < n; i++)
        {
            edges[i] = (polygon[i], polygon[(i + 1) % n]);
        }

        return edges;
    }

    /// <summary>Vertex mean centroid.</summary>
    public static BuilderPoint Centroid(IReadOnlyList<BuilderPoint> polygon)
    {
        // An empty list returns the origin instead of dividing by zero. The vertex mean differs
        // from the area centroid when vertices are spread unevenly; for example, extra points
        // along one side pull it toward that side.
        if (polygon.Count == 0)
        {
            return new BuilderPoint(0, 0, 0);
        }

        double cx = 0;
        double cy = 0;
        foreach (BuilderPoint p in polygon)
        {
            cx += p.X;
            cy += p.Y;
        }

        return new BuilderPoint(cx / polygon.Count, cy / polygon.Count, 0);
    }

    /// <summary>Axis-aligned bounds of all points.</summary>
    public static BoundingBox GetBounds(IReadOnlyList<BuilderPoint> points)
    {
        // Seeding with the first point keeps a single point's box degenerate at that point. An
        // empty input returns an all-zero box.
        if (points.Count == 0)
        {
            return new BoundingBox(0, 0, 0, 0);
        }

        double minX = points[0].X;
        double minY = points[0].Y;
        double maxX = points[0].X;
        double maxY = points[0].Y;
        foreach (BuilderPoint p in points)
        {
            if (p.X < minX)
            {
                minX = p.X;
            }

            if (p.X > maxX)
            {
                maxX = p.X;
            }

            if (p.Y < minY)
            {
                minY = p.Y;
            }

            if (p.Y > maxY)
            {
                maxY = p.Y;
            }
        }

        return new BoundingBox(minX, minY, maxX, maxY);
    }

    /// <summary>
    /// Midpoints of successive edges of a closed ring: <c>((P_i + P_{i+1}) / 2)</c> for every
    /// <c>i</c>.
    /// </summary>
    public static BuilderPoint[] GetEdgeMidpoints(IReadOnlyList<BuilderPoint> polygon)
    {
        // Like GetEdges, this includes the closing edge, so n points give n midpoints.
        if (polygon.Count < 2)
        {
            return Array.Empty<BuilderPoint>();
        }

        int n = polygon.Count;
        var mids = new BuilderPoint[n];
        for (int i = 0; i < n; i++)
        {
            BuilderPoint a = polygon[i];
            BuilderPoint b = polygon[(i + 1) % n];
            mids[i] = new BuilderPoint((a.X + b.X) / 2.0, (a.Y + b.Y) / 2.0, 0);
        }

        return mids;
    }

    /// <summary>
    /// Signed shoelace area: half of <c>sum_i (x_i * y_{i+1} - x_{i+1} * y_i)</c>. Positive for
    /// counter-clockwise winding, negative for clockwise.
    /// </summary>
    public static double SignedArea(IReadOnlyList<BuilderPoint> polygon)
    {
        // For the unit square (0,0), (1,0), (1,1), (0,1) the terms are 0, 1, 1 and 0, summing to 2
        // for an area of 1. The reversed order gives -1.
        if (polygon.Count < 3)
        {
            return 0.0;
        }

        int n = polygon.Count;
        double area2 = 0.0;
        for (int i = 0; i < n; i++)
        {
            BuilderPoint a = polygon[i];
            BuilderPoint b = polygon[(i + 1) % n];
            area2 += a.X * b.Y - b.X * a.Y;
        }

        return area2 / 2.0;
    }

    /// <summary>
    /// True when the polygon has at least three points, a non-zero area and no two non-adjacent
    /// edges that properly cross each other.
    /// </summary>
    public static bool IsSimple(IReadOnlyList<BuilderPoint> polygon)
    {
        if (polygon == null || polygon.Count < 3)
        {
            return false;
        }

        // A near-zero area rejects collinear or degenerate rings before the crossing test, because
        // their edges only overlap and never properly cross.
        if (Math.Abs(SignedArea(polygon)) <= 1e-9)
        {
            return false;
        }

        int n = polygon.Count;
        for (int i = 0; i < n; i++)
        {
            BuilderPoint a1 = polygon[i];
            BuilderPoint a2 = polygon[(i + 1) % n];
            for (int j = i + 1; j < n; j++)
            {
                // Adjacent edges share a vertex and are skipped. The second test catches the wrap
                // pair formed by the last edge and edge 0, where i = 0 and j = n - 1.
                if ((i + 1) % n == j || (j + 1) % n == i)
                {
                    continue;
                }

                BuilderPoint b1 = polygon[j];
                BuilderPoint b2 = polygon[(j + 1) % n];
                if (SegmentsCross(a1, a2, b1, b2))
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// The strict sign tests count only proper crossings. Touching at an endpoint, a vertex lying
    /// on another edge and collinear overlap all return false, so such rings are not rejected here.
    /// </summary>
    private static bool SegmentsCross(BuilderPoint a1, BuilderPoint a2, BuilderPoint b1, BuilderPoint b2)
    {
        double o1 = Orientation(b1, b2, a1);
        double o2 = Orientation(b1, b2, a2);
        double o3 = Orientation(a1, a2, b1);
        double o4 = Orientation(a1, a2, b2);
        return ((o1 > 0 && o2 < 0) || (o1 < 0 && o2 > 0)) && ((o3 > 0 && o4 < 0) || (o3 < 0 && o4 > 0));
    }

    /// <summary>
    /// Twice the signed area of triangle abc: positive when c lies left of a to b, negative when
    /// right, and zero when the three points are collinear.
    /// </summary>
    private static double Orientation(BuilderPoint a, BuilderPoint b, BuilderPoint c)
    {
        return (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X);
    }
}
