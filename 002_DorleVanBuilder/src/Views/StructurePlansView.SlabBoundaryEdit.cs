/*
 * Handles selection, deletion, the right-click context menu and the slab boundary edit session on
 * the structure plan canvas. A right-click hit-tests element types in a fixed priority order,
 * makes the hit the single selection unless it is already selected, and opens a menu whose actions
 * call into deletion, beam division, replication or the slab geometry editor. Editing a boundary
 * stores the slab, its index and a snapshot of its points in shared fields; inserting or deleting
 * vertices and redrawing the outline then change the slab's point list directly.
 * FinishSlabBoundaryEdit checks the result with PolygonGeometry.IsSimple and pushes one undo
 * action that can restore the snapshot. Most state changes end with DrawPlan to repaint, but
 * ClearAllSelection and TryInsertBoundaryVertex leave repainting to their callers.
 */
using DorleVan.Builder.Geometry.Helpers;
using DorleVan.Builder.Models;
using DorleVan.Builder.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace DorleVan.Builder.Views;

public partial class StructurePlansView : UserControl
{
    /// <summary>
    /// Resets every single-selection field to its empty value (-1 for the slab index, an empty
    /// string for ids) and empties the multi-selection; it does not repaint, so callers run
    /// DrawPlan themselves.
    /// </summary>
    private void ClearAllSelection()
    {
        _selectedSlabIndex = -1;
        _selectedOpeningId = string.Empty;
        _selectedColumnId = string.Empty;
        _selectedBeamId = string.Empty;
        _selectedWallId = string.Empty;
        _selectedFoundationId = string.Empty;
        _selectedRetainingWallId = string.Empty;
        _selectedPileId = string.Empty;
        _selectedDrawnGridId = string.Empty;
        _selectedDetailLineId = string.Empty;
        _multiSelection.Clear();
    }

    /// <summary>
    /// Makes item the only selection and copies its id into the matching per-type field, so code
    /// that reads those fields sees the same selection. All foundation subtypes share
    /// _selectedFoundationId, and an unknown type is only added to _multiSelection.
    /// </summary>
    private void SetSingleSelection(SelectionItem item)
    {
        ClearAllSelection();
        _multiSelection.Add(item);
        switch (item.ObjectType)
        {
            case "Column": _selectedColumnId = item.ObjectId; break;
            case "Beam": _selectedBeamId = item.ObjectId; break;
            case "Wall": _selectedWallId = item.ObjectId; break;
            case "Opening": _selectedOpeningId = item.ObjectId; break;
            case "Raft":
            case "PileCap":
            case "Foundation":
            case "StripFooting":
            case "IsolatedFooting":
                _selectedFoundationId = item.ObjectId;
                break;
            case "RetainingWall": _selectedRetainingWallId = item.ObjectId; break;
            case "Pile": _selectedPileId = item.ObjectId; break;
            case "DrawnGrid": _selectedDrawnGridId = item.ObjectId; break;
            case "DetailLine": _selectedDetailLineId = item.ObjectId; break;
            case "Slab":
                if (DataContext is StructurePlansViewModel svm)
                {
                    // Slabs are tracked by position in ActiveSlabs rather than by id; if the id is
                    // not found, the index stays at -1 from ClearAllSelection. The index is only
                    // correct while ActiveSlabs keeps its order.
                    int idx = svm.ActiveSlabs.FindIndex(s => s.Identity.InternalId == item.ObjectId);
                    if (idx >= 0) _selectedSlabIndex = idx;
                }
                break;
        }
    }

