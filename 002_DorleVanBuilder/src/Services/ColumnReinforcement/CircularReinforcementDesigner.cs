using System.Globalization;

namespace DorleVan.Builder.Services.ColumnReinforcement;

/// <summary>
/// Proposes main bars for a circular column: for each bar size the fewest bars (at least
/// ReinforcementCalculator.MinCircularBars) that give the required area on one ring, ranked by
/// least excess steel, up to three options.
/// </summary>
public static class CircularReinforcementDesigner
{
    public static ReinforcementResult DesignCircularColumn(
        double diameterMm,
        double reinforcementRatioDecimal,
        double coverMm,
        double? tieDiameterMm,
        IReadOnlyList<BarSizeDefinition> barSizes)
    {
        if (tieDiameterMm == null)
            return Invalid(ColumnReinforcementCalculationMessages.TieDiameterRequired);

        var errors = new List<string>();
        if (diameterMm <= 0) errors.Add(ColumnReinforcementCalculationMessages.WidthMustBePositive);
        if (reinforcementRatioDecimal <= 0) errors.Add(ColumnReinforcementCalculationMessages.RatioMustBePositive);
        if (reinforcementRatioDecimal >= 1)
            errors.Add(ColumnReinforcementCalculationMessages.RatioMustBeLessThanOne
                + reinforcementRatioDecimal.ToString("F6", CultureInfo.InvariantCulture) + ".");
        if (coverMm < 0) errors.Add(ColumnReinforcementCalculationMessages.CoverMustBeNonNegative);
        if (tieDiameterMm <= 0) errors.Add(ColumnReinforcementCalculationMessages.TieDiameterMustBePositive);
        var sizes = (barSizes ?? Array.Empty<BarSizeDefinition>())
            .Where(s => s is not null && s.DiameterMm > 0)
            .GroupBy(s => s.DiameterMm).Select(g => g.First())
            .OrderBy(s => s.DiameterMm).ToList();
        if (sizes.Count == 0) errors.Add(ColumnReinforcementCalculationMessages.NoMainBarSizes);
        if (errors.Count > 0)
            return new ReinforcementResult { IsValid = false, Errors = errors };

        double grossArea = Math.PI * diameterMm * diameterMm / 4.0;
        double requiredArea = reinforcementRatioDecimal * grossArea;
        var options = new List<ColumnReinforcementOption>();
        var rejected = new List<string>();
        foreach (var size in sizes)
        {
            double barArea = Math.PI * size.DiameterMm * size.DiameterMm / 4.0;
            int count = Math.Max(ReinforcementCalculator.MinCircularBars, (int)Math.Ceiling(requiredArea / barArea - 1e-9));
            var result = ReinforcementCalculator.BuildCircularOption(size, count, diameterMm, coverMm,
                tieDiameterMm.Value, reinforcementRatioDecimal);
            if (result.Option is { } option)
                options.Add(option);
            else
                rejected.Add(result.Error ?? "");
        }

        var proposed = options
            .OrderBy(o => o.SteelAreaExcessMm2).ThenBy(o => o.TotalBarCount).ThenBy(o => o.MainBarDiameterMm)
            .Take(3)
            .Select((o, i) => o with { OptionNumber = i + 1 })
            .ToList();
        return new ReinforcementResult
        {
            IsValid = true,
            SearchCompleted = true,
            RequiredSteelAreaMm2 = requiredArea,
            GrossConcreteAreaMm2 = grossArea,
            NormalizedReinforcementRatio = reinforcementRatioDecimal,
            ProposedOptions = proposed,
            RejectedCandidateSummary = rejected,
            Warnings = proposed.Count > 0 ? Array.Empty<string>() : new[]
            {
                ColumnReinforcementCalculationMessages.NoOptionIsFeasibleWithSelectedConstraintsPrefix
                    + ColumnReinforcementCalculationMessages.WhyNoMainBarCandidateSizesRemain,
            },
        };
    }

    private static ReinforcementResult Invalid(string error) => new() { IsValid = false, Errors = new[] { error } };
}
