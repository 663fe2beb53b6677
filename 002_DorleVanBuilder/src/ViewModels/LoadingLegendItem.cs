using System.Windows.Media;

namespace DorleVan.Builder.ViewModels;

// Single entry in the Loading Plans legend.
public record LoadingLegendItem(string UsageName, SolidColorBrush ColorBrush, int SlabCount)
{
    /// <summary>
    /// Two spaces separate name and count, e.g. "Office  (3)".
    /// </summary>
    public string DisplayText => $"{UsageName}  ({SlabCount})";
}