    /// <summary>
    /// Removes matching elements from the lists of every level, not just the active one, so an id
    /// that appears on several levels is removed from each. An unknown type changes nothing.
    /// </summary>
    private void DeleteById(string type, string id, StructurePlansViewModel vm)
    {
        switch (type)
        {
            case "Beam":
                foreach (var kv in vm.BeamsByLevel) kv.Value.RemoveAll(b => b.Identity.InternalId == id);
                break;
            case "Wall":
                foreach (var kv in vm.WallsByLevel) kv.Value.RemoveAll(w => w.Id == id);
                break;
            case "Column":
                foreach (var kv in vm.ColumnsByLevel) kv.Value.RemoveAll(c => c.Identity.InternalId == id);
                break;
            case "Opening":
                foreach (var kv in vm.OpeningsByLevel) kv.Value.RemoveAll(o => o.Id == id);
                break;
            case "Slab":
                foreach (var kv in vm.SlabsByLevel) kv.Value.RemoveAll(s => s.Identity.InternalId == id);
                break;
            case "Raft":
            case "PileCap":
            case "Foundation":
            case "StripFooting":
            case "IsolatedFooting":
                foreach (var kv in vm.FoundationsByLevel) kv.Value.RemoveAll(f => f.Id == id);
                break;
            case "RetainingWall":
                foreach (var kv in vm.RetainingWallsByLevel) kv.Value.RemoveAll(r => r.Id == id);
                break;
            case "DetailLine":
                foreach (var kv in vm.DetailLinesByLevel) kv.Value.RemoveAll(d => d.Id == id);
                break;
            case "Pile":
                foreach (var kv in vm.PilesByLevel) kv.Value.RemoveAll(p => p.Identity.InternalId == id);
                break;
            case "DrawnGrid":
                // Drawn grids are kept in one flat list instead of per level, and only the first
                // grid with a matching id is removed.
                var gg = vm.DrawnGrids.FirstOrDefault(g => g.Id == id);
                if (gg != null) vm.DrawnGrids.Remove(gg);
                break;
        }
    }

    /// <summary>
    /// Deletes through _multiSelection when it has items and otherwise falls back to the per-type
    /// fields. The selection is cleared afterwards because the deleted ids would otherwise remain
    /// selected.
    /// </summary>
    private void DeleteSelection(StructurePlansViewModel vm)
    {
        if (_multiSelection.Count > 0)
        {
            // Delete from model based on multi-selection
            foreach (var item in _multiSelection.ToList())
            {
                DeleteById(item.ObjectType, item.ObjectId, vm);
            }
        }
        else
        {
            // Fallback to old behavior (sole selection by fields)
            if (!string.IsNullOrEmpty(_selectedBeamId)) foreach (var kv in vm.BeamsByLevel) kv.Value.RemoveAll(b => b.Identity.InternalId == _selectedBeamId);
            if (!string.IsNullOrEmpty(_selectedWallId)) foreach (var kv in vm.WallsByLevel) kv.Value.RemoveAll(w => w.Id == _selectedWallId);
            if (!string.IsNullOrEmpty(_selectedColumnId)) foreach (var kv in vm.ColumnsByLevel) kv.Value.RemoveAll(c => c.Identity.InternalId == _selectedColumnId);
            if (!string.IsNullOrEmpty(_selectedOpeningId)) foreach (var kv in vm.OpeningsByLevel) kv.Value.RemoveAll(o => o.Id == _selectedOpeningId);
            if (!string.IsNullOrEmpty(_selectedFoundationId)) foreach (var kv in vm.FoundationsByLevel) kv.Value.RemoveAll(f => f.Id == _selectedFoundationId);
            if (!string.IsNullOrEmpty(_selectedRetainingWallId)) foreach (var kv in vm.RetainingWallsByLevel) kv.Value.RemoveAll(r => r.Id == _selectedRetainingWallId);
            if (!string.IsNullOrEmpty(_selectedDetailLineId)) foreach (var kv in vm.DetailLinesByLevel) kv.Value.RemoveAll(d => d.Id == _selectedDetailLineId);
            // The slab is removed by index from the active level's list. The bounds check skips
            // the removal if ActiveSlabs has become shorter than the stored index.
            if (_selectedSlabIndex >= 0) { var l = vm.ActiveSlabs; if (_selectedSlabIndex < l.Count) l.RemoveAt(_selectedSlabIndex); }
        }
        ClearAllSelection();
        DrawPlan();
    }

