// Stand-in for the netDxf library (not served): reads a HATCH record. Written from the DXF format: the pattern name
// (2) and solid flag (70), the boundary paths in their fixed order after 91, then the pattern angle (52), scale (41)
// and line families (78).
using netDxf.Entities;

namespace netDxf;

internal static class HatchReader
{
    public static Hatch Read(Record rec)
    {
        var hatch = new Hatch();
        var c = new Cursor(rec.Pairs);
        while (!c.End && c.Code != 91)
        {
            if (c.Code == 2) hatch.Pattern.Name = c.Value.Trim();
            else if (c.Code == 70) hatch.Pattern.Fill = DxfReader.Int(c.Value) == 1 ? HatchFillType.SolidFill : HatchFillType.PatternFill;
            c.Next();
        }
        if (c.End) return hatch;
        int paths = c.ReqI(91);
        for (int k = 0; k < paths; k++) hatch.BoundaryPaths.Add(ReadPath(c));

        while (!c.End)
        {
            if (c.Code == 52) hatch.Pattern.Angle = c.ReqD(52);
            else if (c.Code == 41) hatch.Pattern.Scale = c.ReqD(41);
            else if (c.Code == 78)
            {
                int lines = c.ReqI(78);
                for (int k = 0; k < lines; k++) hatch.Pattern.LineDefinitions.Add(ReadLineDefinition(c, hatch.Pattern.Scale));
            }
            else c.Next();
        }
        return hatch;
    }

    private static HatchBoundaryPath ReadPath(Cursor c)
    {
        var path = new HatchBoundaryPath();
        int flags = c.ReqI(92);
        if ((flags & 2) != 0)
        {
            // A polyline loop: 72 has bulges, 73 closed, 93 vertex count, then 10/20 (42) per vertex.
            bool hasBulge = c.ReqI(72) != 0;
            var pl = new Polyline2D { IsClosed = c.ReqI(73) != 0 };
            int count = c.ReqI(93);
            for (int i = 0; i < count; i++)
            {
                var position = new Vector2(c.ReqD(10), c.ReqD(20));
                double bulge = hasBulge && c.Code == 42 ? c.ReqD(42) : 0;
                pl.Vertexes.Add(new Polyline2DVertex(position, bulge));
            }
            path.Edges.Add(new HatchBoundaryPath.Edge(pl));
        }
        else
        {
            int edges = c.ReqI(93);
            for (int i = 0; i < edges; i++) path.Edges.Add(new HatchBoundaryPath.Edge(ReadEdge(c)));
        }
        // The handles of the source boundary objects.
        if (c.Code == 97)
        {
            int sources = c.ReqI(97);
            for (int i = 0; i < sources && c.Code == 330; i++) c.Next();
        }
        return path;
    }

    private static EntityObject ReadEdge(Cursor c)
    {
        int type = c.ReqI(72);
        switch (type)
        {
            case 1:
                return new Line
                {
                    StartPoint = new Vector3(c.ReqD(10), c.ReqD(20), 0),
                    EndPoint = new Vector3(c.ReqD(11), c.ReqD(21), 0),
                };
            case 2:
            {
                var arc = new Arc { Center = new Vector3(c.ReqD(10), c.ReqD(20), 0), Radius = c.ReqD(40) };
                (arc.StartAngle, arc.EndAngle) = CounterClockwise(c.ReqD(50), c.ReqD(51), c.ReqI(73) != 0);
                return arc;
            }
            case 3:
            {
                var e = new Ellipse { Center = new Vector3(c.ReqD(10), c.ReqD(20), 0) };
                double mx = c.ReqD(11), my = c.ReqD(21);
                e.SetAxes(mx, my, c.ReqD(40));
                (e.StartAngle, e.EndAngle) = CounterClockwise(c.ReqD(50), c.ReqD(51), c.ReqI(73) != 0);
                return e;
            }
            case 4:
                return ReadSplineEdge(c);
            default:
                throw new InvalidDataException($"Unknown hatch edge type {type}.");
        }
    }

