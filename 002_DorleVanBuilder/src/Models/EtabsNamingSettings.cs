using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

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

/// <summary>
/// The naming template of one ETABS section type.
/// </summary>
public class EtabsNamingTemplate
{
    public string SectionType { get; init; } = string.Empty;
    public string Template { get; set; } = string.Empty;
}

/// <summary>
/// The ETABS section naming templates, one per section type of <see cref="EtabsNamingDefaults"/>.
/// </summary>
public class EtabsNamingSettings
{
    public ObservableCollection<EtabsNamingTemplate> Templates { get; } = new();

    /// <summary>
    /// Settings holding every default template.
    /// </summary>
    public static EtabsNamingSettings CreateDefaults()
    {
        var settings = new EtabsNamingSettings();
        foreach (var (sectionType, template) in EtabsNamingDefaults.All)
            settings.Templates.Add(new EtabsNamingTemplate { SectionType = sectionType, Template = template });
        return settings;
    }

    /// <summary>
    /// The template of the section type (matched ignoring case), or null when it has none or a
    /// blank one, so callers fall back to <see cref="EtabsNamingDefaults.Get"/>.
    /// </summary>
    public string? GetTemplate(string sectionType)
    {
        var template = Templates.FirstOrDefault(t => string.Equals(t.SectionType, sectionType, StringComparison.OrdinalIgnoreCase))?.Template;
        return string.IsNullOrWhiteSpace(template) ? null : template;
    }
}

/// <summary>
/// The default section name template of each ETABS section type. Section names follow the pattern
/// of the element mappers ("VCOL-300X600", "VCOL-DIA450", "VWALL-200", "VRWALL-250",
/// "VSLABFD-200"); {Width}, {Depth}, {Diameter} and {Thickness} stand for the section's sizes in
/// whole millimetres.
/// </summary>
public static class EtabsNamingDefaults
{
    public static readonly IReadOnlyList<(string SectionType, string Template)> All = new[]
    {
        ("Column - Rectangular", "VCOL-{Width}X{Depth}"),
        ("Column - Square", "VCOL-{Width}X{Depth}"),
        ("Column - Circular", "VCOL-DIA{Diameter}"),
        ("Beam", "VBEAM-{Width}X{Depth}"),
        ("Wall", "VWALL-{Thickness}"),
        ("Retaining Wall", "VRWALL-{Thickness}"),
        ("RC Slab", "VSLABFD-{Thickness}"),
        ("PT Slab", "VSLABPT-{Thickness}"),
    };

    /// <summary>
    /// The default template of the section type (matched ignoring case), or an empty string for an
    /// unknown type.
    /// </summary>
    public static string Get(string sectionType) =>
        All.FirstOrDefault(d => string.Equals(d.SectionType, sectionType, StringComparison.OrdinalIgnoreCase)).Template ?? string.Empty;
}
