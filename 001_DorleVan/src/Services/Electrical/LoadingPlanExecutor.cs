/*
 * Builds or updates one level's loading plan, creating views, rooms and tags without starting a
 * transaction of its own, so the caller must hold one open as the Revit API requires.
 * ExecuteForLevel finds a plan through FindPlan or creates one, applies the scale and template,
 * crops it to RegionArea or else the grid extent, and then passes the regions to TagRegions.
 * Exceptions from tagging are caught and kept in LevelResult.TagError instead of being thrown to
 * the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;

namespace DorleVan.Services.Electrical;

/// <summary>
/// Makes one level's loading plan: the floor plan (found again by its LoadingMark or name), its
/// crop around the loading regions, and a room with a tag for each region.
/// </summary>
public class LoadingPlanExecutor
{
    private readonly Document _doc;
    private readonly ViewCreatorService _views;

    public LoadingPlanExecutor(Document doc)
    {
        _doc = doc;
        _views = new ViewCreatorService(doc);
    }

    public class LevelResult
    {
        public bool ViewCreated;
        /// <summary>True when the plan had no crop before (one was made), false when its crop was updated.</summary>
        public bool ScopeBoxCreated;
        public int TagsPlaced;
        public int TagsSkippedExisting;
        public string TagError;
        public List<string> Diagnostics = new List<string>();
    }

    public LevelResult ExecuteForLevel(Level level, View template, int scale, string name, List<BuilderLoadingRegion> regions)
    {
        var result = new LevelResult();
        regions ??= new List<BuilderLoadingRegion>();

        ViewPlan plan = FindPlan(level, name);
        if (plan == null)
        {
            plan = ViewPlan.Create(_doc, _views.GetFloorPlanType().Id, level.Id);
            result.ViewCreated = true;
            // A taken name leaves Revit's default name on the new plan; the LoadingMark set below
            // still records the wanted name, so FindPlan finds this plan on the next run.
            if (_views.GetAllViewNames().Contains(name))
                result.Diagnostics.Add($"'{level.Name}' - the view name \"{name}\" is used by another view; the plan keeps \"{plan.Name}\".");
            else
                plan.Name = name;
            // The ?. skips the mark when the LoadingMark parameter is not bound to views in this
            // document.
            plan.LookupParameter(LoadingPlanConstants.LoadingMarkParameter)?.Set(name);
        }
        plan.Scale = scale;
        if (template != null) plan.ViewTemplateId = template.Id;

        // Read before the crop is changed below, and set even when no crop can be applied.
        result.ScopeBoxCreated = !plan.CropBoxActive;
        BoundingBoxXYZ area = RegionArea(regions) ?? PlanExtent.OfGrids(_doc);
        if (area != null)
        {
            // The margin widens the box on X and Y only; its Z stays as the region or grid box
            // gives it.
            var margin = new XYZ(PlanExtent.Meters(LoadingPlanConstants.CropMarginMeters), PlanExtent.Meters(LoadingPlanConstants.CropMarginMeters), 0);
            plan.CropBox = new BoundingBoxXYZ { Min = area.Min - margin, Max = area.Max + margin };
            plan.CropBoxActive = true;
        }
        else
        {
            result.Diagnostics.Add($"'{level.Name}' - no loading regions and no grids to crop the plan to.");
        }

        try
        {
            TagRegions(level, plan, regions, result);
        }
        catch (Exception ex)
        {
            result.TagError = $"'{level.Name}' - room tags: {ex.Message}";
        }
        return result;
    }

    /// <summary>A floor plan of the level whose LoadingMark, or else whose name, is the wanted name.</summary>
    private ViewPlan FindPlan(Level level, string name)
    {
        List<ViewPlan> plans = new FilteredElementCollector(_doc).OfClass(typeof(ViewPlan)).Cast<ViewPlan>()
            .Where(v => !v.IsTemplate && v.ViewType == ViewType.FloorPlan && v.LevelId.Equals(level.Id)).ToList();
        // The exact LoadingMark match wins; only then is a name tried, ignoring case, so a plan
        // named "loading plan - L1" is reused for "Loading Plan - L1".
        return plans.FirstOrDefault(v => v.LookupParameter(LoadingPlanConstants.LoadingMarkParameter)?.AsString() == name)
               ?? plans.FirstOrDefault(v => string.Equals(v.Name, name, StringComparison.OrdinalIgnoreCase));
    }

    private static BoundingBoxXYZ RegionArea(List<BuilderLoadingRegion> regions)
    {
        // No regions gives null, which makes the caller fall back to the grids. The box spans
        // region centres, not their boundaries.
        if (regions.Count == 0) return null;
        return new BoundingBoxXYZ
        {
            Min = new XYZ(regions.Min(r => r.CenterX), regions.Min(r => r.CenterY), 0),
            Max = new XYZ(regions.Max(r => r.CenterX), regions.Max(r => r.CenterY), 0),
        };
    }

    /// <summary>Each region gets a room of its name on the level (reused when there is one) and one tag in the plan.</summary>
    private void TagRegions(Level level, ViewPlan plan, List<BuilderLoadingRegion> regions, LevelResult result)
    {
        List<Room> rooms = new FilteredElementCollector(_doc).OfClass(typeof(Room)).Cast<Room>()
            .Where(r => r.LevelId.Equals(level.Id)).ToList();
        List<RoomTag> tags = new FilteredElementCollector(_doc).OwnedByView(plan.Id).OfClass(typeof(RoomTag)).Cast<RoomTag>().ToList();
        foreach (BuilderLoadingRegion region in regions)
        {
            var at = new UV(region.CenterX, region.CenterY);
            // Rooms match by exact name and each new room joins the list, so two regions named
            // "Office" give one room and one tag, and the second counts as TagsSkippedExisting.
            Room room = rooms.FirstOrDefault(r => r.Name == region.Name);
            if (room == null)
            {
                room = _doc.Create.NewRoom(level, at);
                room.Name = region.Name;
                rooms.Add(room);
            }
            // A tag counts only when it refers to this room; tags without a room never match.
            if (tags.Any(t => t.Room?.Id.Equals(room.Id) == true))
            {
                result.TagsSkippedExisting++;
                continue;
            }
            tags.Add(_doc.Create.NewRoomTag(new LinkElementId(room.Id), at, plan.Id));
            result.TagsPlaced++;
        }
    }
}
