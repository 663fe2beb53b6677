// Stand-in for the netDxf library (not served): the drawing entities that DorleVan Builder's DXF import reads.
// Angles are in degrees, as in the DXF file. Kinds the import only counts (MLine, Mesh, Polyline3D, Point) carry no
// geometry.
using netDxf.Blocks;
using netDxf.Tables;

namespace netDxf.Entities;

public enum EntityType
{
    Line,
    Polyline2D,
    Polyline3D,
    Arc,
    Circle,
    Ellipse,
    Spline,
    Insert,
    Hatch,
    Dimension,
    Leader,
    Face3D,
    Solid,
    Text,
    MText,
    MLine,
    Mesh,
    Point,
}

/// <summary>The parts every entity has: kind, layer, colour (BYLAYER unless group 62 says otherwise) and handle.</summary>
public abstract class EntityObject
{
    protected EntityObject(EntityType type) { Type = type; }

    public EntityType Type { get; }
    public Layer Layer { get; set; } = new("0");
    public AciColor Color { get; set; } = new(256);
    public string Handle { get; internal set; } = "";
}

public sealed class Line : EntityObject
{
    public Line() : base(EntityType.Line) { }
    public Vector3 StartPoint { get; internal set; }
    public Vector3 EndPoint { get; internal set; }
}

public sealed class Arc : EntityObject
{
    public Arc() : base(EntityType.Arc) { }
    public Vector3 Center { get; internal set; }
    public double Radius { get; internal set; }
    /// <summary>Degrees, counter-clockwise from the x axis.</summary>
    public double StartAngle { get; internal set; }
    public double EndAngle { get; internal set; }
}

public sealed class Circle : EntityObject
{
    public Circle() : base(EntityType.Circle) { }
    public Vector3 Center { get; internal set; }
    public double Radius { get; internal set; }
}

public sealed class Ellipse : EntityObject
{
    public Ellipse() : base(EntityType.Ellipse) { }
    public Vector3 Center { get; internal set; }
    /// <summary>Full length of the major axis.</summary>
    public double MajorAxis { get; internal set; }
    /// <summary>Full length of the minor axis.</summary>
    public double MinorAxis { get; internal set; }
    /// <summary>Direction of the major axis, degrees.</summary>
    public double Rotation { get; internal set; }
    /// <summary>Start and end of the ellipse parameter, in degrees (0 and 360 for a full ellipse).</summary>
    public double StartAngle { get; internal set; }
    public double EndAngle { get; internal set; } = 360;

    /// <summary>Builds one from the DXF form: the major axis endpoint relative to the centre and the minor/major
    /// ratio.</summary>
    internal void SetAxes(double majorX, double majorY, double ratio)
    {
        MajorAxis = 2.0 * Math.Sqrt(majorX * majorX + majorY * majorY);
        MinorAxis = MajorAxis * ratio;
        Rotation = Math.Atan2(majorY, majorX) * 180.0 / Math.PI;
    }
}

public sealed class Polyline2DVertex
{
    public Polyline2DVertex(Vector2 position, double bulge = 0) { Position = position; Bulge = bulge; }
    public Vector2 Position { get; }
    /// <summary>tan(¼ of the included angle) of the segment leaving this vertex; positive runs counter-clockwise.</summary>
    public double Bulge { get; internal set; }
}

/// <summary>A 2D polyline (LWPOLYLINE, or a POLYLINE that is not 3D) with per-vertex bulges.</summary>
public sealed class Polyline2D : EntityObject
{
    public Polyline2D() : base(EntityType.Polyline2D) { }
    public List<Polyline2DVertex> Vertexes { get; } = new();
    public bool IsClosed { get; internal set; }
}

public sealed class Polyline3D : EntityObject
{
    public Polyline3D() : base(EntityType.Polyline3D) { }
}

/// <summary>A (possibly rational) B-spline from its control points and knots; fit points when the file has no
/// control points.</summary>
public sealed class Spline : EntityObject
{
    public Spline() : base(EntityType.Spline) { }
    public Vector3[] ControlPoints { get; internal set; } = Array.Empty<Vector3>();
    internal double[] Knots { get; set; } = Array.Empty<double>();
    internal double[] Weights { get; set; } = Array.Empty<double>();
    internal Vector3[] FitPoints { get; set; } = Array.Empty<Vector3>();
    internal short Degree { get; set; } = 3;

