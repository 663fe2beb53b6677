using DorleVan.Builder.Models;

namespace DorleVan.Builder.Geometry.Helpers
{
    /// <summary>
    /// Divides a beam axis segment at the columns it passes through,
    /// returning the boundary points that define the individual sub-segments.
    ///
    /// Algorithm:
    ///   1. For every column the line enters, compute one boundary point on the line:
    ///        - For a rectangular column: intersect the axis with the column cross line
    ///          that is most perpendicular to the axis.
    ///        - For a circular column: project the column centre onto the line axis (nearest-t).
    ///   2. Skip points closer than the minimum sub-segment length to either span end.
    ///   3. Sort all boundary parameters t along the line (0 = start, totalLength = end).
    ///   4. Deduplicate by the minimum sub-segment length (20 mm).
    ///   5. Return the list of intermediate boundary points (not including span endpoints).
    /// </summary>
    public static class ColumnSegmentDivider
    {
        private const double ParallelEps   = 1e-12;
        private const double MinSegLenM    = 0.02; // 20 mm deduplication threshold

        // ── Column source ──────────────────────────────────────────────────

        /// <summary>Minimal column descriptor for the divide helper.</summary>
        public readonly record struct DivideColumn(
            double X,
            double Y,
            double WidthMm,
            double DepthMm,
            double DiameterMm,    // for circular cross-section
            double RotationDeg,
            bool   Circular);     // true for a circular cross-section

        // ── Public API ─────────────────────────────────────────────────────

        /// <summary>
        /// Returns the ordered intermediate boundary points along a beam axis from
        /// <paramref name="start"/> to <paramref name="end"/> at every column it crosses.
        /// The span endpoints themselves are <em>not</em> included — the caller supplies
        /// them when assembling the sub-span list.
        /// </summary>
        public static List<BuilderPoint> FindDivisionPoints(
            BuilderPoint start,
            BuilderPoint end,
            IEnumerable<DivideColumn> columns)
        {
            var boundaries = new List<BuilderPoint>();

            double x0 = start.X, y0 = start.Y;
            double x1 = end.X,   y1 = end.Y;

            double dx  = x1 - x0;
            double dy  = y1 - y0;
            // len holds the squared length, so the 1e-12 cut rejects spans shorter than about
            // 1e-6. len2 below is the real length.
            double len = dx * dx + dy * dy;
            if (len < ParallelEps) return boundaries; // degenerate span

            double len2 = Math.Sqrt(len);

            // ── Step 1: collect boundary t-parameters from every column ───
            var boundaryPoints = new List<(double t, double px, double py)>();

            // Each column adds at most one point. A column the segment misses, or one that yields
            // no intersection, adds nothing.
            foreach (var col in columns)
            {
                if (!LineEntersColumn(x0, y0, x1, y1, col)) continue;

                double px, py;

                if (col.Circular)
                {
                    // Circular: project centre onto line axis (nearest point on axis to centre).
                    double t = ((col.X - x0) * dx + (col.Y - y0) * dy) / len;
                    // Here t is a 0..1 fraction because it divides by the squared length. It can
                    // fall outside 0..1, and the distance range check below rejects such hits.
                    px = x0 + t * dx;
                    py = y0 + t * dy;
                }
                else
                {
                    // Only one cross line sets the split point. PickMostPerpendicular needs the
                    // returned array to be non-empty.
                    var crossLines = WallShapeFactory.CenterCrossLines(
                        col.X, col.Y, col.WidthMm, col.DepthMm, col.RotationDeg);
                    var crossLine = PickMostPerpendicular(dx, dy, crossLines);
                    // This intersects the infinite lines, so it fails only when they are parallel.
                    // A hit beyond the span is caught by the range check below.
                    if (!SegSegIntersect(x0, y0, x1, y1,
                        crossLine.Start.X, crossLine.Start.Y, crossLine.End.X, crossLine.End.Y,
                        out px, out py)) continue;
                }

                // Dividing by the true length gives the distance from start in coordinate units,
                // so it compares directly with MinSegLenM and len2. Example: on a 5 m span, points
                // are kept only for 0.02 < tParam < 4.98.
                double tParam = ((px - x0) * dx + (py - y0) * dy) / len2;

                // Clamp: skip if the hit is too close to either span endpoint.
                if (tParam < MinSegLenM || tParam > len2 - MinSegLenM)
                    continue;

                boundaryPoints.Add((tParam, px, py));
            }

            // ── Step 2: sort by t and deduplicate ─────────────────────────
            boundaryPoints.Sort((a, b) => a.t.CompareTo(b.t));

            // Each point is compared with the last kept point, not the last seen one.
            // NegativeInfinity lets the first point always pass. Example: t = 1.000, 1.015, 1.030
            // keeps 1.000 and 1.030.
            double lastT = double.NegativeInfinity;
            foreach (var (t, px, py) in boundaryPoints)
            {
                if (t - lastT < MinSegLenM) continue; // skip near-duplicate
                // Z is always 0 because the division is done in plan.
                boundaries.Add(new BuilderPoint(px, py, 0));
                lastT = t;
            }

            return boundaries;
        }

