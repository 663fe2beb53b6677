/*
 * Checks a pile's circle helpers against values recomputed inline: the half extent in metres, the
 * square bounds, point-in-radius tests and the four cardinal points. VerifyPile runs four private
 * checks in a fixed order, and each one appends failure messages to one shared blockers list. A
 * check that meets a non-finite result or a wrong point count stops early, but the checks after it
 * still run. Message text and number formats are resolved from constant tables through
 * StringLookup rather than written inline. The result carries the collected blockers and an
 * always-empty second list.
 */
using DorleVan.Builder.Elements.Piles;
using DorleVan.Builder.Elements.Verification;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.Geometry.Helpers;

/// <summary>
/// Verifies pile circle geometry: half extent from the diameter, square bounds around the centre,
/// radius containment of test points, and the four cardinal points on the circle.
/// </summary>
public static class PileGeometryChecks
{
    /// <summary>
    /// Absolute tolerance for comparing metre values. At 1e-9 it lets only floating-point rounding
    /// differences through.
    /// </summary>
    private const double Tolerance = 1e-9;

    /// <summary>
    /// All four checks read the same X, Y and DiameterMm from pile.Geometry, so one bad diameter
    /// can raise blockers from several checks. An empty blockers list means the pile passed.
    /// </summary>
    public static ElementVerificationResult VerifyPile(PileElement pile)
    {
        var blockers = new List<string>();

        VerifyDiameterHasNoMmClip(pile.Geometry.DiameterMm, blockers);
        VerifyTopPolygon(pile.Geometry.X, pile.Geometry.Y, pile.Geometry.DiameterMm, blockers);
        VerifyRadiusContainment(pile.Geometry.X, pile.Geometry.Y, pile.Geometry.DiameterMm, blockers);
        VerifyCardinalPoints(pile.Geometry.X, pile.Geometry.Y, pile.Geometry.DiameterMm, blockers);

        // The second list is always passed empty, so no non-blocking findings are ever raised
        // here.
        return new ElementVerificationResult(blockers, new List<string>());
    }

