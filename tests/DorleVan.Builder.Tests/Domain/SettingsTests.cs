/*
 * Exercises the project settings: wall label formats, one reinforcement row per rounded wall
 * thickness, and diaphragm story assignments. It also covers the fallbacks for covers and ETABS
 * naming templates, the mode that decides which property modifier value shows, and undo and redo
 * order.
 */
using DorleVan.Builder.Models;
using Xunit;

namespace DorleVan.Builder.Tests.Domain;

public class SettingsTests
{
    [Fact]
    public void WallLabels_FollowTheNamingScheme()
    {
        var naming = new WallLabelNamingSettings();
        var letters = new WallLabelNamingSettings { CoreNamePrefix = "Core", CoreSequenceType = "Letters", CoreWallSeparator = ".", ShearWallNamePrefix = "SW" };

        // The letter sequence counts in base 26 with A as 1, so 28 gives AB. FromLetters reads
        // "ab" back as 28, ignores case, and returns 0 for "A1".
        Assert.Equal(("C1-W1", "W12"), (naming.FormatCoreWallLabel(1, 1), naming.FormatShearWallLabel(12)));
        Assert.Equal(("CoreAB.W3", "SW4"), (letters.FormatCoreWallLabel(28, 3), letters.FormatShearWallLabel(4)));
        Assert.Equal((28, 26, 0), (WallLabelNamingSettings.FromLetters("ab"), WallLabelNamingSettings.FromLetters("Z"), WallLabelNamingSettings.FromLetters("A1")));
        // Column groups are numbered with a three-digit sequence.
        Assert.Equal(("007", "1234"), (WallLabelNamingSettings.FormatSequence(7, "C001"), WallLabelNamingSettings.FormatSequence(1234, "C001")));
    }

    [Fact]
    public void WallReinforcement_KeepsOneRowPerWallThickness()
    {
        var settings = new WallReinforcementSettings();
        // 250.4 becomes a 250 row, the two 200s become one row, and 0 adds none.
        settings.EnsureRows(new[] { 250.4, 200, 200, 0 });
        settings.Rows[0].BarId = "T20";

        // Rows for thicknesses no longer given (250) are removed. The 200 row keeps its T20 bar,
        // and 300.2 adds a 300 row.
        settings.EnsureRows(new[] { 200.0, 300.2 });
        settings.NormalizeBarIds(id => id == "T16" ? "T16" : null);

        Assert.Equal(new[] { (200, "T20"), (300, "T16") }, settings.Rows.Select(r => (r.ThicknessMm, r.BarId)));
        // 299.6 rounds to the 300 row, and 250 no longer has a row.
        Assert.Equal(200.0, settings.ForThickness(299.6)!.SpacingMm);
        Assert.Null(settings.ForThickness(250));
    }

    [Fact]
    public void Diaphragms_EnsureAPrimaryAndAssignEveryStory()
    {
        // A blank name gives a single diaphragm named D1 that keeps the SemiRigid rigidity.
        var settings = new DiaphragmSettings { Name = " ", Rigidity = DiaphragmRigidity.SemiRigid };
        settings.StoryAssignments.Add(new StoryDiaphragmAssignment { StoryName = "Story1", DiaphragmName = "" });

        settings.EnsureStoryAssignments(new[] { "Base", "Story1" });

        Assert.Equal(("D1", DiaphragmRigidity.SemiRigid), (settings.Definitions.Single().Name, settings.Definitions[0].Rigidity));
        // The existing Story1 assignment keeps its empty name, and Base is appended with D1.
        Assert.Equal(new[] { ("Story1", ""), ("Base", "D1") }, settings.StoryAssignments.Select(a => (a.StoryName, a.DiaphragmName)));
    }

    [Fact]
    public void EtabsInputs_FallBackWhereTheProjectHasNoValue()
    {
        var cover = new CoverSettings();
        cover.Items.Add(new CoverSetting { Key = "Columns", CoverMm = 50 });
        cover.Items.Add(new CoverSetting { Key = null, ElementName = "Beams", CoverMm = 25 });
        var naming = EtabsNamingSettings.CreateDefaults();
        naming.Templates[0].Template = " ";
        var modifier = new FramePropertyModifier("Column", 1.0, 1.0, 1.0, 0.7, 0.7, 0.7, 1.0, 1.0) { MomentOfInertia2 = 0.5 };

        // The key match ignores case. The Beams item has no key, so its ElementName is not matched
        // and the fallback of 40 is used.
        Assert.Equal((50.0, 40.0), (cover.CoverForKey("columns", 40), cover.CoverForKey("Beams", 40)));
        // A blank template counts as none, and the section type is matched regardless of case.
        Assert.Null(naming.GetTemplate(naming.Templates[0].SectionType));
        Assert.Equal(naming.Templates[1].Template, naming.GetTemplate(naming.Templates[1].SectionType.ToUpperInvariant()));
        // An unknown section type gives an empty string.
        Assert.Equal("", EtabsNamingDefaults.Get("unknown"));
        // Default good values hide the edited factor until the mode is user defined.
        Assert.Equal(0.7, modifier.MomentOfInertia2);
        // Only a user-defined mode shows the edited 0.5, while the default stays 0.7.
        modifier.Mode = ModifierMode.UserDefined;
        Assert.Equal((0.5, 0.7), (modifier.MomentOfInertia2, modifier.DefaultMomentOfInertia2));
    }

    [Fact]
    public void UndoRedo_ReplaysActionsInOrder_AndANewActionDropsTheRedoStack()
    {
        var log = new List<string>();
        var manager = new UndoRedoManager();
        manager.Push(new DelegateUndoRedoAction("Draw Beam", () => log.Add("-beam"), () => log.Add("+beam")));
        manager.Push(new DelegateUndoRedoAction("Move Column", () => log.Add("-move"), () => log.Add("+move")));

        // Undo returns the name of the action it undid, and null once nothing is left.
        Assert.Equal("Move Column", manager.Undo());
        Assert.Equal("Draw Beam", manager.Undo());
        Assert.Null(manager.Undo());
        Assert.Equal("Draw Beam", manager.Redo());
        // A new push after a redo drops Move Column from the redo stack.
        manager.Push(new DelegateUndoRedoAction("Draw Pile", () => { }, () => { }));

        // Each undo runs its first delegate and the redo runs its second, in call order.
        Assert.Equal(new[] { "-move", "-beam", "+beam" }, log);
        Assert.Equal((true, false), (manager.CanUndo, manager.CanRedo));
        Assert.Null(manager.Redo());
    }
}
