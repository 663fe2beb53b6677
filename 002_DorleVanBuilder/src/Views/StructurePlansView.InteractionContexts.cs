/*
 * Nested helper classes for StructurePlansView that hold state shared by small predicates,
 * transforms and handlers. Selection and snap helpers convert world coordinates with
 * View.WorldToScreen and test the results against a screen rectangle, screen bounds or pixel-style
 * distance thresholds. Level filters compare element level names against vm.Levels or
 * BuilderLevel.Name. Commit and placement classes add elements to or remove them from the view
 * model's per-level lists, then call View.DrawPlan. The slab property handlers apply each edit at
 * once, redraw, and push a DelegateUndoRedoAction that holds the before and after values.
 */
using Microsoft.Win32;
using DorleVan.Builder.ViewModels;
using DorleVan.Builder.Elements.Piles;
using DorleVan.Builder.Elements.Columns;
using DorleVan.Builder.Elements.Beams;
using DorleVan.Builder.Elements.Slabs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using Path = System.IO.Path;
using DorleVan.Builder.Models;
using DorleVan.Builder.Services;

namespace DorleVan.Builder.Views;

public partial class StructurePlansView : UserControl
{
    /// <summary>
    /// Holds the inputs of one selection pass: the screen-space rectangle, the window-or-crossing
    /// mode, the active level, and pairs of a world-to-screen mapper and two point tests whose
    /// signatures match the ToScreenPoint* and IsInSelection* methods below.
    /// </summary>
    private sealed class SelectionHitTester
    {
        public StructurePlansView View;

        /// <summary>
        /// Inclusive screen-space bounds used only by IsInWindowBounds, while the other tests use
        /// selRect, so both must describe the same area for window and crossing results to agree.
        /// </summary>
        public double ScreenMinX, ScreenMaxX, ScreenMinY, ScreenMaxY;

        /// <summary>
        /// Chooses the rule in IsSegmentInSelection: true requires a segment to lie fully inside
        /// the bounds, false accepts any segment that touches selRect.
        /// </summary>
        public bool isWindow;

        /// <summary>
        /// Screen-space rectangle; Rect.Contains counts points on its edges as inside.
        /// </summary>
        public Rect selRect;

        /// <summary>
        /// Level name passed with vm.Levels to the static eligibility checks in IsOpeningOnLevel
        /// and IsPileOnLevel.
        /// </summary>
        public string levelName;

        public StructurePlansViewModel vm;

        /// <summary>
        /// Each mapper below returns the screen point of a BuilderPoint with Z ignored; the paired
        /// testers take that screen point.
        /// </summary>
        public Func<BuilderPoint, Point> ToScreenMapperOne;

        public Func<Point, bool> HitTesterOne;

        public Func<Point, bool> HitTesterTwo;

        public Func<BuilderPoint, Point> ToScreenMapperTwo;

        public Func<Point, bool> HitTesterThree;

        public Func<Point, bool> HitTesterFour;

        public Func<BuilderPoint, Point> ToScreenMapperThree;

        public Func<Point, bool> HitTesterFive;

        public Func<Point, bool> HitTesterSix;

        public Func<BuilderPoint, Point> ToScreenMapperFour;

        public Func<Point, bool> HitTesterSeven;

        public Func<Point, bool> HitTesterEight;

        public Func<BuilderPoint, Point> ToScreenMapperFive;

        public Func<Point, bool> HitTesterNine;

        public Func<Point, bool> HitTesterTen;

        public Func<BuilderPoint, Point> ToScreenMapperSix;

        public Func<BuilderPoint, Point> ToScreenMapperSeven;

        public Func<Point, bool> HitTesterEleven;

        public Func<Point, bool> HitTesterTwelve;

        public Func<BuilderPoint, Point> ToScreenMapperEight;

        public Func<Point, bool> HitTesterThirteen;

        public Func<Point, bool> HitTesterFourteen;

        public Func<BuilderPoint, Point> ToScreenMapperNine;

        public Func<Point, bool> HitTesterFifteen;

        public Func<Point, bool> HitTesterSixteen;

        public Func<BuilderPoint, Point> ToScreenMapperTen;

        public Func<Point, bool> HitTesterSeventeen;

        public Func<Point, bool> HitTesterEighteen;

        /// <summary>
        /// Maps the world point to screen space and compares it inclusively, so with bounds 0..100
        /// on both axes a point mapped to (100, 50) counts as inside.
        /// </summary>
        internal bool IsInWindowBounds(double px, double py)
        {
            Point screenP = View.WorldToScreen(px, py);
            return screenP.X >= ScreenMinX && screenP.X <= ScreenMaxX && screenP.Y >= ScreenMinY && screenP.Y <= ScreenMaxY;
        }

