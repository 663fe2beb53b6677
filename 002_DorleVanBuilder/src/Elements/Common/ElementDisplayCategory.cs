namespace DorleVan.Builder.Elements.Common;

/// <summary>
/// Display categories of the canonical elements. The values are the keys of the structural plan
/// palette, so a category is also the palette entry the element is drawn with.
/// </summary>
public static class ElementDisplayCategory
{
    public const string Column = "Structural.Column";
    public const string Wall = "Structural.Wall";
    public const string Pile = "Structural.Pile";
    public const string Opening = "Structural.Opening";
    public const string RetainingWall = "Structural.RetainingWall";
    /// <summary>
    /// Shared by slabs and foundations, which have no category of their own.
    /// </summary>
    public const string Connectivity = "Structural.Connectivity";
    /// <summary>
    /// Line loads.
    /// </summary>
    public const string Line = "Loading.Line";
}

/// <summary>
/// Colour keys of the canonical elements; each equals the element's display category.
/// </summary>
public static class DisplayColorKeys
{
    public const string Column = ElementDisplayCategory.Column;
    public const string Wall = ElementDisplayCategory.Wall;
    public const string Pile = ElementDisplayCategory.Pile;
    public const string Opening = ElementDisplayCategory.Opening;
    public const string RetainingWall = ElementDisplayCategory.RetainingWall;
    public const string Connectivity = ElementDisplayCategory.Connectivity;
    public const string Line = ElementDisplayCategory.Line;
}
