/*
 * Checks the rules the DXF reference rests on, using a hand-built store and imported hatch
 * drawings. The rules are which layers show, how excluding layers rebuilds a store, what the
 * spatial index returns, and how hatches become visuals. Store builds the fixture: WALLS holds a
 * line and an arc, and GRID, off in the file, holds a circle and a text. Each test makes its own
 * store and CadReferenceState, so no test sees another's changes.
 */
using DorleVan.Builder.Models.Cad;
using DorleVan.Builder.Services.Cad;
using Xunit;
using static DorleVan.Builder.Tests.Cad.DxfImportTests;

namespace DorleVan.Builder.Tests.Cad;

/// <summary>The rules the DXF reference rests on: layer filtering, the spatial index and hatch conversion.</summary>
public class CadRuleTests
{
    private static CadGeometryStore Store()
    {
        var store = new CadGeometryStore();
        store.Layers.Add(new CadLayer { Name = "WALLS" });
        store.Layers.Add(new CadLayer { Name = "GRID", IsVisible = false });
        store.Primitives.Add(new CadLine(new Vec2(0, 0), new Vec2(100, 0)) { Layer = "WALLS" });
        store.Primitives.Add(new CadCircle(new Vec2(50, 50), 5) { Layer = "GRID" });
        store.Primitives.Add(new CadArc(new Vec2(90, 90), 5, 0, Math.PI / 2) { Layer = "WALLS" });
        store.Visuals.Add(new CadVisualText("A1", new Vec2(50, 60), 2, 0, 1) { Layer = "GRID" });
        // Bounds are computed before the index is built because the index is given store.Bounds.
        store.RecomputeBounds();
        store.Index = new SpatialIndex(store.Primitives, store.Bounds);
        return store;
    }

    [Fact]
    public void Layer_visibility_takes_removal_then_override_then_the_file_flag_and_exclusion_rebuilds_the_store()
    {
        var state = new CadReferenceState();
        var store = Store();
        var grid = store.LayerByName("GRID");
        // With no override, GRID takes the file flag, which is off. A layer the store does not
        // know, passed as null, counts as visible.
        Assert.False(LayerFilter.IsLayerVisible(state, grid, "GRID"));
        Assert.True(LayerFilter.IsLayerVisible(state, null, "UNKNOWN"));
        // An override in LayerVisibility beats the file flag.
        state.LayerVisibility["GRID"] = true;
        Assert.True(LayerFilter.IsLayerVisible(state, grid, "GRID"));
        // Removal beats the override, and the lowercase entry still hides GRID, so the name match
        // ignores case.
        state.RemovedLayers.Add("grid");
        Assert.False(LayerFilter.IsLayerVisible(state, grid, "GRID"));

        // An empty exclusion set returns the very same store, not a copy.
        Assert.Same(store, LayerFilter.ExcludeLayers(store, new HashSet<string>()));
        // Excluding GRID drops its circle and text but keeps both layer entries. The bounds shrink
        // to the line (x 0 to 100) and the arc's box (top at 95). The rebuilt index no longer
        // finds the circle at (50,50).
        var kept = LayerFilter.ExcludeLayers(store, state.RemovedLayers);
        Assert.Equal(2, kept.Layers.Count);
        Assert.All(kept.Primitives, p => Assert.Equal("WALLS", p.Layer));
        Assert.Empty(kept.Visuals);
        Assert.Equal((0, 0, 100, 95), Round(kept.Bounds));
        Assert.Empty(kept.Index.Query(new Vec2(50, 50), 6));
    }

    [Fact]
    public void Isolation_remembers_the_first_visibility_restores_it_and_is_dropped_when_its_layers_are_gone()
    {
        var state = new CadReferenceState { LayerVisibility = { ["GRID"] = false } };
        var names = new[] { "WALLS", "GRID", "TEXT" };

        // The first call hides WALLS and TEXT, and GRID was already off. The second call isolates
        // TEXT.
        LayerFilter.IsolateLayers(state, new[] { "GRID" }, names);
        LayerFilter.IsolateLayers(state, new[] { "TEXT" }, names);
        Assert.Equal(new[] { false, false, true }, names.Select(n => state.LayerVisibility[n]));

        // Clearing brings back the visibility from before the first isolation, so GRID is off
        // again.
        LayerFilter.ClearIsolation(state);
        Assert.Equal(new[] { true, false, true }, names.Select(n => LayerFilter.IsLayerVisible(state, null, n)));
        Assert.Empty(state.IsolatedLayers);

        // OLD is not a layer of the store, so ResetStaleIsolation drops this isolation, restores
        // visibility and writes a status message.
        LayerFilter.IsolateLayers(state, new[] { "OLD" }, names);
        LayerFilter.ResetStaleIsolation(state, Store());
        Assert.Empty(state.IsolatedLayers);
        Assert.True(state.LayerVisibility["GRID"]);
        Assert.Equal("Previous layer isolation cleared", state.ImportStatus);
    }

