/*
 * Maps a RetainingWallElement to a RetainingWallElement2. Endpoints, thickness and height are
 * copied into geometry, and the base and top level names are read once for reuse.
 */
using DorleVan.Builder.Elements.Common;
using DorleVan.Builder.Elements.RetainingWalls;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.Elements.Adapters;

/// <summary>
/// Converts a <see cref="RetainingWallElement"/> into the canonical
/// <see cref="RetainingWallElement2"/>.
/// </summary>
public static class RetainingWallMapper
{
    public static RetainingWallElement2 ToRetainingWallElement(RetainingWallElement wall)
    {
        // Retaining walls store an explicit base/top level pair in Revit.
        var baseLevel = wall.BaseLevelName;
        var topLevel = wall.TopLevelName;

        // The base level serves as identity level, Revit base and ETABS story, while the top level
        // reaches only the Revit data. The section name truncates thickness, so 300.5 mm gives
        // VRWALL-300. No material reference is set.
        return new RetainingWallElement2
        {
            Identity = new ElementIdentity
            {
                InternalId = wall.Id,
                Category = ElementDisplayCategory.RetainingWall,
                LevelId = baseLevel,
            },
            Display = new ElementDisplayProperties
            {
                ColorKey = DisplayColorKeys.RetainingWall,
            },
            Geometry = new RetainingWallGeometry
            {
                StartX = wall.StartX, StartY = wall.StartY,
                EndX = wall.EndX, EndY = wall.EndY,
                ThicknessMm = wall.ThicknessMm, HeightMm = wall.HeightMm,
            },
            Revit = new RetainingWallRevitData
            {
                BaseLevel = baseLevel,
                TopLevel = topLevel,
            },
            Etabs = new RetainingWallEtabsData
            {
                StoryName = baseLevel,
                SectionName = $"VRWALL-{(int)wall.ThicknessMm}",
            },
        };
    }
}
