namespace DorleVan.Builder.Display;

public class DisplayPalette
{
    public string Name { get; init; } = string.Empty;

    /// <summary>Property keys are element color-key strings (e.g. "Wall", "Column").</summary>
    public Dictionary<string, DisplayPaletteEntry> Entries { get; init; } = new();

    /// <summary>
    /// Returns null for an unknown key. Lookup is case-sensitive because the dictionary has the
    /// default comparer.
    /// </summary>
    public DisplayPaletteEntry Get(string key)
    {
        return Entries.TryGetValue(key, out var entry) ? entry : null;
    }
}
