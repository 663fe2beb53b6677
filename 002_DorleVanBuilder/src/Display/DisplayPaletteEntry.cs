/*
 * Describes one key's drawing style, defaulting to black, line weight 1, and an empty hatch key
 * and label.
 */
namespace DorleVan.Builder.Display;

public class DisplayPaletteEntry
{
    public string Key { get; init; } = string.Empty;

    public string ColorHex { get; init; } = "#000000";

    public string HatchKey { get; init; } = string.Empty;

    public int LineWeight { get; init; } = 1;

    public string Label { get; init; } = string.Empty;
}
