/*
 * Checks a slab's polygon geometry by recomputing its edges, centroid, bounding box, edge
 * midpoints and signed area from the vertex list and comparing each with what PolygonGeometry
 * returns. Verify runs five independent checks in a fixed order over the same point list. Each
 * check appends messages to one shared error list instead of stopping at the first failure. Every
 * comparison uses an absolute tolerance, and the result carries the collected errors together with
 * an empty second list.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using DorleVan.Builder.Elements.Slabs;
using DorleVan.Builder.Models;
using DorleVan.Builder.Elements.Verification;

namespace DorleVan.Builder.Geometry.Helpers
{
    public static class SlabGeometryVerifier
    {
        /// <summary>
        /// Applied as an absolute difference per coordinate or area value, so it does not scale
        /// with the size of the coordinates.
        /// </summary>
        private const double Tolerance = 1e-9;

        public static ElementVerificationResult Verify(SlabElement slab)
        {
            var errors = new List<string>();

            VerifyEdges(slab.Geometry.Points, errors);
            VerifyCentroid(slab.Geometry.Points, errors);
            VerifyBounds(slab.Geometry.Points, errors);
            VerifyMidpoints(slab.Geometry.Points, errors);
            VerifyArea(slab.Geometry.Points, errors);

            // No check here produces anything for the second list, so it is always passed empty.
            return new ElementVerificationResult(errors, new List<string>());
        }

        private static void VerifyEdges(List<BuilderPoint> points, List<string> errors)
        {
            var edges = PolygonGeometry.GetEdges(points);

            // With fewer than two vertices there is no edge to expect, so any edge GetEdges
            // returns is reported, along with the vertex count.
            if (points.Count < 2)
            {
                if (edges.Length > 0)
                    errors.Add($"Invalid edges: slab has {points.Count} vertices but edge count is {edges.Length}");
                return;
            }

            var count = points.Count;

            // A count mismatch ends the check, since pairing edges[i] with vertex i would be
            // meaningless or run past the end of the array.
            if (edges.Length != count)
            {
                errors.Add($"Invalid edges: expected {count}, got {edges.Length}");
                return;
            }

            for (int i = 0; i < count; i++)
            {
                // Edge i runs from vertex i to vertex i+1, and the modulo wraps the last edge back
                // to the start; with 4 points, edge 3 is (p3, p0).
                var expected = (points[i], points[(i + 1) % count]);

                if (Math.Abs(edges[i].Item1.X - expected.Item1.X) > Tolerance || Math.Abs(edges[i].Item1.Y - expected.Item1.Y) > Tolerance ||
                    Math.Abs(edges[i].Item2.X - expected.Item2.X) > Tolerance || Math.Abs(edges[i].Item2.Y - expected.Item2.Y) > Tolerance)
                {
                    errors.Add($"Edge[{i}] mismatch");
                }
            }
        }

        private static void VerifyCentroid(List<BuilderPoint> points, List<string> errors)
        {
            var centroid = PolygonGeometry.Centroid(points);

            // This runs before the empty case, so a non-finite centroid is reported even when
            // there are zero vertices.
            if (!double.IsFinite(centroid.X) || !double.IsFinite(centroid.Y))
            {
                errors.Add("Invalid centroid: non-finite value.");
                return;
            }

            // For no vertices the expected centroid is the origin, which also keeps the average
            // below from dividing by zero.
            if (points.Count == 0)
            {
                if (Math.Abs(centroid.X) > Tolerance || Math.Abs(centroid.Y) > Tolerance)
                    errors.Add("Centroid mismatch: computed (0,0), provided non-zero value.");
                return;
            }

            // The expected centroid is the plain vertex average, not an area-weighted one; for
            // example, (0,0),(2,0),(2,2),(0,2) gives (1,1).
            var expectedX = points.Sum(p => p.X) / points.Count;
            var expectedY = points.Sum(p => p.Y) / points.Count;

            if (Math.Abs(expectedX - centroid.X) > Tolerance || Math.Abs(expectedY - centroid.Y) > Tolerance)
            {
                errors.Add($"Centroid mismatch: computed ({expectedX},{expectedY}), provided ({centroid.X},{centroid.Y}).");
            }
        }

        private static void VerifyBounds(List<BuilderPoint> points, List<string> errors)
        {
            var bounds = PolygonGeometry.GetBounds(points);

            if (!double.IsFinite(bounds.MinX) || !double.IsFinite(bounds.MinY) || !double.IsFinite(bounds.MaxX) || !double.IsFinite(bounds.MaxY))
            {
                errors.Add("Invalid bounding box: non-finite value.");
                return;
            }

            // With no vertices only finiteness is checked, because LINQ Min and Max throw on an
            // empty sequence of doubles.
            if (points.Count == 0)
                return;

            var minX = points.Min(p => p.X);
            var maxX = points.Max(p => p.X);
            var minY = points.Min(p => p.Y);
            var maxY = points.Max(p => p.Y);

            if (Math.Abs(minX - bounds.MinX) > Tolerance || Math.Abs(maxX - bounds.MaxX) > Tolerance ||
                Math.Abs(minY - bounds.MinY) > Tolerance || Math.Abs(maxY - bounds.MaxY) > Tolerance)
            {
                errors.Add($"BoundingBox mismatch: computed min({minX},{minY}) max({maxX},{maxY})" + $", provided min({bounds.MinX},{bounds.MinY}) max({bounds.MaxX},{bounds.MaxY}).");
            }
        }

        private static void VerifyMidpoints(List<BuilderPoint> points, List<string> errors)
        {
            var midpoints = PolygonGeometry.GetEdgeMidpoints(points);

            // Same rule as for edges: fewer than two vertices should yield no midpoints at all.
            if (points.Count < 2)
            {
                if (midpoints.Length > 0)
                    errors.Add($"Invalid midpoints: slab has {points.Count} vertices but midpoint count is {midpoints.Length}");
                return;
            }

            var count = points.Count;

            if (midpoints.Length != count)
            {
                errors.Add($"Invalid midpoints: expected {count}, got {midpoints.Length}");
                return;
            }

            for (int i = 0; i < count; i++)
            {
                var start = points[i];
                var end = points[(i + 1) % count];

                var expectedX = (start.X + end.X) / 2.0;
                var expectedY = (start.Y + end.Y) / 2.0;

                // A non-finite midpoint skips only its own index, so the remaining midpoints are
                // still compared.
                if (!double.IsFinite(midpoints[i].X) || !double.IsFinite(midpoints[i].Y))
                {
                    errors.Add($"Invalid midpoint[{i}]: non-finite value.");
                    continue;
                }

                if (Math.Abs(expectedX - midpoints[i].X) > Tolerance || Math.Abs(expectedY - midpoints[i].Y) > Tolerance)
                {
                    errors.Add($"Midpoint[{i}] mismatch: expected ({expectedX},{expectedY}), got ({midpoints[i].X},{midpoints[i].Y}).");
                }
            }
        }

        private static void VerifyArea(List<BuilderPoint> points, List<string> errors)
        {
            var area = PolygonGeometry.SignedArea(points);

            if (!double.IsFinite(area))
            {
                errors.Add("Invalid area: non-finite value.");
                return;
            }

            // Two or fewer vertices enclose no area, so any value beyond the tolerance is an
            // error.
            if (points.Count < 3)
            {
                if (Math.Abs(area) > Tolerance)
                    errors.Add($"Invalid area: expected 0.0 for {points.Count} vertices, got {area}");
                return;
            }

            var expected = 0.0;
            var count = points.Count;

            for (int i = 0; i < count; i++)
            {
                var current = points[i];
                var next = points[(i + 1) % count];
                // This is the shoelace term, and halving the sum gives a signed area. For the
                // square (0,0),(2,0),(2,2),(0,2) the terms are 0, 4, 4 and 0, so the area is 8/2 =
                // 4, positive for this counterclockwise order.
                expected += current.X * next.Y - next.X * current.Y;
            }

            expected /= 2.0;

            // The sign is compared too, so the same polygon with its vertices in reverse order
            // still yields a mismatch if SignedArea does not reverse the sign.
            if (Math.Abs(expected - area) > Tolerance)
            {
                errors.Add($"Area mismatch: expected {expected}, got {area}");
            }
        }
    }
}
