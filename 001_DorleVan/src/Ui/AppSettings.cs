using System;
using System.IO;
using Newtonsoft.Json;

namespace DorleVan;

/// <summary>
/// The add-in's user settings (design code, beam table and parameter names, concrete covers, UI
/// theme), kept in settings.json under the user's application data folder. The values live here
/// between loads; the settings windows write them and call <see cref="Save"/>.
/// </summary>
public static class AppSettings
{
    private static bool _loaded;
    private static Values _values = new Values();

    public static AppTheme UiTheme { get => _values.UiTheme; set => _values.UiTheme = value; }
    public static string DesignCode { get => _values.DesignCode; set => _values.DesignCode = value; }
    public static string BeamFlexureTableName { get => _values.BeamFlexureTableName; set => _values.BeamFlexureTableName = value; }
    public static string BeamShearTableName { get => _values.BeamShearTableName; set => _values.BeamShearTableName = value; }
    public static string BeamWidthParameterName { get => _values.BeamWidthParameterName; set => _values.BeamWidthParameterName = value; }
    public static string BeamHeightParameterName { get => _values.BeamHeightParameterName; set => _values.BeamHeightParameterName = value; }
    /// <summary>Concrete covers in millimetres.</summary>
    public static double BeamConcreteCover { get => _values.BeamConcreteCover; set => _values.BeamConcreteCover = value; }
    public static double ColumnConcreteCover { get => _values.ColumnConcreteCover; set => _values.ColumnConcreteCover = value; }
    public static double WallConcreteCover { get => _values.WallConcreteCover; set => _values.WallConcreteCover = value; }

    public static string FolderPath =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DorleVan");

    public static string FilePath => Path.Combine(FolderPath, "settings.json");

    /// <summary>Loads the file once; later calls keep the values in memory.</summary>
    public static void EnsureLoaded()
    {
        if (!_loaded) Reload();
    }

    /// <summary>
    /// Reads the file again, dropping unsaved changes. A missing or unreadable file gives the
    /// defaults; a value the file lacks keeps its default.
    /// </summary>
    public static void Reload()
    {
        _values = new Values();
        _loaded = true;
        if (!File.Exists(FilePath)) return;
        try
        {
            JsonConvert.PopulateObject(File.ReadAllText(FilePath), _values);
        }
        catch (JsonException)
        {
            // A damaged file reads as the defaults; the next Save replaces it.
            _values = new Values();
        }
    }

    /// <summary>
    /// Puts back the default of every value that is out of range: a cover that is not above
    /// zero, a blank parameter name or design code, a theme the enum does not name.
    /// </summary>
    public static void Normalize()
    {
        var defaults = new Values();
        if (!(BeamConcreteCover > 0)) BeamConcreteCover = defaults.BeamConcreteCover;
        if (!(ColumnConcreteCover > 0)) ColumnConcreteCover = defaults.ColumnConcreteCover;
        if (!(WallConcreteCover > 0)) WallConcreteCover = defaults.WallConcreteCover;
        if (string.IsNullOrWhiteSpace(BeamWidthParameterName)) BeamWidthParameterName = defaults.BeamWidthParameterName;
        if (string.IsNullOrWhiteSpace(BeamHeightParameterName)) BeamHeightParameterName = defaults.BeamHeightParameterName;
        if (!Enum.IsDefined(typeof(AppTheme), UiTheme)) UiTheme = defaults.UiTheme;
        if (string.IsNullOrWhiteSpace(DesignCode))
        {
            DesignCode = defaults.DesignCode;
            BeamFlexureTableName = defaults.BeamFlexureTableName;
            BeamShearTableName = defaults.BeamShearTableName;
        }
    }

    public static void Save()
    {
        Directory.CreateDirectory(FolderPath);
        File.WriteAllText(FilePath, JsonConvert.SerializeObject(_values, Formatting.Indented));
    }

    /// <summary>The stored values, at their defaults until read.</summary>
    private sealed class Values
    {
        public AppTheme UiTheme { get; set; } = AppTheme.Light;
        public string DesignCode { get; set; } = AppStringCatalog.DesignCodeEuroCode;
        public string BeamFlexureTableName { get; set; } = ParameterConstants.ECLongTableName;
        public string BeamShearTableName { get; set; } = ParameterConstants.ECShearTableName;
        public string BeamWidthParameterName { get; set; } = "b";
        public string BeamHeightParameterName { get; set; } = "h";
        public double BeamConcreteCover { get; set; } = 40;
        public double ColumnConcreteCover { get; set; } = 40;
        public double WallConcreteCover { get; set; } = 25;
    }
}

/// <summary>The ETABS concrete beam design tables each design code reads its results from.</summary>
public static class ParameterConstants
{
    public const string ACILongTableName = "Concrete Beam Flexure Envelope - ACI 318-19";
    public const string ACIShearTableName = "Concrete Beam Shear Envelope - ACI 318-19";
    public const string ECLongTableName = "Concrete Beam Flexure Envelope - Eurocode 2-2004";
    public const string ECShearTableName = "Concrete Beam Shear Envelope - Eurocode 2-2004";
    public const string BSLongTableName = "Concrete Beam Flexure Envelope - BS 8110-97";
    public const string BSShearTableName = "Concrete Beam Shear Envelope - BS 8110-97";
}
