/*
 * Checks a column's geometry by recomputing its outline points here and comparing them with what
 * WallShapeFactory returns for the same inputs, adding a text issue for each mismatch larger than
 * 1e-9. VerifyColumn sends circular columns to CheckCircularColumn and returns early. Every other
 * shape gets the half-sizes in meters and the cosine and sine of its rotation worked out once.
 * Those values go to the corner, side-point and centerline checks, which all append to one shared
 * issue list. The second list in each result is always empty.
 */
using DorleVan.Builder.Elements.Columns;
using DorleVan.Builder.Elements.Verification;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.Geometry.Helpers;

public static class ColumnGeometryVerification
{
    /// <summary>
    /// Absolute tolerance, in the same units as the coordinates, used by every comparison in this
    /// class.
    /// </summary>
    private const double Tolerance = 1e-9;

    /// <summary>
    /// Issues collect in the order the checks run, so for non-circular columns corner issues come
    /// before side-point and centerline issues.
    /// </summary>
    public static ElementVerificationResult VerifyColumn(ColumnElement column)
    {
        var issues = new List<string>();

        if (column.Geometry.Shape == ColumnShape.Circular)
        {
            CheckCircularColumn(column, issues);
            return new ElementVerificationResult(issues, new List<string>());
        }

        // These are read once and passed to all three checks, so the checks use the same
        // trigonometry values.
        double widthMm = column.Geometry.WidthMm;
        double depthMm = column.Geometry.DepthMm;
        // Rotation is given in degrees and converted to radians for Math.Cos and Math.Sin.
        double angle = column.Geometry.RotationAngleDegrees * Math.PI / 180.0;

        // Dividing millimetres by 2000 gives half the size in meters, for example a 600 mm width
        // gives 0.3.
        double halfWidth = widthMm / 2000.0;
        double halfDepth = depthMm / 2000.0;
        double cos = Math.Cos(angle);
        double sin = Math.Sin(angle);

        CheckCornersCoordinates(column, widthMm, depthMm, halfWidth, halfDepth, cos, sin, issues);
        CheckBoundingBox(column, widthMm, depthMm, halfWidth, halfDepth, cos, sin, issues);
        CheckCenterlines(column, widthMm, depthMm, halfWidth, halfDepth, cos, sin, issues);

        return new ElementVerificationResult(issues, new List<string>());
    }

    /// <summary>
    /// Returns one result per column in input order, and ToList runs every check right away instead
    /// of deferring it.
    /// </summary>
    public static IReadOnlyList<ElementVerificationResult> VerifyColumns(IEnumerable<ColumnElement> columns) =>
        columns.Select(VerifyColumn).ToList();

