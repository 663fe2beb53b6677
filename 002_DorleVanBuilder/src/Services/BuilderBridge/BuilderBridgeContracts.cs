namespace DorleVan.Builder.Services.BuilderBridge;

/// <summary>
/// Named timeout budget for the BuilderBridge path.
///
/// A bridge run must complete within <see cref="Budget"/> (90 s).
/// </summary>
public static class BridgeTimeoutBudget
{
    /// <summary>
    /// Maximum number of server calls permitted per logical bridge request.
    /// </summary>
    public const int ServerCallsOnBridgePath = 5;

    /// <summary>Per-call timeout in seconds.</summary>
    public const int RequestTimeoutSeconds = 15;

    /// <summary>Additional margin above the per-call timeout before the UI layer fires.</summary>
    public const int UiMarginSeconds = RequestTimeoutSeconds;

    /// <summary>
    /// Complete wall-clock budget for a bridge-triggered run.
    /// </summary>
    public const int BridgeBudgetSeconds = 90;

    /// <summary>Connect budget in seconds.</summary>
    public const int ConnectTimeoutSeconds = 3;

    /// <summary>Builder-side serve deadline, three seconds inside the bridge budget.</summary>
    public const int BuilderServeDeadlineSeconds = BridgeBudgetSeconds - 3;

    /// <summary>
    /// 5 calls at 15 s each plus the 15 s UI margin add up to this 90 s.
    /// </summary>
    public static TimeSpan Budget => TimeSpan.FromSeconds(BridgeBudgetSeconds);

    /// <summary>
    /// 87 s, so the builder stops serving 3 s before the bridge budget runs out.
    /// </summary>
    public static TimeSpan BuilderServeDeadline =>
        TimeSpan.FromSeconds(BuilderServeDeadlineSeconds);
}

/// <summary>
/// String members default to empty rather than null.
/// </summary>
public sealed record BuilderBridgeRequest
{
    public string RequestId { get; init; } = string.Empty;
    public string RequestType { get; init; } = string.Empty;
    public string SchemaVersion { get; init; } = string.Empty;
    public string Source { get; init; } = string.Empty;
    /// <summary>
    /// Stamped in UTC when the record is created unless an initializer sets it.
    /// </summary>
    public DateTime CreatedUtc { get; init; } = DateTime.UtcNow;
}

/// <summary>
/// Every count defaults to zero when not initialized.
/// </summary>
public sealed record BuilderBridgeCounts
{
    public int Levels { get; init; }
    public int Grids { get; init; }
    public int UserGrids { get; init; }
    public int Columns { get; init; }
    public int Beams { get; init; }
    public int Walls { get; init; }
    public int RetainingWalls { get; init; }
    public int Slabs { get; init; }
    public int Openings { get; init; }
    public int Foundations { get; init; }
    public int Piles { get; init; }
}
