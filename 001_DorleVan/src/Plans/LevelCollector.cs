using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace DorleVan;

/// <summary>The levels of a document, lowest first (by name where two share an elevation).</summary>
public class LevelCollector
{
    private readonly Document _doc;

    public LevelCollector(Document doc) { _doc = doc; }

    public List<Level> GetLevels() =>
        new FilteredElementCollector(_doc).OfClass(typeof(Level)).Cast<Level>()
            .OrderBy(l => l.Elevation).ThenBy(l => l.Name, StringComparer.OrdinalIgnoreCase).ToList();
}

/// <summary>The view templates of a document that plans of one kind can take, by name.</summary>
public class ViewTemplateCollector
{
    private readonly Document _doc;

    public ViewTemplateCollector(Document doc) { _doc = doc; }

    public List<View> GetStructuralPlanTemplates() => Templates(ViewType.EngineeringPlan);

    public List<View> GetFloorPlanTemplates() => Templates(ViewType.FloorPlan);

    private List<View> Templates(ViewType viewType) =>
        new FilteredElementCollector(_doc).OfClass(typeof(View)).Cast<View>()
            .Where(v => v.IsTemplate && v.ViewType == viewType)
            .OrderBy(v => v.Name, StringComparer.OrdinalIgnoreCase).ToList();
}

/// <summary>Which floor plan template the columns and axes plans take unless the user picks another.</summary>
public static class DefaultViewTemplateMatcher
{
    /// <summary>
    /// The first template named for columns and axes (both words, any case), else the first
    /// named for columns; -1 when none is.
    /// </summary>
    public static int GetPreferredTemplateIndex(IList<string> templateNames)
    {
        int Find(Func<string, bool> match)
        {
            for (int i = 0; i < templateNames.Count; i++)
                if (templateNames[i] != null && match(templateNames[i].ToLowerInvariant())) return i;
            return -1;
        }

        int both = Find(n => n.Contains("column") && (n.Contains("axes") || n.Contains("axis")));
        return both >= 0 ? both : Find(n => n.Contains("column"));
    }
}

/// <summary>Plan geometry the plan services share: the grids' extent and the metric page sizes.</summary>
public static class PlanExtent
{
    public static double Meters(double meters) => UnitUtils.ConvertToInternalUnits(meters, UnitTypeId.Meters);

    /// <summary>The box around every grid line of the document (plan coordinates), or null without grids.</summary>
    public static BoundingBoxXYZ OfGrids(Document doc)
    {
        var points = new FilteredElementCollector(doc).OfClass(typeof(Grid)).Cast<Grid>()
            .SelectMany(g => new[] { g.Curve.GetEndPoint(0), g.Curve.GetEndPoint(1) }).ToList();
        if (points.Count == 0) return null;
        return new BoundingBoxXYZ
        {
            Min = new XYZ(points.Min(p => p.X), points.Min(p => p.Y), 0),
            Max = new XYZ(points.Max(p => p.X), points.Max(p => p.Y), 0),
        };
    }

    public static XYZ Centre(BoundingBoxXYZ box) => (box.Min + box.Max) * 0.5;

    /// <summary>Whether a plan shows a point: always without an active crop, else inside the crop (plan only).</summary>
    public static bool Shows(View plan, XYZ point)
    {
        if (!plan.CropBoxActive) return true;
        BoundingBoxXYZ crop = plan.CropBox;
        return point.X >= crop.Min.X && point.X <= crop.Max.X && point.Y >= crop.Min.Y && point.Y <= crop.Max.Y;
    }

    /// <summary>A box of the given size in metres, centred on a point, for a plan's crop.</summary>
    public static BoundingBoxXYZ Page(XYZ centre, double widthMeters, double heightMeters)
    {
        var half = new XYZ(Meters(widthMeters) / 2, Meters(heightMeters) / 2, 0);
        return new BoundingBoxXYZ { Min = centre - half, Max = centre + half };
    }
}
