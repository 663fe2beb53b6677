using DorleVan.Builder.Elements.Common;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.Elements.Columns;

/// <summary>
/// A column on the plans. Identity.LevelId is its base level and LevelSpan.TopLevelId its top
/// level. Common fields live on <see cref="ElementBase"/>.
/// </summary>
public class ColumnElement : ElementBase
{
    public ElementLevelSpan LevelSpan { get; init; } = new();
    public ColumnGeometry Geometry { get; init; } = new();
    public ColumnRevitData Revit { get; init; } = new();
    public ColumnEtabsData Etabs { get; init; } = new();
    public ColumnSystem ColumnSystem { get; set; }

    /// <summary>
    /// Set by column grouping. An index of 0 means the column is not grouped; groups count from 1.
    /// </summary>
    public string ColumnGroupName { get; set; } = string.Empty;
    public string ColumnGroupKey { get; set; } = string.Empty;
    public string ColumnGroupDisplayText { get; set; } = string.Empty;
    public int ColumnGroupIndex { get; set; }
}

/// <summary>
/// X and Y are plan coordinates in metres; sizes are in millimetres. A square column keeps its
/// size in both WidthMm and DepthMm.
/// </summary>
public class ColumnGeometry
{
    public double X { get; set; }
    public double Y { get; set; }
    public double WidthMm { get; set; }
    public double DepthMm { get; set; }
    public double DiameterMm { get; set; }
    public double RotationAngleDegrees { get; set; }
    public ColumnShape Shape { get; init; }
    public ColumnOrientationMode OrientationMode { get; init; }
    public ColumnInsertionPoint InsertionPoint { get; init; }
}

public class ColumnRevitData
{
    public string BaseLevel { get; init; } = string.Empty;
    public string TopLevel { get; init; } = string.Empty;
}

/// <summary>
/// Section names look like "VCOL-300X600" or "VCOL-DIA450".
/// </summary>
public class ColumnEtabsData
{
    public string StoryName { get; init; } = string.Empty;
    public string SectionName { get; init; } = string.Empty;
    public double LocalAxisAngle { get; init; }
}
