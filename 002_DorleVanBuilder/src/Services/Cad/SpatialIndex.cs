using DorleVan.Builder.Models.Cad;

namespace DorleVan.Builder.Services.Cad;

/// <summary>
/// Coarse grid spatial index over <see cref="CadPrimitive"/> native bounds (document units). The cell size is derived
/// from the bounds diagonal and the primitive count, clamped to a sane range.
/// </summary>
public sealed class SpatialIndex
{
    private readonly Dictionary<long, List<int>> _cells = new();
    private readonly double _cell;
    private readonly double _ox;
    private readonly double _oy;
    private readonly IReadOnlyList<CadPrimitive> _prims;

    public double CellSize => _cell;

    public int PrimitiveCount => _prims.Count;

    public SpatialIndex(IReadOnlyList<CadPrimitive> primitives, Aabb bounds)
    {
        _prims = primitives;
        // Each side is floored at 1e-6 so a point-like or one-line drawing still gets a nonzero
        // span and cell size.
        double w = Math.Max(bounds.Width, 1e-6);
        double h = Math.Max(bounds.Height, 1e-6);
        double span = Math.Sqrt(w * w + h * h);
        int n = Math.Max(primitives.Count, 1);
        // The cell size aims for about one primitive per cell along the diagonal, e.g. 300×400
        // bounds give span 500, and 100 primitives give cell 50.
        double density = span / Math.Max(Math.Sqrt(n), 1.0);
        // The negated comparison also catches NaN, which no ordinary comparison would reject.
        if (!(density > 0) || double.IsInfinity(density)) density = 1.0;
        // Caps the cell count at about 4096 cells along the diagonal, and keeps the cell no larger
        // than the whole drawing.
        density = Math.Clamp(density, Math.Max(span / 4096.0, 1e-4), Math.Max(span, 1e-3));
        _cell = density;
        // Empty bounds put the grid origin at 0,0.
        _ox = bounds.IsEmpty ? 0 : bounds.MinX;
        _oy = bounds.IsEmpty ? 0 : bounds.MinY;
        for (int i = 0; i < primitives.Count; i++) Insert(i, primitives[i].Bounds);
    }

    private int CellX(double x) => (int)Math.Floor((x - _ox) / _cell);
    private int CellY(double y) => (int)Math.Floor((y - _oy) / _cell);

    /// <summary>
    /// The cast to uint stops a negative cy from sign-extending into the cx half of the key.
    /// </summary>
    private static long Key(int cx, int cy) => ((long)cx << 32) ^ (uint)cy;

    private void Insert(int idx, Aabb b)
    {
        // Empty-bounds primitives are never indexed, so Query never returns them.
        if (b.IsEmpty) return;
        int minX = CellX(b.MinX), maxX = CellX(b.MaxX);
        int minY = CellY(b.MinY), maxY = CellY(b.MaxY);
        for (int ix = minX; ix <= maxX; ix++)
        for (int iy = minY; iy <= maxY; iy++)
        {
            long k = Key(ix, iy);
            // A primitive goes into every cell its bounds touch, so it can appear in many lists.
            if (!_cells.TryGetValue(k, out var list)) { list = new List<int>(4); _cells[k] = list; }
            list.Add(idx);
        }
    }

    /// <summary>
    /// Candidate primitives whose bounds intersect the axis-aligned square of the given half-size around
    /// <paramref name="center"/> in document-unit space (may contain false positives; caller applies exact hit test).
    /// </summary>
    public List<CadPrimitive> Query(Vec2 center, double radiusDocUnits, Func<CadPrimitive, bool>? accept = null)
    {
        var results = new List<CadPrimitive>();
        // A negative radius makes min exceed max, so nothing is scanned and the result is empty.
        int minX = CellX(center.X - radiusDocUnits), maxX = CellX(center.X + radiusDocUnits);
        int minY = CellY(center.Y - radiusDocUnits), maxY = CellY(center.Y + radiusDocUnits);
        // Test AABB for primitive bounds intersection
        var seen = new HashSet<int>();
        double r = radiusDocUnits;
        Aabb query = new(center.X - r, center.Y - r, center.X + r, center.Y + r);
        for (int ix = minX; ix <= maxX; ix++)
        for (int iy = minY; iy <= maxY; iy++)
        {
            if (!_cells.TryGetValue(Key(ix, iy), out var list)) continue;
            foreach (int i in list)
            {
                // Dedups primitives spanning several cells; the bounds test does not depend on
                // which cell it came from.
                if (!seen.Add(i)) continue;
                var p = _prims[i];
                if (!p.Bounds.Intersects(query)) continue;
                if (accept != null && !accept(p)) continue;
                results.Add(p);
            }
        }
        return results;
    }
}
