/*
 * Turns finished drawing gestures on the structure plan into model elements: slab openings
 * (freehand polygon or rectangle), beams, walls and detail lines. Each one is added to the view
 * model's per-level dictionary and paired with an undo/redo action through PushUndoAction.
 * Openings are linked to the slab containing their vertex mean, and beams and walls are shifted by
 * ApplyDrawReference so the chosen edge follows the cursor. Wall labels come from the naming
 * settings: regexes built from those settings scan existing labels on all levels to pick the next
 * free shear or core number, and a duplicate label stops the commit. Hit-test helpers for slabs,
 * openings and vertex grips share an even-odd point-in-polygon test.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DorleVan.Builder.Geometry.Helpers;
using DorleVan.Builder.Models;
using DorleVan.Builder.Services;
using DorleVan.Builder.ViewModels;

namespace DorleVan.Builder.Views;



public partial class StructurePlansView : UserControl
{
    private void CommitOpeningPoly()
    {
        // A polygon opening needs at least three vertices; with fewer, the sketch stays in
        // progress and nothing is stored.
        if (_openingPolyPoints.Count < 3) return;
        if (DataContext is not StructurePlansViewModel vm) return;
        var levelName = vm.ActiveLevel?.Name ?? string.Empty;
        // Openings are filed under the active level's name, so without an active level there is
        // nowhere to store one.
        if (string.IsNullOrEmpty(levelName)) return;

        // Sketch points become plan vertices at z = 0; only X and Y matter for the opening
        // outline.
        var pts = _openingPolyPoints.Select(p => new BuilderPoint(p.X, p.Y, 0)).ToList();
        // The parent link is the first slab on this level whose outline contains the mean of these
        // vertices, or empty when none does.
        var parentSlabId = FindParentSlabId(vm, levelName, pts);
        var opening = new SlabOpening
        {
            DrawingMode = SlabDrawingMode.FreeSketch,
            LevelName = levelName,
            ParentSlabId = parentSlabId,
            Points = pts,
            BottomLevelName = string.IsNullOrEmpty(_openingBottomLevelName) ? levelName : _openingBottomLevelName,
            TopLevelName = string.IsNullOrEmpty(_openingTopLevelName) ? levelName : _openingTopLevelName,
            BottomOffsetMm = _openingBottomOffsetMm,
            TopOffsetMm = _openingTopOffsetMm
        };
        // The opening is stored before the undo action is pushed, so the first undo has something
        // to remove.
        AddOpeningToLevel(vm, levelName, opening);
        var capturedOpening = opening;
        // Undo removes this exact instance from its level list. Redo recreates the list if it is
        // gone and checks Contains, so repeated redo never adds it twice.
        PushUndoAction(new DelegateUndoRedoAction("Draw Opening",
            () => { if (vm.OpeningsByLevel.TryGetValue(capturedOpening.LevelName, out var l)) l.Remove(capturedOpening); DrawPlan(); },
            () => { if (!vm.OpeningsByLevel.ContainsKey(capturedOpening.LevelName)) vm.OpeningsByLevel[capturedOpening.LevelName] = new List<SlabOpening>(); if (!vm.OpeningsByLevel[capturedOpening.LevelName].Contains(capturedOpening)) vm.OpeningsByLevel[capturedOpening.LevelName].Add(capturedOpening); DrawPlan(); }));
        // Clearing the points and the flag ends the sketch, so the next click starts a new
        // opening.
        _openingPolyPoints.Clear();
        _isDrawingOpeningPoly = false;
        DrawPlan();
    }

    private void CommitOpeningRect(BuilderPoint a, BuilderPoint b)
    {
        if (DataContext is not StructurePlansViewModel vm) return;
        var levelName = vm.ActiveLevel?.Name ?? string.Empty;
        if (string.IsNullOrEmpty(levelName)) return;

        // Sorting the corners makes the rectangle independent of drag direction: a = (2, 5) and b
        // = (0, 1) give x0 = 0, x1 = 2, y0 = 1, y1 = 5.
        double x0 = Math.Min(a.X, b.X), x1 = Math.Max(a.X, b.X);
        double y0 = Math.Min(a.Y, b.Y), y1 = Math.Max(a.Y, b.Y);
        // A drag thinner than 0.001 on either axis would give a zero-area opening, so it is
        // dropped and the rectangle tool stays active.
        if (Math.Abs(x1 - x0) < 0.001 || Math.Abs(y1 - y0) < 0.001) return;

        // Corners run (x0,y0), (x1,y0), (x1,y1), (x0,y1), so the outline is always a closed loop
        // with no crossing edges.
        var pts = new List<BuilderPoint>
        {
            new(x0, y0, 0), new(x1, y0, 0), new(x1, y1, 0), new(x0, y1, 0)
        };
        var parentSlabId = FindParentSlabId(vm, levelName, pts);
        var opening = new SlabOpening
        {
            DrawingMode = SlabDrawingMode.Rectangular,
            LevelName = levelName,
            ParentSlabId = parentSlabId,
            Points = pts,
            BottomLevelName = string.IsNullOrEmpty(_openingBottomLevelName) ? levelName : _openingBottomLevelName,
            TopLevelName = string.IsNullOrEmpty(_openingTopLevelName) ? levelName : _openingTopLevelName,
            BottomOffsetMm = _openingBottomOffsetMm,
            TopOffsetMm = _openingTopOffsetMm
        };
        AddOpeningToLevel(vm, levelName, opening);
        var capturedRectOpening = opening;
        PushUndoAction(new DelegateUndoRedoAction("Draw Opening",
            () => { if (vm.OpeningsByLevel.TryGetValue(capturedRectOpening.LevelName, out var l)) l.Remove(capturedRectOpening); DrawPlan(); },
            () => { if (!vm.OpeningsByLevel.ContainsKey(capturedRectOpening.LevelName)) vm.OpeningsByLevel[capturedRectOpening.LevelName] = new List<SlabOpening>(); if (!vm.OpeningsByLevel[capturedRectOpening.LevelName].Contains(capturedRectOpening)) vm.OpeningsByLevel[capturedRectOpening.LevelName].Add(capturedRectOpening); DrawPlan(); }));
        _isDrawingOpeningRect = false;
        DrawPlan();
    }

    // ------------------------------------------------------------------
    // DRAW REFERENCE HELPER
    // Offsets the drawn line perpendicular so the chosen edge lands on the cursor.
    // For LeftEdge: the far side (left of travel direction) is on the cursor.
    // For RightEdge: the near side (right of travel direction) is on the cursor.
    // For Centerline: no shift.
    // ------------------------------------------------------------------
    private static (double sx, double sy, double ex, double ey) ApplyDrawReference(
        double sx, double sy, double ex, double ey,
        double halfOffsetM, DrawReference drawRef)
    {
        // A centerline reference keeps the drawn line as the element's axis.
        if (drawRef == DrawReference.Centerline) return (sx, sy, ex, ey);

        // Direction of travel (start → end)
        double dx = ex - sx, dy = ey - sy;
        double len = Math.Sqrt(dx * dx + dy * dy);
        // A near-zero length has no direction to offset along, so the points come back unchanged.
        if (len < 0.001) return (sx, sy, ex, ey);
        double ux = dx / len, uy = dy / len;

        // left-normal = (-uy, ux)
        // right-normal = (uy, -ux)
        // We push the centerline perpendicular to make the chosen edge land on the cursor.

        double nx, ny;
        if (drawRef == DrawReference.LeftEdge)
        {
            // Example: from (0,0) to (1,0) with halfOffsetM 0.1 gives u = (1,0) and n = (0,-1).
            // The axis moves to y = -0.1, putting the left edge on y = 0.
            nx = uy; ny = -ux; // right normal
        }
        else // RightEdge
        {
            nx = -uy; ny = ux; // left normal
        }

        // The whole segment is translated, so length and direction are kept and only the axis
        // moves sideways.
        double offX = nx * halfOffsetM;
        double offY = ny * halfOffsetM;

        return (sx + offX, sy + offY, ex + offX, ey + offY);
    }

    private Point OrthoPoint(Point rawPt, Point fromPt)
    {
        // With ortho mode off the cursor point passes through untouched.
        if (!_orthoMode) return rawPt;
        double dx = rawPt.X - fromPt.X;
        double dy = rawPt.Y - fromPt.Y;
        // The larger displacement wins and ties go horizontal: from (0,0), a cursor at (3,2) snaps
        // to (3,0), and one at (2,3) snaps to (0,3).
        return Math.Abs(dx) >= Math.Abs(dy)
            ? new Point(rawPt.X, fromPt.Y)
            : new Point(fromPt.X, rawPt.Y);
    }

    private bool CommitBeam(BuilderPoint start, Point end)
    {
        if (DataContext is not StructurePlansViewModel vm) return false;
        // Start and end closer than 0.001 on both axes make a zero-length beam, which is rejected;
        // false tells the caller nothing was stored.
        if (Math.Abs(start.X - end.X) < 0.001 && Math.Abs(start.Y - end.Y) < 0.001) return false;
        var levelName = vm.ActiveLevel?.Name ?? string.Empty;
        if (levelName.Length == 0) return false;

        // The half width is in metres: a 300 mm beam gives 300 / 2000 = 0.15 m of sideways shift
        // for edge references.
        var (sx, sy, ex, ey) = ApplyDrawReference(
            start.X, start.Y, end.X, end.Y,
            _beamWidthMm / 2000.0, // half of beam width converted mm→m
            _beamDrawReference);

        // Each beam gets a fresh GUID as its internal id, and its level id is the active level's
        // name, which is also its dictionary key.
        var beam = new Elements.Beams.BeamElement
        {
            Identity = new Elements.Common.ElementIdentity
            {
                InternalId = Guid.NewGuid().ToString(),
                Category = "Structural.Beam",
                LevelId = levelName
            },
            Geometry = new Elements.Beams.BeamGeometry
            {
                StartX = sx, StartY = sy, EndX = ex, EndY = ey,
                WidthMm = _beamWidthMm, DepthMm = _beamDepthMm,
                BeamType = _beamBeamType,
                OffsetMm = 0
            },
            Material = new Elements.Common.ElementMaterialReference
            {
                MaterialName = vm.ElementMaterialSettings.FirstOrDefault(s => s.ElementType == "Beam")?.ConcreteMaterialName ?? ""
            }
        };
        // The level list is created on first use so the first beam on a level can be added.
        if (!vm.BeamsByLevel.ContainsKey(beam.Identity.LevelId))
            vm.BeamsByLevel[beam.Identity.LevelId] = new List<Elements.Beams.BeamElement>();
        vm.BeamsByLevel[beam.Identity.LevelId].Add(beam);
        // The undo and redo delegates are methods on this state object, which holds the view
        // model, this view and the new beam.
        var commit = new BeamCommitState { vm = vm, View = this, b = beam };
        PushUndoAction(new DelegateUndoRedoAction("Draw Beam", commit.RemoveBeamFromLevel, commit.AddBeamToLevel));
        return true;
    }

    private void CommitDetailLine(BuilderPoint start, Point end)
    {
        if (DataContext is not StructurePlansViewModel vm) return;
        // Only degenerate clicks are rejected here; the line is filed under whatever the active
        // level name is.
        if (Math.Abs(start.X - end.X) < 0.001 && Math.Abs(start.Y - end.Y) < 0.001) return;
        var detailLine = new DetailLineElement
        {
            StartX = start.X, StartY = start.Y,
            EndX = end.X, EndY = end.Y,
            LevelName = vm.ActiveLevel?.Name ?? string.Empty
        };
        if (!vm.DetailLinesByLevel.ContainsKey(detailLine.LevelName))
            vm.DetailLinesByLevel[detailLine.LevelName] = new List<DetailLineElement>();
        vm.DetailLinesByLevel[detailLine.LevelName].Add(detailLine);
        var capturedDetail = detailLine;
        // Same undo/redo pattern as openings: remove by reference on undo, re-add with a Contains
        // guard on redo.
        PushUndoAction(new DelegateUndoRedoAction("Draw Detail Line",
            () => { if (vm.DetailLinesByLevel.TryGetValue(capturedDetail.LevelName, out var l)) l.Remove(capturedDetail); DrawPlan(); },
            () => { if (!vm.DetailLinesByLevel.ContainsKey(capturedDetail.LevelName)) vm.DetailLinesByLevel[capturedDetail.LevelName] = new List<DetailLineElement>(); if (!vm.DetailLinesByLevel[capturedDetail.LevelName].Contains(capturedDetail)) vm.DetailLinesByLevel[capturedDetail.LevelName].Add(capturedDetail); DrawPlan(); }));
        DrawPlan();
    }

    private WallCommitResult CommitWall(BuilderPoint start, Point end)
    {
        if (DataContext is not StructurePlansViewModel vm) return WallCommitResult.InvalidGeometry;
        if (Math.Abs(start.X - end.X) < 0.001 && Math.Abs(start.Y - end.Y) < 0.001) return WallCommitResult.InvalidGeometry;
        // Half the wall thickness, converted by WallMath, is the sideways shift when drawing by an
        // edge.
        var (sx, sy, ex, ey) = ApplyDrawReference(
            start.X, start.Y, end.X, end.Y,
            WallMath.HalfMmToMeters(_wallThicknessMm),
            _wallDrawReference);
        // The wall is filed under its base level name from the tool settings, not under the active
        // level.
        var wall = new StructureWall
        {
            StartX = sx, StartY = sy, EndX = ex, EndY = ey,
            ThicknessMm = _wallThicknessMm,
            BaseLevelName = _wallBaseLevelName,
            TopLevelName = _wallTopLevelName,
            WallDrawingType = _isCoreWallMode ? WallDrawingType.CoreWall : WallDrawingType.ShearWall,
            MaterialName = MaterialNameResolver.GetWallConcreteMaterialName(vm.ElementMaterialSettings,
                               _isCoreWallMode ? WallDrawingType.CoreWall : WallDrawingType.ShearWall),
            WallLabelMode = _wallLabelMode
        };

        // Assign naming unless label mode is None
        int committedCoreWallIndex = 0;
        // A label mode of "None" leaves the wall unlabelled and skips both numbering and the
        // duplicate check.
        if (_wallLabelMode != "None")
        {
            if (_isCoreWallMode)
            {
                // Core walls keep the session's core number and probe upward from the session's
                // next wall number until the label is free.
                committedCoreWallIndex = NextAvailableCoreWallIndex(vm, _coreWallSessionCoreIndex, _coreWallSessionNextWallIndex);
                wall.WallLabel = vm.WallLabelNaming.FormatCoreWallLabel(_coreWallSessionCoreIndex, committedCoreWallIndex);
            }
            else
            {
                wall.WallLabel = vm.WallLabelNaming.FormatShearWallLabel(NextAvailableShearWallIndex(vm));
            }

            // The check runs before the wall is stored, so a cancelled commit leaves the model and
            // undo history unchanged.
            if (WallLabelExists(vm, wall.WallLabel))
            {
                DorleVanDialog.Show(
                    $"A wall with the label '{wall.WallLabel}' already exists.\nThe wall was not added.",
                    "Duplicate Wall Label",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return WallCommitResult.DuplicateLabelCancelled;
            }
        }

        var levelName = wall.BaseLevelName;
        if (!vm.WallsByLevel.ContainsKey(levelName))
            vm.WallsByLevel[levelName] = new List<StructureWall>();
        vm.WallsByLevel[levelName].Add(wall);
        var capturedWall = wall;
        PushUndoAction(new DelegateUndoRedoAction("Draw Wall",
            () => { if (vm.WallsByLevel.TryGetValue(capturedWall.BaseLevelName, out var l)) l.Remove(capturedWall); DrawPlan(); },
            () => { if (!vm.WallsByLevel.ContainsKey(capturedWall.BaseLevelName)) vm.WallsByLevel[capturedWall.BaseLevelName] = new List<StructureWall>(); if (!vm.WallsByLevel[capturedWall.BaseLevelName].Contains(capturedWall)) vm.WallsByLevel[capturedWall.BaseLevelName].Add(capturedWall); DrawPlan(); }));

        // The session counter moves past the committed wall. With the next index at 3 and labels
        // for 3 and 4 already taken, the wall gets 5 and the next one starts at 6.
        if (_isCoreWallMode && committedCoreWallIndex > 0)
            _coreWallSessionNextWallIndex = committedCoreWallIndex + 1;

        DrawPlan();
        return WallCommitResult.Success;
    }

    // -------------------------------------------------------------------------
    // Wall label helpers
    // -------------------------------------------------------------------------

    /// <summary>Returns walls from all levels deduplicated by <see cref="StructureWall.Id"/>.</summary>
    private static IEnumerable<StructureWall> DistinctWalls(StructurePlansViewModel vm) =>
        vm.WallsByLevel.Values.SelectMany(l => l).DistinctBy(w => w.Id);

    /// <summary>Checks if a wall label already exists across all levels (case-insensitive).</summary>
    private static bool WallLabelExists(StructurePlansViewModel vm, string label)
    {
        // A blank label never counts as existing, so unlabelled walls never clash.
        if (string.IsNullOrWhiteSpace(label)) return false;
        var norm = label.Trim();
        // Labels are compared trimmed and case-insensitively, so " c1-w1 " clashes with "C1-W1".
        return DistinctWalls(vm).Any(w =>
            !string.IsNullOrWhiteSpace(w.WallLabel) &&
            string.Equals(w.WallLabel.Trim(), norm, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>Build a regex matching the current core-wall label pattern from settings.</summary>
    private static Regex BuildCoreWallLabelRegex(StructurePlansViewModel vm)
    {
        var s = vm.WallLabelNaming;
        // Each sequence is captured as letters or digits, depending on the setting. Group 1 is
        // always the core sequence, which NextCoreIndex and TryParseCoreIndexFromLabel read.
        string coreGroup = s.CoreSequenceType == "Letters" ? @"([A-Za-z]+)" : @"(\d+)";
        string wallGroup = s.CoreWallSequenceType == "Letters" ? @"([A-Za-z]+)" : @"(\d+)";
        // The pattern is anchored at both ends and every literal part is escaped, so settings text
        // containing regex symbols is matched literally.
        string pattern = $"^{Regex.Escape(s.CoreNamePrefix)}{coreGroup}{Regex.Escape(s.CoreWallSeparator)}{Regex.Escape(s.CoreWallNamePrefix)}{wallGroup}$";
        return new Regex(pattern, RegexOptions.IgnoreCase);
    }

    /// <summary>Build a regex matching the current shear-wall label pattern from settings.</summary>
    private static Regex BuildShearWallLabelRegex(StructurePlansViewModel vm)
    {
        var s = vm.WallLabelNaming;
        string seqGroup = s.ShearWallSequenceType == "Letters" ? @"([A-Za-z]+)" : @"(\d+)";
        string pattern = $"^{Regex.Escape(s.ShearWallNamePrefix)}{seqGroup}$";
        return new Regex(pattern, RegexOptions.IgnoreCase);
    }

    /// <summary>Extract a numeric value from a captured group string, respecting the sequence type.</summary>
    private static int ParseSequenceValue(string captured, string sequenceType)
    {
        // Letters are converted through the naming settings' FromLetters.
        if (sequenceType == "Letters") return WallLabelNamingSettings.FromLetters(captured);
        // Digits that fail to parse, including values too large for an int, become 0, which never
        // raises a maximum.
        return int.TryParse(captured, out int n) ? n : 0;
    }

    /// <summary>Compute the next core index that doesn't have existing walls.</summary>
    private static int NextCoreIndex(StructurePlansViewModel vm)
    {
        var regex = BuildCoreWallLabelRegex(vm);
        int max = 0;
        // Walls whose label does not fit the current core pattern are ignored.
        foreach (var w in DistinctWalls(vm))
        {
            if (string.IsNullOrWhiteSpace(w.WallLabel)) continue;
            var m = regex.Match(w.WallLabel.Trim());
            if (!m.Success) continue;
            int n = ParseSequenceValue(m.Groups[1].Value, vm.WallLabelNaming.CoreSequenceType);
            if (n > max) max = n;
        }
        // With no matching labels, max stays 0 and the first core is 1.
        return max + 1; // next core starts fresh
    }

    private static int NextAvailableCoreWallIndex(StructurePlansViewModel vm, int coreIndex, int startAt)
    {
        // Probing starts at least at 1, so a start of 0 or below still yields a valid index.
        int idx = Math.Max(1, startAt);
        // The search is linear and fills the first gap: with walls 1, 2 and 4 taken and startAt 1,
        // it returns 3.
        while (WallLabelExists(vm, vm.WallLabelNaming.FormatCoreWallLabel(coreIndex, idx)))
            idx++;
        return idx;
    }

    private static int NextAvailableShearWallIndex(StructurePlansViewModel vm)
    {
        var regex = BuildShearWallLabelRegex(vm);
        int max = 0;
        foreach (var w in DistinctWalls(vm))
        {
            if (string.IsNullOrWhiteSpace(w.WallLabel)) continue;
            var m = regex.Match(w.WallLabel.Trim());
            if (!m.Success) continue;
            int n = ParseSequenceValue(m.Groups[1].Value, vm.WallLabelNaming.ShearWallSequenceType);
            if (n > max) max = n;
        }

        // Shear labels share the same prefix family as core labels (e.g. "M1"),
        // so skip indices already consumed by existing core/wall labels.
        int candidate = max + 1;
        // The free-number probe catches a candidate whose formatted label is already held by any
        // wall.
        while (WallLabelExists(vm, vm.WallLabelNaming.FormatShearWallLabel(candidate)))
            candidate++;

        return candidate;
    }

    /// <summary>
    /// Converts legacy per-wall names in the in-memory ViewModel to scheme-based Auto labels.
    /// </summary>
    public void NormalizeWallLabelsToAuto()
    {
        if (DataContext is not StructurePlansViewModel vm) return;
        if (NormalizeWallLabelsToAuto(vm))
            DrawPlan();
    }

    public static bool NormalizeWallLabelsToAuto(StructurePlansViewModel vm)
    {
        var coreRegex = BuildCoreWallLabelRegex(vm);
        var shearRegex = BuildShearWallLabelRegex(vm);
        bool changed = false;
        foreach (var w in DistinctWalls(vm))
        {
            // Every wall is switched to auto labelling, including those that already match; that
            // alone does not count as a change.
            w.WallLabelMode = "Auto Label";
            var t = (w.WallLabel ?? string.Empty).Trim();
            // A label is kept only when it matches the pattern for the wall's own drawing type;
            // blank labels are always replaced.
            bool alreadyNormalized = t.Length > 0 && (w.WallDrawingType == WallDrawingType.CoreWall
                ? coreRegex.Match(t).Success
                : shearRegex.Match(t).Success);
            if (alreadyNormalized) continue;

            if (w.WallDrawingType == WallDrawingType.CoreWall)
            {
                // The core maximum is recomputed for each wall. When the new label matches the
                // pattern, later legacy core walls see it, so two legacy core walls get cores
                // max+1 and max+2, each as wall 1.
                int core = NextCoreIndex(vm);
                w.WallLabel = vm.WallLabelNaming.FormatCoreWallLabel(core, NextAvailableCoreWallIndex(vm, core, 1));
            }
            else
            {
                w.WallLabel = vm.WallLabelNaming.FormatShearWallLabel(NextAvailableShearWallIndex(vm));
            }

            changed = true;
        }

        // The return value tells the instance wrapper whether a redraw is needed.
        return changed;
    }

    private static int? TryParseCoreIndexFromLabel(StructurePlansViewModel vm, string? label)
    {
        if (string.IsNullOrWhiteSpace(label)) return null;
        var m = BuildCoreWallLabelRegex(vm).Match(label.Trim());
        // Null means the label is blank or does not follow the current core scheme.
        return m.Success ? ParseSequenceValue(m.Groups[1].Value, vm.WallLabelNaming.CoreSequenceType) : null;
    }

    /// <summary>
    /// Called after a <see cref="StructureWall"/> has been copied.
    /// Assigns the correct auto-label to <paramref name="copy"/> based on its drawing type, or clears it when mode is None.
    /// Returns <c>false</c> if no valid label could be assigned (e.g. duplicate suppressed).
    /// </summary>
    private bool TryAssignFreshWallLabelForCopy(StructurePlansViewModel vm, StructureWall copy, StructureWall source)
    {
        // A copy with label mode "None" is always accepted with an empty label.
        if (copy.WallLabelMode == "None")
        {
            copy.WallLabel = string.Empty;
            return true;
        }

        if (copy.WallDrawingType == WallDrawingType.CoreWall)
        {
            // A copy stays in the source's core when the source label can be parsed; otherwise it
            // starts a new core past the highest existing one.
            int core = TryParseCoreIndexFromLabel(vm, source.WallLabel) ?? NextCoreIndex(vm);
            // Probing from 1 reuses the lowest free wall number in that core, not the one after
            // the source.
            int idx = NextAvailableCoreWallIndex(vm, core, 1);
            copy.WallLabel = vm.WallLabelNaming.FormatCoreWallLabel(core, idx);
        }
        else
        {
            copy.WallLabel = vm.WallLabelNaming.FormatShearWallLabel(NextAvailableShearWallIndex(vm));
        }

        // A false result tells the caller to drop the copy; the warning dialog has already been
        // shown here.
        if (WallLabelExists(vm, copy.WallLabel))
        {
            DorleVanDialog.Show(
                $"A wall with the label '{copy.WallLabel}' already exists.\nThe copied wall was not added.",
                "Duplicate Wall Label",
                MessageBoxButton.OK,
                MessageBoxImage.Warning);
            return false;
        }

        return true;
    }

    // Helper utility methods

    private static string FindParentSlabId(StructurePlansViewModel vm, string levelName, List<BuilderPoint> pts)
    {
        if (!vm.SlabsByLevel.TryGetValue(levelName, out var slabs)) return string.Empty;
        // The test point is the plain mean of the vertices: corners (0,0), (2,0), (2,2), (0,2)
        // give (1,1).
        double cx = pts.Average(p => p.X);
        double cy = pts.Average(p => p.Y);
        // Slabs are tried in list order and the first containing one wins; a missing level or no
        // match gives an empty id.
        return slabs.FirstOrDefault(s => IsPointInPolygon(s.Geometry.Points, new Point(cx, cy)))?.Identity.InternalId ?? string.Empty;
    }

    private static void AddOpeningToLevel(StructurePlansViewModel vm, string levelName, SlabOpening opening)
    {
        // Creates the level's list on first use; duplicates are not checked, so each call appends.
        if (!vm.OpeningsByLevel.ContainsKey(levelName))
            vm.OpeningsByLevel[levelName] = new List<SlabOpening>();
        vm.OpeningsByLevel[levelName].Add(opening);
    }

    private static bool IsPointInPolygon(List<BuilderPoint> polygon, Point test)
    {
        // j trails i and starts at the last vertex, so the closing edge from last to first is also
        // tested.
        int j = polygon.Count - 1;
        bool inside = false;
        for (int i = 0; i < polygon.Count; j = i++)
        {
            double xi = polygon[i].X, yi = polygon[i].Y;
            double xj = polygon[j].X, yj = polygon[j].Y;
            // Even-odd ray cast to the right of the test point. The division runs only when the
            // edge straddles test.Y, so yj - yi is never zero there.
            bool intersect = ((yi > test.Y) != (yj > test.Y)) &&
                             (test.X < (xj - xi) * (test.Y - yi) / (yj - yi) + xi);
            // Each crossing flips the state, so an odd count means inside; an empty polygon
            // returns false.
            if (intersect) inside = !inside;
        }
        return inside;
    }

    private int HitTestSlab(Point worldPt, List<Elements.Slabs.SlabElement> slabs)
    {
        // Scanning from the end makes the slab with the highest index win where outlines overlap.
        for (int i = slabs.Count - 1; i >= 0; i--)
        {
            var pts = slabs[i].Geometry.Points;
            // Outlines with fewer than three points enclose no area and are skipped.
            if (pts.Count < 3) continue;
            if (IsPointInPolygon(pts, worldPt)) return i;
        }
        return -1;
    }

    private int HitTestVertexGrip(Point screenPt)
    {
        // Grips exist only for the selected slab, and an index past the active list is treated as
        // no selection.
        if (_selectedSlabIndex < 0 || DataContext is not StructurePlansViewModel vm) return -1;
        var slabs = vm.ActiveSlabs;
        if (_selectedSlabIndex >= slabs.Count) return -1;
        var pts = slabs[_selectedSlabIndex].Geometry.Points;
        for (int v = 0; v < pts.Count; v++)
        {
            var sp = WorldToScreen(pts[v].X, pts[v].Y);
            // The test is in screen pixels after WorldToScreen, so the 8-pixel grip radius is the
            // same at any zoom; the first vertex within range wins.
            if ((screenPt - sp).Length <= 8) return v;
        }
        return -1;
    }

    private int HitTestOpeningVertexGrip(Point screenPt)
    {
        if (string.IsNullOrEmpty(_selectedOpeningId) || DataContext is not StructurePlansViewModel vm) return -1;
        // The selected opening is looked up by id among the deduplicated openings of all levels.
        var op = GetAllOpeningsDistinct(vm.OpeningsByLevel).FirstOrDefault(o => o.Id == _selectedOpeningId);
        if (op == null) return -1;
        for (int v = 0; v < op.Points.Count; v++)
        {
            var sp = WorldToScreen(op.Points[v].X, op.Points[v].Y);
            if ((screenPt - sp).Length <= 8) return v;
        }
        return -1;
    }

    private string HitTestOpening(Point worldPt, StructurePlansViewModel vm)
    {
        var levelName = vm.ActiveLevel?.Name ?? string.Empty;
        // Only openings drawn on the active level are hit-tested; the first one containing the
        // point wins, and empty means no hit.
        var ops = GetAllOpeningsDistinct(vm.OpeningsByLevel).Where(op => op.LevelName == levelName).ToList();
        foreach (var op in ops)
            if (op.Points.Count >= 3 && IsPointInPolygon(op.Points, worldPt)) return op.Id;
        return string.Empty;
    }
}
