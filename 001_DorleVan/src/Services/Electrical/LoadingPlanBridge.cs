using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Autodesk.Revit.DB;
using DorleVan.Services;

namespace DorleVan.Services.Electrical;

/// <summary>The names and tokens of the loading plans.</summary>
public static class LoadingPlanConstants
{
    public const string NamePatternLevelToken = "{levelName}";
    /// <summary>The naming pattern when the user gives none.</summary>
    public const string NamePatternToken = "Loading Plan - " + NamePatternLevelToken;
    public const string DefaultTemplateName = "Loading Plan";
    /// <summary>What joins the pattern and the level name when the pattern has no level token.</summary>
    public const string RoomNamePrefix = " - ";
    /// <summary>The shared view parameter that keeps a loading plan's intended name.</summary>
    public const string LoadingMarkParameter = "LoadingMark";
    /// <summary>How far the plan's crop reaches beyond its outermost regions.</summary>
    public const double CropMarginMeters = 2;
}

/// <summary>The loading regions the plans are built from, or why none came.</summary>
public sealed class LoadingPlanRequest
{
    public List<BuilderLoadingRegion> Regions { get; set; } = new List<BuilderLoadingRegion>();
    public string BridgeError { get; set; }
}

/// <summary>Asks DorleVan Builder, over its bridge, for the loading regions of its current project.</summary>
public static class LoadingPlanBridge
{
    /// <summary>
    /// The regions of the accepted package (its slabs, by level and usage). When Builder cannot be
    /// reached or the package is refused, the request carries the reason and no regions.
    /// </summary>
    public static async Task<LoadingPlanRequest> BuildRequestAsync()
    {
        var (data, _, failure) = await new BuilderBridgeController().FetchAcceptedPackageAsync();
        if (failure != null)
            return new LoadingPlanRequest { BridgeError = "BRIDGE: " + failure.ErrorMessage + " The plans are created without loading regions." };
        return new LoadingPlanRequest { Regions = RegionsOf(data) };
    }

    /// <summary>One region per slab with a boundary: its level, its usage (else its id) and its centre.</summary>
    public static List<BuilderLoadingRegion> RegionsOf(BuilderImportData data)
    {
        ForgeTypeId unit = BuilderUnits.Of(data);
        return (data.Slabs ?? new List<BuilderImportItem>())
            .Where(s => s.BoundaryPoints != null && s.BoundaryPoints.Count > 0)
            .Select(s => new BuilderLoadingRegion
            {
                LevelName = s.Level,
                LevelId = s.Level,
                Name = string.IsNullOrWhiteSpace(s.Usage) ? s.Id : s.Usage,
                CenterX = BuilderUnits.ToFeet(s.BoundaryPoints.Average(p => p.X), unit),
                CenterY = BuilderUnits.ToFeet(s.BoundaryPoints.Average(p => p.Y), unit),
            }).ToList();
    }
}
