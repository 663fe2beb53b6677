namespace DorleVan.Builder.Views.ColumnReinforcement;

/// <summary>Section bounds in mm.</summary>
public readonly record struct SectionRect(double Xmm, double Ymm, double WidthMm, double DepthMm);

/// <summary>Rebar marker position in section coordinates (mm).</summary>
public readonly record struct BarMarker(double Xmm, double Ymm, double DiameterMm);

/// <summary>Link rectangle and placement (mm).</summary>
public readonly record struct LinkRect(
    double Xmm,
    double Ymm,
    double WidthMm,
    double DepthMm,
    bool IsSelf
);
