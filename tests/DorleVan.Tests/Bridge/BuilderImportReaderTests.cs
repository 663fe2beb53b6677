/*
 * Reads the Revit JSON that DorleVan Builder exports into BuilderImportData. BuilderExportJson
 * builds a small project from Builder's own export records and serializes it the way the exporter
 * does. The bridge and import tests reuse this helper as their package. The tests read it from a
 * file, then feed the reader content that is not a Builder project, to show which input is refused
 * and which only warns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using DorleVan;
using DorleVan.Builder.Services;
using Xunit;

namespace DorleVan.Tests.Bridge
{
    /// <summary>The reader of the Revit JSON that DorleVan Builder exports.</summary>
    public class BuilderImportReaderTests
    {
        /// <summary>A project in Builder's export model, written as its exporter writes it (camelCase, indented).</summary>
        internal static string BuilderExportJson(string schemaVersion)
        {
            // Slab outline in millimetres: a right triangle with a 6000 mm leg along X and a 5000
            // mm leg along Y.
            var p = new List<BuilderRevitPointExport> { new(0, 0), new(6000, 0), new(6000, 5000) };
            // The records are built with positional arguments. Level L1 sits at 3000, column C1
            // runs from Base to L1, beam B1 runs from (0,0) to (6000,0), and slab S1 on L1 carries
            // "Office".
            var model = new BuilderRevitExportModel(
                schemaVersion, "",
                new BuilderRevitProjectExport("Tower A", "mm"),
                new List<BuilderRevitLevelExport> { new("Base", 0, 0, false, ""), new("L1", 3000, 3000, true, "") },
                new List<BuilderRevitGridExport> { new("A", "X", 0, 5000, 0), new("1", "Y", 0, 6000, 0) },
                new List<BuilderRevitUserGridExport>(),
                new BuilderRevitElementsExport(
                    new List<BuilderRevitColumnExport> { new("C1", "C1", "t", "f", "400x400", "s", 0, 0, 0, "Base", "L1", 400, 400, 0) },
                    new List<BuilderRevitBeamExport> { new("B1", "B1", "t", "f", "300x600", "L1", 0, 0, 6000, 0, 0, 0, 300, 600) }),
                new List<BuilderRevitWallExport>(),
                new List<BuilderRevitRetainingWallExport>(),
                new List<BuilderRevitSlabExport> { new("S1", "L1", "Solid", 200, "Office", "C30", p) },
                new List<BuilderRevitOpeningExport>(),
                new List<BuilderRevitFoundationExport>(),
                new List<BuilderRevitPileExport>());
            // camelCase and indented output match what the exporter writes, so the reader sees the
            // same text.
            return JsonSerializer.Serialize(model, new JsonSerializerOptions
            {
                WriteIndented = true,
                PropertyNamingPolicy = JsonNamingPolicy.CamelCase
            });
        }

        [Fact]
        public void AFileWrittenByBuildersExporterIsRead()
        {
            // A temporary file exercises the file path of Read. The finally block removes it even
            // when an assertion fails.
            string file = Path.GetTempFileName();
            File.WriteAllText(file, BuilderExportJson("2.1"));
            try
            {
                BuilderImportData data = new BuilderImportReader().Read(file);
                Assert.Equal(("Tower A", "mm"), (data.Project.Name, data.Project.Units));
                Assert.Equal(new[] { "Base", "L1" }, data.Levels.ConvertAll(l => l.Name));
                Assert.Equal(2, data.Grids.Count);
                Assert.Equal("C1", Assert.Single(data.Elements.Columns).Id);
                Assert.Single(data.Elements.Beams);
                Assert.Single(data.Slabs);
                Assert.Empty(data.Foundations);
                // Schema 2.1 is read with no schema warning.
                Assert.Null(data.SchemaVersionWarning);
            }
            finally { File.Delete(file); }
        }

        [Fact]
        public void ContentThatIsNoBuilderProjectIsRefusedForTheUser()
        {
            var reader = new BuilderImportReader();
            // The exporter's schema version is hidden text here (""): the file is read, with a warning.
            Assert.NotNull(reader.ReadJson(BuilderExportJson("")).SchemaVersionWarning);
            // A JSON array, an object without project content and whitespace each raise
            // InvalidOperationException, the type the window treats as a content refusal.
            Assert.Throws<InvalidOperationException>(() => reader.ReadJson("[1, 2]"));
            Assert.Throws<InvalidOperationException>(() => reader.ReadJson("{\"theme\": \"dark\"}"));
            Assert.Throws<InvalidOperationException>(() => reader.ReadJson("  "));
            // Broken JSON is not a content refusal: the window shows it as a read failure.
            Exception broken = Record.Exception(() => reader.ReadJson("{\"levels\": ["));
            Assert.IsNotType<InvalidOperationException>(broken);
        }
    }
}