        /// <summary>
        /// A rectangle is convex, so a segment lies fully inside it exactly when both endpoints do;
        /// window mode therefore checks only the two endpoints.
        /// </summary>
        internal bool IsSegmentInSelection(double ax, double ay, double bx, double by)
        {
            if (isWindow)
            {
                return IsInWindowBounds(ax, ay) && IsInWindowBounds(bx, by);
            }
            // Crossing mode converts both endpoints and lets RectIntersectsSegment decide, so a
            // segment passing through selRect with both ends outside is still selected.
            return StructurePlansView.RectIntersectsSegment(selRect, View.WorldToScreen(ax, ay), View.WorldToScreen(bx, by));
        }

        /// <summary>
        /// Z is dropped; only plan X and Y reach the screen transform.
        /// </summary>
        internal Point ToScreenPointOne(BuilderPoint p)
        {
            return View.WorldToScreen(p.X, p.Y);
        }

        /// <summary>
        /// Edge-inclusive containment test against selRect.
        /// </summary>
        internal bool IsInSelectionOne(Point p)
        {
            return selRect.Contains(p);
        }

        internal bool IsInSelectionTwo(Point p)
        {
            return selRect.Contains(p);
        }

        /// <summary>
        /// Opening eligibility depends on the captured level name and the current vm.Levels list.
        /// </summary>
        internal bool IsOpeningOnLevel(SlabOpening o)
        {
            return StructurePlansView.IsOpeningEligibleForLevel(o, levelName, vm.Levels);
        }

        internal Point ToScreenPointTwo(BuilderPoint p)
        {
            return View.WorldToScreen(p.X, p.Y);
        }

        internal bool IsInSelectionThree(Point p)
        {
            return selRect.Contains(p);
        }

        internal bool IsInSelectionFour(Point p)
        {
            return selRect.Contains(p);
        }

        internal Point ToScreenPointThree(BuilderPoint o)
        {
            return View.WorldToScreen(o.X, o.Y);
        }

        internal bool IsInSelectionFive(Point c)
        {
            return selRect.Contains(c);
        }

        internal bool IsInSelectionSix(Point c)
        {
            return selRect.Contains(c);
        }

        internal Point ToScreenPointFour(BuilderPoint c)
        {
            return View.WorldToScreen(c.X, c.Y);
        }

        internal bool IsInSelectionSeven(Point c)
        {
            return selRect.Contains(c);
        }

        internal bool IsInSelectionEight(Point c)
        {
            return selRect.Contains(c);
        }

        internal Point ToScreenPointFive(BuilderPoint c)
        {
            return View.WorldToScreen(c.X, c.Y);
        }

        internal bool IsInSelectionNine(Point c)
        {
            return selRect.Contains(c);
        }

        internal bool IsInSelectionTen(Point c)
        {
            return selRect.Contains(c);
        }

        internal Point ToScreenPointSix(BuilderPoint p)
        {
            return View.WorldToScreen(p.X, p.Y);
        }

        internal Point ToScreenPointSeven(BuilderPoint c)
        {
            return View.WorldToScreen(c.X, c.Y);
        }

        internal bool IsInSelectionEleven(Point p)
        {
            return selRect.Contains(p);
        }

        internal bool IsInSelectionTwelve(Point p)
        {
            return selRect.Contains(p);
        }

        internal Point ToScreenPointEight(BuilderPoint c)
        {
            return View.WorldToScreen(c.X, c.Y);
        }

        internal bool IsInSelectionThirteen(Point p)
        {
            return selRect.Contains(p);
        }

        internal bool IsInSelectionFourteen(Point p)
        {
            return selRect.Contains(p);
        }

        internal Point ToScreenPointNine(BuilderPoint c)
        {
            return View.WorldToScreen(c.X, c.Y);
        }

        internal bool IsInSelectionFifteen(Point p)
        {
            return selRect.Contains(p);
        }

        internal bool IsInSelectionSixteen(Point p)
        {
            return selRect.Contains(p);
        }

        internal Point ToScreenPointTen(BuilderPoint c)
        {
            return View.WorldToScreen(c.X, c.Y);
        }

        internal bool IsInSelectionSeventeen(Point c)
        {
            return selRect.Contains(c);
        }

        internal bool IsInSelectionEighteen(Point c)
        {
            return selRect.Contains(c);
        }

        /// <summary>
        /// Pile eligibility uses the same level name and vm.Levels as the opening test above.
        /// </summary>
        internal bool IsPileOnLevel(PileElement p)
        {
            return StructurePlansView.IsPileEligibleForLevel(p, levelName, vm.Levels);
        }
    }

