/*
 * Draws CAD batches into a single DrawingVisual child that is hidden from hit testing and focus.
 * Each Render call replaces the visual's whole content. It draws fills, then functional strokes,
 * then visual strokes, all under the view matrix, and then text in screen coordinates. Brushes are
 * cached per ARGB value and shared by every draw.
 */
using System.Windows;
using System.Windows.Media;
using DorleVan.Builder.Models.Cad;
using DorleVan.Builder.Services.Cad;

namespace DorleVan.Builder.Views.Cad;

/// <summary>
/// Hosts vector CAD visuals in a separate DrawingVisual child. Frozen batches are
/// redrawn each render with layer-level culling and a zoom-independent line width.
/// </summary>
public sealed class CadVisualHost : FrameworkElement
{
    private readonly DrawingVisual _visual = new();

    public CadVisualHost()
    {
        IsHitTestVisible = false;
        Focusable = false;
        // Adding the child, together with the VisualChildrenCount and GetVisualChild overrides, is
        // what puts the DrawingVisual in the visual tree so it renders.
        AddVisualChild(_visual);
    }

    protected override int VisualChildrenCount => 1;

    protected override Visual GetVisualChild(int index) => _visual;

    public void Clear()
    {
        // Opening and disposing a render context without drawing replaces the previous content
        // with nothing.
        using var dc = _visual.RenderOpen();
        // transparent clear
    }

    public void Render(IReadOnlyList<CadRenderBatch> functional,
        CadVisualRender? visuals,
        Matrix view, Func<string, bool> layerVisible)
    {
        // The context is disposed on every exit, so the early return below also leaves the visual
        // empty.
        using var dc = _visual.RenderOpen();
        bool anyFunctional = functional != null && functional.Count > 0;
        bool anyVisual = visuals != null &&
            (visuals.Fills.Count > 0 || visuals.Strokes.Count > 0 || visuals.Texts.Count > 0);
        if (!anyFunctional && !anyVisual)
        {
            return;
        }

        // The scale is the absolute M11 value, floored at 1e-9 to avoid dividing by zero. With M11
        // = 4, lineWorld is 0.25 world units, which the pushed transform scales back to 1 pixel.
        double scale = Math.Max(Math.Abs(view.M11), 1e-9);
        double lineScreen = 1.0;                   // ~1px for drawing lines
        double lineWorld = lineScreen / scale;

        // The pushed matrix also scales pen widths, which is why the width is divided by the
        // scale.
        dc.PushTransform(new MatrixTransform(view));
        try
        {
            // Fills first so line geometry paints on top.
            if (visuals != null)
            {
                foreach (CadFillBatch f in visuals.Fills)
                {
                    if (!layerVisible(f.Layer)) continue;
                    dc.DrawGeometry(BrushFor(f.Color), null, f.Geometry);
                }
            }

            if (functional != null)
            {
                foreach (CadRenderBatch b in functional)
                {
                    if (!layerVisible(b.Layer)) continue;
                    Pen pen = new(BrushFor(b.Color), lineWorld);
                    pen.Freeze();
                    dc.DrawGeometry(null, pen, b.Geometry);
                }
            }

            if (visuals != null)
            {
                foreach (CadRenderBatch b in visuals.Strokes)
                {
                    if (!layerVisible(b.Layer)) continue;
                    Pen pen = new(BrushFor(b.Color), lineWorld);
                    pen.Freeze();
                    dc.DrawGeometry(null, pen, b.Geometry);
                }
            }
        }
        finally
        {
            // Pop runs in finally, so the push stays balanced and the text below is drawn without
            // the view transform.
            dc.Pop();
        }
        if (visuals is { Texts.Count: > 0 })
        {
            // Text is placed by transforming its anchor point by hand. This keeps glyphs upright
            // and lets the code compute their pixel size directly.
            DrawTexts(dc, visuals.Texts, view, scale, layerVisible);
        }
    }

    /// <summary>Per-frame cap on drawn text runs so a massive text-heavy drawing cannot stall the UI.</summary>
    private const int MaxTextPerFrame = 2000;

    /// <summary>Skip a text run only when it lies this far outside the visible viewport.</summary>
    private const double TextCullMargin = 64.0;

    /// <summary>Skip text only when its glyph height is this small in device pixels.</summary>
    private const double MinReadableTextPx = 4.0;

    private void DrawTexts(DrawingContext dc, IReadOnlyList<CadTextItem> texts,
        Matrix view, double scale, Func<string, bool> layerVisible)
    {
        double pixelsPerDip = VisualTreeHelper.GetDpi(this).PixelsPerDip;
        Typeface typeface = new("Segoe UI");
        double vw = ActualWidth, vh = ActualHeight;
        bool haveViewport = vw > 1 && vh > 1;
        int drawn = 0;
        foreach (CadTextItem t in texts)
        {
            // Only text that is actually drawn counts toward the cap; skipped items do not.
            if (drawn >= MaxTextPerFrame) break;
            if (!layerVisible(t.Layer)) continue;
            // Despite its name, this is the on-screen glyph height. A height of 2.5 at scale 4 is
            // 10 px and is drawn; at scale 1 it is 2.5 px and is skipped.
            double worldHeight = t.Height * scale;
            if (worldHeight < MinReadableTextPx) continue;
            Point p = view.Transform(new Point(t.Position.X, t.Position.Y));
            // Only the anchor point is culled, with a 64 px margin. Before layout, when the size
            // is unknown, no culling is done.
            if (haveViewport && (p.X < -TextCullMargin || p.Y < -TextCullMargin ||
                                 p.X > vw + TextCullMargin || p.Y > vh + TextCullMargin))
            {
                continue;
            }
            FormattedText ft = new(t.Text, System.Globalization.CultureInfo.CurrentUICulture,
                FlowDirection.LeftToRight, typeface, worldHeight, BrushFor(t.Color), pixelsPerDip);
            // Converts the rotation from radians to degrees and negates it, so π/2 becomes a -90°
            // RotateTransform about the anchor point.
            double rotDeg = -t.Rotation * 180.0 / Math.PI;
            dc.PushTransform(new RotateTransform(rotDeg, p.X, p.Y));
            // Shifting up by Baseline puts the text's baseline, not its top edge, on the anchor
            // point.
            dc.DrawText(ft, new Point(p.X, p.Y - ft.Baseline));
            dc.Pop();
            drawn++;
        }
    }

    private readonly Dictionary<uint, SolidColorBrush> _brushCache = new();
    private SolidColorBrush BrushFor(uint argb)
    {
        // Cached brushes are frozen, so each one can be reused across renders and batches.
        if (_brushCache.TryGetValue(argb, out var b)) return b;
        b = new SolidColorBrush(Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb));
        b.Freeze();
        _brushCache[argb] = b;
        return b;
    }
}
