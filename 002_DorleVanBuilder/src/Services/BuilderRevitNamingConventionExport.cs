/*
 * Record pairing an element with its naming convention and a preview string.
 */
namespace DorleVan.Builder.Services;

public record BuilderRevitNamingConventionExport(
    string Element,
    string Convention,
    string Preview);
