/*
 * Runs the ETABS Direct job end to end against one shared model object, in a fixed order. It
 * writes into a locked model, then writes with elements, then writes the base model alone. It then
 * drives the frame, area, load-pattern, line-load, slab-load and temperature steps with hand-built
 * plans. Finally it writes again into a model that now holds frames. Each step reads what earlier
 * steps left behind: stories, materials and patterns from the base write, and the frame and area
 * results that the load steps take as input. Write is the single entry into
 * ModelWriter.BuildModel, and List wraps the name-list calls that fill a ref array.
 */
using DorleVan.Builder.Elements.Beams;
using DorleVan.Builder.Elements.Columns;
using DorleVan.Builder.Elements.Slabs;
using DorleVan.Builder.Models;
using DorleVan.Builder.Services.EtabsDirect;
using ETABSv1;
using Xunit;

namespace DorleVan.Builder.Tests.Etabs;

/// <summary>
/// ETABS Direct against the ETABS API stand-in. The stand-in is one running instance per process
/// that starts empty, so the whole job is one ordered test.
/// </summary>
public class EtabsDirectJobTests
{
    /// <summary>
    /// Eight and ten values of 1.0, matching the ETABS API's eight frame and ten area modifier
    /// values. They are handed to the frame and area section records below.
    /// </summary>
    private static readonly double[] Ones8 = Enumerable.Repeat(1.0, 8).ToArray();
    private static readonly double[] Ones10 = Enumerable.Repeat(1.0, 10).ToArray();

    /// <summary>
    /// Writes the model with the building's levels, grids and materials, and with an empty
    /// element-type material list, no retaining walls and default modifier and diaphragm settings.
    /// When withElements is false, every element list is empty and openings is null. The mass
    /// source takes SDL at 1 and P-Delta takes DEAD at 1.2, which the table checks later read back.
    /// The base restraint fixes only UX, UY and UZ.
    /// </summary>
    private static ReportResult Write(SmallBuilding b, bool withElements)
    {
        var massSource = new MassSourceSettings();
        massSource.LoadPatternRows.Add(new MassSourceLoadPatternRow { LoadPattern = "SDL", Multiplier = 1 });
        var pDelta = new PDeltaSettings();
        pDelta.LoadPatternRows.Add(new PDeltaLoadPatternRow { LoadPattern = "DEAD", ScaleFactor = 1.2 });
        return ModelWriter.BuildModel(
            b.Levels, b.XGrids, b.YGrids, b.Concrete, b.Rebar, b.Steel, new List<ElementTypeMaterialSettings>(),
            withElements ? b.Columns : new List<ColumnElement>(), withElements ? b.Beams : new List<BeamElement>(),
            withElements ? b.Walls : new List<StructureWall>(), new List<RetainingWallElement>(),
            withElements ? b.Slabs : new List<SlabElement>(), b.Patterns, new PropertyModifierSettings(),
            slabUsageDefinitions: b.Usages, slabOpenings: withElements ? b.Openings : null,
            baseRestraint: new BaseRestraintSettings { UX = true, UY = true, UZ = true },
            diaphragm: new DiaphragmSettings(), pDelta: pDelta, massSource: massSource);
    }

    /// <summary>
    /// Calls a name-list reader with an empty array and returns the array the call leaves in its
    /// ref argument, so callers get the names without declaring a local.
    /// </summary>
    private static string[] List(Func<string[], string[]> read) => read(Array.Empty<string>());

