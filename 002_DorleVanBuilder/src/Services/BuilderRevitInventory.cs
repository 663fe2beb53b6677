/*
 * Immutable records with value equality that carry beam, point and wall data as strings and
 * numbers.
 */
namespace DorleVan.Builder.Services;

/// <summary>
/// Callers may omit the last three string arguments, which then default to empty.
/// </summary>
public record BuilderRevitBeamExport(
    string Id,
    string Name,
    string Type,
    string FamilyName,
    string TypeName,
    string Level,
    double StartX,
    double StartY,
    double EndX,
    double EndY,
    double ZOffset,
    double Rotation,
    double WidthMm,
    double DepthMm,
    string BeamType = "",
    string Material = "",
    string RevitMaterial = "");

public record BuilderRevitPointExport(double X, double Y);

/// <summary>
/// Only the final string can be omitted; Material must be passed.
/// </summary>
public record BuilderRevitWallExport(
    string Id,
    string WallType,
    double StartX,
    double StartY,
    double EndX,
    double EndY,
    double ThicknessMm,
    string BaseLevel,
    string TopLevel,
    string Material,
    string RevitMaterial = "");
