/*
 * Describes one bar size with an identifier, area, diameter and two usage flags. Each setter
 * stores the value and then raises PropertyChanged with the property name, without checking
 * whether the value changed.
 */
using System.ComponentModel;

namespace DorleVan.Builder.Models;

public class RebarSize : INotifyPropertyChanged
{
    private string _barId = "";
    private double _barArea;
    private double _barDiameter;
    /// <summary>
    /// Both usage flags start true, so a new size is allowed both as a main bar and as a tie until
    /// one is cleared.
    /// </summary>
    private bool _canBeUsedAsMainBar = true;
    private bool _canBeUsedAsTie = true;

    public string BarId { get => _barId; set { _barId = value; OnPropertyChanged(); } }
    public double BarArea { get => _barArea; set { _barArea = value; OnPropertyChanged(); } }
    public double BarDiameter { get => _barDiameter; set { _barDiameter = value; OnPropertyChanged(); } }
    public bool CanBeUsedAsMainBar { get => _canBeUsedAsMainBar; set { _canBeUsedAsMainBar = value; OnPropertyChanged(); } }
    public bool CanBeUsedAsTie { get => _canBeUsedAsTie; set { _canBeUsedAsTie = value; OnPropertyChanged(); } }

    public event PropertyChangedEventHandler? PropertyChanged;
    protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? name = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}
