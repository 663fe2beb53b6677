// Stand-in for the netDxf library (not served): reads an ASCII DXF file into a DxfDocument. Written from the DXF
// format: a file is a list of group code / value line pairs; this reads the HEADER ($ACADVER, $INSUNITS), the LAYER
// table, the BLOCKS and the ENTITIES sections and skips the rest.
using System.Globalization;
using netDxf.Blocks;
using netDxf.Entities;
using netDxf.Tables;
using netDxf.Units;

namespace netDxf;

/// <summary>
/// Turns the text of an ASCII DXF file into a DxfDocument in one forward pass. Tokenize splits the
/// lines into group code/value pairs, and ReadSections walks them with the shared cursor _pos,
/// handing each section to its reader. Each entity's pairs, up to the next group 0, become a
/// Record. INSERT and DIMENSION entities are collected along the way and linked to their blocks by
/// ResolveBlocks only after all sections are read, so a block defined after its reference is still
/// found. Layers are made on first mention and shared by name, ignoring case.
/// </summary>
internal sealed class DxfReader
{
    private readonly List<(int Code, string Value)> _pairs;
    private int _pos;
    private readonly DxfDocument _doc = new();
    private readonly Dictionary<string, Layer> _layers = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, Block> _blocks = new(StringComparer.OrdinalIgnoreCase);
    private readonly List<Insert> _inserts = new();
    private readonly List<Dimension> _dimensions = new();

    private DxfReader(List<(int, string)> pairs) { _pairs = pairs; }

    public static DxfDocument Read(string file)
    {
        string name = Path.GetFileName(file);
        string text = File.ReadAllText(file);
        // This stub refuses binary DXF files, unlike netDxf, which can load them.
        if (text.StartsWith("AutoCAD Binary DXF", StringComparison.Ordinal))
            throw new InvalidDataException($"{name} is a binary DXF file; only ASCII DXF can be read.");
        var reader = new DxfReader(Tokenize(text, name));
        if (!reader.ReadSections())
            throw new InvalidDataException($"{name} is not a DXF file: it has no SECTION.");
        reader.ResolveBlocks();
        return reader._doc;
    }

    private static List<(int, string)> Tokenize(string text, string name)
    {
        var lines = text.Split('\n');
        var pairs = new List<(int, string)>(lines.Length / 2);
        for (int i = 0; i + 1 < lines.Length; i += 2)
        {
            if (!int.TryParse(lines[i].Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out int code))
                throw new InvalidDataException($"{name} is not an ASCII DXF file: line {i + 1} is not a group code.");
            string value = lines[i + 1].TrimEnd('\r');
            pairs.Add((code, value));
            if (code == 0 && value.Trim() == "EOF") break;
        }
        return pairs;
    }

    private bool ReadSections()
    {
        bool any = false;
        while (_pos < _pairs.Count)
        {
            var (code, value) = _pairs[_pos++];
            if (code != 0 || value.Trim() != "SECTION") continue;
            any = true;
            string section = _pos < _pairs.Count && _pairs[_pos].Code == 2 ? _pairs[_pos++].Value.Trim() : "";
            switch (section)
            {
                case "HEADER": ReadHeader(); break;
                case "TABLES": ReadTables(); break;
                case "BLOCKS": ReadBlocks(); break;
                case "ENTITIES": ReadEntityList(_doc.Entities.All, "ENDSEC", modelSpaceOnly: true); break;
                default: while (_pos < _pairs.Count && !IsZero(_pos++, "ENDSEC")) { } break;
            }
        }
        return any;
    }

    private bool IsZero(int index, string type) => _pairs[index].Code == 0 && _pairs[index].Value.Trim() == type;

    private void ReadHeader()
    {
        string variable = "";
        while (_pos < _pairs.Count)
        {
            var (code, value) = _pairs[_pos++];
            if (code == 0 && value.Trim() == "ENDSEC") return;
            if (code == 9) variable = value.Trim();
            else if (variable == "$ACADVER" && code == 1) _doc.DrawingVariables.AcadVer = ToVersion(value.Trim());
            else if (variable == "$INSUNITS" && code == 70) _doc.DrawingVariables.InsUnits = (DrawingUnits)Int(value);
        }
    }

