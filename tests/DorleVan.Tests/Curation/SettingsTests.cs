/*
 * Covers the add-in's settings. Values are saved and read back, Normalize replaces out-of-range or
 * blank values, and a corrupt file falls back to defaults. OnStartup loads the saved file, and the
 * shared parameters named in the settings are generated and bound. AppSettings is static and
 * shared, so each test reloads it first and deletes the settings file when it ends.
 */
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Xunit;
using static DorleVan.Tests.Plans.RevitProject;

namespace DorleVan.Tests.Curation
{
    /// <summary>The settings file and the shared parameters the settings name.</summary>
    [Collection(Plans.RevitProject.SharedState)]
    public class SettingsTests
    {
        [Fact]
        public void SettingsAreSavedAndReadBackAndOutOfRangeValuesGoBackToTheirDefaults()
        {
            // Reloading first makes the test start from the file instead of values left by another
            // test.
            AppSettings.Reload();
            AppSettings.UiTheme = AppTheme.DarkGray;
            AppSettings.BeamConcreteCover = 32.5;
            AppSettings.Save();
            // Changing the theme before the reload shows that the value comes back from the file,
            // not from memory.
            AppSettings.UiTheme = AppTheme.Light;
            AppSettings.Reload();
            Assert.Equal((AppTheme.DarkGray, 32.5), (AppSettings.UiTheme, AppSettings.BeamConcreteCover));

            // Normalize sends a negative cover back to 40, a blank width name back to "b", and a
            // blank design code back to EuroCode, whose flexure table name follows with it.
            AppSettings.ColumnConcreteCover = -1;
            AppSettings.BeamWidthParameterName = " ";
            AppSettings.DesignCode = "";
            AppSettings.Normalize();
            Assert.Equal((40.0, "b", AppStringCatalog.DesignCodeEuroCode, ParameterConstants.ECLongTableName),
                (AppSettings.ColumnConcreteCover, AppSettings.BeamWidthParameterName, AppSettings.DesignCode, AppSettings.BeamFlexureTableName));

            // A file that is not JSON does not make Reload throw. The settings fall back to their
            // defaults, such as the Light theme.
            File.WriteAllText(AppSettings.FilePath, "{ not json");
            AppSettings.Reload();
            Assert.Equal(AppTheme.Light, AppSettings.UiTheme);
            File.Delete(AppSettings.FilePath);
        }

        [Fact]
        public void SettingsSavedInOneSessionAreWhatTheCommandsReadAfterTheAddInsStart()
        {
            AppSettings.Reload();
            (AppSettings.BeamWidthParameterName, AppSettings.BeamHeightParameterName) = ("Breite", "Hoehe");
            (AppSettings.BeamConcreteCover, AppSettings.UiTheme) = (50, AppTheme.Dark);
            AppSettings.Save();

            // The next Revit session holds other values until the add-in starts.
            (AppSettings.BeamWidthParameterName, AppSettings.BeamConcreteCover, AppSettings.UiTheme) = ("b", 40, AppTheme.Light);
            // Startup reads the saved file, replacing the in-memory values set just above.
            Assert.Equal(Result.Succeeded, new DorleVanApp().OnStartup(new UIControlledApplication()));

            Assert.Equal(("Breite", "Hoehe", 50.0, AppTheme.Dark),
                (AppSettings.BeamWidthParameterName, AppSettings.BeamHeightParameterName, AppSettings.BeamConcreteCover, AppSettings.UiTheme));
            // Removing the file and reloading leave default settings for the tests that follow.
            File.Delete(AppSettings.FilePath);
            AppSettings.Reload();
        }

        [Fact]
        public void InstallingTheSharedParametersWritesThemToTheFileAndGivesBeamsAndViewsTheirParameters()
        {
            Document doc = Create();
            var generator = new SharedParametersGenerator(doc);
            // The second run checks that generating again adds no duplicate parameters.
            generator.GenerateSharedParameters(SharedParametersGenerator.SharedParametersFile);
            generator.GenerateSharedParameters(SharedParametersGenerator.SharedParametersFile);

            string[] lines = File.ReadAllLines(SharedParametersGenerator.SharedParametersFile);
            // In a shared parameter file, the third tab-separated field of a PARAM line is the
            // parameter name. Ordinal sorting fixes the order being compared.
            Assert.Equal(new[] { "LoadingMark", "b", "h" }, lines.Where(l => l.StartsWith("PARAM\t")).Select(l => l.Split('\t')[2]).OrderBy(n => n, System.StringComparer.Ordinal));
            Assert.Equal(3, doc.ParameterBindings.Size);
            // After generation, the application's shared parameters file name is left empty.
            Assert.Equal(string.Empty, doc.Application.SharedParametersFilename);

            FamilyInstance beam = InTransaction(doc, () =>
            {
                var type = doc.Seed(new FamilySymbol { Name = "300x600" });
                type.Category = Category.GetCategory(doc, BuiltInCategory.OST_StructuralFraming);
                type.Activate();
                return doc.Create.NewFamilyInstance(Line.CreateBound(XYZ.Zero, XYZ.BasisX), type, Level(doc, "Ground"), StructuralType.Beam);
            });
            Assert.NotNull(beam.LookupParameter("b"));
            // The beam gets "b", but "LoadingMark" is not bound to structural framing.
            Assert.Null(beam.LookupParameter("LoadingMark"));
        }
    }
}