    private static void CheckCircularColumn(ColumnElement column, List<string> issues)
    {
        // The radius in meters is half the diameter divided by 1000, so 500 mm gives 0.25, and it
        // is checked against the factory's conversion.
        double expectedRadius = column.Geometry.DiameterMm / 2000.0;
        double factoryRadius = WallShapeFactory.HalfMmToMeters(column.Geometry.DiameterMm);

        if (Math.Abs(expectedRadius - factoryRadius) > Tolerance)
        {
            issues.Add(
                StringLookup.Resolve(ConstantTables.ByteTable238.Data23, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)
                + expectedRadius
                + StringLookup.Resolve(ConstantTables.ByteTable248.Data24, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)
                + factoryRadius);
        }

        // The center is passed through the factory's point builder and compared with the raw
        // coordinates, which catches any shift or rounding the factory applies.
        var expectedCenter = WallShapeFactory.PointFromCoords(column.Geometry.X, column.Geometry.Y);
        if (Math.Abs(column.Geometry.X - expectedCenter.X) > Tolerance || Math.Abs(column.Geometry.Y - expectedCenter.Y) > Tolerance)
        {
            issues.Add(StringLookup.Resolve(ConstantTables.ByteTable258.Data25, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
        }
    }

    private static void CheckCornersCoordinates(
        ColumnElement column, double widthMm, double depthMm,
        double halfWidth, double halfDepth, double cos, double sin,
        List<string> issues)
    {
        // Each corner is the local offset (±halfWidth, ±halfDepth) rotated by the angle and added
        // to the center, ordered (+,+), (−,+), (−,−), (+,−). For example, width 600, depth 400,
        // angle 0 and center (0,0) give (0.3,0.2), (−0.3,0.2), (−0.3,−0.2), (0.3,−0.2).
        var expected = new (double X, double Y)[4]
        {
            (column.Geometry.X + halfWidth * cos - halfDepth * sin, column.Geometry.Y + halfWidth * sin + halfDepth * cos),
            (column.Geometry.X - halfWidth * cos - halfDepth * sin, column.Geometry.Y - halfWidth * sin + halfDepth * cos),
            (column.Geometry.X - halfWidth * cos + halfDepth * sin, column.Geometry.Y - halfWidth * sin - halfDepth * cos),
            (column.Geometry.X + halfWidth * cos + halfDepth * sin, column.Geometry.Y + halfWidth * sin - halfDepth * cos)
        };

        // Square columns are checked against the single-size factory call that takes only the
        // width, while the expected corners still use halfDepth. Other shapes pass both width and
        // depth.
        var actual = column.Geometry.Shape == ColumnShape.Square
            ? WallShapeFactory.SquareCorners(column.Geometry.X, column.Geometry.Y, column.Geometry.WidthMm, column.Geometry.RotationAngleDegrees)
            : WallShapeFactory.RotatedRectCorners(column.Geometry.X, column.Geometry.Y, column.Geometry.WidthMm, column.Geometry.DepthMm, column.Geometry.RotationAngleDegrees);

        // Corners are compared by index, so the factory must return at least four points in the
        // same order as the expected array. Each differing corner adds its own issue.
        for (int index = 0; index < 4; index++)
        {
            if (Math.Abs(expected[index].X - actual[index].X) > Tolerance || Math.Abs(expected[index].Y - actual[index].Y) > Tolerance)
            {
                // The message combines looked-up text with the corner index and both coordinate
                // pairs, each formatted with a looked-up format string.
                issues.Add(
                    StringLookup.Resolve(ConstantTables.ByteTable268.Data26, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)
                    + index
                    + StringLookup.Resolve(ConstantTables.ByteTable278.Data27, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)
                    + expected[index].X.ToString(StringLookup.Resolve(ConstantTables.ByteTable288.Data28, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix))
                    + StringLookup.Resolve(ConstantTables.ByteTable298.Data29, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)
                    + expected[index].Y.ToString(StringLookup.Resolve(ConstantTables.ByteTable308.Data30, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix))
                    + StringLookup.Resolve(ConstantTables.ByteTable318.Data31, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)
                    + actual[index].X.ToString(StringLookup.Resolve(ConstantTables.ByteTable328.Data32, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix))
                    + StringLookup.Resolve(ConstantTables.ByteTable338.Data33, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)
                    + actual[index].Y.ToString(StringLookup.Resolve(ConstantTables.ByteTable348.Data34, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix))
                    + StringLookup.Resolve(ConstantTables.ByteTable358.Data35, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
            }
        }
    }

    private static void CheckBoundingBox(
        ColumnElement column, double widthMm, double depthMm,
        double halfWidth, double halfDepth, double cos, double sin,
        List<string> issues)
    {
        // These are the midpoints of the four sides: the two ends of the rotated width axis first,
        // then the two ends of the depth axis. With width 600, depth 400, angle 0 and center (0,0)
        // they are (0.3,0), (−0.3,0), (0,0.2), (0,−0.2).
        var expected = new (double X, double Y)[4]
        {
            (column.Geometry.X + halfWidth * cos, column.Geometry.Y + halfWidth * sin),
            (column.Geometry.X - halfWidth * cos, column.Geometry.Y - halfWidth * sin),
            (column.Geometry.X - halfDepth * sin, column.Geometry.Y + halfDepth * cos),
            (column.Geometry.X + halfDepth * sin, column.Geometry.Y - halfDepth * cos)
        };

        // Here the width and depth passed on are the millimetre values, not the halved meter
        // values, so any unit conversion happens inside the factory call.
        var actual = WallShapeFactory.CenteredRectCorners(column.Geometry.X, column.Geometry.Y, widthMm, depthMm, column.Geometry.RotationAngleDegrees);

        for (int index = 0; index < 4; index++)
        {
            if (Math.Abs(expected[index].X - actual[index].X) > Tolerance || Math.Abs(expected[index].Y - actual[index].Y) > Tolerance)
            {
                issues.Add(
                    StringLookup.Resolve(ConstantTables.ByteTable368.Data36, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)
                    + index
                    + StringLookup.Resolve(ConstantTables.ByteTable378.Data37, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)
                    + expected[index].X.ToString(StringLookup.Resolve(ConstantTables.ByteTable388.Data38, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix))
                    + StringLookup.Resolve(ConstantTables.ByteTable398.Data39, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)
                    + expected[index].Y.ToString(StringLookup.Resolve(ConstantTables.ByteTable408.Data40, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix))
                    + StringLookup.Resolve(ConstantTables.ByteTable418.Data41, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)
                    + actual[index].X.ToString(StringLookup.Resolve(ConstantTables.ByteTable428.Data42, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix))
                    + StringLookup.Resolve(ConstantTables.ByteTable438.Data43, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)
                    + actual[index].Y.ToString(StringLookup.Resolve(ConstantTables.ByteTable448.Data44, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix))
                    + StringLookup.Resolve(ConstantTables.ByteTable458.Data45, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
            }
        }
    }

    /// <summary>
    /// The factory result must hold at least two segments. Index 0 is checked as the width axis and
    /// index 1 as the depth axis.
    /// </summary>
    private static void CheckCenterlines(
        ColumnElement column, double widthMm, double depthMm,
        double halfWidth, double halfDepth, double cos, double sin,
        List<string> issues)
    {
        // The width line runs from the local point (−halfWidth, 0) to (+halfWidth, 0) after
        // rotation.
        double widthStartX = column.Geometry.X - halfWidth * cos;
        double widthStartY = column.Geometry.Y - halfWidth * sin;
        double widthEndX = column.Geometry.X + halfWidth * cos;
        double widthEndY = column.Geometry.Y + halfWidth * sin;
        // The depth line runs from the local point (0, −halfDepth) to (0, +halfDepth), so its
        // start uses +sin and −cos.
        double depthStartX = column.Geometry.X + halfDepth * sin;
        double depthStartY = column.Geometry.Y - halfDepth * cos;
        double depthEndX = column.Geometry.X - halfDepth * sin;
        double depthEndY = column.Geometry.Y + halfDepth * cos;

        LineSegment[] lines = WallShapeFactory.CenterCrossLines(column.Geometry.X, column.Geometry.Y, widthMm, depthMm, column.Geometry.RotationAngleDegrees);

        // Both endpoints must match in their stated direction, so a segment with swapped start and
        // end is reported as a mismatch.
        if (Math.Abs(lines[0].Start.X - widthStartX) > Tolerance || Math.Abs(lines[0].Start.Y - widthStartY) > Tolerance ||
            Math.Abs(lines[0].End.X - widthEndX) > Tolerance || Math.Abs(lines[0].End.Y - widthEndY) > Tolerance)
        {
            issues.Add(StringLookup.Resolve(ConstantTables.ByteTable468.Data46, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
        }

        if (Math.Abs(lines[1].Start.X - depthStartX) > Tolerance || Math.Abs(lines[1].Start.Y - depthStartY) > Tolerance ||
            Math.Abs(lines[1].End.X - depthEndX) > Tolerance || Math.Abs(lines[1].End.Y - depthEndY) > Tolerance)
        {
            issues.Add(StringLookup.Resolve(ConstantTables.ByteTable478.Data47, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
        }
    }
}
