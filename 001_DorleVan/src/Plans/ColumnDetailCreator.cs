using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace DorleVan;

/// <summary>What the last column details run found and drew.</summary>
public static class ColumnDetailData
{
    /// <summary>The structural columns by label: their Mark, else their type's name.</summary>
    public static Dictionary<string, List<FamilyInstance>> LabelGroups { get; } = new Dictionary<string, List<FamilyInstance>>();

    /// <summary>The detail of each column type drawn, by its name, e.g. "C40x40 (Mirror)".</summary>
    public static List<string> FinalTypes { get; } = new List<string>();
}

/// <summary>The labels and detail types a run keeps; each run starts from none.</summary>
public static class LabelMetadataRegistry
{
    public static void ResetLabelMetadata()
    {
        ColumnDetailData.LabelGroups.Clear();
        ColumnDetailData.FinalTypes.Clear();
    }
}

/// <summary>Notes in the log when a run starts over with fresh label metadata.</summary>
public static class MetadataUsageLog
{
    public static void LogMetadataUsage(bool reset) =>
        DorleVanLog.Write("Column details: " + (reset ? "label metadata reset for a new run." : "label metadata of the last run kept."));
}

/// <summary>
/// Draws one column detail per column type in a drafting view of its own: the section, the hoop
/// inside the column cover and the internal links between the mid-side bars, paired by the mode.
/// </summary>
public static class ColumnDetailCreator
{
    public const string ViewPrefix = "Column Detail - ";
    /// <summary>The section size used when the type does not carry its width or depth.</summary>
    public const double DefaultSideMm = 400;

    public static void Execute(Document doc, InternalLinksPairingMode pairingMode)
    {
        List<FamilyInstance> columns = new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).Cast<FamilyInstance>()
            .Where(c => c.StructuralType == StructuralType.Column).ToList();
        foreach (FamilyInstance column in columns)
        {
            string mark = column.get_Parameter(BuiltInParameter.ALL_MODEL_MARK)?.AsString();
            string label = string.IsNullOrEmpty(mark) ? column.Symbol.Name : mark;
            if (!ColumnDetailData.LabelGroups.TryGetValue(label, out var group))
                ColumnDetailData.LabelGroups[label] = group = new List<FamilyInstance>();
            group.Add(column);
        }
        if (columns.Count == 0) return;

        ViewFamilyType drafting = new ViewCreatorService(doc).GetViewFamilyType(ViewFamily.Drafting)
            ?? throw new InvalidOperationException("The project has no drafting view type for the column details.");
        HashSet<string> viewNames = new ViewCreatorService(doc).GetAllViewNames();
        using var transaction = new Transaction(doc, "DorleVan: column details");
        transaction.Start();
        foreach (FamilySymbol type in columns.Select(c => c.Symbol).GroupBy(s => s.Id).Select(g => g.First()))
        {
            string detail = $"{type.Name} ({pairingMode})";
            if (!viewNames.Contains(ViewPrefix + detail))
            {
                ViewDrafting view = ViewDrafting.Create(doc, drafting.Id);
                view.Name = ViewPrefix + detail;
                DrawSection(doc, view, type, pairingMode);
            }
            ColumnDetailData.FinalTypes.Add(detail);
        }
        transaction.Commit();
    }

    private static void DrawSection(Document doc, View view, FamilySymbol type, InternalLinksPairingMode mode)
    {
        double Side(string parameter) =>
            type.LookupParameter(parameter)?.AsDouble() is double d && d > 0 ? d : UnitUtils.ConvertToInternalUnits(DefaultSideMm, UnitTypeId.Millimeters);
        double width = Side(AppSettings.BeamWidthParameterName), depth = Side(AppSettings.BeamHeightParameterName);
        double cover = UnitUtils.ConvertToInternalUnits(AppSettings.ColumnConcreteCover, UnitTypeId.Millimeters);

        void Line(double x1, double y1, double x2, double y2) =>
            doc.Create.NewDetailCurve(view, Autodesk.Revit.DB.Line.CreateBound(new XYZ(x1, y1, 0), new XYZ(x2, y2, 0)));
        void Rectangle(double x1, double y1, double x2, double y2)
        {
            Line(x1, y1, x2, y1);
            Line(x2, y1, x2, y2);
            Line(x2, y2, x1, y2);
            Line(x1, y2, x1, y1);
        }

        Rectangle(0, 0, width, depth);
        Rectangle(cover, cover, width - cover, depth - cover);
        double midX = width / 2, midY = depth / 2;
        if (mode == InternalLinksPairingMode.Mirror)
        {
            // Each mid-side bar is tied to its mirror image across the section's axis.
            Line(cover, midY, width - cover, midY);
            Line(midX, cover, midX, depth - cover);
        }
        else
        {
            // Each mid-side bar is tied to its nearest neighbours: a diamond through the four.
            Line(midX, cover, width - cover, midY);
            Line(width - cover, midY, midX, depth - cover);
            Line(midX, depth - cover, cover, midY);
            Line(cover, midY, midX, cover);
        }
    }
}
