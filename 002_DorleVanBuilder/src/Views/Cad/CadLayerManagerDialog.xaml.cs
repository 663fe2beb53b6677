/*
 * Shows one row per layer of the full CAD store and edits the shared reference state, which the
 * dialog does not own. Each row is either an active row or a removed row, chosen by the state's
 * removed-layer list. Visibility toggles only write state and call the change callback. Isolate,
 * remove, re-add, show-all, hide-all and exit-isolation also rebuild every row through Populate,
 * because they can change other rows or a row's kind. The text filter only collapses rows that
 * already exist, so Populate reapplies it after each rebuild.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DorleVan.Builder.Models.Cad;
using DorleVan.Builder.Services.Cad;

namespace DorleVan.Builder.Views.Cad;

/// <summary>Manage the imported CAD reference's layers: per-layer visibility toggle, "isolate" (one layer solo), and "remove from this project" (a per-project override — the .dxf itself is never modified). Every edit is reported through the change callback right away.</summary>
public partial class CadLayerManagerDialog : Window
{
    private readonly CadGeometryStore _store;
    private readonly CadReferenceState _state;
    private readonly Action _onChanged;
    /// <summary>
    /// Mirrors LayerList's children in the same order so ApplyFilter can reach every row; each
    /// row's Tag holds its layer name.
    /// </summary>
    private readonly List<FrameworkElement> _rows = new();

    public CadLayerManagerDialog(CadGeometryStore fullStore, CadReferenceState state, Action onChanged)
    {
        _store = fullStore;
        _state = state;
        _onChanged = onChanged;
        InitializeComponent();
        Populate();
    }

    /// <summary>
    /// Rebuilds all rows from the current state, so any edit that changes more than the clicked
    /// checkbox must call this afterwards.
    /// </summary>
    private void Populate()
    {
        LayerList.Children.Clear();
        _rows.Clear();
        // Captured once per rebuild and handed to every Isolate button, so isolation always
        // considers every layer in the store, removed ones included.
        var allNames = _store.Layers.Select(l => l.Name).ToList();
        foreach (CadLayer l in _store.Layers)
        {
            FrameworkElement row = _state.RemovedLayers.Contains(l.Name) ? BuildRemovedRow(l) : BuildActiveRow(l, allNames);
            // ApplyFilter casts this Tag back to string, so every row must get one.
            row.Tag = l.Name;
            _rows.Add(row);
            LayerList.Children.Add(row);
        }

        ExitIsolationButton.Visibility = _state.IsolatedLayers.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        // Rows were just recreated visible; this re-hides those that don't match the current
        // filter text.
        ApplyFilter();
    }

    private FrameworkElement BuildActiveRow(CadLayer l, List<string> allNames)
    {
        // A per-project override in LayerVisibility wins; without one the layer's own IsVisible
        // flag is used.
        bool visible = _state.LayerVisibility.TryGetValue(l.Name, out bool v) ? v : l.IsVisible;

        // With LastChildFill the last child added takes the leftover width, so the right-docked
        // buttons must be added before the checkbox.
        var row = new DockPanel { Margin = new Thickness(0, 2, 0, 2), LastChildFill = true };

        var removeBtn = SmallButton("Remove", "Remove this layer from the reference in THIS project only (the .dxf is not changed)");
        removeBtn.Click += (_, _) => RemoveLayer(l.Name);
        DockPanel.SetDock(removeBtn, Dock.Right);
        row.Children.Add(removeBtn);

        Button isolateBtn = SmallButton("Isolate", "Show only this layer (hide all others)");
        isolateBtn.Click += (_, _) => IsolateLayer(l.Name, allNames);
        DockPanel.SetDock(isolateBtn, Dock.Right);
        row.Children.Add(isolateBtn);

        var cb = new CheckBox
        {
            Content = $"{l.Name}   ({l.EntityCount})",
            IsChecked = visible,
            Foreground = new SolidColorBrush(Color.FromRgb(0xB8, 0xC4, 0xD0)),
            FontSize = 12,
            VerticalAlignment = VerticalAlignment.Center
        };
        // The handlers are attached after IsChecked is set in the initializer, so building a row
        // never fires SetVisibility or the callback.
        cb.Checked += (_, _) => SetVisibility(l.Name, true);
        cb.Unchecked += (_, _) => SetVisibility(l.Name, false);
        row.Children.Add(cb);
        return row;
    }

    private FrameworkElement BuildRemovedRow(CadLayer l)
    {
        var row = new DockPanel { Margin = new Thickness(0, 2, 0, 2), LastChildFill = true };
        var readd = SmallButton("Re-add", "Re-add this layer to the reference");
        readd.Click += (_, _) => ReAddLayer(l.Name);
        DockPanel.SetDock(readd, Dock.Right);
        row.Children.Add(readd);
        row.Children.Add(new TextBlock
        {
            Text = $"{l.Name}   ({l.EntityCount})   — removed",
            Foreground = new SolidColorBrush(Color.FromRgb(0x6B, 0x76, 0x83)),
            FontStyle = FontStyles.Italic,
            FontSize = 12,
            VerticalAlignment = VerticalAlignment.Center,
            TextTrimming = TextTrimming.CharacterEllipsis
        });
        return row;
    }

    private static Button SmallButton(string content, string tip) => new()
    {
        Content = content,
        Margin = new Thickness(4, 0, 0, 0),
        Padding = new Thickness(6, 1, 6, 1),
        FontSize = 11,
        ToolTip = tip
    };

    /// <summary>
    /// No rebuild is needed here because the clicked checkbox already shows the new value.
    /// </summary>
    private void SetVisibility(string name, bool visible)
    {
        _state.LayerVisibility[name] = visible;
        _onChanged();
    }

    private void IsolateLayer(string name, List<string> allNames)
    {
        // The clicked layer is passed as a one-item list, and the rebuild follows because every
        // other row's checkbox may change.
        LayerFilter.IsolateLayers(_state, new[] { name }, allNames);
        _onChanged();
        Populate();
    }

    private void RemoveLayer(string name)
    {
        MessageBoxResult r = DorleVanDialog.Show(this,
            "Remove this layer from the imported reference in THIS project only? The original .dxf file is not changed.",
            "Remove CAD Layer",
            MessageBoxButton.OKCancel, MessageBoxImage.Question);
        // Cancel or closing the prompt leaves the state alone and skips the callback.
        if (r != MessageBoxResult.OK) return;
        _state.RemovedLayers.Add(name);
        _onChanged();
        Populate();
    }

    private void ReAddLayer(string name)
    {
        _state.RemovedLayers.Remove(name);
        _onChanged();
        Populate();
    }

    private void ExitIsolation_Click(object sender, RoutedEventArgs e)
    {
        LayerFilter.ClearIsolation(_state);
        _onChanged();
        Populate();
    }

    private void ShowAll_Click(object sender, RoutedEventArgs e)
    {
        // Passes every store layer name, including removed ones, to LayerFilter.
        LayerFilter.ShowLayers(_state, _store.Layers.Select(l => l.Name));
        _onChanged();
        Populate();
    }

    private void HideAll_Click(object sender, RoutedEventArgs e)
    {
        foreach (CadLayer l in _store.Layers)
        {
            // Removed layers get no visibility override, because their rows have no checkbox.
            if (_state.RemovedLayers.Contains(l.Name)) continue;
            _state.LayerVisibility[l.Name] = false;
        }

        _onChanged();
        Populate();
    }

    private void Filter_Changed(object sender, System.Windows.Controls.TextChangedEventArgs e) => ApplyFilter();

    /// <summary>
    /// Trimmed, case-insensitive substring match on the layer name; for example, "wall" keeps a
    /// layer named "A-WALL", and an empty box shows every row.
    /// </summary>
    private void ApplyFilter()
    {
        string q = FilterBox.Text.Trim();
        foreach (FrameworkElement row in _rows)
        {
            string layerName = (string)row.Tag;
            row.Visibility = q.Length == 0 || layerName.Contains(q, StringComparison.OrdinalIgnoreCase)
                ? Visibility.Visible
                : Visibility.Collapsed;
        }
    }
}
