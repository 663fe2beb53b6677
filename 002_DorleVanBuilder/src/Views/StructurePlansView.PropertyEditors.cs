/*
 * Property-editor handlers for slab openings, columns and beams on the structure plan. Each
 * handler reads a new value from a combo box or text box, writes it to the element, redraws with
 * View.DrawPlan, then records a DelegateUndoRedoAction. That action's first delegate restores the
 * captured old value and its second reapplies the new one. Level changes also move the element
 * between the per-level lists, so the list an element sits in follows its level. The angle, size,
 * square-size and diameter helpers reach the column, view and undo stack through a shared
 * ColumnEditContext.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DorleVan.Builder.Elements.Beams;
using DorleVan.Builder.Elements.Columns;
using DorleVan.Builder.Models;
using DorleVan.Builder.ViewModels;

namespace DorleVan.Builder.Views
{
    public partial class StructurePlansView
    {
        private sealed partial class OpeningEditContext
        {
            /// <summary>
            /// Moves Opening2 from the list under its old level to the list under the selected
            /// level in OpeningsByLevel, creating the target list on first use, and records an undo
            /// entry that moves it back. Choosing the level it already has, or clearing the
            /// selection, does nothing.
            /// </summary>
            internal void OnLevelChanged(object sender, SelectionChangedEventArgs e)
            {
                var newLevel = lvlCombo.SelectedItem as string;
                if (newLevel == null || newLevel == Opening2.LevelName)
                    return;

                // Captured before LevelName is overwritten, because both the removal below and the
                // undo closure need the level the opening came from.
                var oldLevel = Opening2.LevelName;

                if (vm.OpeningsByLevel.TryGetValue(oldLevel, out var oldList))
                    oldList.Remove(Opening2);

                Opening2.LevelName = newLevel;
                // A level with no openings yet has no entry, so one is created before the Add
                // below.
                if (!vm.OpeningsByLevel.ContainsKey(newLevel))
                    vm.OpeningsByLevel[newLevel] = new List<SlabOpening>();
                vm.OpeningsByLevel[newLevel].Add(Opening2);
                View.DrawPlan();

                // Shared by undo and redo. Unlike the first move above, it checks Contains before
                // adding, so replaying it when the opening is already in the target list leaves a
                // single entry rather than a duplicate.
                void MoveOpening(string fromLevel, string toLevel)
                {
                    if (vm.OpeningsByLevel.TryGetValue(fromLevel, out var fromList))
                        fromList.Remove(Opening2);

                    Opening2.LevelName = toLevel;
                    if (!vm.OpeningsByLevel.ContainsKey(toLevel))
                        vm.OpeningsByLevel[toLevel] = new List<SlabOpening>();
                    if (!vm.OpeningsByLevel[toLevel].Contains(Opening2))
                        vm.OpeningsByLevel[toLevel].Add(Opening2);
                    View.DrawPlan();
                }

                // Undo moves from newLevel back to oldLevel and redo repeats the original move.
                // Both capture the local level names rather than the combo, so later selections do
                // not change what they do.
                View.PushUndoAction(new DelegateUndoRedoAction("Edit Opening Level",
                    () => MoveOpening(newLevel, oldLevel),
                    () => MoveOpening(oldLevel, newLevel)));
            }

            /// <summary>
            /// Validates the bottom and top selections against the order of vm.Levels. If either
            /// name is missing or the range is upside down, it shows the error label and leaves the
            /// opening unchanged; otherwise it writes both names and records one undo entry
            /// covering the pair.
            /// </summary>
            internal void ApplyRange()
            {
                // A cleared selection becomes an empty string, so the lookups below always get a
                // non-null name.
                var bottom = btmCombo.SelectedItem as string ?? string.Empty;
                var top = topLvlCombo.SelectedItem as string ?? string.Empty;

                // Indices are positions in this list, so "bottom ≤ top" means earlier-or-equal in
                // vm.Levels order. Example: with levels A, B, C, bottom C (index 2) and top A
                // (index 0) fails the check below, while bottom B and top B (1 and 1) passes.
                var levels = vm.Levels.ToList();
                int bottomIndex = levels.FindIndex(l => l.Name == bottom);
                int topIndex = levels.FindIndex(l => l.Name == top);

                // FindIndex returns -1 when no level has the name.
                if (bottomIndex < 0 || topIndex < 0)
                {
                    rangeErrorLbl.Text = "Level not found.";
                    rangeErrorLbl.Visibility = Visibility.Visible;
                    return;
                }

                if (bottomIndex > topIndex)
                {
                    rangeErrorLbl.Text = "Bottom level must be ≤ Top level.";
                    rangeErrorLbl.Visibility = Visibility.Visible;
                    return;
                }

                // Clearing and collapsing the label on success hides an error left by an earlier
                // invalid pick.
                rangeErrorLbl.Text = string.Empty;
                rangeErrorLbl.Visibility = Visibility.Collapsed;

                // Old names are captured for the undo delegate. No comparison with the new names
                // is made, so a call that keeps the same range still records an entry.
                var bottomBefore = Opening2.BottomLevelName;
                var topBefore = Opening2.TopLevelName;

                Opening2.BottomLevelName = bottom;
                Opening2.TopLevelName = top;
                View.DrawPlan();

                View.PushUndoAction(new DelegateUndoRedoAction("Edit Opening Range",
                    () =>
                    {
                        Opening2.BottomLevelName = bottomBefore;
                        Opening2.TopLevelName = topBefore;
                        View.DrawPlan();
                    },
                    () =>
                    {
                        Opening2.BottomLevelName = bottom;
                        Opening2.TopLevelName = top;
                        View.DrawPlan();
                    }));
            }

            /// <summary>
            /// Both combos route through ApplyRange, so a change to either one revalidates the
            /// whole pair against the other's current selection.
            /// </summary>
            internal void OnBottomLevelChanged(object sender, SelectionChangedEventArgs e)
            {
                ApplyRange();
            }

            internal void OnTopLevelChanged(object sender, SelectionChangedEventArgs e)
            {
                ApplyRange();
            }

            /// <summary>
            /// The text must parse as a finite double (TryParse accepts NaN and infinity strings,
            /// which IsFinite rejects) and differ from BottomOffsetMm by more than 0.001. For
            /// example, 150 to 150.0005 is ignored and 150 to 150.01 is applied. Unparsable text
            /// leaves the opening and undo stack untouched.
            /// </summary>
            internal void OnBottomOffsetChanged(object sender, RoutedEventArgs e)
            {
                if (double.TryParse(btmOffBox.Text, out var offset) && double.IsFinite(offset)
                    && Math.Abs(offset - Opening2.BottomOffsetMm) > 0.001)
                {
                    var oldOffset = Opening2.BottomOffsetMm;
                    Opening2.BottomOffsetMm = offset;
                    View.DrawPlan();

                    View.PushUndoAction(new DelegateUndoRedoAction("Edit Opening Bottom Offset",
                        () =>
                        {
                            Opening2.BottomOffsetMm = oldOffset;
                            View.DrawPlan();
                        },
                        () =>
                        {
                            Opening2.BottomOffsetMm = offset;
                            View.DrawPlan();
                        }));
                }
            }

            /// <summary>
            /// Same rules as the bottom offset, applied to TopOffsetMm from topOffBox; the two
            /// offsets are edited and undone independently.
            /// </summary>
            internal void OnTopOffsetChanged(object sender, RoutedEventArgs e)
            {
                if (double.TryParse(topOffBox.Text, out var offset) && double.IsFinite(offset)
                    && Math.Abs(offset - Opening2.TopOffsetMm) > 0.001)
                {
                    var oldOffset = Opening2.TopOffsetMm;
                    Opening2.TopOffsetMm = offset;
                    View.DrawPlan();

                    View.PushUndoAction(new DelegateUndoRedoAction("Edit Opening Top Offset",
                        () =>
                        {
                            Opening2.TopOffsetMm = oldOffset;
                            View.DrawPlan();
                        },
                        () =>
                        {
                            Opening2.TopOffsetMm = offset;
                            View.DrawPlan();
                        }));
                }
            }
        }

        /// <summary>
        /// Per-column editing state: the column, its view and view model, and the system, base and
        /// top combos whose handlers below update it. The angle and size helpers share one instance
        /// through their Context field.
        /// </summary>
        private sealed class ColumnEditContext
        {
            public ComboBox sysCombo;
            public ColumnElement col;
            public StructurePlansView View;
            public ComboBox baseCombo;
            public StructurePlansViewModel vm;
            public ComboBox topCombo;
            public Action RevertAction;

            /// <summary>
            /// Acts only on an enabled item whose text is "Concrete", and only when the column is
            /// not already concrete; picking any other item leaves the column as it is.
            /// </summary>
            internal void OnSystemChanged(object sender, SelectionChangedEventArgs e)
            {
                var item = sysCombo.SelectedItem as ComboBoxItem;
                if (item == null || !item.IsEnabled)
                    return;

                var text = item.Content as string;
                if (text != null && text == "Concrete" && col.ColumnSystem != ColumnSystem.Concrete)
                {
                    // The prior system is captured so undo can restore whatever system the column
                    // had; redo goes through ApplyConcreteSystem.
                    var previousSystem = col.ColumnSystem;
                    col.ColumnSystem = ColumnSystem.Concrete;
                    View.DrawPlan();

                    View.PushUndoAction(new DelegateUndoRedoAction("Edit Column System",
                        () =>
                        {
                            col.ColumnSystem = previousSystem;
                            View.DrawPlan();
                        },
                        ApplyConcreteSystem));
                }
            }

            /// <summary>
            /// Redo target for the system change; it sets the column to concrete whatever its
            /// current system and redraws.
            /// </summary>
            internal void ApplyConcreteSystem()
            {
                col.ColumnSystem = ColumnSystem.Concrete;
                View.DrawPlan();
            }

            /// <summary>
            /// Same move pattern as openings, keyed by col.Identity.LevelId in ColumnsByLevel. Here
            /// the level id is set before the lists are updated, but removal uses the captured
            /// oldLevel, so the order does not change which list is searched.
            /// </summary>
            internal void OnBaseLevelChanged(object sender, SelectionChangedEventArgs e)
            {
                var newLevel = baseCombo.SelectedItem as string;
                if (newLevel == null || newLevel == col.Identity.LevelId)
                    return;

                var oldLevel = col.Identity.LevelId;
                col.Identity.LevelId = newLevel;

                if (vm.ColumnsByLevel.TryGetValue(oldLevel, out var oldList))
                    oldList.Remove(col);
                if (!vm.ColumnsByLevel.ContainsKey(newLevel))
                    vm.ColumnsByLevel[newLevel] = new List<ColumnElement>();
                vm.ColumnsByLevel[newLevel].Add(col);
                View.DrawPlan();

                // The Contains guard keeps repeated undo and redo from adding the column twice to
                // the target list.
                void MoveColumn(string fromLevel, string toLevel)
                {
                    if (vm.ColumnsByLevel.TryGetValue(fromLevel, out var fromList))
                        fromList.Remove(col);

                    col.Identity.LevelId = toLevel;
                    if (!vm.ColumnsByLevel.ContainsKey(toLevel))
                        vm.ColumnsByLevel[toLevel] = new List<ColumnElement>();
                    if (!vm.ColumnsByLevel[toLevel].Contains(col))
                        vm.ColumnsByLevel[toLevel].Add(col);
                    View.DrawPlan();
                }

                View.PushUndoAction(new DelegateUndoRedoAction("Edit Column Base Level",
                    () => MoveColumn(newLevel, oldLevel),
                    () => MoveColumn(oldLevel, newLevel)));
            }

            /// <summary>
            /// Changes only col.LevelSpan.TopLevelId and does not compare it with the base level,
            /// so no base-to-top ordering is checked here, unlike ApplyRange for openings.
            /// </summary>
            internal void OnTopLevelChanged(object sender, SelectionChangedEventArgs e)
            {
                var newTop = topCombo.SelectedItem as string;
                if (newTop == null || newTop == col.LevelSpan.TopLevelId)
                    return;

                var previousTop = col.LevelSpan.TopLevelId;
                col.LevelSpan.TopLevelId = newTop;
                View.DrawPlan();

                View.PushUndoAction(new DelegateUndoRedoAction("Edit Column Top Level",
                    () =>
                    {
                        col.LevelSpan.TopLevelId = previousTop;
                        View.DrawPlan();
                    },
                    () =>
                    {
                        col.LevelSpan.TopLevelId = newTop;
                        View.DrawPlan();
                    }));
            }
        }

        /// <summary>
        /// Angle editor bound to a ColumnEditContext; it reads angBox and edits the column's
        /// rotation through Context.
        /// </summary>
        private sealed class ColumnAngleFields
        {
            public TextBox angBox;
            public ColumnEditContext Context;

            internal void OnAngleChanged(object sender, RoutedEventArgs e)
            {
                // Unlike the size editors, there is no lower bound: zero and negative angles pass.
                // Only unparsable text or a change of 0.001 degrees or less is ignored.
                if (!double.TryParse(angBox.Text, out var newAngle)
                    || Math.Abs(newAngle - Context.col.Geometry.RotationAngleDegrees) <= 0.001)
                    return;

                var oldAngle = Context.col.Geometry.RotationAngleDegrees;
                Context.col.Geometry.RotationAngleDegrees = newAngle;
                Context.View.DrawPlan();

                Context.View.PushUndoAction(new DelegateUndoRedoAction("Edit Column Angle",
                    () =>
                    {
                        Context.col.Geometry.RotationAngleDegrees = oldAngle;
                        Context.View.DrawPlan();
                    },
                    () =>
                    {
                        Context.col.Geometry.RotationAngleDegrees = newAngle;
                        Context.View.DrawPlan();
                    }));
            }
        }

        /// <summary>
        /// Width and depth editors for rectangular columns; each dimension is edited and undone
        /// separately through the shared Context.
        /// </summary>
        private sealed class ColumnSizeHandler
        {
            public TextBox wBox;
            public TextBox dBox;
            public ColumnEditContext Context;

            internal void OnWidthChanged(object sender, RoutedEventArgs e)
            {
                // Rejects unparsable, zero or negative widths and changes of 0.001 or less, so an
                // unchanged value records no undo entry.
                if (!double.TryParse(wBox.Text, out var newWidth) || newWidth <= 0d
                    || Math.Abs(newWidth - Context.col.Geometry.WidthMm) <= 0.001)
                    return;

                var oldWidth = Context.col.Geometry.WidthMm;
                Context.col.Geometry.WidthMm = newWidth;
                Context.View.DrawPlan();

                Context.View.PushUndoAction(new DelegateUndoRedoAction("Edit Column Width",
                    () =>
                    {
                        Context.col.Geometry.WidthMm = oldWidth;
                        Context.View.DrawPlan();
                    },
                    () =>
                    {
                        Context.col.Geometry.WidthMm = newWidth;
                        Context.View.DrawPlan();
                    }));
            }

            /// <summary>
            /// Same checks as width, applied to DepthMm from dBox.
            /// </summary>
            internal void OnDepthChanged(object sender, RoutedEventArgs e)
            {
                if (!double.TryParse(dBox.Text, out var newDepth) || newDepth <= 0d
                    || Math.Abs(newDepth - Context.col.Geometry.DepthMm) <= 0.001)
                    return;

                var oldDepth = Context.col.Geometry.DepthMm;
                Context.col.Geometry.DepthMm = newDepth;
                Context.View.DrawPlan();

                Context.View.PushUndoAction(new DelegateUndoRedoAction("Edit Column Depth",
                    () =>
                    {
                        Context.col.Geometry.DepthMm = oldDepth;
                        Context.View.DrawPlan();
                    },
                    () =>
                    {
                        Context.col.Geometry.DepthMm = newDepth;
                        Context.View.DrawPlan();
                    }));
            }
        }

        /// <summary>
        /// Single-size editor that writes one value to both width and depth.
        /// </summary>
        private sealed class ColumnSquareSizeHandler
        {
            public TextBox sBox;
            public ColumnEditContext Context;

            internal void OnSquareSizeChanged(object sender, RoutedEventArgs e)
            {
                // The change check uses WidthMm alone, and only the old width is captured, so undo
                // writes that width back to both dimensions. Example: width 400 and new size 500
                // set both to 500; undo sets both to 400.
                if (!double.TryParse(sBox.Text, out var newSize) || newSize <= 0d
                    || Math.Abs(newSize - Context.col.Geometry.WidthMm) <= 0.001)
                    return;

                var oldSize = Context.col.Geometry.WidthMm;
                Context.col.Geometry.WidthMm = newSize;
                Context.col.Geometry.DepthMm = newSize;
                Context.View.DrawPlan();

                Context.View.PushUndoAction(new DelegateUndoRedoAction("Edit Column Width",
                    () =>
                    {
                        Context.col.Geometry.WidthMm = oldSize;
                        Context.col.Geometry.DepthMm = oldSize;
                        Context.View.DrawPlan();
                    },
                    () =>
                    {
                        Context.col.Geometry.WidthMm = newSize;
                        Context.col.Geometry.DepthMm = newSize;
                        Context.View.DrawPlan();
                    }));
            }
        }

        /// <summary>
        /// Diameter editor for circular columns, with the same positive-value and 0.001 tolerance
        /// checks as the rectangular sizes.
        /// </summary>
        private sealed class CircularColumnFields
        {
            public TextBox diaBox;
            public ColumnEditContext Context;

            internal void OnDiameterChanged(object sender, RoutedEventArgs e)
            {
                if (!double.TryParse(diaBox.Text, out var newDiameter) || newDiameter <= 0d
                    || Math.Abs(newDiameter - Context.col.Geometry.DiameterMm) <= 0.001)
                    return;

                var oldDiameter = Context.col.Geometry.DiameterMm;
                Context.col.Geometry.DiameterMm = newDiameter;
                Context.View.DrawPlan();

                Context.View.PushUndoAction(new DelegateUndoRedoAction("Edit Column Diameter",
                    () =>
                    {
                        Context.col.Geometry.DiameterMm = oldDiameter;
                        Context.View.DrawPlan();
                    },
                    () =>
                    {
                        Context.col.Geometry.DiameterMm = newDiameter;
                        Context.View.DrawPlan();
                    }));
            }
        }

        /// <summary>
        /// Beam editor holding width and depth boxes, a type combo and a level combo; each handler
        /// applies one property and pushes its own undo entry.
        /// </summary>
        private sealed class BeamEditContext
        {
            public TextBox wBox;
            public BeamElement beam;
            public StructurePlansView View;
            public TextBox dBox;
            public ComboBox beamTypeCombo;
            public ComboBox beamLvlCombo;
            public StructurePlansViewModel vm;

            /// <summary>
            /// Positive widths only; a difference of 0.001 or less from the current width counts as
            /// no change and records nothing.
            /// </summary>
            internal void OnWidthChanged(object sender, RoutedEventArgs e)
            {
                if (!double.TryParse(wBox.Text, out var newWidth) || newWidth <= 0d
                    || Math.Abs(newWidth - beam.Geometry.WidthMm) <= 0.001)
                    return;

                var oldWidth = beam.Geometry.WidthMm;
                beam.Geometry.WidthMm = newWidth;
                View.DrawPlan();

                View.PushUndoAction(new DelegateUndoRedoAction("Edit Beam Width",
                    () =>
                    {
                        beam.Geometry.WidthMm = oldWidth;
                        View.DrawPlan();
                    },
                    () =>
                    {
                        beam.Geometry.WidthMm = newWidth;
                        View.DrawPlan();
                    }));
            }

            /// <summary>
            /// Same rules as width, applied to DepthMm from dBox.
            /// </summary>
            internal void OnDepthChanged(object sender, RoutedEventArgs e)
            {
                if (!double.TryParse(dBox.Text, out var newDepth) || newDepth <= 0d
                    || Math.Abs(newDepth - beam.Geometry.DepthMm) <= 0.001)
                    return;

                var oldDepth = beam.Geometry.DepthMm;
                beam.Geometry.DepthMm = newDepth;
                View.DrawPlan();

                View.PushUndoAction(new DelegateUndoRedoAction("Edit Beam Depth",
                    () =>
                    {
                        beam.Geometry.DepthMm = oldDepth;
                        View.DrawPlan();
                    },
                    () =>
                    {
                        beam.Geometry.DepthMm = newDepth;
                        View.DrawPlan();
                    }));
            }

            internal void OnBeamTypeChanged(object sender, SelectionChangedEventArgs e)
            {
                // Only index 1 means SpandrelBeam. Any other index, including -1 when nothing is
                // selected, maps to StandardBeam.
                var newType = beamTypeCombo.SelectedIndex == 1 ? BeamType.SpandrelBeam : BeamType.StandardBeam;
                // Reselecting the current type, or any index other than 1 on a standard beam,
                // records nothing.
                if (newType == beam.Geometry.BeamType)
                    return;

                // Captured before the write so undo can put back the previous type.
                var oldType = beam.Geometry.BeamType;
                beam.Geometry.BeamType = newType;
                View.DrawPlan();

                View.PushUndoAction(new DelegateUndoRedoAction("Edit Beam Type",
                    () =>
                    {
                        beam.Geometry.BeamType = oldType;
                        View.DrawPlan();
                    },
                    () =>
                    {
                        beam.Geometry.BeamType = newType;
                        View.DrawPlan();
                    }));
            }

            /// <summary>
            /// Moves the beam between BeamsByLevel lists keyed by Identity.LevelId, following the
            /// same remove, create-if-missing and add steps as openings.
            /// </summary>
            internal void OnLevelChanged(object sender, SelectionChangedEventArgs e)
            {
                var newLevel = beamLvlCombo.SelectedItem as string;
                if (newLevel == null || newLevel == beam.Identity.LevelId)
                    return;

                // Captured before LevelId is overwritten; the removal and the undo closure both
                // depend on it.
                var oldLevel = beam.Identity.LevelId;

                if (vm.BeamsByLevel.TryGetValue(oldLevel, out var oldList))
                    oldList.Remove(beam);

                beam.Identity.LevelId = newLevel;
                if (!vm.BeamsByLevel.ContainsKey(newLevel))
                    vm.BeamsByLevel[newLevel] = new List<BeamElement>();
                vm.BeamsByLevel[newLevel].Add(beam);
                View.DrawPlan();

                // The Contains guard prevents duplicate entries when undo or redo replays the
                // move.
                void MoveBeam(string fromLevel, string toLevel)
                {
                    if (vm.BeamsByLevel.TryGetValue(fromLevel, out var fromList))
                        fromList.Remove(beam);

                    beam.Identity.LevelId = toLevel;
                    if (!vm.BeamsByLevel.ContainsKey(toLevel))
                        vm.BeamsByLevel[toLevel] = new List<BeamElement>();
                    if (!vm.BeamsByLevel[toLevel].Contains(beam))
                        vm.BeamsByLevel[toLevel].Add(beam);
                    View.DrawPlan();
                }

                View.PushUndoAction(new DelegateUndoRedoAction("Edit Beam Level",
                    () => MoveBeam(newLevel, oldLevel),
                    () => MoveBeam(oldLevel, newLevel)));
            }
        }
    }
}
