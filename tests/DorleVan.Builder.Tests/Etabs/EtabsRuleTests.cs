/*
 * Checks the pure planning rules behind the ETABS jobs. These cover wall-end snapping, short names
 * and column labels, unit factors, lateral-table column matching, slab and line load plans,
 * load-type codes, temperature plans, column reinforcement selection and export filtering. Each
 * test builds its inputs inline or from a fresh SmallBuilding and asserts on the plans, maps,
 * tallies and names returned, with no model object involved.
 */
using DorleVan.Builder.Models;
using DorleVan.Builder.Services;
using DorleVan.Builder.Services.ColumnReinforcement;
using DorleVan.Builder.Services.EtabsDirect;
using Xunit;
using static DorleVan.Builder.Services.EtabsDirect.LateralLoadTables;

namespace DorleVan.Builder.Tests.Etabs;

/// <summary>The rules the ETABS jobs rest on; none of these touches the ETABS stand-in.</summary>
public class EtabsRuleTests
{
    /// <summary>
    /// Builds a 200 mm wall from GF at 0 up to top (3 m by default), between (ax, ay) and (bx, by).
    /// The id also fills the second field, which holds the pier label in the job test, and the last
    /// name field.
    /// </summary>
    private static EtabsWall Wall(string id, double ax, double ay, double bx, double by, double top = 3)
        => new(id, id, "GF", "L1", 0, top, ax, ay, bx, by, false, "W200", id);

    [Fact]
    public void WallEnds_SnapToTheWallTheyMeet_AndNamesAndLabelsStayDistinct()
    {
        var sections = new[] { new AreaSection("W200", "Wall", 200, "C30", new double[10]) };
        var warnings = new List<string>();
        var walls = EtabsDirectPlanner.AdjustWallSegments(
            new List<EtabsWall> { Wall("a", 0, 0, 5, 0), Wall("b", 0, 0.2, 0, 4), Wall("c", 8, 0.2, 8, 4, top: 6) }, sections, warnings);
        // b's end lies 0.2 m from a's centreline (within both half-thicknesses + 0.05 m) and moves
        // onto the corner; c stands alone and keeps its ends.
        Assert.Equal((0.0, 0.0, 0.0, 4.0), (walls[1].StartXM, Math.Round(walls[1].StartYM, 9), walls[1].EndXM, walls[1].EndYM));
        Assert.Equal((8.0, 0.2), (walls[2].StartXM, walls[2].StartYM));
        var single = new List<EtabsWall> { Wall("a", 0, 0, 5, 0) };
        // With a single wall there is nothing to snap to, and the same list instance comes back
        // rather than a copy.
        Assert.Same(single, EtabsDirectPlanner.AdjustWallSegments(single, sections, warnings));

        // Section names that collide get a key-derived suffix, and names are cut to 60 characters.
        var names = new ShortNameRegistry();
        names.AddEntry("k1", "S");
        names.AddEntry("k2", "S");
        names.AddEntry("k3", new string('L', 70));
        Assert.NotEqual(names.GetShortName("k1"), names.GetShortName("k2"));
        Assert.All(new[] { "k1", "k2" }, k => Assert.StartsWith("S", names.GetShortName(k)));
        Assert.Equal(60, names.GetShortName("k3").Length);
        // An unknown key returns the given fallback instead of throwing.
        Assert.Equal("fallback", names.GetShortName("unknown", "fallback"));
        // Once names have been read, a further AddEntry throws InvalidOperationException, so all
        // entries have to be registered before the first lookup.
        Assert.Throws<InvalidOperationException>(() => names.AddEntry("k4", "T"));
        // Names that differ only past the cut collide as well.
        var cut = new ShortNameRegistry();
        cut.AddEntry("k1", new string('L', 60) + "A");
        cut.AddEntry("k2", new string('L', 60) + "B");
        Assert.NotEqual(cut.GetShortName("k1"), cut.GetShortName("k2"));

        // A column label adds the bar layout; a label that needs sanitising gets a hash suffix.
        var design = new ReinforcementDesign(false, "T16", 16, 12, 4, 4, "T10", 10, 0.015, true);
        Assert.Equal("C1T16D4X4TIET10", ColumnLabels.BuildColumnLabel("C1", design));
        // The hyphen in C1- forces sanitising: parts are joined with underscores and eight hex
        // digits are appended.
        Assert.Matches("^C1_T16D4X4TIET10_[0-9A-F]{8}$", ColumnLabels.BuildColumnLabel("C1-", design));
        // With the empty design the name comes back unchanged, hyphen included, and gets no hash
        // suffix.
        Assert.Equal("C1-", ColumnLabels.BuildColumnLabel("C1-", ReinforcementDesign.Empty));
    }

