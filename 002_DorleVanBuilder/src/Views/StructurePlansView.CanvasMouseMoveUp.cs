/*
 * Handles mouse movement and button release on the plan canvas, covering view panning, edits that
 * drag elements or vertices, rubber-band selection, and snapping for drawing tools. MouseMove
 * checks a fixed chain of modes. The first one that applies updates the model or the preview
 * state, redraws with DrawPlan and returns, so the order of the checks decides which mode wins.
 * The two handlers share the mode flags, so a drag started elsewhere keeps running here until
 * MouseUp clears its flag on left-button release. LostMouseCapture clears panning and the
 * element-drag flags when capture ends.
 */
using System.Linq;

namespace DorleVan.Builder.Views
{
    public partial class StructurePlansView
    {
        // ══════════════════════════════════════════════
        // Mouse Events — Preview + Placement + Panning
        // ══════════════════════════════════════════════

        // ── MouseMove on PlanCanvas ──

        private void PlanCanvas_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Every move first converts the cursor to world coordinates and refreshes the status
            // bar. The modes below then read _hoverWorldPoint, the world point for this event
            // rather than the previous one.
            var screenPoint = e.GetPosition(PlanCanvas);
            _hoverWorldPoint = ScreenToWorld(screenPoint.X, screenPoint.Y);
            UpdateStatusBar();

            // Panning
            if (_isPanning)
            {
                // Panning works in screen pixels. If _panStart was (100,50) and the cursor is now
                // at (104,47), the view matrix is translated by (4,-3).
                var delta = screenPoint - _panStart;
                _viewMatrix.Translate(delta.X, delta.Y);
                // Resetting the start point makes each move apply only its own step, so the offset
                // does not grow over the whole drag.
                _panStart = screenPoint;
                DrawPlan();
                return;
            }

            // Panning is checked before this point, so it still works when no
            // StructurePlansViewModel is bound. Every branch below needs the view model.
            var vm = DataContext as ViewModels.StructurePlansViewModel;
            if (vm == null) return;

            // In PDF move mode the only work is refreshing the snap result and redrawing. The
            // bitmap's position is not changed here.
            if (_isPdfMoveMode && _pdfBitmap is not null)
            {
                // Track mouse for drag reference.
                _snapResult = TryGetSnapPoint(screenPoint, vm);
                DrawPlan();
                return;
            }

            if (_isCadMoveMode)
            {
                _snapResult = TryGetSnapPoint(screenPoint, vm);
                DrawPlan();
                return;
            }

            // ── Beam grip dragging (endpoint handles) ──
            if (_isDraggingBeamGrip && !string.IsNullOrEmpty(_selectedBeamId))
            {
                // The beam is searched on every level by InternalId. If it is not found, the code
                // falls through to the remaining checks instead of returning.
                var beam = vm.BeamsByLevel.Values.SelectMany(list => list)
                    .FirstOrDefault(b => b.Identity.InternalId == _selectedBeamId);
                if (beam != null)
                {
                    // The snap result is refreshed before EffectiveWorldPoint is read, and every
                    // grip, vertex, column and pile drag below keeps that order.
                    _snapResult = TryGetSnapPoint(screenPoint, vm);
                    var wp = EffectiveWorldPoint();
                    // Grip index 0 moves the start point. Any other index moves the end point.
                    if (_beamGripIndex == 0)
                    {
                        beam.Geometry.StartX = wp.X;
                        beam.Geometry.StartY = wp.Y;
                    }
                    else
                    {
                        beam.Geometry.EndX = wp.X;
                        beam.Geometry.EndY = wp.Y;
                    }
                    DrawPlan();
                    return;
                }
            }

