/*
 * Draws the structural plan overlay onto PlanCanvas: slab outlines with centroid labels and vertex
 * handles, openings with a dashed outline and a cross, live previews of an opening being drawn as
 * a polyline or a rectangle, and columns with footprint, crosshair and centre dot. Every method
 * converts world points through WorldToScreen and only appends shapes to PlanCanvas.Children; none
 * removes any, so repeated calls stack duplicates unless the canvas is cleared first. Selection
 * state (_selectedSlabIndex, _selectedOpeningId, _selectedColumnId, _multiSelectionIds) decides
 * highlight colours and handles. Colours come from the "StructuralPlan" palette group, with
 * hard-coded fallbacks when an entry is missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using DorleVan.Builder.Elements.Slabs;
using DorleVan.Builder.Elements.Columns;
using DorleVan.Builder.Geometry.Helpers;
using DorleVan.Builder.Models;
using DorleVan.Builder.ViewModels;
using DorleVan.Builder.Display;

namespace DorleVan.Builder.Views
{
    /// <summary>
    /// Code-behind for StructurePlansView.xaml.
    /// Draws slab polygons, slab openings and structural columns on the plan canvas.
    /// </summary>
    public partial class StructurePlansView : UserControl
    {
        #region Slab Polygon Drawing

        /// <summary>
        /// Draws each slab in list order, adding its polygon first, then its label, then its
        /// handles, so later children paint over earlier ones and later slabs over earlier slabs.
        /// </summary>
        private void DrawSlabPolygons(List<SlabElement> slabs)
        {
            // The label brush and both palette colours are resolved once before the loop rather
            // than per slab.
            var labelBrush = new SolidColorBrush(Color.FromRgb(0xB8, 0xC4, 0xD0));
            // Reinforced-concrete slabs use this colour; post-tensioned slabs use the one below,
            // each falling back to the literal colour when the palette has no such key.
            var slabRc = PaletteRgb("Structural.Slab", Color.FromRgb(0x2B, 0x9C, 0xFF));
            var slabPt = PaletteRgb("Structural.Slab.PT", Color.FromRgb(0x1A, 0xC0, 0x88));
            for (int i = 0; i < slabs.Count; i++)
            {
                SlabElement slab = slabs[i];
                // _selectedSlabIndex is compared with the position in this list, so it only
                // matches when it was taken from the same list; multi-selection is matched by
                // InternalId instead.
                bool isSelected = i == _selectedSlabIndex || _multiSelectionIds.Contains(slab.Identity.InternalId);

                // Slabs with fewer than two vertices draw nothing at all; a two-vertex slab draws
                // as a line with no label.
                if (slab.Geometry.Points.Count >= 2)
                {
                    // Build polygon outline
                    PointCollection points = new PointCollection(slab.Geometry.Points.Select(p =>
                        WorldToScreen(p.X, p.Y)));

                    var structural = slab.Geometry.StructuralType == SlabStructuralType.PT;
                    var baseRgb = structural ? slabPt : slabRc;
                    // Selection raises the fill alpha from 38 to 60 out of 255, so a selected slab
                    // looks denser while still letting the plan show through.
                    Color fillColor = isSelected
                        ? Color.FromArgb(60, baseRgb.R, baseRgb.G, baseRgb.B)
                        : Color.FromArgb(38, baseRgb.R, baseRgb.G, baseRgb.B);
                    // Selected slabs switch to a gold stroke regardless of type; otherwise the
                    // stroke is the opaque version of the type colour.
                    Color strokeColor = isSelected ? Color.FromRgb(0xFF, 0xD7, 0x00) : Color.FromRgb(baseRgb.R, baseRgb.G, baseRgb.B);

                    // The visual is not hit-testable, so it never intercepts mouse events on the
                    // canvas; the same holds for every shape this file creates.
                    var polygon = new Polygon
                    {
                        Points = points,
                        Fill = new SolidColorBrush(fillColor),
                        Stroke = new SolidColorBrush(strokeColor),
                        StrokeThickness = isSelected ? 2.5 : 1.5,
                        IsHitTestVisible = false
                    };
                    PlanCanvas.Children.Add(polygon);

                    // Label at centroid
                    if (slab.Geometry.Points.Count >= 3)
                    {
                        // The label anchor is the plain average of the vertices, not the area
                        // centroid. For (0,0),(4,0),(4,4),(0,4) it gives (2,2), but extra vertices
                        // bunched along one edge pull it toward that edge.
                        var pts = slab.Geometry.Points;
                        double cx = pts.Average(p => p.X);
                        double cy = pts.Average(p => p.Y);
                        Point labelPos = WorldToScreen(cx, cy);
                        
                        // PT versus RC is decided here independently of the colour choice above,
                        // using the same test.
                        string kind = slab.Geometry.StructuralType == SlabStructuralType.PT ? "PT" : "RC";
                        // A positive thickness gives "kind thickness" rounded to whole
                        // millimetres, e.g. PT with 249.6 gives "PT 250". A thickness of zero or
                        // less falls back to the definition's SlabType, or "Slab" when that is
                        // null or empty.
                        string labelText = slab.Geometry.ThicknessMm > 0
                            ? $"{kind} {slab.Geometry.ThicknessMm:F0}"
                            : (string.IsNullOrEmpty(slab.Definition.SlabType) ? "Slab" : slab.Definition.SlabType);
                        var label = new TextBlock
                        {
                            Text = labelText,
                            Foreground = labelBrush,
                            FontSize = 10,
                            IsHitTestVisible = false
                        };
                        // Measuring with unbounded space fills DesiredSize, which is needed to
                        // centre the label on the anchor; without it DesiredSize stays zero and
                        // the label's top-left corner would sit on the centroid.
                        label.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                        Canvas.SetLeft(label, labelPos.X - label.DesiredSize.Width / 2);
                        Canvas.SetTop(label, labelPos.Y - label.DesiredSize.Height / 2);
                        PlanCanvas.Children.Add(label);
                    }

                    // Vertex handles when selected (grab to reshape the boundary)
                    if (isSelected)
                    {
                        // Every selected slab gets handles, but handles are interactive-looking
                        // only for the primary selection while boundary editing is on and no
                        // redraw is in progress.
                        bool showVertexHandles = _isEditingSlabBoundary && !_isRedrawingBoundary
                            && i == _selectedSlabIndex;
                        for (int vi = 0; vi < slab.Geometry.Points.Count; vi++)
                        {
                            var vtx = slab.Geometry.Points[vi];
                            var sp = WorldToScreen(vtx.X, vtx.Y);
                            // Only one vertex can be highlighted, the one at _editSelectedVertex,
                            // and only when showVertexHandles holds.
                            bool highlighted = showVertexHandles && vi == _editSelectedVertex;
                            var handle = new Rectangle
                            {
                                Width = highlighted ? 11 : 8,
                                Height = highlighted ? 11 : 8,
                                Fill = new SolidColorBrush(highlighted
                                    ? Color.FromRgb(0x2B, 0xE0, 0x80)
                                    : Color.FromRgb(0xFF, 0xD7, 0x00)),
                                Stroke = new SolidColorBrush(Colors.White),
                                StrokeThickness = 1,
                                IsHitTestVisible = false
                            };
                            // Subtracting half the handle size (5.5 for 11, 4 for 8) centres the
                            // square on the vertex.
                            Canvas.SetLeft(handle, sp.X - (highlighted ? 5.5 : 4));
                            Canvas.SetTop(handle, sp.Y - (highlighted ? 5.5 : 4));
                            PlanCanvas.Children.Add(handle);
                        }
                    }
                }
            }
        }

        #endregion

        #region Opening Drawing

        /// <summary>
        /// Draws every opening that applies to the active level, then adds vertex handles for the
        /// singly selected opening on top of all outlines.
        /// </summary>
        private void DrawOpeningsForLevel(StructurePlansViewModel vm)
        {
            // With no active level the name becomes an empty string, which is what
            // IsOpeningEligibleForLevel receives.
            var currentLevel = vm.ActiveLevel?.Name ?? string.Empty;
            var openings = GetAllOpeningsDistinct(vm.OpeningsByLevel)
                .Where(o => IsOpeningEligibleForLevel(o, currentLevel, vm.Levels))
                .ToList();
            // Returning early here also skips the selection handles, which is consistent because
            // handles are only looked up among these filtered openings.
            if (openings.Count == 0) return;

            var openingStroke = PaletteRgb("Structural.Opening", Color.FromRgb(0xE0, 0x5C, 0x5C));
            // Stroke, fill and cross-line brushes are shared by all unselected openings; the
            // stroke alpha is 220 and the fill alpha 30 out of 255.
            var strokeBrush = new SolidColorBrush(Color.FromArgb(220, openingStroke.R, openingStroke.G, openingStroke.B));
            var lineBrush = new SolidColorBrush(Color.FromArgb(180, 0xFF, 0xA0, 0xA0));
            var fillBrush = new SolidColorBrush(Color.FromArgb(30, openingStroke.R, openingStroke.G, openingStroke.B));

            foreach (var opening in openings)
            {
                // Openings with fewer than two points get no outline or cross, though the handle
                // pass below still visits the selected one.
                if (opening.Points.Count < 2) continue;
                var isSelected = (opening.Id == _selectedOpeningId) || _multiSelectionIds.Contains(opening.Id);
                // A selected opening gets its own bright yellow brush and a thicker stroke, while
                // unselected ones reuse strokeBrush.
                var oStroke = isSelected ? new SolidColorBrush(Color.FromRgb(0xFF, 0xFF, 0x00)) : strokeBrush; // Yellow if selected
                double oThick = isSelected ? 2.0 : 1.5;
                // Polygon outline with dashed stroke
                var points = new PointCollection(opening.Points.Select(p =>
                    WorldToScreen(p.X, p.Y)));

                var polygon = new Polygon
                {
                    Points = points,
                    Fill = fillBrush,
                    Stroke = oStroke,
                    StrokeThickness = oThick,
                    StrokeDashArray = new DoubleCollection(new[] { 5.0, 3.0 }),
                    IsHitTestVisible = false
                };
                PlanCanvas.Children.Add(polygon);

                // Diagonal X lines (simplified — diagonal from min to max)
                var minX = points.Min(p => p.X);
                var maxX = points.Max(p => p.X);
                var minY = points.Min(p => p.Y);
                var maxY = points.Max(p => p.Y);

                // The two cross lines join opposite corners of the screen-space bounding box, not
                // the polygon's own vertices. For a rectangle they match its diagonals; for an
                // L-shape or triangle they can run outside the outline.
                var line1 = new Line
                {
                    X1 = minX, Y1 = minY, X2 = maxX, Y2 = maxY,
                    Stroke = lineBrush, StrokeThickness = 1,
                    IsHitTestVisible = false
                };
                PlanCanvas.Children.Add(line1);

                var line2 = new Line
                {
                    X1 = maxX, Y1 = minY, X2 = minX, Y2 = maxY,
                    Stroke = lineBrush, StrokeThickness = 1,
                    IsHitTestVisible = false
                };
                PlanCanvas.Children.Add(line2);
            }
            
            // Selection Handles
            if (!string.IsNullOrEmpty(_selectedOpeningId))
            {
                // Handles are drawn only for _selectedOpeningId; openings chosen only through
                // multi-selection get the yellow outline but no handles.
                var selOpen = openings.FirstOrDefault(o => o.Id == _selectedOpeningId);
                if (selOpen != null)
                {
                    var handleFill = new SolidColorBrush(Color.FromRgb(0xFF, 0xD7, 0x00));
                    var handleStroke = new SolidColorBrush(Colors.White);
                    foreach (var pt in selOpen.Points)
                    {
                        var p = WorldToScreen(pt.X, pt.Y);
                        var handle = new Rectangle
                        {
                            Width = 8, Height = 8,
                            Fill = handleFill,
                            Stroke = handleStroke,
                            StrokeThickness = 1,
                            IsHitTestVisible = false
                        };
                        Canvas.SetLeft(handle, p.X - 4);
                        Canvas.SetTop(handle, p.Y - 4);
                        PlanCanvas.Children.Add(handle);
                    }
                }
            }
        }

        /// <summary>
        /// Draws the in-progress polygonal opening: committed segments, a ring marking where to
        /// close, and a rubber-band segment to the hover point.
        /// </summary>
        private void DrawOpeningPolyPreview()
        {
            // Nothing is drawn unless polygon drawing is active and at least one vertex has been
            // placed.
            if (!_isDrawingOpeningPoly || _openingPolyPoints.Count == 0) return;

            var previewBrush = new SolidColorBrush(Color.FromArgb(200, 0xE0, 0x5C, 0x5C));
            var lineBrush = new SolidColorBrush(Color.FromArgb(120, 0xE0, 0x5C, 0x5C));

            // The closing ring appears only from three vertices on, the minimum for a closed
            // polygon.
            if (_openingPolyPoints.Count >= 3)
            {
                // Close handle around the first vertex
                var first = WorldToScreen(_openingPolyPoints[0].X, _openingPolyPoints[0].Y);
                var closeHandle = new Ellipse
                {
                    Width = 14, Height = 14,
                    Stroke = new SolidColorBrush(Color.FromArgb(200, 0xE0, 0x5C, 0x5C)),
                    StrokeThickness = 1.5,
                    Fill = Brushes.Transparent,
                    IsHitTestVisible = false
                };
                // The 14 px ring is offset by 7, half its size, to centre it on the first vertex.
                Canvas.SetLeft(closeHandle, first.X - 7);
                Canvas.SetTop(closeHandle, first.Y - 7);
                PlanCanvas.Children.Add(closeHandle);
            }

            // Draw lines between consecutive points
            for (int i = 0; i < _openingPolyPoints.Count - 1; i++)
            {
                // Segments join consecutive placed points only; the closing segment back to the
                // first vertex is never drawn here.
                var p1 = WorldToScreen(_openingPolyPoints[i].X, _openingPolyPoints[i].Y);
                var p2 = WorldToScreen(_openingPolyPoints[i + 1].X, _openingPolyPoints[i + 1].Y);
                var line = new Line
                {
                    X1 = p1.X, Y1 = p1.Y, X2 = p2.X, Y2 = p2.Y,
                    Stroke = previewBrush, StrokeThickness = 1.5,
                    StrokeDashArray = new DoubleCollection(new[] { 6.0, 3.0 }),
                    IsHitTestVisible = false
                };
                PlanCanvas.Children.Add(line);
            }

            // Rubber-band from last point to hover
            var lastPt = _openingPolyPoints[^1];
            // The rubber band starts at the last placed vertex, and its end is the hover point
            // passed through OrthoPoint relative to that vertex rather than the raw cursor
            // position.
            var snapEnd = new Point(lastPt.X, lastPt.Y);
            var endPt = OrthoPoint(_hoverWorldPoint, snapEnd);
            var lastScreen = WorldToScreen(snapEnd.X, snapEnd.Y);
            var endScreen = WorldToScreen(endPt.X, endPt.Y);
            var rubberLine = new Line
            {
                X1 = lastScreen.X, Y1 = lastScreen.Y,
                X2 = endScreen.X, Y2 = endScreen.Y,
                Stroke = lineBrush, StrokeThickness = 1.2,
                StrokeDashArray = new DoubleCollection(new[] { 4.0, 4.0 }),
                IsHitTestVisible = false
            };
            PlanCanvas.Children.Add(rubberLine);
        }

        /// <summary>
        /// Draws a dashed preview rectangle between the drag start and the current world point,
        /// using fixed colours rather than the palette.
        /// </summary>
        private void DrawOpeningRectPreview(BuilderPoint start, Point endWorld)
        {
            // Taking min and max per axis gives the same rectangle for any drag direction; start
            // (5,2) and end (1,6) both yield x 1 to 5 and y 2 to 6.
            double minX = Math.Min(start.X, endWorld.X);
            double maxX = Math.Max(start.X, endWorld.X);
            double minY = Math.Min(start.Y, endWorld.Y);
            double maxY = Math.Max(start.Y, endWorld.Y);

            var p1 = WorldToScreen(minX, minY);
            var p2 = WorldToScreen(maxX, minY);
            var p3 = WorldToScreen(maxX, maxY);
            var p4 = WorldToScreen(minX, maxY);

            var points = new PointCollection(new[] { p1, p2, p3, p4 });
            var polygon = new Polygon
            {
                Points = points,
                Fill = new SolidColorBrush(Color.FromArgb(30, 0xE0, 0x5C, 0x5C)),
                Stroke = new SolidColorBrush(Color.FromArgb(200, 0xE0, 0x5C, 0x5C)),
                StrokeThickness = 1.5,
                StrokeDashArray = new DoubleCollection(new[] { 6.0, 3.0 }),
                IsHitTestVisible = false
            };
            PlanCanvas.Children.Add(polygon);
        }

        #endregion

        #region Column Drawing

        /// <summary>
        /// Level visibility for a column is decided entirely by LoadingPlansLevelVisibility using
        /// the active level and the full level list.
        /// </summary>
        private static bool IsColumnOnLevel(ColumnElement col, StructurePlansViewModel vm) =>
            LoadingPlansLevelVisibility.IsColumnVisibleOnLevel(col, vm.ActiveLevel, vm.Levels);

        /// <summary>
        /// Draws every column visible on the active level: the footprint with a fill chosen by
        /// termination, a dashed crosshair and a centre dot.
        /// </summary>
        private void DrawColumnsForLevel(StructurePlansViewModel vm)
        {
            // The palette fallback covers only a missing entry; a ColorHex that ColorConverter
            // cannot parse raises an exception instead.
            var columnPlanStroke = _palette.Get("StructuralPlan")?.Get("Structural.Column");
            var strokeColor = columnPlanStroke != null
                ? (Color)ColorConverter.ConvertFromString(columnPlanStroke.ColorHex)
                : Color.FromRgb(0xFF, 0xD7, 0x00);
            
            var strokeBrush = new SolidColorBrush(Color.FromArgb(220, strokeColor.R, strokeColor.G, strokeColor.B));
            // The solid fill stays gold with alpha 60 whatever stroke colour the palette supplies.
            var fillBrush = new SolidColorBrush(Color.FromArgb(60, 0xFF, 0xD7, 0x00));
            
            // Columns from every level's bucket are checked, not just the active level's, so a
            // column stored under another level still appears when it is visible on this one.
            foreach(var kvp in vm.ColumnsByLevel)
            {
                foreach(var col in kvp.Value)
                {
                    if (!IsColumnOnLevel(col, vm))
                        continue;

                    bool isTerminating = LoadingPlansLevelVisibility.IsColumnTerminatingOnLevel(col, vm.ActiveLevel);
                    bool isSelected = col.Identity.InternalId == _selectedColumnId || _multiSelectionIds.Contains(col.Identity.InternalId);
                    // Selection turns the stroke white and thicker; the centre dot below reuses
                    // this brush, so it turns white too.
                    Brush colStrokeBrush = isSelected ? new SolidColorBrush(Colors.White) : strokeBrush;
                    double colThick = isSelected ? 2.5 : 1.5;

                    // Columns terminating on this level get a solid fill, continuing ones a diagonal hatch.
                    Brush fill = isTerminating
                        ? fillBrush
                        : CreateDiagonalHatchBrush(Color.FromArgb(200, 0xFF, 0xD7, 0x00));
                    var center = WallShapeFactory.PointFromCoords(col.Geometry.X, col.Geometry.Y);
                    var screenCenter = WorldToScreen(center.X, center.Y);
                    // The pixel size per world unit is the absolute horizontal scale of the view
                    // matrix, so a mirrored axis still gives a positive radius.
                    double scale = Math.Abs(_viewMatrix.M11);

                    // Draw column footprint outline and fill
                    if (col.Geometry.Shape == ColumnShape.Circular)
                    {
                        // The radius in screen pixels is HalfMmToMeters of the diameter multiplied
                        // by the view scale; the ellipse is then placed by its top-left corner,
                        // one radius up and left of the centre.
                        double screenR = WallShapeFactory.HalfMmToMeters(col.Geometry.DiameterMm) * scale;
                        var ellipse = new Ellipse
                        {
                            Width = screenR * 2,
                            Height = screenR * 2,
                            Fill = fill,
                            Stroke = colStrokeBrush,
                            StrokeThickness = colThick,
                            IsHitTestVisible = false
                        };
                        Canvas.SetLeft(ellipse, screenCenter.X - screenR);
                        Canvas.SetTop(ellipse, screenCenter.Y - screenR);
                        PlanCanvas.Children.Add(ellipse);
                    }
                    else
                    {
                        // Square columns pass only WidthMm for their corners; rectangular ones
                        // pass width and depth, and both honour the rotation angle.
                        var footprint = col.Geometry.Shape == ColumnShape.Square
                            ? WallShapeFactory.SquareCorners(col.Geometry.X, col.Geometry.Y, col.Geometry.WidthMm, col.Geometry.RotationAngleDegrees)
                            : WallShapeFactory.RotatedRectCorners(col.Geometry.X, col.Geometry.Y, col.Geometry.WidthMm, col.Geometry.DepthMm, col.Geometry.RotationAngleDegrees);
                        var screenPts = new PointCollection(footprint.Select(o => WorldToScreen(o.X, o.Y)));
                        var poly = new Polygon
                        {
                            Points = screenPts,
                            Fill = fill,
                            Stroke = colStrokeBrush,
                            StrokeThickness = colThick,
                            IsHitTestVisible = false
                        };
                        PlanCanvas.Children.Add(poly);
                    }

                    // Dashed crosshair spanning the footprint
                    var crossPen = new SolidColorBrush(Color.FromArgb(100, 0x5A, 0x8A, 0xB8));
                    // One dash collection of 4 on and 2 off is shared by every crosshair line of
                    // this column.
                    var dashCollection = new DoubleCollection();
                    dashCollection.Add(4);
                    dashCollection.Add(2);

                    if (col.Geometry.Shape == ColumnShape.Circular)
                    {
                        // The millimetre diameter is halved and divided by 1000 before scaling,
                        // e.g. 400 mm at scale 50 gives 0.2 × 50 = 10 px per arm.
                        double halfWorld = col.Geometry.DiameterMm / 2000.0 * scale;
                        var h = new Line { X1 = screenCenter.X - halfWorld, Y1 = screenCenter.Y,
                            X2 = screenCenter.X + halfWorld, Y2 = screenCenter.Y, Stroke = crossPen, StrokeThickness = 0.6,
                            IsHitTestVisible = false,
                            StrokeDashArray = dashCollection };
                        PlanCanvas.Children.Add(h);
                        var v = new Line { X1 = screenCenter.X, Y1 = screenCenter.Y - halfWorld,
                            X2 = screenCenter.X, Y2 = screenCenter.Y + halfWorld, Stroke = crossPen, StrokeThickness = 0.6,
                            IsHitTestVisible = false,
                            StrokeDashArray = dashCollection };
                        PlanCanvas.Children.Add(v);
                    }
                    else
                    {
                        // For square/rectangular, draw the center cross lines of the footprint
                        double halfW = col.Geometry.Shape == ColumnShape.Square ? col.Geometry.WidthMm : col.Geometry.WidthMm;
                        // Square columns reuse WidthMm for the depth argument; rectangular ones
                        // use DepthMm, and both values go to CenterCrossLines in millimetres with
                        // the rotation.
                        double halfD = col.Geometry.Shape == ColumnShape.Square ? col.Geometry.WidthMm : col.Geometry.DepthMm;
                        var edges = WallShapeFactory.CenterCrossLines(col.Geometry.X, col.Geometry.Y, halfW, halfD, col.Geometry.RotationAngleDegrees);
                        foreach (var e in edges)
                        {
                            var p1 = WorldToScreen(e.Start.X, e.Start.Y);
                            var p2 = WorldToScreen(e.End.X, e.End.Y);
                            var line = new Line { X1 = p1.X, Y1 = p1.Y, X2 = p2.X, Y2 = p2.Y,
                                Stroke = crossPen, StrokeThickness = 0.6,
                                IsHitTestVisible = false,
                                StrokeDashArray = dashCollection };
                            PlanCanvas.Children.Add(line);
                        }
                    }

                    // Center origin glyph (small circle - always drawn)
                    var dot = new Ellipse { Width = 6, Height = 6,
                        Fill = colStrokeBrush, IsHitTestVisible = false };
                    // The 6 px dot is offset by 3 so that it is centred on the column position.
                    Canvas.SetLeft(dot, screenCenter.X - 3);
                    Canvas.SetTop(dot, screenCenter.Y - 3);
                    PlanCanvas.Children.Add(dot);
                }
            }
        }

        /// <summary>
        /// Builds a tiled brush of single diagonals, each tile holding one line from its
        /// bottom-left to its top-right corner.
        /// </summary>
        private static Brush CreateDiagonalHatchBrush(Color lineColor)
        {
            var geometryGroup = new GeometryGroup();
            geometryGroup.Children.Add(new LineGeometry(new Point(0, 16), new Point(16, 0)));
            var drawing = new GeometryDrawing
            {
                Pen = new Pen(new SolidColorBrush(lineColor), 1),
                Geometry = geometryGroup
            };
            // Absolute viewport units fix each tile at 16 by 16 screen units, so hatch spacing
            // stays constant at every zoom level and does not scale with the column.
            return new DrawingBrush(drawing)
            {
                TileMode = TileMode.Tile,
                Viewport = new Rect(0, 0, 16, 16),
                ViewportUnits = BrushMappingMode.Absolute
            };
        }

        #endregion

        /// <summary>
        /// Looks up a colour in the "StructuralPlan" palette group and returns the fallback when
        /// the group or the key is missing; the null-conditional call keeps a missing group from
        /// throwing.
        /// </summary>
        private Color PaletteRgb(string key, Color fallback)
        {
            var entry = _palette.Get("StructuralPlan")?.Get(key);
            return entry != null ? (Color)ColorConverter.ConvertFromString(entry.ColorHex) : fallback;
        }
    }
}