    /// <summary>
    /// Compares CircleGeometry.ToHalfExtent against diameter / 2000, which is half the diameter
    /// converted from millimetres to metres. For 600 mm the expected value is 0.3.
    /// </summary>
    private static void VerifyDiameterHasNoMmClip(double diameterMm, ICollection<string> blockers)
    {
        double expectedM = diameterMm / 2000.0;
        double actualM = CircleGeometry.ToHalfExtent(diameterMm);
        // Without this guard a NaN result would pass, because any comparison involving NaN is
        // false and the tolerance test below would add nothing.
        if (!double.IsFinite(actualM))
        {
            blockers.Add(StringLookup.Resolve(ConstantTables.ByteBlock48Slot16.Slot16Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
            return;
        }

        // The message reports the expected value, then the actual one, each formatted with a
        // resolved format string.
        if (Math.Abs(expectedM - actualM) > Tolerance)
        {
            blockers.Add(
                StringLookup.Resolve(ConstantTables.ByteBlock32Slot17.Slot17Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)
                + expectedM.ToString(StringLookup.Resolve(ConstantTables.ByteBlock16Slot18.Slot18Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix))
                + StringLookup.Resolve(ConstantTables.ByteBlock16Slot19.Slot19Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)
                + actualM.ToString(StringLookup.Resolve(ConstantTables.ByteBlock16Slot20.Slot20Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)));
        }
    }

    /// <summary>
    /// Checks that CreateBounds returns the square around the circle: each edge half a diameter
    /// from the centre, and width and height one diameter. For example, x = 10, y = 5 and diameter
    /// 600 mm give MinX 9.7, MaxX 10.3, MinY 4.7, MaxY 5.3, and a width and height of 0.6.
    /// </summary>
    private static void VerifyTopPolygon(double x, double y, double diameterMm, ICollection<string> blockers)
    {
        double half = diameterMm / 2000.0;
        BoundingBox actualRect = CircleGeometry.CreateBounds(x, y, diameterMm);

        // Any non-finite corner stops the method here, since NaN corners would otherwise slip
        // through every later comparison.
        if (!double.IsFinite(actualRect.MinX) || !double.IsFinite(actualRect.MinY) || !double.IsFinite(actualRect.MaxX) || !double.IsFinite(actualRect.MaxY))
        {
            blockers.Add(StringLookup.Resolve(ConstantTables.ByteBlock32Slot21.Slot21Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
            return;
        }

        // The four edge checks are independent, so a box shifted only in X reports both X edges
        // but neither Y edge.
        if (Math.Abs(actualRect.MinX - (x - half)) > Tolerance)
        {
            blockers.Add(
                StringLookup.Resolve(ConstantTables.ByteBlock32Slot22.Slot22Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)
                + (x - half).ToString(StringLookup.Resolve(ConstantTables.ByteBlock16Slot23.Slot23Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix))
                + StringLookup.Resolve(ConstantTables.ByteBlock16Slot24.Slot24Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)
                + actualRect.MinX.ToString(StringLookup.Resolve(ConstantTables.ByteBlock16Slot25.Slot25Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)));
        }

        if (Math.Abs(actualRect.MinY - (y - half)) > Tolerance)
        {
            blockers.Add(
                StringLookup.Resolve(ConstantTables.ByteBlock32Slot26.Slot26Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)
                + (y - half).ToString(StringLookup.Resolve(ConstantTables.ByteBlock16Slot27.Slot27Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix))
                + StringLookup.Resolve(ConstantTables.ByteBlock16Slot28.Slot28Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)
                + actualRect.MinY.ToString(StringLookup.Resolve(ConstantTables.ByteBlock16Slot29.Slot29Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)));
        }

        if (Math.Abs(actualRect.MaxX - (x + half)) > Tolerance)
        {
            blockers.Add(
                StringLookup.Resolve(ConstantTables.ByteBlock32Slot30.Slot30Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)
                + (x + half).ToString(StringLookup.Resolve(ConstantTables.ByteBlock16Slot31.Slot31Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix))
                + StringLookup.Resolve(ConstantTables.ByteBlock16Slot32.Slot32Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)
                + actualRect.MaxX.ToString(StringLookup.Resolve(ConstantTables.ByteBlock16Slot33.Slot33Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)));
        }

        if (Math.Abs(actualRect.MaxY - (y + half)) > Tolerance)
        {
            blockers.Add(
                StringLookup.Resolve(ConstantTables.ByteBlock32Slot34.Slot34Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)
                + (y + half).ToString(StringLookup.Resolve(ConstantTables.ByteBlock16Slot35.Slot35Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix))
                + StringLookup.Resolve(ConstantTables.ByteBlock16Slot36.Slot36Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)
                + actualRect.MaxY.ToString(StringLookup.Resolve(ConstantTables.ByteBlock16Slot37.Slot37Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)));
        }

        // Size is checked apart from position. A shifted box of the right size fails only the edge
        // checks above, while a box of the wrong size also fails here.
        double expectedEdgeM = diameterMm / 1000.0;
        double actualWidth = actualRect.MaxX - actualRect.MinX;
        double actualHeight = actualRect.MaxY - actualRect.MinY;
        if (Math.Abs(actualWidth - expectedEdgeM) > Tolerance)
        {
            blockers.Add(
                StringLookup.Resolve(ConstantTables.ByteBlock32Slot38.Slot38Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)
                + expectedEdgeM.ToString(StringLookup.Resolve(ConstantTables.ByteBlock16Slot39.Slot39Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix))
                + StringLookup.Resolve(ConstantTables.ByteBlock16Slot40.Slot40Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)
                + actualWidth.ToString(StringLookup.Resolve(ConstantTables.ByteBlock16Slot41.Slot41Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)));
        }

        if (Math.Abs(actualHeight - expectedEdgeM) > Tolerance)
        {
            blockers.Add(
                StringLookup.Resolve(ConstantTables.ByteBlock32Slot42.Slot42Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)
                + expectedEdgeM.ToString(StringLookup.Resolve(ConstantTables.ByteBlock16Slot43.Slot43Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix))
                + StringLookup.Resolve(ConstantTables.ByteBlock16Slot44.Slot44Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)
                + actualHeight.ToString(StringLookup.Resolve(ConstantTables.ByteBlock16Slot45.Slot45Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)));
        }
    }

    /// <summary>
    /// Probes CircleGeometry.IsWithinRadius with points along the positive X axis from the centre,
    /// with the last argument at 0.0 except in the final two probes. The centre, a point at 90% of
    /// the radius and a point exactly on the rim must be inside, and a point just past the rim must
    /// be outside. A zero diameter must hold only its centre and a negative one nothing. With 0.1
    /// as the last argument, points up to that far beyond the rim must count as inside.
    /// </summary>
    private static void VerifyRadiusContainment(double x, double y, double diameterMm, ICollection<string> blockers)
    {
        double radius = diameterMm / 2000.0;
        if (!CircleGeometry.IsWithinRadius(x, y, diameterMm, x, y, 0.0))
        {
            blockers.Add(StringLookup.Resolve(ConstantTables.ByteBlock48Slot46.Slot46Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
        }

        // Rim probes are skipped for a radius at or below Tolerance, because 90% of it and the
        // 1.001 margin would fall within rounding of the centre.
        if (radius > Tolerance)
        {
            // For a radius of 0.3 the probes sit at 0.27 (inside), at 0.3 (on the rim, which must
            // count as inside) and at 0.3003 plus Tolerance (outside).
            double inside = radius * 0.9;
            if (!CircleGeometry.IsWithinRadius(x, y, diameterMm, x + inside, y, 0.0))
            {
                blockers.Add(StringLookup.Resolve(ConstantTables.ByteBlock64Slot47.Slot47Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
            }

            if (!CircleGeometry.IsWithinRadius(x, y, diameterMm, x + radius, y, 0.0))
            {
                blockers.Add(StringLookup.Resolve(ConstantTables.ByteBlock64Slot48.Slot48Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
            }

            double outside = (radius * 1.001) + Tolerance;
            if (CircleGeometry.IsWithinRadius(x, y, diameterMm, x + outside, y, 0.0))
            {
                blockers.Add(StringLookup.Resolve(ConstantTables.ByteBlock64Slot49.Slot49Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
            }
        }

        // The zero-diameter probes use the pile's centre but ignore its diameter: a point circle
        // must contain its own centre and exclude a point 0.001 away.
        if (!CircleGeometry.IsWithinRadius(x, y, 0.0, x, y, 0.0))
        {
            blockers.Add(StringLookup.Resolve(ConstantTables.ByteBlock64Slot50.Slot50Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
        }

        if (CircleGeometry.IsWithinRadius(x, y, 0.0, x + 0.001, y, 0.0))
        {
            blockers.Add(StringLookup.Resolve(ConstantTables.ByteBlock80Slot51.Slot51Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
        }

        // A negative diameter must not contain even its own centre.
        if (CircleGeometry.IsWithinRadius(x, y, -600.0, x, y, 0.0))
        {
            blockers.Add(StringLookup.Resolve(ConstantTables.ByteBlock80Slot52.Slot52Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
        }

        // A zero diameter also passes this guard. With the extra 0.1, a point 0.05 beyond the rim
        // must be inside and one 0.2 beyond must be outside; for a radius of 0.3 these points sit
        // at 0.35 and 0.5.
        if (radius >= 0.0)
        {
            double withinTolerance = radius + 0.05;
            if (!CircleGeometry.IsWithinRadius(x, y, diameterMm, x + withinTolerance, y, 0.1))
            {
                blockers.Add(StringLookup.Resolve(ConstantTables.ByteBlock64Slot53.Slot53Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
            }

            double beyondTolerance = radius + 0.2;
            if (CircleGeometry.IsWithinRadius(x, y, diameterMm, x + beyondTolerance, y, 0.1))
            {
                blockers.Add(StringLookup.Resolve(ConstantTables.ByteBlock64Slot54.Slot54Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
            }
        }
    }

    /// <summary>
    /// Expects GetCardinalPoints to return exactly four points, each one radius from the centre.
    /// For a zero diameter it expects four points that all equal the centre. The loop compares
    /// distances only, so the order and direction of the points are not checked.
    /// </summary>
    private static void VerifyCardinalPoints(double x, double y, double diameterMm, ICollection<string> blockers)
    {
        double expectedRadius = diameterMm / 2000.0;
        BuilderPoint[] perimeterPoints = CircleGeometry.GetCardinalPoints(x, y, diameterMm);
        // A wrong count ends the method, because the loop indexes exactly four points: fewer would
        // go out of range and extra ones would be ignored.
        if (perimeterPoints.Length != 4)
        {
            blockers.Add(
                StringLookup.Resolve(ConstantTables.ByteBlock48Slot55.Slot55Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)
                + perimeterPoints.Length);
            return;
        }

        for (int corner = 0; corner < 4; corner++)
        {
            double dx = perimeterPoints[corner].X - x;
            double dy = perimeterPoints[corner].Y - y;
            double dist = Math.Sqrt((dx * dx) + (dy * dy));
            // Math.Abs makes the expected distance the absolute radius, so a negative diameter is
            // measured against its size. With 600 mm each point, such as (x + 0.3, y), must sit
            // 0.3 from the centre.
            if (Math.Abs(dist - Math.Abs(expectedRadius)) > Tolerance)
            {
                blockers.Add(
                    StringLookup.Resolve(ConstantTables.ByteBlock32Slot56.Slot56Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)
                    + corner
                    + StringLookup.Resolve(ConstantTables.ByteBlock48Slot57.Slot57Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)
                    + Math.Abs(expectedRadius).ToString(StringLookup.Resolve(ConstantTables.ByteBlock16Slot58.Slot58Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix))
                    + StringLookup.Resolve(ConstantTables.ByteBlock16Slot59.Slot59Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)
                    + dist.ToString(StringLookup.Resolve(ConstantTables.ByteBlock16Slot60.Slot60Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)));
            }
        }

        // This zero-diameter call reuses the pile centre, so this part runs for every pile
        // whatever its diameter.
        BuilderPoint[] centerPoints = CircleGeometry.GetCardinalPoints(x, y, 0.0);
        if (centerPoints.Length != 4)
        {
            blockers.Add(
                StringLookup.Resolve(ConstantTables.ByteBlock48Slot61.Slot61Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)
                + centerPoints.Length);
            return;
        }

        foreach (BuilderPoint point in centerPoints)
        {
            if (Math.Abs(point.X - x) > Tolerance || Math.Abs(point.Y - y) > Tolerance)
            {
                blockers.Add(
                    StringLookup.Resolve(ConstantTables.ByteBlock48Slot62.Slot62Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)
                    + point.X
                    + StringLookup.Resolve(ConstantTables.ConstantBlob01.Bytes, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)
                    + point.Y
                    + StringLookup.Resolve(ConstantTables.ConstantBlob02.Bytes, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)
                    + x
                    + StringLookup.Resolve(ConstantTables.ConstantBlob03.Bytes, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)
                    + y
                    + StringLookup.Resolve(ConstantTables.ConstantBlob04.Bytes, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
            }
        }
    }
}
