using System;
using System.Collections.Generic;
using System.Linq;

namespace DorleVan.Builder.Services.Selection;

/// <summary>A selectable object category with its human-readable label and item count.</summary>
public sealed record SelectionCategory(string ObjectType, string Label, int Count);

/// <summary>
/// Pure helpers for the "choose what to export" step: human-readable category
/// labels, category summaries, and keeping only a chosen set of object types.
///
/// No Revit or ETABS API is touched here, so the logic is fully unit-testable
/// without either application running.
/// </summary>
public static class SelectionCategoryFilter
{
    /// <summary>
    /// Keys compare ordinally and case-sensitively, so "beam" or "BEAM" has no entry, and LabelFor
    /// returns it unchanged. KnownObjectTypes is copied from these keys once, when the type
    /// initializes.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> Labels =
        new Dictionary<string, string>(StringComparer.Ordinal)
        {
            ["Beam"] = "Beams",
            ["Column"] = "Columns",
            ["DetailLine"] = "Detail Lines",
            ["DrawnGrid"] = "User Grids",
            ["Foundation"] = "Foundations",
            ["Opening"] = "Openings",
            ["Pile"] = "Piles",
            ["RetainingWall"] = "Retaining Walls",
            ["Slab"] = "Slabs",
            ["Wall"] = "Walls",
        };

    /// <summary>
    /// All object types that have an explicit label.
    /// </summary>
    public static IReadOnlyList<string> KnownObjectTypes { get; } = [.. Labels.Keys];

    /// <summary>
    /// Falls back to the raw type string for any object type without an explicit
    /// label, so an unknown category still shows a name rather than nothing at all.
    /// </summary>
    public static string LabelFor(string objectType) =>
        Labels.TryGetValue(objectType, out var label) ? label : objectType;

    /// <summary>
    /// One entry per distinct object type, counting how many items have that
    /// type, sorted alphabetically by label (object type as the tie-break), so
    /// the result does not depend on the order the caller passes items in.
    /// </summary>
    public static IReadOnlyList<SelectionCategory> Summarize<T>(
        IEnumerable<T> items, Func<T, string?> typeOf) =>
        items.GroupBy(typeOf, StringComparer.Ordinal)
            .Select(g => new SelectionCategory(g.Key!, LabelFor(g.Key!), g.Count()))
            .OrderBy(c => c.Label, StringComparer.OrdinalIgnoreCase)
            .ThenBy(c => c.ObjectType, StringComparer.Ordinal)
            .ToList();

    /// <summary>Keeps only the items whose object type is in <paramref name="keepTypes"/>.</summary>
    public static List<T> Apply<T>(
        IEnumerable<T> items, Func<T, string?> typeOf, IReadOnlySet<string> keepTypes) =>
        items.Where(i => keepTypes.Contains(typeOf(i)!)).ToList();

    /// <summary>Sum of counts for the selected categories (for a "N selected" caption).</summary>
    public static int CountSelected(
        IEnumerable<SelectionCategory> categories, IReadOnlySet<string> keepTypes) =>
        categories.Where(c => keepTypes.Contains(c.ObjectType)).Sum(c => c.Count);
}
