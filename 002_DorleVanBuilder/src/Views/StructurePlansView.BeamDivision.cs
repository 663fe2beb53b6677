/*
 * Splits one beam into several beams where columns or walls cross it, and builds a "select
 * similar" selection on the active plan level. Both divide handlers follow the same path. They
 * find the beam by id, collect the crossing elements whose vertical extent covers the beam's
 * level, ask a splitter for cut points, clone one beam per span, and swap the clones in for the
 * original. The swap goes into the level's beam list and into _editorSpatial together, through
 * local functions that the undo action reuses. Select-similar replaces _multiSelection only when
 * at least one match is found, then redraws.
 */
using DorleVan.Builder.Elements.Beams;
using DorleVan.Builder.Elements.Columns;
using DorleVan.Builder.Elements.Common;
using DorleVan.Builder.Elements.Slabs;
using DorleVan.Builder.Geometry.Helpers;
using DorleVan.Builder.Models;
using DorleVan.Builder.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;
using Button       = System.Windows.Controls.Button;
using CheckBox     = System.Windows.Controls.CheckBox;
using ComboBox     = System.Windows.Controls.ComboBox;
using Grid         = System.Windows.Controls.Grid;
using Image        = System.Windows.Controls.Image;
using ListBox      = System.Windows.Controls.ListBox;
using Point        = System.Windows.Point;
using Slider       = System.Windows.Controls.Slider;
using TextBox      = System.Windows.Controls.TextBox;
using UserControl  = System.Windows.Controls.UserControl;
using Window       = System.Windows.Window;

namespace DorleVan.Builder.Views;

