/*
 * Turns a CAD geometry store into frozen StreamGeometry batches grouped by layer and color. Build
 * writes the store's lines, circles, arcs and elliptical arcs into stroke batches. BuildVisuals
 * writes filled rings, polylines and text items into fill batches, stroke batches and a text list.
 * Each group keeps an open context in a parallel dictionary until every primitive is written; only
 * then is each context closed and its geometry frozen. Colors are adjusted for contrast against a
 * dark or light background.
 */
using System.Windows;
using System.Windows.Media;
using DorleVan.Builder.Models.Cad;
using DorleVan.Builder.Services.Cad;

namespace DorleVan.Builder.Views.Cad;

/// <summary>
/// Converts committed vector geometry into frozen, batched geometry for WPF.
/// Batches by (layer, color) so whole layers can be culled at draw time.
/// </summary>
public static class CadRenderBuilder
{
    public static List<CadRenderBatch> Build(CadGeometryStore store, bool darkBackground = true)
    {
        // The geometry dictionary keeps the output, and the context dictionary keeps the open
        // writer for the same key. A key is opened once and appended to by every later primitive
        // with that layer and color.
        var groups = new Dictionary<(string Layer, uint Color), StreamGeometry>();
        var ctxs = new Dictionary<(string Layer, uint Color), StreamGeometryContext>();

        StreamGeometryContext CtxFor(string layer, uint color)
        {
            var key = (layer, color);
            if (!ctxs.TryGetValue(key, out var c))
            {
                var sg = new StreamGeometry { FillRule = FillRule.Nonzero };
                c = sg.Open();
                groups[key] = sg;
                ctxs[key] = c;
            }
            return c;
        }

        foreach (var prim in store.Primitives)
        {
            var ctx = CtxFor(prim.Layer, prim.ColorArgb);
            switch (prim)
            {
                case CadLine ln:
                    // Lines are open, unfilled figures with a single stroked segment.
                    ctx.BeginFigure(PT(ln.A), false, false);
                    ctx.LineTo(PT(ln.B), true, false);
                    break;
                case CadCircle c:
                    AddCircle(ctx, c.Center, c.Radius);
                    break;
                case CadArc a:
                    AddCircularArc(ctx, a);
                    break;
                case CadEllipticalArc ea:
                    AddEllipticalArc(ctx, ea);
                    break;
            }
        }

        // Build keys on the raw color and remaps only here. Two raw near-black colors therefore
        // stay separate batches even when both remap to the same gray.
        var result = new List<CadRenderBatch>(groups.Count);
        foreach (var kv in groups)
        {
            // A StreamGeometry's content is committed only when its context is closed, so Close
            // must come before Freeze.
            ctxs[kv.Key].Close();
            kv.Value.Freeze();
            result.Add(new CadRenderBatch
            {
                Layer = kv.Key.Layer,
                Color = RemapColor(kv.Key.Color, darkBackground),
                Geometry = kv.Value
            });
        }
        return result;
    }

    public static CadVisualRender BuildVisuals(CadGeometryStore store, bool darkBackground = true)
    {
        var fillGroups = new Dictionary<(string Layer, uint Color), StreamGeometry>();
        var fillCtxs = new Dictionary<(string Layer, uint Color), StreamGeometryContext>();
        var strokeGroups = new Dictionary<(string Layer, uint Color), StreamGeometry>();
        var strokeCtxs = new Dictionary<(string Layer, uint Color), StreamGeometryContext>();

        StreamGeometryContext FillCtxFor(string layer, uint color)
        {
            var key = (layer, color);
            if (!fillCtxs.TryGetValue(key, out var ctx))
            {
                // EvenOdd makes a ring that lies inside another ring of the same batch cut a hole,
                // regardless of winding direction.
                var sg = new StreamGeometry { FillRule = FillRule.EvenOdd };
                ctx = sg.Open();
                fillGroups[key] = sg;
                fillCtxs[key] = ctx;
            }
            return ctx;
        }

        StreamGeometryContext StrokeCtxFor(string layer, uint color)
        {
            var key = (layer, color);
            if (!strokeCtxs.TryGetValue(key, out var ctx))
            {
                var sg = new StreamGeometry { FillRule = FillRule.Nonzero };
                ctx = sg.Open();
                strokeGroups[key] = sg;
                strokeCtxs[key] = ctx;
            }
            return ctx;
        }

        var texts = new List<CadTextItem>();

        foreach (var v in store.Visuals)
        {
            switch (v)
            {
                case CadVisualFill f:
                {
                    // BuildVisuals remaps colors before keying, so fills whose colors remap to the
                    // same value share one batch.
                    var ctx = FillCtxFor(f.Layer, RemapFillColor(f.ColorArgb, darkBackground));
                    foreach (var ring in f.Rings)
                    {
                        // Rings with fewer than 3 points enclose no area and are skipped.
                        if (ring.Count < 3) continue;
                        // Fill rings are filled and closed, but their segments are not stroked, so
                        // fills draw no outline.
                        ctx.BeginFigure(PT(ring[0]), true, true);
                        for (int i = 1; i < ring.Count; i++) ctx.LineTo(PT(ring[i]), false, false);
                    }
                    break;
                }
                case CadVisualPolyline pl:
                {
                    // Inside the switch, continue skips to the next visual, so a polyline with
                    // fewer than 2 points produces nothing.
                    if (pl.Points.Count < 2) continue;
                    var ctx = StrokeCtxFor(pl.Layer, RemapColor(pl.ColorArgb, darkBackground));
                    ctx.BeginFigure(PT(pl.Points[0]), false, pl.Closed);
                    for (int i = 1; i < pl.Points.Count; i++) ctx.LineTo(PT(pl.Points[i]), true, false);
                    break;
                }
                case CadVisualText tx:
                {
                    if (string.IsNullOrEmpty(tx.Text)) continue;
                    texts.Add(new CadTextItem
                    {
                        Layer = tx.Layer,
                        Color = RemapColor(tx.ColorArgb, darkBackground),
                        Text = tx.Text,
                        Position = tx.Position,
                        Height = tx.Height,
                        Rotation = tx.Rotation,
                        WidthFactor = tx.WidthFactor
                    });
                    break;
                }
            }
        }

        var fills = new List<CadFillBatch>(fillGroups.Count);
        foreach (var kv in fillGroups)
        {
            fillCtxs[kv.Key].Close();
            kv.Value.Freeze();
            fills.Add(new CadFillBatch
            {
                Layer = kv.Key.Layer,
                Color = kv.Key.Color,
                Geometry = kv.Value
            });
        }

        var strokes = new List<CadRenderBatch>(strokeGroups.Count);
        foreach (var kv in strokeGroups)
        {
            strokeCtxs[kv.Key].Close();
            kv.Value.Freeze();
            strokes.Add(new CadRenderBatch
            {
                Layer = kv.Key.Layer,
                Color = kv.Key.Color,   // already remapped at batch key time
                Geometry = kv.Value
            });
        }

        return new CadVisualRender { Fills = fills, Strokes = strokes, Texts = texts };
    }

