/*
 * Designs single-ring main bar layouts for a circular column. After input checks, it dedupes the
 * bar sizes. For each size it asks ReinforcementCalculator.BuildCircularOption for rising bar
 * counts, starting at its minimum, and keeps the first count whose steel meets the requirement. It
 * then ranks the kept options and renumbers them.
 */
namespace DorleVan.Builder.Services.ColumnReinforcement;

/// <summary>
/// Design options for a circular column: for each main bar size, the fewest bars on one ring that
/// provide the required steel; up to three sizes, least excess steel first.
/// </summary>
public static class CircularReinforcementDesigner
{
    /// <summary>
    /// Tolerance in mm² added to the excess, so a provided area equal to the required one still
    /// counts despite floating-point rounding.
    /// </summary>
    private const double AreaSlackMm2 = 1e-9;

    public static ReinforcementResult DesignCircularColumn(
        double diameterMm,
        double reinforcementRatioDecimal,
        double coverMm,
        double? tieDiameterMm,
        IReadOnlyList<BarSizeDefinition> barSizes)
    {
        // A missing tie returns at once with only this error, so the other input errors are not
        // reported until a tie is chosen.
        if (tieDiameterMm is not double tie)
        {
            return new ReinforcementResult
            {
                IsValid = false,
                Errors = new[] { ColumnReinforcementCalculationMessages.TieDiameterRequired },
            };
        }

        var errors = new List<string>();
        if (diameterMm <= 0) errors.Add(ColumnReinforcementCalculationMessages.WidthMustBePositive);
        if (reinforcementRatioDecimal <= 0) errors.Add(ColumnReinforcementCalculationMessages.RatioMustBePositive);
        if (coverMm < 0) errors.Add(ColumnReinforcementCalculationMessages.CoverMustBeNonNegative);
        if (tie <= 0) errors.Add(ColumnReinforcementCalculationMessages.TieDiameterMustBePositive);
        // Null sizes and sizes with a diameter of 0 or less are dropped. Of several sizes with
        // equal diameter the first is kept, and the rest are ordered by ascending diameter.
        var sizes = (barSizes ?? Array.Empty<BarSizeDefinition>())
            .Where(s => s is not null && s.DiameterMm > 0)
            .GroupBy(s => s.DiameterMm).Select(g => g.First())
            .OrderBy(s => s.DiameterMm)
            .ToList();
        if (sizes.Count == 0) errors.Add(ColumnReinforcementCalculationMessages.NoMainBarSizes);
        if (errors.Count > 0)
            return new ReinforcementResult { IsValid = false, Errors = errors };

        // Example: a diameter of 400 mm gives π·400²/4 ≈ 125 664 mm²; at a ratio of 0.01 the
        // required steel is about 1 257 mm².
        double grossArea = Math.PI * diameterMm * diameterMm / 4.0;
        var found = new List<ColumnReinforcementOption>();
        foreach (var size in sizes)
        {
            // Counts rise until the steel suffices; a count that no longer fits the ring ends the size.
            // The slack keeps an exact match from failing on rounding.
            for (int count = ReinforcementCalculator.MinCircularBars; ; count++)
            {
                var r = ReinforcementCalculator.BuildCircularOption(size, count, diameterMm, coverMm, tie, reinforcementRatioDecimal);
                // An invalid option means this count no longer fits, so the size contributes
                // nothing.
                if (!r.IsValid) break;
                if (r.Option!.SteelAreaExcessMm2 + AreaSlackMm2 >= 0) { found.Add(r.Option); break; }
            }
        }

        // Ranks by least excess steel, then fewest bars. The first three are renumbered 1 to 3,
        // and the with-expression leaves the found options unchanged.
        var proposed = found
            .OrderBy(o => o.SteelAreaExcessMm2)
            .ThenBy(o => o.TotalBarCount)
            .Take(3)
            .Select((o, i) => o with { OptionNumber = i + 1 })
            .ToList();

        return new ReinforcementResult
        {
            IsValid = true,
            SearchCompleted = true,
            RequiredSteelAreaMm2 = reinforcementRatioDecimal * grossArea,
            GrossConcreteAreaMm2 = grossArea,
            NormalizedReinforcementRatio = reinforcementRatioDecimal,
            ProposedOptions = proposed,
            Warnings = proposed.Count == 0
                ? new[] { ColumnReinforcementCalculationMessages.NoOptionIsFeasibleWithSelectedConstraintsPrefix + ColumnReinforcementCalculationMessages.WhyNoLayoutsSatisfiedAllConstraints }
                : Array.Empty<string>(),
        };
    }
}
