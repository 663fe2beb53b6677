using System.Collections.Generic;

namespace DorleVan.Builder.Models
{
    /// <summary>
    /// Result of a column auto-grouping run — groups created from drawn
    /// columns.
    /// </summary>
    public class ColumnGroupingRunResult
    {
        /// <summary>
        /// Counts are set independently. Nothing here makes Grouped plus Skipped equal Total, or
        /// GroupsCreated equal Groups.Count.
        /// </summary>
        public int TotalColumns { get; init; }

        /// <summary>Columns assigned to a group.</summary>
        public int GroupedColumns { get; init; }

        /// <summary>Columns that were skipped.</summary>
        public int SkippedColumns { get; init; }

        /// <summary>Unique groups created.</summary>
        public int GroupsCreated { get; init; }

        /// <summary>
        /// Lists start empty so callers can add without null checks. Only the list reference is
        /// init-only.
        /// </summary>
        public List<ColumnGroupSummary> Groups { get; init; } = new();
        public List<string> Warnings { get; init; } = new();
    }
}
