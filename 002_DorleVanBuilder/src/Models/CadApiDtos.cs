/*
 * Declares immutable positional records carrying wall, foundation and retaining-wall data.
 */
using System.Collections.Generic;

namespace DorleVan.Builder.Models;



/// <summary>
/// The trailing parameters take defaults, so a caller passing only geometry and names gets
/// WallDrawingType "ShearWall" and WallLabelMode "Auto Label".
/// </summary>
public record WallDto(
    string Id,
    string BaseLevelName,
    string TopLevelName,
    double StartX,
    double StartY,
    double EndX,
    double EndY,
    double ThicknessMm,
    string MaterialName,
    string WallDrawingType = "ShearWall",
    string WallLabel = "",
    string WallLabelMode = "Auto Label"
);


/// <summary>
/// WidthMm and LengthMm default to zero and PolygonPoints to null, so readers must handle those
/// unset values.
/// </summary>
public record FoundationDto(
    string Id,
    double X1,
    double Y1,
    double X2,
    double Y2,
    double ThicknessMm,
    double DepthMm,
    string LevelName,
    string MaterialName,
    string FoundationType = "IsolatedFooting",
    double WidthMm = 0,
    double LengthMm = 0,
    string DrawReference = "Centerline",
    List<PointDto>? PolygonPoints = null
);

public record RetainingWallDto(
    string Id,
    double StartX,
    double StartY,
    double EndX,
    double EndY,
    double ThicknessMm,
    double HeightMm,
    string BaseLevelName,
    string TopLevelName,
    string MaterialName
);
