using System;
using System.IO;
using Autodesk.Revit.DB;
using Xunit;

// Other classes of this assembly point the user folders elsewhere while they run; one class at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DorleVan.Tests.Plans
{
    /// <summary>
    /// A small Revit project in the stand-in: the plan, section and drafting view types, a structural
    /// plan template "TL4", levels Ground (0) and First (3.5 m), and grids A, B (north-south, 8 m
    /// apart) and 1, 2 (west-east, 12 m apart).
    /// </summary>
    internal static class RevitProject
    {
        /// <summary>The test classes that share the add-in's settings, session and files run one at a time.</summary>
        public const string SharedState = "DorleVan settings, session and files";

        public static double M(double meters) => UnitUtils.ConvertToInternalUnits(meters, UnitTypeId.Meters);

        public static Document Create()
        {
            var doc = new Document("Test project");
            doc.Seed(new ViewFamilyType { Name = "Floor Plan", ViewFamily = ViewFamily.FloorPlan });
            doc.Seed(new ViewFamilyType { Name = "Structural Plan", ViewFamily = ViewFamily.StructuralPlan });
            doc.Seed(new ViewFamilyType { Name = "Building Section", ViewFamily = ViewFamily.Section });
            doc.Seed(new ViewFamilyType { Name = "Drafting View", ViewFamily = ViewFamily.Drafting });
            doc.Seed(new View { Name = "TL4", IsTemplate = true, ViewType = ViewType.EngineeringPlan });
            InTransaction(doc, () =>
            {
                Autodesk.Revit.DB.Level.Create(doc, 0).Name = "Ground";
                Autodesk.Revit.DB.Level.Create(doc, M(3.5)).Name = "First";
                Grid.Create(doc, Line.CreateBound(new XYZ(0, 0, 0), new XYZ(0, M(12), 0))).Name = "A";
                Grid.Create(doc, Line.CreateBound(new XYZ(M(8), 0, 0), new XYZ(M(8), M(12), 0))).Name = "B";
                Grid.Create(doc, Line.CreateBound(new XYZ(0, 0, 0), new XYZ(M(8), 0, 0))).Name = "1";
                Grid.Create(doc, Line.CreateBound(new XYZ(0, M(12), 0), new XYZ(M(8), M(12), 0))).Name = "2";
            });
            return doc;
        }

        public static T InTransaction<T>(Document doc, Func<T> change)
        {
            using var t = new Transaction(doc, "test");
            t.Start();
            T result = change();
            t.Commit();
            return result;
        }

        public static void InTransaction(Document doc, Action change) => InTransaction(doc, () => { change(); return 0; });

        public static Level Level(Document doc, string name) =>
            new LevelCollector(doc).GetLevels().Find(l => l.Name == name);
    }

    /// <summary>The add-in's files (settings, session, shared parameters, library) go to a folder of the test run.</summary>
    public sealed class UserFolders : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "dorlevan-tests-" + Environment.ProcessId);

        public UserFolders()
        {
            Directory.CreateDirectory(_folder);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _folder);
        }

        public void Dispose() => Directory.Delete(_folder, recursive: true);
    }

    [CollectionDefinition(RevitProject.SharedState)]
    public sealed class SharedStateCollection : ICollectionFixture<UserFolders>
    {
    }
}
