using DorleVan.Builder.Elements.Common;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.Elements.Slabs;

/// <summary>
/// A slab on the plans; Identity.LevelId is its level. Common fields live on
/// <see cref="ElementBase"/>.
/// </summary>
public class SlabElement : ElementBase
{
    public SlabDefinition Definition { get; set; } = new();
    public SlabGeometry Geometry { get; set; } = new();
    public SlabRevitData Revit { get; set; } = new();
    public SlabEtabsData Etabs { get; set; } = new();
}

public class SlabDefinition
{
    public string SlabType { get; set; } = string.Empty;
}

/// <summary>
/// The outline is a list of plan points in metres; thickness is in millimetres.
/// </summary>
public class SlabGeometry
{
    public List<BuilderPoint> Points { get; set; } = new();
    public double ThicknessMm { get; set; }
    public string UsageName { get; set; } = string.Empty;
    public SlabStructuralType StructuralType { get; set; }
    public SlabDrawingMode DrawingMode { get; init; }
    public string ConcreteMaterialName { get; set; } = string.Empty;
    public string Rebar1MaterialName { get; set; } = string.Empty;
}

public class SlabRevitData
{
    public string LevelName { get; init; } = string.Empty;
}

/// <summary>
/// Section names look like "VSLABFD-200".
/// </summary>
public class SlabEtabsData
{
    public string StoryName { get; init; } = string.Empty;
    public string SectionName { get; init; } = string.Empty;
}
