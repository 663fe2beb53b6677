/*
 * Rebuilds the plan canvas from scratch on every draw. DrawPlan clears all children, drops
 * selections that point at hidden element types or at elements off the active level, then appends
 * layers back to front: dotted drafting background, PDF underlay and its prompt, reference
 * geometry, grids, axis hint, model elements, in-progress previews, snap and measure overlays. It
 * then refreshes the properties panel and status bar. World metres become canvas pixels through
 * _viewMatrix: M11 and OffsetX give screen x, M22 and OffsetY give screen y, and M22 is negative,
 * so world Y rises on screen. AddPdfBounds supplies the placed PDF page's world corners to a
 * bounds accumulator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Microsoft.Win32;
using DorleVan.Builder.Elements;
using DorleVan.Builder.Elements.Beams;
using DorleVan.Builder.Elements.Columns;
using DorleVan.Builder.Elements.Slabs;
using DorleVan.Builder.ViewModels;
using BuilderPoint = DorleVan.Builder.Models.BuilderPoint;
using BuilderRectangle = System.Windows.Shapes.Rectangle;
using WpfPoint = System.Windows.Point;

namespace DorleVan.Builder.Views;

public partial class StructurePlansView
{
    // ─── PDF Bounds helpers ────────────────────────────────────────────────────
    private void AddPdfBounds(StructurePlansView.BoundsAccumulator acc)
    {
        // A missing or hidden page adds nothing, so it cannot widen the accumulated extent.
        if (_pdfBitmap == null || !_pdfVisible) return;
        // The page corners in PDF point units, from (0,0) to (_pdfPointsW, _pdfPointsH). Each one
        // is mapped to world coordinates and added to the accumulator, so the extent covers the
        // whole page.
        var corners = new[]
        {
            (0.0, 0.0),
            (_pdfPointsW, 0.0),
            (0.0, _pdfPointsH),
            (_pdfPointsW, _pdfPointsH),
        };
        foreach (var (px, py) in corners)
        {
            var pt = PdfPtToWorld(px, py);
            acc.Add(pt.X, pt.Y);
        }
    }

    /// <summary>Immediately redraws the plan.</summary>
    public void ForceDrawPlan() => DrawPlan();


    /// <summary>
    /// Returns without drawing when there is no StructurePlansViewModel or the canvas has no size
    /// yet (ActualWidth and ActualHeight are 0 before layout). Otherwise it rebuilds every layer,
    /// so any state change just needs another call.
    /// </summary>
    private void DrawPlan()
    {
        if (DataContext is not DorleVan.Builder.ViewModels.StructurePlansViewModel vm) return;
        double w = PlanCanvas.ActualWidth;
        double h = PlanCanvas.ActualHeight;
        if (w <= 0 || h <= 0) return;

        // Every layer is appended again on each call, so clearing first stops shapes from the
        // previous frame piling up underneath.
        PlanCanvas.Children.Clear();

        // Build one-pass HashSet of current selection IDs for O(1) lookups in element drawing loops
        _multiSelectionIds = new HashSet<string>(_multiSelection.Select(x => x.ObjectId));

        // ═══ Visibility-aware selection clearing: when toggling element-type visibility off,
        // clear any stale selection for those types (entire-selection rule: never leave a
        // selection pointing at a hidden scope). ═══
        if (!vm.ShowSlabs)    { _selectedSlabIndex = -1; _multiSelection.RemoveAll(s => s.ObjectType == "Slab"); }
        if (!vm.ShowOpenings) { _selectedOpeningId = string.Empty; _multiSelection.RemoveAll(s => s.ObjectType == "Opening"); }
        if (!vm.ShowColumns)  { _selectedColumnId  = string.Empty; _multiSelection.RemoveAll(s => s.ObjectType == "Column"); }
        if (!vm.ShowBeams)    { _selectedBeamId    = string.Empty; _multiSelection.RemoveAll(s => s.ObjectType == "Beam"); }
        if (!vm.ShowWalls)    { _selectedWallId    = string.Empty; _multiSelection.RemoveAll(s => s.ObjectType == "Wall"); }

        // Slab selection is an index into this active-level list, not an id, so it is checked
        // against the list length below.
        List<SlabElement> slabs    = vm.ActiveSlabs;

        // An index left over from a longer list would point past the end. -1 means no slab is
        // selected.
        if (_selectedSlabIndex >= slabs.Count) _selectedSlabIndex = -1;

        // Clear stale selection if element no longer exists on active level
        if (!string.IsNullOrEmpty(_selectedColumnId))
        {
            // Columns from every level are searched by InternalId. A match that fails
            // IsColumnOnLevel for the active level loses its selection.
            var col = vm.ColumnsByLevel.SelectMany(kv => kv.Value).FirstOrDefault(c => c.Identity.InternalId == _selectedColumnId);
            if (col != null && !IsColumnOnLevel(col, vm)) _selectedColumnId = string.Empty;
        }
        if (!string.IsNullOrEmpty(_selectedBeamId))
        {
            var beam = vm.BeamsByLevel.SelectMany(kv => kv.Value).FirstOrDefault(b => b.Identity.InternalId == _selectedBeamId);
            // A beam is deselected when no beam has the id or its LevelId differs from the active
            // level's name. With no active level the comparison is against "", so a beam on a
            // named level is deselected.
            if (beam == null || beam.Identity.LevelId != (vm.ActiveLevel?.Name ?? "")) _selectedBeamId = string.Empty;
        }
        if (!string.IsNullOrEmpty(_selectedWallId))
        {
            var wall = vm.WallsByLevel.SelectMany(kv => kv.Value).FirstOrDefault(w => w.Id == _selectedWallId);
            if (wall != null)
            {
                // Validate that selected level is within wall's base/top level range
                var level = vm.ActiveLevel?.Elevation ?? double.MinValue;
                // With no active level the elevation is double.MinValue, which is below any base
                // elevation, so the wall is deselected. The check is inclusive: base 0 and top 3.2
                // keep the wall at 3.2 but drop it at 6.4. An unknown base or top level name also
                // deselects.
                var baseLevel = vm.Levels.FirstOrDefault(l => l.Name == wall.BaseLevelName);
                var topLevel = vm.Levels.FirstOrDefault(l => l.Name == wall.TopLevelName);
                if (baseLevel == null || topLevel == null || level < baseLevel.Elevation || level > topLevel.Elevation)
                    _selectedWallId = string.Empty;
            }
        }


        // Call order is stacking order, because each Draw* method appends to PlanCanvas.Children
        // and later children paint on top. Backgrounds go first, and the previews, snap marker and
        // drag rectangle go last so they stay visible over elements.
        DrawDraftBackground(w, h);
        DrawPdfBackground();
        DrawPdfInstructionOverlay();
        DrawPdfReferenceLines();
        DrawCadReference(); // Import CAD
        if (vm.ShowGrids) DrawGridLines(vm, w, h);
        if (vm.ShowDrawnGrids) DrawDrawnGridLines(vm, w, h);
        DrawAxisHint();
        if (vm.ShowSlabs) DrawSlabPolygons(slabs);
        if (vm.ShowOpenings) DrawOpeningsForLevel(vm);
        if (vm.ShowColumns) DrawColumnsForLevel(vm);
        if (vm.ShowBeams) DrawBeamsForLevel(vm);
        if (vm.ShowWalls) DrawWallsForLevel(vm);
        if (vm.ShowFoundations) DrawFoundationsForLevel(vm);
        if (vm.ShowRetainingWalls) DrawRetainingWallsForLevel(vm);
        DrawPilesForLevel(vm); // Always visible
        DrawDetailLinesForLevel(vm);
        DrawPolylinePreview();
        // The rectangle preview runs from the stored start to _rectPreviewEnd. The opening
        // rectangle instead ends at EffectiveWorldPoint().
        if (_isDrawingRect) DrawRectPreview(_rectStart, _rectPreviewEnd);
        DrawOpeningPolyPreview();
        if (_isDrawingOpeningRect) DrawOpeningRectPreview(_openingRectStart, EffectiveWorldPoint());
        DrawBeamLinePreview();
        DrawWallLinePreview();
        DrawFoundationRectPreview();
        DrawRetainingWallLinePreview();
        DrawGridLinePreview();
        DrawDetailLinePreview();
        DrawCadCommandPreview();
        DrawColumnGhost();
        DrawSnapMarker();
        DrawMeasureLines();
        DrawMeasureAngles();
        if (_isDragSelecting) DrawDragSelectionRect();
        // The panels are refreshed after the selection pruning above, so they never show an
        // element that was just deselected.
        UpdatePropertiesPanel();
        UpdateStatusBar();
    }

    // ═══ CAD-style drafting background ═════════════════════
    private void DrawDraftBackground(double w, double h)
    {
        // A 1.2 px-radius dot with alpha 18 of 255 gives a very faint grid of points.
        var dotGeom = new EllipseGeometry(new WpfPoint(0, 0), 1.2, 1.2);
        var dotBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(18, 43, 156, 255));
        // The tile is 40×40 in absolute device units and ignores _viewMatrix, so dot spacing stays
        // the same on screen at every zoom and pan.
        var drawingBrush = new System.Windows.Media.DrawingBrush(
            new System.Windows.Media.GeometryDrawing(dotBrush, null, dotGeom))
        {
            TileMode = TileMode.Tile,
            Viewport = new System.Windows.Rect(0, 0, 40, 40),
            ViewportUnits = BrushMappingMode.Absolute,
            Stretch = Stretch.None,
        };
        // The background rectangle is sized to the current canvas, so it is rebuilt at the new
        // size on each draw after a resize.
        var bg = new BuilderRectangle { Width = w, Height = h, Fill = drawingBrush, IsHitTestVisible = false };
        Canvas.SetLeft(bg, 0); Canvas.SetTop(bg, 0);
        PlanCanvas.Children.Add(bg);
    }

    private void DrawPdfBackground()
    {
        if (_pdfBitmap == null || !_pdfVisible) return;

        // PDF page points -> metres: 1 pt = 0.3528mm = 0.0003528m
        double wMetres = (_pdfPointsW / 2834.645) * _pdfScaleX;
        double hMetres = (_pdfPointsH / 2834.645) * _pdfScaleY;

        // metres -> screen pixels (use absolute zoom so PDF matches world grid)
        double zoom = Math.Abs(_viewMatrix.M11);
        double wScreen = wMetres * zoom;
        double hScreen = hMetres * zoom;

        // _pdfOriginX/_pdfOriginY is the world position of the image's top-left corner, which
        // becomes its canvas Left/Top.
        var tl = WorldToScreen(_pdfOriginX, _pdfOriginY);

        var img = new Image
        {
            Source = _pdfBitmap,
            Width = wScreen,
            Height = hScreen,
            Opacity = _pdfOpacity,
            IsHitTestVisible = false,
            Stretch = Stretch.Fill,
        };
        // Fant scaling gives higher-quality resampling when the page bitmap is shrunk or enlarged
        // heavily by zoom.
        RenderOptions.SetBitmapScalingMode(img, BitmapScalingMode.Fant);

        // Apply rotation around top-left corner
        if (_pdfRotation != 0)
        {
            // WPF RotateTransform angles are clockwise degrees. With origin (0,0) the top-left
            // corner stays pinned at the placed origin while the page swings around it.
            img.RenderTransformOrigin = new System.Windows.Point(0, 0);
            img.RenderTransform = new RotateTransform(_pdfRotation);
        }

        Canvas.SetLeft(img, tl.X);
        Canvas.SetTop(img, tl.Y);
        PlanCanvas.Children.Add(img);
    }

    private void DrawPdfInstructionOverlay()
    {
        // The first active mode in this chain wins, so only one prompt shows. A Cal X/Y step
        // outside 1–4 produces an empty string and no overlay.
        string instruction = string.Empty;
        if (_isPdfCalibrating)
            instruction = _pdfCalibStep == 1
                ? "PDF Calibration: Click first reference point on PDF"
                : "PDF Calibration: Click second reference point on PDF";
        else if (_isPdfInsertionMode)
            instruction = "PDF Alignment: Click the reference point on PDF to align";
        else if (_isPdfCalibXY)
            instruction = _pdfCalibXYStep switch
            {
                1 => "Cal X/Y: Click first X-axis reference point",
                2 => "Cal X/Y: Click second X-axis reference point",
                3 => "Cal X/Y: Click first Y-axis reference point",
                4 => "Cal X/Y: Click second Y-axis reference point",
                _ => string.Empty
            };
        else if (_isMeasuring)
            instruction = _measureStep == 0
                ? "Measure: Click first point"
                : "Measure: Click second point";
        else if (_isMeasuringAngle)
            instruction = _measureAngleStep switch
            {
                0 => "Measure Angle: Click vertex point",
                1 => "Measure Angle: Click first point",
                _ => "Measure Angle: Click second point"
            };

        // An empty instruction means no mode is active, and no overlay is drawn.
        if (string.IsNullOrEmpty(instruction)) return;

        var border = new Border
        {
            Background = new SolidColorBrush(System.Windows.Media.Color.FromArgb(200, 7, 17, 31)),
            BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(58, 121, 199)),
            BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(4),
            Padding = new Thickness(12, 6, 12, 6),
            IsHitTestVisible = false,
            Child = new TextBlock
            {
                Text = instruction,
                Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(234, 242, 255)),
                FontSize = 13,
                FontWeight = FontWeights.SemiBold
            }
        };
        // The prompt is placed in fixed canvas pixels, not world coordinates, so it stays in the
        // top-left corner while panning and zooming.
        Canvas.SetLeft(border, 20);
        Canvas.SetTop(border, 16);
        PlanCanvas.Children.Add(border);
    }

    // ═══ Grid lines ══════════════════════════════════════════════════════════
    private void DrawGridLines(DorleVan.Builder.ViewModels.StructurePlansViewModel vm, double w, double h)
    {
        var gridBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(125, 43, 156, 255));
        var bubbleBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(14, 30, 48));
        var strokeBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(125, 43, 156, 255));
        var textBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(184, 196, 208));
        // Horizontal grid lines span the Y-grid positions padded by 2 world units, or −2 to 2 with
        // no Y grids. With M11 = 50, OffsetX = 100 and positions 0..8, leftX = 0 and rightX = 600.
        double minY = vm.YGrids.Count > 0 ? vm.YGrids.Min(g => g.Position) - 2 : -2;
        double maxY = vm.YGrids.Count > 0 ? vm.YGrids.Max(g => g.Position) + 2 : 2;
        double leftX = _viewMatrix.M11 * minY + _viewMatrix.OffsetX;
        double rightX = _viewMatrix.M11 * maxY + _viewMatrix.OffsetX;
        double minX = vm.XGrids.Count > 0 ? vm.XGrids.Min(g => g.Position) - 2 : -2;
        double maxX = vm.XGrids.Count > 0 ? vm.XGrids.Max(g => g.Position) + 2 : 2;
        // Vertical grid line ends come from the padded X-grid range through M22. Because M22 is
        // negative, maxX maps to the higher point on screen.
        double bottomY = _viewMatrix.M22 * maxX + _viewMatrix.OffsetY;
        double topY = _viewMatrix.M22 * minX + _viewMatrix.OffsetY;

        // X grids (horizontal lines going across screen)
        foreach (var g in vm.XGrids)
        {
            double sy = _viewMatrix.M22 * g.Position + _viewMatrix.OffsetY;
            // Lines whose screen row lies more than 27 px beyond the canvas edges are skipped.
            if (sy < -27 || sy > h + 27) continue;

            var line = new Line { X1 = leftX, Y1 = sy, X2 = rightX, Y2 = sy };
            line.Stroke = gridBrush;
            line.StrokeThickness = 1.2;
            line.StrokeDashArray = new DoubleCollection(new[] { 8d, 5d });
            line.IsHitTestVisible = false;
            PlanCanvas.Children.Add(line);

            // Add bubbles at both ends
            AddGridBubble(g.GridId, leftX - 9 - 1, sy, 9, bubbleBrush, strokeBrush, textBrush);
            AddGridBubble(g.GridId, rightX + 9 + 1, sy, 9, bubbleBrush, strokeBrush, textBrush);
        }
        foreach (var g in vm.YGrids)
        {
            double sx = _viewMatrix.M11 * g.Position + _viewMatrix.OffsetX;
            if (sx < -27 || sx > w + 27) continue;

            var line = new Line { X1 = sx, Y1 = bottomY, X2 = sx, Y2 = topY };
            line.Stroke = gridBrush;
            line.StrokeThickness = 1.2;
            line.StrokeDashArray = new DoubleCollection(new[] { 8d, 5d });
            line.IsHitTestVisible = false;
            PlanCanvas.Children.Add(line);

            // Add bubbles at both ends
            AddGridBubble(g.GridId, sx, topY + 9 + 1, 9, bubbleBrush, strokeBrush, textBrush);
            AddGridBubble(g.GridId, sx, bottomY - 9 - 1, 9, bubbleBrush, strokeBrush, textBrush);
        }
    }

    private void AddGridBubble(string id, double cx, double cy, double r, Brush fill, Brush stroke, Brush textBrush)
    {
        // The circle's box is 2r square, and its left/top is set to cx − r and cy − r, so (cx, cy)
        // is its centre.
        var circ = new Ellipse { Width = r * 2, Height = r * 2 };
        circ.Fill = fill;
        circ.Stroke = stroke;
        circ.StrokeThickness = 1;
        circ.IsHitTestVisible = false;
        Canvas.SetLeft(circ, cx - r);
        Canvas.SetTop(circ, cy - r);
        PlanCanvas.Children.Add(circ);

        var txt = new TextBlock { Text = id, Foreground = textBrush, FontSize = 9, FontWeight = FontWeights.Bold };
        txt.IsHitTestVisible = false;
        // Measuring with unbounded size gives DesiredSize before layout, which is used to centre
        // the label on (cx, cy).
        txt.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
        Canvas.SetLeft(txt, cx - txt.DesiredSize.Width / 2);
        Canvas.SetTop(txt, cy - txt.DesiredSize.Height / 2);
        PlanCanvas.Children.Add(txt);
    }

    // ═══ Axis overlay labels ══════════════════════════
    private void DrawAxisHint()
    {
        // The axis hint is anchored at the world origin, so it moves with panning and its length
        // follows zoom.
        var origin = WorldToScreen(0, 0);
        // Each axis is 3.5 world units long. At 50 px/m that is 175 px.
        double ax_len = 3.5 * _viewMatrix.M11; // M11 is horizontal pixels per meter
        double ay_len = 3.5 * _viewMatrix.M22; // M22 is negative, so this points up on screen

        var xColor = new SolidColorBrush(System.Windows.Media.Color.FromRgb(43, 156, 255));
        var yColor = new SolidColorBrush(System.Windows.Media.Color.FromRgb(122, 143, 168));

        // X axis (right)
        PlanCanvas.Children.Add(new Line
        {
            X1 = origin.X,
            Y1 = origin.Y,
            X2 = origin.X + ax_len,
            Y2 = origin.Y,
            Stroke = xColor,
            StrokeThickness = 1.5,
            IsHitTestVisible = false
        });
        // X arrow
        PlanCanvas.Children.Add(new Polygon
        {
            Points = new PointCollection(new[]
            {
                new WpfPoint(origin.X + ax_len, origin.Y),
                new WpfPoint(origin.X + ax_len - 6, origin.Y - 3),
                new WpfPoint(origin.X + ax_len - 6, origin.Y + 3)
            }),
            Fill = xColor,
            IsHitTestVisible = false
        });
        // Both axis letters use the grey yColor brush, while both shafts and arrowheads use
        // xColor.
        var xLabel = new TextBlock
        {
            Text = "X",
            Foreground = yColor,
            FontSize = 9,
            FontWeight = FontWeights.SemiBold,
            IsHitTestVisible = false
        };
        // The X label sits 3 px past the arrow tip and 7 px above the axis.
        Canvas.SetLeft(xLabel, origin.X + ax_len + 3); Canvas.SetTop(xLabel, origin.Y - 7);
        PlanCanvas.Children.Add(xLabel);

        // Y axis (up on screen)
        PlanCanvas.Children.Add(new Line
        {
            X1 = origin.X,
            Y1 = origin.Y,
            X2 = origin.X,
            Y2 = origin.Y + ay_len,
            Stroke = xColor,
            StrokeThickness = 1.5,
            IsHitTestVisible = false
        });
        // Y arrow
        PlanCanvas.Children.Add(new Polygon
        {
            Points = new PointCollection(new[]
            {
                new WpfPoint(origin.X, origin.Y + ay_len),
                new WpfPoint(origin.X - 3, origin.Y + ay_len + 6),
                new WpfPoint(origin.X + 3, origin.Y + ay_len + 6)
            }),
            Fill = xColor,
            IsHitTestVisible = false
        });
        // Y is placed 3 px right of the shaft, 14 px above its tip, where origin.Y + ay_len is the
        // upper end.
        var yLabel = new TextBlock
        {
            Text = "Y",
            Foreground = yColor,
            FontSize = 9,
            FontWeight = FontWeights.SemiBold,
            IsHitTestVisible = false
        };
        Canvas.SetLeft(yLabel, origin.X + 3); Canvas.SetTop(yLabel, origin.Y + ay_len - 14);
        PlanCanvas.Children.Add(yLabel);
    }
}
