/*
 * Supplies one consistent set of model inputs for the ETABS tests, so coordinates in the plans and
 * loads line up. Columns sit on the four grid intersections, beams run along grids 1 and 2 at L1,
 * the slab covers the grid rectangle, and the facade line load lies on the first beam. Every
 * property except Slabs is built once per instance. Slabs maps SlabPolygon again on every read, so
 * a change made to SlabPolygon shows up in later reads.
 */
using DorleVan.Builder.Elements.Adapters;
using DorleVan.Builder.Elements.Beams;
using DorleVan.Builder.Elements.Columns;
using DorleVan.Builder.Elements.Slabs;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.Tests.Etabs;

/// <summary>
/// A small building: two levels (GF at 0 m, L1 at 3 m), grids A-B by 1-2 (6 m by 5 m), four
/// 400 mm columns, two beams and a 200 mm slab with an opening at L1, a shear wall labelled P1,
/// C30 concrete, rebar, steel, load patterns and the usage, line load and temperature that go with them.
/// </summary>
internal sealed class SmallBuilding
{
    /// <summary>
    /// GF is the base; L1 has elevation and height 3, so the single story spans 0 to 3 m.
    /// </summary>
    public List<BuilderLevel> Levels { get; } = new()
    {
        new BuilderLevel { Name = "GF", Elevation = 0, IsBase = true },
        new BuilderLevel { Name = "L1", Elevation = 3, Height = 3 },
    };

    public List<BuilderGrid> XGrids { get; } = new()
    {
        new BuilderGrid { GridId = "A", Direction = GridDirection.X, Position = 0 },
        new BuilderGrid { GridId = "B", Direction = GridDirection.X, Position = 6 },
    };

    public List<BuilderGrid> YGrids { get; } = new()
    {
        new BuilderGrid { GridId = "1", Direction = GridDirection.Y, Position = 0 },
        new BuilderGrid { GridId = "2", Direction = GridDirection.Y, Position = 5 },
    };

    public List<ConcreteMaterial> Concrete { get; } = new() { new ConcreteMaterial { DorleVanName = "C30/37", EtabsName = "C30" } };
    public List<RebarMaterial> Rebar { get; } = new() { new RebarMaterial { DorleVanName = "B500", EtabsName = "A615Gr60", Fy = 420, Fu = 620 } };
    public List<SteelMaterial> Steel { get; } = new() { new SteelMaterial { DorleVanName = "S275", EtabsName = "S275" } };

    /// <summary>
    /// Corners in the order (0, 0), (6, 0), (6, 5), (0, 5) take ids col-0 to col-3. Each is mapped
    /// through ColumnMapper from a 400 by 400 rectangular column spanning GF to L1.
    /// </summary>
    public List<ColumnElement> Columns { get; } = new[] { (0.0, 0.0), (6.0, 0.0), (6.0, 5.0), (0.0, 5.0) }
        .Select((p, i) => ColumnMapper.ToColumnElement(new StructureColumn
        {
            Id = $"col-{i}", BaseLevelName = "GF", TopLevelName = "L1", Shape = ColumnShape.Rectangular,
            Width = 400, Depth = 400, X = p.Item1, Y = p.Item2,
        }))
        .ToList();

    /// <summary>
    /// beam-0 lies on grid 1 (y 0) and beam-1 on grid 2 (y 5), each 6 m long at L1 and 300 by 600.
    /// </summary>
    public List<BeamElement> Beams { get; } = new[] { (0.0, 0.0, 6.0, 0.0), (0.0, 5.0, 6.0, 5.0) }
        .Select((b, i) => new BeamElement
        {
            Identity = new() { InternalId = $"beam-{i}", LevelId = "L1" },
            Geometry = new() { StartX = b.Item1, StartY = b.Item2, EndX = b.Item3, EndY = b.Item4, WidthMm = 300, DepthMm = 600 },
        })
        .ToList();

    /// <summary>
    /// The wall runs along grid A from y 1 to y 4, between the corner columns at y 0 and y 5.
    /// </summary>
    public List<StructureWall> Walls { get; } = new()
    {
        new StructureWall { Id = "wall-1", StartX = 0, StartY = 1, EndX = 0, EndY = 4, ThicknessMm = 200,
            BaseLevelName = "GF", TopLevelName = "L1", WallLabel = "P1" },
    };

    public SlabPolygon SlabPolygon { get; } = new()
    {
        Id = "slab-1", LevelName = "L1", ThicknessMm = 200, UsageName = "Office", StructuralType = SlabStructuralType.RC,
        Points = new() { new(0, 0, 3), new(6, 0, 3), new(6, 5, 3), new(0, 5, 3) },
    };

    /// <summary>
    /// Each read builds a new list from a new mapping call, so two reads never return the same
    /// list.
    /// </summary>
    public List<SlabElement> Slabs => new() { SlabMapper.ToSlabElement(SlabPolygon) };

    /// <summary>
    /// The 1 m square opening lies inside the slab outline and names slab-1 as its parent.
    /// </summary>
    public List<SlabOpening> Openings { get; } = new()
    {
        new SlabOpening { Id = "open-1", LevelName = "L1", ParentSlabId = "slab-1",
            Points = new() { new(2, 2, 3), new(3, 2, 3), new(3, 3, 3), new(2, 3, 3) } },
    };

    /// <summary>
    /// TEMP is the only pattern of Temperature type, which is why the job test attempts exactly one
    /// temperature pattern.
    /// </summary>
    public List<LoadPatternDefinition> Patterns { get; } = new()
    {
        new() { Name = "DEAD", Type = "Dead" }, new() { Name = "SDL", Type = "Super Dead" },
        new() { Name = "LIVE", Type = "Live" }, new() { Name = "TEMP", Type = "Temperature" },
    };

    /// <summary>
    /// Office is the only usage and matches SlabPolygon.UsageName. It yields the SDL 1.5 and LIVE
    /// 2.5 area loads.
    /// </summary>
    public List<SlabUsageDefinition> Usages { get; } = new()
    {
        new() { Name = "Office", SuperDeadLoadKNPerM2 = 1.5, LiveLoadKNPerM2 = 2.5, SuperDeadLoadPatternName = "SDL", LiveLoadPatternName = "LIVE" },
    };

    public List<LineLoadDefinition> LineLoads { get; } = new()
    {
        new() { Name = "Facade", LoadPatternName = "SDL", Value = 7.5, Unit = "kN/m", Direction = "Gravity" },
    };

    public List<LineLoadPlacement> LineLoadPlacements { get; } = new()
    {
        new() { Name = "Facade A1-B1", LevelName = "L1", LineLoadDefinitionName = "Facade", StartX = 6, StartY = 0, EndX = 0, EndY = 0 },
    };

    /// <summary>
    /// Each BarArea is π d² / 4 rounded: 113 for 12 mm and 201 for 16 mm.
    /// </summary>
    public List<RebarSize> RebarSizes { get; } = new()
    {
        new() { BarId = "T12", BarDiameter = 12, BarArea = 113 }, new() { BarId = "T16", BarDiameter = 16, BarArea = 201 },
    };
}
