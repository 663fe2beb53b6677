/*
 * Positional records carry export data: walls as start and end coordinates with sizes and level
 * names, slabs and openings as boundary point lists, and openings reference their host slab by Id
 * string.
 */
using System.Collections.Generic;

namespace DorleVan.Builder.Services;

public record BuilderRevitRetainingWallExport(
    string Id,
    double StartX,
    double StartY,
    double EndX,
    double EndY,
    double ThicknessMm,
    double HeightMm,
    string BaseLevel,
    string TopLevel,
    string Material,
    string RevitMaterial = "");

/// <summary>
/// Record equality compares BoundaryPoints by list reference, so slabs with equal points in
/// separate lists are unequal.
/// </summary>
public record BuilderRevitSlabExport(
    string Id,
    string Level,
    string SlabType,
    double ThicknessMm,
    string Usage,
    string Material,
    List<BuilderRevitPointExport> BoundaryPoints,
    string StructuralType = "",
    string RevitMaterial = "");

/// <summary>
/// Callers that omit RevitImportHint get "ShaftOpening".
/// </summary>
public record BuilderRevitOpeningExport(
    string Id,
    string Level,
    string HostSlabId,
    List<BuilderRevitPointExport> BoundaryPoints,
    string BottomLevelName,
    string TopLevelName,
    double BottomOffsetMm,
    double TopOffsetMm,
    string RevitImportHint = "ShaftOpening");
