/*
 * Stores a type-naming pattern for each builder element and builds a preview by substituting
 * sample values into the pattern's placeholders. Only NamingConvention affects the preview, so
 * only its setter also raises a notice for PreviewResult.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace DorleVan.Builder.Models;

public class RevitTypeNamingConvention : INotifyPropertyChanged
{
    /// <summary>
    /// The case-insensitive comparer makes "width" and "Width" the same key.
    /// </summary>
    private static readonly Dictionary<string, string> _samples = new(StringComparer.OrdinalIgnoreCase)
    {
        ["Width"] = "300", ["Length"] = "400", ["Depth"] = "600", ["Size"] = "750",
        ["Thickness"] = "200", ["Name"] = "A", ["Elevation"] = "3000",
        ["Diameter"] = "500", ["Shape"] = "Rectangular", ["Material"] = "Concrete",
    };

    private string _builderElement = string.Empty;
    private string _namingConvention = string.Empty;

    public string BuilderElement
    {
        get => _builderElement;
        set { _builderElement = value; OnPropertyChanged(); }
    }

    public string NamingConvention
    {
        get => _namingConvention;
        set { _namingConvention = value; OnPropertyChanged(); OnPropertyChanged(nameof(PreviewResult)); }
    }

    /// <summary>
    /// Recomputed on every read by replacing each sample key wrapped in braces, ignoring case. For
    /// example, "{Width}x{depth}" becomes "300x600", while an unknown placeholder such as "{Grade}"
    /// stays as written.
    /// </summary>
    public string PreviewResult
    {
        get
        {
            var result = _namingConvention;
            foreach (var kv in _samples)
                result = result.Replace("{" + kv.Key + "}", kv.Value, StringComparison.OrdinalIgnoreCase);
            return result;
        }
    }

    public event PropertyChangedEventHandler? PropertyChanged;
    private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? name = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}
