namespace DorleVan.Builder.Services.EtabsDirect
{
    /// <summary>
    /// Summary result from a connection + model probe against ETABS.
    /// </summary>
    internal sealed record ModelSummary(
        bool? ModelIsLocked,
        string? ModelFilepath,
        string? ProgramVersion,
        int StoryCount,
        string[] StoryNames,
        int FrameObjCount,
        int AreaObjCount,
        int PointObjCount,
        bool StatusVerified);

    /// <summary>
    /// Model probe result together with the connection it came from and a text report.
    /// </summary>
    public record ModelReport(
        EtabsOpenResult? Connection,
        bool? ModelIsLocked,
        string? ModelFilepath,
        string? ProgramVersion,
        int StoryCount,
        string[] StoryNames,
        int FrameObjCount,
        int AreaObjCount,
        int PointObjCount,
        bool StatusVerified,
        string? ReportText);
}
