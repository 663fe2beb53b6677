/*
 * Declares immutable positional records holding grid line and column export data, compared by
 * value.
 */
namespace DorleVan.Builder.Services;

/// <summary>
/// Nothing here ties Angle to the start and end points; each is stored as given.
/// </summary>
public record BuilderRevitUserGridExport(
    string Name,
    string Source,
    double StartX,
    double StartY,
    double EndX,
    double EndY,
    double Angle);

/// <summary>
/// The last three fields default to empty strings, so callers may omit them.
/// </summary>
public record BuilderRevitColumnExport(
    string Id,
    string Name,
    string Type,
    string FamilyName,
    string TypeName,
    string Shape,
    double X,
    double Y,
    double Rotation,
    string BaseLevel,
    string TopLevel,
    double WidthMm,
    double DepthMm,
    double DiameterMm,
    string Material = "",
    string RevitMaterial = "",
    string ColumnGroupName = "");
