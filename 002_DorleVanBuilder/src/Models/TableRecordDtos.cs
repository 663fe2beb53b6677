/*
 * Immutable positional records hold table rows that map builder elements to model and annotation
 * families, views, type naming conventions and parameters, plus one pile record.
 */
namespace DorleVan.Builder.Models;

/// <summary>
/// RevitType defaults to an empty string, so rows without a type can omit it.
/// </summary>
public record RevitModelFamilyDto(
    string BuilderElement,
    string RevitCategory,
    string FamilyName,
    string RevitType = "");

public record RevitAnnotFamilyDto(
    string AnnotationItem,
    string FamilyTypeName,
    string Notes);

public record RevitViewDto(
    string BuilderViewPurpose,
    string RevitViewType,
    string ViewTemplateName,
    string Scale,
    string Discipline,
    string DetailLevel,
    string Notes);

public record RevitTypeNamingConventionDto(
    string BuilderElement,
    string NamingConvention);

/// <summary>
/// Unit defaults to an empty string, so unitless parameters can leave it out.
/// </summary>
public record RevitParamDto(
    string BuilderElement,
    string BuilderProperty,
    string RevitParameterName,
    string Unit = "");

/// <summary>
/// Builder-style pile record. Diameter / Length are in MILLIMETRES.
/// </summary>
public record PileDto(
    string Id,
    double X,
    double Y,
    double DiameterMm,
    double LengthMm,
    string LevelName,
    string MaterialName);
