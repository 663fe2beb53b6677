namespace DorleVan.Builder.Models
{
    /// <summary>
    /// Represents a single grid line.
    /// Position: coordinate of the line along its direction, in metres.
    /// </summary>
    public class BuilderGrid
    {
        public string GridId { get; set; } = string.Empty;
        public GridDirection Direction { get; set; }
        public double Position { get; set; }

        /// <summary>
        /// Position shows to one decimal, e.g. 12.345 displays as "12.3m". The separator follows
        /// the current culture.
        /// </summary>
        public override string ToString() => $"{GridId} ({Direction}={Position:F1}m)";
    }
}
