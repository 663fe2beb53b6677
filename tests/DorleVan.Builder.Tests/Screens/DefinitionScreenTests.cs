/*
 * The grid, level and quick-start screens stage edits in their own rows. They write the project's
 * grid and level collections only on commit. Each test builds fresh collections with Grids and
 * Levels, edits through the view model, then checks those collections. Where a commit is refused,
 * it checks the messages DorleVanDialog collected in Shown, or it sets the Answer that the dialog
 * returns. Answer and Shown are static members, so tests set Answer or clear Shown before relying
 * on them.
 */
using System.Collections.ObjectModel;
using System.Windows;
using DorleVan.Builder.Elements.Columns;
using DorleVan.Builder.Models;
using DorleVan.Builder.ViewModels;
using DorleVan.Builder.Views;
using Xunit;

namespace DorleVan.Builder.Tests.Screens;

/// <summary>The screens' message dialog is shared state, so the screens tests run one at a time.</summary>
[CollectionDefinition("Screens dialog")]
public class ScreensDialogCollection { }

[Collection("Screens dialog")]
public class DefinitionScreenTests
{
    /// <summary>
    /// One direction's grid lines, with the given ids at absolute positions.
    /// </summary>
    private static ObservableCollection<BuilderGrid> Grids(GridDirection d, params (string Id, double Pos)[] lines) =>
        new(lines.Select(l => new BuilderGrid { GridId = l.Id, Direction = d, Position = l.Pos }));

    /// <summary>
    /// A base at 0 and two 4 m storeys.
    /// </summary>
    private static ObservableCollection<BuilderLevel> Levels() => new()
    {
        new BuilderLevel { Name = "Base", IsBase = true, Elevation = 0 },
        new BuilderLevel { Name = "Story1", Height = 4, Elevation = 4 },
        new BuilderLevel { Name = "Story2", Height = 4, Elevation = 8 },
    };

    [Fact]
    public void QuickStart_CreatesTheGridsAndLevels()
    {
        var (x, y, levels) = (Grids(GridDirection.X, ("1", 0), ("2", 5)), Grids(GridDirection.Y, ("A", 0)), Levels());
        // The last argument reports how many elements are placed, which is read when committing.
        var vm = new QuickStartViewModel(x, y, levels, () => 0);
        bool? closed = null;
        vm.RequestClose += ok => closed = ok;

        Assert.Equal((2, 5.0, 1, 2, 4.0), (vm.XGridCount, vm.XGridSpacing, vm.YGridCount, vm.StoryCount, vm.StoryHeight));
        (vm.XGridCount, vm.YGridCount, vm.YGridSpacing, vm.StoryCount, vm.StoryHeight) = (3, 28, 7.5, 3, 3.5);
        Assert.True(vm.HasUnappliedEdits);
        // The preview lists levels top first: Story3 at 3 x 3.5 = 10.5, shown as "+10.50 m".
        Assert.Equal(("Story3", "+10.50 m"), (vm.PreviewLevels[0].Name, vm.PreviewLevels[0].ElevationText));
        vm.ApplyCommand.Execute(null);

        Assert.True(closed);
        Assert.False(vm.HasUnappliedEdits);
        Assert.Equal(new[] { ("1", 0.0), ("2", 5.0), ("3", 10.0) }, x.Select(g => (g.GridId, g.Position)));
        // Y ids run past Z to two letters: index 25 is "Z" and index 27 is "AB", at 27 x 7.5 =
        // 202.5.
        Assert.Equal(("Z", "AB", 202.5, GridDirection.Y), (y[25].GridId, y[27].GridId, y[27].Position, y[27].Direction));
        Assert.Equal(new[] { ("Base", 0.0, true), ("Story1", 3.5, false), ("Story2", 7.0, false), ("Story3", 10.5, false) },
            levels.Select(l => (l.Name, l.Elevation, l.IsBase)));
    }

