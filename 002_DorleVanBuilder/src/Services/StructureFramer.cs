using System.Collections.Generic;
using System.Linq;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.Services;

/// <summary>
/// Converts a user-defined grid (BuilderLevel list + BuilderGrid X/Y lists)
/// into column and beam point pairs.
///
/// Each frame element is described by a pair of (X,Y,Z) coordinates.
/// The grid is the semantic model; these are the physical outputs.
///
/// Coordinate convention: X = X-grid position, Y = Y-grid position,
/// Z = level elevation.
/// </summary>
public static class StructureFramer
{
    /// <summary>
    /// Generates column pairs for every level × X-grid × Y-grid intersection.
    /// Each column runs from the level below up to this level's elevation.
    /// </summary>
    public static List<BuilderColumn> GenerateColumns(
        IEnumerable<BuilderLevel> levels,
        IEnumerable<BuilderGrid> xGrids,
        IEnumerable<BuilderGrid> yGrids)
    {
        var columns = new List<BuilderColumn>();
        // Sorting ensures prevElevation is always the next lower level. Two levels at the same
        // elevation give zero-length columns.
        var sortedLevels = levels.OrderBy(l => l.Elevation).ToList();
        var xPositions   = xGrids.Select(g => g.Position).OrderBy(x => x).ToList();
        var yPositions   = yGrids.Select(g => g.Position).OrderBy(y => y).ToList();

        // The lowest level's columns start at elevation 0, not at another level. With levels at 0,
        // 3.5 and 7 the columns run 0→0, 0→3.5 and 3.5→7, so a level at 0 gives zero-length
        // columns.
        double prevElevation = 0;

        foreach (var level in sortedLevels)
        {
            foreach (var x in xPositions)
            {
                foreach (var y in yPositions)
                {
                    // Column goes from the previous level up to this one.
                    columns.Add(new BuilderColumn(
                        Start: new BuilderPoint(x, y, prevElevation),
                        End:    new BuilderPoint(x, y, level.Elevation)
                    ));
                }
            }
            // This must run after the intersection loops so every column on this level shares the
            // same bottom.
            prevElevation = level.Elevation;
        }

        return columns;
    }

    /// <summary>
    /// Generates beam pairs along X grid lines (at each Y position, each level).
    /// Beams span from one X-grid line to the next.
    /// Also generates beams along Y grid lines (at each X position, each level).
    /// </summary>
    public static List<BuilderBeam> GenerateBeams(
        IEnumerable<BuilderLevel> levels,
        IEnumerable<BuilderGrid> xGrids,
        IEnumerable<BuilderGrid> yGrids)
    {
        var beams       = new List<BuilderBeam>();
        var sortedElev  = levels.Select(l => l.Elevation).OrderBy(e => e).ToList();
        // Sorting makes index neighbours the neighbouring grid lines. Repeated positions give
        // zero-length beams.
        var xPositions  = xGrids.Select(g => g.Position).OrderBy(x => x).ToList();
        var yPositions  = yGrids.Select(g => g.Position).OrderBy(y => y).ToList();

        // Each level gets yCount×(xCount−1) + xCount×(yCount−1) beams. A 3×4 grid gives 4×2 + 3×3
        // = 17.
        foreach (double elev in sortedElev)
        {
            // Beams running in X direction (spanning between consecutive X grid lines)
            foreach (double y in yPositions)
            {
                // With fewer than two lines the bound is 0 or −1, so no beams are made.
                for (int i = 0; i < xPositions.Count - 1; i++)
                {
                    beams.Add(new BuilderBeam(
                        Start: new BuilderPoint(xPositions[i],     y, elev),
                        End:   new BuilderPoint(xPositions[i + 1], y, elev)
                    ));
                }
            }

            // Beams running in Y direction (spanning between consecutive Y grid lines)
            foreach (double x in xPositions)
            {
                for (int i = 0; i < yPositions.Count - 1; i++)
                {
                    beams.Add(new BuilderBeam(
                        Start: new BuilderPoint(x, yPositions[i],     elev),
                        End:   new BuilderPoint(x, yPositions[i + 1], elev)
                    ));
                }
            }
        }

        return beams;
    }
}
