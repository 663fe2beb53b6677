/*
 * Immutable records carrying the project's name and units, each level's elevation, height and
 * story links, and each grid line's axis and extent.
 */
namespace DorleVan.Builder.Services;

public record BuilderRevitProjectExport(string Name, string Units);

public record BuilderRevitLevelExport(
    string Name,
    double Elevation,
    double Height,
    bool IsMasterStory,
    string SimilarTo);

public record BuilderRevitGridExport(
    string Name,
    string Axis,
    double Start,
    double End,
    double Offset);
