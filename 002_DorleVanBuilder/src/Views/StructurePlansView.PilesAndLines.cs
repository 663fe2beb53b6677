/*
 * Adds piles to the structure plan and draws piles, detail lines and drawn grid lines onto
 * PlanCanvas, together with live previews of the detail or grid line being drawn. Piles and detail
 * lines are kept per level name in the view model and filtered by the active level. Every draw
 * method appends new shapes to PlanCanvas on each call. Selection colours come from the shared
 * single-selection id fields and _multiSelectionIds. World points go to screen pixels through
 * _viewMatrix or WorldToScreen, and the hit tests work in world coordinates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DorleVan.Builder.Models;
using DorleVan.Builder.ViewModels;
using DorleVan.Builder.Elements.Piles;
using DorleVan.Builder.Geometry.Helpers;
using Colors = System.Windows.Media.Colors;
using WpfColor = System.Windows.Media.Color;
using WpfColors = System.Windows.Media.Colors;
using StrokeLineCap = System.Windows.Media.PenLineCap;
using WpfPoint = System.Windows.Point;

namespace DorleVan.Builder.Views;

public partial class StructurePlansView : UserControl, System.Windows.Markup.IComponentConnector
{
    private void CommitPile(BuilderPoint pt, StructurePlansViewModel vm)
    {
        // A level name set in _pileLevelName wins over the active level; with neither, the pile is
        // stored under the empty-string key.
        var levelName        = !string.IsNullOrEmpty(_pileLevelName)
            ? _pileLevelName
            : (vm.ActiveLevel?.Name ?? string.Empty);
        // When no settings entry has the type "Foundation", the material name below falls back to
        // an empty string.
        var foundationSettings = vm.ElementMaterialSettings
            .FirstOrDefault(s => s.ElementType == "Foundation");

        // Each pile gets a fresh GUID, so piles at the same point stay separate entries and can be
        // selected and undone independently.
        var foundation = new PileElement
        {
            Identity = new Elements.Common.ElementIdentity
            {
                InternalId = Guid.NewGuid().ToString(),
                Category   = "Structural.Pile",
                LevelId    = levelName
            },
            Geometry = new PileGeometry
            {
                X          = pt.X,
                Y          = pt.Y,
                DiameterMm = _pileDiameterMm,
                LengthMm   = _pileLengthMm
            },
            Material = new Elements.Common.ElementMaterialReference
            {
                MaterialName = foundationSettings?.ConcreteMaterialName ?? ""
            }
        };

        // The list for a level is created on first use, so the first pile on a new level needs no
        // setup elsewhere.
        if (!vm.PilesByLevel.TryGetValue(levelName, out var list))
        {
            list = [];
            vm.PilesByLevel[levelName] = list;
        }
        list.Add(foundation);

        // Undo removes this exact instance and redraws. Redo re-adds it, recreating the level list
        // if it has been removed in the meantime. Both closures capture levelName and the object,
        // so they act on the pile's original level even if the active level changes.
        PushUndoAction(new DelegateUndoRedoAction(
            "Draw Pile",
            () => { if (vm.PilesByLevel.TryGetValue(levelName, out var l)) l.Remove(foundation); DrawPlan(); },
            () => { if (!vm.PilesByLevel.ContainsKey(levelName)) vm.PilesByLevel[levelName] = []; vm.PilesByLevel[levelName].Add(foundation); DrawPlan(); }
        ));

        DrawPlan();
    }

    // ── Piles drawing ─────────────────────────────────────────────────────────
    private void DrawPilesForLevel(StructurePlansViewModel vm)
    {
        // Piles are gathered from every level and kept only where IsPileEligibleForLevel accepts
        // them for the active level, rather than read from the active level's list alone.
        var levelName = vm.ActiveLevel?.Name ?? string.Empty;
        var piles = GetAllPilesDistinct(vm.PilesByLevel)
            .Where(f => IsPileEligibleForLevel(f, levelName, vm.Levels))
            .ToList();

        if (piles.Count == 0) return;

        // The absolute X scale of the view matrix is the pixels-per-world-unit factor shared by
        // all size conversions below.
        double ppmm = Math.Abs(_viewMatrix.M11);

        // PaletteRgb supplies the category colour, with this blue as its fallback. Only its RGB
        // channels are reused below, each time with a different alpha.
        var strokeBrush   = PaletteRgb("Structural.Pile", WpfColor.FromRgb(48, 160, 208));

        foreach (var p in piles)
        {
            // The division by 2000 halves the diameter and divides by 1000. A 600 mm pile gives
            // 0.3, which at a scale of 50 becomes a 15 px radius on screen.
            double diamMm  = p.Geometry.DiameterMm / 2000.0;
            double rPx     = diamMm * ppmm;
            bool isSel     = p.Identity.InternalId == _selectedPileId ||
                             _multiSelectionIds.Contains(p.Identity.InternalId);

            var sp = _viewMatrix.Transform(new WpfPoint(p.Geometry.X, p.Geometry.Y));

            // Circle
            var ellipse = new System.Windows.Shapes.Ellipse
            {
                Width  = rPx * 2,
                Height = rPx * 2,
                Stroke = new SolidColorBrush(isSel
                            ? WpfColor.FromRgb(255, 255, 255)
                            : WpfColor.FromArgb(220, strokeBrush.R, strokeBrush.G, strokeBrush.B)),
                StrokeThickness = isSel ? 2.5 : 1.5,
                Fill = new SolidColorBrush(WpfColor.FromArgb(
                            60, strokeBrush.R, strokeBrush.G, strokeBrush.B))
            };
            // Canvas positions are top-left corners, so the ellipse is shifted by its radius to
            // centre it on the pile point.
            Canvas.SetLeft(ellipse, sp.X - rPx);
            Canvas.SetTop(ellipse,  sp.Y - rPx);
            PlanCanvas.Children.Add(ellipse);

            // Cross-hair centre lines
            var crossStroke = new SolidColorBrush(WpfColor.FromArgb(160,
                                strokeBrush.R, strokeBrush.G, strokeBrush.B));
            // A single dash pattern is shared by both cross-hair lines of the same pile.
            var dash = new DoubleCollection([4, 2]);

            // The cross-hair lines are excluded from hit testing, so clicks pass through to
            // whatever lies beneath them.
            PlanCanvas.Children.Add(new System.Windows.Shapes.Line
            {
                X1 = sp.X - rPx, Y1 = sp.Y, X2 = sp.X + rPx, Y2 = sp.Y,
                Stroke = crossStroke, StrokeThickness = 0.6, StrokeDashArray = dash,
                IsHitTestVisible = false
            });
            PlanCanvas.Children.Add(new System.Windows.Shapes.Line
            {
                X1 = sp.X, Y1 = sp.Y - rPx, X2 = sp.X, Y2 = sp.Y + rPx,
                Stroke = crossStroke, StrokeThickness = 0.6, StrokeDashArray = dash,
                IsHitTestVisible = false
            });

            // Label "P"
            var label = new System.Windows.Controls.TextBlock
            {
                Text       = "P",
                Foreground = new SolidColorBrush(WpfColor.FromArgb(180, 144, 208, 255)),
                FontSize   = Math.Max(8, rPx * 0.9)
            };
            // The label font never drops below 8 px, so it stays readable on small piles while
            // scaling with larger ones.
            Canvas.SetLeft(label, sp.X - 4);
            Canvas.SetTop(label,  sp.Y - rPx * 0.7);
            PlanCanvas.Children.Add(label);
        }
    }

    /// <summary>
    /// Returns the id of the first eligible pile that CircleGeometry.IsWithinRadius accepts for the
    /// world point, with a tolerance of 0.1. It returns an empty string, not null, when nothing is
    /// hit.
    /// </summary>
    private string HitTestPile(WpfPoint wp, StructurePlansViewModel vm)
    {
        var levelName = vm.ActiveLevel?.Name ?? string.Empty;
        // Unlike drawing, this filter also drops null piles or piles without an identity before
        // their id is read.
        var allPiles  = GetAllPilesDistinct(vm.PilesByLevel)
            .Where(p => p?.Identity != null && IsPileEligibleForLevel(p, levelName, vm.Levels))
            .ToList();

        foreach (var p in allPiles)
        {
            if (CircleGeometry.IsWithinRadius(
                    p.Geometry.X,
                    p.Geometry.Y,
                    p.Geometry.DiameterMm,
                    wp.X,
                    wp.Y,
                    0.1))
                return p.Identity.InternalId;
        }
        return string.Empty;
    }
    private void DrawDetailLinesForLevel(StructurePlansViewModel vm)
    {
        var levelName = vm.ActiveLevel?.Name ?? string.Empty;
        // A level with no detail-line entry draws nothing. Unlike piles, detail lines are only
        // read from the active level's own list.
        if (!vm.DetailLinesByLevel.TryGetValue(levelName, out var lines)) return;

        var brush = new SolidColorBrush(WpfColor.FromArgb(200, 0, 229, 255));

        foreach (var dl in lines)
        {
            bool isSel = dl.Id == _selectedDetailLineId ||
                         _multiSelectionIds.Contains(dl.Id);

            var a = WorldToScreen(dl.StartX, dl.StartY);
            var b = WorldToScreen(dl.EndX,   dl.EndY);

            // Main detail line — thinner dashed style (detail conventions)
            PlanCanvas.Children.Add(new System.Windows.Shapes.Line
            {
                X1 = a.X, Y1 = a.Y, X2 = b.X, Y2 = b.Y,
                Stroke = isSel ? System.Windows.Media.Brushes.Gold : brush,
                StrokeThickness = isSel ? 2.0 : 1.2,
                StrokeDashArray = new DoubleCollection([5, 3]),
                StrokeStartLineCap = StrokeLineCap.Round,
                StrokeEndLineCap   = StrokeLineCap.Round
            });

            // Endpoint markers when selected
            if (isSel)
            {
                // Both endpoints get a 10 px square, offset by 5 px so that each square is centred
                // on its endpoint.
                foreach (var endPt in new[] { a, b })
                {
                    var marker = new System.Windows.Shapes.Rectangle
                    {
                        Width = 10, Height = 10,
                        Fill   = new SolidColorBrush(WpfColor.FromRgb(255, 215, 0)),
                        Stroke = new SolidColorBrush(WpfColors.White),
                        StrokeThickness = 1,
                        IsHitTestVisible = false
                    };
                    Canvas.SetLeft(marker, endPt.X - 5);
                    Canvas.SetTop(marker,  endPt.Y - 5);
                    PlanCanvas.Children.Add(marker);
                }
            }
        }
    }

    private void DrawDetailLinePreview()
    {
        // The preview is drawn only while a detail line is being placed. It runs from the stored
        // start point to the current cursor point.
        if (!_isDrawingDetailLine) return;

        var cur    = EffectiveWorldPoint();
        // The cursor is passed through OrthoPoint with the start point, so the preview shows the
        // snapped end rather than the raw cursor position.
        var snap   = OrthoPoint(cur, new WpfPoint(_detailLineStart.X, _detailLineStart.Y));
        var s      = WorldToScreen(_detailLineStart.X, _detailLineStart.Y);
        var e      = WorldToScreen(snap.X, snap.Y);

        PlanCanvas.Children.Add(new System.Windows.Shapes.Line
        {
            X1 = s.X, Y1 = s.Y, X2 = e.X, Y2 = e.Y,
            Stroke          = new SolidColorBrush(WpfColor.FromArgb(140, 0, 229, 255)),
            StrokeThickness = 1.2,
            StrokeDashArray = new DoubleCollection([5, 3])
        });
    }

    private DetailLineElement? HitTestDetailLine(WpfPoint worldPt, StructurePlansViewModel vm)
    {
        var levelName = vm.ActiveLevel?.Name ?? string.Empty;
        if (!vm.DetailLinesByLevel.TryGetValue(levelName, out var lines)) return null;

        // The tolerance is a fixed 8 screen pixels turned into world units. At a scale of 40 px
        // per unit, a click within 0.2 units of a segment selects it. The first matching line in
        // list order wins.
        double ppm = Math.Abs(_viewMatrix.M11);
        double tol = 8.0 / ppm;

        return lines.FirstOrDefault(dl =>
            DistanceToSegment(worldPt, dl.StartX, dl.StartY, dl.EndX, dl.EndY) <= tol);
    }
    private void DrawDrawnGridLines(StructurePlansViewModel vm, double w, double h)
    {
        if (vm.DrawnGrids.Count == 0) return;

        var gridBrush      = new SolidColorBrush(WpfColor.FromArgb(125, 43,  156, 255));
        var bubbleBgBrush  = new SolidColorBrush(WpfColor.FromRgb(14,  30,  48));
        var bubbleBdrBrush = new SolidColorBrush(WpfColor.FromArgb(125, 43,  156, 255));
        var bubbleTxtBrush = new SolidColorBrush(WpfColor.FromRgb(184, 196, 208));
        var yellowBrush    = new SolidColorBrush(Colors.Yellow);
        var labelBrush     = new SolidColorBrush(Colors.Yellow);
        const double bubbleR = 9.0;

        foreach (var g in vm.DrawnGrids)
        {
            var sp  = WorldToScreen(g.X1, g.Y1);
            var fin = WorldToScreen(g.X2, g.Y2);

            // An endpoint counts as visible within the canvas widened by three bubble radii (27
            // px) on every side, so a bubble just off the edge still draws. A grid is skipped only
            // when neither end falls in that band.
            bool spVis  = sp.X  > -bubbleR * 3 && sp.X  < w + bubbleR * 3 &&
                          sp.Y  > -bubbleR * 3 && sp.Y  < h + bubbleR * 3;
            bool finVis = fin.X > -bubbleR * 3 && fin.X < w + bubbleR * 3 &&
                          fin.Y > -bubbleR * 3 && fin.Y < h + bubbleR * 3;
            if (!spVis && !finVis) continue;

            bool isSel = g.Id == _selectedDrawnGridId ||
                         _multiSelectionIds.Contains(g.Id);

            // ── Primary grid line ──────────────────────────────────────────────
            PlanCanvas.Children.Add(new System.Windows.Shapes.Line
            {
                X1 = sp.X,  Y1 = sp.Y,
                X2 = fin.X, Y2 = fin.Y,
                Stroke          = isSel ? yellowBrush : gridBrush,
                StrokeThickness = isSel ? 2.0 : 1.2,
                StrokeDashArray = new DoubleCollection([8, 5]),
                IsHitTestVisible = false
            });

            // ── Grid bubbles at both ends ──────────────────────────────────────
            var bubBg  = isSel ? new SolidColorBrush(WpfColor.FromRgb(27, 53, 85)) : bubbleBgBrush;
            var bubBdr = isSel ? labelBrush : bubbleBdrBrush;
            var bubFg  = isSel ? yellowBrush : bubbleTxtBrush;

            double dx = fin.X - sp.X, dy = fin.Y - sp.Y;
            double len = Math.Sqrt(dx * dx + dy * dy);
            // When both ends map to nearly the same screen point, the direction cannot be
            // normalised. The line is still drawn, but its bubbles are skipped.
            if (len < 1e-6) continue;
            double ux = dx / len, uy = dy / len;

            // Bubbles sit bubbleR + 2 = 11 px beyond each end along the line direction. For a line
            // from (100,50) to (300,50), ux is 1 and the bubbles are placed at (89,50) and
            // (311,50).
            AddGridBubble(g.Name, sp.X  - ux * (bubbleR + 2), sp.Y  - uy * (bubbleR + 2), bubbleR, bubBg, bubBdr, bubFg);
            AddGridBubble(g.Name, fin.X + ux * (bubbleR + 2), fin.Y + uy * (bubbleR + 2), bubbleR, bubBg, bubBdr, bubFg);
        }
    }

    private void DrawGridLinePreview()
    {
        // A preview needs both the drawing flag and a recorded start point. The cursor end is
        // snapped through OrthoPoint, the same way as the detail-line preview.
        if (!_isDrawingGridLine || !_gridLineStart.HasValue) return;
        if (this.DataContext is not StructurePlansViewModel vm) return;

        var cur  = EffectiveWorldPoint();
        var snap = OrthoPoint(cur, _gridLineStart.Value);
        var s    = WorldToScreen(_gridLineStart.Value.X, _gridLineStart.Value.Y);
        var e    = WorldToScreen(snap.X, snap.Y);

        PlanCanvas.Children.Add(new System.Windows.Shapes.Line
        {
            X1 = s.X, Y1 = s.Y, X2 = e.X, Y2 = e.Y,
            Stroke          = new SolidColorBrush(WpfColor.FromArgb(153, 43, 156, 255)),
            StrokeThickness = 1.2,
            StrokeDashArray = new DoubleCollection([8, 5]),
            IsHitTestVisible = false
        });
    }
}
