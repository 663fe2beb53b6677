namespace DorleVan.Builder.Services.ColumnReinforcement
{
    /// <summary>
    /// Stateless calculations for rectangular and circular column main-bar layouts.
    /// Each call either returns one <see cref="ColumnReinforcementOption"/> with all displayed
    /// layout values populated or a plain-language rejection reason. Out-of-range requests are
    /// rejected instead of being silently corrected.
    /// </summary>
    public static class ReinforcementCalculator
    {
        /// <summary>
        /// Option number given to layouts built from user-supplied bar counts.
        /// </summary>
        public const int UserDefinedSolutionNumber = 0;

        /// <summary>
        /// Minimum main bars along each face of a rectangular column.
        /// </summary>
        public const int MinBarsPerFace = 2;

        /// <summary>
        /// Minimum total main bars for a circular column.
        /// </summary>
        public const int MinCircularBars = 4;

        /// <summary>
        /// Builds a perimeter layout with the given number of bars along the width and depth faces.
        /// The total bar count is <c>2 * BarsAlongWidth + 2 * BarsAlongDepth - 4</c>, since the
        /// corner bars are shared by two faces.
        /// </summary>
        public static Result BuildRectangularOption(
            BarSizeDefinition size,
            int barsAlongWidth,
            int barsAlongDepth,
            double sectionWidthMm,
            double sectionDepthMm,
            double clearCoverMm,
            double linkDiameterMm,
            double requiredReinforcementRatio,
            double maxBarCenterToCenterSpacingMm = 150.0,
            InternalLinksPairingMode pairingMode = InternalLinksPairingMode.Mirror)
        {
            // A missing size or a non-positive diameter is rejected before anything else, because
            // every later area, spacing and fit check is computed from the bar diameter.
            if (size is null || size.DiameterMm <= 0d)
            {
                return Result.Fail(StringLookup.Resolve(ConstantTables.Blob012.Data01, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
            }

            // Each face needs at least MinBarsPerFace bars because the two corner bars belong to
            // that face; with 2 along each face the total is 2*2 + 2*2 - 4 = 4, which is the
            // corners only.
            if (barsAlongWidth < MinBarsPerFace)
            {
                return Result.Fail(
                    StringLookup.Resolve(ConstantTables.Blob022.Data02, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)
                    + MinBarsPerFace
                    + StringLookup.Resolve(ConstantTables.Blob032.Data03, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
            }

            // The depth check follows the width check, so when both counts are too small only the
            // width reason is reported.
            if (barsAlongDepth < MinBarsPerFace)
            {
                return Result.Fail(
                    StringLookup.Resolve(ConstantTables.Blob042.Data04, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)
                    + MinBarsPerFace
                    + StringLookup.Resolve(ConstantTables.Blob052.Data05, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
            }

            // The section area divides the actual reinforcement ratio later, so a zero side would
            // give an infinite or NaN ratio instead of a reason.
            if (sectionWidthMm <= 0d || sectionDepthMm <= 0d)
            {
                return Result.Fail("Column width and depth must both be greater than zero.");
            }

            // Example: a 20 mm bar gives π * 20 * 20 / 4 ≈ 314.16 mm²; with 3 bars along the width
            // and 4 along the depth the total is 2*3 + 2*4 - 4 = 10 bars.
            double barDiameter = size.DiameterMm;
            double singleBarArea = Math.PI * barDiameter * barDiameter / 4.0;
            int totalBarCount = 2 * barsAlongWidth + 2 * barsAlongDepth - 4;
            // Example: a 300 x 400 mm section has an area of 120 000 mm², and a ratio of 0.01 then
            // requires 1 200 mm² against 10 * 314.16 ≈ 3 141.6 mm² provided.
            double sectionArea = sectionWidthMm * sectionDepthMm;

            // The ratio is not range-checked here; a ratio of zero gives a required area of zero,
            // and the excess percentage below then falls back to 0.
            double requiredSteelArea = requiredReinforcementRatio * sectionArea;
            double providedSteelArea = totalBarCount * singleBarArea;

            // Both directions are planned with the same cover, link, bar and spacing limit; the
            // width face uses Horizontal links and the depth face uses Vertical links.
            LinkLayout widthLayout =
                InternalLinkPlanner.PlanInternalLinks(
                    sectionWidthMm, barsAlongWidth,
                    clearCoverMm, linkDiameterMm, barDiameter,
                    LinkDirection.Horizontal, maxBarCenterToCenterSpacingMm, pairingMode);
            LinkLayout depthLayout =
                InternalLinkPlanner.PlanInternalLinks(
                    sectionDepthMm, barsAlongDepth,
                    clearCoverMm, linkDiameterMm, barDiameter,
                    LinkDirection.Vertical, maxBarCenterToCenterSpacingMm, pairingMode);

            // A negative clear spacing means neighbouring bars on that face would overlap. Both
            // faces are planned before either is checked, and a width failure is reported ahead of
            // a depth failure.
            if (widthLayout.ClearSpacingMm < 0d)
            {
                return Result.Fail(
                    barsAlongWidth
                    + StringLookup.Resolve(ConstantTables.Blob072.Data07, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)
                    + size.DisplayName
                    + StringLookup.Resolve(ConstantTables.Blob082.Data08, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)
                    + sectionWidthMm.ToString(StringLookup.Resolve(ConstantTables.Blob092.Data09, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix))
                    + StringLookup.Resolve(ConstantTables.Blob102.Data10, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
            }
            if (depthLayout.ClearSpacingMm < 0d)
            {
                return Result.Fail(
                    barsAlongDepth
                    + StringLookup.Resolve(ConstantTables.Blob112.Data11, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)
                    + size.DisplayName
                    + StringLookup.Resolve(ConstantTables.Blob122.Data12, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)
                    + sectionDepthMm.ToString(StringLookup.Resolve(ConstantTables.Blob132.Data13, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix))
                    + StringLookup.Resolve(ConstantTables.Blob142.Data14, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
            }

            // The excess can be negative when the provided steel falls short of the requirement.
            // The layout is still returned as Ok, so a shortfall shows only in these values and
            // not as a rejection. Example: 3 141.6 - 1 200 = 1 941.6 mm², about 161.8 %.
            double steelExcess = providedSteelArea - requiredSteelArea;
            return Result.Ok(new ColumnReinforcementOption
            {
                OptionNumber = UserDefinedSolutionNumber,
                MainBarSizeId = size.BarId,
                MainBarDisplayName = size.DisplayName,
                MainBarDiameterMm = barDiameter,
                MainBarAreaMm2 = singleBarArea,
                BarsAlongWidth = barsAlongWidth,
                BarsAlongDepth = barsAlongDepth,
                TotalBarCount = totalBarCount,
                RequiredSteelAreaMm2 = requiredSteelArea,
                ProvidedSteelAreaMm2 = providedSteelArea,
                SteelAreaExcessMm2 = steelExcess,
                SteelAreaExcessPercent = requiredSteelArea > 0d
                    ? steelExcess / requiredSteelArea * 100.0
                    : 0d,
                ActualReinforcementRatio = providedSteelArea / sectionArea,
                WidthDirectionBarCentersMm = widthLayout.BarPositionsMm.ToArray(),
                DepthDirectionBarCentersMm = depthLayout.BarPositionsMm.ToArray(),
                WidthCenterToCenterSpacingMm = widthLayout.CenterSpacingMm,
                DepthCenterToCenterSpacingMm = depthLayout.CenterSpacingMm,
                WidthClearSpacingMm = widthLayout.ClearSpacingMm,
                DepthClearSpacingMm = depthLayout.ClearSpacingMm,
                HorizontalInternalLinksResult = widthLayout,
                VerticalInternalLinksResult = depthLayout,
                TotalInternalLinkCount = widthLayout.Links.Count + depthLayout.Links.Count,
                ValidationStatus = StringLookup.Resolve(ConstantTables.Blob152.Data15, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix),
                ValidationMessages = [],
            });
        }

        /// <summary>
        /// Builds a circular column layout with the given total bar count placed on one ring
        /// (radius <c>D/2 − cover − link − bar/2</c>). The count is rejected when it is below
        /// <see cref="MinCircularBars"/> or when that many bars do not fit around the ring.
        /// </summary>
        public static Result BuildCircularOption(
            BarSizeDefinition size,
            int totalBarCount,
            double circularDiameterMm,
            double clearCoverMm,
            double linkDiameterMm,
            double requiredReinforcementRatio)
        {
            // The same size guard as the rectangular case applies, since the ring radius and the
            // fit check both depend on the bar diameter.
            if (size is null || size.DiameterMm <= 0d)
            {
                return Result.Fail(StringLookup.Resolve(ConstantTables.Blob162.Data16, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
            }

            if (totalBarCount < MinCircularBars)
            {
                return Result.Fail(
                    StringLookup.Resolve(ConstantTables.Blob172.Data17, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)
                    + MinCircularBars
                    + StringLookup.Resolve(ConstantTables.Blob182.Data18, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
            }

            if (circularDiameterMm <= 0d)
            {
                return Result.Fail("Column diameter must be greater than zero.");
            }

            double barDiameter = size.DiameterMm;
            double singleBarArea = Math.PI * barDiameter * barDiameter / 4.0;
            // The radius is measured to the bar centres, inside the cover and the link. Example: D
            // = 400, cover 40, link 10, bar 20 gives 200 - 40 - 10 - 10 = 140 mm.
            double linkRingRadius = circularDiameterMm / 2.0 - clearCoverMm - linkDiameterMm - barDiameter / 2.0;

            // A non-positive radius means cover, link and half a bar already take up the whole
            // column radius, so no ring exists.
            if (linkRingRadius <= 0d)
            {
                return Result.Fail(
                    size.DisplayName
                    + StringLookup.Resolve(ConstantTables.Blob202.Data20, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)
                    + circularDiameterMm.ToString(StringLookup.Resolve(ConstantTables.Blob212.Data21, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix))
                    + StringLookup.Resolve(ConstantTables.Blob222.Data22, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
            }

            // Bars are counted as touching along the ring, one bar diameter apart centre to centre
            // with no clear gap, and the count is floored. Example: 2π * 140 / 20 ≈ 43.98, so at
            // most 43 bars.
            int maxBarCount = (int)Math.Floor(2.0 * Math.PI * linkRingRadius / barDiameter);
            if (totalBarCount > maxBarCount)
            {
                return Result.Fail(
                    totalBarCount
                    + StringLookup.Resolve(ConstantTables.Blob232.Data23, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)
                    + size.DisplayName
                    + StringLookup.Resolve(ConstantTables.Blob242.Data24, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)
                    + maxBarCount
                    + StringLookup.Resolve(ConstantTables.Blob252.Data25, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
            }

            // Example: D = 400 gives π * 400 * 400 / 4 ≈ 125 663.7 mm² of gross section.
            double sectionArea = Math.PI * circularDiameterMm * circularDiameterMm / 4.0;
            double requiredSteelArea = requiredReinforcementRatio * sectionArea;
            double totalSteelArea = totalBarCount * singleBarArea;
            double steelExcess = totalSteelArea - requiredSteelArea;

            // Zero face counts together with IsCircular mark this option as circular. Face
            // spacings and bar centre arrays are left unset here.
            var result = new ColumnReinforcementOption
            {
                OptionNumber = 0,
                MainBarSizeId = size.BarId,
                MainBarDisplayName = size.DisplayName,
                MainBarDiameterMm = barDiameter,
                MainBarAreaMm2 = singleBarArea,
                BarsAlongWidth = 0,
                BarsAlongDepth = 0,
                TotalBarCount = totalBarCount,
                RequiredSteelAreaMm2 = requiredSteelArea,
                ProvidedSteelAreaMm2 = totalSteelArea,
                SteelAreaExcessMm2 = steelExcess,
                SteelAreaExcessPercent = requiredSteelArea > 0d
                    ? steelExcess / requiredSteelArea * 100.0
                    : 0d,
                ActualReinforcementRatio = totalSteelArea / sectionArea,
                IsCircular = true,
                CircularDiameterMm = circularDiameterMm,
                RingRadiusMm = linkRingRadius,
                ValidationStatus = StringLookup.Resolve(ConstantTables.Blob262.Data26, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix),
                ValidationMessages = [],
            };
            return Result.Ok(result);
        }

        /// <summary>
        /// Formats the user-facing summary line for an option: total main bars followed by the
        /// bar name. Pure presentation — links are deliberately NOT mentioned here.
        /// </summary>
        public static string DescribeOption(ColumnReinforcementOption? option)
        {
            if (option is null)
            {
                return StringLookup.Resolve(ConstantTables.Blob272.Data27, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix);
            }

            // The count is followed directly by the display name with nothing inserted between
            // them.
            return $"{option.TotalBarCount}{option.MainBarDisplayName}";
        }

        /// <summary>
        /// Outcome of a layout calculation: either a populated <see cref="Option"/> or a
        /// plain-language <see cref="Error"/> explaining the rejection.
        /// </summary>
        /// <param name="Option">The calculated layout; null for a rejected result.</param>
        /// <param name="Error">Reason the layout was rejected; null for a successful result.</param>
        public sealed record Result(ColumnReinforcementOption? Option, string? Error)
        {
            /// <summary>
            /// True only when <see cref="Option"/> is present.
            /// The flag is derived from the payload, so an invalid result cannot carry a separate success marker.
            /// </summary>
            public bool IsValid => Option is not null;

            /// <summary>
            /// Creates a rejected result containing only the user-facing reason.
            /// </summary>
            /// <param name="error">Specific reason a shape cannot fit under the active layout and geometry constraints.</param>
            /// <returns>A failed result without an <see cref="Option"/>.</returns>
            public static Result Fail(string error) => new(null, error);

            /// <summary>
            /// Creates a successful result around one calculated option.
            /// </summary>
            /// <param name="option">Completely computed layout.</param>
            /// <returns>A valid result with no <see cref="Error"/> and the supplied payload.</returns>
            public static Result Ok(ColumnReinforcementOption option) => new(option, null);
        }
    }
}
