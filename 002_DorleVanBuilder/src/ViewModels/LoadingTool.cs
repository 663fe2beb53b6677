namespace DorleVan.Builder.ViewModels;

/// <summary>The Loading Plans tools: pick a line load or slab, or draw line-load placements.</summary>
public enum LoadingTool
{
    Select,
    DrawLineLoad,
}
