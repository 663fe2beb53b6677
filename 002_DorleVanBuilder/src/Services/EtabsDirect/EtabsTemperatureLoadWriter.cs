/*
 * Turns the Temperature-type load patterns into a plan of temperature changes, gathers ETABS frame
 * and area object names as targets, and checks both before handing work to
 * AssignTemperatureLoadsCore. BuildPlan looks up each pattern's change in the settings rows and
 * falls back to TemperatureLoadRow.SeedFor. ApplyLoads stops early when the plan is empty or there
 * are no targets. TryReadBack reads an object's temperature loads back from ETABS to confirm a
 * value was stored. ApplicationReport holds one KindCounters per object kind and sums them into
 * its totals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using ETABSv1;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.Services.EtabsDirect;

public static partial class TemperatureLoadService
{
    /// <summary>
    /// TryReadBack only accepts read-back rows with this MyType code.
    /// </summary>
    private const int MyTypeUniformTemperature = 1;
    /// <summary>
    /// This is an absolute tolerance. With expected 20, a read-back of 20.0000005 passes and
    /// 20.00001 fails.
    /// </summary>
    private const double ReadBackTol = 1e-6;

    public static TemperaturePlan BuildPlan(
        IEnumerable<LoadPatternDefinition> patterns,
        TemperatureLoadSettings settings)
    {
        var applied = new List<TemperatureAssignment>();
        var warnings = new List<string>();
        // The Type check trims and ignores case, and blank names are dropped. Duplicate names stay
        // in the list so the loop below can warn about them.
        var temperatureOnReady = (patterns ?? Array.Empty<LoadPatternDefinition>())
            .Where(p => string.Equals(p.Type?.Trim(), "Temperature", StringComparison.OrdinalIgnoreCase))
            .Select(p => p.Name?.Trim() ?? string.Empty)
            .Where(n => n.Length > 0)
            .ToList();
        // ApplyLoads treats an empty plan as "nothing to do" and only logs it.
        if (temperatureOnReady.Count == 0)
            return new TemperaturePlan();

        // User-edited row's dT wins, else the seeded default.
        var settingsDat = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
        // Null settings or null Rows count as no rows. When two rows name the same pattern,
        // ignoring case, the later row overwrites the earlier one.
        foreach (var r in (IEnumerable<TemperatureLoadRow>?)settings?.Rows ?? Array.Empty<TemperatureLoadRow>())
        {
            string p = r.LoadPattern?.Trim();
            if (string.IsNullOrEmpty(p)) continue;
            // A row with no TemperatureChange still gets an entry, holding its seed value.
            settingsDat[p] = r.TemperatureChange ?? TemperatureLoadRow.SeedFor(p);
        }

        var seenPatterns = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (string pattern in temperatureOnReady)
        {
            // Duplicates are found ignoring case, so after "T1" a later "t1" only produces a
            // warning.
            if (!seenPatterns.Add(pattern))
            {
                warnings.Add($"Load pattern '{pattern}' appears more than once on the ETABS Load Patterns ready sheet — only the first instance is assigned temperature.");
                continue;
            }
            bool fromUserValue = settingsDat.TryGetValue(pattern, out double dT);
            if (!fromUserValue)
                dT = TemperatureLoadRow.SeedFor(pattern);

            applied.Add(new TemperatureAssignment(
                pattern,
                dT,
                fromUserValue
                    ? $"Temperature load '{pattern}' (current value) — Temperature change = {dT:0.##}"
                    : $"Temperature load '{pattern}' — Temperature change = {dT:0.##} °C (seeded v1 default; edit in Settings > Temperature Loads)"));
        }

        var plan = new TemperaturePlan
        {
            Assignments = applied
        };
        plan.PlanWarnings.AddRange(warnings);
        return plan;
    }

    /// <summary>
    /// Order is columns, then beams, walls and slabs. Blank names are skipped but repeats are kept.
    /// None of the maps, and none of the segment lists inside them, may be null, because each is
    /// enumerated directly.
    /// </summary>
    public static IReadOnlyList<TemperatureTarget> CollectTargets(
        IReadOnlyDictionary<string, List<string>> columnSegmentMap,
        IReadOnlyDictionary<string, string> beamObjectMap,
        IReadOnlyDictionary<string, List<string>> wallSegmentMap,
        IReadOnlyDictionary<string, string> slabObjectMap)
    {
        var targets = new List<TemperatureTarget>();
        foreach (var colSegments in columnSegmentMap.Values)
        foreach (string e in colSegments)
        {
            if (!string.IsNullOrWhiteSpace(e))
                targets.Add(new TemperatureTarget(e, EtabsTemperatureObjectKind.Column));
        }

        foreach (string e in beamObjectMap.Values)
        {
            if (!string.IsNullOrWhiteSpace(e))
                targets.Add(new TemperatureTarget(e, EtabsTemperatureObjectKind.Beam));
        }

        foreach (var wallSegments in wallSegmentMap.Values)
        foreach (string e in wallSegments)
        {
            if (!string.IsNullOrWhiteSpace(e))
                targets.Add(new TemperatureTarget(e, EtabsTemperatureObjectKind.Wall));
        }

        foreach (string e in slabObjectMap.Values)
        {
            if (!string.IsNullOrWhiteSpace(e))
                targets.Add(new TemperatureTarget(e, EtabsTemperatureObjectKind.Slab));
        }

        return targets;
    }

    /// <summary>
    /// Column and beam handles come from the import result, and wall and slab handles from the
    /// ready-sheet result. Both early exits leave every counter unchanged.
    /// </summary>
    public static void ApplyLoads(
        object sapModelObj,
        TemperaturePlan plan,
        BuildResult importResult,
        BuildReport readyResult,
        IReadOnlyList<string> enabledStoryLabels,
        ApplicationReport result,
        StepTracker? progress = null,
        EtabsVersionInfo? versionInfo = null)
    {
        if (plan.Assignments.Count == 0)
        {
            result.LogEntries.Add("No Temperature load patterns were defined on the Load Patterns ready sheet -> skipping ETABS temperature assignment.");
            return;
        }

        var allTargets = CollectTargets(
            importResult.ColumnSegmentMap,
            importResult.BeamObjectMap,
            readyResult.WallSegmentMap,
            readyResult.SlabObjectMap);
        // In this case there are patterns but nothing to put them on, so the situation is reported
        // as a warning and not as an error.
        if (allTargets.Count == 0)
        {
            result.Warnings.Add(
                $"{plan.Assignments.Count} Temperature load pattern(s) were defined but ETABS exposes no structural object handles" + " -> temperature self-weight NOT applied.");
            result.LogEntries.Add("Temperature assignment skipped: no attached ETABS frame/area object handles exist.");
            return;
        }

        AssignTemperatureLoadsCore(sapModelObj, plan, allTargets, enabledStoryLabels, result, progress, versionInfo);
    }

    /// <summary>
    /// Any kind other than Column, Beam or Wall is labelled "slab".
    /// </summary>
    private static string KindLabel(EtabsTemperatureObjectKind kind) => kind switch
    {
        EtabsTemperatureObjectKind.Column => "column",
        EtabsTemperatureObjectKind.Beam => "beam",
        EtabsTemperatureObjectKind.Wall => "wall",
        _ => "slab"
    };

    /// <summary>
    /// Reads back the temperature assignments of <paramref name="target"/> and checks that the
    /// entry for <paramref name="loadPattern"/> carries <c>MyType = 1, Val = expected</c>.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool TryReadBack(
        cSapModel sap,
        TemperatureTarget target,
        bool isFrame,
        string loadPattern,
        double expected,
        StepTracker? progress,
        out bool readable,
        out string detail)
    {
        // The arrays start empty so the ref arguments are definitely assigned. The API call
        // replaces them together with the count n.
        int n = 0;
        string[] names = Array.Empty<string>();
        string[] lcs = Array.Empty<string>();
        string[] assigns = Array.Empty<string>();
        int[] myType = Array.Empty<int>();
        double[] vals = Array.Empty<double>();

        // SetCall and ClearCall surround the API call so the progress tracker knows which call is
        // running. If the call throws, ClearCall is not reached.
        progress?.SetCall(
            isFrame ? "cFrameObj.GetLoadTemperature" : "cAreaObj.GetLoadTemperature",
            target.EtabsObjectName);
        int rc = isFrame
            ? sap.FrameObj.GetLoadTemperature(target.EtabsObjectName, ref n, ref names, ref lcs, ref myType, ref vals, ref assigns, eItemType.Objects)
            : sap.AreaObj.GetLoadTemperature(target.EtabsObjectName, ref n, ref names, ref lcs, ref myType, ref vals, ref assigns, eItemType.Objects);
        progress?.ClearCall();
        // A failing return code sets readable to false. That lets callers tell an unreadable
        // object apart from one whose value simply differs.
        if (rc != 0)
        {
            readable = false;
            detail = $"GetLoadTemperature rc={rc}";
            return false;
        }

        readable = true;
        // The loop bound is the smaller of n and the shortest of the three arrays it indexes, with
        // a null array counting as length 0. For example, n=3 with vals of length 2 gives 2 rows.
        // names and assigns are never indexed, so they do not limit the bound.
        int rows = Math.Min(n, Math.Min(vals?.Length ?? 0, Math.Min(lcs?.Length ?? 0, myType?.Length ?? 0)));
        for (int i = 0; i < rows; i++)
        {
            // Only the first row whose pattern and MyType both match decides the result; later
            // rows for the same pattern are never compared.
            if (!string.Equals(lcs[i], loadPattern, StringComparison.OrdinalIgnoreCase) || myType[i] != MyTypeUniformTemperature)
                continue;

            if (Math.Abs(vals[i] - expected) <= ReadBackTol)
            {
                detail = $"MyType=1 Val={vals[i]:G6} — matches";
                return true;
            }

            detail = $"MyType=1 Val={vals[i]:G6}, expected {expected:G6}";
            return false;
        }

        // This is also the outcome when n is 0.
        detail = $"no MyType=1 entry for pattern '{loadPattern}' among {n} read-back item(s)";
        return false;
    }

    /// <summary>
    /// Like KindLabel, this sends any unrecognised kind to the Slabs counters.
    /// </summary>
    private static KindCounters ResultBucket(ApplicationReport result, EtabsTemperatureObjectKind kind) => kind switch
    {
        EtabsTemperatureObjectKind.Column => result.Columns,
        EtabsTemperatureObjectKind.Beam => result.Beams,
        EtabsTemperatureObjectKind.Wall => result.Walls,
        _ => result.Slabs
    };

    /// <summary>
    /// Each kind's target count is added to both Attempted and Skipped. These targets therefore
    /// show up as attempted but skipped, and Applied and Failed stay unchanged.
    /// </summary>
    private static void RecordKindCounts(
        ApplicationReport result,
        int columnTargets,
        int beamTargets,
        int wallTargets,
        int slabTargets)
    {
        result.Columns.Attempted += columnTargets;
        result.Columns.Skipped += columnTargets;
        result.Beams.Attempted += beamTargets;
        result.Beams.Skipped += beamTargets;
        result.Walls.Attempted += wallTargets;
        result.Walls.Skipped += wallTargets;
        result.Slabs.Attempted += slabTargets;
        result.Slabs.Skipped += slabTargets;
    }
}

/// <summary>
/// ValueKnPerM2 holds the load value; SourceDescription is a free-text note about where it came
/// from.
/// </summary>
public sealed record SlabLoadAssignment(
    string SlabDorleVanId,
    string SlabLabel,
    string LevelName,
    string EtabsLoadPatternName,
    string LoadKind,
    double ValueKnPerM2,
    string SourceDescription);

public sealed class SlabLoadPlan
{
    public IReadOnlyList<SlabLoadAssignment> Assignments { get; init; } = Array.Empty<SlabLoadAssignment>();
    public List<string> PlanWarnings { get; } = new();
}

/// <summary>
/// This is a flat set of counters and messages without the per-kind breakdown that
/// ApplicationReport has.
/// </summary>
public sealed class TemperatureApplyStats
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

public sealed record TemperatureTarget(string EtabsObjectName, EtabsTemperatureObjectKind Kind);

public sealed record TemperatureAssignment(string EtabsLoadPatternName, double TemperatureChange, string SourceDescription);

public sealed class TemperaturePlan
{
    public IReadOnlyList<TemperatureAssignment> Assignments { get; init; } = Array.Empty<TemperatureAssignment>();
    public List<string> PlanWarnings { get; } = new();
}

/// <summary>
/// Nothing here enforces a relation between Attempted and the sum of Applied, Skipped and Failed.
/// Callers update each counter themselves.
/// </summary>
public sealed class KindCounters
{
    public int Attempted { get; set; }
    public int Applied { get; set; }
    public int Skipped { get; set; }
    public int Failed { get; set; }
}

/// <summary>
/// The total counters are computed from the four per-kind buckets and have no setters. To change a
/// total, update the matching KindCounters, for example through ResultBucket.
/// </summary>
public sealed class ApplicationReport
{
    public bool Blocked { get; set; }
    public int PatternsAttempted { get; set; }
    public int PatternsSkipped { get; set; }
    public int Attempted => Columns.Attempted + Beams.Attempted + Walls.Attempted + Slabs.Attempted;
    public int Applied => Columns.Applied + Beams.Applied + Walls.Applied + Slabs.Applied;
    public int Skipped => Columns.Skipped + Beams.Skipped + Walls.Skipped + Slabs.Skipped;
    public int Failed => Columns.Failed + Beams.Failed + Walls.Failed + Slabs.Failed;
    public KindCounters Columns { get; } = new();
    public KindCounters Beams { get; } = new();
    public KindCounters Walls { get; } = new();
    public KindCounters Slabs { get; } = new();
    public List<string> Warnings { get; } = new();
    public List<string> Errors { get; } = new();
    public List<string> LogEntries { get; } = new();
}
