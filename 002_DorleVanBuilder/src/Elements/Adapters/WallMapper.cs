/*
 * Maps a StructureWall to the canonical WallElement. Endpoints, thickness and drawing type go into
 * geometry, and the base level name becomes the identity level, the Revit base level and the ETABS
 * story; the top level is kept only for Revit.
 */
using DorleVan.Builder.Elements.Common;
using DorleVan.Builder.Elements.Walls;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.Elements.Adapters;

/// <summary>
/// Converts a <see cref="StructureWall"/> into the canonical
/// <see cref="WallElement"/>.
/// </summary>
public static class WallMapper
{
    public static WallElement ToWallElement(StructureWall wall)
    {
        // The ETABS section name uses the integer part of the thickness, so 200 mm and 200.6 mm
        // walls both become VWALL-200. No material reference is filled in.
        return new WallElement
        {
            Identity = new ElementIdentity
            {
                InternalId = wall.Id,
                Category = ElementDisplayCategory.Wall,
                LevelId = wall.BaseLevelName,
            },
            Display = new ElementDisplayProperties
            {
                ColorKey = DisplayColorKeys.Wall,
            },
            Geometry = new WallGeometry
            {
                StartX = wall.StartX,
                StartY = wall.StartY,
                EndX = wall.EndX,
                EndY = wall.EndY,
                ThicknessMm = wall.ThicknessMm,
                WallDrawingType = wall.WallDrawingType,
            },
            Revit = new RevitWallProperties
            {
                BaseLevel = wall.BaseLevelName,
                TopLevel = wall.TopLevelName,
            },
            Etabs = new EtabsWallProperties
            {
                StoryName = wall.BaseLevelName,
                SectionName = $"VWALL-{(int)wall.ThicknessMm}",
            },
        };
    }
}