    private static DxfVersion ToVersion(string code) => code switch
    {
        "AC1006" => DxfVersion.AutoCad10,
        "AC1009" => DxfVersion.AutoCad12,
        "AC1012" => DxfVersion.AutoCad13,
        "AC1014" => DxfVersion.AutoCad14,
        "AC1015" => DxfVersion.AutoCad2000,
        "AC1018" => DxfVersion.AutoCad2004,
        "AC1021" => DxfVersion.AutoCad2007,
        "AC1024" => DxfVersion.AutoCad2010,
        "AC1027" => DxfVersion.AutoCad2013,
        "AC1032" => DxfVersion.AutoCad2018,
        _ => DxfVersion.Unknown,
    };

    private void ReadTables()
    {
        while (_pos < _pairs.Count)
        {
            var (code, value) = _pairs[_pos++];
            if (code != 0) continue;
            string type = value.Trim();
            if (type == "ENDSEC") return;
            if (type != "LAYER") continue;
            // A layer entry: 2 name, 62 colour (negative when the layer is off).
            var rec = ReadRecord();
            var layer = GetLayer(rec.S(2));
            int color = rec.I(62, 7);
            layer.IsVisible = color >= 0;
            layer.Color = new AciColor((short)Math.Abs(color));
        }
    }

    private void ReadBlocks()
    {
        while (_pos < _pairs.Count)
        {
            var (code, value) = _pairs[_pos++];
            if (code != 0) continue;
            string type = value.Trim();
            if (type == "ENDSEC") return;
            if (type != "BLOCK") continue;
            var rec = ReadRecord();
            var block = new Block(rec.S(2)) { Origin = rec.V3(10) };
            ReadEntityList(block.Entities, "ENDBLK", modelSpaceOnly: false);
            _blocks[block.Name] = block;
        }
    }

    /// <summary>The pairs up to the next group 0.</summary>
    private Record ReadRecord()
    {
        var list = new List<(int, string)>();
        while (_pos < _pairs.Count && _pairs[_pos].Code != 0) list.Add(_pairs[_pos++]);
        return new Record(list);
    }

    private void ReadEntityList(List<EntityObject> into, string end, bool modelSpaceOnly)
    {
        while (_pos < _pairs.Count)
        {
            if (_pairs[_pos].Code != 0) { _pos++; continue; }
            string type = _pairs[_pos].Value.Trim();
            // A block without ENDBLK ends at its section's end, which is left for the caller.
            if (type != end && (type == "ENDSEC" || type == "EOF")) return;
            _pos++;
            var rec = ReadRecord();
            if (type == end) return;
            var entity = ReadEntity(type, rec);
            // Group 67 = 1 puts an entity in paper space.
            if (entity is null || (modelSpaceOnly && rec.I(67, 0) == 1)) continue;
            into.Add(entity);
        }
    }

    private EntityObject? ReadEntity(string type, Record rec)
    {
        EntityObject? e = type switch
        {
            "LINE" => new Line { StartPoint = rec.V3(10), EndPoint = rec.V3(11) },
            "ARC" => new Arc { Center = rec.V3(10), Radius = rec.D(40), StartAngle = rec.D(50), EndAngle = rec.D(51) },
            "CIRCLE" => new Circle { Center = rec.V3(10), Radius = rec.D(40) },
            "ELLIPSE" => ReadEllipse(rec),
            "LWPOLYLINE" => ReadLwPolyline(rec),
            "POLYLINE" => ReadPolyline(rec),
            "SPLINE" => ReadSpline(rec),
            "INSERT" => Track(_inserts, new Insert
            {
                BlockName = rec.S(2), Position = rec.V3(10), Rotation = rec.D(50),
                Scale = new Vector3(rec.D(41, 1), rec.D(42, 1), rec.D(43, 1)),
            }),
            "DIMENSION" => Track(_dimensions, ReadDimension(rec)),
            "LEADER" => ReadLeader(rec),
            "HATCH" => HatchReader.Read(rec),
            "3DFACE" => new Face3D
            {
                FirstVertex = rec.V3(10), SecondVertex = rec.V3(11), ThirdVertex = rec.V3(12),
                FourthVertex = rec.Has(13) ? rec.V3(13) : rec.V3(12),
            },
            "SOLID" => new Solid
            {
                FirstVertex = rec.V2(10), SecondVertex = rec.V2(11), ThirdVertex = rec.V2(12),
                FourthVertex = rec.Has(13) ? rec.V2(13) : rec.V2(12),
            },
            "TEXT" => new Text
            {
                Value = rec.Raw(1), Position = rec.V3(10), Height = rec.D(40), Rotation = rec.D(50),
                WidthFactor = rec.D(41, 1),
            },
            "MTEXT" => ReadMText(rec),
            "MLINE" => new MLine(),
            "MESH" => new Mesh(),
            "POINT" => new Point(),
            _ => null,
        };
        if (e is null) return null;
        e.Handle = rec.S(5);
        e.Layer = GetLayer(rec.S(8));
        e.Color = new AciColor((short)rec.I(62, 256));
        return e;
    }

