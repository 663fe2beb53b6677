// Stand-in for the netDxf library (not served): the HATCH entity with its boundary paths and pattern, as DorleVan
// Builder's hatch conversion reads them.
namespace netDxf.Entities;

public enum HatchFillType
{
    PatternFill,
    SolidFill,
}

public sealed class Hatch : EntityObject
{
    public Hatch() : base(EntityType.Hatch) { }
    public HatchPattern Pattern { get; internal set; } = new();
    public List<HatchBoundaryPath> BoundaryPaths { get; } = new();
}

public sealed class HatchPattern
{
    public string Name { get; internal set; } = "";
    public HatchFillType Fill { get; internal set; }
    /// <summary>Degrees.</summary>
    public double Angle { get; internal set; }
    public double Scale { get; internal set; } = 1.0;
    public List<HatchPatternLineDefinition> LineDefinitions { get; } = new();
}

/// <summary>One family of pattern lines.</summary>
public sealed class HatchPatternLineDefinition
{
    /// <summary>
    /// Offset from one line to the next in the line's own frame (x along the line, y across it) at pattern scale 1;
    /// the file stores it rotated and scaled.
    /// </summary>
    public Vector2 Delta { get; internal set; }
}

/// <summary>One closed loop of a hatch's boundary, as a chain of edges (a polyline loop is one edge).</summary>
public sealed class HatchBoundaryPath
{
    public List<Edge> Edges { get; } = new();

    /// <summary>One boundary edge: a line, arc, elliptical arc, spline or polyline.</summary>
    public sealed class Edge
    {
        private readonly EntityObject _entity;
        internal Edge(EntityObject entity) { _entity = entity; }

        /// <summary>The edge as a drawing entity; arcs and elliptical arcs always run counter-clockwise.</summary>
        public EntityObject ConvertTo() => _entity;
    }
}
