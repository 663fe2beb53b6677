/*
 * Positional records that hold Revit mapping and drawing output settings as plain data, with no
 * logic. The settings record groups three lists of naming, parameter and family entries.
 */
using DorleVan.Builder.Models;
using System.Collections.Generic;
using System.Text.Json;

namespace DorleVan.Builder.Services
{
    public record BuilderRevitParameterMappingExport(
        string Element,
        string Property,
        string RevitParameter,
        string Unit);

    public record BuilderRevitModelFamilyExport(
        string BuilderElement,
        string RevitCategory,
        string FamilyName,
        string RevitType);

    /// <summary>
    /// Record equality compares these lists by reference, so two instances with identical list
    /// contents are unequal unless they share the same list objects.
    /// </summary>
    public record BuilderRevitMappingSettingsExport(
        List<BuilderRevitNamingConventionExport> NamingConventions,
        List<BuilderRevitParameterMappingExport> ParameterMappings,
        List<BuilderRevitModelFamilyExport> ModelFamilies);

    public record BuilderRevitDrawingOutputSettingsExport(
        bool CreateStructuralFramingPlans,
        bool CreateLoadingPlans,
        bool CreateColumnsAndAxesPlans,
        bool CreateColumnSchedule,
        bool CreateSections);

    /// <summary>
    /// The three ratios are plain doubles with no range checks.
    /// </summary>
    public record BuilderRevitReinforcementRatioExport(
        double Columns,
        double Walls,
        double Slabs);

    /// <summary>
    /// Mode is a free string that nothing here restricts.
    /// </summary>
    public record BuilderRevitPierSpandrelExport(string Mode);
}
