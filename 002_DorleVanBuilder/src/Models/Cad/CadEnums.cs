namespace DorleVan.Builder.Models.Cad;

/// <summary>The kind of a <see cref="CadPrimitive"/>. The geometry cache stores it as a byte, so the values keep
/// their order.</summary>
public enum CadEntityKind
{
    Line,
    Circle,
    Arc,
    EllipticalArc,
}

/// <summary>The kind of a <see cref="CadVisual"/>; stored as a byte by the geometry cache.</summary>
public enum CadVisualKind
{
    Polyline,
    Fill,
    Text,
}

/// <summary>The length unit of a drawing's coordinates; <see cref="CadReferenceState.ScaleFor"/> gives its factor to
/// metres.</summary>
public enum CadUnit
{
    Unknown,
    Millimeters,
    Centimeters,
    Meters,
}

/// <summary>Where an imported drawing is put: at its own origin, or with its extents centred on the model origin.
/// Saved as a number in the project.</summary>
public enum CadPlacementMode
{
    KeepOrigin,
    CenterOnImportedBounds,
}
