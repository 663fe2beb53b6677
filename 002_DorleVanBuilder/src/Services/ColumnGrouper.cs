/*
 * Puts columns into groups that share a shape, rounded dimensions and a base and top level, then
 * writes each group's name, key, index and display text back onto every member column.
 * GroupColumns numbers the groups afresh from 1 in a fixed sort order and returns summaries.
 * ExportGroupRecords copies those summaries into a stored record list. ReconcileGroupRecords later
 * matches the current columns against that list, keeping existing names and indices and appending
 * new groups after them. SummarizeGroups reads the stamped keys back to count members per record,
 * and every pass shares TryBuildSignature and BuildColumnGroupKey, so a key means the same thing
 * in each.
 */
using DorleVan.Builder.Models;

namespace DorleVan.Builder.Services;

/// <summary>
/// Grouping of <see cref="Elements.Columns.ColumnElement"/> members by column
/// signature (shape + first dimension + dimension-B + base/top level span).
/// </summary>
public static class ColumnGrouper
{
    /// <summary>
    /// Reasons a column was skipped during grouping. Surfaced as warnings.
    /// </summary>
    private enum GroupSkipReason
    {
        /// <summary>
        /// Only None lets a column join a group; GroupColumns counts each other value separately to
        /// produce one warning per reason.
        /// </summary>
        None = 0,
        MissingLevel = 1,
        MissingDimension = 2,
        UnsupportedShape = 3,
    }

    /// <summary>
    /// Value equality over all five fields lets this serve directly as a dictionary key, so two
    /// columns share a group only when shape, both rounded dimensions and both level strings match
    /// exactly, with level strings compared case-sensitively. DimB is 0 for circular columns and
    /// equals DimA for square ones.
    /// </summary>
    private readonly record struct ColumnGroupSignature(
        ColumnShape Shape,
        double DimA,
        double DimB,
        string BaseLevelName,
        string TopLevelName);

    /// <summary>
    /// Flattens a signature into the string stored on columns and records and matched across runs.
    /// A rectangular 300 by 500 column from L1 to L2 gives Rectangular|300.0|500.0|L1|L2, and
    /// because the dimensions are already whole numbers the decimal is always zero.
    /// </summary>
    private static string BuildColumnGroupKey(ColumnGroupSignature sig) =>
        $"{sig.Shape}|{sig.DimA:F1}|{sig.DimB:F1}|{sig.BaseLevelName}|{sig.TopLevelName}";

    private static GroupSkipReason TryBuildSignature(
        DorleVan.Builder.Elements.Columns.ColumnElement column,
        out ColumnGroupSignature signature)
    {
        // Set first because an out parameter must be assigned on every return path, including the
        // early skip returns.
        signature = default;

        // The base level comes from the column's identity and the top level from its level span;
        // if either is blank or whitespace, the column is skipped before any geometry is read.
        string baseLevel = column.Identity.LevelId;
        string topLevel = column.LevelSpan.TopLevelId;
        if (string.IsNullOrWhiteSpace(baseLevel) || string.IsNullOrWhiteSpace(topLevel))
        {
            return GroupSkipReason.MissingLevel;
        }

        double dimA;
        double dimB;
        // Each supported shape decides which dimensions it needs, and a rounded value of zero or
        // less counts as missing, so a width of 0.4 rounds to 0 and the column is skipped.
        switch (column.Geometry.Shape)
        {
            case ColumnShape.Rectangular:
                dimA = Round1(column.Geometry.WidthMm);
                dimB = Round1(column.Geometry.DepthMm);
                if (dimA <= 0 || dimB <= 0)
                {
                    return GroupSkipReason.MissingDimension;
                }
                break;
            // Square columns read only the width, so depth plays no part in their signature.
            case ColumnShape.Square:
                dimA = Round1(column.Geometry.WidthMm);
                dimB = dimA;
                if (dimA <= 0)
                {
                    return GroupSkipReason.MissingDimension;
                }
                break;
            // The diameter goes into DimA and DimB is fixed at 0, which keeps the signature layout
            // the same for all shapes.
            case ColumnShape.Circular:
                dimA = Round1(column.Geometry.DiameterMm);
                dimB = 0.0;
                if (dimA <= 0)
                {
                    return GroupSkipReason.MissingDimension;
                }
                break;
            default:
                return GroupSkipReason.UnsupportedShape;
        }

        signature = new ColumnGroupSignature(
            column.Geometry.Shape,
            dimA,
            dimB,
            baseLevel,
            topLevel);

        return GroupSkipReason.None;
    }

