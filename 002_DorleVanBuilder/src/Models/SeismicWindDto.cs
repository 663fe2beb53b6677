/*
 * Carries one set of seismic and wind load settings as an immutable positional record with value
 * equality. Thirteen values are required, and the rest are optional and default to null.
 */
namespace DorleVan.Builder.Models;

/// <summary>
/// The record itself does no checks, so values are taken as given. C# requires optional parameters
/// to follow the required ones, so a new required value must go before SeismicCode. Callers that
/// pass arguments by position depend on this order. A nullable optional keeps "not supplied" apart
/// from false or zero.
/// </summary>
public record SeismicWindDto(
    string    SeismicDesignCategory,
    string    SiteClass,
    double    SeismicImportanceFactor,
    double    R,
    double    Ss,
    double    S1,
    double    SDS,
    double    SD1,
    double    BasicWindSpeed,
    string    WindExposureCategory,
    double    WindImportanceFactor,
    double    TopographicFactor,
    double    DirectionalityFactor,
    string?   SeismicCode                 = null,
    string?   SeismicDirection            = null,
    double?   EccentricityRatio           = null,
    bool?     OverwriteEccentricities     = null,
    string?   TimePeriodOption            = null,
    string?   CtXOption                   = null,
    double?   UserDefinedPeriod           = null,
    string?   TopStoryForSeismic          = null,
    string?   BottomStoryForSeismic       = null,
    double?   LongPeriodTransitionPeriod  = null,
    double?   SiteCoefficientFa           = null,
    double?   SiteCoefficientFv           = null,
    double?   SystemOverstrength          = null,
    double?   DeflectionAmplification     = null,
    string?   WindCode                    = null,
    double?   GroundElevationFactor       = null,
    double?   GustFactor                  = null,
    string?   WindTopStory                = null,
    string?   WindBottomStory             = null,
    bool?     IncludeParapet              = null,
    double?   ParapetHeightM              = null,
    double?   WindSpeedMph                = null,
    bool?     SeismicDirXDir              = null,
    bool?     SeismicDirXDirPlusEcc       = null,
    bool?     SeismicDirXDirMinusEcc      = null,
    bool?     SeismicDirYDir              = null,
    bool?     SeismicDirYDirPlusEcc       = null,
    bool?     SeismicDirYDirMinusEcc      = null
);
