/*
 * Positional records carrying builder data: usage-to-load-pattern mappings, load combinations of
 * scaled pattern items, and line loads.
 */
using System.Collections.Generic;

namespace DorleVan.Builder.Models
{
    public record UsageLoadMappingDto(string UsageName, string LoadComponent, double Value, string AssignedLoadPatternName);

    public record LoadCombItemDto(string LoadPatternName, double ScaleFactor);

    /// <summary>
    /// Items reference load patterns by name, each with a scale factor.
    /// </summary>
    public record LoadCombinationDto(string Name, string CombinationType, string Notes, List<LoadCombItemDto> Items);

    public record LineLoadDto(string Name, string LoadPatternName, double Value, string Unit, string Direction, double MomentValue);
}
