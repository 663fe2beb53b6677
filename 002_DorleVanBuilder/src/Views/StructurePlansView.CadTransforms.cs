/*
 * Rotates, translates and aligns plan elements in place. Each target is a type string plus an id,
 * looked up in the view model's collections. Columns, piles and openings are searched across all
 * levels and drawn grids in a single list; every other type is searched only in the active level's
 * collection. The rotate and translate code changes element coordinates directly and records no
 * undo. Align works out one move vector and hands it to ApplyMoveWithUndo, and ApplyCadDelta
 * applies one delta to every target that GetCadTargets returns.
 */
using System;
using System.Linq;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DorleVan.Builder.Elements.Columns;
using DorleVan.Builder.Elements.Beams;
using DorleVan.Builder.Elements.Foundations;
using DorleVan.Builder.Elements.Slabs;
using DorleVan.Builder.Models;
using DorleVan.Builder.ViewModels;

namespace DorleVan.Builder.Views;

public partial class StructurePlansView : UserControl
{
    /// <summary>
    /// Status text for the user, which starts empty; ApplyAlignTargetPick overwrites it when an
    /// align is refused or has nothing to do.
    /// </summary>
    private string _cadInstructionText = "";

    /// <summary>
    /// Rotates one target by deltaRad radians around center. An unknown type string changes
    /// nothing, and so does an id that is not found. A missing level collection makes the method
    /// return early.
    /// </summary>
    private void RotateTarget(CadTarget t, Point center, double deltaRad, StructurePlansViewModel vm)
    {
        // Sine and cosine are worked out once and reused for every point of the target.
        double cos = Math.Cos(deltaRad);
        double sin = Math.Sin(deltaRad);
        double deltaDeg = deltaRad * 180.0 / Math.PI;

        (double, double) RotateAroundCenter(double x, double y)
        {
            // Shifts the point so center is the origin, applies the 2D rotation matrix, then
            // shifts it back; with center (0,0), point (1,0) and delta π/2, cos=0 and sin=1 give
            // (0,1).
            double rx = x - center.X;
            double ry = y - center.Y;
            return (center.X + rx * cos - ry * sin, center.Y + rx * sin + ry * cos);
        }

        // With no active level the key is the empty string, so the per-level lookups below succeed
        // only if a collection has an entry under that key.
        string levelName = vm.ActiveLevel?.Name ?? "";

        switch (t.Type)
        {
            case "Column":
            {
                // Columns are searched across every level. The column's own angle also gets
                // deltaDeg, so its section turns with it; a rotation of π/4 adds 45 degrees.
                var col = vm.ColumnsByLevel.Values.SelectMany(l => l).FirstOrDefault(c => c.Identity.InternalId == t.Id);
                if (col != null)
                {
                    (col.Geometry.X, col.Geometry.Y) = RotateAroundCenter(col.Geometry.X, col.Geometry.Y);
                    col.Geometry.RotationAngleDegrees += deltaDeg;
                }
                break;
            }
            case "Beam":
            {
                // A beam's direction comes only from its two endpoints, so rotating both endpoints
                // is enough and no angle field changes.
                if (!vm.BeamsByLevel.TryGetValue(levelName, out var beams)) return;
                var beam = beams.FirstOrDefault(b => b.Identity.InternalId == t.Id);
                if (beam != null)
                {
                    (beam.Geometry.StartX, beam.Geometry.StartY) = RotateAroundCenter(beam.Geometry.StartX, beam.Geometry.StartY);
                    (beam.Geometry.EndX, beam.Geometry.EndY) = RotateAroundCenter(beam.Geometry.EndX, beam.Geometry.EndY);
                }
                break;
            }
            case "Wall":
            {
                if (!vm.WallsByLevel.TryGetValue(levelName, out var walls)) return;
                var wall = walls.FirstOrDefault(w => w.Id == t.Id);
                if (wall != null)
                {
                    (wall.StartX, wall.StartY) = RotateAroundCenter(wall.StartX, wall.StartY);
                    (wall.EndX, wall.EndY) = RotateAroundCenter(wall.EndX, wall.EndY);
                }
                break;
            }
            case "RetainingWall":
            {
                if (!vm.RetainingWallsByLevel.TryGetValue(levelName, out var walls)) return;
                var wall = walls.FirstOrDefault(w => w.Id == t.Id);
                if (wall != null)
                {
                    (wall.StartX, wall.StartY) = RotateAroundCenter(wall.StartX, wall.StartY);
                    (wall.EndX, wall.EndY) = RotateAroundCenter(wall.EndX, wall.EndY);
                }
                break;
            }
            case "DetailLine":
            {
                if (!vm.DetailLinesByLevel.TryGetValue(levelName, out var lines)) return;
                var line = lines.FirstOrDefault(dl => dl.Id == t.Id);
                if (line != null)
                {
                    (line.StartX, line.StartY) = RotateAroundCenter(line.StartX, line.StartY);
                    (line.EndX, line.EndY) = RotateAroundCenter(line.EndX, line.EndY);
                }
                break;
            }
            case "DrawnGrid":
            {
                var grid = vm.DrawnGrids.FirstOrDefault(g => g.Id == t.Id);
                if (grid != null)
                {
                    (grid.X1, grid.Y1) = RotateAroundCenter(grid.X1, grid.Y1);
                    (grid.X2, grid.Y2) = RotateAroundCenter(grid.X2, grid.Y2);
                }
                break;
            }
            case "Slab":
            {
                if (!vm.SlabsByLevel.TryGetValue(levelName, out var slabs)) return;
                var slab = slabs.FirstOrDefault(s => s.Identity.InternalId == t.Id);
                // The slab outline is replaced with a new list of rotated points, and each point
                // keeps its Z.
                if (slab != null)
                    slab.Geometry.Points = slab.Geometry.Points.Select(p => { var (rx, ry) = RotateAroundCenter(p.X, p.Y); return new BuilderPoint(rx, ry, p.Z); }).ToList();
                break;
            }
            case "Opening":
            {
                // Openings are found across all levels through GetAllOpeningsDistinct, not only on
                // the active level.
                var opening = GetAllOpeningsDistinct(vm.OpeningsByLevel).FirstOrDefault(o => o.Id == t.Id);
                if (opening != null)
                    opening.Points = opening.Points.Select(p => { var (rx, ry) = RotateAroundCenter(p.X, p.Y); return new BuilderPoint(rx, ry, p.Z); }).ToList();
                break;
            }
            case "Foundation":
            {
                if (!vm.FoundationsByLevel.TryGetValue(levelName, out var foundations)) return;
                var found = foundations.FirstOrDefault(f => f.Id == t.Id);
                if (found != null)
                {
                    (found.X1, found.Y1) = RotateAroundCenter(found.X1, found.Y1);
                    (found.X2, found.Y2) = RotateAroundCenter(found.X2, found.Y2);
                    // The X1/Y1–X2/Y2 pair is always rotated. The polygon list is rebuilt only
                    // when it has points, so an empty outline stays empty.
                    if (found.PolygonPoints.Count > 0)
                        found.PolygonPoints = found.PolygonPoints.Select(p => { var (rx, ry) = RotateAroundCenter(p.X, p.Y); return new BuilderPoint(rx, ry, p.Z); }).ToList();
                }
                break;
            }
            case "Pile":
            {
                // Only the pile's position turns; no orientation value on the pile is changed.
                var pile = GetAllPilesDistinct(vm.PilesByLevel).FirstOrDefault(p => p.Identity.InternalId == t.Id);
                if (pile != null)
                    (pile.Geometry.X, pile.Geometry.Y) = RotateAroundCenter(pile.Geometry.X, pile.Geometry.Y);
                break;
            }
        }
    }

