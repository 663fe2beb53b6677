namespace DorleVan.Builder.Services.EtabsDirect;

/// <summary>Wall or slab section of a given thickness.</summary>
public sealed record AreaSection(
    string Name,
    string SectionType,
    double ThicknessMm,
    string EtabsMaterialName,
    double[] AreaModifiers);
