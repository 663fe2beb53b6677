namespace DorleVan.Builder.Models
{
    public class BuilderLevel
    {
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// Storey height in metres.
        /// </summary>
        public double Height { get; set; }

        /// <summary>
        /// Elevation is stored separately from Height, and nothing here keeps the two consistent.
        /// </summary>
        public double Elevation { get; set; }
        public bool IsBase { get; set; }
        public bool IsMasterStory { get; set; }
        /// <summary>
        /// "None" is the value for no similar storey, not null or empty.
        /// </summary>
        public string SimilarTo { get; set; } = "None";

        /// <summary>
        /// Display colour for this storey, stored as a "#RRGGBB" hex string.
        /// </summary>
        public string StoryColor { get; set; } = "#4A90D9";

        /// <summary>
        /// Elevation is rounded to one decimal for display only.
        /// </summary>
        public override string ToString() => $"{Name} @ {Elevation:F1}m";
    }
}
