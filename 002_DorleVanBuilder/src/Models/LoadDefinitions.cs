using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace DorleVan.Builder.Models;

/// <summary>
/// Type is the ETABS pattern type as text ("Dead", "Super Dead", "Live", "Roof Live", "Seismic",
/// "Wind", "Temperature"); writers compare it ignoring case.
/// </summary>
public class LoadPatternDefinition
{
    public string Name { get; set; } = string.Empty;
    public string Type { get; set; } = string.Empty;
}

/// <summary>
/// Binds one load component ("Super Dead Load" or "Live Load") of a slab usage to a load pattern.
/// Value is the usage's load in kN/m².
/// </summary>
public class UsageLoadPatternMapping
{
    public string UsageName { get; set; } = string.Empty;
    public string LoadComponent { get; set; } = string.Empty;
    public double Value { get; set; }
    public string AssignedLoadPatternName { get; set; } = string.Empty;
}

public class LoadCombinationItem
{
    public string LoadPatternName { get; set; } = string.Empty;
    public double ScaleFactor { get; set; }
}

/// <summary>
/// Raises PropertyChanged for its own fields, so the editor can check names as they change. Items
/// is created once and edited in place.
/// </summary>
public class LoadCombinationDefinition : INotifyPropertyChanged
{
    private string _name = string.Empty;
    public string Name { get => _name; set { _name = value; OnPropertyChanged(); } }

    private CombinationType _combinationType;
    public CombinationType CombinationType { get => _combinationType; set { _combinationType = value; OnPropertyChanged(); } }

    private string _notes = string.Empty;
    public string Notes { get => _notes; set { _notes = value; OnPropertyChanged(); } }

    public ObservableCollection<LoadCombinationItem> Items { get; } = new();

    public event PropertyChangedEventHandler? PropertyChanged;
    private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? n = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(n));
}

/// <summary>
/// A line load per unit length, placed on the plans by <see cref="LineLoadPlacement"/>s that name
/// it. Raises PropertyChanged for its own fields.
/// </summary>
public class LineLoadDefinition : INotifyPropertyChanged
{
    public string Id { get; set; } = Guid.NewGuid().ToString();

    private string _name = string.Empty;
    public string Name { get => _name; set { _name = value; OnPropertyChanged(); } }

    private string _loadPatternName = string.Empty;
    public string LoadPatternName { get => _loadPatternName; set { _loadPatternName = value; OnPropertyChanged(); } }

    private double _value;
    public double Value { get => _value; set { _value = value; OnPropertyChanged(); } }

    private string _unit = string.Empty;
    public string Unit { get => _unit; set { _unit = value; OnPropertyChanged(); } }

    private string _direction = string.Empty;
    public string Direction { get => _direction; set { _direction = value; OnPropertyChanged(); } }

    private double _momentValue;
    public double MomentValue { get => _momentValue; set { _momentValue = value; OnPropertyChanged(); } }

    public event PropertyChangedEventHandler? PropertyChanged;
    private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? n = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(n));
}

/// <summary>
/// Where a line load definition, named by LineLoadDefinitionName, acts on one level. Ends are in
/// metres.
/// </summary>
public class LineLoadPlacement
{
    public string Id { get; set; } = Guid.NewGuid().ToString();
    public string Name { get; set; } = string.Empty;
    public string LevelName { get; set; } = string.Empty;
    public string LineLoadDefinitionName { get; set; } = string.Empty;
    public double StartX { get; set; }
    public double StartY { get; set; }
    public double EndX { get; set; }
    public double EndY { get; set; }
}
