using System.Runtime.CompilerServices;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.Services.EtabsDirect;

/// <summary>A resolved assignment ready for the executor.</summary>
public sealed record LineLoadAssignment(
    string LoadDefinitionName,
    string LoadPatternName,
    double ValueKnPerM,
    int EtabsDir,
    string MatchedBeamDorleVanId,
    string MatchedBeamLabel,
    string LevelName);

/// <summary>
/// Resolves <see cref="LineLoadPlacement"/> entries to written beams and plans the
/// corresponding <c>FrameObj.SetLoadDistributed</c> calls.
/// </summary>
/// <remarks>
/// <para><b>Matching criteria</b> (all must pass):</para>
/// <list type="number">
/// <item>Same <c>LevelName</c> (case-insensitive).</item>
/// <item>The placement's start/end points match one of the beam's
///   <c>AsDrawnStart*/AsDrawnEnd*</c> values, accepting either orientation (start/end swap).
///   Tolerance is 0.0001 m.</item>
/// </list>
/// <para>
/// If multiple beams match the same placement geometry, the placement is skipped and a
/// warning is recorded.
/// </para>
/// </remarks>
public static class LineLoadPlanner
{
    /// <summary>Geometry tolerance in metres.</summary>
    private const double GeomTol = 0.0001;

    /// <summary>
    /// Resolves a <paramref name="placements"/> collection against the written beams in
    /// <paramref name="beams"/> and returns a <see cref="LineLoadPlan"/>.
    /// </summary>
    public static LineLoadPlan PlanLineLoads(
        IReadOnlyList<LineLoadDefinition> definitions,
        IEnumerable<LineLoadPlacement> placements,
        IReadOnlyList<BeamSpec> beams)
    {
        var assignments = new List<LineLoadAssignment>();
        var warnings = new List<string>();

        foreach (var placement in placements)
        {
            // Find the matching line-load definition by name.
            var def = definitions.FirstOrDefault(d =>
                string.Equals(d.Name, placement.LineLoadDefinitionName, StringComparison.OrdinalIgnoreCase));

            // If several definitions share a name ignoring case, the first in list order wins.
            if (def is null)
            {
                warnings.Add($"LineLoadPlacement '{placement.Name}': no LineLoadDefinition named '{placement.LineLoadDefinitionName}' — skipped.");
                continue;
            }

            // Convert magnitude to kN/m regardless of stored unit.
            double valueKnPerM;
            // A null Unit defaults to kN/m, but a whitespace-only Unit trims to empty and is
            // reported as unrecognised.
            string loadUnit = def.Unit?.Trim() ?? "kN/m";
            if (string.Equals(loadUnit, "kN/m", StringComparison.OrdinalIgnoreCase))
            {
                valueKnPerM = def.Value;
            }
            else if (string.Equals(loadUnit, "N/m", StringComparison.OrdinalIgnoreCase))
            {
                // For example, 2500 N/m becomes 2.5 kN/m.
                valueKnPerM = def.Value / 1000.0;
            }
            else if (string.Equals(loadUnit, "kN/m²", StringComparison.OrdinalIgnoreCase))
            {
                warnings.Add($"LineLoadDefinition '{def.Name}': Unit '{loadUnit}' is an area load and cannot be applied as a line load — skipped.");
                continue;
            }
            else
            {
                warnings.Add($"LineLoadDefinition '{def.Name}': unrecognised Unit '{loadUnit}' — skipped.");
                continue;
            }

            // Map direction string → ETABS load direction int.
            string dir = def.Direction?.Trim() ?? "Gravity";
            // A null Direction defaults to Gravity, and matching ignores case after trimming, so "
            // x " maps to 4.
            int etabsDir;
            // All three spellings map to the same direction code.
            if (string.Equals(dir, "Gravity",        StringComparison.OrdinalIgnoreCase) ||
                string.Equals(dir, "GravityNegative", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(dir, "Global_Z",        StringComparison.OrdinalIgnoreCase))
            {
                etabsDir = 10; // Gravity
            }
            else if (string.Equals(dir, "X", StringComparison.OrdinalIgnoreCase))
            {
                etabsDir = 4;  // Global_X
            }
            else if (string.Equals(dir, "Y", StringComparison.OrdinalIgnoreCase))
            {
                etabsDir = 5;  // Global_Y
            }
            else
            {
                warnings.Add($"LineLoadDefinition '{def.Name}': unrecognised Direction '{dir}' — skipped.");
                continue;
            }

            // Match placement geometry to a written beam.
            double ps = placement.StartX, psy = placement.StartY;
            double pe = placement.EndX,   pey = placement.EndY;

            // Either orientation matches, so a beam drawn (0,0)-(6,0) also matches a placement
            // given as (6,0)-(0,0).
            var matches = beams.Where(f =>
                string.Equals(f.LevelName, placement.LevelName, StringComparison.OrdinalIgnoreCase) &&
                ((NearEqual(f.AsDrawnStartXM, ps)  && NearEqual(f.AsDrawnStartYM, psy) &&
                  NearEqual(f.AsDrawnEndXM,   pe)  && NearEqual(f.AsDrawnEndYM,   pey)) ||
                 // Swapped orientation: start↔end reversed.
                 (NearEqual(f.AsDrawnStartXM, pe)  && NearEqual(f.AsDrawnStartYM, pey) &&
                  NearEqual(f.AsDrawnEndXM,   ps)  && NearEqual(f.AsDrawnEndYM,   psy)))
            ).ToList();

            // A placement with no match records a warning and adds no assignment.
            if (matches.Count == 0)
            {
                warnings.Add(
                    $"LineLoadPlacement (def='{def.Name}', level='{placement.LevelName}', " +
                    $"({ps:0.###},{psy:0.###})-({pe:0.###},{pey:0.###})): no matching beam found — " +
                    $"ensure the placement lies along a beam centreline and the level name matches.");
            }
            else if (matches.Count > 1)
            {
                // Two beams at the same coordinates on one level both match, and neither gets the
                // load, because no match is picked.
                warnings.Add(
                    $"LineLoadPlacement (def='{def.Name}', level='{placement.LevelName}'): {matches.Count} beams match " +
                    $"({ps:0.###},{psy:0.###})-({pe:0.###},{pey:0.###}) — ambiguous, skipped.");
            }
            else
            {
                var beam = matches[0];
                assignments.Add(new LineLoadAssignment(
                    def.Name,
                    def.LoadPatternName,
                    valueKnPerM,
                    etabsDir,
                    beam.DorleVanId,
                    beam.Label,
                    placement.LevelName));
            }
        }

        // Planning-stage skips go into PlanWarnings, and apply-stage skips go into the result's
        // Warnings.
        return new LineLoadPlan
        {
            Assignments = assignments,
        }.WithPlanWarnings(warnings);
    }

    /// <summary>
    /// Executes an already-computed <see cref="LineLoadPlan"/> against the live ETABS
    /// model and records aggregated counts in <paramref name="result"/>.
    /// <para>
    /// <b>Must</b> be called AFTER the beams have been written (so the beam object map of
    /// <paramref name="frameResult"/> is populated) and AFTER the load patterns have been written.
    /// Assignments whose load pattern is not in <paramref name="existingLoadPatternNames"/> or whose
    /// beam was not drawn are skipped.
    /// </para>
    /// </summary>
    public static void ApplyLineLoads(
        object sapModel,
        LineLoadPlan plan,
        BuildResult frameResult,
        IReadOnlyList<string> existingLoadPatternNames,
        LineLoadAssignResult result)
    {
        // Returns before sapModel is touched, so an empty plan never casts to the ETABS interface
        // and all counters stay zero.
        if (plan.Assignments.Count == 0)
        {
            result.LogEntries.Add("LineLoads: no assignments planned — nothing to apply.");
            return;
        }

        AssignLineLoadsCore(sapModel, plan, frameResult, existingLoadPatternNames, result);
    }

    /// <summary>
    /// Kept out of line so that only compiling this method needs the ETABSv1 types, and the early
    /// return above never requires them.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void AssignLineLoadsCore(
        object sapModel,
        LineLoadPlan plan,
        BuildResult frameResult,
        IReadOnlyList<string> existingLoadPatternNames,
        LineLoadAssignResult result)
    {
        // Throws InvalidCastException if sapModel is not a cSapModel.
        var model = (ETABSv1.cSapModel)sapModel;
        var log = result.LogEntries;
        // Pattern names match ignoring case, the same way definitions match during planning.
        var knownPatterns = new HashSet<string>(existingLoadPatternNames, StringComparer.OrdinalIgnoreCase);

        foreach (var a in plan.Assignments)
        {
            // After the loop, Attempted equals Applied + Skipped + Failed.
            result.Attempted++;

            if (!knownPatterns.Contains(a.LoadPatternName))
            {
                result.Skipped++;
                result.Warnings.Add(
                    $"LineLoad '{a.LoadDefinitionName}': pattern '{a.LoadPatternName}' not found in written patterns — skipped.");
                log.Add($"  LineLoad '{a.LoadDefinitionName}': SKIPPED — pattern '{a.LoadPatternName}' missing.");
                continue;
            }

            // An empty mapped frame name is treated the same as a beam that was not drawn.
            if (!frameResult.BeamObjectMap.TryGetValue(a.MatchedBeamDorleVanId, out var frameName) ||
                string.IsNullOrEmpty(frameName))
            {
                result.Skipped++;
                result.Warnings.Add(
                    $"LineLoad '{a.LoadDefinitionName}': beam '{a.MatchedBeamLabel}' (id={a.MatchedBeamDorleVanId}) " +
                    $"not in BeamObjectMap — may not have been drawn.");
                log.Add("  LineLoad '" + a.LoadDefinitionName + "': SKIPPED — beam not in BeamObjectMap.");
                continue;
            }

            // Relative distances 0 to 1 with equal end values give a uniform load over the whole
            // beam. The flag after "Global" marks the distances as relative. The next flag, false,
            // adds to loads already on the frame, so two assignments to one beam and pattern add
            // up.
            int rc = model.FrameObj.SetLoadDistributed(
                frameName,
                a.LoadPatternName,
                1,                          // MyType = force per unit length
                a.EtabsDir,
                0.0,
                1.0,
                a.ValueKnPerM,
                a.ValueKnPerM,
                "Global",
                true,
                false,
                ETABSv1.eItemType.Objects);

            // Logged before rc is checked, so failed calls also appear with their return code.
            log.Add(
                $"  LineLoad '{a.LoadDefinitionName}' → beam '{frameName}' " +
                $"pat='{a.LoadPatternName}' dir={a.EtabsDir} val={a.ValueKnPerM:G4}kN/m rc={rc}");

            // A nonzero code is counted rather than thrown, and the remaining assignments still
            // run.
            if (rc != 0)
            {
                result.Failed++;
                result.Warnings.Add(
                    $"SetLoadDistributed rc={rc} for beam '{frameName}' load '{a.LoadDefinitionName}'.");
            }
            else
            {
                result.Applied++;
            }
        }
    }