    /// <summary>
    /// Right-click is handled in order of precedence: a boundary edit session first, then any
    /// active tool or drawing mode, then a selection of mixed types. Only after those checks does
    /// the handler hit-test and open the context menu.
    /// </summary>
    private void PlanCanvas_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (DataContext is not StructurePlansViewModel vm) return;

        // While a slab boundary is being edited, right-click cancels a redraw in progress or
        // otherwise resets pending tool state; it never opens the menu.
        if (_isEditingSlabBoundary)
        {
            if (_isRedrawingBoundary) CancelBoundaryRedraw();
            else ResetPendingToolState();
            e.Handled = true;
            return;
        }

        // Any tool other than Select, and any measuring, PDF or placement mode, makes right-click
        // exit that command instead of opening a menu.
        if (vm.ActiveTool != StructureTool.Select || _isMeasuring || _isMeasuringAngle || _isPdfMoveMode || _isPdfCalibXY || _isPdfCalibrating || _isPdfInsertionMode ||
            _isDrawingPoly || _isDrawingRect || _isDrawingOpeningPoly || _isDrawingOpeningRect || _isDrawingBeamLine || _isDrawingWallLine || _isCoreWallDrawing ||
            _isDrawingFoundationRect || _isDrawingFoundationStrip || _isDrawingFoundationRaft || _isDrawingRetainingWallLine || _isDrawingGridLine || _isDrawingDetailLine ||
            _awaitingColumnPlacement || _awaitingPilePlacement)
        {
            ExitCurrentDrawingCommand();
            e.Handled = true;
            return;
        }

        // Simplified logic: if we have 2+ selected and mixed types, do nothing. Otherwise proceed.
        if (_multiSelection.Count > 0)
        {
            // If the selection holds more than one object type, the click is consumed and nothing
            // else happens.
            if (_multiSelection.Select(x => x.ObjectType).Distinct().Count() > 1)
            {
                // Mixed types right-clicked: do nothing as requested.
                e.Handled = true;
                return;
            }
        }

        var canvasPoint = e.GetPosition(PlanCanvas);
        // The canvas pixel position is converted to world coordinates because the hit-test helpers
        // take model points.
        var modelPoint = ScreenToWorld(canvasPoint);
        SelectionItem? found = null;

