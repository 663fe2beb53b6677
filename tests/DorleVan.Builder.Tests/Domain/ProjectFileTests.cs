/*
 * Round-trips a project through a temporary JSON file and checks that its fields and state
 * signature survive. The signature ignores the order of load definitions, but a column edit
 * changes it. The file also checks how ColumnGrouper numbers groups and skips columns. Project
 * sets Show3DPiles to false and leaves the reinforcement spacing null, so the round trip covers
 * non-default and null values.
 */
using System.Text.Json;
using DorleVan.Builder.Elements.Columns;
using DorleVan.Builder.Models;
using DorleVan.Builder.Services;
using Xunit;

namespace DorleVan.Builder.Tests.Domain;

public class ProjectFileTests
{
    private static DorleVanBuilderProject Project()
    {
        var project = new DorleVanBuilderProject { ProjectId = "p1", ProjectName = "Tower", Show3DPiles = false };
        project.Levels.Add(new LevelDto("Base", 0, 0, true, false, "", "#4A90D9"));
        project.Columns.Add(new ColumnDto("c1", "Base", "Story1", "Square", 500, 500, 500, 0, "C40/50", 1, 2, "Vertical", 0));
        project.WallReinforcement = new WallReinforcementSettingsDto(new() { new(200, "T16", null) });
        project.LoadDefinitions = new() { JsonDocument.Parse("{\"a\":1}").RootElement, JsonDocument.Parse("{\"b\":2}").RootElement };
        return project;
    }

    [Fact]
    public void Project_SavesAndOpensAgain_WithTheSameSignature()
    {
        var path = Path.Combine(Path.GetTempPath(), $"domain-{Guid.NewGuid():N}.json");
        try
        {
            var project = Project();
            var signature = ProjectStateSignature.ComputeSignature(project);
            ProjectService.SaveProject(project, path);

            var loaded = ProjectService.LoadProject(path);

            // Show3DSlabs was never set on the saved project and loads as true.
            Assert.Equal(("p1", "Tower", false, true), (loaded.ProjectId, loaded.ProjectName, loaded.Show3DPiles, loaded.Show3DSlabs));
            // ColumnDto is a record, so Equal compares every field.
            Assert.Equal(project.Columns[0], loaded.Columns[0]);
            Assert.Equal(("T16", (double?)null), (loaded.WallReinforcement!.Rows[0].BarId, loaded.WallReinforcement.Rows[0].SpacingMm));
            // The save date and the order of the load definitions do not count; a column edit does.
            loaded.LoadDefinitions!.Reverse();
            Assert.Equal(signature, ProjectStateSignature.ComputeSignature(loaded));
            // The with expression copies the column with X changed.
            loaded.Columns[0] = loaded.Columns[0] with { X = 9 };
            Assert.NotEqual(signature, ProjectStateSignature.ComputeSignature(loaded));
        }
        finally
        {
            // The temporary file is deleted even when an assertion fails.
            File.Delete(path);
        }
    }

    [Fact]
    public void ColumnGrouping_NamesGroupsInShapeOrder_AndSkipsColumnsWithoutATopLevel()
    {
        // Puts one size into width, depth and diameter, so every shape reads it.
        ColumnElement Col(ColumnShape shape, double size, string top) => new()
        {
            Identity = new() { LevelId = "Base" },
            LevelSpan = new() { TopLevelId = top },
            Geometry = new ColumnGeometry { Shape = shape, WidthMm = size, DepthMm = size, DiameterMm = size },
        };
        var round = Col(ColumnShape.Circular, 450, "Story1");
        var rect = Col(ColumnShape.Rectangular, 300, "Story1");
        var columns = new Dictionary<string, List<ColumnElement>>
        {
            ["Base"] = new() { round, rect, Col(ColumnShape.Rectangular, 300, "Story1"), Col(ColumnShape.Square, 400, "") },
        };
        var levels = new[] { new BuilderLevel { Name = "Base" }, new BuilderLevel { Name = "Story1", Elevation = 4 } };

        // There are four columns. The square one has no top level and is skipped. The two 300
        // rectangles share one group and the circle forms the other.
        var result = ColumnGrouper.GroupColumns(columns, levels);

        Assert.Equal((4, 1, 2), (result.TotalColumns, result.SkippedColumns, result.GroupsCreated));
        // The rectangular group is numbered first even though the circle comes first in the list.
        Assert.Equal(("COL-001", 1, 2), (rect.ColumnGroupName, rect.ColumnGroupIndex, result.Groups[0].MemberCount));
        Assert.Equal(("COL-002", 2), (round.ColumnGroupName, round.ColumnGroupIndex));
    }
}
