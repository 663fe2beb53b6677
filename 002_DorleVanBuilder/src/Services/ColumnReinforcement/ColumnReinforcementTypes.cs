namespace DorleVan.Builder.Services.ColumnReinforcement;

/// <summary>The section a rectangular design is made for; a square one takes the width for both sides.</summary>
public enum ColumnReinforcementShape
{
    Rectangular,
    Square,
}

/// <summary>
/// How the intermediate bars that need restraint are tied: Nearest links each such bar with its
/// restrained neighbour on the same face, Mirror with the bar mirrored about the face's middle.
/// </summary>
public enum InternalLinksPairingMode
{
    Nearest,
    Mirror,
}

/// <summary>The face a link layout is for: Horizontal across the width, Vertical across the depth.</summary>
public enum LinkDirection
{
    Horizontal,
    Vertical,
}

/// <summary>One rectangular design request (sizes in mm, ratio as a decimal).</summary>
public sealed class ColumnReinforcementInput
{
    public ColumnReinforcementShape Shape { get; init; }
    public double WidthMm { get; init; }
    public double DepthMm { get; init; }
    public double ReinforcementRatioDecimal { get; init; }
    public double CoverMm { get; init; }
    public double? TieDiameterMm { get; init; }
    public IReadOnlyList<BarSizeDefinition> AvailableMainBarSizes { get; init; } = Array.Empty<BarSizeDefinition>();
    public InternalLinksPairingMode PairingMode { get; init; }
    public double MaxClearRestraintSpacingMm { get; init; }
    public ReinforcementLimits Limits { get; init; } = new();
}

/// <summary>
/// The outcome of a design search: up to three proposed options (best first), or the errors that
/// stopped it; SearchCompleted is false when a limit cut the search short.
/// </summary>
public sealed class ReinforcementResult
{
    public bool IsValid { get; init; }
    public bool SearchCompleted { get; init; }
    public double RequiredSteelAreaMm2 { get; init; }
    public double GrossConcreteAreaMm2 { get; init; }
    public double NormalizedReinforcementRatio { get; init; }
    public IReadOnlyList<ColumnReinforcementOption> ProposedOptions { get; init; } = Array.Empty<ColumnReinforcementOption>();
    public IReadOnlyList<string> RejectedCandidateSummary { get; init; } = Array.Empty<string>();
    public IReadOnlyList<string> Warnings { get; init; } = Array.Empty<string>();
    public IReadOnlyList<string> Errors { get; init; } = Array.Empty<string>();
}

/// <summary>
/// The bars along one face (centres measured from the face's start, in mm), their spacing and the
/// internal links that restrain its intermediate bars.
/// </summary>
public sealed class LinkLayout
{
    public IReadOnlyList<double> BarPositionsMm { get; init; } = Array.Empty<double>();
    public double CenterSpacingMm { get; init; }
    public double ClearSpacingMm { get; init; }
    public IReadOnlyList<InternalLink> Links { get; init; } = Array.Empty<InternalLink>();
}

/// <summary>
/// A link across the section between two bars of a face (indices into its bar positions); a
/// self link (one leg) holds a single bar, so both indices are that bar.
/// </summary>
public sealed record InternalLink(int LeftBarIndex, int RightBarIndex, bool IsSelfLink);
