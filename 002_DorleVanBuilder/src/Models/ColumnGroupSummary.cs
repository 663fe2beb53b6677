namespace DorleVan.Builder.Models
{
    /// <summary>
    /// Summary for one auto-generated column group. One group = unique
    /// (shape + dimensions + storey range) bucket.
    /// </summary>
    public class ColumnGroupSummary
    {
        /// <summary>
        /// Holds the same identity fields as ColumnGroupRecord, plus display text and a member
        /// count. Values are init-only and fixed once built.
        /// </summary>
        public int GroupIndex { get; init; }
        public string GroupName { get; init; } = "";
        /// <summary>
        /// GroupKey identifies the shape, dimension and storey-range bucket. Equal keys mean the
        /// same group.
        /// </summary>
        public string GroupKey { get; init; } = "";
        public ColumnShape Shape { get; init; }
        public double DimA { get; init; }
        public double DimB { get; init; }
        public string BaseLevelName { get; init; } = "";
        public string TopLevelName { get; init; } = "";
        public string DimensionText { get; init; } = "";
        public int MemberCount { get; init; }
    }
}
