/*
 * Builds a fresh list of plan line segments from the view model for one level: grid lines, drawn
 * grids, detail lines, beam, wall and retaining-wall centrelines or outlines, slab and opening
 * polygon edges, foundation outlines, and centre crosses for piles and circular columns. Each
 * element family is read from the view model's per-level collections and gated by its Show flag
 * where one is checked, and the segments are appended in that order. Two static helpers work on
 * segments without touching view state: one intersects two SnapLines within both their extents,
 * and the other drops a point perpendicularly onto a segment.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using DorleVan.Builder.Geometry.Helpers;
using DorleVan.Builder.Models;
using DorleVan.Builder.ViewModels;

namespace DorleVan.Builder.Views
{
    public partial class StructurePlansView : UserControl
    {
        /// <summary>
        /// activeElev filters elements that span several levels by elevation, and activeLvl is the
        /// dictionary key for collections stored per level; most wall and column checks read the
        /// view model's active level instead.
        /// </summary>
        private List<SnapLine> CollectSnapLines(StructurePlansViewModel vm, double activeElev, string activeLvl)
        {
            var lines = new List<SnapLine>();

            // Each grid family is stretched 2 units beyond the outermost grid of the other family,
            // so the grid lines cross every perpendicular grid; with no grids the span is -2 to 2.
            double yMin = (vm.YGrids.Count > 0 ? vm.YGrids.Min(g => g.Position) : 0) - 2;
            double yMax = (vm.YGrids.Count > 0 ? vm.YGrids.Max(g => g.Position) : 0) + 2;
            double xMin = (vm.XGrids.Count > 0 ? vm.XGrids.Min(g => g.Position) : 0) - 2;
            double xMax = (vm.XGrids.Count > 0 ? vm.XGrids.Max(g => g.Position) : 0) + 2;

            // Each X grid passes yMin, its position, yMax, its position as the four arguments, and
            // each Y grid its position paired with xMin and xMax.
            foreach (var g in vm.XGrids)
                lines.Add(new SnapLine(yMin, g.Position, yMax, g.Position));
            foreach (var g in vm.YGrids)
                lines.Add(new SnapLine(g.Position, xMin, g.Position, xMax));

            if (vm.ShowDrawnGrids)
            {
                foreach (var g in vm.DrawnGrids)
                {
                    double dx = g.X2 - g.X1, dy = g.Y2 - g.Y1;
                    // A squared length below 1e-20 means a length under 1e-10, so zero-length
                    // segments are skipped.
                    if (dx * dx + dy * dy < 1e-20) continue;
                    lines.Add(new SnapLine(g.X1, g.Y1, g.X2, g.Y2));
                }
            }

            // Detail lines and piles are added for the active level without any Show flag.
            if (vm.DetailLinesByLevel.TryGetValue(activeLvl, out var detailLines))
            {
                foreach (var dl in detailLines)
                {
                    double dx = dl.EndX - dl.StartX, dy = dl.EndY - dl.StartY;
                    if (dx * dx + dy * dy < 1e-20) continue;
                    lines.Add(new SnapLine(dl.StartX, dl.StartY, dl.EndX, dl.EndY));
                }
            }

            if (vm.ShowBeams && vm.BeamsByLevel.TryGetValue(activeLvl, out var lvlBeams))
            {
                foreach (var b in lvlBeams)
                    lines.Add(new SnapLine(b.Geometry.StartX, b.Geometry.StartY, b.Geometry.EndX, b.Geometry.EndY));
            }

            if (vm.ShowBeams && vm.BeamsByLevel.TryGetValue(activeLvl, out var beamsByLevel))
            {
                foreach (var b in beamsByLevel)
                {
                    // Only the 4-corner case is expected: an empty result skips the beam, and
                    // otherwise the edge loop reads exactly four corners.
                    var bc = SegmentGeometry.BuildRectangleCorners(b.Geometry.StartX, b.Geometry.StartY, b.Geometry.EndX, b.Geometry.EndY, b.Geometry.WidthMm);
                    if (bc.Length == 0) continue;
                    for (int ci = 0; ci < 4; ci++)
                    {
                        // The modulo joins corner 3 back to corner 0, closing the outline.
                        int cj = (ci + 1) % 4;
                        lines.Add(new SnapLine(bc[ci].X, bc[ci].Y, bc[cj].X, bc[cj].Y));
                    }
                }
            }

            if (vm.ShowWalls)
            {
                foreach (var kvp in vm.WallsByLevel)
                    foreach (var w in kvp.Value)
                    {
                        // A wall is stored under its base level name and spans up to TopLevelName;
                        // it is kept when the elevation lies inclusively between the two, and
                        // dropped if either level name is unknown.
                        var bL = vm.Levels.FirstOrDefault(l => l.Name == kvp.Key);
                        var tL = vm.Levels.FirstOrDefault(l => l.Name == w.TopLevelName);
                        if (bL == null || tL == null || activeElev < bL.Elevation || activeElev > tL.Elevation) continue;
                        lines.Add(new SnapLine(w.StartX, w.StartY, w.EndX, w.EndY));
                    }
            }

            if (vm.ShowWalls)
            {
                // With no active level, double.MinValue is below any finite base elevation, so
                // every wall is skipped here.
                double actV = vm.ActiveLevel?.Elevation ?? double.MinValue;
                foreach (var kvp in vm.WallsByLevel)
                    foreach (var w in kvp.Value)
                    {
                        var bL = vm.Levels.FirstOrDefault(l => l.Name == kvp.Key);
                        var tL = vm.Levels.FirstOrDefault(l => l.Name == w.TopLevelName);
                        if (bL == null || tL == null || actV < bL.Elevation || actV > tL.Elevation) continue;
                        var wc = WallMath.ComputeCorners(w.StartX, w.StartY, w.EndX, w.EndY, w.ThicknessMm);
                        if (wc.Length == 0) continue;
                        for (int ci = 0; ci < 4; ci++)
                        {
                            int cj = (ci + 1) % 4;
                            lines.Add(new SnapLine(wc[ci].X, wc[ci].Y, wc[cj].X, wc[cj].Y));
                        }
                    }
            }

            // Slab and opening edges close the polygon through the modulo; an empty point list
            // adds nothing, and a single point yields one zero-length segment.
            if (vm.ShowSlabs && vm.SlabsByLevel.TryGetValue(activeLvl, out var sls))
                foreach (var s in sls)
                    for (int k = 0; k < s.Geometry.Points.Count; k++)
                    {
                        int k2 = (k + 1) % s.Geometry.Points.Count;
                        lines.Add(new SnapLine(s.Geometry.Points[k].X, s.Geometry.Points[k].Y,
                                               s.Geometry.Points[k2].X, s.Geometry.Points[k2].Y));
                    }

            // Openings are limited to the active level name unless DebugShowAllLevelOpenings is
            // set; with no active level the comparison is against null.
            if (vm.ShowOpenings)
                foreach (var op in GetAllOpeningsDistinct(vm.OpeningsByLevel).Where(o => vm.DebugShowAllLevelOpenings || o.LevelName == vm.ActiveLevel?.Name).ToList())
                    for (int k = 0; k < op.Points.Count; k++)
                    {
                        int k2 = (k + 1) % op.Points.Count;
                        lines.Add(new SnapLine(op.Points[k].X, op.Points[k].Y, op.Points[k2].X, op.Points[k2].Y));
                    }

            if (vm.ShowRetainingWalls)
            {
                foreach (var kvp in vm.RetainingWallsByLevel)
                    foreach (var rw in kvp.Value)
                    {
                        var bL = vm.Levels.FirstOrDefault(l => l.Name == kvp.Key);
                        var tL = vm.Levels.FirstOrDefault(l => l.Name == rw.TopLevelName);
                        if (bL == null || tL == null || activeElev < bL.Elevation || activeElev > tL.Elevation) continue;
                        // The edge loop runs over rc.Length, so an empty corner array adds no
                        // lines here.
                        var rc = DorleVan.Builder.Geometry.Helpers.WallMath.ComputeCorners(rw.StartX, rw.StartY, rw.EndX, rw.EndY, rw.ThicknessMm);
                        for (int ci = 0; ci < rc.Length; ci++)
                            lines.Add(new SnapLine(rc[ci].X, rc[ci].Y, rc[(ci + 1) % rc.Length].X, rc[(ci + 1) % rc.Length].Y));
                    }
            }

            if (vm.ShowFoundations && vm.FoundationsByLevel.TryGetValue(activeLvl, out var fnds))
            {
                foreach (var fnd in fnds)
                {
                    // A raft with at least three polygon points uses a copy of that polygon; strip
                    // footings use an outline built from the two endpoints and ThicknessMm; every
                    // other type passes the two stored points to the rectangle helper.
                    var corners = fnd.FoundationType == FoundationType.Raft && fnd.PolygonPoints.Count >= 3
                        ? [.. fnd.PolygonPoints]
                        : fnd.FoundationType == FoundationType.StripFooting
                            ? DorleVan.Builder.Geometry.Helpers.ShapeGeometry.CreateLineOutline(fnd.X1, fnd.Y1, fnd.X2, fnd.Y2, fnd.ThicknessMm)
                            : DorleVan.Builder.Geometry.Helpers.ShapeGeometry.CreateRectangleCorners(fnd.X1, fnd.Y1, fnd.X2, fnd.Y2);
                    for (int k = 0; k < corners.Length; k++)
                    {
                        int k2 = (k + 1) % corners.Length;
                        lines.Add(new SnapLine(corners[k].X, corners[k].Y, corners[k2].X, corners[k2].Y));
                    }
                    // Strip footings also add their centreline between the two endpoints.
                    if (fnd.FoundationType == FoundationType.StripFooting)
                        lines.Add(new SnapLine(fnd.X1, fnd.Y1, fnd.X2, fnd.Y2));
                }
            }

            if (vm.PilesByLevel.TryGetValue(activeLvl, out var lvlPiles))
            {
                foreach (var pile in lvlPiles)
                {
                    // Piles with zero or negative diameter are skipped, and each remaining pile
                    // adds a horizontal and a vertical segment of length 2 * pR crossing at its
                    // centre.
                    if (pile.Geometry.DiameterMm <= 0d) continue;
                    double pR = DorleVan.Builder.Geometry.Helpers.CircleGeometry.ToHalfExtent(pile.Geometry.DiameterMm);
                    lines.Add(new SnapLine(pile.Geometry.X - pR, pile.Geometry.Y, pile.Geometry.X + pR, pile.Geometry.Y));
                    lines.Add(new SnapLine(pile.Geometry.X, pile.Geometry.Y - pR, pile.Geometry.X, pile.Geometry.Y + pR));
                }
            }

            if (vm.ShowColumns)
                foreach (var kvp in vm.ColumnsByLevel)
                    foreach (var col in kvp.Value)
                    {
                        if (!IsColumnOnLevel(col, vm)) continue;
                        // Non-circular columns get a rotated rectangle outline; circular columns
                        // add nothing in this loop.
                        if (col.Geometry.Shape != ColumnShape.Circular)
                        {
                            double ca = col.Geometry.RotationAngleDegrees * Math.PI / 180.0;
                            // Dividing millimetres by 2000 gives half the size over 1000: a 400 mm
                            // width gives hw = 0.2.
                            double hw = (col.Geometry.Shape == ColumnShape.Square ? col.Geometry.WidthMm : col.Geometry.WidthMm) / 2000.0;
                            double hd = (col.Geometry.Shape == ColumnShape.Square ? col.Geometry.WidthMm : col.Geometry.DepthMm) / 2000.0;
                            double ux = Math.Cos(ca), uy = Math.Sin(ca);
                            // Corners are the centre offset by ±hw along (ux, uy) and ±hd along
                            // the perpendicular (-uy, ux); at 0° with hw 0.2 and hd 0.1 they are
                            // (X+0.2, Y+0.1), (X-0.2, Y+0.1), (X-0.2, Y-0.1), (X+0.2, Y-0.1).
                            var cv = new[]
                            {
                                (col.Geometry.X+hw*ux-hd*uy, col.Geometry.Y+hw*uy+hd*ux),
                                (col.Geometry.X-hw*ux-hd*uy, col.Geometry.Y-hw*uy+hd*ux),
                                (col.Geometry.X-hw*ux+hd*uy, col.Geometry.Y-hw*uy-hd*ux),
                                (col.Geometry.X+hw*ux+hd*uy, col.Geometry.Y+hw*uy-hd*ux),
                            };
                            for (int k = 0; k < 4; k++) lines.Add(new SnapLine(cv[k].Item1, cv[k].Item2, cv[(k+1)%4].Item1, cv[(k+1)%4].Item2));
                        }
                    }

            if (vm.ShowColumns)
                foreach (var kvp in vm.ColumnsByLevel)
                    foreach (var col in kvp.Value)
                    {
                        if (!IsColumnOnLevel(col, vm)) continue;
                        // Circular columns add two diameter lines, horizontal and vertical; a 600
                        // mm diameter gives r = 0.3.
                        if (col.Geometry.Shape == ColumnShape.Circular)
                        {
                            double r = col.Geometry.DiameterMm / 2000.0;
                            lines.Add(new SnapLine(col.Geometry.X-r, col.Geometry.Y, col.Geometry.X+r, col.Geometry.Y));
                            lines.Add(new SnapLine(col.Geometry.X, col.Geometry.Y-r, col.Geometry.X, col.Geometry.Y+r));
                        }
                        else
                        {
                            double ca = col.Geometry.RotationAngleDegrees * Math.PI / 180.0;
                            double hw = (col.Geometry.Shape == ColumnShape.Square ? col.Geometry.WidthMm : col.Geometry.WidthMm) / 2000.0;
                            double hd = (col.Geometry.Shape == ColumnShape.Square ? col.Geometry.WidthMm : col.Geometry.DepthMm) / 2000.0;
                            double ux = Math.Cos(ca), uy = Math.Sin(ca);
                            // For rotated shapes, the two centre axes are the width axis along
                            // (ux, uy) and the depth axis along the perpendicular.
                            lines.Add(new SnapLine(col.Geometry.X-hw*ux, col.Geometry.Y-hw*uy, col.Geometry.X+hw*ux, col.Geometry.Y+hw*uy));
                            lines.Add(new SnapLine(col.Geometry.X+hd*uy, col.Geometry.Y-hd*ux, col.Geometry.X-hd*uy, col.Geometry.Y+hd*ux));
                        }
                    }

            return lines;
        }

        /// <summary>
        /// Solves a.Start + t·d1 = b.Start + u·d2 using 2D cross products; a point is returned only
        /// when both t and u lie in [0, 1], so both segments reach it.
        /// </summary>
        private static bool TryLineIntersect(SnapLine a, SnapLine b, out System.Windows.Point pt)
        {
            pt = default;
            double d1x = a.EndX2 - a.StartX2, d1y = a.EndY2 - a.StartY2;
            double d2x = b.EndX2 - b.StartX2, d2y = b.EndY2 - b.StartY2;
            double denom = d1x * d2y - d1y * d2x;
            // Parallel or collinear segments give a denominator near zero and report no
            // intersection, even when they overlap.
            if (Math.Abs(denom) < 1e-12) return false;
            // Example: a from (0,0) to (2,0), b from (1,-1) to (1,1) gives denom = 4, t = 0.5, u =
            // 0.5, so pt = (1,0).
            double t = ((b.StartX2 - a.StartX2) * d2y - (b.StartY2 - a.StartY2) * d2x) / denom;
            double u = ((b.StartX2 - a.StartX2) * d1y - (b.StartY2 - a.StartY2) * d1x) / denom;
            if (t < 0 || t > 1 || u < 0 || u > 1) return false;
            pt = new System.Windows.Point(a.StartX2 + t * d1x, a.StartY2 + t * d1y);
            return true;
        }

        /// <summary>
        /// Returns the foot of the perpendicular from p to segment ab, or null when the segment is
        /// degenerate or the foot falls outside it.
        /// </summary>
        private static System.Windows.Point? ProjectPointOntoSegment(System.Windows.Point p, System.Windows.Point a, System.Windows.Point b)
        {
            double dx = b.X - a.X, dy = b.Y - a.Y;
            double len2 = dx * dx + dy * dy;
            if (len2 < 1e-12) return null;
            // t is the dot product of (p − a) with the direction, divided by the squared length: a
            // = (0,0), b = (4,0), p = (1,3) gives t = 0.25 and (1,0); p = (5,1) gives t = 1.25 and
            // null.
            double t = ((p.X - a.X) * dx + (p.Y - a.Y) * dy) / len2;
            return (t >= 0.0 && t <= 1.0) ? (System.Windows.Point?)new System.Windows.Point(a.X + t * dx, a.Y + t * dy) : null;
        }
    }
}
