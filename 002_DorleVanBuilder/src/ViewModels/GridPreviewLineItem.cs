namespace DorleVan.Builder.ViewModels;

/// <summary>
/// A grid line's geometry in display coordinates plus where its name bubbles sit.
/// </summary>
public sealed record GridPreviewLineItem(
    string Name,
    double X1, double Y1,
    double X2, double Y2,
    double Bubble1Left, double Bubble1Top,
    double Bubble2Left, double Bubble2Top);
