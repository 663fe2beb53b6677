namespace DorleVan.Builder.Models
{
    /// <summary>
    /// One support line’s translation + rotation fixity.
    /// </summary>
    public readonly record struct BaseRestraintDof(
        bool UX,
        bool UY,
        bool UZ,
        bool RX,
        bool RY,
        bool RZ);
}