    [Fact]
    public void UnitFactors_FollowThePresentUnits_AndTheHiddenUnitNamesLeaveOnlyTheEmptyOne()
    {
        Assert.True(UnitSystem.TryGetUnitSystem(6, out var kNm));
        Assert.Equal((1.0, 0.001, 1000.0, 1.0), (kNm.LengthCoordFactor, kNm.LengthDimFactor, kNm.StressFactor, kNm.UnitWeightFactor));
        Assert.True(UnitSystem.TryGetUnitSystem(9, out var nmm));
        Assert.Equal((1000.0, 1.0, 1.0, 1e-6), (nmm.LengthCoordFactor, nmm.LengthDimFactor, nmm.StressFactor, nmm.UnitWeightFactor));
        // An unknown code returns false together with zero factors, so callers must check the
        // return value before multiplying by any factor.
        Assert.False(UnitSystem.TryGetUnitSystem(3, out var none));
        Assert.Equal(0, none.LengthDimFactor);

        // The table units are compared with hidden names, which are all empty: an empty unit
        // reads as the first (metres, factor 1) and every named unit is unknown.
        Assert.True(TryGetUnitFactor("  ", out double metres));
        Assert.Equal(1.0, metres);
        Assert.False(TryGetUnitFactor("mm", out double unknown));
        Assert.Equal(0, unknown);
    }

    [Fact]
    public void LateralTableColumns_AreFoundByKeyThenNameThenPart_ClaimedOnce_AndValuesCompareLoosely()
    {
        // fields are the table's field keys and display the matching headings, index for index.
        string[] fields = { "Name", "PeriodType", "UserT", "SsValue", "TopStory" };
        string[] display = { "Name", "Period Type", "User Period", "0.2 Sec Spectral Accel., Ss", "Top Story" };
        var specs = new[]
        {
            new AutoLateralFieldSpec("Period", new[] { "Period Type" }, "Program Calc"),
            new AutoLateralFieldSpec("Ss", new[] { "Spectral Accel" }, "1.5"),
            new AutoLateralFieldSpec("Height", new[] { "UserT" }, "3.5", LengthFromMetres: true),
            new AutoLateralFieldSpec("Again", new[] { "PeriodType" }, "x"),
            new AutoLateralFieldSpec("Name", new[] { "Name" }, "EQX", Required: false, WarnIfUnmapped: true),
            new AutoLateralFieldSpec("Missing", new[] { "Wind Speed" }, "30"),
        };

        // Traced: Period finds column 1 by its heading "Period Type", Ss finds column 3 because
        // "Spectral Accel" is part of that heading, and Height finds column 2 by the field key
        // UserT. Column 0 is passed as reserved, so Name cannot claim it.
        var map = MapSpecColumns(fields, display, specs, new[] { 0 }, new Dictionary<string, string> { ["UserT"] = "" });

        Assert.Equal(new Dictionary<string, int> { ["Period"] = 1, ["Ss"] = 3, ["Height"] = 2 }, map.ColumnBySpec);
        // ValueBySpec keeps the spec's value text, 3.5, even though Height is marked
        // LengthFromMetres.
        Assert.Equal("3.5", map.ValueBySpec["Height"]);
        // "Again" finds the column "Period" holds, "Missing" finds none; the reserved name column
        // only warns, since that spec is optional.
        Assert.Equal((2, 1), (map.Failures.Count, map.Unmapped.Count));

        // A candidate shorter than three characters is never matched as a part, and a part found
        // in two columns matches neither.
        Assert.False(FindColumnMatch(fields, display, new[] { "Ss" }, out _, out _));
        Assert.False(FindColumnMatch(new[] { "PeriodType", "SiteType" }, Array.Empty<string>(), new[] { "Type" }, out _, out _));
        // Thousands separators are dropped before the numbers are compared.
        Assert.True(ValuesMatch("1,000", "1000"));
        // 100 matches 100.00005 but 0 does not match 1e-8, so the allowed gap grows with the size
        // of the values rather than being one fixed amount.
        Assert.True(ValuesMatch("100", "100.00005"));
        Assert.False(ValuesMatch("0", "1e-8"));
        // Text compares ignore case and surrounding spaces; text never equals a number.
        Assert.True(ValuesMatch(" Yes ", "yes"));
        Assert.False(ValuesMatch("12", "Yes"));
    }

