using System.Collections.Generic;

namespace DorleVan.Builder.Models;

/// <summary>
/// Which drawings the Revit side creates. All are on by default.
/// </summary>
public class DrawingOutputSettings
{
    public bool CreateStructuralFramingPlans { get; set; } = true;
    public bool CreateLoadingPlans { get; set; } = true;
    public bool CreateColumnsAndAxesPlans { get; set; } = true;
    public bool CreateColumnSchedule { get; set; } = true;
    public bool CreateSections { get; set; } = true;
}

/// <summary>
/// The export choices, edited in place. The defaults are those a new project resets to: export to
/// Revit with every element kind, and to ETABS with everything but loads.
/// </summary>
public class ExportSettings
{
    public bool ExportToRevit { get; set; } = true;
    public bool ExportToEtabs { get; set; }
    public bool IncludeLevels { get; set; } = true;
    public bool IncludeDefinedGrids { get; set; } = true;
    public bool IncludeUserGrids { get; set; } = true;
    public bool IncludeColumns { get; set; } = true;
    public bool IncludeBeams { get; set; } = true;
    public bool IncludeWalls { get; set; } = true;
    public bool IncludeRetainingWalls { get; set; } = true;
    public bool IncludeSlabs { get; set; } = true;
    public bool IncludeOpenings { get; set; } = true;
    public bool IncludeFoundations { get; set; } = true;
    public bool IncludePiles { get; set; } = true;
    public bool EtabsStories { get; set; } = true;
    public bool EtabsGrids { get; set; } = true;
    public bool EtabsSectionDefinitions { get; set; } = true;
    public bool EtabsMaterials { get; set; } = true;
    public bool EtabsGeometry { get; set; } = true;
    public bool EtabsLoadPatternsAndCases { get; set; }
    public bool EtabsLoadCombinations { get; set; }
    public bool EtabsLineLoads { get; set; }
    public bool EtabsAreaLoads { get; set; }
    public bool EtabsModelSettings { get; set; } = true;
    public bool RunHealthCheckBeforeExport { get; set; }
    public bool RunEtabsChecksBeforeExport { get; set; }
    public bool StopOnCriticalErrors { get; set; }
    public string RevitOutputPath { get; set; } = string.Empty;
    public string EtabsTemplatePath { get; set; } = string.Empty;
    public string EtabsOutputPath { get; set; } = string.Empty;
    public DrawingOutputSettings DrawingOutput { get; } = new();
}

/// <summary>
/// The setup of one drawing output type: off by default, for all levels.
/// </summary>
public class DrawingOutputDefinition
{
    public DrawingOutputType Type { get; init; }
    public bool Enabled { get; set; }
    public bool AllLevels { get; set; } = true;
    public List<string> SelectedLevelNames { get; } = new();
    public string ViewNamePrefix { get; set; } = string.Empty;
    public string SheetGroup { get; set; } = string.Empty;
    public string Notes { get; set; } = string.Empty;
}
