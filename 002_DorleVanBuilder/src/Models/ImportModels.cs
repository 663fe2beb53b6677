/*
 * Declares two immutable positional records that carry export options and base-restraint options
 * as plain data. Neither holds logic, so any checking or use of the flags and paths happens in the
 * code that builds or reads them.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using DorleVan.Builder.Services;
using UglyToad.PdfPig.Geometry;

namespace DorleVan.Builder.Models {
    /// <summary>
    /// Value equality compares all 29 parameters. Callers build it by position, so reordering or
    /// inserting a flag silently shifts arguments. Change one option with a with-expression.
    /// </summary>
    public record ExportSettingsDto(
        bool ExportToRevit, bool ExportToEtabs,
        bool IncludeLevels, bool IncludeDefinedGrids, bool IncludeUserGrids,
        bool IncludeColumns, bool IncludeBeams, bool IncludeWalls, bool IncludeRetainingWalls,
        bool IncludeSlabs, bool IncludeOpenings, bool IncludeFoundations, bool IncludePiles,
        bool EtabsStories, bool EtabsGrids, bool EtabsSectionDefinitions, bool EtabsMaterials,
        bool EtabsGeometry, bool EtabsLoadPatternsAndCases, bool EtabsLoadCombinations,
        bool EtabsLineLoads, bool EtabsAreaLoads, bool EtabsModelSettings,
        bool RunHealthCheckBeforeExport, bool RunEtabsChecksBeforeExport, bool StopOnCriticalErrors,
        string RevitOutputPath, string EtabsTemplatePath, string EtabsOutputPath
    );

    /// <summary>
    /// The six flags UX to RZ are stored independently of SelectedPreset. Nothing here keeps them
    /// consistent with the named preset.
    /// </summary>
    public record BaseRestraintSettingsDto(
        string SelectedPreset,
        bool UX, bool UY, bool UZ,
        bool RX, bool RY, bool RZ
    );
}
