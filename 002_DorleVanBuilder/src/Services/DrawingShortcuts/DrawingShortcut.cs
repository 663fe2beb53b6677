namespace DorleVan.Builder.Services.DrawingShortcuts;

/// <summary>
/// The drawing-toolbar command a keyboard accelerator runs. None means no command.
/// </summary>
public enum DrawingShortcut
{
    None,
    FitView,
    Grid,
    Column,
    Beam,
    Slab,
    ShearWall,
    CoreWall,
    Opening,
    Foundation,
    RetainingWall,
    Move,
    Copy,
    Rotate,
    Measure,
    Angle
}
