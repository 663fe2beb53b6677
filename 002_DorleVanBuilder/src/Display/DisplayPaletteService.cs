/*
 * Keeps display palettes by name. CreateDefault returns a service holding the structural plan
 * palette, and Get returns null for unknown names.
 */
using DorleVan.Builder.Palettes;

namespace DorleVan.Builder.Display;

public class DisplayPaletteService
{
    private readonly Dictionary<string, DisplayPalette> _palettes = new();

    public void Register(DisplayPalette palette)
    {
        // Registering an existing name replaces the earlier palette.
        _palettes[palette.Name] = palette;
    }

    public DisplayPalette Get(string name)
    {
        return _palettes.TryGetValue(name, out var palette) ? palette : null;
    }

    public static DisplayPaletteService CreateDefault()
    {
        var service = new DisplayPaletteService();
        service.Register(StructuralPlanPalette.Build());
        return service;
    }
}
