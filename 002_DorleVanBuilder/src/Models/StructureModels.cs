/*
 * Plain data holders for beams, columns and walls placed on named levels, with no change
 * notification. Each gets a new GUID string Id at construction. Beams and walls are defined by
 * start and end plan coordinates. Columns are defined by one X,Y point together with a shape, an
 * orientation and an insertion point.
 */
namespace DorleVan.Builder.Models;

public class StructureBeam
{
    public string Id { get; set; } = Guid.NewGuid().ToString();
    public double StartX { get; set; }
    public double StartY { get; set; }
    public double EndX { get; set; }
    public double EndY { get; set; }
    /// <summary>
    /// A new beam has a 300 by 600 mm section, and a new wall is 200 mm thick.
    /// </summary>
    public double WidthMm { get; set; } = 300;
    public double DepthMm { get; set; } = 600;
    public string LevelName { get; set; } = string.Empty;
    public BeamType BeamType { get; set; }
    public string MaterialName { get; set; } = string.Empty;
    public double OffsetMm { get; set; }
}

public class StructureColumn
{
    public string Id { get; set; } = Guid.NewGuid().ToString();
    public string BaseLevelName { get; set; } = string.Empty;
    public string TopLevelName { get; set; } = string.Empty;
    public ColumnShape Shape { get; set; }
    /// <summary>
    /// Width, Depth, Size and Diameter are all stored whatever the Shape, and this class neither
    /// clears nor checks the ones a shape does not use.
    /// </summary>
    public double Width { get; set; }
    public double Depth { get; set; }
    public double Size { get; set; }
    public double Diameter { get; set; }
    public string MaterialName { get; set; } = "Concrete";
    public double X { get; set; }
    public double Y { get; set; }
    public ColumnOrientationMode OrientationMode { get; set; }
    public double RotationAngleDegrees { get; set; }
    public ColumnInsertionPoint InsertionPoint { get; set; }
}

public class StructureWall
{
    public string Id { get; set; } = Guid.NewGuid().ToString();
    public double StartX { get; set; }
    public double StartY { get; set; }
    public double EndX { get; set; }
    public double EndY { get; set; }
    public double ThicknessMm { get; set; } = 200;
    public string BaseLevelName { get; set; } = string.Empty;
    public string TopLevelName { get; set; } = string.Empty;
    public WallDrawingType WallDrawingType { get; set; }
    public string MaterialName { get; set; } = string.Empty;
    /// <summary>
    /// The label mode is free text defaulting to Auto Label, and WallLabel starts empty.
    /// </summary>
    public string WallLabelMode { get; set; } = "Auto Label";
    public string WallLabel { get; set; } = string.Empty;
}
