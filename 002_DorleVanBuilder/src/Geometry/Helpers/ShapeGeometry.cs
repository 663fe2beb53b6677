/*
 * Provides plain 2D helpers for polygons on the XY plane that return BuilderPoint values with Z
 * set to 0. They build rectangle corners and offset strip outlines, and they derive edges, vertex
 * averages and bounding boxes from point lists. They also test whether a point lies inside a
 * polygon, where points on an edge count as inside. The methods share no state apart from the 1e-9
 * tolerance.
 */
using DorleVan.Builder.Models;

namespace DorleVan.Builder.Geometry.Helpers;

public static class ShapeGeometry
{
    private const double Tolerance = 1e-9;

    public static BuilderPoint[] CreateRectangleCorners(double x1, double y1, double x2, double y2)
    {
        // Sorting the inputs lets either diagonal pair of corners be passed. The result always
        // starts at (minX, minY) and runs through (maxX, minY), (maxX, maxY) and (minX, maxY).
        double minX = Math.Min(x1, x2);
        double maxX = Math.Max(x1, x2);
        double minY = Math.Min(y1, y2);
        double maxY = Math.Max(y1, y2);

        return new[]
        {
            new BuilderPoint(minX, minY, 0.0),
            new BuilderPoint(maxX, minY, 0.0),
            new BuilderPoint(maxX, maxY, 0.0),
            new BuilderPoint(minX, maxY, 0.0)
        };
    }

    public static BuilderPoint[] CreateLineOutline(double startX, double startY, double endX, double endY, double widthMm)
    {
        double dx = endX - startX;
        double dy = endY - startY;
        double length = Math.Sqrt(dx * dx + dy * dy);
        // A zero-length or near-zero-length segment has no direction, so it returns an empty array
        // instead of dividing by zero.
        if (length < 1e-10) return Array.Empty<BuilderPoint>();

        // (−dy, dx)/length is the unit normal pointing left of the direction from start to end.
        // For example, (0,0)→(2,0) with widthMm 200 gives normal (0,1), offset 0.1 and corners
        // (0,0.1), (2,0.1), (2,−0.1), (0,−0.1).
        double ux = -dy / length;
        double uy = dx / length;
        double offset = widthMm / 2000.0;

        return new[]
        {
            new BuilderPoint(startX + ux * offset, startY + uy * offset, 0.0),
            new BuilderPoint(endX + ux * offset, endY + uy * offset, 0.0),
            new BuilderPoint(endX - ux * offset, endY - uy * offset, 0.0),
            new BuilderPoint(startX - ux * offset, startY - uy * offset, 0.0)
        };
    }

    /// <summary>
    /// Returns half the value in meters, so 600 gives 0.3.
    /// </summary>
    public static double ToMeters(double diameterMm) => diameterMm / 2000.0;

    public static BuilderPoint GetMidPoint(double x1, double y1, double x2, double y2) =>
        new((x1 + x2) / 2, (y1 + y2) / 2, 0.0);

    public static (BuilderPoint Start, BuilderPoint End)[] GetPolygonEdges(IReadOnlyList<BuilderPoint> points)
    {
        // The last edge wraps back to the first point. With exactly two points this gives two
        // opposite edges, A→B and B→A.
        if (points.Count < 2) return Array.Empty<(BuilderPoint, BuilderPoint)>();
        int count = points.Count;
        var edges = new (BuilderPoint Start, BuilderPoint End)[count];
        for (int i = 0; i < count; i++)
        {
            edges[i] = (points[i], points[(i + 1) % count]);
        }
        return edges;
    }

    public static BuilderPoint GetCentroid(IReadOnlyList<BuilderPoint> points)
    {
        // An empty list gives the origin. Otherwise the result is the plain average of the
        // vertices, not the area centroid.
        if (points.Count == 0) return new BuilderPoint(0, 0, 0);
        double cx = 0, cy = 0;
        foreach (var p in points)
        {
            cx += p.X;
            cy += p.Y;
        }
        return new BuilderPoint(cx / points.Count, cy / points.Count, 0);
    }

    public static BoundingBox GetBoundingBox(IReadOnlyList<BuilderPoint> points)
    {
        // An empty list gives an all-zero box. Otherwise the box starts from the first point, so
        // it never keeps a bound that is not a real coordinate.
        if (points.Count == 0) return new BoundingBox(0, 0, 0, 0);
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

    public static bool ContainsPoint(IReadOnlyList<BuilderPoint> polygon, double px, double py)
    {
        int count = polygon.Count;
        if (count < 3) return false;

        // The first pass reports true for points on the boundary. Degenerate edges are compared
        // against their vertex, and other edges count when the perpendicular distance is at most
        // 1e-9 (cross² ≤ 1e-18·length²) and the projection t falls within [−1e-9, 1+1e-9].
        for (int i = 0, j = count - 1; i < count; j = i++)
        {
            double xa = polygon[j].X, ya = polygon[j].Y;
            double xb = polygon[i].X, yb = polygon[i].Y;
            double ex = xb - xa;
            double ey = yb - ya;
            double lengthSq = ex * ex + ey * ey;
            if (lengthSq < 1e-18)
            {
                if (Math.Abs(px - xa) < Tolerance && Math.Abs(py - ya) < Tolerance)
                {
                    return true;
                }
            }
            else
            {
                double cross = ex * (py - ya) - ey * (px - xa);
                if (cross * cross <= 1e-18 * lengthSq)
                {
                    double t = ((px - xa) * ex + (py - ya) * ey) / lengthSq;
                    if (t >= -Tolerance && t <= 1.000000001)
                    {
                        return true;
                    }
                }
            }
        }

        bool inside = false;
        for (int i = 0, j = count - 1; i < count; j = i++)
        {
            double xi = polygon[i].X, yi = polygon[i].Y;
            double xj = polygon[j].X, yj = polygon[j].Y;
            // This is an even-odd ray cast toward +X. The first condition requires yi and yj to
            // lie on opposite sides of py, so they can never be equal and the division is defined.
            if (((yi > py) != (yj > py)) && (px < (xj - xi) * (py - yi) / (yj - yi) + xi))
            {
                inside = !inside;
            }
        }
        return inside;
    }
}
