namespace DorleVan.Builder.Models;

/// <summary>
/// The materials one element type ("Column", "Beam", "RcSlab", …) is built of. The two labels name
/// the type's first and second rebar material for display.
/// </summary>
public class ElementTypeMaterialSettings
{
    public ElementTypeMaterialSettings(string elementType, string rebar1Label, string rebar2Label)
    {
        ElementType = elementType;
        Rebar1Label = rebar1Label;
        Rebar2Label = rebar2Label;
    }

    public string ElementType { get; }
    public string Rebar1Label { get; }
    public string Rebar2Label { get; }
    public string? ConcreteMaterialName { get; set; }
    public string? Rebar1MaterialName { get; set; }
    public string? Rebar2MaterialName { get; set; }
    public string? SteelMaterialName { get; set; }
}
