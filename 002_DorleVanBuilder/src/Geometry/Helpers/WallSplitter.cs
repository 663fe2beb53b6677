/*
 * Finds where a segment crosses a set of walls and returns the crossing points ordered from start
 * to end, ready to cut the segment. SplitSegmentByWalls tests each wall with TryIntersect and
 * drops crossings near either end. It then sorts the crossings and thins out those that bunch
 * together, using 0.02 for both limits.
 */
using System;
using System.Collections.Generic;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.Geometry.Helpers;

public static class WallSplitter
{
    private const double ParallelEps = 1e-12;

    private const double MinSegLenM = 0.02;

    /// <summary>
    /// Returns only interior cut points, never start or end; a zero-length segment gives an empty
    /// list.
    /// </summary>
    public static List<BuilderPoint> SplitSegmentByWalls(BuilderPoint start, BuilderPoint end, IEnumerable<DivideWall> walls)
    {
        List<BuilderPoint> result = new List<BuilderPoint>();
        double x1 = start.X;
        double y1 = start.Y;
        double x2 = end.X;
        double y2 = end.Y;
        double dx = x2 - x1;
        double dy = y2 - y1;
        double lengthSq = dx * dx + dy * dy;
        if (lengthSq < 1E-12)
        {
            return result;
        }

        double length = Math.Sqrt(lengthSq);
        List<(double T, double X, double Y)> hits = new List<(double T, double X, double Y)>();
        foreach (DivideWall wall in walls)
        {
            double wallDx = wall.Bx - wall.Ax;
            double wallDy = wall.By - wall.Ay;
            // Zero-length walls and walls parallel or collinear with the segment give no crossing.
            if (wallDx * wallDx + wallDy * wallDy < 1E-12 || !TryIntersect(x1, y1, x2, y2, wall.Ax, wall.Ay, wall.Bx, wall.By, out var ix, out var iy))
            {
                continue;
            }

            // T is distance from start along the segment, not a 0–1 fraction, so the 0.02 limits
            // are lengths. On a segment of length 3, a hit at 2.99 is dropped because it exceeds
            // 2.98.
            double t = ((ix - x1) * dx + (iy - y1) * dy) / length;
            if (!(t < 0.02) && !(t > length - 0.02))
            {
                hits.Add((t, ix, iy));
            }
        }

        hits.Sort((first, second) => first.T.CompareTo(second.T));
        double lastT = double.NegativeInfinity;
        // Each hit is compared with the last kept hit, not the last seen one: hits at 1.0, 1.015
        // and 1.03 keep 1.0 and 1.03.
        foreach (var hit in hits)
        {
            if (!(hit.T - lastT < 0.02))
            {
                result.Add(new BuilderPoint(hit.X, hit.Y, 0.0));
                lastT = hit.T;
            }
        }

        return result;
    }

    /// <summary>
    /// Solves start + t·(end−start) = wallStart + u·(wallEnd−wallStart); both must lie in [0,1]
    /// inclusive, so touching an endpoint counts as a crossing.
    /// </summary>
    private static bool TryIntersect(double x1, double y1, double x2, double y2, double x3, double y3, double x4, double y4, out double ix, out double iy)
    {
        ix = (iy = 0.0);
        double dx1 = x2 - x1;
        double dy1 = y2 - y1;
        double dx2 = x4 - x3;
        double dy2 = y4 - y3;
        double denominator = dx1 * dy2 - dy1 * dx2;
        if (Math.Abs(denominator) < 1E-12)
        {
            return false;
        }

        double t = ((x3 - x1) * dy2 - (y3 - y1) * dx2) / denominator;
        double u = ((x3 - x1) * dy1 - (y3 - y1) * dx1) / denominator;
        if (t < 0.0 || t > 1.0)
        {
            return false;
        }

        if (u < 0.0 || u > 1.0)
        {
            return false;
        }

        ix = x1 + t * dx1;
        iy = y1 + t * dy1;
        return true;
    }

    public readonly record struct DivideWall(string Id, double Ax, double Ay, double Bx, double By);
}
