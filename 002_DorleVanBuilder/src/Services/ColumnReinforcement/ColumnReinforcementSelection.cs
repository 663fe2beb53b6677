namespace DorleVan.Builder.Services.ColumnReinforcement;

/// <summary>
/// The main-bar decision for one column, keyed by its store id. <see cref="IsValid"/> is
/// false when no arrangement was available — callers treat that exactly like a missing lookup key.
/// </summary>
public sealed record ReinforcementDesign(
    bool IsCircular,
    string MainBarId,
    double MainBarDiameterMm,
    int TotalBarCount,
    int BarsAlongWidth,
    int BarsAlongDepth,
    string? TieBarId,
    double? TieDiameterMm,
    double ActualRatio,
    bool IsValid)
{
    /// <summary>
    /// IsValid is false and the counts are zero. Callers must test IsValid, not the counts.
    /// </summary>
    public static readonly ReinforcementDesign Empty =
        new(false, StringLookup.Resolve(ConstantTables.ByteTable107.Bytes, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01), 0, 0, 0, 0, null, null, 0, false);

    /// <summary>
    /// A null option gives Empty, so a rebuild with no option reads as invalid. Tie id and diameter
    /// come from the arguments, not the option.
    /// </summary>
    public static ReinforcementDesign FromOption(
        ColumnReinforcementOption? option, string tieBarId, double? keyTieDiameterMm)
        => option is not null
            ? new(option.IsCircular, option.MainBarSizeId, option.MainBarDiameterMm, option.TotalBarCount, option.BarsAlongWidth, option.BarsAlongDepth, tieBarId, keyTieDiameterMm, option.ActualReinforcementRatio, true)
            : Empty;
}

/// <summary>
/// Resolves one column's reinforcement decision: the stored option when it is valid, else a rebuild —
/// circular through its own designer, rectangular through the calculator at the recorded level,
/// or level 1 (options[0]) when no level was recorded.
/// </summary>
public static class ReinforcementSelector
{
    public static ReinforcementDesign SelectReinforcement(
        string storeId,
        ColumnReinforcementShape shape,
        double width,
        double depth,
        bool useCircular,
        IReadOnlyDictionary<string, ReinforcementDesign> options,
        IReadOnlyDictionary<string, int> levelsByStoreId,
        IReadOnlyList<BarSizeDefinition> barSizes,
        double ratioPct,
        double coverMm,
        string fallbackTieBarId,
        double? fallbackTieDiameterMm)
    {
        // A stored design is reused only when valid. Only a missing tie diameter is filled, from
        // the fallback.
        if (options.TryGetValue(storeId, out var verified) && verified.IsValid)
        {
            return verified.TieDiameterMm is not null
                ? verified
                : verified with { TieDiameterMm = fallbackTieDiameterMm };
        }

        ColumnReinforcementOption? option;
        if (useCircular)
        {
            // The circular path uses width alone and ignores depth and any recorded level. The
            // ratio is passed as a decimal here, e.g. 1 % becomes 0.01, while the rectangular path
            // takes the percentage.
            var result = CircularReinforcementDesigner.DesignCircularColumn(
                width,
                ratioPct / 100.0,
                coverMm,
                fallbackTieDiameterMm,
                barSizes);
            option = result.ProposedOptions.Count > 0 ? result.ProposedOptions[0] : null;
        }
        else
        {
            var input = ColumnDesignInputFactory.CreateInput(
                shape,
                width,
                depth,
                ratioPct,
                coverMm,
                fallbackTieDiameterMm,
                barSizes);
            var result = ColumnReinforcementCalculator.BuildDesignOptions(input);
            // Levels are 1-based, and no recorded level means level 1. Out of range, e.g. 0, or 5
            // with three options, falls back to the first option. No options gives null.
            var level = levelsByStoreId.TryGetValue(storeId, out var recorded) ? recorded : 1;
            option = level < 1 || level > result.ProposedOptions.Count
                ? (result.ProposedOptions.Count > 0 ? result.ProposedOptions[0] : null)
                : result.ProposedOptions[level - 1];
        }

        return ReinforcementDesign.FromOption(option, fallbackTieBarId, fallbackTieDiameterMm);
    }
}
