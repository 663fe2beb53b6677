namespace DorleVan.Builder.Models;

/// <summary>
/// The active tool of the structure plans. Select is the default.
/// </summary>
public enum StructureTool
{
    Select,
    Move,
    Copy,
    Rotate,
    Align,
    DrawGrid,
    DrawSlab,
    DrawBeam,
    DrawWall,
    DrawColumn,
    DrawFoundation,
    DrawRetainingWall,
    DrawPile,
    DrawOpening,
    DrawDetailLine,
    Beam,
    Wall,
    Pile,
    Column,
    ShearWall,
    CoreWall,
    PedestalEl,
    SelectStructure,
    EnquireStructure,
    MeasureStructure,
    ConfigureStructure,
    CantileverTruss,
    ParallelChordTruss,
    SectionTruss,
    ShearTrussMulti
}
