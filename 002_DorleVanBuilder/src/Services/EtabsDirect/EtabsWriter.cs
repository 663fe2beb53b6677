using System.Runtime.CompilerServices;
using ETABSv1;
using DorleVan.Builder.Elements.Beams;
using DorleVan.Builder.Elements.Columns;
using DorleVan.Builder.Elements.Slabs;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.Services.EtabsDirect;

/// <summary>
/// Plans and writes the base model every later step refers to: units (kN_m_C), the stories, the
/// grid lines and the materials. Frame, wall and slab sections are defined by the frame and area
/// steps, which give them their rebar and modifiers, so the base write only lists them.
/// </summary>
public static class EtabsWriter
{
    private const string GridSystemName = "G1";
    private const string GridLinesTable = "Grid Definitions - Grid Lines";
    private static readonly string[] GridLineFields =
        { "Name", "LineType", "ID", "Ordinate", "X1", "Y1", "X2", "Y2", "BubbleLoc", "Visible" };

    /// <summary>
    /// The base-model plan. Null element lists count as empty; the sections are those the frame
    /// and area planners name for these elements.
    /// </summary>
    public static BuilderModel BuildPlan(
        IReadOnlyList<BuilderLevel> levels,
        IReadOnlyList<BuilderGrid> xGrids,
        IReadOnlyList<BuilderGrid> yGrids,
        IReadOnlyList<ConcreteMaterial> concreteMaterials,
        IReadOnlyList<RebarMaterial> rebarMaterials,
        IReadOnlyList<SteelMaterial> steelMaterials,
        IReadOnlyList<ElementTypeMaterialSettings> materialAssignments,
        IReadOnlyList<ColumnElement>? columns,
        IReadOnlyList<BeamElement>? beams,
        IReadOnlyList<StructureWall>? structureWalls,
        IReadOnlyList<SlabElement>? slabs,
        IReadOnlyList<DrawnGrid>? drawnGrids)
    {
        var frames = EtabsDrawPlanner.BuildPlan(levels, concreteMaterials, rebarMaterials, materialAssignments,
            columns ?? Array.Empty<ColumnElement>(), beams ?? Array.Empty<BeamElement>());
        var areas = EtabsDirectPlanner.BuildPlan(levels, concreteMaterials, materialAssignments,
            structureWalls ?? Array.Empty<StructureWall>(), Array.Empty<RetainingWallElement>(),
            slabs ?? Array.Empty<SlabElement>());
        return new BuilderModel
        {
            Levels = levels.OrderBy(level => level.Elevation).ToList(),
            XGrids = xGrids,
            YGrids = yGrids,
            ConcreteMaterials = concreteMaterials,
            RebarMaterials = rebarMaterials,
            SteelMaterials = steelMaterials,
            ColumnSections = frames.ColumnSections,
            BeamSections = frames.BeamSections,
            WallSections = areas.WallSections,
            SlabSections = areas.SlabSections,
            DrawnGrids = drawnGrids ?? Array.Empty<DrawnGrid>(),
        };
    }

    /// <summary>
    /// Writes units, stories, grids and materials into the open model. With switchUnits the
    /// present units are set to kN_m_C when they differ; either way, units that do not read back
    /// as kN_m_C block the write (UnitsBlocked) before anything else is sent.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static void ExecuteWrite(object sapModel, BuilderModel plan, EtabsImportReport report, bool switchUnits)
    {
        var sap = (cSapModel)sapModel;
        if (!EnsureUnits(sap, report, switchUnits))
            return;

        WriteStories(sap, plan.Levels, report);
        WriteGrids(sap, plan, report);
        WriteMaterials(sap, plan, report);
        report.Log.Add($"Sections planned: {plan.ColumnSections.Count} column, {plan.BeamSections.Count} beam, "
            + $"{plan.WallSections.Count} wall, {plan.SlabSections.Count} slab — defined by the frame and area steps.");
    }

    /// <summary>Defines one rebar material (the frame step calls this for a required rebar missing from ETABS).</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static bool EnsureRebarMaterial(cSapModel sap, RebarMaterial material, List<string> log)
    {
        string name = MaterialName(material.EtabsName, material.DorleVanName);
        int[] rcs = DefineMaterial(sap, name, eMatType.Rebar, material.ElasticModulus, 0.3, material.ThermalCoeff,
            material.UnitWeight, (s, factor) => s.PropMaterial.SetORebar_1(name, material.Fy * factor,
                material.Fu * factor, 1.1 * material.Fy * factor, 1.1 * material.Fu * factor, 1, 1, 0.01, 0.09, -0.1,
                false, 0));
        log.Add($"  Rebar material '{name}': SetMaterial/SetMPIsotropic/SetWeightAndMass/SetORebar_1 rc=[{string.Join(",", rcs)}]");
        return rcs.All(rc => rc == 0);
    }