        // ── Internal helpers ───────────────────────────────────────────────

        /// <summary>
        /// Pick the line that is most perpendicular to the beam axis direction.
        /// </summary>
        private static LineSegment PickMostPerpendicular(
            double dx, double dy, LineSegment[] lines)
        {
            double len = Math.Sqrt(dx * dx + dy * dy);

            // perp is the |sin| of the angle between axis and edge: 0 when parallel, 1 when
            // perpendicular. Starting at -1 lets the first non-degenerate edge win.
            double bestPerp = -1.0;
            // An empty array throws here. If every edge is degenerate, lines[0] is returned.
            LineSegment best = lines[0];

            foreach (var edge in lines)
            {
                double ex  = edge.End.X - edge.Start.X;
                double ey  = edge.End.Y - edge.Start.Y;
                double el  = Math.Sqrt(ex * ex + ey * ey);
                if (el < ParallelEps) continue;

                double perp = Math.Abs(dx / len * (ey / el) - dy / len * (ex / el));
                // The 1e-9 margin keeps the earlier edge on near-ties, so rounding does not flip
                // the choice.
                if (perp > bestPerp + 1e-9)
                {
                    bestPerp = perp;
                    best     = edge;
                }
            }

            return best;
        }

        // ── Intersection math ───────────────────────────────────────────────

        private static bool LineEntersColumn(
            double x0, double y0, double x1, double y1, DivideColumn c)
        {
            if (c.Circular)
            {
                double dist = PointToSegmentDistance(c.X, c.Y, x0, y0, x1, y1);
                // DiameterMm / 2000 is the radius in coordinate units, so 400 mm gives 0.2. A
                // centre exactly one radius away counts as entering.
                return dist <= c.DiameterMm / 2000.0;
            }

            var corners = WallShapeFactory.RotatedRectCorners(
                c.X, c.Y, c.WidthMm, c.DepthMm, c.RotationDeg);

            // Corners are taken in perimeter order, and the last edge wraps to the first corner. A
            // span lying wholly inside crosses no edge, hence the endpoint test after the loop.
            for (int i = 0; i < corners.Length; i++)
            {
                var corner = corners[i];
                var corner2 = corners[(i + 1) % corners.Length];
                if (SegSegIntersect(x0, y0, x1, y1,
                    corner.X, corner.Y, corner2.X, corner2.Y))
                    return true;
            }

            // Check if either endpoint is inside the rotated rectangle.
            return PointInPoly(x0, y0, corners) ||
                   PointInPoly(x1, y1, corners);
        }