    /// <summary>
    /// The curve sampled at <paramref name="precision"/> equal parameter steps (precision + 1 vertices), as an open
    /// polyline on the spline's layer. A spline without enough control points gives the polyline through its fit
    /// (or control) points.
    /// </summary>
    public Polyline2D ToPolyline2D(int precision)
    {
        var pl = new Polyline2D { Layer = Layer, Color = Color };
        int n = ControlPoints.Length;
        int p = Degree;
        if (n < p + 1 || p < 1 || precision < 1)
        {
            foreach (var v in FitPoints.Length > 0 ? FitPoints : ControlPoints)
                pl.Vertexes.Add(new Polyline2DVertex(new Vector2(v.X, v.Y)));
            return pl;
        }
        double[] knots = Knots.Length == n + p + 1 ? Knots : ClampedUniformKnots(n, p);
        double u0 = knots[p], u1 = knots[n];
        for (int i = 0; i <= precision; i++)
        {
            var pt = Evaluate(knots, u0 + (u1 - u0) * i / precision);
            pl.Vertexes.Add(new Polyline2DVertex(pt));
        }
        return pl;
    }

    private static double[] ClampedUniformKnots(int n, int p)
    {
        var k = new double[n + p + 1];
        for (int i = 0; i < k.Length; i++)
            k[i] = i <= p ? 0 : i >= n ? n - p : i - p;
        return k;
    }

    // De Boor's algorithm in homogeneous coordinates (x·w, y·w, w).
    private Vector2 Evaluate(double[] knots, double u)
    {
        int n = ControlPoints.Length, p = Degree;
        int k = p;
        while (k < n - 1 && u >= knots[k + 1]) k++;
        var x = new double[p + 1];
        var y = new double[p + 1];
        var w = new double[p + 1];
        for (int j = 0; j <= p; j++)
        {
            int idx = j + k - p;
            double wt = Weights.Length == n ? Weights[idx] : 1.0;
            x[j] = ControlPoints[idx].X * wt; y[j] = ControlPoints[idx].Y * wt; w[j] = wt;
        }
        for (int r = 1; r <= p; r++)
        {
            for (int j = p; j >= r; j--)
            {
                int i = j + k - p;
                double den = knots[i + p - r + 1] - knots[i];
                double a = den == 0 ? 0 : (u - knots[i]) / den;
                x[j] = (1 - a) * x[j - 1] + a * x[j];
                y[j] = (1 - a) * y[j - 1] + a * y[j];
                w[j] = (1 - a) * w[j - 1] + a * w[j];
            }
        }
        return new Vector2(x[p] / w[p], y[p] / w[p]);
    }
}

/// <summary>A block reference: the block placed at Position, scaled, then rotated (degrees).</summary>
public sealed class Insert : EntityObject
{
    public Insert() : base(EntityType.Insert) { }
    /// <summary>Null when the file names a block it does not define.</summary>
    public Block? Block { get; internal set; }
    public Vector3 Position { get; internal set; }
    public Vector3 Scale { get; internal set; } = new(1, 1, 1);
    public double Rotation { get; internal set; }
    internal string BlockName { get; set; } = "";
}

/// <summary>A DIMENSION; Block is its drawn picture (the anonymous *D block the file carries), if any.</summary>
public class Dimension : EntityObject
{
    public Dimension() : base(EntityType.Dimension) { }
    public Block? Block { get; internal set; }
    internal string BlockName { get; set; } = "";

    /// <summary>
    /// Rebuilds the picture block. This reader has no dimension-style engine to draw one, so the block stays as the
    /// file gave it (callers then draw their own outline).
    /// </summary>
    public void Update() { }
}

/// <summary>A dimension measured along the line between its two reference points.</summary>
public sealed class AlignedDimension : Dimension
{
    public Vector2 FirstReferencePoint { get; internal set; }
    public Vector2 SecondReferencePoint { get; internal set; }
    /// <summary>A point on the dimension line.</summary>
    public Vector2 DimLinePosition { get; internal set; }
}