    /// <summary>
    /// Finds the snap line nearest the click, checks that it is parallel to srcEdge, and moves the
    /// selection so the source edge's midpoint lands on that line's extension.
    /// </summary>
    private void ApplyAlignTargetPick((double Ax, double Ay, double Bx, double By) srcEdge, Point targetClickPt, StructurePlansViewModel vm)
    {
        string levelName = vm.ActiveLevel?.Name ?? "";
        // With no active level, double.MinValue is the elevation passed to CollectSnapLines.
        double targetElevation = vm.ActiveLevel?.Elevation ?? double.MinValue;
        // The tolerance is also the starting best distance, so lines farther than 1.0 from the
        // click are never chosen.
        double searchTol = 1.0;

        var snapLines = CollectSnapLines(vm, targetElevation, levelName);

        double bestDist = searchTol;
        (double ax, double ay, double bx, double by)? bestLine = null;

        foreach (var line in snapLines)
        {
            double lx = line.EndX2 - line.StartX2;
            double ly = line.EndY2 - line.StartY2;
            double lenSq = lx * lx + ly * ly;
            // Zero-length lines are skipped so the projection below never divides by zero.
            if (lenSq < 1e-12) continue;
            // The projection parameter is clamped to [0,1], which measures distance to the segment
            // and not the infinite line. For segment (0,0)–(10,0) and click (12,0.5), the raw 1.2
            // becomes 1, the nearest point is (10,0), and the distance ≈2.06 is outside tolerance.
            double t = Math.Max(0, Math.Min(1, ((targetClickPt.X - line.StartX2) * lx + (targetClickPt.Y - line.StartY2) * ly) / lenSq));
            double fx = line.StartX2 + t * lx - targetClickPt.X;
            double fy = line.StartY2 + t * ly - targetClickPt.Y;
            double dist = Math.Sqrt(fx * fx + fy * fy);
            // The comparison is strict, so on equal distances the earlier line in snapLines wins.
            if (dist < bestDist) { bestDist = dist; bestLine = (line.StartX2, line.StartY2, line.EndX2, line.EndY2); }
        }

        if (bestLine == null)
        {
            _cadInstructionText = "Align: no target reference found near click point.";
            return;
        }

        var (ax, ay, bx, by) = bestLine.Value;
        double sdx = srcEdge.Bx - srcEdge.Ax, sdy = srcEdge.By - srcEdge.Ay;
        double srcLen = Math.Sqrt(sdx * sdx + sdy * sdy);
        double tdx = bx - ax, tdy = by - ay;
        double tgtLen = Math.Sqrt(tdx * tdx + tdy * tdy);
        // A degenerate source or target edge ends the method with no status message.
        if (srcLen < 1e-10 || tgtLen < 1e-10) return;

        // The dot product of the unit direction vectors is the cosine of the angle between them.
        double dot = (sdx / srcLen) * (tdx / tgtLen) + (sdy / srcLen) * (tdy / tgtLen);
        // Testing |dot| accepts edges in either direction, within roughly 11.5 degrees of
        // parallel.
        if (Math.Abs(dot) < 0.98) { _cadInstructionText = "Align requires parallel lines."; return; }

        double srcMx = (srcEdge.Ax + srcEdge.Bx) / 2.0, srcMy = (srcEdge.Ay + srcEdge.By) / 2.0;
        // This projects onto the unclamped target line, so the source may end up beyond the
        // segment's ends. With target (0,0)–(10,0) and midpoint (3,2), t2=0.3, the projection is
        // (3,0) and the move is (0,−2).
        double t2 = ((srcMx - ax) * tdx + (srcMy - ay) * tdy) / (tgtLen * tgtLen);
        double projX = ax + t2 * tdx, projY = ay + t2 * tdy;
        double mvX = projX - srcMx, mvY = projY - srcMy;
        // A move shorter than 1e-6 counts as already aligned, so no undo entry is created.
        if (Math.Sqrt(mvX * mvX + mvY * mvY) < 1e-6) { _cadInstructionText = "Align: lines already aligned."; return; }

        // ApplyMoveWithUndo gets a base point and a destination whose difference is exactly the
        // move vector, under the label "Align".
        var srcRef = new Point(srcMx, srcMy);
        var dstPt = new Point(srcMx + mvX, srcMy + mvY);
        ApplyMoveWithUndo(srcRef, dstPt, vm, "Align");
    }

