/*
 * Immutable description of one column group: its index, name, key, shape, two dimensions and base
 * and top storey names, all settable only at initialisation.
 */
namespace DorleVan.Builder.Models
{
    /// <summary>
    /// One column group: shape, dimensions and storey range.
    /// </summary>
    public sealed class ColumnGroupRecord
    {
        public int GroupIndex { get; init; }
        public string GroupName { get; init; } = "";
        public string GroupKey { get; init; } = "";
        public ColumnShape Shape { get; init; }
        public double DimA { get; init; }
        public double DimB { get; init; }
        public string BaseLevelName { get; init; } = "";
        public string TopLevelName { get; init; } = "";
    }
}
