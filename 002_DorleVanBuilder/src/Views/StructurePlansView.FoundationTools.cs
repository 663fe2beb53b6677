/*
 * Handles selection bookkeeping, plan-space hit geometry, and placement of foundations, retaining
 * walls and piles in the structure plan editor. A definition dialog copies the chosen dimensions
 * into view fields, clears any half-finished drawing state and puts the view model into a drawing
 * mode. Commit methods later build an element from those fields, add it to a per-level dictionary
 * on the view model, push an undo/redo pair that removes or re-adds that same instance, and redraw
 * the plan. Hit tests read the same dictionaries to turn a world point into an element id, and
 * small static helpers test rectangles against segments and polylines and points against polygons.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Collections.Concurrent;
using System.Runtime;
using DorleVan.Builder.Geometry.Helpers;
using DorleVan.Builder.Models;
using DorleVan.Builder.ViewModels;

namespace DorleVan.Builder.Views
{
    public partial class StructurePlansView : UserControl
    {
        /// <summary>
        /// Stores the incoming list and an id set, then picks one of three paths by count. Because
        /// the field refers to the caller's list, the Clear further down also empties the list that
        /// was passed in.
        /// </summary>
        private void ApplySelection(List<SelectionItem> selectionItems, StructurePlansViewModel vm)
        {
            _multiSelection = selectionItems;
            _multiSelectionIds = new HashSet<string>(selectionItems.Select(i => i.ObjectId));

            // An empty selection is handed to ClearAllSelection, and none of the per-type fields
            // below are touched here.
            if (selectionItems.Count == 0) { ClearAllSelection(); return; }

            // With exactly one item, the id goes into the single field matching its ObjectType and
            // every other per-type field is set to empty. An unrecognised type leaves all of them
            // empty.
            if (selectionItems.Count == 1)
            {
                var item = selectionItems[0];
                _selectedBeamId = item.ObjectType == "Beam" ? item.ObjectId : string.Empty;
                _selectedWallId = item.ObjectType == "Wall" ? item.ObjectId : string.Empty;
                _selectedColumnId = item.ObjectType == "Column" ? item.ObjectId : string.Empty;
                _selectedOpeningId = item.ObjectType == "Opening" ? item.ObjectId : string.Empty;
                _selectedFoundationId = item.ObjectType == "Foundation" ? item.ObjectId : string.Empty;
                _selectedRetainingWallId = item.ObjectType == "RetainingWall" ? item.ObjectId : string.Empty;
                _selectedPileId = item.ObjectType == "Pile" ? item.ObjectId : string.Empty;
                _selectedDrawnGridId = item.ObjectType == "DrawnGrid" ? item.ObjectId : string.Empty;
                _selectedDetailLineId = item.ObjectType == "DetailLine" ? item.ObjectId : string.Empty;
                if (item.ObjectType == "Slab")
                {
                    var slabs = vm.ActiveSlabs;
                    // Slabs are tracked by their position in ActiveSlabs rather than by id.
                    // FindIndex yields -1 when no active slab has that InternalId, which is the
                    // same value used for the non-slab case.
                    _selectedSlabIndex = slabs.FindIndex(s => s.Identity.InternalId == item.ObjectId);
                }
                else { _selectedSlabIndex = -1; }
                // The multi-selection collections are emptied so that only the single-selection
                // fields describe the one selected item.
                _multiSelection.Clear();
                _multiSelectionIds.Clear();
                return;
            }

            // Two or more items: every single-selection field is reset, so the multi-selection
            // list and id set alone describe what is selected.
            _selectedBeamId = _selectedWallId = string.Empty;
            _selectedColumnId = _selectedOpeningId = string.Empty;
            _selectedFoundationId = _selectedRetainingWallId = string.Empty;
            _selectedPileId = string.Empty;
            _selectedDrawnGridId = _selectedDetailLineId = string.Empty;
            _selectedSlabIndex = -1;
        }

        /// <summary>
        /// Parametric test in which t runs along segment a and u along segment b, and both must
        /// fall in [0,1], endpoints included. Example: a (0,0)-(2,2) and b (0,2)-(2,0) give denom
        /// -8, t = 0.5 and u = 0.5, so they meet at (1,1).
        /// </summary>
        private static bool SegmentsIntersect(Point a1, Point a2, Point b1, Point b2)
        {
            var dx1 = a2.X - a1.X; var dy1 = a2.Y - a1.Y;
            var dx2 = b2.X - b1.X; var dy2 = b2.Y - b1.Y;
            var denom = dx1 * dy2 - dy1 * dx2;
            // A near-zero cross product means the segments are parallel or collinear. This returns
            // false even when collinear segments overlap.
            if (Math.Abs(denom) < 1e-10) return false;
            var t = ((b1.X - a1.X) * dy2 - (b1.Y - a1.Y) * dx2) / denom;
            var u = ((b1.X - a1.X) * dy1 - (b1.Y - a1.Y) * dx1) / denom;
            return t >= 0 && t <= 1 && u >= 0 && u <= 1;
        }

        private static bool RectIntersectsSegment(Rect r, Point a, Point b)
        {
            // An endpoint inside the rectangle (edges count as inside) covers a segment lying
            // wholly within it, which would cross no edge. Otherwise the four edges are tested in
            // turn.
            if (r.Contains(a) || r.Contains(b)) return true;
            var tl = new Point(r.Left, r.Top); var tr = new Point(r.Right, r.Top);
            var br = new Point(r.Right, r.Bottom); var bl2 = new Point(r.Left, r.Bottom);
            return SegmentsIntersect(a, b, tl, tr) || SegmentsIntersect(a, b, tr, br) ||
                   SegmentsIntersect(a, b, br, bl2) || SegmentsIntersect(a, b, bl2, tl);
        }

        /// <summary>
        /// Tests each consecutive pair of points, plus the closing segment from last to first when
        /// isClosed is set. A single point returns false even if it lies inside the rectangle,
        /// because it forms no segment.
        /// </summary>
        private static bool RectIntersectsPolyline(Rect r, IReadOnlyList<Point> pts, bool isClosed)
        {
            if (pts.Count == 0) return false;
            for (int i = 0; i < pts.Count - 1; i++)
                if (RectIntersectsSegment(r, pts[i], pts[i + 1])) return true;
            if (isClosed && pts.Count >= 2)
                if (RectIntersectsSegment(r, pts[^1], pts[0])) return true;
            return false;
        }

        /// <summary>
        /// Even-odd ray cast towards +X, where j trails i so every edge is visited, including the
        /// closing edge. Fewer than three vertices never count as inside.
        /// </summary>
        private static bool PointInPolygon(Point pt, IReadOnlyList<Point> polygon)
        {
            if (polygon.Count < 3) return false;
            bool inside = false;
            int n = polygon.Count;
            for (int i = 0, j = n - 1; i < n; j = i++)
            {
                var xi = polygon[i].X; var yi = polygon[i].Y;
                var xj = polygon[j].X; var yj = polygon[j].Y;
                // The edge must straddle the horizontal line through the point. The half-open
                // comparison counts a shared vertex only once and guarantees yj != yi before the
                // division. Example: square (0,0),(2,0),(2,2),(0,2) with point (1,1) crosses once,
                // at x=2, so the result is inside.
                if (((yi > pt.Y) != (yj > pt.Y)) &&
                    (pt.X < (xj - xi) * (pt.Y - yi) / (yj - yi) + xi))
                    inside = !inside;
            }
            return inside;
        }

        private void DrawRetainingWallLinePreview()
        {
            // Draws nothing unless a retaining wall start point has been placed.
            if (!_isDrawingRetainingWallLine)
                return;

            // The absolute horizontal scale of the view matrix is passed to DrawLinearElement
            // together with the element thickness.
            double sw = Math.Abs(_viewMatrix.M11);
            var fill = new SolidColorBrush(Color.FromArgb(120, 96, 176, 128));
            var previewFill = new SolidColorBrush(Color.FromArgb(40, 96, 176, 128));
            var previewStroke = new SolidColorBrush(Color.FromArgb(160, 96, 176, 128));

            var mouse = EffectiveWorldPoint();
            // The cursor point goes through OrthoPoint with the stored start point, then through
            // the same ApplyDrawReference call that CommitRetainingWall uses. This keeps the
            // preview in line with the wall that will be committed.
            var end = OrthoPoint(mouse, new Point(_retainingWallLineStart.X, _retainingWallLineStart.Y));
            var (x1, y1, x2, y2) = ApplyDrawReference(
                _retainingWallLineStart.X, _retainingWallLineStart.Y,
                end.X, end.Y,
                WallMath.HalfMmToMeters(_retainingWallThicknessMm),
                _retainingWallDrawReference);
            DrawLinearElement(x1, y1, x2, y2, _retainingWallThicknessMm, sw, previewFill, previewStroke, 1.5, fill);
        }

        private void CommitFoundation(BuilderPoint start, Point end)
        {
            if (DataContext is not StructurePlansViewModel vm) return;
            // Rejected when either the X or the Y span is under 0.001, so a placement needs extent
            // in both directions. Corners are stored as clicked, not sorted into min/max order.
            if (Math.Abs(start.X - end.X) < 0.001 || Math.Abs(start.Y - end.Y) < 0.001) return;

            // A missing active level files the element under the empty-string level key.
            var levelName = vm.ActiveLevel?.Name ?? string.Empty;
            var foundation = new FoundationElement
            {
                X1 = start.X, Y1 = start.Y, X2 = end.X, Y2 = end.Y,
                ThicknessMm = _foundationThicknessMm,
                DepthMm = _foundationDepthMm,
                FoundationType = _foundationFoundationType,
                LevelName = levelName,
                MaterialName = vm.ElementMaterialSettings.FirstOrDefault(s => s.ElementType == "Foundation")?.ConcreteMaterialName ?? string.Empty
            };
            // The per-level list is created on first use. The undo and redo delegates below repeat
            // this guard because the key may be missing by the time they run.
            if (!vm.FoundationsByLevel.ContainsKey(levelName))
                vm.FoundationsByLevel[levelName] = new List<FoundationElement>();
            vm.FoundationsByLevel[levelName].Add(foundation);
            // Undo removes this exact instance by reference from the list under its current
            // LevelName. Redo recreates the list if needed and adds the instance only when it is
            // absent, so a repeated redo does not duplicate it.
            var capturedFoundation = foundation;
            PushUndoAction(new DelegateUndoRedoAction("Draw Foundation",
                () =>
                {
                    if (vm.FoundationsByLevel.TryGetValue(capturedFoundation.LevelName, out var list))
                        list.Remove(capturedFoundation);
                    DrawPlan();
                },
                () =>
                {
                    if (!vm.FoundationsByLevel.ContainsKey(capturedFoundation.LevelName))
                        vm.FoundationsByLevel[capturedFoundation.LevelName] = new List<FoundationElement>();
                    if (!vm.FoundationsByLevel[capturedFoundation.LevelName].Contains(capturedFoundation))
                        vm.FoundationsByLevel[capturedFoundation.LevelName].Add(capturedFoundation);
                    DrawPlan();
                }));
            // Redraws after the first add. The undo and redo delegates each redraw for themselves.
            DrawPlan();
        }

        private void CommitIsolatedFooting(Point center)
        {
            if (DataContext is not StructurePlansViewModel vm) return;
            var levelName = vm.ActiveLevel?.Name ?? string.Empty;
            // Dividing millimetres by 2000 gives the half size in metres. For example, a width of
            // 1200 mm gives 0.6, so X1 = cx - 0.6 and X2 = cx + 0.6. Width runs along X and length
            // along Y. A zero size is not rejected and leaves X1 equal to X2.
            double hw2 = _foundationWidthMm / 2000.0;
            double hl2 = _foundationLengthMm / 2000.0;
            var foundation = new FoundationElement
            {
                X1 = center.X - hw2, Y1 = center.Y - hl2,
                X2 = center.X + hw2, Y2 = center.Y + hl2,
                WidthMm = _foundationWidthMm,
                LengthMm = _foundationLengthMm,
                ThicknessMm = _foundationThicknessMm,
                DepthMm = _foundationDepthMm,
                LevelName = levelName,
                FoundationType = FoundationType.IsolatedFooting,
                MaterialName = vm.ElementMaterialSettings.FirstOrDefault(s => s.ElementType == "Foundation")?.ConcreteMaterialName ?? string.Empty
            };
            if (!vm.FoundationsByLevel.ContainsKey(levelName))
                vm.FoundationsByLevel[levelName] = new List<FoundationElement>();
            vm.FoundationsByLevel[levelName].Add(foundation);
            var capturedFoundation = foundation;
            PushUndoAction(new DelegateUndoRedoAction("Draw Foundation",
                () =>
                {
                    if (vm.FoundationsByLevel.TryGetValue(capturedFoundation.LevelName, out var list))
                        list.Remove(capturedFoundation);
                    DrawPlan();
                },
                () =>
                {
                    if (!vm.FoundationsByLevel.ContainsKey(capturedFoundation.LevelName))
                        vm.FoundationsByLevel[capturedFoundation.LevelName] = new List<FoundationElement>();
                    if (!vm.FoundationsByLevel[capturedFoundation.LevelName].Contains(capturedFoundation))
                        vm.FoundationsByLevel[capturedFoundation.LevelName].Add(capturedFoundation);
                    DrawPlan();
                }));
            DrawPlan();
        }

        private void CommitStripFoundation(BuilderPoint start, Point end)
        {
            if (DataContext is not StructurePlansViewModel vm) return;
            // Rejected only when both spans are under 0.001, unlike CommitFoundation. This allows
            // purely horizontal or vertical strips.
            if (Math.Abs(start.X - end.X) < 0.001 && Math.Abs(start.Y - end.Y) < 0.001) return;

            // Half the strip thickness in metres (thickness / 2000) is the offset given to
            // ApplyDrawReference. The chosen reference is also stored on the element.
            var (x1, y1, x2, y2) = ApplyDrawReference(start.X, start.Y, end.X, end.Y, _foundationThicknessMm / 2000.0, _foundationDrawReference);
            var foundation = new FoundationElement
            {
                X1 = x1, Y1 = y1, X2 = x2, Y2 = y2,
                ThicknessMm = _foundationThicknessMm,
                DepthMm = _foundationDepthMm,
                DrawReference = _foundationDrawReference,
                LevelName = vm.ActiveLevel?.Name ?? string.Empty,
                FoundationType = FoundationType.StripFooting,
                MaterialName = vm.ElementMaterialSettings.FirstOrDefault(s => s.ElementType == "Foundation")?.ConcreteMaterialName ?? string.Empty
            };
            if (!vm.FoundationsByLevel.ContainsKey(foundation.LevelName))
                vm.FoundationsByLevel[foundation.LevelName] = new List<FoundationElement>();
            vm.FoundationsByLevel[foundation.LevelName].Add(foundation);
            var capturedFoundation = foundation;
            PushUndoAction(new DelegateUndoRedoAction("Draw Foundation",
                () =>
                {
                    if (vm.FoundationsByLevel.TryGetValue(capturedFoundation.LevelName, out var list))
                        list.Remove(capturedFoundation);
                    DrawPlan();
                },
                () =>
                {
                    if (!vm.FoundationsByLevel.ContainsKey(capturedFoundation.LevelName))
                        vm.FoundationsByLevel[capturedFoundation.LevelName] = new List<FoundationElement>();
                    if (!vm.FoundationsByLevel[capturedFoundation.LevelName].Contains(capturedFoundation))
                        vm.FoundationsByLevel[capturedFoundation.LevelName].Add(capturedFoundation);
                    DrawPlan();
                }));
            DrawPlan();
        }

        private void CommitRaftFoundation(List<Point> pts)
        {
            if (DataContext is not StructurePlansViewModel vm) return;
            // A raft needs at least three vertices. Fewer clicks commit nothing.
            if (pts.Count < 3) return;
            // X1/Y1 and X2/Y2 hold the polygon's bounding box, while the outline itself goes into
            // PolygonPoints with Z set to 0. Example: (0,0),(4,0),(2,3) gives X1=0, Y1=0, X2=4,
            // Y2=3.
            double minX = pts.Min(p => p.X);
            double maxX = pts.Max(p => p.X);
            double minY = pts.Min(p => p.Y);
            double maxY = pts.Max(p => p.Y);
            var foundation = new FoundationElement
            {
                X1 = minX, Y1 = minY, X2 = maxX, Y2 = maxY,
                ThicknessMm = _foundationThicknessMm,
                DepthMm = _foundationDepthMm,
                LevelName = vm.ActiveLevel?.Name ?? string.Empty,
                FoundationType = FoundationType.Raft,
                MaterialName = vm.ElementMaterialSettings.FirstOrDefault(s => s.ElementType == "Foundation")?.ConcreteMaterialName ?? string.Empty,
                PolygonPoints = pts.Select(p => new BuilderPoint(p.X, p.Y, 0)).ToList()
            };
            if (!vm.FoundationsByLevel.ContainsKey(foundation.LevelName))
                vm.FoundationsByLevel[foundation.LevelName] = new List<FoundationElement>();
            vm.FoundationsByLevel[foundation.LevelName].Add(foundation);
            var capturedFoundation = foundation;
            PushUndoAction(new DelegateUndoRedoAction("Draw Foundation",
                () =>
                {
                    if (vm.FoundationsByLevel.TryGetValue(capturedFoundation.LevelName, out var list))
                        list.Remove(capturedFoundation);
                    DrawPlan();
                },
                () =>
                {
                    if (!vm.FoundationsByLevel.ContainsKey(capturedFoundation.LevelName))
                        vm.FoundationsByLevel[capturedFoundation.LevelName] = new List<FoundationElement>();
                    if (!vm.FoundationsByLevel[capturedFoundation.LevelName].Contains(capturedFoundation))
                        vm.FoundationsByLevel[capturedFoundation.LevelName].Add(capturedFoundation);
                    DrawPlan();
                }));
            DrawPlan();
        }

        private void CommitRetainingWall(BuilderPoint start, Point end)
        {
            if (DataContext is not StructurePlansViewModel vm) return;
            if (Math.Abs(start.X - end.X) < 0.001 && Math.Abs(start.Y - end.Y) < 0.001) return;

            // The clicked line is shifted by ApplyDrawReference using half the wall thickness, the
            // same call the live preview uses.
            var (wstartX, wstartY, wendX, wendY) = ApplyDrawReference(
                start.X, start.Y, end.X, end.Y,
                WallMath.HalfMmToMeters(_retainingWallThicknessMm),
                _retainingWallDrawReference);

            var wall = new RetainingWallElement
            {
                StartX = wstartX, StartY = wstartY,
                EndX = wendX, EndY = wendY,
                ThicknessMm = _retainingWallThicknessMm,
                HeightMm = _retainingWallHeightMm,
                BaseLevelName = _retainingWallBaseLevelName,
                TopLevelName = _retainingWallTopLevelName,
                MaterialName = vm.ElementMaterialSettings.FirstOrDefault(s => s.ElementType == "RetainingWall")?.ConcreteMaterialName ?? string.Empty,
                WallLabelMode = _retainingWallLabelMode
            };
            // Retaining walls are filed under their base level name, not the active level.
            // HitTestRetainingWall instead scans every level and filters by elevation range.
            if (!vm.RetainingWallsByLevel.ContainsKey(wall.BaseLevelName))
                vm.RetainingWallsByLevel[wall.BaseLevelName] = new List<RetainingWallElement>();
            vm.RetainingWallsByLevel[wall.BaseLevelName].Add(wall);
            var capturedWall = wall;
            PushUndoAction(new DelegateUndoRedoAction("Draw Retaining Wall",
                () =>
                {
                    if (vm.RetainingWallsByLevel.TryGetValue(capturedWall.BaseLevelName, out var list))
                        list.Remove(capturedWall);
                    DrawPlan();
                },
                () =>
                {
                    if (!vm.RetainingWallsByLevel.ContainsKey(capturedWall.BaseLevelName))
                        vm.RetainingWallsByLevel[capturedWall.BaseLevelName] = new List<RetainingWallElement>();
                    if (!vm.RetainingWallsByLevel[capturedWall.BaseLevelName].Contains(capturedWall))
                        vm.RetainingWallsByLevel[capturedWall.BaseLevelName].Add(capturedWall);
                    DrawPlan();
                }));
            DrawPlan();
        }

        private string HitTestFoundation(Point wp, StructurePlansViewModel vm)
        {
            // Only foundations on the active level are tested. The first match in list order wins,
            // and an empty string means nothing was hit.
            var activeLevel = vm.ActiveLevel?.Name ?? string.Empty;
            if (!vm.FoundationsByLevel.TryGetValue(activeLevel, out var foundations))
                return string.Empty;
            foreach (var f in foundations)
            {
                bool hit;
                if (f.FoundationType == FoundationType.Raft)
                {
                    // A raft is tested against its polygon when it has at least three points, and
                    // otherwise against the rectangle from its stored corners.
                    if (f.PolygonPoints.Count >= 3)
                        hit = ShapeGeometry.ContainsPoint(f.PolygonPoints, wp.X, wp.Y);
                    else
                        hit = ShapeGeometry.ContainsPoint(
                            ShapeGeometry.CreateRectangleCorners(f.X1, f.Y1, f.X2, f.Y2), wp.X, wp.Y);
                }
                else if (f.FoundationType == FoundationType.StripFooting)
                {
                    // A strip footing is hit-tested against an outline built from its centreline
                    // and thickness. The outline must yield at least three points to count as a
                    // hit.
                    var pts = ShapeGeometry.CreateLineOutline(f.X1, f.Y1, f.X2, f.Y2, f.ThicknessMm);
                    hit = pts.Length >= 3 && ShapeGeometry.ContainsPoint(pts, wp.X, wp.Y);
                }
                else
                {
                    hit = ShapeGeometry.ContainsPoint(
                        ShapeGeometry.CreateRectangleCorners(f.X1, f.Y1, f.X2, f.Y2), wp.X, wp.Y);
                }
                if (hit) return f.Id;
            }
            return string.Empty;
        }

        private string HitTestRetainingWall(Point wp, StructurePlansViewModel vm)
        {
            // With no active level the elevation is double.MinValue, which falls below any finite
            // base elevation, so the range check skips every wall.
            double elev = vm.ActiveLevel?.Elevation ?? double.MinValue;
            foreach (var kvp in vm.RetainingWallsByLevel)
            {
                foreach (var rw in kvp.Value)
                {
                    var baseLevel = vm.Levels.FirstOrDefault(l => l.Name == rw.BaseLevelName);
                    var topLevel = vm.Levels.FirstOrDefault(l => l.Name == rw.TopLevelName);
                    // Walls whose base or top level name is not found in Levels are skipped.
                    if (baseLevel == null || topLevel == null) continue;
                    // The active elevation must lie within the wall's base-to-top range, bounds
                    // included. A wall therefore shows as hittable on every level it spans.
                    if (elev < baseLevel.Elevation || elev > topLevel.Elevation) continue;
                    // The hit band is HalfMmToMeters of the thickness plus 0.1 on either side of
                    // the centreline. The first wall found in dictionary enumeration order is
                    // returned.
                    double tolerance = WallMath.HalfMmToMeters(rw.ThicknessMm) + 0.1;
                    if (DistanceToSegment(wp, rw.StartX, rw.StartY, rw.EndX, rw.EndY) <= tolerance)
                        return rw.Id;
                }
            }
            return string.Empty;
        }

        private void ShowFoundationDefinitionDialog()
        {
            if (DataContext is not StructurePlansViewModel vm) return;
            // The current drawing command is ended before the dialog opens, so it stays ended even
            // if the dialog is cancelled.
            ExitCurrentDrawingCommand();
            // The dialog is seeded with the current type and thickness plus the remembered width,
            // length and draw reference. Cancelling leaves all of these fields unchanged.
            var dlg = new FoundationDefinitionDialog(_foundationFoundationType, _foundationThicknessMm, _lastFoundationWidthMm, _lastFoundationLengthMm, _lastFoundationDrawReference)
            {
                Owner = Window.GetWindow(this)
            };
            if (dlg.ShowDialog() != true) return;
            _foundationThicknessMm = dlg.ThicknessMm;
            _foundationFoundationType = dlg.FoundationType;
            _foundationWidthMm = dlg.WidthMm;
            _foundationLengthMm = dlg.LengthMm;
            _foundationDrawReference = dlg.DrawReference;
            // The remembered copies feed the next time this dialog opens.
            _lastFoundationWidthMm = dlg.WidthMm;
            _lastFoundationLengthMm = dlg.LengthMm;
            _lastFoundationDrawReference = dlg.DrawReference;
            // Clears every in-progress foundation drawing state, the raft points and the pending
            // start point, so the new tool starts from its first click.
            _isDrawingFoundationRect = false;
            _isDrawingFoundationStrip = false;
            _isDrawingFoundationRaft = false;
            _foundationRaftPolyPoints.Clear();
            _drawingFromPoint = null;
            vm.BeginFoundationDrawing();
            // Any type other than the three named ones falls through to the pile cap wording.
            StatusToolText.Text = _foundationFoundationType switch
            {
                FoundationType.IsolatedFooting => "Tool: Foundation (Isolated) — click to place",
                FoundationType.StripFooting => "Tool: Foundation (Strip) — click start point",
                FoundationType.Raft => "Tool: Foundation (Raft) — click to add points",
                _ => "Tool: Foundation (Pile Cap) — click first corner"
            };
            // Activates the owner window once the modal dialog has closed.
            Window.GetWindow(this)?.Activate();
        }

        private void ShowRetainingWallDefinitionDialog()
        {
            if (DataContext is not StructurePlansViewModel vm) return;
            ExitCurrentDrawingCommand();
            // Every level name is offered to the dialog for choosing the base and top levels.
            var levelNames = vm.Levels.Select(l => l.Name);
            var dlg = new RetainingWallDefinitionDialog(levelNames, _retainingWallThicknessMm,
                _retainingWallBaseLevelName, _retainingWallTopLevelName, _lastRetainingWallDrawReference)
            {
                Owner = Window.GetWindow(this)
            };
            if (dlg.ShowDialog() != true) return;
            _retainingWallThicknessMm = dlg.ThicknessMm;
            _retainingWallBaseLevelName = dlg.BaseLevelName;
            _retainingWallTopLevelName = dlg.TopLevelName;
            _lastRetainingWallDrawReference = dlg.DrawReference;
            _retainingWallDrawReference = dlg.DrawReference;
            // Drops any started line, so the preview stops until a new start point is clicked.
            _isDrawingRetainingWallLine = false;
            vm.BeginRetainingWallDrawing();
            StatusToolText.Text = "Tool: Ret. Wall — click start point";
            Window.GetWindow(this)?.Activate();
        }

        private void ShowPileDefinitionDialog()
        {
            if (DataContext is not StructurePlansViewModel vm) return;
            ExitCurrentDrawingCommand();
            // The dialog is seeded from the remembered diameter, length and level of the last
            // accepted pile.
            var levelNames = vm.Levels.Select(l => l.Name).ToList();
            var dlg = new PileDefinitionDialog(levelNames, _lastPileDiameterMm, _lastPileLengthMm, _lastPileLevelName)
            {
                Owner = Window.GetWindow(this)
            };
            if (dlg.ShowDialog() != true) return;
            _pileDiameterMm = dlg.DiameterMm;
            _pileLengthMm = dlg.LengthMm;
            _pileLevelName = dlg.LevelName;
            _lastPileDiameterMm = dlg.DiameterMm;
            _lastPileLengthMm = dlg.LengthMm;
            _lastPileLevelName = dlg.LevelName;
            // Set only after the dialog is accepted, so a cancelled dialog leaves pile placement
            // off.
            _awaitingPilePlacement = true;
            vm.BeginPileDrawing();
            StatusToolText.Text = "Tool: Pile — click to place";
            Window.GetWindow(this)?.Activate();
        }
    }
}