public partial class StructurePlansView : UserControl
{
    private void OnDivideBeamWithColumns(StructurePlansViewModel vm, string beamId)
    {
        // The beam is searched across every level, but it is edited only in the list keyed by its
        // own LevelId, so an id held under a different key returns without changes.
        var beam = vm.BeamsByLevel.Values.SelectMany(b => b).FirstOrDefault(b => b.Identity.InternalId == beamId);
        if (beam is null) return;
        var levelKey = beam.Identity.LevelId;
        if (!vm.BeamsByLevel.TryGetValue(levelKey, out var beamList)) return;
        // NaN marks a level name with no matching entry in Levels; the column filter then falls
        // back to an exact level-name match.
        var activeElev = vm.Levels.FirstOrDefault(l => l.Name == levelKey)?.Elevation ?? double.NaN;

        var divCols = new List<ColumnSegmentDivider.DivideColumn>();
        foreach (var kv in vm.ColumnsByLevel)
        {
            foreach (var c in kv.Value)
            {
                if (!double.IsNaN(activeElev))
                {
                    var btm = vm.Levels.FirstOrDefault(l => l.Name == c.Identity.LevelId);
                    var top = vm.Levels.FirstOrDefault(l => l.Name == c.LevelSpan.TopLevelId);
                    // Both bounds are inclusive within 1e-6. At an active elevation of 3000, a
                    // column spanning 0–3000 and one spanning 3000–6000 are both used as cutters.
                    // A column whose base or top level can't be resolved is skipped.
                    if (btm is null || top is null || activeElev < btm.Elevation - 1e-6 || activeElev > top.Elevation + 1e-6) continue;
                } else if (c.Identity.LevelId != levelKey) continue;
                // Circularity is passed as a flag, so the divider gets width, depth and diameter
                // for every column whatever its shape.
                divCols.Add(new ColumnSegmentDivider.DivideColumn(c.Geometry.X, c.Geometry.Y, c.Geometry.WidthMm, c.Geometry.DepthMm,
                    c.Geometry.DiameterMm, c.Geometry.RotationAngleDegrees, c.Geometry.Shape == ColumnShape.Circular));
            }
        }

        // Z is fixed at 0, so only the plan position of the cut points is used to build segments.
        var sPt = new BuilderPoint(beam.Geometry.StartX, beam.Geometry.StartY, 0);
        var ePt = new BuilderPoint(beam.Geometry.EndX,   beam.Geometry.EndY,   0);
        var cuts = ColumnSegmentDivider.FindDivisionPoints(sPt, ePt, divCols);
        // With no cuts the model, selection and undo stack are left untouched.
        if (cuts.Count == 0)
        {
            DorleVanDialog.Show("No columns cross this beam — nothing to divide.", "Divide Beam with Columns",
                            MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        // Build ordered waypoint list: start + cuts + end.
        var waypoints = new List<BuilderPoint> { sPt };
        waypoints.AddRange(cuts);
        waypoints.Add(ePt);

        var segments = new List<BeamElement>();
        // N cuts give N+2 waypoints and N+1 segments. For example, 2 cuts give start, c1, c2 and
        // end, which become three beams. Each segment joins two consecutive waypoints, so the
        // segment order follows the order of the returned cuts.
        for (var i = 0; i < waypoints.Count - 1; i++)
            segments.Add(CloneBeamSegment(beam, waypoints[i].X, waypoints[i].Y, waypoints[i + 1].X, waypoints[i + 1].Y));

        // The original object is captured so the undo and redo closures add and remove this exact
        // instance.
        var original = beam;

        ApplyDivide();
        // The selection is cleared after the original beam has been removed from the list, so no
        // selection entry keeps pointing at its id.
        ClearAllSelection();

        // The same ApplyDivide that ran just above is handed to the undo action together with
        // UndoDivide, so replaying the step repeats exactly these list and spatial-index edits.
        PushUndoAction(new DelegateUndoRedoAction("Divide Beam with Columns", UndoDivide, ApplyDivide));
        DrawPlan();

        // The new segments are added before the original is removed, and every list change is
        // mirrored in _editorSpatial so hit-testing matches the beam list. segments always holds
        // at least two beams here because cuts was non-empty.
        void ApplyDivide()
        {
            beamList.Add(segments[0]);
            _editorSpatial.Update(segments[0]);
            foreach (var seg in segments.Skip(1))
            {
                beamList.Add(seg);
                _editorSpatial.Update(seg);
            }
            beamList.Remove(original);
            _editorSpatial.Remove(original);
        }
        // This reverses ApplyDivide. The cloned segments come out of both the list and the spatial
        // index, and the original instance is restored with its original id.
        void UndoDivide()
        {
            foreach (var seg in segments)
            {
                beamList.Remove(seg);
                _editorSpatial.Remove(seg);
            }
            beamList.Add(original);
            _editorSpatial.Update(original);
        }
    }

    private void OnDivideBeamWithWalls(StructurePlansViewModel vm, string beamId)
    {
        var beam = vm.BeamsByLevel.Values.SelectMany(b => b).FirstOrDefault(b => b.Identity.InternalId == beamId);
        if (beam is null) return;
        var levelKey = beam.Identity.LevelId;
        if (!vm.BeamsByLevel.TryGetValue(levelKey, out var beamList)) return;
        // The same level lookup as in the column handler. A missing level elevation limits the
        // cutters to walls whose BaseLevelName equals the beam's level.
        var activeElev = vm.Levels.FirstOrDefault(l => l.Name == levelKey)?.Elevation ?? double.NaN;

        var divWalls = new List<WallSplitter.DivideWall>();
        foreach (var kv in vm.WallsByLevel)
        {
            foreach (var w in kv.Value)
            {
                if (!double.IsNaN(activeElev))
                {
                    var btm = vm.Levels.FirstOrDefault(l => l.Name == w.BaseLevelName);
                    var top = vm.Levels.FirstOrDefault(l => l.Name == w.TopLevelName);
                    // A wall qualifies when the beam's level elevation lies between its base and
                    // top level elevations, inclusive within 1e-6. Walls with an unresolved base
                    // or top level are skipped.
                    if (btm is null || top is null || activeElev < btm.Elevation - 1e-6 || activeElev > top.Elevation + 1e-6) continue;
                } else if (w.BaseLevelName != levelKey) continue;
                // Only the wall id and its start and end points are passed to the splitter.
                divWalls.Add(new WallSplitter.DivideWall(w.Id, w.StartX, w.StartY, w.EndX, w.EndY));
            }
        }

        var sPt = new BuilderPoint(beam.Geometry.StartX, beam.Geometry.StartY, 0);
        var ePt = new BuilderPoint(beam.Geometry.EndX,   beam.Geometry.EndY,   0);
        // The remaining steps match the column handler: an empty result shows a message and stops,
        // otherwise the beam is cut into one segment per waypoint span.
        var cuts = WallSplitter.SplitSegmentByWalls(sPt, ePt, divWalls);
        if (cuts.Count == 0)
        {
            DorleVanDialog.Show("No walls cross this beam — nothing to divide.", "Divide Beam with Walls",
                            MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        var waypoints = new List<BuilderPoint> { sPt };
        waypoints.AddRange(cuts);
        waypoints.Add(ePt);

        var segments = new List<BeamElement>();
        for (var i = 0; i < waypoints.Count - 1; i++)
            segments.Add(CloneBeamSegment(beam, waypoints[i].X, waypoints[i].Y, waypoints[i + 1].X, waypoints[i + 1].Y));

        var original = beam;

        ApplyDivide();
        ClearAllSelection();

        PushUndoAction(new DelegateUndoRedoAction("Divide Beam with Walls", UndoDivide, ApplyDivide));
        DrawPlan();

        void ApplyDivide()
        {
            beamList.Add(segments[0]);
            _editorSpatial.Update(segments[0]);
            foreach (var seg in segments.Skip(1))
            {
                beamList.Add(seg);
                _editorSpatial.Update(seg);
            }
            beamList.Remove(original);
            _editorSpatial.Remove(original);
        }
        void UndoDivide()
        {
            foreach (var seg in segments)
            {
                beamList.Remove(seg);
                _editorSpatial.Remove(seg);
            }
            beamList.Add(original);
            _editorSpatial.Update(original);
        }
    }

    /// <summary>
    /// Each segment gets a fresh GUID id while keeping the source's category, level, name, mark,
    /// section, type, offset, material, colour key and tags. Properties not set here are not
    /// carried over from the source. UserTags is copied into a new list, so editing one segment's
    /// tags does not change another's.
    /// </summary>
    private static BeamElement CloneBeamSegment(BeamElement src, double sx, double sy, double ex, double ey) => new()
    {
        Identity = new ElementIdentity
        {
            InternalId = Guid.NewGuid().ToString(),
            Category   = src.Identity.Category,
            LevelId    = src.Identity.LevelId,
            Name       = src.Identity.Name,
            Mark       = src.Identity.Mark
        },
        Geometry = new BeamGeometry
        {
            StartX      = sx, StartY = sy,
            EndX        = ex, EndY   = ey,
            WidthMm     = src.Geometry.WidthMm,
            DepthMm     = src.Geometry.DepthMm,
            BeamType    = src.Geometry.BeamType,
            OffsetMm    = src.Geometry.OffsetMm
        },
        Material = new ElementMaterialReference { MaterialId = src.Material.MaterialId, MaterialName = src.Material.MaterialName },
        Display  = new ElementDisplayProperties { ColorKey = src.Display.ColorKey },
        Metadata = new ElementMetadata { UserTags = new List<string>(src.Metadata.UserTags) }
    };

    private void OnSelectSimilarActiveView(StructurePlansViewModel vm)
    {
        // The first entry of the current selection is the template; with an empty selection the
        // method returns before redrawing.
        if (_multiSelection.Count == 0) return;
        var source = _multiSelection[0];
        var currentLevel = vm.ActiveLevel?.Name ?? string.Empty;
        // With no active level, the level name is empty and the elevation is double.MinValue. The
        // wall span test then rejects any wall whose base elevation is above double.MinValue.
        var currentElev  = vm.ActiveLevel?.Elevation ?? double.MinValue;
        var matches = new List<SelectionItem>();

        switch (source.ObjectType)
        {
            case "Slab":
                var srcSlab = vm.SlabsByLevel.Values.SelectMany(s => s).FirstOrDefault(s => s.Identity.InternalId == source.ObjectId);
                // Slabs and beams are looked up anywhere, but matches come only from the active
                // level's own list.
                if (srcSlab != null && vm.SlabsByLevel.TryGetValue(currentLevel, out var slabList))
                {
                    foreach (var s in slabList.Where(s => AreSimilarSlab(s, srcSlab)))
                        matches.Add(new SelectionItem("Slab", s.Identity.InternalId, currentLevel));
                }
                break;
            case "Beam":
                var srcBeam = vm.BeamsByLevel.Values.SelectMany(b => b).FirstOrDefault(b => b.Identity.InternalId == source.ObjectId);
                if (srcBeam != null && vm.BeamsByLevel.TryGetValue(currentLevel, out var beamList))
                {
                    foreach (var b in beamList.Where(b => AreSimilarBeam(b, srcBeam)))
                        matches.Add(new SelectionItem("Beam", b.Identity.InternalId, currentLevel));
                }
                break;
            case "Wall":
                var srcWall = vm.WallsByLevel.Values.SelectMany(w => w).FirstOrDefault(w => w.Id == source.ObjectId);
                if (srcWall != null)
                {
                    foreach (var kv in vm.WallsByLevel)
                    {
                        foreach (var w in kv.Value)
                        {
                            var bt = vm.Levels.FirstOrDefault(l => l.Name == w.BaseLevelName);
                            var tt = vm.Levels.FirstOrDefault(l => l.Name == w.TopLevelName);
                            // Walls from every level are tested, and a wall matches when the
                            // active elevation lies within its base-to-top range, inclusive and
                            // without the tolerance used when dividing. Each match is recorded
                            // under the wall's base level name rather than the active level.
                            if (bt == null || tt == null || currentElev < bt.Elevation || currentElev > tt.Elevation) continue;
                            if (AreSimilarWall(w, srcWall))
                                matches.Add(new SelectionItem("Wall", w.Id, w.BaseLevelName));
                        }
                    }
                }
                break;
            case "Column":
                var srcCol = vm.ColumnsByLevel.Values.SelectMany(c => c).FirstOrDefault(c => c.Identity.InternalId == source.ObjectId);
                if (srcCol != null)
                {
                    foreach (var kv in vm.ColumnsByLevel)
                    {
                        foreach (var c in kv.Value)
                        {
                            // Columns from all levels are tested, and IsColumnOnLevel decides
                            // which count for this view. Each match keeps the column's own
                            // LevelId.
                            if (!IsColumnOnLevel(c, vm)) continue;
                            if (AreSimilarColumn(c, srcCol))
                                matches.Add(new SelectionItem("Column", c.Identity.InternalId, c.Identity.LevelId));
                        }
                    }
                }
                break;
            case "Opening":
                var srcOpen = vm.OpeningsByLevel.Values.SelectMany(o => o).FirstOrDefault(o => o.Id == source.ObjectId);
                if (srcOpen != null && vm.OpeningsByLevel.TryGetValue(currentLevel, out var openList))
                {
                    // Openings count as similar only when their DrawingMode matches, and only
                    // within the active level's list.
                    foreach (var o in openList.Where(o => o.DrawingMode == srcOpen.DrawingMode))
                        matches.Add(new SelectionItem("Opening", o.Id, currentLevel));
                }
                break;
            case "DetailLine":
                // No source lookup or comparison is done for detail lines; every detail line on
                // the active level is selected.
                if (vm.DetailLinesByLevel.TryGetValue(currentLevel, out var detLines))
                {
                    foreach (var d in detLines)
                        matches.Add(new SelectionItem("DetailLine", d.Id, currentLevel));
                }
                break;
        }

        // If nothing matched, including for an unhandled ObjectType, the existing selection is
        // kept; the plan is redrawn in either case.
        if (matches.Count > 0)
        {
            _multiSelection.Clear();
            _multiSelection.AddRange(matches);
        }

        DrawPlan();
    }
}
