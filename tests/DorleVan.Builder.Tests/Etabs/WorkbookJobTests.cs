using ClosedXML.Excel;
using DorleVan.Builder.Models;
using DorleVan.Builder.Services;
using Xunit;

namespace DorleVan.Builder.Tests.Etabs;

/// <summary>The workbook jobs: materials, grids and stories, and the ETABS database import.</summary>
public class WorkbookJobTests
{
    private static string TempXlsx() => Path.Combine(Path.GetTempPath(), $"etabs-{Guid.NewGuid():N}.xlsx");

    [Fact]
    public void MaterialWorkbook_IsWrittenAndReadsBack_AndAnEmptyOrDuplicateListIsRefused()
    {
        var b = new SmallBuilding();
        var exporter = new MaterialWorkbookExporter();
        var path = TempXlsx();
        try
        {
            Assert.Equal(new MaterialWorkbookExporter.ValidationResult(true, ""), exporter.ValidateMaterials(b.Concrete, b.Rebar, b.Steel));
            Assert.Equal((1, 1, 1), exporter.ExportWorkbook(b.Concrete, b.Rebar, b.Steel, b.RebarSizes, path));

            using var wb = new XLWorkbook(path);
            var materials = wb.Worksheet("Materials");
            Assert.Equal(new[] { ("C30", "Concrete"), ("A615Gr60", "Rebar"), ("S275", "Steel") },
                Enumerable.Range(4, 3).Select(r => (materials.Cell(r, 1).GetString(), materials.Cell(r, 2).GetString())));
            Assert.True(materials.Cell(7, 1).IsEmpty());
            Assert.Equal(30000, wb.Worksheet("Concrete Materials 01 - General").Cell(4, 2).GetDouble());
            // The rebar sheet's last strain columns: hardening and ultimate strain, then the final slope.
            var rebar = wb.Worksheet("Material Prop 03a - Steel Data");
            Assert.Equal(new[] { ("SHard", 0.01), ("SMax", 0.09), ("FinalSlope", -0.1) },
                Enumerable.Range(8, 3).Select(c => (rebar.Cell(2, c).GetString(), rebar.Cell(4, c).GetDouble())));
            var sizes = wb.Worksheet("Rebar Sizes");
            Assert.Equal(new[] { ("T12", 1.13), ("T16", 2.01) },
                Enumerable.Range(4, 2).Select(r => (sizes.Cell(r, 1).GetString(), sizes.Cell(r, 3).GetDouble())));
        }
        finally
        {
            File.Delete(path);
        }

        Assert.Equal("ExcelNoGeometry", exporter.ValidateMaterials(new List<ConcreteMaterial>(), new List<RebarMaterial>(), new List<SteelMaterial>()).Message);
        var twin = new List<SteelMaterial> { new() { EtabsName = "C30" } };
        Assert.Equal("ExcelNameDuplicate'C30'", exporter.ValidateMaterials(b.Concrete, b.Rebar, twin).Message);
    }

    /// <summary>
    /// The grids/stories workbook's check before it writes. Its validation messages are hidden, so
    /// a refusal carries an empty message; its sheet names are hidden too, so the export itself
    /// stops at its first sheet, the known limit recorded by the database export below.
    /// </summary>
    [Fact]
    public void GridsAndStoriesWorkbook_RefusesAModelWithoutLevels()
    {
        var b = new SmallBuilding();
        var service = new BuilderReportService();

        Assert.Equal(new BuilderReportService.ValidationResult(false, ""), service.ValidateInputs(b.XGrids, b.YGrids, new List<BuilderLevel>()));
        Assert.True(service.ValidateInputs(b.XGrids, b.YGrids, b.Levels).IsValid);
    }

    /// <summary>
    /// The database-import export collects the whole model in memory, then opens its embedded
    /// template, whose resource name is hidden (empty): the runtime refuses an empty resource
    /// name, so the export stops there and writes no file.
    /// </summary>
    [Fact]
    public void EtabsDatabaseExport_BuildsItsModel_ThenStopsAtTheHiddenTemplateName()
    {
        var b = new SmallBuilding();
        var path = TempXlsx();
        var error = Assert.Throws<ArgumentException>(() => EtabsExporter.ExportToWorkbook(
            "C30", b.XGrids, b.YGrids, b.Levels, b.Columns, b.Beams, b.Walls, new List<RetainingWallElement>(),
            new Dictionary<string, List<DorleVan.Builder.Elements.Slabs.SlabElement>> { ["L1"] = b.Slabs },
            new Dictionary<string, List<FoundationElement>>(), b.Concrete, path, exportSlabLoads: true,
            slabUsages: b.Usages, loadPatterns: b.Patterns, rebarSizes: b.RebarSizes, rebarMaterials: b.Rebar));
        Assert.Contains("zero length", error.Message);
        Assert.False(File.Exists(path));
        // A model with no level never reaches the template: the base level is the lowest one.
        Assert.Throws<ArgumentOutOfRangeException>(() => EtabsExporter.ExportToWorkbook(
            "C30", b.XGrids, b.YGrids, new List<BuilderLevel>(), b.Columns, b.Beams, b.Walls, new List<RetainingWallElement>(),
            new Dictionary<string, List<DorleVan.Builder.Elements.Slabs.SlabElement>>(), new Dictionary<string, List<FoundationElement>>(),
            b.Concrete, path));
    }
}
