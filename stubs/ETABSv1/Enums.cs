// Stand-in for the ETABS API (ETABSv1): the enumerations the project uses, with the values the
// ETABS API gives them (the project casts some of them to and from int).
namespace ETABSv1;

public enum eUnits
{
    kN_m_C = 6,
}

public enum eItemType
{
    Objects = 0,
}

public enum eFramePropType
{
    Rectangular = 8,
    Circle = 9,
    General = 10,
}

public enum eMatType
{
    Steel = 1,
    Concrete = 2,
    Rebar = 6,
}

public enum eShellType
{
    ShellThin = 1,
}

public enum eWallPropType
{
    Specified = 1,
}

public enum eSlabType
{
    Slab = 0,
}

/// <summary>The project casts its type codes 1, 2, 3, 5, 6, 8 and 10 to this enum.</summary>
public enum eLoadPatternType
{
    Dead = 1,
    SuperDead = 2,
    Live = 3,
    Quake = 5,
    Wind = 6,
    Other = 8,
    Temperature = 10,
}

/// <summary>Callers pass default(eLoadCaseType) (0), which lists cases of every type.</summary>
public enum eLoadCaseType
{
    LinearStatic = 1,
}

public enum eFrameDesignOrientation
{
    Column = 1,
    Beam = 2,
    Brace = 3,
    Null = 4,
}
