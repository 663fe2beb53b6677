/*
 * Turns slab usage definitions into uniform area loads on ETABS floor objects in two steps.
 * BuildSlabLoadPlan matches each floor area to its slab and usage and emits up to two assignments,
 * super-dead first and then live, plus warnings for anything it cannot match. AssignSlabAreaLoads
 * then writes each assignment through the ETABS API and skips unknown patterns or unmapped slabs.
 * It counts outcomes in the stats object and groups rejected calls into one error line per load
 * kind and pattern.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using ETABSv1;
using DorleVan.Builder.Elements.Slabs;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.Services.EtabsDirect;

public static class SlabLoadAssigner
{
    public static SlabLoadPlan BuildSlabLoadPlan(IReadOnlyList<EtabsFloorArea> floorAreas, IReadOnlyList<SlabElement> slabs, IReadOnlyList<SlabUsageDefinition> usages)
    {
        var assignments = new List<SlabLoadAssignment>();
        var warnings = new List<string>();
        // Keys compare ordinally, and the first slab wins when two share an InternalId.
        var slabsById = new Dictionary<string, SlabElement>(StringComparer.Ordinal);
        foreach (SlabElement slab in slabs)
            slabsById.TryAdd(slab.Identity.InternalId, slab);

        foreach (EtabsFloorArea area in floorAreas)
        {
            // A floor area with no matching slab adds a warning and yields no loads.
            if (!slabsById.TryGetValue(area.DorleVanId, out var slab))
            {
                warnings.Add(
                    StringLookup.Resolve(ConstantTables.ByteBlock3010.Bytes30, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)
                    + area.EtabsUserName
                    + StringLookup.Resolve(ConstantTables.ByteBlock3110.Bytes31, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)
                    + area.DorleVanId
                    + StringLookup.Resolve(ConstantTables.ByteBlock3210.Bytes32, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
                continue;
            }

            string usageName = slab.Geometry.UsageName?.Trim() ?? string.Empty;
            // A slab with a blank or missing usage name is skipped without a warning.
            if (string.IsNullOrEmpty(usageName))
                continue;

            // Usage names match without regard to case, and the first matching definition in list
            // order is used.
            SlabUsageDefinition? usage = usages.FirstOrDefault(u => string.Equals(u.Name, usageName, StringComparison.OrdinalIgnoreCase));
            if (usage == null)
            {
                warnings.Add(
                    StringLookup.Resolve(ConstantTables.ByteBlock3310.Bytes33, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)
                    + area.EtabsUserName
                    + StringLookup.Resolve(ConstantTables.ByteBlock3410.Bytes34, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)
                    + area.LevelName
                    + StringLookup.Resolve(ConstantTables.ByteBlock3510.Bytes35, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)
                    + usageName
                    + StringLookup.Resolve(ConstantTables.ByteBlock3610.Bytes36, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
                continue;
            }

            // The assigned super-dead value is the usage's total as given. The component values
            // only appear in the description and are not summed here. A zero or negative total
            // adds no assignment.
            double superDead = usage.TotalSdlKNPerM2;
            if (superDead > 0d)
            {
                // A blank pattern name falls back to a resolved default pattern name.
                string pattern = string.IsNullOrWhiteSpace(usage.SuperDeadLoadPatternName)
                    ? StringLookup.Resolve(ConstantTables.ByteBlock3710.Bytes37, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)
                    : usage.SuperDeadLoadPatternName;
                string description =
                    StringLookup.Resolve(ConstantTables.ByteBlock3910.Bytes39, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)
                    + usageName
                    + StringLookup.Resolve(ConstantTables.ByteBlock4010.Bytes40, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)
                    + usage.SuperDeadLoadKNPerM2.ToString(StringLookup.Resolve(ConstantTables.ByteBlock4110.Bytes41, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01))
                    + StringLookup.Resolve(ConstantTables.ByteBlock4210.Bytes42, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)
                    + usage.FinishLoadKNPerM2.ToString(StringLookup.Resolve(ConstantTables.ByteBlock4310.Bytes43, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01))
                    + StringLookup.Resolve(ConstantTables.ByteBlock4410.Bytes44, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)
                    + usage.PartitionLoadKNPerM2.ToString(StringLookup.Resolve(ConstantTables.ByteBlock4510.Bytes45, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01))
                    + StringLookup.Resolve(ConstantTables.ByteBlock4610.Bytes46, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)
                    + usage.MepLoadKNPerM2.ToString(StringLookup.Resolve(ConstantTables.ByteBlock4710.Bytes47, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01))
                    + StringLookup.Resolve(ConstantTables.ByteBlock4810.Bytes48, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)
                    + superDead.ToString(StringLookup.Resolve(ConstantTables.ByteBlock4910.Bytes49, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01))
                    + StringLookup.Resolve(ConstantTables.ByteBlock5010.Bytes50, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
                // The fifth argument is the load kind, a resolved constant that later labels log
                // lines and groups rejections.
                assignments.Add(new SlabLoadAssignment(
                    area.DorleVanId,
                    area.EtabsUserName,
                    area.LevelName,
                    pattern,
                    StringLookup.Resolve(ConstantTables.ByteBlock3810.Bytes38, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01),
                    superDead,
                    description));
            }

            // Live load is handled on its own, so a usage with both loads positive yields two
            // assignments for the same area, super-dead first.
            double live = usage.LiveLoadKNPerM2;
            if (live > 0d)
            {
                string pattern = string.IsNullOrWhiteSpace(usage.LiveLoadPatternName)
                    ? StringLookup.Resolve(ConstantTables.ByteBlock5110.Bytes51, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)
                    : usage.LiveLoadPatternName;
                string description =
                    StringLookup.Resolve(ConstantTables.ByteBlock5310.Bytes53, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)
                    + usageName
                    + StringLookup.Resolve(ConstantTables.ByteBlock5410.Bytes54, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)
                    + live.ToString(StringLookup.Resolve(ConstantTables.ByteBlock5510.Bytes55, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01))
                    + StringLookup.Resolve(ConstantTables.ByteBlock5610.Bytes56, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
                assignments.Add(new SlabLoadAssignment(
                    area.DorleVanId,
                    area.EtabsUserName,
                    area.LevelName,
                    pattern,
                    StringLookup.Resolve(ConstantTables.ByteBlock5210.Bytes52, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01),
                    live,
                    description));
            }

            // The usage draws a warning only when neither load is positive; an area with one
            // positive load gets no warning about the other.
            if (superDead <= 0d && live <= 0d)
            {
                warnings.Add(
                    StringLookup.Resolve(ConstantTables.ByteBlock5710.Bytes57, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)
                    + area.EtabsUserName
                    + StringLookup.Resolve(ConstantTables.ByteBlock589.Bytes58, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)
                    + area.LevelName
                    + StringLookup.Resolve(ConstantTables.ByteBlock599.Bytes59, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)
                    + usageName
                    + StringLookup.Resolve(ConstantTables.ByteBlock609.Bytes60, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            }
        }

        // Assignments keep floor-area order, and the warnings are copied into the plan's own list.
        var plan = new SlabLoadPlan { Assignments = assignments };
        plan.PlanWarnings.AddRange(warnings);
        return plan;
    }

    public static void AssignSlabAreaLoads(object sapModel, SlabLoadPlan plan, BuildReport areaResult, IReadOnlyList<string> existingLoadPatternNames, TemperatureApplyStats result)
    {
        // An empty plan logs one line and returns before the model object is cast or used.
        if (plan.Assignments.Count == 0)
        {
            result.LogEntries.Add(StringLookup.Resolve(ConstantTables.ByteBlock619.Bytes61, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            return;
        }
        AssignSlabAreaLoadsCore(sapModel, plan, areaResult, existingLoadPatternNames, result);
    }

    /// <summary>
    /// With inlining disabled, the ETABSv1 types used here are resolved only when this method is
    /// first compiled, which happens once a plan has at least one assignment.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void AssignSlabAreaLoadsCore(object sapModel, SlabLoadPlan plan, BuildReport areaResult, IReadOnlyList<string> existingLoadPatternNames, TemperatureApplyStats result)
    {
        // The cast throws if sapModel is not a cSapModel.
        var model = (cSapModel)sapModel;
        List<string> log = result.LogEntries;
        // Pattern names are checked, without regard to case, against the list passed in rather
        // than queried from the model.
        var knownPatterns = new HashSet<string>(existingLoadPatternNames, StringComparer.OrdinalIgnoreCase);
        var rejections = new SlabAreaLoadRejectionTally();

        foreach (SlabLoadAssignment assignment in plan.Assignments)
        {
            // Each assignment raises Attempted and exactly one of Skipped, Failed or Applied.
            result.Attempted++;
            // The pattern check comes first, so an assignment with both a missing pattern and an
            // unmapped slab counts once, as a pattern skip.
            if (!knownPatterns.Contains(assignment.EtabsLoadPatternName))
            {
                result.Skipped++;
                result.Warnings.Add($"Slab '{assignment.SlabLabel}' [{assignment.LoadKind}]: pattern '{assignment.EtabsLoadPatternName}' not found in written patterns — skipped.");
                log.Add($"  SlabLoad '{assignment.SlabLabel}' [{assignment.LoadKind}]: SKIPPED — pattern '{assignment.EtabsLoadPatternName}' missing.");
                continue;
            }

            // A missing or empty mapping for the slab id leaves no ETABS object to load.
            if (!areaResult.SlabObjectMap.TryGetValue(assignment.SlabDorleVanId, out var etabsName) || string.IsNullOrEmpty(etabsName))
            {
                result.Skipped++;
                result.Warnings.Add($"Slab '{assignment.SlabLabel}' [{assignment.LoadKind}]: not in SlabObjectMap (id={assignment.SlabDorleVanId}) — may not have been drawn.");
                log.Add($"  SlabLoad '{assignment.SlabLabel}' [{assignment.LoadKind}]: SKIPPED — slab not in SlabObjectMap.");
                continue;
            }

            // Direction 10 is logged as gravity. The call passes false for the replace flag, gives
            // the value in the Global system and uses eItemType.Objects to target only the named
            // object. A nonzero return code counts as a rejection.
            int rc = model.AreaObj.SetLoadUniform(etabsName, assignment.EtabsLoadPatternName, assignment.ValueKnPerM2, 10, false, "Global", eItemType.Objects);
            log.Add($"  SlabLoad '{assignment.SlabLabel}' ({etabsName}) [{assignment.LoadKind}] pat='{assignment.EtabsLoadPatternName}' val={assignment.ValueKnPerM2:G4}kN/m² Dir=10(Gravity) rc={rc}");
            if (rc != 0)
            {
                result.Failed++;
                // Failures are tallied rather than reported one by one, so many slabs rejected for
                // the same kind and pattern produce a single error.
                rejections.Record(assignment.LoadKind, assignment.EtabsLoadPatternName, assignment.SlabLabel, etabsName, rc);
            }
            else
            {
                result.Applied++;
            }
        }

        // Errors are appended once, after every assignment has been tried.
        rejections.AppendErrorsTo(result);
    }

    /// <summary>
    /// Groups rejected SetLoadUniform calls by load kind and pattern name. Each group keeps a count
    /// plus the slab, object name and return code of its first failure, and groups stay in order of
    /// first appearance. Failures for kind A with pattern P on S1 and S2, then B with Q on S3, then
    /// A with P on S4, give two error lines: A/P with count 3 naming S1, then B/Q with count 1
    /// naming S3.
    /// </summary>
    internal sealed class SlabAreaLoadRejectionTally
    {
        /// <summary>
        /// The key joins kind and pattern with a U+0001 separator. Comparison is ordinal, so
        /// pattern names that differ only by case form separate groups.
        /// </summary>
        private readonly Dictionary<string, Group> _groups = new Dictionary<string, Group>(StringComparer.Ordinal);
        /// <summary>
        /// Errors are written in the order of this list, not in dictionary order.
        /// </summary>
        private readonly List<string> _order = new List<string>();

        /// <summary>
        /// Counts every Record call across all groups.
        /// </summary>
        internal int TotalRejections { get; private set; }

        internal bool HasRejections => TotalRejections > 0;

        internal void Record(string loadKind, string patternName, string slabLabel, string etabsName, int returnCode)
        {
            TotalRejections++;
            string key = loadKind + "\u0001" + patternName;
            if (!_groups.TryGetValue(key, out var group))
            {
                // Only the first failure in a group supplies the slab, object and return code
                // shown in its error.
                group = new Group { FirstSlabLabel = slabLabel, FirstEtabsName = etabsName, FirstReturnCode = returnCode };
                _groups[key] = group;
                _order.Add(key);
            }
            group.Count++;
        }

        internal void AppendErrorsTo(TemperatureApplyStats result)
        {
            foreach (string key in _order)
            {
                Group group = _groups[key];
                // Splits at the first separator to recover the kind and the pattern from the key.
                int separator = key.IndexOf('\u0001');
                string loadKind = key.Substring(0, separator);
                string patternName = key.Substring(separator + 1);
                result.Errors.Add(
                    $"Slab area load [{loadKind}] pattern '{patternName}': ETABS REJECTED SetLoadUniform on {group.Count} slab(s) (first: '{group.FirstSlabLabel}' as ETABS object '{group.FirstEtabsName}', "
                    + $"rc={group.FirstReturnCode}). The authored {loadKind} load is NOT applied to those slabs.");
            }
        }

        /// <summary>
        /// Group is a class, so group.Count++ after TryGetValue updates the instance stored in the
        /// dictionary.
        /// </summary>
        private sealed class Group
        {
            internal int Count;
            internal int FirstReturnCode;
            internal string FirstSlabLabel = string.Empty;
            internal string FirstEtabsName = string.Empty;
        }
    }
}
