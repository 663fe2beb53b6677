/*
 * Searches perimeter bar arrangements for a rectangular or square column and proposes up to three
 * that meet a target steel ratio. BuildDesignOptions first validates the input and computes
 * bar-count bounds for each size. It stops early with SearchCompleted false if a face bound or the
 * estimated number of arrangements exceeds the input limits. Otherwise it enumerates every width
 * and depth bar count for each size and filters them by steel area, shape symmetry and the two
 * link layouts from InternalLinkPlanner. It then ranks the survivors and picks options that favour
 * distinct diameters. Each rejection appends a reason string, and
 * AggregateRejectedCandidateSummary collapses these into counted lines for every result returned
 * after validation.
 */
using System.Globalization;

namespace DorleVan.Builder.Services.ColumnReinforcement;

public static class ColumnReinforcementCalculator
{
    /// <summary>
    /// Tolerance when comparing provided with required steel area, so a layout that matches the
    /// requirement up to floating-point rounding is not rejected.
    /// </summary>
    private const double AreaSlackMm2 = 1e-9;
    /// <summary>
    /// Width and depth within this many millimetres are treated as a square section for the
    /// symmetry rule below.
    /// </summary>
    private const double SquareDimToleranceMm = 1e-6;

    public static ReinforcementResult BuildDesignOptions(ColumnReinforcementInput input)
    {
        // A missing tie diameter is reported on its own, before any other check, because its value
        // feeds both the corner offset and the link planner.
        if (input.TieDiameterMm == null)
        {
            return new ReinforcementResult
            {
                IsValid = false,
                SearchCompleted = false,
                Errors = new[] { ColumnReinforcementCalculationMessages.TieDiameterRequired }
            };
        }
        // clearCoverMm holds the tie diameter, which is added to the cover when locating bar
        // centres.
        var clearCoverMm = input.TieDiameterMm.Value;
        var widthMm = input.WidthMm;
        // For a square shape DepthMm is ignored and the width is used on both axes.
        var depthMm = input.Shape == ColumnReinforcementShape.Square
            ? input.WidthMm
            : input.DepthMm;

        // Errors are gathered so the caller sees every problem at once; NaN dimensions pass these
        // comparisons and are caught later by the NaN check on the bar bounds.
        var errors = new List<string>();
        if (widthMm <= 0) errors.Add(ColumnReinforcementCalculationMessages.WidthMustBePositive);
        if (depthMm <= 0) errors.Add(ColumnReinforcementCalculationMessages.DepthMustBePositive);
        if (input.ReinforcementRatioDecimal <= 0)
            errors.Add(ColumnReinforcementCalculationMessages.RatioMustBePositive);
        if (input.ReinforcementRatioDecimal >= 1)
            errors.Add(ColumnReinforcementCalculationMessages.RatioMustBeLessThanOne +
                       input.ReinforcementRatioDecimal.ToString("F6", CultureInfo.InvariantCulture) + ".");
        if (input.CoverMm < 0)
            errors.Add(ColumnReinforcementCalculationMessages.CoverMustBeNonNegative);
        if (clearCoverMm <= 0)
            errors.Add(ColumnReinforcementCalculationMessages.TieDiameterMustBePositive);

        // Drops null and non-positive sizes, keeps the first entry for each exact diameter, and
        // sorts ascending so smaller bars are tried first.
        var orderedSizes = (input.AvailableMainBarSizes ?? Array.Empty<BarSizeDefinition>())
            .Where(s => s is not null && s.DiameterMm > 0)
            .GroupBy(s => s.DiameterMm)
            .Select(g => g.First())
            .OrderBy(s => s.DiameterMm)
            .ToList();
        if (orderedSizes.Count == 0)
            errors.Add(ColumnReinforcementCalculationMessages.NoMainBarSizes);

        if (errors.Count > 0)
        {
            return new ReinforcementResult
            {
                IsValid = false,
                SearchCompleted = false,
                Errors = errors
            };
        }

        // Example: a 300 by 400 section at ratio 0.02 gives 120000 mm² gross area and 2400 mm² of
        // required steel.
        var grossArea = widthMm * depthMm;
        var requiredSteelAreaMm2 = input.ReinforcementRatioDecimal * grossArea;
        var ratio = input.ReinforcementRatioDecimal;
        var cover = input.CoverMm;
        var maxClearSpacingMm = input.MaxClearRestraintSpacingMm;
        var pairingMode = input.PairingMode;
        var rejectionReasons = new List<string>();
        var maxBarsPerFace = input.Limits.MaxBarsPerFace;
        var candidates = new List<SizeBounds>();

        foreach (var size in orderedSizes)
        {
            var mainDia = size.DiameterMm;
            var area = Math.PI * mainDia * mainDia / 4.0;
            // Distance from the face to the centre of a corner bar; cover 40, tie 10 and bar 20
            // give 40 + 10 + 10 = 60.
            var cornerOffset = cover + clearCoverMm + mainDia / 2.0;
            // Counts bars whose centres sit at least one diameter apart: with the numbers above,
            // (300 − 120) / 20 = 9, plus one gives 10 bars on a 300 mm face.
            var maxBarsAlongWidth = Math.Floor((widthMm - 2.0 * cornerOffset) / mainDia) + 1.0;
            var maxBarsAlongDepth = Math.Floor((depthMm - 2.0 * cornerOffset) / mainDia) + 1.0;

            // A face that cannot hold two bars cannot carry both corners, so this size is skipped
            // and the loop moves to the next one.
            if (double.IsNaN(maxBarsAlongWidth) || double.IsNaN(maxBarsAlongDepth)
                                                || maxBarsAlongWidth < 2 || maxBarsAlongDepth < 2)
            {
                rejectionReasons.Add(
                    ColumnReinforcementCalculationMessages.SizeCannotFitRectangularPerimeterPrefix +
                    size.DisplayName + ColumnReinforcementCalculationMessages.CannotFitRectangularPerimeterSuffix);
                continue;
            }

            // Exceeding the per-face limit stops the whole search and returns no options, rather
            // than skipping this size; because sizes are ascending, the smallest fitting bar,
            // which has the largest bounds, meets this check first.
            if (maxBarsAlongWidth > maxBarsPerFace || maxBarsAlongDepth > maxBarsPerFace)
            {
                var maxFace = Math.Max(maxBarsAlongWidth, maxBarsAlongDepth);
                return new ReinforcementResult
                {
                    IsValid = true,
                    SearchCompleted = false,
                    RequiredSteelAreaMm2 = requiredSteelAreaMm2,
                    GrossConcreteAreaMm2 = grossArea,
                    NormalizedReinforcementRatio = ratio,
                    RejectedCandidateSummary = AggregateRejectedCandidateSummary(rejectionReasons),
                    Warnings = new[]
                    {
                        ColumnReinforcementCalculationMessages.SearchBlockedMaxFacePrefix +
                        maxFace.ToString(CultureInfo.InvariantCulture) +
                        ColumnReinforcementCalculationMessages.SearchBlockedMaxFaceMiddle +
                        maxBarsPerFace.ToString(CultureInfo.InvariantCulture) +
                        ColumnReinforcementCalculationMessages.SearchBlockedMaxFaceSuffix
                    }
                };
            }

            // The casts are exact because Floor already produced whole numbers.
            candidates.Add(new SizeBounds(size, mainDia, area, (int)maxBarsAlongWidth, (int)maxBarsAlongDepth));
        }

        var estimatedEnumeration = 0L;
        var maxTotalEnumeration = input.Limits.MaxEnumeratedArrangementsPerGroup;
        foreach (var c in candidates)
        {
            // (mx − 1)(my − 1) is exactly the number of nx, ny pairs the loops below visit for
            // this size, so bounds of 10 and 13 give 108. The running sum across sizes is checked
            // after each addition.
            estimatedEnumeration += (long)(c.MaxBarsAlongWidth - 1) * (c.MaxBarsAlongDepth - 1);
            if (estimatedEnumeration > maxTotalEnumeration)
            {
                return new ReinforcementResult
                {
                    IsValid = true,
                    SearchCompleted = false,
                    RequiredSteelAreaMm2 = requiredSteelAreaMm2,
                    GrossConcreteAreaMm2 = grossArea,
                    NormalizedReinforcementRatio = ratio,
                    RejectedCandidateSummary = AggregateRejectedCandidateSummary(rejectionReasons),
                    Warnings = new[]
                    {
                        ColumnReinforcementCalculationMessages.SearchBlockedEnumerationPrefix +
                        estimatedEnumeration.ToString(CultureInfo.InvariantCulture) +
                        ColumnReinforcementCalculationMessages.SearchBlockedEnumerationMiddle +
                        maxTotalEnumeration.ToString(CultureInfo.InvariantCulture) +
                        ColumnReinforcementCalculationMessages.SearchBlockedEnumerationSuffix
                    }
                };
            }
        }

        var allCompliant = new List<ColumnReinforcementOption>();
        // The key rounds the diameter to six decimals, so sizes whose diameters differ only beyond
        // that yield just the first, smaller one for each nx, ny pair.
        var seenOptionSignature = new HashSet<(double mainDia, int widthBars, int depthBars)>();

        // A rectangle within tolerance of square is held to the square rule, so the two
        // orientation branches below only see a clear difference between width and depth.
        var forceSquareArrangement = input.Shape == ColumnReinforcementShape.Square
                                     || Math.Abs(widthMm - depthMm) <= SquareDimToleranceMm;

        foreach (var candidate in candidates)
        {
            for (var nx = 2; nx <= candidate.MaxBarsAlongWidth; nx++)
            {
                for (var ny = 2; ny <= candidate.MaxBarsAlongDepth; ny++)
                {
                    // Perimeter count with each corner bar shared by two faces: nx 3 and ny 4 give
                    // 6 + 8 − 4 = 10 bars.
                    var totalBars = 2 * nx + 2 * ny - 4;
                    var providedArea = totalBars * candidate.Area;
                    // Layouts with too little steel are rejected before the symmetry and link
                    // checks, so those checks and their rejection counts only cover layouts with
                    // enough area.
                    if (providedArea + AreaSlackMm2 < requiredSteelAreaMm2)
                    {
                        rejectionReasons.Add(
                            ColumnReinforcementCalculationMessages.RejectProvidedBelowRequired);
                        continue;
                    }

                    var legal = true;

                    // A square section needs equal counts on both faces; otherwise the longer side
                    // must hold strictly more bars than the shorter one.
                    if (forceSquareArrangement)
                    {
                        if (nx != ny)
                        {
                            rejectionReasons.Add(
                                ColumnReinforcementCalculationMessages
                                    .RejectNonSymmetricArrangementOnSquareSection);
                            legal = false;
                        }
                    }
                    else if (widthMm > depthMm)
                    {
                        if (nx <= ny)
                        {
                            rejectionReasons.Add(
                                ColumnReinforcementCalculationMessages
                                    .RejectNxBelowNyOnWiderThanDeep);
                            legal = false;
                        }
                    }
                    else
                    {
                        // Reached only when depth exceeds width by more than the tolerance.
                        if (ny <= nx)
                        {
                            rejectionReasons.Add(
                                ColumnReinforcementCalculationMessages
                                    .RejectNyBelowNxOnOtherOrientationSignalsSwap);
                            legal = false;
                        }
                    }

                    if (!legal) continue;

                    // Both directions are planned independently with the same cover, tie and bar
                    // diameter; a negative clear spacing from either one drops the layout.
                    var wLayout = InternalLinkPlanner.PlanInternalLinks(
                        widthMm, nx, cover, clearCoverMm, candidate.MainDia,
                        LinkDirection.Horizontal, maxClearSpacingMm, pairingMode);
                    var dLayout = InternalLinkPlanner.PlanInternalLinks(
                        depthMm, ny, cover, clearCoverMm, candidate.MainDia,
                        LinkDirection.Vertical, maxClearSpacingMm, pairingMode);
                    if (wLayout.ClearSpacingMm < 0 || dLayout.ClearSpacingMm < 0)
                    {
                        rejectionReasons.Add(ColumnReinforcementCalculationMessages
                            .RejectNegativeCenterSpacingInternalLinkLayout);
                        continue;
                    }

                    // Duplicate signatures are skipped without adding a rejection reason.
                    var sigFp = (Math.Round(candidate.MainDia, 6), nx, ny);
                    if (!seenOptionSignature.Add(sigFp)) continue;

                    // Excess can be slightly negative, down to minus the area slack, for layouts
                    // accepted by the tolerance above.
                    var excess = providedArea - requiredSteelAreaMm2;
                    allCompliant.Add(new ColumnReinforcementOption
                    {
                        OptionNumber = 0,
                        MainBarSizeId = candidate.Size.BarId,
                        MainBarDisplayName = candidate.Size.DisplayName,
                        MainBarDiameterMm = candidate.MainDia,
                        MainBarAreaMm2 = candidate.Area,
                        BarsAlongWidth = nx,
                        BarsAlongDepth = ny,
                        TotalBarCount = totalBars,
                        RequiredSteelAreaMm2 = requiredSteelAreaMm2,
                        ProvidedSteelAreaMm2 = providedArea,
                        SteelAreaExcessMm2 = excess,
                        SteelAreaExcessPercent = excess / requiredSteelAreaMm2 * 100.0,
                        ActualReinforcementRatio = providedArea / grossArea,
                        WidthDirectionBarCentersMm = wLayout.BarPositionsMm.ToArray(),
                        DepthDirectionBarCentersMm = dLayout.BarPositionsMm.ToArray(),
                        WidthCenterToCenterSpacingMm = wLayout.CenterSpacingMm,
                        DepthCenterToCenterSpacingMm = dLayout.CenterSpacingMm,
                        WidthClearSpacingMm = wLayout.ClearSpacingMm,
                        DepthClearSpacingMm = dLayout.ClearSpacingMm,
                        HorizontalInternalLinksResult = wLayout,
                        VerticalInternalLinksResult = dLayout,
                        TotalInternalLinkCount = wLayout.Links.Count + dLayout.Links.Count,
                        ValidationStatus = ColumnReinforcementCalculationMessages.ValidTypeAOptionStatus,
                        ValidationMessages = Array.Empty<string>()
                    });
                }
            }
        }

        // Within each diameter and total bar count, keeps the layout with the closest width and
        // depth clear spacings, then fewer links, then fewer width bars and fewer depth bars. The
        // survivors are ranked by least excess steel first, then fewer bars, balanced spacing,
        // smaller diameter and bar counts.
        var orderedCompliant = allCompliant
            .GroupBy(o => (Math.Round(o.MainBarDiameterMm, 6), o.TotalBarCount))
            .Select(g => g.OrderBy(o => Math.Abs(o.WidthClearSpacingMm - o.DepthClearSpacingMm))
                .ThenBy(o => o.TotalInternalLinkCount)
                .ThenBy(o => o.BarsAlongWidth)
                .ThenBy(o => o.BarsAlongDepth).First())
            .OrderBy(o => o.SteelAreaExcessMm2)
            .ThenBy(o => o.TotalBarCount)
            .ThenBy(o => Math.Abs(o.WidthClearSpacingMm - o.DepthClearSpacingMm))
            .ThenBy(o => o.MainBarDiameterMm)
            .ThenBy(o => o.BarsAlongWidth)
            .ThenBy(o => o.BarsAlongDepth)
            .ToList();

        var proposed = new List<ColumnReinforcementOption>(3);
        var selectedSizes = new HashSet<double>();
        var selectedSignatures = new HashSet<(double mainDia, int totalBarCount)>();
        // Picks up to three options in rank order; after the first pick, a diameter already chosen
        // is passed over. Example: with ranks T16×8, T16×10, T20×8, the picks are T16×8 and T20×8,
        // then T16×10 only if no unused diameter remains.
        for (var k = 0; k < 3; k++)
        {
            var idx = -1;
            for (var i = 0; i < orderedCompliant.Count; i++)
            {
                var candidate = orderedCompliant[i];
                var roundedDia = Math.Round(candidate.MainBarDiameterMm, 6);
                if (selectedSignatures.Contains((roundedDia, candidate.TotalBarCount))) continue;
                if (k > 0 && selectedSizes.Contains(roundedDia)) continue;

                idx = i;
                break;
            }

            // If every remaining option reuses a chosen diameter, this pass takes the best one not
            // yet selected.
            if (idx < 0)
            {
                for (var i = 0; i < orderedCompliant.Count; i++)
                {
                    var candidate = orderedCompliant[i];
                    var roundedDia = Math.Round(candidate.MainBarDiameterMm, 6);
                    if (selectedSignatures.Contains((roundedDia, candidate.TotalBarCount))) continue;

                    idx = i;
                    break;
                }
            }

            if (idx < 0) break;

            var selected = orderedCompliant[idx];
            // The with expression produces a copy carrying the 1-based number, leaving the ranked
            // entry unchanged.
            proposed.Add(selected with { OptionNumber = proposed.Count + 1 });
            selectedSignatures.Add((Math.Round(selected.MainBarDiameterMm, 6), selected.TotalBarCount));
            selectedSizes.Add(Math.Round(selected.MainBarDiameterMm, 6));
        }

        var warnings = new List<string>();
        // An empty proposal is reported as a warning, not an error, and the result stays valid and
        // complete; the reason depends on whether any bar size survived the fit check.
        if (proposed.Count == 0)
        {
            var why = candidates.Count == 0
                ? ColumnReinforcementCalculationMessages.WhyNoMainBarCandidateSizesRemain
                : ColumnReinforcementCalculationMessages.WhyNoLayoutsSatisfiedAllConstraints;
            warnings.Add(
                ColumnReinforcementCalculationMessages.NoOptionIsFeasibleWithSelectedConstraintsPrefix + why);
        }

        return new ReinforcementResult
        {
            IsValid = true,
            SearchCompleted = true,
            RequiredSteelAreaMm2 = requiredSteelAreaMm2,
            GrossConcreteAreaMm2 = grossArea,
            NormalizedReinforcementRatio = ratio,
            ProposedOptions = proposed,
            RejectedCandidateSummary = AggregateRejectedCandidateSummary(rejectionReasons),
            Warnings = warnings,
            Errors = Array.Empty<string>()
        };
    }

