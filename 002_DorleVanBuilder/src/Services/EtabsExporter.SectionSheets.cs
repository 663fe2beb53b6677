/*
 * Fills ETABS-style import tables in a ClosedXML workbook with frame and area section data, joint
 * coordinates, column segments and local-axis angles. Each writer targets one sheet, starts at row
 * 4 below three header rows, and writes one row per input item (only rotated segments for local
 * axes). A running column counter walks left to right, so the order of assignments is the column
 * layout. Rectangular and circular frame properties share one sheet, with circle rows placed after
 * the rectangle rows. Optional weight providers supply per-row modifier arrays, and each entry
 * falls back to 1.0 when the provider or its result is null.
 */
using ClosedXML.Excel;

namespace DorleVan.Builder.Services;

public static partial class EtabsExporter
{
    /// <summary>
    /// Derives section properties in metres from each rectangle's width and depth. The sheet is
    /// fetched by name and is not created here, so it must already exist in the workbook.
    /// </summary>
    private static void WriteSectionProperties(XLWorkbook workbook, List<FrameSec> frameSections, List<CircSec>? circularSections = null)
    {
        var ws = workbook.Worksheet("Frame Sec Def - Conc Rect");
        int i = 4;
        foreach (var s in frameSections)
        {
            // Width is h and depth is dp. I33 cubes the depth and I22 cubes the width, so axis 3
            // bends across the depth.
            double h = s.WidthM, dp = s.DepthM, a = h * dp;
            // Example for a 0.3 m wide, 0.5 m deep section: A = 0.15, I33 = 0.003125, I22 =
            // 0.001125, and shear area 5/6·A = 0.125, which is later written to both shear-area
            // columns.
            double i33 = h*dp*dp*dp/12, i22 = dp*h*h*h/12, j = 5d/6*h*dp;
            double s33 = i33/(dp/2), s22 = i22/(h/2), z33 = h*dp*dp/4, z22 = dp*h*h/4;
            double r33 = Math.Sqrt(i33/a), r22 = Math.Sqrt(i22/a);
            // Taking the longer side as bG and the shorter as hG keeps the torsion formula valid
            // whichever way round width and depth are given.
            double bG = Math.Max(h,dp), hG = Math.Min(h,dp);
            // For 0.3 × 0.5: hG/bG = 0.6, and the bracket is 1/3 − 0.21·0.6·(1 − 0.0081/0.75) ≈
            // 0.20869. That gives J ≈ 0.0135·0.20869 ≈ 0.002817.
            double j2 = bG*hG*hG*hG*(1.0/3.0-0.21*(hG/bG)*(1-hG*hG*hG*hG/(12*bG*bG*bG*bG)));
            // Each j2c++ moves one column right, so adding or removing a value shifts every later
            // column.
            int j2c = 1;
            ws.Cell(i,j2c++).Value = s.Name;
            ws.Cell(i,j2c++).Value = s.Material;
            ws.Cell(i,j2c++).Value = "Rectangular";
            ws.Cell(i,j2c++).Value = "Lightweight";
            ws.Cell(i,j2c++).Value = Math.Round(a,8);
            ws.Cell(i,j2c++).Value = Math.Round(j2,10);
            ws.Cell(i,j2c++).Value = Math.Round(i33,10);
            ws.Cell(i,j2c++).Value = Math.Round(i22,10);
            ws.Cell(i,j2c++).Value = 0; // I23
            ws.Cell(i,j2c++).Value = Math.Round(j,8);
            ws.Cell(i,j2c++).Value = Math.Round(j,8);
            ws.Cell(i,j2c++).Value = Math.Round(s33,8);
            ws.Cell(i,j2c++).Value = Math.Round(s33,8);
            ws.Cell(i,j2c++).Value = Math.Round(s22,8);
            ws.Cell(i,j2c++).Value = Math.Round(s22,8);
            ws.Cell(i,j2c++).Value = Math.Round(z33,8);
            ws.Cell(i,j2c++).Value = Math.Round(z22,8);
            ws.Cell(i,j2c++).Value = Math.Round(r33,8);
            ws.Cell(i,j2c++).Value = Math.Round(r22,8);
            // Six zeros and then seven 1 values fill the last 13 cells, for 32 columns per row in
            // total.
            for (int mod=0;mod<6;mod++) ws.Cell(i,j2c++).Value = 0;
            for (int wc=0;wc<7;wc++) ws.Cell(i,j2c++).Value = 1;
            i++;
        }

        // The circular list is optional. Row index i is not reset, so circle rows continue
        // directly below the rectangle rows.
        if (circularSections == null) return;
        foreach (var s in circularSections)
        {
            // Halving the millimetre diameter and dividing by 1000 gives the radius in metres. For
            // 600 mm: r = 0.3, A ≈ 0.28274, Ip ≈ 0.0063617, and J = 2·Ip ≈ 0.012723.
            double r = s.DiameterMm/2000.0, a = Math.PI*r*r;
            double ip = Math.PI*r*r*r*r/4;
            double j = 2*ip;
            // Shear area is taken as 0.9·A, about 0.25447 for r = 0.3. It fills both shear-area
            // columns.
            double asj = 0.9*a;
            double s33 = ip/r, s22 = ip/r;
            // The plastic modulus 4r³/3 is 0.036 for r = 0.3. The radius of gyration √(I/A)
            // reduces to r/2, which is 0.15.
            double z = 4.0/3.0*r*r*r;
            double rad = r/2;
            int j2c = 1;
            ws.Cell(i,j2c++).Value = s.Name;
            ws.Cell(i,j2c++).Value = s.Material;
            ws.Cell(i,j2c++).Value = "Circle";
            ws.Cell(i,j2c++).Value = "Lightweight";
            ws.Cell(i,j2c++).Value = Math.Round(a,8);
            ws.Cell(i,j2c++).Value = Math.Round(j,10);
            ws.Cell(i,j2c++).Value = Math.Round(ip,10); // I33
            ws.Cell(i,j2c++).Value = Math.Round(ip,10); // I22
            ws.Cell(i,j2c++).Value = 0; // I23
            ws.Cell(i,j2c++).Value = Math.Round(asj,8);
            ws.Cell(i,j2c++).Value = Math.Round(asj,8);
            ws.Cell(i,j2c++).Value = Math.Round(s33,8);
            ws.Cell(i,j2c++).Value = Math.Round(s33,8); // S33 Bot
            ws.Cell(i,j2c++).Value = Math.Round(s22,8);
            ws.Cell(i,j2c++).Value = Math.Round(s22,8); // S22 Bot
            ws.Cell(i,j2c++).Value = Math.Round(z,8);
            ws.Cell(i,j2c++).Value = Math.Round(z,8);
            ws.Cell(i,j2c++).Value = Math.Round(rad,8);
            ws.Cell(i,j2c++).Value = Math.Round(rad,8);
            for (int mod=0;mod<6;mod++) ws.Cell(i,j2c++).Value = 0;
            for (int wc=0;wc<7;wc++) ws.Cell(i,j2c++).Value = 1;
            i++;
        }
    }

