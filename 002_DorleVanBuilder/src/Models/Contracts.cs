namespace DorleVan.Builder.Models
{
    // 1. Rebar Size
    public record RebarSizeDto(
        string BarId,
        double BarArea,
        double BarDiameter,
        bool? CanBeUsedAsMainBar = null,
        bool? CanBeUsedAsTie = null
    );

    // 2. Column Group Solution
    public record ColumnGroupSolutionDto(
        string GroupKey,
        int SelectedSolution,
        string? GenerationSignature = null,
        string? MainBarId = null,
        double? MainBarDiameterMm = null,
        int? TotalBarCount = null,
        int? BarsAlongWidth = null,
        int? BarsAlongDepth = null,
        bool? IsCircular = null,
        string? TieBarId = null,
        double? ActualRatio = null,
        int? UserBarsWidth = null,
        int? UserBarsDepth = null,
        int? UserTotalBars = null,
        string? UserMainBarId = null
    );

    // 3. Column Group Record
    public record ColumnGroupRecordDto(
        string GroupKey,
        string Shape,
        double DimA,
        double DimB,
        string BaseLevelName,
        string TopLevelName,
        string GroupName,
        int GroupIndex
    );

    // 5. Load Pattern
    public record LoadPatternDto(
        string Name,
        string Type
    );
}
