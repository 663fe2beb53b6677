using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using ETABSv1;

namespace DorleVan;

/// <summary>One beam's size on one side, in centimetres.</summary>
public class ComparedBeam
{
    public string UniqueName { get; set; }
    public double Width { get; set; }
    public double Height { get; set; }
}

/// <summary>One row of the comparison report.</summary>
public class BeamReportItem
{
    public string Beam { get; set; }
    public string Revit { get; set; }
    public string Etabs { get; set; }
    public string Status { get; set; }
}

/// <summary>
/// Compares the beam sizes of the Revit model with those of the linked ETABS model, beam by beam
/// by name (the Revit beam's Mark is the ETABS frame name).
/// </summary>
public class BeamComparer
{
    private Document _doc;
    private cSapModel _model;

    public List<ComparedBeam> RevitBeams { get; } = new List<ComparedBeam>();
    public List<ComparedBeam> EtabsBeams { get; } = new List<ComparedBeam>();

    public void AssignDocument(Document doc) => _doc = doc;

    public void AssignEtabsModel(cSapModel model) => _model = model;

    /// <summary>
    /// One line per ETABS beam: "✅ name | …" when both sizes agree within the tolerance (cm),
    /// "❌ name | …" when they differ, "⚠️ name" when Revit has no beam of that name.
    /// </summary>
    public List<string> RunComparison(double tolerance)
    {
        ReadRevit();
        ReadEtabs();
        var lines = new List<string>();
        foreach (ComparedBeam etabs in EtabsBeams)
        {
            ComparedBeam revit = RevitBeams.FirstOrDefault(b => b.UniqueName == etabs.UniqueName);
            if (revit == null)
            {
                lines.Add("⚠️ " + etabs.UniqueName);
                continue;
            }
            bool same = Math.Abs(revit.Width - etabs.Width) <= tolerance && Math.Abs(revit.Height - etabs.Height) <= tolerance;
            lines.Add($"{(same ? "✅" : "❌")} {etabs.UniqueName} | Revit {revit.Width:F2}×{revit.Height:F2} | ETABS {etabs.Width:F2}×{etabs.Height:F2}");
        }
        return lines;
    }

    /// <summary>The beams' width and height parameters (on the beam, else on its type) as the settings name them.</summary>
    private void ReadRevit()
    {
        RevitBeams.Clear();
        foreach (Element beam in new FilteredElementCollector(_doc).OfCategory(BuiltInCategory.OST_StructuralFraming).Where(SelectionSync.IsBeam))
        {
            Element type = _doc.GetElement(beam.GetTypeId());
            double Size(string name) => UnitUtils.ConvertFromInternalUnits(
                (beam.LookupParameter(name) ?? type?.LookupParameter(name))?.AsDouble() ?? 0, UnitTypeId.Centimeters);
            RevitBeams.Add(new ComparedBeam
            {
                UniqueName = SelectionSync.UniqueName(beam),
                Width = Size(AppSettings.BeamWidthParameterName),
                Height = Size(AppSettings.BeamHeightParameterName),
            });
        }
    }

    /// <summary>The level frames of rectangular sections, in the model's length unit converted to cm.</summary>
    private void ReadEtabs()
    {
        EtabsBeams.Clear();
        int count = 0;
        string[] names = Array.Empty<string>();
        _model.FrameObj.GetNameList(ref count, ref names);
        double toCm = CentimetresPer(_model.GetPresentUnits());
        foreach (string name in names)
        {
            var orientation = eFrameDesignOrientation.Null;
            string section = "", auto = "", file = "", material = "", notes = "", guid = "";
            double depth = 0, width = 0;
            int color = 0;
            if (_model.FrameObj.GetDesignOrientation(name, ref orientation) != 0 || orientation != eFrameDesignOrientation.Beam) continue;
            if (_model.FrameObj.GetSection(name, ref section, ref auto) != 0) continue;
            if (_model.PropFrame.GetRectangle(section, ref file, ref material, ref depth, ref width, ref color, ref notes, ref guid) != 0) continue;
            EtabsBeams.Add(new ComparedBeam { UniqueName = name, Width = width * toCm, Height = depth * toCm });
        }
    }

    /// <summary>Centimetres per length unit of an ETABS unit set, by its name (e.g. kN_m_C is metres).</summary>
    private static double CentimetresPer(eUnits units)
    {
        string length = units.ToString().Split('_')[1];
        return length == "m" ? 100 : length == "cm" ? 1 : length == "mm" ? 0.1 : length == "in" ? 2.54 : length == "ft" ? 30.48
            : throw new NotSupportedException("ETABS length unit " + length);
    }
}
