/*
 * Checks a slab opening by recomputing each PolygonMath result for its vertices directly and
 * recording a message for each mismatch. Verify runs five checks in a fixed order over the same
 * point list. Every check appends to one shared errors list, and none stops the others. An opening
 * with fewer than three points gets its own error but still goes through every check. Each check
 * then confirms the degenerate output: no edges, an origin center or a zero area.
 */
using DorleVan.Builder.Elements.Verification;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.Geometry.Helpers;

/// <summary>
/// Checks slab-opening polygon geometry against directly computed reference values.
/// </summary>
public static class SlabOpeningVerifier
{
    /// <summary>
    /// An absolute tolerance, applied to each coordinate separately in every comparison below.
    /// </summary>
    private const double Tolerance = 0.000000001;

    public static ElementVerificationResult Verify(SlabOpening opening)
    {
        var errors = new List<string>();

        // There is no early return here, so the later checks still run on the short list.
        if (opening.Points.Count < 3)
            errors.Add($"SlabOpening must have at least 3 points to form a polygon, got {opening.Points.Count}.");

        VerifyEdges(opening.Points, errors);
        VerifyCentroid(opening.Points, errors);
        VerifyBounds(opening.Points, errors);
        VerifyMidpoints(opening.Points, errors);
        VerifyArea(opening.Points, errors);

        // The second list passed is always empty, since no check here adds anything but errors.
        return new ElementVerificationResult(errors, new List<string>());
    }

    private static void VerifyEdges(List<BuilderPoint> points, List<string> errors)
    {
        var edges = PolygonMath.GetEdges(points);
        // Below two points the helper must return an empty edge array.
        if (points.Count < 2)
        {
            if (edges.Length != 0)
                errors.Add($"SlabOpening with {points.Count} points should produce 0 segments, got {edges.Length}");
            return;
        }

        int count = points.Count;
        // On a count mismatch the per-edge loop is skipped, because indexing edges[i] would no
        // longer line up with the points.
        if (edges.Length != count)
        {
            errors.Add($"SlabOpening should produce {count} segments, got {edges.Length}");
            return;
        }

        for (int i = 0; i < count; i++)
        {
            var p1 = points[i];
            var p2 = points[(i + 1) % count];
            var (actualPoint1, actualPoint2) = edges[i];

            // Only X and Y are compared; Z is ignored.
            if (Math.Abs(actualPoint1.X - p1.X) > Tolerance || Math.Abs(actualPoint1.Y - p1.Y) > Tolerance ||
                Math.Abs(actualPoint2.X - p2.X) > Tolerance || Math.Abs(actualPoint2.Y - p2.Y) > Tolerance)
            {
                errors.Add($"Segment {i} does not connect consecutive points.");
            }
        }
    }

    private static void VerifyCentroid(List<BuilderPoint> points, List<string> errors)
    {
        var expected = PolygonMath.GetCentroid(points);
        // NaN or infinite input coordinates surface here as one message, and the mean comparison
        // is skipped.
        if (!double.IsFinite(expected.X) || !double.IsFinite(expected.Y))
        {
            errors.Add("SlabOpening center has invalid coordinates.");
            return;
        }

        // An empty list must give the origin, matching GetCentroid's fallback.
        if (points.Count == 0)
        {
            if (Math.Abs(expected.X) > Tolerance || Math.Abs(expected.Y) > Tolerance)
                errors.Add("SlabOpening with no points should have center at (0, 0).");
            return;
        }

        // The recomputation uses LINQ Sum divided by the count, independent of the helper's loop.
        double expectedX = points.Sum(p => p.X) / points.Count;
        double expectedY = points.Sum(p => p.Y) / points.Count;

        if (Math.Abs(expectedX - expected.X) > Tolerance || Math.Abs(expectedY - expected.Y) > Tolerance)
        {
            errors.Add($"SlabOpening center should be ({expectedX:F12}, {expectedY:F12}), " +
                  $"but got ({expected.X:F12}, {expected.Y:F12}).");
        }
    }

