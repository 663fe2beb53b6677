/*
 * Maps a SlabPolygon to a SlabElement. Identity and display are set in the initializer;
 * definition, geometry, material and the Revit and ETABS data are then assigned one by one, all
 * keyed on the slab's level name.
 */
using DorleVan.Builder.Elements.Common;
using DorleVan.Builder.Elements.Slabs;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.Elements.Adapters;

/// <summary>
/// Converts a <see cref="SlabPolygon"/> into the canonical <see cref="SlabElement"/>.
/// </summary>
public static class SlabMapper
{
    public static SlabElement ToSlabElement(SlabPolygon slab)
    {
        var element = new SlabElement
        {
            Identity = new ElementIdentity
            {
                InternalId = slab.Id,
                Category = ElementDisplayCategory.Connectivity,
                LevelId = slab.LevelName,
            },
            Display = new ElementDisplayProperties
            {
                ColorKey = DisplayColorKeys.Connectivity,
            },
        };
        // A null slab type becomes an empty string, so Definition.SlabType is never null.
        element.Definition = new SlabDefinition
        {
            SlabType = slab.SlabType ?? string.Empty,
        };
        element.Geometry = new SlabGeometry
        {
            Points = slab.Points,
            ThicknessMm = slab.ThicknessMm,
            DrawingMode = slab.DrawingMode,
            StructuralType = slab.StructuralType,
            UsageName = slab.UsageName,
        };
        element.Material = new ElementMaterialReference { MaterialName = slab.MaterialName };
        element.Revit = new SlabRevitData { LevelName = slab.LevelName };
        // Thickness is truncated into the section name: a 200 mm slab gives VSLABFD-200, and so
        // does a 200.9 mm one.
        element.Etabs = new SlabEtabsData
        {
            StoryName = slab.LevelName,
            SectionName = $"VSLABFD-{(int)slab.ThicknessMm}",
        };
        return element;
    }
}
