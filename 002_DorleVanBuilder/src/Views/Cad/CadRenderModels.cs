/*
 * Plain init-only records that carry a CAD reference prepared for drawing: filled and stroked WPF
 * geometries and text items, each tagged with its layer name and an ARGB colour.
 */
using System.Collections.Generic;
using System.Windows.Media;
using DorleVan.Builder.Models.Cad;

namespace DorleVan.Builder.Views.Cad
{
    // WPF's Geometry, not the DorleVan.Builder.Geometry namespace that this namespace sees first.
    using Geometry = System.Windows.Media.Geometry;

    public sealed class CadRenderBatch
    {
        public string Layer { get; init; } = "0";
        /// <summary>
        /// ARGB packed in a uint; the default is fully opaque white.
        /// </summary>
        public uint Color { get; init; } = 0xFFFFFFFF;
        public Geometry Geometry { get; init; } = Geometry.Empty;
    }

    public sealed class CadFillBatch
    {
        public string Layer { get; init; } = "0";
        public uint Color { get; init; } = 0x50FFFFFF; // ARGB (default translucent white fill)
        public Geometry Geometry { get; init; } = Geometry.Empty;
    }

    /// <summary>
    /// One text label in drawing units, with its insertion point, height, rotation and horizontal
    /// stretch factor.
    /// </summary>
    public sealed class CadTextItem
    {
        public string Text { get; init; } = "";
        public Vec2 Position { get; init; }
        public double Height { get; init; }
        public double Rotation { get; init; }
        public string Layer { get; init; } = "0";
        public uint Color { get; init; } = 0xFFFFFFFF;
        public double WidthFactor { get; init; } = 1.0;
    }

    /// <summary>
    /// Holds the three kinds of output together; each list starts empty rather than null.
    /// </summary>
    public sealed class CadVisualRender
    {
        public List<CadFillBatch> Fills { get; init; } = new();
        public List<CadRenderBatch> Strokes { get; init; } = new();
        public List<CadTextItem> Texts { get; init; } = new();
    }
}