        // The first hit wins, tested in this order: columns, beams, walls, openings, slabs,
        // retaining walls, foundations, piles, detail lines and drawn grids. A column lying over a
        // slab is therefore picked before the slab. Piles and detail lines are tested without a
        // visibility check.
        if (vm.ShowColumns)
        {
            string id = HitTestColumn(modelPoint, vm);
            if (!string.IsNullOrEmpty(id)) found = new SelectionItem("Column", id, vm.ActiveLevel?.Name ?? "");
        }
        if (found == null && vm.ShowBeams)
        {
            string id = HitTestBeam(modelPoint, vm);
            if (!string.IsNullOrEmpty(id)) found = new SelectionItem("Beam", id, vm.ActiveLevel?.Name ?? "");
        }
        if (found == null && vm.ShowWalls)
        {
            string id = HitTestWall(modelPoint, vm);
            if (!string.IsNullOrEmpty(id)) found = new SelectionItem("Wall", id, vm.ActiveLevel?.Name ?? "");
        }
        if (found == null && vm.ShowOpenings)
        {
            string id = HitTestOpening(modelPoint, vm);
            if (!string.IsNullOrEmpty(id)) found = new SelectionItem("Opening", id, vm.ActiveLevel?.Name ?? "");
        }
        if (found == null && vm.ShowSlabs)
        {
            int idx = HitTestSlab(modelPoint, vm.ActiveSlabs);
            if (idx >= 0) found = new SelectionItem("Slab", vm.ActiveSlabs[idx].Identity.InternalId, vm.ActiveLevel?.Name ?? "");
        }
        if (found == null && vm.ShowRetainingWalls)
        {
            string id = HitTestRetainingWall(modelPoint, vm);
            if (!string.IsNullOrEmpty(id)) found = new SelectionItem("RetainingWall", id, vm.ActiveLevel?.Name ?? "");
        }
        if (found == null && vm.ShowFoundations)
        {
            string fId = HitTestFoundation(modelPoint, vm);
            if (!string.IsNullOrEmpty(fId))
            {
                // The type string comes from FoundationType on the matching object in the active
                // level's list. It stays "Foundation" if that level has no list or the id is not
                // in it.
                string ftype = "Foundation";
                string lvl = vm.ActiveLevel?.Name ?? string.Empty;
                if (vm.FoundationsByLevel.TryGetValue(lvl, out var fl))
                {
                    var fobj = fl.FirstOrDefault(x => x.Id == fId);
                    if (fobj != null) ftype = fobj.FoundationType.ToString();
                }
                found = new SelectionItem(ftype, fId, vm.ActiveLevel?.Name ?? "");
            }
        }
        if (found == null)
        {
            string id = HitTestPile(modelPoint, vm);
            if (!string.IsNullOrEmpty(id)) found = new SelectionItem("Pile", id, vm.ActiveLevel?.Name ?? "");
        }
        if (found == null)
        {
            var dl = HitTestDetailLine(modelPoint, vm);
            if (dl != null) found = new SelectionItem("DetailLine", dl.Id, vm.ActiveLevel?.Name ?? "");
        }
        if (found == null && vm.ShowDrawnGrids)
        {
            string id = HitTestDrawnGrid(modelPoint, vm);
            if (!string.IsNullOrEmpty(id)) found = new SelectionItem("DrawnGrid", id, vm.ActiveLevel?.Name ?? "");
        }

        if (found == null) return; // clicked empty canvas, do nothing

        // Right-clicking an element that is already selected keeps the whole selection, so menu
        // actions apply to all of it. Clicking any other element replaces the selection with that
        // one element.
        if (!_multiSelection.Any(s => s.ObjectId == found.ObjectId))
        {
            SetSingleSelection(found);
            DrawPlan();
        }

        // A new menu is built on every right-click; each action lambda captures this click's vm
        // and found.
        var cm = new ContextMenu
        {
            Background = new SolidColorBrush(Color.FromRgb(10, 21, 32)),
            BorderBrush = new SolidColorBrush(Color.FromRgb(30, 48, 72)),
            BorderThickness = new Thickness(1),
            Foreground = new SolidColorBrush(Color.FromRgb(234, 242, 255))
        };

        cm.Items.Add(MakeMenuItem("Select Similar in Active View", () => OnSelectSimilarActiveView(vm)));
        cm.Items.Add(MakeMenuItem("Select Similar in Entire Project", () => OnSelectSimilarEntireProject(vm)));
        cm.Items.Add(new Separator { Background = new SolidColorBrush(Color.FromRgb(30, 48, 72)) });
        cm.Items.Add(MakeMenuItem("Replicate...", () => OnReplicate(vm)));

        if (found.ObjectType == "Beam")
        {
            // The beam commands receive the clicked beam's id, not the whole selection.
            cm.Items.Add(MakeMenuItem("Divide Beam with Columns", () => OnDivideBeamWithColumns(vm, found.ObjectId)));
            cm.Items.Add(MakeMenuItem("Divide Beam with Walls", () => OnDivideBeamWithWalls(vm, found.ObjectId)));
        }
        // Edit Geometry is offered only when at most one item is selected, because the edit
        // session works on one slab through _editSlab.
        if (found.ObjectType == "Slab" && _multiSelection.Count <= 1)
            cm.Items.Add(MakeMenuItem("Edit Geometry", () => OnEditSlabGeometry(vm, found.ObjectId)));

