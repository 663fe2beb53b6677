/*
 * Holds two integer caps used to bound reinforcement arrangement searches.
 */
namespace DorleVan.Builder.Services.ColumnReinforcement;

public sealed class ReinforcementLimits
{
    public int MaxEnumeratedArrangementsPerGroup { get; init; } = 50000;
    public int MaxBarsPerFace { get; init; } = 400;
}
