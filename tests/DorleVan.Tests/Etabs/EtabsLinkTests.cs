/*
 * Builds an ETABS model with three beams and a column, and a Revit document with beams marked B1
 * and B2, then checks the link in order on that pair. BeamComparer matches frames to Revit beams
 * by mark and size, EtabsConnector reads the ETABS selection keeping beams only, and SelectionSync
 * selects the matching Revit beam. These steps go through static state
 * (EtabsConnector.GlobalSapModel, SelectionSync.EtabsBeamNames, RevitContext.UIDocument), so each
 * is set before use.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using ETABSv1;
using Xunit;
using static DorleVan.Tests.Plans.RevitProject;

namespace DorleVan.Tests.Etabs
{
    /// <summary>The ETABS link against the ETABS stand-in: the beam comparison and the selection sync.</summary>
    [Collection(Plans.RevitProject.SharedState)]
    public class EtabsLinkTests
    {
        /// <summary>ETABS frames B1 (30×60), B2 (30×50), B3 (30×60) level, and C1 a column; Revit beams B1 and B2 of 30×60.</summary>
        private static (cSapModel Model, Document Doc) Models()
        {
            // Connect fills EtabsConnector.GlobalSapModel, which the next line reads, so it must
            // come first.
            new EtabsSapModelAccessor().Connect("ETABS 22");
            cSapModel model = EtabsConnector.GlobalSapModel;
            model.PropFrame.SetRectangle("B30x60", "C30", 0.6, 0.3, 0, "", "");
            model.PropFrame.SetRectangle("B30x50", "C30", 0.5, 0.3, 0, "", "");
            foreach (var (name, section, zj) in new[] { ("B1", "B30x60", 3.0), ("B2", "B30x50", 3.0), ("B3", "B30x60", 3.0), ("C1", "B30x60", 0.0) })
            {
                string made = "";
                // Each frame starts at height 3 and ends at zj: B1 to B3 run level from x 0 to 9,
                // while C1 goes from (9, y, 3) down to (9, y, 0), which makes it vertical. The y
                // is the name's second character taken as a number, so each frame gets its own
                // line.
                model.FrameObj.AddByCoord(name == "C1" ? 9 : 0, name[1] * 1.0, 3, 9, name[1] * 1.0, zj, ref made, section, name, "Global");
            }

            Document doc = Create();
            new SharedParametersGenerator(doc).GenerateSharedParameters(SharedParametersGenerator.SharedParametersFile);
            InTransaction(doc, () =>
            {
                var type = doc.Seed(new FamilySymbol { Name = "Beam" });
                type.Category = Category.GetCategory(doc, BuiltInCategory.OST_StructuralFraming);
                // Revit needs a family symbol to be active before instances of it are placed.
                type.Activate();
                foreach (string mark in new[] { "B1", "B2" })
                {
                    FamilyInstance beam = doc.Create.NewFamilyInstance(Line.CreateBound(XYZ.Zero, XYZ.BasisX), type, Level(doc, "First"), StructuralType.Beam);
                    beam.get_Parameter(BuiltInParameter.ALL_MODEL_MARK).Set(mark);
                    // b and h are set in internal units converted from centimeters, so both Revit
                    // beams are 30×60.
                    beam.LookupParameter("b").Set(UnitUtils.ConvertToInternalUnits(30, UnitTypeId.Centimeters));
                    beam.LookupParameter("h").Set(UnitUtils.ConvertToInternalUnits(60, UnitTypeId.Centimeters));
                }
            });
            return (model, doc);
        }

        [Fact]
        public void EachEtabsBeamIsComparedWithTheRevitBeamOfItsMarkAndThePickedBeamsAreSelectedInRevit()
        {
            var (model, doc) = Models();
            var comparer = new BeamComparer();
            comparer.AssignDocument(doc);
            comparer.AssignEtabsModel(model);
            List<string> lines = comparer.RunComparison(0.1);
            // B1 agrees in size (✅), B2 is 50 high against Revit's 60 (❌) and B3 has no Revit beam
            // with its mark (⚠️); the column C1 gets no line.
            Assert.Equal(new[] { "✅ B1", "❌ B2", "⚠️ B3" }, lines.Select(l => l.Split('|')[0].Trim()));
            // Index 1 is B2: its 0.3 by 0.5 m section comes back as 30 and 50.
            Assert.Equal(30.0, comparer.EtabsBeams[1].Width, 9);
            Assert.Equal(50.0, comparer.EtabsBeams[1].Height, 9);

            model.FrameObj.SetSelected("B2", true);
            model.FrameObj.SetSelected("C1", true);
            var connector = new EtabsConnector();
            // C1 is selected too but is dropped as a column.
            Assert.Equal(new[] { "B2" }, connector.GetSelectedBeamNames());
            connector.Release();
            // After Release a new connector reports an empty selection.
            Assert.Empty(new EtabsConnector().GetSelectedBeamNames());

            RevitContext.UIDocument = new UIDocument(doc);
            SelectionSync.EtabsBeamNames.Clear();
            SelectionSync.EtabsBeamNames.Add("B2");
            // EtabsBeamNames is static, so it is cleared before B2 is added; ApplyEtabsSelection
            // writes into the selection of RevitContext.UIDocument, set just above.
            SelectionSync.ApplyEtabsSelection(doc);
            Element selected = doc.GetElement(RevitContext.UIDocument.Selection.GetElementIds().Single());
            Assert.Equal("B2", SelectionSync.UniqueName(selected));
        }
    }
}