/// <summary>A dimension measured along the direction Rotation (degrees): horizontal, vertical or rotated.</summary>
public sealed class LinearDimension : Dimension
{
    public Vector2 FirstReferencePoint { get; internal set; }
    public Vector2 SecondReferencePoint { get; internal set; }
    public Vector2 DimLinePosition { get; internal set; }
    public double Rotation { get; internal set; }
}

public sealed class Leader : EntityObject
{
    public Leader() : base(EntityType.Leader) { }
    public List<Vector2> Vertexes { get; } = new();
}

public sealed class Face3D : EntityObject
{
    public Face3D() : base(EntityType.Face3D) { }
    public Vector3 FirstVertex { get; internal set; }
    public Vector3 SecondVertex { get; internal set; }
    public Vector3 ThirdVertex { get; internal set; }
    public Vector3 FourthVertex { get; internal set; }
}

/// <summary>A filled SOLID; its vertices are in DXF order (the fourth is drawn before the third).</summary>
public sealed class Solid : EntityObject
{
    public Solid() : base(EntityType.Solid) { }
    public Vector2 FirstVertex { get; internal set; }
    public Vector2 SecondVertex { get; internal set; }
    public Vector2 ThirdVertex { get; internal set; }
    public Vector2 FourthVertex { get; internal set; }
}

/// <summary>A single-line TEXT; Value is the text as stored (with any %% control codes).</summary>
public sealed class Text : EntityObject
{
    public Text() : base(EntityType.Text) { }
    public string Value { get; internal set; } = "";
    public Vector3 Position { get; internal set; }
    public double Height { get; internal set; }
    public double Rotation { get; internal set; }
    public double WidthFactor { get; internal set; } = 1.0;
}

/// <summary>A paragraph text (MTEXT) with inline formatting codes.</summary>
public sealed class MText : EntityObject
{
    public MText() : base(EntityType.MText) { }
    internal string Value { get; set; } = "";
    public Vector3 Position { get; internal set; }
    public double Height { get; internal set; }
    public double Rotation { get; internal set; }

    /// <summary>
    /// The text without its formatting: \P becomes a line break, \~ a space, \U+XXXX its character, stacked
    /// fractions a/b; font, height, colour and other codes and the grouping braces are dropped.
    /// </summary>
    public string PlainText()
    {
        var s = Value;
        var sb = new System.Text.StringBuilder(s.Length);
        for (int i = 0; i < s.Length; i++)
        {
            char c = s[i];
            if (c == '{' || c == '}') continue;
            if (c != '\\' || i + 1 >= s.Length) { sb.Append(c); continue; }
            char code = s[++i];
            switch (code)
            {
                case 'P': sb.Append('\n'); break;
                case '~': sb.Append(' '); break;
                case '\\': case '{': case '}': sb.Append(code); break;
                case 'U' when i + 5 < s.Length && s[i + 1] == '+'
                              && int.TryParse(s.AsSpan(i + 2, 4), System.Globalization.NumberStyles.HexNumber, null, out int cp):
                    sb.Append((char)cp); i += 5; break;
                case 'L': case 'l': case 'O': case 'o': case 'K': case 'k': break;
                case 'S':
                {
                    // \Snum^den; or \Snum/den; or \Snum#den;
                    int end = s.IndexOf(';', i);
                    if (end < 0) end = s.Length;
                    sb.Append(s.Substring(i + 1, end - i - 1).Replace('^', '/').Replace('#', '/'));
                    i = end;
                    break;
                }
                default:
                {
                    // Codes with an argument (\f…; \H…; \W…; \C…; \Q…; \T…; \A…; \p…;) run to the semicolon.
                    int end = s.IndexOf(';', i);
                    i = end < 0 ? s.Length : end;
                    break;
                }
            }
        }
        return sb.ToString();
    }
}

public sealed class MLine : EntityObject
{
    public MLine() : base(EntityType.MLine) { }
}

public sealed class Mesh : EntityObject
{
    public Mesh() : base(EntityType.Mesh) { }
}

public sealed class Point : EntityObject
{
    public Point() : base(EntityType.Point) { }
}
