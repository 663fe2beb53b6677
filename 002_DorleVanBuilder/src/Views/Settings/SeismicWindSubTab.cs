namespace DorleVan.Builder.Views.Settings;

/// <summary>The shell's Seismic and Wind tabs, which share one <see cref="SeismicWindView"/>.</summary>
public enum SeismicWindSubTab
{
    Seismic,
    Wind,
}
