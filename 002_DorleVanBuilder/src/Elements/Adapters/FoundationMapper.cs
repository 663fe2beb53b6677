/*
 * Copies a FoundationElement field by field into a FoundationElement2 under the Connectivity
 * category and color key. The single level name feeds the identity level, the Revit level and the
 * ETABS story, and no section name is produced.
 */
using DorleVan.Builder.Elements.Common;
using DorleVan.Builder.Elements.Foundations;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.Elements.Adapters;

/// <summary>
/// Converts a <see cref="FoundationElement"/> into the canonical
/// <see cref="FoundationElement2"/>. No data is transformed.
/// </summary>
public static class FoundationMapper
{
    public static FoundationElement2 ToFoundationElement(FoundationElement foundation)
    {
        // Both corner points and every size field are passed through together, so whichever ones a
        // foundation type uses reach the canonical geometry unchanged. PolygonPoints is assigned
        // as is, not rebuilt.
        return new FoundationElement2
        {
            Identity = new ElementIdentity
            {
                InternalId = foundation.Id,
                Category = ElementDisplayCategory.Connectivity,
                LevelId = foundation.LevelName,
            },
            Display = new ElementDisplayProperties
            {
                ColorKey = DisplayColorKeys.Connectivity,
            },
            Geometry = new FoundationGeometry
            {
                X1 = foundation.X1, Y1 = foundation.Y1, X2 = foundation.X2, Y2 = foundation.Y2,
                ThicknessMm = foundation.ThicknessMm, DepthMm = foundation.DepthMm,
                WidthMm = foundation.WidthMm, LengthMm = foundation.LengthMm,
                FoundationType = foundation.FoundationType, DrawReference = foundation.DrawReference,
                PolygonPoints = foundation.PolygonPoints,
            },
            Revit = new FoundationRevitData { LevelName = foundation.LevelName },
            Etabs = new FoundationEtabsData { StoryName = foundation.LevelName },
        };
    }
}
