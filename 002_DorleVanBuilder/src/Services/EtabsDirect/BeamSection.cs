namespace DorleVan.Builder.Services.EtabsDirect;

/// <summary>Rectangular concrete beam section.</summary>
public sealed record BeamSection(
    string Name,
    double WidthMm,
    double DepthMm,
    string EtabsMaterialName,
    double[] FrameModifiers);
