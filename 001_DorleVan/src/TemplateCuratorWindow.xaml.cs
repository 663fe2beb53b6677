/*
 * Audits the open Revit document against a library manifest, shows the result rows in a grid, and
 * lets the user apply ticked add or update rows or delete ticked delete candidates. An audit must
 * run first: it sets _manifest and _lastAudit, which Apply and Cleanup both require. Apply and
 * Cleanup each re-audit the current model and go on only with fresh rows whose SelectionKey
 * matches a ticked row, compared case-insensitively. The changes run inside one Revit transaction,
 * then a new audit replaces the grid. _lastMode and _lastApplyReport record the last action so
 * Export can describe it.
 */
using Autodesk.Revit.DB;
using DorleVan.Core.Curation;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace DorleVan
{
    /// <summary>
    /// Template Curator — audit a template against the curated library and cleanup delete candidates.
    /// </summary>
    public partial class TemplateCuratorWindow : Window
    {
        /// <summary>
        /// Manifest loaded by the last successful audit; Apply and Cleanup pass it to new auditors
        /// and to the apply service, and Export takes its families folder from it.
        /// </summary>
        private TemplateManifest? _manifest;
        /// <summary>
        /// Latest audit; its items are the same objects the grid shows, so ticks and the select-all
        /// checkbox change Apply flags here. Replaced after each successful apply or cleanup.
        /// </summary>
        private CurationReport? _lastAudit;
        /// <summary>
        /// One of "Audit", "Apply" or "Cleanup"; Export uses "Audit" while it is still null.
        /// </summary>
        private string? _lastMode;
        /// <summary>
        /// Report of the last apply or cleanup; a new audit sets it to null so a later export
        /// carries no result from an earlier action.
        /// </summary>
        private CurationReport? _lastApplyReport;

        /// <summary>
        /// Sizing is applied before the theme.
        /// </summary>
        public TemplateCuratorWindow()
        {
            InitializeComponent();
            WindowSizing.Apply(this);
            ThemeManager.ApplyTheme(this, AppSettings.UiTheme);
        }

        /// <summary>
        /// Shows the window modally; the call returns only after the window closes.
        /// </summary>
        public static void Open()
        {
            new TemplateCuratorWindow().ShowDialog();
        }

        private void AuditButton_Click(object sender, RoutedEventArgs e)
        {
            // Null both when there is no UIDocument and when it has no document, and either case
            // stops the audit.
            var doc = RevitContext.UIDocument?.Document;
            if (doc == null)
            {
                MessageBox.Show(
                    "Open a Revit project to audit a template.",
                    "Template Curator",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return;
            }

            try
            {
                // Loads the manifest and also returns a warning text and counts that are shown as
                // leading warnings.
                _manifest = TemplateLoader.LoadOrCreate(out var loadWarn, out var loadInfo);

                _lastAudit = new ProjectAuditor(doc, _manifest).Run();
                if (!string.IsNullOrEmpty(loadWarn))
                {
                    // Both inserts go at index 0, so the summary line inserted next ends up first
                    // and the load warning second, ahead of the auditor's own warnings.
                    _lastAudit.Warnings.Insert(0, loadWarn);
                }

                _lastAudit.Warnings.Insert(
                    0,
                    $"Template: {loadInfo.TemplateName}, Library rules: {loadInfo.RuleCount}, Delete scan available: {loadInfo.DeleteScanAvailable}, Categories: {loadInfo.CategoryCount}, Families: {loadInfo.FamilyCount}.");

                BindReport(_lastAudit);
                // Buttons are enabled only on success; if the load or the audit throws, they keep
                // their earlier state and the previous audit stays in place.
                ApplyButton.IsEnabled = true;
                CleanupButton.IsEnabled = true;
                // Select-all is only useful when at least one row plans a Delete, so it stays
                // disabled otherwise.
                SelectAllDeletionsCheck.IsEnabled = _lastAudit.Items.Any(e => e.PlannedAction == CuratorAction.Delete);
                _lastMode = "Audit";
                _lastApplyReport = null;
                ExportButton.IsEnabled = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Audit failed: " + ex.Message,
                    "Template Curator",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        private void BindReport(CurationReport report)
        {
            AuditGrid.ItemsSource = null;
            // Rows are sorted by category, then by the numeric value of the status enum, then by
            // name. ToList copies only references, so edits in the grid still reach the report's
            // items.
            AuditGrid.ItemsSource = report.Items
                .OrderBy(e => e.Category)
                .ThenBy(e => (int)e.Status)
                .ThenBy(e => e.Name)
                .ToList();

            var required = report.Items.Count(e => e.Status == CuratorStatus.RequiredFound);
            var requiredMissing = report.Items.Count(e => e.Status == CuratorStatus.RequiredMissing);
            var deleteCandidates = report.Items.Count(e => e.Status == CuratorStatus.DeleteCandidate);
            // CannotSafelyDelete rows are counted together with ManualReview rows in one figure.
            var manualReview = report.Items.Count(e =>
                e.Status == CuratorStatus.ManualReview || e.Status == CuratorStatus.CannotSafelyDelete);

            SummaryText.Text =
                $"Items audited: {report.Items.Count}. Required found: {required}. Required missing: {requiredMissing}. Delete candidates: {deleteCandidates}. Manual review: {manualReview}. Warnings: {report.Warnings.Count}.";
        }

        /// <summary>
        /// Sets or clears Apply on every row whose planned action is Delete; rows with other
        /// actions keep their ticks. It does nothing until an audit exists.
        /// </summary>
        private void SelectAllDeletions_Changed(object sender, RoutedEventArgs e)
        {
            if (_lastAudit == null)
            {
                return;
            }

            var check = SelectAllDeletionsCheck.IsChecked == true;
            foreach (var item in _lastAudit.Items.Where(e => e.PlannedAction == CuratorAction.Delete))
            {
                item.Apply = check;
            }
        }

        private void ApplyButton_Click(object sender, RoutedEventArgs e)
        {
            var doc = RevitContext.UIDocument?.Document;
            if (doc == null || _lastAudit == null || _manifest == null)
            {
                MessageBox.Show(
                    "Run an audit first.",
                    "Template Curator",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return;
            }

            // Only actionable ticked rows count. Keys are compared ignoring case, and duplicate
            // keys collapse into one entry.
            var selectedKeys = new HashSet<string>(
                _lastAudit.Items.Where(e => e.IsActionable && e.Apply).Select(e => e.SelectionKey),
                StringComparer.OrdinalIgnoreCase);

            // With nothing ticked, no re-audit or transaction takes place.
            if (selectedKeys.Count == 0)
            {
                MessageBox.Show(
                    "Tick at least one add or update row to apply.",
                    "Template Curator",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
                return;
            }

            var report = new CurationReport();

            try
            {
                // The model may have changed since the ticked audit, so the work runs on a fresh
                // audit. Only rows that are still actionable and whose key was ticked go forward.
                var freshAudit = new ProjectAuditor(doc, _manifest).Run();
                var toApply = freshAudit.Items.Where(e => e.IsActionable && selectedKeys.Contains(e.SelectionKey)).ToList();
                // For example, 5 ticked keys with 3 fresh matches gives a warning for 2 rows. A
                // result of zero or less adds no warning.
                var missedCount = selectedKeys.Count - toApply.Count;

                if (missedCount > 0)
                {
                    report.Warnings.Add($"{missedCount} selected rows are no longer actionable after re-audit.");
                }

                foreach (var item in toApply)
                {
                    // The fresh rows are separate objects from the ticked grid rows, so their
                    // Apply flag is set here before they reach the service.
                    item.Apply = true;
                }

                // If the service throws, the transaction is rolled back and the handler returns.
                // The window then keeps the old audit and mode and shows no summary.
                using var txn = new Transaction(doc, "Apply library template");
                txn.Start();
                try
                {
                    new TemplateApplyService(doc, _manifest).ApplyApprovedLibrary(toApply, report);
                    txn.Commit();
                }
                catch (Exception ex)
                {
                    txn.RollBack();
                    MessageBox.Show(
                        "Apply failed: " + ex.Message,
                        "Template Curator",
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);
                    return;
                }

                // Re-auditing after the commit makes the grid show the changed model rather than
                // the rows that were ticked.
                _lastAudit = new ProjectAuditor(doc, _manifest).Run();
                BindReport(_lastAudit);
                SelectAllDeletionsCheck.IsChecked = false;
                _lastMode = "Apply";
                _lastApplyReport = report;
                ExportButton.IsEnabled = true;

                ShowApplySummary(report);
            }
            catch (Exception ex)
            {
                // Catches failures outside the transaction, such as the fresh audit or starting
                // the transaction.
                MessageBox.Show(
                    "Apply failed: " + ex.Message,
                    "Template Curator",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Shows counts from the apply report. A dry-run banner comes first when the report is
        /// marked as a dry run, then every warning and error is listed without a limit.
        /// </summary>
        private void ShowApplySummary(CurationReport report)
        {
            var sb = new System.Text.StringBuilder();
            if (report.WasDryRun)
            {
                sb.AppendLine("DRY RUN — no changes were saved to the model.");
                sb.AppendLine("Uncheck Dry run to apply for real.");
                sb.AppendLine();
            }

            sb.AppendLine($"Imported: {report.ImportedCount}");
            sb.AppendLine($"Replaced: {report.ReplacedCount}");
            sb.AppendLine($"Left unchanged: {report.LeftUnchangedCount}");
            sb.AppendLine($"Deleted: {report.DeletedCount}");
            sb.AppendLine($"Skipped: {report.SkippedCount}");

            if (report.Warnings.Count > 0)
            {
                sb.AppendLine();
                sb.AppendLine("Warnings:");
                foreach (var w in report.Warnings)
                {
                    sb.AppendLine("• " + w);
                }
            }

            if (report.Errors.Count > 0)
            {
                sb.AppendLine();
                sb.AppendLine("Errors:");
                foreach (var err in report.Errors)
                {
                    sb.AppendLine("• " + err);
                }
            }

            Autodesk.Revit.UI.TaskDialog.Show("Template Curator — Apply", sb.ToString());
        }

        /// <summary>
        /// Deletes ticked delete candidates. The selection comes from the last audit, but deletion
        /// works only on matching rows from a fresh audit.
        /// </summary>
        private void CleanupButton_Click(object sender, RoutedEventArgs e)
        {
            var doc = RevitContext.UIDocument?.Document;
            if (doc == null || _lastAudit == null || _manifest == null)
            {
                MessageBox.Show(
                    "Run an audit first.",
                    "Template Curator",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return;
            }

            // A row counts here when it plans Delete and is ticked; its status is not checked at
            // this step.
            var deleteCandidates = _lastAudit.Items
                .Where(e => e.PlannedAction == CuratorAction.Delete && e.Apply)
                .ToList();

            if (deleteCandidates.Count == 0)
            {
                MessageBox.Show(
                    "No delete candidates selected. Tick the Delete box on rows to remove, then try again.",
                    "Template Curator",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
                return;
            }

            var selectedKeys = new HashSet<string>(
                deleteCandidates.Select(e => e.SelectionKey),
                StringComparer.OrdinalIgnoreCase);

            var cleanupReport = new CurationReport();

            try
            {
                // The fresh candidates must also have DeleteCandidate status, which is stricter
                // than the selection above.
                var cleanupAudit = new ProjectAuditor(doc, _manifest).Run();
                var currentCandidates = cleanupAudit.Items
                    .Where(e => e.Status == CuratorStatus.DeleteCandidate && e.PlannedAction == CuratorAction.Delete)
                    .ToList();
                var currentKeys = new HashSet<string>(
                    currentCandidates.Select(e => e.SelectionKey),
                    StringComparer.OrdinalIgnoreCase);

                // A ticked row missing from the fresh candidates gets a warning and a skip counted
                // under its category, so it still shows up in the summary.
                foreach (var missed in deleteCandidates.Where(e => !currentKeys.Contains(e.SelectionKey)))
                {
                    cleanupReport.Warnings.Add($"Cleanup: {missed.Category}: {missed.Name} — not found in current audit, skipped");
                    cleanupReport.AddSkip("Not found in cleanup audit", missed.Category);
                }

                var toDelete = currentCandidates
                    .Where(e => selectedKeys.Contains(e.SelectionKey))
                    .ToList();

                // When nothing ticked survives the re-audit, the skips are shown without asking
                // for confirmation or opening a transaction.
                if (toDelete.Count == 0)
                {
                    ShowCleanupSummary(cleanupReport, cleanupAudit, selectedKeys);
                    return;
                }

                var confirm = MessageBox.Show(
                    $"Delete {toDelete.Count} unused item(s)?" + "\n\nThis cannot be undone with DorleVan Undo.",
                    "Template Curator",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Warning);

                // Declining leaves the model untouched, and the cleanup report and its skip
                // warnings are discarded.
                if (confirm != MessageBoxResult.Yes)
                {
                    return;
                }

                foreach (var tryItem in toDelete)
                {
                    // These are fresh audit rows, so their Apply flag must be set again here.
                    tryItem.Apply = true;
                }

                // A failure rolls back every deletion in this batch and returns before the grid is
                // refreshed.
                using var txn = new Transaction(doc, "Cleanup unused library items");
                txn.Start();
                try
                {
                    new TemplateApplyService(doc, _manifest).CleanupUnused(toDelete, cleanupReport);
                    txn.Commit();
                }
                catch (Exception ex)
                {
                    txn.RollBack();
                    MessageBox.Show(
                        "Cleanup failed: " + ex.Message,
                        "Template Curator",
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);
                    return;
                }

                // The summary below is built from this new audit, so the remaining counts reflect
                // the model after deletion.
                _lastAudit = new ProjectAuditor(doc, _manifest).Run();
                BindReport(_lastAudit);
                SelectAllDeletionsCheck.IsChecked = false;
                _lastMode = "Cleanup";
                _lastApplyReport = cleanupReport;
                ExportButton.IsEnabled = true;

                ShowCleanupSummary(cleanupReport, _lastAudit, selectedKeys);
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    "Cleanup failed: " + ex.Message,
                    "Template Curator",
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Builds the cleanup dialog from the report and from the audit passed in. Remaining
        /// candidates counts every DeleteCandidate row, while the second figure counts only rows
        /// whose key was not in the user's selection.
        /// </summary>
        private void ShowCleanupSummary(
            CurationReport cleanupReport,
            CurationReport currentAudit,
            HashSet<string> selectedKeys)
        {
            var remainingDeleteCandidates = currentAudit.Items.Count(e => e.Status == CuratorStatus.DeleteCandidate);
            var unselectedDeleteCandidates = currentAudit.Items.Count(e =>
                e.Status == CuratorStatus.DeleteCandidate && !selectedKeys.Contains(e.SelectionKey));

            cleanupReport.StillRequiredMissingCount = unselectedDeleteCandidates;
            // TryGetValue leaves deletedViews at 0 when there is no "views" entry, so the Views
            // line below is printed even with no deleted views.
            cleanupReport.DeletedByCategory.TryGetValue("views", out var deletedViews);

            var dialog = new System.Text.StringBuilder();
            dialog.AppendLine($"Deleted: {cleanupReport.DeletedCount}");
            if (cleanupReport.DeletedByCategory.Count > 0)
            {
                dialog.AppendLine("By category:");
                // Categories are listed from the largest deletion count to the smallest.
                foreach (var kvp in cleanupReport.DeletedByCategory.OrderByDescending(e => e.Value))
                {
                    dialog.AppendLine($"  {kvp.Key}: {kvp.Value}");
                }
            }

            dialog.AppendLine($"  Views: {deletedViews}");
            dialog.AppendLine($"Skipped: {cleanupReport.SkippedCount}");

            if (cleanupReport.SkippedByReason.Count > 0)
            {
                dialog.AppendLine("Skipped breakdown:");
                foreach (var kvp in cleanupReport.SkippedByReason.OrderByDescending(k => k.Value))
                {
                    dialog.AppendLine($"  {kvp.Key}: {kvp.Value}");
                }
            }

            // The header prints whenever any material skip is recorded, but only these three
            // reason keys are read, and each prints only when its count is above 0.
            if (cleanupReport.MaterialsSkippedByReason.Count > 0)
            {
                dialog.AppendLine("Materials skipped:");
                cleanupReport.MaterialsSkippedByReason.TryGetValue(
                    "still used in another approved family",
                    out var materialsStillUsed);
                cleanupReport.MaterialsSkippedByReason.TryGetValue(
                    "protected material (ByLayer)",
                    out var materialsByLayer);
                cleanupReport.MaterialsSkippedByReason.TryGetValue(
                    "protected material",
                    out var materialsProtected);

                if (materialsStillUsed > 0)
                {
                    dialog.AppendLine($"  Still used in another approved family: {materialsStillUsed}");
                }

                if (materialsByLayer > 0)
                {
                    dialog.AppendLine($"  Protected ByLayer material: {materialsByLayer}");
                }

                if (materialsProtected > 0)
                {
                    dialog.AppendLine($"  Protected material: {materialsProtected}");
                }
            }

            dialog.AppendLine($"Remaining unused items approved to cleanup: {remainingDeleteCandidates}");
            if (unselectedDeleteCandidates > 0)
            {
                dialog.AppendLine($"Required Missing remaining: {unselectedDeleteCandidates}");
            }

            if (cleanupReport.Warnings.Count > 0)
            {
                dialog.AppendLine();
                // The list is capped at 20 warnings; for example, 25 warnings print "Warnings (25,
                // first 20):", twenty bullets and "… and 5 more".
                dialog.AppendLine(cleanupReport.Warnings.Count <= 20
                    ? $"Warnings ({cleanupReport.Warnings.Count}):"
                    : $"Warnings ({cleanupReport.Warnings.Count}, first 20):");

                foreach (var warning in cleanupReport.Warnings.Take(20))
                {
                    dialog.AppendLine("• " + warning);
                }

                if (cleanupReport.Warnings.Count > 20)
                {
                    dialog.AppendLine($"• … and {cleanupReport.Warnings.Count - 20} more");
                }
            }

            Autodesk.Revit.UI.TaskDialog.Show("Cleanup complete", dialog.ToString());
        }

        /// <summary>
        /// Only an audit is required, not an open document: a missing title or path is passed as
        /// "Untitled". After a plain audit, the apply report passed is null.
        /// </summary>
        private void ExportButton_Click(object sender, RoutedEventArgs e)
        {
            if (_lastAudit == null)
            {
                MessageBox.Show(
                    "Run an audit first.",
                    "Template Curator",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
                return;
            }

            try
            {
                var activeDoc = RevitContext.UIDocument?.Document;
                var exportResult = CurationReportExporter.Export(
                    _lastAudit,
                    _lastApplyReport,
                    _lastMode ?? "Audit",
                    activeDoc?.Title ?? "Untitled",
                    activeDoc?.PathName ?? "Untitled",
                    TemplateLoader.Root,
                    _manifest?.FamiliesFolder ?? TemplateLoader.FamiliesRoot);

                var message = new System.Text.StringBuilder();
                message.AppendLine("Report saved.");
                message.AppendLine(exportResult.CsvPath);
                message.AppendLine();
                message.AppendLine("Also created:");

                // Lists each extra file the exporter reports after the main CSV path.
                foreach (var path in exportResult.AdditionalPaths)
                {
                    message.AppendLine("• " + path);
                }

                message.AppendLine();
                message.AppendLine($"Label instruction rows: {exportResult.LabelInstructionRows}");

                Autodesk.Revit.UI.TaskDialog.Show("Template Curator — Export", message.ToString());
            }
            catch (Exception ex)
            {
                // Export failures go to a Revit TaskDialog, while the other handlers report their
                // failures in a WPF MessageBox.
                Autodesk.Revit.UI.TaskDialog.Show("Export failed", "Could not export report:\n\n" + ex.Message);
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
