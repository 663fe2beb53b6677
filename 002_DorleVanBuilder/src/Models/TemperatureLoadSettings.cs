/*
 * Keeps one temperature-change row for each temperature load pattern name. EnsureRows matches the
 * Rows collection to a current list of names. It drops rows whose pattern is gone and adds new
 * rows seeded with +20 or −20 by SeedFor, which looks at the trailing sign of the name. Rows that
 * remain keep their edited values.
 */
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

namespace DorleVan.Builder.Models;

public class TemperatureLoadRow : INotifyPropertyChanged
{
    public const double DefaultTemperatureChange = 20.0;
    public const double NegativeTemperatureChange = -20.0;

    /// <summary>
    /// Trailing whitespace is trimmed first. A name ending in an ASCII hyphen or the Unicode minus
    /// sign seeds −20; anything else, including null or blank, seeds +20. For example, "T-  " trims
    /// to "T-" and gives −20, and "T+" gives 20.
    /// </summary>
    public static double SeedFor(string? loadPatternName)
    {
        var name = loadPatternName?.TrimEnd() ?? string.Empty;
        if (name.Length == 0)
            return DefaultTemperatureChange;
        char last = name[name.Length - 1];
        return last == '-' || last == '−'
            ? NegativeTemperatureChange
            : DefaultTemperatureChange;
    }

    private string _loadPattern = string.Empty;
    public string LoadPattern { get => _loadPattern; set { _loadPattern = value; OnPropertyChanged(); } }

    private double? _temperatureChange = DefaultTemperatureChange;
    public double? TemperatureChange
    {
        get => _temperatureChange;
        // Null is replaced by the seed for the current pattern name, so after any set the value is
        // not null. Set LoadPattern first so the seed matches it.
        set { _temperatureChange = value ?? SeedFor(_loadPattern); OnPropertyChanged(); }
    }

    public event PropertyChangedEventHandler? PropertyChanged;
    protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? n = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(n));
}

public class TemperatureLoadSettings : INotifyPropertyChanged
{
    public ObservableCollection<TemperatureLoadRow> Rows { get; } = new();

    public void EnsureRows(IEnumerable<string> temperaturePatternNames)
    {
        var names = temperaturePatternNames
            .Where(n => !string.IsNullOrWhiteSpace(n))
            .Select(n => n.Trim())
            .ToList();

        // Walks backwards so RemoveAt does not shift indices still to be visited. Matching ignores
        // case but does not trim the stored names.
        for (int i = Rows.Count - 1; i >= 0; i--)
        {
            if (!names.Contains(Rows[i].LoadPattern, StringComparer.OrdinalIgnoreCase))
                Rows.RemoveAt(i);
        }

        // The set starts with the remaining patterns, and Add returns false for a name already
        // present. Input names that differ only in case therefore give one row, and new rows are
        // added in the order first seen.
        var existing = new HashSet<string>(Rows.Select(r => r.LoadPattern), StringComparer.OrdinalIgnoreCase);
        foreach (var name in names)
        {
            if (existing.Add(name))
                Rows.Add(new TemperatureLoadRow { LoadPattern = name, TemperatureChange = TemperatureLoadRow.SeedFor(name) });
        }
    }

    public event PropertyChangedEventHandler? PropertyChanged;
    protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? name = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}