    [Fact]
    public void WriteFullModel_RefusesLocked_StopsAtTheHiddenIdText_WritesTheBaseModel_AndRefusesANonEmptyModel()
    {
        // Every later assert reads back through this same SapModel, so state set by one step is
        // seen by the next.
        var sap = new Helper().GetObject("CSI.ETABS.API.ETABSObject").SapModel;
        var building = new SmallBuilding();
        // n only receives counts from the name-list calls; the test never asserts on it.
        int n = 0;

        // The lock is cleared right after the write, whatever the result, so every later step
        // finds the model unlocked.
        sap.SetModelIsLocked(true);
        var locked = Write(building, withElements: true);
        sap.SetModelIsLocked(false);
        Assert.True(locked.Blocked);

        // Both planners make short ids and user names by replacing a hidden substring of each
        // element id; hidden, it is empty, string.Replace refuses it and planning stops before
        // anything is sent.
        var withElements = Write(building, withElements: true);
        Assert.True(withElements.Blocked);
        Assert.Contains(withElements.Errors, e => e.Contains("ArgumentException") && e.Contains("oldValue"));
        // No story exists yet, which confirms the blocked write left the model untouched.
        Assert.Empty(List(a => { sap.Story.GetNameList(ref n, ref a); return a; }));

        // With no elements the base model, the loads and the settings go in; the base restraint
        // then finds no joint, which the run reports as its one error.
        var baseModel = Write(building, withElements: false);
        Assert.False(baseModel.Success);
        // Compares only the 26-character prefix "Base restraint NOT APPLIED". An error text
        // shorter than 26 characters would make the slice throw.
        Assert.Equal(new[] { "Base restraint NOT APPLIED" }, baseModel.Errors.Select(e => e[..26]));
        // The base level is listed as Base, not GF, with L1 above it.
        Assert.Equal(new[] { "Base", "L1" }, List(a => { sap.Story.GetNameList(ref n, ref a); return a; }));
        // Materials are written under their ETABS names, C30 and A615Gr60, not the names C30/37
        // and B500.
        Assert.Equal(new[] { "C30" }, List(a => { sap.PropMaterial.GetNameList(ref n, ref a, eMatType.Concrete); return a; }));
        Assert.Equal(new[] { "A615Gr60" }, List(a => { sap.PropMaterial.GetNameList(ref n, ref a, eMatType.Rebar); return a; }));
        Assert.Equal(new[] { "DEAD", "SDL", "LIVE", "TEMP" }, List(a => { sap.LoadPatterns.GetNameList(ref n, ref a); return a; }));
        // Four load cases for the four patterns.
        Assert.Equal(4, List(a => { sap.LoadCases.GetNameList(ref n, ref a, default); return a; }).Length);
        string[] tables = Array.Empty<string>(), tableNames = Array.Empty<string>();
        int[] importTypes = Array.Empty<int>();
        bool[] empty = Array.Empty<bool>();
        sap.DatabaseTables.GetAllTables(ref n, ref tables, ref tableNames, ref importTypes, ref empty);
        // Order() sorts the table keys so the check does not depend on the order the model returns
        // them in.
        Assert.Equal(new[] { "Diaphragm Definitions", "Grid Definitions - Grid Lines", "Mass Source Definition", "P-Delta Options" },
            tables.Order());
        // Four grid lines: the two X grids and the two Y grids of SmallBuilding, none drawn.
        Assert.Contains("Grid Definitions - Grid Lines: 4 line(s) (4 X/Y, 0 drawn) — written and read back.", baseModel.ReportText);
        Assert.Contains("Mass source: 1 row(s) in 'Mass Source Definition' — applied and read back", baseModel.ReportText);

        // The frame and area steps, given the plans the planners would give (columns split per
        // story, beams, wall quads per story band with their pier label, slab and opening), then
        // the line, slab and temperature loads on what they drew.
        var frames = new BuildResult();
        // Each column becomes one member from GF (z 0) to L1 (z 3) at its plan point, with section
        // C400 and label COL-id. Each beam runs at L1, z 3, between its own ends with section
        // B300X600. The element id fills both id fields, so these plans carry no shortened ids.
        var framePlan = new BuildPlan
        {
            Columns = building.Columns.Select(c => new FrameMemberSpec(c.Identity.InternalId, c.Identity.InternalId, "GF", "L1", 0, 3,
                c.Geometry.X, c.Geometry.Y, false, true, 400, 400, 0, 0, "C30", "C400", "COL-" + c.Identity.InternalId)).ToList(),
            Beams = building.Beams.Select(b => new BeamSpec(b.Identity.InternalId, b.Identity.InternalId, "L1", 3, b.Geometry.StartX,
                b.Geometry.StartY, b.Geometry.EndX, b.Geometry.EndY, 300, 600, "C30", "B300X600", "BM-" + b.Identity.InternalId,
                b.Geometry.StartX, b.Geometry.StartY, b.Geometry.EndX, b.Geometry.EndY)).ToList(),
            ColumnSections = new[] { new ColumnSection("C400", false, 400, 400, 0, "C30", Ones8) },
            BeamSections = new[] { new BeamSection("B300X600", 300, 600, "C30", Ones8) },
            ColRebarLonMat = "A615Gr60", ColRebarTiesMat = "A615Gr60", BeamRebarLonMat = "A615Gr60", BeamRebarStiMat = "A615Gr60",
        };
        // The frames result collects successes and errors here, and is passed on to the line-load
        // and temperature steps below.
        EtabsDrawPlanner.ExecuteDraw(sap, framePlan, frames, building.RebarSizes);
        var areas = new BuildReport();
        var slab = building.Slabs[0];
        // The slab area is the 6 by 5 m grid rectangle at z 3. The opening is the 1 m square from
        // (2, 2) to (3, 3) and names the slab's id as its parent. The wall runs along grid A from
        // y 1 to 4 under pier label P1.
        var areaPlan = new ModelPlan
        {
            WallSections = new[] { new AreaSection("W200", "Wall", 200, "C30", Ones10) },
            SlabSections = new[] { new AreaSection("S200", "Slab", 200, "C30", Ones10) },
            Walls = new[] { new EtabsWall("wall-1", "P1", "GF", "L1", 0, 3, 0, 1, 0, 4, false, "W200", "WALL1") },
            Slabs = new[] { new EtabsFloorArea(slab.Identity.InternalId, "L1", "L1", 3, new[] { 0.0, 6, 6, 0 }, new[] { 0.0, 0, 5, 5 }, true, "S200", "SLAB1") },
            Openings = new[] { new EtabsSlabOpening("open-1", slab.Identity.InternalId, "L1", 3, new[] { 2.0, 3, 3, 2 }, new[] { 2.0, 2, 3, 3 }, "S200", "OPEN1") },
        };
        EtabsDirectPlanner.ExecuteAreaDraw(sap, areaPlan, areas, building.RebarSizes);
        var patterns = new LoadResult();
        // WrittenPatternNames, filled by this call, is passed to every later load step.
        EtabsLoadWriter.ExecuteLoad(sap, EtabsLoadWriter.BuildLoadPlan(building.Patterns), patterns);
        var lineLoads = new LineLoadAssignResult();
        // Line loads are matched to framePlan.Beams. The Facade placement runs from (6, 0) to (0,
        // 0), reversed against beam-0, and still gives the one applied load asserted below.
        LineLoadPlanner.ApplyLineLoads(sap, LineLoadPlanner.PlanLineLoads(building.LineLoads, building.LineLoadPlacements, framePlan.Beams),
            frames, patterns.WrittenPatternNames, lineLoads);
        var slabLoads = new TemperatureApplyStats();
        // Slab loads come from the drawn slab area and the Office usage. That usage gives SDL 1.5
        // and LIVE 2.5, the two loads counted as applied below.
        SlabLoadAssigner.AssignSlabAreaLoads(sap, SlabLoadAssigner.BuildSlabLoadPlan(areaPlan.Slabs, building.Slabs, building.Usages),
            areas, patterns.WrittenPatternNames, slabLoads);
        var temperature = new ApplicationReport();
        // Default temperature settings. TEMP is the only Temperature-type pattern, hence one
        // pattern attempted.
        TemperatureLoadService.ApplyLoads(sap, TemperatureLoadService.BuildPlan(building.Patterns, new TemperatureLoadSettings()),
            frames, areas, patterns.WrittenPatternNames, temperature);

        Assert.Empty(frames.Errors.Concat(areas.Errors).Concat(slabLoads.Errors).Concat(temperature.Errors));
        // Four columns plus two beams make the six frame objects.
        Assert.Equal((4, 2, 6), (frames.ColumnsSucceeded, frames.BeamsSucceeded, sap.FrameObj.Count("")));
        Assert.Equal(new[] { "B300X600", "C400" }, List(a => { sap.PropFrame.GetNameList(ref n, ref a, eFramePropType.Rectangular); return a; }).Order());
        // Three area objects: the wall, the slab and the opening.
        Assert.Equal((1, 1, 1, 3), (areas.WallsSucceeded, areas.SlabsSucceeded, areas.SlabOpeningsSucceeded, sap.AreaObj.Count()));
        Assert.Equal(1, areas.PierLabelsAssigned);
        Assert.Equal(new[] { "P1" }, List(a => { sap.PierLabel.GetNameList(ref n, ref a); return a; }));
        Assert.Equal((1, 2), (lineLoads.Applied, slabLoads.Applied));
        // The six frames, the wall and the slab take the seeded temperature change, read back.
        Assert.Equal((1, 8), (temperature.PatternsAttempted, temperature.Applied));

        // A second base-only write into a model that already holds frames is refused, and the
        // frame count staying at six shows the refusal changed nothing.
        var again = Write(building, withElements: false);
        Assert.True(again.Blocked);
        Assert.Equal(6, sap.FrameObj.Count(""));
    }
}
