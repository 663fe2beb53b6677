namespace DorleVan.Builder.Services.EtabsDirect;

/// <summary>
/// One vertical frame member as it will be drawn in ETABS, with its levels, position, cross-section
/// and the ETABS material, section and user names it maps to.
/// </summary>
public sealed record FrameMemberSpec(
    string DorleVanId,
    string? Label,
    string BottomLevelName,
    string TopLevelName,
    double BottomElevM,
    double TopElevM,
    double CenterXM,
    double CenterYM,
    bool IsCircular,
    bool IsSquare,
    double WidthMm,
    double DepthMm,
    double DiameterMm,
    double RotationDeg,
    string EtabsMaterialName,
    string EtabsSectionName,
    string EtabsUserName);
