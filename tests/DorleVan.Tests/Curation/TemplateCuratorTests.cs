/*
 * Runs the template curator from start to finish. ProjectAuditor compares a project with a
 * TemplateManifest and plans one action for each item. TemplateApplyService carries out the ticked
 * actionable rows and then deletes the rows planned for deletion. CurationReportExporter writes
 * the audit as a CSV. A second audit confirms the changes, and the dry-run test shows that a
 * dry-run library reports imports without changing the project.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using DorleVan.Core.Curation;
using Xunit;
using static DorleVan.Tests.Plans.RevitProject;

namespace DorleVan.Tests.Curation
{
    /// <summary>The template curator: audit a project against the library, apply the ticked rows, clean up, export.</summary>
    [Collection(Plans.RevitProject.SharedState)]
    public class TemplateCuratorTests
    {
        /// <summary>
        /// The library requires two materials and one view template, renames "Reinforcement" to
        /// "Steel S500", protects "Default" and scans for deletions.
        /// </summary>
        private static TemplateManifest Library() => new TemplateManifest
        {
            DeleteScan = true,
            Categories =
            {
                [TemplateManifest.Materials] = new List<string> { "Concrete C30", "Steel S500" },
                [TemplateManifest.Views] = new List<string> { "DV Structure Plan" },
            },
            Renames = { ["Reinforcement"] = "Steel S500" },
            Protected = { "Default" },
        };

        [Fact]
        public void AnAuditPlansTheLibrarysAddsRenamesAndDeletionsAndApplyAndCleanupCarryOutTheTickedOnes()
        {
            Document doc = Create();
            InTransaction(doc, () =>
            {
                // "Reinforcement" is the rename source, "Old Brick" is unlisted, "Default" is
                // protected, and "Brick ByLayer" is later kept back from deletion as a ByLayer
                // material.
                foreach (string name in new[] { "Reinforcement", "Old Brick", "Default", "Brick ByLayer" }) Material.Create(doc, name);
                ViewPlan.Create(doc, new ViewCreatorService(doc).GetFloorPlanType().Id, Level(doc, "Ground").Id);
            });
            TemplateManifest library = Library();

            CurationReport audit = new ProjectAuditor(doc, library).Run();
            var plan = audit.Items.ToDictionary(i => i.Name, i => (i.Status, i.PlannedAction));
            Assert.Equal((CuratorStatus.RequiredMissing, CuratorAction.CreateMaterial), plan["Concrete C30"]);
            Assert.Equal((CuratorStatus.RenameCandidate, CuratorAction.Rename), plan["Reinforcement"]);
            Assert.Equal((CuratorStatus.RequiredMissing, CuratorAction.CreateViewTemplate), plan["DV Structure Plan"]);
            Assert.Equal((CuratorStatus.DeleteCandidate, CuratorAction.Delete), plan["Old Brick"]);
            Assert.Equal((CuratorStatus.ManualReview, CuratorAction.Skip), plan["Default"]);

            // Every row is ticked, but only actionable rows are passed to apply, so skipped rows
            // such as "Default" stay out.
            foreach (CurationItem item in audit.Items) item.Apply = true;
            var applied = new CurationReport();
            InTransaction(doc, () => new TemplateApplyService(doc, library).ApplyApprovedLibrary(audit.Items.Where(i => i.IsActionable).ToList(), applied));
            // The two imports line up with the two missing items, Concrete C30 and DV Structure
            // Plan. The one replacement is the rename to Steel S500.
            Assert.Equal((2, 1), (applied.ImportedCount, applied.ReplacedCount));

            var cleanup = new CurationReport();
            InTransaction(doc, () => new TemplateApplyService(doc, library).CleanupUnused(audit.Items.Where(i => i.PlannedAction == CuratorAction.Delete).ToList(), cleanup));
            Assert.Equal(1, cleanup.DeletedByCategory[TemplateManifest.Materials]);
            // A ByLayer material planned for deletion is kept and counted under its skip reason.
            Assert.Equal(1, cleanup.MaterialsSkippedByReason["protected material (ByLayer)"]);

            CurationReport after = new ProjectAuditor(doc, library).Run();
            // The three found items are the two library materials and the view template.
            Assert.Equal(3, after.Items.Count(i => i.Status == CuratorStatus.RequiredFound));
            Assert.DoesNotContain(after.Items, i => i.Name == "Old Brick");

            CurationExportResult export = CurationReportExporter.Export(audit, applied, "Apply", "Test project", "", TemplateLoader.Root, null);
            Assert.Equal(1, export.LabelInstructionRows);
            // The CSV has one line per audit item plus a header line.
            Assert.Equal(audit.Items.Count + 1, File.ReadAllLines(export.CsvPath).Length);
        }

        [Fact]
        public void ADryRunLibraryChangesNothingAndWithoutDeleteScanNothingIsOfferedForDeletion()
        {
            Document doc = Create();
            InTransaction(doc, () => Material.Create(doc, "Old Brick"));
            TemplateManifest library = Library();
            // With DryRun set, apply reports what it would import. The project here has no
            // "Reinforcement", so all three required items count as imports.
            library.DryRun = true;
            CurationReport audit = new ProjectAuditor(doc, library).Run();
            foreach (CurationItem item in audit.Items) item.Apply = true;
            var applied = new CurationReport();
            InTransaction(doc, () => new TemplateApplyService(doc, library).ApplyApprovedLibrary(audit.Items, applied));
            Assert.True(applied.WasDryRun);
            Assert.Equal(3, applied.ImportedCount);
            // Only "Old Brick" exists afterwards, so the dry run created nothing.
            Assert.Single(new FilteredElementCollector(doc).OfClass(typeof(Material)));

            library.DeleteScan = false;
            // Without DeleteScan, an unlisted material is marked NotRequired instead of being
            // offered for deletion.
            Assert.Equal(CuratorStatus.NotRequired, new ProjectAuditor(doc, library).Run().Items.Single(i => i.Name == "Old Brick").Status);
        }
    }
}
