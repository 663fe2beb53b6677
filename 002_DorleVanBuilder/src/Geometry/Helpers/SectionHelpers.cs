/*
 * Builds flat plan geometry for rectangular and square footprints: corners, edge loops,
 * centre-cross lines and axis-aligned bounds, all with Z set to 0. Callers give a centre, sizes in
 * millimetres and a rotation in degrees. Each size is divided by 2000, which converts to meters
 * and halves it in one step. The edge and bounds helpers reuse RotatedRectCorners, so they depend
 * on its corner order.
 */
using System;
using System.Linq;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.Geometry.Helpers;

public readonly record struct LineSegment(BuilderPoint Start, BuilderPoint End);

public readonly record struct BoundingBox(double MinX, double MinY, double MaxX, double MaxY);

public static class WallShapeFactory
{
    public static BuilderPoint PointAt(double x, double y)
    {
        return new BuilderPoint(x, y, 0.0);
    }

    /// <summary>
    /// Rotates the local offsets (±halfW, ±halfD) by the angle and adds the centre. Corners come as
    /// (+W,+D), (-W,+D), (-W,-D), (+W,-D), counterclockwise when Y points up. Example: centre
    /// (0,0), 2000 × 1000 mm at 0° gives (1, 0.5), (-1, 0.5), (-1, -0.5), (1, -0.5).
    /// </summary>
    public static BuilderPoint[] RotatedRectCorners(double cx, double cy, double widthMm, double depthMm, double angleDeg)
    {
        double angleRad = angleDeg * Math.PI / 180.0;
        double halfW = widthMm / 2000.0;
        double halfD = depthMm / 2000.0;
        double cos = Math.Cos(angleRad);
        double sin = Math.Sin(angleRad);
        return new BuilderPoint[4]
        {
            new BuilderPoint(cx + halfW * cos - halfD * sin, cy + halfW * sin + halfD * cos, 0.0),
            new BuilderPoint(cx - halfW * cos - halfD * sin, cy - halfW * sin + halfD * cos, 0.0),
            new BuilderPoint(cx - halfW * cos + halfD * sin, cy - halfW * sin - halfD * cos, 0.0),
            new BuilderPoint(cx + halfW * cos + halfD * sin, cy + halfW * sin - halfD * cos, 0.0)
        };
    }

    public static BuilderPoint[] SquareCorners(double cx, double cy, double sizeMm, double angleDeg)
    {
        return RotatedRectCorners(cx, cy, sizeMm, sizeMm, angleDeg);
    }

    /// <summary>
    /// Returns the four ends of the rectangle's two centre axes, not its corners: width ends first,
    /// then depth ends. At 0° with 2000 × 1000 mm around (0,0) that is (1,0), (-1,0), (0,0.5),
    /// (0,-0.5), so joining them in array order does not trace an outline.
    /// </summary>
    public static BuilderPoint[] CenteredRectCorners(double cx, double cy, double widthMm, double depthMm, double angleDeg)
    {
        double angleRad = angleDeg * Math.PI / 180.0;
        double halfW = widthMm / 2000.0;
        double halfD = depthMm / 2000.0;
        double cos = Math.Cos(angleRad);
        double sin = Math.Sin(angleRad);
        return new BuilderPoint[4]
        {
            new BuilderPoint(cx + halfW * cos, cy + halfW * sin, 0.0),
            new BuilderPoint(cx - halfW * cos, cy - halfW * sin, 0.0),
            new BuilderPoint(cx - halfD * sin, cy + halfD * cos, 0.0),
            new BuilderPoint(cx + halfD * sin, cy - halfD * cos, 0.0)
        };
    }

    /// <summary>
    /// Joins consecutive corners and closes the last back to the first, giving the outline in
    /// corner order.
    /// </summary>
    public static LineSegment[] RotatedRectEdges(double cx, double cy, double widthMm, double depthMm, double angleDeg)
    {
        BuilderPoint[] corners = RotatedRectCorners(cx, cy, widthMm, depthMm, angleDeg);
        return new LineSegment[4]
        {
            new LineSegment(corners[0], corners[1]),
            new LineSegment(corners[1], corners[2]),
            new LineSegment(corners[2], corners[3]),
            new LineSegment(corners[3], corners[0])
        };
    }

    public static LineSegment[] CenterCrossLines(double cx, double cy, double widthMm, double depthMm, double angleDeg)
    {
        double angleRad = angleDeg * Math.PI / 180.0;
        double halfW = widthMm / 2000.0;
        double halfD = depthMm / 2000.0;
        double cos = Math.Cos(angleRad);
        double sin = Math.Sin(angleRad);
        LineSegment widthLine = new LineSegment(new BuilderPoint(cx - halfW * cos, cy - halfW * sin, 0.0), new BuilderPoint(cx + halfW * cos, cy + halfW * sin, 0.0));
        // Runs from the -D end to the +D end, matching the width line's -W to +W direction.
        LineSegment depthLine = new LineSegment(new BuilderPoint(cx + halfD * sin, cy - halfD * cos, 0.0), new BuilderPoint(cx - halfD * sin, cy + halfD * cos, 0.0));
        return new LineSegment[2] { widthLine, depthLine };
    }

    /// <summary>
    /// Takes min and max over the rotated corners, so the box follows the rotation: 2000 × 1000 mm
    /// at 90° around (0,0) gives X from -0.5 to 0.5 and Y from -1 to 1.
    /// </summary>
    public static BoundingBox RotatedRectBounds(double cx, double cy, double widthMm, double depthMm, double angleDeg)
    {
        BuilderPoint[] corners = RotatedRectCorners(cx, cy, widthMm, depthMm, angleDeg);
        return new BoundingBox(corners.Min((BuilderPoint p) => p.X), corners.Min((BuilderPoint p) => p.Y), corners.Max((BuilderPoint p) => p.X), corners.Max((BuilderPoint p) => p.Y));
    }

    public static (double H, double D) HalfMmPairToMeters(double widthMm, double depthMm)
    {
        return (H: widthMm / 2000.0, D: depthMm / 2000.0);
    }

    public static BuilderPoint PointFromCoords(double x, double y)
    {
        return new BuilderPoint(x, y, 0.0);
    }

    public static double HalfMmToMeters(double valueMm)
    {
        return valueMm / 2000.0;
    }

    public static double MmToMeters(double valueMm)
    {
        return valueMm / 1000.0;
    }

    /// <summary>
    /// Ignores rotation; a 400 mm square at (1, 1) spans 0.8 to 1.2 on both axes.
    /// </summary>
    public static BoundingBox SquareBoundsAt(double cx, double cy, double sizeMm)
    {
        double half = HalfMmToMeters(sizeMm);
        return new BoundingBox(cx - half, cy - half, cx + half, cy + half);
    }
}
