using DorleVan.Builder.Models.Cad;

namespace DorleVan.Builder.Services.Cad;

/// <summary>
/// Model-mutation rules for reference geometry (layer visibility, isolation and pruning).
/// </summary>
public static class LayerFilter
{
    /// <summary>
    /// Effective visibility of a layer given the reference state and its layer record.
    /// Explicitly removed layers are never visible; an explicit runtime override wins
    /// over the layer record; otherwise falls back to the layer's default visibility.
    /// </summary>
    public static bool IsLayerVisible(CadReferenceState state, CadLayer? layer, string name)
    {
        // A removed layer stays hidden even when a runtime override marks it visible, so this
        // check must run before the override lookup.
        if (state.RemovedLayers.Contains(name))
        {
            return false;
        }

        if (state.LayerVisibility.TryGetValue(name, out var visible))
        {
            return visible;
        }

        // With no override and no layer record, the layer counts as visible.
        return layer?.IsVisible ?? true;
    }

    /// <summary>
    /// Returns a copy of the store with primitives/visuals whose layer is in
    /// <paramref name="hiddenLayers"/> removed. Bounds and the spatial index are rebuilt.
    /// </summary>
    public static CadGeometryStore ExcludeLayers(CadGeometryStore store, IReadOnlySet<string> hiddenLayers)
    {
        // With nothing to hide, the same store instance is returned rather than a copy, so callers
        // must not mutate the result expecting the input to stay intact.
        if (hiddenLayers.Count == 0)
        {
            return store;
        }

        var result = new CadGeometryStore();
        // Layer records are kept even for hidden layers. Only primitives and visuals are filtered.
        result.Layers.AddRange(store.Layers);

        foreach (var primitive in store.Primitives)
        {
            if (!hiddenLayers.Contains(primitive.Layer))
            {
                result.Primitives.Add(primitive);
            }
        }

        foreach (var visual in store.Visuals)
        {
            if (!hiddenLayers.Contains(visual.Layer))
            {
                result.Visuals.Add(visual);
            }
        }

        result.RecomputeBounds();
        result.RecomputeContentBounds();
        // The index is built after the bounds are recomputed because it takes result.Bounds.
        result.Index = new SpatialIndex(result.Primitives, result.Bounds);
        return result;
    }

    /// <summary>
    /// Records the now-isolated layer set: snapshots the current visibility as the
    /// restore set (only on first isolation) and sets layer overrides so exactly the
    /// isolated layers are visible.
    /// </summary>
    public static void IsolateLayers(
        CadReferenceState state,
        IEnumerable<string> isolatedLayers,
        IEnumerable<string> allLayerNames)
    {
        var names = allLayerNames.ToList();
        // The snapshot is taken only when not already isolated, so isolating again keeps the
        // visibility from before the first isolation as the restore set. Only existing overrides
        // are saved, so layers without one fall back to their layer record after restore.
        if (state.IsolatedLayers.Count == 0)
        {
            var snapshot = new Dictionary<string, bool>();
            foreach (var pair in state.LayerVisibility)
            {
                snapshot[pair.Key] = pair.Value;
            }

            state.PreIsolationVisibility = snapshot;
        }

        state.IsolatedLayers = new HashSet<string>(isolatedLayers, StringComparer.OrdinalIgnoreCase);
        foreach (var name in names)
        {
            state.LayerVisibility[name] = state.IsolatedLayers.Contains(name);
        }
    }

    /// <summary>Restores the layer visibility saved before isolation.</summary>
    public static void ClearIsolation(CadReferenceState state)
    {
        // Without an isolation there is nothing to restore, so a second call does nothing.
        if (state.IsolatedLayers.Count == 0)
        {
            return;
        }

        // Overrides that did not exist before isolation are dropped, and the saved ones are restored.
        foreach (var key in state.LayerVisibility.Keys.ToList())
        {
            if (!state.PreIsolationVisibility.ContainsKey(key))
            {
                state.LayerVisibility.Remove(key);
            }
        }

        foreach (var pair in state.PreIsolationVisibility)
        {
            state.LayerVisibility[pair.Key] = pair.Value;
        }

        state.IsolatedLayers = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        state.PreIsolationVisibility = new Dictionary<string, bool>();
    }

    /// <summary>
    /// Drops any isolation state and makes the given layers visible.
    /// </summary>
    public static void ShowLayers(CadReferenceState state, IEnumerable<string> layerNames)
    {
        state.IsolatedLayers = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        state.PreIsolationVisibility = new Dictionary<string, bool>();
        foreach (var name in layerNames)
        {
            state.LayerVisibility[name] = true;
        }
    }

    /// <summary>
    /// Resets an isolation whose remembered layers no longer exist in the geometry:
    /// clears the isolation, makes every layer of the store visible and notes this in
    /// the import status. Does nothing while any remembered layer still exists, and
    /// is a no-op when not isolated.
    /// </summary>
    public static void ResetStaleIsolation(CadReferenceState state, CadGeometryStore store)
    {
        if (state.IsolatedLayers.Count == 0)
        {
            return;
        }

        var names = store.Layers.Select(l => l.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);
        // One surviving isolated layer is enough to keep the isolation.
        if (state.IsolatedLayers.Any(names.Contains))
        {
            return;
        }

        state.IsolatedLayers = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        state.PreIsolationVisibility = new Dictionary<string, bool>();
        foreach (var layer in store.Layers)
        {
            state.LayerVisibility[layer.Name] = true;
        }

        // An existing status is extended with a separator rather than replaced.
        state.ImportStatus = string.IsNullOrEmpty(state.ImportStatus)
            ? "Previous layer isolation cleared"
            : state.ImportStatus + " · previous layer isolation cleared";
    }
}
