namespace DorleVan.Builder.Services.EtabsDirect;

// ═════════════════════════════════════════════════════════════════
// PROCESS-LOCAL RECORDS carrying the DorleVan element identity
// (Id / Label / LevelName) across the ETABS boundary.
// ═════════════════════════════════════════════════════════════════

/// <summary>Wall: a line from StartXM/StartYM to EndXM/EndYM,
/// spanning from the bottom level to the top level.</summary>
public sealed record EtabsWall(
    string DorleVanId,
    string Label,
    string BottomLevelName,
    string TopLevelName,
    double BottomElevM,
    double TopElevM,
    double StartXM,
    double StartYM,
    double EndXM,
    double EndYM,
    bool IsRetainingWall,
    string EtabsSectionName,
    string EtabsUserNameBase,
    bool IsCoreWall = false);

/// <summary>Floor area given by its polygon at one level.</summary>
public sealed record EtabsFloorArea(
    string DorleVanId,
    string Label,
    string LevelName,
    double ElevM,
    double[] PolygonXM,
    double[] PolygonYM,
    bool IsRC,
    string EtabsSectionName,
    string EtabsUserName);

/// <summary>Slab opening given by its polygon, belonging to the slab
/// named by ParentSlabId.</summary>
public sealed record EtabsSlabOpening(
    string DorleVanId,
    string ParentSlabId,
    string LevelName,
    double ElevM,
    double[] PolygonXM,
    double[] PolygonYM,
    string EtabsSectionName,
    string EtabsUserName);
