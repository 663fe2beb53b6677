using DorleVan.Builder.Elements.Common;
using DorleVan.Builder.Elements.Loads;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.Elements.Adapters;

/// <summary>
/// Converts a <see cref="LineLoadDefinition"/> into the canonical
/// <see cref="LineLoadElement"/>. The load has no coordinates of its own;
/// pass a placement for the position (default: origin).
/// </summary>
public static class LineLoadMapper
{
    /// <summary>
    /// With a null placement the level id is an empty string and all four coordinates are 0, so
    /// every unplaced load lands at the origin.
    /// </summary>
    public static LineLoadElement ToLineLoadElement(
        LineLoadDefinition loadDefinition,
        LineLoadPlacement placement = null)
    {
        // Only line loads carry a Name into the identity. No Revit or ETABS data is produced.
        return new LineLoadElement
        {
            Identity = new ElementIdentity
            {
                InternalId = loadDefinition.Id,
                Name = loadDefinition.Name,
                Category = ElementDisplayCategory.Line,
                LevelId = placement?.LevelName ?? string.Empty,
            },
            Display = new ElementDisplayProperties
            {
                ColorKey = DisplayColorKeys.Line,
            },
            Geometry = new LineLoadGeometry
            {
                StartX = placement?.StartX ?? 0, StartY = placement?.StartY ?? 0,
                EndX = placement?.EndX ?? 0, EndY = placement?.EndY ?? 0,
            },
            LoadPatternName = loadDefinition.LoadPatternName,
            Value = loadDefinition.Value, Unit = loadDefinition.Unit,
            Direction = loadDefinition.Direction,
        };
    }
}
