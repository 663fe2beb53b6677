/*
 * Checks one foundation element's geometry by rebuilding shapes through ShapeGeometry and
 * comparing them with values worked out directly from the element's own coordinates, thickness or
 * polygon points. VerifyFoundation chooses the checks that fit the foundation type. It then runs
 * point-in-polygon tests on the element and on fixed sample polygons, and every check appends to
 * one shared error list. Each check returns early once a result is malformed, such as a wrong
 * point count or a non-finite coordinate, so later comparisons never index into a short array.
 * Message fragments and number formats come from StringLookup.Resolve, and the collected list is
 * wrapped in an ElementVerificationResult.
 */
using DorleVan.Builder.Elements.Verification;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.Geometry.Helpers;

/// <summary>
/// Holds no state; every method works only on its arguments and the error list it is handed.
/// </summary>
public static class FoundationVerifier
{
    /// <summary>
    /// Absolute bound used by every comparison in this class. It applies in the units of the
    /// compared values, so raw coordinates and thickness converted to metres share the same 1e-9
    /// limit.
    /// </summary>
    private const double Tolerance = 1e-9;

    /// <summary>
    /// Dispatches on FoundationType. Isolated footings and pile caps share the rectangle check,
    /// strip footings get outline, half-thickness and midpoint checks, and rafts get edge, centroid
    /// and bounding-box checks. A type with no matching case gets no shape checks but still goes
    /// through both containment steps. Failed checks never throw; each problem becomes a string in
    /// the returned result.
    /// </summary>
    public static ElementVerificationResult VerifyFoundation(FoundationElement foundation)
    {
        // The list is passed by reference to every helper, so messages appear in the order the
        // checks run.
        var errors = new List<string>();
        switch (foundation.FoundationType)
        {
            case FoundationType.IsolatedFooting:
            case FoundationType.PileCap:
                VerifyRectangleCorners(foundation.X1, foundation.Y1, foundation.X2, foundation.Y2, errors);
                break;
            case FoundationType.StripFooting:
                VerifyLineOutline(foundation.X1, foundation.Y1, foundation.X2, foundation.Y2, foundation.ThicknessMm, errors);
                VerifyHalfThickness(foundation.ThicknessMm, errors);
                VerifyMidPoint(foundation.X1, foundation.Y1, foundation.X2, foundation.Y2, errors);
                break;
            case FoundationType.Raft:
                VerifyPolygonEdges(foundation.PolygonPoints, errors);
                VerifyCentroid(foundation.PolygonPoints, errors);
                VerifyBoundingBox(foundation.PolygonPoints, errors);
                break;
        }
        // Runs for every type after the shape checks and rebuilds the shapes itself rather than
        // reusing any built above.
        VerifyPointContainment(foundation, errors);
        // Tests only fixed sample shapes unrelated to this foundation, so the same messages appear
        // for any element whenever ContainsPoint gives a wrong answer on those samples.
        VerifyContainmentCases(errors);
        // The second argument is a freshly constructed empty instance; nothing in this class adds
        // to it.
        return new ElementVerificationResult(errors, new());
    }

