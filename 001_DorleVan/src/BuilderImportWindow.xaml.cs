/*
 * Lets the user pick a builder file, parse it and review a count summary before writing it into
 * the open Revit document. Browse_Click fills _data through BuilderImportReader and updates the
 * summary text blocks, and Import_Click reads that same _data, so a successful Browse must come
 * before Import does anything. The import runs BuilderImportWriter.Import and the commit inside
 * one Revit transaction, and only a committed transaction leads to ShowReport. ShowReport turns
 * the report's counts and diagnostic lists into text, using AppendEntry for each warning, error or
 * message, and shows it in a TaskDialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Text;
using System.Linq;
using Microsoft.Win32;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace DorleVan
{
    /// <summary>
    /// Window that reads a builder file with <see cref="BuilderImportReader"/>,
    /// shows a summary of its contents and, on confirmation, writes it into the
    /// active Revit project via <see cref="BuilderImportWriter"/>.
    /// </summary>
    public partial class BuilderImportWindow : Window
    {
        // The most recently successfully parsed file. Built on "Browse" and
        // consumed on "Import".
        private BuilderImportData? _data;

        public BuilderImportWindow()
        {
            InitializeComponent();
            // Settings are loaded first so that AppSettings.UiTheme is read from loaded settings
            // when the theme is applied.
            AppSettings.EnsureLoaded();
            ThemeManager.ApplyTheme(this, AppSettings.UiTheme);
        }

        /// <summary>Opens the window as a modal dialog.</summary>
        public static void Open()
        {
            var window = new BuilderImportWindow();
            // ShowDialog blocks until the window closes, so Open returns only after the user has
            // finished with it.
            window.ShowDialog();
        }

        /// <summary>
        /// Browse button: lets the user pick a builder file and parses it, then
        /// populates the summary panel with the parsed contents. On a read
        /// error the loaded file is cleared and the error is shown.
        /// </summary>
        private void Browse_Click(object sender, RoutedEventArgs e)
        {
            var ofd = new OpenFileDialog
            {
                Filter = AppLocalization.T("builder_import_dialog_filter"),
                Title = AppLocalization.T("builder_import_dialog_title")
            };

            // ShowDialog returns a nullable bool, and anything other than true (cancel or closing
            // the dialog) returns here with the previous _data and summary left as they were.
            if (ofd.ShowDialog() != true)
            {
                return;
            }

            try
            {
                // A successful read replaces any earlier file, so Import always works on the file
                // chosen last.
                _data = new BuilderImportReader().Read(ofd.FileName);
            }
            catch (InvalidOperationException ex)
            {
                // The InvalidOperationException message is shown as it is, without the read-failed
                // prefix used for other exceptions, and clearing _data makes a later Import report
                // that no file is loaded.
                _data = null;
                MessageBox.Show(
                    ex.Message,
                    AppLocalization.T("builder_import_error_title"),
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
                return;
            }
            catch (Exception ex)
            {
                // Any other exception also clears _data, and its message is shown after the
                // localized read-failed prefix.
                _data = null;
                MessageBox.Show(
                    AppLocalization.T("builder_import_read_failed_prefix") + ex.Message,
                    AppLocalization.T("builder_import_read_failed_title"),
                    MessageBoxButton.OK,
                    MessageBoxImage.Error);
                return;
            }

            // A schema version warning is not fatal; it is only shown.
            if (!string.IsNullOrEmpty(_data.SchemaVersionWarning))
            {
                MessageBox.Show(
                    _data.SchemaVersionWarning,
                    AppLocalization.T("builder_import_schema_title"),
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
            }

            TbFilePath.Text = ofd.FileName;
            // The project name prefers the nested Project.Name, then the top-level ProjectName,
            // then the localized "unknown" text; units follow the same order with a "none"
            // fallback.
            TbProjectName.Text = _data.Project?.Name ?? _data.ProjectName
                ?? AppLocalization.T("builder_import_unknown");
            TbUnits.Text = _data.Project?.Units ?? _data.Units
                ?? AppLocalization.T("builder_import_none");
            // A missing list is shown as 0 rather than left blank.
            TbLevelCount.Text = (_data.Levels?.Count ?? 0).ToString();
            TbGridCount.Text = (_data.Grids?.Count ?? 0).ToString();
            // Columns and beams sit under Elements, so a null Elements or a null list ends the ?.
            // chain with null and "0" is shown.
            TbColumnCount.Text = _data.Elements?.Columns?.Count.ToString() ?? "0";
            TbBeamCount.Text = _data.Elements?.Beams?.Count.ToString() ?? "0";
            TbWallCount.Text = (_data.Walls?.Count ?? 0).ToString();
            TbRetainingWallCount.Text = (_data.RetainingWalls?.Count ?? 0).ToString();
            TbSlabCount.Text = (_data.Slabs?.Count ?? 0).ToString();
            TbOpeningCount.Text = (_data.Openings?.Count ?? 0).ToString();
            TbFoundationCount.Text = (_data.Foundations?.Count ?? 0).ToString();
        }

        /// <summary>
        /// Import button: writes the parsed file into the active Revit
        /// project. All creation runs inside a single
        /// <see cref="Transaction"/>; any exception rolls it back and shows
        /// the error. On success the <see cref="BuilderImportReport"/> is
        /// shown as a TaskDialog.
        /// </summary>
        private void Import_Click(object sender, RoutedEventArgs e)
        {
            // Import needs a successfully parsed file, which only Browse_Click sets.
            if (_data == null)
            {
                MessageBox.Show(
                    AppLocalization.T("builder_import_no_file_loaded"),
                    AppLocalization.T("builder_import_no_file_title"),
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return;
            }

            // Without a UIDocument from RevitContext there is no document to write into, so
            // nothing is started.
            var uiDoc = RevitContext.UIDocument;
            if (uiDoc == null)
            {
                MessageBox.Show(
                    AppLocalization.T("builder_import_no_revit_document"),
                    AppLocalization.T("builder_import_no_document_title"),
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                return;
            }

            // Both are declared outside the using block so the report can be shown after the
            // transaction has been disposed.
            BuilderImportReport? report = null;
            bool success = false;

            Document doc = uiDoc.Document;
            using (var t = new Transaction(doc, AppLocalization.T("builder_import_transaction")))
            {
                // The transaction is started before the writer is created, because Revit allows
                // document changes only inside an open transaction.
                t.Start();
                try
                {
                    var importer = new BuilderImportWriter(doc);
                    report = importer.Import(_data);
                    TransactionStatus status = t.Commit();
                    // success is set only after both Import and Commit have returned and the commit
                    // succeeded. A throw from either lands in the catch and is rolled back.
                    if (status == TransactionStatus.Committed)
                    {
                        success = true;
                    }
                    else
                    {
                        // A commit that returns without throwing but is not Committed shows the
                        // status name after the failure prefix, for example "RolledBack", and no
                        // report is shown.
                        MessageBox.Show(
                            AppLocalization.T("builder_import_failed_prefix") + status.ToString(),
                            AppLocalization.T("builder_import_failed_title"),
                            MessageBoxButton.OK,
                            MessageBoxImage.Error);
                    }
                }
                catch (Exception ex)
                {
                    // Rolling back undoes everything the writer created before the exception, so a
                    // failed import leaves no partial elements in the document.
                    t.RollBack();
                    MessageBox.Show(
                        ExceptionFormatter.FormatWithCheckResults(AppLocalization.T("builder_import_failed_prefix"), AppLocalization.T("builder_import_log_title"), ex),
                        AppLocalization.T("builder_import_failed_title"),
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);
                }
            }

            if (success)
            {
                // The report is shown only after the using block has closed the transaction;
                // success implies Import returned, so report is not null here.
                ShowReport(report!);
            }
        }

        /// <summary>
        /// Builds a readable report string from a
        /// <see cref="BuilderImportReport"/> and displays it in a Revit
        /// <see cref="TaskDialog"/>.
        /// </summary>
        private void ShowReport(BuilderImportReport report)
        {
            // Each element kind gets one line with its created and skipped counts, for example
            // three levels created and one skipped gives "  <levels prefix> 3 <created>; 1
            // <skipped>".
            var sb = new StringBuilder();
            sb.AppendLine(AppLocalization.T("builder_import_report_created_header"));
            sb.AppendLine($"  {AppLocalization.T("builder_import_report_levels_prefix")} {report.LevelsCreated} {AppLocalization.T("builder_import_report_created_suffix")}; {report.LevelsSkipped} {AppLocalization.T("builder_import_report_skipped_suffix")}");
            sb.AppendLine($"  {AppLocalization.T("builder_import_report_grids_prefix")} {report.GridsCreated} {AppLocalization.T("builder_import_report_created_suffix")}; {report.GridsSkipped} {AppLocalization.T("builder_import_report_skipped_suffix")}");
            sb.AppendLine($"  {AppLocalization.T("builder_import_report_columns_prefix")} {report.ColumnsCreated} {AppLocalization.T("builder_import_report_created_suffix")}; {report.ColumnsSkipped} {AppLocalization.T("builder_import_report_skipped_suffix")}");
            sb.AppendLine($"  {AppLocalization.T("builder_import_report_beams_prefix")} {report.BeamsCreated} {AppLocalization.T("builder_import_report_created_suffix")}; {report.BeamsSkipped} {AppLocalization.T("builder_import_report_skipped_suffix")}");
            sb.AppendLine($"  {AppLocalization.T("builder_import_report_walls_prefix")} {report.WallsCreated} {AppLocalization.T("builder_import_report_created_suffix")}; {report.WallsSkipped} {AppLocalization.T("builder_import_report_skipped_suffix")}");
            sb.AppendLine($"  {AppLocalization.T("builder_import_report_retaining_walls_prefix")} {report.RetainingWallsCreated} {AppLocalization.T("builder_import_report_created_suffix")}; {report.RetainingWallsSkipped} {AppLocalization.T("builder_import_report_skipped_suffix")}");
            sb.AppendLine($"  {AppLocalization.T("builder_import_report_slabs_prefix")} {report.SlabsCreated} {AppLocalization.T("builder_import_report_created_suffix")}; {report.SlabsSkipped} {AppLocalization.T("builder_import_report_skipped_suffix")}");
            sb.AppendLine($"  {AppLocalization.T("builder_import_report_openings_prefix")} {report.OpeningsCreated} {AppLocalization.T("builder_import_report_created_suffix")}; {report.OpeningsSkipped} {AppLocalization.T("builder_import_report_skipped_suffix")}");
            sb.AppendLine($"  {AppLocalization.T("builder_import_report_foundations_prefix")} {report.FoundationsCreated} {AppLocalization.T("builder_import_report_created_suffix")}; {report.FoundationsSkipped} {AppLocalization.T("builder_import_report_skipped_suffix")}");

            // The automatic views section appears only if at least one plan or section count is
            // above zero or the column schedule was created; once it appears, all five lines are
            // printed, zeros included.
            if (report.StructuralFramingPlansCreated > 0 || report.LoadingPlansCreated > 0
                || report.ColumnsAndAxesPlansCreated > 0 || report.ColumnScheduleCreated || report.SectionsCreated > 0)
            {
                sb.AppendLine();
                sb.AppendLine(AppLocalization.T("builder_import_report_auto_elements_header"));
                sb.AppendLine($"  {AppLocalization.T("builder_import_report_structural_framing_prefix")} {report.StructuralFramingPlansCreated}");
                sb.AppendLine($"  {AppLocalization.T("builder_import_report_loading_prefix")} {report.LoadingPlansCreated}");
                sb.AppendLine($"  {AppLocalization.T("builder_import_report_columns_axes_prefix")} {report.ColumnsAndAxesPlansCreated}");
                sb.AppendLine($"  {AppLocalization.T("builder_import_report_column_schedule")} {(report.ColumnScheduleCreated ? AppLocalization.T("builder_import_report_column_schedule_created") : AppLocalization.T("builder_import_report_column_schedule_skipped"))}");
                sb.AppendLine($"  {AppLocalization.T("builder_import_report_sections_prefix")} {report.SectionsCreated}");
            }

            // Warnings, errors and info messages follow in that order, and each section is written
            // only when its list is not empty, with the item count in its header.
            if (report.Warnings.Any())
            {
                sb.AppendLine();
                sb.AppendLine($"{AppLocalization.T("builder_import_report_warnings_title")} ({report.Warnings.Count}):");
                foreach (var w in report.Warnings)
                {
                    AppendEntry(sb, w);
                }
            }

            if (report.Errors.Any())
            {
                sb.AppendLine();
                sb.AppendLine($"{AppLocalization.T("builder_import_report_errors_title")} ({report.Errors.Count}):");
                foreach (var err in report.Errors)
                {
                    AppendEntry(sb, err);
                }
            }

            if (report.Messages.Any())
            {
                sb.AppendLine();
                sb.AppendLine($"{AppLocalization.T("builder_import_report_info_title")} ({report.Messages.Count}):");
                foreach (var m in report.Messages)
                {
                    AppendEntry(sb, m);
                }
            }

            TaskDialog.Show(AppLocalization.T("builder_import_result_title"), sb.ToString());
        }

        /// <summary>
        /// Appends one diagnostic line. Continuation lines
        /// (embedded <c>\n</c> in the source string) are indented so a
        /// multi-line explanation still reads as one list entry.
        /// </summary>
        private static void AppendEntry(StringBuilder sb, string entry)
        {
            // Null or empty entries add no line, although they still count in the section header's
            // total.
            if (string.IsNullOrEmpty(entry))
            {
                return;
            }

            // CRLF is reduced to LF first so splitting on '\n' leaves no trailing '\r'; "Beam
            // B1\r\nno level" becomes "  • Beam B1" and "    no level".
            var lines = entry.Replace("\r\n", "\n").Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                sb.AppendLine((i == 0 ? "  • " : "    ") + lines[i]);
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
