namespace DorleVan.Builder.Services.ColumnReinforcement;

/// <summary>How a column section's main bars are arranged: equal counts per face, or by side length.</summary>
public enum ColumnReinforcementShape
{
    Rectangular,
    Square,
}

/// <summary>
/// Everything <see cref="ColumnReinforcementCalculator.BuildDesignOptions"/> needs for one rectangular
/// or square section (sizes in mm; the ratio as a decimal, 0.01 for 1 %).
/// </summary>
public sealed class ColumnReinforcementInput
{
    public ColumnReinforcementShape Shape { get; init; }
    public double WidthMm { get; init; }
    /// <summary>Ignored for a square section, which uses the width twice.</summary>
    public double DepthMm { get; init; }
    public double ReinforcementRatioDecimal { get; init; }
    public double CoverMm { get; init; }
    /// <summary>The perimeter tie (link) diameter; null means no tie bar was chosen.</summary>
    public double? TieDiameterMm { get; init; }
    public IReadOnlyList<BarSizeDefinition> AvailableMainBarSizes { get; init; } = Array.Empty<BarSizeDefinition>();
    public InternalLinksPairingMode PairingMode { get; init; }
    public double MaxClearRestraintSpacingMm { get; init; }
    public ReinforcementLimits Limits { get; init; } = new();
}

/// <summary>
/// The outcome of a design search: up to three proposed options when valid, else the input errors.
/// A valid but incomplete search (a limit was hit) carries a warning instead of options.
/// </summary>
public sealed class ReinforcementResult
{
    public bool IsValid { get; init; }
    public bool SearchCompleted { get; init; }
    public double RequiredSteelAreaMm2 { get; init; }
    public double GrossConcreteAreaMm2 { get; init; }
    public double NormalizedReinforcementRatio { get; init; }
    public IReadOnlyList<ColumnReinforcementOption> ProposedOptions { get; init; } = Array.Empty<ColumnReinforcementOption>();
    /// <summary>One line per distinct rejection reason, with its count.</summary>
    public IReadOnlyList<string> RejectedCandidateSummary { get; init; } = Array.Empty<string>();
    public IReadOnlyList<string> Warnings { get; init; } = Array.Empty<string>();
    public IReadOnlyList<string> Errors { get; init; } = Array.Empty<string>();
}

/// <summary>The texts of the design search's errors, warnings, rejection reasons and option status.</summary>
public static class ColumnReinforcementCalculationMessages
{
    public const string TieDiameterRequired = "A tie bar must be chosen before options can be designed.";
    public const string WidthMustBePositive = "Column width must be greater than zero.";
    public const string DepthMustBePositive = "Column depth must be greater than zero.";
    public const string RatioMustBePositive = "The reinforcement ratio must be greater than zero.";
    public const string RatioMustBeLessThanOne = "The reinforcement ratio must be less than 1 (as a decimal); got ";
    public const string CoverMustBeNonNegative = "Cover must not be negative.";
    public const string TieDiameterMustBePositive = "The tie bar diameter must be greater than zero.";
    public const string NoMainBarSizes = "No main bar sizes are available.";
    public const string SizeCannotFitRectangularPerimeterPrefix = "Bar size ";
    public const string CannotFitRectangularPerimeterSuffix = " cannot fit two bars on each face of the section.";
    public const string SearchBlockedMaxFacePrefix = "Search stopped: up to ";
    public const string SearchBlockedMaxFaceMiddle = " bars would fit on one face, more than the limit of ";
    public const string SearchBlockedMaxFaceSuffix = ".";
    public const string SearchBlockedEnumerationPrefix = "Search stopped: ";
    public const string SearchBlockedEnumerationMiddle = " arrangements would be tried, more than the limit of ";
    public const string SearchBlockedEnumerationSuffix = ".";
    public const string RejectProvidedBelowRequired = "Provided steel is below the required area";
    public const string RejectNonSymmetricArrangementOnSquareSection = "A square section needs the same bar count on each face";
    public const string RejectNxBelowNyOnWiderThanDeep = "A section wider than deep needs more bars along the width";
    public const string RejectNyBelowNxOnOtherOrientationSignalsSwap = "A section deeper than wide needs more bars along the depth";
    public const string RejectNegativeCenterSpacingInternalLinkLayout = "Bars would overlap on a face";
    public const string ValidTypeAOptionStatus = "Valid";
    public const string NoOptionIsFeasibleWithSelectedConstraintsPrefix = "No option is feasible with the selected constraints: ";
    public const string WhyNoMainBarCandidateSizesRemain = "no main bar size fits the section.";
    public const string WhyNoLayoutsSatisfiedAllConstraints = "no layout satisfied all constraints.";
}
