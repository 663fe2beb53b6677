/*
 * Runs the click-by-click Rotate, Align, Copy and Move commands on the structure plan.
 * HandleCadCommandClick takes a click's world point and moves a per-tool state machine forward.
 * That state lives in view fields: the base point, the second-point flag, the rotate centre and
 * reference, the align mode and source edge, and the instruction text. DrawPlan runs after every
 * step. When nothing is selected, a click first tries to pick a column, beam or wall through
 * TrySelectAtPoint. GetCadTargets and GetPrimaryAlignTarget turn the selection into type/id pairs,
 * with the multi-selection taking precedence. FindNearestElementLine returns the edge or
 * centerline of one element that lies nearest the click, which Align uses as its source line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DorleVan.Builder.Elements.Beams;
using DorleVan.Builder.Elements.Columns;
using DorleVan.Builder.Elements.Slabs;
using DorleVan.Builder.Geometry.Helpers;
using DorleVan.Builder.Models;
using DorleVan.Builder.ViewModels;

namespace DorleVan.Builder.Views
{
    public partial class StructurePlansView : UserControl
    {
        /// <summary>
        /// If the multi-selection has entries, each one becomes a target and the single-selection
        /// fields are ignored. Otherwise the result holds at most one target, taken from the first
        /// non-empty field in the else-if chain. The list is empty when nothing is selected.
        /// </summary>
        private List<CadTarget> GetCadTargets(StructurePlansViewModel vm)
        {
            var targets = new List<CadTarget>();

            if (_multiSelection.Count > 0)
            {
                foreach (var sel in _multiSelection)
                    targets.Add(new CadTarget(sel.ObjectType, sel.ObjectId));
                return targets;
            }

            // A slab selection is stored as an index into the active level's slab list rather than
            // as an id, so the level name is needed to resolve it. With no active level, the
            // lookup key becomes "".
            var levelName = vm.ActiveLevel?.Name ?? "";

            // Order sets priority: a selected column hides a selected beam, and so on down the
            // chain. If the slab index is negative or past the end of the active level's list, the
            // slab test fails and the chain goes on to openings.
            if (!string.IsNullOrEmpty(_selectedColumnId))
                targets.Add(new CadTarget("Column", _selectedColumnId));
            else if (!string.IsNullOrEmpty(_selectedBeamId))
                targets.Add(new CadTarget("Beam", _selectedBeamId));
            else if (!string.IsNullOrEmpty(_selectedWallId))
                targets.Add(new CadTarget("Wall", _selectedWallId));
            else if (_selectedSlabIndex >= 0 && vm.SlabsByLevel.TryGetValue(levelName, out var slabs) && _selectedSlabIndex < slabs.Count)
            {
                // Slab targets carry the slab's InternalId, not the index, so they match the
                // id-based lookups used for the other types.
                targets.Add(new CadTarget("Slab", slabs[_selectedSlabIndex].Identity.InternalId));
            }
            else if (!string.IsNullOrEmpty(_selectedOpeningId))
                targets.Add(new CadTarget("Opening", _selectedOpeningId));
            else if (!string.IsNullOrEmpty(_selectedFoundationId))
                targets.Add(new CadTarget("Foundation", _selectedFoundationId));
            else if (!string.IsNullOrEmpty(_selectedRetainingWallId))
                targets.Add(new CadTarget("RetainingWall", _selectedRetainingWallId));
            else if (!string.IsNullOrEmpty(_selectedPileId))
                targets.Add(new CadTarget("Pile", _selectedPileId));
            else if (!string.IsNullOrEmpty(_selectedDrawnGridId))
                targets.Add(new CadTarget("DrawnGrid", _selectedDrawnGridId));
            else if (!string.IsNullOrEmpty(_selectedDetailLineId))
                targets.Add(new CadTarget("DetailLine", _selectedDetailLineId));

            return targets;
        }

        /// <summary>Returns the primary selected element used as the Align source.</summary>
        private (string ObjectType, string ObjectId)? GetPrimaryAlignTarget(StructurePlansViewModel vm)
        {
            // With a multi-selection, its first entry is the Align source, whatever the other
            // entries are.
            if (_multiSelection.Count > 0)
                return (_multiSelection[0].ObjectType, _multiSelection[0].ObjectId);

            var levelName = vm.ActiveLevel?.Name ?? "";

            // Uses the same priority order as GetCadTargets, but no pile branch is checked here,
            // so a pile selected alone ends in null.
            if (!string.IsNullOrEmpty(_selectedColumnId))
                return ("Column", _selectedColumnId);
            if (!string.IsNullOrEmpty(_selectedBeamId))
                return ("Beam", _selectedBeamId);
            if (!string.IsNullOrEmpty(_selectedWallId))
                return ("Wall", _selectedWallId);
            if (_selectedSlabIndex >= 0 && vm.SlabsByLevel.TryGetValue(levelName, out var slabs) && _selectedSlabIndex < slabs.Count)
                return ("Slab", slabs[_selectedSlabIndex].Identity.InternalId);
            if (!string.IsNullOrEmpty(_selectedOpeningId))
                return ("Opening", _selectedOpeningId);
            if (!string.IsNullOrEmpty(_selectedFoundationId))
                return ("Foundation", _selectedFoundationId);
            if (!string.IsNullOrEmpty(_selectedRetainingWallId))
                return ("RetainingWall", _selectedRetainingWallId);
            if (!string.IsNullOrEmpty(_selectedDrawnGridId))
                return ("DrawnGrid", _selectedDrawnGridId);
            if (!string.IsNullOrEmpty(_selectedDetailLineId))
                return ("DetailLine", _selectedDetailLineId);

            // Null means nothing usable is selected. HandleCadCommandClick then gets no source
            // line and shows the "no source line found" prompt.
            return null;
        }

        /// <summary>Updates single-object selection from the click.</summary>
        private bool TrySelectAtPoint(Point worldPt, StructurePlansViewModel vm)
        {
            // Only categories that are visible are tested, in the order column, beam, wall, and
            // the first hit wins. Only the matching single-selection field is set. Clearing the
            // multi-selection makes the target helpers fall back to that field. On a miss it
            // returns false and changes nothing.
            if (vm.ShowColumns)
            {
                var hit = HitTestColumn(worldPt, vm);
                if (!string.IsNullOrEmpty(hit))
                {
                    _selectedColumnId = hit;
                    _multiSelection.Clear();
                    return true;
                }
            }
            if (vm.ShowBeams)
            {
                var hit = HitTestBeam(worldPt, vm);
                if (!string.IsNullOrEmpty(hit))
                {
                    _selectedBeamId = hit;
                    _multiSelection.Clear();
                    return true;
                }
            }
            if (vm.ShowWalls)
            {
                var hit = HitTestWall(worldPt, vm);
                if (!string.IsNullOrEmpty(hit))
                {
                    _selectedWallId = hit;
                    _multiSelection.Clear();
                    return true;
                }
            }

            return false;
        }

        private void HandleCadCommandClick(Point worldPt)
        {
            // Clicks are ignored unless the DataContext is the plan view model.
            if (!(DataContext is StructurePlansViewModel vm))
                return;

            // Rotate: base point → reference point → angle point
            if (vm.ActiveTool == StructureTool.Rotate)
            {
                // A first Rotate click with no selection is a selection click. A hit only changes
                // the prompt and does not fix a base point, so the next click becomes the base
                // point.
                if (!_cadBasePoint.HasValue && !HasAnySelection())
                {
                    if (TrySelectAtPoint(worldPt, vm))
                        _cadInstructionText = "Rotate: specify base point";
                    else
                        _cadInstructionText = "Rotate: select objects";

                    DrawPlan();
                    return;
                }

                if (!_cadBasePoint.HasValue)
                {
                    // The base point is kept twice: _cadBasePoint marks progress through the
                    // steps, and _rotateCenterWorld is the centre used in the angle maths.
                    _cadBasePoint = worldPt;
                    _rotateCenterWorld = worldPt;
                    _cadHasSecondPoint = false;
                    _cadInstructionText = "Rotate: specify reference point";
                    DrawPlan();
                    return;
                }

                if (!_cadHasSecondPoint)
                {
                    // A reference point within 1e-6 of the centre gives no direction for Atan2, so
                    // the pick is rejected and the step stays the same.
                    if ((worldPt - _rotateCenterWorld).Length < 1e-6)
                    {
                        _cadInstructionText = "Rotate: reference point cannot equal base point — pick again.";
                        DrawPlan();
                        return;
                    }

                    _cadHasSecondPoint = true;
                    _rotateRefWorld = worldPt;
                    _cadInstructionText = "Rotate: specify angle point";
                    DrawPlan();
                    return;
                }

                // The same check applies to the angle point, because its direction from the centre
                // defines the target angle.
                if ((worldPt - _rotateCenterWorld).Length < 1e-6)
                {
                    _cadInstructionText = "Rotate: target point cannot equal base point — pick again.";
                    DrawPlan();
                    return;
                }

                // The rotation is the angle swept from the reference ray to the target ray about
                // the centre. Example: centre (0,0), reference (10,0) gives angRef 0, and target
                // (0,10) gives angTgt π/2, so rad is π/2. The difference is not normalized, so it
                // can fall anywhere in (−2π, 2π).
                double angRef = Math.Atan2(_rotateRefWorld.Y - _rotateCenterWorld.Y, _rotateRefWorld.X - _rotateCenterWorld.X);
                double angTgt = Math.Atan2(worldPt.Y - _rotateCenterWorld.Y, worldPt.X - _rotateCenterWorld.X);
                double rad = angTgt - angRef;

                ApplyRotateWithUndo(_rotateCenterWorld, rad, vm);

                // The state is reset and the tool goes back to Select, so the next Rotate starts
                // again from the base-point step.
                _cadBasePoint = null;
                _cadHasSecondPoint = false;
                vm.ActiveTool = StructureTool.Select;
                DrawPlan();
                return;
            }

            if (vm.ActiveTool == StructureTool.Align)
            {
                // Align has two phases: while _alignEdgeMode is false the click picks a source
                // line, and once it is true the click picks the target.
                if (!_alignEdgeMode)
                {
                    if (!HasAnySelection())
                    {
                        _cadInstructionText = TrySelectAtPoint(worldPt, vm)
                            ? "Align: click the source line"
                            : "Align: select objects";
                        DrawPlan();
                        return;
                    }

                    // The source line is searched only on the primary element, not on every
                    // selected element.
                    var primary = GetPrimaryAlignTarget(vm);
                    (double x1, double y1, double x2, double y2)? line = primary == null
                        ? null
                        : FindNearestElementLine(worldPt, primary.Value.ObjectType, primary.Value.ObjectId, vm);

                    // A source edge is stored only when a segment lies within the search distance.
                    // Otherwise the mode stays unchanged and the user clicks again.
                    if (line is { } sourceEdge)
                    {
                        _alignEdgeMode = true;
                        _alignSourceEdge = sourceEdge;
                        _cadInstructionText = "Align: specify target line";
                        DrawPlan();
                    }
                    else
                    {
                        _cadInstructionText = "Align: no source line found near that point — click closer to an edge or centerline.";
                        DrawPlan();
                    }

                    return;
                }

                // The mode is cleared before the apply call, so the next Align invocation starts
                // from source picking again. The raw click point is passed as the target.
                _alignEdgeMode = false;
                ApplyAlignTargetPick(_alignSourceEdge, worldPt, vm);
                vm.ActiveTool = StructureTool.Select;
                DrawPlan();
                return;
            }

            // Every other tool that reaches this point is handled as Move unless it is Copy. The
            // first click either selects objects or records the base point.
            if (!_cadBasePoint.HasValue)
            {
                if (!HasAnySelection())
                {
                    if (TrySelectAtPoint(worldPt, vm))
                        _cadInstructionText = vm.ActiveTool == StructureTool.Copy
                            ? "Copy: specify base point"
                            : "Move: specify base point";
                    else
                        _cadInstructionText = vm.ActiveTool == StructureTool.Copy
                            ? "Copy: select objects"
                            : "Move: select objects";
                    DrawPlan();
                    return;
                }

                // A selection must already exist, so this click only records the base point. The
                // objects are not touched until the second point.
                _cadBasePoint = worldPt;
                _cadInstructionText = vm.ActiveTool == StructureTool.Copy
                    ? "Copy: specify target point"
                    : "Move: specify second point";
                DrawPlan();
                return;
            }

            var basePt = _cadBasePoint.Value;
            // The base point is cleared before applying, so the next click starts a new command
            // cycle.
            _cadBasePoint = null;

            // Only the second point goes through OrthoPoint, with the base point as its reference.
            // The base point is used exactly as clicked.
            var target = OrthoPoint(worldPt, basePt);

            if (vm.ActiveTool == StructureTool.Copy)
            {
                // Copy and Move both take the base and target points. Both paths clear the prompt
                // and go back to Select.
                ApplyCopyWithUndo(basePt, target, vm);
                _cadInstructionText = null;
                vm.ActiveTool = StructureTool.Select;
            }
            else
            {
                ApplyMoveWithUndo(basePt, target, vm, "Move");
                _cadInstructionText = null;
                vm.ActiveTool = StructureTool.Select;
            }

            DrawPlan();
        }

        /// <summary>Finds the closest line segment (edge or centerline) for the given element near <paramref name="worldPt"/>.</summary>
        private (double x1, double y1, double x2, double y2)? FindNearestElementLine(
            Point worldPt, string objectType, string objectId, StructurePlansViewModel vm)
        {
            // The level name is used only for detail lines. Every other type is searched across
            // all levels' lists.
            var levelName = vm.ActiveLevel?.Name ?? "";

            // Collect line segments as (x1,y1,x2,y2) for hit testing.
            var segments = new List<(double x1, double y1, double x2, double y2)>();

            switch (objectType)
            {
                case "Column":
                {
                    // The column is found by InternalId in every level, and the first match is
                    // used.
                    var col = vm.ColumnsByLevel.Values.SelectMany(l => l).FirstOrDefault(c => c.Identity.InternalId == objectId);
                    if (col == null) return null;
                    // Circular columns add no outline edges, only centre cross lines sized by
                    // their diameter in both directions.
                    var corners = col.Geometry.Shape == ColumnShape.Circular
                        ? null
                        : WallShapeFactory.RotatedRectEdges(col.Geometry.X, col.Geometry.Y, col.Geometry.WidthMm, col.Geometry.DepthMm, col.Geometry.RotationAngleDegrees);
                    if (corners != null)
                    {
                        foreach (var edge in corners)
                            segments.Add((edge.Start.X, edge.Start.Y, edge.End.X, edge.End.Y));
                    }
                    // Center cross lines (diameter for circular columns)
                    var w = col.Geometry.Shape == ColumnShape.Circular ? col.Geometry.DiameterMm : col.Geometry.WidthMm;
                    var h = col.Geometry.Shape == ColumnShape.Circular ? col.Geometry.DiameterMm : col.Geometry.DepthMm;
                    var corners2 = WallShapeFactory.CenterCrossLines(col.Geometry.X, col.Geometry.Y, w, h, col.Geometry.RotationAngleDegrees);
                    foreach (var e in corners2)
                        segments.Add((e.Start.X, e.Start.Y, e.End.X, e.End.Y));
                    break;
                }
                case "Beam":
                {
                    var beam = vm.BeamsByLevel.Values.SelectMany(l => l).FirstOrDefault(x => x.Identity.InternalId == objectId);
                    if (beam == null) return null;
                    // The corner array is closed into a loop by the wrap index j. With four
                    // corners this gives the edges 0-1, 1-2, 2-3 and 3-0, and then the centerline
                    // is added.
                    var edges = SegmentGeometry.BuildRectangleCorners(beam.Geometry.StartX, beam.Geometry.StartY,
                        beam.Geometry.EndX, beam.Geometry.EndY, beam.Geometry.WidthMm);
                    for (int i = 0; i < edges.Length; i++)
                    {
                        int j = (i + 1) % edges.Length;
                        segments.Add((edges[i].X, edges[i].Y, edges[j].X, edges[j].Y));
                    }
                    // Centerline
                    segments.Add((beam.Geometry.StartX, beam.Geometry.StartY, beam.Geometry.EndX, beam.Geometry.EndY));
                    break;
                }
                // Walls and retaining walls both look up by Id and share the corner and centerline
                // building. Only the source collection differs.
                case "Wall":
                case "RetainingWall":
                {
                    double x1, y1, x2, y2, thick;
                    if (objectType == "Wall")
                    {
                        var wall = vm.WallsByLevel.Values.SelectMany(l => l).FirstOrDefault(x => x.Id == objectId);
                        if (wall == null) return null;
                        x1 = wall.StartX; y1 = wall.StartY; x2 = wall.EndX; y2 = wall.EndY;
                        thick = wall.ThicknessMm;
                    }
                    else
                    {
                        var wall = vm.RetainingWallsByLevel.Values.SelectMany(l => l).FirstOrDefault(x => x.Id == objectId);
                        if (wall == null) return null;
                        x1 = wall.StartX; y1 = wall.StartY; x2 = wall.EndX; y2 = wall.EndY;
                        thick = wall.ThicknessMm;
                    }
                    // The wall outline comes from the start and end points and the thickness, and
                    // the centerline is appended after the closed outline.
                    var edges = WallMath.ComputeCorners(x1, y1, x2, y2, thick);
                    for (int i = 0; i < edges.Length; i++)
                    {
                        int j = (i + 1) % edges.Length;
                        segments.Add((edges[i].X, edges[i].Y, edges[j].X, edges[j].Y));
                    }
                    segments.Add((x1, y1, x2, y2));
                    break;
                }
                case "Slab":
                {
                    var slab = vm.SlabsByLevel.Values.SelectMany(l => l).FirstOrDefault(x => x.Identity.InternalId == objectId);
                    if (slab == null) return null;
                    // Slabs add only their polygon edges, with no centerline.
                    var edges = PolygonGeometry.GetEdges(slab.Geometry.Points);
                    foreach (var e in edges)
                        segments.Add((e.Item1.X, e.Item1.Y, e.Item2.X, e.Item2.Y));
                    break;
                }
                case "Opening":
                {
                    // Openings are found through GetAllOpeningsDistinct over all levels and add
                    // only their polygon edges.
                    var op = GetAllOpeningsDistinct(vm.OpeningsByLevel).FirstOrDefault(x => x.Id == objectId);
                    if (op == null) return null;
                    var edges = PolygonMath.GetEdges(op.Points);
                    foreach (var e in edges)
                        segments.Add((e.Item1.X, e.Item1.Y, e.Item2.X, e.Item2.Y));
                    break;
                }
                case "Foundation":
                {
                    var f = vm.FoundationsByLevel.Values.SelectMany(l => l).FirstOrDefault(x => x.Id == objectId);
                    if (f == null) return null;
                    BuilderPoint[] pts;
                    // A raft uses its polygon only when it has three or more points. Otherwise it
                    // falls through to the rectangle built from X1, Y1, X2, Y2. A strip footing
                    // gets an outline around its line plus that line as a centerline.
                    if (f.FoundationType == FoundationType.Raft && f.PolygonPoints.Count >= 3)
                        pts = f.PolygonPoints.ToArray();
                    else if (f.FoundationType == FoundationType.StripFooting)
                        pts = ShapeGeometry.CreateLineOutline(f.X1, f.Y1, f.X2, f.Y2, f.ThicknessMm);
                    else
                        pts = ShapeGeometry.CreateRectangleCorners(f.X1, f.Y1, f.X2, f.Y2);
                    for (int i = 0; i < pts.Length; i++)
                    {
                        int j = (i + 1) % pts.Length;
                        segments.Add((pts[i].X, pts[i].Y, pts[j].X, pts[j].Y));
                    }
                    if (f.FoundationType == FoundationType.StripFooting)
                        segments.Add((f.X1, f.Y1, f.X2, f.Y2));
                    break;
                }
                case "DrawnGrid":
                {
                    // Drawn grids are not stored per level, so the whole collection is searched
                    // and the grid's single line is the only segment.
                    var g = vm.DrawnGrids.FirstOrDefault(x => x.Id == objectId);
                    if (g == null) return null;
                    segments.Add((g.X1, g.Y1, g.X2, g.Y2));
                    break;
                }
                case "DetailLine":
                {
                    // Detail lines are searched only on the active level, so a line on another
                    // level yields null.
                    if (!vm.DetailLinesByLevel.TryGetValue(levelName, out var lines))
                        return null;
                    var d = lines.FirstOrDefault(x => x.Id == objectId);
                    if (d == null)
                        return null;
                    segments.Add((d.StartX, d.StartY, d.EndX, d.EndY));
                    break;
                }
                // Any type without a case, such as "Pile", yields null.
                default:
                    return null;
            }

            // Find the closest segment to the cursor point.
            double bestDist = 1.0;
            (double x1, double y1, double x2, double y2)? best = null;
            // bestDist starts at 1.0, so only segments closer than one world unit qualify. Because
            // the test is strict, a tie keeps the earlier segment.
            foreach (var (x1, y1, x2, y2) in segments)
            {
                var dx = x2 - x1;
                var dy = y2 - y1;
                var lenSq = dx * dx + dy * dy;
                // Zero-length segments are skipped, which avoids dividing by lenSq.
                if (lenSq < 1e-12) continue;
                // t is the click's projection onto the segment, clamped to [0,1] so the distance
                // is measured to the nearest endpoint beyond the ends. Example: for the segment
                // (0,0)-(10,0), a click at (5,0.4) gives t 0.5 and a distance of 0.4, so it
                // matches. A click at (12,0.5) clamps t to 1 and gives about 2.06, so it does not
                // match.
                var t = Math.Max(0, Math.Min(1, ((worldPt.X - x1) * dx + (worldPt.Y - y1) * dy) / lenSq));
                var projX = x1 + t * dx;
                var projY = y1 + t * dy;
                var dist = Math.Sqrt((worldPt.X - projX) * (worldPt.X - projX) + (worldPt.Y - projY) * (worldPt.Y - projY));
                if (dist < bestDist)
                {
                    bestDist = dist;
                    best = (x1, y1, x2, y2);
                }
            }

            // The result is null when no segment came within the 1.0 limit.
            return best;
        }
    }
}
