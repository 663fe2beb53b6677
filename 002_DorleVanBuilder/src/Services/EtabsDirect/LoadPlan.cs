namespace DorleVan.Builder.Services.EtabsDirect;

/// <summary>A load pattern to add: its ETABS type code (an eLoadPatternType value) and self-weight multiplier.</summary>
public sealed record PatternPlan(string Name, int EtabsTypeCode, double SelfWtMult, bool IsQuake);

/// <summary>A linear static case that applies one pattern at a scale factor.</summary>
public sealed record CasePlan(string CaseName, string PatternName, double ScaleFactor);

/// <summary>The load patterns and cases EtabsLoadWriter.BuildLoadPlan plans, one case per pattern.</summary>
public sealed class LoadPlan
{
    public IReadOnlyList<PatternPlan> Patterns { get; init; } = Array.Empty<PatternPlan>();
    public IReadOnlyList<CasePlan> Cases { get; init; } = Array.Empty<CasePlan>();
    public List<string> PlanWarnings { get; } = new();
    public List<string> PlanErrors { get; } = new();
}

/// <summary>
/// Outcome of writing a LoadPlan. WrittenPatternNames lists the patterns that exist in the model
/// afterwards (added or already there); the later load steps only use those.
/// </summary>
public sealed class LoadResult
{
    public bool Success { get; set; }
    public bool Blocked { get; set; }
    public string SafetyStatus { get; set; } = string.Empty;
    public int PatternsAttempted { get; set; }
    public int PatternsSucceeded { get; set; }
    public int PatternsSkipped { get; set; }
    public int PatternsFailed { get; set; }
    public int CasesAttempted { get; set; }
    public int CasesSucceeded { get; set; }
    public int CasesSkipped { get; set; }
    public int CasesFailed { get; set; }
    public List<string> WrittenPatternNames { get; } = new();
    public List<string> Warnings { get; } = new();
    public List<string> Errors { get; } = new();
    public List<string> LogEntries { get; } = new();
    public string ReportText { get; set; } = string.Empty;
}
