// Stand-in for the netDxf library (not served): the document, header variables and basic values that DorleVan
// Builder's DXF import reads. DxfReader.cs fills them from an ASCII DXF file.
using netDxf.Entities;
using netDxf.Tables;
using netDxf.Units;

namespace netDxf;

/// <summary>A DXF drawing: header variables, layer table and model-space entities.</summary>
public sealed class DxfDocument
{
    public DrawingVariables DrawingVariables { get; } = new();
    public IReadOnlyList<Layer> Layers => LayerList;
    public DrawingEntities Entities { get; } = new();

    internal List<Layer> LayerList { get; } = new();

    /// <summary>Reads an ASCII DXF file. Throws <see cref="InvalidDataException"/> when the file is not one.</summary>
    public static DxfDocument Load(string file) => DxfReader.Read(file);
}

/// <summary>The header variables the import uses.</summary>
public sealed class DrawingVariables
{
    /// <summary>$ACADVER.</summary>
    public DxfVersion AcadVer { get; internal set; } = DxfVersion.Unknown;
    /// <summary>$INSUNITS; Unitless when the header has none.</summary>
    public DrawingUnits InsUnits { get; internal set; } = DrawingUnits.Unitless;
}

/// <summary>The DXF file versions by their $ACADVER code.</summary>
public enum DxfVersion
{
    Unknown,
    AutoCad10,
    AutoCad12,
    AutoCad13,
    AutoCad14,
    AutoCad2000,
    AutoCad2004,
    AutoCad2007,
    AutoCad2010,
    AutoCad2013,
    AutoCad2018,
}

/// <summary>The model-space entities, by kind, in file order.</summary>
public sealed class DrawingEntities
{
    internal List<EntityObject> All { get; } = new();

    public IEnumerable<Line> Lines => All.OfType<Line>();
    public IEnumerable<Polyline2D> Polylines2D => All.OfType<Polyline2D>();
    public IEnumerable<Arc> Arcs => All.OfType<Arc>();
    public IEnumerable<Circle> Circles => All.OfType<Circle>();
    public IEnumerable<Ellipse> Ellipses => All.OfType<Ellipse>();
    public IEnumerable<Insert> Inserts => All.OfType<Insert>();
    public IEnumerable<Spline> Splines => All.OfType<Spline>();
    public IEnumerable<Hatch> Hatches => All.OfType<Hatch>();
    public IEnumerable<Dimension> Dimensions => All.OfType<Dimension>();
    public IEnumerable<Leader> Leaders => All.OfType<Leader>();
    public IEnumerable<Face3D> Faces3D => All.OfType<Face3D>();
    public IEnumerable<Solid> Solids => All.OfType<Solid>();
    public IEnumerable<Text> Texts => All.OfType<Text>();
    public IEnumerable<MText> MTexts => All.OfType<MText>();
    public IEnumerable<MLine> MLines => All.OfType<MLine>();
    public IEnumerable<Mesh> Meshes => All.OfType<Mesh>();
    public IEnumerable<Polyline3D> Polylines3D => All.OfType<Polyline3D>();
    public IEnumerable<Point> Points => All.OfType<Point>();
}

public readonly struct Vector2
{
    public double X { get; }
    public double Y { get; }
    public Vector2(double x, double y) { X = x; Y = y; }
}

public readonly struct Vector3
{
    public double X { get; }
    public double Y { get; }
    public double Z { get; }
    public Vector3(double x, double y, double z) { X = x; Y = y; Z = z; }
    public static Vector3 Zero => new(0, 0, 0);
}

/// <summary>An AutoCAD Color Index: 1..255 a colour, 0 BYBLOCK, 256 BYLAYER (DXF group 62).</summary>
public sealed class AciColor
{
    public short Index { get; }
    public AciColor(short index) { Index = index; }
    public bool IsByLayer => Index == 256;
    public bool IsByBlock => Index == 0;
}