    private static void VerifyBounds(List<BuilderPoint> points, List<string> errors)
    {
        var expected = PolygonMath.GetBounds(points);
        if (!double.IsFinite(expected.MinX) || !double.IsFinite(expected.MinY) ||
            !double.IsFinite(expected.MaxX) || !double.IsFinite(expected.MaxY))
        {
            errors.Add("SlabOpening bounding box has invalid coordinates.");
            return;
        }

        // An empty list is skipped, because LINQ Min and Max throw on an empty sequence.
        if (points.Count == 0)
            return;

        double expectedMinX = points.Min(p => p.X);
        double expectedMaxX = points.Max(p => p.X);
        double expectedMinY = points.Min(p => p.Y);
        double expectedMaxY = points.Max(p => p.Y);

        // Each of the four extremes is checked on its own against the tolerance.
        if (Math.Abs(expectedMinX - expected.MinX) > Tolerance ||
            Math.Abs(expectedMaxX - expected.MaxX) > Tolerance ||
            Math.Abs(expectedMinY - expected.MinY) > Tolerance ||
            Math.Abs(expectedMaxY - expected.MaxY) > Tolerance)
        {
            errors.Add($"SlabOpening bounding box should be ({expectedMinX:F12}, {expectedMinY:F12}, " +
                  $"{expectedMaxX:F12}, {expectedMaxY:F12}), " +
                  $"but got ({expected.MinX:F12}, {expected.MinY:F12}, {expected.MaxX:F12}, {expected.MaxY:F12})");
        }
    }

    private static void VerifyMidpoints(List<BuilderPoint> points, List<string> errors)
    {
        var midpoints = PolygonMath.GetEdgeMidpoints(points);
        // Fewer than two points must produce no midpoints, mirroring the edge check.
        if (points.Count < 2)
        {
            if (midpoints.Length != 0)
                errors.Add($"SlabOpening with {points.Count} points should produce 0 midpoints, got {midpoints.Length}");
            return;
        }

        int count = points.Count;
        if (midpoints.Length != count)
        {
            errors.Add($"SlabOpening should produce {count} midpoints, got {midpoints.Length}");
            return;
        }

        for (int i = 0; i < count; i++)
        {
            var p1 = points[i];
            var p2 = points[(i + 1) % count];
            double expX = (p1.X + p2.X) / 2.0;
            double expY = (p1.Y + p2.Y) / 2.0;

            // A non-finite midpoint is reported and the loop moves on to the next index rather
            // than comparing NaN values.
            if (!double.IsFinite(midpoints[i].X) || !double.IsFinite(midpoints[i].Y))
            {
                errors.Add($"Midpoint {i} has invalid coordinates.");
                continue;
            }

            if (Math.Abs(expX - midpoints[i].X) > Tolerance || Math.Abs(expY - midpoints[i].Y) > Tolerance)
            {
                errors.Add($"Midpoint {i} should be ({expX:F12}, {expY:F12}), " +
                      $"but got ({midpoints[i].X:F12}, {midpoints[i].Y:F12}).");
            }
        }
    }

    private static void VerifyArea(List<BuilderPoint> points, List<string> errors)
    {
        double expected = PolygonMath.GetSignedArea(points);
        // Any NaN or infinite coordinate makes the shoelace sum non-finite, so it is reported once
        // here.
        if (!double.IsFinite(expected))
        {
            errors.Add("SlabOpening area has invalid coordinates.");
            return;
        }

        // With fewer than three points, the helper must return exactly 0 within tolerance.
        if (points.Count < 3)
        {
            if (Math.Abs(expected) > Tolerance)
                errors.Add($"SlabOpening with {points.Count} points should have area 0, got {expected}");
            return;
        }

        // The shoelace sum is recomputed term by term with its sign kept, so winding as well as
        // size must agree.
        double expectedArea = 0;
        int n = points.Count;
        for (int i = 0; i < n; i++)
        {
            var p1 = points[i];
            var p2 = points[(i + 1) % n];
            expectedArea += p1.X * p2.Y - p2.X * p1.Y;
        }
        expectedArea /= 2.0;

        if (Math.Abs(expectedArea - expected) > Tolerance)
        {
            errors.Add($"SlabOpening area should be {expectedArea:F12}, got {expected:F12}");
        }
    }
}