    /// <summary>
    /// Writes one material row per rectangular section. Depth goes before width here, the reverse
    /// of the order used in the property calculation above.
    /// </summary>
    private static void WriteFrameSectionDefinitions(XLWorkbook workbook, List<FrameSec> frameSections, Func<string, double[]>? weightProvider = null)
    {
        var ws = workbook.Worksheet("Frame Sec Def - Conc Rect Mat");
        int i = 4;
        foreach (var s in frameSections)
        {
            int j = 1;
            ws.Cell(i,j++).Value = s.Name;
            ws.Cell(i,j++).Value = s.Material;
            ws.Cell(i,j++).Value = "Lightweight";
            ws.Cell(i,j++).Value = s.DepthM;
            ws.Cell(i,j++).Value = s.WidthM;
            ws.Cell(i,j++).Value = "No";
            ws.Cell(i,j++).Value = "Cover";
            ws.Cell(i,j++).Value = "SP-Gr 007";
            ws.Cell(i,j++).Value = "WWR";
            ws.Cell(i,j++).Value = "NotSpecified";
            ws.Cell(i,j++).Value = "Universal";
            ws.Cell(i,j++).Value = 1;
            ws.Cell(i,j++).Value = s.DesignType;
            // The provider is keyed by the section's DesignType. A non-null result must hold at
            // least seven entries, or indexing fails.
            var ww = weightProvider?.Invoke(s.DesignType);
            for (int wc=0;wc<7;wc++) ws.Cell(i,j++).Value = ww?[wc] ?? 1.0;
            ws.Cell(i,j++).Value = "Add - Mix 1";
            // A new GUID is generated on every call, so repeated exports of the same model produce
            // different values.
            ws.Cell(i,j++).Value = Guid.NewGuid().ToString().ToLower();
            ws.Cell(i,j).Value = "N/A";
            i++;
        }
    }

