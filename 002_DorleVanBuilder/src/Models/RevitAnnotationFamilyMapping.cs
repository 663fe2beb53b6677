/*
 * Pairs an annotation item with a family type name and free-text notes. Each setter stores the
 * value and raises PropertyChanged for that property, so bindings refresh.
 */
using System.ComponentModel;

namespace DorleVan.Builder.Models;

public class RevitAnnotationFamilyMapping : INotifyPropertyChanged
{
    private string _annotationItem = string.Empty;
    private string _familyTypeName = string.Empty;
    private string _notes = string.Empty;

    public string AnnotationItem
    {
        get => _annotationItem;
        set { _annotationItem = value; OnPropertyChanged(); }
    }

    public string FamilyTypeName
    {
        get => _familyTypeName;
        set { _familyTypeName = value; OnPropertyChanged(); }
    }

    public string Notes
    {
        get => _notes;
        set { _notes = value; OnPropertyChanged(); }
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// CallerMemberName fills in the calling property's name, so setters pass no argument. Passing
    /// a name explicitly raises the event for that property instead.
    /// </summary>
    protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? name = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}
