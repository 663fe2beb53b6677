namespace DorleVan.Builder.Elements.Common;

/// <summary>
/// The parts every canonical element shares: identity, display, material, metadata and snap
/// settings. Each part defaults to a new instance; the kinds add their own geometry, Revit and
/// ETABS parts.
/// </summary>
public abstract class ElementBase
{
    public ElementIdentity Identity { get; init; } = new();
    public ElementDisplayProperties Display { get; init; } = new();
    public ElementMaterialReference Material { get; set; } = new();
    public ElementMetadata Metadata { get; init; } = new();
    public ElementSnapProperties Snap { get; init; } = new();
}

/// <summary>
/// InternalId is a fresh GUID string unless one is given. LevelId holds the level name the element
/// is stored under, so renaming a level rewrites it.
/// </summary>
public class ElementIdentity
{
    public string InternalId { get; init; } = Guid.NewGuid().ToString();
    public string LevelId { get; set; } = string.Empty;
    public string Name { get; init; } = string.Empty;
    public string Mark { get; init; } = string.Empty;
    /// <summary>
    /// A palette key such as "Structural.Column"; see <see cref="ElementDisplayCategory"/>.
    /// </summary>
    public string Category { get; init; } = string.Empty;
}

/// <summary>
/// The level an element reaches up to; its base level is <see cref="ElementIdentity.LevelId"/>.
/// </summary>
public class ElementLevelSpan
{
    public string TopLevelId { get; set; } = string.Empty;
}

public class ElementDisplayProperties
{
    /// <summary>
    /// One of the <see cref="DisplayColorKeys"/> palette keys.
    /// </summary>
    public string ColorKey { get; init; } = string.Empty;
    public string HatchKey { get; init; } = string.Empty;
    public double LineWeight { get; init; }
    public bool ShowLabel { get; init; }
    public string LabelPosition { get; init; } = string.Empty;
    public bool IsVisible { get; init; } = true;
    public bool IsLocked { get; init; }
}

/// <summary>
/// Refers to a material by name; the material records themselves live in the project's libraries.
/// </summary>
public class ElementMaterialReference
{
    public string MaterialId { get; init; } = string.Empty;
    public string MaterialName { get; set; } = string.Empty;
}

public class ElementMetadata
{
    public string CreatedBy { get; init; } = string.Empty;
    public DateTime CreatedDate { get; init; }
    public DateTime ModifiedDate { get; init; }
    public string Source { get; init; } = string.Empty;
    public string Notes { get; init; } = string.Empty;
    public List<string> UserTags { get; init; } = new();
}

public class ElementSnapProperties
{
    public bool SnapToCenter { get; init; }
    public bool SnapToCorners { get; init; }
    public bool SnapToEdges { get; init; }
    public bool SnapToMidpoints { get; init; }
    public bool SnapToIntersection { get; init; }
    public int SnapPriority { get; init; }
}
