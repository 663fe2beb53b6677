using DorleVan.Builder.Models.Cad;
using DorleVan.Builder.Services.Cad;
using Xunit;

namespace DorleVan.Builder.Tests.Cad;

/// <summary>The plan's Import DXF job, as ImportDxf_Click runs it: parse, build the store in the confirmed unit,
/// cache it, then snap to it.</summary>
public class DxfImportTests
{
    private const string Blocks = """
        0 BLOCK
        2 BOX
        10 10
        20 0
        0 LINE
        8 WALLS
        10 10
        20 0
        11 110
        21 0
        0 ENDBLK
        """;

    // Two lines, an arc, a closed polyline whose third segment bulges into a semicircle, the block BOX (base point
    // 10,0) inserted at (5000, 0) twice as large and turned a quarter, and a solid hatch on the HATCH layer.
    private static readonly string Entities = $"""
        0 LINE
        5 1A
        8 WALLS
        10 0
        20 0
        11 1000
        21 0
        0 LINE
        8 WALLS
        10 1000
        20 0
        11 1000
        21 500
        0 ARC
        8 WALLS
        10 500
        20 500
        40 200
        50 0
        51 90
        0 LWPOLYLINE
        8 WALLS
        90 4
        70 1
        10 2000
        20 0
        10 3000
        20 0
        10 3000
        20 1000
        42 1
        10 2000
        20 1000
        0 INSERT
        8 WALLS
        2 BOX
        10 5000
        20 0
        41 2
        42 2
        50 90
        0 HATCH
        8 HATCH
        2 SOLID
        70 1
        91 1
        {DxfFiles.SquarePath(0, -1000, 500, -500)}
        75 0
        76 1
        """;

    [Fact]
    public void Dxf_imports_into_the_cached_store_with_its_layers_units_and_extents_and_snaps_to_an_endpoint()
    {
        var report = CadDxfImporter.ImportDxf(DxfFiles.Drawing(4, Entities, Blocks));

        Assert.Equal(CadUnit.Millimeters, report.DetectedUnit);
        Assert.Equal("AutoCad2000", report.DxfVersion);
        Assert.Equal((0, 0, 5000, 1500), Round(report.NativeBounds));
        Assert.Equal("functional=6, visual=1, simplified=0, unsupported=0 entity types, malformed=0", report.Summarize());

        var store = CadDxfImporter.BuildGeometryStore(report, report.DetectedUnit, CadPlacementMode.KeepOrigin,
            out double shiftX, out double shiftY);
        Assert.Equal((0.0, 0.0), (shiftX, shiftY));
        Assert.Equal((0, 0, 5, 1.5), Round(store.Bounds));
        Assert.Equal(new[] { "0", "WALLS", "HATCH" }, store.Layers.Select(l => l.Name));
        Assert.False(store.LayerByName("HATCH").IsVisible);
        Assert.Equal(8, store.LayerByName("WALLS").EntityCount);
        Assert.Equal(6, store.Primitives.OfType<CadLine>().Count());
        var semicircle = store.Primitives.OfType<CadArc>().Single(a => Math.Abs(a.Radius - 0.5) < 1e-9);
        Assert.Equal((2.5, 1.5), Round(semicircle.Midpoint));
        Assert.Contains(store.Primitives.OfType<CadLine>(), l => Round(l.A) == (5, 0) && Round(l.B) == (5, 0.2));
        Assert.IsType<CadVisualFill>(Assert.Single(store.Visuals));

        // The plan saves the store under the key of the state it has just written and reads it back on reload.
        string key = CadGeometryCache.ComputeCacheKey(report.FileHash, CadReferenceState.CurrentParserVersion,
            CadUnit.Millimeters, CadPlacementMode.KeepOrigin, shiftX, shiftY);
        CadGeometryCache.SaveGeometry(key, store);
        Assert.True(CadGeometryCache.TryLoadGeometry(key, out var cached));
        File.Delete(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
            "DORLEVAN", "Builder", "cad-cache", key + ".bin"));
        Assert.Equal(store.Primitives.Select(p => p.Kind), cached.Primitives.Select(p => p.Kind));
        Assert.Equal(Round(store.Bounds), Round(cached.Bounds));
        Assert.Equal("1A", cached.Primitives[0].SourceHandle);

        // Snapping as the plan does it: index candidates near the cursor, then the best-priority snap point.
        var mouse = new Vec2(5.01, 0.19);
        var near = cached.Index.Query(mouse, 0.15, p => p.Layer == "WALLS");
        var best = SnapCalculator.CollectSnapPoints(near, mouse, 0.05, null).OrderBy(s => s.Priority).First();
        Assert.Equal("END", best.Kind);
        Assert.Equal((5, 0.2), Round(best.Point));
    }

    [Fact]
    public void Dxf_in_centimetres_scales_to_world_metres_and_can_be_centred()
    {
        var report = CadDxfImporter.ImportDxf(DxfFiles.Drawing(5, """
            0 LINE
            8 WALLS
            10 0
            20 0
            11 250
            21 100
            """));
        Assert.Equal(CadUnit.Centimeters, report.DetectedUnit);

        var kept = CadDxfImporter.BuildGeometryStore(report, report.DetectedUnit, CadPlacementMode.KeepOrigin, out _, out _);
        var centred = CadDxfImporter.BuildGeometryStore(report, report.DetectedUnit, CadPlacementMode.CenterOnImportedBounds,
            out double shiftX, out double shiftY);

        Assert.Equal((2.5, 1), Round(((CadLine)kept.Primitives[0]).B));
        Assert.Equal((1.25, 0.5), (Math.Round(shiftX, 9), Math.Round(shiftY, 9)));
        Assert.Equal((-1.25, -0.5, 1.25, 0.5), Round(centred.Bounds));
    }

    [Fact]
    public void A_broken_entity_is_counted_as_malformed_and_the_rest_still_imports()
    {
        // An insert of a block the file does not define is counted as malformed.
        var report = CadDxfImporter.ImportDxf(DxfFiles.Drawing(4, """
            0 INSERT
            8 WALLS
            2 MISSING
            10 0
            20 0
            0 LINE
            8 WALLS
            10 0
            20 0
            11 10
            21 0
            """));
        Assert.Equal(1, report.MalformedByType["Insert"]);
        Assert.IsType<CadLine>(Assert.Single(report.NativePrimitives));
    }

    internal static (double, double) Round(Vec2 v) => (Math.Round(v.X, 9), Math.Round(v.Y, 9));

    internal static (double, double, double, double) Round(Aabb b) =>
        (Math.Round(b.MinX, 9), Math.Round(b.MinY, 9), Math.Round(b.MaxX, 9), Math.Round(b.MaxY, 9));
}
