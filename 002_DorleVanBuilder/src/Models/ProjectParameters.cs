namespace DorleVan.Builder.Models;

/// <summary>
/// Project-wide parameters, edited in place by the parameter, pier/spandrel and reinforcement
/// ratio pages. The defaults are those of <see cref="ProjectParamsDto"/> and of a new project.
/// </summary>
public class ProjectParameters
{
    public string ProjectName { get; set; } = string.Empty;
    public string ProjectLocation { get; set; } = string.Empty;
    public string Units { get; set; } = "N, mm, C";
    public string DesignCode { get; set; } = "ACI 318-19";
    public string AnalysisCode { get; set; } = string.Empty;
    public string PDeltaOption { get; set; } = "No";
    public int NumberOfModes { get; set; } = 12;
    public string SiteClass { get; set; } = string.Empty;
    public string SeismicDesignCategory { get; set; } = string.Empty;
    public string WindExposure { get; set; } = string.Empty;
    public string Notes { get; set; } = string.Empty;
    public string PierSpandrelLabel { get; set; } = "Auto Label";
    public double ColumnsReinfRatioPct { get; set; } = 1.0;
    public double WallsReinfRatioPct { get; set; } = 0.25;
    public double SlabsReinfRatioPct { get; set; } = 0.18;
}