    /// <summary>
    /// Rebuilds a rectangle from two opposite points. Corner 0 must be the min-min point and corner
    /// 2 the max-max point whatever order the inputs come in: for (5, 1) and (2, 4) that is (2, 1)
    /// and (5, 4). Corners 1 and 3 are not compared.
    /// </summary>
    private static void VerifyRectangleCorners(double x, double y, double x2, double y2, List<string> errors)
    {
        var corners = ShapeGeometry.CreateRectangleCorners(x, y, x2, y2);
        // A wrong count stops the method here because indexes 0 and 2 below need at least three
        // entries; the actual count is appended to the message.
        if (corners.Length != 4)
        {
            errors.Add(StringLookup.Resolve(ConstantTables.ByteTable488.Data48, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) + corners.Length);
            return;
        }
        // Finiteness is checked first because a NaN makes every "> Tolerance" comparison false, so
        // a NaN corner would otherwise pass silently.
        foreach (var p in corners)
            if (!double.IsFinite(p.X) || !double.IsFinite(p.Y))
            {
                errors.Add(StringLookup.Resolve(ConstantTables.ByteTable498.Data49, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
                return;
            }
        // Normalising with Min and Max makes the expected corners independent of which point the
        // caller passed first.
        double minX = Math.Min(x, x2), maxX = Math.Max(x, x2), minY = Math.Min(y, y2), maxY = Math.Max(y, y2);
        // The message lists the expected corner followed by the actual one, each number formatted
        // with a format string that is itself resolved.
        if (Math.Abs(corners[0].X - minX) > Tolerance || Math.Abs(corners[0].Y - minY) > Tolerance)
            errors.Add(
                StringLookup.Resolve(ConstantTables.ByteTable508.Data50, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) +
                minX.ToString(StringLookup.Resolve(ConstantTables.ByteTable518.Data51, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)) +
                StringLookup.Resolve(ConstantTables.ByteTable528.Data52, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) +
                minY.ToString(StringLookup.Resolve(ConstantTables.ByteTable537.Data53, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)) +
                StringLookup.Resolve(ConstantTables.ByteTable547.aach, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) +
                corners[0].X.ToString(StringLookup.Resolve(ConstantTables.ByteTable557.Data55, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)) +
                StringLookup.Resolve(ConstantTables.ByteTable567.aacl, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) +
                corners[0].Y.ToString(StringLookup.Resolve(ConstantTables.ByteTable577.Data57, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)) +
                StringLookup.Resolve(ConstantTables.ByteTable587.Data58, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
        // Same test for the opposite corner, independent of the first, so a wrong rectangle can
        // add two messages.
        if (Math.Abs(corners[2].X - maxX) > Tolerance || Math.Abs(corners[2].Y - maxY) > Tolerance)
            errors.Add(
                StringLookup.Resolve(ConstantTables.ByteTable597.aacr, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) +
                maxX.ToString(StringLookup.Resolve(ConstantTables.ByteTable607.aact, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)) +
                StringLookup.Resolve(ConstantTables.ByteTable617.Data61, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) +
                maxY.ToString(StringLookup.Resolve(ConstantTables.ByteTable626.Data62, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)) +
                StringLookup.Resolve(ConstantTables.ByteTable635.Data63, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) +
                corners[2].X.ToString(StringLookup.Resolve(ConstantTables.ByteTable645.Data64, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)) +
                StringLookup.Resolve(ConstantTables.ByteTable655.aadd, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) +
                corners[2].Y.ToString(StringLookup.Resolve(ConstantTables.ByteTable665.Data66, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)) +
                StringLookup.Resolve(ConstantTables.ByteTable674.Data67, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
    }

    /// <summary>
    /// Checks the quadrilateral built around a segment. A zero-length segment must give an empty
    /// outline. Any other segment must give four finite points whose end edges, from point 0 to
    /// point 3 and from point 1 to point 2, each measure the thickness in metres.
    /// </summary>
    private static void VerifyLineOutline(double x, double y, double x2, double y2, double thicknessMm, List<string> errors)
    {
        double dx = x2 - x, dy = y2 - y, len = Math.Sqrt(dx * dx + dy * dy);
        var outline = ShapeGeometry.CreateLineOutline(x, y, x2, y2, thicknessMm);
        // Below 1e-10 the segment has no usable direction, so the only accepted result is an empty
        // outline, and the method stops either way.
        if (len < 1e-10)
        {
            if (outline.Length != 0) errors.Add(StringLookup.Resolve(ConstantTables.ByteTable684.Data68, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            return;
        }
        // A count other than four stops the checks because the distance calculations below index
        // up to 3.
        if (outline.Length != 4)
        {
            errors.Add(StringLookup.Resolve(ConstantTables.ByteTable694.Data69, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) + outline.Length);
            return;
        }
        // As with the rectangle, a NaN would slip through the tolerance tests, so non-finite
        // points are reported and the method stops.
        foreach (var p in outline)
            if (!double.IsFinite(p.X) || !double.IsFinite(p.Y))
            {
                errors.Add(StringLookup.Resolve(ConstantTables.DataBlock0112.Bytes01, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
                return;
            }
        // Thickness arrives in millimetres while coordinates are compared in metres. For a segment
        // from (0,0) to (4,0) with 200 mm, t is 0.2 and both end edges must be 0.2 long within
        // Tolerance. The long sides along the segment are not measured.
        double t = thicknessMm / 1000; double l1 = Math.Sqrt(Math.Pow(outline[0].X - outline[3].X, 2) + Math.Pow(outline[0].Y - outline[3].Y, 2));
        double l2 = Math.Sqrt(Math.Pow(outline[1].X - outline[2].X, 2) + Math.Pow(outline[1].Y - outline[2].Y, 2));
        if (Math.Abs(l1 - t) > Tolerance)
            errors.Add(
                StringLookup.Resolve(ConstantTables.DataBlock0217.Bytes02, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) +
                t.ToString(StringLookup.Resolve(ConstantTables.DataBlock0317.aadr, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)) +
                StringLookup.Resolve(ConstantTables.DataBlock0417.Bytes04, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) +
                l1.ToString(StringLookup.Resolve(ConstantTables.DataBlock0517.Bytes05, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)));
        // Checked separately from l1, so a skewed outline can produce two messages.
        if (Math.Abs(l2 - t) > Tolerance)
            errors.Add(
                StringLookup.Resolve(ConstantTables.DataBlock0617.Bytes06, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) +
                t.ToString(StringLookup.Resolve(ConstantTables.DataBlock0717.Bytes07, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)) +
                StringLookup.Resolve(ConstantTables.DataBlock0817.Bytes08, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) +
                l2.ToString(StringLookup.Resolve(ConstantTables.DataBlock0917.Bytes09, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)));
    }

    /// <summary>
    /// Takes half the thickness in metres, so 400 mm gives t = 0.2, and compares it with
    /// ShapeGeometry.ToMeters of the full thickness. Any gap beyond Tolerance is reported with both
    /// raw values appended, using default number formatting rather than a resolved format string.
    /// </summary>
    private static void VerifyHalfThickness(double thicknessMm, List<string> errors)
    {
        double t = thicknessMm / 2000, maxe = ShapeGeometry.ToMeters(thicknessMm);
        if (Math.Abs(t - maxe) > Tolerance)
            errors.Add(
                StringLookup.Resolve(ConstantTables.DataBlock1017.Bytes10, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) +
                t +
                StringLookup.Resolve(ConstantTables.DataBlock1117.Bytes11, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) +
                maxe);
    }

    /// <summary>
    /// The expected midpoint is the plain mean of the endpoints: (1, 2) and (5, 8) give (3, 5).
    /// </summary>
    private static void VerifyMidPoint(double x, double y, double x2, double y2, List<string> errors)
    {
        double cx = (x + x2) / 2, cy = (y + y2) / 2;
        var mid = ShapeGeometry.GetMidPoint(x, y, x2, y2);
        // A non-finite midpoint is reported on its own and ends the check, since NaN would pass
        // the tolerance comparison below.
        if (!double.IsFinite(mid.X) || !double.IsFinite(mid.Y))
        {
            errors.Add(StringLookup.Resolve(ConstantTables.DataBlock1217.Bytes12, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            return;
        }
        if (Math.Abs(cx - mid.X) > Tolerance || Math.Abs(cy - mid.Y) > Tolerance)
            errors.Add(
                StringLookup.Resolve(ConstantTables.DataBlock1317.Bytes13, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) +
                cx.ToString(StringLookup.Resolve(ConstantTables.DataBlock1417.Bytes14, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)) +
                StringLookup.Resolve(ConstantTables.DataBlock1517.Bytes15, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) +
                cy.ToString(StringLookup.Resolve(ConstantTables.DataBlock1617.Bytes16, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)) +
                StringLookup.Resolve(ConstantTables.DataBlock1717.Bytes17, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) +
                mid.X.ToString(StringLookup.Resolve(ConstantTables.DataBlock1817.Bytes18, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)) +
                StringLookup.Resolve(ConstantTables.DataBlock1917.Bytes19, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) +
                mid.Y.ToString(StringLookup.Resolve(ConstantTables.DataBlock2017.Bytes20, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)) +
                StringLookup.Resolve(ConstantTables.DataBlock2117.Bytes21, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
    }

    /// <summary>
    /// For a raft with n ≥ 2 points, expects exactly n edges, with edge i running from point i to
    /// point (i+1) mod n so the last edge closes back to point 0. For three points that gives 0→1,
    /// 1→2 and 2→0.
    /// </summary>
    private static void VerifyPolygonEdges(List<BuilderPoint> points, List<string> errors)
    {
        // Edges are requested before the count test so that the degenerate case can be checked
        // too.
        var edges = ShapeGeometry.GetPolygonEdges(points);
        // Zero or one point forms no edge, so any edges returned are reported together with both
        // counts.
        if (points.Count < 2)
        {
            if (edges.Length != 0)
                errors.Add(
                    StringLookup.Resolve(ConstantTables.DataBlock2217.Bytes22, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) +
                    points.Count +
                    StringLookup.Resolve(ConstantTables.DataBlock2317.Bytes23, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) +
                    edges.Length);
            return;
        }
        // A count mismatch stops here because the loop below indexes edges by the point index.
        if (edges.Length != points.Count)
        {
            errors.Add(
                StringLookup.Resolve(ConstantTables.DataBlock2417.Bytes24, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) +
                points.Count +
                StringLookup.Resolve(ConstantTables.DataBlock2517.Bytes25, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) +
                edges.Length);
            return;
        }
        for (int i = 0; i < points.Count; i++)
        {
            // The modulo wraps the last index back to 0; with exactly two points this expects
            // edges 0→1 and 1→0.
            var (e1, e2) = (points[i], points[(i + 1) % points.Count]);
            if (Math.Abs(edges[i].Item1.X - e1.X) > Tolerance || Math.Abs(edges[i].Item1.Y - e1.Y) > Tolerance ||
                Math.Abs(edges[i].Item2.X - e2.X) > Tolerance || Math.Abs(edges[i].Item2.Y - e2.Y) > Tolerance)
                errors.Add(
                    StringLookup.Resolve(ConstantTables.DataBlock2617.Bytes26, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) +
                    i +
                    StringLookup.Resolve(ConstantTables.DataBlock2717.Bytes27, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
        }
    }

    /// <summary>
    /// The expected centroid is the plain average of the vertices, not an area-weighted centroid:
    /// for (0,0), (2,0) and (2,2) it is (4/3, 2/3). An empty list must yield (0, 0).
    /// </summary>
    private static void VerifyCentroid(List<BuilderPoint> points, List<string> errors)
    {
        var centroid = ShapeGeometry.GetCentroid(points);
        if (!double.IsFinite(centroid.X) || !double.IsFinite(centroid.Y))
        {
            errors.Add(StringLookup.Resolve(ConstantTables.DataBlock2817.Bytes28, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            return;
        }
        // Returning here avoids dividing by a zero count below, which would give NaN.
        if (points.Count == 0)
        {
            if (Math.Abs(centroid.X) > Tolerance || Math.Abs(centroid.Y) > Tolerance)
                errors.Add(StringLookup.Resolve(ConstantTables.DataBlock2917.Bytes29, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            return;
        }
        // Duplicate points are each counted, so a repeated vertex pulls the expected average
        // toward it.
        double avgX = points.Sum(p => p.X) / points.Count, avgY = points.Sum(p => p.Y) / points.Count;
        if (Math.Abs(avgX - centroid.X) > Tolerance || Math.Abs(avgY - centroid.Y) > Tolerance)
            errors.Add(
                StringLookup.Resolve(ConstantTables.DataBlock3017.Bytes30, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) +
                avgX.ToString(StringLookup.Resolve(ConstantTables.DataBlock3117.Bytes31, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)) +
                StringLookup.Resolve(ConstantTables.DataBlock3217.Bytes32, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) +
                avgY.ToString(StringLookup.Resolve(ConstantTables.DataBlock3317.Bytes33, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)) +
                StringLookup.Resolve(ConstantTables.DataBlock3417.Bytes34, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) +
                centroid.X.ToString(StringLookup.Resolve(ConstantTables.DataBlock3517.Bytes35, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)) +
                StringLookup.Resolve(ConstantTables.DataBlock3617.Bytes36, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) +
                centroid.Y.ToString(StringLookup.Resolve(ConstantTables.DataBlock3717.aagh, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)) +
                StringLookup.Resolve(ConstantTables.DataBlock3817.Bytes38, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
    }

    /// <summary>
    /// The returned box must be finite even for an empty list. Otherwise each of its four bounds
    /// must match the minimum and maximum taken directly over the points.
    /// </summary>
    private static void VerifyBoundingBox(List<BuilderPoint> points, List<string> errors)
    {
        BoundingBox box = ShapeGeometry.GetBoundingBox(points);
        if (!double.IsFinite(box.MinX) || !double.IsFinite(box.MinY) || !double.IsFinite(box.MaxX) || !double.IsFinite(box.MaxY))
        {
            errors.Add(StringLookup.Resolve(ConstantTables.DataBlock3917.Bytes39, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            return;
        }
        // LINQ Min and Max throw on an empty sequence, so empty input stops here once the box has
        // passed the finiteness test.
        if (points.Count == 0) return;
        double mx = points.Min(p => p.X), Mx = points.Max(p => p.X), my = points.Min(p => p.Y), My = points.Max(p => p.Y);
        // Any bound out of tolerance produces one message listing the expected minimum and maximum
        // followed by the actual box.
        if (Math.Abs(mx - box.MinX) > Tolerance || Math.Abs(Mx - box.MaxX) > Tolerance || Math.Abs(my - box.MinY) > Tolerance || Math.Abs(My - box.MaxY) > Tolerance)
            errors.Add(
                StringLookup.Resolve(ConstantTables.DataBlock4017.Bytes40, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) +
                mx.ToString(StringLookup.Resolve(ConstantTables.DataBlock4117.Bytes41, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)) +
                StringLookup.Resolve(ConstantTables.DataBlock4217.aagr, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) +
                my.ToString(StringLookup.Resolve(ConstantTables.DataBlock4317.Bytes43, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)) +
                StringLookup.Resolve(ConstantTables.DataBlock4417.Bytes44, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) +
                Mx.ToString(StringLookup.Resolve(ConstantTables.DataBlock4517.Bytes45, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)) +
                StringLookup.Resolve(ConstantTables.DataBlock4617.Bytes46, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) +
                My.ToString(StringLookup.Resolve(ConstantTables.DataBlock4717.Bytes47, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)) +
                StringLookup.Resolve(ConstantTables.DataBlock4817.Bytes48, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) +
                StringLookup.Resolve(ConstantTables.DataBlock4917.Bytes49, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) +
                box.MinX.ToString(StringLookup.Resolve(ConstantTables.DataBlock5017.Bytes50, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)) +
                StringLookup.Resolve(ConstantTables.DataBlock5117.Bytes51, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) +
                box.MinY.ToString(StringLookup.Resolve(ConstantTables.DataBlock5217.Bytes52, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)) +
                StringLookup.Resolve(ConstantTables.DataBlock5317.Bytes53, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) +
                box.MaxX.ToString(StringLookup.Resolve(ConstantTables.DataBlock5417.Bytes54, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)) +
                StringLookup.Resolve(ConstantTables.DataBlock5516.Bytes55, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) +
                box.MaxY.ToString(StringLookup.Resolve(ConstantTables.DataBlock5616.Bytes56, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)) +
                StringLookup.Resolve(ConstantTables.DataBlock5715.Bytes57, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
    }

    /// <summary>
    /// Fixed cases that pin ContainsPoint's behaviour. Points on a corner or an edge of the unit
    /// square must count as inside, points beyond a shape as outside, and a two-point "polygon"
    /// must contain nothing, even a point on its own segment.
    /// </summary>
    private static void VerifyContainmentCases(List<string> errors)
    {
        var square = new[] { new BuilderPoint(0, 0, 0), new BuilderPoint(1, 0, 0), new BuilderPoint(1, 1, 0), new BuilderPoint(0, 1, 0) };
        if (!ShapeGeometry.ContainsPoint(square, 0.5, 0.5)) errors.Add(StringLookup.Resolve(ConstantTables.DataBlock5814.Bytes58, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
        if (ShapeGeometry.ContainsPoint(square, 1.5, 0.5)) errors.Add(StringLookup.Resolve(ConstantTables.DataBlock5914.Bytes59, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
        if (!ShapeGeometry.ContainsPoint(square, 0, 0)) errors.Add(StringLookup.Resolve(ConstantTables.DataBlock6014.Bytes60, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
        if (!ShapeGeometry.ContainsPoint(square, 0.5, 0)) errors.Add(StringLookup.Resolve(ConstantTables.DataBlock6113.aaid, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
        // (1, 1) is inside because 1 + 1 < 3, and (2, 2) is outside, beyond the hypotenuse x + y =
        // 3.
        var tri = new[] { new BuilderPoint(0, 0, 0), new BuilderPoint(3, 0, 0), new BuilderPoint(0, 3, 0) };
        if (!ShapeGeometry.ContainsPoint(tri, 1, 1)) errors.Add(StringLookup.Resolve(ConstantTables.DataBlock6212.Bytes62, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
        if (ShapeGeometry.ContainsPoint(tri, 2, 2)) errors.Add(StringLookup.Resolve(ConstantTables.DataBlock6311.Bytes63, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
        // An L made by removing the top-right unit square from a 2×2 square. (1.5, 1.5) lies in
        // the notch, which is inside the bounding box but must be rejected, so this case exercises
        // concave handling.
        var lShape = new[] { new BuilderPoint(0, 0, 0), new BuilderPoint(2, 0, 0), new BuilderPoint(2, 1, 0), new BuilderPoint(1, 1, 0), new BuilderPoint(1, 2, 0), new BuilderPoint(0, 2, 0) };
        if (!ShapeGeometry.ContainsPoint(lShape, 0.5, 0.5)) errors.Add(StringLookup.Resolve(ConstantTables.ConstantBlock013.BlockData01, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
        if (ShapeGeometry.ContainsPoint(lShape, 1.5, 1.5)) errors.Add(StringLookup.Resolve(ConstantTables.ConstantBlock023.aail, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
        var line = new[] { new BuilderPoint(0, 0, 0), new BuilderPoint(1, 0, 0) };
        if (ShapeGeometry.ContainsPoint(line, 0.5, 0)) errors.Add(StringLookup.Resolve(ConstantTables.ConstantBlock033.aain, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
    }

    /// <summary>
    /// Tests ContainsPoint against the element's own shape. An empty polygon must never contain a
    /// point, a point in the middle must be accepted, and a point to the right of the shape must be
    /// rejected.
    /// </summary>
    private static void VerifyPointContainment(FoundationElement foundation, List<string> errors)
    {
        if (ShapeGeometry.ContainsPoint(Array.Empty<BuilderPoint>(), 0, 0)) errors.Add(StringLookup.Resolve(ConstantTables.ConstantBlock043.BlockData04, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
        switch (foundation.FoundationType)
        {
            case FoundationType.IsolatedFooting:
            case FoundationType.PileCap:
                var corners = ShapeGeometry.CreateRectangleCorners(foundation.X1, foundation.Y1, foundation.X2, foundation.Y2);
                // The variables declared here belong to the whole switch block, so the
                // strip-footing and raft sections below assign cx, cy and mx again instead of
                // declaring them; declaring them a second time there would not compile.
                double mx = Math.Min(foundation.X1, foundation.X2), Mx = Math.Max(foundation.X1, foundation.X2), my = Math.Min(foundation.Y1, foundation.Y2), My = Math.Max(foundation.Y1, foundation.Y2);
                double cx = (mx + Mx) / 2, cy = (my + My) / 2;
                // A zero-width or zero-height rectangle has no interior, so both tests are skipped
                // for it; for example, X1 = X2 = 2 never enters.
                if (mx < Mx && my < My)
                {
                    if (!ShapeGeometry.ContainsPoint(corners, cx, cy))
                        errors.Add(
                            StringLookup.Resolve(ConstantTables.ConstantBlock053.BlockData05, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) +
                            cx.ToString(StringLookup.Resolve(ConstantTables.ConstantBlock063.aait, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)) +
                            StringLookup.Resolve(ConstantTables.ConstantBlock073.BlockData07, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) +
                            cy.ToString(StringLookup.Resolve(ConstantTables.ConstantBlock083.BlockData08, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)) +
                            StringLookup.Resolve(ConstantTables.ConstantBlock093.BlockData09, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
                    // A point one unit right of the maximum X, at the centre height, lies outside
                    // and must be rejected.
                    if (ShapeGeometry.ContainsPoint(corners, Mx + 1, cy)) errors.Add(StringLookup.Resolve(ConstantTables.ConstantBlock103.BlockData10, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
                }
                break;
            case FoundationType.StripFooting:
                var outline = ShapeGeometry.CreateLineOutline(foundation.X1, foundation.Y1, foundation.X2, foundation.Y2, foundation.ThicknessMm);
                // A zero-length segment gives an empty outline, which skips both tests.
                if (outline.Length >= 3)
                {
                    // Averages the outline's points; for the four corners of a rectangle this is
                    // its centre.
                    cx = outline.Average(p => p.X); cy = outline.Average(p => p.Y);
                    if (!ShapeGeometry.ContainsPoint(outline, cx, cy))
                        errors.Add(
                            StringLookup.Resolve(ConstantTables.ConstantBlock113.BlockData11, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) +
                            cx.ToString(StringLookup.Resolve(ConstantTables.ConstantBlock123.BlockData12, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)) +
                            StringLookup.Resolve(ConstantTables.ConstantBlock133.BlockData13, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) +
                            cy.ToString(StringLookup.Resolve(ConstantTables.ConstantBlock143.BlockData14, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)) +
                            StringLookup.Resolve(ConstantTables.ConstantBlock153.BlockData15, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
                    // mx is reused as the probe X, 10 units right of the rightmost outline point,
                    // so the probe lies outside the outline.
                    mx = outline.Max(p => p.X) + 10;
                    if (ShapeGeometry.ContainsPoint(outline, mx, cy)) errors.Add(StringLookup.Resolve(ConstantTables.ConstantBlock163.BlockData16, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
                }
                break;
            case FoundationType.Raft:
                // Fewer than three points enclose no area, so the probe is skipped. Rafts get only
                // the outside probe, with no inside test.
                if (foundation.PolygonPoints.Count >= 3)
                {
                    var Mx2 = foundation.PolygonPoints.Max(p => p.X) + 10;
                    // cy is reused as the vertices' average Y. The probe at (maximum X + 10, cy)
                    // lies right of every vertex and must be rejected.
                    cy = foundation.PolygonPoints.Average(p => p.Y);
                    if (ShapeGeometry.ContainsPoint(foundation.PolygonPoints, Mx2, cy)) errors.Add(StringLookup.Resolve(ConstantTables.ConstantBlock173.BlockData17, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
                }
                break;
        }
    }
}
