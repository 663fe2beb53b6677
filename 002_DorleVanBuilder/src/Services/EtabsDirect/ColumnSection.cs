using DorleVan.Builder.Services.ColumnReinforcement;

namespace DorleVan.Builder.Services.EtabsDirect;

/// <summary>Rectangular or circular concrete column section.</summary>
public sealed record ColumnSection(
    string Name,
    bool IsCircular,
    double WidthMm,
    double DepthMm,
    double DiameterMm,
    string EtabsMaterialName,
    double[] FrameModifiers,
    ReinforcementDesign? Reinforcement = null);
