/*
 * Checks a wall's geometry before export by recomputing thickness, length, midpoint and the four
 * rectangle corners directly and comparing them with the results of WallMath. Structure walls and
 * retaining walls pass the same five values into one core routine. The core runs four checks in a
 * fixed order, and each check appends messages to a shared error list without stopping the others.
 * The returned result holds those errors and an empty second list.
 */
using DorleVan.Builder.Elements.Verification;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.Geometry.Helpers;

/// <summary>
/// Pre-export geometry verification สำหรับกำแพง (<see cref="StructureWall"/>
/// / <see cref="RetainingWallElement"/>): เทียบผลของ <see cref="WallMath"/>
/// กับการคำนวณตรง (ความหนา, ความยาว, จุดกึ่งกลาง, มุมสี่เหลี่ยม).
/// </summary>
public static class WallElementVerifier
{
    // Tolerance สำหรับ floating-point round-trip.
    private const double Tolerance = 1e-9;

    /// <summary>
    /// Verify <see cref="StructureWall"/>. คืน errors ของการตรวจทั้งหมด.
    /// </summary>
    public static ElementVerificationResult VerifyStructureWall(StructureWall wall)
    {
        // Only the plan endpoints and the thickness are read, so both wall kinds are verified the
        // same way.
        return VerifyRectangleCore(
            wall.StartX,
            wall.StartY,
            wall.EndX,
            wall.EndY,
            wall.ThicknessMm);
    }

    /// <summary>
    /// Verify <see cref="RetainingWallElement"/>. คืน errors ของการตรวจทั้งหมด.
    /// </summary>
    public static ElementVerificationResult VerifyRetainingWall(RetainingWallElement wall)
    {
        return VerifyRectangleCore(
            wall.StartX,
            wall.StartY,
            wall.EndX,
            wall.EndY,
            wall.ThicknessMm);
    }

    /// <summary>
    /// All four checks always run, so one call can report several broken invariants at once.
    /// </summary>
    private static ElementVerificationResult VerifyRectangleCore(
        double startX,
        double startY,
        double endX,
        double endY,
        double thicknessMm)
    {
        List<string> errors = new();

        VerifyThickness(thicknessMm, errors);
        VerifyLength(startX, startY, endX, endY, errors);
        VerifyMidpoint(startX, startY, endX, endY, errors);
        VerifyCornerPerpendicular(startX, startY, endX, endY, thicknessMm, errors);

        return new ElementVerificationResult(errors, new List<string>());
    }

    private static void VerifyThickness(double thicknessMm, List<string> errors)
    {
        // This is half the thickness in metres: 200 mm becomes 200 / 2000 = 0.1 m.
        double expectedHalfM = thicknessMm / 2000.0;
        double actualHalfM = WallMath.HalfMmToMeters(thicknessMm);
        if (Math.Abs(expectedHalfM - actualHalfM) > Tolerance)
        {
            errors.Add($"ThicknessMm invariant: WallThicknessMm(m)={expectedHalfM}, ConvertMmToMeters(ThicknessMm)/2={actualHalfM}");
        }
    }

    private static void VerifyLength(double startX, double startY, double endX, double endY, List<string> errors)
    {
        // This is the Euclidean distance: (0,0) to (3,4) gives sqrt(9 + 16) = 5.
        double expectedLen = Math.Sqrt((endX - startX) * (endX - startX) + (endY - startY) * (endY - startY));
        double actualLen = WallMath.Distance(startX, startY, endX, endY);
        if (Math.Abs(expectedLen - actualLen) > Tolerance)
        {
            errors.Add($"Length invariant: Sqrt(|End-Start|²)={expectedLen:G17}, ComputeDistance={actualLen:G17}");
        }
    }

