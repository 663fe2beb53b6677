/*
 * Describes one steel material: a display name, two names used by external programs, and design
 * properties. Every setter raises PropertyChanged without checking for an unchanged value.
 */
using System.ComponentModel;

namespace DorleVan.Builder.Models;

public class SteelMaterial : INotifyPropertyChanged
{
    /// <summary>
    /// Set to a new GUID string at construction and has no setter, so it stays fixed for the life
    /// of the instance.
    /// </summary>
    public string Id { get; } = Guid.NewGuid().ToString();

    private string _dorleVanName = "New Steel";
    public string DorleVanName { get => _dorleVanName; set { _dorleVanName = value; OnPropertyChanged(); } }

    private string _revitName = string.Empty;
    public string RevitName { get => _revitName; set { _revitName = value; OnPropertyChanged(); } }

    private string _etabsName = string.Empty;
    public string EtabsName { get => _etabsName; set { _etabsName = value; OnPropertyChanged(); } }

    // Steel design values
    private double _fy = 275.0;
    /// <summary>
    /// The setters accept any value; nothing here keeps Fu above Fy or keeps the numbers positive.
    /// </summary>
    public double Fy { get => _fy; set { _fy = value; OnPropertyChanged(); } }

    private double _fu = 430.0;
    public double Fu { get => _fu; set { _fu = value; OnPropertyChanged(); } }

    /// <summary>
    /// New materials start with modulus 210000, Poisson ratio 0.30, unit weight 78.50 and thermal
    /// coefficient 0.000012; this class records no units for them.
    /// </summary>
    private double _elasticModulus = 210000.0;
    public double ElasticModulus { get => _elasticModulus; set { _elasticModulus = value; OnPropertyChanged(); } }

    private double _poissonRatio = 0.30;
    public double PoissonRatio { get => _poissonRatio; set { _poissonRatio = value; OnPropertyChanged(); } }

    private double _unitWeight = 78.50;
    public double UnitWeight { get => _unitWeight; set { _unitWeight = value; OnPropertyChanged(); } }

    private double _thermalCoeff = 0.000012;
    public double ThermalCoeff { get => _thermalCoeff; set { _thermalCoeff = value; OnPropertyChanged(); } }

    public event PropertyChangedEventHandler? PropertyChanged;
    private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? name = null)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
