using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace DorleVan;

/// <summary>
/// Draws the grid lines into a framing plan as detail lines, north-south and west-east apart, so
/// the axes print with the plan. A line the plan already holds is not drawn twice.
/// </summary>
public class FramingPlanCurveLineService
{
    private readonly Document _doc;

    public FramingPlanCurveLineService(Document doc) { _doc = doc; }

    public class Result
    {
        public int Created;
        public int Skipped;
        public string Message;
    }

    public Result PlaceCurveLinesNS(ViewPlan plan) => Place(plan, northSouth: true);

    public Result PlaceCurveLinesWE(ViewPlan plan) => Place(plan, northSouth: false);

    /// <summary>A grid runs north-south when it rises more along Y than along X.</summary>
    public static bool IsNorthSouth(Line line) => Math.Abs(line.Direction.Y) > Math.Abs(line.Direction.X);

    private Result Place(ViewPlan plan, bool northSouth)
    {
        var result = new Result();
        double z = plan.GenLevel.Elevation;
        List<Line> gridLines = new FilteredElementCollector(_doc).OfClass(typeof(Grid)).Cast<Grid>()
            .Select(g => g.Curve).OfType<Line>().Where(l => IsNorthSouth(l) == northSouth).ToList();
        if (gridLines.Count == 0)
        {
            result.Message = $"{(northSouth ? "N_S" : "W_E")}: no {(northSouth ? "north-south" : "west-east")} grids; no curve lines in \"{plan.Name}\".";
            return result;
        }

        List<Curve> existing = new FilteredElementCollector(_doc).OwnedByView(plan.Id).OfClass(typeof(DetailCurve))
            .Cast<DetailCurve>().Select(c => c.GeometryCurve).ToList();
        foreach (Line grid in gridLines)
        {
            XYZ a = new XYZ(grid.GetEndPoint(0).X, grid.GetEndPoint(0).Y, z);
            XYZ b = new XYZ(grid.GetEndPoint(1).X, grid.GetEndPoint(1).Y, z);
            if (existing.Any(c => SameEnds(c, a, b)))
            {
                result.Skipped++;
                continue;
            }
            _doc.Create.NewDetailCurve(plan, Line.CreateBound(a, b));
            result.Created++;
        }
        return result;
    }

    private static bool SameEnds(Curve curve, XYZ a, XYZ b)
    {
        XYZ p = curve.GetEndPoint(0), q = curve.GetEndPoint(1);
        return (p.IsAlmostEqualTo(a) && q.IsAlmostEqualTo(b)) || (p.IsAlmostEqualTo(b) && q.IsAlmostEqualTo(a));
    }
}
