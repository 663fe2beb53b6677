/*
 * Works out what the mouse is over in the plan view. The world-space hit tests return the id of
 * the first column, beam or wall under a point, or an empty string when none matches. The
 * screen-space grip tests work on the selected beam, wall or detail line and return 0 for its
 * start handle, 1 for its end handle and -1 otherwise. Columns and walls are searched across every
 * level and then checked against the active level, while beams and detail lines come from the
 * active level's list only. Grip tests read the selection fields, and EffectiveWorldPoint reads
 * the last snap result and hover point kept by the view.
 */
using System;
using System.Linq;
using DorleVan.Builder.Elements.Beams;
using DorleVan.Builder.Elements.Columns;
using DorleVan.Builder.Geometry.Helpers;
using DorleVan.Builder.Models;
using DorleVan.Builder.ViewModels;

namespace DorleVan.Builder.Views;

/// <summary>
/// StructurePlansView — mouse interaction:
///   Hit-testing (columns, beams, walls),
///   Grip hit-testing (beam, wall, detail line),
///   Snap point resolution.
/// </summary>
public partial class StructurePlansView
{
    // ── Hit-testing ───────────────────────────────────────────────
    private string HitTestColumn(System.Windows.Point worldPt, StructurePlansViewModel vm)
    {
        // The first column that contains the point wins, in dictionary enumeration order, so where
        // columns overlap the one listed first is returned.
        foreach (var kv in vm.ColumnsByLevel)
        {
            foreach (var col in kv.Value)
            {
                var bl = vm.Levels.FirstOrDefault(l => l.Name == col.Identity.LevelId);
                var tl = vm.Levels.FirstOrDefault(l => l.Name == col.LevelSpan.TopLevelId);
                // A column whose base or top level name is missing from vm.Levels is skipped.
                if (bl == null || tl == null) continue;
                if (!IsColumnOnLevel(col, vm)) continue;

                double halfW, halfH;
                // A circular column uses half its diameter as the radius for both halves, and a
                // square column uses WidthMm on both axes.
                if (col.Geometry.Shape == ColumnShape.Circular)
                    halfW = halfH = WallShapeFactory.HalfMmToMeters(col.Geometry.DiameterMm);
                else
                    (halfW, halfH) = WallShapeFactory.HalfMmPairToMeters(
                        col.Geometry.Shape == ColumnShape.Square ? col.Geometry.WidthMm : col.Geometry.WidthMm,
                        col.Geometry.Shape == ColumnShape.Square ? col.Geometry.WidthMm : col.Geometry.DepthMm);

                if (col.Geometry.Shape == ColumnShape.Circular)
                {
                    var dist = Math.Sqrt(
                        (worldPt.X - col.Geometry.X) * (worldPt.X - col.Geometry.X) +
                        (worldPt.Y - col.Geometry.Y) * (worldPt.Y - col.Geometry.Y));
                    if (dist <= halfW) return col.Identity.InternalId;
                }
                else
                {
                    // Rotates the offset from the column centre by minus the column angle into the
                    // column's own axes, so a plain box test works. For example, at 90° the offset
                    // dx=0, dy=1 gives rx=1, ry=0.
                    var rad = col.Geometry.RotationAngleDegrees * Math.PI / 180.0;
                    var dx = worldPt.X - col.Geometry.X;
                    var dy = worldPt.Y - col.Geometry.Y;
                    var rx = dx * Math.Cos(rad) + dy * Math.Sin(rad);
                    var ry = -dx * Math.Sin(rad) + dy * Math.Cos(rad);
                    if (Math.Abs(rx) <= halfW && Math.Abs(ry) <= halfH)
                        return col.Identity.InternalId;
                }
            }
        }
        return string.Empty;
    }

    /// <summary>
    /// Returns the straight-line distance from p to the nearest point on the segment between
    /// (x1,y1) and (x2,y2).
    /// </summary>
    private static double DistanceToSegment(
        System.Windows.Point p, double x1, double y1, double x2, double y2)
    {
        var dx = x2 - x1;
        var dy = y2 - y1;
        var segLenSq = dx * dx + dy * dy;

        // A segment whose squared length is under 1e-10 is treated as a single point, which avoids
        // dividing by almost zero below.
        if (segLenSq < 1e-10)
            return Math.Sqrt((p.X - x1) * (p.X - x1) + (p.Y - y1) * (p.Y - y1));

        // t is the projection of p onto the segment's line, where 0 is the start and 1 is the end.
        var t = ((p.X - x1) * dx + (p.Y - y1) * dy) / segLenSq;
        // Clamping t makes points past either end measure to that endpoint. For segment
        // (0,0)-(2,0) and p=(3,1), t=1.5 is clamped to 1, the nearest point is (2,0) and the
        // distance is √2.
        t = Math.Max(0, Math.Min(1, t));

        var projX = x1 + t * dx;
        var projY = y1 + t * dy;

        return Math.Sqrt((p.X - projX) * (p.X - projX) + (p.Y - projY) * (p.Y - projY));
    }

    private static bool IsPointOnSegment(System.Windows.Point p, System.Windows.Point a, System.Windows.Point b, double tolerance)
        => DistanceToSegment(p, a.X, a.Y, b.X, b.Y) <= tolerance;

