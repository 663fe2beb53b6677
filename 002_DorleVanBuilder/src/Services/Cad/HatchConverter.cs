/*
 * Turns one DXF hatch into screen-space visuals through a caller-supplied emit callback and
 * records each outcome in the import report's per-type tallies. Boundary edges (lines, arcs,
 * ellipses, splines, bulged polylines) are sampled into rings via the world-to-screen transform.
 * Partly unresolved boundaries become outlines only, solid patterns become a tinted fill, and
 * other patterns get clipped parallel lines plus outlines when the estimated line count is small
 * enough. Otherwise they get outlines with a faint fill. The only state is the local ring lists,
 * which are handed to the emitted visuals without copying.
 */
using netDxf.Entities;
using DorleVan.Builder.Models.Cad;

namespace DorleVan.Builder.Services.Cad;

/// <summary>
/// Converts DXF hatches into screen-space visuals: a tinted fill for solid hatches, clipped
/// parallel pattern lines plus the boundary rings for patterned hatches of moderate density,
/// and the boundary rings with a faint fill for everything denser, capped at
/// <see cref="MaxPatternSegments"/> pattern segments.
/// </summary>
internal static class HatchConverter
{
    /// <summary>
    /// Serves twice: as the upper bound on the estimated line count that allows pattern drawing,
    /// and as a hard stop on segments emitted by EmitHatchLines for one hatch.
    /// </summary>
    private const int MaxPatternSegments = 600;
    /// <summary>
    /// Screen spacing is divided by this, so 0.5 doubles the gap between drawn pattern lines
    /// relative to the pattern's own interval.
    /// </summary>
    private const double PatternDensityFactor = 0.5;
    private const int MaxArcSampleSteps = 64;
    private const int MaxEllipseSampleSteps = 64;
    private const int SplineEdgePrecision = 64;
    /// <summary>
    /// Angular step used to pick sample counts; a 90° sweep of about 1.5708 rad gives ceil(1.5708 /
    /// 0.19635) = 8 segments before clamping.
    /// </summary>
    private const double SampleAngleStep = 0.19634954084936207;
    private const double DefaultSpacingDivisor = 40d;
    /// <summary>
    /// Alpha given to the colour of solid hatch fills; the fallback for dense patterns uses the
    /// lower FaintFillAlpha.
    /// </summary>
    private const byte SolidFillAlpha = 96;
    private const byte FaintFillAlpha = 40;

