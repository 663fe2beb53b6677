// Stand-in for the ETABS API (ETABSv1): the model the stand-in keeps in memory. It starts empty
// (no stories, objects, properties, patterns, cases or tables) and holds what the API calls write.
namespace ETABSv1;

internal sealed class ModelData
{
    /// <summary>Points closer than this in every coordinate are one point, as objects share joints.</summary>
    private const double MergeTolerance = 1e-6;

    private static readonly StringComparer Names = StringComparer.OrdinalIgnoreCase;

    public eUnits Units = eUnits.kN_m_C;
    public bool IsLocked;
    public readonly List<StoryData> Stories = new();
    public readonly Dictionary<string, PointData> Points = new(Names);
    public readonly Dictionary<string, ObjectData> Frames = new(Names);
    public readonly Dictionary<string, ObjectData> Areas = new(Names);
    public readonly Dictionary<string, ObjectData> Links = new(Names);
    public readonly Dictionary<string, FramePropData> FrameProps = new(Names);
    public readonly Dictionary<string, AreaPropData> AreaProps = new(Names);
    public readonly Dictionary<string, LinkPropData> LinkProps = new(Names);
    public readonly Dictionary<string, MaterialData> Materials = new(Names);
    public readonly List<string> PierLabels = new();
    public readonly Dictionary<string, PatternData> Patterns = new(Names);
    public readonly Dictionary<string, CaseData> Cases = new(Names);
    public readonly Dictionary<string, TableData> Tables = new(Names);
    public readonly Dictionary<string, TableData> StagedTables = new(Names);

    /// <summary>The point at these coordinates, made if there is none yet.</summary>
    public string PointAt(double x, double y, double z)
    {
        foreach (var point in Points)
        {
            if (Math.Abs(point.Value.X - x) <= MergeTolerance && Math.Abs(point.Value.Y - y) <= MergeTolerance
                && Math.Abs(point.Value.Z - z) <= MergeTolerance)
                return point.Key;
        }

        string name = FreeName(Points, "");
        Points[name] = new PointData(x, y, z);
        return name;
    }

    /// <summary>
    /// The name a new object gets: the user's name when given (null when that name is taken),
    /// else the first free number.
    /// </summary>
    public static string FreeName<T>(Dictionary<string, T> existing, string userName)
    {
        if (!string.IsNullOrEmpty(userName))
            return existing.ContainsKey(userName) ? null : userName;
        int number = existing.Count + 1;
        while (existing.ContainsKey(number.ToString()))
            number++;
        return number.ToString();
    }

    /// <summary>Copies a list into the count and array a GetNameList call returns.</summary>
    public static int NameList(IEnumerable<string> names, ref int count, ref string[] list)
    {
        list = names.ToArray();
        count = list.Length;
        return 0;
    }

    public static double[] Ones(int count) => Enumerable.Repeat(1.0, count).ToArray();
}

internal sealed record StoryData(string Name, double Elevation, double Height, bool IsMaster, string SimilarTo,
    bool SpliceAbove, double SpliceHeight);

internal sealed class PointData
{
    public PointData(double x, double y, double z) => (X, Y, Z) = (x, y, z);

    public double X { get; }
    public double Y { get; }
    public double Z { get; }
    public bool[] Restraint = new bool[6];
}

/// <summary>A frame, area or link object: its points, property and what is assigned to it.</summary>
internal sealed class ObjectData
{
    public ObjectData(string[] points, string property, int modifierCount)
    {
        Points = points;
        Property = property;
        Modifiers = ModelData.Ones(modifierCount);
    }

    public string[] Points { get; }
    public string Property;
    public double[] Modifiers;
    public double LocalAxisAngle;
    public bool IsOpening;
    public bool Selected;
    public string Pier = "";
    public readonly List<LoadData> Loads = new();
}

internal enum LoadKind
{
    Distributed,
    Uniform,
    Temperature,
}

/// <summary>
/// One load assigned to an object. Values holds the distances and values of a distributed load
/// (d1, d2, v1, v2) or the single value of a uniform or temperature load.
/// </summary>
internal sealed record LoadData(LoadKind Kind, string Pattern, int MyType, int Direction, double[] Values,
    string CoordinateSystem, bool RelativeDistances);

internal sealed class FramePropData
{
    public FramePropData(eFramePropType type, string material, double[] dimensions)
        => (Type, Material, Dimensions) = (type, material, dimensions);

    public eFramePropType Type { get; }
    public string Material { get; }
    /// <summary>Depth and width of a rectangle, or the diameter of a circle.</summary>
    public double[] Dimensions { get; }
    public double[] Modifiers = ModelData.Ones(8);
    public ColumnRebarData ColumnRebar;
    public BeamRebarData BeamRebar;
}

internal sealed record ColumnRebarData(string LongitudinalMaterial, string ConfinementMaterial, int Pattern,
    int ConfinementType, double Cover, int CircularBars, int BarsR3, int BarsR2, string BarSize, string TieSize,
    double TieSpacing, int TiesAlong2, int TiesAlong3, bool ToBeDesigned);

internal sealed record BeamRebarData(string LongitudinalMaterial, string ConfinementMaterial, double CoverTop,
    double CoverBottom, double TopLeftArea, double TopRightArea, double BottomLeftArea, double BottomRightArea);

/// <summary>A wall (WallType set) or slab (SlabType set) shell property.</summary>
internal sealed record AreaPropData(eWallPropType? WallType, eSlabType? SlabType, eShellType ShellType,
    string Material, double Thickness)
{
    public double[] Modifiers = ModelData.Ones(10);
}

internal sealed class LinkPropData
{
    public bool[] Dof;
    public bool[] Fixed;
    public double[] Stiffness;
    public double[] Damping;
    public double DistanceJ2;
    public double DistanceJ3;
    public bool StiffnessCoupled;
    public bool DampingCoupled;
    public string Notes;
    public string Guid;
    public double Weight;
    public double Mass;
    public double[] RotationalInertia = new double[3];
}

/// <summary>A material: its type, isotropic properties, weight per volume and design strengths.</summary>
internal sealed class MaterialData
{
    public MaterialData(eMatType type) => Type = type;

    public eMatType Type { get; }
    public double E, U, A, WeightPerVolume;
    public double Fc, Fy, Fu;
}

internal sealed record PatternData(eLoadPatternType Type, double SelfWeightMultiplier);

internal sealed class CaseData
{
    public eLoadCaseType Type = eLoadCaseType.LinearStatic;
    public readonly List<(string LoadType, string Name, double ScaleFactor)> Loads = new();
}

internal sealed record TableData(int Version, string[] Fields, int RowCount, string[] Data);