    [Fact]
    public void SlabLoads_TakeTheUsageTotals_AndRejectionsAreTalliedPerKindAndPattern()
    {
        var b = new SmallBuilding();
        // Slabs maps SlabPolygon afresh on each read; only this element's id is used below.
        var slab = b.Slabs[0];
        // s2 uses Roof, a usage defined only in the local list below.
        var noUsage = DorleVan.Builder.Elements.Adapters.SlabMapper.ToSlabElement(new SlabPolygon { Id = "s2", UsageName = "Roof" });
        var usages = new List<SlabUsageDefinition>(b.Usages)
        {
            new() { Name = "Roof", SuperDeadLoadKNPerM2 = 1, FinishLoadKNPerM2 = 0.5, SuperDeadLoadPatternName = " " },
        };
        // The coordinates are zeros because these asserts depend only on pairing area ids with
        // slabs.
        EtabsFloorArea Area(string id) => new(id, "L1", "L1", 3, new double[3], new double[3], true, "S200", "A-" + id);
        // Set before the slab is mapped inside the plan call, so the mapped slab carries the
        // padded, lower-case name. Office still matches it, which shows usage names are compared
        // trimmed and without regard to case.
        b.SlabPolygon.UsageName = " office ";

        var plan = SlabLoadAssigner.BuildSlabLoadPlan(
            new[] { Area(slab.Identity.InternalId), Area("s2"), Area("orphan") },
            new[] { DorleVan.Builder.Elements.Adapters.SlabMapper.ToSlabElement(b.SlabPolygon), noUsage }, usages);

        // Office gives SDL 1.5 and LIVE 2.5. Roof gives 1 + 0.5 = 1.5 under its fallback pattern
        // and has no live load. The orphan area, with no slab, gets nothing.
        Assert.Equal(new[] { ("SDL", 1.5), ("LIVE", 2.5), ("", 1.5) },
            plan.Assignments.Select(a => (a.EtabsLoadPatternName, a.ValueKnPerM2)));
        // The roof's blank super-dead pattern falls back to a hidden default, which is empty; the
        // area with no slab is warned about.
        Assert.Single(plan.PlanWarnings);

        // Three rejections: Live on S1 and on S2 under LIVE, and SDL on S1. Grouped by kind and
        // pattern they make two error lines, and the Live line reports 2 slabs with the first
        // slab's name, object id and return code.
        var tally = new SlabLoadAssigner.SlabAreaLoadRejectionTally();
        tally.Record("Live", "LIVE", "S1", "7", 1);
        tally.Record("Live", "LIVE", "S2", "8", 1);
        tally.Record("SDL", "SDL", "S1", "7", 2);
        var stats = new TemperatureApplyStats();
        tally.AppendErrorsTo(stats);
        Assert.Equal(3, tally.TotalRejections);
        Assert.Equal(2, stats.Errors.Count);
        Assert.Contains("on 2 slab(s) (first: 'S1' as ETABS object '7', rc=1)", stats.Errors[0]);
    }

    [Fact]
    public void DrawPlan_IsBuiltWhenAColumnIsListedTwice()
    {
        var b = new SmallBuilding();
        // A steel column is skipped with a warning before its id is shortened (hidden text).
        var steel = new DorleVan.Builder.Elements.Columns.ColumnElement
        {
            Identity = new() { InternalId = "col-s", LevelId = "GF" }, LevelSpan = new() { TopLevelId = "L1" }, ColumnSystem = ColumnSystem.Steel,
        };
        // The same steel column is passed twice. Planning completes anyway, and neither copy
        // reaches plan.Columns.
        var plan = EtabsDrawPlanner.BuildPlan(b.Levels, b.Concrete, b.Rebar, new List<ElementTypeMaterialSettings>(),
            new[] { steel, steel }, new List<DorleVan.Builder.Elements.Beams.BeamElement>());
        Assert.Empty(plan.Columns);
    }

