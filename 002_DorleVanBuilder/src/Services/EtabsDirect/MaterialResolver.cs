using DorleVan.Builder.Models;
using static ConstantTables;

namespace DorleVan.Builder.Services.EtabsDirect;

/// <summary>
/// Resolves the ETABS material name assigned to an element type from the configured
/// concrete materials and element-type material settings.
/// </summary>
internal static class MaterialResolver
{
    /// <summary>
    /// Resolves the ETABS material name that <paramref name="elementType"/> is
    /// assigned to. Without an assignment the first material is used; any fallback
    /// or failure is described in <paramref name="warning"/>.
    /// </summary>
    internal static string? ResolveEtabsName(
        string elementType,
        IReadOnlyList<ConcreteMaterial>? materials,
        IReadOnlyList<ElementTypeMaterialSettings>? elementMaterialSettings,
        out string? warning)
    {
        // A null warning means the name was resolved from an explicit assignment without fallback.
        warning = null;

        // Element types match case-insensitively; with duplicate settings the first one wins.
        var assignment = elementMaterialSettings?.FirstOrDefault(
            x => string.Equals(x.ElementType, elementType, StringComparison.OrdinalIgnoreCase));

        if (assignment is null)
        {
            // With no assignment, the first configured material is used and a warning says so.
            var fallback = materials?.FirstOrDefault();
            if (fallback is null || string.IsNullOrWhiteSpace(fallback.EtabsName))
            {
                warning = "Material preflight could not resolve a concrete material for "
                    + elementType + " assignment. ETABS material pull skipped.";
                // Failures return an empty string, not null.
                return "";
            }

            warning = $"{StringLookup.Resolve(DataTable34.Values34, Block8_02.Data8_02, Block8_01.Data8_01)}{elementType}{StringLookup.Resolve(DataTable35.Values35, Block8_02.Data8_02, Block8_01.Data8_01)}{fallback.EtabsName}{StringLookup.Resolve(DataTable36.Values36, Block8_02.Data8_02, Block8_01.Data8_01)}";
            return fallback.EtabsName;
        }

        // A null assigned name becomes empty, so only a material with an empty name could match
        // it.
        var assigned = assignment.ConcreteMaterialName ?? "";
        // Matching is ordinal and case-sensitive, against either the DorleVan name or the ETABS
        // name, unlike the element-type match above.
        var match = materials?.FirstOrDefault(
            m => string.Equals(m.DorleVanName, assigned, StringComparison.Ordinal)
              || string.Equals(m.EtabsName,    assigned, StringComparison.Ordinal));

        if (match is null)
        {
            warning = $"{StringLookup.Resolve(DataTable38.Values38, Block8_02.Data8_02, Block8_01.Data8_01)}{elementType}{StringLookup.Resolve(DataTable39.Values39, Block8_02.Data8_02, Block8_01.Data8_01)}{assigned}{StringLookup.Resolve(DataTable40.Values40, Block8_02.Data8_02, Block8_01.Data8_01)}";
            return "";
        }

        if (string.IsNullOrWhiteSpace(match.EtabsName))
        {
            warning = $"{StringLookup.Resolve(DataTable42.Values42, Block8_02.Data8_02, Block8_01.Data8_01)}{match.DorleVanName}{StringLookup.Resolve(DataTable43.Values43, Block8_02.Data8_02, Block8_01.Data8_01)}{elementType}{StringLookup.Resolve(DataTable44.Values44, Block8_02.Data8_02, Block8_01.Data8_01)}";
            return "";
        }

        return match.EtabsName;
    }

    internal static string? ResolveEtabsNameWithWarnings(
        string elementType,
        IReadOnlyList<ConcreteMaterial>? materials,
        IReadOnlyList<ElementTypeMaterialSettings>? elementMaterialSettings,
        List<string> warnings)
    {
        var mat = ResolveEtabsName(
            elementType, materials, elementMaterialSettings, out var warning);

        // The same warning text is added only once, so repeated lookups for one element type do
        // not repeat it.
        if (warning is not null && warnings is not null && !warnings.Contains(warning))
            warnings.Add(warning);

        return mat;
    }
}
