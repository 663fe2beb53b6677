/*
 * Turns the builder's in-memory structural model into one export model and serializes it to
 * indented, camel-case JSON. The model covers levels, axis grids, drawn grids, columns, beams,
 * walls, retaining walls, slabs, openings, foundations and piles, plus optional mapping,
 * drawing-output and project settings. BuildExport checks each element in turn; one that fails is
 * skipped and a message is added to a shared issues list rather than an exception being thrown.
 * Levels are de-duplicated first into a case-insensitive name dictionary, and every later level
 * check reads that dictionary, so the level step must come before the element loops. Column and
 * beam type names go through ResolveColumnTypeName and ResolveBeamTypeName, which apply a naming
 * convention from the mapping settings or fall back to a size-based default.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using DorleVan.Builder.Elements.Beams;
using DorleVan.Builder.Elements.Columns;
using DorleVan.Builder.Elements.Piles;
using DorleVan.Builder.Elements.Slabs;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.Services;

/// <summary>
/// Holds no mutable state; the only shared member is the read-only serializer options used by both
/// output methods.
/// </summary>
public static class RevitJsonExportService
{
    /// <summary>
    /// Gives indented output with camel-case property names. WriteExportFile and SerializeExport
    /// both use this one instance, so the file and the returned string are identical for the same
    /// model.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase
    };

    /// <summary>
    /// Enumerates each input collection once and builds a parallel list of export records. Bad
    /// elements are counted and described in the issues list instead of stopping the export.
    /// Foundations are the one case where a missing level is repaired rather than skipped. Null
    /// optional settings give null sections in the model. The returned result bundles the model,
    /// the per-kind counts and the issues.
    /// </summary>
    public static BuildExportResult BuildExport(
        string projectName,
        IEnumerable<BuilderGrid> xGrids,
        IEnumerable<BuilderGrid> yGrids,
        IEnumerable<BuilderLevel> levels,
        IEnumerable<ColumnElement> columns,
        IEnumerable<BeamElement> beams,
        IEnumerable<DrawnGrid> drawnGrids,
        IEnumerable<StructureWall> walls,
        IEnumerable<RetainingWallElement> retainingWalls,
        IEnumerable<SlabElement> slabs,
        IReadOnlyDictionary<string, List<SlabOpening>> slabOpenings,
        IEnumerable<FoundationElement> foundations,
        IEnumerable<PileElement> piles,
        IReadOnlyList<ElementTypeMaterialSettings> elementMaterials,
        RevitMappingSettings? revitMappingSettings = null,
        DrawingOutputSettings? drawingOutputSettings = null,
        ProjectParameters? projectParameters = null,
        IReadOnlyList<ConcreteMaterial>? concreteMaterials = null)
    {
        // Maps a grade or material name to a Revit material name through the concreteMaterials
        // list, which may be null. Every element kind uses it to fill its Revit material field.
        string ResolveConcreteMaterial(string? grade) =>
            MaterialNameResolver.GetRevitMaterialName(concreteMaterials, grade);

        var issues = new List<string>();
        // HashSet.Add returns false for a name already seen, so only the first level with a given
        // name, ignoring case, is kept. For example, "L1" followed by "l1" keeps only "L1".
        // Because of this the ToDictionary call below cannot throw on a duplicate key.
        var usedLevelNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var revitLevels = levels
            .Where(l => usedLevelNames.Add(l.Name))
            .Select(lp => new BuilderRevitLevelExport(lp.Name, lp.Elevation, lp.Height, lp.IsMasterStory, lp.SimilarTo))
            .ToList();
        // Case-insensitive, so an element whose level id differs from the level name only in case
        // still finds its level.
        var levelByName = revitLevels.ToDictionary(l => l.Name, l => l, StringComparer.OrdinalIgnoreCase);

        // Grids with a blank GridId are dropped before the extents are computed, so they neither
        // appear in the export nor widen the lines of the other direction.
        var xList = xGrids.Where(g => !string.IsNullOrWhiteSpace(g.GridId)).ToList();
        var yList = yGrids.Where(g => !string.IsNullOrWhiteSpace(g.GridId)).ToList();
        // The axes are crossed on purpose: each X grid line is drawn across the range of Y grid
        // positions, and each Y grid line across the range of X grid positions.
        var (minY, maxY) = GetGridExtents(yList);
        var (minX, maxX) = GetGridExtents(xList);

        var exportedGrids = new List<BuilderRevitGridExport>();
        // One set is shared by both directions. If a Y grid reuses an X grid's id
        // (case-insensitive), the Y grid is dropped without an issue message, and so is any repeat
        // within a single direction.
        var seenGridIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var grid in xList)
            if (seenGridIds.Add(grid.GridId!))
                exportedGrids.Add(new BuilderRevitGridExport(grid.GridId!, StringLookup.Resolve(ConstantTables.ByteBlock16Set65.Payload65, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix), minY, maxY, grid.Position));

        foreach (var grid in yList)
            if (seenGridIds.Add(grid.GridId!))
                exportedGrids.Add(new BuilderRevitGridExport(grid.GridId!, StringLookup.Resolve(ConstantTables.PayloadBlock01.Bytes01, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix), minX, maxX, grid.Position));

        var exportedColumns = new List<BuilderRevitColumnExport>();
        // Sent back in the result, together with the exported column count.
        var skippedColumns = 0;
        foreach (var column in columns)
        {
            // A null InternalId becomes empty, so the issue messages and the prefixed export name
            // can still be formed.
            var columnId = column.Identity.InternalId ?? string.Empty;
            // Any system other than Concrete is rejected before its geometry is looked at. The
            // message asks the user to dissolve the layout into individual columns first.
            if (column.ColumnSystem != ColumnSystem.Concrete)
            {
                issues.Add($"Skipped {columnId}: {column.ColumnSystem} layout framework can't export to Revit. Click Dissolve in the Place Columns panel to expand it into individual columns first.");
                skippedColumns++;
                continue;
            }
            var isCircularColumn = column.Geometry.Shape == ColumnShape.Circular;
            string family, type, futureFamily, revitWidthKey;
            double width, depth, diameter;

            // For a circular column, width and depth are both set to the diameter. The shared
            // width and depth checks further down therefore validate the diameter.
            if (isCircularColumn)
            {
                family = StringLookup.Resolve(ConstantTables.PayloadBlock05.Bytes05, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix);
                type = "Structural.Column.Circular";
                diameter = column.Geometry.DiameterMm;
                width = diameter;
                depth = diameter;
                // Family lookup order is "Column - Circular", then "Structural.Column.Circular",
                // then the generic "Column", and finally a fixed default. Only the first matching
                // entry in ModelFamilies counts at each step.
                futureFamily = revitMappingSettings?.ModelFamilies.FirstOrDefault(m => m.BuilderElement == "Column - Circular")?.FamilyName
                    ?? revitMappingSettings?.ModelFamilies.FirstOrDefault(m => m.BuilderElement == "Structural.Column.Circular")?.FamilyName
                    ?? revitMappingSettings?.ModelFamilies.FirstOrDefault(m => m.BuilderElement == "Column")?.FamilyName
                    ?? "Structural.Column.Default";
                // The cast truncates, so a 450.7 mm diameter gives "450 dia". This is only the
                // default; a naming convention found in the next call replaces it.
                revitWidthKey = $"{(int)diameter} dia";
                // The family argument here is a separately resolved string, not the family value
                // assigned to the column above. ResolveColumnTypeName compares it to choose which
                // naming convention to look up.
                revitWidthKey = ResolveColumnTypeName(revitMappingSettings, revitWidthKey, width, depth, diameter, StringLookup.Resolve(ConstantTables.PayloadBlock09.Bytes09, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix), column.Material.MaterialName);
            }
            else
            {
                // Square columns and all other non-circular shapes get different resolved family
                // names. Diameter is 0 on this path, so a diameter token in a convention becomes
                // "0".
                family = column.Geometry.Shape == ColumnShape.Square
                    ? StringLookup.Resolve(ConstantTables.PayloadBlock11.Bytes11, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)
                    : StringLookup.Resolve(ConstantTables.PayloadBlock10.Bytes10, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix);
                type = StringLookup.Resolve(ConstantTables.PayloadBlock12.Bytes12, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix);
                width = column.Geometry.WidthMm;
                depth = column.Geometry.DepthMm;
                diameter = 0;
                var isSquare = column.Geometry.Shape == ColumnShape.Square;
                string elementKey = isSquare
                    ? StringLookup.Resolve(ConstantTables.PayloadBlock14.Bytes14, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)
                    : StringLookup.Resolve(ConstantTables.PayloadBlock13.Bytes13, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix);
                string legacyKey = isSquare
                    ? StringLookup.Resolve(ConstantTables.PayloadBlock16.Bytes16, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)
                    : StringLookup.Resolve(ConstantTables.PayloadBlock15.Bytes15, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix);
                string fallback = isSquare ? "Square Column" : "Rectangle Column";
                // Same fallback chain as the circular branch: shape key, then legacy key, then the
                // generic "Column", then a literal square or rectangle name.
                futureFamily = revitMappingSettings?.ModelFamilies.FirstOrDefault(m => m.BuilderElement == elementKey)?.FamilyName
                    ?? revitMappingSettings?.ModelFamilies.FirstOrDefault(m => m.BuilderElement == legacyKey)?.FamilyName
                    ?? revitMappingSettings?.ModelFamilies.FirstOrDefault(m => m.BuilderElement == "Column")?.FamilyName
                    ?? fallback;
                // Truncated width by depth, for example 400.0 by 600.5 gives "400x600". It is used
                // when no naming convention applies.
                var widthKey = $"{(int)width}x{(int)depth}";
                revitWidthKey = ResolveColumnTypeName(revitMappingSettings, widthKey, width, depth, diameter, family, column.Material.MaterialName);
            }

            // The type name above is built before validation. The checks then run in order: width,
            // depth, base level, top level, elevation. The first failure skips the column, so each
            // column logs at most one issue.
            if (width <= 0) { issues.Add($"Skipped {columnId}: width/diameter must be greater than 0."); skippedColumns++; continue; }
            if (depth <= 0) { issues.Add($"Skipped {columnId}: depth must be greater than 0."); skippedColumns++; continue; }
            if (string.IsNullOrWhiteSpace(column.Identity.LevelId) || !levelByName.ContainsKey(column.Identity.LevelId!))
            {
                issues.Add($"Skipped {columnId}: column has no valid base level.");
                skippedColumns++;
                continue;
            }
            if (string.IsNullOrWhiteSpace(column.LevelSpan.TopLevelId) || !levelByName.ContainsKey(column.LevelSpan.TopLevelId!))
            {
                issues.Add($"Skipped {columnId}: column has no valid top level.");
                skippedColumns++;
                continue;
            }
            // A strict comparison, so equal elevations are rejected as well. For example, a base
            // at 3000 and a top at 3000 is skipped, and so is a top below the base.
            if (levelByName[column.LevelSpan.TopLevelId!].Elevation <= levelByName[column.Identity.LevelId!].Elevation)
            {
                issues.Add($"Skipped {columnId}: top level must be above the base level.");
                skippedColumns++;
                continue;
            }

            // The export name is a resolved prefix plus columnId. Both material fields come from
            // the column setting in elementMaterials, not from the column's own material, which
            // only feeds the type name. A null ColumnGroupName falls back to a resolved default
            // group.
            exportedColumns.Add(new BuilderRevitColumnExport(
                columnId,
                StringLookup.Resolve(ConstantTables.PayloadBlock30.Bytes30, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix) + columnId,
                type,
                futureFamily,
                revitWidthKey,
                family,
                column.Geometry.X,
                column.Geometry.Y,
                column.Geometry.RotationAngleDegrees,
                column.Identity.LevelId!,
                column.LevelSpan.TopLevelId!,
                width,
                depth,
                diameter,
                MaterialNameResolver.GetColumnConcreteMaterialName(elementMaterials),
                ResolveConcreteMaterial(MaterialNameResolver.GetColumnConcreteMaterialName(elementMaterials)),
                column.ColumnGroupName ?? StringLookup.Resolve(ConstantTables.PayloadBlock31.Bytes31, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)));
        }

        var exportedBeams = new List<BuilderRevitBeamExport>();
        // Counted for the result, like skippedColumns.
        var skippedBeams = 0;
        foreach (var beam in beams)
        {
            var beamId = beam.Identity.InternalId ?? string.Empty;
            // Beams are checked in this order: width, depth, level, then distinct end points. The
            // first failure skips the beam.
            if (beam.Geometry.WidthMm <= 0) { issues.Add($"Skipped {beamId}: width must be greater than 0."); skippedBeams++; continue; }
            if (beam.Geometry.DepthMm <= 0) { issues.Add($"Skipped {beamId}: depth must be greater than 0."); skippedBeams++; continue; }
            if (string.IsNullOrWhiteSpace(beam.Identity.LevelId) || !levelByName.ContainsKey(beam.Identity.LevelId!))
            {
                issues.Add($"Skipped {beamId}: beam has no valid level.");
                skippedBeams++;
                continue;
            }
            // Uses exact floating-point equality, so only a beam whose start and end coordinates
            // are identical counts as zero length.
            if (beam.Geometry.StartX == beam.Geometry.EndX && beam.Geometry.StartY == beam.Geometry.EndY)
            {
                issues.Add($"Skipped {beamId}: beam start and end must be different.");
                skippedBeams++;
                continue;
            }

            // Spandrel beams bypass the naming conventions. A 300x700 spandrel becomes "Beam
            // W300xD700". Other beams pass a default of a resolved prefix plus "300x700" to
            // ResolveBeamTypeName, which a "Beam" convention can override. The cast truncates both
            // sizes.
            var revitFutureFamily = beam.Geometry.BeamType == BeamType.SpandrelBeam
                ? $"Beam W{(int)beam.Geometry.WidthMm}xD{(int)beam.Geometry.DepthMm}"
                : ResolveBeamTypeName(revitMappingSettings, $"{StringLookup.Resolve(ConstantTables.PayloadBlock40.Bytes40, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{(int)beam.Geometry.WidthMm}x{(int)beam.Geometry.DepthMm}", beam.Geometry.WidthMm, beam.Geometry.DepthMm);

            // The beam record takes fixed resolved category strings and two literal zeros after
            // the end coordinates. The material comes from the beam setting in elementMaterials.
            exportedBeams.Add(new BuilderRevitBeamExport(
                beamId,
                StringLookup.Resolve(ConstantTables.PayloadBlock44.Bytes44, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix) + beamId,
                StringLookup.Resolve(ConstantTables.PayloadBlock45.Bytes45, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix),
                StringLookup.Resolve(ConstantTables.PayloadBlock46.Bytes46, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix),
                revitFutureFamily,
                beam.Identity.LevelId!,
                beam.Geometry.StartX,
                beam.Geometry.StartY,
                beam.Geometry.EndX,
                beam.Geometry.EndY,
                0,
                0,
                beam.Geometry.WidthMm,
                beam.Geometry.DepthMm,
                beam.Geometry.BeamType.ToString(),
                MaterialNameResolver.GetBeamConcreteMaterialName(elementMaterials),
                ResolveConcreteMaterial(MaterialNameResolver.GetBeamConcreteMaterialName(elementMaterials))));
        }

        var userGrids = new List<BuilderRevitUserGridExport>();
        // Drawn grids with blank names are skipped without an issue message. Zero-length ones are
        // reported. No skip count is kept for either case.
        foreach (var grid in drawnGrids)
        {
            if (string.IsNullOrWhiteSpace(grid.Name))
                continue;
            if (grid.X1 == grid.X2 && grid.Y1 == grid.Y2)
            {
                issues.Add($"Skipped grid {grid.Name}: grid start and end must be different.");
                continue;
            }
            // Atan2 gives the direction in radians in the range −π to π, converted here to
            // degrees. For example, (0,0)→(0,10) gives 90 and (10,0)→(0,0) gives 180.
            var angle = System.Math.Atan2(grid.Y2 - grid.Y1, grid.X2 - grid.X1) * 180.0 / System.Math.PI;
            userGrids.Add(new BuilderRevitUserGridExport(grid.Name, StringLookup.Resolve(ConstantTables.PayloadBlock49.Bytes49, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix), grid.X1, grid.Y1, grid.X2, grid.Y2, angle));
        }

        var exportedWalls = new List<BuilderRevitWallExport>();
        var skippedWalls = 0;
        // Walls are checked in this order: both levels exist, distinct end points, positive
        // thickness. The base and top elevations are not compared, unlike columns.
        foreach (var wall in walls)
        {
            if (!levelByName.ContainsKey(wall.BaseLevelName) || !levelByName.ContainsKey(wall.TopLevelName))
            {
                issues.Add($"Skipped wall {wall.Id}: base or top level does not exist.");
                skippedWalls++;
                continue;
            }
            if (wall.StartX == wall.EndX && wall.StartY == wall.EndY)
            {
                issues.Add($"Skipped wall {wall.Id}: wall start and end must be different.");
                skippedWalls++;
                continue;
            }
            if (wall.ThicknessMm <= 0)
            {
                issues.Add($"Skipped wall {wall.Id}: thickness must be greater than 0.");
                skippedWalls++;
                continue;
            }
            // The material depends on the wall's drawing type, looked up in elementMaterials, and
            // is then resolved to a Revit material.
            exportedWalls.Add(new BuilderRevitWallExport(
                wall.Id,
                wall.WallDrawingType.ToString(),
                wall.StartX,
                wall.StartY,
                wall.EndX,
                wall.EndY,
                wall.ThicknessMm,
                wall.BaseLevelName,
                wall.TopLevelName,
                MaterialNameResolver.GetWallConcreteMaterialName(elementMaterials, wall.WallDrawingType),
                ResolveConcreteMaterial(MaterialNameResolver.GetWallConcreteMaterialName(elementMaterials, wall.WallDrawingType))));
        }

        var exportedRetainingWalls = new List<BuilderRevitRetainingWallExport>();
        var skippedRetainingWalls = 0;
        // The same three checks as structure walls. HeightMm is passed on without validation, and
        // the material comes from the wall's own MaterialName.
        foreach (var wall in retainingWalls)
        {
            if (!levelByName.ContainsKey(wall.BaseLevelName) || !levelByName.ContainsKey(wall.TopLevelName))
            {
                issues.Add($"Skipped retaining wall {wall.Id}: base or top level does not exist.");
                skippedRetainingWalls++;
                continue;
            }
            if (wall.StartX == wall.EndX && wall.StartY == wall.EndY)
            {
                issues.Add($"Skipped retaining wall {wall.Id}: wall start and end must be different.");
                skippedRetainingWalls++;
                continue;
            }
            if (wall.ThicknessMm <= 0)
            {
                issues.Add($"Skipped retaining wall {wall.Id}: thickness must be greater than 0.");
                skippedRetainingWalls++;
                continue;
            }
            exportedRetainingWalls.Add(new BuilderRevitRetainingWallExport(
                wall.Id,
                wall.StartX,
                wall.StartY,
                wall.EndX,
                wall.EndY,
                wall.ThicknessMm,
                wall.HeightMm,
                wall.BaseLevelName,
                wall.TopLevelName,
                wall.MaterialName,
                ResolveConcreteMaterial(wall.MaterialName)));
        }

        var exportedSlabs = new List<BuilderRevitSlabExport>();
        var skippedSlabs = 0;
        foreach (var slab in slabs)
        {
            // Unlike columns and beams, InternalId is used as-is, with no null substitution.
            var slabId = slab.Identity.InternalId;
            // Fewer than three points cannot form a polygon outline, so the slab is skipped.
            if (slab.Geometry.Points.Count < 3)
            {
                issues.Add($"Skipped {slabId}: slab must have at least 3 points.");
                skippedSlabs++;
                continue;
            }
            if (!levelByName.ContainsKey(slab.Identity.LevelId))
            {
                issues.Add($"Skipped {slabId}: slab level does not exist.");
                skippedSlabs++;
                continue;
            }
            // The outline points are copied one-to-one, keeping their order.
            var points = slab.Geometry.Points.Select(p => new BuilderRevitPointExport(p.X, p.Y)).ToList();
            // The material is looked up by the slab's structural type in elementMaterials, then
            // resolved to a Revit material.
            exportedSlabs.Add(new BuilderRevitSlabExport(
                slabId,
                slab.Identity.LevelId,
                slab.Definition.SlabType,
                slab.Geometry.ThicknessMm,
                slab.Geometry.UsageName,
                MaterialNameResolver.GetSlabConcreteMaterialName(elementMaterials, slab.Geometry.StructuralType),
                points,
                slab.Geometry.StructuralType.ToString(),
                ResolveConcreteMaterial(MaterialNameResolver.GetSlabConcreteMaterialName(elementMaterials, slab.Geometry.StructuralType))));
        }

        var exportedOpenings = new List<BuilderRevitOpeningExport>();
        var skippedOpenings = 0;
        // The dictionary key is not used. Each opening carries its own LevelName and ParentSlabId,
        // and neither is checked against the levels or against the slabs that were exported.
        foreach (var kvp in slabOpenings)
        {
            foreach (var opening in kvp.Value)
            {
                // Openings with fewer than three points are skipped and counted.
                if (opening.Points.Count < 3)
                {
                    issues.Add($"Skipped opening {opening.Id}: opening must have at least 2 points.");
                    skippedOpenings++;
                    continue;
                }
                var points = opening.Points.Select(p => new BuilderRevitPointExport(p.X, p.Y)).ToList();
                // The last argument is a fixed resolved string that every opening shares.
                exportedOpenings.Add(new BuilderRevitOpeningExport(opening.Id, opening.LevelName, opening.ParentSlabId, points, opening.BottomLevelName, opening.TopLevelName, opening.BottomOffsetMm, opening.TopOffsetMm, StringLookup.Resolve(ConstantTables.ConstantBlock02.Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)));
            }
        }

        var exportedFoundations = new List<BuilderRevitFoundationExport>();
        var skippedFoundations = 0;
        foreach (var foundation in foundations)
        {
            string levelName;
            // A foundation keeps its own level only if that level is non-blank and exists in the
            // project.
            if (!string.IsNullOrWhiteSpace(foundation.LevelName) && levelByName.ContainsKey(foundation.LevelName))
            {
                levelName = foundation.LevelName;
            }
            else
            {
                // Falls back to the lowest level by elevation. With B1 at −3000 and L1 at 0, a
                // foundation on a missing level goes to B1. Only when there are no levels at all
                // is the foundation skipped.
                var fallbackLevelName = levelByName.Keys.OrderBy(name => levelByName[name].Elevation).FirstOrDefault() ?? string.Empty;
                if (string.IsNullOrEmpty(fallbackLevelName))
                {
                    issues.Add($"Skipped foundation {foundation.Id}: no level to host it on.");
                    skippedFoundations++;
                    continue;
                }
                // This message is a warning. The foundation is still exported and is not counted
                // as skipped.
                issues.Add($"Foundation {foundation.Id}: level \"{foundation.LevelName}\" isn't in the project, exported on \"{fallbackLevelName}\" instead.");
                levelName = fallbackLevelName;
            }

            var points = foundation.PolygonPoints.Select(p => new BuilderRevitPointExport(p.X, p.Y)).ToList();
            // The footing point is the midpoint of the two corners. For example, X1=0 and X2=2000
            // give footingX=1000.
            var footingX = (foundation.X1 + foundation.X2) / 2.0;
            var footingY = (foundation.Y1 + foundation.Y2) / 2.0;
            // The chosen level name is passed twice, once as the level and once as the host level
            // field.
            exportedFoundations.Add(new BuilderRevitFoundationExport(
                foundation.Id,
                foundation.FoundationType.ToString(),
                levelName,
                foundation.ThicknessMm,
                foundation.DepthMm,
                footingX,
                footingY,
                foundation.WidthMm,
                foundation.LengthMm,
                foundation.X1,
                foundation.Y1,
                foundation.X2,
                foundation.Y2,
                points,
                foundation.MaterialName,
                levelName,
                ResolveConcreteMaterial(foundation.MaterialName)));
        }

        var exportedPiles = new List<BuilderRevitPileExport>();
        var skippedPiles = 0;
        foreach (var pile in piles)
        {
            // Piles are checked for level existence first, then for positive diameter and length.
            if (!levelByName.ContainsKey(pile.Identity.LevelId))
            {
                issues.Add($"Skipped pile {pile.Identity.InternalId}: level does not exist.");
                skippedPiles++;
                continue;
            }
            if (pile.Geometry.DiameterMm <= 0 || pile.Geometry.LengthMm <= 0)
            {
                issues.Add($"Skipped pile {pile.Identity.InternalId}: diameter and length must be greater than 0.");
                skippedPiles++;
                continue;
            }
            exportedPiles.Add(new BuilderRevitPileExport(pile.Identity.InternalId, pile.Geometry.X, pile.Geometry.Y, pile.Geometry.DiameterMm, pile.Geometry.LengthMm, pile.Identity.LevelId, pile.Material.MaterialName, ResolveConcreteMaterial(pile.Material.MaterialName)));
        }

        // When no mapping settings are given this stays null. The null-forgiving operator only
        // silences the compiler, so the export model receives a null mapping section.
        BuilderRevitMappingSettingsExport revitMapping = null!;
        if (revitMappingSettings is not null)
        {
            // Conventions, parameter mappings and model families are each copied one-to-one into
            // export records, keeping their order.
            var conventions = revitMappingSettings.TypeNamingConventions.Select(c => new BuilderRevitNamingConventionExport(c.BuilderElement, c.NamingConvention, c.PreviewResult)).ToList();
            var parameterMappings = revitMappingSettings.ParameterMappings.Select(p => new BuilderRevitParameterMappingExport(p.BuilderElement, p.BuilderProperty, p.RevitParameterName, p.Unit)).ToList();
            var familyMappings = revitMappingSettings.ModelFamilies.Select(m => new BuilderRevitModelFamilyExport(m.BuilderElement, m.RevitCategory, m.FamilyName, m.RevitType)).ToList();
            revitMapping = new BuilderRevitMappingSettingsExport(conventions, parameterMappings, familyMappings);
        }

        // Null when no drawing-output settings are given. Otherwise the five plan and schedule
        // flags are copied over.
        BuilderRevitDrawingOutputSettingsExport? drawingOutput = drawingOutputSettings is null
            ? null
            : new BuilderRevitDrawingOutputSettingsExport(
                drawingOutputSettings.CreateStructuralFramingPlans,
                drawingOutputSettings.CreateLoadingPlans,
                drawingOutputSettings.CreateColumnsAndAxesPlans,
                drawingOutputSettings.CreateColumnSchedule,
                drawingOutputSettings.CreateSections);

        // Both this section and the pier/spandrel section below come from projectParameters, and
        // both are null when it is absent.
        BuilderRevitReinforcementRatioExport? reinforcementRatio = projectParameters is null
            ? null
            : new BuilderRevitReinforcementRatioExport(
                projectParameters.ColumnsReinfRatioPct,
                projectParameters.WallsReinfRatioPct,
                projectParameters.SlabsReinfRatioPct);

        BuilderRevitPierSpandrelExport? pierSpandrel = projectParameters is null
            ? null
            : new BuilderRevitPierSpandrelExport(projectParameters.PierSpandrelLabel);

        // Columns and beams are grouped into a single elements record; every other kind has its
        // own list. The header and trailing strings come from fixed resolved constants.
        var exportModel = new BuilderRevitExportModel(
            StringLookup.Resolve(ConstantTables.ConstantBlock13.Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix),
            StringLookup.Resolve(ConstantTables.ConstantBlock14.Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix),
            new BuilderRevitProjectExport(projectName, StringLookup.Resolve(ConstantTables.ConstantBlock15.Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)),
            revitLevels,
            exportedGrids,
            userGrids,
            new BuilderRevitElementsExport(exportedColumns, exportedBeams),
            exportedWalls,
            exportedRetainingWalls,
            exportedSlabs,
            exportedOpenings,
            exportedFoundations,
            exportedPiles,
            revitMapping!,
            StringLookup.Resolve(ConstantTables.ConstantBlock16.Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix),
            drawingOutput!,
            reinforcementRatio!,
            pierSpandrel!,
            StringLookup.Resolve(ConstantTables.ConstantBlock17.Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));

        // Returns exported counts for every kind but skip counts only for columns and beams. The
        // issues list keeps every message in processing order: columns, beams, drawn grids, walls,
        // retaining walls, slabs, openings, foundations, piles.
        return new BuildExportResult(exportModel, exportedColumns.Count, skippedColumns, exportedBeams.Count, skippedBeams, issues, exportedWalls.Count, exportedRetainingWalls.Count, exportedSlabs.Count, exportedOpenings.Count, exportedFoundations.Count, exportedPiles.Count);
    }

    /// <summary>
    /// File.WriteAllText creates the file or replaces any existing content at filePath, using
    /// UTF-8.
    /// </summary>
    public static void WriteExportFile(BuilderRevitExportModel model, string filePath)
    {
        var json = JsonSerializer.Serialize(model, Options);
        File.WriteAllText(filePath, json);
    }

    /// <summary>
    /// Returns the same JSON text that WriteExportFile would write for this model.
    /// </summary>
    public static string SerializeExport(BuilderRevitExportModel model)
    {
        return JsonSerializer.Serialize(model, Options);
    }

    /// <summary>
    /// Takes the positions of the perpendicular grids and returns the span a grid line should
    /// cover. With none, it returns (−10, 10). With a single distinct position it pads by 10 on
    /// each side, so a lone grid at 5000 gives (4990, 5010). Grids at 0 and 6000 give (0, 6000).
    /// </summary>
    internal static (double Min, double Max) GetGridExtents(List<BuilderGrid> perpendicular)
    {
        if (perpendicular.Count == 0)
            return (-10, 10);
        var min = perpendicular.Min(g => g.Position);
        var max = perpendicular.Max(g => g.Position);
        // Distinct uses exact equality, so the tolerance on max − min also catches nearly equal
        // positions. For example, 100 and 100.0000001 count as no range and get padded.
        var hasRange = perpendicular.Select(g => g.Position).Distinct().Count() >= 2 && max - min > .000001;
        return hasRange ? (min, max) : (min - 10, max + 10);
    }

    /// <summary>
    /// Chooses a convention key by comparing family to two resolved names, with a third key as the
    /// default. It then looks up that key's naming convention, ignoring case. A blank or missing
    /// convention returns defaultName unchanged. Otherwise each placeholder token is replaced,
    /// ignoring case, with the truncated width, depth or diameter, the family, or the material
    /// name.
    /// </summary>
    private static string ResolveColumnTypeName(
        RevitMappingSettings? mappingSettings,
        string defaultName,
        double widthMm,
        double depthMm,
        double diameterMm,
        string family,
        string? materialName)
    {
        var conventionKey = family == StringLookup.Resolve(ConstantTables.ConstantBlock18.Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)
            ? StringLookup.Resolve(ConstantTables.ConstantBlock20.Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)
            : family == StringLookup.Resolve(ConstantTables.ConstantBlock19.Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)
                ? StringLookup.Resolve(ConstantTables.ConstantBlock21.Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)
                : StringLookup.Resolve(ConstantTables.ConstantBlock22.Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix);

        var convention = mappingSettings?.TypeNamingConventions
            .FirstOrDefault(c => string.Equals(c.BuilderElement, conventionKey, StringComparison.OrdinalIgnoreCase))?.NamingConvention;

        if (string.IsNullOrWhiteSpace(convention))
            return defaultName;

        // The replacements run in sequence, and width and depth each fill two different tokens.
        // When materialName is null, String.Replace removes that token instead of inserting text.
        return convention
            .Replace(StringLookup.Resolve(ConstantTables.ConstantBlock23.Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix), $"{(int)widthMm}", StringComparison.OrdinalIgnoreCase)
            .Replace(StringLookup.Resolve(ConstantTables.ConstantBlock24.Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix), $"{(int)depthMm}", StringComparison.OrdinalIgnoreCase)
            .Replace(StringLookup.Resolve(ConstantTables.ConstantBlock25.Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix), $"{(int)depthMm}", StringComparison.OrdinalIgnoreCase)
            .Replace(StringLookup.Resolve(ConstantTables.ConstantBlock26.Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix), $"{(int)widthMm}", StringComparison.OrdinalIgnoreCase)
            .Replace(StringLookup.Resolve(ConstantTables.ConstantBlock27.Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix), $"{(int)diameterMm}", StringComparison.OrdinalIgnoreCase)
            .Replace(StringLookup.Resolve(ConstantTables.ConstantBlock28.Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix), family, StringComparison.OrdinalIgnoreCase)
            .Replace(StringLookup.Resolve(ConstantTables.ConstantBlock29.Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix), materialName, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Uses the first convention whose element is "Beam", ignoring case, or else returns
    /// defaultName. Two placeholder tokens are replaced with the truncated width and depth, so
    /// 300.9 mm becomes "300".
    /// </summary>
    private static string ResolveBeamTypeName(
        RevitMappingSettings? mappingSettings,
        string defaultName,
        double widthMm,
        double depthMm)
    {
        var convention = mappingSettings?.TypeNamingConventions
            .FirstOrDefault(c => string.Equals(c.BuilderElement, "Beam", StringComparison.OrdinalIgnoreCase))?.NamingConvention;

        if (string.IsNullOrWhiteSpace(convention))
            return defaultName;

        return convention
            .Replace(StringLookup.Resolve(ConstantTables.ConstantBlock30.Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix), $"{(int)widthMm}", StringComparison.OrdinalIgnoreCase)
            .Replace(StringLookup.Resolve(ConstantTables.ConstantBlock31.Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix), $"{(int)depthMm}", StringComparison.OrdinalIgnoreCase);
    }
}
