/*
 * Checks that each mapper copies the model's id, levels, sizes and types into the element's
 * identity, ETABS, Revit and geometry parts. The cases show how section names are built: a prefix
 * plus the size in whole millimetres with the fraction cut off, so 300.7 gives 300 and 600.9 gives
 * 600. They also check that a level goes to both the ETABS story and the Revit level fields, and
 * that slabs and foundations share one display category.
 */
using DorleVan.Builder.Elements.Adapters;
using DorleVan.Builder.Elements.Common;
using DorleVan.Builder.Models;
using Xunit;

namespace DorleVan.Builder.Tests.Domain;

public class MapperTests
{
    [Fact]
    public void ColumnMapper_NamesTheSectionAndSetsTheLocalAxisPerOrientation()
    {
        // Vertical orientation gives a local axis of 90 and ignores the 15 degree rotation.
        var rect = ColumnMapper.ToColumnElement(new StructureColumn
        {
            Id = "c1", BaseLevelName = "Story1", TopLevelName = "Story2", Shape = ColumnShape.Rectangular,
            Width = 300.7, Depth = 600, OrientationMode = ColumnOrientationMode.Vertical, RotationAngleDegrees = 15,
        });
        // Angle orientation keeps the given rotation, 30.
        var round = ColumnMapper.ToColumnElement(new StructureColumn
        {
            Shape = ColumnShape.Circular, Diameter = 450, OrientationMode = ColumnOrientationMode.Angle, RotationAngleDegrees = 30,
        });
        // A square column takes Size for both width and depth and ignores Width and Depth.
        // Horizontal orientation gives an axis of 0.
        var square = ColumnMapper.ToColumnElement(new StructureColumn
        {
            Shape = ColumnShape.Square, Size = 500, Width = 1, Depth = 2, OrientationMode = ColumnOrientationMode.Horizontal,
        });

        Assert.Equal(("c1", "Story1", "Story2", ElementDisplayCategory.Column), (rect.Identity.InternalId, rect.Identity.LevelId, rect.LevelSpan.TopLevelId, rect.Identity.Category));
        Assert.Equal(("Story1", "Story1", "Story2"), (rect.Etabs.StoryName, rect.Revit.BaseLevel, rect.Revit.TopLevel));
        Assert.Equal(("VCOL-300X600", 90.0), (rect.Etabs.SectionName, rect.Etabs.LocalAxisAngle));
        Assert.Equal(("VCOL-DIA450", 30.0), (round.Etabs.SectionName, round.Etabs.LocalAxisAngle));
        Assert.Equal((500.0, 500.0, 0.0), (square.Geometry.WidthMm, square.Geometry.DepthMm, square.Etabs.LocalAxisAngle));
    }

    [Fact]
    public void Mappers_CarryTheLevelIntoRevitAndEtabs_AndTruncateSectionSizes()
    {
        // 600.9 gives DIA600 in the section name, so the size is cut off rather than rounded.
        var pile = PileMapper.ToPileElement(new DorleVan.Builder.Models.PileElement { Id = "p", LevelName = "Base", DiameterMm = 600.9, MaterialName = "C40/50" });
        // A null SlabType comes back as an empty string in the definition.
        var slab = SlabMapper.ToSlabElement(new SlabPolygon { LevelName = "Story1", ThicknessMm = 200.9, SlabType = null!, StructuralType = SlabStructuralType.PT });
        // 250.5 gives 250, the same cut-off rule.
        var rw = RetainingWallMapper.ToRetainingWallElement(new RetainingWallElement { BaseLevelName = "Base", TopLevelName = "Story1", ThicknessMm = 250.5 });
        var wall = WallMapper.ToWallElement(new StructureWall { BaseLevelName = "Story1", TopLevelName = "Story2", ThicknessMm = 200.9, WallDrawingType = WallDrawingType.CoreWall });
        var points = new List<BuilderPoint> { new(0, 0, 0), new(2, 0, 0), new(2, 2, 0) };
        var footing = FoundationMapper.ToFoundationElement(new FoundationElement { LevelName = "Base", FoundationType = FoundationType.Raft, PolygonPoints = points });

        Assert.Equal(("VPILE-DIA600", "Base", "Base", "C40/50"), (pile.Etabs.SectionName, pile.Etabs.StoryName, pile.Revit.LevelName, pile.Material.MaterialName));
        Assert.Equal(("VSLABFD-200", "", SlabStructuralType.PT, "Story1"), (slab.Etabs.SectionName, slab.Definition.SlabType, slab.Geometry.StructuralType, slab.Revit.LevelName));
        Assert.Equal(("VRWALL-250", "Base", "Story1"), (rw.Etabs.SectionName, rw.Revit.BaseLevel, rw.Revit.TopLevel));
        Assert.Equal(("VWALL-200", "Story1", WallDrawingType.CoreWall), (wall.Etabs.SectionName, wall.Etabs.StoryName, wall.Geometry.WallDrawingType));
        // Slabs and foundations share the Connectivity category and colour key.
        Assert.Equal(ElementDisplayCategory.Connectivity, slab.Identity.Category);
        Assert.Equal((ElementDisplayCategory.Connectivity, DisplayColorKeys.Connectivity), (footing.Identity.Category, footing.Display.ColorKey));
        // The foundation keeps the very list it was given, so later edits to the points show in
        // the element.
        Assert.Same(points, footing.Geometry.PolygonPoints);
        Assert.Equal(("Base", FoundationType.Raft), (footing.Etabs.StoryName, footing.Geometry.FoundationType));
    }

    [Fact]
    public void LineLoadMapper_PlacesTheLoad_OrPutsItAtTheOriginWithoutPlacement()
    {
        var load = new LineLoadDefinition { Id = "L1", Name = "Facade", LoadPatternName = "SDL", Value = 7.5, Unit = "kN/m", Direction = "Gravity" };

        // With no placement, the level id is empty and all four coordinates are 0.
        var unplaced = LineLoadMapper.ToLineLoadElement(load);
        var placed = LineLoadMapper.ToLineLoadElement(load, new LineLoadPlacement { LevelName = "Story1", StartX = 1, StartY = 2, EndX = 3, EndY = 4 });

        Assert.Equal(("", 0.0, 0.0, 0.0, 0.0), (unplaced.Identity.LevelId, unplaced.Geometry.StartX, unplaced.Geometry.StartY, unplaced.Geometry.EndX, unplaced.Geometry.EndY));
        Assert.Equal(("Story1", 1.0, 4.0), (placed.Identity.LevelId, placed.Geometry.StartX, placed.Geometry.EndY));
        // The id, name, pattern and value come from the definition whether or not the load is
        // placed.
        Assert.Equal(("L1", "Facade", "SDL", 7.5, ElementDisplayCategory.Line), (placed.Identity.InternalId, placed.Identity.Name, placed.LoadPatternName, placed.Value, placed.Identity.Category));
    }
}
