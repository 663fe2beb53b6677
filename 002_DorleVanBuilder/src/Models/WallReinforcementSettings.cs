using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace DorleVan.Builder.Models;

/// <summary>
/// The pier reinforcement of every wall of one thickness: bar size and spacing.
/// </summary>
public class WallReinforcementRow : INotifyPropertyChanged
{
    public const string DefaultBarId = "T16";
    public const double DefaultSpacingMm = 200.0;

    private int _thicknessMm;
    public int ThicknessMm { get => _thicknessMm; set { _thicknessMm = value; OnPropertyChanged(); } }

    private string _barId = DefaultBarId;
    public string BarId { get => _barId; set { _barId = value; OnPropertyChanged(); } }

    private double? _spacingMm = DefaultSpacingMm;
    public double? SpacingMm { get => _spacingMm; set { _spacingMm = value; OnPropertyChanged(); } }

    public event PropertyChangedEventHandler? PropertyChanged;
    protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? n = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(n));
}

/// <summary>
/// One row per distinct wall thickness, in whole millimetres. Rows are not seeded; EnsureRows
/// builds them from the walls.
/// </summary>
public class WallReinforcementSettings
{
    public ObservableCollection<WallReinforcementRow> Rows { get; } = new();

    /// <summary>
    /// Syncs Rows to the given wall thicknesses, rounded to whole millimetres; thicknesses of 0 or
    /// less are ignored. Rows of a thickness no wall has any more are removed, existing rows keep
    /// their values, and missing thicknesses are added in ascending order with T16 at 200 mm.
    /// </summary>
    public void EnsureRows(IEnumerable<double> wallThicknessesMm)
    {
        var thicknesses = wallThicknessesMm
            .Select(t => (int)Math.Round(t))
            .Where(t => t > 0)
            .Distinct()
            .OrderBy(t => t)
            .ToList();

        for (int i = Rows.Count - 1; i >= 0; i--)
        {
            if (!thicknesses.Contains(Rows[i].ThicknessMm))
                Rows.RemoveAt(i);
        }

        foreach (var t in thicknesses)
        {
            if (ForThickness(t) == null)
                Rows.Add(new WallReinforcementRow { ThicknessMm = t });
        }
    }

    /// <summary>
    /// Replaces each row's BarId with the chooser's answer for it; a null answer keeps the id.
    /// </summary>
    public void NormalizeBarIds(Func<string, string?> chooser)
    {
        foreach (var row in Rows)
            row.BarId = chooser(row.BarId) ?? row.BarId;
    }

    /// <summary>
    /// The row of the given thickness, rounded to whole millimetres, or null when there is none.
    /// </summary>
    public WallReinforcementRow? ForThickness(double thicknessMm)
    {
        int t = (int)Math.Round(thicknessMm);
        return Rows.FirstOrDefault(r => r.ThicknessMm == t);
    }
}
