/*
 * Export writes three files that share one stem of project title, mode and local time. The rows
 * CSV and the label CSV come from the audit, and the optional applied report adds its counts and
 * notes to the summary text. Every path besides the main CSV is listed in AdditionalPaths.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace DorleVan.Core.Curation;

/// <summary>Where an export wrote its files.</summary>
public sealed class CurationExportResult
{
    public string CsvPath { get; set; }
    public List<string> AdditionalPaths { get; } = new List<string>();
    public int LabelInstructionRows { get; set; }
}

/// <summary>
/// Writes an audit to the library's Reports folder: the rows as CSV, a summary of the run, and
/// the label instructions (one row per rename the audit found) as a second CSV.
/// </summary>
public static class CurationReportExporter
{
    public static CurationExportResult Export(CurationReport audit, CurationReport applied, string mode,
        string projectTitle, string projectPath, string libraryRoot, string familiesFolder)
    {
        string folder = Path.Combine(libraryRoot, "Reports");
        Directory.CreateDirectory(folder);
        // The stamp is to the second, so two exports of the same project and mode within one
        // second write to the same files.
        string stem = Path.Combine(folder, $"{Safe(projectTitle)}_{mode}_{DateTime.Now:yyyyMMdd_HHmmss}");
        var result = new CurationExportResult { CsvPath = stem + ".csv" };

        var rows = new StringBuilder("Category,Name,Status,Action,Apply\n");
        // Status and action are written as their enum names, and Apply as True or False.
        foreach (CurationItem item in audit.Items)
            rows.AppendLine(string.Join(",", Csv(item.Category), Csv(item.Name), item.Status, item.PlannedAction, item.Apply));
        File.WriteAllText(result.CsvPath, rows.ToString());

        var summary = new StringBuilder();
        summary.AppendLine($"Project: {projectTitle} ({projectPath})");
        summary.AppendLine($"Mode: {mode}");
        summary.AppendLine($"Families folder: {familiesFolder}");
        summary.AppendLine($"Rows: {audit.Items.Count}");
        // Null for an export made right after an audit, with no apply: the summary then has no
        // counts.
        if (applied != null)
        {
            summary.AppendLine($"Imported: {applied.ImportedCount}, replaced: {applied.ReplacedCount}, unchanged: {applied.LeftUnchangedCount}, deleted: {applied.DeletedCount}, skipped: {applied.SkippedCount}{(applied.WasDryRun ? " (dry run)" : "")}");
            foreach (string line in applied.Warnings.Concat(applied.Errors)) summary.AppendLine("• " + line);
        }
        foreach (string warning in audit.Warnings) summary.AppendLine("• " + warning);
        AddFile(result, stem + "_summary.txt", summary.ToString());

        // Every rename row goes in, whether or not the user ticked it.
        var labels = audit.Items.Where(i => i.PlannedAction == CuratorAction.Rename).ToList();
        var instructions = new StringBuilder("Category,Current name,Label as\n");
        foreach (CurationItem item in labels)
            instructions.AppendLine(string.Join(",", Csv(item.Category), Csv(item.Name), Csv(item.TargetName)));
        AddFile(result, stem + "_labels.csv", instructions.ToString());
        result.LabelInstructionRows = labels.Count;
        return result;
    }

    private static void AddFile(CurationExportResult result, string path, string text)
    {
        File.WriteAllText(path, text);
        result.AdditionalPaths.Add(path);
    }

    /// <summary>
    /// A value with a comma, quote or newline is quoted, with inner quotes doubled: Beam "A",1
    /// becomes "Beam ""A"",1". A null value becomes an empty field.
    /// </summary>
    private static string Csv(string value) =>
        value == null ? "" : value.IndexOfAny(new[] { ',', '"', '\n' }) < 0 ? value : "\"" + value.Replace("\"", "\"\"") + "\"";

    /// <summary>
    /// Characters not allowed in file names become underscores, e.g. "A/B" becomes "A_B".
    /// </summary>
    private static string Safe(string name) =>
        string.Concat(name.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c));
}