    public static void ConvertHatch(
        Hatch hatch,
        Affine2 worldToScreen,
        string layer,
        uint colorArgb,
        Action<CadVisual> emit,
        CadImportReport report)
    {
        // When no path yields a ring, nothing is emitted, but the hatch is still tallied in both
        // the simplified and visual counts.
        if (!TryResolveBoundary(hatch, worldToScreen, out List<List<Vec2>> boundary, out bool simplified))
        {
            CadDxfImporter.IncrementCount(report.SimplifiedByType, StringLookup.Resolve(ConstantTables.DataBlock3616.Bytes, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
            CadDxfImporter.IncrementCount(report.VisualByType, StringLookup.Resolve(ConstantTables.DataBlock3716.Bytes, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
            return;
        }

        // Solid is decided from the fill type or a case-insensitive pattern-name match; a null
        // pattern is never solid.
        bool solid = hatch.Pattern is not null
            && (hatch.Pattern.Fill == HatchFillType.SolidFill
                || string.Equals(hatch.Pattern.Name, StringLookup.Resolve(ConstantTables.DataBlock3816.Bytes, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix), StringComparison.OrdinalIgnoreCase));
        // Checked before the solid case, so a solid hatch with any unresolved path gets outlines
        // only and no fill.
        if (simplified)
        {
            EmitBoundaryPolylines(boundary, layer, colorArgb, emit);
            CadDxfImporter.IncrementCount(report.SimplifiedByType, StringLookup.Resolve(ConstantTables.DataBlock3916.Bytes, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
            CadDxfImporter.IncrementCount(report.VisualByType, StringLookup.Resolve(ConstantTables.DataBlock4016.Bytes, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
            return;
        }

        if (solid)
        {
            emit(new CadVisualFill(ToReadOnlyRings(boundary)) { Layer = layer, ColorArgb = CadDxfImporter.WithAlpha(colorArgb, SolidFillAlpha), SourceType = StringLookup.Resolve(ConstantTables.DataBlock4116.Bytes, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix) });
            CadDxfImporter.IncrementCount(report.VisualByType, StringLookup.Resolve(ConstantTables.DataBlock4216.Bytes, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
            return;
        }

        // From here the bounds and diagonal are in screen units because the rings were already
        // transformed.
        Aabb bounds = BoundsOf(boundary);
        double diagonal = Math.Sqrt(bounds.Width * bounds.Width + bounds.Height * bounds.Height);
        double linearScale = LinearScaleOf(worldToScreen);
        // The screen diagonal is turned back into world units for the fallback spacing, and the
        // world result is scaled back to screen and doubled. Example: pattern delta (0, 3) at
        // scale 1 is 3 world units, linear scale 2 makes it 6, and dividing by 0.5 gives 12.
        double spacingWorld = ResolveSpacingWorld(hatch, diagonal / linearScale) * linearScale / PatternDensityFactor;
        // Continuing the example, 120 x 90 bounds have diagonal 150, so ceil(150 / 12) = 13 lines,
        // well under 600, and pattern lines are drawn.
        int approximateSegments = EstimateSegmentCount(bounds, spacingWorld);
        // A zero estimate (degenerate bounds) or the int.MaxValue returned for unusable spacing
        // falls through to the faint-fill branch.
        if (approximateSegments > 0 && approximateSegments <= MaxPatternSegments)
        {
            // Pattern angle is stored in degrees; a missing pattern means horizontal lines.
            double angle = (hatch.Pattern?.Angle ?? 0d) * Math.PI / 180d;
            EmitHatchLines(boundary, angle, spacingWorld, layer, colorArgb, emit);
            EmitBoundaryPolylines(boundary, layer, colorArgb, emit);
            CadDxfImporter.IncrementCount(report.VisualByType, StringLookup.Resolve(ConstantTables.DataBlock4316.Bytes, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
            return;
        }

        EmitBoundaryPolylines(boundary, layer, colorArgb, emit);
        emit(new CadVisualFill(ToReadOnlyRings(boundary)) { Layer = layer, ColorArgb = CadDxfImporter.WithAlpha(colorArgb, FaintFillAlpha), SourceType = StringLookup.Resolve(ConstantTables.DataBlock4416.Bytes, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix) });
        CadDxfImporter.IncrementCount(report.SimplifiedByType, StringLookup.Resolve(ConstantTables.DataBlock4516.Bytes, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
        CadDxfImporter.IncrementCount(report.VisualByType, StringLookup.Resolve(ConstantTables.DataBlock4616.Bytes, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
    }

    /// <summary>
    /// Resolves a hatch's boundary edges into screen-space polygon rings. Returns false if no
    /// boundary can be resolved; simplified=true when some boundary path could not be resolved
    /// (the caller then draws only the resolved rings as outlines).
    /// </summary>
    private static bool TryResolveBoundary(Hatch hatch, Affine2 b, out List<List<Vec2>> rings, out bool simplified)
    {
        rings = [];
        simplified = false;
        // Each path becomes its own ring; one bad path marks the result simplified but does not
        // discard the other rings.
        foreach (HatchBoundaryPath path in hatch.BoundaryPaths)
        {
            List<Vec2> ring = [];
            bool edgeResolved = true;

            // Edges are chained into one ring in order, and AppendDistinct drops the shared
            // endpoint where one edge ends and the next begins.
            foreach (HatchBoundaryPath.Edge edge in path.Edges)
            {
                EntityObject? converted;
                try
                {
                    converted = edge.ConvertTo();
                }
                catch
                {
                    edgeResolved = false;
                    break;
                }

                if (!AppendEdge(converted, b, ring))
                {
                    edgeResolved = false;
                    break;
                }
            }

            // Fewer than two distinct points cannot form an outline, so such a path also counts as
            // simplified.
            if (!edgeResolved || ring.Count < 2)
            {
                simplified = true;
                continue;
            }

            rings.Add(ring);
        }

        // True as long as at least one ring survived, even if others were dropped.
        return rings.Count > 0;
    }

    private static bool AppendEdge(EntityObject edge, Affine2 b, List<Vec2> ring)
    {
        switch (edge)
        {
            case Line line:
                AppendDistinct(ring, b.ApplyPoint(new(line.StartPoint.X, line.StartPoint.Y)));
                AppendDistinct(ring, b.ApplyPoint(new(line.EndPoint.X, line.EndPoint.Y)));
                return true;
            // Arcs are sampled counterclockwise from start to end angle.
            case Arc arc:
                double startRad = arc.StartAngle * (Math.PI / 180d);
                double sweepRad = arc.EndAngle * (Math.PI / 180d) - startRad;
                // A nonpositive sweep wraps by a full turn: start 350°, end 10° gives -340°, which
                // becomes 20°; equal angles become a full circle.
                if (sweepRad <= 1e-12)
                {
                    sweepRad += Math.PI * 2d;
                }
                int segments = Math.Clamp((int)Math.Ceiling(sweepRad / SampleAngleStep), 2, MaxArcSampleSteps);
                Vec2 center = new(arc.Center.X, arc.Center.Y);
                for (int i = 0; i <= segments; i++)
                {
                    double angle = startRad + sweepRad * i / segments;
                    AppendDistinct(ring, b.ApplyPoint(new(
                        center.X + (arc.Radius * Math.Cos(angle)),
                        center.Y + (arc.Radius * Math.Sin(angle)))));
                }
                return true;
            case Ellipse ellipse:
                // MajorAxis and MinorAxis are full axis lengths, so they are halved into
                // semi-axes.
                double semiMajor = ellipse.MajorAxis / 2d;
                double semiMinor = ellipse.MinorAxis / 2d;
                double rot = ellipse.Rotation * (Math.PI / 180d);
                double t0 = ellipse.StartAngle * (Math.PI / 180d);
                double span = (ellipse.EndAngle * (Math.PI / 180d)) - t0;
                if (span <= 1e-12)
                {
                    span += Math.PI * 2d;
                }
                // Ellipses take at least 4 samples where arcs take 2, so a short elliptical span
                // is not flattened into a single chord.
                int ellipseSegments = Math.Clamp((int)Math.Ceiling(span / SampleAngleStep), 4, MaxEllipseSampleSteps);
                Vec2 ellipseCenter = new(ellipse.Center.X, ellipse.Center.Y);
                double cosRot = Math.Cos(rot);
                double sinRot = Math.Sin(rot);
                for (int i = 0; i <= ellipseSegments; i++)
                {
                    // t is the parametric angle; the local point is rotated by the ellipse
                    // rotation and then offset by the centre.
                    double t = t0 + (span * i / ellipseSegments);
                    double localX = semiMajor * Math.Cos(t);
                    double localY = semiMinor * Math.Sin(t);
                    AppendDistinct(ring, b.ApplyPoint(new(
                        ellipseCenter.X + (localX * cosRot) - (localY * sinRot),
                        ellipseCenter.Y + (localX * sinRot) + (localY * cosRot))));
                }
                return true;
            case Spline spline:
                // Splines are flattened by netDxf into a polyline at fixed precision and then
                // handled like any other polyline edge.
                return AppendPolyline(spline.ToPolyline2D(SplineEdgePrecision), b, ring);
            case Polyline2D polylineEdge:
                return AppendPolyline(polylineEdge, b, ring);
            default:
                return false;
        }
    }

    private static bool AppendPolyline(Polyline2D polyline, Affine2 b, List<Vec2> ring)
    {
        List<Polyline2DVertex> vertices = polyline.Vertexes;
        int count = vertices.Count;
        // A polyline with fewer than two vertices fails, which marks its path simplified.
        if (count < 2)
        {
            return false;
        }

        // A closed polyline gets one more edge, and the modulo below wraps it from the last vertex
        // back to the first.
        int edgeCount = polyline.IsClosed ? count : count - 1;
        for (int i = 0; i < edgeCount; i++)
        {
            Polyline2DVertex start = vertices[i];
            Polyline2DVertex end = vertices[(i + 1) % count];
            Vec2 startP = new(start.Position.X, start.Position.Y);
            Vec2 endP = new(end.Position.X, end.Position.Y);
            // Bulge belongs to the segment starting at this vertex; near-zero bulge means a
            // straight segment.
            double bulge = start.Bulge;
            if (Math.Abs(bulge) < 1e-12)
            {
                AppendDistinct(ring, b.ApplyPoint(startP));
                AppendDistinct(ring, b.ApplyPoint(endP));
                continue;
            }
            AppendBulgeEdge(startP, endP, bulge, b, ring);
        }

        return true;
    }

    private static void AppendBulgeEdge(Vec2 startP, Vec2 endP, double bulge, Affine2 b, List<Vec2> ring)
    {
        Vec2 chord = endP - startP;
        double length = chord.Length;
        // Bulge is tan(θ/4) of the included angle θ, so this is θ/2 and the sweep below is θ.
        double tangent = 2d * Math.Atan(bulge);
        if (length < 1e-9 || Math.Abs(Math.Tan(tangent)) < 1e-12)
        {
            AppendDistinct(ring, b.ApplyPoint(startP));
            AppendDistinct(ring, b.ApplyPoint(endP));
            return;
        }

        // Signed distance from the chord midpoint to the centre along the chord's left normal.
        // Example: bulge 1 from (0,0) to (2,0) gives θ/2 = 90°, a distance of about 0, centre
        // (1,0) and radius 1.
        double sagitta = (length / 2d) / Math.Tan(tangent);
        Vec2 midpoint = (startP + endP) * 0.5;
        Vec2 normalized = new Vec2(-chord.Y, chord.X) * (1d / length);
        Vec2 center = midpoint + (normalized * sagitta);
        double radius = (startP - center).Length;
        double startAngle = Math.Atan2(startP.Y - center.Y, startP.X - center.X);
        // Continuing the example, the sweep is π from start angle π, counterclockwise through
        // (1,-1), using ceil(π / 0.19635) = 16 segments; a negative bulge sweeps clockwise.
        double sweepAngle = 4d * Math.Atan(bulge);
        int segments = Math.Clamp((int)Math.Ceiling(Math.Abs(sweepAngle) / SampleAngleStep), 2, MaxArcSampleSteps);
        for (int k = 0; k <= segments; k++)
        {
            double angle = startAngle + (sweepAngle * k / segments);
            AppendDistinct(ring, b.ApplyPoint(new(
                center.X + (radius * Math.Cos(angle)),
                center.Y + (radius * Math.Sin(angle)))));
        }
    }

    /// <summary>
    /// Only the previous point is compared, so consecutive duplicates are dropped but a ring that
    /// returns to its first point keeps both copies.
    /// </summary>
    private static void AppendDistinct(List<Vec2> ring, Vec2 point)
    {
        if (ring.Count > 0)
        {
            Vec2 last = ring[^1];
            if (Math.Abs(last.X - point.X) < 1e-12 && Math.Abs(last.Y - point.Y) < 1e-12)
            {
                return;
            }
        }
        ring.Add(point);
    }

    private static void EmitHatchLines(List<List<Vec2>> rings, double angle, double spacing, string layer, uint colorArgb, Action<CadVisual> emit)
    {
        // Rejects zero, negative, NaN and infinite spacing, any of which would stall or break the
        // offset loop.
        if (!(spacing > 0d) || double.IsInfinity(spacing))
        {
            return;
        }

        Vec2 direction = new(Math.Cos(angle), Math.Sin(angle));
        Vec2 normal = new(-direction.Y, direction.X);
        // Projecting every ring point onto the normal gives the offset band that the hatch lines
        // must cover.
        double minOffset = double.MaxValue;
        double maxOffset = double.MinValue;
        foreach (List<Vec2> ring in rings)
        {
            foreach (Vec2 point in ring)
            {
                double offset = point.Dot(normal);
                if (offset < minOffset)
                {
                    minOffset = offset;
                }
                if (offset > maxOffset)
                {
                    maxOffset = offset;
                }
            }
        }

        if (maxOffset <= minOffset)
        {
            return;
        }

        int emitted = 0;
        List<double> crossings = [];
        // Lines start half a spacing inside the band. Example: a 10 x 10 square at angle 0 with
        // spacing 4 gets lines at offsets 2 and 6; 10 is excluded.
        for (double lineOffset = minOffset + spacing * 0.5; lineOffset < maxOffset; lineOffset += spacing)
        {
            crossings.Clear();
            foreach (List<Vec2> ring in rings)
            {
                int count = ring.Count;
                // previous starts at the last index, so the closing edge from last point to first
                // point is tested too.
                for (int current = 0, previous = count - 1; current < count; previous = current++)
                {
                    Vec2 edgeStart = ring[previous];
                    Vec2 edgeEnd = ring[current];
                    double startSide = edgeStart.Dot(normal) - lineOffset;
                    double endSide = edgeEnd.Dot(normal) - lineOffset;
                    // Treating an endpoint exactly on the line as the negative side keeps a vertex
                    // lying on the line from being counted twice.
                    if (startSide > 0d != endSide > 0d)
                    {
                        double t = startSide / (startSide - endSide);
                        Vec2 crossing = edgeStart + (edgeEnd - edgeStart) * t;
                        // Crossings from all rings are pooled, so pairing them gives even-odd
                        // clipping and holes stay unhatched.
                        crossings.Add(crossing.Dot(direction));
                    }
                }
            }

            if (crossings.Count < 2)
            {
                continue;
            }

            crossings.Sort();
            // Sorted crossings are paired as entry and exit; an odd leftover crossing is ignored.
            for (int k = 0; k + 1 < crossings.Count; k += 2)
            {
                double from = crossings[k];
                double to = crossings[k + 1];
                if (to - from < 1e-9)
                {
                    continue;
                }

                // Since direction and normal are orthonormal, a position along the line plus the
                // line offset rebuilds the screen point.
                List<Vec2> segment = [direction * from + normal * lineOffset, direction * to + normal * lineOffset];
                emit(new CadVisualPolyline(segment, false) { Layer = layer, ColorArgb = colorArgb, SourceType = StringLookup.Resolve(ConstantTables.DataBlock4716.Bytes, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix) });
                // The cap counts segments across all lines of this hatch, so very dense hatching
                // stops partway through.
                if (++emitted >= MaxPatternSegments)
                {
                    return;
                }
            }
        }
    }

    private static void EmitBoundaryPolylines(List<List<Vec2>> rings, string layer, uint colorArgb, Action<CadVisual> emit)
    {
        foreach (List<Vec2> ring in rings)
        {
            // Rings from TryResolveBoundary already have two or more points, so here this only
            // guards other callers' input.
            if (ring.Count >= 2)
            {
                emit(new CadVisualPolyline(ring, true) { Layer = layer, ColorArgb = colorArgb, SourceType = StringLookup.Resolve(ConstantTables.DataBlock4816.Bytes, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix) });
            }
        }
    }

    /// <summary>
    /// Resolves a hatch pattern-line family to a world-space hatch interval: the first line
    /// definition's delta magnitude (scaled) when nonzero, otherwise the boundary diagonal / 40.
    /// </summary>
    private static double ResolveSpacingWorld(Hatch hatch, double diagonal)
    {
        // Nonpositive scales fall back to 1 so spacing cannot be zero or flip sign.
        double scale = hatch.Pattern?.Scale ?? 1d;
        if (scale <= 0d)
        {
            scale = 1d;
        }
        List<HatchPatternLineDefinition>? defs = hatch.Pattern?.LineDefinitions;
        if (defs is not null && defs.Count > 0)
        {
            // Only the first line definition is used. Example: delta (0, 0.125) at scale 8 gives a
            // spacing of 1.
            netDxf.Vector2 delta = defs[0].Delta;
            double spacing = Math.Sqrt((delta.X * delta.X) + (delta.Y * delta.Y)) * scale;
            if (spacing > 1e-9)
            {
                return spacing;
            }
        }

        // Fallback when there are no usable definitions: a 200-unit diagonal gives a spacing of 5.
        return diagonal / DefaultSpacingDivisor;
    }

    private static int EstimateSegmentCount(Aabb bounds, double spacing)
    {
        if (!(spacing > 0d) || double.IsInfinity(spacing))
        {
            return int.MaxValue;
        }

        // Counts lines across the bounding-box diagonal, a worst case for any line angle, not the
        // exact number of clipped segments.
        double estimate = Math.Ceiling(Math.Sqrt(bounds.Width * bounds.Width + bounds.Height * bounds.Height) / spacing);
        if (estimate >= int.MaxValue)
        {
            return int.MaxValue;
        }

        return (int)estimate;
    }

    private static double LinearScaleOf(Affine2 b)
    {
        Vec2 origin = b.ApplyPoint(new(0d, 0d));
        Vec2 axisX = b.ApplyPoint(new(1d, 0d)) - origin;
        Vec2 axisY = b.ApplyPoint(new(0d, 1d)) - origin;
        // Square root of the absolute determinant of the linear part, with translation removed by
        // subtracting the origin. A transform scaling x by 2 and y by -2 has determinant -4, so it
        // yields 2.
        return Math.Sqrt(Math.Abs((axisX.X * axisY.Y) - (axisX.Y * axisY.X)));
    }

    private static Aabb BoundsOf(List<List<Vec2>> rings)
    {
        // Starts from the empty box so the first union takes the first ring's extent.
        Aabb bounds = Aabb.Empty;
        foreach (List<Vec2> ring in rings)
        {
            bounds = bounds.Union(Aabb.FromPoints(ring));
        }
        return bounds;
    }

    private static List<IReadOnlyList<Vec2>> ToReadOnlyRings(List<List<Vec2>> rings)
    {
        List<IReadOnlyList<Vec2>> result = new(rings.Count);
        foreach (List<Vec2> ring in rings)
        {
            // The same list instances are stored, so the fill shares its rings with any outline
            // polylines emitted for the same hatch.
            result.Add(ring);
        }
        return result;
    }
}
