using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace DorleVan;

/// <summary>Finds, names and creates the plan views of levels.</summary>
public class ViewCreatorService
{
    /// <summary>The Columns & Axes panel's default naming pattern.</summary>
    public const string ColumnsAxesPattern = "[Project Number]-A-[Type Name]-[Level Extents]";

    private readonly Document _doc;

    public ViewCreatorService(Document doc) { _doc = doc; }

    /// <summary>An existing plan of the level with the wanted name, and how many annotations it holds.</summary>
    public class ExistingPlan
    {
        public ViewPlan Plan;
        public int Annotations;
    }

    public ViewFamilyType GetFloorPlanType() => GetViewFamilyType(ViewFamily.FloorPlan);

    public ViewFamilyType GetViewFamilyType(ViewFamily family) =>
        new FilteredElementCollector(_doc).OfClass(typeof(ViewFamilyType)).Cast<ViewFamilyType>()
            .FirstOrDefault(t => t.ViewFamily == family);

    /// <summary>Every view name of the document; Revit keeps view names unique, without regard to case.</summary>
    public HashSet<string> GetAllViewNames() =>
        new HashSet<string>(new FilteredElementCollector(_doc).OfClass(typeof(View)).Cast<View>().Select(v => v.Name),
            StringComparer.OrdinalIgnoreCase);

    /// <summary>The plan name a pattern gives a level: every {0} and [Level Extents] becomes the level's name.</summary>
    public static string PlanName(string pattern, string levelName) =>
        pattern.Replace("{0}", levelName).Replace("[Level Extents]", levelName);

    /// <summary>The wanted name while it is free, else the name with the first free " (n)" from 2 on.</summary>
    public string GetUniqueViewName(string desired, ICollection<string> knownNames)
    {
        if (!knownNames.Contains(desired)) return desired;
        for (int n = 2; ; n++)
        {
            string candidate = $"{desired} ({n})";
            if (!knownNames.Contains(candidate)) return candidate;
        }
    }

    public ExistingPlan FindExistingPlan(Level level, string desiredName)
    {
        var plan = new FilteredElementCollector(_doc).OfClass(typeof(ViewPlan)).Cast<ViewPlan>()
            .FirstOrDefault(v => !v.IsTemplate && v.LevelId.Equals(level.Id)
                                 && string.Equals(v.Name, desiredName, StringComparison.OrdinalIgnoreCase));
        var result = new ExistingPlan { Plan = plan };
        if (plan != null)
            result.Annotations = new FilteredElementCollector(_doc).OwnedByView(plan.Id)
                .Count(e => e is IndependentTag || e is Dimension || e is DetailCurve);
        return result;
    }

    /// <summary>
    /// Creates the plan with the name, scale and template; a template that is not a plan template
    /// of this kind is left off with a warning.
    /// </summary>
    public ViewPlan CreatePlanFromLevel(ViewFamilyType viewFamilyType, Level level, View template, int scale,
        string name, List<string> warnings)
    {
        ViewPlan plan = ViewPlan.Create(_doc, viewFamilyType.Id, level.Id);
        plan.Name = name;
        plan.Scale = scale;
        if (template == null)
            warnings.Add($"{name}: no view template applied");
        else if (!template.IsTemplate || template.ViewType != plan.ViewType)
            warnings.Add($"{name}: \"{template.Name}\" is not a template for this plan and was not applied");
        else
            plan.ViewTemplateId = template.Id;
        return plan;
    }
}
