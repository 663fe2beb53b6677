namespace DorleVan.Builder.Models
{
    /// <summary>
    /// Represents a drawn column from Start → End point.
    /// </summary>
    public record BuilderColumn(BuilderPoint Start, BuilderPoint End);
}
