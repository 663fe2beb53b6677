/*
 * Each test wraps a settings object in its screen's view model, edits through the view model, then
 * asserts on the settings object itself. What is checked is the data the screen leaves behind, not
 * only what it shows. The story test also changes the level collection under a live view model.
 * The temperature test rebuilds the view model on the same settings. The modifier and restraint
 * tests check when an edit reaches the settings: only in user-defined mode, and only on Apply or
 * Ok.
 */
using System.Collections.ObjectModel;
using DorleVan.Builder.Models;
using DorleVan.Builder.ViewModels;
using Xunit;

namespace DorleVan.Builder.Tests.Loads;

/// <summary>The analysis screens write into the project's settings objects, which the project file and the ETABS writers read.</summary>
public class AnalysisSettingsScreenTests
{
    [Fact]
    public void SeismicWind_StoresStories_AndShowsThemAgainstTheCurrentLevels()
    {
        // The levels are given top first and one name is padded; LevelNames comes back lowest
        // first with the name trimmed: Base at 0, then Roof at 8.
        var levels = new ObservableCollection<BuilderLevel> { new() { Name = "Roof", Elevation = 8 }, new() { Name = " Base ", Elevation = 0 } };
        var settings = new SeismicWindSettings();
        using var vm = new SeismicWindViewModel(settings, levels);
        var raised = new List<string?>();
        vm.PropertyChanged += (_, e) => raised.Add(e.PropertyName);

        Assert.Equal(new[] { "Base", "Roof" }, vm.LevelNames);
        // Nothing stored yet: the top and bottom of the building are shown.
        Assert.Equal(("Roof", "Base"), (vm.SeismicTopStory, vm.WindBottomStory));

        // The setter stores the text as typed ("roof") while the getter reports the matching level
        // ("Roof"), so matching a stored story to a level ignores case.
        vm.SeismicBottomStory = "roof";
        // A null story is stored as an empty string.
        vm.WindTopStory = null!;
        Assert.Equal(("roof", ""), (settings.BottomStoryForSeismic, settings.WindTopStory));
        Assert.Equal("Roof", vm.SeismicBottomStory);
        Assert.Contains(nameof(vm.SeismicBottomStory), raised);

        // A stored story that no longer exists falls back to the end it stands for.
        levels.RemoveAt(0);
        // Removing Roof leaves only Base. The stored bottom story "roof" no longer matches a level
        // and falls back to the lowest level. The unstored top story resolves to Base too, which
        // is now also the highest level.
        Assert.Equal(("Base", "Base"), (vm.SeismicBottomStory, vm.SeismicTopStory));
    }

    [Fact]
    public void Temperature_KeepsOneRowPerTemperaturePattern_InTheProjectSettings()
    {
        var settings = new TemperatureLoadSettings();
        // A row for "Old", which is not among the patterns passed in, is gone once the view model
        // is built.
        settings.Rows.Add(new TemperatureLoadRow { LoadPattern = "Old" });
        // Types are matched ignoring case and surrounding spaces, so " TEMPERATURE " counts as a
        // temperature pattern and "Live" does not.
        var patterns = new[]
        {
            new LoadPatternDefinition { Name = "T+", Type = "Temperature" },
            new LoadPatternDefinition { Name = "T-", Type = " TEMPERATURE " },
            new LoadPatternDefinition { Name = "LL", Type = "Live" },
        };

        var vm = new TemperatureLoadViewModel(settings, patterns);

        Assert.Same(settings.Rows, vm.Rows);
        // Each new row gets a starting change, here 20 for T+ and -20 for T-.
        Assert.Equal(new[] { ("T+", 20.0), ("T-", -20.0) }, vm.Rows.Select(r => (r.LoadPattern, r.TemperatureChange!.Value)));
        vm.Rows[0].TemperatureChange = 35;
        // A second view model over the same settings keeps the edited 35 rather than resetting the
        // row.
        new TemperatureLoadViewModel(settings, patterns);
        Assert.Equal(35, settings.Rows[0].TemperatureChange);
    }

