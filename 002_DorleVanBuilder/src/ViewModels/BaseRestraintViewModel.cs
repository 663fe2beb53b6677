/*
 * Keeps a working copy of the six restraint flags and a preset name taken from a
 * BaseRestraintSettings, and writes them back to that target only when Apply or Ok runs. Choosing
 * a preset overwrites the six flags from BaseRestraintPresets. Toggling any flag re-matches all
 * six against the presets and relabels SelectedPreset. Ok commits first, then calls CloseAction if
 * one is set.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.ViewModels;

/// <summary>
/// Editable draft of a <see cref="BaseRestraintSettings"/> for the popup.
/// Checkboxes edit the working copy only; Apply commits it, Done applies
/// and closes.
/// </summary>
public class BaseRestraintViewModel : INotifyPropertyChanged
{
    private readonly BaseRestraintSettings _target;
    private string _preset = "Fixed";
    private bool _ux, _uy, _uz, _rx, _ry, _rz;

    public IReadOnlyList<string> PresetNames { get; } = BaseRestraintPresets.Names;

    public string SelectedPreset
    {
        get => _preset;
        // There is no equality check here, so choosing the current preset again still reapplies
        // its flags and raises every change event.
        set { _preset = value; OnPropertyChanged(); ApplyPreset(); }
    }

    public bool UX { get => _ux; set { _ux = value; OnPropertyChanged(); SyncPreset(); } }
    public bool UY { get => _uy; set { _uy = value; OnPropertyChanged(); SyncPreset(); } }
    public bool UZ { get => _uz; set { _uz = value; OnPropertyChanged(); SyncPreset(); } }
    public bool RX { get => _rx; set { _rx = value; OnPropertyChanged(); SyncPreset(); } }
    public bool RY { get => _ry; set { _ry = value; OnPropertyChanged(); SyncPreset(); } }
    public bool RZ { get => _rz; set { _rz = value; OnPropertyChanged(); SyncPreset(); } }

    public RelayCommand<string?> SelectPresetCommand { get; }
    public RelayCommand ApplyCommand { get; }
    public RelayCommand OkCommand { get; }

    /// <summary>Wired by the popup controller to close the window on Done.</summary>
    public System.Action? CloseAction { get; set; }

    public BaseRestraintViewModel(BaseRestraintSettings target)
    {
        _target = target;
        _ux = target.UX; _uy = target.UY; _uz = target.UZ;
        _rx = target.RX; _ry = target.RY; _rz = target.RZ;
        // The label is derived from the flags and not read from target.SelectedPreset, so a stored
        // label that disagrees with the flags is replaced on the next Apply.
        _preset = BaseRestraintPresets.MatchOrCustom(new BaseRestraintDof(_ux, _uy, _uz, _rx, _ry, _rz));

        SelectPresetCommand = new RelayCommand<string?>(p => { if (p is not null) SelectedPreset = p; });
        ApplyCommand = new RelayCommand(Apply);
        OkCommand = new RelayCommand(() => { Apply(); CloseAction?.Invoke(); });
    }

    private void Apply()
    {
        _target.SelectedPreset = _preset;
        _target.UX = _ux; _target.UY = _uy; _target.UZ = _uz;
        _target.RX = _rx; _target.RY = _ry; _target.RZ = _rz;
    }

    private void ApplyPreset()
    {
        // If TryResolve rejects a name, the flags are left as they are and only the label changes.
        if (!BaseRestraintPresets.TryResolve(_preset, out var dof)) return;
        // The backing fields are written directly, because the UX to RZ setters would call
        // SyncPreset once per flag and could relabel the preset halfway through.
        _ux = dof.UX; _uy = dof.UY; _uz = dof.UZ;
        _rx = dof.RX; _ry = dof.RY; _rz = dof.RZ;
        OnPropertyChanged(nameof(UX)); OnPropertyChanged(nameof(UY)); OnPropertyChanged(nameof(UZ));
        OnPropertyChanged(nameof(RX)); OnPropertyChanged(nameof(RY)); OnPropertyChanged(nameof(RZ));
    }

    /// <summary>Editing a checkbox by hand keeps the preset label honest (Custom if it drifts).</summary>
    private void SyncPreset()
    {
        var matched = BaseRestraintPresets.MatchOrCustom(new BaseRestraintDof(_ux, _uy, _uz, _rx, _ry, _rz));
        if (_preset == matched) return;
        // The field is set rather than SelectedPreset, because the property setter would call
        // ApplyPreset and rewrite the flags.
        _preset = matched;
        OnPropertyChanged(nameof(SelectedPreset));
    }

    public event PropertyChangedEventHandler? PropertyChanged;
    private void OnPropertyChanged([CallerMemberName] string? n = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(n));
}