    /// <summary>
    /// A clockwise edge stores its angles measured clockwise; the same curve run counter-clockwise goes from the
    /// mirrored end angle to the mirrored start angle.
    /// </summary>
    private static (double Start, double End) CounterClockwise(double start, double end, bool ccw) =>
        ccw ? (start, end) : (360.0 - end, 360.0 - start);

    private static Spline ReadSplineEdge(Cursor c)
    {
        // 94 degree, 73 rational, 74 periodic, 95 knot count, 96 control point count, 40 knots, 10/20 (42) points;
        // newer files then give 97 fit point count, 11/21 fit points and 12/22, 13/23 end tangents.
        short degree = (short)c.ReqI(94);
        bool rational = c.ReqI(73) != 0;
        c.ReqI(74);
        int knotCount = c.ReqI(95);
        int pointCount = c.ReqI(96);
        var knots = new double[knotCount];
        for (int i = 0; i < knotCount; i++) knots[i] = c.ReqD(40);
        var points = new Vector3[pointCount];
        var weights = new double[rational ? pointCount : 0];
        for (int i = 0; i < pointCount; i++)
        {
            points[i] = new Vector3(c.ReqD(10), c.ReqD(20), 0);
            if (rational) weights[i] = c.Code == 42 ? c.ReqD(42) : 1.0;
        }
        var fit = new List<Vector3>();
        // A 97 here is the fit point count only when fit points, the next edge (72) or the path's own 97 follow;
        // otherwise it is the path's source object count.
        if (c.Code == 97 && c.PeekCode(1) is 11 or 72 or 97)
        {
            int fitCount = c.ReqI(97);
            for (int i = 0; i < fitCount; i++) fit.Add(new Vector3(c.ReqD(11), c.ReqD(21), 0));
            if (c.Code == 12) { c.ReqD(12); c.ReqD(22); }
            if (c.Code == 13) { c.ReqD(13); c.ReqD(23); }
        }
        return new Spline { Degree = degree, Knots = knots, ControlPoints = points, Weights = weights, FitPoints = fit.ToArray() };
    }

    private static HatchPatternLineDefinition ReadLineDefinition(Cursor c, double scale)
    {
        // 53 angle, 43/44 base point, 45/46 offset (rotated and scaled), 79 dash count, 49 dashes.
        double angle = c.ReqD(53);
        c.ReqD(43); c.ReqD(44);
        double ox = c.ReqD(45), oy = c.ReqD(46);
        int dashes = c.ReqI(79);
        for (int i = 0; i < dashes; i++) c.ReqD(49);
        double a = angle * Math.PI / 180.0, cos = Math.Cos(a), sin = Math.Sin(a);
        double s = scale > 0 ? scale : 1.0;
        return new HatchPatternLineDefinition
        {
            Delta = new Vector2((ox * cos + oy * sin) / s, (-ox * sin + oy * cos) / s),
        };
    }

    private sealed class Cursor
    {
        private readonly List<(int Code, string Value)> _pairs;
        private int _i;
        public Cursor(List<(int, string)> pairs) { _pairs = pairs; }

        public bool End => _i >= _pairs.Count;
        public int Code => End ? -1 : _pairs[_i].Code;
        public string Value => _pairs[_i].Value;
        public int PeekCode(int ahead) => _i + ahead < _pairs.Count ? _pairs[_i + ahead].Code : -1;
        public void Next() => _i++;

        private string Req(int code)
        {
            if (Code != code)
                throw new InvalidDataException($"HATCH: group {code} expected, found {(End ? "the end" : Code.ToString())}.");
            return _pairs[_i++].Value;
        }

        public double ReqD(int code) => DxfReader.Dbl(Req(code));
        public int ReqI(int code) => DxfReader.Int(Req(code));
    }
}
