/*
 * Turns a finished drag rectangle on screen into a new selection of structural elements on the
 * plan. The drag direction sets the mode. Dragging left to right is window mode, where an element
 * must lie fully inside the rectangle. Dragging right to left is crossing mode, where any overlap
 * is enough. Each element category that passes its visibility and level checks is projected to
 * screen coordinates with WorldToScreen, tested against the normalized rectangle, and added to one
 * list. That list is handed to ApplySelection once at the end. The level filter differs by
 * category: some use the dictionary entry for the active level name, walls use an elevation span,
 * and columns and piles use their own helper predicates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using DorleVan.Builder.ViewModels;

namespace DorleVan.Builder.Views
{
    public partial class StructurePlansView : UserControl
    {
        /// <summary>
        /// Reads the drag start and end points from fields (_dragSelectScreenStart,
        /// _dragSelectScreenEnd) and _viewMatrix, so those must already hold the final drag state
        /// before this runs.
        /// </summary>
        private void PerformWindowSelection(StructurePlansViewModel vm)
        {
                // A rightward drag (end X at or beyond start X) selects in window mode. For
                // example, start (100,50) and end (300,200) give window mode, while start (300,50)
                // and end (100,200) give crossing mode. Equal X also counts as window.
                bool isWindow = _dragSelectScreenEnd.X >= _dragSelectScreenStart.X;
                // Normalizes the corners so that sx1<=sx2 and sy1<=sy2 whatever the drag
                // direction. Every containment test below relies on this order. For start (300,50)
                // and end (100,200) this gives sx1=100, sx2=300, sy1=50, sy2=200.
                double sx1 = Math.Min(_dragSelectScreenStart.X, _dragSelectScreenEnd.X);
                double sy1 = Math.Min(_dragSelectScreenStart.Y, _dragSelectScreenEnd.Y);
                double sx2 = Math.Max(_dragSelectScreenStart.X, _dragSelectScreenEnd.X);
                double sy2 = Math.Max(_dragSelectScreenStart.Y, _dragSelectScreenEnd.Y);

                var newSelection = new List<SelectionItem>();
                // With no active level the name falls back to an empty string and the elevation to
                // double.MinValue. In that case the wall and retaining-wall span checks below
                // reject any wall whose base elevation is above MinValue.
                string levelName = vm.ActiveLevel?.Name ?? string.Empty;
                double activeElev = vm.ActiveLevel?.Elevation ?? double.MinValue;

                // selRect is used only by RectIntersectsPolyline, for the edge-crossing part of
                // crossing-mode tests.
                Rect selRect = new Rect(sx1, sy1, sx2 - sx1, sy2 - sy1);
                // Bundles the same bounds, mode, level and view model so the helper checks
                // (IsInWindowBounds, IsSegmentInSelection, IsPileOnLevel) judge against exactly
                // the rectangle computed here.
                var hit = new SelectionHitTester { View = this, ScreenMinX = sx1, ScreenMaxX = sx2, ScreenMinY = sy1, ScreenMaxY = sy2,
                    isWindow = isWindow, selRect = selRect, levelName = levelName, vm = vm };

                // Slabs
                if (vm.ShowSlabs && vm.SlabsByLevel.TryGetValue(levelName, out var slabs))
                {
                    foreach (var slab in slabs)
                    {
                        // Fewer than two points cannot form an outline. A single point is tested
                        // as a point, and an empty point list is skipped without selecting.
                        if (slab.Geometry.Points.Count < 2)
                        {
                            if (slab.Geometry.Points.Count == 1 && hit.IsInWindowBounds(slab.Geometry.Points[0].X, slab.Geometry.Points[0].Y))
                                newSelection.Add(new SelectionItem("Slab", slab.Identity.InternalId, levelName));
                            continue;
                        }

                        var pts = slab.Geometry.Points.Select(p => WorldToScreen(p.X, p.Y)).ToArray();
                        // Window mode needs every projected vertex inside the rectangle; since the
                        // rectangle is convex, that means the whole outline is inside. Crossing
                        // mode accepts any vertex inside, any edge crossing the rectangle, or the
                        // rectangle's centre inside the outline. The last test catches a small
                        // drag made wholly inside a large slab, where no vertex or edge touches
                        // the rectangle.
                        bool isSel = isWindow 
                            ? pts.All(p => p.X >= sx1 && p.X <= sx2 && p.Y >= sy1 && p.Y <= sy2)
                            : pts.Any(p => p.X >= sx1 && p.X <= sx2 && p.Y >= sy1 && p.Y <= sy2) 
                              || RectIntersectsPolyline(selRect, pts, isClosed: true)
                              || PointInPolygon(new System.Windows.Point((sx1+sx2)/2, (sy1+sy2)/2), pts);

                        if (isSel)
                            newSelection.Add(new SelectionItem("Slab", slab.Identity.InternalId, levelName));
                    }
                }

                // Openings
                if (vm.ShowOpenings)
                {
                    // Openings are gathered across all levels, made distinct, then filtered by
                    // their own LevelName rather than by the dictionary key used for slabs.
                    var openings = GetAllOpeningsDistinct(vm.OpeningsByLevel).Where(o => o.LevelName == levelName).ToList();
                    foreach (var o in openings)
                    {
                        if (o.Points.Count < 2)
                        {
                            if (o.Points.Count == 1 && hit.IsInWindowBounds(o.Points[0].X, o.Points[0].Y))
                                newSelection.Add(new SelectionItem("Opening", o.Id, levelName));
                            continue;
                        }

                        var pts = o.Points.Select(p => WorldToScreen(p.X, p.Y)).ToArray();
                        bool isSel = isWindow 
                            ? pts.All(p => p.X >= sx1 && p.X <= sx2 && p.Y >= sy1 && p.Y <= sy2)
                            : pts.Any(p => p.X >= sx1 && p.X <= sx2 && p.Y >= sy1 && p.Y <= sy2)
                              || RectIntersectsPolyline(selRect, pts, isClosed: true)
                              || PointInPolygon(new System.Windows.Point((sx1+sx2)/2, (sy1+sy2)/2), pts);

                        if (isSel)
                            newSelection.Add(new SelectionItem("Opening", o.Id, levelName));
                    }
                }

                // Columns
                if (vm.ShowColumns)
                {
                    // Only the X scale term of the view matrix is read, taken as an absolute value
                    // so a flipped axis does not give a negative radius. That scale converts world
                    // radii into screen pixels for circular columns.
                    double viewScale = Math.Abs(_viewMatrix.M11);
                    foreach (var kv in vm.ColumnsByLevel)
                    {
                        foreach (var col in kv.Value)
                        {
                            // Every level's column list is scanned and IsColumnOnLevel decides
                            // membership. The selection item is tagged with that dictionary key,
                            // not the active level name.
                            if (!IsColumnOnLevel(col, vm)) continue;

                            bool collides = false;
                            if (col.Geometry.Shape == Models.ColumnShape.Circular)
                            {
                                // The helper turns the diameter into a world-space radius, which
                                // is then scaled into pixels for the screen test.
                                double rMm = Geometry.Helpers.WallShapeFactory.HalfMmToMeters(col.Geometry.DiameterMm);
                                var screenCenter = WorldToScreen(col.Geometry.X, col.Geometry.Y);
                                double rScreen = rMm * viewScale;
                                if (isWindow)
                                {
                                    // In window mode the circle's bounding square must fit inside
                                    // the rectangle, which is the same as the whole circle
                                    // fitting, because the rectangle is axis-aligned.
                                    collides = screenCenter.X - rScreen >= sx1 && screenCenter.X + rScreen <= sx2 &&
                                               screenCenter.Y - rScreen >= sy1 && screenCenter.Y + rScreen <= sy2;
                                }
                                else
                                {
                                    // In crossing mode the centre is clamped to the rectangle to
                                    // find its nearest point, and the circle overlaps when that
                                    // point is within the radius. For a rectangle 100..300 by
                                    // 50..200 and centre (320,120), the nearest point is
                                    // (300,120), so dx=20 and dy=0. A radius of 25 selects the
                                    // column (400<=625), while a radius of 15 does not (400>225).
                                    double closestX = Math.Max(sx1, Math.Min(sx2, screenCenter.X));
                                    double closestY = Math.Max(sy1, Math.Min(sy2, screenCenter.Y));
                                    double dx = screenCenter.X - closestX, dy = screenCenter.Y - closestY;
                                    collides = (dx * dx + dy * dy) <= (rScreen * rScreen);
                                }
                            }
                            else
                            {
                                // Square and rectangular columns become rotated corner polygons
                                // and then use the same polygon test as slabs.
                                var w = col.Geometry.Shape == Models.ColumnShape.Square
                                    ? Geometry.Helpers.WallShapeFactory.SquareCorners(col.Geometry.X, col.Geometry.Y, col.Geometry.WidthMm, col.Geometry.RotationAngleDegrees)
                                    : Geometry.Helpers.WallShapeFactory.RotatedRectCorners(col.Geometry.X, col.Geometry.Y, col.Geometry.WidthMm, col.Geometry.DepthMm, col.Geometry.RotationAngleDegrees);

                                var pths = w.Select(p => WorldToScreen(p.X, p.Y)).ToArray();
                                collides = isWindow 
                                    ? pths.All(p => p.X >= sx1 && p.X <= sx2 && p.Y >= sy1 && p.Y <= sy2)
                                    : pths.Any(p => p.X >= sx1 && p.X <= sx2 && p.Y >= sy1 && p.Y <= sy2) 
                                      || RectIntersectsPolyline(selRect, pths, isClosed: true)
                                      || PointInPolygon(new System.Windows.Point((sx1+sx2)/2, (sy1+sy2)/2), pths);
                            }
                            if (collides)
                                newSelection.Add(new SelectionItem("Column", col.Identity.InternalId, kv.Key));
                        }
                    }
                }

                // Beams
                if (vm.ShowBeams && vm.BeamsByLevel.TryGetValue(levelName, out var beams))
                {
                    // Always the active level
                    foreach (var beam in beams)
                    {
                        // The beam's footprint is a rectangle built from its centreline and width.
                        var poly = Geometry.Helpers.SegmentGeometry.BuildRectangleCorners(
                            beam.Geometry.StartX, beam.Geometry.StartY, beam.Geometry.EndX, beam.Geometry.EndY, beam.Geometry.WidthMm);

                        // When the helper yields no corners, the beam is treated as a point at its
                        // start.
                        if (poly.Length == 0)
                        {
                            if (hit.IsInWindowBounds(beam.Geometry.StartX, beam.Geometry.StartY))
                                newSelection.Add(new SelectionItem("Beam", beam.Identity.InternalId, levelName));
                            continue;
                        }

                        var pts = poly.Select(p => WorldToScreen(p.X, p.Y)).ToArray();
                        bool isSel = isWindow 
                            ? pts.All(p => p.X >= sx1 && p.X <= sx2 && p.Y >= sy1 && p.Y <= sy2)
                            : pts.Any(p => p.X >= sx1 && p.X <= sx2 && p.Y >= sy1 && p.Y <= sy2)
                              || RectIntersectsPolyline(selRect, pts, isClosed: true)
                              || PointInPolygon(new System.Windows.Point((sx1+sx2)/2, (sy1+sy2)/2), pts);

                        if (isSel)
                            newSelection.Add(new SelectionItem("Beam", beam.Identity.InternalId, levelName));
                    }
                }

                // Walls
                if (vm.ShowWalls)
                {
                    foreach (var kv in vm.WallsByLevel)
                    {
                        foreach (var wall in kv.Value)
                        {
                            // A wall that spans levels is selectable only when the active
                            // elevation lies within its base-to-top range, inclusive. With base 0
                            // and top 3, an active elevation of 3 includes the wall and 3.1 skips
                            // it. Walls whose level names are not found in Levels are skipped.
                            var baseLevel = vm.Levels.FirstOrDefault(l => l.Name == wall.BaseLevelName);
                            var topLevel = vm.Levels.FirstOrDefault(l => l.Name == wall.TopLevelName);
                            if (baseLevel == null || topLevel == null) continue;
                            if (activeElev < baseLevel.Elevation || activeElev > topLevel.Elevation) continue;

                            // The wall outline comes from its centreline and thickness.
                            var poly = Geometry.Helpers.WallMath.ComputeCorners(
                                wall.StartX, wall.StartY, wall.EndX, wall.EndY, wall.ThicknessMm);

                            // When no outline is produced, only the wall's start point is tested,
                            // and continue skips the polygon test so the wall is never added
                            // twice.
                            if (poly.Length == 0)
                            {
                                if (hit.IsInWindowBounds(wall.StartX, wall.StartY))
                                    newSelection.Add(new SelectionItem("Wall", wall.Id, kv.Key));
                                continue;
                            }

                            var pts = poly.Select(p => WorldToScreen(p.X, p.Y)).ToArray();
                            bool isSel = isWindow 
                                ? pts.All(p => p.X >= sx1 && p.X <= sx2 && p.Y >= sy1 && p.Y <= sy2)
                                : pts.Any(p => p.X >= sx1 && p.X <= sx2 && p.Y >= sy1 && p.Y <= sy2)
                                    || RectIntersectsPolyline(selRect, pts, isClosed: true)
                                    || PointInPolygon(new System.Windows.Point((sx1+sx2)/2, (sy1+sy2)/2), pts);

                            if (isSel)
                                newSelection.Add(new SelectionItem("Wall", wall.Id, kv.Key));
                        }
                    }
                }

                // Foundations
                if (vm.ShowFoundations && vm.FoundationsByLevel.TryGetValue(levelName, out var foundations))
                {
                    foreach (var f in foundations)
                    {
                        bool isSel = false;
                        // Rafts use their polygon when it has at least three points and otherwise
                        // the X1/Y1–X2/Y2 rectangle. Strip footings use a line outline with
                        // thickness. Every other type uses the rectangle.
                        if (f.FoundationType == Models.FoundationType.Raft)
                        {
                            Point[] pts;
                            if (f.PolygonPoints.Count >= 3)
                            {
                                pts = f.PolygonPoints.Select(p => WorldToScreen(p.X, p.Y)).ToArray();
                            }
                            else
                            {
                                var poly = Geometry.Helpers.ShapeGeometry.CreateRectangleCorners(f.X1, f.Y1, f.X2, f.Y2);
                                pts = poly.Select(p => WorldToScreen(p.X, p.Y)).ToArray();
                            }

                            isSel = isWindow
                                ? pts.All(p => p.X >= sx1 && p.X <= sx2 && p.Y >= sy1 && p.Y <= sy2)
                                : pts.Any(p => p.X >= sx1 && p.X <= sx2 && p.Y >= sy1 && p.Y <= sy2)
                                  || RectIntersectsPolyline(selRect, pts, isClosed: true)
                                  || PointInPolygon(new System.Windows.Point((sx1+sx2)/2, (sy1+sy2)/2), pts);
                        }
                        else if (f.FoundationType == Models.FoundationType.StripFooting)
                        {
                            var poly = Geometry.Helpers.ShapeGeometry.CreateLineOutline(f.X1, f.Y1, f.X2, f.Y2, f.ThicknessMm);
                            // The continue skips the shared add at the end of the loop, so a strip
                            // footing with no outline is added at most once, by its start point.
                            if (poly.Length == 0)
                            {
                                if (hit.IsInWindowBounds(f.X1, f.Y1))
                                    newSelection.Add(new SelectionItem("Foundation", f.Id, levelName));
                                continue;
                            }

                            var pts = poly.Select(p => WorldToScreen(p.X, p.Y)).ToArray();
                            isSel = isWindow
                                ? pts.All(p => p.X >= sx1 && p.X <= sx2 && p.Y >= sy1 && p.Y <= sy2)
                                : pts.Any(p => p.X >= sx1 && p.X <= sx2 && p.Y >= sy1 && p.Y <= sy2)
                                  || RectIntersectsPolyline(selRect, pts, isClosed: true)
                                  || PointInPolygon(new System.Windows.Point((sx1+sx2)/2, (sy1+sy2)/2), pts);
                        }
                        else
                        {
                            // This branch has no empty-outline fallback: the rectangle corners are
                            // used directly.
                            var polyRect = Geometry.Helpers.ShapeGeometry.CreateRectangleCorners(f.X1, f.Y1, f.X2, f.Y2);
                            var pts = polyRect.Select(p => WorldToScreen(p.X, p.Y)).ToArray();
                            isSel = isWindow
                                ? pts.All(p => p.X >= sx1 && p.X <= sx2 && p.Y >= sy1 && p.Y <= sy2)
                                : pts.Any(p => p.X >= sx1 && p.X <= sx2 && p.Y >= sy1 && p.Y <= sy2)
                                  || RectIntersectsPolyline(selRect, pts, isClosed: true)
                                  || PointInPolygon(new System.Windows.Point((sx1+sx2)/2, (sy1+sy2)/2), pts);
                        }

                        if (isSel)
                            newSelection.Add(new SelectionItem("Foundation", f.Id, levelName));
                    }
                }

                // Retaining Walls
                if (vm.ShowRetainingWalls)
                {
                    foreach (var kv in vm.RetainingWallsByLevel)
                    {
                        foreach (var rw in kv.Value)
                        {
                            // The span rule here is the same as for walls: the active elevation
                            // must fall between the base and top level elevations, inclusive.
                            var baseLevel = vm.Levels.FirstOrDefault(l => l.Name == rw.BaseLevelName);
                            var topLevel = vm.Levels.FirstOrDefault(l => l.Name == rw.TopLevelName);
                            if (baseLevel == null || topLevel == null) continue;
                            if (activeElev < baseLevel.Elevation || activeElev > topLevel.Elevation) continue;

                            var poly = Geometry.Helpers.WallMath.ComputeCorners(
                                rw.StartX, rw.StartY, rw.EndX, rw.EndY, rw.ThicknessMm);

                            if (poly.Length == 0)
                            {
                                if (hit.IsInWindowBounds(rw.StartX, rw.StartY))
                                    newSelection.Add(new SelectionItem("RetainingWall", rw.Id, kv.Key));
                                continue;
                            }

                            var pts = poly.Select(p => WorldToScreen(p.X, p.Y)).ToArray();
                            bool isSel = isWindow
                                ? pts.All(p => p.X >= sx1 && p.X <= sx2 && p.Y >= sy1 && p.Y <= sy2)
                                : pts.Any(p => p.X >= sx1 && p.X <= sx2 && p.Y >= sy1 && p.Y <= sy2)
                                    || RectIntersectsPolyline(selRect, pts, isClosed: true)
                                    || PointInPolygon(new System.Windows.Point((sx1+sx2)/2, (sy1+sy2)/2), pts);

                            if (isSel)
                                newSelection.Add(new SelectionItem("RetainingWall", rw.Id, kv.Key));
                        }
                    }
                }

                // Piles
                var allPilesXY = GetAllPilesDistinct(vm.PilesByLevel).Where(hit.IsPileOnLevel);
                // Piles come from a distinct list across levels filtered by hit.IsPileOnLevel.
                // Each one is tagged with the active level name, unlike columns.
                double pileViewScale = Math.Abs(_viewMatrix.M11);
                foreach (var p in allPilesXY)
                {
                    // The same circle tests as circular columns, with the radius taken from the
                    // pile diameter through a different helper.
                    double rMm = Geometry.Helpers.CircleGeometry.ToHalfExtent(p.Geometry.DiameterMm);
                    var screenCenter = WorldToScreen(p.Geometry.X, p.Geometry.Y);
                    double rScreen = rMm * pileViewScale;
                    bool collides;
                    if (isWindow)
                    {
                        collides = screenCenter.X - rScreen >= sx1 && screenCenter.X + rScreen <= sx2 &&
                                   screenCenter.Y - rScreen >= sy1 && screenCenter.Y + rScreen <= sy2;
                    }
                    else
                    {
                        double cx2 = Math.Max(sx1, Math.Min(sx2, screenCenter.X));
                        double cy2 = Math.Max(sy1, Math.Min(sy2, screenCenter.Y));
                        double dx = screenCenter.X - cx2, dy = screenCenter.Y - cy2;
                        collides = dx * dx + dy * dy <= rScreen * rScreen;
                    }
                    if (collides)
                        newSelection.Add(new SelectionItem("Pile", p.Identity.InternalId, levelName));
                }

                // Grid lines are tested as plain segments. No level filter is applied, but each is
                // tagged with the active level name.
                if (vm.ShowDrawnGrids)
                {
                    foreach (var g in vm.DrawnGrids)
                    {
                        if (hit.IsSegmentInSelection(g.X1, g.Y1, g.X2, g.Y2))
                        {
                            newSelection.Add(new SelectionItem("DrawnGrid", g.Id, levelName));
                        }
                    }
                }

                if (vm.DetailLinesByLevel.TryGetValue(levelName, out var detailLines))
                {
                    foreach (var dl in detailLines)
                    {
                        double dx = dl.EndX - dl.StartX, dy = dl.EndY - dl.StartY;
                        // Zero-length lines, with a squared length under 1e-20, are skipped so
                        // they can never be selected.
                        if (dx * dx + dy * dy < 1e-20) continue;
                        if (hit.IsSegmentInSelection(dl.StartX, dl.StartY, dl.EndX, dl.EndY))
                        {
                            newSelection.Add(new SelectionItem("DetailLine", dl.Id, levelName));
                        }
                    }
                }

                // Called once with the complete list, even when no element was hit.
                ApplySelection(newSelection, vm);
        }
    }
}
