/*
 * Record of one pile's position, millimetre size, level and material; RevitMaterial defaults
 * empty.
 */
namespace DorleVan.Builder.Services;

public record BuilderRevitPileExport(
    string Id,
    double X,
    double Y,
    double DiameterMm,
    double LengthMm,
    string Level,
    string Material,
    string RevitMaterial = "");
