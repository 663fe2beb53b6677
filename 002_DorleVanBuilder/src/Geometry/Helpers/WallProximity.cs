/*
 * Finds which wall a point lies near and where on that wall it attaches. FindNearestWall measures
 * each wall as a thick outline from WallMath.ComputeCorners via DistanceToWall and keeps the
 * closest wall within tolerance. It then projects the point onto that wall's centreline A–B with
 * ClosestPointOnWall. So the distance test includes thickness, but the returned point always lies
 * on the centreline.
 */
using System;
using System.Collections.Generic;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.Geometry.Helpers;

public static class WallProximity
{
    public const double DefaultToleranceM = 0.05;

    private const double ParallelEps = 1e-12;

    /// <summary>
    /// Zero-length walls are skipped. Distances within 1e-12 count as equal, and the
    /// ordinal-smaller Id wins, so list order does not change the result. Returns null when the
    /// list is empty or no wall is within toleranceM plus 1e-12.
    /// </summary>
    public static (double V1X, double V1Y, string WallId)? FindNearestWall(double x, double y, IReadOnlyList<ConnWall> walls, double toleranceM = 0.05)
    {
        double bestDistance = double.MaxValue;
        ConnWall bestWall = default(ConnWall);
        bool found = false;
        foreach (ConnWall wall in walls)
        {
            double dx = wall.Bx - wall.Ax;
            double dy = wall.By - wall.Ay;
            if (dx * dx + dy * dy < 1E-12)
            {
                continue;
            }

            double distance = DistanceToWall(x, y, wall);
            if (distance > toleranceM + 1E-12)
            {
                continue;
            }

            if (!found || distance < bestDistance - 1E-12 || (Math.Abs(distance - bestDistance) <= 1E-12 && string.CompareOrdinal(wall.Id, bestWall.Id) < 0))
            {
                bestDistance = distance;
                bestWall = wall;
                found = true;
            }
        }

        if (!found)
        {
            return null;
        }

        var (closestX, closestY) = ClosestPointOnWall(x, y, bestWall);
        return (V1X: closestX, V1Y: closestY, WallId: bestWall.Id);
    }

    public static double DistanceToWall(double x, double y, ConnWall wall)
    {
        // With no corners, the distance falls back to the straight distance to endpoint A.
        BuilderPoint[] corners = WallMath.ComputeCorners(wall.Ax, wall.Ay, wall.Bx, wall.By, wall.ThicknessMm);
        if (corners.Length == 0)
        {
            return Math.Sqrt((x - wall.Ax) * (x - wall.Ax) + (y - wall.Ay) * (y - wall.Ay));
        }

        // A point inside the outline counts as distance 0; otherwise the result is the smallest
        // distance to any outline edge.
        if (IsInsidePolygon(x, y, corners))
        {
            return 0.0;
        }

        double minDistance = double.MaxValue;
        for (int i = 0; i < corners.Length; i++)
        {
            BuilderPoint start = corners[i];
            BuilderPoint end = corners[(i + 1) % corners.Length];
            double distance = DistanceToSegment(x, y, start.X, start.Y, end.X, end.Y);
            if (distance < minDistance)
            {
                minDistance = distance;
            }
        }

        return minDistance;
    }

    /// <summary>
    /// Projects onto the centreline and clamps t to [0,1] so the point stays between A and B.
    /// Example: wall (0,0)-(4,0) and point (1, 0.03) give t = 0.25 and (1, 0); point (5, 0) clamps
    /// to (4, 0).
    /// </summary>
    public static (double X, double Y) ClosestPointOnWall(double x, double y, ConnWall wall)
    {
        double dx = wall.Bx - wall.Ax;
        double dy = wall.By - wall.Ay;
        double lengthSq = dx * dx + dy * dy;
        if (lengthSq < 1E-12)
        {
            return (X: wall.Ax, Y: wall.Ay);
        }

        double t = ((x - wall.Ax) * dx + (y - wall.Ay) * dy) / lengthSq;
        if (t < 0.0)
        {
            t = 0.0;
        }
        else if (t > 1.0)
        {
            t = 1.0;
        }

        return (X: wall.Ax + t * dx, Y: wall.Ay + t * dy);
    }

    /// <summary>
    /// Even-odd ray casting: each edge crossing the horizontal line through y to the right of x
    /// flips the flag. For a horizontal edge the first test is false, so &amp;&amp; skips the
    /// division by a zero Y difference.
    /// </summary>
    private static bool IsInsidePolygon(double x, double y, BuilderPoint[] polygon)
    {
        bool inside = false;
        int i = 0;
        int j = polygon.Length - 1;
        while (i < polygon.Length)
        {
            if (polygon[i].Y > y != polygon[j].Y > y && x < (polygon[j].X - polygon[i].X) * (y - polygon[i].Y) / (polygon[j].Y - polygon[i].Y) + polygon[i].X)
            {
                inside = !inside;
            }

            j = i++;
        }

        return inside;
    }

    /// <summary>
    /// Same clamped projection as ClosestPointOnWall, returning the length. Example: segment
    /// (0,0)-(2,0), point (3,1) gives t = 1.5, clamped to 1, so the distance is √2 ≈ 1.414.
    /// </summary>
    private static double DistanceToSegment(double px, double py, double ax, double ay, double bx, double by)
    {
        double dx = bx - ax;
        double dy = by - ay;
        double lengthSq = dx * dx + dy * dy;
        if (lengthSq < 1E-12)
        {
            return Math.Sqrt((px - ax) * (px - ax) + (py - ay) * (py - ay));
        }

        double t = ((px - ax) * dx + (py - ay) * dy) / lengthSq;
        if (t < 0.0)
        {
            t = 0.0;
        }
        else if (t > 1.0)
        {
            t = 1.0;
        }

        double closestX = ax + t * dx;
        double closestY = ay + t * dy;
        return Math.Sqrt((px - closestX) * (px - closestX) + (py - closestY) * (py - closestY));
    }

    /// <summary>
    /// A and B are the centreline ends; ThicknessMm is used only through WallMath.ComputeCorners.
    /// </summary>
    public readonly record struct ConnWall(string Id, double Ax, double Ay, double Bx, double By, double ThicknessMm);
}
