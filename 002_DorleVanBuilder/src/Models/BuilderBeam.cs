namespace DorleVan.Builder.Models
{
    /// <summary>
    /// Represents a drawn beam from Start → End point.
    /// </summary>
    public record BuilderBeam(BuilderPoint Start, BuilderPoint End);
}
