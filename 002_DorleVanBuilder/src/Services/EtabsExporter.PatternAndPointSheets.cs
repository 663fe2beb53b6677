/*
 * Writes load patterns, base points and point selections into existing worksheets of a ClosedXML
 * workbook, starting each sheet at row 4. It also has helpers that flatten and validate frame and
 * area property modifiers, resolve concrete and rebar material names, and classify section shapes.
 * The sheet writers only look up the worksheets "Load_Patterns", "Base_Points" and "Selection" by
 * name, so the workbook must already contain them. Both point writers take the same point list and
 * base-id set, so a point written to Base_Points is flagged "Yes" in Selection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ClosedXML.Excel;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.Services;

public static partial class EtabsExporter
{
    // ── Excel writers ─────────────────────────────────────────────────────────

    private static void WriteLoadPatternSheet(XLWorkbook wb, IReadOnlyList<LoadPatternDefinition> loadPatterns)
    {
        var ws   = wb.Worksheet("Load_Patterns");
        // Names come from SelectLoadPatternNames, so seismic patterns are skipped and a null or
        // empty list yields DEAD and SDL. The type is then looked up again by name, and a default
        // name or one with no match is written as "Dead".
        var rows = SelectLoadPatternNames(loadPatterns);
        int r    = 4;
        foreach (var name in rows)
        {
            ws.Cell(r, 1).Value = name;
            // FirstOrDefault takes the first pattern with that exact name, so if names repeat,
            // every row with that name gets the first pattern's type.
            ws.Cell(r, 2).Value = loadPatterns?.FirstOrDefault(p => p.Name == name)?.Type ?? "Dead";
            ws.Cell(r, 3).Value = "No";
            ws.Cell(r, 4).Value = "1";
            ws.Cell(r, 5).Value = "Yes";
            ws.Cell(r, 6).Value = name;
            ws.Cell(r, 7).Value = 1;
            ws.Cell(r, 8).Value = "Linear";
            // Each row gets a new lowercase GUID, so two exports of the same patterns differ in
            // this column.
            ws.Cell(r, 9).Value = Guid.NewGuid().ToString().ToLower();
            ws.Cell(r, 10).Value = "Yes";
            r++;
        }
    }

    private static IEnumerable<string> SelectLoadPatternNames(IReadOnlyList<LoadPatternDefinition>? lps)
    {
        // The property pattern is false for null as well as for a count of zero. The "Seismic"
        // test is exact and case-sensitive, so "seismic" is kept.
        if (lps is { Count: > 0 })
            return lps.Where(p => p.Type != "Seismic").Select(p => p.Name);
        return new[] { "DEAD", "SDL" };
    }

    private static void WriteBasePointSheet(XLWorkbook wb, List<EtabsPt> pts, HashSet<int> basePtIds)
    {
        var basePts = basePtIds;
        var wsBase = wb.Worksheet("Base_Points");
        int rb = 4;
        // Rows follow the order of pts. An id in basePtIds with no matching point writes nothing.
        foreach (var p in pts.Where(p => basePts.Contains(p.Id)))
        {
            wsBase.Cell(rb, 1).Value = p.Story;
            wsBase.Cell(rb, 2).Value = p.Id.ToString();
            wsBase.Cell(rb, 3).Value = p.Id.ToString();
            wsBase.Cell(rb, 4).Value = "Bottom";
            wsBase.Cell(rb, 5).Value = "Fixed";
            wsBase.Cell(rb, 6).Value = "Restraint";
            wsBase.Cell(rb, 7).Value = "Joint Restraint";
            wsBase.Cell(rb, 8).Value = "TRUE";
            wsBase.Cell(rb, 9).Value = "Local";
            rb++;
        }
    }

    private static void WritePointSheet(XLWorkbook wb, List<EtabsPt> pts, HashSet<int> basePtIds)
    {
        var wsRest = wb.Worksheet("Selection");
        int r = 4;
        foreach (var p in pts)
        {
            wsRest.Cell(r, 1).Value = p.Story;
            wsRest.Cell(r, 2).Value = p.Id.ToString();
            wsRest.Cell(r, 3).Value = p.Id.ToString();
            wsRest.Cell(r, 4).Value = "None";
            // Every point gets a row whether or not it is a base point. Only column 5 shows
            // whether it belongs to the base set.
            wsRest.Cell(r, 5).Value = basePtIds.Contains(p.Id) ? "Yes" : "No";
            r++;
        }
    }

    private static readonly HashSet<string> CaseInsensitiveKeys = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// The order of these eight values matches the names in ValidateFrameProperties.
    /// </summary>
    internal static double[] FramePropertyValues(FramePropertyModifier m) => new[]
    {
        m.AxialArea, m.ShearArea2, m.ShearArea3, m.TorsionalConstant,
        m.MomentOfInertia2, m.MomentOfInertia3, m.Mass, m.Weight,
    };

    /// <summary>
    /// The order of these ten values matches the names in ValidateAreaProperties.
    /// </summary>
    internal static double[] AreaPropertyValues(AreaPropertyModifier m) => new[]
    {
        m.MembraneF11, m.MembraneF22, m.MembraneF12,
        m.BendingM11, m.BendingM22, m.BendingM12,
        m.ShearV13, m.ShearV23,
        m.Mass, m.Weight,
    };

    internal static string ResolveConcreteMaterial(
        IReadOnlyList<ElementTypeMaterialSettings>? mats, string elemType, IReadOnlyList<ConcreteMaterial> concretes)
    {
        // This takes the first settings entry whose ElementType matches, ignoring case. If mats is
        // null, the name is null. A blank name falls back to the first concrete in the list, or to
        // "4000Psi" when the list is empty.
        var dorleVanName = mats?.FirstOrDefault(x => string.Equals(x.ElementType, elemType, StringComparison.OrdinalIgnoreCase))?.ConcreteMaterialName;
        if (string.IsNullOrWhiteSpace(dorleVanName))
        {
            if (concretes.Count > 0)
                return FirstNonBlank(concretes[0].EtabsName, concretes[0].DorleVanName);
            return "4000Psi";
        }
        // Names are matched on DorleVanName only, ignoring case. FirstNonBlank is given the ETABS
        // name first, and a name with no match is returned unchanged.
        var match = concretes.FirstOrDefault(m => string.Equals(m.DorleVanName, dorleVanName, StringComparison.OrdinalIgnoreCase));
        if (match != null)
            return FirstNonBlank(match.EtabsName, match.DorleVanName);
        return dorleVanName;
    }

    internal static string ResolveRebarMaterial(
        IReadOnlyList<ElementTypeMaterialSettings>? mats, string elemType, bool isRebar1,
        IReadOnlyList<RebarMaterial> rebars)
    {
        // isRebar1 chooses between Rebar1MaterialName and Rebar2MaterialName of the same matching
        // entry. After that it follows the concrete path: a blank name falls back to the first
        // rebar or to "A615Gr60", and any other name is matched on DorleVanName ignoring case or
        // returned unchanged.
        var dorleVanName = isRebar1
            ? mats?.FirstOrDefault(x => string.Equals(x.ElementType, elemType, StringComparison.OrdinalIgnoreCase))?.Rebar1MaterialName
            : mats?.FirstOrDefault(x => string.Equals(x.ElementType, elemType, StringComparison.OrdinalIgnoreCase))?.Rebar2MaterialName;
        if (string.IsNullOrWhiteSpace(dorleVanName))
        {
            if (rebars.Count > 0)
                return FirstNonBlank(rebars[0].EtabsName, rebars[0].DorleVanName);
            return "A615Gr60";
        }
        var match = rebars.FirstOrDefault(m => string.Equals(m.DorleVanName, dorleVanName, StringComparison.OrdinalIgnoreCase));
        if (match != null)
            return FirstNonBlank(match.EtabsName, match.DorleVanName);
        return dorleVanName;
    }

    internal static string ClassifySectionShape(string secName)
    {
        // Prefixes are matched ignoring case, so "circsec_600" gives "Concrete Circle". Only the
        // CircSec_ prefix changes the result; BeamSec_, ColSec_ and any other name all give
        // "Concrete Rectangular".
        if (secName.StartsWith("BeamSec_", StringComparison.OrdinalIgnoreCase))
            return "Concrete Rectangular";
        if (secName.StartsWith("ColSec_", StringComparison.OrdinalIgnoreCase))
            return "Concrete Rectangular";
        if (secName.StartsWith("CircSec_", StringComparison.OrdinalIgnoreCase))
            return "Concrete Circle";
        return "Concrete Rectangular";
    }

    internal static void ValidateFrameProperties(
        FramePropertyModifier m, string context, List<string> errs)
    {
        var vals = new[] { m.AxialArea, m.ShearArea2, m.ShearArea3, m.TorsionalConstant,
                           m.MomentOfInertia2, m.MomentOfInertia3, m.Mass, m.Weight };
        var names = new[] { "Area", "Shear Area 2", "Shear Area 3", "Torsional Constant",
                            "Moment of Inertia - 2", "Moment of Inertia - 3", "Mass", "Weight" };
        // Errors are appended to errs rather than thrown, so a caller gets every bad value at
        // once. NaN and infinity fail IsFinite. For example, Mass 0 adds "ctx: Mass = 0 is invalid
        // (must be > 0).".
        for (int i = 0; i < vals.Length; i++)
            if (!double.IsFinite(vals[i]) || vals[i] <= 0)
                errs.Add($"{context}: {names[i]} = {vals[i]} is invalid (must be > 0).");
    }

    internal static void ValidateAreaProperties(
        AreaPropertyModifier m, string context, List<string> errs)
    {
        var vals = new[] { m.MembraneF11, m.MembraneF22, m.MembraneF12,
                           m.BendingM11, m.BendingM22, m.BendingM12,
                           m.ShearV13, m.ShearV23, m.Mass, m.Weight };
        var names = new[] { "Membrane F11", "Membrane F22", "Membrane F12",
                            "Bending M11", "Bending M22", "Bending M12",
                            "Shear V13", "Shear V23", "Mass", "Weight" };
        // This applies the same finite and strictly positive rule to the ten area values, one
        // message per failing value.
        for (int i = 0; i < vals.Length; i++)
            if (!double.IsFinite(vals[i]) || vals[i] <= 0)
                errs.Add($"{context}: {names[i]} = {vals[i]} is invalid (must be > 0).");
    }

    /// <summary>
    /// Returns true only when t equals, with case-sensitive comparison, one of the two strings that
    /// StringLookup.Resolve builds from the constant tables.
    /// </summary>
    internal static bool IsSupportedType(string t) =>
        t == StringLookup.Resolve(ConstantTables.ByteBlock253.Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)
        || t == StringLookup.Resolve(ConstantTables.ByteBlock263.Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);

    private static readonly string[] CycleLabels =
    {
        "DEAD", "SIDL", "FF-TIL", "FF-FRMLESS", "FF-LB",
        "FF-EXST", "CLG-TIL", "CLG-STR", "CLG-LB", "FINISH",
    };

    private record EtabsPt(int Id, string Story, double X, double Y, double Z);
    /// <summary>
    /// The ShapeType default is the same as the fallback in ClassifySectionShape, and
    /// LocalAxisAngle defaults to 0.
    /// </summary>
    private record ColSeg(int Id, string Story, string ColLabel,
                          int PtI, int PtJ, double Length, string Section,
                          double LocalAxisAngle = 0, string ShapeType = "Concrete Rectangular");
    private partial record CircSec(string Name, string Material, double DiameterMm);
}
