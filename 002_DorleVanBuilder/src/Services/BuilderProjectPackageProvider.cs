/*
 * Gathers a builder view model's per-level element collections into one export by handing them to
 * RevitJsonExportService.BuildExport, then returns a copy of that result whose model carries the
 * requested project id. The view model is only read.
 */
using DorleVan.Builder.Services;
using DorleVan.Builder.ViewModels;
using System.Collections.Generic;
using System.Linq;
using DorleVan.Builder.Models;
using DorleVan.Builder.Elements.Columns;
using DorleVan.Builder.Elements.Beams;
using DorleVan.Builder.Elements.Slabs;
using DorleVan.Builder.Elements.Piles;
namespace DorleVan.Builder.Services
{
    /// <summary>
    /// Builder → Revit project package mapper.
    /// </summary>
    public static class BuilderProjectPackageProvider
    {
        /// <summary>Build the export (project + element model)
        /// from the builder ViewModel in one step.</summary>
        public static BuildExportResult BuildExport(
            BuilderViewModel builder,
            string projectId = "")
        {
            // SelectMany flattens each level-keyed dictionary into a single sequence, dropping the
            // level keys. Openings instead stay grouped by level, and only they fall back to an
            // empty dictionary when null.
            var result = RevitJsonExportService.BuildExport(
                builder.ProjectName,
                builder.XGrids, builder.YGrids, builder.Levels,
                builder.ColumnsByLevel.SelectMany(kv => kv.Value),
                builder.BeamsByLevel.SelectMany(kv => kv.Value),
                builder.DrawnGrids,
                builder.WallsByLevel.SelectMany(kv => kv.Value),
                builder.RetainingWallsByLevel.SelectMany(kv => kv.Value),
                builder.SlabsByLevel.SelectMany(kv => kv.Value),
                builder.OpeningsByLevel ?? new Dictionary<string, List<SlabOpening>>(),
                builder.FoundationsByLevel.SelectMany(kv => kv.Value),
                builder.PilesByLevel.SelectMany(kv => kv.Value),
                builder.ElementMaterialSettings,
                builder.RevitMapping,
                builder.ExportSettings.DrawingOutput,
                builder.ProjectParameters,
                builder.ConcreteMaterials);
            // The `with` expressions copy the record and its model, changing only ProjectId. The
            // lookup fallback runs only when null is passed explicitly, because the default
            // argument is not null.
            return result with { Model = result.Model with { ProjectId = projectId ?? StringLookup.Resolve(ConstantTables.Block16_03.Data16_03, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) } };
        }
    }
}
