/*
 * Drives each settings screen's view model the way its screen would, then asserts on the model
 * objects it was built from, so a pass shows the edits land where the ETABS writers, the material
 * resolver and the drawing outputs read them. Each test builds its models, wraps them in one view
 * model and checks both sides after a few edits.
 */
using System.Collections.ObjectModel;
using DorleVan.Builder.Models;
using DorleVan.Builder.Services.EtabsDirect;
using DorleVan.Builder.ViewModels;
using Xunit;

namespace DorleVan.Builder.Tests.Screens;

/// <summary>
/// xUnit runs the tests of one named collection one at a time, not in parallel with each other.
/// </summary>
[Collection("Screens dialog")]
public class SettingsScreenTests
{
    [Fact]
    public void Covers_ChangeTheCoverTheEtabsWritersRead()
    {
        // Fills the table with one row per cover category at its default, so the view model sees a
        // complete set.
        var settings = new CoverSettings();
        foreach (var def in CoverCategory.All)
            settings.Items.Add(new CoverSetting { Key = def.Key, ElementName = def.Label, CoverMm = def.DefaultMm });
        var vm = new CoverSettingsViewModel(settings);

        // The edit goes through the view model's row, found by its label, not through the settings
        // object.
        vm.Items.Single(i => i.ElementName == "Columns").CoverMm = 55;

        // Each second argument differs from the value expected, so a pass shows the numbers come
        // from the stored rows: Columns gives the edited 55, not 40, and Beams gives its stored
        // 40, not 0.
        Assert.Equal((55.0, 40.0), (settings.CoverForKey("Columns", 40), settings.CoverForKey("Beams", 0)));
    }

    [Fact]
    public void MaterialLibraryAndElementMaterials_SetTheMaterialTheEtabsWriterResolves()
    {
        var concrete = new ObservableCollection<ConcreteMaterial> { new() { DorleVanName = "C32/40", EtabsName = "C32/40" } };
        var assignments = new ObservableCollection<ElementTypeMaterialSettings>
        {
            new("Column", "Long.", "Ties") { ConcreteMaterialName = "C32/40" },
            new("SteelBeams", "", "") { SteelMaterialName = "S355" },
        };
        // The library is built on the same concrete collection the resolver reads later, so adding
        // C60 here shows up in the element screen's names and in the resolved ETABS name.
        var library = new MaterialLibraryViewModel(concrete, new(), new() { new SteelMaterial { DorleVanName = "S355" } });
        library.ConcreteMaterials.Add(new ConcreteMaterial { DorleVanName = "C60", EtabsName = "C60/75" });

        var vm = new ElementMaterialSettingsViewModel(assignments, concrete, new(), library.SteelMaterials);
        // Index 1 is "C60", the library's addition after the existing "C32/40".
        vm.ConcreteElements.Single().ConcreteMaterialName = vm.ConcreteMaterialNames[1];

        Assert.Equal(new[] { "C32/40", "C60" }, vm.ConcreteMaterialNames);
        Assert.Equal(("SteelBeams", "S355"), (vm.SteelElements.Single().ElementType, vm.SteelMaterialNames.Single()));
        // The lower-case "column" still finds the "Column" row, whose DorleVan name "C60" resolves
        // to its ETABS name "C60/75".
        Assert.Equal("C60/75", MaterialResolver.ResolveEtabsName("column", concrete, assignments, out var warning));
        Assert.Null(warning);
    }

    [Fact]
    public void RebarSizes_RenameCarriesTheBarIdToTheTiePickAndColumnDesigns()
    {
        var sizes = new ObservableCollection<RebarSize>
        {
            new() { BarId = "T10", BarDiameter = 10 },
            new() { BarId = "T16", BarDiameter = 16 },
        };
        string? tie = "t10";
        var renames = new List<(string, string)>();
        // The three delegates read the tie pick, write it back and report each rename as an (old,
        // new) pair.
        var vm = new RebarSizesViewModel(sizes, () => tie, id => tie = id, (o, n) => renames.Add((o, n)));

        // " H10 " is stored trimmed as "H10", and the tie pick "t10" follows it although its case
        // differs from "T10".
        Assert.True(vm.TryApplyBarIdEdit(sizes[0], " H10 ", out _));
        // "h10" is refused as a duplicate of "H10" despite the case, so T16 keeps its id and no
        // second rename is reported.
        Assert.False(vm.TryApplyBarIdEdit(sizes[1], "h10", out var error));

        Assert.Equal(("H10", "H10", "T16"), (tie, sizes[0].BarId, sizes[1].BarId));
        Assert.Equal(new[] { ("T10", "H10") }, renames);
        Assert.Equal("Bar ID 'h10' is already used.", error);
    }

    [Fact]
    public void EtabsNaming_InsertsParametersIntoTheTemplateTheWriterReads()
    {
        var naming = EtabsNamingSettings.CreateDefaults();
        var concrete = new ObservableCollection<ConcreteMaterial> { new() { DorleVanName = "C40/50", EtabsName = "C40" } };
        var assignments = new ObservableCollection<ElementTypeMaterialSettings> { new("ShearWall", "", "") { ConcreteMaterialName = "C40/50" } };
        var vm = new EtabsNamingSettingsViewModel(naming, concrete, assignments);

        vm.SelectedTemplate = vm.Templates.Single(t => t.SectionType == "Wall");
        vm.SelectedTemplate.Template = "W";
        // With the template set to "W", the insert gives "W{Thickness}".
        vm.InsertParameter("{Thickness}");

        // The lower-case "wall" still reads the Wall template; the material shown is the ETABS
        // name "C40" of the ShearWall's "C40/50".
        Assert.Equal(("W{Thickness}", "C40"), (naming.GetTemplate("wall"), vm.SelectedTemplate.MaterialName));
    }

    [Fact]
    public void ModelingTechniques_SetTheBeamColumnMethod()
    {
        var settings = new BeamColumnModelingSettings();
        var vm = new ModelingTechniquesViewModel(settings);

        vm.IsAsDrawn = true;
        // Clearing IsAsDrawn leaves the method at AsDrawn, as the assert shows, and
        // IsCenterToCenter stays false.
        vm.IsAsDrawn = false;

        Assert.Equal((BeamColumnModelingMethod.AsDrawn, false), (settings.Method, vm.IsCenterToCenter));
    }

    [Fact]
    public void DrawingOutputs_PickLevelsPerOutput()
    {
        var outputs = new ObservableCollection<DrawingOutputDefinition>
        {
            new() { Type = DrawingOutputType.LoadingPlans },
            new() { Type = DrawingOutputType.Sections },
        };
        var levels = new ObservableCollection<BuilderLevel> { new() { Name = "Base" }, new() { Name = "Story1" } };
        var vm = new DrawingOutputSetupViewModel(outputs, levels);

        var row = vm.Outputs[0];
        row.Enabled = true;
        row.AllLevels = false;
        // Selecting Story1, then Base, then clearing Story1 leaves only Base in the model's list.
        row.Levels[1].IsSelected = true;
        row.Levels[0].IsSelected = true;
        row.Levels[1].IsSelected = false;

        Assert.Equal(new[] { "Base" }, outputs[0].SelectedLevelNames);
        Assert.Equal((true, false), (outputs[0].Enabled, outputs[0].AllLevels));
        // The untouched second output keeps AllLevels true.
        Assert.Equal((true, true), (row.PicksLevels, outputs[1].AllLevels));
    }
}
