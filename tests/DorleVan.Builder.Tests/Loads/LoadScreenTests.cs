/*
 * Each test builds a load-screen view model over collections it owns, runs its commands, then
 * checks those collections directly. It also checks the selection that follows an add or delete,
 * and the ErrorText the view model reports. Patterns() is rebuilt for each test, so no edit
 * carries over between tests. It supplies one pattern of each type the screens filter on; the
 * temperature type is padded and lower case. The loading-plan test passes many empty per-level
 * dictionaries and fills only the slabs, placements and line loads it checks.
 */
using System.Collections.ObjectModel;
using DorleVan.Builder.Elements.Beams;
using DorleVan.Builder.Elements.Columns;
using DorleVan.Builder.Elements.Slabs;
using DorleVan.Builder.Models;
using DorleVan.Builder.ViewModels;
using Xunit;

namespace DorleVan.Builder.Tests.Loads;

/// <summary>The load screens edit the project's own collections, which the exports read.</summary>
public class LoadScreenTests
{
    private static ObservableCollection<LoadPatternDefinition> Patterns() => new()
    {
        new() { Name = "SDL", Type = "Super Dead" }, new() { Name = "LL1", Type = "Live" },
        new() { Name = "LLR", Type = "Roof Live" }, new() { Name = "T-", Type = " temperature " },
    };

    [Fact]
    public void LoadPatterns_AddAndDeleteEditTheProjectPatterns()
    {
        var patterns = Patterns();
        var vm = new LoadPatternsViewModel(patterns);
        // With nothing selected, Delete cannot run.
        Assert.False(vm.DeleteCommand.CanExecute(null));

        vm.AddCommand.Execute(null);
        // Add appends a pattern with default name and type and selects it.
        Assert.Equal(("New Pattern", "Dead"), (patterns[^1].Name, patterns[^1].Type));
        Assert.Same(patterns[^1], vm.Selected);

        vm.Selected = patterns[0];
        // After the first pattern is deleted, the selection is the last pattern in the list.
        vm.DeleteCommand.Execute(null);
        Assert.Equal(new[] { "LL1", "LLR", "T-", "New Pattern" }, patterns.Select(p => p.Name));
        Assert.Same(patterns[^1], vm.Selected);
    }

    [Fact]
    public void LoadCombinations_EditTheProjectCombinations_AndReportBadNames()
    {
        var combos = new ObservableCollection<LoadCombinationDefinition> { new() { Name = "ULS1" } };
        var vm = new LoadCombinationsViewModel(Patterns(), combos);

        vm.AddCombinationCommand.Execute(null);
        // AddItem gives the new combination one item on the first pattern, SDL, at scale 1.
        vm.AddItemCommand.Execute(null);
        var added = combos[1];
        Assert.Equal(("SDL", 1.0), (added.Items[0].LoadPatternName, added.Items[0].ScaleFactor));

        // Names are compared ignoring case, so "uls1" clashes with "ULS1"; a blank name counts as
        // empty.
        added.Name = "uls1";
        Assert.Contains("Duplicate", vm.ErrorText);
        added.Name = " ";
        Assert.Equal("Combination name cannot be empty.", vm.ErrorText);
        added.Name = "ULS2";
        Assert.Equal("", vm.ErrorText);

        // Deleting the selected, added combination leaves the first one selected.
        vm.DeleteCombinationCommand.Execute(null);
        Assert.Same(combos[0], vm.Selected);
        // A disposed editor no longer watches the combinations.
        vm.Dispose();
        // After Dispose this empty name goes unreported: ErrorText stays "".
        combos[0].Name = "";
        Assert.Equal("", vm.ErrorText);
    }

    [Fact]
    public void LineLoads_EditTheProjectLineLoads_AndReportAnEmptyName()
    {
        var lineLoads = new ObservableCollection<LineLoadDefinition>();
        var vm = new LineLoadsViewModel(Patterns(), lineLoads);

        vm.AddCommand.Execute(null);
        // A new line load takes the first pattern, SDL.
        Assert.Equal(("New Line Load", "SDL"), (lineLoads[0].Name, lineLoads[0].LoadPatternName));
        lineLoads[0].Name = "";
        Assert.Equal("Line load name cannot be empty.", vm.ErrorText);

        // Delete removes the only, selected line load, and with none left the command is disabled.
        vm.DeleteCommand.Execute(null);
        Assert.Empty(lineLoads);
        Assert.False(vm.DeleteCommand.CanExecute(null));
    }