    /// <summary>
    /// Holds one pile with a remove and an add operation, each followed by a redraw. Both look up
    /// the list by p.Identity.LevelId at call time, so if the pile's LevelId changes in between,
    /// they act on a different level's list.
    /// </summary>
    private sealed class CommitPileContext
    {
        public StructurePlansViewModel vm;

        public StructurePlansView View;

        public PileElement p;

        /// <summary>
        /// When the level has no list, nothing is removed but the plan is still redrawn.
        /// </summary>
        internal void RemovePileFromLevel()
        {
            if (vm.PilesByLevel.TryGetValue(p.Identity.LevelId, out var list))
            {
                list.Remove(p);
            }
            View.DrawPlan();
        }

        /// <summary>
        /// Creates the level's list on first use, and the Contains check means repeating the add
        /// never puts the same pile into the list twice.
        /// </summary>
        internal void AddPileToLevel()
        {
            if (!vm.PilesByLevel.ContainsKey(p.Identity.LevelId))
            {
                vm.PilesByLevel[p.Identity.LevelId] = new List<PileElement>();
            }
            if (!vm.PilesByLevel[p.Identity.LevelId].Contains(p))
            {
                vm.PilesByLevel[p.Identity.LevelId].Add(p);
            }
            View.DrawPlan();
        }
    }

    /// <summary>
    /// Captures the active level name and view model for a pile predicate used during hit testing.
    /// </summary>
    private sealed class HitTestPileContext
    {
        public string levelName;

        public StructurePlansViewModel vm;

        internal bool IsPileOnActiveLevel(PileElement p)
        {
            return StructurePlansView.IsPileEligibleForLevel(p, levelName, vm.Levels);
        }
    }

    /// <summary>
    /// Rotates plan points about a fixed centre using a precomputed cosine and sine, and matches
    /// elements against the single CAD target id.
    /// </summary>
    private sealed class CadRotationContext
    {
        public Point center;

        public double cos;

        public double sin;

        public CadTarget t;

        /// <summary>
        /// Standard 2D rotation of the offset from the centre: with centre (0,0), cos 0 and sin 1,
        /// the point (1,0) becomes (0,1), which is counter-clockwise in a y-up frame.
        /// </summary>
        internal (double x, double y) RotateAroundCenter(double x, double y)
        {
            double num = x - center.X;
            double num2 = y - center.Y;
            return (center.X + num * cos - num2 * sin, center.Y + num * sin + num2 * cos);
        }

        /// <summary>
        /// Columns, beams, slabs and piles are matched by Identity.InternalId, while walls,
        /// openings, foundations, grids and detail lines use their own Id property.
        /// </summary>
        internal bool MatchesColumnTarget(ColumnElement c)
        {
            return c.Identity.InternalId == t.Id;
        }

        internal bool MatchesBeamTarget(BeamElement x)
        {
            return x.Identity.InternalId == t.Id;
        }

        internal bool MatchesWallTarget(StructureWall x)
        {
            return x.Id == t.Id;
        }

        internal bool MatchesRetainingWallTarget(RetainingWallElement x)
        {
            return x.Id == t.Id;
        }

        internal bool MatchesDetailLineTarget(DetailLineElement x)
        {
            return x.Id == t.Id;
        }

        internal bool MatchesDrawnGridTarget(DrawnGrid x)
        {
            return x.Id == t.Id;
        }

        internal bool MatchesSlabTarget(SlabElement x)
        {
            return x.Identity.InternalId == t.Id;
        }

        /// <summary>
        /// Rotation applies only to X and Y; the point's Z is carried over unchanged.
        /// </summary>
        internal BuilderPoint RotateBuilderPointOne(BuilderPoint p)
        {
            (double item, double item2) tuple = RotateAroundCenter(p.X, p.Y);
            double item = tuple.item;
            double item2 = tuple.item2;
            return new BuilderPoint(item, item2, p.Z);
        }

        internal bool MatchesOpeningTarget(SlabOpening x)
        {
            return x.Id == t.Id;
        }

        internal BuilderPoint RotateBuilderPointTwo(BuilderPoint p)
        {
            (double item, double item2) tuple = RotateAroundCenter(p.X, p.Y);
            double item = tuple.item;
            double item2 = tuple.item2;
            return new BuilderPoint(item, item2, p.Z);
        }

        internal bool MatchesFoundationTarget(FoundationElement x)
        {
            return x.Id == t.Id;
        }

        internal BuilderPoint RotateBuilderPointThree(BuilderPoint p)
        {
            (double item, double item2) tuple = RotateAroundCenter(p.X, p.Y);
            double item = tuple.item;
            double item2 = tuple.item2;
            return new BuilderPoint(item, item2, p.Z);
        }
    }

