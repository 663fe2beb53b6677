/*
 * The tests check the rectangular and circular designers that propose bar arrangements, the
 * input-error messages, and the internal-link planner. They also check the group card, which
 * writes a picked or hand-entered arrangement into a ColumnGroupSelectionStore keyed by GroupKey.
 * Input() builds inputs with a 1 percent ratio, 40 mm cover and three bar sizes. The class joins
 * the shared dialog collection, so it runs one test at a time with the other screen tests.
 */
using DorleVan.Builder.Models;
using DorleVan.Builder.Services.ColumnReinforcement;
using DorleVan.Builder.ViewModels;
using Xunit;

namespace DorleVan.Builder.Tests.Screens;

[Collection("Screens dialog")]
public class ColumnReinforcementTests
{
    private static readonly BarSizeDefinition[] Sizes =
    {
        new("T16", "T16", 16), new("T20", "T20", 20), new("T25", "T25", 25),
    };

    private static ColumnReinforcementInput Input(ColumnReinforcementShape shape, double w, double d, double? tie = 10) =>
        ColumnDesignInputFactory.CreateInput(shape, w, d, 1.0, 40, tie, Sizes);

    [Fact]
    public void ColumnGrouping_RecordsTheChosenOrUserDefinedReinforcementForTheWriter()
    {
        // T10 may only be a tie and the rest only main bars, so the design gets a 10 mm tie and
        // three main sizes. The padded, lower-case " t10" still resolves to T10.
        var rebar = new[]
        {
            new RebarSize { BarId = "T10", BarDiameter = 10, CanBeUsedAsMainBar = false },
            new RebarSize { BarId = "T16", BarDiameter = 16, CanBeUsedAsTie = false },
            new RebarSize { BarId = "T20", BarDiameter = 20, CanBeUsedAsTie = false },
            new RebarSize { BarId = "T25", BarDiameter = 25, CanBeUsedAsTie = false },
        };
        var cover = new CoverSettings();
        cover.Items.Add(new CoverSetting { Key = CoverCategory.Columns, CoverMm = 40 });
        var design = ColumnDesignSettings.From(rebar, " t10", cover, new ProjectParameters { ColumnsReinfRatioPct = 1 });
        var group = new ColumnGroupSummary { GroupKey = "Square|400.0|400.0|Base|Story1", GroupName = "COL-001", Shape = ColumnShape.Square, DimA = 400, DimB = 400 };
        var store = new ColumnGroupSelectionStore(new Dictionary<string, int>(), new Dictionary<string, string>(),
            new Dictionary<string, ReinforcementDesign>(), new Dictionary<string, ColumnGroupCardViewModel.UserDefinedSelection>());
        var card = new ColumnGroupCardViewModel(group, design, store);

        Assert.Equal((10.0, 3), (design.TieDiameterMm!.Value, design.MainBarSizes.Count));
        // Options[1] is option 2, four T25. The store records 2 and the accepted arrangement, and
        // the section draws four bars.
        card.SelectedOption = card.Options[1];
        Assert.Equal((2, "T25", 4, 10.0), (store.SelectedSolutions[group.GroupKey], store.Accepted[group.GroupKey].MainBarId,
            store.Accepted[group.GroupKey].TotalBarCount, store.Accepted[group.GroupKey].TieDiameterMm!.Value));
        Assert.Equal(4, card.SectionGeometry.BarMarkers.Count);

        (card.UserMainBarId, card.UserBarsWidth, card.UserBarsDepth) = ("T20", 1, 3);
        // One bar along the width is refused, and the stored option stays 2.
        Assert.False(card.ApplyUserDefined());
        Assert.Equal(2, store.SelectedSolutions[group.GroupKey]);
        card.UserBarsWidth = 3;
        // Three bars per face gives 3 + 3 + 3 + 3 - 4 shared corners = 8 bars, and the selected
        // solution becomes 0.
        Assert.True(card.ApplyUserDefined());
        Assert.Equal((0, 8, new ColumnGroupCardViewModel.UserDefinedSelection(3, 3, 8, "T20")),
            (store.SelectedSolutions[group.GroupKey], store.Accepted[group.GroupKey].TotalBarCount, store.UserDefined[group.GroupKey]));

        // A card built again shows the stored choice; with other inputs the choice is reported as stale.
        Assert.Equal(8, new ColumnGroupCardViewModel(group, design, store).Chosen!.TotalBarCount);
        // A card built from a changed ratio drops the stored choice and reports it as stale.
        var stale = new ColumnGroupCardViewModel(group, design with { RatioPct = 2 }, store);
        Assert.Null(stale.Chosen);
        Assert.StartsWith("The design inputs changed", stale.Message);
    }

