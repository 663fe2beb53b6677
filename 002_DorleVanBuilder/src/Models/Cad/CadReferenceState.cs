using DorleVan.Builder.Models.Cad;

namespace DorleVan.Builder.Models.Cad;

/// <summary>
/// DorleVan Builder (WPF): the state of an imported CAD file — source, units, placement, layer visibility and
/// import status. Every numeric default is neutral: a unit scale of 1 and zero offsets leave coordinates unchanged,
/// and an empty <c>LayerVisibility</c> dictionary leaves every layer at its default.
/// </summary>
public sealed class CadReferenceState
{
    public bool IsLoaded { get; set; }

    /// <summary>Absolute file path of the imported source.</summary>
    public string SourceFilePath { get; set; } = "";

    public string SourceFileHash { get; set; } = "";

    public CadUnit DetectedUnits { get; set; }
    public CadUnit ConfirmedUnits { get; set; }
    /// <summary>
    /// Multiplying source coordinates by this gives metres; for millimetres it is 0.001, so 2500
    /// becomes 2.5 m.
    /// </summary>
    public double UnitScaleToMeters { get; set; } = 1.0;

    public bool IsVisible { get; set; } = true;

    /// <summary>Offset of the local origin.</summary>
    public double LocalOriginOffsetX { get; set; }
    public double LocalOriginOffsetY { get; set; }

    public CadPlacementMode PlacementMode { get; set; }
    public double MoveOffsetX { get; set; }
    public double MoveOffsetY { get; set; }

    /// <summary>Layer visibility by layer name.</summary>
    public Dictionary<string, bool> LayerVisibility { get; set; } = new();
    /// <summary>
    /// RemovedLayers and IsolatedLayers match names case-insensitively, but both visibility
    /// dictionaries use case-sensitive keys. A name that differs only in case can hit one and miss
    /// the other.
    /// </summary>
    public HashSet<string> RemovedLayers { get; set; } = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>Isolated layers (case-insensitive names) and the per-layer visibility saved before isolation.</summary>
    public HashSet<string> IsolatedLayers { get; set; } = new(StringComparer.OrdinalIgnoreCase);
    public Dictionary<string, bool> PreIsolationVisibility { get; set; } = new();

    public bool IsSnapEnabled { get; set; }

    public string ImportStatus { get; set; } = "";

    /// <summary>Unrendered entity kinds, e.g. <c>INSERT ×39, LWPOLYLINE ×2</c>.</summary>
    public string UnsupportedEntitySummary { get; set; } = "";

    /// <summary>The parser version the current content was read with.</summary>
    public int ParserVersion { get; set; } = CurrentParserVersion;

    public const int CurrentParserVersion = 2;

    /// <summary>Factor by which this unit scales to metres.</summary>
    public static double ScaleFor(CadUnit unit) => unit switch
    {
        CadUnit.Millimeters => 0.001,
        CadUnit.Centimeters => 0.01,
        CadUnit.Meters => 1.0,
        _ => 1.0,
    };

    public void Reset()
    {
        IsLoaded = false;
        SourceFilePath = "";
        SourceFileHash = "";
        // Both unit fields go back to Unknown, and the scale goes back to the neutral 1.0 that
        // ScaleFor also gives unrecognised units.
        DetectedUnits = CadUnit.Unknown;
        ConfirmedUnits = CadUnit.Unknown;
        UnitScaleToMeters = 1.0;
        LocalOriginOffsetX = 0;
        LocalOriginOffsetY = 0;
        PlacementMode = CadPlacementMode.KeepOrigin;
        MoveOffsetX = 0;
        MoveOffsetY = 0;
        IsVisible = true;
        // Reset replaces the collections instead of clearing them, so holders of the old instances
        // keep their contents. The sets are rebuilt with OrdinalIgnoreCase to match their
        // initialisers.
        LayerVisibility = new Dictionary<string, bool>();
        RemovedLayers = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        IsolatedLayers = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        PreIsolationVisibility = new Dictionary<string, bool>();
        IsSnapEnabled = false;
        ImportStatus = "";
        UnsupportedEntitySummary = "";
        // New and reset states are both stamped with the current parser version.
        ParserVersion = CurrentParserVersion;
    }
}