    /// <summary>
    /// Shifts one target by (dx, dy) in every stored X/Y coordinate, with the same lookup rules as
    /// RotateTarget. Z values and column angles stay as they are.
    /// </summary>
    private void TranslateTarget(CadTarget t, double dx, double dy, StructurePlansViewModel vm)
    {
        string levelName = vm.ActiveLevel?.Name ?? "";

        switch (t.Type)
        {
            case "Column":
            {
                // Like rotation, this searches columns across all levels and not only the active
                // one.
                var col = vm.ColumnsByLevel.Values.SelectMany(l => l).FirstOrDefault(c => c.Identity.InternalId == t.Id);
                if (col != null) { col.Geometry.X += dx; col.Geometry.Y += dy; }
                break;
            }
            case "Beam":
            {
                if (!vm.BeamsByLevel.TryGetValue(levelName, out var beams)) return;
                var beam = beams.FirstOrDefault(b => b.Identity.InternalId == t.Id);
                if (beam != null)
                {
                    beam.Geometry.StartX += dx; beam.Geometry.StartY += dy;
                    beam.Geometry.EndX += dx; beam.Geometry.EndY += dy;
                }
                break;
            }
            case "Wall":
            {
                if (!vm.WallsByLevel.TryGetValue(levelName, out var walls)) return;
                var wall = walls.FirstOrDefault(w => w.Id == t.Id);
                if (wall != null)
                {
                    wall.StartX += dx; wall.StartY += dy;
                    wall.EndX += dx; wall.EndY += dy;
                }
                break;
            }
            case "Slab":
            {
                if (!vm.SlabsByLevel.TryGetValue(levelName, out var slabs)) return;
                var slab = slabs.FirstOrDefault(s => s.Identity.InternalId == t.Id);
                // Point lists are rebuilt as new BuilderPoint instances instead of being edited in
                // place.
                if (slab != null)
                    slab.Geometry.Points = slab.Geometry.Points.Select(p => new BuilderPoint(p.X + dx, p.Y + dy, p.Z)).ToList();
                break;
            }
            case "Opening":
            {
                var opening = GetAllOpeningsDistinct(vm.OpeningsByLevel).FirstOrDefault(o => o.Id == t.Id);
                if (opening != null)
                    opening.Points = opening.Points.Select(p => new BuilderPoint(p.X + dx, p.Y + dy, p.Z)).ToList();
                break;
            }
            case "Foundation":
            {
                if (!vm.FoundationsByLevel.TryGetValue(levelName, out var foundations)) return;
                var found = foundations.FirstOrDefault(f => f.Id == t.Id);
                if (found != null)
                {
                    found.X1 += dx; found.Y1 += dy;
                    found.X2 += dx; found.Y2 += dy;
                    // As with rotation, only a non-empty polygon is rebuilt; the X1/Y1–X2/Y2 pair
                    // always moves.
                    if (found.PolygonPoints.Count > 0)
                        found.PolygonPoints = found.PolygonPoints.Select(p => new BuilderPoint(p.X + dx, p.Y + dy, p.Z)).ToList();
                }
                break;
            }
            case "RetainingWall":
            {
                if (!vm.RetainingWallsByLevel.TryGetValue(levelName, out var rws)) return;
                var rw = rws.FirstOrDefault(w => w.Id == t.Id);
                if (rw != null) { rw.StartX += dx; rw.StartY += dy; rw.EndX += dx; rw.EndY += dy; }
                break;
            }
            case "Pile":
            {
                var pile = GetAllPilesDistinct(vm.PilesByLevel).FirstOrDefault(p => p.Identity.InternalId == t.Id);
                if (pile != null) { pile.Geometry.X += dx; pile.Geometry.Y += dy; }
                break;
            }
            case "DrawnGrid":
            {
                var grid = vm.DrawnGrids.FirstOrDefault(g => g.Id == t.Id);
                if (grid != null) { grid.X1 += dx; grid.Y1 += dy; grid.X2 += dx; grid.Y2 += dy; }
                break;
            }
            case "DetailLine":
            {
                if (!vm.DetailLinesByLevel.TryGetValue(levelName, out var lines)) return;
                var line = lines.FirstOrDefault(dl => dl.Id == t.Id);
                if (line != null) { line.StartX += dx; line.StartY += dy; line.EndX += dx; line.EndY += dy; }
                break;
            }
        }
    }

    /// <summary>
    /// Moves every current CAD target by targetPt minus basePt; base (2,3) and target (5,1) give a
    /// shift of (3,−2). No undo is recorded here.
    /// </summary>
    private void ApplyCadDelta(Point basePt, Point targetPt, StructurePlansViewModel vm)
    {
        double dx = targetPt.X - basePt.X;
        double dy = targetPt.Y - basePt.Y;
        foreach (var t in GetCadTargets(vm))
            TranslateTarget(t, dx, dy, vm);
    }
}
