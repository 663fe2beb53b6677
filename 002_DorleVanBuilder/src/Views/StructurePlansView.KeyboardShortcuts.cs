/*
 * Routes keyboard input for the structural plan view and applies move, rotate and copy edits that
 * can be undone. Window_KeyDown checks keys in a fixed order: slab-boundary editing keys first,
 * then Ctrl+Z/Ctrl+Y, then Escape, Delete and Enter, and finally letter shortcuts. A key handled
 * by an earlier branch returns early, so later branches never see it. All paths share the
 * selection fields, _multiSelection and _cadInstructionText. Every edit pushes a
 * DelegateUndoRedoAction whose undo and redo delegates replay the change and call DrawPlan. Letter
 * shortcuts are built up by the _shortcuts matcher, and _shortcutTimer resolves a sequence that is
 * still pending.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DorleVan.Builder.Elements.Beams;
using DorleVan.Builder.Elements.Columns;
using DorleVan.Builder.Elements.Piles;
using DorleVan.Builder.Elements.Slabs;
using DorleVan.Builder.Models;
using DorleVan.Builder.Services.DrawingShortcuts;
using DorleVan.Builder.ViewModels;

namespace DorleVan.Builder.Views
{
    public partial class StructurePlansView : UserControl
    {
        /// <summary>
        /// Shifts every CAD target by the vector from basePt to targetPt. For example, base (2,3)
        /// and target (5,1) give dx=3 and dy=-2, so undo shifts by (-3,2) and redo by (3,-2).
        /// </summary>
        private void ApplyMoveWithUndo(Point basePt, Point targetPt, StructurePlansViewModel vm, string actionDesc)
        {
            double dx = targetPt.X - basePt.X;
            double dy = targetPt.Y - basePt.Y;
            var targets = GetCadTargets(vm);
            // With no targets the method returns before any undo entry exists, so the undo history
            // gets no empty step.
            if (targets.Count == 0) return;
            foreach (var t in targets) TranslateTarget(t, dx, dy, vm);
            // With actionDesc "Move", three targets give "Move 3 Objects" and a single beam gives
            // "Move Beam".
            string combinedDesc = targets.Count > 1 ? $"{actionDesc} {targets.Count} Objects" : $"{actionDesc} {targets[0].Type}";

            // Both delegates capture the same targets list and the same dx/dy. Undo and redo
            // therefore replay exactly the translation applied above, and each one redraws
            // afterwards.
            PushUndoAction(new DelegateUndoRedoAction(combinedDesc,
                () => { foreach (var t in targets) TranslateTarget(t, -dx, -dy, vm); DrawPlan(); },
                () => { foreach (var t in targets) TranslateTarget(t, dx, dy, vm); DrawPlan(); }));
        }

        /// <summary>
        /// Rotates the selected targets by deltaRad radians about center. Only types listed in
        /// RotatableCadTypes are rotated; the other selected targets are left in place.
        /// </summary>
        private void ApplyRotateWithUndo(Point center, double deltaRad, StructurePlansViewModel vm)
        {
            var targets = GetCadTargets(vm);
            var rotatableTargets = targets.Where(t => RotatableCadTypes.Contains(t.Type)).ToList();
            // Counts the selected targets that were filtered out, so the messages below can tell
            // "nothing selected" apart from "unsupported type".
            int skippedCount = targets.Count - rotatableTargets.Count;

            // Nothing rotatable means nothing changes and no undo entry is pushed; only the
            // instruction text is updated.
            if (rotatableTargets.Count == 0)
            {
                _cadInstructionText = skippedCount > 0 ? "Rotate: selected element type is not supported for rotation." : "Rotate: nothing selected.";
                return;
            }

            foreach (var t in rotatableTargets) RotateTarget(t, center, deltaRad, vm);
            string combinedRotateDesc = rotatableTargets.Count > 1 ? "Rotate Objects" : $"Rotate {rotatableTargets[0].Type}";

            // Set after the rotation, so a mixed selection reports how many items were skipped
            // while the supported ones still rotate.
            if (skippedCount > 0) _cadInstructionText = $"Rotate: {skippedCount} selected element(s) skipped (unsupported type).";

            // Undo rotates by -deltaRad about the same captured center, which returns each rotated
            // target to where it started.
            PushUndoAction(new DelegateUndoRedoAction(combinedRotateDesc,
                () => { foreach (var t in rotatableTargets) RotateTarget(t, center, -deltaRad, vm); DrawPlan(); },
                () => { foreach (var t in rotatableTargets) RotateTarget(t, center, deltaRad, vm); DrawPlan(); }));
        }

        /// <summary>
        /// Copies every target offset by the base-to-target vector, selects the copies, and records
        /// an undo entry built from snapshots of the copies.
        /// </summary>
        private void ApplyCopyWithUndo(Point basePt, Point targetPt, StructurePlansViewModel vm)
        {
            double dx = targetPt.X - basePt.X;
            double dy = targetPt.Y - basePt.Y;
            var targets = GetCadTargets(vm);
            if (targets.Count == 0) return;

            var createdTargets = new List<CadTarget>();
            var snaps = new List<AnyElementSnapshot>();

            foreach (var t in targets)
            {
                var created = CopyOneTarget(t, dx, dy, vm);
                // A copy is kept only when CopyOneTarget returns a target and a snapshot of it can
                // be taken. This keeps createdTargets and snaps the same length and in the same
                // order.
                if (created.HasValue)
                {
                    var snap = SnapshotById(created.Value.Type, created.Value.Id, vm);
                    if (snap != null)
                    {
                        createdTargets.Add(created.Value);
                        snaps.Add(snap);
                    }
                }
            }

            // If no copy survives, the selection is left unchanged and no undo entry is pushed.
            if (snaps.Count == 0) return;

            // Select the copies — a single copy becomes the selected element; several copies become a multi-selection.
            if (createdTargets.Count == 1)
            {
                // Clears the multi-selection, then puts the single copy's id into the selection
                // field that matches its type.
                _multiSelection.Clear();
                switch (createdTargets[0].Type)
                {
                    case "Column":    _selectedColumnId = createdTargets[0].Id; break;
                    case "Beam":      _selectedBeamId = createdTargets[0].Id; break;
                    case "Wall":      _selectedWallId = createdTargets[0].Id; break;
                    case "Opening":   _selectedOpeningId = createdTargets[0].Id; break;
                    case "Foundation":_selectedFoundationId = createdTargets[0].Id; break;
                    case "RetainingWall": _selectedRetainingWallId = createdTargets[0].Id; break;
                    case "Pile":      _selectedPileId = createdTargets[0].Id; break;
                    case "DrawnGrid": _selectedDrawnGridId = createdTargets[0].Id; break;
                    case "DetailLine": _selectedDetailLineId = createdTargets[0].Id; break;
                    // Slabs are selected by their index in the active level's list, found by
                    // InternalId. FindIndex gives -1 when there is no match. If the active level
                    // has no slab list, the index is left unchanged.
                    case "Slab":
                        string slbLvl = vm.ActiveLevel?.Name ?? "";
                        if (vm.SlabsByLevel.TryGetValue(slbLvl, out var sl))
                            _selectedSlabIndex = sl.FindIndex(s => s.Identity.InternalId == createdTargets[0].Id);
                        break;
                }
            }
            else
            {
                // Several copies replace every single selection. Each copy is tagged with the
                // active level name, or an empty string when there is no active level.
                ClearAllSelection();
                string level = vm.ActiveLevel?.Name ?? "";
                _multiSelection = createdTargets.Select(t => new SelectionItem(t.Type, t.Id, level)).ToList();
            }

            // Undo deletes the elements described by the snapshots, and redo restores them from
            // the same snapshots. The same snapshot objects are reused on every undo and redo.
            string actionDesc = snaps.Count > 1 ? $"Copy {snaps.Count} Objects" : $"Copy {snaps[0].Type}";
            PushUndoAction(new DelegateUndoRedoAction(actionDesc,
                () => { foreach (var s in snaps) DeleteSnapshotElement(s, vm); DrawPlan(); },
                () => { foreach (var s in snaps) RestoreSnapshot(s, vm); DrawPlan(); }));
        }

        /// <summary>
        /// Branch order sets priority. Boundary editing owns its keys first, and Escape and Delete
        /// always return. Only keys no earlier branch claims reach TryHandleDrawingShortcut.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Keys are ignored unless the DataContext is the plan view model, because every branch
            // below reads from it.
            if (DataContext is not StructurePlansViewModel vm) return;

            // ── Boundary Vertex Edit keys ─────────────────────────────────────
            if (_isEditingSlabBoundary)
            {
                // Enter – finish entire redraw or stop editing
                if (e.Key == Key.Enter)
                {
                    // During a boundary redraw, Enter commits only once at least three points
                    // exist. With fewer points the redraw stays open, but the key is still
                    // consumed.
                    if (_isRedrawingBoundary)
                    {
                        if (_polyPoints.Count >= 3)
                        {
                            CommitBoundaryRedraw();
                        }
                    }
                    else
                    {
                        FinishSlabBoundaryEdit();
                    }
                    // Marking Enter handled even when nothing was committed keeps it from reaching
                    // the polyline-slab commit further down.
                    e.Handled = true;
                    return;
                }
                
                // Esc – cancel redraw or stop editing
                if (e.Key == Key.Escape)
                {
                    // Escape during a redraw cancels only the redraw. Outside a redraw it calls
                    // ResetPendingToolState instead.
                    if (_isRedrawingBoundary) CancelBoundaryRedraw();
                    else ResetPendingToolState();
                    e.Handled = true;
                    return;
                }

                // Delete – delete the currently selected vertex (only when not redrawing)
                if (e.Key == Key.Delete && !_isRedrawingBoundary)
                {
                    // Vertex deletion is offered only outside a redraw, because a redraw has no
                    // selected existing vertex to remove.
                    DeleteSelectedBoundaryVertex();
                    e.Handled = true;
                    return;
                }
                
                // R – redraw boundary from scratch
                if (e.Key == Key.R && !_isRedrawingBoundary)
                {
                    // R is consumed here, so in boundary-edit mode it never reaches the
                    // letter-shortcut matcher.
                    StartBoundaryRedraw();
                    e.Handled = true;
                    return;
                }

                // Block Ctrl+Z/Ctrl+Y in boundary-edit mode so they don't
                // trigger two different undo entries (the boundary edit commits
                // its own undo entry on Finish).
                if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control &&
                    (e.Key == Key.Z || e.Key == Key.Y))
                {
                    // Ctrl+Z and Ctrl+Y are swallowed with no action while editing a boundary.
                    e.Handled = true;
                    return;
                }
            }

            // Undo and redo are skipped while a TextBox has focus, so the key passes on and the
            // text box's own undo keeps working.
            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && !(Keyboard.FocusedElement is TextBox))
            {
                if (e.Key == Key.Z) { PerformUndo(); e.Handled = true; return; }
                if (e.Key == Key.Y) { PerformRedo(); e.Handled = true; return; }
            }

            // ── Drawing tool keys ─────────────────────────────────────────────
            if (e.Key == Key.Escape)
            {
                // Any Escape first drops a partly typed letter sequence and stops its timer,
                // whichever branch below then runs.
                CancelShortcutSequence();
                // With the first distance point already picked, Escape returns to step 0 but
                // leaves the measure tool active, so it can start again.
                if (_isMeasuring && _measureStep == 1)
                {
                    _measureStep = 0;
                    DrawPlan();
                    e.Handled = true;
                    return;
                }
                
                // Escape likewise resets an angle measurement that is under way to its first step
                // and restores the vertex prompt.
                if (_isMeasuringAngle && _measureAngleStep > 0)
                {
                    _measureAngleStep = 0;
                    _cadInstructionText = "Angle: specify vertex point";
                    DrawPlan();
                    e.Handled = true;
                    return;
                }

                // Walls and Columns: Escape fully ends the tool
                if (vm.ActiveTool == StructureTool.Column ||
                    vm.ActiveTool == StructureTool.ShearWall ||
                    vm.ActiveTool == StructureTool.CoreWall ||
                    vm.ActiveTool == StructureTool.PedestalEl)
                {
                    // For these placement tools one Escape ends the tool even if no point has been
                    // picked yet.
                    ExitCurrentDrawingCommand();
                    e.Handled = true;
                    return;
                }

                // Exit any active drawing, placement or PDF command
                if (_isMeasuring || _isMeasuringAngle || _isPdfMoveMode || _isPdfCalibXY ||
                    _isPdfCalibrating || _isPdfInsertionMode || _isDrawingPoly || _isDrawingRect || _isDrawingOpeningPoly ||
                    _isDrawingOpeningRect || _isDrawingBeamLine || _isDrawingWallLine ||
                    _isCoreWallDrawing || _isDrawingFoundationRect || _isDrawingFoundationStrip ||
                    _isDrawingFoundationRaft || _isDrawingRetainingWallLine ||
                    _isDrawingGridLine || _isDrawingDetailLine || _awaitingPilePlacement ||
                    _awaitingColumnPlacement)
                {
                    // Any drawing, measuring, placement or PDF mode that is under way is ended as
                    // one step.
                    ExitCurrentDrawingCommand();
                    e.Handled = true;
                    return;
                }

                // If nothing active, clear simple selection states
                if (HasAnySelection())
                {
                    // When no command is active, Escape clears the selection. The tool check below
                    // still runs on the same key press, so one Escape can both clear the selection
                    // and return to Select.
                    ClearAllSelection();
                    DrawPlan();
                    e.Handled = true;
                }

                // If a tool other than Select is active, return to Select mode
                if (vm.ActiveTool != StructureTool.Select)
                {
                    ExitCurrentDrawingCommand();
                    e.Handled = true;
                }
                // Escape always stops here, so it never reaches the Delete branch or shortcut
                // handling.
                return;
            }

            if (e.Key == Key.Delete)
            {
                // Only selections of two or more go through the multi-delete path. A one-item
                // multi-selection falls through to the single-selection branches below.
                if (_multiSelection.Count > 1)
                {
                    // Collect multi-deletion snapshots
                    var multiSnaps = _multiSelection.Select(item => SnapshotById(item.ObjectType, item.ObjectId, vm)).Where(s => s != null).Select(s => s!).ToList();

                    // ToList iterates over a copy, so any change DeleteById makes to
                    // _multiSelection cannot break the loop.
                    foreach (var item in _multiSelection.ToList())
                    {
                        DeleteById(item.ObjectType, item.ObjectId, vm);
                    }
                    _multiSelection.Clear();
                    // Clears only the slab index and the opening, column, beam and wall ids; the
                    // other single-selection ids keep their values.
                    _selectedSlabIndex = -1;
                    _selectedOpeningId = _selectedColumnId = _selectedBeamId = _selectedWallId = string.Empty;

                    // An undo entry is pushed only when at least one snapshot exists.
                    if (multiSnaps.Count > 0)
                    {
                        PushUndoAction(new DelegateUndoRedoAction("Delete Elements",
                            () => { foreach (var s in multiSnaps) RestoreSnapshot(s, vm); DrawPlan(); },
                            () => { foreach (var s in multiSnaps) DeleteSnapshotElement(s, vm); DrawPlan(); }
                        ));
                    }
                    DrawPlan();
                    e.Handled = true;
                    return;
                }
                else if (!string.IsNullOrEmpty(_selectedBeamId))
                {
                    // The snapshot is taken before removal so undo can restore the beam. Removal
                    // scans every level, matching on Identity.InternalId.
                    var snap = SnapshotById("Beam", _selectedBeamId, vm);
                    foreach (var kv in vm.BeamsByLevel) kv.Value.RemoveAll(b => b.Identity.InternalId == _selectedBeamId);
                    _selectedBeamId = string.Empty;
                    if (snap != null) PushUndoAction(new DelegateUndoRedoAction("Delete Beam", () => { RestoreSnapshot(snap, vm); DrawPlan(); }, () => { DeleteSnapshotElement(snap, vm); DrawPlan(); }));
                    DrawPlan(); e.Handled = true; return;
                }
                else if (!string.IsNullOrEmpty(_selectedWallId))
                {
                    var snap = SnapshotById("Wall", _selectedWallId, vm);
                    // Walls are matched on Id rather than Identity.InternalId. Foundations and
                    // retaining walls below use Id as well.
                    foreach (var kv in vm.WallsByLevel) kv.Value.RemoveAll(w => w.Id == _selectedWallId);
                    _selectedWallId = string.Empty;
                    if (snap != null) PushUndoAction(new DelegateUndoRedoAction("Delete Wall", () => { RestoreSnapshot(snap, vm); DrawPlan(); }, () => { DeleteSnapshotElement(snap, vm); DrawPlan(); }));
                    DrawPlan(); e.Handled = true; return;
                }
                else if (!string.IsNullOrEmpty(_selectedColumnId))
                {
                    var snap = SnapshotById("Column", _selectedColumnId, vm);
                    foreach (var kv in vm.ColumnsByLevel) kv.Value.RemoveAll(c => c.Identity.InternalId == _selectedColumnId);
                    _selectedColumnId = string.Empty;
                    if (snap != null) PushUndoAction(new DelegateUndoRedoAction("Delete Column", () => { RestoreSnapshot(snap, vm); DrawPlan(); }, () => { DeleteSnapshotElement(snap, vm); DrawPlan(); }));
                    DrawPlan(); e.Handled = true; return;
                }
                else if (!string.IsNullOrEmpty(_selectedFoundationId))
                {
                    var snap = SnapshotById("Foundation", _selectedFoundationId, vm);
                    foreach (var kv in vm.FoundationsByLevel)
                        kv.Value.RemoveAll(f => f.Id == _selectedFoundationId);
                    _selectedFoundationId = string.Empty;
                    if (snap != null) PushUndoAction(new DelegateUndoRedoAction("Delete Foundation", () => { RestoreSnapshot(snap, vm); DrawPlan(); }, () => { DeleteSnapshotElement(snap, vm); DrawPlan(); }));
                    DrawPlan(); e.Handled = true; return;
                }
                else if (!string.IsNullOrEmpty(_selectedRetainingWallId))
                {
                    var snap = SnapshotById("RetainingWall", _selectedRetainingWallId, vm);
                    foreach (var kv in vm.RetainingWallsByLevel)
                        kv.Value.RemoveAll(r => r.Id == _selectedRetainingWallId);
                    _selectedRetainingWallId = string.Empty;
                    if (snap != null) PushUndoAction(new DelegateUndoRedoAction("Delete Retaining Wall", () => { RestoreSnapshot(snap, vm); DrawPlan(); }, () => { DeleteSnapshotElement(snap, vm); DrawPlan(); }));
                    DrawPlan(); e.Handled = true; return;
                }
                else if (!string.IsNullOrEmpty(_selectedPileId))
                {
                    var snap = SnapshotById("Pile", _selectedPileId, vm);
                    foreach (var kv in vm.PilesByLevel) kv.Value.RemoveAll(p => p.Identity.InternalId == _selectedPileId);
                    _selectedPileId = string.Empty;
                    if (snap != null) PushUndoAction(new DelegateUndoRedoAction("Delete Pile", () => { RestoreSnapshot(snap, vm); DrawPlan(); }, () => { DeleteSnapshotElement(snap, vm); DrawPlan(); }));
                    DrawPlan(); e.Handled = true; return;
                }
                else if (!string.IsNullOrEmpty(_selectedDrawnGridId))
                {
                    // Drawn grids are kept in one list with no level key. The snapshot is built
                    // directly from a clone. If the id matches no grid, the selection is cleared
                    // and no undo entry is pushed.
                    var grid = vm.DrawnGrids.FirstOrDefault(g => g.Id == _selectedDrawnGridId);
                    if (grid != null)
                    {
                        var snap = new AnyElementSnapshot { Type = "DrawnGrid", Grid = CloneDrawnGrid(grid) };
                        vm.DrawnGrids.Remove(grid);
                        PushUndoAction(new DelegateUndoRedoAction("Delete Grid", () => { RestoreSnapshot(snap, vm); DrawPlan(); }, () => { DeleteSnapshotElement(snap, vm); DrawPlan(); }));
                    }
                    _selectedDrawnGridId = string.Empty;
                    DrawPlan(); e.Handled = true; return;
                }
                else if (!string.IsNullOrEmpty(_selectedDetailLineId))
                {
                    // Detail lines are not snapshotted. The removed object itself is captured
                    // together with the key of the level it was found on.
                    string dlId = _selectedDetailLineId;
                    DorleVan.Builder.Models.DetailLineElement? deletedLine = null;
                    string dlLevel = string.Empty;
                    
                    foreach (var kvp in vm.DetailLinesByLevel)
                    {
                        var found = kvp.Value.FirstOrDefault(d => d.Id == dlId);
                        if (found != null)
                        {
                            deletedLine = found;
                            dlLevel = kvp.Key;
                            break;
                        }
                    }

                    if (deletedLine != null)
                    {
                        // dlLevel comes from the loop that found the line, so the indexer always
                        // hits an existing key here.
                        vm.DetailLinesByLevel[dlLevel].Remove(deletedLine);
                        var dlCap = deletedLine;
                        string dlCapLvl = dlLevel;
                        PushUndoAction(new DelegateUndoRedoAction("Delete Detail Line", 
                            () => 
                            { 
                                // Undo recreates the level list if it is missing. The Contains
                                // guard keeps repeated undo calls from adding the same line twice.
                                if (!vm.DetailLinesByLevel.ContainsKey(dlCapLvl)) vm.DetailLinesByLevel[dlCapLvl] = new List<DorleVan.Builder.Models.DetailLineElement>();
                                if (!vm.DetailLinesByLevel[dlCapLvl].Contains(dlCap)) vm.DetailLinesByLevel[dlCapLvl].Add(dlCap);
                                DrawPlan(); 
                            }, 
                            () => { if(vm.DetailLinesByLevel.TryGetValue(dlCapLvl, out var l)) l.Remove(dlCap); DrawPlan(); }));
                    }
                    _selectedDetailLineId = string.Empty;
                    DrawPlan(); e.Handled = true; return;
                }
                else if (!string.IsNullOrEmpty(_selectedOpeningId))
                {
                    // Openings are searched only on the active level. If that level has no opening
                    // list, nothing is removed and the selection stays set.
                    string openingLevel = vm.ActiveLevel?.Name ?? string.Empty;
                    if (vm.OpeningsByLevel.TryGetValue(openingLevel, out var openings))
                    {
                        var snap = SnapshotById("Opening", _selectedOpeningId, vm);
                        openings.RemoveAll(o => o.Id == _selectedOpeningId);
                        _selectedOpeningId = string.Empty;
                        if (snap != null) PushUndoAction(new DelegateUndoRedoAction("Delete Opening", () => { RestoreSnapshot(snap, vm); DrawPlan(); }, () => { DeleteSnapshotElement(snap, vm); DrawPlan(); }));
                        DrawPlan(); e.Handled = true; return;
                    }
                }
                else
                {
                    // The slab branch runs last, when no id-based selection is set. It indexes
                    // into ActiveSlabs, so an index of -1 or one out of range does nothing.
                    var slabs = vm.ActiveSlabs;
                    if (_selectedSlabIndex >= 0 && _selectedSlabIndex < slabs.Count)
                    {
                        var slab = slabs[_selectedSlabIndex];
                        // The snapshot's LevelKey is taken from the slab's own LevelId rather than
                        // from the active level name.
                        var snap = new AnyElementSnapshot { Type = "Slab", LevelKey = slab.Identity.LevelId, Slab = CloneSlab(slab) };
                        slabs.RemoveAt(_selectedSlabIndex); _selectedSlabIndex = -1;
                        PushUndoAction(new DelegateUndoRedoAction("Delete Slab", () => { RestoreSnapshot(snap, vm); DrawPlan(); }, () => { DeleteSnapshotElement(snap, vm); DrawPlan(); }));
                        DrawPlan(); e.Handled = true; return;
                    }
                }
                // A Delete press that removed nothing returns without being marked handled.
                return;
            }

            // Enter commits an open polyline slab
            if (e.Key == Key.Enter && _isDrawingPoly && _polyPoints.Count >= 3)
            {
                CommitPolylineSlab();
                _isDrawingPoly = false;
                e.Handled = true;
                return;
            }

            // Every key that reaches this line is offered to the letter-shortcut matcher.
            TryHandleDrawingShortcut(e);
        }

        /// <summary>
        /// Stops the timeout and resets the matcher, so letters typed earlier cannot join later key
        /// presses.
        /// </summary>
        private void CancelShortcutSequence()
        {
            _shortcutTimer.Stop();
            _shortcuts.Reset();
        }

        /// <summary>
        /// Fires when a pending sequence gets no further letter in time. Flush resolves the letters
        /// typed so far, and a command runs only if the outcome is Execute.
        /// </summary>
        private void OnShortcutSequenceTimeout(object? sender, EventArgs e)
        {
            _shortcutTimer.Stop();
            var result = _shortcuts.Flush();
            if (result.Outcome == ShortcutOutcome.Execute)
                ExecuteDrawingShortcut(result.Command);
        }

        private void TryHandleDrawingShortcut(KeyEventArgs e)
        {
            // A hidden view drops any pending sequence instead of running commands the user cannot
            // see.
            if (!IsVisible) { CancelShortcutSequence(); return; }
            // Ctrl, Alt and Windows combinations cancel the sequence. Shift is not in the mask, so
            // shifted letters still count as letters.
            if ((Keyboard.Modifiers & (ModifierKeys.Control | ModifierKeys.Alt | ModifierKeys.Windows)) != 0)
            {
                CancelShortcutSequence();
                return;
            }
            // Typing into an editable control must not trigger drawing tools, so any pending
            // sequence is dropped.
            if (IsEditableFocusWithin())
            {
                CancelShortcutSequence();
                return;
            }

            char letter = KeyToLetter(e.Key);
            // Any key that is not a letter ends the sequence.
            if (letter == '\0')
            {
                CancelShortcutSequence();
                return;
            }

            var result = _shortcuts.Accept(letter);
            // Keys the matcher does not own stay unhandled, and the timer is left running as it
            // was.
            if (!result.OwnsKey) return;

            e.Handled = true;
            // The timer stops on every accepted letter and restarts only for Pending. Each new
            // letter therefore restarts the wait from that letter.
            _shortcutTimer.Stop();

            if (result.Outcome == ShortcutOutcome.Execute)
                ExecuteDrawingShortcut(result.Command);
            else if (result.Outcome == ShortcutOutcome.Pending)
                _shortcutTimer.Start();
        }

        /// <summary>
        /// Relies on Key.A through Key.Z being consecutive enum values; for example, Key.C gives
        /// 'a'+2 = 'c'. '\0' marks any other key, including digits.
        /// </summary>
        private static char KeyToLetter(Key key)
        {
            if (key < Key.A || key > Key.Z) return '\0';
            return (char)('a' + (key - Key.A));
        }

        private static bool IsEditableFocusWithin()
            => EditableFocusDetector.IsEditableTarget(Keyboard.FocusedElement as DependencyObject);

        /// <summary>
        /// Maps a resolved shortcut to its view-model command through ExecuteIfAllowed. The
        /// DataContext is checked again because the timer can call this method after the key event
        /// has finished.
        /// </summary>
        private void ExecuteDrawingShortcut(DrawingShortcut command)
        {
            if (DataContext is not StructurePlansViewModel vm) return;
            switch (command)
            {
                case DrawingShortcut.FitView:    ExecuteIfAllowed(vm.FitViewCommand); break;
                case DrawingShortcut.Column:     ExecuteIfAllowed(vm.DrawColumnToolCommand); break;
                case DrawingShortcut.Beam:       ExecuteIfAllowed(vm.DrawBeamToolCommand); break;
                case DrawingShortcut.Slab:       ExecuteIfAllowed(vm.DrawSlabToolCommand); break;
                case DrawingShortcut.ShearWall:  ExecuteIfAllowed(vm.DrawShearWallToolCommand); break;
                case DrawingShortcut.CoreWall:   ExecuteIfAllowed(vm.DrawCoreWallToolCommand); break;
                case DrawingShortcut.Opening:    ExecuteIfAllowed(vm.DrawOpeningToolCommand); break;
                case DrawingShortcut.Foundation: ExecuteIfAllowed(vm.DrawFoundationToolCommand); break;
                case DrawingShortcut.RetainingWall: ExecuteIfAllowed(vm.DrawRetainingWallToolCommand); break;
                case DrawingShortcut.Move:       ExecuteIfAllowed(vm.MoveToolCommand); break;
                case DrawingShortcut.Copy:       ExecuteIfAllowed(vm.CopyToolCommand); break;
                case DrawingShortcut.Rotate:     ExecuteIfAllowed(vm.RotateToolCommand); break;
                // Grid runs the view's click handler and then the view-model command. Measure and
                // Angle run only their click handlers.
                case DrawingShortcut.Grid:       GridTool_Click(this, new RoutedEventArgs()); ExecuteIfAllowed(vm.DrawGridToolCommand); break;
                case DrawingShortcut.Measure:    MeasureTool_Click(this, new RoutedEventArgs()); break;
                case DrawingShortcut.Angle:      MeasureAngleTool_Click(this, new RoutedEventArgs()); break;
            }
        }
    }
}
