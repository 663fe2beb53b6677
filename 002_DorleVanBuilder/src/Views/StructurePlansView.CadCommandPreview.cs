/*
 * Draws temporary preview shapes on the plan canvas while a rotate, move or copy command is in
 * progress, and handles hit testing, creation and name suggestion for drawn grids.
 * DrawCadCommandPreview reads the command state held in fields: the base point, the rotate center
 * and reference point, the snap result and the hover point. It combines these with the single
 * selected element's id or index, maps world points to pixels through WorldToScreen and
 * _viewMatrix, and appends dashed, non-hit-testable shapes to PlanCanvas. CommitDrawnGrid
 * lengthens the picked segment and asks for a name prefilled by SuggestNextGridName, which steps
 * names with IncrementGridName and IncrementAlpha. It then adds the grid and pushes an undo
 * action.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;
using SkiaSharp;
using DorleVan.Builder.Geometry.Helpers;
using DorleVan.Builder.Models;
using DorleVan.Builder.ViewModels;
using Microsoft.Win32;

namespace DorleVan.Builder.Views;

public partial class StructurePlansView : System.Windows.Controls.UserControl
{
    // ---------------------------------------------------------------
    // CAD drawing preview
    // ---------------------------------------------------------------

    private void DrawCadCommandPreview()
    {
        // With no base point picked there is no command in progress, so nothing is drawn.
        if (!(_cadBasePoint.HasValue)) { return; }
        if (!(DataContext is DorleVan.Builder.ViewModels.StructurePlansViewModel vm)) { return; }

        // Rotate-command preview: dashed reference line from the rotation center
        // and a ghost of the selected column at the current angle.
        if (vm.ActiveTool == DorleVan.Builder.Models.StructureTool.Rotate)
        {
            // A snapped point wins over the raw hover point, so the reference line ends where a
            // click would land.
            System.Windows.Point mouseW = _snapResult.HasSnap ? _snapResult.WorldPoint : _hoverWorldPoint;
            System.Windows.Point cpS = WorldToScreen(_rotateCenterWorld.X, _rotateCenterWorld.Y);
            System.Windows.Point toS = WorldToScreen(mouseW.X, mouseW.Y);
            PlanCanvas.Children.Add(new System.Windows.Shapes.Line
            {
                X1 = cpS.X, Y1 = cpS.Y, X2 = toS.X, Y2 = toS.Y,
                Stroke = System.Windows.Media.Brushes.DodgerBlue,
                StrokeThickness = 1.0,
                StrokeDashArray = new System.Windows.Media.DoubleCollection(new double[] { 6, 4 }),
                IsHitTestVisible = false
            });
            // ghost only once the angle is actually established
            // (a selected column + reference point) — step 1 just awaits the pick
            if (_cadHasSecondPoint && !string.IsNullOrEmpty(_selectedColumnId))
            {
                // The rotation delta is the angle of the mouse ray minus the angle of the
                // reference ray, both measured from the center. For example, with the reference at
                // (1,0) and the mouse at (0,1) relative to the center, refA is 0 and deltaRad is
                // π/2, a 90° turn.
                double refA = System.Math.Atan2(
                    _rotateRefWorld.Y - _rotateCenterWorld.Y,
                    _rotateRefWorld.X - _rotateCenterWorld.X);
                double deltaRad = System.Math.Atan2(
                    mouseW.Y - _rotateCenterWorld.Y,
                    mouseW.X - _rotateCenterWorld.X) - refA;
                // Columns are searched across every level, not just the active one, and the first
                // id match is used.
                var col = vm.ColumnsByLevel.Values.SelectMany(l => l)
                    .FirstOrDefault(c => c.Identity.InternalId == _selectedColumnId);
                if (col != null)
                {
                    // The column's offset from the center is rotated by the standard 2D rotation.
                    // For example, a column at (2,0) with center (0,0) and a 90° delta gives the
                    // ghost position (0,2).
                    double cos = System.Math.Cos(deltaRad), sin = System.Math.Sin(deltaRad);
                    double ddx = col.Geometry.X - _rotateCenterWorld.X;
                    double ddy = col.Geometry.Y - _rotateCenterWorld.Y;
                    double gx = _rotateCenterWorld.X + (ddx * cos - ddy * sin);
                    double gy = _rotateCenterWorld.Y + (ddx * sin + ddy * cos);
                    // The ghost keeps the column's own rotation and adds the delta converted to
                    // degrees, so rectangular outlines turn with the drag.
                    double ghostAngle = col.Geometry.RotationAngleDegrees + deltaRad * 180.0 / System.Math.PI;
                    System.Windows.Point ghostS = WorldToScreen(gx, gy);
                    // The absolute x-scale of the view matrix serves as the pixels-per-world-unit
                    // factor for sizing the ghost.
                    double scaleP = System.Math.Abs(_viewMatrix.M11);
                    var ghostBrush = new System.Windows.Media.SolidColorBrush(
                        System.Windows.Media.Color.FromArgb(180, 30, 144, 255));
                    if (col.Geometry.Shape == DorleVan.Builder.Models.ColumnShape.Circular)
                    {
                        // Dividing DiameterMm by 2000 halves it and converts millimetres to
                        // metres. The 4-pixel floor keeps small columns visible when zoomed out.
                        // For example, 300 mm at 50 px per unit gives 0.15 × 50 = 7.5 px.
                        double gr = System.Math.Max(4.0, (col.Geometry.DiameterMm / 2000.0) * scaleP);
                        var circ = new System.Windows.Shapes.Ellipse
                        {
                            Width = gr * 2, Height = gr * 2,
                            Stroke = ghostBrush, StrokeThickness = 1.5,
                            StrokeDashArray = new System.Windows.Media.DoubleCollection(new double[] { 4, 3 }),
                            IsHitTestVisible = false
                        };
                        // Canvas.SetLeft and SetTop place the ellipse's top-left corner, so the
                        // radius is subtracted to center it on the ghost point.
                        System.Windows.Controls.Canvas.SetLeft(circ, ghostS.X - gr);
                        System.Windows.Controls.Canvas.SetTop(circ, ghostS.Y - gr);
                        PlanCanvas.Children.Add(circ);
                    }
                    else
                    {
                        // Square columns are built from WidthMm alone, while other non-circular
                        // shapes use both WidthMm and DepthMm. The corners are computed in world
                        // space at the ghost angle and then mapped to the screen.
                        var corners = ((col.Geometry.Shape == DorleVan.Builder.Models.ColumnShape.Square
                            ? global::DorleVan.Builder.Geometry.Helpers.WallShapeFactory.SquareCorners(gx, gy, col.Geometry.WidthMm, ghostAngle)
                            : global::DorleVan.Builder.Geometry.Helpers.WallShapeFactory.RotatedRectCorners(gx, gy, col.Geometry.WidthMm, col.Geometry.DepthMm, ghostAngle))
                            .Select(o => WorldToScreen(o.X, o.Y))).ToArray();
                        var poly = new System.Windows.Shapes.Polygon
                        {
                            Points = new System.Windows.Media.PointCollection(corners),
                            Stroke = ghostBrush, StrokeThickness = 1.5,
                            Fill = new System.Windows.Media.SolidColorBrush(
                                System.Windows.Media.Color.FromArgb(40, 30, 144, 255)),
                            StrokeDashArray = new System.Windows.Media.DoubleCollection(new double[] { 4, 3 }),
                            IsHitTestVisible = false
                        };
                        PlanCanvas.Children.Add(poly);
                    }
                }
            }
            // The rotate branch always returns here, so the move/copy preview below never runs for
            // the Rotate tool.
            return;
        }

        var cmdTool = vm.ActiveTool;
        // Only Move and Copy draw the offset preview; any other tool stops here.
        if (!(cmdTool == DorleVan.Builder.Models.StructureTool.Move ||
              cmdTool == DorleVan.Builder.Models.StructureTool.Copy)) { return; }

        System.Windows.Point basePt = _cadBasePoint.Value;
        // Use the committed snap point when one is active so the preview reflects exactly what will be placed
        System.Windows.Point mouseConverted = _snapResult.HasSnap ? _snapResult.WorldPoint : _hoverWorldPoint;
        // This offset is applied to every ghost below. For example, a base point (2,3) and mouse
        // point (5,7) shift each element by (3,4).
        double dx = mouseConverted.X - basePt.X;
        double dy = mouseConverted.Y - basePt.Y;
        // An empty level name stands in when no level is active, so the level lookups below
        // receive a non-null key.
        string levelName = vm.ActiveLevel?.Name ?? "";

        // Draw dashed line from base point to current mouse position
        var screenBase = WorldToScreen(basePt.X, basePt.Y);
        var screenMouse = WorldToScreen(mouseConverted.X, mouseConverted.Y);
        PlanCanvas.Children.Add(new System.Windows.Shapes.Line
        {
            X1 = screenBase.X, Y1 = screenBase.Y,
            X2 = screenMouse.X, Y2 = screenMouse.Y,
            Stroke = System.Windows.Media.Brushes.DodgerBlue,
            StrokeThickness = 1.0,
            StrokeDashArray = new System.Windows.Media.DoubleCollection(new double[] { 6, 4 }),
            IsHitTestVisible = false
        });

        // One shared translucent stroke is used for every move/copy ghost.
        var previewStroke = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(180, 30, 144, 255));

        // Move-command preview: ghost of the selection at the current offset
        if (!string.IsNullOrEmpty(_selectedColumnId))
        {
            // Column ghosts are always drawn as circles, even for rectangular columns.
            foreach (var colList in vm.ColumnsByLevel.Values)
            {
                var col = colList.FirstOrDefault(c => c.Identity.InternalId == _selectedColumnId);
                if (col != null)
                {
                    var ghostScreen = WorldToScreen(col.Geometry.X + dx, col.Geometry.Y + dy);
                    double scale = System.Math.Abs(_viewMatrix.M11);
                    // Rectangular columns are approximated by a circle whose radius is half their
                    // larger side, in metres.
                    double r = col.Geometry.Shape == DorleVan.Builder.Models.ColumnShape.Circular
                        ? col.Geometry.DiameterMm / 2000.0 : System.Math.Max(col.Geometry.WidthMm, col.Geometry.DepthMm) / 2000.0;
                    double ghostR = System.Math.Max(4.0, r * scale);
                    var circle = new System.Windows.Shapes.Ellipse
                    {
                        Width = ghostR * 2, Height = ghostR * 2,
                        Stroke = previewStroke, StrokeThickness = 1.5,
                        StrokeDashArray = new System.Windows.Media.DoubleCollection(new double[] { 4, 3 }),
                        IsHitTestVisible = false
                    };
                    System.Windows.Controls.Canvas.SetLeft(circle, ghostScreen.X - ghostR);
                    System.Windows.Controls.Canvas.SetTop(circle, ghostScreen.Y - ghostR);
                    PlanCanvas.Children.Add(circle);
                    return;
                }
            }
            // A selected column takes priority: if its id matches nothing, the method still
            // returns without trying the other element kinds.
            return;
        }

        // This is an else-if chain, so at most one element kind is previewed. A branch is entered
        // only when its id is set and the active level has a list of that kind. If the list is
        // missing, the next branch is tried; if the element is not found, nothing is drawn.
        if (!string.IsNullOrEmpty(_selectedPileId) && vm.PilesByLevel.TryGetValue(levelName, out var pileList))
        {
            var pile = pileList.FirstOrDefault(p => p.Identity.InternalId == _selectedPileId);
            if (pile != null)
            {
                var ghostScreen = WorldToScreen(pile.Geometry.X + dx, pile.Geometry.Y + dy);
                // Piles use the same millimetre-to-metre radius and 4-pixel floor as columns.
                double ghostR = System.Math.Max(4.0, (pile.Geometry.DiameterMm / 2000.0) * System.Math.Abs(_viewMatrix.M11));
                var circle = new System.Windows.Shapes.Ellipse
                {
                    Width = ghostR * 2, Height = ghostR * 2,
                    Stroke = previewStroke, StrokeThickness = 1.5,
                    StrokeDashArray = new System.Windows.Media.DoubleCollection(new double[] { 4, 3 }),
                    IsHitTestVisible = false
                };
                System.Windows.Controls.Canvas.SetLeft(circle, ghostScreen.X - ghostR);
                System.Windows.Controls.Canvas.SetTop(circle, ghostScreen.Y - ghostR);
                PlanCanvas.Children.Add(circle);
                return;
            }
        }

        else if (!string.IsNullOrEmpty(_selectedBeamId) && vm.BeamsByLevel.TryGetValue(levelName, out var beamList))
        {
            // Beams are drawn as their translated start-to-end centerline, not their width.
            var beam = beamList.FirstOrDefault(x => x.Identity.InternalId == _selectedBeamId);
            if (beam != null)
            {
                var ghost1 = WorldToScreen(beam.Geometry.StartX + dx, beam.Geometry.StartY + dy);
                var ghost2 = WorldToScreen(beam.Geometry.EndX + dx, beam.Geometry.EndY + dy);
                PlanCanvas.Children.Add(new System.Windows.Shapes.Line
                {
                    X1 = ghost1.X, Y1 = ghost1.Y, X2 = ghost2.X, Y2 = ghost2.Y,
                    Stroke = previewStroke, StrokeThickness = 1.5,
                    StrokeDashArray = new System.Windows.Media.DoubleCollection(new double[] { 5, 3 }),
                    IsHitTestVisible = false
                });
                return;
            }
        }

        else if (!string.IsNullOrEmpty(_selectedWallId) && vm.WallsByLevel.TryGetValue(levelName, out var wallList))
        {
            // Walls and retaining walls are matched on Id, not on Identity.InternalId as columns,
            // piles and beams are.
            var wall = wallList.FirstOrDefault(x => x.Id == _selectedWallId);
            if (wall != null)
            {
                var ghost1 = WorldToScreen(wall.StartX + dx, wall.StartY + dy);
                var ghost2 = WorldToScreen(wall.EndX + dx, wall.EndY + dy);
                PlanCanvas.Children.Add(new System.Windows.Shapes.Line
                {
                    X1 = ghost1.X, Y1 = ghost1.Y, X2 = ghost2.X, Y2 = ghost2.Y,
                    Stroke = previewStroke, StrokeThickness = 1.5,
                    StrokeDashArray = new System.Windows.Media.DoubleCollection(new double[] { 5, 3 }),
                    IsHitTestVisible = false
                });
                return;
            }
        }

        else if (!string.IsNullOrEmpty(_selectedRetainingWallId) && vm.RetainingWallsByLevel.TryGetValue(levelName, out var rwList))
        {
            var rw = rwList.FirstOrDefault(x => x.Id == _selectedRetainingWallId);
            if (rw != null)
            {
                var ghost1 = WorldToScreen(rw.StartX + dx, rw.StartY + dy);
                var ghost2 = WorldToScreen(rw.EndX + dx, rw.EndY + dy);
                PlanCanvas.Children.Add(new System.Windows.Shapes.Line
                {
                    X1 = ghost1.X, Y1 = ghost1.Y, X2 = ghost2.X, Y2 = ghost2.Y,
                    Stroke = previewStroke, StrokeThickness = 1.5,
                    StrokeDashArray = new System.Windows.Media.DoubleCollection(new double[] { 5, 3 }),
                    IsHitTestVisible = false
                });
                return;
            }
        }

        else if (!string.IsNullOrEmpty(_selectedDrawnGridId))
        {
            // Drawn grids are not stored per level, so they are found without the level name.
            var grid = vm.DrawnGrids.FirstOrDefault(x => x.Id == _selectedDrawnGridId);
            if (grid != null)
            {
                var ghost1 = WorldToScreen(grid.X1 + dx, grid.Y1 + dy);
                var ghost2 = WorldToScreen(grid.X2 + dx, grid.Y2 + dy);
                PlanCanvas.Children.Add(new System.Windows.Shapes.Line
                {
                    X1 = ghost1.X, Y1 = ghost1.Y, X2 = ghost2.X, Y2 = ghost2.Y,
                    Stroke = previewStroke, StrokeThickness = 1.5,
                    StrokeDashArray = new System.Windows.Media.DoubleCollection(new double[] { 5, 3 }),
                    IsHitTestVisible = false
                });
                return;
            }
        }

        else if (_selectedSlabIndex >= 0 && vm.SlabsByLevel.TryGetValue(levelName, out var slabList) && _selectedSlabIndex < slabList.Count)
        {
            // Slabs are selected by index, and the bounds check in the condition above guards this
            // access.
            var slab = slabList[_selectedSlabIndex];
            var pts = slab.Geometry.Points;
            for (int i = 0; i < pts.Count; i++)
            {
                // The modulo wraps the last vertex back to the first, closing the outline. With 4
                // points, i = 3 pairs pts[3] with pts[0].
                var pt1 = pts[i]; var pt2 = pts[(i + 1) % pts.Count];
                var s1 = WorldToScreen(pt1.X + dx, pt1.Y + dy);
                var s2 = WorldToScreen(pt2.X + dx, pt2.Y + dy);
                PlanCanvas.Children.Add(new System.Windows.Shapes.Line
                {
                    X1 = s1.X, Y1 = s1.Y, X2 = s2.X, Y2 = s2.Y,
                    Stroke = previewStroke, StrokeThickness = 1.5,
                    StrokeDashArray = new System.Windows.Media.DoubleCollection(new double[] { 5, 3 }),
                    IsHitTestVisible = false
                });
            }
            return;
        }

        else if (!string.IsNullOrEmpty(_selectedFoundationId) && vm.FoundationsByLevel.TryGetValue(levelName, out var fndList))
        {
            var fnd = fndList.FirstOrDefault(x => x.Id == _selectedFoundationId);
            if (fnd != null)
            {
                // Foundations with polygon points are drawn as a closed outline; otherwise their
                // X1/Y1–X2/Y2 segment is drawn.
                if (fnd.PolygonPoints.Count > 0)
                {
                    var pts = fnd.PolygonPoints;
                    for (int i = 0; i < pts.Count; i++)
                    {
                        var pt1 = pts[i]; var pt2 = pts[(i + 1) % pts.Count];
                        var s1 = WorldToScreen(pt1.X + dx, pt1.Y + dy);
                        var s2 = WorldToScreen(pt2.X + dx, pt2.Y + dy);
                        PlanCanvas.Children.Add(new System.Windows.Shapes.Line
                        {
                            X1 = s1.X, Y1 = s1.Y, X2 = s2.X, Y2 = s2.Y,
                            Stroke = previewStroke, StrokeThickness = 1.5,
                            StrokeDashArray = new System.Windows.Media.DoubleCollection(new double[] { 5, 3 }),
                            IsHitTestVisible = false
                        });
                    }
                }
                else
                {
                    // Unlike the other branches, this one has no return, but it is the last
                    // branch, so the method ends anyway.
                    var ghost1 = WorldToScreen(fnd.X1 + dx, fnd.Y1 + dy);
                    var ghost2 = WorldToScreen(fnd.X2 + dx, fnd.Y2 + dy);
                    PlanCanvas.Children.Add(new System.Windows.Shapes.Line
                    {
                        X1 = ghost1.X, Y1 = ghost1.Y, X2 = ghost2.X, Y2 = ghost2.Y,
                        Stroke = previewStroke, StrokeThickness = 1.5,
                        StrokeDashArray = new System.Windows.Media.DoubleCollection(new double[] { 5, 3 }),
                        IsHitTestVisible = false
                    });
                }
            }
        }
    }

    /// <summary>
    /// Returns the id of the first drawn grid whose segment lies within 0.15 world units of the
    /// point, in list order. Returns an empty string when none is that close.
    /// </summary>
    private string HitTestDrawnGrid(System.Windows.Point worldPt, DorleVan.Builder.ViewModels.StructurePlansViewModel vm)
    {
        foreach (var g in vm.DrawnGrids)
        {
            double d = DistanceToSegment(worldPt, g.X1, g.Y1, g.X2, g.Y2);
            if (d <= 0.15) { return g.Id; }
        }
        return string.Empty;
    }

    private void CommitDrawnGrid(
        System.Windows.Point p1, System.Windows.Point p2,
        DorleVan.Builder.ViewModels.StructurePlansViewModel vm)
    {
        // Extend both ends of the clicked line segment outward along its own direction
        double dx = p2.X - p1.X, dy = p2.Y - p1.Y;
        double len = Math.Sqrt(dx * dx + dy * dy);
        // A zero-length pick has no direction, so no grid is created.
        if (len < 1e-6) { return; }
        // The unit direction means each end is pushed out by exactly one world unit. For example,
        // picks (0,0) and (4,0) become a grid from (-1,0) to (5,0).
        double ux = dx / len, uy = dy / len;
        double newX1 = p1.X - ux;
        double newY1 = p1.Y - uy;
        double newX2 = p2.X + ux;
        double newY2 = p2.Y + uy;

        // Ask for a name before creating the grid
        var usedNames = new System.Collections.Generic.HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // The case-insensitive set gathers drawn-grid names plus X and Y grid ids, and is passed
        // to the dialog and the suggester as the names already taken.
        foreach (var g in vm.DrawnGrids) { usedNames.Add(g.Name); }
        foreach (DorleVan.Builder.Models.BuilderGrid g in vm.XGrids) { usedNames.Add(g.GridId); }
        foreach (DorleVan.Builder.Models.BuilderGrid g in vm.YGrids) { usedNames.Add(g.GridId); }

        // Prefill the next free name in sequence after the last drawn grid
        // (B, C, D… or 2, 3, 4…).
        string suggested = SuggestNextGridName(vm.DrawnGrids, usedNames);
        var dlg = new GridNameDialog(usedNames, suggested) { Owner = Window.GetWindow(this) };
        // Cancelling the dialog leaves the model unchanged and adds no undo entry.
        if (dlg.ShowDialog() != true) { return; }

        var grid = new DorleVan.Builder.Models.DrawnGrid
        {
            Name = dlg.GridName,
            X1 = newX1, Y1 = newY1,
            X2 = newX2, Y2 = newY2
        };
        vm.DrawnGrids.Add(grid);
        // The local copy is the instance both undo closures capture.
        var g_ = grid;
        // Undo removes the grid and redraws. Redo re-adds it only when it is absent, so repeated
        // redo cannot duplicate it.
        PushUndoAction(new DorleVan.Builder.Models.DelegateUndoRedoAction("Draw Grid",
            () => { vm.DrawnGrids.Remove(g_); DrawPlan(); },
            () => { if (!vm.DrawnGrids.Contains(g_)) { vm.DrawnGrids.Add(g_); } DrawPlan(); }));
        DrawPlan();
    }

    // Suggest the next consecutive grid name (next letter B/C/D… or next number
    // 2/3/4…) after the last drawn grid that is not already in use.
    // Returns null when no such name is found.
    private static string SuggestNextGridName(
        System.Collections.Generic.IReadOnlyList<DorleVan.Builder.Models.DrawnGrid> drawnGrids,
        System.Collections.Generic.HashSet<string> usedNames)
    {
        // Returns null when there are no drawn grids, because the sequence continues from the last
        // one in list order.
        if (drawnGrids.Count == 0) { return null; }
        string last = drawnGrids[drawnGrids.Count - 1].Name.Trim();
        string candidate = IncrementGridName(last);
        // Up to 200 successors are tried, stopping early if IncrementGridName returns null. For
        // example, with last "B" and "C" taken, "C" is skipped and "D" is returned.
        for (int i = 0; i < 200 && candidate != null; i++, candidate = IncrementGridName(candidate))
        {
            if (!usedNames.Contains(candidate)) { return candidate; }
        }
        return null;
    }

    // B→C, Z→AA, 2→3, G2→G3, B1→B2
    private static string IncrementGridName(string name)
    {
        if (string.IsNullOrWhiteSpace(name)) { return null; }
        name = name.Trim();
        // A plain non-negative integer name simply gets one added, so "2" becomes "3".
        if (int.TryParse(name, out int whole) && whole >= 0) { return (whole + 1).ToString(); }

        // Split into alphabetic prefix + trailing number part
        int letterEnd = name.Length;
        // This scan stops at the first non-digit from the end, splitting "G12" into the prefix "G"
        // and the tail "12", which gives "G13". An all-digit name leaves letterEnd at 0 and fails
        // the check below.
        while (letterEnd > 0 && char.IsDigit(name[letterEnd - 1])) { letterEnd--; }
        if (letterEnd > 0 && letterEnd < name.Length &&
            int.TryParse(name.Substring(letterEnd), out int tail))
        {
            return name.Substring(0, letterEnd) + (tail + 1).ToString();
        }
        // Only names made wholly of letters are stepped alphabetically; any other form yields
        // null.
        if (name.All(char.IsLetter))
        {
            // The first character decides the case of the result, so "c" returns "d" and "C"
            // returns "D".
            bool lower = !char.IsUpper(name[0]);
            string next = IncrementAlpha(name.ToUpperInvariant());
            return lower ? next.ToLowerInvariant() : next;
        }
        return null;
    }

    // "A"→"B", "Z"→"AA", "AZ"→"BA"
    private static string IncrementAlpha(string upper)
    {
        // Works like carrying in base 26 from the rightmost letter: a letter below 'Z' is bumped
        // and the result is returned at once, while a 'Z' becomes 'A' and the carry moves left.
        var chars = upper.ToCharArray();
        for (int i = chars.Length - 1; i >= 0; i--)
        {
            if (chars[i] < 'Z') { chars[i]++; return new string(chars); }
            chars[i] = 'A';
        }
        // Reached only when every letter was 'Z'. All of them have become 'A', so one more 'A' is
        // prefixed: "ZZ" becomes "AAA".
        return "A" + new string(chars);
    }

    /// <summary>
    /// True when any single-element selection field is set, the slab index is non-negative, or the
    /// multi-selection holds at least one entry.
    /// </summary>
    private bool HasAnySelection()
    {
        return !string.IsNullOrEmpty(_selectedColumnId) ||
               !string.IsNullOrEmpty(_selectedBeamId) ||
               !string.IsNullOrEmpty(_selectedWallId) ||
               _selectedSlabIndex >= 0 || _multiSelection.Count > 0 ||
               !string.IsNullOrEmpty(_selectedFoundationId) ||
               !string.IsNullOrEmpty(_selectedRetainingWallId) ||
               !string.IsNullOrEmpty(_selectedPileId) ||
               !string.IsNullOrEmpty(_selectedDrawnGridId) ||
               !string.IsNullOrEmpty(_selectedOpeningId) ||
               !string.IsNullOrEmpty(_selectedDetailLineId);
    }
}
