namespace DorleVan.Builder.Models
{
    /// <summary>
    /// A 3D point in model coordinates (metres).
    /// </summary>
    public readonly record struct BuilderPoint(double X, double Y, double Z);
}
