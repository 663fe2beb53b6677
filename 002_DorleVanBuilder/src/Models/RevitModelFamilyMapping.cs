/*
 * Maps a builder element to a category, a family name and a type, and each setter stores its value
 * and raises PropertyChanged. IsRevitTypeLocked is computed from RevitType, so the RevitType
 * setter also raises a notice for it.
 */
using System.ComponentModel;

namespace DorleVan.Builder.Models;

public class RevitModelFamilyMapping : INotifyPropertyChanged
{
    private string _builderElement = string.Empty;
    private string _revitCategory = string.Empty;
    private string _familyName = string.Empty;
    private string _revitType = string.Empty;

    public string BuilderElement
    {
        get => _builderElement;
        set { _builderElement = value; OnPropertyChanged(); }
    }

    public string RevitCategory
    {
        get => _revitCategory;
        set { _revitCategory = value; OnPropertyChanged(); }
    }

    public string FamilyName
    {
        get => _familyName;
        set { _familyName = value; OnPropertyChanged(); }
    }

    public string RevitType
    {
        get => _revitType;
        // The second notice is needed because IsRevitTypeLocked has no setter of its own. Without
        // it, bindings would keep showing the old locked state after RevitType changes.
        set { _revitType = value; OnPropertyChanged(); OnPropertyChanged(nameof(IsRevitTypeLocked)); }
    }

    /// <summary>
    /// True only for an exact, case-sensitive match of this text. Any other value, including an
    /// empty string, leaves the type unlocked.
    /// </summary>
    public bool IsRevitTypeLocked => RevitType == "Auto-generated from Type Naming Convention";

    public event PropertyChangedEventHandler? PropertyChanged;

    protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? name = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}
