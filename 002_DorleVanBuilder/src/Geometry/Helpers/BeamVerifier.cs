/*
 * Checks a beam's plan geometry against SegmentGeometry by recomputing each value here and
 * recording a message for each mismatch larger than a 1e-9 absolute tolerance. VerifyBeam runs
 * three checks in a fixed order on one shared error list: the half-width, the centreline midpoint,
 * then the rectangle corners. The corners are rebuilt from the start point, end point and width,
 * then compared one by one and across the width. No check stops the others, so one beam can
 * collect several messages.
 */
using DorleVan.Builder.Elements.Beams;
using DorleVan.Builder.Elements.Verification;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.Geometry.Helpers
{
    public static class BeamVerifier
    {
        /// <summary>
        /// Absolute tolerance used for every coordinate and distance comparison; it does not scale
        /// with beam size.
        /// </summary>
        private const double Tolerance = 0.000000001;

        /// <summary>
        /// Every check appends to the same list, so the result holds every failure found rather
        /// than only the first; the second list given to the result is always empty.
        /// </summary>
        public static ElementVerificationResult VerifyBeam(BeamElement beam)
        {
            var errors = new List<string>();

            VerifyWidthIsHalfThickness(beam, errors);
            VerifyCenterlineMidpoint(beam, errors);
            VerifyRectangularCorners(beam, errors);

            return new ElementVerificationResult(errors, new List<string>());
        }

        /// <summary>
        /// ToList runs every check once here instead of on each enumeration; an empty input gives
        /// an empty list, with results in input order.
        /// </summary>
        public static IReadOnlyList<ElementVerificationResult> VerifyBeams(IEnumerable<BeamElement> beams)
        {
            return beams.Select(VerifyBeam).ToList();
        }

        private static void VerifyWidthIsHalfThickness(BeamElement beam, List<string> errors)
        {
            // The half-width is the millimetre width divided by 2000; for WidthMm 200 this is 0.1,
            // which HalfWidthFromMm must match within Tolerance.
            double expectedHalfWidth = beam.Geometry.WidthMm / 2000.0;
            double actualHalfWidth = SegmentGeometry.HalfWidthFromMm(beam.Geometry.WidthMm);

            if (Math.Abs(expectedHalfWidth - actualHalfWidth) > Tolerance)
            {
                errors.Add($"Beam Width not equal to half of Thickness: expected {expectedHalfWidth}, got {actualHalfWidth}");
            }
        }

        private static void VerifyCenterlineMidpoint(BeamElement beam, List<string> errors)
        {
            // The midpoint is recomputed as the plain average of the end coordinates, for example
            // start (0,0) and end (4,2) give (2,1), then compared with SegmentGeometry.MidPoint on
            // both axes.
            double actualX = (beam.Geometry.StartX + beam.Geometry.EndX) / 2.0;
            double actualY = (beam.Geometry.StartY + beam.Geometry.EndY) / 2.0;

            var expected = SegmentGeometry.MidPoint(
                beam.Geometry.StartX,
                beam.Geometry.StartY,
                beam.Geometry.EndX,
                beam.Geometry.EndY);

            if (Math.Abs(actualX - expected.X) > Tolerance ||
                Math.Abs(actualY - expected.Y) > Tolerance)
            {
                errors.Add($"Beam Thickness not centered over beam cross section: center ({actualX}, {actualY}) != ({expected.X}, {expected.Y}).");
            }
        }

        private static void VerifyRectangularCorners(BeamElement beam, List<string> errors)
        {
            double dx = beam.Geometry.EndX - beam.Geometry.StartX;
            double dy = beam.Geometry.EndY - beam.Geometry.StartY;

            double length = Math.Sqrt(dx * dx + dy * dy);

            // This uses the same 1e-10 threshold as BuildRectangleCorners, so a zero-length beam
            // must give an empty corner array and none of the later corner checks run.
            if (length < 0.0000000001)
            {
                var emptyCorners = SegmentGeometry.BuildRectangleCorners(
                    beam.Geometry.StartX,
                    beam.Geometry.StartY,
                    beam.Geometry.EndX,
                    beam.Geometry.EndY,
                    beam.Geometry.WidthMm);

                if (emptyCorners.Length != 0)
                    errors.Add("Beam rectangle must have no corners when length is zero.");

                return;
            }

            // The unit normal is the axis direction turned 90 degrees counter-clockwise; for start
            // (0,0) and end (4,0) it is (0,1).
            double perpX = -dy / length;
            double perpY = dx / length;
            double halfWidth = beam.Geometry.WidthMm / 2000.0;

            // The expected order is start and end offset by the normal, then end and start offset
            // against it; with WidthMm 200 and the axis above this gives (0,0.1), (4,0.1),
            // (4,-0.1), (0,-0.1).
            var expectedCorners = new[]
            {
                (X: beam.Geometry.StartX + perpX * halfWidth, Y: beam.Geometry.StartY + perpY * halfWidth),
                (X: beam.Geometry.EndX + perpX * halfWidth, Y: beam.Geometry.EndY + perpY * halfWidth),
                (X: beam.Geometry.EndX - perpX * halfWidth, Y: beam.Geometry.EndY - perpY * halfWidth),
                (X: beam.Geometry.StartX - perpX * halfWidth, Y: beam.Geometry.StartY - perpY * halfWidth)
            };

            var corners = SegmentGeometry.BuildRectangleCorners(
                beam.Geometry.StartX,
                beam.Geometry.StartY,
                beam.Geometry.EndX,
                beam.Geometry.EndY,
                beam.Geometry.WidthMm);

            // The indexing below assumes four corners, so any other count is reported and the rest
            // of the check is skipped.
            if (corners.Length != 4)
            {
                errors.Add($"Beam rectangle must have exactly 4 corners: got {corners.Length}.");
                return;
            }

            for (int i = 0; i < 4; i++)
            {
                if (!double.IsFinite(corners[i].X) || !double.IsFinite(corners[i].Y))
                {
                    errors.Add($"Beam corner {i} must be finite: got ({corners[i].X}, {corners[i].Y}).");
                    // A non-finite corner is reported once and not compared, but the width checks
                    // below still run.
                    continue;
                }

                if (Math.Abs(expectedCorners[i].X - corners[i].X) > Tolerance ||
                    Math.Abs(expectedCorners[i].Y - corners[i].Y) > Tolerance)
                {
                    errors.Add($"Beam corner {i} expected ({expectedCorners[i].X}, {expectedCorners[i].Y}) but got ({corners[i].X}, {corners[i].Y}).");
                }
            }

            // Corners 0 and 3 lie on either side of the start point, so their distance must equal
            // the full width WidthMm/1000, which is 0.2 in the example.
            double opposite0 = Math.Sqrt(
                Math.Pow(corners[0].X - corners[3].X, 2) +
                Math.Pow(corners[0].Y - corners[3].Y, 2));

            if (Math.Abs(opposite0 - beam.Geometry.WidthMm / 1000.0) > Tolerance)
            {
                errors.Add($"Beam corners 0 and 3 must be opposite with distance Width {beam.Geometry.WidthMm / 1000.0}, got {opposite0}");
            }

            // The same width check at the end point, between corners 1 and 2.
            double opposite1 = Math.Sqrt(
                Math.Pow(corners[1].X - corners[2].X, 2) +
                Math.Pow(corners[1].Y - corners[2].Y, 2));

            if (Math.Abs(opposite1 - beam.Geometry.WidthMm / 1000.0) > Tolerance)
            {
                errors.Add($"Beam corners 1 and 2 must be opposite with distance Width {beam.Geometry.WidthMm / 1000.0}, got {opposite1}");
            }
        }
    }
}
