/*
 * Builds a column reinforcement input from raw user values, turning the percentage into a decimal
 * ratio and fixing the internal-link pairing mode and the clear restraint spacing limit to
 * constants.
 */
namespace DorleVan.Builder.Services.ColumnReinforcement;

public static class ColumnDesignInputFactory
{
    public const double MaxClearRestraintSpacingMm = 150.0;

    public static ColumnReinforcementInput CreateInput(
        ColumnReinforcementShape shape,
        double widthMm,
        double depthMm,
        double percentReinforcement,
        double coverMm,
        double? tieDiameterMm,
        IReadOnlyList<BarSizeDefinition> availableMainBarSizes)
    {
        return new ColumnReinforcementInput
        {
            Shape = shape,
            WidthMm = widthMm,
            DepthMm = depthMm,
            ReinforcementRatioDecimal = percentReinforcement / 100.0,
            CoverMm = coverMm,
            TieDiameterMm = tieDiameterMm,
            AvailableMainBarSizes = availableMainBarSizes ?? Array.Empty<BarSizeDefinition>(),
            PairingMode = InternalLinksPairingMode.Nearest,
            MaxClearRestraintSpacingMm = MaxClearRestraintSpacingMm
        };
    }
}