    /// <summary>
    /// Build a name-to-elevation-index map so we can sort signatures into
    /// ascending elevation order.
    /// </summary>
    private static Dictionary<string, int> BuildLevelRankMap(
        IReadOnlyList<BuilderLevel> levels)
    {
        // Ranks levels 0, 1, 2 and so on by ascending elevation, with names compared ignoring
        // case. ToDictionary throws if two levels share a name under that comparison, so level
        // names must be unique. Levels at equal elevation keep their input order because OrderBy
        // is stable.
        return levels
            .OrderBy(l => l.Elevation)
            .Select((l, i) => (l.Name, i))
            .ToDictionary(x => x.Name, x => x.Item2, StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Run the column grouping algorithm. Returns a populated
    /// <see cref="ColumnGroupingRunResult"/>; also mutates each column
    /// element's ColumnGroup* properties in <paramref name="columnsById"/>.
    /// </summary>
    public static ColumnGroupingRunResult GroupColumns(
        Dictionary<string, List<DorleVan.Builder.Elements.Columns.ColumnElement>> columnsById,
        IReadOnlyList<BuilderLevel> levels)
    {
        List<DorleVan.Builder.Elements.Columns.ColumnElement> allColumns =
            columnsById.Values.SelectMany(c => c).ToList();

        // Reset every column's group properties first. If we skip mid-loop due
        // to a warning, the columns would still keep their previous group
        // properties. Resetting up-front ensures consistent end-state.
        foreach (DorleVan.Builder.Elements.Columns.ColumnElement column in allColumns)
        {
            column.ColumnGroupName        = string.Empty;
            column.ColumnGroupKey         = string.Empty;
            column.ColumnGroupIndex       = 0;
            column.ColumnGroupDisplayText = string.Empty;
        }

        List<string> warnings = new List<string>();

        // The early return comes after the reset loop, so the caller always gets a warning
        // together with zeroed counts.
        if (allColumns.Count == 0)
        {
            warnings.Add("No columns registered; run Generate first.");
            return new ColumnGroupingRunResult
            {
                TotalColumns = 0,
                GroupedColumns = 0,
                SkippedColumns = 0,
                GroupsCreated = 0,
                Groups = new List<ColumnGroupSummary>(),
                Warnings = warnings,
            };
        }

        Dictionary<string, int> levelRank = BuildLevelRankMap(levels);

        int missingLevel = 0;
        int missingDim = 0;
        int unsupported = 0;

        Dictionary<ColumnGroupSignature, List<DorleVan.Builder.Elements.Columns.ColumnElement>> signatureMap = new();
        foreach (DorleVan.Builder.Elements.Columns.ColumnElement column in allColumns)
        {
            // A skipped column keeps the cleared values from the reset loop, and only the counter
            // for its reason changes.
            GroupSkipReason reason = TryBuildSignature(column, out ColumnGroupSignature sig);
            if (reason != GroupSkipReason.None)
            {
                switch (reason)
                {
                    case GroupSkipReason.MissingLevel:
                        missingLevel++;
                        break;
                    case GroupSkipReason.MissingDimension:
                        missingDim++;
                        break;
                    case GroupSkipReason.UnsupportedShape:
                        unsupported++;
                        break;
                }
                continue;
            }

            if (!signatureMap.TryGetValue(sig, out List<DorleVan.Builder.Elements.Columns.ColumnElement>? list))
            {
                list = new List<DorleVan.Builder.Elements.Columns.ColumnElement>();
                signatureMap[sig] = list;
            }

            list.Add(column);
        }

        // Each reason produces at most one warning, which carries its count rather than listing
        // columns.
        if (missingLevel > 0)
        {
            warnings.Add(
                $"{missingLevel} column(s) skipped because baseLevel/topLevel were missing. Run Generate Columns first.");
        }
        if (missingDim > 0)
        {
            warnings.Add(
                $"{missingDim} column(s) skipped because a required dimension was zero or missing.");
        }
        if (unsupported > 0)
        {
            warnings.Add(
                $"{unsupported} column(s) skipped because the shape is not Rectangular, Square, or Circular.");
        }

        // Sort signatures by shape, dimensions, then base/top level elevation.
        List<KeyValuePair<ColumnGroupSignature, List<DorleVan.Builder.Elements.Columns.ColumnElement>>> orderedSignatures =
            signatureMap
                .OrderBy(kv => (int)kv.Key.Shape)
                .ThenBy(kv => kv.Key.DimA)
                .ThenBy(kv => kv.Key.DimB)
                .ThenBy(kv => levelRank.TryGetValue(kv.Key.BaseLevelName, out int rank) ? rank : int.MaxValue)
                .ThenBy(kv => levelRank.TryGetValue(kv.Key.TopLevelName, out int rank) ? rank : int.MaxValue)
                .ToList();

        // Groups are numbered in the sort order above. A level name missing from the rank map maps
        // to int.MaxValue, so it sorts after every known level.
        List<ColumnGroupSummary> groups = new List<ColumnGroupSummary>();
        int groupIndex = 0;

        foreach (KeyValuePair<ColumnGroupSignature, List<DorleVan.Builder.Elements.Columns.ColumnElement>> kv in orderedSignatures)
        {
            // Indices run 1, 2, 3 with no gaps in this pass, so each run renumbers every group
            // from scratch; ReconcileGroupRecords is the path that keeps earlier numbers.
            groupIndex++;
            ColumnGroupSignature sig = kv.Key;
            // The name is COL- followed by whatever FormatSequence returns for this index under
            // the C001 pattern.
            string groupName = $"COL-{WallLabelNamingSettings.FormatSequence(groupIndex, "C001")}";
            string key = BuildColumnGroupKey(sig);
            string dimText = BuildDimensionText(sig.Shape, sig.DimA, sig.DimB);
            // The display text joins the name and the dimension text, for example the group name,
            // a dash, then 300x500.
            string displayText = $"{groupName} — {dimText}";

            // Every column in the signature list gets identical values, so the members of a group
            // always agree on name, key and index.
            foreach (DorleVan.Builder.Elements.Columns.ColumnElement column in kv.Value)
            {
                column.ColumnGroupName        = groupName;
                column.ColumnGroupKey         = key;
                column.ColumnGroupIndex       = groupIndex;
                column.ColumnGroupDisplayText = displayText;
            }

            groups.Add(new ColumnGroupSummary
            {
                GroupName = groupName,
                GroupKey = key,
                GroupIndex = groupIndex,
                Shape = sig.Shape,
                DimA = sig.DimA,
                DimB = sig.DimB,
                BaseLevelName = sig.BaseLevelName,
                TopLevelName = sig.TopLevelName,
                MemberCount = kv.Value.Count,
                DimensionText = dimText,
            });
        }

        // The completion message goes into the same warnings list, after any skip warnings.
        if (groups.Count > 0)
        {
            warnings.Add("Grouping complete. Column group(s) created.");
        }

        // Each column either joins exactly one signature list or raises exactly one skip counter,
        // so the total minus the skipped count equals the grouped count.
        int skipped = missingLevel + missingDim + unsupported;

        return new ColumnGroupingRunResult
        {
            TotalColumns = allColumns.Count,
            GroupedColumns = allColumns.Count - skipped,
            SkippedColumns = skipped,
            GroupsCreated = groups.Count,
            Groups = groups,
            Warnings = warnings,
        };
    }

    /// <summary>
    /// Rebuilds the <see cref="ColumnGroupRecord"/> list from the summaries
    /// produced by <see cref="GroupColumns"/>. Clears existing records first.
    /// Each summary becomes one ColumnGroupRecord.
    /// </summary>
    public static void ExportGroupRecords(
        List<ColumnGroupRecord> outputRecords,
        ColumnGroupingRunResult result)
    {
        ArgumentNullException.ThrowIfNull(outputRecords);
        ArgumentNullException.ThrowIfNull(result);

        // Clearing first makes the list mirror the result exactly, and any earlier record without
        // a matching summary is dropped.
        outputRecords.Clear();

        // Member count and dimension text are not stored; SummarizeGroups derives them again from
        // the columns and the record fields.
        foreach (ColumnGroupSummary summary in result.Groups)
        {
            outputRecords.Add(new ColumnGroupRecord
            {
                GroupKey = summary.GroupKey,
                Shape = summary.Shape,
                DimA = summary.DimA,
                DimB = summary.DimB,
                BaseLevelName = summary.BaseLevelName,
                TopLevelName = summary.TopLevelName,
                GroupName = summary.GroupName,
                GroupIndex = summary.GroupIndex,
            });
        }
    }

    /// <summary>
    /// Reconciles the stored records with the current columns. Records whose
    /// signature still has members keep their names and indices; new
    /// signatures are appended after the existing maxIndex. Returns false when
    /// there are no records and no column carries a group key.
    /// </summary>
    public static bool ReconcileGroupRecords(
        List<ColumnGroupRecord> outputRecords,
        Dictionary<string, List<DorleVan.Builder.Elements.Columns.ColumnElement>> columnsById,
        IReadOnlyList<BuilderLevel> levels)
    {
        ArgumentNullException.ThrowIfNull(outputRecords);
        ArgumentNullException.ThrowIfNull(columnsById);
        ArgumentNullException.ThrowIfNull(levels);

        List<DorleVan.Builder.Elements.Columns.ColumnElement> allColumns =
            columnsById.Values.SelectMany(c => c).ToList();

        // With no records and no stamped column there is nothing to reconcile, so the method
        // returns false without touching anything. If any column still carries a key, the pass
        // goes on even with an empty list and regroups those columns under new names starting at
        // index 1.
        if (outputRecords.Count == 0 && !allColumns.Any(c => !string.IsNullOrEmpty(c.ColumnGroupKey)))
        {
            return false;
        }

        // Build (signature, members) for every column; skip the ineligible.
        Dictionary<string, List<DorleVan.Builder.Elements.Columns.ColumnElement>> members =
            new Dictionary<string, List<DorleVan.Builder.Elements.Columns.ColumnElement>>(StringComparer.Ordinal);
        Dictionary<string, ColumnGroupSignature> sigByKey =
            new Dictionary<string, ColumnGroupSignature>(StringComparer.Ordinal);
        List<DorleVan.Builder.Elements.Columns.ColumnElement> ineligible = new List<DorleVan.Builder.Elements.Columns.ColumnElement>();
        // Keys are built exactly as in GroupColumns, so they match keys that ExportGroupRecords
        // stored earlier.
        foreach (DorleVan.Builder.Elements.Columns.ColumnElement col in allColumns)
        {
            GroupSkipReason reason = TryBuildSignature(col, out ColumnGroupSignature sig);
            if (reason != GroupSkipReason.None)
            {
                ineligible.Add(col);
                continue;
            }
            string key = BuildColumnGroupKey(sig);
            if (!members.TryGetValue(key, out List<DorleVan.Builder.Elements.Columns.ColumnElement>? lst))
            {
                members[key] = lst = new List<DorleVan.Builder.Elements.Columns.ColumnElement>();
                sigByKey[key] = sig;
            }
            lst.Add(col);
        }

        // 1. Drop records whose signature has no members now.
        outputRecords.RemoveAll(r => !members.ContainsKey(r.GroupKey));

        // 1b. Safety dedup by GroupKey (keep first per key).
        HashSet<string> seenKeys = new HashSet<string>(StringComparer.Ordinal);
        // Removing duplicate keys here keeps the ToDictionary below from throwing, and the first
        // record for each key wins.
        for (int i = 0; i < outputRecords.Count;)
        {
            if (seenKeys.Add(outputRecords[i].GroupKey))
            {
                i++;
            }
            else
            {
                outputRecords.RemoveAt(i);
            }
        }

        // 2. Order member-signatures like grouping: shape, dimA, dimB, base, top.
        Dictionary<string, int> levelRank = BuildLevelRankMap(levels);
        // At this point byKey holds only surviving records; the new records are added to it
        // further down.
        Dictionary<string, ColumnGroupRecord> byKey = outputRecords.ToDictionary(r => r.GroupKey, StringComparer.Ordinal);
        // Only signatures with no stored record get new groups. The final ordinal tie-break on the
        // key fixes the order when level names differ only in case and therefore share a rank.
        List<string> orderedKeys = members.Keys
            .Where(k => !byKey.ContainsKey(k))
            .OrderBy(k => (int)sigByKey[k].Shape)
            .ThenBy(k => sigByKey[k].DimA)
            .ThenBy(k => sigByKey[k].DimB)
            .ThenBy(k => levelRank.TryGetValue(sigByKey[k].BaseLevelName, out int r) ? r : int.MaxValue)
            .ThenBy(k => levelRank.TryGetValue(sigByKey[k].TopLevelName, out int r) ? r : int.MaxValue)
            .ThenBy(k => k, StringComparer.Ordinal)
            .ToList();

        // New groups continue after the highest surviving index, not after the record count, so
        // gaps remain: if records survive at indices 1 and 3, new keys get 4, 5 and so on. An
        // empty list starts at 1.
        int maxIndex = outputRecords.Count == 0 ? 0 : outputRecords.Max(r => r.GroupIndex);
        HashSet<string> usedNames = new HashSet<string>(outputRecords.Select(r => r.GroupName), StringComparer.OrdinalIgnoreCase);

        foreach (string key in orderedKeys)
        {
            ColumnGroupSignature sig = sigByKey[key];

            string name;
            // The loop moves past any index whose formatted name already belongs to a kept record,
            // ignoring case. It advances maxIndex each time, so the index and the name stay
            // paired.
            do
            {
                maxIndex++;
                name = $"COL-{WallLabelNamingSettings.FormatSequence(maxIndex, "C001")}";
            }
            while (!usedNames.Add(name));

            ColumnGroupRecord rec = new ColumnGroupRecord
            {
                GroupKey = key, Shape = sig.Shape, DimA = sig.DimA, DimB = sig.DimB,
                BaseLevelName = sig.BaseLevelName, TopLevelName = sig.TopLevelName,
                GroupName = name, GroupIndex = maxIndex,
            };
            outputRecords.Add(rec);
            // Adding the new record here means every key in members has an entry when the columns
            // are stamped.
            byKey[key] = rec;
        }

        // 3. Stamp each member with its group's record values.
        foreach (KeyValuePair<string, List<DorleVan.Builder.Elements.Columns.ColumnElement>> kvp in members)
        {
            // This lookup cannot miss, because every member key was either matched to a surviving
            // record or given a new one above.
            ColumnGroupRecord rec = byKey[kvp.Key];
            // The display text uses the same format as GroupColumns, rebuilt from the record's
            // stored values.
            string displayText = $"{rec.GroupName} — {BuildDimensionText(rec.Shape, rec.DimA, rec.DimB)}";
            foreach (DorleVan.Builder.Elements.Columns.ColumnElement col in kvp.Value)
            {
                col.ColumnGroupName  = rec.GroupName;
                col.ColumnGroupKey   = rec.GroupKey;
                col.ColumnGroupIndex = rec.GroupIndex;
                col.ColumnGroupDisplayText = displayText;
            }
        }

        // 4. Un-group ineligible columns.
        foreach (DorleVan.Builder.Elements.Columns.ColumnElement col in ineligible)
        {
            // A column that has lost its level or dimension is cleared, so it no longer shows an
            // old group. Eligible columns are always stamped above, so no up-front reset is needed
            // in this method.
            col.ColumnGroupName        = string.Empty;
            col.ColumnGroupKey         = string.Empty;
            col.ColumnGroupIndex       = 0;
            col.ColumnGroupDisplayText = string.Empty;
        }

        return true;
    }

    /// <summary>
    /// Build the ColumnGroupSummary list from the stored records and the
    /// current member counts of the registered columns.
    /// </summary>
    public static List<ColumnGroupSummary> SummarizeGroups(
        IReadOnlyList<ColumnGroupRecord> records,
        Dictionary<string, List<DorleVan.Builder.Elements.Columns.ColumnElement>> columnsById)
    {
        ArgumentNullException.ThrowIfNull(records);
        ArgumentNullException.ThrowIfNull(columnsById);

        // The counts come from the keys stamped on the columns, so they reflect the last grouping
        // or reconcile run rather than the current geometry.
        Dictionary<string, int> counts = new Dictionary<string, int>(StringComparer.Ordinal);
        foreach (DorleVan.Builder.Elements.Columns.ColumnElement col in columnsById.Values.SelectMany(c => c))
        {
            if (!string.IsNullOrEmpty(col.ColumnGroupKey))
            {
                counts[col.ColumnGroupKey] = counts.TryGetValue(col.ColumnGroupKey, out int c) ? c + 1 : 1;
            }
        }

        // Records are returned in index order, and a record whose key no column carries reports
        // zero members.
        return records
            .OrderBy(r => r.GroupIndex)
            .Select(r => new ColumnGroupSummary
            {
                GroupName = r.GroupName, GroupKey = r.GroupKey, GroupIndex = r.GroupIndex,
                Shape = r.Shape, DimA = r.DimA, DimB = r.DimB,
                BaseLevelName = r.BaseLevelName, TopLevelName = r.TopLevelName,
                MemberCount = counts.TryGetValue(r.GroupKey, out int n) ? n : 0,
                DimensionText = BuildDimensionText(r.Shape, r.DimA, r.DimB),
            })
            .ToList();
    }

    /// <summary>
    /// Rounds to the nearest whole number, with halves going away from zero: 299.5 becomes 300 and
    /// 299.4 becomes 299. Signatures use this rounded value, so 299.6 and 300.4 fall into the same
    /// group.
    /// </summary>
    private static double Round1(double value) =>
        Math.Round(value, MidpointRounding.AwayFromZero);

    /// <summary>
    /// Formats without decimals. A square repeats DimA, a rectangular 300 by 500 column gives
    /// 300x500, and a circular 450 column gives D450. Any other shape value uses the rectangular
    /// format.
    /// </summary>
    private static string BuildDimensionText(ColumnShape shape, double dimA, double dimB) =>
        shape switch
        {
            ColumnShape.Square => $"{dimA:F0}x{dimA:F0}",
            ColumnShape.Rectangular => $"{dimA:F0}x{dimB:F0}",
            ColumnShape.Circular => $"D{dimA:F0}",
            _ => $"{dimA:F0}x{dimB:F0}",
        };
}
