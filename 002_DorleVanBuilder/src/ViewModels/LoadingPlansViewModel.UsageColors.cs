using System.Windows.Media;

namespace DorleVan.Builder.ViewModels;

public partial class LoadingPlansViewModel
{
    private static readonly Color UnassignedColor = Color.FromRgb(128, 128, 128);

    private static readonly Color[] UsagePalette =
    {
        Color.FromRgb(43, 156, 255), Color.FromRgb(91, 168, 92), Color.FromRgb(214, 137, 16), Color.FromRgb(192, 57, 43),
        Color.FromRgb(142, 68, 173), Color.FromRgb(22, 160, 133), Color.FromRgb(241, 196, 15), Color.FromRgb(231, 76, 60),
        Color.FromRgb(52, 152, 219), Color.FromRgb(155, 89, 182), Color.FromRgb(26, 188, 156), Color.FromRgb(230, 126, 34),
    };

    /// <summary>
    /// The plan colour of a slab usage; "Unassigned" is grey. The palette index is an FNV-1a hash
    /// of the name (string.GetHashCode changes from run to run), so a usage keeps its colour.
    /// </summary>
    public static Color GetUsageColor(string usageName)
    {
        if (usageName == "Unassigned") return UnassignedColor;
        uint hash = 2166136261;
        foreach (char c in usageName)
            hash = (hash ^ c) * 16777619;
        return UsagePalette[hash % (uint)UsagePalette.Length];
    }
}
