namespace DorleVan.Builder.Models.Cad;

/// <summary>One layer of a loaded CAD file: its name, visibility, colour and entity count.</summary>
public sealed class CadLayer
{
    public int EntityCount { get; set; }
    /// <summary>
    /// "0" is also the default layer name of CadVisual.
    /// </summary>
    public string Name { get; init; } = "0";
    public bool IsVisible { get; set; } = true;
    /// <summary>Packed ARGB; opaque white by default.</summary>
    public uint ColorArgb { get; init; } = 0xFF_FFFFFF;
}
