/*
 * Holds one reinforcing-bar material record in which every settable property stores its value and
 * then raises PropertyChanged with its own name, so bound views refresh on each edit. Setters do
 * not compare the old and new values, so assigning an unchanged value still raises the event.
 */
using System;
using System.ComponentModel;

namespace DorleVan.Builder.Models;

public class RebarMaterial : INotifyPropertyChanged
{
    /// <summary>
    /// Set once from a new GUID at construction and has no setter, so the identity stays fixed
    /// while names and values are edited.
    /// </summary>
    public string Id { get; } = Guid.NewGuid().ToString();

    private string _dorleVanName = "New Rebar";
    public string DorleVanName { get => _dorleVanName; set { _dorleVanName = value; OnPropertyChanged(); } }

    private string _revitName = string.Empty;
    public string RevitName { get => _revitName; set { _revitName = value; OnPropertyChanged(); } }

    private string _etabsName = string.Empty;
    public string EtabsName { get => _etabsName; set { _etabsName = value; OnPropertyChanged(); } }

    private double _fy = 500;
    public double Fy { get => _fy; set { _fy = value; OnPropertyChanged(); } }

    /// <summary>
    /// Unlike the other numeric fields, this has no initializer, so a new material starts with Fu
    /// at 0.
    /// </summary>
    private double _fu;
    public double Fu { get => _fu; set { _fu = value; OnPropertyChanged(); } }

    private double _elasticModulus = 200000;
    public double ElasticModulus { get => _elasticModulus; set { _elasticModulus = value; OnPropertyChanged(); } }

    private double _unitWeight = 78.5;
    public double UnitWeight { get => _unitWeight; set { _unitWeight = value; OnPropertyChanged(); } }

    private double _thermalCoeff = 0.0000117;
    public double ThermalCoeff { get => _thermalCoeff; set { _thermalCoeff = value; OnPropertyChanged(); } }

    public event PropertyChangedEventHandler? PropertyChanged;
    private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? name = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}
