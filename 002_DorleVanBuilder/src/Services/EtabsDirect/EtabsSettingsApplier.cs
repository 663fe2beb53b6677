using System.Runtime.CompilerServices;
using ETABSv1;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.Services.EtabsDirect;

/// <summary>
/// Writes the Builder's analysis settings into the model through the ETABS database tables:
/// diaphragms (and their assignment to the drawn slabs), the mass source and the P-Delta
/// options. Each step logs into the frame result, where the report picks its lines up; a table
/// ETABS does not take is an error there. Missing settings skip the step with a log line.
/// </summary>
public static class EtabsSettingsApplier
{
    private const string DiaphragmTable = "Diaphragm Definitions";
    private static readonly string[] DiaphragmFields = { "Name", "Rigidity" };
    private const string AreaDiaphragmTable = "Area Assignments - Diaphragms";
    private static readonly string[] AreaDiaphragmFields = { "Story", "Label", "UniqueName", "Diaphragm" };
    private const string MassSourceTable = "Mass Source Definition";
    private static readonly string[] MassSourceFields =
        { "Name", "IsDefault", "IncludeElements", "IncludeAddedMass", "IncludeLoads", "IncludeLateral",
          "IncludeVertical", "LumpMass", "LoadPattern", "Multiplier" };
    private const string PDeltaTable = "P-Delta Options";
    private static readonly string[] PDeltaFields = { "Method", "RelTolerance", "LoadPattern", "ScaleFactor" };

    /// <summary>
    /// Defines every diaphragm (the settings' primary one when it has no list) and assigns each
    /// drawn slab the diaphragm of its story: the story's assignment, else the primary one; an
    /// assignment with an empty name leaves that story's slabs without a diaphragm.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void ApplyDiaphragms(object sapModel, DiaphragmSettings? settings, ModelPlan areaPlan,
        BuildReport areaResult, BuildResult log)
    {
        if (settings == null)
        {
            log.LogEntries.Add("  Diaphragm: no Builder diaphragm settings — none defined or assigned.");
            return;
        }

        var sap = (cSapModel)sapModel;
        settings.EnsurePrimaryDefinition();
        var definitionRows = settings.Definitions.Select(d => new[] { d.Name, d.Rigidity == DiaphragmRigidity.SemiRigid ? "Semi-Rigid" : "Rigid" }).ToList();
        if (!WriteTable(sap, DiaphragmTable, DiaphragmFields, definitionRows, "Diaphragm definitions", log))
            return;

        var byStory = new Dictionary<string, string>(StringComparer.Ordinal);
        foreach (var assignment in settings.StoryAssignments)
            byStory.TryAdd(assignment.StoryName, assignment.DiaphragmName?.Trim() ?? "");
        var assignmentRows = new List<string[]>();
        foreach (var slab in areaPlan.Slabs)
        {
            if (!areaResult.SlabObjectMap.TryGetValue(slab.DorleVanId, out var area) || string.IsNullOrEmpty(area))
                continue;
            string diaphragm = byStory.TryGetValue(slab.LevelName, out var name) ? name : settings.Definitions[0].Name;
            if (diaphragm.Length > 0)
                assignmentRows.Add(new[] { slab.LevelName, slab.EtabsUserName, area, diaphragm });
        }

        if (assignmentRows.Count == 0)
            log.LogEntries.Add("  Diaphragm: no drawn slab to assign.");
        else
            WriteTable(sap, AreaDiaphragmTable, AreaDiaphragmFields, assignmentRows, "Diaphragm assignments", log);
    }

    /// <summary>
    /// Writes the mass source from elements and from the listed load patterns times their
    /// multipliers; a pattern the load step did not write is left out with a warning.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void ApplyMassSource(object sapModel, MassSourceSettings? settings, IReadOnlyList<string> writtenPatterns,
        BuildResult log)
    {
        if (settings == null)
        {
            log.LogEntries.Add("  Mass source: no Builder mass source settings — ETABS default kept.");
            return;
        }

        var patterns = WrittenRows(settings.LoadPatternRows.Select(r => (r.LoadPattern, r.Multiplier)), writtenPatterns, "Mass source", log);
        string[] Row(string pattern, string multiplier) => new[]
        {
            settings.Name, "Yes", "Yes", "No",
            patterns.Count > 0 ? "Yes" : "No", Flag(settings.IncludeLateralMass), Flag(settings.IncludeVerticalMass),
            Flag(settings.LumpLateralMassAtStoryLevels), pattern, multiplier,
        };
        var rows = patterns.Count > 0
            ? patterns.Select(p => Row(p.Pattern, LateralLoadTables.FormatInvariant(p.Factor))).ToList()
            : new List<string[]> { Row("", "") };
        WriteTable((cSapModel)sapModel, MassSourceTable, MassSourceFields, rows, "Mass source", log);
    }

    /// <summary>
    /// Writes the P-Delta method and tolerance; the iterative method also takes the listed load
    /// patterns (those the load step wrote) with their scale factors.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void ApplyPDelta(object sapModel, PDeltaSettings? settings, IReadOnlyList<string> writtenPatterns,
        BuildResult log)
    {
        if (settings == null)
        {
            log.LogEntries.Add("  P-Delta: no Builder P-Delta settings — ETABS default kept.");
            return;
        }

        bool iterative = settings.Method == PDeltaMethod.IterativeBasedOnLoads;
        string method = iterative ? "Iterative - Based on Loads" : "None";
        string tolerance = LateralLoadTables.FormatInvariant(settings.RelativeConvergenceTolerance);
        var patterns = iterative
            ? WrittenRows(settings.LoadPatternRows.Select(r => (r.LoadPattern, r.ScaleFactor)), writtenPatterns, "P-Delta", log)
            : new List<(string Pattern, double Factor)>();
        if (iterative && patterns.Count == 0)
        {
            log.Errors.Add("P-Delta: the iterative method needs at least one written load pattern — P-Delta options not written.");
            return;
        }

        var rows = patterns.Count > 0
            ? patterns.Select(p => new[] { method, tolerance, p.Pattern, LateralLoadTables.FormatInvariant(p.Factor) }).ToList()
            : new List<string[]> { new[] { method, tolerance, "", "" } };
        WriteTable((cSapModel)sapModel, PDeltaTable, PDeltaFields, rows, "P-Delta", log);
    }

    private static List<(string Pattern, double Factor)> WrittenRows(
        IEnumerable<(string Pattern, double Factor)> rows, IReadOnlyList<string> writtenPatterns, string step, BuildResult log)
    {
        var written = new HashSet<string>(writtenPatterns, StringComparer.OrdinalIgnoreCase);
        var kept = new List<(string Pattern, double Factor)>();
        foreach (var (pattern, factor) in rows)
        {
            string name = pattern?.Trim() ?? "";
            if (written.Contains(name))
                kept.Add((name, factor));
            else
                log.Warnings.Add($"{step}: load pattern '{name}' was not written to ETABS — left out.");
        }
        return kept;
    }

    private static bool WriteTable(cSapModel sap, string table, string[] fields, List<string[]> rows, string step, BuildResult log)
    {
        bool written = EtabsTableEditor.TryWriteTable(sap, table, fields, rows, out _, out string error);
        log.LogEntries.Add($"  {step}: {rows.Count} row(s) in '{table}' — {(written ? "applied and read back" : "FAILED: " + error)}");
        if (!written)
            log.Errors.Add($"{step}: '{table}' was not applied ({error}).");
        return written;
    }

    private static string Flag(bool value) => value ? "Yes" : "No";
}