    /// <summary>
    /// Groups identical reason strings and appends their counts, in order of first appearance. Each
    /// rejected nx, ny pair adds one entry, so a count can run high, as in "reason x 42".
    /// </summary>
    private static IReadOnlyList<string> AggregateRejectedCandidateSummary(List<string> reasons)
    {
        if (reasons.Count == 0) return Array.Empty<string>();
        return reasons
            .GroupBy(r => r)
            .Select(g => g.Key + " x " + g.Count().ToString(CultureInfo.InvariantCulture))
            .ToList();
    }

    /// <summary>
    /// Per-size values computed once in the fit loop and reused by the enumeration estimate and the
    /// arrangement search.
    /// </summary>
    private readonly struct SizeBounds
    {
        public SizeBounds(BarSizeDefinition size, double mainDia, double area, int maxBarsAlongWidth, int maxBarsAlongDepth)
        {
            Size = size;
            MainDia = mainDia;
            Area = area;
            MaxBarsAlongWidth = maxBarsAlongWidth;
            MaxBarsAlongDepth = maxBarsAlongDepth;
        }

        public BarSizeDefinition Size { get; }
        public double MainDia { get; }
        public double Area { get; }
        public int MaxBarsAlongWidth { get; }
        public int MaxBarsAlongDepth { get; }
    }
}
