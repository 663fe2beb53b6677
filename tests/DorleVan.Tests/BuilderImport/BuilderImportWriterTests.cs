/*
 * Writes the reader's sample package into a Revit document through BuilderImportWriter and checks
 * the counts and geometry it reports. It also checks that a second import adds no levels or grids,
 * that elements whose type or level is missing are skipped with a warning, and that
 * LoadingPlanBridge turns slabs into loading regions. Document changes run inside InTransaction.
 */
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using DorleVan.Services.Electrical;
using DorleVan.Tests.Bridge;
using Xunit;
using static DorleVan.Tests.Plans.RevitProject;

namespace DorleVan.Tests.BuilderImport
{
    /// <summary>A Builder project written into a Revit project, and the loading regions its package gives.</summary>
    [Collection(Plans.RevitProject.SharedState)]
    public class BuilderImportWriterTests
    {
        /// <summary>
        /// Each call parses a new package, so a test that edits one does not affect another.
        /// </summary>
        private static BuilderImportData Package() => new BuilderImportReader().ReadJson(BuilderImportReaderTests.BuilderExportJson("2.1"));

        [Fact]
        public void ABuilderProjectIsDrawnWithTheLoadedTypesAndADrawnAgainKeepsWhatExists()
        {
            var doc = new Document();
            doc.Seed(new FloorType { Name = "Generic 200" });
            // Seeds family types whose names match the package's column and beam type names, each
            // under its structural category, so both elements find a loaded type.
            foreach (var (category, type) in new[] { (BuiltInCategory.OST_StructuralColumns, "400x400"), (BuiltInCategory.OST_StructuralFraming, "300x600") })
                doc.Seed(new FamilySymbol { Name = type, FamilyName = "f" }).Category = Category.GetCategory(doc, category);

            BuilderImportReport report = InTransaction(doc, () => new BuilderImportWriter(doc).Import(Package()));
            // The package holds two levels, two grids, and one column, one beam and one slab.
            Assert.Equal((2, 2, 1, 1, 1), (report.LevelsCreated, report.GridsCreated, report.ColumnsCreated, report.BeamsCreated, report.SlabsCreated));
            Assert.Empty(report.Errors);
            Level first = new LevelCollector(doc).GetLevels().Last();
            Assert.Equal("L1", first.Name);
            // L1's 3000 mm in the package is checked against M(3).
            Assert.Equal(M(3), first.Elevation, 6);
            FamilyInstance beam = new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>()
                .Single(i => i.StructuralType == StructuralType.Beam);
            // The beam runs 6000 mm in the package, so its curve length is compared with M(6).
            Assert.Equal(M(6), beam.Curve.Length, 6);
            Grid gridA = new FilteredElementCollector(doc).OfClass(typeof(Grid)).Cast<Grid>().Single(g => g.Name == "A");
            Assert.Equal(0, gridA.Curve.GetEndPoint(0).X, 6);
            // Grid A's end point takes the 5000 value from its export record.
            Assert.Equal(M(5), gridA.Curve.GetEndPoint(1).Y, 6);

            BuilderImportReport again = InTransaction(doc, () => new BuilderImportWriter(doc).Import(Package()));
            // A second import finds both levels and both grids already present and skips them.
            Assert.Equal((0, 2, 0, 2), (again.LevelsCreated, again.LevelsSkipped, again.GridsCreated, again.GridsSkipped));
        }

        [Fact]
        public void AnElementWithoutItsLoadedTypeOrLevelIsSkippedWithTheReason()
        {
            // An empty document has no loaded types, and the slab is moved to a level the project
            // lacks.
            var doc = new Document();
            BuilderImportData data = Package();
            data.Slabs[0].Level = "Roof";
            BuilderImportReport report = InTransaction(doc, () => new BuilderImportWriter(doc).Import(data));
            // The column fails on its type and the slab on its level. Each failure counts as a
            // skip and adds a warning with its reason.
            Assert.Equal((0, 1, 0, 1), (report.ColumnsCreated, report.ColumnsSkipped, report.SlabsCreated, report.SlabsSkipped));
            Assert.Contains(report.Warnings, w => w.StartsWith("column C1: no loaded family type"));
            Assert.Contains(report.Warnings, w => w.Contains("its level \"Roof\" is not in the project"));
        }

        [Fact]
        public void TheLoadingRegionsAreThePackagesSlabsAtTheirCentres()
        {
            // The one slab gives the one region, named by its usage and placed on its level.
            BuilderLoadingRegion region = Assert.Single(LoadingPlanBridge.RegionsOf(Package()));
            Assert.Equal(("L1", "Office"), (region.LevelName, region.Name));
            // The centre is the mean of the corners: (0+6000+6000)/3 = 4000 mm and (0+0+5000)/3 =
            // 5000/3 mm. For a triangle this point is also the area centroid.
            Assert.Equal(M(4), region.CenterX, 6);
            Assert.Equal(M(5.0 / 3), region.CenterY, 6);
        }
    }
}