    private static T Track<T>(List<T> list, T item) { list.Add(item); return item; }

    private Layer GetLayer(string name)
    {
        if (name.Length == 0) name = "0";
        if (_layers.TryGetValue(name, out var layer)) return layer;
        layer = new Layer(name);
        _layers[name] = layer;
        _doc.LayerList.Add(layer);
        return layer;
    }

    private static Ellipse ReadEllipse(Record rec)
    {
        // 11/21 is the major axis end relative to the centre, 40 the minor/major ratio, 41/42 the parameters (rad).
        var e = new Ellipse
        {
            Center = rec.V3(10),
            StartAngle = rec.D(41) * 180.0 / Math.PI,
            EndAngle = rec.D(42, 2 * Math.PI) * 180.0 / Math.PI,
        };
        e.SetAxes(rec.D(11), rec.D(21), rec.D(40, 1));
        return e;
    }

    private static Polyline2D ReadLwPolyline(Record rec)
    {
        // 70 bit 1 = closed; each vertex is 10/20, and a 42 after it is that vertex's bulge.
        var pl = new Polyline2D { IsClosed = (rec.I(70, 0) & 1) != 0 };
        double x = 0;
        foreach (var (code, value) in rec.Pairs)
        {
            if (code == 10) x = Dbl(value);
            else if (code == 20) pl.Vertexes.Add(new Polyline2DVertex(new Vector2(x, Dbl(value))));
            else if (code == 42 && pl.Vertexes.Count > 0) pl.Vertexes[^1].Bulge = Dbl(value);
        }
        return pl;
    }

    private EntityObject ReadPolyline(Record rec)
    {
        // The VERTEX records follow up to SEQEND. 70 bit 1 = closed, 8 = 3D polyline, 16/64 = mesh.
        int flags = rec.I(70, 0);
        var pl = new Polyline2D { IsClosed = (flags & 1) != 0 };
        while (_pos < _pairs.Count && IsZero(_pos, "VERTEX"))
        {
            _pos++;
            var v = ReadRecord();
            // Spline frame control points (vertex flag 16) are not on the drawn line.
            if ((v.I(70, 0) & 16) != 0) continue;
            pl.Vertexes.Add(new Polyline2DVertex(v.V2(10), v.D(42)));
        }
        if (_pos < _pairs.Count && IsZero(_pos, "SEQEND")) { _pos++; ReadRecord(); }
        // In this stub a 3D polyline or polygon mesh keeps none of its vertices, and MLINE, MESH
        // and POINT entities are read with no geometry, unlike netDxf, whose classes for these
        // carry their points.
        if ((flags & 8) != 0) return new Polyline3D();
        if ((flags & (16 | 64)) != 0) return new Mesh();
        return pl;
    }

    private static Spline ReadSpline(Record rec)
    {
        // 71 degree, 40 knots, 41 weights, 10/20/30 control points, 11/21/31 fit points.
        return new Spline
        {
            Degree = (short)rec.I(71, 3),
            Knots = rec.All(40).ToArray(),
            Weights = rec.All(41).ToArray(),
            ControlPoints = Points(rec.All(10), rec.All(20), rec.All(30)),
            FitPoints = Points(rec.All(11), rec.All(21), rec.All(31)),
        };
    }

