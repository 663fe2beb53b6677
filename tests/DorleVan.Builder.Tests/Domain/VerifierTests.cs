/*
 * Runs every element verifier on fixed inputs. The first test feeds well-formed beams, columns,
 * piles, slabs, openings, walls and foundations of each foundation type, and expects every result
 * to have no errors and no warnings. The second feeds two broken inputs and expects errors. The
 * two private builders keep shape and position fixed, so each case differs only in the values it
 * passes.
 */
using DorleVan.Builder.Elements.Beams;
using DorleVan.Builder.Elements.Columns;
using DorleVan.Builder.Elements.Piles;
using DorleVan.Builder.Elements.Slabs;
using DorleVan.Builder.Geometry.Helpers;
using DorleVan.Builder.Models;
using Xunit;

namespace DorleVan.Builder.Tests.Domain;

public class VerifierTests
{
    /// <summary>
    /// Six corners of a non-convex L outline at z = 0, listed in one winding order. The slab,
    /// opening and raft cases all reuse it, so a verifier that rejected concave outlines would fail
    /// all three of those cases.
    /// </summary>
    private static List<BuilderPoint> LShape() =>
        new() { new(0, 0, 0), new(4, 0, 0), new(4, 2, 0), new(2, 2, 0), new(2, 5, 0), new(0, 5, 0) };

    /// <summary>
    /// The position is fixed at (3, -1), and w goes into both WidthMm and DiameterMm, so a circular
    /// column takes its diameter from w. The d argument goes only into DepthMm.
    /// </summary>
    private static ColumnElement Column(ColumnShape shape, double w, double d, double angle) => new()
    {
        Geometry = new ColumnGeometry { X = 3, Y = -1, Shape = shape, WidthMm = w, DepthMm = d, DiameterMm = w, RotationAngleDegrees = angle },
    };

    [Fact]
    public void Verifiers_AcceptWellFormedElementsOfEveryKind()
    {
        // Zero-length elements count as well-formed here: the beam from (2, 2) to (2, 2) and the
        // retaining wall at (1, 1). So does the isolated footing whose X1 (5) is larger than X2
        // (1).
        var results = new[]
        {
            BeamVerifier.VerifyBeam(new BeamElement { Geometry = new BeamGeometry { StartX = 1, StartY = 1, EndX = 7, EndY = 4, WidthMm = 300 } }),
            BeamVerifier.VerifyBeam(new BeamElement { Geometry = new BeamGeometry { StartX = 2, StartY = 2, EndX = 2, EndY = 2 } }),
            ColumnGeometryVerification.VerifyColumn(Column(ColumnShape.Rectangular, 400, 600, 30)),
            ColumnGeometryVerification.VerifyColumn(Column(ColumnShape.Square, 500, 500, 45)),
            ColumnGeometryVerification.VerifyColumn(Column(ColumnShape.Circular, 450, 0, 0)),
            PileGeometryChecks.VerifyPile(new PileElement { Geometry = new PileGeometry { X = 5, Y = 5, DiameterMm = 600, LengthMm = 12000 } }),
            SlabGeometryVerifier.Verify(new SlabElement { Geometry = new SlabGeometry { Points = LShape() } }),
            SlabOpeningVerifier.Verify(new SlabOpening { Points = LShape() }),
            WallElementVerifier.VerifyStructureWall(new StructureWall { StartX = 0, StartY = 0, EndX = 5, EndY = 3, ThicknessMm = 250 }),
            WallElementVerifier.VerifyRetainingWall(new RetainingWallElement { StartX = 1, StartY = 1, EndX = 1, EndY = 1 }),
            FoundationVerifier.VerifyFoundation(new FoundationElement { FoundationType = FoundationType.IsolatedFooting, X1 = 5, Y1 = 2, X2 = 1, Y2 = 4 }),
            FoundationVerifier.VerifyFoundation(new FoundationElement { FoundationType = FoundationType.StripFooting, X1 = 0, Y1 = 0, X2 = 6, Y2 = 2, ThicknessMm = 800 }),
            FoundationVerifier.VerifyFoundation(new FoundationElement { FoundationType = FoundationType.Raft, PolygonPoints = LShape() }),
        };

        Assert.All(results, r => Assert.Empty(r.Errors));
        Assert.All(results, r => Assert.Empty(r.Warnings));
    }

    [Fact]
    public void Verifiers_ReportWhatDoesNotHold()
    {
        // An opening needs three points; a square column is drawn from its width alone, so a
        // depth that differs from it does not match the recomputed outline.
        var opening = SlabOpeningVerifier.Verify(new SlabOpening { Points = new() { new(0, 0, 0), new(1, 0, 0) } });
        var square = ColumnGeometryVerification.VerifyColumn(Column(ColumnShape.Square, 500, 700, 0));

        Assert.Contains("SlabOpening must have at least 3 points to form a polygon, got 2.", opening.Errors);
        // Only the presence of a column error is checked, not its wording.
        Assert.NotEmpty(square.Errors);
    }
}