    [Fact]
    public void DesignOptions_AreTheLeastExcessArrangementsThatCarryTheRequiredSteel()
    {
        var square = ColumnReinforcementCalculator.BuildDesignOptions(Input(ColumnReinforcementShape.Square, 400, 0));
        var deep = ColumnReinforcementCalculator.BuildDesignOptions(Input(ColumnReinforcementShape.Rectangular, 300, 600));

        Assert.True(square.IsValid && square.SearchCompleted);
        // A 400 x 400 section at 1 percent needs 160000 x 0.01 = 1600 mm2.
        Assert.Equal(1600, square.RequiredSteelAreaMm2, 6);
        // Least excess first, then a bar size not yet proposed.
        Assert.Equal(new[] { (1, "T16", 8), (2, "T25", 4), (3, "T20", 8) },
            square.ProposedOptions.Select(o => (o.OptionNumber, o.MainBarSizeId, o.TotalBarCount)));
        Assert.All(square.ProposedOptions, o => Assert.Equal(o.BarsAlongWidth, o.BarsAlongDepth));
        // The 300 x 600 section needs 1800 mm2, and every option puts more bars along the deeper
        // face.
        Assert.All(deep.ProposedOptions, o => Assert.True(o.BarsAlongDepth > o.BarsAlongWidth && o.ProvidedSteelAreaMm2 >= 1800));
    }

    [Fact]
    public void DesignOptions_ReportEveryInputError()
    {
        var noTie = ColumnReinforcementCalculator.BuildDesignOptions(Input(ColumnReinforcementShape.Square, 400, 400, tie: null));
        // This input has zero width, a 150 percent ratio (reported as 1.5), negative cover and no
        // bar sizes. All four errors are returned together, in this order.
        var bad = ColumnReinforcementCalculator.BuildDesignOptions(ColumnDesignInputFactory.CreateInput(
            ColumnReinforcementShape.Rectangular, 0, 400, 150, -1, 10, Array.Empty<BarSizeDefinition>()));

        Assert.Equal(new[] { ColumnReinforcementCalculationMessages.TieDiameterRequired }, noTie.Errors);
        Assert.Equal(new[]
            {
                ColumnReinforcementCalculationMessages.WidthMustBePositive,
                ColumnReinforcementCalculationMessages.RatioMustBeLessThanOne + "1.500000.",
                ColumnReinforcementCalculationMessages.CoverMustBeNonNegative,
                ColumnReinforcementCalculationMessages.NoMainBarSizes,
            }, bad.Errors);
        Assert.False(noTie.IsValid || bad.IsValid);
    }

    [Fact]
    public void InternalLinks_RestrainEveryBarWithinTheClearSpacing()
    {
        // 600 mm face, five T20 bars: centres 60..540 at 120 (clear 100); bar 3 is 220 mm clear of a corner.
        var mirror = InternalLinkPlanner.PlanInternalLinks(600, 5, 40, 10, 20, LinkDirection.Horizontal, 150, InternalLinksPairingMode.Mirror);
        var nearest = InternalLinkPlanner.PlanInternalLinks(600, 5, 40, 10, 20, LinkDirection.Horizontal, 150, InternalLinksPairingMode.Nearest);
        // A 1000 mm face with ten bars puts centres 60 to 940 about 97.8 apart, leaving about 77.8
        // mm clear.
        var wide = InternalLinkPlanner.PlanInternalLinks(1000, 10, 40, 10, 20, LinkDirection.Vertical, 150, InternalLinksPairingMode.Nearest);
        // A 200 mm face with six bars puts centres 16 apart, so 16 - 20 = -4 mm clear, and no
        // links are planned.
        var crowded = InternalLinkPlanner.PlanInternalLinks(200, 6, 40, 10, 20, LinkDirection.Vertical, 150, InternalLinksPairingMode.Mirror);

        Assert.Equal(new[] { 60.0, 180, 300, 420, 540 }, mirror.BarPositionsMm);
        Assert.Equal((120.0, 100.0), (mirror.CenterSpacingMm, mirror.ClearSpacingMm));
        Assert.Equal(new[] { new InternalLink(2, 4) }, mirror.Links);
        Assert.Equal(new[] { new InternalLink(4, 4) }, nearest.Links);
        Assert.True(nearest.Links[0].IsSelfLink);
        Assert.Equal(new[] { new InternalLink(4, 7) }, wide.Links);
        Assert.Equal((-4.0, 0), (crowded.ClearSpacingMm, crowded.Links.Count));
    }

    [Fact]
    public void CircularOptions_UseTheFewestBarsOfEachSizeThatCarryTheRequiredSteel()
    {
        // Taking 500 as the diameter, 196350 x 0.012 is about 2356 mm2. That needs 12 T16 (2413),
        // 5 T25 (2454) or 8 T20 (2513); one bar fewer of each falls short. The options are ordered
        // by least excess.
        var result = CircularReinforcementDesigner.DesignCircularColumn(500, 0.012, 40, 10, Sizes);
        var noTie = CircularReinforcementDesigner.DesignCircularColumn(500, 0.012, 40, null, Sizes);

        Assert.Equal(new[] { (1, "T16", 12), (2, "T25", 5), (3, "T20", 8) },
            result.ProposedOptions.Select(o => (o.OptionNumber, o.MainBarSizeId, o.TotalBarCount)));
        Assert.All(result.ProposedOptions, o => Assert.True(o.IsCircular && o.RingRadiusMm > 0));
        Assert.Equal(new[] { ColumnReinforcementCalculationMessages.TieDiameterRequired }, noTie.Errors);
    }
}