    private static Point PT(Vec2 v) => new(v.X, v.Y);

    private static void AddCircle(StreamGeometryContext ctx, Vec2 c, double r)
    {
        // A single ArcTo whose start and end points are the same draws nothing. The circle is
        // therefore built from two half arcs: from the point at center Y + r to the opposite
        // point, and back.
        Point start = new(c.X, c.Y + r);
        Point opposite = new(c.X, c.Y - r);
        ctx.BeginFigure(start, false, true);
        ctx.ArcTo(opposite, new Size(r, r), 0, false, SweepDirection.Clockwise, true, false);
        ctx.ArcTo(start, new Size(r, r), 0, false, SweepDirection.Clockwise, true, false);
    }

    private static void AddCircularArc(StreamGeometryContext ctx, CadArc a)
    {
        Point s = PT(a.Start);
        Point e = PT(a.End);
        // The large-arc flag is set when the normalized span exceeds π. A span of 3π/2 sets it; a
        // span of π/2 does not.
        bool large = CadAngles.Norm(a.EndAngle - a.StartAngle) > Math.PI;
        ctx.BeginFigure(s, false, false);
        ctx.ArcTo(e, new Size(a.Radius, a.Radius), 0, large, SweepDirection.Counterclockwise, true, false);
    }

    private static void AddEllipticalArc(StreamGeometryContext ctx, CadEllipticalArc el)
    {
        double a0 = el.StartParam;
        double span = el.IsFullEllipse ? CadAngles.TwoPi : CadAngles.Norm(el.EndParam - el.StartParam);
        // A span of zero or less after normalization, which happens when the start and end
        // parameters coincide, is drawn as a full turn.
        if (span <= 0) span = CadAngles.TwoPi;
        // Uses about 160 segments per full turn, clamped to between 12 and 512. A full ellipse
        // gets 160 steps, a quarter span gets ceil(40) = 40, and a tiny span of 0.01 gets
        // ceil(0.25) = 1, which is raised to 12.
        int steps = Math.Clamp((int)Math.Ceiling(span / CadAngles.TwoPi * 160.0), 12, 512);
        // Only a full ellipse closes its figure; partial arcs stay open.
        ctx.BeginFigure(PT(el.PointAt(a0)), false, el.IsFullEllipse);
        for (int i = 1; i <= steps; i++)
        {
            double t = a0 + span * i / steps;
            ctx.LineTo(PT(el.PointAt(t)), true, false);
        }
    }

    /// <summary>Remap near-black to light gray on dark background (and vice versa).</summary>
    private static uint RemapColor(uint argb, bool dark)
    {
        byte r = (byte)(argb >> 16), g = (byte)(argb >> 8), b = (byte)argb;
        // Luminance uses the Rec. 709 weights. Black has a luminance of 0 and becomes light gray
        // on a dark background. Pure red has a luminance of 54.2 and keeps its RGB.
        double lum = 0.2126 * r + 0.7152 * g + 0.0722 * b;
        if (dark && lum < 40) return 0xFFB8C4D0u;   // near-black line -> light gray
        if (!dark && lum > 220) return 0xFF303840u; // near-white line -> dark gray
        // Whichever way the color goes, the result is forced fully opaque.
        return argb | 0xFF000000u;
    }

    private const byte DefaultFillAlpha = 80;

    /// <summary>Remap fill color; fully opaque fills become translucent, other alphas are kept.</summary>
    private static uint RemapFillColor(uint argb, bool dark)
    {
        byte origAlpha = (byte)(argb >> 24);
        uint rgbArgb = RemapColor(argb, dark);     // updated alpha is ignored; we splice our own
        // For example, 0xFF000000 on a dark background takes light gray's RGB with alpha 80, while
        // 0x40FF0000 keeps its alpha of 0x40.
        byte alpha = origAlpha == 255 ? DefaultFillAlpha : origAlpha;
        return (rgbArgb & 0x00FFFFFFu) | ((uint)alpha << 24);
    }
}
