namespace DorleVan.Builder.Models;

/// <summary>
/// Data transfer object for a detail drafting line.
/// </summary>
/// <param name="Id">The stable line identifier.</param>
/// <param name="Name">The line display name.</param>
/// <param name="LevelName">The level to associate with the line.</param>
/// <param name="StartX">The start X coordinate.</param>
/// <param name="StartY">The start Y coordinate.</param>
/// <param name="EndX">The end X coordinate.</param>
/// <param name="EndY">The end Y coordinate.</param>
public record DetailLineDto(string Id, string Name, string LevelName, double StartX, double StartY, double EndX, double EndY);