            // ── Beam body dragging (whole beam) ──
            if (_isDraggingBeamBody && !string.IsNullOrEmpty(_selectedBeamId))
            {
                var beam = vm.BeamsByLevel.Values.SelectMany(list => list)
                    .FirstOrDefault(b => b.Identity.InternalId == _selectedBeamId);
                if (beam != null)
                {
                    // A body drag keeps the grab offset from the midpoint and moves both ends by
                    // the same amount, without snapping. Example: ends (0,0) and (10,0) give a
                    // midpoint of (5,0). With offset (1,0) and the cursor at (8,2), the new
                    // midpoint is (7,2), so dx=2 and dy=2, and the ends become (2,2) and (12,2).
                    var midX = (beam.Geometry.StartX + beam.Geometry.EndX) / 2.0;
                    var midY = (beam.Geometry.StartY + beam.Geometry.EndY) / 2.0;
                    var newMidX = _hoverWorldPoint.X - _beamBodyDragOffset.X;
                    var newMidY = _hoverWorldPoint.Y - _beamBodyDragOffset.Y;
                    var dx = newMidX - midX;
                    var dy = newMidY - midY;
                    beam.Geometry.StartX += dx;
                    beam.Geometry.StartY += dy;
                    beam.Geometry.EndX += dx;
                    beam.Geometry.EndY += dy;
                    DrawPlan();
                    return;
                }
            }

            // ── Wall grip dragging (endpoint handles) ──
            if (_isDraggingWallGrip && !string.IsNullOrEmpty(_selectedWallId))
            {
                // Walls are found by Id across all levels, and the grip index works as it does for
                // beams.
                var wall = vm.WallsByLevel.Values.SelectMany(list => list)
                    .FirstOrDefault(w => w.Id == _selectedWallId);
                if (wall != null)
                {
                    _snapResult = TryGetSnapPoint(screenPoint, vm);
                    var wp = EffectiveWorldPoint();
                    if (_wallGripIndex == 0)
                    {
                        wall.StartX = wp.X;
                        wall.StartY = wp.Y;
                    }
                    else
                    {
                        wall.EndX = wp.X;
                        wall.EndY = wp.Y;
                    }
                    DrawPlan();
                    return;
                }
            }

            // ── Detail line grip dragging (endpoint handles) ──
            if (_isDraggingDetailLineGrip && !string.IsNullOrEmpty(_selectedDetailLineId))
            {
                // Detail lines are looked up only on the active level. When no level is active,
                // the key is the empty string.
                var lvl = vm.ActiveLevel?.Name ?? string.Empty;
                if (vm.DetailLinesByLevel.TryGetValue(lvl, out var lines))
                {
                    var dline = lines.FirstOrDefault(d => d.Id == _selectedDetailLineId);
                    if (dline != null)
                    {
                        _snapResult = TryGetSnapPoint(screenPoint, vm);
                        var wp = EffectiveWorldPoint();
                        if (_detailLineGripIndex == 0)
                        {
                            dline.StartX = wp.X;
                            dline.StartY = wp.Y;
                        }
                        else
                        {
                            dline.EndX = wp.X;
                            dline.EndY = wp.Y;
                        }
                        DrawPlan();
                        return;
                    }
                }
            }

            // ── Wall body dragging (whole wall) ──
            if (_isDraggingWallBody && !string.IsNullOrEmpty(_selectedWallId))
            {
                // The whole wall is moved with the same midpoint-and-offset arithmetic as the beam
                // body drag, and without snapping.
                var wall = vm.WallsByLevel.Values.SelectMany(list => list)
                    .FirstOrDefault(w => w.Id == _selectedWallId);
                if (wall != null)
                {
                    var midX = (wall.StartX + wall.EndX) / 2.0;
                    var midY = (wall.StartY + wall.EndY) / 2.0;
                    var newMidX = _hoverWorldPoint.X - _wallBodyDragOffset.X;
                    var newMidY = _hoverWorldPoint.Y - _wallBodyDragOffset.Y;
                    var dx = newMidX - midX;
                    var dy = newMidY - midY;
                    wall.StartX += dx;
                    wall.StartY += dy;
                    wall.EndX += dx;
                    wall.EndY += dy;
                    DrawPlan();
                    return;
                }
            }

