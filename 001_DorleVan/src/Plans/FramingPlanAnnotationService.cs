using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace DorleVan;

/// <summary>
/// The framing plan's annotations: the plot page (a 30 m × 20 m scope box), a callout of the
/// middle bay, and a north-south and a west-east section through the middle of the grids.
/// </summary>
public class FramingPlanAnnotationService
{
    public const string PlotScopeBoxName = "Page_Plot_ScopeBox";
    public const double PageWidthMeters = 30;
    public const double PageHeightMeters = 20;
    /// <summary>The callout's side, and how far the sections reach below and above the level.</summary>
    public const double CalloutSizeMeters = 6;
    public const double SectionBelowMeters = 1;
    public const double SectionAboveMeters = 4;

    private readonly Document _doc;

    public FramingPlanAnnotationService(Document doc) { _doc = doc; }

    public class ScopeBoxResult
    {
        public int Created;
        public int Reused;
        public int Skipped;
        public List<string> Messages = new List<string>();
    }

    public class AnnotationResult
    {
        public bool Placed;
        public bool SkippedOutOfPlan;
        public string SkipMessage;
    }

    /// <summary>
    /// The project's Page_Plot_ScopeBox is reused when there is one. Revit's API cannot create
    /// scope boxes, so without one the plan's crop takes the page's size, centred on the grids;
    /// without grids the plan is left as it is.
    /// </summary>
    public ScopeBoxResult PlacePlotScopeBoxes(ViewPlan plan)
    {
        var result = new ScopeBoxResult();
        Element scopeBox = new FilteredElementCollector(_doc).OfCategory(BuiltInCategory.OST_VolumeOfInterest)
            .FirstOrDefault(e => e.Name == PlotScopeBoxName);
        if (scopeBox != null)
        {
            plan.get_Parameter(BuiltInParameter.VIEWER_VOLUME_OF_INTEREST_CROP).Set(scopeBox.Id);
            result.Reused++;
            return result;
        }

        BoundingBoxXYZ grids = PlanExtent.OfGrids(_doc);
        if (grids == null)
        {
            result.Skipped++;
            result.Messages.Add($"SCOPE BOX: no {PlotScopeBoxName} in the project and no grids to centre a page on; \"{plan.Name}\" keeps its crop.");
            return result;
        }

        plan.CropBox = PlanExtent.Page(PlanExtent.Centre(grids), PageWidthMeters, PageHeightMeters);
        plan.CropBoxActive = true;
        result.Created++;
        if (grids.Max.X - grids.Min.X > PlanExtent.Meters(PageWidthMeters) || grids.Max.Y - grids.Min.Y > PlanExtent.Meters(PageHeightMeters))
            result.Messages.Add($"SCOPE BOX: the grids reach beyond the {PageWidthMeters} m × {PageHeightMeters} m page of \"{plan.Name}\".");
        return result;
    }

    /// <summary>A callout of the bay in the middle of the grids, unless the plan has one already.</summary>
    public AnnotationResult PlaceViewCallout(ViewPlan plan, Level level)
    {
        string name = plan.Name + " - Callout";
        if (ViewNamed(name)) return new AnnotationResult();
        if (!MiddleOfGrids(plan, "CALLOUT", out XYZ centre, out AnnotationResult skipped)) return skipped;

        var half = new XYZ(PlanExtent.Meters(CalloutSizeMeters) / 2, PlanExtent.Meters(CalloutSizeMeters) / 2, 0);
        XYZ at = new XYZ(centre.X, centre.Y, level.Elevation);
        View callout = ViewSection.CreateCallout(_doc, plan.Id, plan.GetTypeId(), at - half, at + half);
        callout.Name = name;
        return new AnnotationResult { Placed = true };
    }

    public AnnotationResult PlaceSectionMarkerNS(ViewPlan plan) => PlaceSection(plan, northSouth: true, "_N_S");

    public AnnotationResult PlaceSectionMarkerWE(ViewPlan plan) => PlaceSection(plan, northSouth: false, "_W_E_");

    /// <summary>
    /// A section along the middle of the grids, as long as the grids reach, from below to above
    /// the plan's level; a north-south section looks east, a west-east one looks north.
    /// </summary>
    private AnnotationResult PlaceSection(ViewPlan plan, bool northSouth, string suffix)
    {
        string name = plan.Name + suffix;
        if (ViewNamed(name)) return new AnnotationResult();
        if (!MiddleOfGrids(plan, "SECTION", out XYZ centre, out AnnotationResult skipped)) return skipped;

        ViewFamilyType sectionType = new ViewCreatorService(_doc).GetViewFamilyType(ViewFamily.Section);
        if (sectionType == null)
            return new AnnotationResult { SkipMessage = "SECTION: the project has no section view type." };

        BoundingBoxXYZ grids = PlanExtent.OfGrids(_doc);
        double halfLength = (northSouth ? grids.Max.Y - grids.Min.Y : grids.Max.X - grids.Min.X) / 2;
        XYZ along = northSouth ? XYZ.BasisY : XYZ.BasisX;
        double level = plan.GenLevel.Elevation;
        var box = new BoundingBoxXYZ
        {
            Transform = Transform.Identity,
            Min = new XYZ(-halfLength, level - PlanExtent.Meters(SectionBelowMeters), -PlanExtent.Meters(1)),
            Max = new XYZ(halfLength, level + PlanExtent.Meters(SectionAboveMeters), 0),
        };
        box.Transform.Origin = new XYZ(centre.X, centre.Y, 0);
        box.Transform.BasisX = along;
        box.Transform.BasisY = XYZ.BasisZ;
        box.Transform.BasisZ = along.CrossProduct(XYZ.BasisZ);
        ViewSection section = ViewSection.CreateSection(_doc, sectionType.Id, box);
        section.Name = name;
        return new AnnotationResult { Placed = true };
    }

    private bool ViewNamed(string name) =>
        new ViewCreatorService(_doc).GetAllViewNames().Contains(name);

    private bool MiddleOfGrids(ViewPlan plan, string kind, out XYZ centre, out AnnotationResult skipped)
    {
        BoundingBoxXYZ grids = PlanExtent.OfGrids(_doc);
        centre = grids == null ? null : PlanExtent.Centre(grids);
        skipped = null;
        if (centre == null)
            skipped = new AnnotationResult { SkipMessage = $"{kind}: no grids to place it on in \"{plan.Name}\"." };
        else if (!PlanExtent.Shows(plan, centre))
            skipped = new AnnotationResult { SkippedOutOfPlan = true, SkipMessage = $"{kind}: the middle of the grids lies outside the crop of \"{plan.Name}\"." };
        return skipped == null;
    }
}
