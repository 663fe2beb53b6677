namespace DorleVan.Builder.Models;

/// <summary>
/// Data transfer object for a line load placement on a floor.
/// </summary>
/// <param name="Id">The stable load identifier.</param>
/// <param name="Name">The placement display name.</param>
/// <param name="LevelName">The level containing the placement.</param>
/// <param name="LineLoadDefinitionName">The selected line load definition.</param>
/// <param name="StartX">The start X coordinate.</param>
/// <param name="StartY">The start Y coordinate.</param>
/// <param name="EndX">The end X coordinate.</param>
/// <param name="EndY">The end Y coordinate.</param>
public record LineLoadPlacementDto(string Id, string Name, string LevelName, string LineLoadDefinitionName, double StartX, double StartY, double EndX, double EndY);
