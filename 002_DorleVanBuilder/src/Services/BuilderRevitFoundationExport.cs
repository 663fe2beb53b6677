/*
 * Positional record describing one foundation's geometry, level and material.
 */
using System.Collections.Generic;

namespace DorleVan.Builder.Services;

/// <summary>
/// BaseLevel and RevitMaterial default to empty strings, so callers may leave them out, while
/// BoundaryPoints holds the outline as a list of points.
/// </summary>
public record BuilderRevitFoundationExport(
    string Id,
    string FoundationType,
    string Level,
    double ThicknessMm,
    double DepthMm,
    double CenterX,
    double CenterY,
    double WidthMm,
    double LengthMm,
    double StartX,
    double StartY,
    double EndX,
    double EndY,
    List<BuilderRevitPointExport> BoundaryPoints,
    string Material,
    string BaseLevel = "",
    string RevitMaterial = "");
