// Stand-in for the ETABS API (ETABSv1): the editable database tables. The stand-in knows no table
// of its own: a table exists once an edit of it (SetTableForEditingArray) has been applied
// (ApplyEditedTables), and reads answer from the applied rows. Every call returns 0 on success and
// 1 when it is refused.
namespace ETABSv1;

public sealed class cDatabaseTables
{
    /// <summary>Import type of every table here: importable while the model is unlocked.</summary>
    private const int ImportableWhenUnlocked = 2;

    private readonly ModelData model;

    internal cDatabaseTables(ModelData model) => this.model = model;

    /// <summary>A table's name is its key.</summary>
    public int GetAllTables(ref int count, ref string[] tableKeys, ref string[] tableNames, ref int[] importTypes,
        ref bool[] isEmpty)
    {
        var tables = model.Tables;
        count = tables.Count;
        tableKeys = tables.Keys.ToArray();
        tableNames = tables.Keys.ToArray();
        importTypes = tables.Select(_ => ImportableWhenUnlocked).ToArray();
        isEmpty = tables.Values.Select(t => t.RowCount == 0).ToArray();
        return 0;
    }

    /// <summary>A field's name is its key; the stand-in keeps no description or units for it.</summary>
    public int GetAllFieldsInTable(string tableKey, ref int tableVersion, ref int count, ref string[] fieldKeys,
        ref string[] fieldNames, ref string[] descriptions, ref string[] units, ref bool[] isImportable)
    {
        if (!model.Tables.TryGetValue(tableKey, out var table))
            return 1;
        tableVersion = table.Version;
        count = table.Fields.Length;
        fieldKeys = (string[])table.Fields.Clone();
        fieldNames = (string[])table.Fields.Clone();
        descriptions = table.Fields.Select(_ => "").ToArray();
        units = table.Fields.Select(_ => "").ToArray();
        isImportable = table.Fields.Select(_ => true).ToArray();
        return 0;
    }

    /// <summary>Rows come row by row, fields.Length cells each. The stand-in has no groups, so every row is read.</summary>
    public int GetTableForEditingArray(string tableKey, string groupName, ref int tableVersion, ref string[] fields,
        ref int rowCount, ref string[] data)
    {
        if (!model.Tables.TryGetValue(tableKey, out var table))
            return 1;
        tableVersion = table.Version;
        fields = (string[])table.Fields.Clone();
        rowCount = table.RowCount;
        data = (string[])table.Data.Clone();
        return 0;
    }

    /// <summary>Stages the whole table (rows row by row); ApplyEditedTables makes it the table.</summary>
    public int SetTableForEditingArray(string tableKey, ref int tableVersion, ref string[] fields, int rowCount,
        ref string[] data)
    {
        if (string.IsNullOrEmpty(tableKey) || fields == null || fields.Length == 0 || data == null || rowCount < 0
            || data.Length != rowCount * fields.Length)
            return 1;
        model.StagedTables[tableKey] = new TableData(tableVersion, (string[])fields.Clone(), rowCount, (string[])data.Clone());
        return 0;
    }

    public int ApplyEditedTables(bool fillImportLog, ref int fatalErrors, ref int errors, ref int warnings,
        ref int infoMessages, ref string importLog)
    {
        var log = new List<string>();
        foreach (var staged in model.StagedTables)
        {
            model.Tables[staged.Key] = staged.Value;
            log.Add($"Table '{staged.Key}': {staged.Value.RowCount} row(s) applied.");
        }

        model.StagedTables.Clear();
        (fatalErrors, errors, warnings, infoMessages) = (0, 0, 0, 0);
        importLog = fillImportLog ? string.Join(Environment.NewLine, log) : "";
        return 0;
    }

    public int CancelTableEditing()
    {
        model.StagedTables.Clear();
        return 0;
    }
}
