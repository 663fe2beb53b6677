/*
 * Positional records that carry slab geometry, openings and usage load values, with each slab
 * holding its openings.
 */
using System.Collections.Generic;

namespace DorleVan.Builder.Models {
    public record UsageDto(string Name, double SDL, double LL, string SdlPattern = "SDL", string LlPattern = "LL1");
    /// <summary>
    /// Z defaults to 0, so planar points can omit it.
    /// </summary>
    public record PointDto(double X, double Y, double Z = 0);
    public record OpeningDto(string Id, string DrawingMode, string LevelName, string ParentSlabId, List<PointDto> Points, string BottomLevelName = "", string TopLevelName = "", double BottomOffsetMm = -500.0, double TopOffsetMm = 500.0);
    /// <summary>
    /// Record equality compares the Points and Openings lists by reference, not by their contents.
    /// </summary>
    public record SlabDto(string Id, List<PointDto> Points, string SlabType, string LevelName, 
                         double ThicknessMm, string DrawingMode, string UsageName, string MaterialName, List<OpeningDto> Openings, string StructuralType = "RC");
}