    private static Vector3[] Points(List<double> xs, List<double> ys, List<double> zs)
    {
        var pts = new Vector3[Math.Min(xs.Count, ys.Count)];
        for (int i = 0; i < pts.Length; i++) pts[i] = new Vector3(xs[i], ys[i], i < zs.Count ? zs[i] : 0);
        return pts;
    }

    private static Dimension ReadDimension(Record rec)
    {
        // 70 (low three bits): 0 rotated/horizontal/vertical, 1 aligned, others angular, radial or ordinate.
        // 10 is on the dimension line, 13 and 14 are the measured points, 50 the rotation.
        Dimension d = (rec.I(70, 0) & 7) switch
        {
            0 => new LinearDimension
            {
                DimLinePosition = rec.V2(10), FirstReferencePoint = rec.V2(13), SecondReferencePoint = rec.V2(14),
                Rotation = rec.D(50),
            },
            1 => new AlignedDimension
            {
                DimLinePosition = rec.V2(10), FirstReferencePoint = rec.V2(13), SecondReferencePoint = rec.V2(14),
            },
            _ => new Dimension(),
        };
        // Angular, radial, diameter and ordinate dimensions come out of this stub as a plain
        // Dimension without their points, unlike netDxf, which has a class for each of these
        // kinds.
        d.BlockName = rec.S(2);
        return d;
    }

    private static Leader ReadLeader(Record rec)
    {
        var leader = new Leader();
        var xs = rec.All(10);
        var ys = rec.All(20);
        for (int i = 0; i < Math.Min(xs.Count, ys.Count); i++) leader.Vertexes.Add(new Vector2(xs[i], ys[i]));
        return leader;
    }

    private static MText ReadMText(Record rec)
    {
        // The text comes in 250-character chunks: any number of 3s, then the last part in 1.
        var text = string.Concat(rec.Pairs.Where(p => p.Code == 3 || p.Code == 1).Select(p => p.Value));
        // The rotation is either 50 (degrees) or the x-axis direction 11/21.
        double rotation = rec.Has(50) ? rec.D(50)
            : rec.Has(11) ? Math.Atan2(rec.D(21), rec.D(11)) * 180.0 / Math.PI : 0;
        return new MText { Value = text, Position = rec.V3(10), Height = rec.D(40), Rotation = rotation };
    }

    private void ResolveBlocks()
    {
        foreach (var ins in _inserts) ins.Block = _blocks.GetValueOrDefault(ins.BlockName);
        foreach (var dim in _dimensions)
            dim.Block = dim.BlockName.Length > 0 ? _blocks.GetValueOrDefault(dim.BlockName) : null;
    }

    internal static double Dbl(string value) =>
        double.Parse(value.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);

    internal static int Int(string value) =>
        int.Parse(value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture);
}

/// <summary>The group code / value pairs of one entity or table entry.</summary>
internal sealed class Record
{
    public List<(int Code, string Value)> Pairs { get; }
    public Record(List<(int, string)> pairs) { Pairs = pairs; }

    public bool Has(int code) => Pairs.Exists(p => p.Code == code);

    /// <summary>The first value of the code, as written (less the line end).</summary>
    public string Raw(int code, string fallback = "")
    {
        foreach (var p in Pairs) if (p.Code == code) return p.Value;
        return fallback;
    }

    public string S(int code) => Raw(code).Trim();
    public double D(int code, double fallback = 0) => Has(code) ? DxfReader.Dbl(Raw(code)) : fallback;
    public int I(int code, int fallback) => Has(code) ? DxfReader.Int(Raw(code)) : fallback;
    public List<double> All(int code) => Pairs.Where(p => p.Code == code).Select(p => DxfReader.Dbl(p.Value)).ToList();

    /// <summary>The point in codes c, c+10, c+20 (x, y, z).</summary>
    public Vector3 V3(int code) => new(D(code), D(code + 10), D(code + 20));
    public Vector2 V2(int code) => new(D(code), D(code + 10));
}
