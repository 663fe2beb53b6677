namespace DorleVan.Builder.Models;

/// <summary>
/// Data transfer object for a draw-created grid line.
/// </summary>
/// <param name="Id">The stable identifier for the grid line.</param>
/// <param name="Name">The grid label to assign.</param>
/// <param name="X1">The first X coordinate.</param>
/// <param name="Y1">The first Y coordinate.</param>
/// <param name="X2">The second X coordinate.</param>
/// <param name="Y2">The second Y coordinate.</param>
public record DrawnGridDto(string Id, string Name, double X1, double Y1, double X2, double Y2);