    /// <summary>
    /// Translates plan points by a fixed offset and matches elements against the CAD target id,
    /// with the same id rules as the rotation context.
    /// </summary>
    private sealed class CadMoveContext
    {
        public CadTarget t;

        public double dx;

        public double dy;

        /// <summary>
        /// Column predicate stored alongside the offset; nothing in this class reads or sets it.
        /// </summary>
        public Func<ColumnElement, bool> ColumnFilter;

        internal bool MatchesColumnTarget(ColumnElement c)
        {
            return c.Identity.InternalId == t.Id;
        }

        internal bool MatchesBeamTarget(BeamElement x)
        {
            return x.Identity.InternalId == t.Id;
        }

        internal bool MatchesWallTarget(StructureWall x)
        {
            return x.Id == t.Id;
        }

        internal bool MatchesSlabTarget(SlabElement x)
        {
            return x.Identity.InternalId == t.Id;
        }

        /// <summary>
        /// Adds the offset to X and Y and keeps Z, so (2, 3, 5) with dx 1 and dy -1 becomes (3, 2,
        /// 5).
        /// </summary>
        internal BuilderPoint OffsetPointOne(BuilderPoint p)
        {
            return new BuilderPoint(p.X + dx, p.Y + dy, p.Z);
        }

        internal bool MatchesFoundationTarget(FoundationElement x)
        {
            return x.Id == t.Id;
        }

        internal BuilderPoint OffsetPointTwo(BuilderPoint p)
        {
            return new BuilderPoint(p.X + dx, p.Y + dy, p.Z);
        }

        internal bool MatchesRetainingWallTarget(RetainingWallElement x)
        {
            return x.Id == t.Id;
        }

        internal bool MatchesPileTarget(PileElement x)
        {
            return x.Identity.InternalId == t.Id;
        }

        internal bool MatchesOpeningTarget(SlabOpening x)
        {
            return x.Id == t.Id;
        }

        internal BuilderPoint OffsetPointThree(BuilderPoint p)
        {
            return new BuilderPoint(p.X + dx, p.Y + dy, p.Z);
        }

        internal bool MatchesDrawnGridTarget(DrawnGrid x)
        {
            return x.Id == t.Id;
        }

        internal bool MatchesDetailLineTarget(DetailLineElement x)
        {
            return x.Id == t.Id;
        }
    }

    /// <summary>
    /// Removes a slab from or adds it to its level's list. Unlike the pile and beam versions, the
    /// add goes through View.GetOrCreateSlabs to get the level's list.
    /// </summary>
    private sealed class SlabPlacementEditor
    {
        public StructurePlansViewModel vm;

        public StructurePlansView View;

        public SlabElement s;

        internal void RemoveSlabFromLevel()
        {
            if (vm.SlabsByLevel.TryGetValue(s.Identity.LevelId, out var list))
            {
                list.Remove(s);
            }
            View.DrawPlan();
        }

        /// <summary>
        /// The Contains check keeps a repeated add from duplicating the slab in its level list.
        /// </summary>
        internal void AddSlabToLevel()
        {
            List<SlabElement> orCreateSlabs = View.GetOrCreateSlabs(s.Identity.LevelId);
            if (!orCreateSlabs.Contains(s))
            {
                orCreateSlabs.Add(s);
            }
            View.DrawPlan();
        }
    }

    /// <summary>
    /// Same removal and insertion behaviour as SlabPlacementEditor, for the same three captured
    /// values.
    /// </summary>
    private sealed class SlabPlacementToggle
    {
        public StructurePlansViewModel vm;

        public StructurePlansView View;

        public SlabElement s;

        internal void RemoveSlabFromLevel()
        {
            if (vm.SlabsByLevel.TryGetValue(s.Identity.LevelId, out var list))
            {
                list.Remove(s);
            }
            View.DrawPlan();
        }

        internal void AddSlabToLevel()
        {
            List<SlabElement> orCreateSlabs = View.GetOrCreateSlabs(s.Identity.LevelId);
            if (!orCreateSlabs.Contains(s))
            {
                orCreateSlabs.Add(s);
            }
            View.DrawPlan();
        }
    }

    /// <summary>
    /// Beam counterpart of CommitPileContext: creates the list for the level when missing, skips
    /// duplicates on add, and redraws after either operation.
    /// </summary>
    private sealed class BeamCommitState
    {
        public StructurePlansViewModel vm;

        public StructurePlansView View;

        public BeamElement b;

        internal void RemoveBeamFromLevel()
        {
            if (vm.BeamsByLevel.TryGetValue(b.Identity.LevelId, out var list))
            {
                list.Remove(b);
            }
            View.DrawPlan();
        }

