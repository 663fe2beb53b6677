/*
 * Builds a named display palette that maps each structural and loading display-type key to a hex
 * colour and a human-readable label.
 */
using System.Collections.Generic;
using DorleVan.Builder.Display;

namespace DorleVan.Builder.Palettes;

/// <summary>
/// Structural plan-display palette. Display metadata only:
/// colour and a human label per structural display type.
/// </summary>
public static class StructuralPlanPalette
{
    /// <summary>
    /// Also used as the built palette's Name, so code that looks the palette up by name and the
    /// palette itself stay in step.
    /// </summary>
    public const string Name = "StructuralPlan";

    /// <summary>
    /// Each call returns a new palette and dictionary. Every dictionary key repeats its entry's
    /// Key, so keep both equal when adding a type. A repeated key here silently overwrites the
    /// earlier entry instead of throwing.
    /// </summary>
    public static DisplayPalette Build() => new()
    {
        Name = Name,
        Entries = new Dictionary<string, DisplayPaletteEntry>
        {
            ["Structural.Column"] = E("Structural.Column", "#FFD700", "Column"),
            ["Structural.Beam"] = E("Structural.Beam", "#FF8C00", "Beam"),
            ["Structural.Wall"] = E("Structural.Wall", "#90A0C0", "Wall"),
            ["Structural.Slab"] = E("Structural.Slab", "#2B9CFF", "Slab RC"),
            ["Structural.Slab.PT"] = E("Structural.Slab.PT", "#1AC088", "Slab PT"),
            ["Structural.Opening"] = E("Structural.Opening", "#E05C5C", "Opening"),
            // Non-centerline structural display items.
            ["Structural.Foundation"] = E("Structural.Foundation", "#8B4F13", "Foundation"),
            ["Structural.RetainingWall"] = E("Structural.RetainingWall", "#60B080", "Retaining Wall"),
            ["Structural.Pile"] = E("Structural.Pile", "#30A0D0", "Pile"),
            ["Loading.Residential"] = E("Loading.Residential", "#2196F3", "Residential"),
            ["Loading.Balcony"] = E("Loading.Balcony", "#00BCD4", "Balcony"),
            ["Loading.Corridor"] = E("Loading.Corridor", "#009688", "Corridor"),
            ["Loading.Roof"] = E("Loading.Roof", "#607D8B", "Roof"),
        },
    };

    /// <summary>
    /// Arguments go key, then colour as a "#RRGGBB" string, then label.
    /// </summary>
    private static DisplayPaletteEntry E(string key, string color, string label) =>
        new() { Key = key, ColorHex = color, Label = label };
}