    [Fact]
    public void Usages_OffersPatternsByType_AndKeepsAUsageThatASlabUses()
    {
        var usages = new ObservableCollection<SlabUsageDefinition> { new() { Name = "Office" } };
        var slabs = new Dictionary<string, List<SlabElement>>
        {
            ["L1"] = new() { new SlabElement { Geometry = new SlabGeometry { UsageName = "Office" } } },
        };
        var vm = new UsageManagerViewModel(usages, slabs, Patterns());
        // Super-dead choices hold only "Super Dead" patterns; live choices hold Live and Roof
        // Live; T- is in neither.
        Assert.Equal(new[] { "SDL" }, vm.SuperDeadPatternNames);
        Assert.Equal(new[] { "LL1", "LLR" }, vm.LivePatternNames);

        vm.SelectedUsage = usages[0];
        // A slab on L1 names Office as its usage, so the delete is refused and explained.
        vm.DeleteCommand.Execute(null);
        Assert.Single(usages);
        Assert.Contains("\"Office\" is used", vm.ErrorText);

        // The newly added usage is used by no slab, so it is deleted and ErrorText is cleared.
        vm.AddCommand.Execute(null);
        vm.DeleteCommand.Execute(null);
        Assert.Equal(new[] { "Office" }, usages.Select(u => u.Name));
        Assert.Equal("", vm.ErrorText);
    }

    [Fact]
    public void UsageMapping_StagesTwoRowsPerUsage_AndSaveReplacesTheStoredMappings()
    {
        var usages = new ObservableCollection<SlabUsageDefinition> { new() { Name = "Office", SuperDeadLoadKNPerM2 = 2, LiveLoadKNPerM2 = 3 } };
        // The "Gone" mapping refers to no usage in the list.
        var stored = new ObservableCollection<UsageLoadPatternMapping>
        {
            new() { UsageName = "Office", LoadComponent = "Live Load", AssignedLoadPatternName = "LL1" },
            new() { UsageName = "Gone", LoadComponent = "Live Load", AssignedLoadPatternName = "LL1" },
        };
        var vm = new UsageLoadPatternMappingViewModel(usages, Patterns(), stored);
        // Each usage gives two rows, super dead then live, with values from the usage. Only the
        // live row finds a stored pattern, LL1.
        Assert.Equal(new[] { ("Super Dead Load", 2.0, ""), ("Live Load", 3.0, "LL1") },
            vm.Rows.Select(r => (r.LoadComponent, r.Value, r.AssignedLoadPatternName)));

        // A row edit stays staged: the stored mappings are unchanged until Save.
        vm.Rows[0].AssignedLoadPatternName = "SDL";
        Assert.Equal(2, stored.Count);
        Assert.DoesNotContain(stored, m => m.AssignedLoadPatternName == "SDL");

        // Save replaces the stored list, which drops "Gone" and writes both Office rows.
        vm.SaveCommand.Execute(null);
        Assert.Equal(new[] { ("Office", "SDL"), ("Office", "LL1") }, stored.Select(m => (m.UsageName, m.AssignedLoadPatternName)));
    }

    [Fact]
    public void LoadingPlans_ShowTheActiveLevelsSlabsAndPlacements_FromTheProjectDictionaries()
    {
        var levels = new ObservableCollection<BuilderLevel> { new() { Name = "L1" }, new() { Name = "L2", Elevation = 3 } };
        var slab = new SlabElement();
        var placements = new Dictionary<string, List<LineLoadPlacement>> { ["L2"] = new() { new LineLoadPlacement { Name = "p" } } };
        var lineLoads = new ObservableCollection<LineLoadDefinition> { new() { Name = "Wall load" } };
        var vm = new LoadingPlansViewModel(levels, new(), new(), new(),
            new() { ["L1"] = new() { slab } }, new(), new(), new Dictionary<string, List<ColumnElement>>(),
            new Dictionary<string, List<BeamElement>>(), new(), new(), new(), lineLoads, placements);
        int redraws = 0;
        vm.ViewChanged += () => redraws++;

        // The first level, L1, starts active, so its slab shows and no placements do; the first
        // line load is the active definition.
        Assert.Equal((slab, 0), (vm.ActiveSlabs.Single(), vm.ActiveLineLoadPlacements.Count));
        Assert.Same(lineLoads[0], vm.ActiveLineLoadDefinition);

        vm.ActiveLevel = levels[1];
        vm.ShowSlabs = false;
        // The level change and the slab toggle each raise ViewChanged once.
        Assert.Equal(2, redraws);
        Assert.Empty(vm.ActiveSlabs);
        // ActiveLineLoadPlacements is the L2 list instance itself.
        Assert.Same(placements["L2"], vm.ActiveLineLoadPlacements);

        vm.DrawLineLoadToolCommand.Execute(null);
        Assert.Equal(LoadingTool.DrawLineLoad, vm.ActiveTool);
        vm.SelectToolCommand.Execute(null);
        Assert.Equal(LoadingTool.Select, vm.ActiveTool);
    }
}