        internal void AddBeamToLevel()
        {
            if (!vm.BeamsByLevel.ContainsKey(b.Identity.LevelId))
            {
                vm.BeamsByLevel[b.Identity.LevelId] = new List<BeamElement>();
            }
            if (!vm.BeamsByLevel[b.Identity.LevelId].Contains(b))
            {
                vm.BeamsByLevel[b.Identity.LevelId].Add(b);
            }
            View.DrawPlan();
        }
    }

    /// <summary>
    /// Predicate holder testing openings against one captured level name.
    /// </summary>
    private sealed class OpeningLevelFilter
    {
        public string levelName;

        public StructurePlansViewModel vm;

        internal bool IsOpeningOnLevel(SlabOpening o)
        {
            return StructurePlansView.IsOpeningEligibleForLevel(o, levelName, vm.Levels);
        }
    }

    /// <summary>
    /// Level predicates for a column. The base level is matched on Identity.LevelId and the top
    /// level on LevelSpan.TopLevelId, both compared with BuilderLevel.Name, so these ids must be
    /// level names for a match.
    /// </summary>
    private sealed class ColumnLevelFilter
    {
        public ColumnElement col;

        internal bool IsColumnOnBaseLevel(BuilderLevel l)
        {
            return l.Name == col.Identity.LevelId;
        }

        internal bool IsColumnOnTopLevel(BuilderLevel l)
        {
            return l.Name == col.LevelSpan.TopLevelId;
        }
    }

    /// <summary>
    /// Snap state for one cursor position: screenPt is the cursor in screen space, mouseWorld is
    /// its world position read by PdfSnapContext, and activeLvl filters openings.
    /// </summary>
    private sealed class SnapContext
    {
        public StructurePlansView View;

        public Point screenPt;

        public string activeLvl;

        public StructurePlansViewModel vm;

        public Point mouseWorld;

        /// <summary>
        /// Compares in screen space but returns the world candidate, not the cursor. A candidate
        /// mapped to (106, 108) with the cursor at (100, 100) is exactly 10 away and snaps. A miss
        /// returns HasSnap false with empty type and id.
        /// </summary>
        internal SnapResult TrySnapPoint(double wx, double wy, string type, string id = "")
        {
            Point a = View.WorldToScreen(wx, wy);
            if ((screenPt - a).Length <= 10.0)
            {
                return new SnapResult(HasSnap: true, new Point(wx, wy), type, id);
            }
            return new SnapResult(HasSnap: false, default(Point), "", "");
        }

        internal bool IsOpeningOnActiveLevel(SlabOpening o)
        {
            return StructurePlansView.IsOpeningEligibleForLevel(o, activeLvl, vm.Levels);
        }

        /// <summary>
        /// Distance from the cursor to the nearest point of the segment in screen space. With ends
        /// (0,0) and (100,0) and the cursor at (50,30), t is 0.5 and the distance is 30, so the
        /// cursor is near the line. At (150,30), t clamps to 1, giving a distance of about 58.3, so
        /// it is not near.
        /// </summary>
        internal bool IsNearSnapLine(SnapLine seg)
        {
            Point point = View.WorldToScreen(seg.StartX2, seg.StartY2);
            Point point2 = View.WorldToScreen(seg.EndX2, seg.EndY2);
            double num = point2.X - point.X;
            double num2 = point2.Y - point.Y;
            double num3 = num * num + num2 * num2;
            // A segment whose squared screen length is below 1e-6 would make the projection divide
            // by nearly zero, so it is treated as a single point.
            if (num3 < 1E-06)
            {
                return (screenPt - point).Length <= 50.0;
            }
            // Projection parameter clamped to [0,1] so the nearest point never lies beyond either
            // end of the segment.
            double num4 = Math.Max(0.0, Math.Min(1.0, ((screenPt.X - point.X) * num + (screenPt.Y - point.Y) * num2) / num3));
            Point point3 = new Point(point.X + num4 * num, point.Y + num4 * num2);
            return (screenPt - point3).Length <= 50.0;
        }

        /// <summary>
        /// Same eligibility test as IsOpeningOnActiveLevel, for the same level and levels list.
        /// </summary>
        internal bool IsOpeningEligibleForSnap(SlabOpening o)
        {
            return StructurePlansView.IsOpeningEligibleForLevel(o, activeLvl, vm.Levels);
        }
    }

    /// <summary>
    /// Quick bounding-box prefilter for snap lines in world units, before any exact distance test.
    /// </summary>
    private sealed class PdfSnapContext
    {
        public double SearchRadius;

        public SnapContext SnapFinder;