    /// <summary>
    /// Frame modifiers sit at Column 0 and Beam 1. Area modifiers sit at Slab - RC 0 through
    /// Retaining Wall 3, so Wall is at 2. The assertions read them by these indexes.
    /// </summary>
    private static PropertyModifierSettings Modifiers()
    {
        var s = new PropertyModifierSettings();
        s.FrameModifiers.Add(new FramePropertyModifier("Column", 1, 1, 1, 1, 0.7, 0.7, 1, 1));
        s.FrameModifiers.Add(new FramePropertyModifier("Beam", 1, 1, 1, 0.01, 0.35, 0.35, 1, 1));
        foreach (var name in new[] { "Slab - RC", "Slab - PT", "Wall", "Retaining Wall" })
            s.AreaModifiers.Add(new AreaPropertyModifier(name, 0.25, 0.25, 0.25, 0.25, 0.25, 0.25, 1, 1, 1, 1));
        return s;
    }

    [Fact]
    public void PropertyModifiers_UserDefinedValuesReachTheModifierTheWritersRead()
    {
        var settings = Modifiers();
        var vm = new PropertyModifiersViewModel(settings);
        vm.IsBeam = true;
        vm.IsWall = true;
        var i3 = vm.FrameRows.Single(r => r.Name == "Moment of Inertia about 3 Axis");

        // In default mode a typed value is kept but the default is what is read.
        i3.Value = 0.5;
        // Beam I3 stays at its 0.35 default because the frame rows are still in default mode.
        Assert.Equal(0.35, settings.FrameModifiers[1].MomentOfInertia3);

        // Switching to user-defined writes the kept 0.5 into Beam. The area edit reaches Wall and
        // leaves Slab - RC at 0.25.
        vm.FrameIsUserDefined = true;
        vm.AreaIsUserDefined = true;
        vm.AreaRows.Single(r => r.Name == "Bending m11").Value = 0.1;
        Assert.Equal((0.5, 0.1, 0.25), (settings.FrameModifiers[1].MomentOfInertia3, settings.AreaModifiers[2].BendingM11, settings.AreaModifiers[0].BendingM11));
        Assert.Equal(ModifierMode.DefaultGoodValues, settings.FrameModifiers[0].Mode);

        // Rows follow the chosen element; each element keeps its own mode.
        vm.IsColumn = true;
        // Back on Column, the rows show Column's own 0.7 and its own default mode.
        Assert.Equal((0.7, true), (vm.FrameRows.Single(r => r.Name == "Moment of Inertia about 3 Axis").Value, vm.FrameIsDefaultMode));
    }

    [Fact]
    public void BaseRestraint_EditsADraft_ThatApplyAndDoneCommit()
    {
        var target = new BaseRestraintSettings { SelectedPreset = "Fixed", UX = true, UY = true, UZ = true, RX = true, RY = true, RZ = true };
        var vm = new BaseRestraintViewModel(target);
        bool closed = false;
        vm.CloseAction = () => closed = true;

        // Choosing Pinned changes only the draft: vm.RX turns off while target.RX stays on.
        vm.SelectPresetCommand.Execute("Pinned");
        Assert.Equal((false, true), (vm.RX, target.RX));

        // A hand edit relabels the draft: Custom, or the preset it now matches.
        vm.UZ = false;
        Assert.Equal("Custom", vm.SelectedPreset);
        // Apply copies the draft into the target without closing.
        vm.ApplyCommand.Execute(null);
        Assert.Equal(("Custom", false, false, false), (target.SelectedPreset, target.UZ, target.RX, closed));
        vm.UZ = true;
        vm.UX = false;
        // With UZ back on and UX off, the draft matches Roller X and is relabelled to it.
        Assert.Equal("Roller X", vm.SelectedPreset);

        vm.SelectedPreset = "Roller Y";
        // Ok commits the preset chosen by name and then closes.
        vm.OkCommand.Execute(null);
        Assert.Equal(("Roller Y", true, false, true), (target.SelectedPreset, target.UX, target.UY, closed));
    }
}
