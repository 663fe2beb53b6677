/*
 * Holds the English texts of the add-in's windows in one dictionary keyed by string; T looks a key
 * up and returns the key itself when it is absent. The AppText constants name the keys of the Sync
 * panel's entries, and each of them has an entry here, while the other windows' keys appear as
 * string literals. Lookups are exact and case-sensitive, since the dictionary uses the default
 * string comparer.
 */
using System.Collections.Generic;

namespace DorleVan;

/// <summary>
/// The keyed texts of the windows: T(key) gives the text for a key, or the key itself when no
/// text is known for it, so a missing entry shows up on screen instead of failing.
/// </summary>
public static class AppLocalization
{
    /// <summary>
    /// Entries use indexer initializers, so a repeated key does not throw: the later value silently
    /// replaces the earlier one. The filter text follows the file-dialog format of
    /// description|pattern pairs, here Builder JSON exports and all files. Prefix and suffix texts
    /// carry their own trailing or leading spaces and colons, so values can be joined to them
    /// directly.
    /// </summary>
    private static readonly Dictionary<string, string> Texts = new Dictionary<string, string>
    {
        ["main_footer_etabs_linked"] = "ETABS linked in this session",
        ["main_footer_etabs_unlinked"] = "ETABS not linked",

        ["csi_tools_connected"] = "Connected",
        ["csi_tools_not_connected"] = "Not connected",
        ["csi_tools_connection_failed_prefix"] = "ETABS could not be opened: ",
        ["csi_tools_connection_failed_title"] = "Open ETABS",

        ["builder_import_dialog_filter"] = "DorleVan Builder export (*.json)|*.json|All files (*.*)|*.*",
        ["builder_import_dialog_title"] = "Open a DorleVan Builder export",
        ["builder_import_error_title"] = "Builder import",
        ["builder_import_read_failed_prefix"] = "The file could not be read: ",
        ["builder_import_read_failed_title"] = "Read failed",
        ["builder_import_schema_title"] = "Schema version",
        ["builder_import_unknown"] = "(unknown)",
        ["builder_import_none"] = "(none)",
        ["builder_import_no_file_loaded"] = "Browse for a Builder export first.",
        ["builder_import_no_file_title"] = "No file loaded",
        ["builder_import_no_revit_document"] = "Open a Revit project to import into.",
        ["builder_import_no_document_title"] = "No Revit document",
        ["builder_import_transaction"] = "DorleVan: import Builder project",
        ["builder_import_failed_prefix"] = "The import failed and was rolled back: ",
        ["builder_import_failed_title"] = "Import failed",
        ["builder_import_log_title"] = "Checks",
        ["builder_import_result_title"] = "Builder import",
        ["builder_import_report_created_header"] = "Created in Revit:",
        ["builder_import_report_levels_prefix"] = "Levels:",
        ["builder_import_report_grids_prefix"] = "Grids:",
        ["builder_import_report_columns_prefix"] = "Columns:",
        ["builder_import_report_beams_prefix"] = "Beams:",
        ["builder_import_report_walls_prefix"] = "Walls:",
        ["builder_import_report_retaining_walls_prefix"] = "Retaining walls:",
        ["builder_import_report_slabs_prefix"] = "Slabs:",
        ["builder_import_report_openings_prefix"] = "Openings:",
        ["builder_import_report_foundations_prefix"] = "Foundations:",
        ["builder_import_report_created_suffix"] = "created",
        ["builder_import_report_skipped_suffix"] = "skipped",
        ["builder_import_report_auto_elements_header"] = "Also created:",
        ["builder_import_report_structural_framing_prefix"] = "Structural framing plans:",
        ["builder_import_report_loading_prefix"] = "Loading plans:",
        ["builder_import_report_columns_axes_prefix"] = "Columns and axes plans:",
        ["builder_import_report_column_schedule"] = "Column schedule:",
        ["builder_import_report_column_schedule_created"] = "created",
        ["builder_import_report_column_schedule_skipped"] = "skipped",
        ["builder_import_report_sections_prefix"] = "Sections:",
        ["builder_import_report_warnings_title"] = "Warnings",
        ["builder_import_report_errors_title"] = "Errors",
        ["builder_import_report_info_title"] = "Messages",

        [AppText.SciSelectedSuffix] = "Selected: ",
        [AppText.SciInfoTitle] = "Information",
        [AppText.SciWarningTitle] = "Warning",
        [AppText.SciError1] = "No active Revit document.",
        [AppText.SciWarning1] = "No beam was selected in Revit.",
        [AppText.SciSuccess1] = "Revit: ",
        [AppText.SciSuccess1Suffix] = " beam(s) selected.",
        [AppText.SciSuccess1Title] = "Revit selection",
        [AppText.SciError2] = "Error while selecting in Revit: ",
        [AppText.SciError2Title] = "Revit selection",
        [AppText.SciError3] = "Connect to ETABS first.",
        [AppText.SciWarning2] = "No beam was selected in ETABS.",
        [AppText.SciSuccess2] = "ETABS beams selected (all picks):\n",
        [AppText.SciSuccess2Title] = "ETABS selection",
        [AppText.SciError4] = "Error while selecting in ETABS: ",
        [AppText.SciError4Title] = "ETABS selection",
        [AppText.SciError5] = "No active Revit document to apply the ETABS selection to.",
        [AppText.SciError6] = "Error in synchronization: ",
        [AppText.SciError6Title] = "Synchronization",
        [AppText.SciSuccess3] = "The selection lists are cleared.",
    };