        /// <summary>
        /// The segment's axis-aligned box is grown by SearchRadius on every side and tested against
        /// mouseWorld. For a line from (0,0) to (10,0) with radius 2, a mouse at (11, 1.5) passes
        /// and one at (13, 0) fails.
        /// </summary>
        internal bool IsWithinSnapLineBounds(SnapLine sl)
        {
            if (Math.Min(sl.StartX2, sl.EndX2) - SearchRadius <= SnapFinder.mouseWorld.X && SnapFinder.mouseWorld.X <= Math.Max(sl.StartX2, sl.EndX2) + SearchRadius && Math.Min(sl.StartY2, sl.EndY2) - SearchRadius <= SnapFinder.mouseWorld.Y)
            {
                return SnapFinder.mouseWorld.Y <= Math.Max(sl.StartY2, sl.EndY2) + SearchRadius;
            }
            return false;
        }
    }

    /// <summary>
    /// Captures the active level and view model for an opening predicate.
    /// </summary>
    private sealed class OpeningActiveLevelFilter
    {
        public string activeLvl;

        public StructurePlansViewModel vm;

        internal bool IsOpeningOnActiveLevel(SlabOpening o)
        {
            return StructurePlansView.IsOpeningEligibleForLevel(o, activeLvl, vm.Levels);
        }
    }

    /// <summary>
    /// Level predicates matching a structure wall's base and top level names against
    /// BuilderLevel.Name.
    /// </summary>
    private sealed class WallLevelFilter
    {
        public StructureWall w;

        internal bool MatchesBaseLevel(BuilderLevel l)
        {
            return l.Name == w.BaseLevelName;
        }

        internal bool MatchesTopLevel(BuilderLevel l)
        {
            return l.Name == w.TopLevelName;
        }
    }

    /// <summary>
    /// Same base and top level name matching as WallLevelFilter, for one wall.
    /// </summary>
    private sealed class WallElevationMatch
    {
        public StructureWall w;

        internal bool MatchesBaseLevel(BuilderLevel l)
        {
            return l.Name == w.BaseLevelName;
        }

        internal bool MatchesTopLevel(BuilderLevel l)
        {
            return l.Name == w.TopLevelName;
        }
    }

    /// <summary>
    /// Base and top level name predicates for a retaining wall.
    /// </summary>
    private sealed class RetainingWallLevelFilter
    {
        public RetainingWallElement rw;

        internal bool MatchesBaseLevel(BuilderLevel l)
        {
            return l.Name == rw.BaseLevelName;
        }

        internal bool MatchesTopLevel(BuilderLevel l)
        {
            return l.Name == rw.TopLevelName;
        }
    }

    /// <summary>
    /// Backs the slab properties panel. The Is* predicates compare elements with the view's
    /// currently selected ids. The Apply* handlers read the captured controls and change slab s,
    /// redraw, and record an undo action. Each handler returns without recording anything when the
    /// value is invalid or unchanged.
    /// </summary>
    private sealed class PropertiesPanelContext
    {
        public StructurePlansView View;

        public TextBox thickBox;

        public SlabElement s;

        public ComboBox usageCombo;

        public ComboBox typeCombo;

        public StructurePlansViewModel vm;

        public ComboBox levelCombo;

        internal bool IsSelectedColumn(ColumnElement c)
        {
            return c.Identity.InternalId == View._selectedColumnId;
        }

        internal bool IsSelectedBeam(BeamElement b)
        {
            return b.Identity.InternalId == View._selectedBeamId;
        }

        internal bool IsSelectedWall(StructureWall w)
        {
            return w.Id == View._selectedWallId;
        }

        internal bool IsSelectedFoundation(FoundationElement f)
        {
            return f.Id == View._selectedFoundationId;
        }

        internal bool IsSelectedRetainingWall(RetainingWallElement r)
        {
            return r.Id == View._selectedRetainingWallId;
        }

        internal bool IsSelectedPile(PileElement p)
        {
            return p.Identity.InternalId == View._selectedPileId;
        }

        internal bool IsSelectedDrawnGrid(DrawnGrid g)
        {
            return g.Id == View._selectedDrawnGridId;
        }

        internal bool IsSelectedDetailLine(DetailLineElement d)
        {
            return d.Id == View._selectedDetailLineId;
        }

        internal bool IsSelectedOpening(SlabOpening x)
        {
            return x.Id == View._selectedOpeningId;
        }