    private static bool EnsureUnits(cSapModel sap, EtabsImportReport report, bool switchUnits)
    {
        eUnits previous = sap.GetPresentUnits();
        report.PreviousUnitCode = (int)previous;
        report.PreviousUnitName = previous.ToString();
        if (previous != eUnits.kN_m_C && switchUnits)
            report.SetPresentUnitsRc = sap.SetPresentUnits(eUnits.kN_m_C);

        eUnits verified = sap.GetPresentUnits();
        report.VerifiedUnitCode = (int)verified;
        report.VerifiedUnitName = verified.ToString();
        report.Log.Add($"Units: {report.PreviousUnitName} ({report.PreviousUnitCode}) -> {report.VerifiedUnitName} ({report.VerifiedUnitCode}), SetPresentUnits rc={report.SetPresentUnitsRc}");
        if (verified != eUnits.kN_m_C)
        {
            report.UnitsBlocked = true;
            report.Errors.Add($"BLOCKED — ETABS units are {report.VerifiedUnitName} (code {report.VerifiedUnitCode}), not kN_m_C; nothing was written.");
            return false;
        }

        report.UnitLabel = verified.ToString();
        return true;
    }

    /// <summary>
    /// The lowest level is the base; every other level is a story whose height is its rise above
    /// the level below. The stories are read back and counted by name and elevation.
    /// </summary>
    private static void WriteStories(cSapModel sap, IReadOnlyList<BuilderLevel> levels, EtabsImportReport report)
    {
        var stories = levels.Skip(1).ToList();
        report.StoriesAttempted = stories.Count;
        if (stories.Count == 0)
        {
            report.Errors.Add("Stories: at least two Builder levels are needed (a base and one story) — none written.");
            return;
        }

        double baseElevation = levels[0].Elevation;
        string[] names = stories.Select(level => level.Name).ToArray();
        double[] heights = stories.Select((level, i) => level.Elevation - levels[i].Elevation).ToArray();
        bool[] isMaster = stories.Select(level => level.IsMasterStory).ToArray();
        string[] similarTo = stories.Select(level => level.SimilarTo).ToArray();
        bool[] spliceAbove = new bool[stories.Count];
        double[] spliceHeight = new double[stories.Count];
        int[] colors = new int[stories.Count];
        int rc = sap.Story.SetStories_2(baseElevation, stories.Count, ref names, ref heights, ref isMaster, ref similarTo,
            ref spliceAbove, ref spliceHeight, ref colors);
        report.StoryDiagLog.Add($"SetStories_2(base={baseElevation:F3}, count={stories.Count}) rc={rc}");

        int count = 0;
        string[] readNames = Array.Empty<string>();
        double[] elevations = Array.Empty<double>(), readHeights = Array.Empty<double>(), splice = Array.Empty<double>();
        bool[] master = Array.Empty<bool>(), spliced = Array.Empty<bool>();
        string[] similar = Array.Empty<string>();
        sap.Story.GetStories(ref count, ref readNames, ref elevations, ref readHeights, ref master, ref similar, ref spliced, ref splice);
        foreach (var story in stories)
        {
            int i = Array.FindIndex(readNames ?? Array.Empty<string>(), n => string.Equals(n, story.Name, StringComparison.OrdinalIgnoreCase));
            bool found = rc == 0 && i >= 0 && i < elevations.Length && Math.Abs(elevations[i] - story.Elevation) <= 1e-6;
            report.StoryDiagLog.Add($"  '{story.Name}' elev={story.Elevation:F3}: {(found ? "confirmed" : "NOT in ETABS")}");
            if (found)
                report.StoriesSucceeded++;
            else
                report.StoriesFailed++;
        }

        if (report.StoriesFailed > 0)
            report.Errors.Add($"Stories: {report.StoriesFailed} of {stories.Count} story(ies) not confirmed in ETABS (SetStories_2 rc={rc}).");
    }

    /// <summary>
    /// X and Y grids become grid lines of the one grid system; a blank or repeated id is skipped.
    /// Lines drawn on the plans go in as general lines between their two ends.
    /// </summary>
    private static void WriteGrids(cSapModel sap, BuilderModel plan, EtabsImportReport report)
    {
        var rows = new List<string[]>();
        var ids = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        void AddAxisGrid(BuilderGrid grid, string lineType)
        {
            string id = grid.GridId?.Trim() ?? "";
            if (id.Length == 0 || !ids.Add(id))
            {
                report.GridsSkipped++;
                report.GridDiagLog.Add($"Grid '{id}' ({lineType}) skipped — blank or repeated id.");
                return;
            }

            rows.Add(new[] { GridSystemName, lineType, id, LateralLoadTables.FormatInvariant(grid.Position), "", "", "", "", "End", "Yes" });
        }

        report.GridXAttempted = plan.XGrids.Count;
        report.GridYAttempted = plan.YGrids.Count;
        foreach (var grid in plan.XGrids)
            AddAxisGrid(grid, "X (Cartesian)");
        foreach (var grid in plan.YGrids)
            AddAxisGrid(grid, "Y (Cartesian)");
        int axisRows = rows.Count;
        foreach (var line in plan.DrawnGrids)
        {
            string id = string.IsNullOrWhiteSpace(line.Name) ? line.Id : line.Name.Trim();
            if (!ids.Add(id))
            {
                report.GridDiagLog.Add($"Drawn grid '{id}' skipped — repeated id.");
                continue;
            }

            rows.Add(new[] { GridSystemName, "General (Cartesian)", id, "", LateralLoadTables.FormatInvariant(line.X1), LateralLoadTables.FormatInvariant(line.Y1),
                LateralLoadTables.FormatInvariant(line.X2), LateralLoadTables.FormatInvariant(line.Y2), "End", "Yes" });
        }

        if (rows.Count == 0)
        {
            report.GridDiagLog.Add("No grid lines to write.");
            return;
        }

        bool written = EtabsTableEditor.TryWriteTable(sap, GridLinesTable, GridLineFields, rows, out _, out string error);
        report.GridDiagLog.Add($"{GridLinesTable}: {rows.Count} line(s) ({axisRows} X/Y, {rows.Count - axisRows} drawn) — "
            + (written ? "written and read back." : "FAILED: " + error));
        if (written)
        {
            report.GridsSucceeded = axisRows;
        }
        else
        {
            report.GridsFailed = axisRows;
            report.Errors.Add("Grids: " + error);
        }
    }

