/*
 * Nested helper types for the plan view. Each one holds the state an edit needs (the element, the
 * view model's per-level lists, old and new values) and exposes small methods that serve as lookup
 * predicates or as undo/redo callbacks. Most edit methods change an element or a level list and
 * then call DrawPlan so the canvas shows the change. The pile handlers apply a change first and
 * then push a DelegateUndoRedoAction whose lambdas reassign the captured old or new value. Level
 * moves and split/merge states re-add an element only when it is absent, so repeated undo/redo
 * never duplicates it.
 */
using Microsoft.Win32;
using DorleVan.Builder.Elements.Columns;
using DorleVan.Builder.Elements.Beams;
using DorleVan.Builder.Elements.Piles;
using DorleVan.Builder.Elements.Slabs;
using DorleVan.Builder.Models;
using DorleVan.Builder.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DorleVan.Builder.Views
{
    public partial class StructurePlansView : UserControl
    {
        private enum WallCommitResult
        {
            Success,
            InvalidGeometry,
            DuplicateLabelCancelled
        }

        private enum PdfQualityMode
        {
            Auto,
            Normal,
            High,
            Ultra
        }

        // =============================================================
        // BEAM EDITING
        // =============================================================
        private sealed partial class BeamTypeContext
        {
            /// <summary>
            /// Writes NewBeamType onto the edited beam's geometry and redraws so the plan shows the
            /// new type at once.
            /// </summary>
            internal void ApplyBeamType()
            {
                EditContext.Context.beam.Geometry.BeamType = NewBeamType;
                EditContext.Context.View.DrawPlan();
            }
        }

        /// <summary>
        /// FromLevelId and ToLevelId stay fixed, so MoveBeamForward and MoveBeamBack mirror each
        /// other and can act as a redo/undo pair.
        /// </summary>
        private sealed class BeamLevelMove
        {
            public string FromLevelId = null!;
            public string ToLevelId = null!;
            public BeamEditContext Context = null!;

            internal void MoveBeamForward()
            {
                MoveBeam(FromLevelId, ToLevelId);
            }

            internal void MoveBeamBack()
            {
                MoveBeam(ToLevelId, FromLevelId);
            }

            /// <summary>
            /// Removal uses the fromLevel argument rather than the beam's current LevelId, and a
            /// missing source list is skipped. The target list is created on first use, and the
            /// Contains check means a second forward move leaves a single entry.
            /// </summary>
            private void MoveBeam(string fromLevel, string toLevel)
            {
                var beamsByLevel = Context.vm.BeamsByLevel;

                if (beamsByLevel.TryGetValue(fromLevel, out var fromList))
                    fromList.Remove(Context.beam);

                Context.beam.Identity.LevelId = toLevel;

                if (!beamsByLevel.ContainsKey(toLevel))
                    beamsByLevel[toLevel] = new List<BeamElement>();

                if (!beamsByLevel[toLevel].Contains(Context.beam))
                    beamsByLevel[toLevel].Add(Context.beam);

                Context.View.DrawPlan();
            }
        }

        // =============================================================
        // PILE EDITING
        // =============================================================
        private sealed class PileEditContext
        {
            public TextBox dBox = null!;
            public PileElement pile = null!;
            public StructurePlansView PlanView = null!;
            public TextBox lBox = null!;
            public ComboBox lvlCombo = null!;
            public StructurePlansViewModel ViewModel = null!;

            /// <summary>
            /// Returns early on text that does not parse, on values of zero or less, and on changes
            /// within 0.001 mm. For example, retyping "600" on a 600 mm pile pushes no undo entry.
            /// double.TryParse reads the text in the current culture.
            /// </summary>
            internal void OnDiameterChanged(object sender, RoutedEventArgs e)
            {
                if (!double.TryParse(dBox.Text, out double diameter) || diameter <= 0d)
                    return;

                if (Math.Abs(diameter - pile.Geometry.DiameterMm) <= 0.001)
                    return;

                // The values are copied into locals before the assignment, so the undo lambda
                // restores the value from before this edit rather than whatever the field holds
                // later.
                double oldDiameter = pile.Geometry.DiameterMm;
                double newDiameter = diameter;

                pile.Geometry.DiameterMm = newDiameter;
                PlanView.DrawPlan();

                // The change is already applied, so the action is pushed without being run. Each
                // lambda only reassigns and redraws, so running it again gives the same result.
                PlanView.PushUndoAction(new DelegateUndoRedoAction(
                    "Edit Pile Diameter",
                    () =>
                    {
                        pile.Geometry.DiameterMm = oldDiameter;
                        PlanView.DrawPlan();
                    },
                    () =>
                    {
                        pile.Geometry.DiameterMm = newDiameter;
                        PlanView.DrawPlan();
                    }));
            }

            /// <summary>
            /// Follows the same steps as the diameter handler: skip invalid or unchanged input,
            /// apply, redraw, then push an undo entry that captures both lengths.
            /// </summary>
            internal void OnLengthChanged(object sender, RoutedEventArgs e)
            {
                if (!double.TryParse(lBox.Text, out double length) || length <= 0d)
                    return;

                if (Math.Abs(length - pile.Geometry.LengthMm) <= 0.001)
                    return;

                double oldLength = pile.Geometry.LengthMm;
                double newLength = length;

                pile.Geometry.LengthMm = newLength;
                PlanView.DrawPlan();

                PlanView.PushUndoAction(new DelegateUndoRedoAction(
                    "Edit Pile Length",
                    () =>
                    {
                        pile.Geometry.LengthMm = oldLength;
                        PlanView.DrawPlan();
                    },
                    () =>
                    {
                        pile.Geometry.LengthMm = newLength;
                        PlanView.DrawPlan();
                    }));
            }

            internal void OnPileLevelChanged(object sender, SelectionChangedEventArgs e)
            {
                // The cast gives null for a cleared or non-string selection, and both that and
                // reselecting the current level leave the pile untouched.
                string? selectedLevel = lvlCombo.SelectedItem as string;
                if (selectedLevel == null || selectedLevel == pile.Identity.LevelId)
                    return;

                string oldLevel = pile.Identity.LevelId;
                string newLevel = selectedLevel;

                if (ViewModel.PilesByLevel.TryGetValue(oldLevel, out var oldList))
                    oldList.Remove(pile);

                pile.Identity.LevelId = newLevel;

                if (!ViewModel.PilesByLevel.ContainsKey(newLevel))
                    ViewModel.PilesByLevel[newLevel] = new List<PileElement>();

                // Unlike MovePile, this first move adds without a Contains check.
                ViewModel.PilesByLevel[newLevel].Add(pile);
                PlanView.DrawPlan();

                // Undo and redo go through MovePile with the levels swapped, so they do not depend
                // on the combo box.
                PlanView.PushUndoAction(new DelegateUndoRedoAction(
                    "Edit Pile Level",
                    () => MovePile(newLevel, oldLevel),
                    () => MovePile(oldLevel, newLevel)));
            }

            /// <summary>
            /// Same steps as BeamLevelMove.MoveBeam: remove from the source list if it exists, set
            /// LevelId, create the target list if needed, add once, redraw.
            /// </summary>
            private void MovePile(string fromLevel, string toLevel)
            {
                if (ViewModel.PilesByLevel.TryGetValue(fromLevel, out var fromList))
                    fromList.Remove(pile);

                pile.Identity.LevelId = toLevel;

                if (!ViewModel.PilesByLevel.ContainsKey(toLevel))
                    ViewModel.PilesByLevel[toLevel] = new List<PileElement>();

                if (!ViewModel.PilesByLevel[toLevel].Contains(pile))
                    ViewModel.PilesByLevel[toLevel].Add(pile);

                PlanView.DrawPlan();
            }
        }

        // =============================================================
        // PLAN CLICK / COLUMN PLACEMENT
        // =============================================================
        private sealed class PlanClickContext
        {
            public StructurePlansViewModel ViewModel = null!;
            public StructurePlansView PlanView = null!;

            /// <summary>
            /// True only when the foundation's Id equals the view's selected foundation id and its
            /// type is Raft.
            /// </summary>
            internal bool IsSelectedRaft(FoundationElement x)
            {
                return x.Id == PlanView._selectedFoundationId
                    && x.FoundationType == FoundationType.Raft;
            }
        }

        /// <summary>
        /// Remove and add pair for a placed column. Both look up the list by the column's current
        /// LevelId, so that id must stay the same between the two calls or the column lands in
        /// another list.
        /// </summary>
        private sealed class ColumnLevelSync
        {
            public ColumnElement placed = null!;
            public PlanClickContext Context = null!;

            internal void RemoveColumnFromLevel()
            {
                if (Context.ViewModel.ColumnsByLevel.TryGetValue(placed.Identity.LevelId, out var columns))
                    columns.Remove(placed);

                Context.PlanView.DrawPlan();
            }

            /// <summary>
            /// Creates the level list when it is missing. The Contains guard makes a repeated redo
            /// harmless.
            /// </summary>
            internal void AddColumnToLevel()
            {
                var columnsByLevel = Context.ViewModel.ColumnsByLevel;
                string levelId = placed.Identity.LevelId;

                if (!columnsByLevel.ContainsKey(levelId))
                    columnsByLevel[levelId] = new List<ColumnElement>();

                if (!columnsByLevel[levelId].Contains(placed))
                    columnsByLevel[levelId].Add(placed);

                Context.PlanView.DrawPlan();
            }
        }

        private sealed class PileIdMatch
        {
            public string hitId = null!;

            /// <summary>
            /// Predicate that finds a pile by its InternalId, for example through Find or
            /// FirstOrDefault.
            /// </summary>
            internal bool MatchesPile(PileElement p)
            {
                return p.Identity.InternalId == hitId;
            }
        }

        private sealed class SlabOpeningIdMatch
        {
            public string openingHit = null!;

            internal bool MatchesOpening(SlabOpening o)
            {
                return o.Id == openingHit;
            }
        }

        // =============================================================
        // SLAB BOUNDARY EDIT
        // =============================================================
        private sealed class SlabBoundaryEditContext
        {
            /// <summary>
            /// editedCopy and originalCopy are snapshots of the boundary. Each apply builds a new
            /// list from one of them, so later edits to Geometry.Points do not change the snapshot
            /// list itself, though the point objects are not copied.
            /// </summary>
            public SlabElement target = null!;
            public List<BuilderPoint> editedCopy = null!;
            public List<BuilderPoint> originalCopy = null!;
            public StructurePlansView PlanView = null!;

            /// <summary>
            /// These two apply methods do not redraw. Only the undo and redo wrappers below call
            /// DrawPlan.
            /// </summary>
            internal void ApplyEditedPoints()
            {
                target.Geometry.Points = new List<BuilderPoint>(editedCopy);
            }

            internal void ApplyOriginalPoints()
            {
                target.Geometry.Points = new List<BuilderPoint>(originalCopy);
            }

            internal void UndoPointsEdit()
            {
                ApplyOriginalPoints();
                PlanView.DrawPlan();
            }

            internal void RedoPointsEdit()
            {
                ApplyEditedPoints();
                PlanView.DrawPlan();
            }
        }

        // =============================================================
        // BEAM SPLIT / MERGE
        // =============================================================
        private sealed class BeamColumnDivisionState
        {
            /// <summary>
            /// Swaps an original beam for its segments inside one level's beam list. The matchers
            /// locate the beam by InternalId and the level by Name.
            /// </summary>
            public string beamId = null!;
            public string levelKey = null!;
            public List<BeamElement> beamList = null!;
            public BeamElement original = null!;
            public List<BeamElement> segments = null!;
            public StructurePlansView PlanView = null!;

            internal bool MatchesBeam(BeamElement b)
            {
                return b.Identity.InternalId == beamId;
            }

            internal bool MatchesLevel(BuilderLevel l)
            {
                return l.Name == levelKey;
            }

            /// <summary>
            /// Removes the original and appends each segment that is missing, so a second call
            /// changes nothing. The segments go at the end of the list, not at the original's
            /// position.
            /// </summary>
            internal void ApplySplit()
            {
                beamList.Remove(original);
                foreach (var segment in segments)
                {
                    if (!beamList.Contains(segment))
                        beamList.Add(segment);
                }
            }

            /// <summary>
            /// Removes every segment and re-adds the original at the end of the list if it is
            /// absent. Its earlier position in the list is not restored.
            /// </summary>
            internal void RevertSplit()
            {
                foreach (var segment in segments)
                    beamList.Remove(segment);

                if (!beamList.Contains(original))
                    beamList.Add(original);
            }

            internal void UndoSplit()
            {
                RevertSplit();
                PlanView.DrawPlan();
            }

            internal void RedoSplit()
            {
                ApplySplit();
                PlanView.DrawPlan();
            }
        }

        private sealed class ColumnCandidate
        {
            /// <summary>
            /// The two predicates find, by level Name, the level in the column's Identity.LevelId
            /// and the level in LevelSpan.TopLevelId.
            /// </summary>
            public ColumnElement Column2 = null!;

            internal bool MatchesIdentityLevel(BuilderLevel l)
            {
                return l.Name == Column2.Identity.LevelId;
            }

            internal bool MatchesTopLevel(BuilderLevel l)
            {
                return l.Name == Column2.LevelSpan.TopLevelId;
            }
        }

        /// <summary>
        /// Same list swap as BeamColumnDivisionState: the merge removes original and adds segments,
        /// the revert does the reverse, and the Contains checks keep both idempotent.
        /// </summary>
        private sealed class BeamMergeEdit
        {
            public string beamId = null!;
            public string levelKey = null!;
            public List<BeamElement> beamList = null!;
            public BeamElement original = null!;
            public List<BeamElement> segments = null!;
            public StructurePlansView PlanView = null!;

            internal bool MatchesBeam(BeamElement b)
            {
                return b.Identity.InternalId == beamId;
            }

            internal bool MatchesLevel(BuilderLevel l)
            {
                return l.Name == levelKey;
            }

            internal void ApplyMerge()
            {
                beamList.Remove(original);
                foreach (var segment in segments)
                {
                    if (!beamList.Contains(segment))
                        beamList.Add(segment);
                }
            }

            internal void RevertMerge()
            {
                foreach (var segment in segments)
                    beamList.Remove(segment);

                if (!beamList.Contains(original))
                    beamList.Add(original);
            }

            internal void UndoMerge()
            {
                RevertMerge();
                PlanView.DrawPlan();
            }

            internal void RedoMerge()
            {
                ApplyMerge();
                PlanView.DrawPlan();
            }
        }

        // =============================================================
        // LEVEL FILTERS / SELECTION MATCHING
        // =============================================================
        private sealed class LevelViewContext
        {
            public StructurePlansViewModel ViewModel = null!;
        }

        private sealed class ElevationLevelFilter
        {
            public string targetLevelName = null!;
            public LevelViewContext Context = null!;
            public Func<BuilderLevel, bool>? FirstNameMatch;
            public Func<BuilderLevel, bool>? ElevationCompare;
            public Func<BuilderLevel, bool>? SecondNameMatch;
            public Func<BuilderLevel, bool>? ElevationFilter;

            /// <summary>
            /// The delegate is cached in a field on first use and reused after that. The target
            /// elevation is looked up again on every call, which is a linear scan of Levels. The
            /// comparison is strict: with the target at 3000, a level at 3000 fails and one at 6000
            /// passes. If no level has targetLevelName, the bound is double.MinValue and nearly
            /// every level passes.
            /// </summary>
            internal bool IsAboveTargetLevel(BuilderLevel l)
            {
                FirstNameMatch ??= MatchesTargetName;
                return l.Elevation > (Context.ViewModel.Levels.FirstOrDefault(FirstNameMatch)?.Elevation ?? double.MinValue);
            }

            internal bool MatchesTargetName(BuilderLevel x)
            {
                return x.Name == targetLevelName;
            }

            /// <summary>
            /// Behaves like IsAboveTargetLevel but caches its name matcher in SecondNameMatch.
            /// </summary>
            internal bool IsAboveTargetLevelAlt(BuilderLevel l)
            {
                SecondNameMatch ??= MatchesTargetNameAlt;
                return l.Elevation > (Context.ViewModel.Levels.FirstOrDefault(SecondNameMatch)?.Elevation ?? double.MinValue);
            }

            internal bool MatchesTargetNameAlt(BuilderLevel x)
            {
                return x.Name == targetLevelName;
            }
        }

        /// <summary>
        /// Each predicate compares item.ObjectId with one element kind's id. Slabs, beams and
        /// columns use Identity.InternalId, while openings, walls and detail lines use Id.
        /// </summary>
        private sealed class SelectionMatcher
        {
            public SelectionItem item = null!;

            internal bool MatchesSlab(SlabElement s)
            {
                return s.Identity.InternalId == item.ObjectId;
            }

            internal bool MatchesOpening(SlabOpening o)
            {
                return o.Id == item.ObjectId;
            }

            internal bool MatchesBeam(BeamElement b)
            {
                return b.Identity.InternalId == item.ObjectId;
            }

            internal bool MatchesColumn(ColumnElement c)
            {
                return c.Identity.InternalId == item.ObjectId;
            }

            internal bool MatchesWall(StructureWall w)
            {
                return w.Id == item.ObjectId;
            }

            internal bool MatchesDetailLine(DetailLineElement d)
            {
                return d.Id == item.ObjectId;
            }
        }

        private sealed class OpeningSlabMatch
        {
            public SlabElement Slab2 = null!;

            /// <summary>
            /// Selects the openings whose ParentSlabId equals the slab's InternalId.
            /// </summary>
            internal bool OpeningBelongsToSlab(SlabOpening o)
            {
                return o.ParentSlabId == Slab2.Identity.InternalId;
            }
        }
    }
}
