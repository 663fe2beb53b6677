namespace DorleVan.Builder.Models;

/// <summary>
/// Data transfer object for persisted PDF background state.
/// </summary>
/// <param name="IsLoaded">Whether a PDF is currently loaded.</param>
/// <param name="FilePath">The file path, may be null.</param>
/// <param name="PageNumber">The active page number.</param>
/// <param name="OriginX">X origin of the background.</param>
/// <param name="OriginY">Y origin of the background.</param>
/// <param name="ScaleX">Horizontal scale multiplier.</param>
/// <param name="ScaleY">Vertical scale multiplier.</param>
/// <param name="Rotation">Rotation of the background.</param>
/// <param name="Opacity">Opacity value.</param>
/// <param name="IsVisible">Whether the background is shown in the workspace.</param>
/// <param name="SnapEnabled">Whether snap-to-PDF is active.</param>
/// <param name="QualityMode">The render quality mode.</param>
/// <param name="RenderDpi">The DPI used to render the PDF.</param>
public record PdfBackgroundStateDto(bool IsLoaded, string? FilePath, int PageNumber, double OriginX, double OriginY,
    double ScaleX, double ScaleY, double Rotation, double Opacity, bool IsVisible, bool SnapEnabled,
    int QualityMode, int RenderDpi);