    /// <summary>
    /// Every concrete, rebar and steel material is defined under its ETABS name (else its
    /// DorleVan name). Builder strengths and moduli are in MPa and weights in kN/m³; ETABS takes
    /// kN/m², so stresses are scaled by the kN_m_C stress factor.
    /// </summary>
    private static void WriteMaterials(cSapModel sap, BuilderModel plan, EtabsImportReport report)
    {
        void Record(string kind, string name, int[] rcs)
        {
            report.MaterialsAttempted++;
            report.Log.Add($"{kind} material '{name}': rc=[{string.Join(",", rcs)}]");
            if (rcs.All(rc => rc == 0))
            {
                report.MaterialsSucceeded++;
                return;
            }

            report.MaterialsFailed++;
            report.Warnings.Add($"{kind} material '{name}' not fully defined in ETABS (rc=[{string.Join(",", rcs)}]).");
        }

        foreach (var concrete in plan.ConcreteMaterials)
        {
            string name = MaterialName(concrete.EtabsName, concrete.DorleVanName);
            Record("Concrete", name, DefineMaterial(sap, name, eMatType.Concrete, concrete.ElasticModulus,
                concrete.PoissonRatio, concrete.ThermalCoeff, concrete.UnitWeight,
                (s, factor) => s.PropMaterial.SetOConcrete_1(name, concrete.Fc * factor, false, 1, 2, 4, 0.002, 0.005,
                    -0.1, 0, 0, 0)));
        }

        foreach (var rebar in plan.RebarMaterials)
        {
            var log = new List<string>();
            bool defined = EnsureRebarMaterial(sap, rebar, log);
            report.MaterialsAttempted++;
            report.Log.AddRange(log);
            if (defined)
            {
                report.MaterialsSucceeded++;
            }
            else
            {
                report.MaterialsFailed++;
                report.Warnings.Add($"Rebar material '{MaterialName(rebar.EtabsName, rebar.DorleVanName)}' not fully defined in ETABS.");
            }
        }

        foreach (var steel in plan.SteelMaterials)
        {
            string name = MaterialName(steel.EtabsName, steel.DorleVanName);
            Record("Steel", name, DefineMaterial(sap, name, eMatType.Steel, steel.ElasticModulus, steel.PoissonRatio,
                steel.ThermalCoeff, steel.UnitWeight, (s, factor) => s.PropMaterial.SetOSteel_1(name, steel.Fy * factor,
                    steel.Fu * factor, 1.1 * steel.Fy * factor, 1.1 * steel.Fu * factor, 1, 1, 0.015, 0.11, 0.17, -0.1, 0)));
        }
    }

    /// <summary>
    /// SetMaterial, then the isotropic properties, the weight per volume and the type's own
    /// strengths; the return codes of all four calls, in that order.
    /// </summary>
    private static int[] DefineMaterial(cSapModel sap, string name, eMatType type, double elasticModulusMpa,
        double poisson, double thermalCoeff, double unitWeight, Func<cSapModel, double, int> setStrengths)
    {
        UnitSystem.TryGetUnitSystem((int)eUnits.kN_m_C, out var units);
        int setRc = sap.PropMaterial.SetMaterial(name, type, -1, "", "");
        if (setRc != 0)
            return new[] { setRc };
        return new[]
        {
            setRc,
            sap.PropMaterial.SetMPIsotropic(name, elasticModulusMpa * units.StressFactor, poisson, thermalCoeff, 0),
            sap.PropMaterial.SetWeightAndMass(name, 1, unitWeight * units.UnitWeightFactor),
            setStrengths(sap, units.StressFactor),
        };
    }

    private static string MaterialName(string etabsName, string dorleVanName)
        => string.IsNullOrWhiteSpace(etabsName) ? dorleVanName : etabsName;
}
