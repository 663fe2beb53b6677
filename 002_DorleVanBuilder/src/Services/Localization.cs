namespace DorleVan.Builder.Services;

/// <summary>
/// The program's interface texts by key (English). Only the CAD import report asks for them so far.
/// </summary>
public static class Localization
{
    public enum S
    {
        CadNoUnsupported,
        SepComma,
        CadSummaryFunctional,
        CadSummaryVisual,
        CadSummarySimplified,
        CadSummaryUnsupported,
        CadEntityTypes,
        CadSummaryMalformed,
        CadImportPartial,
    }

    public static string Translate(S key) => key switch
    {
        S.CadNoUnsupported => "none",
        S.SepComma => ", ",
        S.CadSummaryFunctional => "functional",
        S.CadSummaryVisual => "visual",
        S.CadSummarySimplified => "simplified",
        S.CadSummaryUnsupported => "unsupported",
        S.CadEntityTypes => "entity types",
        S.CadSummaryMalformed => "malformed",
        S.CadImportPartial => "(partial import: size limit reached)",
        _ => key.ToString(),
    };
}
