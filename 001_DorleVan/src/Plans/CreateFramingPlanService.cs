using System;
using System.Linq;
using Autodesk.Revit.DB;

namespace DorleVan;

/// <summary>
/// Creates (or reuses) the structural framing plan of a level and puts it in the framing plans'
/// print set, the run's "action".
/// </summary>
public class CreateFramingPlanService
{
    public const string ActionSetName = "DorleVan Framing Plans";

    /// <summary>The Framing Plans panel's naming pattern: {Level#} stands for the level's name.</summary>
    public const string PanelNamingPattern = "FlrPlan_{Level#}_Central";

    private readonly Document _doc;
    private readonly ViewCreatorService _views;

    public CreateFramingPlanService(Document doc)
    {
        _doc = doc;
        _views = new ViewCreatorService(doc);
    }

    public class Outcome
    {
        public ViewPlan Plan;
        public bool PlanReused;
        /// <summary>True when this plan's run created the print set, false when it joined the existing one.</summary>
        public bool ActionCreated;
        public string SkippedMessage;
    }

    /// <summary>
    /// The plan name a pattern gives a level: every {Level#} becomes the level's name; a pattern
    /// without it gets "-" and the level's name appended.
    /// </summary>
    public static string PlanName(string pattern, string levelName) =>
        pattern.Contains("{Level#}") ? pattern.Replace("{Level#}", levelName) : pattern + "-" + levelName;

    /// <summary>
    /// A structural plan of the level with the name is reused; otherwise one is created, named
    /// with the first free variant of the name. Scale and template apply to either.
    /// </summary>
    public Outcome CreateForLevel(Level level, View template, int scale, string planName)
    {
        var outcome = new Outcome();
        ViewPlan plan = new FilteredElementCollector(_doc).OfClass(typeof(ViewPlan)).Cast<ViewPlan>()
            .FirstOrDefault(v => !v.IsTemplate && v.ViewType == ViewType.EngineeringPlan && v.LevelId.Equals(level.Id)
                                 && string.Equals(v.Name, planName, StringComparison.OrdinalIgnoreCase));
        if (plan != null)
        {
            outcome.PlanReused = true;
        }
        else
        {
            plan = ViewPlan.Create(_doc, _views.GetViewFamilyType(ViewFamily.StructuralPlan).Id, level.Id);
            string name = _views.GetUniqueViewName(planName, _views.GetAllViewNames());
            if (name != planName)
                outcome.SkippedMessage = $"NAME: \"{planName}\" is used by another view; the plan of level \"{level.Name}\" is named \"{name}\".";
            plan.Name = name;
        }

        plan.Scale = scale;
        if (template != null)
            plan.ViewTemplateId = template.Id;
        outcome.ActionCreated = AddToActionSet(plan);
        outcome.Plan = plan;
        return outcome;
    }

    /// <summary>Adds the plan to the print set, creating the set when there is none; true when created.</summary>
    private bool AddToActionSet(ViewPlan plan)
    {
        ViewSheetSetting setting = _doc.PrintManager.ViewSheetSetting;
        ViewSheetSet existing = new FilteredElementCollector(_doc).OfClass(typeof(ViewSheetSet)).Cast<ViewSheetSet>()
            .FirstOrDefault(s => s.Name == ActionSetName);
        if (existing == null)
        {
            var views = new ViewSet();
            views.Insert(plan);
            setting.CurrentViewSheetSet.Views = views;
            setting.SaveAs(ActionSetName);
            return true;
        }

        setting.CurrentViewSheetSet = existing;
        ViewSet members = existing.Views;
        if (!members.Contains(plan))
        {
            members.Insert(plan);
            setting.CurrentViewSheetSet.Views = members;
            setting.Save();
        }
        return false;
    }
}
