/*
 * Manages the plan view's pending drawing tools and draws their live previews on PlanCanvas, then
 * turns finished sketches into slab elements. ResetPendingToolState cancels every tool mode at
 * once, and GetCommandCursor reads the same mode flags to pick a cursor. The Draw* methods add
 * non-hit-testable shapes to PlanCanvas in screen pixels, converting world points with
 * WorldToScreen and sizing millimetre dimensions as mm / 1000 × the view scale. The column ghost
 * and the column placement both work out the column centre from the chosen insertion corner, one
 * in screen pixels and one in world units. The commit methods add a slab to the active level, push
 * a matching undo action and redraw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using DorleVan.Builder.ViewModels;
using DorleVan.Builder.Models;
using DorleVan.Builder.Elements.Common;
using DorleVan.Builder.Elements.Columns;
using DorleVan.Builder.Elements.Slabs;
using DorleVan.Builder.Services;
 
namespace DorleVan.Builder.Views;
 
public partial class StructurePlansView : UserControl
{
    /// <summary>
    /// Cancels whatever tool is in progress and returns the view to idle: restores an edited slab
    /// outline, clears every drawing and command flag along with its step counter and collected
    /// points, ends any pan, resets the cursor and redraws the plan.
    /// </summary>
    private void ResetPendingToolState()
    {
        // This must run before _editSlab and _editOriginalPoints are set to null below, or the
        // reference needed to roll back an unfinished boundary edit is lost.
        if (_isEditingSlabBoundary && _editSlab != null && _editOriginalPoints != null)
        {
            // The snapshot is put into a new list, so later edits to the slab's point list do not
            // change the saved list itself.
            _editSlab.Geometry.Points = new List<BuilderPoint>(_editOriginalPoints);
        }
        _isEditingSlabBoundary = false;
        _isRedrawingBoundary = false;
        _editSlab = null;
        _editSlabIndex = -1;
        _editOriginalPoints = null;
        _editSelectedVertex = -1;
 
        // The point lists are cleared rather than replaced, so code holding these same list
        // instances still works after a reset.
        _polyPoints.Clear();
        _isDrawingPoly = false;
        _isDrawingRect = false;
        _openingPolyPoints.Clear();
        _isDrawingOpeningPoly = false;
        _isDrawingOpeningRect = false;
 
        _isDrawingBeamLine = false;
        _isDrawingWallLine = false;
        _isCoreWallDrawing = false;
        _isDrawingFoundationRect = false;
        _isDrawingFoundationStrip = false;
        _isDrawingFoundationRaft = false;
        _foundationRaftPolyPoints.Clear();
        _isDrawingRetainingWallLine = false;
        _awaitingColumnPlacement = false;
        _awaitingPilePlacement = false;
        _isDraggingPile = false;
        _draggingPile = null;
 
        _isDrawingGridLine = false;
        _gridLineStart = null;
 
        _isDrawingDetailLine = false;
        _cadBasePoint = null;
        _cadInstructionText = null;
 
        _pendingColumnDef = null;
        _drawingFromPoint = null;
        _cadHasSecondPoint = false;
        _alignEdgeMode = false;
        _alignSourceEdge = default;
 
        // Mouse capture is released only while panning, so a pan that is interrupted by a tool
        // reset does not leave the canvas holding the mouse.
        if (_isPanning)
        {
            _isPanning = false;
            if (PlanCanvas.IsMouseCaptured) PlanCanvas.ReleaseMouseCapture();
        }
        _isPdfMoveMode = false;
        _pdfMoveStep = 0;
        _isCadMoveMode = false;
        _cadMoveStep = 0;
        _isCadEnquireMode = false;
        _isPdfCalibrating = false;
        _pdfCalibStep = 0;
        _isPdfInsertionMode = false;
        _isPdfCalibXY = false;
        _pdfCalibXYStep = 0;
        _isMeasuring = false;
        _measureStep = 0;
        _isMeasuringAngle = false;
        _measureAngleStep = 0;
        // DrawPlan rebuilds the canvas, which removes any ghost, rubber band or marker left from
        // the cancelled tool.
        PlanCanvas.Cursor = Cursors.Arrow;
        DrawPlan();
    }
 
    /// <summary>
    /// Checks run in a fixed order and the first match wins, so move, enquire and boundary-edit
    /// modes show a cross even when the active tool is a truss tool.
    /// </summary>
    private Cursor GetCommandCursor()
    {
        if (_isPdfMoveMode) return Cursors.Cross;
        if (_isCadMoveMode || _isCadEnquireMode) return Cursors.Cross;
        if (_isEditingSlabBoundary) return Cursors.Cross;
        // The four truss tools get SizeAll from the view model's ActiveTool alone, before any
        // drawing flag is checked.
        if (DataContext is StructurePlansViewModel vm && vm.ActiveTool is StructureTool.ShearTrussMulti or StructureTool.CantileverTruss or StructureTool.ParallelChordTruss or StructureTool.SectionTruss) return Cursors.SizeAll;
        if (_awaitingColumnPlacement || _awaitingPilePlacement || _isDrawingGridLine ||
            _isDrawingPoly || _isDrawingRect || _isDrawingOpeningPoly || _isDrawingOpeningRect ||
            _isDrawingBeamLine || _isDrawingWallLine || _isCoreWallDrawing || _isDrawingFoundationRect ||
            _isDrawingFoundationStrip || _isDrawingFoundationRaft || _isDrawingRetainingWallLine ||
            _isDrawingDetailLine || _isPdfCalibrating || _isPdfInsertionMode || _isPdfCalibXY ||
            _isMeasuring || _isMeasuringAngle)
            return Cursors.Cross;
        return Cursors.Arrow;
    }
 
    // ── WYSIWYG column placement ghost ───────────────────────────────────────
 
    /// <summary>
    /// Draws a gold dashed ghost at the current mouse position so the user sees exactly
    /// where the column will land BEFORE they confirm.
    ///   - Circular    : circle centred on the resolved centre
    ///   - All others  : rotated width × depth rectangle around the centre resolved
    ///                   from the chosen InsertionPoint
    /// </summary>
    private void DrawColumnGhost()
    {
        // The ghost appears only while a column is waiting to be placed and a definition to place
        // has been chosen.
        if (!_awaitingColumnPlacement || _pendingColumnDef == null) return;
 
        var mouseMm = EffectiveWorldPoint(); // world point
        var cursorScreen = WorldToScreen(mouseMm.X, mouseMm.Y);
        // The absolute value of M11 is used as pixels per world unit. Dividing millimetres by 1000
        // and multiplying by this value gives pixels.
        var scale = Math.Abs(_viewMatrix.M11);
        // The ghost centre is taken from the cursor and the insertion corner, so the chosen corner
        // of the ghost stays under the cursor.
        var ghostCenterScreen = ComputeGhostCenterScreen(cursorScreen, _pendingColumnDef, scale);
 
        var ghostStroke = new SolidColorBrush(Color.FromArgb(180, 255, 215, 0)); // gold
        var ghostFill   = new SolidColorBrush(Color.FromArgb(30,  255, 215, 0));
        var dashArray   = new DoubleCollection(new[] { 4.0, 3.0 });
 
        // Example: a 400 mm diameter at a scale of 50 gives 0.2 × 50 = 10 px radius, a 20 × 20
        // ellipse whose top-left is placed 10 px left of and above the centre.
        if (_pendingColumnDef.Geometry.Shape == ColumnShape.Circular)
        {
            var radiusPx = (_pendingColumnDef.Geometry.DiameterMm / 2.0 / 1000.0) * scale;
            var ghost = new Ellipse
            {
                Width  = radiusPx * 2,
                Height = radiusPx * 2,
                Fill             = ghostFill,
                Stroke           = ghostStroke,
                StrokeThickness  = 1.5,
                StrokeDashArray  = dashArray,
                IsHitTestVisible = false,
            };
            Canvas.SetLeft(ghost, ghostCenterScreen.X - radiusPx);
            Canvas.SetTop(ghost,  ghostCenterScreen.Y - radiusPx);
            PlanCanvas.Children.Add(ghost);
            return;
        }
 
        // All other shapes: rotated rectangle around the resolved centre
        var rotRad = _pendingColumnDef.Geometry.RotationAngleDegrees * Math.PI / 180.0;
        // Square columns use WidthMm for both sides and ignore DepthMm.
        var (wM, dM) = _pendingColumnDef.Geometry.Shape == ColumnShape.Square
            ? (_pendingColumnDef.Geometry.WidthMm, _pendingColumnDef.Geometry.WidthMm)
            : (_pendingColumnDef.Geometry.WidthMm, _pendingColumnDef.Geometry.DepthMm);
 
        var ringHalfWScr  = wM / 2.0 / 1000.0 * scale;
        var ringHalfDScr  = dM / 2.0 / 1000.0 * scale;
        var cosR = Math.Cos(rotRad);
        var sinR = Math.Sin(rotRad);
 
        var cx = ghostCenterScreen.X;
        var cy = ghostCenterScreen.Y;
 
        // Each corner is the centre plus the half-width and half-depth vector (±w, ±d) rotated by
        // the column angle, listed in order around the rectangle so the polygon does not cross
        // itself.
        var gpts = new PointCollection(new[]
        {
            new Point(cx + ringHalfWScr * cosR - ringHalfDScr * sinR, cy + ringHalfWScr * sinR + ringHalfDScr * cosR),
            new Point(cx - ringHalfWScr * cosR - ringHalfDScr * sinR, cy - ringHalfWScr * sinR + ringHalfDScr * cosR),
            new Point(cx - ringHalfWScr * cosR + ringHalfDScr * sinR, cy - ringHalfWScr * sinR - ringHalfDScr * cosR),
            new Point(cx + ringHalfWScr * cosR + ringHalfDScr * sinR, cy + ringHalfWScr * sinR - ringHalfDScr * cosR),
        });
        // The ghost is not hit-testable, so it never takes the click that confirms the placement.
        PlanCanvas.Children.Add(new Polygon
        {
            Points          = gpts,
            Fill            = ghostFill,
            Stroke          = ghostStroke,
            StrokeThickness = 1.5,
            StrokeDashArray = dashArray,
            IsHitTestVisible = false,
        });
    }
    /// <summary>
    /// Converts the InsertionPoint-aware click position into the column CENTRE in
    /// world coordinates, using the corners of the rotated width × depth rectangle.
    /// </summary>
    private static Point ComputeColumnCenterFromInsertionPoint(Point clickedWorld, ColumnElement col)
    {
        // Circular columns and a centre insertion point use the click as the centre directly.
        if (col.Geometry.Shape == ColumnShape.Circular ||
            col.Geometry.InsertionPoint == ColumnInsertionPoint.Center)
            return clickedWorld;
 
        // Compute the world half-extents of the rotated(!) bounding rectangle.
        var (wM, dM) = col.Geometry.Shape == ColumnShape.Square
            ? (col.Geometry.WidthMm, col.Geometry.WidthMm)
            : (col.Geometry.WidthMm, col.Geometry.DepthMm);
 
        // Half-extents are in world units, metres when the mm / 1000 conversion holds, and are not
        // scaled to pixels as they are in the screen version.
        var hw = wM / 2.0 / 1000.0;
        var hd = dM / 2.0 / 1000.0;
        var rotRad = col.Geometry.RotationAngleDegrees * Math.PI / 180.0;
        var cosR  = Math.Cos(rotRad);
        var sinR  = Math.Sin(rotRad);
        // The four rotated corner offsets are sorted by hy so that the two lowest values count as
        // the top pair. LINQ's OrderBy is stable, so corners with equal hy keep their list order.
        var local = new[] {
            (hx:  hw * cosR - hd * sinR, hy:  hw * sinR + hd * cosR),
            (hx: -hw * cosR - hd * sinR, hy: -hw * sinR + hd * cosR),
            (hx: -hw * cosR + hd * sinR, hy: -hw * sinR - hd * cosR),
            (hx:  hw * cosR + hd * sinR, hy:  hw * sinR - hd * cosR),
        } .OrderBy(c => c.hy).ToArray();
        // Each pair is then sorted by hx to tell left from right. Example: a square turned 45° has
        // corners (0,−2hs), (−2hs,0), (0,2hs) and (2hs,0), with s = sin 45°; the top pair becomes
        // (−2hs,0) and (0,−2hs).
        var topCorners    = local.Take(2).OrderBy(c => c.hx).ToArray();
        var bottomCorners = local.Skip(2).OrderBy(c => c.hx).ToArray();
        const int idxTL = 0; // topCorners[0] = leftmost  top    → top-left
        const int idxTR = 1; // topCorners[1] = rightmost top    → top-right
        const int idxBL = 0; // bottomCorners[0] = leftmost bottom → bottom-left
        const int idxBR = 1; // bottomCorners[1] = rightmost bottom → bottom-right
        // Any insertion point outside the four corners gets a zero offset, so the click itself
        // becomes the centre.
        var (Hx, Hy) = col.Geometry.InsertionPoint switch
        {
            ColumnInsertionPoint.TopLeft      => topCorners[idxTL],
            ColumnInsertionPoint.TopRight     => topCorners[idxTR],
            ColumnInsertionPoint.BottomLeft   => bottomCorners[idxBL],
            ColumnInsertionPoint.BottomRight  => bottomCorners[idxBR],
            _ => (0.0, 0.0),
        };
 
        // Example: a 400 × 600 mm column with no rotation gives hw = 0.2 and hd = 0.3. TopLeft
        // picks (−0.2,−0.3), so a click at (5,5) gives the centre (5.2,4.7). Here Hy is added,
        // while the screen version subtracts it.
        return new Point(clickedWorld.X - Hx, clickedWorld.Y + Hy);
    }
 
    /// <summary>
    /// Same solve as ComputeColumnCenterFromInsertionPoint but in SCREEN-pixel space,
    /// used by the ghost renderer so the preview tracks the cursor exactly.
    /// </summary>
    private static Point ComputeGhostCenterScreen(Point cursorScreen, ColumnElement col, double scale)
    {
        // As in the world version, circular columns and a centre insertion point need no offset.
        if (col.Geometry.Shape == ColumnShape.Circular ||
            col.Geometry.InsertionPoint == ColumnInsertionPoint.Center)
            return cursorScreen;
 
        var (wM, dM) = col.Geometry.Shape == ColumnShape.Square
            ? (col.Geometry.WidthMm, col.Geometry.WidthMm)
            : (col.Geometry.WidthMm, col.Geometry.DepthMm);
 
        // Example: at a scale of 50, a 400 × 600 mm rectangle gives half-sizes of 10 px and 15 px.
        var wScr = wM / 2.0 / 1000.0 * scale;
        var dScr = dM / 2.0 / 1000.0 * scale;
 
        // Solve in screen px: hx/hy offsets from ghost-center to the insertion corner.
        var rotRad = col.Geometry.RotationAngleDegrees * Math.PI / 180.0;
        var cosR  = Math.Cos(rotRad);
        var sinR  = Math.Sin(rotRad);
        var local = new[] {
            (hx:  wScr * cosR - dScr * sinR, hy:  wScr * sinR + dScr * cosR),
            (hx: -wScr * cosR - dScr * sinR, hy: -wScr * sinR + dScr * cosR),
            (hx: -wScr * cosR + dScr * sinR, hy: -wScr * sinR - dScr * cosR),
            (hx:  wScr * cosR + dScr * sinR, hy:  wScr * sinR - dScr * cosR),
        } .OrderBy(c => c.hy).ToArray();
        var topCorners    = local.Take(2).OrderBy(c => c.hx).ToArray();
        var bottomCorners = local.Skip(2).OrderBy(c => c.hx).ToArray();
        const int idxTL = 0, idxTR = 1, idxBL = 0, idxBR = 1;
        var (Hx, Hy) = col.Geometry.InsertionPoint switch
        {
            ColumnInsertionPoint.TopLeft      => topCorners[idxTL],
            ColumnInsertionPoint.TopRight     => topCorners[idxTR],
            ColumnInsertionPoint.BottomLeft   => bottomCorners[idxBL],
            ColumnInsertionPoint.BottomRight  => bottomCorners[idxBR],
            _ => (0.0, 0.0),
        };
 
        // With those half-sizes and no rotation, TopLeft picks (−10,−15), so the ghost centre is
        // 10 px right of and 15 px below the cursor on screen.
        return new Point(cursorScreen.X - Hx, cursorScreen.Y - Hy);
    }
 
    // ── Enhanced preview overlays ───────────────────────────────────────────
 
    private void DrawSnapMarker()
    {
        // Draws nothing unless the last snap search found a point.
        if (!_snapResult.HasSnap) return;
        var p = WorldToScreen(_snapResult.WorldPoint.X, _snapResult.WorldPoint.Y);
        var marker = new Ellipse
        {
            Width = 16, Height = 16,
            Stroke = new SolidColorBrush(Color.FromRgb(0, 255, 204)),
            StrokeThickness = 2,
            Fill = new SolidColorBrush(Color.FromArgb(40, 0, 255, 204)),
            IsHitTestVisible = false,
        };
        // The 8 px offset is half the 16 px marker size, which centres the ring on the snap point.
        Canvas.SetLeft(marker, p.X - 8);
        Canvas.SetTop(marker, p.Y - 8);
        PlanCanvas.Children.Add(marker);
 
        // The snap type text is placed just to the right of the ring. No label is drawn when the
        // text is null or empty.
        if (!string.IsNullOrEmpty(_snapResult.SnapType))
        {
            var label = new TextBlock
            {
                Text = _snapResult.SnapType,
                Foreground = new SolidColorBrush(Color.FromRgb(0, 255, 204)),
                FontSize = 9, FontWeight = FontWeights.SemiBold,
                IsHitTestVisible = false,
            };
            Canvas.SetLeft(label, p.X + 10);
            Canvas.SetTop(label, p.Y - 7);
            PlanCanvas.Children.Add(label);
        }
    }
 
    /// <summary>
    /// Draws the slab outline being sketched: a dashed segment between each pair of consecutive
    /// points, a fainter rubber band to the cursor, a dot at each vertex and a ring on the first
    /// vertex.
    /// </summary>
    private void DrawPolylinePreview()
    {
        if (!_isDrawingPoly || _polyPoints.Count == 0) return;
        var lineBrush = new SolidColorBrush(Color.FromArgb(200, 43, 156, 255));
        var dimBrush = new SolidColorBrush(Color.FromArgb(120, 43, 156, 255));
        var vertexBrush = new SolidColorBrush(Color.FromRgb(43, 156, 255));
 
        // Draw committed segments with dashed outline
        for (int i = 0; i < _polyPoints.Count - 1; i++)
        {
            // A list of n points gives n − 1 segments, so a single point draws no segment here and
            // shows only its rubber band and vertex dot.
            var p1 = WorldToScreen(_polyPoints[i].X, _polyPoints[i].Y);
            var p2 = WorldToScreen(_polyPoints[i + 1].X, _polyPoints[i + 1].Y);
            PlanCanvas.Children.Add(new Line
            {
                X1 = p1.X, Y1 = p1.Y, X2 = p2.X, Y2 = p2.Y,
                Stroke = lineBrush, StrokeThickness = 1.5,
                StrokeDashArray = new DoubleCollection(new[] { 6.0, 3.0 }),
                IsHitTestVisible = false,
            });
        }
 
        // Rubber band from last point to cursor with ortho constraint
        var last = _polyPoints[_polyPoints.Count - 1];
        // The band ends at OrthoPoint of the hover point relative to the last vertex, not at the
        // raw cursor, so the preview shows where the ortho setting will put the next point.
        var bandEnd = OrthoPoint(_hoverWorldPoint, last);
        var lastScreen = WorldToScreen(last.X, last.Y);
        var bandEndScreen = WorldToScreen(bandEnd.X, bandEnd.Y);
        PlanCanvas.Children.Add(new Line
        {
            X1 = lastScreen.X, Y1 = lastScreen.Y, X2 = bandEndScreen.X, Y2 = bandEndScreen.Y,
            Stroke = dimBrush, StrokeThickness = 1.2,
            StrokeDashArray = new DoubleCollection(new[] { 4.0, 4.0 }),
            IsHitTestVisible = false,
        });
 
        // Vertex markers
        foreach (var pt in _polyPoints)
        {
            var sp = WorldToScreen(pt.X, pt.Y);
            var vertex = new Ellipse
            {
                Width = 6, Height = 6, Fill = vertexBrush,
                IsHitTestVisible = false,
            };
            Canvas.SetLeft(vertex, sp.X - 3);
            Canvas.SetTop(vertex, sp.Y - 3);
            PlanCanvas.Children.Add(vertex);
        }
 
        // Highlight close-path point if near first point
        if (_polyPoints.Count >= 3)
        {
            // The ring is drawn whenever three or more points exist, which is the same minimum
            // CommitPolylineSlab needs.
            var first = _polyPoints[0];
            var firstScreen = WorldToScreen(first.X, first.Y);
            var closeMarker = new Ellipse
            {
                Width = 14, Height = 14,
                Stroke = new SolidColorBrush(Color.FromArgb(200, 43, 224, 128)),
                StrokeThickness = 1.5,
                Fill = Brushes.Transparent,
                IsHitTestVisible = false,
            };
            Canvas.SetLeft(closeMarker, firstScreen.X - 7);
            Canvas.SetTop(closeMarker, firstScreen.Y - 7);
            PlanCanvas.Children.Add(closeMarker);
        }
    }
 
    /// <summary>
    /// Draws a dashed, lightly filled rectangle between the start point and the current world
    /// point.
    /// </summary>
    private void DrawRectPreview(BuilderPoint start, Point endWorld)
    {
        // Taking min and max first makes the rectangle the same whichever direction the user
        // drags.
        var minX = Math.Min(start.X, endWorld.X); var maxX = Math.Max(start.X, endWorld.X);
        var minY = Math.Min(start.Y, endWorld.Y); var maxY = Math.Max(start.Y, endWorld.Y);
        var s1 = WorldToScreen(minX, minY); var s2 = WorldToScreen(maxX, minY);
        var s3 = WorldToScreen(maxX, maxY); var s4 = WorldToScreen(minX, maxY);
        PlanCanvas.Children.Add(new Polygon
        {
            Points = new PointCollection(new[] { s1, s2, s3, s4 }),
            Fill = new SolidColorBrush(Color.FromArgb(38, 43, 156, 255)),
            Stroke = new SolidColorBrush(Color.FromArgb(200, 43, 156, 255)),
            StrokeThickness = 1.5,
            StrokeDashArray = new DoubleCollection(new[] { 6.0, 3.0 }),
            IsHitTestVisible = false,
        });
    }
 
    // ── Commit helpers ──────────────────────────────────────────────────────
 
    private void CommitPolylineSlab()
    {
        // Fewer than three points leaves _polyPoints as it is, so the user can go on adding
        // points.
        if (_polyPoints.Count < 3)
        {
            // At least 3 points are needed for a valid slab.
            return;
        }
        if (DataContext is not StructurePlansViewModel vm) return;
        // Without an active level, the level id becomes an empty string and is used as is, unlike
        // in CommitRectSlab.
        var levelId = vm.ActiveLevel?.Name ?? string.Empty;
 
        var slab = new SlabElement
        {
            Identity = new ElementIdentity { InternalId = Guid.NewGuid().ToString(), Category = "Structural.Slab", LevelId = levelId },
            Definition = new SlabDefinition(),
            Geometry = new SlabGeometry
            {
                Points = _polyPoints.Select(p => new BuilderPoint(p.X, p.Y, 0)).ToList(),
                ThicknessMm = _slabThicknessMm,
                DrawingMode = SlabDrawingMode.FreeSketch,
                UsageName = _slabUsageName,
                StructuralType = _slabStructuralType,
            },
            Material = new ElementMaterialReference
            {
                MaterialName = MaterialNameResolver.GetSlabConcreteMaterialName(vm.ElementMaterialSettings, _slabStructuralType),
            },
        };
        // The slab is added first and the undo action is pushed afterwards. Undo removes the same
        // instance from the list for the same level, and redo adds it back.
        GetOrCreateSlabs(levelId).Add(slab);
        // undo record below
        var capturedSlab = slab;
        // The lambdas capture levelId and the slab reference, so undo and redo act on this slab
        // even after _polyPoints is cleared.
        PushUndoAction(new DorleVan.Builder.Models.DelegateUndoRedoAction("Draw Slab",
            () => GetOrCreateSlabs(levelId).Remove(capturedSlab),
            () => GetOrCreateSlabs(levelId).Add(capturedSlab)));
        // _isDrawingPoly is not reset here. With the list empty, DrawPolylinePreview draws nothing
        // until a new point is added.
        _polyPoints.Clear();
        DrawPlan();
    }
 
    /// <summary>
    /// Builds a four-corner slab from two opposite corners.
    /// </summary>
    private void CommitRectSlab(BuilderPoint a, Point b)
    {
        if (DataContext is not StructurePlansViewModel vm) return;
        var levelId = vm.ActiveLevel?.Name ?? string.Empty;
        // Unlike the polyline commit, this returns when there is no active level name.
        if (string.IsNullOrEmpty(levelId)) return;
        var minX = Math.Min(a.X, b.X); var maxX = Math.Max(a.X, b.X);
        var minY = Math.Min(a.Y, b.Y); var maxY = Math.Max(a.Y, b.Y);
        // A drag narrower than 0.01 world units on either axis is dropped, and _isDrawingRect
        // stays set, so the rectangle tool keeps running.
        if (Math.Abs(maxX - minX) < 0.01 || Math.Abs(maxY - minY) < 0.01) return;
 
        var slab = new SlabElement
        {
            Identity = new ElementIdentity { InternalId = Guid.NewGuid().ToString(), Category = "Structural.Slab", LevelId = levelId },
            Definition = new SlabDefinition(),
            Geometry = new SlabGeometry
            {
                Points = new List<BuilderPoint>
                {
                    new(minX, minY, 0), new(maxX, minY, 0),
                    new(maxX, maxY, 0), new(minX, maxY, 0),
                },
                ThicknessMm = _slabThicknessMm,
                DrawingMode = SlabDrawingMode.Rectangular,
                UsageName = _slabUsageName,
                StructuralType = _slabStructuralType,
            },
            Material = new ElementMaterialReference
            {
                MaterialName = MaterialNameResolver.GetSlabConcreteMaterialName(vm.ElementMaterialSettings, _slabStructuralType),
            },
        };
        // The corners run minX,minY → maxX,minY → maxX,maxY → minX,maxY, the same order
        // DrawRectPreview uses.
        GetOrCreateSlabs(levelId).Add(slab);
        var rectSlab = slab;
        PushUndoAction(new DorleVan.Builder.Models.DelegateUndoRedoAction("Draw Slab",
            () => GetOrCreateSlabs(levelId).Remove(rectSlab),
            () => GetOrCreateSlabs(levelId).Add(rectSlab)));
        // Only a successful commit ends rectangle mode. The undo entry recorded above stays valid
        // after the mode ends.
        _isDrawingRect = false;
        DrawPlan();
    }
}