    [Fact]
    public void QuickStart_RefusesToOverwriteAnOutsideCommitOrPlacedElementsUnlessConfirmed()
    {
        var (x, y, levels) = (Grids(GridDirection.X, ("1", 0)), Grids(GridDirection.Y, ("A", 0)), Levels());
        int placed = 0;
        var vm = new QuickStartViewModel(x, y, levels, () => placed);

        // Without edits an outside commit is simply shown; with edits it makes the session conflicted.
        x.Add(new BuilderGrid { GridId = "2", Position = 6 });
        // With no edits, an outside commit is reloaded: two X lines now 6 apart.
        vm.OnExternalCommit();
        Assert.Equal((2, 6.0, false), (vm.XGridCount, vm.XGridSpacing, vm.IsConflicted));
        vm.StoryCount = 5;
        vm.OnExternalCommit();
        // After an edit, an outside commit blocks Apply and TryCommit, and the levels stay
        // untouched.
        Assert.True(vm.IsConflicted);
        Assert.False(vm.ApplyCommand.CanExecute(null));
        Assert.False(vm.TryCommit());
        Assert.Equal(3, levels.Count);

        // Reload drops the edits; placed elements need a Yes before levels are rebuilt.
        vm.ReloadCommand.Execute(null);
        vm.StoryCount = 1;
        placed = 4;
        // Four placed elements make a rebuild ask first; No refuses it.
        DorleVanDialog.Answer = MessageBoxResult.No;
        Assert.False(vm.TryCommit());
        Assert.Equal(3, levels.Count);
        DorleVanDialog.Answer = MessageBoxResult.Yes;
        Assert.True(vm.TryCommit());
        Assert.Equal(new[] { "Base", "Story1" }, levels.Select(l => l.Name));

        vm.StoryHeight = 0;
        // A zero storey height is refused, and Story1 keeps the 4 m from the last commit.
        Assert.False(vm.TryCommit());
        Assert.Equal(4.0, levels[1].Height);
    }

    [Fact]
    public void GridManager_StagesEditsAndCommitsThemOnOk()
    {
        var (x, y) = (Grids(GridDirection.X, ("1", 0), ("2", 5)), Grids(GridDirection.Y, ("A", 0), ("B", 4)));
        var vm = new GridManagerViewModel(x, y);
        int committed = 0;
        vm.Committed += () => committed++;

        // Spacing is measured from the previous line. Row 2 moves to 6 in the preview only, so
        // x[1] stays at 5.
        vm.XRows[1].Spacing = 6;
        vm.AddYCommand.Execute(null);
        Assert.True(vm.HasStagedChanges);
        Assert.Equal(5.0, x[1].Position);
        // The added row C lands at 8, 4 beyond B, the same as the A to B spacing.
        Assert.Equal(("C", 8.0), (vm.YRows[2].Id, vm.YRows[2].AbsolutePosition));
        Assert.Contains(vm.PreviewLines, l => l is { Id: "2", Direction: GridDirection.X, AbsolutePosition: 6 });

        vm.SetSelectedYRows(new[] { vm.YRows[0] });
        vm.DeleteYCommand.Execute(null);
        vm.OkCommand.Execute(null);

        Assert.Equal(1, committed);
        Assert.False(vm.HasStagedChanges);
        Assert.Equal(new[] { ("1", 0.0), ("2", 6.0) }, x.Select(g => (g.GridId, g.Position)));
        // Deleting A keeps B and C at their absolute positions 4 and 8.
        Assert.Equal(new[] { ("B", 4.0, GridDirection.Y), ("C", 8.0, GridDirection.Y) }, y.Select(g => (g.GridId, g.Position, g.Direction)));
    }

    [Fact]
    public void GridManager_RefusesADuplicateOrEmptyName()
    {
        var (x, y) = (Grids(GridDirection.X, ("1", 0), ("2", 5)), Grids(GridDirection.Y, ("A", 0)));
        var vm = new GridManagerViewModel(x, y);
        // Shown is cleared so only this test's messages are compared.
        DorleVanDialog.Shown.Clear();

        // The trimmed name "2" clashes with X grid "2", so names must be unique across both
        // directions.
        vm.YRows[0].Id = " 2 ";
        Assert.False(vm.TryCommit());
        vm.YRows[0].Id = " ";
        Assert.False(vm.TryCommit());
        vm.YRows[0].Id = "A";
        vm.XRows[1].Spacing = 0;
        Assert.False(vm.TryCommit());

        Assert.Equal(new[] { "Duplicate grid names: 2", "Grid names must not be empty.", "Grid '2' must have a positive spacing (> 0 m)." },
            DorleVanDialog.Shown);
        // No refused commit wrote anything.
        Assert.Equal(("A", 5.0), (y[0].GridId, x[1].Position));
    }