    private static void VerifyMidpoint(double startX, double startY, double endX, double endY, List<string> errors)
    {
        // Only X and Y are compared, and the Z of the returned point is not checked.
        double expectedMidX = (startX + endX) / 2.0;
        double expectedMidY = (startY + endY) / 2.0;
        BuilderPoint mid = WallMath.Midpoint(startX, startY, endX, endY);
        if (Math.Abs(expectedMidX - mid.X) > Tolerance || Math.Abs(expectedMidY - mid.Y) > Tolerance)
        {
            errors.Add($"Midpoint invariant: ({expectedMidX:G17}, {expectedMidY:G17}) vs ({mid.X:G17}, {mid.Y:G17})");
        }
    }

    private static void VerifyCornerPerpendicular(
        double startX,
        double startY,
        double endX,
        double endY,
        double thicknessMm,
        List<string> errors)
    {
        double dx = endX - startX;
        double dy = endY - startY;
        double len = Math.Sqrt(dx * dx + dy * dy);

        // This uses the same 1e-10 threshold as WallMath.ComputeCorners, so a zero-length wall
        // must return an empty array. The early return skips the corner checks, which would
        // otherwise divide by zero.
        if (len < 1e-10)
        {
            BuilderPoint[] expectedDegen = WallMath.ComputeCorners(startX, startY, endX, endY, thicknessMm);
            if (expectedDegen.Length != 0)
            {
                errors.Add("Perpendicular corners invariant: expected zero-length input to return empty corners.");
            }
            return;
        }

        // This is the unit vector (-dy, dx)/len, on the left of the start→end direction. For
        // (0,0)→(4,0) at 200 mm it is (0,1) with halfT = 0.1, so the expected corners are (0,0.1),
        // (4,0.1), (4,-0.1), (0,-0.1).
        double perpX = -dy / len;
        double perpY = dx / len;
        double halfT = thicknessMm / 2000.0;

        (double ShiftedStartX, double ShiftedStartY)[] expected =
        [
            (startX + perpX * halfT, startY + perpY * halfT),
            (endX + perpX * halfT, endY + perpY * halfT),
            (endX - perpX * halfT, endY - perpY * halfT),
            (startX - perpX * halfT, startY - perpY * halfT)
        ];

        BuilderPoint[] actual = WallMath.ComputeCorners(startX, startY, endX, endY, thicknessMm);

        // Check 1: length count
        if (actual.Length != 4)
        {
            // Returning here keeps the loop below from indexing past the end of a short array.
            errors.Add($"Corner count invariant: expected 4 corners, got {actual.Length}.");
            return;
        }

        // Check 2: corner coordinates
        for (int i = 0; i < 4; i++)
        {
            // A NaN makes every comparison false, so without this test the tolerance check would
            // let a NaN corner through.
            if (!double.IsFinite(actual[i].X) || !double.IsFinite(actual[i].Y))
            {
                errors.Add($"Corner non-finite invariant: corner {i} has NaN/Infinity.");
            }
            else if (Math.Abs(expected[i].ShiftedStartX - actual[i].X) > Tolerance ||
                     Math.Abs(expected[i].ShiftedStartY - actual[i].Y) > Tolerance)
            {
                errors.Add($"Corner {i} invariant: expected ({expected[i].ShiftedStartX:G17}, {expected[i].ShiftedStartY:G17}), got ({actual[i].X:G17}, {actual[i].Y:G17}).");
            }
        }

        // Check 3: rectangle edge length (reverse-derive thickness)
        double edgeLen = Math.Sqrt(Math.Pow(actual[0].X - actual[3].X, 2) + Math.Pow(actual[0].Y - actual[3].Y, 2));
        // Corners 0 and 3 lie on the same end, so the distance between them must be the full
        // thickness: 200 mm gives 0.2 m. This check runs even when corner errors were already
        // recorded.
        if (Math.Abs(edgeLen - thicknessMm / 1000.0) > Tolerance)
        {
            errors.Add($"Rectangle edge invariant: expected {thicknessMm / 1000.0:G17}, reverse-derived {edgeLen:G17}");
        }
    }
}