            // ── Column dragging ──
            if (_isDraggingColumn && !string.IsNullOrEmpty(_selectedColumnId))
            {
                var column = vm.ColumnsByLevel.Values.SelectMany(list => list)
                    .FirstOrDefault(c => c.Identity.InternalId == _selectedColumnId);
                if (column != null)
                {
                    _snapResult = TryGetSnapPoint(screenPoint, vm);
                    var wp = EffectiveWorldPoint();
                    // The grab offset is subtracted so the column does not jump to put its
                    // insertion point under the cursor.
                    column.Geometry.X = wp.X - _columnDragOffset.X;
                    column.Geometry.Y = wp.Y - _columnDragOffset.Y;
                    DrawPlan();
                    return;
                }
            }

            // ── Pile dragging ──
            if (_isDraggingPile && _draggingPile != null)
            {
                // The pile is held by reference in _draggingPile, so no lookup by Id is needed.
                // Only the null check guards this branch.
                _snapResult = TryGetSnapPoint(screenPoint, vm);
                var wp = EffectiveWorldPoint();
                _draggingPile.Geometry.X = wp.X - _pileDragOffset.X;
                _draggingPile.Geometry.Y = wp.Y - _pileDragOffset.Y;
                DrawPlan();
                return;
            }

            // ── Vertex dragging ──
            if (_isDraggingVertex && _selectedSlabIndex >= 0)
            {
                // _selectedSlabIndex indexes into ActiveSlabs. Both it and _dragVertexIndex are
                // bounds-checked before the point is replaced, and an out-of-range index falls
                // through to later checks.
                var slabs = vm.ActiveSlabs;
                if (_selectedSlabIndex < slabs.Count && _dragVertexIndex >= 0)
                {
                    var slab = slabs[_selectedSlabIndex];
                    if (_dragVertexIndex < slab.Geometry.Points.Count)
                    {
                        _snapResult = TryGetSnapPoint(screenPoint, vm);
                        var wp = EffectiveWorldPoint();
                        // The vertex is replaced with a new point with Z set to 0, not changed in
                        // place.
                        slab.Geometry.Points[_dragVertexIndex] = new Models.BuilderPoint(wp.X, wp.Y, 0);
                        DrawPlan();
                        return;
                    }
                }
            }

            // ── Raft polygon vertex dragging ──
            if (_isDraggingVertex && _selectedSlabIndex < 0 && !string.IsNullOrEmpty(_selectedFoundationId))
            {
                // The same vertex flag drives raft polygons, but only when no slab is selected
                // (index below 0). The foundation must be a Raft on the active level.
                var lvlName = vm.ActiveLevel?.Name ?? string.Empty;
                if (vm.FoundationsByLevel.TryGetValue(lvlName, out var fdList))
                {
                    var raft = fdList.FirstOrDefault(x => x.Id == _selectedFoundationId
                                                          && x.FoundationType == Models.FoundationType.Raft);
                    if (raft is not null && _dragVertexIndex >= 0 && _dragVertexIndex < raft.PolygonPoints.Count)
                    {
                        _snapResult = TryGetSnapPoint(screenPoint, vm);
                        var wp = EffectiveWorldPoint();
                        raft.PolygonPoints[_dragVertexIndex] = new Models.BuilderPoint(wp.X, wp.Y, 0);
                        DrawPlan();
                        return;
                    }
                }
            }

            // ── Opening vertex dragging ──
            if (_isDraggingOpeningVertex && !string.IsNullOrEmpty(_selectedOpeningId))
            {
                // Openings are looked up by Id in the set that GetAllOpeningsDistinct returns, and
                // the vertex index must be within that opening's points.
                var openings = GetAllOpeningsDistinct(vm.OpeningsByLevel);
                var opening = openings.FirstOrDefault(op => op.Id == _selectedOpeningId);
                if (opening is not null && _openingVertexDragIndex >= 0 && _openingVertexDragIndex < opening.Points.Count)
                {
                    _snapResult = TryGetSnapPoint(screenPoint, vm);
                    var wp = EffectiveWorldPoint();
                    opening.Points[_openingVertexDragIndex] = new Models.BuilderPoint(wp.X, wp.Y, 0);
                    DrawPlan();
                    return;
                }
            }

