namespace DorleVan.Builder.Models;

/// <summary>
/// The PDF underlay of the plans as last shown, kept so that it can be saved and restored. A page
/// number counts from 1.
/// </summary>
public class PdfBackgroundState
{
    public const double DefaultOpacity = 0.6;
    public const int DefaultRenderDpi = 300;

    public bool IsLoaded { get; set; }
    public string? FilePath { get; set; }
    public int PageNumber { get; set; } = 1;
    public double OriginX { get; set; }
    public double OriginY { get; set; }
    public double ScaleX { get; set; } = 1.0;
    public double ScaleY { get; set; } = 1.0;
    public double Rotation { get; set; }
    public double Opacity { get; set; } = DefaultOpacity;
    public bool IsVisible { get; set; } = true;
    public bool SnapEnabled { get; set; }
    public int QualityMode { get; set; }
    public int RenderDpi { get; set; } = DefaultRenderDpi;

    /// <summary>
    /// Forgets the PDF: every field returns to its default.
    /// </summary>
    public void Reset()
    {
        IsLoaded = false; FilePath = null; PageNumber = 1;
        OriginX = 0; OriginY = 0; ScaleX = 1.0; ScaleY = 1.0; Rotation = 0;
        Opacity = DefaultOpacity; IsVisible = true; SnapEnabled = false;
        QualityMode = 0; RenderDpi = DefaultRenderDpi;
    }
}
