using System.Runtime.CompilerServices;
using ETABSv1;

namespace DorleVan.Builder.Services.EtabsDirect;

/// <summary>
/// Writes whole ETABS database tables (grid lines, rebar sizes, pier overwrites, diaphragms, mass
/// source, P-Delta) the way LateralLoadTables does: stage the rows with SetTableForEditingArray,
/// apply them, then read the table back to confirm what ETABS now holds.
/// </summary>
internal static class EtabsTableEditor
{
    /// <summary>
    /// Replaces the table with these rows (each as long as fields) and reads it back. True only
    /// when the apply reported no error and the read-back holds as many rows; importLog is the
    /// apply log, error says what went wrong.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static bool TryWriteTable(
        cSapModel sap, string tableKey, string[] fields, IReadOnlyList<string[]> rows,
        out string importLog, out string error)
    {
        importLog = "";
        int version = 1;
        string[] fieldKeys = (string[])fields.Clone();
        string[] data = rows.SelectMany(row => row).ToArray();
        int setRc = sap.DatabaseTables.SetTableForEditingArray(tableKey, ref version, ref fieldKeys, rows.Count, ref data);
        if (setRc != 0)
        {
            sap.DatabaseTables.CancelTableEditing();
            error = $"SetTableForEditingArray('{tableKey}') rc={setRc}";
            return false;
        }

        int fatal = 0, errors = 0, warnings = 0, info = 0;
        int applyRc = sap.DatabaseTables.ApplyEditedTables(true, ref fatal, ref errors, ref warnings, ref info, ref importLog);
        if (applyRc != 0 || fatal > 0 || errors > 0)
        {
            error = $"ApplyEditedTables('{tableKey}') rc={applyRc}, fatal={fatal}, errors={errors}";
            return false;
        }

        if (!TryReadTable(sap, tableKey, out _, out var readBack) || readBack.Count != rows.Count)
        {
            error = $"read-back of '{tableKey}' holds {(readBack?.Count ?? 0)} of {rows.Count} row(s)";
            return false;
        }

        error = "";
        return true;
    }

    /// <summary>The table's fields and rows, or false when ETABS has no such table.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static bool TryReadTable(cSapModel sap, string tableKey, out string[] fields, out List<string[]> rows)
    {
        int version = 0, rowCount = 0;
        fields = Array.Empty<string>();
        string[] data = Array.Empty<string>();
        rows = new List<string[]>();
        if (sap.DatabaseTables.GetTableForEditingArray(tableKey, "", ref version, ref fields, ref rowCount, ref data) != 0
            || fields == null || data == null || fields.Length == 0)
            return false;

        for (int r = 0; r < rowCount && (r + 1) * fields.Length <= data.Length; r++)
            rows.Add(data.Skip(r * fields.Length).Take(fields.Length).ToArray());
        return true;
    }
}
