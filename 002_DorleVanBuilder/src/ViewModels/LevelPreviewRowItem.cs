namespace DorleVan.Builder.ViewModels;

/// <summary>One row in the levels summary.</summary>
public sealed record LevelPreviewRowItem(
    string Name,
    string ElevationText,
    bool IsBase);
