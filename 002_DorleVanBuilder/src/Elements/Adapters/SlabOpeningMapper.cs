/*
 * Maps a SlabOpening to a SlabOpeningElement under the Opening category and color key, keeping its
 * outline points, drawing mode and parent slab id.
 */
using DorleVan.Builder.Elements.Common;
using DorleVan.Builder.Elements.Openings;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.Elements.Adapters;

/// <summary>
/// Converts a <see cref="SlabOpening"/> into the canonical
/// <see cref="SlabOpeningElement"/>. No data is transformed.
/// </summary>
public static class SlabOpeningMapper
{
    public static SlabOpeningElement ToSlabOpeningElement(SlabOpening opening)
    {
        // Only identity, display and geometry are set. The opening gets no material, Revit or
        // ETABS data, and its link to a slab rests on ParentSlabId alone.
        return new SlabOpeningElement
        {
            Identity = new ElementIdentity
            {
                InternalId = opening.Id,
                Category = ElementDisplayCategory.Opening,
                LevelId = opening.LevelName,
            },
            Display = new ElementDisplayProperties
            {
                ColorKey = DisplayColorKeys.Opening,
            },
            Geometry = new SlabOpeningGeometry
            {
                Points = opening.Points,
                DrawingMode = opening.DrawingMode,
                ParentSlabId = opening.ParentSlabId,
            },
        };
    }
}