    [Fact]
    public void LevelManager_StagesEditsAndCommitsThemWithTheRenamesCarriedToElements()
    {
        var levels = Levels();
        // The column sits on Story1 with its top at Story2, so the rename must reach its
        // TopLevelId.
        var column = new ColumnElement { Identity = new() { LevelId = "Story1" }, LevelSpan = new() { TopLevelId = "Story2" } };
        var columns = new Dictionary<string, List<ColumnElement>> { ["Story1"] = new() { column } };
        var vm = new LevelManagerViewModel(levels, columnsByLevel: columns);
        int committed = 0;
        vm.Committed += () => committed++;

        // A Story1 height of 3 moves the next level to 7 and the added Story3 to 11. The name "
        // Roof " is stored trimmed.
        vm.DisplayRows[1].Height = 3;
        vm.DisplayRows[2].Name = " Roof ";
        vm.AddStoryCommand.Execute(null);
        Assert.True(vm.HasStagedChanges);
        Assert.Equal(("Story3", 11.0), (vm.DisplayRows[3].Name, vm.DisplayRows[3].Elevation));
        // The levels are untouched until Ok.
        Assert.Equal("Story2", levels[2].Name);

        vm.OkCommand.Execute(null);

        Assert.Equal(1, committed);
        Assert.Equal(new[] { ("Base", 0.0), ("Story1", 3.0), ("Roof", 7.0), ("Story3", 11.0) }, levels.Select(l => (l.Name, l.Elevation)));
        Assert.Equal("Roof", column.LevelSpan.TopLevelId);
    }

    [Fact]
    public void LevelManager_RefusesADuplicateOrEmptyName()
    {
        var levels = Levels();
        var vm = new LevelManagerViewModel(levels);
        DorleVanDialog.Shown.Clear();

        // Names are compared ignoring case, so "story1" clashes with Story1.
        vm.DisplayRows[2].Name = "story1";
        vm.OkCommand.Execute(null);
        vm.DisplayRows[2].Name = "";
        vm.OkCommand.Execute(null);

        Assert.Equal(new[] { "Duplicate story names: Story1", "Story names must not be empty." }, DorleVanDialog.Shown);
        // Both refusals leave the levels unchanged.
        Assert.Equal("Story2", levels[2].Name);
    }

    [Fact]
    public void LevelManager_KeepsEachStoreysElementsWhenAStoreyIsDeletedOrTwoSwapNames()
    {
        var levels = Levels();
        var (lower, upper) = (new ColumnElement { Identity = new() { LevelId = "Story1" } }, new ColumnElement { Identity = new() { LevelId = "Story2" } });
        var columns = new Dictionary<string, List<ColumnElement>> { ["Story1"] = new() { lower }, ["Story2"] = new() { upper } };
        var vm = new LevelManagerViewModel(levels, columnsByLevel: columns);
        vm.SetSelectedRows(new[] { vm.DisplayRows[1] });
        vm.DeleteStoryCommand.Execute(null);
        vm.OkCommand.Execute(null);
        Assert.Equal(new[] { "Base", "Story2" }, levels.Select(l => l.Name));
        // Deleting Story1 leaves Story2's column under Story2.
        Assert.Same(upper, Assert.Single(columns["Story2"]));

        levels = Levels();
        columns = new Dictionary<string, List<ColumnElement>> { ["Story1"] = new() { lower }, ["Story2"] = new() { upper } };
        vm = new LevelManagerViewModel(levels, columnsByLevel: columns);
        (vm.DisplayRows[1].Name, vm.DisplayRows[2].Name) = ("Story2", "Story1");
        vm.OkCommand.Execute(null);
        // After the swap, each column list follows its storey and each column's LevelId takes the
        // new name.
        Assert.Equal((upper, "Story1"), (Assert.Single(columns["Story1"]), upper.Identity.LevelId));
        Assert.Equal((lower, "Story2"), (Assert.Single(columns["Story2"]), lower.Identity.LevelId));
    }
}
