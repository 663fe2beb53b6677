/*
 * Copies the plan view's current multi-selection of slabs, openings, beams, columns, walls and
 * detail lines onto other levels, and narrows that selection by object type. Both flows start from
 * _multiSelection, open a modal dialog owned by the containing window, act only when the dialog
 * returns true, and finish with DrawPlan so the canvas shows the changed view-model collections.
 * Replication adds new elements to the view model's per-level dictionaries, creating a level's
 * list on first use. Filtering passes a reduced item set to ApplySelection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using DorleVan.Builder.ViewModels;
using DorleVan.Builder.Models;
using DorleVan.Builder.Elements.Columns;
using DorleVan.Builder.Elements.Slabs;
using DorleVan.Builder.Elements.Beams;
using DorleVan.Builder.Elements.Common;

namespace DorleVan.Builder.Views
{
    public partial class StructurePlansView : UserControl
    {
        // Opens a ReplicateDialog where the user picks one or more
        // target levels, then copies every multi-selected structural element to
        // each chosen level. Returns with no effect if the dialog is cancelled
        // or no selection was made.
        private void OnReplicate(StructurePlansViewModel vm)
        {
            // Checked before the dialog is built, so an empty selection never shows the level
            // picker at all.
            if (_multiSelection.Count == 0) return;

            // Source levels ordered lowest → highest, for picking the next level above the target.
            var sourceLevelsSorted = vm.Levels.OrderBy(l => l.Elevation).ToList();

            // The dialog is given the full, unsorted level list. Setting Owner keeps the modal
            // dialog tied to the window that hosts this control.
            var dlg = new ReplicateDialog(vm.Levels)
            {
                Owner = Window.GetWindow(this)
            };
            // ShowDialog returns a nullable bool, so both a cancel (false) and a
            // closed-without-result (null) end the command here.
            if (dlg.ShowDialog() != true) return;

            // The dialog can be confirmed with nothing ticked, which is treated the same as a
            // cancel.
            var selectedLevelNames = dlg.SelectedLevelNames;
            if (selectedLevelNames.Count == 0) return;

            // Outer loop is per target level, inner loop per selected item. Each target receives
            // its own independent copy of each element, each with a fresh Guid where an identity
            // is built, so three targets and two selected beams add six beams.
            foreach (var targetLevelName in selectedLevelNames)
            {
                // Snapshot the current selection per element in each loop so
                // only the original source set is replicated to every target.
                foreach (var item in _multiSelection.ToList())
                {
                    // Dispatch is on the ObjectType string. A type not listed here matches no case
                    // and is skipped silently. Inside a case, continue moves to the next selected
                    // item for the current target only.
                    switch (item.ObjectType)
                {
                    case "Slab":
                    {
                        // The source is searched across every level, not just one, and the first
                        // element whose InternalId matches wins.
                        var sourceSlab = vm.SlabsByLevel.SelectMany(kv => kv.Value).FirstOrDefault(s => s.Identity.InternalId == item.ObjectId);
                        if (sourceSlab == null) continue;
                        // The copied slab always gets the Category "Structural.Slab" rather than
                        // the source's category. Only SlabType, the listed geometry fields and
                        // MaterialName carry over.
                        var copy = new DorleVan.Builder.Elements.Slabs.SlabElement
                        {
                            Identity = new DorleVan.Builder.Elements.Common.ElementIdentity { InternalId = Guid.NewGuid().ToString(), Category = "Structural.Slab", LevelId = targetLevelName },
                            Definition = new DorleVan.Builder.Elements.Slabs.SlabDefinition { SlabType = sourceSlab.Definition.SlabType },
                            Geometry = new DorleVan.Builder.Elements.Slabs.SlabGeometry
                            {
                                Points = sourceSlab.Geometry.Points.Select(p => new DorleVan.Builder.Models.BuilderPoint(p.X, p.Y, p.Z)).ToList(),
                                ThicknessMm = sourceSlab.Geometry.ThicknessMm,
                                DrawingMode = sourceSlab.Geometry.DrawingMode,
                                UsageName = sourceSlab.Geometry.UsageName,
                                StructuralType = sourceSlab.Geometry.StructuralType
                            },
                            Material = new DorleVan.Builder.Elements.Common.ElementMaterialReference { MaterialName = sourceSlab.Material.MaterialName }
                        };
                        // A target level that has never held a slab has no dictionary entry yet,
                        // so its list is created before the add.
                        if (!vm.SlabsByLevel.ContainsKey(targetLevelName))
                            vm.SlabsByLevel[targetLevelName] = new List<DorleVan.Builder.Elements.Slabs.SlabElement>();
                        vm.SlabsByLevel[targetLevelName].Add(copy);
                        break;
                    }
                    case "Opening":
                    {
                        // Openings are matched by Id rather than by an ElementIdentity.
                        var sourceOpening = vm.OpeningsByLevel.SelectMany(kv => kv.Value).FirstOrDefault(o => o.Id == item.ObjectId);
                        if (sourceOpening == null) continue;
                        // Points are rebuilt as new BuilderPoint instances, so moving a vertex of
                        // the copy cannot move the source opening.
                        var points = sourceOpening.Points.Select(p => new DorleVan.Builder.Models.BuilderPoint(p.X, p.Y, p.Z)).ToList();
                        // ParentSlabId is computed against the target level and the copied points.
                        // Slab copies added earlier in this same pass are already in
                        // vm.SlabsByLevel when FindParentSlabId runs, so the selection's item
                        // order decides whether they are visible to it.
                        var copy = new DorleVan.Builder.Models.SlabOpening
                        {
                            Points = points,
                            DrawingMode = sourceOpening.DrawingMode,
                            LevelName = targetLevelName,
                            ParentSlabId = FindParentSlabId(vm, targetLevelName, points)
                        };
                        if (!vm.OpeningsByLevel.ContainsKey(targetLevelName))
                            vm.OpeningsByLevel[targetLevelName] = new List<DorleVan.Builder.Models.SlabOpening>();
                        vm.OpeningsByLevel[targetLevelName].Add(copy);
                        break;
                    }
                    case "Beam":
                    {
                        // Unlike slabs, the beam copy keeps the source's Category and carries both
                        // MaterialId and MaterialName.
                        var sourceBeam = vm.BeamsByLevel.SelectMany(kv => kv.Value).FirstOrDefault(b => b.Identity.InternalId == item.ObjectId);
                        if (sourceBeam == null) continue;
                        var copy = new DorleVan.Builder.Elements.Beams.BeamElement
                        {
                            Identity = new DorleVan.Builder.Elements.Common.ElementIdentity { InternalId = Guid.NewGuid().ToString(), Category = sourceBeam.Identity.Category, LevelId = targetLevelName },
                            Geometry = new DorleVan.Builder.Elements.Beams.BeamGeometry
                            {
                                StartX = sourceBeam.Geometry.StartX,
                                StartY = sourceBeam.Geometry.StartY,
                                EndX = sourceBeam.Geometry.EndX,
                                EndY = sourceBeam.Geometry.EndY,
                                WidthMm = sourceBeam.Geometry.WidthMm,
                                DepthMm = sourceBeam.Geometry.DepthMm,
                                BeamType = sourceBeam.Geometry.BeamType,
                                OffsetMm = sourceBeam.Geometry.OffsetMm
                            },
                            Material = new DorleVan.Builder.Elements.Common.ElementMaterialReference { MaterialId = sourceBeam.Material.MaterialId, MaterialName = sourceBeam.Material.MaterialName }
                        };
                        if (!vm.BeamsByLevel.ContainsKey(targetLevelName))
                            vm.BeamsByLevel[targetLevelName] = new List<DorleVan.Builder.Elements.Beams.BeamElement>();
                        vm.BeamsByLevel[targetLevelName].Add(copy);
                        break;
                    }
                    case "Column":
                    {
                        // Columns need a level above the target to span to, so a column selected
                        // for replication to the top level is not created there.
                        var sourceCol = vm.ColumnsByLevel.SelectMany(kv => kv.Value).FirstOrDefault(c => c.Identity.InternalId == item.ObjectId);
                        if (sourceCol == null) continue;
                        // Base level = targetLevelName; top level = the level whose elevation is
                        // the first one above the target; the column is skipped if there is none.
                        var topLevelNameOrNull = sourceLevelsSorted
                            .FirstOrDefault(l => l.Elevation > (vm.Levels.FirstOrDefault(x => x.Name == targetLevelName)?.Elevation ?? double.MinValue));
                        // Worked case: with levels at 0, 3000 and 6000, a target at 3000 gets the
                        // 6000 level as its top, and a target at 6000 finds nothing and is
                        // skipped. The comparison is strict, so a level at the same elevation is
                        // never chosen. A target name missing from Levels falls back to
                        // double.MinValue and picks the lowest level.
                        if (topLevelNameOrNull == null) continue;
                        // LevelSpan sets only TopLevelId. Snap is a fresh default object, and
                        // UserTags is a new list, so editing tags on the copy leaves the source's
                        // tags alone. The Revit and Etabs blocks and ColumnSystem are taken from
                        // the source unchanged.
                        var copy = new DorleVan.Builder.Elements.Columns.ColumnElement
                        {
                            Identity = new DorleVan.Builder.Elements.Common.ElementIdentity { InternalId = Guid.NewGuid().ToString(), Category = sourceCol.Identity.Category, LevelId = targetLevelName },
                            LevelSpan = new DorleVan.Builder.Elements.Common.ElementLevelSpan { TopLevelId = topLevelNameOrNull.Name },
                            Display = new DorleVan.Builder.Elements.Common.ElementDisplayProperties { ColorKey = sourceCol.Display.ColorKey },
                            Snap = new DorleVan.Builder.Elements.Common.ElementSnapProperties(),
                            Metadata = new DorleVan.Builder.Elements.Common.ElementMetadata { UserTags = new List<string>(sourceCol.Metadata.UserTags) },
                            Material = new DorleVan.Builder.Elements.Common.ElementMaterialReference { MaterialName = sourceCol.Material.MaterialName },
                            Geometry = new DorleVan.Builder.Elements.Columns.ColumnGeometry
                            {
                                X = sourceCol.Geometry.X,
                                Y = sourceCol.Geometry.Y,
                                Shape = sourceCol.Geometry.Shape,
                                WidthMm = sourceCol.Geometry.WidthMm,
                                DepthMm = sourceCol.Geometry.DepthMm,
                                DiameterMm = sourceCol.Geometry.DiameterMm,
                                OrientationMode = sourceCol.Geometry.OrientationMode,
                                RotationAngleDegrees = sourceCol.Geometry.RotationAngleDegrees,
                                InsertionPoint = sourceCol.Geometry.InsertionPoint
                            },
                            Revit = new DorleVan.Builder.Elements.Columns.ColumnRevitData
                            {
                                BaseLevel = sourceCol.Revit.BaseLevel,
                                TopLevel = sourceCol.Revit.TopLevel
                            },
                            Etabs = new DorleVan.Builder.Elements.Columns.ColumnEtabsData
                            {
                                StoryName = sourceCol.Etabs.StoryName,
                                SectionName = sourceCol.Etabs.SectionName,
                                LocalAxisAngle = sourceCol.Etabs.LocalAxisAngle
                            },
                            ColumnSystem = sourceCol.ColumnSystem
                        };
                        // As with the other element kinds, the per-level list is created on first
                        // use.
                        if (!vm.ColumnsByLevel.ContainsKey(targetLevelName))
                            vm.ColumnsByLevel[targetLevelName] = new List<DorleVan.Builder.Elements.Columns.ColumnElement>();
                        vm.ColumnsByLevel[targetLevelName].Add(copy);
                        break;
                    }
                    case "Wall":
                    {
                        var sourceWall = vm.WallsByLevel.SelectMany(kv => kv.Value).FirstOrDefault(w => w.Id == item.ObjectId);
                        if (sourceWall == null) continue;
                        // Walls use the same "next level strictly above the target" rule as
                        // columns and are likewise skipped when the target is the highest level.
                        var topLevelNameOrNull = sourceLevelsSorted
                            .FirstOrDefault(l => l.Elevation > (vm.Levels.FirstOrDefault(x => x.Name == targetLevelName)?.Elevation ?? double.MinValue));
                        if (topLevelNameOrNull == null) continue;
                        // The base and top level names are set from the target and the level found
                        // above it. Coordinates, thickness and material name are taken as they
                        // are.
                        var copy = new DorleVan.Builder.Models.StructureWall
                        {
                            StartX = sourceWall.StartX,
                            StartY = sourceWall.StartY,
                            EndX = sourceWall.EndX,
                            EndY = sourceWall.EndY,
                            ThicknessMm = sourceWall.ThicknessMm,
                            MaterialName = sourceWall.MaterialName,
                            BaseLevelName = targetLevelName,
                            TopLevelName = topLevelNameOrNull.Name
                        };
                        if (!vm.WallsByLevel.ContainsKey(targetLevelName))
                            vm.WallsByLevel[targetLevelName] = new List<DorleVan.Builder.Models.StructureWall>();
                        vm.WallsByLevel[targetLevelName].Add(copy);
                        break;
                    }
                    case "DetailLine":
                    {
                        var sourceLine = vm.DetailLinesByLevel.SelectMany(kv => kv.Value).FirstOrDefault(d => d.Id == item.ObjectId);
                        // A missing source line is skipped with an if block rather than continue.
                        // The effect is the same: nothing is added for that item.
                        if (sourceLine != null)
                        {
                            var copy = new DorleVan.Builder.Models.DetailLineElement
                            {
                                StartX = sourceLine.StartX,
                                StartY = sourceLine.StartY,
                                EndX = sourceLine.EndX,
                                EndY = sourceLine.EndY,
                                LevelName = targetLevelName
                            };
                            if (!vm.DetailLinesByLevel.ContainsKey(targetLevelName))
                                vm.DetailLinesByLevel[targetLevelName] = new List<DorleVan.Builder.Models.DetailLineElement>();
                            vm.DetailLinesByLevel[targetLevelName].Add(copy);
                        }
                        break;
                    }
                }
            }
            }

            // Redrawn once after all targets and items are processed, not after each copy.
            DrawPlan();
        }

        // Opens SelectionFilterWindow for the current multi-selection
        // so the user can keep only a kind of object (e.g. "just the walls").
        private bool CanFilterSelection(StructurePlansViewModel vm)
        {
            // Filtering is only offered in the Select tool and only when more than one item is
            // selected, since a single item has nothing to narrow down.
            return vm != null
                && vm.ActiveTool == StructureTool.Select
                && _multiSelection.Count > 1;
        }

        private void OpenSelectionFilter()
        {
            // The view model comes from DataContext. When it is not a StructurePlansViewModel the
            // cast yields null and the command does nothing.
            var vm = DataContext as StructurePlansViewModel;
            if (vm == null || !CanFilterSelection(vm)) return;

            // The summary handed to the dialog is built from the selection, keyed by each item's
            // ObjectType.
            var summary = DorleVan.Builder.Services.Selection.SelectionCategoryFilter
                .Summarize(_multiSelection, i => i.ObjectType);

            var dlg = new SelectionFilterWindow(summary)
            {
                Owner = Window.GetWindow(this)
            };

            if (dlg.ShowDialog() != true) return;

            // The object types ticked in the dialog are applied to the same selection with the
            // same key. The result then replaces the selection through ApplySelection before the
            // plan is redrawn.
            var filtered = DorleVan.Builder.Services.Selection.SelectionCategoryFilter.Apply(
                _multiSelection, i => i.ObjectType, dlg.SelectedObjectTypes);
            ApplySelection(filtered, vm);
            DrawPlan();
        }

        private void SelectionFilterBtn_Click(object sender, RoutedEventArgs e)
        {
            // The button defers to OpenSelectionFilter, which repeats the tool and selection-count
            // checks itself.
            OpenSelectionFilter();
        }
    }
}