        /// <summary>
        /// Rejects text that does not parse, values of zero or less, and changes of 0.001 or less,
        /// so typing 200.0005 over 200 records nothing while 250 is applied. double.TryParse here
        /// uses the current culture's number format.
        /// </summary>
        internal void ApplyThicknessEdit(object a, RoutedEventArgs b)
        {
            if (double.TryParse(thickBox.Text, out var result) && result > 0.0 && Math.Abs(result - s.Geometry.ThicknessMm) > 0.001)
            {
                double bv = s.Geometry.ThicknessMm;
                double av = result;
                s.Geometry.ThicknessMm = av;
                View.DrawPlan();
                // The closures capture the local copies bv and av, so undo restores 200 and redo
                // reapplies 250 even after further edits. The first delegate restores the old
                // value and the second reapplies the new one.
                View.PushUndoAction(new DelegateUndoRedoAction("Edit Slab Thickness", delegate
                {
                    s.Geometry.ThicknessMm = bv;
                    View.DrawPlan();
                }, delegate
                {
                    s.Geometry.ThicknessMm = av;
                    View.DrawPlan();
                }));
            }
        }

        internal void ApplyUsageEdit(object a, SelectionChangedEventArgs b)
        {
            // Only string selections are accepted, and picking the current usage again records no
            // undo entry.
            if (usageCombo!.SelectedItem is string text && text != s.Geometry.UsageName)
            {
                string bv = s.Geometry.UsageName;
                s.Geometry.UsageName = text;
                View.DrawPlan();
                View.PushUndoAction(new DelegateUndoRedoAction("Edit Slab Usage", delegate
                {
                    s.Geometry.UsageName = bv;
                    View.DrawPlan();
                }, delegate
                {
                    s.Geometry.UsageName = text;
                    View.DrawPlan();
                }));
            }
        }

        internal void ApplyStructuralTypeEdit(object a, SelectionChangedEventArgs b)
        {
            // Only the exact text "PT Slab" selects PT; any other item, including no selection,
            // maps to RC.
            string selectedItem = typeCombo!.SelectedItem?.ToString();
            SlabStructuralType newType = ((selectedItem == "PT Slab") ? SlabStructuralType.PT : SlabStructuralType.RC);
            if (newType != s.Geometry.StructuralType)
            {
                SlabStructuralType bvType = s.Geometry.StructuralType;
                string bvMat = s.Material.MaterialName;
                s.Geometry.StructuralType = newType;
                // Changing the type also replaces the material name with the one resolved for the
                // new type from vm.ElementMaterialSettings.
                s.Material.MaterialName = MaterialNameResolver.GetSlabConcreteMaterialName(vm.ElementMaterialSettings, newType);
                // Both material names are captured, so undo and redo restore exact stored names
                // instead of resolving them again from settings that may have changed.
                string nvMat = s.Material.MaterialName;
                View.DrawPlan();
                View.PushUndoAction(new DelegateUndoRedoAction("Edit Slab Type", delegate
                {
                    s.Geometry.StructuralType = bvType;
                    s.Material.MaterialName = bvMat;
                    View.DrawPlan();
                }, delegate
                {
                    s.Geometry.StructuralType = newType;
                    s.Material.MaterialName = nvMat;
                    View.DrawPlan();
                }));
            }
        }

        internal bool IsMatchingElementType(ElementTypeMaterialSettings x)
        {
            // Maps the slab's current type to a settings key: PT gives "PtSlab" and every other
            // type gives "RcSlab".
            return x.ElementType == ((s.Geometry.StructuralType == SlabStructuralType.PT) ? "PtSlab" : "RcSlab");
        }

        /// <summary>
        /// Moves the slab between per-level lists. It removes the slab from the old level's list
        /// while LevelId still holds the old key, then updates LevelId and appends the slab to the
        /// new level's list. Undo and redo repeat the same three steps in opposite directions.
        /// </summary>
        internal void ApplyLevelEdit(object a, SelectionChangedEventArgs b)
        {
            if (levelCombo!.SelectedItem is string text && text != s.Identity.LevelId)
            {
                string bk = s.Identity.LevelId;
                string ak = text;
                vm.SlabsByLevel.TryGetValue(bk, out var value);
                value?.Remove(s);
                s.Identity.LevelId = ak;
                View.GetOrCreateSlabs(ak).Add(s);
                // The slab's position in its list changes with the move, so the selected slab
                // index is cleared to -1.
                View._selectedSlabIndex = -1;
                View.DrawPlan();
                View.PushUndoAction(new DelegateUndoRedoAction("Edit Slab Level", delegate
                {
                    if (vm.SlabsByLevel.TryGetValue(ak, out var value2))
                    {
                        value2.Remove(s);
                    }
                    s.Identity.LevelId = bk;
                    View.GetOrCreateSlabs(bk).Add(s);
                    View._selectedSlabIndex = -1;
                    View.DrawPlan();
                }, delegate
                {
                    if (vm.SlabsByLevel.TryGetValue(bk, out var value3))
                    {
                        value3.Remove(s);
                    }
                    s.Identity.LevelId = ak;
                    View.GetOrCreateSlabs(ak).Add(s);
                    View._selectedSlabIndex = -1;
                    View.DrawPlan();
                }));
            }
        }
    }

