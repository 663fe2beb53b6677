using DorleVan.Builder.Elements.Columns;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.ViewModels;

// Shared per-level visibility predicates for the plan canvases.
public static class LoadingPlansLevelVisibility
{
    // A column is visible on its top level, and on any level whose elevation
    // lies in [identity level elevation, top level elevation).
    public static bool IsColumnVisibleOnLevel(
        ColumnElement col,
        BuilderLevel? activeLevel,
        IReadOnlyList<BuilderLevel> levels)
    {
        // With no active level the elevation is double.MinValue, so the range tests below fail.
        double acE = activeLevel?.Elevation ?? double.MinValue;
        // Levels are matched by name and the first match wins. If either level is missing, the
        // column is hidden.
        var identityLevel = levels.FirstOrDefault(l => l.Name == col.Identity.LevelId);
        var topLevel = levels.FirstOrDefault(l => l.Name == col.LevelSpan.TopLevelId);
        if (identityLevel == null || topLevel == null) return false;

        bool isTopLevel = activeLevel?.Name == col.LevelSpan.TopLevelId;
        // Example: identity level at 0.0 and top level at 3.5. Elevations 0.0 up to just below 3.5
        // show the column. 3.5 shows it only on the named top level.
        if (!isTopLevel && (acE < identityLevel.Elevation || acE >= topLevel.Elevation)) return false;
        return true;
    }

    // A column terminates (cap renders) at its top level.
    public static bool IsColumnTerminatingOnLevel(ColumnElement col, BuilderLevel? activeLevel)
        => activeLevel?.Name == col.LevelSpan.TopLevelId;

    // Element is in scope when the active level's elevation lies in
    // [baseLevel.Elevation, topLevel.Elevation] inclusive.
    public static bool IsSpanVisibleOnLevel(
        string baseLevelName,
        string topLevelName,
        BuilderLevel? activeLevel,
        IReadOnlyList<BuilderLevel> levels)
    {
        double acE = activeLevel?.Elevation ?? double.MinValue;
        var baseLvl = levels.FirstOrDefault(l => l.Name == baseLevelName);
        var topLvl = levels.FirstOrDefault(l => l.Name == topLevelName);
        if (baseLvl == null || topLvl == null) return false;
        // Unlike columns, both ends are inclusive, so the top level's elevation is in scope.
        if (acE < baseLvl.Elevation || acE > topLvl.Elevation) return false;
        return true;
    }

    // Thin wall variant over the shared span predicate.
    public static bool IsWallVisibleOnLevel(
        StructureWall wall,
        BuilderLevel? activeLevel,
        IReadOnlyList<BuilderLevel> levels)
        => IsSpanVisibleOnLevel(wall.BaseLevelName, wall.TopLevelName, activeLevel, levels);

    // Retaining wall variant over the shared span predicate.
    public static bool IsRetainingWallVisibleOnLevel(
        RetainingWallElement rw,
        BuilderLevel? activeLevel,
        IReadOnlyList<BuilderLevel> levels)
        => IsSpanVisibleOnLevel(rw.BaseLevelName, rw.TopLevelName, activeLevel, levels);

    // When BottomLevelName/TopLevelName are set, the opening is eligible on any level
    // in the inclusive span; otherwise fall back to the LevelName exact match.
    public static bool IsOpeningEligibleForLevel(
        SlabOpening o,
        string levelName,
        IReadOnlyList<BuilderLevel> levels)
    {
        // Only BottomLevelName selects span mode. An unset TopLevelName then fails the lookup and
        // hides the opening.
        if (string.IsNullOrEmpty(o.BottomLevelName))
            return o.LevelName == levelName;

        // List position, not elevation, defines the span. An existing List is used without
        // copying.
        var ordered = levels as List<BuilderLevel> ?? levels.ToList();
        int bottomIdx = ordered.FindIndex(l => l.Name == o.BottomLevelName);
        int topIdx    = ordered.FindIndex(l => l.Name == o.TopLevelName);
        int currIdx   = ordered.FindIndex(l => l.Name == levelName);
        if (bottomIdx < 0 || topIdx < 0 || currIdx < 0) return false;
        // A bottom listed after the top hides the opening on every level.
        if (bottomIdx > topIdx) return false; // degenerate span
        return currIdx >= bottomIdx && currIdx <= topIdx;
    }

    // Dedupe by Id: the same opening can appear in several level lists when
    // its span covers them, and must not be counted twice.
    public static IEnumerable<SlabOpening> GetAllOpeningsDistinct(
        Dictionary<string, List<SlabOpening>> openingsByLevel)
        => openingsByLevel.Values.SelectMany(list => list)
            .GroupBy(o => o.Id)
            .Select(g => g.First());

    // Pile caps are out of scope; every other foundation type is in scope.
    public static bool IsFoundationInRev01Scope(FoundationElement f)
        => f.FoundationType != FoundationType.PileCap;
}
