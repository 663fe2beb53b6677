/*
 * Edits the frame and area stiffness modifiers held in a settings object. The constructor picks
 * six modifiers by element name, and two selections (frame: column or beam; area: one of four)
 * choose which modifier each section shows. Each section exposes its modifier's mode as a pair of
 * radio-style booleans and its numeric fields as ModifierRow objects. Each row reads and writes
 * the chosen modifier directly through getter and setter delegates. Changing a category clears and
 * refills that section's rows, while changing a mode keeps the rows and makes each one re-announce
 * its value.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.ViewModels;

// ──────────────────────────────────────────────────────────────────────────────
//  ModifierRow
//  One row in the editable modifier table — wraps a double with two-way binding.
// ──────────────────────────────────────────────────────────────────────────────
public sealed class ModifierRow : INotifyPropertyChanged
{
    /// <summary>
    /// The delegates close over one modifier instance, and the row stores no value of its own, so
    /// Value always reflects that modifier's current state.
    /// </summary>
    private readonly Func<double> _get;
    private readonly Action<double> _set;

    public ModifierRow(string name, double defaultValue, Func<double> get, Action<double> set)
    {
        Name = name;
        DefaultValue = defaultValue;
        _get = get;
        _set = set;
    }

    public string Name { get; }
    /// <summary>
    /// Captured once at construction from the modifier's default property and never re-read
    /// afterwards.
    /// </summary>
    public double DefaultValue { get; }
    public double Value
    {
        get => _get();
        // Writes and notifies only when the new value differs by exact double comparison, so
        // assigning the same number raises nothing. NaN never compares equal, so assigning NaN
        // writes and notifies every time.
        set { if (_get() != value) { _set(value); OnPropertyChanged(); } }
    }

    /// <summary>
    /// Raises a Value change without writing anything, so bindings run the getter again after a
    /// mode switch.
    /// </summary>
    public void Refresh() => OnPropertyChanged(nameof(Value));

    public event PropertyChangedEventHandler? PropertyChanged;
    private void OnPropertyChanged([CallerMemberName] string? n = null) => PropertyChanged?.Invoke(this, new(n));
}

// ──────────────────────────────────────────────────────────────────────────────
//  PropertyModifiersViewModel
//  Coordinates the two-section layout: select a frame element (Column/Beam) at
//  the top and select an area element (Slab-RC/Slab-PT/Wall/Retaining Wall) at
//  the bottom. Each has its own Mode (default-good / user-defined) and its own
//  editable rows.
// ──────────────────────────────────────────────────────────────────────────────
public class PropertyModifiersViewModel : INotifyPropertyChanged
{
    public PropertyModifierSettings Settings { get; }

    public FramePropertyModifier Column { get; }
    public FramePropertyModifier Beam { get; }
    public AreaPropertyModifier SlabRC { get; }
    public AreaPropertyModifier SlabPT { get; }
    public AreaPropertyModifier Wall { get; }
    public AreaPropertyModifier RetainingWall { get; }

    public ObservableCollection<ModifierRow> FrameRows { get; } = new();
    public ObservableCollection<ModifierRow> AreaRows { get; } = new();

    /// <summary>
    /// First throws InvalidOperationException if any of the six exact element names, including the
    /// spaces around the hyphens, is missing from the settings lists. Both row sets are built last,
    /// against the initial Column and Slab - RC selections.
    /// </summary>
    public PropertyModifiersViewModel(PropertyModifierSettings settings)
    {
        Settings = settings;
        Column = settings.FrameModifiers.First(f => f.ElementName == "Column");
        Beam = settings.FrameModifiers.First(f => f.ElementName == "Beam");
        SlabRC = settings.AreaModifiers.First(a => a.ElementName == "Slab - RC");
        SlabPT = settings.AreaModifiers.First(a => a.ElementName == "Slab - PT");
        Wall = settings.AreaModifiers.First(a => a.ElementName == "Wall");
        RetainingWall = settings.AreaModifiers.First(a => a.ElementName == "Retaining Wall");

        RebuildFrameRows();
        RebuildAreaRows();
    }

    // ── Frame ────────────────────────────────────────────────────────────────
    private FrameCategory _frameCategory = FrameCategory.Column;

    /// <summary>
    /// IsColumn and IsBeam behave as a radio pair: assigning false is ignored, and only a true
    /// assignment switches the category, which then re-raises both flags.
    /// </summary>
    public bool IsColumn
    {
        get => _frameCategory == FrameCategory.Column;
        set { if (value) SetFrameCategory(FrameCategory.Column); }
    }
    public bool IsBeam
    {
        get => _frameCategory == FrameCategory.Beam;
        set { if (value) SetFrameCategory(FrameCategory.Beam); }
    }

    public FramePropertyModifier CurrentFrame => _frameCategory == FrameCategory.Column ? Column : Beam;

    /// <summary>
    /// The early return stops a repeated selection from rebuilding rows. The mode flags are
    /// re-raised because they now read from a different CurrentFrame. The rows are rebuilt last so
    /// they wrap the new modifier.
    /// </summary>
    private void SetFrameCategory(FrameCategory c)
    {
        if (_frameCategory == c) return;
        _frameCategory = c;
        OnPropertyChanged(nameof(IsColumn));
        OnPropertyChanged(nameof(IsBeam));
        OnPropertyChanged(nameof(CurrentFrame));
        OnPropertyChanged(nameof(FrameIsDefaultMode));
        OnPropertyChanged(nameof(FrameIsUserDefined));
        RebuildFrameRows();
    }

    public bool FrameIsDefaultMode
    {
        get => CurrentFrame.IsDefaultMode;
        // The mode is set on whichever modifier is current, so each element keeps its own mode
        // when the user switches categories and comes back.
        set { if (value) { CurrentFrame.Mode = ModifierMode.DefaultGoodValues; OnFrameModeChanged(); } }
    }
    public bool FrameIsUserDefined
    {
        get => CurrentFrame.IsUserDefined;
        set { if (value) { CurrentFrame.Mode = ModifierMode.UserDefined; OnFrameModeChanged(); } }
    }

    private void OnFrameModeChanged()
    {
        OnPropertyChanged(nameof(FrameIsDefaultMode));
        OnPropertyChanged(nameof(FrameIsUserDefined));
        // The rows are only refreshed, not rebuilt, because their delegates still target the same
        // modifier.
        foreach (var r in FrameRows) r.Refresh();
    }

    private void RebuildFrameRows()
    {
        // The rows are replaced rather than retargeted because each row's delegates are bound to
        // the modifier captured in m.
        FrameRows.Clear();
        var m = CurrentFrame;
        // For example, after a switch to Beam, this row reads Beam.AxialArea, writes edits to
        // Beam, and holds Beam.DefaultAxialArea as its DefaultValue.
        FrameRows.Add(new("Cross-section (Axial) Area", m.DefaultAxialArea, () => m.AxialArea, v => m.AxialArea = v));
        FrameRows.Add(new("Shear Area in 2 Direction", m.DefaultShearArea2, () => m.ShearArea2, v => m.ShearArea2 = v));
        FrameRows.Add(new("Shear Area in 3 Direction", m.DefaultShearArea3, () => m.ShearArea3, v => m.ShearArea3 = v));
        FrameRows.Add(new("Torsional Constant", m.DefaultTorsionalConstant, () => m.TorsionalConstant, v => m.TorsionalConstant = v));
        FrameRows.Add(new("Moment of Inertia about 2 Axis", m.DefaultMomentOfInertia2, () => m.MomentOfInertia2, v => m.MomentOfInertia2 = v));
        FrameRows.Add(new("Moment of Inertia about 3 Axis", m.DefaultMomentOfInertia3, () => m.MomentOfInertia3, v => m.MomentOfInertia3 = v));
        FrameRows.Add(new("Mass", m.DefaultMass, () => m.Mass, v => m.Mass = v));
        FrameRows.Add(new("Weight", m.DefaultWeight, () => m.Weight, v => m.Weight = v));
    }

    // ── Area ─────────────────────────────────────────────────────────────────
    private AreaCategory _areaCategory = AreaCategory.SlabRC;

    public bool IsSlabRC
    {
        get => _areaCategory == AreaCategory.SlabRC;
        set { if (value) SetAreaCategory(AreaCategory.SlabRC); }
    }
    public bool IsSlabPT
    {
        get => _areaCategory == AreaCategory.SlabPT;
        set { if (value) SetAreaCategory(AreaCategory.SlabPT); }
    }
    public bool IsWall
    {
        get => _areaCategory == AreaCategory.Wall;
        set { if (value) SetAreaCategory(AreaCategory.Wall); }
    }
    public bool IsRetainingWall
    {
        get => _areaCategory == AreaCategory.RetainingWall;
        set { if (value) SetAreaCategory(AreaCategory.RetainingWall); }
    }

    /// <summary>
    /// Any value other than the three listed falls back to SlabRC, which is also the initial
    /// selection.
    /// </summary>
    public AreaPropertyModifier CurrentArea => _areaCategory switch
    {
        AreaCategory.SlabPT => SlabPT,
        AreaCategory.Wall => Wall,
        AreaCategory.RetainingWall => RetainingWall,
        _ => SlabRC
    };

    /// <summary>
    /// This follows the same order as the frame version: update the field, re-raise all four flags,
    /// CurrentArea and the mode pair, and then rebuild the rows around the new modifier.
    /// </summary>
    private void SetAreaCategory(AreaCategory c)
    {
        if (_areaCategory == c) return;
        _areaCategory = c;
        OnPropertyChanged(nameof(IsSlabRC));
        OnPropertyChanged(nameof(IsSlabPT));
        OnPropertyChanged(nameof(IsWall));
        OnPropertyChanged(nameof(IsRetainingWall));
        OnPropertyChanged(nameof(CurrentArea));
        OnPropertyChanged(nameof(AreaIsDefaultMode));
        OnPropertyChanged(nameof(AreaIsUserDefined));
        RebuildAreaRows();
    }

    public bool AreaIsDefaultMode
    {
        get => CurrentArea.IsDefaultMode;
        // As with the frame section, the mode lives on the area modifier itself, so each of the
        // four area elements keeps its own mode.
        set { if (value) { CurrentArea.Mode = ModifierMode.DefaultGoodValues; OnAreaModeChanged(); } }
    }
    public bool AreaIsUserDefined
    {
        get => CurrentArea.IsUserDefined;
        set { if (value) { CurrentArea.Mode = ModifierMode.UserDefined; OnAreaModeChanged(); } }
    }

    private void OnAreaModeChanged()
    {
        OnPropertyChanged(nameof(AreaIsDefaultMode));
        OnPropertyChanged(nameof(AreaIsUserDefined));
        foreach (var r in AreaRows) r.Refresh();
    }

    /// <summary>
    /// Adds ten rows in a fixed order. Each delegate pair captures m, so edits made through these
    /// rows reach only the area modifier that was current when the rows were built.
    /// </summary>
    private void RebuildAreaRows()
    {
        AreaRows.Clear();
        var m = CurrentArea;
        AreaRows.Add(new("Membrane f11", m.DefaultMembraneF11, () => m.MembraneF11, v => m.MembraneF11 = v));
        AreaRows.Add(new("Membrane f22", m.DefaultMembraneF22, () => m.MembraneF22, v => m.MembraneF22 = v));
        AreaRows.Add(new("Membrane f12", m.DefaultMembraneF12, () => m.MembraneF12, v => m.MembraneF12 = v));
        AreaRows.Add(new("Bending m11", m.DefaultBendingM11, () => m.BendingM11, v => m.BendingM11 = v));
        AreaRows.Add(new("Bending m22", m.DefaultBendingM22, () => m.BendingM22, v => m.BendingM22 = v));
        AreaRows.Add(new("Bending m12", m.DefaultBendingM12, () => m.BendingM12, v => m.BendingM12 = v));
        AreaRows.Add(new("Shear v13", m.DefaultShearV13, () => m.ShearV13, v => m.ShearV13 = v));
        AreaRows.Add(new("Shear v23", m.DefaultShearV23, () => m.ShearV23, v => m.ShearV23 = v));
        AreaRows.Add(new("Mass", m.DefaultMass, () => m.Mass, v => m.Mass = v));
        AreaRows.Add(new("Weight", m.DefaultWeight, () => m.Weight, v => m.Weight = v));
    }

    public event PropertyChangedEventHandler? PropertyChanged;
    /// <summary>
    /// When no name is passed, CallerMemberName supplies the calling member's name. The helper
    /// methods pass explicit nameof values because they raise changes for properties other than
    /// themselves.
    /// </summary>
    private void OnPropertyChanged([CallerMemberName] string? n = null) =>
        PropertyChanged?.Invoke(this, new(n));
}
