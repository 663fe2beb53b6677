/*
 * Builds a ColumnElement from a StructureColumn, copying identity, level span, material and
 * geometry, and deriving the Revit level pair and the ETABS story, section name and local axis
 * angle. The base level name becomes the element's level, the Revit base level and the ETABS
 * story. The top level name feeds both the level span and the Revit data.
 */
using DorleVan.Builder.Elements.Columns;
using DorleVan.Builder.Elements.Common;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.Elements.Adapters;

/// <summary>
/// Converts a <see cref="StructureColumn"/> into the canonical
/// <see cref="ColumnElement"/>.
/// </summary>
public static class ColumnMapper
{
    public static ColumnElement ToColumnElement(StructureColumn column)
    {
        // Square columns use Size as both width and depth. The section name truncates dimensions
        // to integers: a rectangular 400.7 by 600 column gives VCOL-400X600, and a circular 500
        // one gives VCOL-DIA500. Any shape other than rectangular or circular falls to the square
        // form. LocalAxisAngle takes the rotation only in Angle mode, is 90 for Vertical and 0
        // otherwise, while the geometry keeps the raw rotation in every mode.
        var element = new ColumnElement
        {
            Identity = new ElementIdentity
            {
                InternalId = column.Id,
                Category = ElementDisplayCategory.Column,
                LevelId = column.BaseLevelName,
            },
            LevelSpan = new ElementLevelSpan { TopLevelId = column.TopLevelName },
            Display = new ElementDisplayProperties
            {
                ColorKey = DisplayColorKeys.Column,
            },
            Material = new ElementMaterialReference { MaterialName = column.MaterialName },
            Geometry = new ColumnGeometry
            {
                X = column.X,
                Y = column.Y,
                // For a square column the stored fields hold Size; surface it
                // as both the Width and Depth dimensions.
                WidthMm = column.Shape == ColumnShape.Square ? column.Size : column.Width,
                DepthMm = column.Shape == ColumnShape.Square ? column.Size : column.Depth,
                DiameterMm = column.Diameter,
                RotationAngleDegrees = column.RotationAngleDegrees,
                Shape = column.Shape,
                OrientationMode = column.OrientationMode,
                InsertionPoint = column.InsertionPoint,
            },
            Revit = new ColumnRevitData
            {
                BaseLevel = column.BaseLevelName,
                TopLevel = column.TopLevelName,
            },
            Etabs = new ColumnEtabsData
            {
                StoryName = column.BaseLevelName,
                SectionName = column.Shape switch
                {
                    ColumnShape.Rectangular => $"VCOL-{(int)column.Width}X{(int)column.Depth}",
                    ColumnShape.Circular    => $"VCOL-DIA{(int)column.Diameter}",
                    _ /* Square */          => $"VCOL-{(int)column.Size}X{(int)column.Size}",
                },
                LocalAxisAngle = column.OrientationMode == ColumnOrientationMode.Angle
                    ? column.RotationAngleDegrees
                    : column.OrientationMode == ColumnOrientationMode.Vertical ? 90.0 : 0.0,
            },
        };
        return element;
    }
}
