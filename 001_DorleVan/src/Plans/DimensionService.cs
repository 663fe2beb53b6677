using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace DorleVan;

/// <summary>
/// Clears a columns and axes plan of the dimensions it should not carry: aligned dimensions and
/// spot slopes are deleted. A pinned one, one in a group or one other elements depend on is
/// kept; vertical, angular and arc dimensions and other spot dimensions are never touched.
/// </summary>
public class DimensionService
{
    private readonly Document _doc;

    public DimensionService(Document doc) { _doc = doc; }

    public class DeleteResult
    {
        public int AlignedScanned;
        public int AlignedDeleted;
        public int AlignedKept;
        public int SlopeDeleted;
        public int SlopeKept;
        public int SlopePinned;
        public int SlopeInGroup;
        public int SlopeDependent;
        public int SlopeNoReference;
        public int VerticalKept;
        public int AngularKept;
        public int ArcKept;
        public int SpotKept;
        public int ScanErrors;
        public List<string> Errors = new List<string>();
    }

    public DeleteResult DeleteSlope(ViewPlan plan)
    {
        var result = new DeleteResult();
        List<Dimension> dimensions = new FilteredElementCollector(_doc).OwnedByView(plan.Id)
            .OfClass(typeof(Dimension)).Cast<Dimension>().ToList();
        foreach (Dimension dimension in dimensions)
        {
            try
            {
                Classify(dimension, result);
            }
            catch (Exception ex)
            {
                result.ScanErrors++;
                result.Errors.Add($"{plan.Name}: dimension {dimension.Id}: {ex.Message}");
            }
        }
        return result;
    }

    private void Classify(Dimension dimension, DeleteResult result)
    {
        switch (dimension.DimensionShape)
        {
            case DimensionShape.SpotSlope:
                if (dimension.References.Size == 0) result.SlopeNoReference++;
                if (Protected(dimension, () => result.SlopePinned++, () => result.SlopeInGroup++, () => result.SlopeDependent++))
                    result.SlopeKept++;
                else
                {
                    _doc.Delete(dimension.Id);
                    result.SlopeDeleted++;
                }
                return;
            case DimensionShape.SpotElevation:
            case DimensionShape.SpotCoordinate:
                result.SpotKept++;
                return;
            case DimensionShape.Angular:
                result.AngularKept++;
                return;
            case DimensionShape.Radial:
            case DimensionShape.Diameter:
            case DimensionShape.ArcLength:
                result.ArcKept++;
                return;
        }

        // A linear dimension along the plan's Y axis is a vertical one; every other is aligned.
        if (dimension.Curve is Line line && Math.Abs(line.Direction.X) < 1e-9)
        {
            result.VerticalKept++;
            return;
        }
        result.AlignedScanned++;
        if (Protected(dimension, null, null, null))
            result.AlignedKept++;
        else
        {
            _doc.Delete(dimension.Id);
            result.AlignedDeleted++;
        }
    }

    /// <summary>Pinned, grouped or depended on, in that order; the matching counter is raised.</summary>
    private static bool Protected(Dimension dimension, Action pinned, Action inGroup, Action dependent)
    {
        if (dimension.Pinned) { pinned?.Invoke(); return true; }
        if (dimension.GroupId != ElementId.InvalidElementId) { inGroup?.Invoke(); return true; }
        if (dimension.GetDependentElements(null).Any(id => !id.Equals(dimension.Id))) { dependent?.Invoke(); return true; }
        return false;
    }
}