            // ── Slab body dragging ──
            if (_isDraggingSlab && _selectedSlabIndex >= 0)
            {
                // The slab is moved so that its first vertex sits at the cursor minus the grab
                // offset. Example: first vertex (2,3), offset (1,1) and cursor (6,6) give a new
                // first vertex of (5,5), so every point shifts by (3,2).
                var slabs = vm.ActiveSlabs;
                if (_selectedSlabIndex < slabs.Count)
                {
                    var slab = slabs[_selectedSlabIndex];
                    var newFirstX = _hoverWorldPoint.X - _slabDragOffset.X;
                    var newFirstY = _hoverWorldPoint.Y - _slabDragOffset.Y;
                    // Points[0] is read, so this step needs a slab with at least one point.
                    var dx = newFirstX - slab.Geometry.Points[0].X;
                    var dy = newFirstY - slab.Geometry.Points[0].Y;
                    for (int i = 0; i < slab.Geometry.Points.Count; i++)
                    {
                        slab.Geometry.Points[i] = new Models.BuilderPoint(
                            slab.Geometry.Points[i].X + dx, slab.Geometry.Points[i].Y + dy, 0);
                    }
                    DrawPlan();
                    return;
                }
            }

            // ── Opening body dragging ──
            if (_isDraggingOpening && _draggingOpening != null && _openingOriginalPoints != null)
            {
                // Each move is measured from the drag start and applied to the snapshot in
                // _openingOriginalPoints, not to the current points, so repeated events do not add
                // up. The loop stops at the shorter of the two point lists.
                var dx = _hoverWorldPoint.X - _openingDragStartWorld.X;
                var dy = _hoverWorldPoint.Y - _openingDragStartWorld.Y;
                for (int i = 0; i < _draggingOpening.Points.Count && i < _openingOriginalPoints.Count; i++)
                {
                    _draggingOpening.Points[i] = new Models.BuilderPoint(
                        _openingOriginalPoints[i].X + dx, _openingOriginalPoints[i].Y + dy, 0);
                }
                DrawPlan();
                return;
            }

            // Rubber-band drag selection
            if (_isDragSelecting)
            {
                // Only the screen end of the selection rectangle is stored here. Setting
                // _didDragSelect tells MouseUp that the pointer actually moved.
                _dragSelectScreenEnd = screenPoint;
                _didDragSelect = true;
                DrawPlan();
                return;
            }

            // PDF calibration and insertion snap to the imported PDF lines only when there are
            // any. Otherwise the check falls through to the general modes.
            if ((_isPdfCalibrating || _isPdfInsertionMode || _isPdfCalibXY) && _pdfWorldLines.Count > 0)
            {
                _snapResult = TryGetPdfSnapPoint(e.GetPosition(PlanCanvas));
                DrawPlan();
                return;
            }

            // Distance and angle measurement only update the snap result and redraw. The points
            // are taken elsewhere.
            if (_isMeasuring)
            {
                var vm3 = DataContext as ViewModels.StructurePlansViewModel;
                if (vm3 is not null)
                {
                    _snapResult = TryGetSnapPoint(e.GetPosition(PlanCanvas), vm3);
                    DrawPlan();
                    return;
                }
            }

            if (_isMeasuringAngle)
            {
                var vm4 = DataContext as ViewModels.StructurePlansViewModel;
                if (vm4 is not null)
                {
                    _snapResult = TryGetSnapPoint(e.GetPosition(PlanCanvas), vm4);
                    DrawPlan();
                    return;
                }
            }

