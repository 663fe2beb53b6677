namespace DorleVan.Builder.Models;

public enum SeismicAxis
{
    X,
    Y
}

/// <summary>
/// Whether property modifiers are written into the section definitions or assigned to each
/// element.
/// </summary>
public enum ModifierAssignmentMethod
{
    AssignInSectionDefinition,
    AssignToElements
}

/// <summary>
/// In DefaultGoodValues a modifier reports its default factors; in UserDefined the edited ones.
/// </summary>
public enum ModifierMode
{
    DefaultGoodValues,
    UserDefined
}

public enum FrameCategory
{
    Column,
    Beam
}

public enum AreaCategory
{
    SlabRC,
    SlabPT,
    Wall,
    RetainingWall
}

/// <summary>
/// CenterToCenter joins beams to column centres; AsDrawn keeps the drawn ends.
/// </summary>
public enum BeamColumnModelingMethod
{
    CenterToCenter,
    AsDrawn
}

public enum PDeltaMethod
{
    None,
    IterativeBasedOnLoads
}

public enum DiaphragmRigidity
{
    Rigid,
    SemiRigid
}

/// <summary>
/// How a load combination adds up its load patterns.
/// </summary>
public enum CombinationType
{
    LinearAdditive,
    Envelope,
    AbsoluteAdditive,
    SRSS,
    RangeAdditive
}

/// <summary>
/// One drawing output row exists per value.
/// </summary>
public enum DrawingOutputType
{
    StructuralFramingPlans,
    LoadingPlans,
    ColumnsAndAxesPlans,
    ColumnSchedule,
    Sections
}
