namespace DorleVan.Builder.Models;

/// <summary>
/// ETABS naming template for a section type.
/// </summary>
public record EtabsNamingTemplateDto(string SectionType, string Template);

/// <summary>
/// Defaults label core walls like C1-W1 and shear walls like W1; custom patterns fill the {Core}
/// and {Wall} placeholders.
/// </summary>
public record WallLabelNamingSettingsDto(
    string CoreWallConvention = "C1-W1",
    string CoreWallCustomPattern = "C{Core}-W{Wall}",
    string ShearWallConvention = "W1",
    string ShearWallCustomPattern = "W{Wall}",
    string? CoreNamePrefix = null,
    string? CoreSequenceType = null,
    string? CoreWallSeparator = null,
    string? CoreWallNamePrefix = null,
    string? CoreWallSequenceType = null,
    string? ShearWallNamePrefix = null,
    string? ShearWallSequenceType = null);
