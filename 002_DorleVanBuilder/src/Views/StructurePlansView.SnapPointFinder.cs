/*
 * Finds the snap point for a cursor position in the structure plan. It builds candidate world
 * points from grids, columns, beams, walls, slabs, openings, foundations, piles, detail lines,
 * imported CAD primitives and PDF lines, in a fixed order. Each candidate goes through one
 * SnapContext, and the method returns the first result whose HasSnap is true, so block order
 * rather than distance decides most ties. Fixed points such as ends, midpoints, corners and
 * centres come first. Cursor-projected nearest points, grid lines, CAD and PDF candidates follow,
 * and pointsOnly removes the cursor-projected kinds.
 */
using ClosedXML;
using HelixToolkit.Wpf;
using DorleVan.Builder.Geometry.Helpers;
using DorleVan.Builder.Models;
using DorleVan.Builder.Models.Cad;
using DorleVan.Builder.Services;
using DorleVan.Builder.Services.Cad;
using DorleVan.Builder.ViewModels;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using WInput = System.Windows.Input.Key;
using WMouse = System.Windows.Input.Mouse;


namespace DorleVan.Builder.Views;

public partial class StructurePlansView : UserControl
{

    // =============================================================================
    // SNAP POINT FINDER
    // =============================================================================

    private SnapResult TryGetSnapPointCore(Point screenPt, StructurePlansViewModel vm, bool pointsOnly)
    {
        // With snapping off the method returns the empty result at once and reads none of the
        // element collections. Every later no-snap exit returns the same shape: HasSnap false, a
        // default point, and an empty type and id.
        if (!vm.SnapEnabled) return new SnapResult(false, default, "", "");
        // With no active level, activeElev is double.MinValue. The wall and retaining-wall level
        // checks then skip every element whose base level elevation is above that value.
        double activeElev = vm.ActiveLevel?.Elevation ?? double.MinValue;
        // activeLvl is the key for the per-level dictionaries of beams, slabs, foundations, piles
        // and detail lines, so those blocks only see elements stored under the active level's
        // name.
        string activeLvl = vm.ActiveLevel?.Name ?? string.Empty;
        // One SnapContext is built per call. It carries the view, screen point, level name and
        // view model that its acceptance test and its opening predicates use.
        var snapFinder = new SnapContext { View = this, screenPt = screenPt, activeLvl = activeLvl, vm = vm };
        // The local wrapper lets each block pass world X and Y, a snap type label and an optional
        // element id; grid, intersection and PDF candidates leave the id empty. Blocks return on
        // the first accepted candidate, so an earlier block wins over a later one even when the
        // later candidate lies closer to the cursor.
        SnapResult TryGetSnapPoint(double wx, double wy, string type, string id = "") => snapFinder.TrySnapPoint(wx, wy, type, id);

        // 1. Grid Intersections
        if (vm.SnapOptions.GridIntersections)
        {
            // Every X grid is paired with every Y grid, so 3 X grids and 4 Y grids give 12
            // candidates, tested X grid by X grid.
            foreach (var xG in vm.XGrids)
                foreach (var yG in vm.YGrids)
                {
                    // The coordinates are crossed: a Y grid's position becomes world X and an X
                    // grid's position becomes world Y. X grids are therefore lines of constant Y.
                    // For example, a Y grid at 6 and an X grid at 4 give the candidate (6, 4).
                    var s = TryGetSnapPoint(yG.Position, xG.Position, "GRID INT");
                    if (s.HasSnap) return s;
                }
        }

        // 2. Grid Lines Endpoints & Midpoints
        if (vm.SnapOptions.LineEnds)
        {
            // Each grid line spans the range of the crossing grids, widened by 2 on each side. An
            // empty list gives the bounds -2 and 2. Example: Y grids at 0 and 6 make every X grid
            // run from X = -2 to X = 8, with its midpoint at 3.
            double minY = (vm.YGrids.Count > 0 ? vm.YGrids.Min(g => g.Position) : 0) - 2;
            double maxY = (vm.YGrids.Count > 0 ? vm.YGrids.Max(g => g.Position) : 0) + 2;
            double minX = (vm.XGrids.Count > 0 ? vm.XGrids.Min(g => g.Position) : 0) - 2;
            double maxX = (vm.XGrids.Count > 0 ? vm.XGrids.Max(g => g.Position) : 0) + 2;

            // For each X grid line, the start end, the far end and the midpoint are tested in that
            // order, all at the grid's Y position.
            foreach (var xG in vm.XGrids)
            {
                var s1 = TryGetSnapPoint(minY, xG.Position, "END");
                if (s1.HasSnap) return s1;
                var s2 = TryGetSnapPoint(maxY, xG.Position, "END");
                if (s2.HasSnap) return s2;
                var s3 = TryGetSnapPoint((minY + maxY) / 2, xG.Position, "MID");
                if (s3.HasSnap) return s3;
            }
            // Y grid lines run along Y between minX and maxX at the grid's X position. Their ends
            // and midpoint are tested in the same order as for the X grids.
            foreach (var yG in vm.YGrids)
            {
                var s1 = TryGetSnapPoint(yG.Position, minX, "END");
                if (s1.HasSnap) return s1;
                var s2 = TryGetSnapPoint(yG.Position, maxX, "END");
                if (s2.HasSnap) return s2;
                var s3 = TryGetSnapPoint(yG.Position, (minX + maxX) / 2, "MID");
                if (s3.HasSnap) return s3;
            }
        }

        // 3. Drawn Grids
        if (vm.ShowDrawnGrids && vm.SnapOptions.LineEnds)
        {
            // Drawn grids are free segments with their own endpoints, and each candidate carries
            // the grid's id. This block needs the drawn grids to be shown as well as LineEnds to
            // be on.
            foreach (var dg in vm.DrawnGrids)
            {
                double dx = dg.X2 - dg.X1;
                double dy_vm = dg.Y2 - dg.Y1;
                // A segment whose squared length is below 1e-20 is skipped. Otherwise one point
                // would be offered three times, twice as END and once as MID.
                if (dx * dx + dy_vm * dy_vm < 1e-20) continue;
                var s1 = TryGetSnapPoint(dg.X1, dg.Y1, "END", dg.Id);
                if (s1.HasSnap) return s1;
                var s2 = TryGetSnapPoint(dg.X2, dg.Y2, "END", dg.Id);
                if (s2.HasSnap) return s2;
                var s3 = TryGetSnapPoint((dg.X1 + dg.X2) / 2, (dg.Y1 + dg.Y2) / 2, "MID", dg.Id);
                if (s3.HasSnap) return s3;
            }
        }

        // 4. Column Centers & Corner Points
        if (vm.ShowColumns && vm.SnapOptions.Points)
        {
            // Every level bucket is scanned, and IsColumnOnLevel decides whether a column counts
            // for the active level. Beams, slabs and foundations are instead looked up by the
            // level name.
            foreach (var kvp in vm.ColumnsByLevel)
                foreach (var col in kvp.Value)
                {
                    if (!IsColumnOnLevel(col, vm)) continue;
                    // Column centres are tested for all columns before any corner block runs. A
                    // centre that the context accepts therefore wins over every corner.
                    var s = TryGetSnapPoint(col.Geometry.X, col.Geometry.Y, "COL CTR", col.Identity.InternalId);
                    if (s.HasSnap) return s;
                }
        }

        // 4a. Column Corners (4 corners for rectangular, cardinal points for circular)
        if (vm.ShowColumns && vm.SnapOptions.Points)
        {
            foreach (var kvp in vm.ColumnsByLevel)
                foreach (var col in kvp.Value)
                {
                    if (!IsColumnOnLevel(col, vm)) continue;

                    // Circular columns offer four points on their circumference. Square and
                    // rectangular columns offer their four rotated corners.
                    if (col.Geometry.Shape == ColumnShape.Circular)
                    {
                        // For circular columns, snap to 4 cardinal points on circumference
                        double r = WallShapeFactory.HalfMmToMeters(col.Geometry.DiameterMm);
                        // r comes from HalfMmToMeters applied to the diameter and is added to the
                        // centre along +X, -X, +Y and -Y. Example: r = 0.25 at centre (2, 3) gives
                        // (2.25, 3), (1.75, 3), (2, 3.25) and (2, 2.75).
                        var cardinalPoints = new[]
                        {
                            new { DX = r, DY = 0.0 },
                            new { DX = -r, DY = 0.0 },
                            new { DX = 0.0, DY = r },
                            new { DX = 0.0, DY = -r }
                        };

                        foreach (var pt in cardinalPoints)
                        {
                            var s = TryGetSnapPoint(col.Geometry.X + pt.DX, col.Geometry.Y + pt.DY, "COL CRN", col.Identity.InternalId);
                            if (s.HasSnap) return s;
                        }
                    }
                    else
                    {
                        // For rectangular/square columns, snap to 4 corners
                        var corners = (col.Geometry.Shape == ColumnShape.Square)
                            ? WallShapeFactory.SquareCorners(col.Geometry.X, col.Geometry.Y, col.Geometry.WidthMm, col.Geometry.RotationAngleDegrees)
                            : WallShapeFactory.RotatedRectCorners(col.Geometry.X, col.Geometry.Y, col.Geometry.WidthMm, col.Geometry.DepthMm, col.Geometry.RotationAngleDegrees);
                        // Square columns get their corners from SquareCorners, using the width and
                        // the rotation. Other shapes use RotatedRectCorners with width, depth and
                        // rotation.
                        foreach (var corner in corners)
                        {
                            var s = TryGetSnapPoint(corner.X, corner.Y, "COL CRN", col.Identity.InternalId);
                            if (s.HasSnap) return s;
                        }
                    }
                }
        }

        // 5. Column Rectangle Points
        var mouseWorld = ScreenToWorld(screenPt);
        // mouseWorld, computed just above, is the cursor in world coordinates, and the
        // cursor-projection blocks below read it. This block itself only offers the fixed points
        // from CenteredRectCorners, labelled COL MID.
        if (vm.ShowColumns && vm.SnapOptions.LineEnds)
        {
            foreach (var kvp in vm.ColumnsByLevel)
                foreach (var col in kvp.Value)
                {
                    if (!IsColumnOnLevel(col, vm)) continue;
                    // Circular columns have no rectangle, so they take no part in this block.
                    if (col.Geometry.Shape == ColumnShape.Circular) continue;
                    // A square column uses WidthMm for both dimensions. Other shapes use WidthMm
                    // and DepthMm.
                    double cw = col.Geometry.Shape == ColumnShape.Square ? col.Geometry.WidthMm : col.Geometry.WidthMm;
                    double cd = col.Geometry.Shape == ColumnShape.Square ? col.Geometry.WidthMm : col.Geometry.DepthMm;
                    // CenteredRectCorners gets the same centre, size and rotation as the corner
                    // block, and each point it yields is offered in turn.
                    foreach (var pt in WallShapeFactory.CenteredRectCorners(col.Geometry.X, col.Geometry.Y, cw, cd, col.Geometry.RotationAngleDegrees))
                    {
                        var s1 = TryGetSnapPoint(pt.X, pt.Y, "COL MID", col.Identity.InternalId);
                        if (s1.HasSnap) return s1;
                    }
                }
        }

        // 5a. Column Center Lines — snap to the nearest point on each center line
        if (!pointsOnly && vm.ShowColumns && vm.SnapOptions.LinesAndFrames)
        {
            // This block is skipped when pointsOnly is set, because its candidates slide with the
            // cursor instead of being fixed points.
            foreach (var kvp in vm.ColumnsByLevel)
                foreach (var col in kvp.Value)
                {
                    if (!IsColumnOnLevel(col, vm)) continue;
                    if (col.Geometry.Shape == ColumnShape.Circular)
                    {
                        // A circular column's centre lines are its horizontal and vertical
                        // diameters, each 2r long and centred on the column.
                        double r = WallShapeFactory.HalfMmToMeters(col.Geometry.DiameterMm);
                        double span = r * 2;

                        // Horizontal center line
                        double hx0 = col.Geometry.X - r;
                        // tH is the cursor's fraction along the horizontal diameter, clamped to
                        // [0, 1]. Example: centre X = 1, r = 0.25, cursor X = 1.1 gives hx0 =
                        // 0.75, tH = 0.7 and snap X = 1.1. Cursor X = 2 clamps tH to 1, giving X =
                        // 1.25. A diameter of 1e-10 or less forces tH to 0 and so avoids dividing
                        // by zero.
                        double tH = span > 1e-10 ? Math.Max(0, Math.Min(1, (mouseWorld.X - hx0) / span)) : 0;
                        var sH = TryGetSnapPoint(hx0 + tH * span, col.Geometry.Y, "COL CLR", col.Identity.InternalId);
                        if (sH.HasSnap) return sH;

                        // Vertical center line
                        double vy0 = col.Geometry.Y - r;
                        // The same clamped fraction is taken along the vertical diameter using the
                        // cursor's Y. The candidate keeps the column's X.
                        double tV = span > 1e-10 ? Math.Max(0, Math.Min(1, (mouseWorld.Y - vy0) / span)) : 0;
                        var sV = TryGetSnapPoint(col.Geometry.X, vy0 + tV * span, "COL CLR", col.Identity.InternalId);
                        if (sV.HasSnap) return sV;
                        // continue stops a circular column from also running the rectangular
                        // cross-line code below.
                        continue;
                    }
                    double cw = col.Geometry.Shape == ColumnShape.Square ? col.Geometry.WidthMm : col.Geometry.WidthMm;
                    double cd = col.Geometry.Shape == ColumnShape.Square ? col.Geometry.WidthMm : col.Geometry.DepthMm;
                    // Each segment from CenterCrossLines is handled as a finite line, and the
                    // cursor is projected onto it.
                    foreach (var edge in WallShapeFactory.CenterCrossLines(col.Geometry.X, col.Geometry.Y, cw, cd, col.Geometry.RotationAngleDegrees))
                    {
                        double ex = edge.End.X - edge.Start.X, ey = edge.End.Y - edge.Start.Y;
                        double edgeLen2 = ex * ex + ey * ey;
                        // A segment whose squared length is 1e-10 or less is skipped, because the
                        // projection below divides by edgeLen2.
                        if (edgeLen2 <= 1e-10) continue;
                        // The clamped projection is t = ((mouse - start) · edge) / |edge|².
                        // Example: edge (0,0) to (2,0) with the cursor at (0.5, 1) gives t = 0.25
                        // and the point (0.5, 0). A cursor at (3, 1) clamps t to 1, giving the end
                        // (2, 0).
                        double edgeT = Math.Max(0, Math.Min(1, ((mouseWorld.X - edge.Start.X) * ex + (mouseWorld.Y - edge.Start.Y) * ey) / edgeLen2));
                        var s1 = TryGetSnapPoint(edge.Start.X + edgeT * ex, edge.Start.Y + edgeT * ey, "COL CLR", col.Identity.InternalId);
                        if (s1.HasSnap) return s1;
                    }
                }
        }

        // 6. Beam Endpoints & Midpoints
        if (vm.ShowBeams && vm.SnapOptions.LineEnds && vm.BeamsByLevel.TryGetValue(activeLvl, out var beamsL))
        {
            // Only beams stored under the active level name are tested. When TryGetValue finds no
            // entry the whole block is skipped.
            foreach (var b in beamsL)
            {
                var s1 = TryGetSnapPoint(b.Geometry.StartX, b.Geometry.StartY, "END", b.Identity.InternalId);
                if (s1.HasSnap) return s1;
                var s2 = TryGetSnapPoint(b.Geometry.EndX, b.Geometry.EndY, "END", b.Identity.InternalId);
                if (s2.HasSnap) return s2;
                // The midpoint comes from SegmentGeometry.MidPoint on the beam axis ends and is
                // tested after both ends.
                var mid = SegmentGeometry.MidPoint(b.Geometry.StartX, b.Geometry.StartY, b.Geometry.EndX, b.Geometry.EndY);
                var s3 = TryGetSnapPoint(mid.X, mid.Y, "MID", b.Identity.InternalId);
                if (s3.HasSnap) return s3;
            }
        }

        // 7. Beam Corners & Edge Midpoints
        if (vm.ShowBeams && vm.SnapOptions.LineEnds && vm.BeamsByLevel.TryGetValue(activeLvl, out var beamsC))
        {
            foreach (var b in beamsC)
            {
                // BuildRectangleCorners widens the beam axis by WidthMm into an outline. An empty
                // array is skipped, and otherwise the loops read indexes 0 to 3.
                var corners = SegmentGeometry.BuildRectangleCorners(b.Geometry.StartX, b.Geometry.StartY, b.Geometry.EndX, b.Geometry.EndY, b.Geometry.WidthMm);
                if (corners.Length == 0) continue;
                for (int i = 0; i < 4; i++)
                {
                    var s = TryGetSnapPoint(corners[i].X, corners[i].Y, "END", b.Identity.InternalId);
                    if (s.HasSnap) return s;
                }
                for (int i = 0; i < 4; i++)
                {
                    // j wraps to 0 when i is 3, so the fourth edge midpoint lies between the last
                    // corner and the first.
                    int j = (i + 1) % 4;
                    var s = TryGetSnapPoint((corners[i].X + corners[j].X) / 2, (corners[i].Y + corners[j].Y) / 2, "MID", b.Identity.InternalId);
                    if (s.HasSnap) return s;
                }
            }
        }

        // 7a. Detail Line Endpoints & Midpoints
        if (vm.DetailLinesByLevel.TryGetValue(activeLvl, out var dLinesP) && vm.SnapOptions.LineEnds)
        {
            // No show flag gates detail lines: they are tested whenever LineEnds is on and the
            // active level has an entry.
            foreach (var dl in dLinesP)
            {
                double dx = dl.EndX - dl.StartX, dy = dl.EndY - dl.StartY;
                // Zero-length detail lines are skipped for the same reason as drawn grids, so one
                // point is not offered three times.
                if (dx * dx + dy * dy < 1e-20) continue;
                var s1 = TryGetSnapPoint(dl.StartX, dl.StartY, "END", dl.Id);
                if (s1.HasSnap) return s1;
                var s2 = TryGetSnapPoint(dl.EndX, dl.EndY, "END", dl.Id);
                if (s2.HasSnap) return s2;
                var s3 = TryGetSnapPoint((dl.StartX + dl.EndX) / 2, (dl.StartY + dl.EndY) / 2, "MID", dl.Id);
                if (s3.HasSnap) return s3;
            }
        }

        // 8. Wall Lines
        if (vm.ShowWalls && vm.SnapOptions.LineEnds)
        {
            // Walls from every level bucket are scanned, and the elevation test below picks those
            // that reach the active level.
            foreach (var kvp in vm.WallsByLevel)
                foreach (var w in kvp.Value)
                {
                    // The base and top levels are found by name with FirstOrDefault, so the first
                    // level with a matching name is used.
                    var qLvl = vm.Levels.FirstOrDefault(l => l.Name == w.BaseLevelName);
                    var wLvl = vm.Levels.FirstOrDefault(l => l.Name == w.TopLevelName);
                    // A wall is kept when base elevation ≤ active elevation ≤ top elevation; both
                    // ends count. Example: base 0 and top 3 keep the wall at active elevations 0
                    // and 3 but not at 3.1. A missing base or top level skips the wall.
                    if (qLvl == null || wLvl == null || activeElev < qLvl.Elevation || activeElev > wLvl.Elevation)
                        continue;

                    var s1 = TryGetSnapPoint(w.StartX, w.StartY, "END", w.Id);
                    if (s1.HasSnap) return s1;
                    var s2 = TryGetSnapPoint(w.EndX, w.EndY, "END", w.Id);
                    if (s2.HasSnap) return s2;
                    // The centre-line midpoint comes from WallMath.Midpoint and is tested after
                    // both ends.
                    var mid = WallMath.Midpoint(w.StartX, w.StartY, w.EndX, w.EndY);
                    var s3 = TryGetSnapPoint(mid.X, mid.Y, "MID", w.Id);
                    if (s3.HasSnap) return s3;
                }
        }

        // 9. Wall Corners & Edge Midpoints
        if (vm.ShowWalls && vm.SnapOptions.LineEnds)
        {
            // activeElev is read again from the active level with the same null fallback as at the
            // start of the method.
            activeElev = vm.ActiveLevel?.Elevation ?? double.MinValue;
            foreach (var kvp in vm.WallsByLevel)
                foreach (var w in kvp.Value)
                {
                    var qLvl = vm.Levels.FirstOrDefault(l => l.Name == w.BaseLevelName);
                    var wLvl = vm.Levels.FirstOrDefault(l => l.Name == w.TopLevelName);
                    if (qLvl == null || wLvl == null || activeElev < qLvl.Elevation || activeElev > wLvl.Elevation)
                        continue;

                    // ComputeCorners builds the thickness outline from the centre line and
                    // ThicknessMm. An empty array is skipped, and otherwise indexes 0 to 3 are
                    // read.
                    var corners = WallMath.ComputeCorners(w.StartX, w.StartY, w.EndX, w.EndY, w.ThicknessMm);
                    if (corners.Length == 0) continue;
                    for (int i = 0; i < 4; i++)
                    {
                        var s = TryGetSnapPoint(corners[i].X, corners[i].Y, "END", w.Id);
                        if (s.HasSnap) return s;
                    }
                    for (int i = 0; i < 4; i++)
                    {
                        int j = (i + 1) % 4;
                        var s = TryGetSnapPoint((corners[i].X + corners[j].X) / 2, (corners[i].Y + corners[j].Y) / 2, "MID", w.Id);
                        if (s.HasSnap) return s;
                    }
                }
        }

        // 10. Retaining Wall Lines
        if (vm.ShowRetainingWalls && vm.SnapOptions.LineEnds)
        {
            // Retaining walls use the same inclusive base-to-top elevation test as walls, and they
            // are tested by their centre-line ends and midpoint.
            foreach (var kvp in vm.RetainingWallsByLevel)
                foreach (var rw in kvp.Value)
                {
                    var qLvl = vm.Levels.FirstOrDefault(l => l.Name == rw.BaseLevelName);
                    var wLvl = vm.Levels.FirstOrDefault(l => l.Name == rw.TopLevelName);
                    if (qLvl == null || wLvl == null || activeElev < qLvl.Elevation || activeElev > wLvl.Elevation)
                        continue;

                    var s1 = TryGetSnapPoint(rw.StartX, rw.StartY, "END", rw.Id);
                    if (s1.HasSnap) return s1;
                    var s2 = TryGetSnapPoint(rw.EndX, rw.EndY, "END", rw.Id);
                    if (s2.HasSnap) return s2;
                    var mid = WallMath.Midpoint(rw.StartX, rw.StartY, rw.EndX, rw.EndY);
                    var s3 = TryGetSnapPoint(mid.X, mid.Y, "MID", rw.Id);
                    if (s3.HasSnap) return s3;
                }
        }

        // 11. Slab / Plan Area Points
        if (vm.ShowSlabs && vm.SlabsByLevel.TryGetValue(activeLvl, out var slabs))
        {
            // Slabs come only from the active level's list and need ShowSlabs. Vertices need
            // PolygonShapes and edge midpoints need LineEnds.
            foreach (var slab in slabs)
            {
                // For each index, the vertex is tested and then the midpoint of the edge that
                // starts there. Vertex 2 is therefore tried after the midpoint of edge 1. An empty
                // point list runs no iterations, so the modulo below never divides by zero.
                for (int i = 0; i < slab.Geometry.Points.Count; i++)
                {
                    // Polygon Vertices (corners)
                    if (vm.SnapOptions.PolygonShapes)
                    {
                        var s1 = TryGetSnapPoint(slab.Geometry.Points[i].X, slab.Geometry.Points[i].Y, "VERT", slab.Identity.InternalId);
                        if (s1.HasSnap) return s1;
                    }

                    // Polygon Edge Midpoints
                    if (vm.SnapOptions.LineEnds)
                    {
                        // next wraps so the last edge closes the polygon. With 4 points, i = 3
                        // gives next = 0.
                        int next = (i + 1) % slab.Geometry.Points.Count;
                        double mx = (slab.Geometry.Points[i].X + slab.Geometry.Points[next].X) / 2;
                        double my = (slab.Geometry.Points[i].Y + slab.Geometry.Points[next].Y) / 2;
                        var s2 = TryGetSnapPoint(mx, my, "MID", slab.Identity.InternalId);
                        if (s2.HasSnap) return s2;
                    }
                }
            }
        }

        // 12. Opening Points (Distinct grouped IDs)
        if (vm.ShowOpenings)
        {
            // GetAllOpeningsDistinct turns the per-level openings into one sequence. SnapContext's
            // IsOpeningOnActiveLevel then filters it, and ToList evaluates the filter once before
            // the loops.
            var distinctOpenings = GetAllOpeningsDistinct(vm.OpeningsByLevel)
                .Where(snapFinder.IsOpeningOnActiveLevel)
                .ToList();
            foreach (var opening in distinctOpenings)
            {
                for (int i = 0; i < opening.Points.Count; i++)
                {
                    if (vm.SnapOptions.PolygonShapes)
                    {
                        var s1 = TryGetSnapPoint(opening.Points[i].X, opening.Points[i].Y, "VERT", opening.Id);
                        if (s1.HasSnap) return s1;
                    }
                    if (vm.SnapOptions.LineEnds)
                    {
                        int next = (i + 1) % opening.Points.Count;
                        double mx = (opening.Points[i].X + opening.Points[next].X) / 2;
                        double my = (opening.Points[i].Y + opening.Points[next].Y) / 2;
                        var s2 = TryGetSnapPoint(mx, my, "MID", opening.Id);
                        if (s2.HasSnap) return s2;
                    }
                }
            }
        }

        // 13. Foundation Outlines & Centers
        if (vm.ShowFoundations && vm.FoundationsByLevel.TryGetValue(activeLvl, out var founds))
        {
            foreach (var f in founds)
            {
                // Only a raft with at least 3 polygon points uses its polygon. A raft with fewer
                // points is neither this case nor StripFooting, so it falls through to the pad
                // branch.
                if (f.FoundationType == FoundationType.Raft && f.PolygonPoints.Count >= 3)
                {
                    var raftPoints = f.PolygonPoints;
                    for (int i = 0; i < raftPoints.Count; i++)
                    {
                        // Polygon Vertices
                        if (vm.SnapOptions.PolygonShapes)
                        {
                            var s1 = TryGetSnapPoint(raftPoints[i].X, raftPoints[i].Y, "VERT", f.Id);
                            if (s1.HasSnap) return s1;
                        }

                        // Polygon Edge Midpoints
                        if (vm.SnapOptions.LineEnds)
                        {
                            int next = (i + 1) % raftPoints.Count;
                            double mx = (raftPoints[i].X + raftPoints[next].X) / 2;
                            double my = (raftPoints[i].Y + raftPoints[next].Y) / 2;
                            var s2 = TryGetSnapPoint(mx, my, "MID", f.Id);
                            if (s2.HasSnap) return s2;
                        }
                    }

                    // Polygon Centroid (Area Center)
                    if (vm.SnapOptions.Points)
                    {
                        // The centroid from ShapeGeometry.GetCentroid is tried only after all the
                        // raft's vertices and edge midpoints, and only when the Points option is
                        // on.
                        var centroid = ShapeGeometry.GetCentroid(f.PolygonPoints);
                        var s3 = TryGetSnapPoint(centroid.X, centroid.Y, "FND CTR", f.Id);
                        if (s3.HasSnap) return s3;
                    }
                }
                else if (f.FoundationType == FoundationType.StripFooting)
                {
                    // A strip footing offers only end and midpoint candidates, so with LineEnds
                    // off continue moves on to the next foundation.
                    if (!vm.SnapOptions.LineEnds) continue;

                    var s1 = TryGetSnapPoint(f.X1, f.Y1, "END", f.Id);
                    if (s1.HasSnap) return s1;

                    var s2 = TryGetSnapPoint(f.X2, f.Y2, "END", f.Id);
                    if (s2.HasSnap) return s2;

                    var mid = ShapeGeometry.GetMidPoint(f.X1, f.Y1, f.X2, f.Y2);
                    var s3 = TryGetSnapPoint(mid.X, mid.Y, "MID", f.Id);
                    if (s3.HasSnap) return s3;
                }
                else
                {
                    // Square or Circular Pad
                    var corners = ShapeGeometry.CreateRectangleCorners(f.X1, f.Y1, f.X2, f.Y2);

                    // Corners
                    if (vm.SnapOptions.Points)
                    {
                        // Pads take their corners from CreateRectangleCorners on the two stored
                        // points, X1/Y1 and X2/Y2. Circular pads are therefore snapped as that
                        // rectangle.
                        foreach (var corner in corners)
                        {
                            var s1 = TryGetSnapPoint(corner.X, corner.Y, "FND CRN", f.Id);
                            if (s1.HasSnap) return s1;
                        }
                    }

                    // Edge Midpoints
                    if (vm.SnapOptions.LineEnds)
                    {
                        // Edge midpoints wrap with corners.Length, so the last corner links back
                        // to the first whatever count CreateRectangleCorners returns.
                        for (int i = 0; i < corners.Length; i++)
                        {
                            int next = (i + 1) % corners.Length;
                            double mx = (corners[i].X + corners[next].X) / 2;
                            double my = (corners[i].Y + corners[next].Y) / 2;
                            var s2 = TryGetSnapPoint(mx, my, "MID", f.Id);
                            if (s2.HasSnap) return s2;
                        }
                    }

                    // Area Center
                    if (vm.SnapOptions.Points)
                    {
                        // The pad centre is the midpoint of the two stored points and is tested
                        // last, after the corners and edge midpoints.
                        var center = ShapeGeometry.GetMidPoint(f.X1, f.Y1, f.X2, f.Y2);
                        var s3 = TryGetSnapPoint(center.X, center.Y, "FND CTR", f.Id);
                        if (s3.HasSnap) return s3;
                    }
                }
            }
        }

        // 14. Pile Centers & Pile Diameter Points
        if (vm.PilesByLevel.TryGetValue(activeLvl, out var piles))
        {
            // No show flag gates piles: they are tested whenever the active level has an entry.
            foreach (var pile in piles)
            {
                if (vm.SnapOptions.Points)
                {
                    var s1 = TryGetSnapPoint(pile.Geometry.X, pile.Geometry.Y, "PIL CTR", pile.Identity.InternalId);
                    if (s1.HasSnap) return s1;
                }

                // Diameter boundary snap points
                if (vm.SnapOptions.Points && pile.Geometry.DiameterMm > 0)
                {
                    // Cardinal points on the pile circumference come from GetCardinalPoints. They
                    // are requested only for a diameter above zero.
                    var boundaryPoints = CircleGeometry.GetCardinalPoints(pile.Geometry.X, pile.Geometry.Y, pile.Geometry.DiameterMm);
                    foreach (var pt in boundaryPoints)
                    {
                        var s2 = TryGetSnapPoint(pt.X, pt.Y, "PIL CRD", pile.Identity.InternalId);
                        if (s2.HasSnap) return s2;
                    }
                }
            }
        }

        // ============================================================
        // BIM SMART SNAP LINES (Dynamic Tracking)
        // ============================================================

        mouseWorld = ScreenToWorld(screenPt);

        // 1. Intersections of Active Snap Lines
        if (vm.SnapOptions.Intersections)
        {
            // CollectSnapLines gives the candidate lines. Lines whose four coordinates are all
            // zero are dropped, as are lines whose start X or Y reaches 1e9 in magnitude. ToList
            // allows the indexed pair loops.
            var snapLines = CollectSnapLines(vm, activeElev, activeLvl)
                .Where(sl => (sl.StartX2 != 0 || sl.StartY2 != 0 || sl.EndX2 != 0 || sl.EndY2 != 0) && Math.Abs(sl.StartX2) < 1e9 && Math.Abs(sl.StartY2) < 1e9)
                .ToList();
            // The result stays empty unless some intersection lies within the screen threshold.
            var intersectionResult = new SnapResult(false, default, "", "");
            // The threshold starts at 10 screen pixels and shrinks to each accepted distance, so
            // the nearest intersection wins. Because the test uses ≤, a later pair at the same
            // distance replaces an earlier one.
            double bestInterY = 10.0;

            // j starts at i + 1, so each unordered pair is tested once: 20 lines give 190 tests.
            for (int i = 0; i < snapLines.Count; i++)
            {
                for (int j = i + 1; j < snapLines.Count; j++)
                {
                    if (TryLineIntersect(snapLines[i], snapLines[j], out var isectPt))
                    {
                        // Distance is measured in screen pixels after WorldToScreen, so the 10
                        // pixel threshold does not depend on zoom.
                        var isectScreen = WorldToScreen(isectPt.X, isectPt.Y);
                        double screenDist = (screenPt - isectScreen).Length;
                        if (screenDist <= bestInterY)
                        {
                            bestInterY = screenDist;
                            intersectionResult = new SnapResult(true, isectPt, "INTER", "");
                        }
                    }
                }
            }
            // This block is not gated by pointsOnly, so snap-line intersections are also offered
            // in points-only mode.
            if (intersectionResult.HasSnap) return intersectionResult;
        }

        // 2. Active Perpendicular Line from start point to snap lines
        if (!pointsOnly && vm.SnapOptions.Perpendicular && _drawingFromPoint.HasValue)
        {
            // The anchor is _drawingFromPoint, the point the current drawing started from. Its
            // foot on each snap line is a perpendicular candidate.
            var p1 = _drawingFromPoint.Value;
            var allSnapLines = CollectSnapLines(vm, activeElev, activeLvl);
            var perpResult = new SnapResult(false, default, "", "");
            double bestPerpY = 10.0;

            foreach (var sl in allSnapLines)
            {
                // ProjectPointOntoSegment returns a nullable point, and only lines that give a
                // value are compared.
                var proj = ProjectPointOntoSegment(p1, new Point(sl.StartX2, sl.StartY2), new Point(sl.EndX2, sl.EndY2));
                if (proj.HasValue)
                {
                    var projScreen = WorldToScreen(proj.Value.X, proj.Value.Y);
                    double screenDist = (screenPt - projScreen).Length;
                    if (screenDist <= bestPerpY)
                    {
                        bestPerpY = screenDist;
                        // As with intersections, the perpendicular foot nearest the cursor within
                        // 10 pixels wins, and ties go to the later line.
                        perpResult = new SnapResult(true, proj.Value, "PERP", "");
                    }
                }
            }
            if (perpResult.HasSnap) return perpResult;
        }

        // 3. Beam Line/Thickness Edges
        if (!pointsOnly && vm.ShowBeams && vm.SnapOptions.LinesAndFrames && vm.BeamsByLevel.TryGetValue(activeLvl, out var beams2))
        {
            // The cursor is projected onto each beam's axis and clamped to the segment.
            foreach (var b in beams2)
            {
                double dx = b.Geometry.EndX - b.Geometry.StartX;
                double dy = b.Geometry.EndY - b.Geometry.StartY;
                double len2 = dx * dx + dy * dy;
                // Beams whose axis has a squared length below 1e-10 are skipped to avoid dividing
                // by zero.
                if (len2 < 1e-10) continue;
                // Example: axis (0,0) to (4,0) with the cursor at (1, 3) gives tc = 0.25 and the
                // point (1, 0). A cursor at (-1, 2) clamps tc to 0, giving (0, 0).
                double tc = Math.Max(0, Math.Min(1, ((mouseWorld.X - b.Geometry.StartX) * dx + (mouseWorld.Y - b.Geometry.StartY) * dy) / len2));
                var s = TryGetSnapPoint(b.Geometry.StartX + tc * dx, b.Geometry.StartY + tc * dy, "NEAR", b.Identity.InternalId);
                if (s.HasSnap) return s;
            }
        }

        // 4. Beam Outline Near Edges
        if (!pointsOnly && vm.ShowBeams && vm.SnapOptions.Edges && vm.BeamsByLevel.TryGetValue(activeLvl, out var beamsEdge))
        {
            foreach (var b in beamsEdge)
            {
                // The beam outline comes from the same BuildRectangleCorners call as the corner
                // block, and each of its four edges is projected.
                var corners = SegmentGeometry.BuildRectangleCorners(b.Geometry.StartX, b.Geometry.StartY, b.Geometry.EndX, b.Geometry.EndY, b.Geometry.WidthMm);
                if (corners.Length == 0) continue;
                for (int i = 0; i < 4; i++)
                {
                    int j = (i + 1) % 4;
                    double ex = corners[j].X - corners[i].X;
                    double ey = corners[j].Y - corners[i].Y;
                    double elen2 = ex * ex + ey * ey;
                    if (elen2 < 1e-20) continue;
                    // Math.Clamp here gives the same result as the Max/Min form used in the other
                    // blocks.
                    double t = Math.Clamp(((mouseWorld.X - corners[i].X) * ex + (mouseWorld.Y - corners[i].Y) * ey) / elen2, 0.0, 1.0);
                    var s = TryGetSnapPoint(corners[i].X + t * ex, corners[i].Y + t * ey, "NEAR", b.Identity.InternalId);
                    if (s.HasSnap) return s;
                }
            }
        }

        // 5. Wall Centerline Near Points
        if (!pointsOnly && vm.ShowWalls && vm.SnapOptions.LinesAndFrames)
        {
            foreach (var kvp in vm.WallsByLevel)
                foreach (var w in kvp.Value)
                {
                    // Wall centre lines use the same inclusive elevation test as the point blocks
                    // before the cursor is projected onto them.
                    var qLvl = vm.Levels.FirstOrDefault(l => l.Name == w.BaseLevelName);
                    var wLvl = vm.Levels.FirstOrDefault(l => l.Name == w.TopLevelName);
                    if (qLvl == null || wLvl == null || activeElev < qLvl.Elevation || activeElev > wLvl.Elevation)
                        continue;

                    double dx = w.EndX - w.StartX, dy = w.EndY - w.StartY;
                    double len2 = dx * dx + dy * dy;
                    if (len2 < 1e-10) continue;
                    double tc = Math.Max(0, Math.Min(1, ((mouseWorld.X - w.StartX) * dx + (mouseWorld.Y - w.StartY) * dy) / len2));
                    var s = TryGetSnapPoint(w.StartX + tc * dx, w.StartY + tc * dy, "NEAR", w.Id);
                    if (s.HasSnap) return s;
                }
        }

        // 5.5 Wall Thickness Edges
        if (!pointsOnly && vm.ShowWalls && vm.SnapOptions.Edges)
        {
            // activeElev2 is read from the active level with the same fallback as activeElev, so
            // both blocks filter the same walls.
            var activeElev2 = vm.ActiveLevel?.Elevation ?? double.MinValue;
            foreach (var kvp in vm.WallsByLevel)
                foreach (var w in kvp.Value)
                {
                    var qLvl = vm.Levels.FirstOrDefault(l => l.Name == w.BaseLevelName);
                    var wLvl = vm.Levels.FirstOrDefault(l => l.Name == w.TopLevelName);
                    if (qLvl == null || wLvl == null || activeElev2 < qLvl.Elevation || activeElev2 > wLvl.Elevation)
                        continue;

                    // The four thickness edges, including the closing edge from corner 3 back to
                    // corner 0, are each projected.
                    var corners = WallMath.ComputeCorners(w.StartX, w.StartY, w.EndX, w.EndY, w.ThicknessMm);
                    if (corners.Length == 0) continue;
                    for (int i = 0; i < 4; i++)
                    {
                        int j = (i + 1) % 4;
                        // Closest point on edge [i->j] to the cursor
                        double ex = corners[j].X - corners[i].X;
                        double ey = corners[j].Y - corners[i].Y;
                        double elen2 = ex * ex + ey * ey;
                        if (elen2 < 1e-20) continue;
                        double t = Math.Clamp(((mouseWorld.X - corners[i].X) * ex + (mouseWorld.Y - corners[i].Y) * ey) / elen2, 0.0, 1.0);
                        var s = TryGetSnapPoint(corners[i].X + t * ex, corners[i].Y + t * ey, "NEAR", w.Id);
                        if (s.HasSnap) return s;
                    }
                }
        }

        // 6. Slab / Polygon Edges
        if (!pointsOnly && vm.ShowSlabs && vm.SnapOptions.Edges && vm.SlabsByLevel.TryGetValue(activeLvl, out var slabsE))
        {
            // Every slab edge is projected, including the one from the last vertex back to the
            // first. Repeated vertices give near-zero edges, and those are skipped.
            foreach (var slab in slabsE)
            {
                for (int i = 0; i < slab.Geometry.Points.Count; i++)
                {
                    int j = (i + 1) % slab.Geometry.Points.Count;
                    double ex = slab.Geometry.Points[j].X - slab.Geometry.Points[i].X;
                    double ey = slab.Geometry.Points[j].Y - slab.Geometry.Points[i].Y;
                    double len2 = ex * ex + ey * ey;
                    if (len2 < 1e-10) continue;
                    double t = Math.Max(0, Math.Min(1, ((mouseWorld.X - slab.Geometry.Points[i].X) * ex + (mouseWorld.Y - slab.Geometry.Points[i].Y) * ey) / len2));
                    var s = TryGetSnapPoint(slab.Geometry.Points[i].X + t * ex, slab.Geometry.Points[i].Y + t * ey, "NEAR", slab.Identity.InternalId);
                    if (s.HasSnap) return s;
                }
            }
        }

        // 7. Opening Edges
        if (!pointsOnly && vm.ShowOpenings && vm.SnapOptions.Edges)
        {
            // Opening edges are filtered by IsOpeningEligibleForSnap, a different SnapContext
            // predicate from the IsOpeningOnActiveLevel used for opening points.
            foreach (var opening in GetAllOpeningsDistinct(vm.OpeningsByLevel).Where(snapFinder.IsOpeningEligibleForSnap).ToList())
            {
                for (int i = 0; i < opening.Points.Count; i++)
                {
                    int j = (i + 1) % opening.Points.Count;
                    double ex = opening.Points[j].X - opening.Points[i].X;
                    double ey = opening.Points[j].Y - opening.Points[i].Y;
                    double len2 = ex * ex + ey * ey;
                    if (len2 < 1e-10) continue;
                    double t = Math.Max(0, Math.Min(1, ((mouseWorld.X - opening.Points[i].X) * ex + (mouseWorld.Y - opening.Points[i].Y) * ey) / len2));
                    var s = TryGetSnapPoint(opening.Points[i].X + t * ex, opening.Points[i].Y + t * ey, "NEAR", opening.Id);
                    if (s.HasSnap) return s;
                }
            }
        }

        // 8. Column Faces
        if (!pointsOnly && vm.ShowColumns && vm.SnapOptions.Edges)
        {
            foreach (var kvp in vm.ColumnsByLevel)
                foreach (var col in kvp.Value)
                {
                    if (!IsColumnOnLevel(col, vm)) continue;
                    // For a circular face the cursor is pushed radially onto the circle: point =
                    // centre + r · d / |d|. Example: centre (0,0), r = 0.3 and cursor (0.6, 0.8)
                    // give |d| = 1 and the point (0.18, 0.24).
                    if (col.Geometry.Shape == ColumnShape.Circular)
                    {
                        // Circular column face: project mouse onto circumference
                        double cr = WallShapeFactory.HalfMmToMeters(col.Geometry.DiameterMm);
                        double dx = mouseWorld.X - col.Geometry.X;
                        double dy = mouseWorld.Y - col.Geometry.Y;
                        double dist = Math.Sqrt(dx * dx + dy * dy);
                        // A cursor on the centre has no direction, so that column is skipped.
                        if (dist < 1e-10) continue;
                        var s = TryGetSnapPoint(col.Geometry.X + cr * dx / dist, col.Geometry.Y + cr * dy / dist, "NEAR", col.Identity.InternalId);
                        if (s.HasSnap) return s;
                    }
                    else
                    {
                        // Rectangular/Square face: closest point on the 4 rotated edges
                        var faceCorners = col.Geometry.Shape == ColumnShape.Square
                            ? WallShapeFactory.SquareCorners(col.Geometry.X, col.Geometry.Y, col.Geometry.WidthMm, col.Geometry.RotationAngleDegrees)
                            : WallShapeFactory.RotatedRectCorners(col.Geometry.X, col.Geometry.Y, col.Geometry.WidthMm, col.Geometry.DepthMm, col.Geometry.RotationAngleDegrees);
                        // Each of the four rotated faces runs from corner fi to corner fi + 1, and
                        // fi = 3 wraps back to corner 0.
                        for (int fi = 0; fi < 4; fi++)
                        {
                            double fx0 = faceCorners[fi].X;
                            double fy0 = faceCorners[fi].Y;
                            double fx1 = faceCorners[(fi + 1) % 4].X;
                            double fy1 = faceCorners[(fi + 1) % 4].Y;
                            double efx = fx1 - fx0, efy = fy1 - fy0;
                            double efLen2 = efx * efx + efy * efy;
                            if (efLen2 < 1e-10) continue;
                            double et = Math.Max(0, Math.Min(1, ((mouseWorld.X - fx0) * efx + (mouseWorld.Y - fy0) * efy) / efLen2));
                            var s = TryGetSnapPoint(fx0 + et * efx, fy0 + et * efy, "NEAR", col.Identity.InternalId);
                            if (s.HasSnap) return s;
                        }
                    }
                }
        }

        // 9. Foundation Edges
        if (!pointsOnly && vm.ShowFoundations && vm.SnapOptions.Edges && vm.FoundationsByLevel.TryGetValue(activeLvl, out var foundsE))
        {
            foreach (var f in foundsE)
            {
                // The outline depends on the type. A raft with 3 or more points uses its polygon
                // copied to an array. A strip footing uses CreateLineOutline with ThicknessMm.
                // Every other foundation uses the rectangle from its two stored points.
                var fCorners = f.FoundationType == FoundationType.Raft && f.PolygonPoints.Count >= 3
                    ? f.PolygonPoints.ToArray()
                    : f.FoundationType == FoundationType.StripFooting
                        ? ShapeGeometry.CreateLineOutline(f.X1, f.Y1, f.X2, f.Y2, f.ThicknessMm)
                        : ShapeGeometry.CreateRectangleCorners(f.X1, f.Y1, f.X2, f.Y2);
                // The modulo closes the outline whatever its length, and an empty outline runs no
                // iterations.
                for (int i = 0; i < fCorners.Length; i++)
                {
                    int j = (i + 1) % fCorners.Length;
                    double ex = fCorners[j].X - fCorners[i].X;
                    double ey = fCorners[j].Y - fCorners[i].Y;
                    double elen2 = ex * ex + ey * ey;
                    if (elen2 < 1e-20) continue;
                    double t = Math.Clamp(((mouseWorld.X - fCorners[i].X) * ex + (mouseWorld.Y - fCorners[i].Y) * ey) / elen2, 0.0, 1.0);
                    var s = TryGetSnapPoint(fCorners[i].X + t * ex, fCorners[i].Y + t * ey, "NEAR", f.Id);
                    if (s.HasSnap) return s;
                }
            }
        }

        // 10. Pile Near Edges
        if (!pointsOnly && vm.SnapOptions.Edges && vm.PilesByLevel.TryGetValue(activeLvl, out var pilesE))
        {
            foreach (var pile in pilesE)
            {
                // Piles with a zero or negative diameter offer no face point.
                if (pile.Geometry.DiameterMm <= 0) continue;
                // pr, from ToHalfExtent on the diameter, is the distance from the pile centre to
                // the projected face point.
                double pr = CircleGeometry.ToHalfExtent(pile.Geometry.DiameterMm);
                double dx = mouseWorld.X - pile.Geometry.X;
                double dy = mouseWorld.Y - pile.Geometry.Y;
                double dist = Math.Sqrt(dx * dx + dy * dy);
                // A cursor exactly on the pile centre has no direction, so that pile is skipped.
                if (dist < 1e-10) continue;
                var s = TryGetSnapPoint(pile.Geometry.X + pr * dx / dist, pile.Geometry.Y + pr * dy / dist, "NEAR", pile.Identity.InternalId);
                if (s.HasSnap) return s;
            }
        }

        // 11. Pile Column X & Y Alignment
        if (!pointsOnly && vm.SnapOptions.Edges && vm.PilesByLevel.TryGetValue(activeLvl, out var pilesCL))
        {
            // Pile alignment lines need only the Edges option and an entry for the active level;
            // no show flag is checked.
            foreach (var pile in pilesCL)
            {
                if (pile.Geometry.DiameterMm <= 0) continue;
                double pr = CircleGeometry.ToHalfExtent(pile.Geometry.DiameterMm);

                // Horizontal column line near x, projected to y
                double tX = Math.Clamp((mouseWorld.X - (pile.Geometry.X - pr)) / (2 * pr), 0.0, 1.0);
                // The horizontal line runs from X - pr to X + pr, and tX is the cursor's clamped
                // fraction along it. Example: X = 1, pr = 0.3 and cursor X = 1.15 give tX = 0.75
                // and snap X = 1.15.
                var sX = TryGetSnapPoint(pile.Geometry.X - pr + tX * 2 * pr, pile.Geometry.Y, "NEAR", pile.Identity.InternalId);
                if (sX.HasSnap) return sX;

                // Vertical column line near y, projected to x
                double tY = Math.Clamp((mouseWorld.Y - (pile.Geometry.Y - pr)) / (2 * pr), 0.0, 1.0);
                // The vertical line uses the cursor's Y in the same way, and the candidate keeps
                // the pile's X.
                var sY = TryGetSnapPoint(pile.Geometry.X, pile.Geometry.Y - pr + tY * 2 * pr, "NEAR", pile.Identity.InternalId);
                if (sY.HasSnap) return sY;
            }
        }

        // 12. Retaining Wall Edges
        if (!pointsOnly && vm.ShowRetainingWalls && vm.SnapOptions.Edges)
        {
            foreach (var kvp in vm.RetainingWallsByLevel)
                foreach (var rw in kvp.Value)
                {
                    var qLvl = vm.Levels.FirstOrDefault(l => l.Name == rw.BaseLevelName);
                    var wLvl = vm.Levels.FirstOrDefault(l => l.Name == rw.TopLevelName);
                    if (qLvl == null || wLvl == null || activeElev < qLvl.Elevation || activeElev > wLvl.Elevation)
                        continue;

                    // Retaining wall outlines come from ComputeCorners. Their edges are walked
                    // with modulo wrap, so an empty array runs no iterations.
                    var rwCorners = WallMath.ComputeCorners(rw.StartX, rw.StartY, rw.EndX, rw.EndY, rw.ThicknessMm);
                    for (int i = 0; i < rwCorners.Length; i++)
                    {
                        int j = (i + 1) % rwCorners.Length;
                        double ex = rwCorners[j].X - rwCorners[i].X;
                        double ey = rwCorners[j].Y - rwCorners[i].Y;
                        double elen2 = ex * ex + ey * ey;
                        if (elen2 < 1e-20) continue;
                        double t = Math.Clamp(((mouseWorld.X - rwCorners[i].X) * ex + (mouseWorld.Y - rwCorners[i].Y) * ey) / elen2, 0.0, 1.0);
                        var s = TryGetSnapPoint(rwCorners[i].X + t * ex, rwCorners[i].Y + t * ey, "NEAR", rw.Id);
                        if (s.HasSnap) return s;
                    }
                }
        }

        // 13. Drawn Grid Lines
        if (!pointsOnly && vm.ShowDrawnGrids && vm.SnapOptions.Edges)
        {
            // Each drawn grid segment is projected with the clamped formula. Zero-length segments
            // are skipped.
            foreach (var dg in vm.DrawnGrids)
            {
                double dx = dg.X2 - dg.X1, dy = dg.Y2 - dg.Y1;
                double len2 = dx * dx + dy * dy;
                if (len2 < 1e-20) continue;
                double t = Math.Clamp(((mouseWorld.X - dg.X1) * dx + (mouseWorld.Y - dg.Y1) * dy) / len2, 0.0, 1.0);
                var s = TryGetSnapPoint(dg.X1 + t * dx, dg.Y1 + t * dy, "NEAR", dg.Id);
                if (s.HasSnap) return s;
            }
        }

        // 14. Detail Line Edges
        if (!pointsOnly && vm.DetailLinesByLevel.TryGetValue(activeLvl, out var dLines) && vm.SnapOptions.Edges)
        {
            // Each detail line on the active level is projected the same way, again skipping
            // zero-length lines.
            foreach (var dl in dLines)
            {
                double dx = dl.EndX - dl.StartX, dy = dl.EndY - dl.StartY;
                double len2 = dx * dx + dy * dy;
                if (len2 < 1e-20) continue;
                double t = Math.Clamp(((mouseWorld.X - dl.StartX) * dx + (mouseWorld.Y - dl.StartY) * dy) / len2, 0.0, 1.0);
                var s = TryGetSnapPoint(dl.StartX + t * dx, dl.StartY + t * dy, "NEAR", dl.Id);
                if (s.HasSnap) return s;
            }
        }

        // With the Grid option off the search ends here with no snap, so the CAD and PDF blocks
        // below are never reached.
        if (!vm.SnapOptions.Grid) return new SnapResult(false, default, "", "");

        // These are the same grid extents as in the line-ends block, widened by 2 on each side and
        // falling back to -2 and 2 when a list is empty.
        double minYG = (vm.YGrids.Count > 0 ? vm.YGrids.Min(g => g.Position) : 0) - 2;
        double maxYG = (vm.YGrids.Count > 0 ? vm.YGrids.Max(g => g.Position) : 0) + 2;
        double minXG = (vm.XGrids.Count > 0 ? vm.XGrids.Min(g => g.Position) : 0) - 2;
        double maxXG = (vm.XGrids.Count > 0 ? vm.XGrids.Max(g => g.Position) : 0) + 2;

        // The grid-line candidates slide with the cursor, so pointsOnly skips them.
        if (!pointsOnly)
        {
            foreach (var xG in vm.XGrids)
            {
                // The cursor's X is clamped to the extent of the X grid lines. Each line is tried
                // in list order at its own Y, and the first one accepted wins. Example: extent -2
                // to 8 and cursor X = 10 give (8, grid Y).
                double clampedX = Math.Clamp(mouseWorld.X, minYG, maxYG);
                var s = TryGetSnapPoint(clampedX, xG.Position, "NEAR");
                if (s.HasSnap) return s;
            }

            foreach (var yG in vm.YGrids)
            {
                // The cursor's Y is clamped between minXG and maxXG, and each Y grid is tried at
                // its own X position.
                double clampedY = Math.Clamp(mouseWorld.Y, minXG, maxXG);
                var s = TryGetSnapPoint(yG.Position, clampedY, "NEAR");
                if (s.HasSnap) return s;
            }
        }

        var cadState = vm.CadState;
        // CAD snapping runs only when a CAD state exists and has both snapping and visibility
        // switched on.
        if (cadState != null && cadState.IsSnapEnabled && cadState.IsVisible)
        {
            // The spatial index must exist and the store must hold primitives before the query is
            // run.
            if (_cadStore?.Index != null && _cadStore.Primitives.Count > 0)
            {
                // Dividing 10 pixels by the view's X scale gives the snap radius in world units.
                // Example: M11 = 50 gives 0.2.
                double snapRadiusWorld = 10.0 / Math.Abs(_viewMatrix.M11);
                var mouseDwg = ScreenToWorld(screenPt.X, screenPt.Y);
                double offX = vm.CadState.MoveOffsetX;
                double offY = vm.CadState.MoveOffsetY;
                // The cursor is moved into the CAD data's own frame by subtracting MoveOffset.
                // Candidates are moved back by adding the offset before distances are measured and
                // before the result is returned.
                var mouseDwgAdjusted = new Vec2(mouseDwg.X - offX, mouseDwg.Y - offY);

                // The drawing start point, when there is one, is shifted by the same offset and
                // becomes SnapCalculator's anchor.
                Vec2? anchor = _drawingFromPoint.HasValue
                    ? new Vec2(_drawingFromPoint.Value.X - offX, _drawingFromPoint.Value.Y - offY)
                    : (Vec2?)null;

                // The index is queried with three times the snap radius. Only primitives that pass
                // CadPrimVisibleForSnap are included.
                var localRes = _cadStore.Index.Query(mouseDwgAdjusted, snapRadiusWorld * 3, CadPrimVisibleForSnap);
                if (localRes.Count > 0)
                {
                    // CollectSnapPoints gets the shifted cursor, the snap radius and the anchor,
                    // and returns candidates that each carry a point, a kind and a priority.
                    var cands = SnapCalculator.CollectSnapPoints(localRes, mouseDwgAdjusted, snapRadiusWorld, anchor);
                    int bestPri = int.MaxValue;
                    double bestD = double.MaxValue;
                    Vec2 outPt = default;
                    string outType = "";
                    bool found = false;

                    foreach (var c in cands)
                    {
                        // In points-only mode, candidates whose kind CadTypeIsLine accepts are
                        // dropped.
                        if (pointsOnly && CadTypeIsLine(c.Kind)) continue;

                        var stScreen = WorldToScreen(c.Point.X + offX, c.Point.Y + offY);
                        double dist = (screenPt - stScreen).Length;
                        // Candidates more than 10 screen pixels from the cursor are ignored.
                        if (dist > 10.0) continue;

                        // A lower Priority wins first, and distance only breaks ties within one
                        // priority. Example: a priority-1 point at 8 px beats a priority-2 point
                        // at 2 px.
                        if (c.Priority < bestPri || (c.Priority == bestPri && dist < bestD))
                        {
                            bestPri = c.Priority;
                            bestD = dist;
                            outPt = new Vec2(c.Point.X + offX, c.Point.Y + offY);
                            outType = c.Kind;
                            found = true;
                        }
                    }

                    // The CAD result uses the candidate's kind as its type and leaves the element
                    // id empty.
                    if (found) return new SnapResult(true, new Point(outPt.X, outPt.Y), outType, "");
                }
            }
        }

        // ── PDF geometry snap ─────────────────────────────────────────────────
        if (_pdfSnapEnabled && _pdfWorldLines.Count > 0)
        {
            // This is the same 10 pixel world radius used for CAD.
            double maxPdfSnapWorld = 10.0 / Math.Abs(_viewMatrix.M11); // ~10 px in world mm
            // The wider radius is only a prefilter. TryGetSnapPoint still makes the final accept
            // decision for each candidate.
            double localSnapRadius = maxPdfSnapWorld * 3.0;

            // Because && binds tighter than ||, a line is kept when its start lies inside the
            // square box around the cursor, or its end does, or IsPointOnSegment places the cursor
            // within the radius of the segment.
            var localLines = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Where(_pdfWorldLines, l =>
                Math.Abs(l.StartX2 - mouseWorld.X) < localSnapRadius && Math.Abs(l.StartY2 - mouseWorld.Y) < localSnapRadius ||
                Math.Abs(l.EndX2 - mouseWorld.X) < localSnapRadius && Math.Abs(l.EndY2 - mouseWorld.Y) < localSnapRadius ||
                IsPointOnSegment(mouseWorld, new Point(l.StartX2, l.StartY2), new Point(l.EndX2, l.EndY2), localSnapRadius)
            ));

            // 1. Endpoints
            foreach (var l in localLines)
            {
                // Endpoints of the nearby lines are tested first, start before end.
                var s1 = TryGetSnapPoint(l.StartX2, l.StartY2, "PDF END");
                if (s1.HasSnap) return s1;
                var s2 = TryGetSnapPoint(l.EndX2, l.EndY2, "PDF END");
                if (s2.HasSnap) return s2;
            }

            // 2. Line-line intersections (precomputed up to 1000 lines, otherwise computed locally)
            var intersectionsToTest = _pdfWorldLines.Count <= 1000 ? _pdfIntersections : ComputeDynamicPdfIntersections(localLines);
            // With 1000 lines or fewer, the precomputed _pdfIntersections list for the whole PDF
            // is used. Above that, ComputeDynamicPdfIntersections works only on the local lines.
            foreach (var pt in intersectionsToTest)
            {
                var s = TryGetSnapPoint(pt.X, pt.Y, "PDF INT");
                if (s.HasSnap) return s;
            }

            // 3. Midpoints
            foreach (var l in localLines)
            {
                // Midpoints are tried only after every endpoint and intersection has been
                // rejected.
                var s = TryGetSnapPoint((l.StartX2 + l.EndX2) / 2, (l.StartY2 + l.EndY2) / 2, "PDF MID");
                if (s.HasSnap) return s;
            }

            // 4. Nearest point on nearby lines
            if (!pointsOnly)
            {
                // The nearest point on each nearby line is offered last, and only when pointsOnly
                // is off. Lines for which ProjectPointOntoSegment gives no value are passed over.
                foreach (var l in localLines)
                {
                    var proj = ProjectPointOntoSegment(mouseWorld, new Point(l.StartX2, l.StartY2), new Point(l.EndX2, l.EndY2));
                    if (proj.HasValue)
                    {
                        var s = TryGetSnapPoint(proj.Value.X, proj.Value.Y, "PDF NEAR");
                        if (s.HasSnap) return s;
                    }
                }
            }
        }
        // When no block accepted a candidate, the empty result is returned.
        return new SnapResult(false, default, "", "");
    }
}
