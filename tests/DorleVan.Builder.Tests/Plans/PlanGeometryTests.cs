/*
 * Small hand-computed cases check StructureFramer and SnapCalculator. StructureFramer frames
 * columns and beams from levels and grid lines; SnapCalculator lists CAD snap points near a point.
 * Levels and grids are passed unsorted, and the results come out ordered by elevation and
 * position.
 */
using DorleVan.Builder.Models;
using DorleVan.Builder.Models.Cad;
using DorleVan.Builder.Services;
using DorleVan.Builder.Services.Cad;
using Xunit;

namespace DorleVan.Builder.Tests.Plans;

public class PlanGeometryTests
{
    [Fact]
    public void Framer_PutsAColumnAtEveryGridCrossingPerStorey_AndBeamsBetweenNeighbouringGrids()
    {
        var levels = new[] { new BuilderLevel { Name = "L2", Elevation = 7 }, new BuilderLevel { Name = "L1", Elevation = 3.5 } };
        var xGrids = new[] { 12.0, 0, 6 }.Select(p => new BuilderGrid { Position = p }).ToList();
        var yGrids = new[] { 0.0, 5 }.Select(p => new BuilderGrid { Position = p }).ToList();

        var columns = StructureFramer.GenerateColumns(levels, xGrids, yGrids);
        var beams = StructureFramer.GenerateBeams(levels, xGrids, yGrids);

        // Three X lines times two Y lines gives 6 columns per storey, so 12 over two storeys. The
        // lower six run from 0 up to 3.5 although no level sits at 0.
        Assert.Equal(12, columns.Count);
        Assert.All(columns.Take(6), c => Assert.Equal((0.0, 3.5), (c.Start.Z, c.End.Z)));
        Assert.All(columns.Skip(6), c => Assert.Equal((3.5, 7.0), (c.Start.Z, c.End.Z)));
        // Per storey: 2 Y lines x 2 X spans + 3 X lines x 1 Y span.
        Assert.Equal(14, beams.Count);
        // The first beam spans the lowest X span, 0 to 6, at the lowest level.
        Assert.Equal((0.0, 6.0, 3.5), (beams[0].Start.X, beams[0].End.X, beams[0].Start.Z));
        Assert.Equal((6.0, 12.0), (beams[1].Start.X, beams[1].End.X));
    }

    [Fact]
    public void CadSnap_OffersPointsWithinThreeTolerances_AndAnIntersectionOutranksAMidpoint()
    {
        var lines = new CadPrimitive[] { new CadLine(new Vec2(0, 0), new Vec2(10, 0)), new CadLine(new Vec2(5, -5), new Vec2(5, 5)) };

        // The two lines cross at (5, 0), within 0.5 of (5, 0.1). Every end point is 5 away, so
        // none snaps. The point (4.5, 3) drops perpendicular onto the horizontal line at (4.5, 0).
        var snaps = SnapCalculator.CollectSnapPoints(lines, new Vec2(5, 0.1), 0.5, new Vec2(4.5, 3));

        Assert.DoesNotContain(snaps, s => s.Kind == "END");
        // A lower Priority ranks first, and the intersection comes first.
        Assert.Equal("INT", snaps.OrderBy(s => s.Priority).First().Kind);
        Assert.Contains(snaps, s => s.Kind == "MID" && s.Point.X == 5 && s.Point.Y == 0);
        var perp = Assert.Single(snaps, s => s.Kind == "PERP");
        Assert.Equal((4.5, 0.0), (perp.Point.X, perp.Point.Y));
    }
}
