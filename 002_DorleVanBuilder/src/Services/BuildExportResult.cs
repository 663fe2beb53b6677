namespace DorleVan.Builder.Services;

/// <summary>
/// Structured result of a model export: the final model plus per-category counts,
/// the number of skipped columns and beams, and a list of human-readable warnings.
/// </summary>
public record BuildExportResult(
    BuilderRevitExportModel Model,
    int ColsExported,
    int ColsSkipped,
    int BeamsExported,
    int BeamsSkipped,
    List<string> Warnings,
    int WallsExported = 0,
    int RetWallsExported = 0,
    int SlabsExported = 0,
    int OpeningsExported = 0,
    int FoundsExported = 0,
    int PilesExported = 0);
