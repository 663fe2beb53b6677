/*
 * Turns imported PDF vector lines into snap targets and draws the distance and angle measurements
 * on the plan canvas. TransformPdfWorldLines maps the PDF-local lines into world coordinates and,
 * for up to 1000 lines, caches their deduplicated intersections; TryGetPdfSnapPoint then searches
 * those world lines for the first endpoint, intersection, midpoint or projection within a
 * ten-pixel tolerance. The drawing methods add lines, dots and labels to PlanCanvas for finished
 * measurements, plus a dashed preview to the current snap point while one is in progress. The
 * remaining handlers react to the snap checkbox, the reference-line checkbox and the PDF quality
 * combo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Microsoft.Win32;
using DorleVanUserControl = System.Windows.Controls.UserControl;

namespace DorleVan.Builder.Views
{
    public partial class StructurePlansView : DorleVanUserControl
    {
        private void TransformPdfWorldLines()
        {
            // Both lists are rebuilt from scratch, so calling this again after the PDF placement
            // changes leaves no stale world lines or intersections.
            _pdfWorldLines.Clear();
            _pdfIntersections.Clear();

            if (_pdfLocalLines.Count == 0) return;

            foreach (var ll in _pdfLocalLines)
            {
                var wa = PdfPtToWorld(ll.Ax, ll.Ay);
                var wb = PdfPtToWorld(ll.Bx, ll.By);
                // Segments that collapse to one point in world space are dropped, because they
                // have no direction to intersect or project onto.
                if ((wa - wb).LengthSquared < 1e-12) continue;
                _pdfWorldLines.Add(new SnapLine(wa.X, wa.Y, wb.X, wb.Y));
            }

            // Only precompute global intersections if there aren't too many lines
            if (_pdfWorldLines.Count <= 1000)
            {
                // This pairwise pass grows with the square of the line count, so it only runs
                // under the same 1000-line limit that TryGetPdfSnapPoint uses to choose this
                // cache. Above the limit the list stays empty and intersections are found on
                // demand instead.
                for (int i = 0; i < _pdfWorldLines.Count; i++)
                {
                    for (int j = i + 1; j < _pdfWorldLines.Count; j++)
                    {
                        if (TryLineIntersect(_pdfWorldLines[i], _pdfWorldLines[j], out var it))
                            _pdfIntersections.Add(it);
                    }
                }

                // Where several lines cross at one spot, each pair adds its own point. Points
                // within 0.001 of an already kept point on both axes are treated as duplicates,
                // and the first one found is the one kept.
                var deduper = new List<Point>(_pdfIntersections.Count);
                foreach (var p in _pdfIntersections)
                {
                    if (!deduper.Any(q => Math.Abs(q.X - p.X) < 0.001 && Math.Abs(q.Y - p.Y) < 0.001))
                        deduper.Add(p);
                }
                _pdfIntersections = deduper;
            }
        }

        /// <summary>
        /// Used only when there are more than 1000 world lines and no global cache exists. It
        /// intersects just the lines near the mouse, and its results are not deduplicated.
        /// </summary>
        private List<Point> ComputeDynamicPdfIntersections(List<SnapLine> nearLines)
        {
            var ptsList = new List<Point>();
            for (int i = 0; i < nearLines.Count; i++)
            {
                for (int j = i + 1; j < nearLines.Count; j++)
                {
                    if (TryLineIntersect(nearLines[i], nearLines[j], out Point p))
                        ptsList.Add(p);
                }
            }
            return ptsList;
        }

        /// <summary>
        /// Compares squared distances to avoid a square root. On a hit it returns the candidate
        /// point, not the mouse position, so the cursor jumps onto the feature.
        /// </summary>
        private SnapResult CheckWorldPoint(Point mouseWorld, double tolWorld, double wx, double wy, string snapType)
        {
            double dx = wx - mouseWorld.X;
            double dy = wy - mouseWorld.Y;
            if (dx * dx + dy * dy <= tolWorld * tolWorld)
            {
                return new SnapResult(true, new Point(wx, wy), snapType, "");
            }
            return new SnapResult(false, default, "", "");
        }

        private SnapResult TryGetPdfSnapPoint(Point screenPt)
        {
            if (_pdfWorldLines.Count == 0)
                return new SnapResult(false, default, "", "");

            var mouseWorld = ScreenToWorld(screenPt);
            // The tolerance is 10 screen pixels converted to world units through the view's X
            // scale. For example, with M11 = 50 the tolerance is 0.2 world units and the search
            // radius below is 0.6.
            double tolWorld = 10.0 / Math.Abs(_viewMatrix.M11);

            // Pre-filter: lines whose bounding box is near enough to the mouse
            double SearchRadius = tolWorld * 3;
            // The filter keeps a line when the mouse lies inside its bounding box grown by the
            // search radius. This is cheaper than an exact distance test and can only keep too
            // many lines, never drop a line within tolerance.
            var nearLines = _pdfWorldLines
                .Where(sl =>
                    Math.Min(sl.StartX2, sl.EndX2) - SearchRadius <= mouseWorld.X &&
                    mouseWorld.X <= Math.Max(sl.StartX2, sl.EndX2) + SearchRadius &&
                    Math.Min(sl.StartY2, sl.EndY2) - SearchRadius <= mouseWorld.Y &&
                    mouseWorld.Y <= Math.Max(sl.StartY2, sl.EndY2) + SearchRadius)
                .ToList();

            // 1. Line endpoints (highest priority)
            foreach (var sl in nearLines)
            {
                // The first candidate within tolerance wins, in list order, even if a later
                // candidate is closer to the mouse.
                var snap = CheckWorldPoint(mouseWorld, tolWorld, sl.StartX2, sl.StartY2, "PDF END");
                if (snap.HasSnap) return snap;
                snap = CheckWorldPoint(mouseWorld, tolWorld, sl.EndX2, sl.EndY2, "PDF END");
                if (snap.HasSnap) return snap;
            }

            // 2. Line intersections
            var intersections = _pdfWorldLines.Count <= 1000 ? _pdfIntersections : ComputeDynamicPdfIntersections(nearLines);
            foreach (var pt in intersections)
            {
                var snap = CheckWorldPoint(mouseWorld, tolWorld, pt.X, pt.Y, "PDF INT");
                if (snap.HasSnap) return snap;
            }

            // 3. Segment mid-points
            foreach (var sl in nearLines)
            {
                var mid = new Point((sl.StartX2 + sl.EndX2) / 2.0, (sl.StartY2 + sl.EndY2) / 2.0);
                var snap = CheckWorldPoint(mouseWorld, tolWorld, mid.X, mid.Y, "PDF MID");
                if (snap.HasSnap) return snap;
            }

            // 4. Perpendicular/projection snap
            foreach (var sl in nearLines)
            {
                // A null projection skips the line. Only points inside the tolerance become a
                // snap.
                var proj = ProjectPointOntoSegment(mouseWorld, new Point(sl.StartX2, sl.StartY2), new Point(sl.EndX2, sl.EndY2));
                if (proj.HasValue)
                {
                    var snap = CheckWorldPoint(mouseWorld, tolWorld, proj.Value.X, proj.Value.Y, "PDF NEAR");
                    if (snap.HasSnap) return snap;
                }
            }

            return new SnapResult(false, default, "", "");
        }

        private void DrawPdfReferenceLines()
        {
        }

        private void DrawMeasureLines()
        {
            // When there are no saved measurements and no measurement is in progress, nothing is
            // drawn.
            if (_measureLines.Count == 0 && _measureStep == 0) return;

            var measureColor = Color.FromRgb(255, 128, 0);
            var dotColor = Color.FromRgb(255, 160, 0);
            var textColor = Color.FromRgb(255, 215, 0);
            // The brushes are created fresh on each call and shared by every shape added in that
            // call.
            var measureBrush = new SolidColorBrush(measureColor);
            var dotMeasureBrush = new SolidColorBrush(dotColor);
            var textBrush = new SolidColorBrush(textColor);

            foreach (var ml in _measureLines)
            {
                DrawOneMeasure(ml.P1, ml.P2, measureBrush, dotMeasureBrush, textBrush);
            }

            // Step 1 means the first point is placed and the second is not. The dashed preview is
            // drawn only while a snap point exists, so moving away from snap targets leaves just
            // the first dot.
            if (_measureStep == 1)
            {
                var sa = WorldToScreen(_measureWorld1.X, _measureWorld1.Y);

                var dotP1 = new Ellipse { Width = 8, Height = 8, Fill = dotMeasureBrush, IsHitTestVisible = false };
                // The 8-pixel dots are moved left and up by half their size so they are centred on
                // the point.
                Canvas.SetLeft(dotP1, sa.X - 4);
                Canvas.SetTop(dotP1, sa.Y - 4);
                PlanCanvas.Children.Add(dotP1);

                if (_snapResult.HasSnap)
                {
                    var sb2 = WorldToScreen(_snapResult.WorldPoint.X, _snapResult.WorldPoint.Y);
                    PlanCanvas.Children.Add(new Line
                    {
                        X1 = sa.X,
                        Y1 = sa.Y,
                        X2 = sb2.X,
                        Y2 = sb2.Y,
                        Stroke = measureBrush,
                        StrokeThickness = 1.2,
                        StrokeDashArray = new DoubleCollection { 4, 4 },
                        IsHitTestVisible = false
                    });
                }
            }
        }

        /// <summary>
        /// Positions on screen come from the world points, but the length is measured between the
        /// world points, so the label does not change with zoom. For example, world points (0,0)
        /// and (3,4) are labelled "5.000 m".
        /// </summary>
        private void DrawOneMeasure(Point p1, Point p2, Brush lineBrush, Brush dotBrush, Brush textBrush)
        {
            var sa = WorldToScreen(p1.X, p1.Y);
            var sb = WorldToScreen(p2.X, p2.Y);

            var line = new Line { X1 = sa.X, Y1 = sa.Y, X2 = sb.X, Y2 = sb.Y, Stroke = lineBrush, StrokeThickness = 1.5, IsHitTestVisible = false };
            PlanCanvas.Children.Add(line);

            foreach (var sp in new[] { sa, sb })
            {
                var dot = new Ellipse { Width = 8, Height = 8, Fill = dotBrush, IsHitTestVisible = false };
                Canvas.SetLeft(dot, sp.X - 4);
                Canvas.SetTop(dot, sp.Y - 4);
                PlanCanvas.Children.Add(dot);
            }

            double dx = p2.X - p1.X;
            double dy = p2.Y - p1.Y;
            double dist = Math.Sqrt(dx * dx + dy * dy);
            string lenText = $"{dist:F3} m";
            var lenLabel = new TextBlock { Text = lenText, Foreground = textBrush, FontSize = 11, FontWeight = FontWeights.SemiBold, IsHitTestVisible = false };
            double mx = (sa.X + sb.X) / 2;
            double my = (sa.Y + sb.Y) / 2;
            // The label sits just right of and above the screen midpoint of the segment.
            Canvas.SetLeft(lenLabel, mx + 4);
            Canvas.SetTop(lenLabel, my - 12);
            PlanCanvas.Children.Add(lenLabel);
        }

        private void DrawMeasureAngles()
        {
            // Finished angle annotations are drawn even when no angle is being measured. The live
            // preview below is drawn only while measuring.
            if (_measureAngleAnnotations.Count == 0 && !_isMeasuringAngle) return;

            var angleColor = Color.FromRgb(0, 200, 255);
            var dotColor = Color.FromRgb(64, 224, 255);
            var textColor = Color.FromRgb(255, 255, 255);
            var angleBrush = new SolidColorBrush(angleColor);
            var dotBrush = new SolidColorBrush(dotColor);
            var textBrush = new SolidColorBrush(textColor);

            foreach (var ma in _measureAngleAnnotations)
            {
                DrawOneMeasureAngle(ma.P1, ma.Vertex, ma.P2, angleBrush, dotBrush, textBrush);
            }

            if (!_isMeasuringAngle) return;
            // This block runs for step 2 as well, so at step 2 a dashed line from the first point
            // to the snap point is drawn next to the vertex legs below.
            if (_measureAngleStep >= 1)
            {
                var sa = WorldToScreen(_measureAngleP1.X, _measureAngleP1.Y);
                var dotP1 = new Ellipse { Width = 8, Height = 8, Fill = dotBrush, IsHitTestVisible = false };
                Canvas.SetLeft(dotP1, sa.X - 4);
                Canvas.SetTop(dotP1, sa.Y - 4);
                PlanCanvas.Children.Add(dotP1);

                if (_snapResult.HasSnap)
                {
                    var sb2 = WorldToScreen(_snapResult.WorldPoint.X, _snapResult.WorldPoint.Y);
                    PlanCanvas.Children.Add(new Line
                    {
                        X1 = sa.X,
                        Y1 = sa.Y,
                        X2 = sb2.X,
                        Y2 = sb2.Y,
                        Stroke = angleBrush,
                        StrokeThickness = 1.2,
                        StrokeDashArray = new DoubleCollection { 4, 4 },
                        IsHitTestVisible = false
                    });
                }
            }
            // Step 2 means the first point and the vertex are both set. The angle label is drawn
            // only while a snap point exists, and it uses that snap point as the second arm.
            if (_measureAngleStep == 2)
            {
                var pv = WorldToScreen(_measureAngleVertex.X, _measureAngleVertex.Y);
                var pp1 = WorldToScreen(_measureAngleP1.X, _measureAngleP1.Y);

                // Base leg line (vertex to first arm)
                PlanCanvas.Children.Add(new Line
                {
                    X1 = pv.X,
                    Y1 = pv.Y,
                    X2 = pp1.X,
                    Y2 = pp1.Y,
                    Stroke = angleBrush,
                    StrokeThickness = 1.5,
                    IsHitTestVisible = false
                });

                var dotV = new Ellipse { Width = 8, Height = 8, Fill = dotBrush, IsHitTestVisible = false };
                Canvas.SetLeft(dotV, pv.X - 4);
                Canvas.SetTop(dotV, pv.Y - 4);
                PlanCanvas.Children.Add(dotV);

                if (_snapResult.HasSnap)
                {
                    var pp2 = WorldToScreen(_snapResult.WorldPoint.X, _snapResult.WorldPoint.Y);
                    PlanCanvas.Children.Add(new Line
                    {
                        X1 = pv.X,
                        Y1 = pv.Y,
                        X2 = pp2.X,
                        Y2 = pp2.Y,
                        Stroke = angleBrush,
                        StrokeThickness = 1.2,
                        StrokeDashArray = new DoubleCollection { 4, 4 },
                        IsHitTestVisible = false
                    });

                    double computedAngle = ComputeAngleDegrees(_measureAngleP1, _measureAngleVertex, _snapResult.WorldPoint);
                    string angText = $"{computedAngle:F1}°";
                    var angLabel = new TextBlock { Text = angText, Foreground = textBrush, FontSize = 11, FontWeight = FontWeights.SemiBold, IsHitTestVisible = false };
                    Canvas.SetLeft(angLabel, pv.X + 8);
                    Canvas.SetTop(angLabel, pv.Y - 14);
                    PlanCanvas.Children.Add(angLabel);
                }
            }
        }

        /// <summary>
        /// Draws both arms from the vertex, a dot on each of the three points, and the angle label
        /// next to the vertex, placed the same way as the live preview label.
        /// </summary>
        private void DrawOneMeasureAngle(Point p1, Point vertex, Point p2, Brush lineBrush, Brush dotBrush, Brush textBrush)
        {
            var sp1 = WorldToScreen(p1.X, p1.Y);
            var spV = WorldToScreen(vertex.X, vertex.Y);
            var sp2 = WorldToScreen(p2.X, p2.Y);

            // Draw arms
            PlanCanvas.Children.Add(new Line
            {
                X1 = spV.X,
                Y1 = spV.Y,
                X2 = sp1.X,
                Y2 = sp1.Y,
                Stroke = lineBrush,
                StrokeThickness = 1.5,
                IsHitTestVisible = false
            });
            PlanCanvas.Children.Add(new Line
            {
                X1 = spV.X,
                Y1 = spV.Y,
                X2 = sp2.X,
                Y2 = sp2.Y,
                Stroke = lineBrush,
                StrokeThickness = 1.5,
                IsHitTestVisible = false
            });

            // Draw vertices
            foreach (var sp in new[] { sp1, spV, sp2 })
            {
                var dot = new Ellipse { Width = 8, Height = 8, Fill = dotBrush, IsHitTestVisible = false };
                Canvas.SetLeft(dot, sp.X - 4);
                Canvas.SetTop(dot, sp.Y - 4);
                PlanCanvas.Children.Add(dot);
            }

            // Computed angle
            double angle = ComputeAngleDegrees(p1, vertex, p2);
            string angText = $"{angle:F1}°";
            var angLabel = new TextBlock { Text = angText, Foreground = textBrush, FontSize = 11, FontWeight = FontWeights.SemiBold, IsHitTestVisible = false };
            Canvas.SetLeft(angLabel, spV.X + 8);
            Canvas.SetTop(angLabel, spV.Y - 14);
            PlanCanvas.Children.Add(angLabel);
        }


        /// <summary>
        /// Gets the direction of each arm with Atan2 and takes their absolute difference modulo a
        /// full turn. A result above 180° is folded back, so the output is always the interior
        /// angle from 0 to 180. For example, arm directions of 170° and -170° differ by 340°, which
        /// folds to 20°. An arm point equal to the vertex gives Atan2(0,0) = 0, which counts as
        /// direction 0.
        /// </summary>
        private static double ComputeAngleDegrees(Point p1, Point vertex, Point p2)
        {
            double angle1 = Math.Atan2(p1.Y - vertex.Y, p1.X - vertex.X);
            double angle = Math.Abs(Math.Atan2(p2.Y - vertex.Y, p2.X - vertex.X) - angle1) % (2 * Math.PI);
            if (angle > Math.PI)
                angle = 2 * Math.PI - angle;

            return angle * 180.0 / Math.PI;
        }

        private void SnapToPdf_Changed(object sender, RoutedEventArgs e)
        {
            bool turning = SnapToPdfCheck?.IsChecked == true;
            // Snapping cannot be turned on without world lines. The message says whether no PDF
            // has been imported at all or the imported PDF has no vector lines.
            if (turning && _pdfWorldLines.Count == 0)
            {
                var msg = _pdfBitmap == null
                    ? "Please import a PDF background first."
                    : "No vector lines were detected in this PDF. Snap to PDF lines is unavailable.";

                DorleVanDialog.Show(msg, "Snap to PDF", MessageBoxButton.OK, MessageBoxImage.Warning);

                // The early return skips the assignment below, so _pdfSnapEnabled keeps the value
                // it had before.
                if (SnapToPdfCheck != null) SnapToPdfCheck.IsChecked = false;
                return;
            }
            _pdfSnapEnabled = turning;
            SyncPdfState();
        }

        private void ShowPdfLines_Changed(object sender, RoutedEventArgs e)
        {
            // The flag is forced off whatever state the checkbox is in, and the plan is then
            // redrawn with that setting.
            _pdfShowRefLines = false; // Feature entirely disabled
            DrawPlan();
        }

        private void PdfQualityCombo_Changed(object sender, SelectionChangedEventArgs e)
        {
            // Index 0 and any index not listed, including -1 when nothing is selected, map to
            // Auto.
            var mode = PdfQualityCombo.SelectedIndex switch
            {
                1 => PdfQualityMode.Normal,
                2 => PdfQualityMode.High,
                3 => PdfQualityMode.Ultra,
                _ => PdfQualityMode.Auto
            };
            // The mode is stored before the PDF check, so a choice made with no PDF loaded is
            // still in place for a later render.
            _pdfQualityMode = mode;
            if (_pdfRawBytes == null) return;

            int newDpi = ComputeRequiredDpi();
            // The page is re-rendered only when the new mode needs a different DPI from the one
            // already shown.
            if (newDpi == _pdfCurrentRenderDpi) return;

            // The DPI actually applied can differ from the one requested, and that applied value
            // is what gets stored for the next comparison. If rendering returns null, the old
            // bitmap and DPI are kept and nothing is redrawn.
            var bmp = RenderPdfPageToBitmapSafe(newDpi, out int appliedDpi);
            if (bmp != null)
            {
                _pdfBitmap = bmp;
                _pdfCurrentRenderDpi = appliedDpi;
                DrawPlan();
                SyncPdfState();
            }
        }
    }
}
