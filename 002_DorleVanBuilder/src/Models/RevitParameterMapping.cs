/*
 * Maps a property of a builder element to a named parameter with a unit string. IsSystemControlled
 * depends on both BuilderElement and BuilderProperty, so each of those setters also raises a
 * notice for it.
 */
using System.ComponentModel;

namespace DorleVan.Builder.Models;

public class RevitParameterMapping : INotifyPropertyChanged
{
    private string _builderElement = string.Empty;
    private string _builderProperty = string.Empty;
    private string _revitParameterName = string.Empty;
    private string _unit = string.Empty;

    public string BuilderElement
    {
        get => _builderElement;
        set { _builderElement = value; OnPropertyChanged(); OnPropertyChanged(nameof(IsSystemControlled)); }
    }

    public string BuilderProperty
    {
        get => _builderProperty;
        set { _builderProperty = value; OnPropertyChanged(); OnPropertyChanged(nameof(IsSystemControlled)); }
    }

    public string RevitParameterName
    {
        get => _revitParameterName;
        set { _revitParameterName = value; OnPropertyChanged(); }
    }

    public string Unit
    {
        get => _unit;
        set { _unit = value; OnPropertyChanged(); }
    }

    /// <summary>
    /// Both exact, case-sensitive matches are required. For example, "Slab / Floor" with
    /// "Thickness" gives true, while "Slab / Floor" with "Depth", or "slab / floor" with
    /// "Thickness", gives false.
    /// </summary>
    public bool IsSystemControlled => BuilderElement == "Slab / Floor" && BuilderProperty == "Thickness";

    public event PropertyChangedEventHandler? PropertyChanged;

    protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? name = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}
