/*
 * Draws a ColumnSectionGeometry onto a WPF Canvas by replacing its children with shapes. A single
 * uniform scale fits the section inside the canvas with padding, and the drawing is centred.
 * Colours come from theme resources, with built-in fallbacks. Circular sections draw an outline, a
 * hoop and bars. Rectangular sections draw, in order, the outline, the cover line, the tie line,
 * the bars and the internal links, so later shapes paint over earlier ones.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace DorleVan.Builder.Views.ColumnReinforcement;

public static class ColumnSectionRenderer
{
    /// <summary>
    /// Fraction of the canvas left empty on each side, so 80% of each dimension is available.
    /// </summary>
    private const double PaddingFraction = 0.10;
    /// <summary>
    /// Keeps bars visible as dots even when the scale makes them smaller than this.
    /// </summary>
    private const double MinBarRadiusPx = 1.5;
    private const double ConcreteOutlineThicknessPx = 2.0;

    public static void Draw(Canvas canvas, ColumnSectionGeometry? geom)
    {
        if (canvas == null)
        {
            return;
        }

        // The canvas is cleared before any early return, so a null, empty or unsizable input never
        // leaves a stale drawing behind.
        canvas.Children.Clear();

        if (geom == null || geom.IsEmpty)
        {
            return;
        }

        double widthPx = ResolveExtent(canvas.Width, canvas.ActualWidth);
        double heightPx = ResolveExtent(canvas.Height, canvas.ActualHeight);

        if (widthPx <= 0 || heightPx <= 0)
        {
            return; // Host hasn't sized the canvas yet — leave it empty.
        }

        double widthMm = geom.ConcreteRect.WidthMm;
        double depthMm = geom.ConcreteRect.DepthMm;

        double availableW = widthPx * (1.0 - 2.0 * PaddingFraction);
        double availableH = heightPx * (1.0 - 2.0 * PaddingFraction);
        // The smaller axis ratio keeps the aspect ratio; for example, a 200×100 px canvas and a
        // 400×400 mm section give min(160/400, 80/400) = 0.2, an 80×80 px drawing at ox = 60 and
        // oy = 10.
        double scale = Math.Min(availableW / widthMm, availableH / depthMm);
        if (scale <= 0 || double.IsInfinity(scale) || double.IsNaN(scale))
        {
            return;
        }

        double drawW = widthMm * scale;
        double drawH = depthMm * scale;
        double ox = (widthPx - drawW) / 2.0;
        double oy = (heightPx - drawH) / 2.0;

        // Maps millimetres to canvas pixels using the centred origin and the shared scale.
        double X(double xmm) => ox + xmm * scale;
        double Y(double ymm) => oy + ymm * scale;

        // Each brush tries two resource keys before falling back to a fixed colour, so the drawing
        // works without the theme loaded.
        Brush mutedBrush = Resolve(canvas, "Zone1.Text.Muted", "Text.Muted", Color.FromRgb(0x3A, 0x45, 0x57));
        Brush borderBrush = Resolve(canvas, "Text.Muted", "Border.Default", Color.FromRgb(0x5A, 0x66, 0x78));
        Brush accentBrush = Resolve(canvas, "Accent.Primary", "Text.Strong", Color.FromRgb(0x6F, 0xA0, 0xF6));
        Brush barBrush = Resolve(canvas, "Text.Strong", "Accent.Primary", Color.FromRgb(0xE8, 0xED, 0xF5));
        Brush successBrush = Resolve(canvas, "Status.Success", "Accent.Primary", Color.FromRgb(0x4C, 0xC2, 0x7A));

        if (geom.IsCircular)
        {
            // The outline uses drawW as its diameter, because BuildCircular makes width and depth
            // equal.
            AddCircle(canvas, ox, oy, drawW, mutedBrush, ConcreteOutlineThicknessPx, 1.0);

            double hoopDiaPx = geom.HoopRadiusMm * 2.0 * scale;
            if (hoopDiaPx > 0)
            {
                // The hoop circle is centred on the section centre and offset by half its pixel
                // diameter.
                AddCircle(canvas, X(widthMm / 2.0) - hoopDiaPx / 2.0, Y(depthMm / 2.0) - hoopDiaPx / 2.0, hoopDiaPx, accentBrush, 1.0, 1.0);
            }

            foreach (BarMarker bar in geom.BarMarkers)
            {
                double r = Math.Max(bar.DiameterMm * 0.5 * scale, MinBarRadiusPx);
                AddDot(canvas, X(bar.Xmm), Y(bar.Ymm), r, barBrush);
            }

            return;
        }

        AddRect(canvas, ox, oy, drawW, drawH, mutedBrush, ConcreteOutlineThicknessPx, 1.0);

        double coverInsetPx = geom.CoverInsetMm * scale;
        // Inset outlines are skipped when they would collapse to zero or negative size.
        if (coverInsetPx > 0 && drawW - 2 * coverInsetPx > 0 && drawH - 2 * coverInsetPx > 0)
        {
            AddRect(canvas, ox + coverInsetPx, oy + coverInsetPx, drawW - 2 * coverInsetPx, drawH - 2 * coverInsetPx, borderBrush, 0.6, 0.45);
        }

        double tieInsetPx = geom.TieInsetMm * scale;
        if (tieInsetPx > 0 && drawW - 2 * tieInsetPx > 0 && drawH - 2 * tieInsetPx > 0)
        {
            AddRect(canvas, ox + tieInsetPx, oy + tieInsetPx, drawW - 2 * tieInsetPx, drawH - 2 * tieInsetPx, accentBrush, 1.0, 1.0);
        }

        foreach (BarMarker bar in geom.BarMarkers)
        {
            double r = Math.Max(bar.DiameterMm * 0.5 * scale, MinBarRadiusPx);
            AddDot(canvas, X(bar.Xmm), Y(bar.Ymm), r, barBrush);
        }

        foreach (LinkRect link in geom.LinkRects)
        {
            // Links are drawn last so they sit above the bars.
            AddRect(canvas, X(link.Xmm), Y(link.Ymm), link.WidthMm * scale, link.DepthMm * scale, successBrush, 1.0, 1.0);
        }
    }

    /// <summary>
    /// An explicit Width or Height wins; an unset one is NaN in WPF, so the laid-out ActualWidth or
    /// ActualHeight is used, and 0 means not yet sized.
    /// </summary>
    private static double ResolveExtent(double declared, double actual)
    {
        if (!double.IsNaN(declared) && declared > 0)
        {
            return declared;
        }
        if (actual > 0)
        {
            return actual;
        }
        return 0;
    }

    private static void AddRect(Canvas canvas, double left, double top, double w, double h, Brush stroke, double thickness, double opacity, Brush? fill = null)
    {
        // Sizes are clamped at zero because WPF rejects negative Width and Height.
        var rect = new Rectangle
        {
            Width = Math.Max(w, 0),
            Height = Math.Max(h, 0),
            Stroke = stroke,
            StrokeThickness = thickness,
            Fill = fill ?? Brushes.Transparent,
            Opacity = opacity,
            SnapsToDevicePixels = true
        };
        Canvas.SetLeft(rect, left);
        Canvas.SetTop(rect, top);
        canvas.Children.Add(rect);
    }

    /// <summary>
    /// Filled dot positioned by its centre; Canvas placement needs the top-left corner, hence the
    /// radius offset.
    /// </summary>
    private static void AddDot(Canvas canvas, double cx, double cy, double radius, Brush fill)
    {
        var dot = new Ellipse
        {
            Width = radius * 2,
            Height = radius * 2,
            Fill = fill
        };
        Canvas.SetLeft(dot, cx - radius);
        Canvas.SetTop(dot, cy - radius);
        canvas.Children.Add(dot);
    }

    private static void AddCircle(Canvas canvas, double left, double top, double diameter, Brush stroke, double thickness, double opacity, Brush? fill = null)
    {
        var ellipse = new Ellipse
        {
            Width = Math.Max(diameter, 0),
            Height = Math.Max(diameter, 0),
            Stroke = stroke,
            StrokeThickness = thickness,
            Fill = fill ?? Brushes.Transparent,
            Opacity = opacity,
            SnapsToDevicePixels = true
        };
        Canvas.SetLeft(ellipse, left);
        Canvas.SetTop(ellipse, top);
        canvas.Children.Add(ellipse);
    }

    /// <summary>
    /// Returns the first lookup that yields a Brush; a resource of another type under either key is
    /// ignored.
    /// </summary>
    private static Brush Resolve(FrameworkElement element, string primaryToken, string secondaryToken, Color fallback)
    {
        if (element.TryFindResource(primaryToken) is Brush primary)
        {
            return primary;
        }
        if (element.TryFindResource(secondaryToken) is Brush secondary)
        {
            return secondary;
        }
        return new SolidColorBrush(fallback);
    }
}
