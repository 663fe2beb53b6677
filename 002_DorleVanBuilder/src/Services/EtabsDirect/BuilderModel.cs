/*
 * Gathers everything one model build needs into a single init-only object: levels, X and Y grids,
 * three material families and four kinds of section. Each of these lists must be set in the object
 * initializer because it is required.
 */
using System;
using System.Collections.Generic;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.Services.EtabsDirect;

/// <summary>Complete set of levels, grids, materials and sections to build into the model.</summary>
public sealed class BuilderModel
{
    public required IReadOnlyList<BuilderLevel> Levels { get; init; }

    public required IReadOnlyList<BuilderGrid> XGrids { get; init; }

    public required IReadOnlyList<BuilderGrid> YGrids { get; init; }

    public required IReadOnlyList<ConcreteMaterial> ConcreteMaterials { get; init; }

    public required IReadOnlyList<RebarMaterial> RebarMaterials { get; init; }

    public required IReadOnlyList<SteelMaterial> SteelMaterials { get; init; }

    public required IReadOnlyList<ColumnSection> ColumnSections { get; init; }

    public required IReadOnlyList<BeamSection> BeamSections { get; init; }

    public required IReadOnlyList<AreaSection> WallSections { get; init; }

    public required IReadOnlyList<AreaSection> SlabSections { get; init; }

    /// <summary>
    /// Optional, and defaults to an empty array, so readers can enumerate it without a null check
    /// when no drawn grids are supplied.
    /// </summary>
    public IReadOnlyList<DrawnGrid> DrawnGrids { get; init; } = Array.Empty<DrawnGrid>();
}
