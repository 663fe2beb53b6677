using System.Collections.ObjectModel;

namespace DorleVan.Builder.Services.EtabsDirect;

/// <summary>
/// What EtabsConnector.ConnectInternal found: the outcome, the model object (null when no ETABS
/// answered) and whether it came through the typed ETABSv1 helper rather than late binding.
/// </summary>
internal sealed class EtabsConnection
{
    public required EtabsOpenResult ConnectionResult { get; init; }
    public object? SapModel { get; init; }
    public bool IsStrongTyped { get; init; }
}

/// <summary>How many ETABS processes the probe found; see EtabsProcessProbe.ClassifyCount.</summary>
public enum EtabsInstanceState
{
    Unknown,
    NotRunning,
    Single,
    Multiple,
}

/// <summary>The kind of ETABS object a temperature load goes on: frames (columns, beams) or areas.</summary>
public enum EtabsTemperatureObjectKind
{
    Column,
    Beam,
    Wall,
    Slab,
}

/// <summary>A read-only list over an array the plan owns.</summary>
public sealed class ReadOnlyArrayView<T>(T[] items) : ReadOnlyCollection<T>(items);
