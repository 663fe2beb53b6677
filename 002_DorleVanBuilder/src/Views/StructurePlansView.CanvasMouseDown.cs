/*
 * Handles mouse presses on the plan canvas as a priority chain. Middle-button panning comes first.
 * Next come the modal states: quick measure, angle measure, the PDF calibration, insertion and
 * move steps, CAD move and enquire, slab-boundary editing and column placement. After those come
 * the drawing tools, the Move/Copy/Rotate/Align commands and finally Select. Each branch returns
 * once it has handled the click, so a modal state always beats whatever ActiveTool is set.
 * Multi-click tools keep a flag or step number and a start point in fields shared with the rest of
 * the partial class, commit on a later click, and call DrawPlan to repaint.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using DorleVan.Builder.Elements.Columns;
using DorleVan.Builder.Elements.Common;
using DorleVan.Builder.Elements.Piles;
using DorleVan.Builder.Elements.Slabs;
using DorleVan.Builder.Models;
using DorleVan.Builder.Models.Cad;
using DorleVan.Builder.ViewModels;
using Point = System.Windows.Point;
using UserControl = System.Windows.Controls.UserControl;
#nullable enable
namespace DorleVan.Builder.Views;
public partial class StructurePlansView : UserControl, IComponentConnector
{
    /// <summary>
    /// Runs once for each mouse press on PlanCanvas. The branches are tested top to bottom and the
    /// first one that matches consumes the click. When adding a mode, place it according to which
    /// existing states it must override.
    /// </summary>
    private void PlanCanvas_MouseDown(object? sender, MouseButtonEventArgs e)
    {
        // Focus is taken on every press, before any branch, so the canvas also receives keyboard
        // input (the status prompts below tell the user to press Esc to finish a chain).
        PlanCanvas.Focus();
        // Panning is tested before the view-model check, so it works even when DataContext is not
        // a StructurePlansViewModel. Mouse capture keeps move and release events coming to the
        // canvas while the pointer is outside it. _userAdjustedView records that the view was
        // moved by hand.
        if (e.ChangedButton == MouseButton.Middle)
        {
            _panStart      = e.GetPosition(PlanCanvas);
            _isPanning     = true;
            _userAdjustedView = true;
            PlanCanvas.CaptureMouse();
            PlanCanvas.Cursor = Cursors.Hand;
            e.Handled      = true;
            return;
        }

        // Every branch below reads tool state or element collections from the view model. Without
        // one, a non-middle click does nothing.
        if (DataContext is not StructurePlansViewModel vm) return;

        // The click is converted once. clickPos, in screen pixels, serves grip tests and
        // close-to-start distances; clickWorld serves the element hit tests in Select mode. Some
        // branches recompute the same values locally.
        var clickPos   = e.GetPosition(PlanCanvas);
        var clickWorld = ScreenToWorld(clickPos);

        // ─── Quickmeasure click mode ─────────────────────────────────────────
        if (_isMeasuring && e.LeftButton == MouseButtonState.Pressed)
        {
            var mcscreenPos = e.GetPosition(PlanCanvas);
            var mworldPos   = ScreenToWorld(mcscreenPos);
            // The snapped point wins over the raw cursor position. For example, a raw position of
            // (2004, 2997) with a snap to a corner at (2000, 3000) stores (2000, 3000). The snap
            // is then cleared so the next click cannot reuse a snap found for this one. The modal
            // branches below repeat this pattern.
            var msnapPt     = _snapResult.HasSnap ? _snapResult.WorldPoint : mworldPos;
            _snapResult     = new SnapResult(false, default, "", "");

            // Two-click cycle. Step 0 stores the first point. Step 1 appends a MeasureLine from
            // that point to this click and returns to step 0, so finished lines accumulate in
            // _measureLines across many pairs of clicks.
            if (_measureStep == 0)
            {
                _measureWorld1 = msnapPt;
                _measureStep   = 1;
            }
            else
            {
                _measureLines.Add(new MeasureLine(_measureWorld1, msnapPt));
                _measureStep = 0;
            }

            DrawPlan();
            e.Handled = true;
            return;
        }

        // ─── Measure Angle click mode ─────────────────────────────────────────
        if (_isMeasuringAngle && e.LeftButton == MouseButtonState.Pressed)
        {
            var maScreenPos = e.GetPosition(PlanCanvas);
            var maWorldPos  = ScreenToWorld(maScreenPos);
            var maSnapPt    = _snapResult.HasSnap ? _snapResult.WorldPoint : maWorldPos;
            _snapResult     = new SnapResult(false, default, "", "");

            // Three clicks in a fixed order: vertex, first arm point, second arm point. The prompt
            // set in each case describes the next click expected. The annotation receives the
            // vertex as its middle argument, between the two arm points.
            switch (_measureAngleStep)
            {
                case 0:
                    _measureAngleVertex = maSnapPt;
                    _measureAngleStep   = 1;
                    _cadInstructionText = "Angle: specify first point";
                    break;
                case 1:
                    _measureAngleP1   = maSnapPt;
                    _measureAngleStep = 2;
                    _cadInstructionText = "Angle: specify second point";
                    break;
                case 2:
                    _measureAngleAnnotations.Add(
                        new MeasureAngleAnnotation(_measureAngleP1, _measureAngleVertex, maSnapPt));
                    _measureAngleStep   = 0;
                    _cadInstructionText = "Angle: specify vertex point";
                    break;
            }

            DrawPlan();
            e.Handled = true;
            return;
        }

        // ─── PDF round-trip calibration (2-point XY) ─────────────────────────
        if (_isPdfCalibXY && _pdfBitmap != null && e.LeftButton == MouseButtonState.Pressed)
        {
            var xyScreenPos = e.GetPosition(PlanCanvas);
            var xyWorldPos  = ScreenToWorld(xyScreenPos);
            var xySnapPt    = _snapResult.HasSnap ? _snapResult.WorldPoint : xyWorldPos;
            _snapResult     = new SnapResult(false, default, "", "");

            // The XY calibration walks steps 1 to 4: two points along X, then two along Y. The
            // step is set to 1 elsewhere when the mode starts. At step 0 no case matches, so the
            // click is only consumed.
            switch (_pdfCalibXYStep)
            {
                case 1:
                    _pdfCalibXY_XP1 = xySnapPt;
                    _pdfCalibXYStep = 2;
                    break;
                case 2:
                    _pdfCalibXY_XP2 = xySnapPt;
                    _pdfCalibXYStep = 3;
                    break;
                case 3:
                    _pdfCalibXY_YP1 = xySnapPt;
                    _pdfCalibXYStep = 4;
                    break;
                case 4:
                    // The last point ends the mode and zeroes the step before the redraw and
                    // before ApplyPdfXYCalibration. The calibration therefore runs with all four
                    // points stored in _pdfCalibXY_XP1.._pdfCalibXY_YP2 and with the mode already
                    // off.
                    _pdfCalibXY_YP2 = xySnapPt;
                    _isPdfCalibXY   = false;
                    _pdfCalibXYStep = 0;
                    DrawPlan();
                    ApplyPdfXYCalibration();
                    break;
            }

            // After case 4 the step is 0 and the plan was just redrawn inside the case, so this
            // skips a second repaint. Steps 1 to 3 redraw here to show the newly picked point.
            if (_pdfCalibXYStep != 0)
                DrawPlan();

            e.Handled = true;
            return;
        }

        // ─── PDF scale-calibration click (2-point, legacy) ────────────────────
        if (_isPdfCalibrating && _pdfBitmap != null && e.LeftButton == MouseButtonState.Pressed)
        {
            var calibScreenPos = e.GetPosition(PlanCanvas);
            var calibWorldPos  = ScreenToWorld(calibScreenPos);
            var calibSnapPt    = _snapResult.HasSnap ? _snapResult.WorldPoint : calibWorldPos;
            _snapResult        = new SnapResult(false, default, "", "");

            // Legacy calibration uses steps 1 and 2. The second click turns the mode off, redraws,
            // and only then opens the dialog, which works from _pdfCalibWorld1 and
            // _pdfCalibWorld2.
            if (_pdfCalibStep == 1)
            {
                _pdfCalibWorld1 = calibSnapPt;
                _pdfCalibStep   = 2;
                DrawPlan();
            }
            else if (_pdfCalibStep == 2)
            {
                _pdfCalibWorld2      = calibSnapPt;
                _isPdfCalibrating    = false;
                _pdfCalibStep        = 0;
                DrawPlan();
                ShowPdfCalibrationDialog();
            }

            e.Handled = true;
            return;
        }

        // ─── PDF insertion click ──────────────────────────────────────────────
        if (_isPdfInsertionMode && _pdfBitmap != null && e.LeftButton == MouseButtonState.Pressed)
        {
            var insertScreenPos = e.GetPosition(PlanCanvas);
            var insertWorldPos  = ScreenToWorld(insertScreenPos);
            var insertSnapPt    = _snapResult.HasSnap ? _snapResult.WorldPoint : insertWorldPos;
            _snapResult         = new SnapResult(false, default, "", "");

            // Insertion takes dorlevan: the mode and cursor are reset before the dialog opens with
            // the snapped point.
            _isPdfInsertionMode = false;
            PlanCanvas.Cursor   = Cursors.Arrow;
            DrawPlan();
            // The insertion point goes to the dialog as an argument rather than through a field,
            // so this single click is all the mode needs.
            ShowPdfInsertionDialog(insertSnapPt);
            e.Handled = true;
            return;
        }

        // ─── PDF Move click ───────────────────────────────────────────────────
        if (_isPdfMoveMode && _pdfBitmap != null && e.LeftButton == MouseButtonState.Pressed)
        {
            // This branch takes its point from EffectiveWorldPoint instead of the inline snap
            // check used by the branches above, then clears the snap in the same way.
            var worldPos = EffectiveWorldPoint();
            _snapResult  = new SnapResult(false, default, "", "");

            if (_pdfMoveStep == 1)
            {
                // First click: record base point
                _pdfMoveBase = worldPos;
                _pdfMoveStep = 2;
                StatusToolText.Text = "Move PDF: pick target point";
                DrawPlan();
            }
            else if (_pdfMoveStep == 2)
            {
                // Second click: apply translation to Origin fields + world geometry
                var dx = worldPos.X - _pdfMoveBase.X;
                var dy = worldPos.Y - _pdfMoveBase.Y;
                // For example, a base at (1000, 500) and a target at (1300, 200) give dx = 300 and
                // dy = -300, and both are added to the PDF origin. The origin is updated before
                // TransformPdfWorldLines and SyncPdfState run. The mode, step and cursor are reset
                // only after that.
                _pdfOriginX += dx;
                _pdfOriginY += dy;
                TransformPdfWorldLines();
                SyncPdfState();
                _isPdfMoveMode      = false;
                _pdfMoveStep        = 0;
                PlanCanvas.Cursor   = Cursors.Arrow;
                DrawPlan();
            }

            e.Handled = true;
            return;
        }

        // ─── CAD Move settings mode (two-step rubber-band) ───────────────────
        if (_isCadMoveMode && e.LeftButton == MouseButtonState.Pressed)
        {
            // The CAD state is read first. If it is null, the move mode is abandoned and the click
            // consumed, so a half-finished move cannot continue without a state to offset.
            var ref_ = CadStateOrNull;
            var worldPos = EffectiveWorldPoint();
            _snapResult = new SnapResult(false, default, "", "");
            if (ref_ == null) { _isCadMoveMode = false; _cadMoveStep = 0; e.Handled = true; return; }

            if (_cadMoveStep == 1)
            {
                _cadMoveBase        = worldPos;
                _cadMoveStep        = 2;
                _cadInstructionText = "Move CAD: pick target point";
                UpdateStatusBar();
                DrawPlan();
            }
            else if (_cadMoveStep == 2)
            {
                // The offsets accumulate with +=. A first move of (+500, 0) followed by a second
                // of (0, +200) leaves a total offset of (500, 200) rather than replacing the first
                // move.
                ref_.MoveOffsetX += worldPos.X - _cadMoveBase.X;
                ref_.MoveOffsetY += worldPos.Y - _cadMoveBase.Y;
                _isCadMoveMode      = false;
                _cadMoveStep        = 0;
                _cadInstructionText = null;
                PlanCanvas.Cursor   = Cursors.Arrow;
                UpdateStatusBar();
                DrawPlan();
            }

            e.Handled = true;
            return;
        }

        // ─── CAD Layer Enquire mode ───────────────────────────────────────────
        if (_isCadEnquireMode && e.LeftButton == MouseButtonState.Pressed)
        {
            // Enquire uses the raw cursor position and ignores any snap point, but still clears
            // the snap like the other modes.
            var enquirePt = ScreenToWorld(e.GetPosition(PlanCanvas));
            EnquireLayerAtPoint(enquirePt);
            _snapResult = new SnapResult(false, default, "", "");
            e.Handled = true;
            return;
        }

        // While a slab boundary is being edited, every left press is consumed, whether or not a
        // grip or edge is hit. Clicks never reach the drawing tools or selection during this mode.
        if (_isEditingSlabBoundary && e.LeftButton == MouseButtonState.Pressed)
        {
            // If in redraw mode — handle rect/poly click instead of vertex dragging
            if (_isRedrawingBoundary)
            {
                HandleBoundaryRedrawClick(clickPos, e);
                e.Handled = true;
                return;
            }

            // A non-negative result is the index of the grip under the cursor. That vertex becomes
            // both the selected vertex and the one being dragged, and capture keeps the drag alive
            // if the pointer leaves the canvas.
            var gripHit = HitTestVertexGrip(clickPos);
            if (gripHit >= 0)
            {
                _editSelectedVertex = gripHit;
                _dragVertexIndex = gripHit;
                _isDraggingVertex = true;
                PlanCanvas.CaptureMouse();
                DrawPlan();   // redraw immediately so selected vertex turns cyan
                e.Handled = true;
                return;
            }
            // A press away from the grips may insert a new boundary vertex. The plan is redrawn
            // only if an insertion happened, but the click is consumed either way.
            if (TryInsertBoundaryVertex(clickPos)) { DrawPlan(); e.Handled = true; return; }
            e.Handled = true;
            return;
        }

        // ─── Awaiting column placement ────────────────────────────────────────
        if (_awaitingColumnPlacement && e.LeftButton == MouseButtonState.Pressed && _pendingColumnDef != null)
        {
            var worldPos = EffectiveWorldPoint();
            // The click is treated as the column's insertion point.
            // ComputeColumnCenterFromInsertionPoint converts it to the centre using the pending
            // definition, and that centre then overwrites the definition's X and Y.
            var newCenter = ComputeColumnCenterFromInsertionPoint(worldPos, _pendingColumnDef);
            
            _pendingColumnDef.Geometry.X = newCenter.X;
            _pendingColumnDef.Geometry.Y = newCenter.Y;

            // Fire the actual push and undo action
            var levelKey = _pendingColumnDef.Identity.LevelId;
            // The list for a level is created the first time a column is placed on that level.
            if (!vm.ColumnsByLevel.ContainsKey(levelKey))
                vm.ColumnsByLevel[levelKey] = new List<ColumnElement>();
            vm.ColumnsByLevel[levelKey].Add(_pendingColumnDef);

            // The undo and redo lambdas capture the locals placed and levelKey, not the field.
            // _pendingColumnDef is replaced by a clone below, so capturing the field would make
            // undo remove the next ghost instead of the column just placed.
            var placed = _pendingColumnDef;
            PushUndoAction(new DelegateUndoRedoAction("Draw Column",
                onUndo: () => vm.ColumnsByLevel[levelKey].Remove(placed),
                onRedo: () => vm.ColumnsByLevel[levelKey].Add(placed)));

            // Create new ghost clone for chained drawing
            var cloned = new ColumnElement
            {
                Identity = new ElementIdentity { InternalId = Guid.NewGuid().ToString(), Category = _pendingColumnDef.Identity.Category, LevelId = _pendingColumnDef.Identity.LevelId },
                LevelSpan = new ElementLevelSpan { TopLevelId = _pendingColumnDef.LevelSpan.TopLevelId },
                Display = new ElementDisplayProperties { ColorKey = _pendingColumnDef.Display.ColorKey },
                Snap = new ElementSnapProperties(),
                Metadata = new ElementMetadata { UserTags = new List<string>(_pendingColumnDef.Metadata.UserTags) },
                Material = new ElementMaterialReference { MaterialName = _pendingColumnDef.Material.MaterialName },
                Geometry = new ColumnGeometry { Shape = _pendingColumnDef.Geometry.Shape, WidthMm = _pendingColumnDef.Geometry.WidthMm, DepthMm = _pendingColumnDef.Geometry.DepthMm, DiameterMm = _pendingColumnDef.Geometry.DiameterMm, OrientationMode = _pendingColumnDef.Geometry.OrientationMode, RotationAngleDegrees = _pendingColumnDef.Geometry.RotationAngleDegrees, InsertionPoint = _pendingColumnDef.Geometry.InsertionPoint },
                Revit = new ColumnRevitData { BaseLevel = _pendingColumnDef.Revit.BaseLevel, TopLevel = _pendingColumnDef.Revit.TopLevel },
                Etabs = new ColumnEtabsData { StoryName = _pendingColumnDef.Etabs.StoryName, SectionName = _pendingColumnDef.Etabs.SectionName, LocalAxisAngle = _pendingColumnDef.Etabs.LocalAxisAngle }
            };
            // The clone gets a new InternalId, so each click places a distinct element. It copies
            // category, level, top level, colour, material, section, Revit and ETABS data, and
            // copies the tags into a new list so the two columns do not share one. It gets fresh
            // snap properties. Its X and Y are not copied; the next click sets them. Making it the
            // pending definition keeps placement mode active for chained placement.
            _pendingColumnDef = cloned;

            _snapResult = new SnapResult(false, default, "", "");
            DrawPlan();
            e.Handled = true;
            return;
        }


        // ─── Drawing beam — multi-point chain ─────────────────────────────────
        if (e.LeftButton == MouseButtonState.Pressed && vm.ActiveTool == StructureTool.DrawBeam)
        {
            var worldPos = EffectiveWorldPoint();
            _snapResult = new SnapResult(false, default, "", "");

            // The first click only records the start of the chain. Every later click commits one
            // beam segment, and nothing in this branch ends the chain.
            if (!_isDrawingBeamLine)
            {
                _beamLineStart      = new BuilderPoint(worldPos.X, worldPos.Y, 0);
                _isDrawingBeamLine  = true;
                _drawingFromPoint   = new Point(worldPos.X, worldPos.Y);
                _cadInstructionText = BeamPromptEnd;
                DrawPlan();
            }
            else
            {
                // OrthoPoint receives the cursor position and the current start point. Its result
                // is both the committed end and, on success, the start of the next segment, so
                // consecutive beams share end points.
                var orthoEnd = OrthoPoint(worldPos, new Point(_beamLineStart.X, _beamLineStart.Y));
                var committed = CommitBeam(_beamLineStart, orthoEnd);
                // If CommitBeam returns false, the start point and prompt are left unchanged, so
                // the user can pick another end from the same start.
                if (committed)
                {
                    _beamLineStart = new BuilderPoint(orthoEnd.X, orthoEnd.Y, 0);
                    _drawingFromPoint = new Point(orthoEnd.X, orthoEnd.Y);
                    _cadInstructionText = BeamPromptNextEnd;
                }

                DrawPlan();
            }

            e.Handled = true;
            return;
        }

        // ─── Drawing wall — multi-point chain ─────────────────────────────────
        if (e.LeftButton == MouseButtonState.Pressed && vm.ActiveTool == StructureTool.DrawWall)
        {
            var worldPos = EffectiveWorldPoint();
            _snapResult  = new SnapResult(false, default, "", "");

            // Core-wall mode chains walls end to end like beams. Plain wall mode draws a single
            // segment and then waits for a new start point.
            if (_isCoreWallMode)
            {
                if (!_isCoreWallDrawing)
                {
                    _coreWallLastPoint      = new BuilderPoint(worldPos.X, worldPos.Y, 0);
                    _isCoreWallDrawing      = true;
                    // The core index is assigned only on the first click of a core-wall session,
                    // and the per-session wall index is restarted at 1, so every wall in one chain
                    // belongs to the same core session.
                    if (DataContext is StructurePlansViewModel covm)
                        _coreWallSessionCoreIndex = NextCoreIndex(covm);
                    _coreWallSessionNextWallIndex = 1;
                    _drawingFromPoint       = new Point(worldPos.X, worldPos.Y);
                    StatusToolText.Text  = "Tool: Core Wall — click next point (Esc to finish)";
                    DrawPlan();
                }
                else
                {
                    var orthoEnd = OrthoPoint(worldPos, new Point(_coreWallLastPoint.X, _coreWallLastPoint.Y));
                    var wallResult = CommitWall(_coreWallLastPoint, orthoEnd);
                    // When CommitWall reports DuplicateLabelCancelled, the last point stays where
                    // it was and the next click retries from the same start. Any other result
                    // advances the chain to the new end.
                    if (wallResult != WallCommitResult.DuplicateLabelCancelled)
                    {
                        _coreWallLastPoint      = new BuilderPoint(orthoEnd.X, orthoEnd.Y, 0);
                        _drawingFromPoint       = new Point(orthoEnd.X, orthoEnd.Y);
                    }
                    StatusToolText.Text = "Tool: Core Wall — click next point (Esc to finish)";
                }
            }
            else if (!_isDrawingWallLine)
            {
                _wallLineStart      = new BuilderPoint(worldPos.X, worldPos.Y, 0);
                _isDrawingWallLine  = true;
                _drawingFromPoint   = new Point(worldPos.X, worldPos.Y);
                StatusToolText.Text = "Tool: Wall — click end point";
                DrawPlan();
            }
            else
            {
                var orthoEnd = OrthoPoint(worldPos, new Point(_wallLineStart.X, _wallLineStart.Y));
                var wallResult = CommitWall(_wallLineStart, orthoEnd);
                // A plain wall ends the line only when the commit was not cancelled. After a
                // cancel, the start point and the drawing flag remain so the user can click a
                // different end.
                if (wallResult != WallCommitResult.DuplicateLabelCancelled)
                {
                    _isDrawingWallLine  = false;
                    _drawingFromPoint   = null;
                    StatusToolText.Text = "Tool: Wall — click start point";
                }
            }

            e.Handled = true;
            return;
        }

        // ─── Drawing foundation ────────────────────────────────────────────────
        if (e.LeftButton == MouseButtonState.Pressed && vm.ActiveTool == StructureTool.DrawFoundation)
        {
            var worldPos  = EffectiveWorldPoint();
            _snapResult   = new SnapResult(false, default, "", "");
            var worldBP   = new BuilderPoint(worldPos.X, worldPos.Y, 0);

            // Each foundation type keeps its own start fields and flags, so the click is
            // interpreted according to the type currently chosen.
            switch (_foundationFoundationType)
            {
                case FoundationType.IsolatedFooting:
                    // Single-click — place one footing at the snapped position immediately
                    CommitIsolatedFooting(worldPos);
                    break;

                case FoundationType.PileCap:
                    // Two-click rubber-band rectangle (same pattern as drawing slab)
                    if (!_isDrawingFoundationRect)
                    {
                        // First click — record start corner
                        _foundationRectStart       = worldBP;
                        _foundationRectPreviewEnd  = worldPos;
                        _isDrawingFoundationRect   = true;
                        StatusToolText.Text        = "Tool: Foundation (Pile Cap) — click second corner";
                    }
                    else
                    {
                        // Second click — commit rectangle
                        CommitFoundation(_foundationRectStart, worldPos);
                        _isDrawingFoundationRect = false;
                        StatusToolText.Text = "Tool: Foundation (Pile Cap) — click first corner";
                    }
                    break;

                case FoundationType.StripFooting:
                    // Two-click ortho rubber-band line (same pattern as DrawWall)
                    if (!_isDrawingFoundationStrip)
                    {
                        _foundationStripStart      = worldBP;
                        _isDrawingFoundationStrip  = true;
                        _drawingFromPoint          = new Point(worldPos.X, worldPos.Y);
                        StatusToolText.Text        = "Tool: Foundation (Strip) — click end point";
                    }
                    else
                    {
                        // The strip end is forced orthogonal relative to its start point. After
                        // the commit the strip state is reset, so the next click starts a new
                        // strip.
                        var orthoEnd = OrthoPoint(worldPos, new Point(_foundationStripStart.X, _foundationStripStart.Y));
                        CommitStripFoundation(_foundationStripStart, orthoEnd);
                        _isDrawingFoundationStrip = false;
                        _drawingFromPoint         = null;
                        StatusToolText.Text       = "Tool: Foundation (Strip) — click start point";
                    }
                    break;

                case FoundationType.Raft:
                    // Multi-point — double-click to close polygon
                    if (e.ClickCount == 2 && _foundationRaftPolyPoints.Count >= 3)
                    {
                        CommitRaftFoundation(_foundationRaftPolyPoints);
                        _isDrawingFoundationRaft = false;
                        _foundationRaftPolyPoints.Clear();
                        _drawingFromPoint        = null;
                    }
                    else if (_foundationRaftPolyPoints.Count >= 3)
                    {
                        // Clicking near the first point closes the polygon
                        var firstScreen   = WorldToScreen(_foundationRaftPolyPoints[0].X, _foundationRaftPolyPoints[0].Y);
                        // The closing distance is measured in screen pixels, so the 15 px
                        // tolerance holds at any zoom. For example, a first vertex drawn at (200,
                        // 100) and a click at (203, 109) give about 9.5 px, which closes the
                        // polygon without adding a vertex.
                        var distToStart   = clickPos - firstScreen;
                        if (distToStart.Length < 15.0)
                        {
                            CommitRaftFoundation(_foundationRaftPolyPoints);
                            _isDrawingFoundationRaft = false;
                            _foundationRaftPolyPoints.Clear();
                            _drawingFromPoint        = null;
                            e.Handled                = true;
                            return;
                        }
                        
                        // In this branch the list already holds at least three points, so both
                        // Count > 0 tests are true. The new vertex is always made orthogonal to
                        // the last vertex.
                        var polyAnchor = _foundationRaftPolyPoints.Count > 0 ? _foundationRaftPolyPoints[^1] : worldPos;
                        var polyActual = _foundationRaftPolyPoints.Count > 0
                            ? OrthoPoint(worldPos, polyAnchor) : worldPos;
                        _foundationRaftPolyPoints.Add(polyActual);
                        _isDrawingFoundationRaft = true;
                        _drawingFromPoint        = polyActual;
                        DrawPlan();
                    }
                    else
                    {
                        // With fewer than three points, the first vertex is taken exactly where
                        // clicked because the list is empty. The second and third vertices are
                        // made orthogonal to the previous one.
                        var polyAnchor2 = _foundationRaftPolyPoints.Count > 0 ? _foundationRaftPolyPoints[^1] : worldPos;
                        var polyActual2 = _foundationRaftPolyPoints.Count > 0
                            ? OrthoPoint(worldPos, polyAnchor2) : worldPos;
                        _foundationRaftPolyPoints.Add(polyActual2);
                        _isDrawingFoundationRaft = true;
                        _drawingFromPoint        = polyActual2;
                        DrawPlan();
                    }
                    break;
            }

            e.Handled = true;
            return;
        }

        // ─── Drawing retaining wall ───────────────────────────────────────────
        if (e.LeftButton == MouseButtonState.Pressed && vm.ActiveTool == StructureTool.DrawRetainingWall)
        {
            var worldPos = EffectiveWorldPoint();
            _snapResult  = new SnapResult(false, default, "", "");

            // A retaining wall is a single segment. The state is reset after CommitRetainingWall
            // whatever its outcome, so the next click always starts a new wall.
            if (!_isDrawingRetainingWallLine)
            {
                _retainingWallLineStart     = new BuilderPoint(worldPos.X, worldPos.Y, 0);
                _isDrawingRetainingWallLine = true;
                _drawingFromPoint           = new Point(worldPos.X, worldPos.Y);
                StatusToolText.Text     = "Tool: Ret. Wall — click end point";
                DrawPlan();
            }
            else
            {
                var orthoEnd = OrthoPoint(worldPos, new Point(_retainingWallLineStart.X, _retainingWallLineStart.Y));
                CommitRetainingWall(_retainingWallLineStart, orthoEnd);
                _isDrawingRetainingWallLine = false;
                _drawingFromPoint           = null;
                StatusToolText.Text         = "Tool: Ret. Wall — click start point";
            }

            e.Handled = true;
            return;
        }

        // ─── Placing pile ────────────────────────────────────────────────────
        if (e.LeftButton == MouseButtonState.Pressed && vm.ActiveTool == StructureTool.DrawPile)
        {
            var rawWorldPos = EffectiveWorldPoint();

            // Piles are placed only while _awaitingPilePlacement is set. Otherwise this block
            // exits without marking the event handled, and no later branch matches DrawPile, so
            // the click has no effect.
            if (_awaitingPilePlacement)
            {
                // While awaiting placement: clicking an existing pile selects it instead of placing a new one
                var hitId = HitTestPile(clickWorld, vm);
                // The hit id is checked against the piles of every level, not just the active one,
                // before the click is turned into a selection.
                if (!string.IsNullOrEmpty(hitId) && vm.PilesByLevel.Values.SelectMany(ps => ps).FirstOrDefault(p => p.Identity.InternalId == hitId) != null)
                {
                    _selectedPileId = hitId;
                    DrawPlan();
                    e.Handled = true;
                    return;
                }

                // The point passed to CommitPile comes from EffectiveWorldPoint. The placement
                // flag is not cleared here, so repeated clicks keep placing piles.
                CommitPile(new BuilderPoint(rawWorldPos.X, rawWorldPos.Y, 0), vm);
                e.Handled = true;
                return;
            }
        }

        // ─── DrawGrid — click to place start/end, then commit on second click ──────
        if (e.LeftButton == MouseButtonState.Pressed && vm.ActiveTool == StructureTool.DrawGrid)
        {
            var worldPos = EffectiveWorldPoint();
            _snapResult = new SnapResult(false, default, "", "");

            // _gridLineStart is a nullable point. The first click sets it together with
            // _isDrawingGridLine, and the commit clears both, so the ! on the second click reads
            // the value stored by the first.
            if (!_isDrawingGridLine)
            {
                _gridLineStart    = new Point(worldPos.X, worldPos.Y);
                _isDrawingGridLine = true;
                _drawingFromPoint  = _gridLineStart;
                StatusToolText.Text = "Tool: Grid — click end point";
                DrawPlan();
            }
            else
            {
                var orthoEnd = OrthoPoint(worldPos, _gridLineStart!.Value);
                CommitDrawnGrid(_gridLineStart!.Value, new Point(orthoEnd.X, orthoEnd.Y), vm);
                _isDrawingGridLine = false;
                _gridLineStart     = null;
                _drawingFromPoint  = null;
                StatusToolText.Text = "Tool: Grid — click start point";
            }

            e.Handled = true;
            return;
        }

        // ─── DrawDetailLine — click-to-commit multi-segment chain ─────────────
        if (e.LeftButton == MouseButtonState.Pressed && vm.ActiveTool == StructureTool.DrawDetailLine)
        {
            var worldPos = EffectiveWorldPoint();
            _snapResult = new SnapResult(false, default, "", "");

            if (!_isDrawingDetailLine)
            {
                _detailLineStart    = new BuilderPoint(worldPos.X, worldPos.Y, 0);
                _isDrawingDetailLine = true;
                _drawingFromPoint   = new Point(worldPos.X, worldPos.Y);
                StatusToolText.Text = "Tool: Detail Line — click end point";
                DrawPlan();
            }
            else
            {
                // The end is made orthogonal relative to the segment start. A start of (1000,
                // 1000) and an adjusted end of (1000.0004, 1000) differ by less than 0.001 on both
                // axes, so that click is ignored and the chain keeps its start.
                var orthoEnd = OrthoPoint(worldPos, new Point(_detailLineStart.X, _detailLineStart.Y));

                // Reject zero-length segments: stay in "already started" mode and keep drawing
                if (System.Math.Abs(orthoEnd.X - _detailLineStart.X) < 0.001
                 && System.Math.Abs(orthoEnd.Y - _detailLineStart.Y) < 0.001)
                {
                    DrawPlan();
                    e.Handled = true;
                    return;
                }

                // Unlike walls, a detail line never leaves drawing mode in this branch. Each
                // committed segment's end becomes the next start.
                CommitDetailLine(_detailLineStart, orthoEnd);
                // Continue chaining — start next segment from orthoEnd, stay in "already started" mode
                _detailLineStart = new BuilderPoint(orthoEnd.X, orthoEnd.Y, 0);
                _drawingFromPoint = new Point(orthoEnd.X, orthoEnd.Y);
                StatusToolText.Text = "Tool: Detail Line — click next point (Esc to finish)";
            }
            e.Handled = true;
            return;
        }


        // The four editing commands share one click handler that receives the effective world
        // point. The point is read before the snap is cleared.
        if (e.LeftButton == MouseButtonState.Pressed && vm.ActiveTool is StructureTool.Move
            or StructureTool.Copy or StructureTool.Rotate or StructureTool.Align)
        {
            HandleCadCommandClick(EffectiveWorldPoint());
            _snapResult = new SnapResult(false, default, "", "");
            e.Handled = true;
            return;
        }

        // ─── DrawOpening — rect or polygon punch-out ─────────────────────────
        if (e.LeftButton == MouseButtonState.Pressed && vm.ActiveTool == StructureTool.DrawOpening)
        {
            var rawWorld = ScreenToWorld(e.GetPosition(PlanCanvas));
            // This branch computes its snap inline, like the modal branches, instead of calling
            // EffectiveWorldPoint.
            var worldPos = _snapResult.HasSnap ? _snapResult.WorldPoint : rawWorld;
            _snapResult  = new SnapResult(false, default, "", "");
            // Sync hover to the actual committed position (may differ from raw cursor when snapped)
            _hoverWorldPoint = worldPos;
            var worldBP  = new BuilderPoint(worldPos.X, worldPos.Y, 0);

            // Rectangular openings take two clicks. The first stores a corner and the second
            // commits the rectangle from that corner to this point, with no orthogonal adjustment.
            if (_openingDrawingMode == SlabDrawingMode.Rectangular)
            {
                if (!_isDrawingOpeningRect)
                {
                    _openingRectStart     = worldBP;
                    _isDrawingOpeningRect = true;
                    DrawPlan();
                }
                else
                {
                    CommitOpeningRect(_openingRectStart, worldBP);
                }
            }
            else
            {
                // Polygon openings close the same way as slab and raft polygons: a double-click,
                // or a click within 15 screen pixels of the first vertex, once three or more
                // vertices exist. Every other click adds an orthogonal vertex.
                if (e.ClickCount == 2 && _openingPolyPoints.Count >= 3)
                {
                    CommitOpeningPoly();
                    _drawingFromPoint = null;
                }
                else
                {
                    if (_openingPolyPoints.Count >= 3)
                    {
                        var firstOpeningWorld = _openingPolyPoints[0];
                        var firstOpeningScreen = WorldToScreen(firstOpeningWorld.X, firstOpeningWorld.Y);
                        var distToStart = clickPos - firstOpeningScreen;
                        if (distToStart.Length < 15.0)
                        {
                            CommitOpeningPoly();
                            _drawingFromPoint = null;
                            e.Handled = true;
                            return;
                        }
                    }

                    var openingLastPt = _openingPolyPoints.Count > 0 ? _openingPolyPoints[^1] : worldPos;
                    var openingActualPt = _openingPolyPoints.Count > 0
                        ? OrthoPoint(worldPos, openingLastPt) : worldPos;
                    _openingPolyPoints.Add(openingActualPt);
                    _isDrawingOpeningPoly = true;
                    _drawingFromPoint     = openingActualPt;
                    DrawPlan();
                }
            }

            e.Handled = true;
            return;
        }

        // ─── Select / drag / edit (Select mode) ──────────────────────────────
        if (e.LeftButton == MouseButtonState.Pressed && vm.ActiveTool == StructureTool.Select)
        {
            // ── First: check vertex grips on currently selected element ──────
            // Beam grip
            if (!string.IsNullOrEmpty(_selectedBeamId))
            {
                var beamGrip = HitTestBeamGrip(clickPos);
                if (beamGrip >= 0)
                {
                    _isDraggingBeamGrip = true;
                    _beamGripIndex = beamGrip;
                    PlanCanvas.CaptureMouse();
                    e.Handled = true;
                    return;
                }
            }

            // Wall grip
            if (!string.IsNullOrEmpty(_selectedWallId))
            {
                var wallGrip = HitTestWallGrip(clickPos);
                if (wallGrip >= 0)
                {
                    _isDraggingWallGrip = true;
                    _wallGripIndex = wallGrip;
                    PlanCanvas.CaptureMouse();
                    e.Handled = true;
                    return;
                }
            }

            // Detail-line grip
            if (!string.IsNullOrEmpty(_selectedDetailLineId))
            {
                var dlGrip = HitTestDetailLineGrip(clickPos);
                if (dlGrip >= 0)
                {
                    _isDraggingDetailLineGrip = true;
                    _detailLineGripIndex = dlGrip;
                    PlanCanvas.CaptureMouse();
                    e.Handled = true;
                    return;
                }
            }

            // ─── Left-click selection ────────────────────────────────────────
            _multiSelection.Clear();
            
            // Column (topmost)
            var colHit = vm.ShowColumns ? HitTestColumn(clickWorld, vm) : string.Empty;
            if (!string.IsNullOrEmpty(colHit))
            {
                // Clicking the column that is already selected only redraws. A different column
                // replaces the selection and clears every other kind. Beams, walls and openings
                // follow the same rule.
                if (colHit != _selectedColumnId)
                {
                    _selectedColumnId    = colHit;
                    _selectedBeamId      = string.Empty;
                    _selectedWallId      = string.Empty;
                    _selectedOpeningId   = string.Empty;
                    _selectedDetailLineId = string.Empty;
                    _selectedFoundationId = string.Empty;
                    _selectedRetainingWallId = string.Empty;
                    _selectedPileId = string.Empty;
                    _selectedDrawnGridId = string.Empty;
                    _selectedSlabIndex = -1;
                    _multiSelection.Clear();
                }
                DrawPlan();
                e.Handled = true;
                return;
            }

            // Beam
            var beamHit = vm.ShowBeams ? HitTestBeam(clickWorld, vm) : string.Empty;
            if (!string.IsNullOrEmpty(beamHit))
            {
                if (beamHit != _selectedBeamId)
                {
                    _selectedBeamId    = beamHit;
                    _selectedWallId    = string.Empty;
                    _selectedDetailLineId = string.Empty;
                    _selectedFoundationId = string.Empty;
                    _selectedRetainingWallId = string.Empty;
                    _selectedPileId = string.Empty;
                    _selectedDrawnGridId = string.Empty;
                    _multiSelection.Clear();
                    _selectedColumnId  = string.Empty;
                    _selectedOpeningId = string.Empty;
                    _selectedSlabIndex = -1;
                }
                DrawPlan();
                e.Handled = true;
                return;
            }

            // Wall
            var wallHit = vm.ShowWalls ? HitTestWall(clickWorld, vm) : string.Empty;
            if (!string.IsNullOrEmpty(wallHit))
            {
                if (wallHit != _selectedWallId)
                {
                    _selectedWallId    = wallHit;
                    _selectedBeamId    = string.Empty;
                    _selectedColumnId  = string.Empty;
                    _selectedOpeningId = string.Empty;
                    _selectedDetailLineId = string.Empty;
                    _selectedFoundationId = string.Empty;
                    _selectedRetainingWallId = string.Empty;
                    _selectedPileId = string.Empty;
                    _selectedDrawnGridId = string.Empty;
                    _selectedSlabIndex = -1;
                }
                DrawPlan();
                e.Handled = true;
                return;
            }

            // Foundation hit
            var fndHit = vm.ShowFoundations ? HitTestFoundation(clickWorld, vm) : string.Empty;
            if (!string.IsNullOrEmpty(fndHit))
            {
                // Unlike the column, beam and wall cases, foundations, retaining walls, piles,
                // drawn grids and detail lines reset every other selection on each hit, even when
                // re-clicking the same element.
                _selectedFoundationId = fndHit;
                _selectedWallId = string.Empty;
                _selectedBeamId = string.Empty;
                _selectedColumnId = string.Empty;
                _selectedOpeningId = string.Empty;
                _selectedSlabIndex = -1;
                _selectedRetainingWallId = string.Empty;
                _selectedPileId = string.Empty;
                _selectedDrawnGridId = string.Empty;
                _selectedDetailLineId = string.Empty;
                DrawPlan();
                e.Handled = true;
                return;
            }

            // Retaining wall hit
            var rwHit = vm.ShowRetainingWalls ? HitTestRetainingWall(clickWorld, vm) : string.Empty;
            if (!string.IsNullOrEmpty(rwHit))
            {
                _selectedRetainingWallId = rwHit;
                _selectedWallId = string.Empty;
                _selectedBeamId = string.Empty;
                _selectedColumnId = string.Empty;
                _selectedOpeningId = string.Empty;
                _selectedSlabIndex = -1;
                _selectedFoundationId = string.Empty;
                _selectedPileId = string.Empty;
                _selectedDrawnGridId = string.Empty;
                _selectedDetailLineId = string.Empty;
                DrawPlan();
                e.Handled = true;
                return;
            }

            // Pile hit
            var pileHit = HitTestPile(clickWorld, vm);
            if (!string.IsNullOrEmpty(pileHit))
            {
                _selectedPileId = pileHit;
                _selectedRetainingWallId = string.Empty;
                _selectedFoundationId = string.Empty;
                _selectedWallId = string.Empty;
                _selectedBeamId = string.Empty;
                _selectedColumnId = string.Empty;
                _selectedOpeningId = string.Empty;
                _selectedSlabIndex = -1;
                _selectedDrawnGridId = string.Empty;
                _selectedDetailLineId = string.Empty;
                DrawPlan();
                e.Handled = true;
                return;
            }

            var drawnGridHit = HitTestDrawnGrid(clickWorld, vm);
            if (!string.IsNullOrEmpty(drawnGridHit))
            {
                _selectedDrawnGridId = drawnGridHit;
                _selectedDetailLineId = string.Empty;
                _selectedPileId = string.Empty;
                _selectedRetainingWallId = string.Empty;
                _selectedFoundationId = string.Empty;
                _selectedWallId = string.Empty;
                _selectedBeamId = string.Empty;
                _selectedColumnId = string.Empty;
                _selectedOpeningId = string.Empty;
                _selectedSlabIndex = -1;
                DrawPlan();
                e.Handled = true;
                return;
            }

            // Detail-line hit
            var dlHit = HitTestDetailLine(clickWorld, vm);
            // HitTestDetailLine returns the line object rather than an id string, so it is tested
            // for null and its Id is stored.
            if (dlHit != null)
            {
                _selectedDetailLineId = dlHit.Id;
                _selectedDrawnGridId = string.Empty;
                _selectedPileId = string.Empty;
                _selectedRetainingWallId = string.Empty;
                _selectedFoundationId = string.Empty;
                _selectedWallId = string.Empty;
                _selectedBeamId = string.Empty;
                _selectedColumnId = string.Empty;
                _selectedOpeningId = string.Empty;
                _selectedSlabIndex = -1;
                DrawPlan();
                e.Handled = true;
                return;
            }

            // Vertex grip of existing slab
            var vGrip = HitTestVertexGrip(clickPos);
            if (vGrip >= 0)
            {
                _dragVertexIndex = vGrip;
                _isDraggingVertex = true;
                PlanCanvas.CaptureMouse();
                e.Handled = true;
                return;
            }
            
            // Foundation vertex grip
            if (!string.IsNullOrEmpty(_selectedFoundationId))
            {
                var fndLvlName = vm.ActiveLevel?.Name ?? string.Empty;
                if (vm.FoundationsByLevel.TryGetValue(fndLvlName, out var fndList))
                {
                    var selFnd = fndList.FirstOrDefault(f => f.Id == _selectedFoundationId);
                    // The property pattern requires a found foundation with at least three polygon
                    // points, which also excludes a null result from FirstOrDefault.
                    if (selFnd is { PolygonPoints.Count: >= 3 })
                    {
                        for (var fvi = 0; fvi < selFnd.PolygonPoints.Count; fvi++)
                        {
                            var wpt = selFnd.PolygonPoints[fvi];
                            var spt = WorldToScreen(wpt.X, wpt.Y);
                            if ((clickPos - spt).Length <= 8.0)
                            {
                                _dragVertexIndex = fvi;
                                _isDraggingVertex = true;
                                PlanCanvas.CaptureMouse();
                                e.Handled = true;
                                return;
                            }
                        }
                    }
                }
            }

            // Opening vertex grip (if an opening is already selected)
            if (!string.IsNullOrEmpty(_selectedOpeningId))
            {
                var oGrip = HitTestOpeningVertexGrip(clickPos);
                if (oGrip >= 0)
                {
                    _isDraggingOpeningVertex   = true;
                    _openingVertexDragIndex    = oGrip;
                    PlanCanvas.CaptureMouse();
                    e.Handled = true;
                    return;
                }
            }

            // Click to select an existing opening
            var openingHit = vm.ShowOpenings ? HitTestOpening(clickWorld, vm) : string.Empty;
            if (!string.IsNullOrEmpty(openingHit))
            {
                // The opening is looked up across all levels. Other selections are reset when the
                // hit differs from the current one, or when no opening with that id exists.
                var selObj = vm.OpeningsByLevel.Values.SelectMany(o => o).FirstOrDefault(o => o.Id == openingHit);
                if (openingHit != _selectedOpeningId || selObj == null)
                {
                    _selectedOpeningId = openingHit;
                    _selectedBeamId    = string.Empty;
                    _selectedWallId    = string.Empty;
                    _selectedColumnId  = string.Empty;
                    _selectedDetailLineId = string.Empty;
                    _selectedFoundationId = string.Empty;
                    _selectedRetainingWallId = string.Empty;
                    _selectedPileId = string.Empty;
                    _selectedDrawnGridId = string.Empty;
                    _selectedSlabIndex = -1;
                }
                DrawPlan();
                e.Handled = true;
                return;
            }

            // Inside-clicking an existing slab — select it
            var slabEntries = vm.ActiveSlabs;
            // HitTestSlab returns an index into vm.ActiveSlabs, or -1. Hidden slabs always give
            // -1, so a press inside them falls through to drag selection.
            var slabHit = vm.ShowSlabs ? HitTestSlab(clickWorld, slabEntries) : -1;
            if (slabHit >= 0)
            {
                _selectedBeamId    = string.Empty;
                _selectedWallId    = string.Empty;
                _selectedOpeningId = string.Empty;
                _selectedColumnId  = string.Empty;
                _selectedFoundationId = string.Empty;
                _selectedRetainingWallId = string.Empty;
                _selectedPileId = string.Empty;
                _selectedDrawnGridId = string.Empty;
                _selectedDetailLineId = string.Empty;
                _selectedSlabIndex = slabHit;
                DrawPlan();
                e.Handled = true;
                return;
            }

            // Drag selection (left drag on empty space)
            _isDragSelecting = true;
            _didDragSelect   = false;
            _dragSelectScreenStart = clickPos;
            _dragSelectScreenEnd   = clickPos;
            PlanCanvas.CaptureMouse();
            e.Handled = true;
            return;
        }

        // ─── Drawing slab (rectangular or polygon) ────────────────────────────
        if (e.LeftButton == MouseButtonState.Pressed && vm.ActiveTool == StructureTool.DrawSlab)
        {
            var worldPos = EffectiveWorldPoint();
            var worldBP  = new BuilderPoint(worldPos.X, worldPos.Y, 0);

            // Rectangular slabs take two clicks. The first stores the start corner and seeds the
            // preview end at the same point. The second commits from that corner to the current
            // point.
            if (_slabDrawingMode == SlabDrawingMode.Rectangular)
            {
                if (!_isDrawingRect)
                {
                    _rectStart      = worldBP;
                    _rectPreviewEnd = worldPos;
                    _isDrawingRect  = true;
                }
                else
                {
                    CommitRectSlab(_rectStart, worldPos);
                }
                e.Handled = true;
                return;
            }

            // Polygon mode
            if (!_isDrawingPoly)
            {
                _polyPoints.Add(worldPos);
                _isDrawingPoly = true;
                _drawingFromPoint = worldPos;
                DrawPlan();
            }
            else
            {
                // ─── Double-click closes polygon ──────────────────────────────
                if (e.ClickCount == 2 && _polyPoints.Count >= 3)
                {
                    CommitPolylineSlab();
                    _isDrawingPoly = false;
                    _drawingFromPoint = null;
                    e.Handled = true;
                    return;
                }

                // ─── Snap-to-start closes polygon ─────────────────────────────
                if (_polyPoints.Count >= 3)
                {
                    var firstWorld  = _polyPoints[0];
                    var firstScreen = WorldToScreen(firstWorld.X, firstWorld.Y);
                    var distToStart = clickPos - firstScreen;
                    if (distToStart.Length < 15.0)
                    {
                        CommitPolylineSlab();
                        _isDrawingPoly    = false;
                        _drawingFromPoint = null;
                        e.Handled         = true;
                        return;
                    }
                }

                // _polyPoints is not empty here, because drawing starts by adding a point, so ^1
                // always reads the last vertex. The new vertex is orthogonal to it.
                var lastPt = _polyPoints[^1];
                var actualPt = OrthoPoint(worldPos, lastPt);
                _polyPoints.Add(actualPt);
                _drawingFromPoint = actualPt;
                DrawPlan();
            }

            e.Handled = true;
            return;
        }
    }
}
