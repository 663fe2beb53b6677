using DorleVan.Builder.Services.Cad;

namespace DorleVan.Builder.Models.Cad;

using DorleVan.Builder.Models.Cad;

/// <summary>
/// DorleVan Builder (WPF): a loaded CAD file's entire content — its layers, primitives and decoration, plus the
/// whole-file bounding boxes.
/// </summary>
public sealed class CadGeometryStore
{
    public List<CadLayer> Layers { get; } = new();
    public List<CadPrimitive> Primitives { get; } = new();

    /// <summary>The non-interactive decoration this file adds. Not part of <see cref="EntityCount"/> or
    /// <see cref="Bounds"/>.</summary>
    public List<CadVisual> Visuals { get; } = new();

    /// <summary>World-space bounding box of every loaded primitive's bounds.</summary>
    public Aabb Bounds { get; set; } = Aabb.Empty;

    /// <summary>Bounds with the non-interactive decoration folded in.</summary>
    public Aabb ContentBounds { get; set; } = Aabb.Empty;

    /// <summary>The spatial index built over this content.</summary>
    public SpatialIndex Index { get; set; }

    public int EntityCount => Primitives.Count;

    // Built on first lookup, so a per-entity layer query is a dictionary hit instead of a scan of the layer list.
    private Dictionary<string, CadLayer> _byName;
    public CadLayer LayerByName(string name)
    {
        // The map is built on the first call and never rebuilt, so layers added to Layers after
        // that are not found.
        var lookup = _byName ??= BuildLayerLookup();
        // An unknown name gives null, not an exception.
        return lookup.TryGetValue(name, out var hit) ? hit : null;
    }

    private Dictionary<string, CadLayer> BuildLayerLookup()
    {
        var map = new Dictionary<string, CadLayer>();
        // Keys use the default case-sensitive comparer. If two layers share a name, the later one
        // wins.
        foreach (var l in Layers) map[l.Name] = l;
        return map;
    }

    public void RecomputeBounds()
    {
        // With no primitives, Bounds stays Aabb.Empty.
        var b = Aabb.Empty;
        foreach (var p in Primitives) b = b.Union(p.Bounds);
        Bounds = b;
    }

    /// <summary>Recompute the content box — primitives AND visuals — after the loader appends the decoration.</summary>
    public void RecomputeContentBounds()
    {
        var b = Aabb.Empty;
        foreach (var p in Primitives) b = b.Union(p.Bounds);
        foreach (var v in Visuals) b = b.Union(v.Bounds);
        ContentBounds = b;
    }
}
