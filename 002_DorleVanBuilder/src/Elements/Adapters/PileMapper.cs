/*
 * Maps a model pile to the canonical PileElement. Position, diameter and length go to geometry,
 * the material name is carried over, and the level name becomes the identity level, the Revit
 * level and the ETABS story.
 */
using DorleVan.Builder.Elements.Common;
using DorleVan.Builder.Elements.Piles;

namespace DorleVan.Builder.Elements.Adapters;

/// <summary>
/// Converts a <see cref="DorleVan.Builder.Models.PileElement"/> into the canonical
/// <see cref="PileElement"/>.
/// </summary>
public static class PileMapper
{
    public static PileElement ToPileElement(DorleVan.Builder.Models.PileElement pile)
    {
        // The ETABS section name truncates the diameter to an integer, so 450.9 mm gives
        // VPILE-DIA450. Piles with equal whole-millimetre diameters share one section name.
        return new PileElement
        {
            Identity = new ElementIdentity
            {
                InternalId = pile.Id,
                Category = ElementDisplayCategory.Pile,
                LevelId = pile.LevelName,
            },
            Display = new ElementDisplayProperties
            {
                ColorKey = DisplayColorKeys.Pile,
            },
            Material = new ElementMaterialReference { MaterialName = pile.MaterialName },
            Geometry = new PileGeometry
            {
                X = pile.X,
                Y = pile.Y,
                DiameterMm = pile.DiameterMm,
                LengthMm = pile.LengthMm,
            },
            Revit = new PileRevitData { LevelName = pile.LevelName },
            Etabs = new PileEtabsData
            {
                StoryName = pile.LevelName,
                SectionName = $"VPILE-DIA{(int)pile.DiameterMm}",
            },
        };
    }
}