    /// <summary>
    /// A null key returns null before the lookup, which would otherwise throw. For example
    /// T("builder_import_none") gives "(none)" and T("no_such_key") gives "no_such_key".
    /// </summary>
    public static string T(string key) =>
        key != null && Texts.TryGetValue(key, out var text) ? text : key;
}

/// <summary>The keys of the Sync panel's texts (read with <see cref="AppLocalization.T"/>).</summary>
public static class AppText
{
    /// <summary>
    /// The values are lowercase snake_case and must equal the dictionary keys exactly; because the
    /// dictionary uses these same constants, changing a value here changes both sides together.
    /// </summary>
    public const string SciSelectedSuffix = "sci_selected_suffix";
    /// <summary>
    /// General titles, not tied to one numbered message.
    /// </summary>
    public const string SciInfoTitle = "sci_info_title";
    public const string SciWarningTitle = "sci_warning_title";
    public const string SciError1 = "sci_error_1";
    public const string SciError2 = "sci_error_2";
    /// <summary>
    /// Title keys hold the caption text for the message of the same number, e.g. "Revit selection"
    /// alongside SciError2.
    /// </summary>
    public const string SciError2Title = "sci_error_2_title";
    public const string SciError3 = "sci_error_3";
    public const string SciError4 = "sci_error_4";
    public const string SciError4Title = "sci_error_4_title";
    public const string SciError5 = "sci_error_5";
    public const string SciError6 = "sci_error_6";
    public const string SciError6Title = "sci_error_6_title";
    public const string SciWarning1 = "sci_warning_1";
    public const string SciWarning2 = "sci_warning_2";
    /// <summary>
    /// The message and its suffix read as one sentence around a count: "Revit: " + 3 + " beam(s)
    /// selected." gives "Revit: 3 beam(s) selected.".
    /// </summary>
    public const string SciSuccess1 = "sci_success_1";
    public const string SciSuccess1Suffix = "sci_success_1_suffix";
    public const string SciSuccess1Title = "sci_success_1_title";
    /// <summary>
    /// Its text ends in a newline, so anything appended after it starts on the next line.
    /// </summary>
    public const string SciSuccess2 = "sci_success_2";
    public const string SciSuccess2Title = "sci_success_2_title";
    public const string SciSuccess3 = "sci_success_3";
}