        private static bool SegSegIntersect(
            double ax, double ay, double bx, double by,
            double cx, double cy, double dx, double dy,
            out double ix, out double iy)
        {
            // Both outputs are zeroed so they are assigned on the parallel return. t is the
            // fraction along A for the infinite lines and may lie outside 0..1.
            ix = iy = 0;
            double dxA = bx - ax, dyA = by - ay;
            double dxB = dx - cx, dyB = dy - cy;
            double denom = dxA * dyB - dyA * dxB;
            if (Math.Abs(denom) < ParallelEps) return false;

            double t = ((cx - ax) * dyB - (cy - ay) * dxB) / denom;
            ix = ax + t * dxA;
            iy = ay + t * dyA;
            return true;
        }

        private static bool SegSegIntersect(
            double ax, double ay, double bx, double by,
            double cx, double cy, double dx, double dy)
        {
            // Returns true if two segments properly cross or touch.
            double d1 = Cross(dx - cx, dy - cy, ax - cx, ay - cy);
            double d2 = Cross(dx - cx, dy - cy, bx - cx, by - cy);
            double d3 = Cross(bx - ax, by - ay, cx - ax, cy - ay);
            double d4 = Cross(bx - ax, by - ay, dx - ax, dy - ay);

            // Strictly opposite signs on both pairs mean a proper crossing. Any zero falls through
            // to the collinear checks.
            if (((d1 > 0 && d2 < 0) || (d1 < 0 && d2 > 0)) &&
                ((d3 > 0 && d4 < 0) || (d3 < 0 && d4 > 0)))
                return true;

            // OnSegment checks only the bounding box. That is enough because a near-zero cross
            // already puts the point on the segment's line.
            if (Math.Abs(d1) < ParallelEps && OnSegment(cx, cy, dx, dy, ax, ay)) return true;
            if (Math.Abs(d2) < ParallelEps && OnSegment(cx, cy, dx, dy, bx, by)) return true;
            if (Math.Abs(d3) < ParallelEps && OnSegment(ax, ay, bx, by, cx, cy)) return true;
            if (Math.Abs(d4) < ParallelEps && OnSegment(ax, ay, bx, by, dx, dy)) return true;

            return false;
        }

        private static bool OnSegment(
            double ax, double ay, double bx, double by, double px, double py)
        {
            return Math.Min(ax, bx) - ParallelEps <= px && px <= Math.Max(ax, bx) + ParallelEps &&
                   Math.Min(ay, by) - ParallelEps <= py && py <= Math.Max(ay, by) + ParallelEps;
        }

        private static double Cross(double ax, double ay, double bx, double by)
            => ax * by - ay * bx;

        private static bool PointInPoly(double px, double py, BuilderPoint[] poly)
        {
            bool inside = false;
            // This is an even-odd ray cast. The straddle test runs first, which rules out
            // poly[j].Y == poly[i].Y before the division.
            for (int i = 0, j = poly.Length - 1; i < poly.Length; j = i++)
                if (((poly[i].Y > py) != (poly[j].Y > py)) &&
                    (px < (poly[j].X - poly[i].X) * (py - poly[i].Y) / (poly[j].Y - poly[i].Y) + poly[i].X))
                    inside = !inside;
            return inside;
        }

        private static double PointToSegmentDistance(
            double px, double py, double sx, double sy, double ex, double ey)
        {
            double dx = ex - sx, dy = ey - sy;
            double len2 = dx * dx + dy * dy;
            // A zero-length segment reduces to the distance from its start point.
            if (len2 < ParallelEps) return Math.Sqrt((px - sx) * (px - sx) + (py - sy) * (py - sy));

            double t = ((px - sx) * dx + (py - sy) * dy) / len2;
            // Clamping keeps the nearest point on the segment, so a centre beyond an end is
            // measured to that end.
            t = Math.Clamp(t, 0, 1);
            double nx = sx + t * dx, ny = sy + t * dy;
            return Math.Sqrt((px - nx) * (px - nx) + (py - ny) * (py - ny));
        }
    }
}