    [Fact]
    public void LoadPlans_MapTypesToEtabsCodes_AndLineLoadsMatchBeamsEitherWay()
    {
        var plan = EtabsLoadWriter.BuildLoadPlan(new LoadPatternDefinition[]
        {
            new() { Name = "D", Type = "Dead" }, new() { Name = "E", Type = " EQ " }, new() { Name = "T", Type = "Temperature" },
            new() { Name = "X", Type = "Snow" },
        });
        // Type text is trimmed before mapping, so " EQ " maps like EQ. Only Dead gets a
        // self-weight multiplier of 1.
        Assert.Equal(new[] { (1, 1.0), (5, 0.0), (10, 0.0), (8, 0.0) }, plan.Patterns.Select(p => (p.EtabsTypeCode, p.SelfWtMult)));
        Assert.Single(plan.PlanWarnings);
        Assert.Equal(new[] { "D", "E", "T", "X" }, plan.Cases.Select(c => c.PatternName));
        // A null pattern list falls back to the two defaults, DEAD and LIVE.
        Assert.Equal(new[] { "DEAD", "LIVE" }, EtabsLoadWriter.BuildLoadPlan(null).Patterns.Select(p => p.Name));

        var beam = new BeamSpec("b1", "B1", "L1", 3, 0, 0, 6, 0, 300, 600, "C30", "B", "B1", 0, 0, 6, 0);
        var defs = new List<LineLoadDefinition>
        {
            new() { Name = "Wall", LoadPatternName = "SDL", Value = 2500, Unit = "N/m", Direction = " x " },
            new() { Name = "Odd", LoadPatternName = "SDL", Value = 1, Unit = "kg/m" },
        };
        // Level and definition names match regardless of case, and the first placement is reversed
        // and 0.00005 m off beam b1, yet it still matches. Its 2500 N/m becomes 2.5 kN/m. The
        // placement a metre off the beam and the kg/m one are dropped, which accounts for the two
        // warnings.
        var lines = LineLoadPlanner.PlanLineLoads(defs, new[]
        {
            new LineLoadPlacement { LevelName = "l1", LineLoadDefinitionName = "wall", StartX = 6, StartY = 0, EndX = 0, EndY = 0.00005 },
            new LineLoadPlacement { LevelName = "L1", LineLoadDefinitionName = "Wall", StartX = 0, StartY = 1, EndX = 6, EndY = 1 },
            new LineLoadPlacement { LevelName = "L1", LineLoadDefinitionName = "Odd" },
        }, new[] { beam });
        Assert.Equal(("b1", 2.5, 4), lines.Assignments.Select(a => (a.MatchedBeamDorleVanId, a.ValueKnPerM, a.EtabsDir)).Single());
        Assert.Equal(2, lines.PlanWarnings.Count);
        // An area load has no line value: it is skipped, not scaled.
        var area = LineLoadPlanner.PlanLineLoads(new List<LineLoadDefinition> { new() { Name = "Slab", LoadPatternName = "SDL", Value = 5, Unit = "kN/m²", Direction = "Gravity" } },
            new[] { new LineLoadPlacement { LevelName = "L1", LineLoadDefinitionName = "Slab", StartX = 0, StartY = 0, EndX = 6, EndY = 0 } }, new[] { beam });
        Assert.Empty(area.Assignments);

        // Pattern names are deduplicated without regard to case, so t+ is dropped with one
        // warning, while Type matching also ignores case. With default settings T+ gets 20 and T-
        // gets -20.
        var temperature = TemperatureLoadService.BuildPlan(
            new LoadPatternDefinition[] { new() { Name = "T+", Type = "temperature" }, new() { Name = "T-", Type = "Temperature" }, new() { Name = "t+", Type = "Temperature" } },
            new TemperatureLoadSettings());
        Assert.Equal(new[] { ("T+", 20.0), ("T-", -20.0) }, temperature.Assignments.Select(a => (a.EtabsLoadPatternName, a.TemperatureChange)));
        Assert.Single(temperature.PlanWarnings);
    }

