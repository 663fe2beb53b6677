/*
 * Assigns each planned temperature change to the ETABS frame and area targets, one load pattern at
 * a time, and tallies the outcome in the report. Only patterns present in the written-pattern list
 * are sent. For each of those, every target gets one SetLoadTemperature call followed by a
 * read-back, and the per-kind bucket for that target counts it as attempted, applied or failed.
 * The optional progress tracker names each ETABS call while it runs.
 */
using System.Runtime.CompilerServices;
using ETABSv1;

namespace DorleVan.Builder.Services.EtabsDirect;

public static partial class TemperatureLoadService
{
    /// <summary>
    /// Assigns each planned temperature change, as a uniform temperature load (MyType 1), to every
    /// target and reads it back. A pattern the load step did not write is skipped for all targets;
    /// a rejected call or a read-back that does not match counts as failed with an error.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void AssignTemperatureLoadsCore(
        object sapModelObj,
        TemperaturePlan plan,
        IReadOnlyList<TemperatureTarget> targets,
        IReadOnlyList<string> writtenPatternNames,
        ApplicationReport result,
        StepTracker? progress,
        EtabsVersionInfo? versionInfo)
    {
        var sap = (cSapModel)sapModelObj;
        // Pattern names match case-insensitively, so a pattern written as "TEMP" still matches a
        // plan entry "Temp".
        var written = new HashSet<string>(writtenPatternNames, StringComparer.OrdinalIgnoreCase);
        int Count(EtabsTemperatureObjectKind kind) => targets.Count(t => t.Kind == kind);

        foreach (var assignment in plan.Assignments)
        {
            string pattern = assignment.EtabsLoadPatternName;
            if (!written.Contains(pattern))
            {
                result.PatternsSkipped++;
                RecordKindCounts(result, Count(EtabsTemperatureObjectKind.Column), Count(EtabsTemperatureObjectKind.Beam),
                    Count(EtabsTemperatureObjectKind.Wall), Count(EtabsTemperatureObjectKind.Slab));
                result.Warnings.Add($"Temperature load pattern '{pattern}' was not written to ETABS — no temperature assigned for it.");
                continue;
            }

            result.PatternsAttempted++;
            result.LogEntries.Add(assignment.SourceDescription);
            // Snapshot of the failure total, so the log line below reports only this pattern's
            // failures; for example, 5 before and 7 after logs 2 failed.
            int failedBefore = result.Failed;
            foreach (var target in targets)
            {
                var bucket = ResultBucket(result, target.Kind);
                bucket.Attempted++;
                // Columns and beams go through FrameObj, walls and slabs through AreaObj, and both
                // get the same uniform-temperature arguments.
                bool isFrame = target.Kind is EtabsTemperatureObjectKind.Column or EtabsTemperatureObjectKind.Beam;
                progress?.SetCall(isFrame ? "cFrameObj.SetLoadTemperature" : "cAreaObj.SetLoadTemperature", target.EtabsObjectName);
                int rc = isFrame
                    ? sap.FrameObj.SetLoadTemperature(target.EtabsObjectName, pattern, MyTypeUniformTemperature, assignment.TemperatureChange, "", true, eItemType.Objects)
                    : sap.AreaObj.SetLoadTemperature(target.EtabsObjectName, pattern, MyTypeUniformTemperature, assignment.TemperatureChange, "", true, eItemType.Objects);
                // The call name is cleared right after the call returns, before the return code is
                // checked, so a rejected call does not stay shown as running.
                progress?.ClearCall();
                if (rc != 0)
                {
                    bucket.Failed++;
                    result.Errors.Add($"Temperature '{pattern}' on {KindLabel(target.Kind)} '{target.EtabsObjectName}': SetLoadTemperature rc={rc}.");
                    // A rejected call is not read back.
                    continue;
                }

                // Only a read-back that matches this pattern and temperature change counts as
                // applied; a call that returned 0 can still fail here.
                if (TryReadBack(sap, target, isFrame, pattern, assignment.TemperatureChange, progress, out _, out string detail))
                {
                    bucket.Applied++;
                }
                else
                {
                    bucket.Failed++;
                    result.Errors.Add($"Temperature '{pattern}' on {KindLabel(target.Kind)} '{target.EtabsObjectName}' not confirmed: {detail}.");
                }
            }

            result.LogEntries.Add($"  Temperature '{pattern}': {targets.Count} object(s), {result.Failed - failedBefore} failed.");
            // The version warning is added once for each pattern that had failures, and only when
            // the version info says the running ETABS is older than its API.
            if (result.Failed > failedBefore && versionInfo?.RunningOlderThanApi == true)
                result.Warnings.Add($"The running ETABS ({versionInfo.RunningMajor}) is older than its API ({versionInfo.ApiMajor}); temperature calls may be refused for that reason.");
        }
    }
}