        cm.Items.Add(new Separator { Background = new SolidColorBrush(Color.FromRgb(30, 48, 72)) });
        cm.Items.Add(MakeMenuItem("Delete", () => DeleteSelection(vm)));

        cm.PlacementTarget = PlanCanvas;
        // MousePoint opens the menu at the cursor; marking the event handled keeps it from being
        // processed further.
        cm.Placement = PlacementMode.MousePoint;
        cm.IsOpen = true;
        e.Handled = true;
    }

    /// <summary>
    /// Creates a menu item styled to match the dark menu; its Click handler ignores the event
    /// arguments and runs action.
    /// </summary>
    private static MenuItem MakeMenuItem(string header, Action action)
    {
        var m = new MenuItem
        {
            Header = header,
            Background = Brushes.Transparent,
            Foreground = new SolidColorBrush(Color.FromRgb(234, 242, 255)),
            Padding = new Thickness(10, 4, 10, 4),
            FontSize = 12
        };
        m.Click += (_, _) => action();
        return m;
    }

    /// <summary>
    /// Starts the boundary edit session for the slab with this InternalId in ActiveSlabs. The
    /// session does not start if the slab is not found or has fewer than 3 vertices.
    /// </summary>
    private void OnEditSlabGeometry(StructurePlansViewModel vm, string slabId)
    {
        var slabs = vm.ActiveSlabs;
        int idx = slabs.FindIndex(s => s.Identity.InternalId == slabId);
        if (idx < 0) return;

        var s = slabs[idx];
        if (s.Geometry.Points.Count < 3)
        {
            DorleVanDialog.Show("This slab has no editable boundary (fewer than 3 vertices).", "Edit Slab Boundary", MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        ClearAllSelection();
        _selectedSlabIndex = idx;
        _isEditingSlabBoundary = true;
        _isRedrawingBoundary = false;
        _editSlabIndex = idx;
        _editSlab = s;
        // The snapshot is a separate list, so later Insert and RemoveAt calls on the slab's own
        // list do not change it; undo restores from it.
        _editOriginalPoints = new List<BuilderPoint>(s.Geometry.Points);
        _editSelectedVertex = -1;
        _cadInstructionText = BoundaryEditInstruction;
        PlanCanvas.Cursor = GetCommandCursor();
        DrawPlan();
    }

    /// <summary>
    /// Commits the in-progress boundary edit: validates the polygon, applies
    /// the edited points and pushes one undo action.
    /// </summary>
    private void FinishSlabBoundaryEdit()
    {
        var slab = _editSlab;
        if (slab == null) { ResetPendingToolState(); return; }

        // If validation fails, the dialog is shown and the session stays open with all edit state
        // unchanged, so the user can keep adjusting.
        if (!PolygonGeometry.IsSimple(slab.Geometry.Points))
        {
            DorleVanDialog.Show("The boundary must be a simple closed polygon: at least 3 points, a non-zero area, and no self-intersecting edges. Adjust or redraw the boundary and try again, or press Esc to cancel.", "Edit Slab Boundary", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        // The undo and redo closures capture these two lists and rebuild fresh BuilderPoint lists
        // with Z = 0 from them each time, so later edits to the slab's list do not change the
        // history. Without a snapshot, the original falls back to the current points and undo then
        // restores the same shape.
        var editedCopy = new List<BuilderPoint>(slab.Geometry.Points);
        var originalCopy = _editOriginalPoints ?? new List<BuilderPoint>(slab.Geometry.Points);

        void ApplyEditedPoints()
        {
            slab.Geometry.Points = editedCopy.Select(p => new BuilderPoint(p.X, p.Y, 0)).ToList();
        }

        void UndoPointsEdit()
        {
            slab.Geometry.Points = originalCopy.Select(p => new BuilderPoint(p.X, p.Y, 0)).ToList();
            DrawPlan();
        }

        void RedoPointsEdit()
        {
            ApplyEditedPoints();
            DrawPlan();
        }

        // Applying once here gives the slab a fresh list in place of the list that was edited
        // during the session.
        ApplyEditedPoints();

        // Every edit and redraw flag is cleared before the undo action is pushed, which ends the
        // session even if the action is replayed later. Undo and redo capture the slab object
        // itself, not its index.
        _isEditingSlabBoundary = false;
        _isRedrawingBoundary = false;
        _isDrawingPoly = false;
        _polyPoints.Clear();
        _drawingFromPoint = null;
        _editSlab = null;
        _editSlabIndex = -1;
        _editOriginalPoints = null;
        _editSelectedVertex = -1;
        _cadInstructionText = null;

        PushUndoAction(new DelegateUndoRedoAction("Edit Slab Boundary", UndoPointsEdit, RedoPointsEdit));
        PlanCanvas.Cursor = System.Windows.Input.Cursors.Arrow;
        DrawPlan();
    }

    // Inserts a boundary vertex on the closest edge of the edited slab to the
    // click position (within a small pixel tolerance), updates
    // _editSelectedVertex to the newly inserted vertex. Returns false if the
    // click wasn't near any edge.
    private bool TryInsertBoundaryVertex(System.Windows.Point screenPt)
    {
        // For each edge, the click's world point is projected onto the segment and the projection
        // is converted back to screen space, so the 8-pixel tolerance does not depend on zoom. For
        // example, with edge (0,0)-(10,0) and a click at world (4,3), t = (4·10 + 3·0) / 100 = 0.4
        // and the projection is (4,0).
        if (_editSlab == null) return false;
        var pts = _editSlab.Geometry.Points;
        if (pts.Count < 2) return false;

        var worldPt = ScreenToWorld(screenPt);
        var edges = PolygonGeometry.GetEdges(pts);
        int bestInsertAfter = -1;
        double bestDist = double.MaxValue;
        System.Windows.Point bestProjection = default;
        for (int i = 0; i < edges.Length; i++)
        {
            var a = edges[i].Item1; var b = edges[i].Item2;
            double ex = b.X - a.X; double ey = b.Y - a.Y;
            double len2 = ex * ex + ey * ey;
            // Zero-length edges are skipped to avoid dividing by len2. If every edge is
            // zero-length, bestInsertAfter stays -1 and the method returns false.
            if (len2 < 1e-12) continue;
            // Clamping t to [0,1] keeps the projection on the segment, so a click beyond an end
            // maps to that end point.
            double t = System.Math.Clamp(((worldPt.X - a.X) * ex + (worldPt.Y - a.Y) * ey) / len2, 0, 1);
            var proj = new System.Windows.Point(a.X + ex * t, a.Y + ey * t);
            double d = (screenPt - WorldToScreen(proj.X, proj.Y)).Length;
            if (d < bestDist)
            {
                bestDist = d;
                bestInsertAfter = i;
                bestProjection = proj;
            }
        }
        if (bestInsertAfter < 0 || bestDist > 8) return false;

        // The new vertex goes at index i + 1, right after the edge's index, and becomes the
        // selected vertex. The caller is responsible for repainting.
        pts.Insert(bestInsertAfter + 1, new BuilderPoint(bestProjection.X, bestProjection.Y, 0));
        _editSelectedVertex = bestInsertAfter + 1;
        return true;
    }

    // Deletes the selected boundary vertex, keeping at least 3 vertices.
    // Updates _editSelectedVertex accordingly.
    private void DeleteSelectedBoundaryVertex()
    {
        if (_editSlab == null) return;
        var pts = _editSlab.Geometry.Points;
        // An out-of-range or unset selected vertex is ignored. The 3-vertex minimum is reported in
        // the status bar instead of a dialog.
        if (_editSelectedVertex < 0 || _editSelectedVertex >= pts.Count) return;
        if (pts.Count <= 3) { StatusToolText.Text = "Cannot delete — a slab boundary needs at least 3 vertices."; return; }

        pts.RemoveAt(_editSelectedVertex);
        _editSelectedVertex = -1;
        DrawPlan();
    }

    // ----- Redraw boundary -----
    //
    // Full boundary replacement with the polyline tool; Esc or right-click
    // cancels the redraw and keeps the current boundary.

    private void StartBoundaryRedraw()
    {
        // Any partial polyline is discarded and _isDrawingPoly is cleared so the next click starts
        // a new outline. The slab's points are not touched until CommitBoundaryRedraw.
        _isRedrawingBoundary = true;
        _isDrawingPoly = false;
        _polyPoints.Clear();
        _drawingFromPoint = null;
        _editSelectedVertex = -1;
        _cadInstructionText = "Redraw Boundary: click to place points • double-click or click the first point to close • Esc cancels redraw";
        PlanCanvas.Cursor = GetCommandCursor();
        DrawPlan();
    }

    // The first click starts the outline; double-click or a click near the
    // first vertex closes it; other clicks add an orthogonalized vertex.
    private void HandleBoundaryRedrawClick(System.Windows.Point screenPt, System.Windows.Input.MouseButtonEventArgs e)
    {
        // The first click is stored as given; each later vertex is passed through OrthoPoint
        // relative to the previous vertex.
        var effective = EffectiveWorldPoint();
        if (!_isDrawingPoly)
        {
            _polyPoints.Clear();
            _polyPoints.Add(effective);
            _isDrawingPoly = true;
            _drawingFromPoint = effective;
            DrawPlan();
            return;
        }

        // Closing needs at least 3 points. With fewer, a double-click is treated as an ordinary
        // click that adds a vertex.
        if (e.ClickCount == 2 && _polyPoints.Count >= 3)
        {
            CommitBoundaryRedraw();
            return;
        }

        if (_polyPoints.Count >= 3)
        {
            var startScreen = WorldToScreen(_polyPoints[0].X, _polyPoints[0].Y);
            // A click within 15 screen pixels of the first vertex closes the outline without
            // adding that click as a vertex; the closing edge back to the start is implied.
            if ((screenPt - startScreen).Length < 15)
            {
                CommitBoundaryRedraw();
                return;
            }
        }

        var previous = new Point(_polyPoints[^1].X, _polyPoints[^1].Y);
        var next = OrthoPoint(effective, previous);
        _polyPoints.Add(next);
        _drawingFromPoint = next;
        DrawPlan();
    }

    // Replaces the edited slab's points with the redrawn outline and returns
    // to the boundary edit session.
    private void CommitBoundaryRedraw()
    {
        // The outline replaces the boundary only if it has at least 3 points; otherwise the old
        // boundary stays but the session still returns to edit mode. The new outline is validated
        // later, in FinishSlabBoundaryEdit.
        if (_editSlab != null && _polyPoints.Count >= 3)
        {
            _editSlab.Geometry.Points = _polyPoints.Select(p => new BuilderPoint(p.X, p.Y, 0)).ToList();
        }

        _isRedrawingBoundary = false;
        _isDrawingPoly = false;
        _polyPoints.Clear();
        _drawingFromPoint = null;
        _editSelectedVertex = -1;
        _cadInstructionText = BoundaryEditInstruction;
        DrawPlan();
    }

    /// <summary>
    /// Discards the partial outline and returns to edit mode; the slab keeps the boundary it had
    /// when the redraw started.
    /// </summary>
    private void CancelBoundaryRedraw()
    {
        _isRedrawingBoundary = false;
        _isDrawingPoly = false;
        _polyPoints.Clear();
        _drawingFromPoint = null;
        _cadInstructionText = BoundaryEditInstruction;
        DrawPlan();
    }
}
