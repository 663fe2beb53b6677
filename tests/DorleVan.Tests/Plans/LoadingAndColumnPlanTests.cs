/*
 * Exercises three services on the shared project. The loading plan executor makes or finds a plan
 * per level, crops it to the loading regions and tags one room per region. The columns and axes
 * plan has the tag and dimension clean-up run on it. The column detail creator groups structural
 * columns by mark and draws a drafting detail per type. Each test builds a fresh project and,
 * where reuse matters, reruns a step, then checks counts of what was created, skipped or kept.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Structure;
using DorleVan.Services.Electrical;
using Xunit;
using static DorleVan.Tests.Plans.RevitProject;

namespace DorleVan.Tests.Plans
{
    /// <summary>The loading plans, the columns and axes plans and the column details through the Revit stand-in.</summary>
    [Collection(RevitProject.SharedState)]
    public class LoadingAndColumnPlanTests
    {
        [Fact]
        public void ALoadingPlanIsCroppedToItsRegionsAndTagsEachRegionsRoomOnce()
        {
            Document doc = Create();
            Level ground = Level(doc, "Ground");
            // Two regions on Ground, centred at (2, 3) m and (6, 9) m.
            var regions = new List<BuilderLoadingRegion>
            {
                new() { LevelName = "Ground", Name = "Office", CenterX = M(2), CenterY = M(3) },
                new() { LevelName = "Ground", Name = "Archive", CenterX = M(6), CenterY = M(9) },
            };
            var executor = new LoadingPlanExecutor(doc);
            var first = InTransaction(doc, () => executor.ExecuteForLevel(ground, null, 100, "Loading Plan - Ground", regions));
            // The rerun keeps the name but asks for scale 50 instead of 100.
            var again = InTransaction(doc, () => executor.ExecuteForLevel(ground, null, 50, "Loading Plan - Ground", regions));

            Assert.Equal((true, true, 2, 0), (first.ViewCreated, first.ScopeBoxCreated, first.TagsPlaced, first.TagsSkippedExisting));
            // The rerun makes nothing new: the plan and scope box are found again, and both tags
            // count as already there.
            Assert.Equal((false, false, 0, 2), (again.ViewCreated, again.ScopeBoxCreated, again.TagsPlaced, again.TagsSkippedExisting));
            ViewPlan plan = new FilteredElementCollector(doc).OfClass(typeof(ViewPlan)).Cast<ViewPlan>().Single();
            // There is still one plan, now at the rerun's scale.
            Assert.Equal(("Loading Plan - Ground", 50), (plan.Name, plan.Scale));
            Assert.Equal(M(0), plan.CropBox.Min.X, 6);
            // The crop reaches from X 0 to Y 11 m, enclosing both region centres.
            Assert.Equal(M(11), plan.CropBox.Max.Y, 6);
            // There is one room per region, named after it, despite two runs.
            Assert.Equal(new[] { "Archive", "Office" }, new FilteredElementCollector(doc).OfClass(typeof(Room)).Select(r => r.Name).OrderBy(n => n));
        }

        [Fact]
        public void ALoadingPlanWhoseNameIsTakenIsFoundAgainByItsLoadingMark()
        {
            Document doc = Create();
            new SharedParametersGenerator(doc).GenerateSharedParameters(SharedParametersGenerator.SharedParametersFile);
            // A First-level plan already holds the name "Loads" before the executor runs on
            // Ground.
            InTransaction(doc, () => ViewPlan.Create(doc, new ViewCreatorService(doc).GetFloorPlanType().Id, Level(doc, "First").Id).Name = "Loads");
            var executor = new LoadingPlanExecutor(doc);
            var first = InTransaction(doc, () => executor.ExecuteForLevel(Level(doc, "Ground"), null, 100, "Loads", null));
            var again = InTransaction(doc, () => executor.ExecuteForLevel(Level(doc, "Ground"), null, 100, "Loads", null));
            // The first run cannot take the name and says so in its diagnostics; null regions are
            // accepted.
            Assert.Contains(first.Diagnostics, d => d.Contains("\"Loads\" is used by another view"));
            // The second run finds its own plan by its loading mark rather than by the taken name,
            // so nothing new is made.
            Assert.False(again.ViewCreated);
        }

        [Fact]
        public void AColumnsAndAxesPlanIsCreatedOnceAndItsStrayTagsAndAlignedDimensionsAreCleared()
        {
            Document doc = Create();
            var views = new ViewCreatorService(doc);
            Level ground = Level(doc, "Ground");
            string name = ViewCreatorService.PlanName(ViewCreatorService.ColumnsAxesPattern, ground.Name);
            ViewPlan plan = InTransaction(doc, () =>
                views.CreatePlanFromLevel(views.GetFloorPlanType(), ground, null, 100, name, new List<string>()));
            Assert.EndsWith("-Ground", plan.Name);
            // A taken name gets " (2)" appended.
            Assert.Equal(name + " (2)", views.GetUniqueViewName(name, views.GetAllViewNames()));
            // Looking the plan up with an upper-cased name still finds it, so the match ignores
            // case.
            Assert.Same(plan, views.FindExistingPlan(ground, name.ToUpperInvariant()).Plan);

            InTransaction(doc, () =>
            {
                var floor = Floor.Create(doc, new List<CurveLoop> { Square() }, doc.Seed(new FloorType { Name = "Slab" }).Id, ground.Id);
                // This grid at x 20 m is tagged below and then deleted, leaving a tag whose host
                // is gone; the tag on the floor keeps its host.
                var gone = Grid.Create(doc, Line.CreateBound(new XYZ(M(20), 0, 0), new XYZ(M(20), M(1), 0)));
                IndependentTag.Create(doc, plan.Id, new Reference(floor), false, TagMode.TM_ADDBY_CATEGORY, TagOrientation.Horizontal, new XYZ(M(1), M(1), 0));
                IndependentTag.Create(doc, plan.Id, new Reference(gone), false, TagMode.TM_ADDBY_CATEGORY, TagOrientation.Horizontal, XYZ.Zero);
                doc.Delete(gone.Id);
                doc.Create.NewDimension(plan, Line.CreateBound(XYZ.Zero, new XYZ(M(5), 0, 0)), new ReferenceArray());
                doc.Create.NewDimension(plan, Line.CreateBound(XYZ.Zero, new XYZ(M(5), M(1), 0)), new ReferenceArray()).Pinned = true;
                // There are three dimensions: a horizontal one, a pinned diagonal and a vertical
                // one.
                doc.Create.NewDimension(plan, Line.CreateBound(XYZ.Zero, new XYZ(0, M(5), 0)), new ReferenceArray());
            });
            var (tags, dimensions) = InTransaction(doc, () => (new TagService(doc).RemoveExtraTags(plan), new DimensionService(doc).DeleteSlope(plan)));

            // The tag that lost its host is deleted; the floor's tag counts as slab-hosted and is
            // kept.
            Assert.Equal((1, 1, 1, 1), (tags.Host, tags.Deleted, tags.HostSlabs, tags.KeptTags));
            Assert.Equal((2, 1, 1, 1), (dimensions.AlignedScanned, dimensions.AlignedDeleted, dimensions.AlignedKept, dimensions.VerticalKept));
            // Two dimensions are scanned as aligned and one of them is deleted, so with the
            // vertical one, two remain on the plan.
            Assert.Equal(2, new FilteredElementCollector(doc).OwnedByView(plan.Id).OfClass(typeof(Dimension)).Count());
        }

        /// <summary>
        /// Builds a closed 4 m square loop from the origin, drawn counterclockwise, as the floor's
        /// outline.
        /// </summary>
        private static CurveLoop Square()
        {
            XYZ a = XYZ.Zero, b = new XYZ(M(4), 0, 0), c = new XYZ(M(4), M(4), 0), d = new XYZ(0, M(4), 0);
            return CurveLoop.Create(new List<Curve> { Line.CreateBound(a, b), Line.CreateBound(b, c), Line.CreateBound(c, d), Line.CreateBound(d, a) });
        }

        /// <summary>
        /// The expected count of elements in the C40x40 detail differs by pairing mode.
        /// </summary>
        [Theory]
        [InlineData(InternalLinksPairingMode.Mirror, 10)]
        [InlineData(InternalLinksPairingMode.Nearest, 12)]
        public void ColumnDetailsGroupTheColumnsByLabelAndDrawOneDetailPerType(InternalLinksPairingMode mode, int curves)
        {
            Document doc = Create();
            Level ground = Level(doc, "Ground");
            InTransaction(doc, () =>
            {
                FamilySymbol Type(string name)
                {
                    var type = doc.Seed(new FamilySymbol { Name = name, FamilyName = "Concrete Column" });
                    type.Category = Category.GetCategory(doc, BuiltInCategory.OST_StructuralColumns);
                    type.Activate();
                    return type;
                }
                FamilySymbol small = Type("C40x40"), large = Type("C60x60");
                // Two C40x40 columns share the mark C1; the C60x60 column has an empty mark.
                foreach (var (type, mark) in new[] { (small, "C1"), (small, "C1"), (large, "") })
                    doc.Create.NewFamilyInstance(XYZ.Zero, type, ground, StructuralType.Column)
                        .get_Parameter(BuiltInParameter.ALL_MODEL_MARK).Set(mark);
            });
            // The label metadata is reset before Execute, so the run starts from empty.
            LabelMetadataRegistry.ResetLabelMetadata();
            ColumnDetailCreator.Execute(doc, mode);

            // Columns group by mark, and the unmarked one falls back to its type name.
            Assert.Equal(new[] { "C1", "C60x60" }, ColumnDetailData.LabelGroups.Keys.OrderBy(k => k));
            // Each column type gets one final type, tagged with the pairing mode.
            Assert.Equal(new[] { $"C40x40 ({mode})", $"C60x60 ({mode})" }, ColumnDetailData.FinalTypes);
            ViewDrafting detail = new FilteredElementCollector(doc).OfClass(typeof(ViewDrafting)).Cast<ViewDrafting>()
                .Single(v => v.Name == ColumnDetailCreator.ViewPrefix + $"C40x40 ({mode})");
            Assert.Equal(curves, new FilteredElementCollector(doc).OwnedByView(detail.Id).Count());
        }
    }
}
