/*
 * Describes how one builder view purpose maps to a view type, template, scale, discipline and
 * detail level, plus notes, all held as strings. Each setter stores its value and raises
 * PropertyChanged for that property alone, because no computed property depends on them.
 */
using System.ComponentModel;

namespace DorleVan.Builder.Models;

public class RevitViewMapping : INotifyPropertyChanged
{
    private string _builderViewPurpose = string.Empty;
    private string _revitViewType = string.Empty;
    private string _viewTemplateName = string.Empty;
    /// <summary>
    /// Scale is kept as text, so whatever format is entered is stored as is, without parsing or
    /// validation.
    /// </summary>
    private string _scale = string.Empty;
    private string _discipline = string.Empty;
    private string _detailLevel = string.Empty;
    /// <summary>
    /// Every field starts as an empty string rather than null, so bound text reads as blank on a
    /// new instance.
    /// </summary>
    private string _notes = string.Empty;

    public string BuilderViewPurpose
    {
        get => _builderViewPurpose;
        set { _builderViewPurpose = value; OnPropertyChanged(); }
    }

    public string RevitViewType
    {
        get => _revitViewType;
        set { _revitViewType = value; OnPropertyChanged(); }
    }

    public string ViewTemplateName
    {
        get => _viewTemplateName;
        set { _viewTemplateName = value; OnPropertyChanged(); }
    }

    public string Scale
    {
        get => _scale;
        set { _scale = value; OnPropertyChanged(); }
    }

    public string Discipline
    {
        get => _discipline;
        set { _discipline = value; OnPropertyChanged(); }
    }

    public string DetailLevel
    {
        get => _detailLevel;
        set { _detailLevel = value; OnPropertyChanged(); }
    }

    public string Notes
    {
        get => _notes;
        set { _notes = value; OnPropertyChanged(); }
    }

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>
    /// Because this is protected, a derived type can raise notices for its own added properties
    /// through the same event.
    /// </summary>
    protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? name = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}
