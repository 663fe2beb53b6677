namespace DorleVan.Builder.Models;

// The first value of each enum is its default, matching the defaults of the element DTOs.

/// <summary>
/// Column groups sort by this order.
/// </summary>
public enum ColumnShape
{
    Rectangular,
    Square,
    Circular
}

/// <summary>
/// Horizontal and Vertical are fixed orientations; Angle uses the column's own rotation.
/// </summary>
public enum ColumnOrientationMode
{
    Horizontal,
    Vertical,
    Angle
}

/// <summary>
/// The point of a rectangular column that sits at the clicked position.
/// </summary>
public enum ColumnInsertionPoint
{
    Center,
    TopLeft,
    TopRight,
    BottomLeft,
    BottomRight
}

public enum ColumnSystem
{
    Concrete,
    ConcreteRound,
    SingleColumn,
    Steel
}

public enum BeamType
{
    StandardBeam,
    SpandrelBeam,
    TieBeam
}

/// <summary>
/// Reinforced or post-tensioned concrete.
/// </summary>
public enum SlabStructuralType
{
    RC,
    PT
}

public enum SlabDrawingMode
{
    Rectangular,
    FreeSketch
}

public enum WallDrawingType
{
    ShearWall,
    CoreWall
}

/// <summary>
/// Which line of a drawn member follows the picked points; the definition dialogs list them in
/// this order.
/// </summary>
public enum DrawReference
{
    Centerline,
    LeftEdge,
    RightEdge
}

public enum FoundationType
{
    IsolatedFooting,
    StripFooting,
    Raft,
    PileCap
}

public enum GridDirection
{
    X,
    Y
}
