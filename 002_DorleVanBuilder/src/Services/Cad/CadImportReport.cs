/*
 * Holds what was learned from reading a CAD drawing file: the file's identity, its layers, the
 * primitives and visuals in native units with their bounds, entity counters, and per-type tallies.
 * DescribeUnsupported and Summarize turn these tallies into localized text. Both only read the
 * current state, so their output reflects whatever has been filled in when they are called.
 */
using DorleVan.Builder.Models;
using DorleVan.Builder.Models.Cad;

namespace DorleVan.Builder.Services.Cad;

public sealed class CadImportReport
{
    public string FilePath { get; init; } = string.Empty;
    public string FileHash { get; init; } = string.Empty;
    public string DxfVersion { get; init; } = string.Empty;
    public CadUnit DetectedUnit { get; init; }

    public List<CadLayer> Layers { get; } = new();

    public List<CadPrimitive> NativePrimitives { get; } = new();
    public List<CadVisual> NativeVisuals { get; } = new();
    public Aabb NativeBounds { get; set; } = Aabb.Empty;
    public int ModelSpaceEntityCount { get; set; }
    public int SupportedEntityCount { get; set; }
    public int UnsupportedEntityCount { get; set; }
    public int VisualEntityCount { get; set; }
    public bool Truncated { get; set; }
    public long TraversalCount { get; set; }
    /// <summary>
    /// Keys ignore case, so "LINE" and "line" are counted together under one entry.
    /// </summary>
    public Dictionary<string, int> UnsupportedByType { get; } = new(StringComparer.OrdinalIgnoreCase);
    public Dictionary<string, int> FunctionalByType { get; } = new(StringComparer.OrdinalIgnoreCase);
    public Dictionary<string, int> VisualByType { get; } = new(StringComparer.OrdinalIgnoreCase);
    public Dictionary<string, int> SimplifiedByType { get; } = new(StringComparer.OrdinalIgnoreCase);
    public Dictionary<string, int> MalformedByType { get; } = new(StringComparer.OrdinalIgnoreCase);

    public string DescribeUnsupported()
    {
        // With no unsupported types, returns the localized message for that case instead of an
        // empty join.
        if (UnsupportedByType.Count == 0)
            return DorleVan.Builder.Services.Localization.Translate(DorleVan.Builder.Services.Localization.S.CadNoUnsupported);
        return string.Join(DorleVan.Builder.Services.Localization.Translate(DorleVan.Builder.Services.Localization.S.SepComma),
            UnsupportedByType.OrderByDescending(kv => kv.Value).Select(kv => $"{kv.Key} × {kv.Value}"));
    }

    public string Summarize()
    {
        int functional = FunctionalByType.Values.Sum();
        int visual = VisualByType.Values.Sum();
        int simplified = SimplifiedByType.Values.Sum();
        int malformed = MalformedByType.Values.Sum();
        // The unsupported figure is the number of distinct entity types, not the number of
        // entities, unlike the other four figures, which are summed counts.
        var summary = $"{DorleVan.Builder.Services.Localization.Translate(DorleVan.Builder.Services.Localization.S.CadSummaryFunctional)}={functional}, {DorleVan.Builder.Services.Localization.Translate(DorleVan.Builder.Services.Localization.S.CadSummaryVisual)}={visual}, {DorleVan.Builder.Services.Localization.Translate(DorleVan.Builder.Services.Localization.S.CadSummarySimplified)}={simplified}, {DorleVan.Builder.Services.Localization.Translate(DorleVan.Builder.Services.Localization.S.CadSummaryUnsupported)}={UnsupportedByType.Count} {DorleVan.Builder.Services.Localization.Translate(DorleVan.Builder.Services.Localization.S.CadEntityTypes)}, {DorleVan.Builder.Services.Localization.Translate(DorleVan.Builder.Services.Localization.S.CadSummaryMalformed)}={malformed}";
        // A truncated import gets the localized partial-import note appended after a space.
        if (Truncated) summary += " " + DorleVan.Builder.Services.Localization.Translate(DorleVan.Builder.Services.Localization.S.CadImportPartial);
        return summary;
    }
}
