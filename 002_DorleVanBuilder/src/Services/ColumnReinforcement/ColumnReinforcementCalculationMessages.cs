namespace DorleVan.Builder.Services.ColumnReinforcement;

/// <summary>The texts ColumnReinforcementCalculator reports; prefixes and suffixes wrap the values put between them.</summary>
public static class ColumnReinforcementCalculationMessages
{
    public const string TieDiameterRequired = "A tie diameter is required.";
    public const string WidthMustBePositive = "Column width must be greater than zero.";
    public const string DepthMustBePositive = "Column depth must be greater than zero.";
    public const string RatioMustBePositive = "The reinforcement ratio must be greater than zero.";
    public const string RatioMustBeLessThanOne = "The reinforcement ratio must be less than 1; it is ";
    public const string CoverMustBeNonNegative = "The cover must not be negative.";
    public const string TieDiameterMustBePositive = "The tie diameter must be greater than zero.";
    public const string NoMainBarSizes = "No main bar size is available.";
    public const string SizeCannotFitRectangularPerimeterPrefix = "Bar size ";
    public const string CannotFitRectangularPerimeterSuffix = " cannot fit two bars on each face";
    public const string SearchBlockedMaxFacePrefix = "Search stopped: a face could take ";
    public const string SearchBlockedMaxFaceMiddle = " bars, more than the limit of ";
    public const string SearchBlockedMaxFaceSuffix = " per face.";
    public const string SearchBlockedEnumerationPrefix = "Search stopped: ";
    public const string SearchBlockedEnumerationMiddle = " arrangements would be tried, more than the limit of ";
    public const string SearchBlockedEnumerationSuffix = ".";
    public const string RejectProvidedBelowRequired = "Provided steel below the required area";
    public const string RejectNonSymmetricArrangementOnSquareSection = "Unequal bar counts on a square section";
    public const string RejectNxBelowNyOnWiderThanDeep = "Width face has no more bars than the depth face on a section wider than deep";
    public const string RejectNyBelowNxOnOtherOrientationSignalsSwap = "Depth face has no more bars than the width face on a section deeper than wide";
    public const string RejectNegativeCenterSpacingInternalLinkLayout = "Bars overlap on a face";
    public const string ValidTypeAOptionStatus = "Valid";
    public const string NoOptionIsFeasibleWithSelectedConstraintsPrefix = "No option is feasible with the selected constraints: ";
    public const string WhyNoMainBarCandidateSizesRemain = "no main bar size fits the section.";
    public const string WhyNoLayoutsSatisfiedAllConstraints = "no bar layout satisfied all constraints.";
}