    [Fact]
    public void ColumnRebar_IsSelectedFromTheStoredDesignOrRebuiltToTheRatio()
    {
        var bars = new[] { new BarSizeDefinition("T16", "T16", 16), new BarSizeDefinition("T20", "T20", 20) };
        var stored = new ReinforcementDesign(false, "T25", 25, 8, 3, 3, "T10", null, 0.02, true);
        var none = new Dictionary<string, int>();

        var reused = ReinforcementSelector.SelectReinforcement("G1", ColumnReinforcementShape.Square, 400, 400, false,
            new Dictionary<string, ReinforcementDesign> { ["G1"] = stored }, none, bars, 1.0, 40, "T10", 10);
        // The stored G1 design is reused as is, including T25 although bars lists only T16 and
        // T20. Only its missing tie diameter is filled with the given 10.
        Assert.Equal(stored with { TieDiameterMm = 10 }, reused);

        // 1 % of 400 x 600 needs 2400 mm²: the least excess is 12 T16 (2413 mm²), with more bars
        // along the deeper face.
        var rebuilt = ReinforcementSelector.SelectReinforcement("G2", ColumnReinforcementShape.Rectangular, 400, 600, false,
            new Dictionary<string, ReinforcementDesign>(), none, bars, 1.0, 40, "T10", 10);
        Assert.Equal(("T16", 12, true), (rebuilt.MainBarId, rebuilt.TotalBarCount, rebuilt.BarsAlongDepth > rebuilt.BarsAlongWidth));
        // 2413 / (400 × 600) is about 1.005 %, just over the 1 % asked for.
        Assert.True(rebuilt.ActualRatio >= 0.01);

        // The circular flag is true while the shape says Rectangular with depth 0; the result is
        // circular, sized on the 500 mm dimension.
        var round = ReinforcementSelector.SelectReinforcement("G3", ColumnReinforcementShape.Rectangular, 500, 0, true,
            new Dictionary<string, ReinforcementDesign>(), none, bars, 1.0, 40, "T10", 10);
        Assert.True(round.IsValid && round.IsCircular && round.TotalBarCount >= 4 && round.ActualRatio >= 0.01);
        // With nothing stored and no tie diameter given, the design comes back invalid.
        Assert.False(ReinforcementSelector.SelectReinforcement("G4", ColumnReinforcementShape.Square, 400, 400, false,
            new Dictionary<string, ReinforcementDesign>(), none, bars, 1.0, 40, "T10", null).IsValid);
    }

    [Fact]
    public void DatabaseExport_FiltersSheetsByGroup_AndResolvesMaterialsByName()
    {
        // With no group chosen the filter is null rather than an empty list.
        Assert.Null(EtabsExporter.BuildNameFilter(false, false, false));
        // Every sheet name of a group is hidden text, so any group keeps one (empty) name.
        Assert.Equal(new[] { "" }, EtabsExporter.BuildNameFilter(true, false, false, extraAR: true)!);

        // "COLUMN" finds the Column row, and its c30/37 matches C30/37 without regard to case,
        // resolving to the ETABS name C30. Beam has no row and gets C25, whose EtabsName is unset,
        // so its own name is used.
        var concrete = new List<ConcreteMaterial> { new() { DorleVanName = "C25" }, new() { DorleVanName = "C30/37", EtabsName = "C30" } };
        var settings = new List<ElementTypeMaterialSettings> { new("Column", "L", "T") { ConcreteMaterialName = "c30/37", Rebar1MaterialName = "B500" } };
        Assert.Equal("C30", EtabsExporter.ResolveConcreteMaterial(settings, "COLUMN", concrete));
        Assert.Equal("C25", EtabsExporter.ResolveConcreteMaterial(settings, "Beam", concrete));
        // With no settings and no concrete the fallback is 4000Psi.
        Assert.Equal("4000Psi", EtabsExporter.ResolveConcreteMaterial(null, "Beam", new List<ConcreteMaterial>()));
        // With the flag true the rebar name comes straight from the settings row, even though the
        // rebar list is empty. With it false, the default A615Gr60 is returned.
        Assert.Equal("B500", EtabsExporter.ResolveRebarMaterial(settings, "Column", true, new List<RebarMaterial>()));
        Assert.Equal("A615Gr60", EtabsExporter.ResolveRebarMaterial(settings, "Column", false, new List<RebarMaterial>()));
    }
}