    private string HitTestBeam(System.Windows.Point worldPt, StructurePlansViewModel vm)
    {
        // With no active level, the empty name is looked up instead, and if it is not a key no
        // beam is hit.
        var levelName = vm.ActiveLevel?.Name ?? string.Empty;
        if (!vm.BeamsByLevel.TryGetValue(levelName, out var beams)) return string.Empty;

        foreach (var beam in beams)
        {
            var halfW = SegmentGeometry.HalfWidthFromMm(beam.Geometry.WidthMm);
            const double tolerance = 0.1;
            var dist = DistanceToSegment(worldPt,
                beam.Geometry.StartX, beam.Geometry.StartY,
                beam.Geometry.EndX, beam.Geometry.EndY);
            // A hit is a band of half the beam width plus 0.1 world units on either side of the
            // centreline.
            if (dist <= halfW + tolerance)
                return beam.Identity.InternalId;
        }
        return string.Empty;
    }

    private string HitTestWall(System.Windows.Point worldPt, StructurePlansViewModel vm)
    {
        var currentLevel = vm.ActiveLevel;
        // With no active level, double.MinValue lies below any finite base elevation, so the level
        // filter below rejects the walls.
        var currentLevelElevation = currentLevel?.Elevation ?? double.MinValue;

        foreach (var kv in vm.WallsByLevel)
        {
            foreach (var wall in kv.Value)
            {
                var baseLevel = vm.Levels.FirstOrDefault(l => l.Name == wall.BaseLevelName);
                var topLevel = vm.Levels.FirstOrDefault(l => l.Name == wall.TopLevelName);

                if (baseLevel == null || topLevel == null) continue;

                // Wall is visible on this level if: baseElevation <= currentLevel <= topElevation
                if (currentLevelElevation < baseLevel.Elevation || currentLevelElevation > topLevel.Elevation)
                    continue;

                var halfW = WallMath.HalfMmToMeters(wall.ThicknessMm);
                const double tolerance = 0.1;
                var dist = DistanceToSegment(worldPt,
                    wall.StartX, wall.StartY,
                    wall.EndX, wall.EndY);
                if (dist <= halfW + tolerance)
                    return wall.Id;
            }
        }
        return string.Empty;
    }

    /// <summary>
    /// Grips count within 8 screen units. The start grip is checked first, so it wins when both
    /// ends are that close.
    /// </summary>
    private int HitTestBeamGrip(System.Windows.Point screenPt)
    {
        if (string.IsNullOrEmpty(_selectedBeamId)) return -1;
        if (DataContext is not StructurePlansViewModel vm) return -1;
        // The selected beam is looked up across all levels, unlike HitTestBeam, which reads only
        // the active level.
        var beam = vm.BeamsByLevel.SelectMany(kv => kv.Value)
            .FirstOrDefault(b => b.Identity.InternalId == _selectedBeamId);
        if (beam == null) return -1;
        var startGrip = WorldToScreen(beam.Geometry.StartX, beam.Geometry.StartY);
        var endGrip = WorldToScreen(beam.Geometry.EndX, beam.Geometry.EndY);
        if ((screenPt - startGrip).Length <= 8) return 0;
        if ((screenPt - endGrip).Length <= 8) return 1;
        return -1;
    }

    private int HitTestWallGrip(System.Windows.Point screenPt)
    {
        if (string.IsNullOrEmpty(_selectedWallId)) return -1;
        if (DataContext is not StructurePlansViewModel vm) return -1;
        var wall = vm.WallsByLevel.SelectMany(kv => kv.Value)
            .FirstOrDefault(w => w.Id == _selectedWallId);
        if (wall == null) return -1;
        var startGrip = WorldToScreen(wall.StartX, wall.StartY);
        var endGrip = WorldToScreen(wall.EndX, wall.EndY);
        if ((screenPt - startGrip).Length <= 8) return 0;
        if ((screenPt - endGrip).Length <= 8) return 1;
        return -1;
    }

    private int HitTestDetailLineGrip(System.Windows.Point screenPt)
    {
        if (string.IsNullOrEmpty(_selectedDetailLineId)) return -1;
        if (DataContext is not StructurePlansViewModel vm) return -1;
        var levelName = vm.ActiveLevel?.Name ?? string.Empty;
        // The selected detail line is found only on the active level, so a selection on another
        // level returns -1.
        if (!vm.DetailLinesByLevel.TryGetValue(levelName, out var lines)) return -1;
        var line = lines.FirstOrDefault(d => d.Id == _selectedDetailLineId);
        if (line == null) return -1;
        var startGrip = WorldToScreen(line.StartX, line.StartY);
        var endGrip = WorldToScreen(line.EndX, line.EndY);
        if ((screenPt - startGrip).Length <= 8) return 0;
        if ((screenPt - endGrip).Length <= 8) return 1;
        return -1;
    }

    /// <summary>
    /// Gives the snapped world point when the last snap succeeded and the raw hover point
    /// otherwise, so both fields must be updated before it is called.
    /// </summary>
    private System.Windows.Point EffectiveWorldPoint()
    {
        return _snapResult.HasSnap ? _snapResult.WorldPoint : _hoverWorldPoint;
    }

    /// <summary>
    /// Examines the world geometry near the cursor and returns the best snap target.
    /// </summary>
    private SnapResult TryGetSnapPoint(System.Windows.Point screenPt, StructurePlansViewModel vm)
    {
        // Pass 1: narrow threshold
        var result = TryGetSnapPointCore(screenPt, vm, pointsOnly: true);
        // A target from the points-only pass is returned at once, and the full pass runs only when
        // it finds none.
        if (result.HasSnap) return result;
        // Pass 2: wider threshold
        return TryGetSnapPointCore(screenPt, vm, pointsOnly: false);
    }

    /// <summary>
    /// True only for these two exact type strings; the == comparison is case-sensitive.
    /// </summary>
    private static bool CadTypeIsLine(string type) =>
        type == "CAD NEAR" || type == "CAD PERP";
}
