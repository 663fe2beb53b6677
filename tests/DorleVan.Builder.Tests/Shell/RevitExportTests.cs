using System.Text.Json;
using DorleVan.Builder.Elements.Columns;
using DorleVan.Builder.Elements.Common;
using DorleVan.Builder.Models;
using DorleVan.Builder.Services;
using Xunit;

namespace DorleVan.Builder.Tests.Shell;

/// <summary>
/// Export to Revit: the JSON file the Revit add-in reads, which the bridge also serves. The window
/// and the bridge hand the live project to RevitJsonExportService.BuildExport and write its model.
/// </summary>
public sealed class RevitExportTests
{
    /// <summary>The plan editor places a column with the default (concrete) column system.</summary>
    [Fact]
    public void Columns_placed_in_the_plan_editor_are_written_with_their_levels_and_position()
    {
        var levels = new List<BuilderLevel>
        {
            new() { Name = "GF", Elevation = 0, IsBase = true },
            new() { Name = "L1", Elevation = 3, Height = 3 },
            new() { Name = "L2", Elevation = 6, Height = 3 },
        };
        var columns = new[] { (0.0, 0.0, "GF", "L1"), (6.0, 5.0, "L1", "L2") }.Select((p, i) => new ColumnElement
        {
            Identity = new ElementIdentity { InternalId = $"col-{i}", Category = "Structural.Column", LevelId = p.Item3 },
            LevelSpan = new ElementLevelSpan { TopLevelId = p.Item4 },
            Geometry = new ColumnGeometry { Shape = ColumnShape.Rectangular, WidthMm = 400, DepthMm = 600, X = p.Item1, Y = p.Item2 },
        }).ToList();

        var result = RevitJsonExportService.BuildExport("Tower", [], [], levels, columns, [], [], [], [], [],
            new Dictionary<string, List<SlabOpening>>(), [], [], []);

        using var json = JsonDocument.Parse(RevitJsonExportService.SerializeExport(result.Model));
        var written = json.RootElement.GetProperty("elements").GetProperty("columns").EnumerateArray()
            .Select(c => (c.GetProperty("id").GetString(), c.GetProperty("baseLevel").GetString(), c.GetProperty("topLevel").GetString(),
                c.GetProperty("x").GetDouble(), c.GetProperty("y").GetDouble()));
        Assert.Equal(new[] { ("col-0", "GF", "L1", 0.0, 0.0), ("col-1", "L1", "L2", 6.0, 5.0) }, written);
        Assert.Equal((2, 0), (result.ColsExported, result.ColsSkipped));
    }
}