    private static void WriteConcreteCircularSections(XLWorkbook workbook, List<CircSec> circularSections, Func<string, double[]>? weightProvider = null)
    {
        // An empty list returns before the workbook is touched, so no circular sheet is created.
        if (circularSections.Count == 0) return;
        // The sheet is matched case-insensitively. Header rows 1–3 are written only when the sheet
        // is newly added; an existing sheet keeps its headers.
        var ws = workbook.Worksheets.FirstOrDefault(s => s.Name.Equals("Frame Sec Def - Conc Circ", StringComparison.OrdinalIgnoreCase));
        if (ws == null)
        {
            ws = workbook.Worksheets.Add("Frame Sec Def - Conc Circ");
            ws.Cell(1,1).Value = "TABLE:  Frame Section Properties 02 - Concrete Circular";
            ws.Cell(2,1).Value = "SectionName";
            ws.Cell(2,2).Value = "Material";
            ws.Cell(2,3).Value = "DesignType";
            ws.Cell(2,4).Value = "ConcCol Configuration";
            ws.Cell(2,5).Value = "Diameter";
            ws.Cell(2,6).Value = "CoverToRebar";
            ws.Cell(2,7).Value = "NumBarsTotal";
            ws.Cell(2,8).Value = "ModifyLateralStiffness";
            ws.Cell(2,9).Value = "Corrosion";
            ws.Cell(2,10).Value = "LightweightConcrete";
            ws.Cell(2,11).Value = "ModifierI3";
            ws.Cell(2,12).Value = "ModifierI2";
            ws.Cell(2,13).Value = "ModifierJ";
            ws.Cell(2,14).Value = "ModifierA";
            ws.Cell(2,15).Value = "ModifierAs2";
            ws.Cell(2,16).Value = "ModifierAs3";
            ws.Cell(2,17).Value = "ModifierV2";
            ws.Cell(2,18).Value = "ModifierV3";
            ws.Cell(2,19).Value = "ModifierMass";
            ws.Cell(2,20).Value = "ModifierWeight";
            ws.Cell(2,21).Value = "ConfinementBars";
            ws.Cell(2,22).Value = "AddM11Mod";
            ws.Cell(2,23).Value = "Notes";
            ws.Cell(3,4).Value = "Circular";
        }
        int i = 4;
        foreach (var s in circularSections)
        {
            // The provider is queried with the fixed key "ConcCol", so every circular section
            // receives the same weights.
            var w2 = weightProvider?.Invoke("ConcCol");
            int j2 = 1;
            ws.Cell(i,j2++).Value = s.Name;
            ws.Cell(i,j2++).Value = s.Material;
            ws.Cell(i,j2++).Value = "Column";
            // The diameter is written in millimetres, while rectangular dimensions are written in
            // metres.
            ws.Cell(i,j2++).Value = s.DiameterMm;
            ws.Cell(i,j2++).Value = "Piers";
            // The cover is stored as the text "40", not as a number.
            ws.Cell(i,j2++).Value = "40"; // CoverToRebar mm
            ws.Cell(i,j2++).Value = 0; // NumBarsTotal
            ws.Cell(i,j2++).Value = 0; // ModifyLateralStiffness
            ws.Cell(i,j2++).Value = 0; // Corrosion
            ws.Cell(i,j2++).Value = "NO";
            ws.Cell(i,j2++).Value = 1;
            ws.Cell(i,j2++).Value = "Add - Mix 1";
            for (int wc=0;wc<7;wc++) ws.Cell(i,j2++).Value = w2?[wc] ?? 1.0;
            ws.Cell(i,j2++).Value = "No";
            ws.Cell(i,j2++).Value = Guid.NewGuid().ToString().ToLower();
            ws.Cell(i,j2).Value = "N/A";
            i++;
        }
    }

