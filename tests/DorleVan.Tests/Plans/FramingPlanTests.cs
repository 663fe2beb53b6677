/*
 * Runs the framing plan services on the shared test project one level at a time. The plan is
 * created or reused, grid curve lines are placed north-south then west-east, a plot scope box sets
 * the page, and a callout and two section markers are added. The first test checks what a first
 * run makes, and that a second run on the same level reuses the plan and skips everything already
 * there. The second test checks reuse of an existing scope box, skipping of markers outside the
 * crop, and name clashes.
 */
using System.Linq;
using Autodesk.Revit.DB;
using Xunit;
using static DorleVan.Tests.Plans.RevitProject;

namespace DorleVan.Tests.Plans
{
    /// <summary>The framing plans: one level's plan with its axes, page, callout and sections, as the Create window runs them.</summary>
    [Collection(RevitProject.SharedState)]
    public class FramingPlanTests
    {
        /// <summary>The steps of one level, in the window's order, inside one transaction, with the Framing Plans panel's pattern.</summary>
        private static (CreateFramingPlanService.Outcome Plan, int[] Lines, FramingPlanAnnotationService.ScopeBoxResult Page,
            FramingPlanAnnotationService.AnnotationResult[] Markers) RunLevel(Document doc, Level level, View template)
        {
            return InTransaction(doc, () =>
            {
                // With the panel pattern the Ground level gives "FlrPlan_Ground_Central".
                string name = CreateFramingPlanService.PlanName(CreateFramingPlanService.PanelNamingPattern, level.Name);
                var outcome = new CreateFramingPlanService(doc).CreateForLevel(level, template, 50, name);
                var curves = new FramingPlanCurveLineService(doc);
                var ns = curves.PlaceCurveLinesNS(outcome.Plan);
                var we = curves.PlaceCurveLinesWE(outcome.Plan);
                var annotations = new FramingPlanAnnotationService(doc);
                var page = annotations.PlacePlotScopeBoxes(outcome.Plan);
                var markers = new[]
                {
                    annotations.PlaceViewCallout(outcome.Plan, level),
                    annotations.PlaceSectionMarkerNS(outcome.Plan),
                    annotations.PlaceSectionMarkerWE(outcome.Plan),
                };
                // The line counts are NS created, NS skipped, WE created and WE skipped, in that
                // order.
                return (outcome, new[] { ns.Created, ns.Skipped, we.Created, we.Skipped }, page, markers);
            });
        }

        [Fact]
        public void ALevelGetsItsPlanWithAxesPageCalloutAndSectionsAndARerunReusesThem()
        {
            Document doc = Create();
            View template = new ViewTemplateCollector(doc).GetStructuralPlanTemplates().Single();
            Level ground = Level(doc, "Ground");

            var first = RunLevel(doc, ground, template);
            ViewPlan plan = first.Plan.Plan;
            Assert.Equal(("FlrPlan_Ground_Central", ViewType.EngineeringPlan, 50, template.Id), (plan.Name, plan.ViewType, plan.Scale, plan.ViewTemplateId));
            Assert.False(first.Plan.PlanReused);
            Assert.True(first.Plan.ActionCreated);
            // The project's grids A and B run north-south and 1 and 2 run west-east, so each
            // direction places 2 lines.
            Assert.Equal(new[] { 2, 0, 2, 0 }, first.Lines);
            Assert.Equal(1, first.Page.Created);
            Assert.True(plan.CropBoxActive);
            Assert.Equal(M(30), plan.CropBox.Max.X - plan.CropBox.Min.X, 6);
            // The crop is 30 m wide and centred at Y 6 m, the middle of the grids' 0 to 12 m span.
            Assert.Equal(M(6), (plan.CropBox.Min.Y + plan.CropBox.Max.Y) / 2, 6);
            Assert.All(first.Markers, m => Assert.True(m.Placed));
            var views = new FilteredElementCollector(doc).OfClass(typeof(View)).Cast<View>().Where(v => !v.IsTemplate && v != plan).Select(v => v.Name);
            // The names are sorted, so the check does not depend on creation order.
            Assert.Equal(new[] { "FlrPlan_Ground_Central - Callout", "FlrPlan_Ground_Central_N_S", "FlrPlan_Ground_Central_W_E_" }, views.OrderBy(n => n));

            var again = RunLevel(doc, ground, template);
            Assert.Same(plan, again.Plan.Plan);
            Assert.True(again.Plan.PlanReused);
            Assert.False(again.Plan.ActionCreated);
            // The rerun finds the same four lines and counts them as skipped.
            Assert.Equal(new[] { 0, 2, 0, 2 }, again.Lines);
            Assert.All(again.Markers, m => Assert.False(m.Placed));
            ViewSheetSet set = new FilteredElementCollector(doc).OfClass(typeof(ViewSheetSet)).Cast<ViewSheetSet>().Single();
            // The rerun adds no second action set and no second view to it.
            Assert.Equal((CreateFramingPlanService.ActionSetName, 1), (set.Name, set.Views.Size));
            Assert.Equal("FlrPlan_First_Central", RunLevel(doc, Level(doc, "First"), template).Plan.Plan.Name);
        }

        [Fact]
        public void ThePageIsTheProjectsScopeBoxWhenThereIsOneAndMarkersOutsideTheCropAreSkipped()
        {
            Document doc = Create();
            Element scopeBox = doc.Seed(new Element { Name = FramingPlanAnnotationService.PlotScopeBoxName });
            scopeBox.Category = Category.GetCategory(doc, BuiltInCategory.OST_VolumeOfInterest);
            var (page, section) = InTransaction(doc, () =>
            {
                var plan = new CreateFramingPlanService(doc).CreateForLevel(Level(doc, "First"), null, 100, "Taken").Plan;
                // The crop spans 20 to 30 m in X and Y, clear of the grids at 0–8 m and 0–12 m, so
                // the north-south section marker lands outside it.
                plan.CropBox = new BoundingBoxXYZ { Min = new XYZ(M(20), M(20), 0), Max = new XYZ(M(30), M(30), 0) };
                plan.CropBoxActive = true;
                var annotations = new FramingPlanAnnotationService(doc);
                return (annotations.PlacePlotScopeBoxes(plan), annotations.PlaceSectionMarkerNS(plan));
            });
            // The seeded element carries the plot name in the scope box category, so it is reused
            // and none is created.
            Assert.Equal((0, 1), (page.Created, page.Reused));
            Assert.True(section.SkippedOutOfPlan);
            Assert.False(section.Placed);

            // A name another view holds is not taken over: the new plan gets the next free one.
            var renamed = InTransaction(doc, () => new CreateFramingPlanService(doc).CreateForLevel(Level(doc, "Ground"), null, 100, "Taken"));
            Assert.Equal("Taken (2)", renamed.Plan.Name);
            // The skipped message reports the name the plan got.
            Assert.Contains("Taken (2)", renamed.SkippedMessage);
        }
    }
}