    [Fact]
    public void Spatial_index_returns_each_primitive_whose_box_meets_the_query_square_once()
    {
        var store = Store();
        var index = store.Index;

        // The long line lies in many cells but comes back once; the arc's box (90..95, 90..95) is too far.
        Assert.Equal(new CadEntityKind[] { CadEntityKind.Line, CadEntityKind.Circle },
            index.Query(new Vec2(50, 2), 44).Select(p => p.Kind));
        // A size of 2 around (97,97) spans 95 to 99 and just touches the arc's box at 95, so an
        // edge contact counts.
        Assert.Equal(CadEntityKind.Arc, Assert.Single(index.Query(new Vec2(97, 97), 2)).Kind);
        // The predicate leaves only the WALLS line of the two candidates.
        Assert.Single(index.Query(new Vec2(50, 2), 44, p => p.Layer == "WALLS"));
        Assert.Empty(index.Query(new Vec2(500, 500), 10));
        // A negative size finds nothing, even with its centre on the line.
        Assert.Empty(index.Query(new Vec2(50, 0), -1));
    }

    [Fact]
    public void Hatches_become_fills_clipped_pattern_lines_faint_fills_or_outlines()
    {
        // Builds one HATCH in colour 1 with the given paths and a single pattern line at angle 0
        // through the origin. Its offset (code 46) is the spacing.
        string Hatch(string layer, int solid, string paths, int pathCount, double spacing) => FormattableString.Invariant($"""
            0 HATCH
            8 {layer}
            62 1
            2 {(solid == 1 ? "SOLID" : "ANSI31")}
            70 {solid}
            91 {pathCount}
            {paths}
            75 0
            76 1
            52 0
            41 1
            77 0
            78 1
            53 0
            43 0
            44 0
            45 0
            46 {spacing}
            79 0
            """) + "\n";
        // A pattern square with a square hole; the same square with lines far too dense to draw; a solid square;
        // and a solid square with a second path of one vertex, which cannot be resolved.
        var report = CadDxfImporter.ImportDxf(DxfFiles.Drawing(4,
            Hatch("PAT", 0, DxfFiles.SquarePath(0, 0, 100, 100) + DxfFiles.SquarePath(40, 40, 60, 60), 2, 10)
            + Hatch("DENSE", 0, DxfFiles.SquarePath(0, 0, 100, 100), 1, 0.01)
            + Hatch("SOLID", 1, DxfFiles.SquarePath(0, 0, 10, 10), 1, 1)
            + Hatch("PART", 1, DxfFiles.SquarePath(0, 0, 10, 10) + "92 2\n72 0\n73 1\n93 1\n10 5\n20 5\n97 0", 2, 1)));
        List<CadVisual> On(string layer) => report.NativeVisuals.Where(v => v.Layer == layer).ToList();

        // Spacing 10 is drawn every 20, half a step in: y = 10, 30, 50, 70, 90; the line at 50 stops at the hole.
        var pattern = On("PAT").Cast<CadVisualPolyline>().ToList();
        // Both boundary paths come back as closed polylines. The open ones are the pattern
        // segments.
        Assert.Equal(2, pattern.Count(p => p.Closed));
        var lines = pattern.Where(p => !p.Closed).Select(p => (p.Points[0].Y, p.Points[0].X, p.Points[1].X)).ToList();
        Assert.Equal(new[] { (10.0, 0.0, 100.0), (30, 0, 100), (50, 0, 40), (50, 60, 100), (70, 0, 100), (90, 0, 100) },
            lines.Select(l => (Math.Round(l.Item1, 6), Math.Round(Math.Min(l.Item2, l.Item3), 6), Math.Round(Math.Max(l.Item2, l.Item3), 6)))
                .OrderBy(l => l));

        var dense = On("DENSE");
        Assert.Equal(2, dense.Count);
        Assert.True(((CadVisualPolyline)dense[0]).Closed);
        Assert.Equal(0x28FF0000u, dense[1].ColorArgb);

        // A solid hatch becomes one fill at alpha 0x60 that covers its interior.
        var solid = Assert.IsType<CadVisualFill>(Assert.Single(On("SOLID")));
        Assert.Equal(0x60FF0000u, solid.ColorArgb);
        Assert.True(solid.CoversPoint(new Vec2(5, 5)));

        // The one-vertex path cannot be resolved, so no fill is made. The hatch is only a closed
        // outline of the square that can be resolved.
        var part = Assert.IsType<CadVisualPolyline>(Assert.Single(On("PART")));
        Assert.True(part.Closed);
        Assert.Equal((0, 0, 10, 10), Round(part.Bounds));
    }
}