    /// <summary>
    /// Writes one row per rectangular section to the modifiers sheet. Only the name, designCode and
    /// designMode vary; every other cell is a fixed constant.
    /// </summary>
    private static void WriteFrameDesignParameters(XLWorkbook workbook, List<FrameSec> frameSections, string designCode, string designMode)
    {
        var ws = workbook.Worksheet("Frame Section Property Modifiers");
        int i = 4;
        foreach (var s in frameSections)
        {
            int j = 1;
            ws.Cell(i,j++).Value = s.Name;
            ws.Cell(i,j++).Value = designCode;
            ws.Cell(i,j++).Value = designMode;
            ws.Cell(i,j++).Value = "Time Independent";
            ws.Cell(i,j++).Value = "Yes";
            ws.Cell(i,j++).Value = 0.05; // CrackingFactorTorsn
            ws.Cell(i,j++).Value = 3; // CrackingFactorM3
            ws.Cell(i,j++).Value = 3; // CrackingFactorM2
            ws.Cell(i,j++).Value = 20; // ReduceFactorFyReINPUT
            ws.Cell(i,j++).Value = 20; // ReduceFactorFySrINPUT
            ws.Cell(i,j++).Value = 10; // ReduceFactorFcConfINPUT
            ws.Cell(i,j++).Value = 0.15; // ConfinementReductionFactor
            ws.Cell(i,j++).Value = 3; // AutoP-MioLevelsMin
            ws.Cell(i,j).Value = 3; // AutoP-MioLevelsMax
            i++;
        }
    }

