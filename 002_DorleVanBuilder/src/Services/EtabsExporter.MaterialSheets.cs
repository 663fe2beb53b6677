/*
 * Fills the material, rebar-size and frame-section tables of an Excel workbook through ClosedXML
 * and checks property-modifier settings, reporting problems as warning strings instead of
 * throwing. Each material writer looks up its sheet by name and creates it if absent, adding a
 * warning when it does. A created sheet has a title in row 1, column headers in row 2 and units in
 * row 3. Data rows are then written from row 4 down, over whatever those cells held. Material
 * writers emit concrete, then rebar, then steel, so a given material sits on the same row in every
 * material sheet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ClosedXML.Excel;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.Services;

public static partial class EtabsExporter
{
    /// <summary>
    /// Returns a fresh list that is empty when nothing is flagged. Each frame and area modifier is
    /// passed to its validator with a label such as "Frame C1 (Mode)", and the validators append to
    /// the same list.
    /// </summary>
    public static List<string> ValidateModifiers(PropertyModifierSettings s)
    {
        var w = new List<string>();
        foreach (var fm in s.FrameModifiers)
        {
            ValidateFrameProperties(fm, $"Frame {fm.ElementName} ({fm.Mode})", w);
        }

        foreach (var am in s.AreaModifiers)
        {
            ValidateAreaProperties(am, $"Area {am.ElementName} ({am.Mode})", w);
        }

        // Assignment methods other than these two only add a warning; the settings are still
        // accepted.
        if (s.AssignmentMethod != ModifierAssignmentMethod.AssignInSectionDefinition &&
            s.AssignmentMethod != ModifierAssignmentMethod.AssignToElements)
        {
            w.Add($"Assignment method {s.AssignmentMethod} intentionally ignored in v1.");
        }

        // Adds one warning for each preset name with no modifier whose ElementName matches it
        // exactly, case included. If FrameModifiers holds only "C1", one warning is added, for
        // "C2". An empty collection makes All return true, so every preset is reported.
        var framePresets = new[] { "C1", "C2" };
        var areaPresets = new[] { "W1", "S1", "R1", "B1" };

        foreach (var pf in framePresets)
            if (s.FrameModifiers.All(f => f.ElementName != pf))
                w.Add($"Missing preset modifier case: {pf} m11=0.7 m22=0.7 m23=0.7 m33=0.7 m12=1 v2=0.7.");

        foreach (var pa in areaPresets)
            if (s.AreaModifiers.All(a => a.ElementName != pa))
                w.Add($"Missing preset modifier case: {pa} m11=0.7 m22=0.7 m12=0.7 v13=0.35 v23=0.35 m13=1 m23=1.");

        return w;
    }

    /// <summary>
    /// A null or empty list returns before any sheet is looked up or created, so the workbook is
    /// left unchanged.
    /// </summary>
    private static void WriteRebarSizes(XLWorkbook wb, IReadOnlyList<RebarSize>? rebarSizes)
    {
        if (rebarSizes == null || rebarSizes.Count == 0)
            return;

        // Unlike FindWorksheet, this lookup does not trim names; it matches the exact sheet name,
        // ignoring case only.
        var ws = wb.Worksheets.FirstOrDefault(w => 
            string.Equals(w.Name, "Reinforcing Bar Sizes", StringComparison.OrdinalIgnoreCase));

        // Unlike the material writers, creating this sheet adds no warning.
        if (ws == null)
        {
            ws = wb.Worksheets.Add("Reinforcing Bar Sizes");
            ws.Cell(1, 1).Value = "TABLE:  Reinforcing Bar Sizes";
            ws.Cell(2, 1).Value = "Name";
            ws.Cell(2, 2).Value = "BarDiameter";
            ws.Cell(2, 3).Value = "BarArea";
            ws.Cell(2, 4).Value = "Notes";
            ws.Cell(3, 2).Value = "cm";
            ws.Cell(3, 3).Value = "m2";
        }

        // Writing starts at row 4, under the unit row, whether the sheet was found or just
        // created. Rows below the last bar are not cleared.
        int row = 4;
        foreach (var rb in rebarSizes)
        {
            ws.Cell(row, 1).Value = rb.BarId;
            ws.Cell(row, 2).Value = rb.BarDiameter;
            // The area is divided by 100 and rounded to four decimals; a BarArea of 201.06 is
            // written as 2.0106.
            ws.Cell(row, 3).Value = Math.Round(rb.BarArea / 100.0, 4);
            row++;
        }
    }

    /// <summary>
    /// Both the stored and the requested names are trimmed and compared case-insensitively, and the
    /// first match wins; null means no such sheet.
    /// </summary>
    private static IXLWorksheet? FindWorksheet(XLWorkbook wb, string sheetName)
    {
        var wanted = sheetName.Trim();
        return wb.Worksheets.FirstOrDefault(w => string.Equals(w.Name.Trim(), wanted, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Row 3 stays empty in this sheet because none of its columns has a unit.
    /// </summary>
    private static IXLWorksheet CreateMaterialSheet(XLWorkbook wb)
    {
        var ws = wb.Worksheets.Add("Material Properties - General");
        ws.Cell(1, 1).Value = "TABLE:  Material Properties - General";
        ws.Cell(2, 1).Value = "Material"; ws.Cell(2, 2).Value = "Type";
        ws.Cell(2, 3).Value = "Standard"; ws.Cell(2, 4).Value = "Grade";
        ws.Cell(2, 5).Value = "Color"; ws.Cell(2, 6).Value = "GUID";
        ws.Cell(2, 7).Value = "Notes";
        return ws;
    }

    private static IXLWorksheet CreateMaterialPropertiesSheet(XLWorkbook wb)
    {
        var ws = wb.Worksheets.Add("Material Properties 01 - General");
        ws.Cell(1, 1).Value = "TABLE:  Material Properties 01 - General";
        ws.Cell(2, 1).Value = "Material"; ws.Cell(2, 2).Value = "SymType";
        ws.Cell(2, 3).Value = "UnitWeight"; ws.Cell(2, 4).Value = "UnitMass";
        ws.Cell(2, 5).Value = "E1"; ws.Cell(2, 6).Value = "G12";
        ws.Cell(2, 7).Value = "U12"; ws.Cell(2, 8).Value = "A1";
        ws.Cell(3, 3).Value = "kN/m3"; ws.Cell(3, 4).Value = "kg/m3";
        ws.Cell(3, 5).Value = "kN/m2"; ws.Cell(3, 6).Value = "kN/m2";
        ws.Cell(3, 8).Value = "1/C";
        return ws;
    }

    private static IXLWorksheet CreateConcreteStrengthSheet(XLWorkbook wb)
    {
        var ws = wb.Worksheets.Add("Material Props 03a - Concrete Data");
        ws.Cell(1, 1).Value = "TABLE:  Material Props 03a - Concrete Data";
        ws.Cell(2, 1).Value = "Material"; ws.Cell(2, 2).Value = "Fc";
        ws.Cell(2, 3).Value = "LtWtConc"; ws.Cell(2, 4).Value = "IsUserFr";
        ws.Cell(2, 5).Value = "SSCurveOpt"; ws.Cell(2, 6).Value = "SSHysType";
        ws.Cell(2, 7).Value = "SFc"; ws.Cell(2, 8).Value = "SCap";
        ws.Cell(2, 9).Value = "FinalSlope"; ws.Cell(2, 10).Value = "FAngle";
        ws.Cell(2, 11).Value = "DAngle";
        ws.Cell(3, 2).Value = "kN/m2"; ws.Cell(3, 7).Value = "mm/mm";
        ws.Cell(3, 8).Value = "mm/mm"; ws.Cell(3, 10).Value = "Degrees";
        ws.Cell(3, 11).Value = "Degrees";
        return ws;
    }

    private static IXLWorksheet CreateSteelDesignSheet(XLWorkbook wb)
    {
        var ws = wb.Worksheets.Add("Material Props 04 - Steel Data");
        ws.Cell(1, 1).Value = "TABLE:  Material Props 04 - Steel Data";
        ws.Cell(2, 1).Value = "Material"; ws.Cell(2, 2).Value = "Fy";
        ws.Cell(2, 3).Value = "Fu"; ws.Cell(2, 4).Value = "Fye";
        ws.Cell(2, 5).Value = "Fue"; ws.Cell(2, 6).Value = "SSCurveOpt";
        ws.Cell(2, 7).Value = "SSHysType"; ws.Cell(2, 8).Value = "SHard";
        ws.Cell(2, 9).Value = "SMax"; ws.Cell(2, 10).Value = "SRup";
        ws.Cell(3, 2).Value = "kN/m2"; ws.Cell(3, 3).Value = "kN/m2";
        ws.Cell(3, 4).Value = "kN/m2"; ws.Cell(3, 5).Value = "kN/m2";
        ws.Cell(3, 8).Value = "mm/mm"; ws.Cell(3, 9).Value = "mm/mm";
        return ws;
    }

    private static IXLWorksheet CreateSectionSheet(XLWorkbook wb)
    {
        var ws = wb.Worksheets.Add("Frame Sections");
        ws.Cell(1, 1).Value = "TABLE:  Frame Sections";
        ws.Cell(2, 1).Value = "Name"; ws.Cell(2, 2).Value = "Depth";
        ws.Cell(2, 3).Value = "Width"; ws.Cell(2, 4).Value = "Area";
        ws.Cell(2, 5).Value = "I33"; ws.Cell(2, 6).Value = "Material";
        ws.Cell(2, 7).Value = "Shape"; ws.Cell(2, 8).Value = "J";
        ws.Cell(2, 9).Value = "AS2"; ws.Cell(2, 10).Value = "AS3";
        ws.Cell(2, 11).Value = "Notes";
        ws.Cell(3, 2).Value = "m"; ws.Cell(3, 3).Value = "m";
        ws.Cell(3, 4).Value = "m2"; ws.Cell(3, 5).Value = "m4";
        ws.Cell(3, 8).Value = "m4"; ws.Cell(3, 9).Value = "m2";
        ws.Cell(3, 10).Value = "m2";
        return ws;
    }

    /// <summary>
    /// Column 4 repeats the material name, and the standard text is fixed per material type.
    /// </summary>
    private static void WriteMaterialList(XLWorkbook wb, IReadOnlyList<ConcreteMaterial> concreteMaterials, IReadOnlyList<RebarMaterial> rebarMaterials, IReadOnlyList<SteelMaterial> steelMaterials, List<string> warnings)
    {
        var mat = FindWorksheet(wb, "Material Properties - General");
        if (mat == null)
        {
            warnings.Add("Missing Material Properties - General sheet. Sheet created.");
            mat = CreateMaterialSheet(wb);
        }

        var row = 4;
        // The colour index is shared by all three loops, so colours keep cycling across concrete,
        // rebar and steel. The modulo wraps it; with three labels, the fourth material gets the
        // first label again.
        int colorIndex = 0;
        foreach (var cm in concreteMaterials)
        {
            // FirstNonBlank is given EtabsName first and DorleVanName second; the same pair is
            // used in every material writer, so names agree across sheets.
            var matName = FirstNonBlank(cm.EtabsName, cm.DorleVanName);
            mat.Cell(row, 1).Value = matName;
            mat.Cell(row, 2).Value = "Concrete";
            mat.Cell(row, 3).Value = "ACI 318-14";
            mat.Cell(row, 4).Value = matName;
            mat.Cell(row, 5).Value = CycleLabels[colorIndex++ % CycleLabels.Length];
            // A new lowercase GUID is generated on every export, so repeated exports of the same
            // material give different GUIDs.
            mat.Cell(row, 6).Value = Guid.NewGuid().ToString().ToLower();
            row++;
        }

        foreach (var rb in rebarMaterials)
        {
            var matName = FirstNonBlank(rb.EtabsName, rb.DorleVanName);
            mat.Cell(row, 1).Value = matName;
            mat.Cell(row, 2).Value = "Rebar";
            mat.Cell(row, 3).Value = "ACI 318-14 Gr.60";
            mat.Cell(row, 4).Value = matName;
            mat.Cell(row, 5).Value = CycleLabels[colorIndex++ % CycleLabels.Length];
            mat.Cell(row, 6).Value = Guid.NewGuid().ToString().ToLower();
            row++;
        }

        foreach (var sm in steelMaterials)
        {
            var matName = FirstNonBlank(sm.EtabsName, sm.DorleVanName);
            mat.Cell(row, 1).Value = matName;
            mat.Cell(row, 2).Value = "Steel";
            mat.Cell(row, 3).Value = "AISC 360-22";
            mat.Cell(row, 4).Value = matName;
            mat.Cell(row, 5).Value = CycleLabels[colorIndex++ % CycleLabels.Length];
            mat.Cell(row, 6).Value = Guid.NewGuid().ToString().ToLower();
            row++;
        }
    }

    /// <summary>
    /// The row order must match WriteMaterialList, because both sheets are filled in the same
    /// concrete, rebar, steel sequence from row 4.
    /// </summary>
    private static void WriteMaterialProperties(XLWorkbook wb, IReadOnlyList<ConcreteMaterial> concreteMaterials, IReadOnlyList<RebarMaterial> rebarMaterials, IReadOnlyList<SteelMaterial> steelMaterials, List<string> warnings)
    {
        var mat = FindWorksheet(wb, "Material Properties 01 - General");
        if (mat == null)
        {
            warnings.Add("Missing Material Properties 01 - General sheet. Sheet created.");
            mat = CreateMaterialPropertiesSheet(wb);
        }

        var row = 4;
        foreach (var cm in concreteMaterials)
        {
            var matName = FirstNonBlank(cm.EtabsName, cm.DorleVanName);
            // The modulus is multiplied by 1000 to fill the kN/m2 column; an ElasticModulus of
            // 25000 becomes 25,000,000.
            double elasticModulusKn = cm.ElasticModulus * 1000.0;

            // Unit weight is converted to mass by multiplying by 1000 and dividing by gravity
            // 9.81. For example, 24 kN/m3 gives 24000 / 9.81 ≈ 2446.4832 kg/m3.
            double massPerVolume = cm.UnitWeight * 1000.0 / 9.81;
            
            // Shear Modulus = E / (2 * (1 + Poisson Ratio))
            double shearModulus = elasticModulusKn / (2.0 * (1.0 + cm.PoissonRatio));

            mat.Cell(row, 1).Value = matName;
            mat.Cell(row, 2).Value = "Isotropic";
            mat.Cell(row, 3).Value = cm.UnitWeight;
            mat.Cell(row, 4).Value = Math.Round(massPerVolume, 4);
            mat.Cell(row, 5).Value = Math.Round(elasticModulusKn, 4);
            mat.Cell(row, 6).Value = Math.Round(shearModulus, 4);
            mat.Cell(row, 7).Value = cm.PoissonRatio;
            mat.Cell(row, 8).Value = cm.ThermalCoeff;
            row++;
        }

        foreach (var rb in rebarMaterials)
        {
            var matName = FirstNonBlank(rb.EtabsName, rb.DorleVanName);
            double elasticModulusKn = rb.ElasticModulus * 1000.0;
            double massPerVolume = rb.UnitWeight * 1000.0 / 9.81;

            mat.Cell(row, 1).Value = matName;
            // Only columns 1–5 and 8 are set for rebar; columns 6 and 7 keep whatever the sheet
            // already held.
            mat.Cell(row, 2).Value = "Uniaxial";
            mat.Cell(row, 3).Value = rb.UnitWeight;
            mat.Cell(row, 4).Value = Math.Round(massPerVolume, 4);
            mat.Cell(row, 5).Value = Math.Round(elasticModulusKn, 4);
            // Rebar has no PoissonRatio or ShearModulus
            mat.Cell(row, 8).Value = rb.ThermalCoeff;
            row++;
        }

        foreach (var sm in steelMaterials)
        {
            var matName = FirstNonBlank(sm.EtabsName, sm.DorleVanName);
            double elasticModulusKn = sm.ElasticModulus * 1000.0;
            double massPerVolume = sm.UnitWeight * 1000.0 / 9.81;
            // Same conversions as for concrete. For steel with a modulus of 200,000,000 kN/m2 and
            // a Poisson ratio of 0.3, G is about 76,923,076.9231.
            double shearModulus = elasticModulusKn / (2.0 * (1.0 + sm.PoissonRatio));

            mat.Cell(row, 1).Value = matName;
            mat.Cell(row, 2).Value = "Isotropic";
            mat.Cell(row, 3).Value = sm.UnitWeight;
            mat.Cell(row, 4).Value = Math.Round(massPerVolume, 4);
            mat.Cell(row, 5).Value = Math.Round(elasticModulusKn, 4);
            mat.Cell(row, 6).Value = Math.Round(shearModulus, 4);
            mat.Cell(row, 7).Value = sm.PoissonRatio;
            mat.Cell(row, 8).Value = sm.ThermalCoeff;
            row++;
        }
    }

    /// <summary>
    /// Only concrete materials get rows here, starting at row 4 in the same order as in the other
    /// sheets.
    /// </summary>
    private static void WriteConcreteStrength(XLWorkbook wb, IReadOnlyList<ConcreteMaterial> concreteMaterials, List<string> warnings)
    {
        var mat = FindWorksheet(wb, "Material Props 03a - Concrete Data");
        if (mat == null)
        {
            warnings.Add("Missing Material Props 03a - Concrete Data sheet. Sheet created.");
            mat = CreateConcreteStrengthSheet(wb);
        }

        var row = 4;
        foreach (var cm in concreteMaterials)
        {
            var matName = FirstNonBlank(cm.EtabsName, cm.DorleVanName);
            // Strength is scaled by 1000 to fill the kN/m2 column; Fc = 30 becomes 30000.
            double fcKn = cm.Fc * 1000.0;
            // Strain is 2·Fc/E computed on the unscaled values, so the units cancel, and is
            // rounded to eight decimals. With Fc = 30 and E = 25000, the result is 0.0024. A zero
            // ElasticModulus yields an infinite or NaN double rather than an exception.
            double epsilonC = Math.Round(2.0 * cm.Fc / cm.ElasticModulus, 8);

            mat.Cell(row, 1).Value = matName;
            mat.Cell(row, 2).Value = Math.Round(fcKn, 4);
            mat.Cell(row, 3).Value = "No";
            mat.Cell(row, 4).Value = "No";
            mat.Cell(row, 5).Value = "No";
            mat.Cell(row, 6).Value = "User Defined";
            mat.Cell(row, 7).Value = epsilonC;
            // These four values are the same fixed numbers for every concrete row; only the name,
            // Fc and the strain depend on the material.
            mat.Cell(row, 8).Value = 0.005;
            mat.Cell(row, 9).Value = -0.1;
            mat.Cell(row, 10).Value = 0;
            mat.Cell(row, 11).Value = 0;
            row++;
        }
    }
}
