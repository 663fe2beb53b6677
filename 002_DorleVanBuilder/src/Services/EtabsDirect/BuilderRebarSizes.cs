using System.Runtime.CompilerServices;
using ETABSv1;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.Services.EtabsDirect;

/// <summary>
/// Puts the Builder's rebar sizes into the ETABS rebar size table (so column rebar and pier
/// overwrites can name them) and writes the shear-wall pier design overwrites.
/// </summary>
internal static class BuilderRebarSizes
{
    private const string RebarSizesTable = "Reinforcing Bar Sizes";
    private static readonly string[] RebarSizeFields = { "Name", "Diameter", "Area" };
    private const string PierOverwritesTable = "Shear Wall Pier Design Overwrites";
    private static readonly string[] PierOverwriteFields =
        { "Story", "Pier", "Material", "EdgeBar", "EndBar", "BarSpacing", "ClearCover" };

    /// <summary>
    /// Adds every Builder size (non-blank id, positive diameter) that ETABS does not list yet,
    /// keeping the sizes already there, then checks the required ids (all Builder sizes when
    /// requiredBarIds is null) against the table. False, with a warning, when any is missing.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static bool EnsureBuilderRebarSizesDefined(
        cSapModel sap, IReadOnlyList<RebarSize> sizes, BuildReport result, List<string> log, ISet<string>? requiredBarIds)
    {
        var rows = ReadRows(sap, RebarSizesTable, RebarSizeFields);
        var defined = new HashSet<string>(rows.Select(r => r[0]), StringComparer.OrdinalIgnoreCase);
        var usable = sizes.Where(s => !string.IsNullOrWhiteSpace(s.BarId) && s.BarDiameter > 0).ToList();
        var added = new List<string>();
        foreach (var size in usable)
        {
            string id = size.BarId.Trim();
            if (!defined.Add(id))
                continue;
            double areaMm2 = size.BarArea > 0 ? size.BarArea : Math.PI * size.BarDiameter * size.BarDiameter / 4.0;
            rows.Add(new[] { id, LateralLoadTables.FormatInvariant(size.BarDiameter / 1000.0), LateralLoadTables.FormatInvariant(areaMm2 / 1e6) });
            added.Add(id);
        }

        if (added.Count > 0
            && !EtabsTableEditor.TryWriteTable(sap, RebarSizesTable, RebarSizeFields, rows, out _, out string error))
        {
            log.Add($"  Rebar sizes: adding [{string.Join(", ", added)}] FAILED — {error}");
            defined.ExceptWith(added);
        }
        else
        {
            log.Add($"  Rebar sizes: {added.Count} added [{string.Join(", ", added)}], {rows.Count} defined in ETABS.");
        }

        var required = requiredBarIds ?? usable.Select(s => s.BarId.Trim()).ToHashSet(StringComparer.OrdinalIgnoreCase);
        var missing = required.Where(id => !defined.Contains(id)).ToList();
        if (missing.Count == 0)
            return true;

        result.Warnings.Add($"Rebar size(s) [{string.Join(", ", missing)}] are not defined in ETABS — add them to the Builder rebar sizes.");
        return false;
    }

    /// <summary>
    /// One overwrite row per (story, pier): the pier's material, its bar as edge and end bar, the
    /// bar spacing and clear cover (mm in, metres to ETABS), each falling back to the given
    /// default. The apply log goes to result.DatabaseImportLogs.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static void ApplyShearWallPierOverwrites(
        cSapModel sap,
        IReadOnlyList<(string Story, string Pier)> storyPiers,
        IReadOnlyDictionary<string, string> pierMaterial,
        IReadOnlyDictionary<string, string> pierBarId,
        IReadOnlyDictionary<string, double> pierSpacingMm,
        string defaultBarId,
        double defaultSpacingMm,
        IReadOnlyDictionary<string, double> pierCoverMm,
        double defaultCoverMm,
        BuildReport result,
        List<string> log)
    {
        var rows = storyPiers.Select(row =>
        {
            string bar = pierBarId.GetValueOrDefault(row.Pier, defaultBarId);
            return new[]
            {
                row.Story, row.Pier, pierMaterial.GetValueOrDefault(row.Pier, ""), bar, bar,
                LateralLoadTables.FormatInvariant(pierSpacingMm.GetValueOrDefault(row.Pier, defaultSpacingMm) / 1000.0),
                LateralLoadTables.FormatInvariant(pierCoverMm.GetValueOrDefault(row.Pier, defaultCoverMm) / 1000.0),
            };
        }).ToList();

        bool written = EtabsTableEditor.TryWriteTable(sap, PierOverwritesTable, PierOverwriteFields, rows,
            out string importLog, out string error);
        if (!string.IsNullOrEmpty(importLog))
            result.DatabaseImportLogs.Add(importLog);
        log.Add($"  Shear Wall Pier Design Overwrites: {rows.Count} row(s) — {(written ? "applied and read back" : "FAILED: " + error)}");
        if (!written)
            result.Warnings.Add($"Shear Wall Pier Design Overwrites not applied ({error}); the piers keep the ETABS defaults.");
    }

    /// <summary>The table's rows laid out in these fields (a field the table lacks reads as "").</summary>
    private static List<string[]> ReadRows(cSapModel sap, string tableKey, string[] fields)
    {
        if (!EtabsTableEditor.TryReadTable(sap, tableKey, out var tableFields, out var tableRows))
            return new List<string[]>();
        int[] index = fields.Select(f => Array.FindIndex(tableFields, t => string.Equals(t, f, StringComparison.OrdinalIgnoreCase))).ToArray();
        return tableRows.Select(row => index.Select(i => i >= 0 ? row[i] : "").ToArray()).ToList();
    }
}
