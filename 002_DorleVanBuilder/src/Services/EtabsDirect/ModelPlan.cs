/*
 * Describes the sections, walls, slabs, openings and optional property modifiers for one build. It
 * also collects warnings, errors and repeated wall labels found while planning.
 */
using System;
using System.Collections.Generic;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.Services.EtabsDirect;

// Snapshot of the layout ETABS Direct will build.
public sealed class ModelPlan
{
    /// <summary>
    /// Each list defaults to an empty array, so an unset list reads as having no items.
    /// </summary>
    public IReadOnlyList<AreaSection> WallSections { get; init; } = Array.Empty<AreaSection>();
    public IReadOnlyList<AreaSection> SlabSections { get; init; } = Array.Empty<AreaSection>();
    public IReadOnlyList<EtabsWall> Walls { get; init; } = Array.Empty<EtabsWall>();
    public IReadOnlyList<EtabsFloorArea> Slabs { get; init; } = Array.Empty<EtabsFloorArea>();
    public IReadOnlyList<EtabsSlabOpening> Openings { get; init; } = Array.Empty<EtabsSlabOpening>();
    /// <summary>
    /// Null when no modifier settings were supplied.
    /// </summary>
    public PropertyModifierSettings? Modifiers { get; init; }
    /// <summary>
    /// Get-only lists that are filled after the plan is created.
    /// </summary>
    public List<string> PlanWarnings { get; } = new();
    public List<string> PlanErrors { get; } = new();
    // Wall labels that occur more than once.
    public List<string> DuplicateWallLabels { get; } = new();
}
