/*
 * Renders the structural plan for the active level onto PlanCanvas as WPF shapes: beams, walls,
 * foundations and retaining walls, plus a live preview of a beam or wall being placed. Beams and
 * foundations are fetched from the view model by the active level's name. Walls and retaining
 * walls are scanned across every level list and kept when the active elevation lies within their
 * base-to-top span. World endpoints go through WorldToScreen, and DrawLinearElement turns a
 * segment plus a millimetre width into a screen-space band using the view matrix scale. Selection
 * is read from the per-kind selected ids and the shared _multiSelectionIds, and every shape is
 * added with hit testing off so pointer input reaches the canvas beneath.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using DorleVan.Builder.Geometry.Helpers;
using DorleVan.Builder.Models;
using DorleVan.Builder.Services;
using DorleVan.Builder.ViewModels;

namespace DorleVan.Builder.Views
{
    // ── Beam plan drawing ────────────────────────────────────────────────────
    public partial class StructurePlansView : UserControl
    {
        /// <summary>
        /// Draws only the beams stored under the active level's name. A null ActiveLevel becomes an
        /// empty-string key, and a missing key draws nothing. The brushes are built once per call
        /// and shared by all unselected beams.
        /// </summary>
        private void DrawBeamsForLevel(StructurePlansViewModel vm)
        {
            string activeLevelName = vm.ActiveLevel?.Name ?? string.Empty;
            if (!vm.BeamsByLevel.TryGetValue(activeLevelName, out var beams))
            {
                return;
            }

            // PaletteRgb supplies the base colour, with this orange as the fallback. The three
            // brushes below reuse its RGB and differ only in alpha (220, 50 and 180).
            Color beamBase = PaletteRgb("Structural.Beam", System.Windows.Media.Color.FromRgb(255, 140, 0));
            var fillV = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(220, beamBase.R, beamBase.G, beamBase.B));
            var strokeV = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(50, beamBase.R, beamBase.G, beamBase.B));
            var centerV = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(180, beamBase.R, beamBase.G, beamBase.B));
            // M11 of the view matrix is used as screen pixels per world unit, and Abs keeps band
            // widths positive if that axis is mirrored.
            double scale = Math.Abs(_viewMatrix.M11);

            foreach (var b in beams)
            {
                // A beam counts as selected when it is the single selected beam or appears in the
                // multi-selection set, so both selection paths get the same highlight.
                bool isSel = b.Identity.InternalId == _selectedBeamId || _multiSelectionIds.Contains(b.Identity.InternalId);
                // Selected: white fill
                var fill = isSel
                    ? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White)
                    : fillV;
                var sw = isSel ? 2.5 : 1.5;

                // The low-alpha strokeV goes into DrawLinearElement's fill slot and the
                // selection-dependent brush into its stroke slot. Selection therefore shows as a
                // white, thicker outline around a faint band.
                DrawLinearElement(b.Geometry.StartX, b.Geometry.StartY, b.Geometry.EndX, b.Geometry.EndY,
                    b.Geometry.WidthMm, scale, strokeV, fill, sw, centerV);

                // Draw selection handles at endpoints
                if (isSel)
                {
                    // Two gold 10×10 squares mark the endpoints. They are added after the band, so
                    // they sit above it in canvas order.
                    foreach (var pt in new[]
                    {
                        WorldToScreen(b.Geometry.StartX, b.Geometry.StartY),
                        WorldToScreen(b.Geometry.EndX, b.Geometry.EndY)
                    })
                    {
                        var handle = new Rectangle
                        {
                            Width = 10, Height = 10,
                            Fill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 215, 0)),
                            Stroke = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White),
                            StrokeThickness = 1,
                            IsHitTestVisible = false
                        };
                        // Offsetting by half the size centres each square on its endpoint. For
                        // example, an endpoint at (200, 80) gives a square spanning 195–205 by
                        // 75–85.
                        System.Windows.Controls.Canvas.SetLeft(handle, pt.X - 5);
                        System.Windows.Controls.Canvas.SetTop(handle, pt.Y - 5);
                        PlanCanvas.Children.Add(handle);
                    }
                }
            }
        }

        // ── Wall plan drawing ────────────────────────────────────────────────

        private void DrawWallsForLevel(StructurePlansViewModel vm)
        {
            // With no active level the elevation is double.MinValue, which lies below any finite
            // base elevation, so every wall is skipped.
            double level = vm.ActiveLevel?.Elevation ?? double.MinValue;
            Color wallBase = PaletteRgb("Structural.Wall", System.Windows.Media.Color.FromRgb(144, 160, 192));
            var fillV = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(220, wallBase.R, wallBase.G, wallBase.B));
            var strokeV = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(80, wallBase.R, wallBase.G, wallBase.B));
            var centerV = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(160, wallBase.R, wallBase.G, wallBase.B));
            double scale = Math.Abs(_viewMatrix.M11);

            // Every level's list is scanned instead of only the active one. This lets a wall
            // stored under one level also appear on the other levels its span covers.
            foreach (var (_, wallList) in vm.WallsByLevel)
            {
                foreach (var wall in wallList)
                {
                    // Levels are matched by name with FirstOrDefault, so with duplicate names the
                    // first match wins. A wall that names an unknown level is skipped.
                    var baseLevel = vm.Levels.FirstOrDefault(l => l.Name == wall.BaseLevelName);
                    var topLevel = vm.Levels.FirstOrDefault(l => l.Name == wall.TopLevelName);
                    // The range check is inclusive at both ends. A wall from elevation 0.0 to 3.0
                    // is drawn on levels at 0.0 and 3.0 alike, but not on one at 3.5.
                    if (baseLevel == null || topLevel == null || level < baseLevel.Elevation || level > topLevel.Elevation)
                    {
                        continue;
                    }

                    // Walls compare wall.Id directly, whereas beams use Identity.InternalId. Both
                    // are also tested against the shared multi-selection set.
                    bool isSel = wall.Id == _selectedWallId || _multiSelectionIds.Contains(wall.Id);
                    // Selected: white fill
                    var fill = isSel
                        ? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White)
                        : fillV;
                    var sw = isSel ? 2.5 : 1.5;
                    // As with beams, the faint strokeV fills the band and the selection-dependent
                    // brush outlines it, while ThicknessMm sets the band width.
                    DrawLinearElement(wall.StartX, wall.StartY, wall.EndX, wall.EndY,
                        wall.ThicknessMm, scale, strokeV, fill, sw, centerV);

                    // Endpoint handles – only on the selected wall
                    if (isSel)
                    {
                        foreach (var pt in new[]
                        {
                            WorldToScreen(wall.StartX, wall.StartY),
                            WorldToScreen(wall.EndX, wall.EndY)
                        })
                        {
                            // Wall handles use a fixed blue-grey equal to the fallback wall
                            // colour, not the palette result, so their colour ignores palette
                            // changes.
                            var handle = new Rectangle
                            {
                                Width = 10, Height = 10,
                                Fill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(144, 160, 192)),
                                Stroke = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White),
                                StrokeThickness = 1,
                                IsHitTestVisible = false
                            };
                            System.Windows.Controls.Canvas.SetLeft(handle, pt.X - 5);
                            System.Windows.Controls.Canvas.SetTop(handle, pt.Y - 5);
                            PlanCanvas.Children.Add(handle);
                        }
                    }
                }
            }
        }

        // Draws a linear element as a filled rectangle with a dashed center line.
        private void DrawLinearElement(double wx1, double wy1, double wx2, double wy2, double widthMm, double scale, Brush fill, Brush stroke, double sw, Brush centerBrush)
        {
            // Both endpoints are converted first, so the width offset is computed in screen pixels
            // along the on-screen direction.
            var p1 = WorldToScreen(wx1, wy1);
            var p2 = WorldToScreen(wx2, wy2);
            double dx = p2.X - p1.X; double dy = p2.Y - p1.Y;
            double len = Math.Sqrt(dx * dx + dy * dy);
            // Segments shorter than one screen pixel are dropped. This also keeps the division
            // below from using a zero length when both endpoints coincide.
            if (len < 1)
            {
                return;
            }

            // (nx, ny) is the unit normal, found by rotating the direction 90°. For example, a
            // horizontal segment with dx = 100 and dy = 0 gives (0, 1), so the band is offset
            // vertically.
            double nx = -dy / len; double ny = dx / len;
            // Millimetres divided by 2000 give half the width in world metres, and multiplying by
            // scale converts that to pixels. A 200 mm wall at scale 50 gives 0.1 × 50 = 5, so the
            // band is 10 pixels wide.
            double half = (widthMm / 2000.0) * scale;
            // The corners go p1+n, p2+n, p2−n, p1−n, so the polygon traces the band's perimeter
            // without crossing itself. The dashed center line added afterwards runs 5 pixels on
            // and 3 off, because WPF dash lengths scale with its stroke thickness of 1.
            PlanCanvas.Children.Add(new System.Windows.Shapes.Polygon
            {
                Points = new PointCollection(new[]
                {
                    new System.Windows.Point(p1.X + nx * half, p1.Y + ny * half),
                    new System.Windows.Point(p2.X + nx * half, p2.Y + ny * half),
                    new System.Windows.Point(p2.X - nx * half, p2.Y - ny * half),
                    new System.Windows.Point(p1.X - nx * half, p1.Y - ny * half)
                }),
                Fill = fill,
                Stroke = stroke,
                StrokeThickness = sw,
                IsHitTestVisible = false
            });

            // Center line
            PlanCanvas.Children.Add(new System.Windows.Shapes.Line
            {
                X1 = p1.X, Y1 = p1.Y, X2 = p2.X, Y2 = p2.Y,
                Stroke = centerBrush,
                StrokeThickness = 1,
                StrokeDashArray = new DoubleCollection(new[] { 5.0, 3.0 }),
                IsHitTestVisible = false
            });
        }

        // Live preview line while the user is placing the second point
        private void DrawBeamLinePreview()
        {
            // The preview draws only while this flag is set. The ! dereferences of _beamLineStart
            // below rely on that flag.
            if (!_isDrawingBeamLine)
            {
                return;
            }

            // The preview uses a fixed orange rather than the palette's beam colour, with lower
            // alphas than placed beams.
            double scale = Math.Abs(_viewMatrix.M11);
            var previewStroke = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(120, 255, 140, 0));
            var previewFill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(35, 255, 140, 0));
            var previewCenter = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(160, 255, 140, 0));

            // The cursor point from EffectiveWorldPoint is passed through OrthoPoint relative to
            // the start point. ApplyDrawReference then shifts the segment by the half width from
            // SegmentGeometry.HalfWidthFromMm, according to _beamDrawReference.
            var rawEnd = EffectiveWorldPoint();
            var viewEnd = OrthoPoint(rawEnd, new System.Windows.Point(_beamLineStart!.X, _beamLineStart.Y));
            var (px1, py1, px2, py2) = ApplyDrawReference(_beamLineStart!.X, _beamLineStart.Y, viewEnd.X, viewEnd.Y, SegmentGeometry.HalfWidthFromMm(_beamWidthMm), _beamDrawReference);
            // The brushes go in by position: previewFill fills the band, previewCenter outlines it
            // and previewStroke draws the dashed center line.
            DrawLinearElement(px1, py1, px2, py2, _beamWidthMm, scale, previewFill, previewCenter, 1.5, previewStroke);
        }

        /// <summary>
        /// There is no early return. Core-wall drawing is checked first, so when both flags are set
        /// the core-wall preview wins, and when neither is set nothing is drawn.
        /// </summary>
        private void DrawWallLinePreview()
        {
            double prevScale = Math.Abs(_viewMatrix.M11);
            var prevStroke = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(120, 144, 160, 192));
            var prevFill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(50, 144, 160, 192));
            var prevCenter = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(160, 144, 160, 192));

            if (_isCoreWallDrawing)
            {
                var rawEnd = EffectiveWorldPoint();
                // The core-wall preview starts from _coreWallLastPoint instead of _wallLineStart.
                // Otherwise both branches run the same ortho, draw-reference and band steps with
                // the wall thickness.
                var viewEnd = OrthoPoint(rawEnd, new System.Windows.Point(_coreWallLastPoint!.X, _coreWallLastPoint.Y));
                // WallMath.HalfMmToMeters gives the half thickness in metres for the reference
                // offset. DrawLinearElement instead receives the full thickness in millimetres and
                // halves it itself.
                var (cpx1, cpy1, cpx2, cpy2) = ApplyDrawReference(_coreWallLastPoint!.X, _coreWallLastPoint.Y, viewEnd.X, viewEnd.Y, WallMath.HalfMmToMeters(_wallThicknessMm), _wallDrawReference);
                DrawLinearElement(cpx1, cpy1, cpx2, cpy2, _wallThicknessMm, prevScale, prevFill, prevCenter, 1.5, prevStroke);
            }
            else if (_isDrawingWallLine)
            {
                var rawEnd = EffectiveWorldPoint();
                var viewEnd = OrthoPoint(rawEnd, new System.Windows.Point(_wallLineStart!.X, _wallLineStart.Y));
                var (wpx1, wpy1, wpx2, wpy2) = ApplyDrawReference(_wallLineStart!.X, _wallLineStart.Y, viewEnd.X, viewEnd.Y, WallMath.HalfMmToMeters(_wallThicknessMm), _wallDrawReference);
                DrawLinearElement(wpx1, wpy1, wpx2, wpy2, _wallThicknessMm, prevScale, prevFill, prevCenter, 1.5, prevStroke);
            }
        }

        // ── Foundation plan drawing ──────────────────────────────────────────

        private void DrawFoundationsForLevel(StructurePlansViewModel vm)
        {
            // Like beams, foundations are keyed by the active level's name. A null level or
            // missing key returns before any brush is made.
            string activeLevelName = vm.ActiveLevel?.Name ?? string.Empty;
            if (!vm.FoundationsByLevel.TryGetValue(activeLevelName, out var foundations))
            {
                return;
            }

            Color foundBase = PaletteRgb("Structural.Foundation", System.Windows.Media.Color.FromRgb(139, 79, 19));
            var fillV = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(220, foundBase.R, foundBase.G, foundBase.B));
            // The polygon fill and select-stroke brushes use a fixed brown. Only fillV and
            // polyCenterV follow PaletteRgb.
            var polyFillV = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(60, 160, 96, 32));
            var polyCenterV = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(60, foundBase.R, foundBase.G, foundBase.B));
            var selectStrokeV = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(140, 160, 96, 32));
            double scale = Math.Abs(_viewMatrix.M11);

            foreach (var fnd in foundations)
            {
                bool isSel = fnd.Id == _selectedFoundationId || _multiSelectionIds.Contains(fnd.Id);
                var fill = isSel
                    ? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White)
                    : fillV;
                double sw = isSel ? 2.5 : 1.5;
                // Selection raises the interior alpha from 60 to 80. Together with the white
                // outline and the 2.5 width, this makes the selected footing stand out.
                var polyFill = isSel
                    ? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(80, 160, 96, 32))
                    : polyFillV;

                // The switch picks the shape. Strip footings become bands, rafts become polygons
                // or boxes, and every other type becomes a crossed box.
                switch (fnd.FoundationType)
                {
                    case FoundationType.StripFooting:
                        // ThicknessMm is passed as the band width, and selectStrokeV becomes the
                        // dashed center line.
                        DrawLinearElement(fnd.X1, fnd.Y1, fnd.X2, fnd.Y2, fnd.ThicknessMm, scale, polyFill, fill, sw, selectStrokeV);
                        var fCtr = WorldToScreen((fnd.X1 + fnd.X2) / 2, (fnd.Y1 + fnd.Y2) / 2);
                        // The span is the world length times 1000, in millimetres. For example,
                        // from (0,0) to (3,4) the length is 5 m, so a 600 mm footing reads "SF
                        // 600×5000".
                        double fSpan = Math.Sqrt(Math.Pow(fnd.X2 - fnd.X1, 2) + Math.Pow(fnd.Y2 - fnd.Y1, 2)) * 1000;
                        DrawFoundationLabel(fCtr, $"SF {fnd.ThicknessMm:F0}×{fSpan:F0}");
                        break;

                    case FoundationType.Raft:
                        // Use polygon points if available, else derive from X1/Y1/X2/Y2
                        PointCollection raftScreenPts;
                        double raftCX, raftCY;
                        // Fewer than three stored points cannot enclose an area. In that case the
                        // raft falls back to the axis-aligned box spanned by (X1,Y1) and (X2,Y2).
                        if (fnd.PolygonPoints.Count >= 3)
                        {
                            raftScreenPts = new PointCollection(fnd.PolygonPoints.Select(p => WorldToScreen(p.X, p.Y)));
                            // The label position is the plain mean of the vertices, not the area
                            // centroid, so clustered vertices pull it toward them. For example,
                            // square vertices (0,0), (4,0), (4,4), (0,4) give (2,2).
                            raftCX = fnd.PolygonPoints.Average(p => p.X);
                            raftCY = fnd.PolygonPoints.Average(p => p.Y);
                        }
                        else
                        {
                            // Min and Max order the two stored corners, so the box is the same
                            // whichever corner was stored first.
                            double minX = Math.Min(fnd.X1, fnd.X2), maxX = Math.Max(fnd.X1, fnd.X2);
                            double minY = Math.Min(fnd.Y1, fnd.Y2), maxY = Math.Max(fnd.Y1, fnd.Y2);
                            raftScreenPts = new PointCollection(new[]
                            {
                                WorldToScreen(minX, minY), WorldToScreen(maxX, minY),
                                WorldToScreen(maxX, maxY), WorldToScreen(minX, maxY)
                            });
                            raftCX = (fnd.X1 + fnd.X2) / 2; raftCY = (fnd.Y1 + fnd.Y2) / 2;
                        }
                        PlanCanvas.Children.Add(new System.Windows.Shapes.Polygon
                        {
                            Points = raftScreenPts,
                            Fill = polyFill,
                            Stroke = fill,
                            StrokeThickness = sw,
                            IsHitTestVisible = false
                        });
                        // Diagonal hatch lines
                        if (raftScreenPts.Count >= 2)
                        {
                            // The first diagonal joins vertex 0 to vertex 2, or to vertex 1 when
                            // only two exist. For a box this is one full diagonal.
                            PlanCanvas.Children.Add(new System.Windows.Shapes.Line
                            {
                                X1 = raftScreenPts[0].X, Y1 = raftScreenPts[0].Y,
                                X2 = raftScreenPts[raftScreenPts.Count > 2 ? 2 : 1].X,
                                Y2 = raftScreenPts[raftScreenPts.Count > 2 ? 2 : 1].Y,
                                Stroke = polyCenterV,
                                StrokeThickness = 1,
                                IsHitTestVisible = false
                            });
                            // The second line joins vertices 1 and 3, so a four-point shape gets
                            // an X. On polygons with more vertices these two lines are chords, not
                            // diagonals of the whole outline.
                            if (raftScreenPts.Count >= 4)
                            {
                                PlanCanvas.Children.Add(new System.Windows.Shapes.Line
                                {
                                    X1 = raftScreenPts[1].X, Y1 = raftScreenPts[1].Y,
                                    X2 = raftScreenPts[3].X, Y2 = raftScreenPts[3].Y,
                                    Stroke = polyCenterV,
                                    StrokeThickness = 1,
                                    IsHitTestVisible = false
                                });
                            }
                        }
                        // The raft label carries only the thickness; for example, a 300 mm raft
                        // reads "RF T=300".
                        DrawFoundationLabel(WorldToScreen(raftCX, raftCY), $"RF T={fnd.ThicknessMm:F0}");

                        // Vertex handles for selected polygon raft
                        if (isSel && fnd.PolygonPoints.Count >= 3)
                        {
                            // Handles are 8×8 and offset by 4, so each is centred on its vertex.
                            // The fallback box gets none because it has no stored vertices.
                            foreach (var pp in fnd.PolygonPoints)
                            {
                                var sp = WorldToScreen(pp.X, pp.Y);
                                var h = new Rectangle
                                {
                                    Width = 8, Height = 8,
                                    Fill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(255, 215, 0)),
                                    Stroke = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White),
                                    StrokeThickness = 1,
                                    IsHitTestVisible = false
                                };
                                System.Windows.Controls.Canvas.SetLeft(h, sp.X - 4);
                                System.Windows.Controls.Canvas.SetTop(h, sp.Y - 4);
                                PlanCanvas.Children.Add(h);
                            }
                        }
                        break;

                    default: // PadFooting, PileCap
                    {
                        // For PadFooting, PileCap and any other type, the ordered corners p1 to p4
                        // run around the box. That makes p1–p3 and p2–p4 its two diagonals.
                        double minX = Math.Min(fnd.X1, fnd.X2), maxX = Math.Max(fnd.X1, fnd.X2);
                        double minY = Math.Min(fnd.Y1, fnd.Y2), maxY = Math.Max(fnd.Y1, fnd.Y2);
                        var p1 = WorldToScreen(minX, minY);
                        var p2 = WorldToScreen(maxX, minY);
                        var p3 = WorldToScreen(maxX, maxY);
                        var p4 = WorldToScreen(minX, maxY);
                        PlanCanvas.Children.Add(new System.Windows.Shapes.Polygon
                        {
                            Points = new PointCollection(new[] { p1, p2, p3, p4 }),
                            Fill = polyFill,
                            Stroke = fill,
                            StrokeThickness = sw,
                            IsHitTestVisible = false
                        });
                        // X cross lines
                        PlanCanvas.Children.Add(new System.Windows.Shapes.Line { X1 = p1.X, Y1 = p1.Y, X2 = p3.X, Y2 = p3.Y, Stroke = polyCenterV, StrokeThickness = 1, IsHitTestVisible = false });
                        PlanCanvas.Children.Add(new System.Windows.Shapes.Line { X1 = p2.X, Y1 = p2.Y, X2 = p4.X, Y2 = p4.Y, Stroke = polyCenterV, StrokeThickness = 1, IsHitTestVisible = false });
                        // Every type other than PileCap gets the "F" prefix.
                        string shortLabel = fnd.FoundationType == FoundationType.PileCap ? "PC" : "F";
                        // The plan size in millimetres comes from the corner extents. For example,
                        // X from 0 to 1.2 and Y from 0 to 1.5 give "F 1200×1500".
                        double wMm = Math.Abs(fnd.X2 - fnd.X1) * 1000;
                        double dMm = Math.Abs(fnd.Y2 - fnd.Y1) * 1000;
                        DrawFoundationLabel(WorldToScreen((fnd.X1 + fnd.X2) / 2, (fnd.Y1 + fnd.Y2) / 2),
                            $"{shortLabel} {wMm:F0}×{dMm:F0}");
                        break;
                    }
                }
            }
        }

        // Centred text label for a foundation
        private void DrawFoundationLabel(System.Windows.Point screenCenter, string text)
        {
            // All foundation labels share a fixed tan colour and a 10-point size.
            var label = new TextBlock
            {
                Text = text,
                Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(200, 144, 80)),
                FontSize = 10,
                IsHitTestVisible = false
            };
            // Measuring with unlimited space fills DesiredSize before the canvas lays out the
            // label. Without it the size would read zero, and the label's top-left corner, not its
            // centre, would sit on the point.
            label.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
            System.Windows.Controls.Canvas.SetLeft(label, screenCenter.X - label.DesiredSize.Width / 2);
            System.Windows.Controls.Canvas.SetTop(label, screenCenter.Y - label.DesiredSize.Height / 2);
            PlanCanvas.Children.Add(label);
        }

        // ── Retaining Wall plan drawing ──────────────────────────────────────

        private void DrawRetainingWallsForLevel(StructurePlansViewModel vm)
        {
            // The same inclusive elevation filter as for walls applies. With no active level,
            // double.MinValue hides every retaining wall.
            double level = vm.ActiveLevel?.Elevation ?? double.MinValue;
            Color rwBase = PaletteRgb("Structural.RetainingWall", System.Windows.Media.Color.FromRgb(96, 176, 128));
            var fillV = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(220, rwBase.R, rwBase.G, rwBase.B));
            var strokeV = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(60, rwBase.R, rwBase.G, rwBase.B));
            // The center-line brush uses a fixed darker green instead of the palette colour.
            var centerV = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(140, 64, 144, 96));
            double scale = Math.Abs(_viewMatrix.M11);

            foreach (var (_, rwList) in vm.RetainingWallsByLevel)
            {
                foreach (var rw in rwList)
                {
                    var baseLevel = vm.Levels.FirstOrDefault(l => l.Name == rw.BaseLevelName);
                    var topLevel = vm.Levels.FirstOrDefault(l => l.Name == rw.TopLevelName);
                    if (baseLevel == null || topLevel == null || level < baseLevel.Elevation || level > topLevel.Elevation)
                    {
                        continue;
                    }

                    bool isSel = rw.Id == _selectedRetainingWallId || _multiSelectionIds.Contains(rw.Id);
                    var fill = isSel
                        ? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White)
                        : fillV;
                    double sw = isSel ? 2.5 : 1.5;
                    // As with walls, the faint strokeV fills the band and the selection-dependent
                    // brush outlines it.
                    DrawLinearElement(rw.StartX, rw.StartY, rw.EndX, rw.EndY,
                        rw.ThicknessMm, scale, strokeV, fill, sw, centerV);

                    // Endpoint handles – only on the selected retaining wall
                    if (isSel)
                    {
                        foreach (var pt in new[]
                        {
                            WorldToScreen(rw.StartX, rw.StartY),
                            WorldToScreen(rw.EndX, rw.EndY)
                        })
                        {
                            // Handles use a fixed green equal to the fallback retaining-wall
                            // colour, not the palette result.
                            var handle = new Rectangle
                            {
                                Width = 10, Height = 10,
                                Fill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(96, 176, 128)),
                                Stroke = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White),
                                StrokeThickness = 1,
                                IsHitTestVisible = false
                            };
                            System.Windows.Controls.Canvas.SetLeft(handle, pt.X - 5);
                            System.Windows.Controls.Canvas.SetTop(handle, pt.Y - 5);
                            PlanCanvas.Children.Add(handle);
                        }
                    }
                }
            }
        }
    }
}