    /// <summary>
    /// The tolerance is inclusive, so 5.9999 matches 6.0.
    /// </summary>
    private static bool NearEqual(double a, double b) => Math.Abs(a - b) <= GeomTol;
}

/// <summary>
/// Plan that the <see cref="LineLoadPlanner.ApplyLineLoads"/> method walks.
/// Exposed so unit tests can assert each assignment without touching
/// an actual ETABS model.
/// </summary>
public sealed class LineLoadPlan
{
    /// <summary>
    /// Defaults to empty, so a plan built without assignments still passes the Count check in
    /// ApplyLineLoads.
    /// </summary>
    public IReadOnlyList<LineLoadAssignment> Assignments { get; init; } = Array.Empty<LineLoadAssignment>();
    /// <summary>
    /// This list is get-only, and items are appended to it through WithPlanWarnings.
    /// </summary>
    public List<string> PlanWarnings { get; } = new();
}

/// <summary>Aggregated outcome of applying a <see cref="LineLoadPlan"/>.</summary>
public sealed class LineLoadAssignResult
{
    public bool Blocked { get; set; }
    public int Attempted { get; set; }
    public int Applied { get; set; }
    public int Skipped { get; set; }
    public int Failed { get; set; }
    public List<string> Warnings { get; } = new();
    public List<string> Errors { get; } = new();
    public List<string> LogEntries { get; } = new();
}
