/*
 * Holds the column reinforcement outcome as init-only data, with an accepted design and a selected
 * integer for each group key, plus the eligible main bars, the ratio in percent and the tie
 * choice.
 */
using System.Collections.Generic;
using DorleVan.Builder.Models;
using DorleVan.Builder.Services.ColumnReinforcement;

namespace DorleVan.Builder.Services.EtabsDirect;

/// <summary>Outcome of the column reinforcement design.</summary>
public sealed class ColumnDesignResult
{
    public required IReadOnlyDictionary<string, ReinforcementDesign> AcceptedByGroup { get; init; }

    public required IReadOnlyDictionary<string, int> SelectedSolutions { get; init; }

    public required IReadOnlyList<BarSizeDefinition> MainEligible { get; init; }

    public required double ColumnsReinfRatioPct { get; init; }

    public required string SelectedTieBarId { get; init; }

    /// <summary>
    /// This property must be set, but it is nullable, so the value can still be null.
    /// </summary>
    public required double? TieDiameterMm { get; init; }

    public required IReadOnlyList<RebarSize> RebarSizes { get; init; }
}