    /// <summary>
    /// Holds the old and new thickness for one edit. RevertThickness and ApplyThickness write them
    /// back to the editor's slab and redraw.
    /// </summary>
    private sealed class SlabThicknessUndo
    {
        public double OldThickness;

        public double NewThickness;

        public PropertiesPanelContext Editor;

        internal void RevertThickness()
        {
            Editor.s.Geometry.ThicknessMm = OldThickness;
            Editor.View.DrawPlan();
        }

        internal void ApplyThickness()
        {
            Editor.s.Geometry.ThicknessMm = NewThickness;
            Editor.View.DrawPlan();
        }
    }

    /// <summary>
    /// Holds the new usage name; ApplyUsage writes it to the editor's slab and redraws.
    /// </summary>
    private sealed class SlabUsageUndo
    {
        public string UsageName2;

        public PropertiesPanelContext Editor;

        internal void ApplyUsage()
        {
            Editor.s.Geometry.UsageName = UsageName2;
            Editor.View.DrawPlan();
        }
    }

    /// <summary>
    /// Holds the previous usage and reaches the slab through the parent SlabUsageUndo's editor.
    /// </summary>
    private sealed class SlabUsageRestore
    {
        public string PreviousUsage;

        public SlabUsageUndo Parent;

        internal void RevertUsage()
        {
            Parent.Editor.s.Geometry.UsageName = PreviousUsage;
            Parent.Editor.View.DrawPlan();
        }
    }

    /// <summary>
    /// Restores or reapplies structural type and material name together, so the pair stays
    /// consistent after undo or redo.
    /// </summary>
    private sealed class SlabStructuralTypeUndo
    {
        public SlabStructuralType newType;

        public SlabStructuralType bvType;

        public string OldMaterialName;

        public string NewMaterialName;

        public PropertiesPanelContext Editor;

        internal void RevertStructuralType()
        {
            Editor.s.Geometry.StructuralType = bvType;
            Editor.s.Material.MaterialName = OldMaterialName;
            Editor.View.DrawPlan();
        }

        internal void ApplyStructuralType()
        {
            Editor.s.Geometry.StructuralType = newType;
            Editor.s.Material.MaterialName = NewMaterialName;
            Editor.View.DrawPlan();
        }
    }

    /// <summary>
    /// Moves the editor's slab between the old and new level lists the same way ApplyLevelEdit's
    /// undo and redo delegates do, and clears the selected slab index.
    /// </summary>
    private sealed class SlabLevelUndo
    {
        public string NewLevelId;

        public string OldLevelId;

        public PropertiesPanelContext Editor;

        internal void RevertLevel()
        {
            // The removal uses the id the slab currently sits under, before LevelId is
            // overwritten.
            if (Editor.vm.SlabsByLevel.TryGetValue(NewLevelId, out var value))
            {
                value.Remove(Editor.s);
            }
            Editor.s.Identity.LevelId = OldLevelId;
            Editor.View.GetOrCreateSlabs(OldLevelId).Add(Editor.s);
            Editor.View._selectedSlabIndex = -1;
            Editor.View.DrawPlan();
        }

        internal void ApplyLevel()
        {
            if (Editor.vm.SlabsByLevel.TryGetValue(OldLevelId, out var value))
            {
                value.Remove(Editor.s);
            }
            Editor.s.Identity.LevelId = NewLevelId;
            Editor.View.GetOrCreateSlabs(NewLevelId).Add(Editor.s);
            Editor.View._selectedSlabIndex = -1;
            Editor.View.DrawPlan();
        }
    }

    private sealed partial class OpeningEditContext
    {
        /// <summary>
        /// Editor controls and the opening being edited: level, bottom and top level combos, offset
        /// boxes, and a label for range messages.
        /// </summary>
        public ComboBox lvlCombo;

        public SlabOpening Opening2;

        public StructurePlansViewModel vm;

        public StructurePlansView View;

        public ComboBox btmCombo;

        public ComboBox topLvlCombo;

        public TextBlock rangeErrorLbl;

        public TextBox btmOffBox;

        public TextBox topOffBox;
    }

    private sealed partial class BeamTypeContext
    {
        /// <summary>
        /// Declared non-null with null!, so it must be assigned before any member reads it.
        /// </summary>
        public BeamLevelMove EditContext = null!;

        /// <summary>
        /// Beam type selected in this edit.
        /// </summary>
        public BeamType NewBeamType;
    }
}
