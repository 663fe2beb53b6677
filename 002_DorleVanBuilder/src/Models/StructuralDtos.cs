namespace DorleVan.Builder.Models
{
    /// <summary>
    /// DTO for column design.
    /// </summary>
    public record ColumnDto(
        string Id,
        string BaseLevelName,
        string TopLevelName,
        string Shape,
        double Width,
        double Depth,
        double Size,
        double Diameter,
        string MaterialName,
        double X,
        double Y,
        string OrientationMode,
        double RotationAngleDegrees,
        string ColumnSystem = "Concrete",
        string ColumnGroupName = "",
        string ColumnGroupKey = "",
        int ColumnGroupIndex = 0,
        string ColumnGroupDisplayText = "");

    /// <summary>
    /// DTO for beam design.
    /// </summary>
    public record BeamDto(
        string Id,
        string LevelName,
        double StartX,
        double StartY,
        double EndX,
        double EndY,
        double WidthMm,
        double DepthMm,
        string MaterialName,
        string BeamType = "StandardBeam", 
        double OffsetMm = 0.0);
}
