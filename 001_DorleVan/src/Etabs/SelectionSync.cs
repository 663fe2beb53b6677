using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

namespace DorleVan;

/// <summary>
/// The beams picked on both sides for the sync: the Revit beams, and the ETABS frame names (every
/// pick is appended). Applying the ETABS picks selects in Revit the beams of the same marks.
/// </summary>
public static class SelectionSync
{
    public static List<Element> RevitSelectedBeams { get; } = new List<Element>();
    public static List<string> EtabsSelectedFrames { get; } = new List<string>();
    public static List<string> EtabsBeamNames { get; } = new List<string>();

    public static bool IsBeam(Element e) =>
        e is FamilyInstance fi && fi.StructuralType == StructuralType.Beam;

    /// <summary>A beam's name on both sides: its Mark in Revit (the ETABS frame name), else its name.</summary>
    public static string UniqueName(Element beam)
    {
        string mark = beam.get_Parameter(BuiltInParameter.ALL_MODEL_MARK)?.AsString();
        return string.IsNullOrEmpty(mark) ? beam.Name : mark;
    }

    /// <summary>Lets the user pick beams in Revit and appends them.</summary>
    public static void SelectRevitBeams()
    {
        UIDocument uiDoc = RevitContext.UIDocument;
        IList<Reference> picked = uiDoc.Selection.PickObjects(ObjectType.Element, new BeamFilter(), "Pick the beams to sync");
        RevitSelectedBeams.AddRange(picked.Select(r => uiDoc.Document.GetElement(r.ElementId)));
    }

    public static void ApplyEtabsSelection(Document doc)
    {
        var names = new HashSet<string>(EtabsBeamNames);
        List<ElementId> ids = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_StructuralFraming)
            .Where(e => IsBeam(e) && names.Contains(UniqueName(e))).Select(e => e.Id).ToList();
        RevitContext.UIDocument.Selection.SetElementIds(ids);
    }

    private sealed class BeamFilter : ISelectionFilter
    {
        public bool AllowElement(Element elem) => IsBeam(elem);
        public bool AllowReference(Reference reference, XYZ position) => false;
    }
}
