/*
 * Draws the temporary preview shapes for placing foundations and for a drag-selection box. The
 * shapes go onto PlanCanvas as non-hit-testable WPF elements. DrawFoundationRectPreview reads the
 * drawing state kept on the view (tool flags, start points, hover point, sizes in millimetres). It
 * picks one preview branch by foundation type and drawing flag, converting world coordinates with
 * WorldToScreen. Strip previews go through DrawLinearElementDashed, which widens a centreline into
 * a quadrilateral. DrawDragSelectionRect works purely in screen coordinates.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using DorleVan.Builder.Models;
using DorleVan.Builder.ViewModels;
using Point = System.Windows.Point;

namespace DorleVan.Builder.Views;

public partial class StructurePlansView : UserControl
{
    // ── Foundation Preview ──────────────────────────────────────────────────

    private void DrawFoundationRectPreview()
    {
        // All foundation preview branches share this faint fill, darker stroke and 6-on/3-off
        // dash, so every foundation type previews alike.
        var fill = new SolidColorBrush(Color.FromArgb(30, 160, 96, 32));
        var stroke = new SolidColorBrush(Color.FromArgb(180, 139, 79, 19));
        var dashArr = new DoubleCollection { 6, 3 };

        // Pile Cap drag-rectangle preview
        if (_isDrawingFoundationRect
            && _foundationFoundationType == FoundationType.PileCap)
        {
            // Min/max normalises the rectangle so dragging in any direction gives the same
            // corners, e.g. start (5,2) and end (1,4) give x 1..5 and y 2..4.
            var minX = Math.Min(_foundationRectStart.X, _foundationRectPreviewEnd.X);
            var maxX = Math.Max(_foundationRectStart.X, _foundationRectPreviewEnd.X);
            var minY = Math.Min(_foundationRectStart.Y, _foundationRectPreviewEnd.Y);
            var maxY = Math.Max(_foundationRectStart.Y, _foundationRectPreviewEnd.Y);

            // The corners are converted one by one and drawn as a Polygon rather than a Rectangle,
            // so the shape follows the view transform even if it flips or rotates axes.
            var p1 = WorldToScreen(minX, minY);
            var p2 = WorldToScreen(maxX, minY);
            var p3 = WorldToScreen(maxX, maxY);
            var p4 = WorldToScreen(minX, maxY);

            var rect = new Polygon
            {
                Points = new PointCollection(new[] { p1, p2, p3, p4 }),
                Fill = fill,
                Stroke = stroke,
                StrokeThickness = 1.5,
                StrokeDashArray = dashArr,
                IsHitTestVisible = false,
            };
            // IsHitTestVisible false keeps the preview from catching mouse events meant for the
            // canvas; returning stops any other preview from being drawn too.
            PlanCanvas.Children.Add(rect);
            return;
        }

        // Pad preview — rectangle outline at cursor
        if (_foundationFoundationType == FoundationType.IsolatedFooting)
        {
            // This branch needs no drawing flag, so the pad follows the cursor whenever the
            // foundation tool is active.
            if (DataContext is not StructurePlansViewModel vm2 ||
                vm2.ActiveTool != StructureTool.DrawFoundation)
                return;

            // Dividing millimetres by 2000 gives half the size in world units (metres), e.g. a
            // 1200 mm width gives halfW 0.6, centred on the hover point.
            var halfW = _foundationWidthMm / 2000.0;
            var halfL = _foundationLengthMm / 2000.0;
            var wp = _hoverWorldPoint;
            var tl = WorldToScreen(wp.X - halfW, wp.Y - halfL);
            var tr = WorldToScreen(wp.X + halfW, wp.Y - halfL);
            var br = WorldToScreen(wp.X + halfW, wp.Y + halfL);
            var bl = WorldToScreen(wp.X - halfW, wp.Y + halfL);

            var preview = new Polygon
            {
                Points = new PointCollection(new[] { tl, tr, br, bl }),
                Fill = fill,
                Stroke = stroke,
                StrokeThickness = 1.5,
                StrokeDashArray = dashArr,
                IsHitTestVisible = false,
            };
            PlanCanvas.Children.Add(preview);
            return;
        }

        // Strip preview — rubber-band rectangle from start → cursor
        if (_isDrawingFoundationStrip
            && _foundationFoundationType == FoundationType.StripFooting)
        {
            // OrthoPoint takes the hover point relative to the strip start, so the preview end can
            // be constrained the same way as the placed strip.
            var end = OrthoPoint(_hoverWorldPoint, new Point(_foundationStripStart.X, _foundationStripStart.Y));
            var scale = Math.Abs(_viewMatrix.M11);

            DrawLinearElementDashed(
                _foundationStripStart.X, _foundationStripStart.Y,
                end.X, end.Y,
                _foundationThicknessMm, scale,
                fill, stroke, 1.5, dashArr);
            return;
        }

        // Raft preview — rubber-band line + completed polygon outline
        if (_isDrawingFoundationRaft && _foundationRaftPolyPoints.Count > 0)
        {
            // The raft branch does not check the foundation type; it runs whenever raft drawing is
            // on and at least one vertex exists.
            var end = OrthoPoint(_hoverWorldPoint, new Point(_foundationRaftPolyPoints[^1].X, _foundationRaftPolyPoints[^1].Y));

            // Draw completed segments
            var pts3 = _foundationRaftPolyPoints.ToList();
            // The loop starts at 1 so each segment joins a vertex to the one before it; with a
            // single point no segment is drawn.
            for (int i = 1; i < pts3.Count; i++)
            {
                var sp = WorldToScreen(pts3[i - 1].X, pts3[i - 1].Y);
                var ep = WorldToScreen(pts3[i].X, pts3[i].Y);
                PlanCanvas.Children.Add(new Line
                {
                    X1 = sp.X,
                    Y1 = sp.Y,
                    X2 = ep.X,
                    Y2 = ep.Y,
                    Stroke = stroke,
                    StrokeThickness = 1.5,
                    StrokeDashArray = dashArr,
                    IsHitTestVisible = false,
                });
            }

            // Rubber-band to cursor
            var lastPt = WorldToScreen(
                pts3[^1].X, pts3[^1].Y);
            // The rubber band goes from the last committed vertex to the orthogonally adjusted
            // cursor point, with a lighter stroke than committed edges.
            var cursorPt = WorldToScreen(end.X, end.Y);
            PlanCanvas.Children.Add(new Line
            {
                X1 = lastPt.X,
                Y1 = lastPt.Y,
                X2 = cursorPt.X,
                Y2 = cursorPt.Y,
                Stroke = new SolidColorBrush(Color.FromArgb(100, 139, 79, 19)),
                StrokeThickness = 1.2,
                StrokeDashArray = dashArr,
                IsHitTestVisible = false,
            });

            // Close preview to start point
            if (pts3.Count >= 3)
            {
                // From three points onward, a faint line from cursor back to the first vertex
                // shows how the polygon would close.
                var startP = WorldToScreen(pts3[0].X, pts3[0].Y);
                PlanCanvas.Children.Add(new Line
                {
                    X1 = cursorPt.X,
                    Y1 = cursorPt.Y,
                    X2 = startP.X,
                    Y2 = startP.Y,
                    Stroke = new SolidColorBrush(Color.FromArgb(60, 139, 79, 19)),
                    StrokeThickness = 1.0,
                    StrokeDashArray = dashArr,
                    IsHitTestVisible = false,
                });
            }

            // Vertex markers
            foreach (var pt in pts3)
            {
                var sp = WorldToScreen(pt.X, pt.Y);
                // The 7-pixel marker is offset by half its size (3.5) so its centre sits on the
                // vertex.
                var marker = new Ellipse { Width = 7, Height = 7, Fill = stroke, IsHitTestVisible = false };
                Canvas.SetLeft(marker, sp.X - 3.5);
                Canvas.SetTop(marker, sp.Y - 3.5);
                PlanCanvas.Children.Add(marker);
            }
        }
    }

    /// <summary>
    /// Builds a rectangle of the given thickness around the segment from (sx,sy) to (ex,ey) in
    /// world units and adds it to the canvas dashed.
    /// </summary>
    private void DrawLinearElementDashed(
        double sx, double sy, double ex, double ey,
        double thicknessMm, double scale,
        SolidColorBrush fill, SolidColorBrush stroke,
        double sw, DoubleCollection dashArr)
    {
        // Half the thickness in metres, e.g. 300 mm gives 0.15.
        var halfW = thicknessMm / 2000.0;
        var dx = ex - sx;
        var dy = ey - sy;
        var len = Math.Sqrt(dx * dx + dy * dy);
        // A near-zero length would divide by zero in the perpendicular below, so nothing is drawn
        // while start and cursor coincide.
        if (len < 1e-6)
        {
            return;
        }

        // This is the unit normal (-dy, dx)/len scaled by halfW; for (0,0)→(4,0) at 300 mm it is
        // (0, 0.15), giving corners at y = ±0.15.
        var perpX = -dy / len * halfW;
        var perpY = dx / len * halfW;

        var p1 = WorldToScreen(sx + perpX, sy + perpY);
        var p2 = WorldToScreen(ex + perpX, ey + perpY);
        var p3 = WorldToScreen(ex - perpX, ey - perpY);
        var p4 = WorldToScreen(sx - perpX, sy - perpY);

        var poly = new Polygon
        {
            Points = new PointCollection(new[] { p1, p2, p3, p4 }),
            Fill = fill,
            Stroke = stroke,
            StrokeThickness = sw,
            StrokeDashArray = dashArr,
            IsHitTestVisible = false,
        };
        PlanCanvas.Children.Add(poly);
    }

    // ── Drag selection rubber band ──────────────────────────────────────────

    private void DrawDragSelectionRect()
    {
        // The start and end are already screen points, so the box is laid out directly in canvas
        // pixels with no WorldToScreen.
        var minX = Math.Min(_dragSelectScreenStart.X, _dragSelectScreenEnd.X);
        var minY = Math.Min(_dragSelectScreenStart.Y, _dragSelectScreenEnd.Y);
        var maxX = Math.Max(_dragSelectScreenStart.X, _dragSelectScreenEnd.X);
        var maxY = Math.Max(_dragSelectScreenStart.Y, _dragSelectScreenEnd.Y);

        // Drag direction picks the style: end at or right of start takes the window branch, a
        // leftward drag takes the other.
        var isWindow = _dragSelectScreenEnd.X >= _dragSelectScreenStart.X;

        SolidColorBrush fill, stroke;
        DoubleCollection dashArr;

        if (isWindow)
        {
            fill = new SolidColorBrush(Color.FromArgb(30, 43, 156, 255));
            stroke = new SolidColorBrush(Color.FromArgb(200, 43, 156, 255));
            // A zero gap makes the window outline draw as a continuous line while the property
            // stays a dash collection.
            dashArr = new DoubleCollection { 6, 0 };
        }
        else
        {
            // A leftward drag gets orange fill and a 6/3 dashed outline to tell it apart from the
            // window style.
            fill = new SolidColorBrush(Color.FromArgb(30, 255, 140, 0));
            stroke = new SolidColorBrush(Color.FromArgb(200, 255, 140, 0));
            dashArr = new DoubleCollection { 6, 3 };
        }

        // Width and height are non-negative because they come from the normalised min/max values.
        var rect = new Rectangle
        {
            Width = maxX - minX,
            Height = maxY - minY,
            Fill = fill,
            Stroke = stroke,
            StrokeThickness = 1.2,
            StrokeDashArray = dashArr,
            IsHitTestVisible = false,
        };
        Canvas.SetLeft(rect, minX);
        Canvas.SetTop(rect, minY);
        PlanCanvas.Children.Add(rect);
    }
}