    private static void WriteFrameDetailing(XLWorkbook workbook, List<FrameSec> frameSections, string designCode, string designMode)
    {
        // The sheet name is resolved at runtime by StringLookup.Resolve from constant tables. Each
        // row carries the name, code, mode and six fixed numbers.
        var ws = workbook.Worksheet(StringLookup.Resolve(ConstantTables.Blob58.Bytes58, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
        int i = 4;
        foreach (var s in frameSections)
        {
            int j = 1;
            ws.Cell(i,j++).Value = s.Name;
            ws.Cell(i,j++).Value = designCode;
            ws.Cell(i,j++).Value = designMode;
            ws.Cell(i,j++).Value = 0.05;
            ws.Cell(i,j++).Value = 0.05;
            ws.Cell(i,j++).Value = 0;
            ws.Cell(i,j++).Value = 0;
            ws.Cell(i,j++).Value = 0;
            ws.Cell(i,j).Value = 0;
            i++;
        }
    }

    /// <summary>
    /// Unlike the frame writer, the provider here is keyed by section Name. It must return at least
    /// nine entries when non-null.
    /// </summary>
    private static void WriteAreaSectionDefinitions(XLWorkbook workbook, List<AreaSec> areaSections, Func<string, double[]>? weightProvider = null)
    {
        var ws = workbook.Worksheet("Area Sec Def - Conc Speci Mat");
        int i = 4;
        foreach (var s in areaSections)
        {
            int j = 1;
            ws.Cell(i,j++).Value = s.Name;
            ws.Cell(i,j++).Value = "Universal";
            ws.Cell(i,j++).Value = s.Material;
            ws.Cell(i,j++).Value = s.ThicknessM;
            ws.Cell(i,j++).Value = "NotSpecified";
            ws.Cell(i,j++).Value = "User";
            ws.Cell(i,j++).Value = 1;
            var ww = weightProvider?.Invoke(s.Name);
            for (int wc=0;wc<9;wc++) ws.Cell(i,j++).Value = ww?[wc] ?? 1.0;
            ws.Cell(i,j++).Value = "Add - Mix 1";
            ws.Cell(i,j++).Value = Guid.NewGuid().ToString().ToLower();
            ws.Cell(i,j).Value = "N/A";
            i++;
        }
    }

    /// <summary>
    /// Uses the same layout as the area definitions, except that a fixed "Ribbed Slab" column after
    /// the name shifts every later value one column right.
    /// </summary>
    private static void WriteAreaSectionProperties(XLWorkbook workbook, List<AreaSec> areaSections, Func<string, double[]>? weightProvider = null)
    {
        var ws = workbook.Worksheet("Area Section Property Modifiers - Conc Except Wall");
        int i = 4;
        foreach (var s in areaSections)
        {
            int j = 1;
            ws.Cell(i,j++).Value = s.Name;
            ws.Cell(i,j++).Value = "Ribbed Slab";
            ws.Cell(i,j++).Value = "Universal";
            ws.Cell(i,j++).Value = s.Material;
            ws.Cell(i,j++).Value = s.ThicknessM;
            ws.Cell(i,j++).Value = "NotSpecified";
            ws.Cell(i,j++).Value = "User";
            ws.Cell(i,j++).Value = 1;
            var ww = weightProvider?.Invoke(s.Name);
            for (int wc=0;wc<9;wc++) ws.Cell(i,j++).Value = ww?[wc] ?? 1.0;
            ws.Cell(i,j++).Value = "Add - Mix 1";
            ws.Cell(i,j++).Value = Guid.NewGuid().ToString().ToLower();
            ws.Cell(i,j).Value = "N/A";
            i++;
        }
    }

    /// <summary>
    /// Uses explicit column indices 1–7, so the fields do not depend on assignment order.
    /// </summary>
    private static void WriteAreaSectionTypes(XLWorkbook workbook, List<AreaSec> areaSections)
    {
        var ws = workbook.Worksheet("Area Assigns");
        int i = 4;
        foreach (var s in areaSections)
        {
            ws.Cell(i,1).Value = s.Name;
            ws.Cell(i,2).Value = s.SecType;
            ws.Cell(i,3).Value = "None";
            ws.Cell(i,4).Value = s.Material;
            ws.Cell(i,5).Value = s.ThicknessM;
            ws.Cell(i,6).Value = "User";
            ws.Cell(i,7).Value = 0;
            i++;
        }
    }

    /// <summary>
    /// Point Id is written as text to both column 1 and column 4. Coordinates are rounded to six
    /// decimals.
    /// </summary>
    private static void WriteJointCoordinates(XLWorkbook workbook, List<EtabsPt> points)
    {
        var ws = workbook.Worksheet("Point Object Connectivity");
        int i = 4;
        foreach (var s in points)
        {
            ws.Cell(i,1).Value = s.Id.ToString();
            ws.Cell(i,2).Value = "Regular";
            ws.Cell(i,3).Value = s.Story;
            ws.Cell(i,4).Value = s.Id.ToString();
            ws.Cell(i,5).Value = "User Coordinates";
            ws.Cell(i,6).Value = Math.Round(s.X,6);
            ws.Cell(i,7).Value = Math.Round(s.Y,6);
            ws.Cell(i,8).Value = Math.Round(s.Z,6);
            ws.Cell(i,9).Value = Guid.NewGuid().ToString().ToLower();
            i++;
        }
    }

    /// <summary>
    /// End points PtI and PtJ are stored as text, and segment length is rounded to six decimals.
    /// </summary>
    private static void WriteColumnSegments(XLWorkbook workbook, List<ColSeg> segments)
    {
        var ws = workbook.Worksheet("Frame Object Connectivity");
        int i = 4;
        foreach (var c in segments)
        {
            ws.Cell(i,1).Value = c.Id.ToString();
            ws.Cell(i,2).Value = c.Story;
            ws.Cell(i,3).Value = c.ColLabel;
            ws.Cell(i,4).Value = c.PtI.ToString();
            ws.Cell(i,5).Value = c.PtJ.ToString();
            ws.Cell(i,6).Value = Math.Round(c.Length,6);
            ws.Cell(i,7).Value = Guid.NewGuid().ToString().ToLower();
            i++;
        }
    }

    private static void WriteFrameLocalAxes(XLWorkbook workbook, List<ColSeg> segments)
    {
        // Only segments with a nonzero angle are written. If there are none, the method returns
        // before any sheet is created or changed.
        var rotated = segments.Where(c => c.LocalAxisAngle != 0).ToList();
        if (rotated.Count == 0) return;

        // An existing sheet is reused when the name matches case-insensitively; otherwise a new
        // one is added.
        var ws = workbook.Worksheets.FirstOrDefault(s => s.Name.Equals("Frame Assigns - Local Axes", StringComparison.OrdinalIgnoreCase))
                 ?? workbook.Worksheets.Add("Frame Assigns - Local Axes");

        // Clears columns 5–7 of a reused sheet because this table fills only four columns.
        ws.Column(5).Clear(XLClearOptions.All);
        ws.Column(6).Clear(XLClearOptions.All);
        ws.Column(7).Clear(XLClearOptions.All);

        // Header rows are rewritten on every call, whether the sheet was reused or new.
        ws.Cell(1,1).Value = "TABLE:  Frame Assigns - Local Axes Angles";
        ws.Cell(2,1).Value = "Story";
        ws.Cell(2,2).Value = "ColLabel";
        ws.Cell(2,3).Value = "PieceSeg";
        ws.Cell(2,4).Value = "Angle";
        ws.Cell(3,4).Value = "Degrees";
        int i = 4;
        foreach (var c in rotated)
        {
            ws.Cell(i,1).Value = c.Story;
            ws.Cell(i,2).Value = c.ColLabel;
            // The PieceSeg column receives the segment Id as text.
            ws.Cell(i,3).Value = c.Id.ToString();
            ws.Cell(i,4).Value = c.LocalAxisAngle;
            i++;
        }
    }
}