            // Placement and edit tools count whether a drawing flag is set or the active tool is
            // one of those listed. In both cases the snap result is refreshed for the cursor
            // marker.
            if (_awaitingColumnPlacement || _awaitingPilePlacement || _isDrawingGridLine || _isDrawingPoly || _isDrawingOpeningPoly || _isDrawingOpeningRect || _isDrawingRect || _isDrawingBeamLine || _isDrawingWallLine || _isDrawingFoundationRect || _isDrawingFoundationStrip || _isDrawingFoundationRaft || _isDrawingRetainingWallLine || _isDrawingDetailLine
                || vm.ActiveTool == Models.StructureTool.DrawSlab
                || vm.ActiveTool == Models.StructureTool.DrawOpening
                || vm.ActiveTool == Models.StructureTool.DrawBeam
                || vm.ActiveTool == Models.StructureTool.DrawWall
                || vm.ActiveTool == Models.StructureTool.DrawFoundation
                || vm.ActiveTool == Models.StructureTool.DrawRetainingWall
                || vm.ActiveTool == Models.StructureTool.DrawPile
                || vm.ActiveTool == Models.StructureTool.DrawGrid
                || vm.ActiveTool == Models.StructureTool.DrawDetailLine
                || vm.ActiveTool == Models.StructureTool.Move
                || vm.ActiveTool == Models.StructureTool.Copy
                || vm.ActiveTool == Models.StructureTool.Align
                || vm.ActiveTool == Models.StructureTool.Rotate)
            {
                _snapResult = TryGetSnapPoint(screenPoint, vm);

                // Rectangle drawing stores the current corner as the preview end. Plain rectangles
                // and foundation rectangles use separate fields.
                if (_isDrawingRect)
                    _rectPreviewEnd = EffectiveWorldPoint();
                if (_isDrawingFoundationRect)
                    _foundationRectPreviewEnd = EffectiveWorldPoint();

                DrawPlan();
                return;
            }

            // When no mode applies, the snap result is cleared to not-snapped, so an old snap
            // marker does not remain.
            _snapResult = new SnapResult(false, default(System.Windows.Point), "", "");
        }

        // ── MouseUp on PlanCanvas ──

        private void PlanCanvas_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Panning ends only on release of the middle button. Every other mode below ends only
            // when the left button's state is Released, whichever button changed.
            if (_isPanning && e.ChangedButton == System.Windows.Input.MouseButton.Middle)
            {
                // The flag is cleared before capture is released. When capture is lost,
                // LostMouseCapture then finds nothing left to reset.
                _isPanning = false;
                PlanCanvas.ReleaseMouseCapture();
                PlanCanvas.Cursor = GetCommandCursor();
                e.Handled = true;
                return;
            }

            // Ending a PDF drag transforms the PDF world lines and then syncs the PDF state, in
            // that order.
            if (_isDraggingPdf && e.LeftButton == System.Windows.Input.MouseButtonState.Released)
            {
                _isDraggingPdf = false;
                PlanCanvas.ReleaseMouseCapture();
                TransformPdfWorldLines();
                SyncPdfState();
                e.Handled = true;
                return;
            }

            if (_isDraggingBeamGrip || _isDraggingBeamBody)
            {
                // If the left button is still pressed, for example when the right button was
                // released, the beam drag continues. Control then falls through to the later
                // checks.
                if (e.LeftButton == System.Windows.Input.MouseButtonState.Released)
                {
                    _isDraggingBeamGrip = false;
                    _isDraggingBeamBody = false;
                    PlanCanvas.ReleaseMouseCapture();
                    DrawPlan();
                    e.Handled = true;
                    return;
                }
            }

            if (_isDraggingWallGrip || _isDraggingWallBody)
            {
                if (e.LeftButton == System.Windows.Input.MouseButtonState.Released)
                {
                    _isDraggingWallGrip = false;
                    _isDraggingWallBody = false;
                    PlanCanvas.ReleaseMouseCapture();
                    DrawPlan();
                    e.Handled = true;
                    return;
                }
            }

            if (_isDraggingDetailLineGrip && e.LeftButton == System.Windows.Input.MouseButtonState.Released)
            {
                _isDraggingDetailLineGrip = false;
                PlanCanvas.ReleaseMouseCapture();
                DrawPlan();
                e.Handled = true;
                return;
            }

            if (_isDraggingColumn && e.LeftButton == System.Windows.Input.MouseButtonState.Released)
            {
                _isDraggingColumn = false;
                PlanCanvas.ReleaseMouseCapture();
                DrawPlan();
                e.Handled = true;
                return;
            }

            if (_isDraggingPile && e.LeftButton == System.Windows.Input.MouseButtonState.Released)
            {
                _isDraggingPile = false;
                // The pile reference is cleared with the flag, because MouseMove uses it directly.
                _draggingPile = null;
                PlanCanvas.ReleaseMouseCapture();
                DrawPlan();
                e.Handled = true;
                return;
            }

            if (_isDraggingVertex && e.LeftButton == System.Windows.Input.MouseButtonState.Released)
            {
                _isDraggingVertex = false;
                // -1 marks no vertex being dragged. MouseMove's bounds checks reject it.
                _dragVertexIndex = -1;
                PlanCanvas.ReleaseMouseCapture();
                DrawPlan();
                e.Handled = true;
                return;
            }

            if (_isDraggingSlab && e.LeftButton == System.Windows.Input.MouseButtonState.Released)
            {
                _isDraggingSlab = false;
                PlanCanvas.ReleaseMouseCapture();
                DrawPlan();
                e.Handled = true;
                return;
            }

            if (_isDraggingOpeningVertex && e.LeftButton == System.Windows.Input.MouseButtonState.Released)
            {
                _isDraggingOpeningVertex = false;
                _openingVertexDragIndex = -1;
                PlanCanvas.ReleaseMouseCapture();
                DrawPlan();
                e.Handled = true;
                return;
            }

            if (_isDraggingOpening && e.LeftButton == System.Windows.Input.MouseButtonState.Released)
            {
                _isDraggingOpening = false;
                _draggingOpening = null;
                // The snapshot is dropped so the next opening drag must take a new one.
                _openingOriginalPoints = null;
                PlanCanvas.ReleaseMouseCapture();
                DrawPlan();
                e.Handled = true;
                return;
            }

            if (_isDragSelecting && e.LeftButton == System.Windows.Input.MouseButtonState.Released)
            {
                _isDragSelecting = false;
                PlanCanvas.ReleaseMouseCapture();
                // A press and release with no move leaves _didDragSelect false. In that case the
                // selection is cleared instead of running a window selection over an empty
                // rectangle.
                var vm = _didDragSelect ? DataContext as ViewModels.StructurePlansViewModel : null;
                if (vm != null)
                {
                    PerformWindowSelection(vm);
                }
                else
                {
                    ClearAllSelection();
                }
                // The moved flag is reset so the next rubber-band drag starts from false.
                _didDragSelect = false;
                DrawPlan();
                e.Handled = true;
                return;
            }
        }

        private void PlanCanvas_LostMouseCapture(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Panning and element drags are ended here as well as in MouseUp.
            if (_isPanning)
            {
                // LostMouseCapture covers capture ending without the expected MouseUp. It resets
                // panning and restores the command cursor.
                _isPanning = false;
                PlanCanvas.Cursor = GetCommandCursor();
            }

            if (_isDraggingBeamGrip || _isDraggingBeamBody || _isDraggingWallGrip || _isDraggingWallBody
                || _isDraggingDetailLineGrip || _isDraggingColumn || _isDraggingPile || _isDraggingVertex
                || _isDraggingSlab || _isDraggingOpeningVertex || _isDraggingOpening)
            {
                // Every element-drag flag is cleared at once, together with the drag index,
                // reference and snapshot fields. A later MouseMove then cannot keep moving an
                // element.
                _isDraggingBeamGrip = false;
                _isDraggingBeamBody = false;
                _isDraggingWallGrip = false;
                _isDraggingWallBody = false;
                _isDraggingDetailLineGrip = false;
                _isDraggingColumn = false;
                _isDraggingPile = false;
                _draggingPile = null;
                _isDraggingVertex = false;
                _dragVertexIndex = -1;
                _isDraggingSlab = false;
                _isDraggingOpeningVertex = false;
                _openingVertexDragIndex = -1;
                _isDraggingOpening = false;
                _draggingOpening = null;
                _openingOriginalPoints = null;
                DrawPlan();
            }
        }
    }
}
