/*
 * Turns lists of concrete, rebar and steel materials, plus a list of bar sizes, into an Excel
 * workbook of fixed tables, one table per sheet, using ClosedXML. ValidateMaterials checks the
 * lists and reports the first problem as a short message string. ExportWorkbook does not call it,
 * so a caller that wants checked input must run it first. ExportWorkbook then calls one private
 * builder per sheet in a fixed order and saves the file. Each sheet has a title in row 1, headers
 * in row 2, a units or type row in row 3 and data from row 4, with names resolved through
 * EtabsNameOf.
 */
namespace DorleVan.Builder.Services;

using DorleVan.Builder.Models;
using ClosedXML.Excel;

public class MaterialWorkbookExporter
{
    /// <summary>
    /// Result of ValidateMaterials. IsValid is true only together with an empty Message; otherwise
    /// Message identifies the first check that failed, with the material's resolved name quoted
    /// where one applies.
    /// </summary>
    public record ValidationResult(bool IsValid, string Message);

    /// <summary>
    /// Ten color names handed out in turn by BuildMaterialColor. After the tenth material the index
    /// wraps back to Red.
    /// </summary>
    private static readonly string[] ColorPalette =
    [
        "Red", "Blue", "Green", "Yellow", "Cyan", "Magenta",
        "Orange", "Pink", "DarkRed", "DarkBlue"
    ];

    /// <summary>
    /// Every sheet and every validation check resolves names through this one helper. That keeps
    /// the names that were checked identical to the names written. Falls back to DorleVanName when
    /// EtabsName is null, empty or whitespace.
    /// </summary>
    private static string EtabsNameOf(string etabsName, string dorleVanName)
        => string.IsNullOrWhiteSpace(etabsName) ? dorleVanName : etabsName;

    /// <summary>
    /// Runs its checks in stages and returns at the first failure: empty input, blank names,
    /// duplicate names, then non-positive numbers. Each stage covers all three lists before the
    /// next stage starts, so a duplicate steel name is reported ahead of a zero Fc on the first
    /// concrete material.
    /// </summary>
    public ValidationResult ValidateMaterials(
        IReadOnlyList<ConcreteMaterial> concrete, IReadOnlyList<RebarMaterial> rebar, IReadOnlyList<SteelMaterial> steel)
    {
        // Only all three lists being empty fails here; one non-empty list is enough to pass this
        // step.
        if (concrete.Count + rebar.Count + steel.Count == 0)
            return new ValidationResult(false, "ExcelNoGeometry");

        // Blank names are rejected before the duplicate search, so two blank names come back as
        // ExcelNameEmpty and never as a duplicate.
        foreach (var c in concrete)
        {
            // A name is empty only when both EtabsName and DorleVanName are blank.
            if (string.IsNullOrWhiteSpace(EtabsNameOf(c.EtabsName, c.DorleVanName)))
                return new ValidationResult(false, "ExcelNameEmpty");
        }
        foreach (var r in rebar)
        {
            if (string.IsNullOrWhiteSpace(EtabsNameOf(r.EtabsName, r.DorleVanName)))
                return new ValidationResult(false, "ExcelNameEmpty");
        }
        foreach (var s in steel)
        {
            if (string.IsNullOrWhiteSpace(EtabsNameOf(s.EtabsName, s.DorleVanName)))
                return new ValidationResult(false, "ExcelNameEmpty");
        }

        // Duplicates are searched across all three kinds together, so a concrete and a steel
        // material that resolve to the same name collide. GroupBy uses default string equality,
        // which is ordinal and case-sensitive, so "C30", "c30" and "C30 " are all distinct. Groups
        // keep the order of first appearance, so the reported name is the earliest one that
        // repeats.
        var duplicateName = concrete.Select(c => EtabsNameOf(c.EtabsName, c.DorleVanName))
            .Concat(rebar.Select(r => EtabsNameOf(r.EtabsName, r.DorleVanName)))
            .Concat(steel.Select(s => EtabsNameOf(s.EtabsName, s.DorleVanName)))
            .GroupBy(n => n)
            .FirstOrDefault(g => g.Count() > 1)?.Key;
        if (duplicateName != null)
            return new ValidationResult(false, $"ExcelNameDuplicate'{duplicateName}'");

        // Only values above zero pass; zero and negatives fail. Within one material the checks run
        // in the order written, so a concrete material with both Fc and UnitWeight at zero reports
        // the Fc message.
        foreach (var c in concrete)
        {
            var name = EtabsNameOf(c.EtabsName, c.DorleVanName);
            // Each numeric failure message puts the resolved name in single quotes between two
            // fixed tokens. The unit-weight messages end in a period instead of the suffix token.
            if (c.Fc <= 0) return new ValidationResult(false, $"ExcelFcEmpty'{name}'ExcelNameEmptySuffix");
            // A positive ElasticModulus here is what keeps the division in BuildConcreteMaterials
            // finite, provided the caller validates before exporting.
            if (c.ElasticModulus <= 0) return new ValidationResult(false, $"ExcelEmptyEc'{name}'ExcelNameEmptySuffix");
            if (c.UnitWeight <= 0) return new ValidationResult(false, $"ExcelEmptyConcreteUnitWeight'{name}'.");
        }
        // Rebar and steel get the same four checks. PoissonRatio and ThermalCoeff are not checked
        // for any kind.
        foreach (var r in rebar)
        {
            var name = EtabsNameOf(r.EtabsName, r.DorleVanName);
            if (r.Fy <= 0) return new ValidationResult(false, $"ExcelFyEmpty'{name}'ExcelNameEmptySuffix");
            if (r.Fu <= 0) return new ValidationResult(false, $"ExcelFuEmpty'{name}'ExcelNameEmptySuffix");
            if (r.ElasticModulus <= 0) return new ValidationResult(false, $"ExcelEmptyRebarEs'{name}'ExcelNameEmptySuffix");
            if (r.UnitWeight <= 0) return new ValidationResult(false, $"ExcelEmptyRebarUnitWeight'{name}'.");
        }
        foreach (var s in steel)
        {
            var name = EtabsNameOf(s.EtabsName, s.DorleVanName);
            if (s.Fy <= 0) return new ValidationResult(false, $"ExcelFyEmpty'{name}'ExcelNameEmptySuffix");
            if (s.Fu <= 0) return new ValidationResult(false, $"ExcelFuEmpty'{name}'ExcelNameEmptySuffix");
            if (s.ElasticModulus <= 0) return new ValidationResult(false, $"ExcelEmptyESteel'{name}'ExcelNameEmptySuffix");
            if (s.UnitWeight <= 0) return new ValidationResult(false, $"ExcelEmptySteelUnitWeight'{name}'.");
        }

        // Success always carries an empty message.
        return new ValidationResult(true, string.Empty);
    }

    /// <summary>
    /// Builds the whole workbook in memory and writes it to filePath. The returned tuple holds the
    /// counts of the three input lists, which match the number of data rows per kind on the
    /// Materials sheet.
    /// </summary>
    public (int concreteCount, int rebarCount, int steelCount) ExportWorkbook(
        IReadOnlyList<ConcreteMaterial> concrete,
        IReadOnlyList<RebarMaterial> rebar, IReadOnlyList<SteelMaterial> steel,
        IReadOnlyList<RebarSize> rebarSizes, string filePath)
    {
        // The workbook is disposed when the method exits. If a builder or SaveAs throws, the
        // exception propagates and no counts are returned.
        using var wb = new XLWorkbook();
        // Sheets appear in the workbook in the order they are added here. ClosedXML rejects a
        // second sheet with a name already in use, so each builder must run only once per
        // workbook.
        BuildNumberTable(wb);
        BuildMaterials(wb, concrete, rebar, steel);
        BuildConcreteMaterials(wb, concrete);
        BuildMaterialOptionalData(wb, concrete, rebar, steel);
        BuildMaterialColor(wb, concrete, rebar, steel);
        BuildConcreteProps01(wb, concrete);
        BuildRebarProps(wb, rebar);
        BuildSteelProps(wb, steel);
        BuildTCMaterials(wb);
        BuildTSACodes(wb);
        BuildRebarSizes(wb, rebarSizes);

        wb.SaveAs(filePath);
        return (concrete.Count, rebar.Count, steel.Count);
    }

    /// <summary>
    /// Writes only the title, header and type rows, with no data rows. Column 1 of row 3 stays
    /// empty.
    /// </summary>
    private static void BuildNumberTable(XLWorkbook wb)
    {
        var ws = wb.Worksheets.Add("NumberTable");
        ws.Cell(1, 1).Value = "TABLE:  Number Table";
        ws.Cell(2, 1).Value = "RecordNo";
        ws.Cell(2, 2).Value = "NextID";
        ws.Cell(2, 3).Value = "NextIDStat";
        ws.Cell(2, 4).Value = "NextIDTendon";
        ws.Cell(2, 5).Value = "NextIDADBStrAnal";
        ws.Cell(2, 6).Value = "NextIDPreStrLoss";
        ws.Cell(2, 7).Value = "NextIDStld";
        ws.Cell(3, 2).Value = "Integer";
        ws.Cell(3, 3).Value = "Integer";
        ws.Cell(3, 4).Value = "Integer";
        ws.Cell(3, 5).Value = "Integer";
        ws.Cell(3, 6).Value = "Integer";
        ws.Cell(3, 7).Value = "Integer";
    }

    /// <summary>
    /// Writes one row per material across all three lists. Rows start at row 4 and continue without
    /// gaps, so the first rebar row sits directly below the last concrete row. Values are placed by
    /// column position; rows 2 and 3 only label the columns.
    /// </summary>
    private static void BuildMaterials(XLWorkbook wb,
        IReadOnlyList<ConcreteMaterial> concrete,
        IReadOnlyList<RebarMaterial> rebar, IReadOnlyList<SteelMaterial> steel)
    {
        var ws = wb.Worksheets.Add("Materials");
        ws.Cell(1, 1).Value = "TABLE:  Materials";
        ws.Cell(2, 1).Value = "Material";
        ws.Cell(2, 2).Value = "Type";
        ws.Cell(2, 3).Value = "SymType";
        ws.Cell(2, 4).Value = "TempDepend";
        ws.Cell(2, 5).Value = "GUID";
        ws.Cell(2, 6).Value = "Display Color";
        ws.Cell(2, 7).Value = "MatDesignType";
        ws.Cell(2, 8).Value = "Column8";
        ws.Cell(3, 3).Value = "text";
        ws.Cell(3, 4).Value = "Yes/No";
        ws.Cell(3, 5).Value = "Text";
        ws.Cell(3, 6).Value = "Integer";
        ws.Cell(3, 8).Value = "text";

        int row = 4;
        foreach (var c in concrete)
        {
            var name = EtabsNameOf(c.EtabsName, c.DorleVanName);
            // ElasticModulus is multiplied by 1000, and the shear value is that scaled modulus
            // divided by 2(1 + PoissonRatio). Example: ElasticModulus 25 with PoissonRatio 0.2
            // gives 25000, then 25000 / 2.4 = 10416.6667 after rounding to four places.
            double ecKgFcm2 = c.ElasticModulus * 1000.0;
            double gMpa = Math.Round(ecKgFcm2 / (2.0 * (1.0 + c.PoissonRatio)), 4);
            // Density is UnitWeight × 1000 / 9.81, so UnitWeight 24 gives 24000 / 9.81 = 2446.4832
            // after rounding.
            double density = Math.Round(c.UnitWeight * 1000.0 / 9.81, 4);
            ws.Cell(row, 1).Value = name;
            ws.Cell(row, 2).Value = "Concrete";
            // Column 3 gets the raw UnitWeight and columns 4 to 8 get the derived and copied
            // values, in that positional order.
            ws.Cell(row, 3).Value = c.UnitWeight;
            ws.Cell(row, 4).Value = density;
            ws.Cell(row, 5).Value = Math.Round(ecKgFcm2, 4);
            ws.Cell(row, 6).Value = gMpa;
            ws.Cell(row, 7).Value = c.PoissonRatio;
            ws.Cell(row, 8).Value = c.ThermalCoeff;
            row++;
        }
        foreach (var r in rebar)
        {
            // Rebar rows fill only columns 1 to 5 and 8. Columns 6 and 7, which hold the shear
            // value and PoissonRatio for the other kinds, stay empty.
            var name = EtabsNameOf(r.EtabsName, r.DorleVanName);
            double ecKgFcm2 = r.ElasticModulus * 1000.0;
            double density = Math.Round(r.UnitWeight * 1000.0 / 9.81, 4);
            ws.Cell(row, 1).Value = name;
            ws.Cell(row, 2).Value = "Rebar";
            ws.Cell(row, 3).Value = r.UnitWeight;
            ws.Cell(row, 4).Value = density;
            ws.Cell(row, 5).Value = Math.Round(ecKgFcm2, 4);
            ws.Cell(row, 8).Value = r.ThermalCoeff;
            row++;
        }
        // Steel rows use exactly the same formulas and column positions as concrete rows.
        foreach (var s in steel)
        {
            var name = EtabsNameOf(s.EtabsName, s.DorleVanName);
            double ecKgFcm2 = s.ElasticModulus * 1000.0;
            double gMpa = Math.Round(ecKgFcm2 / (2.0 * (1.0 + s.PoissonRatio)), 4);
            double density = Math.Round(s.UnitWeight * 1000.0 / 9.81, 4);
            ws.Cell(row, 1).Value = name;
            ws.Cell(row, 2).Value = "Steel";
            ws.Cell(row, 3).Value = s.UnitWeight;
            ws.Cell(row, 4).Value = density;
            ws.Cell(row, 5).Value = Math.Round(ecKgFcm2, 4);
            ws.Cell(row, 6).Value = gMpa;
            ws.Cell(row, 7).Value = s.PoissonRatio;
            ws.Cell(row, 8).Value = s.ThermalCoeff;
            row++;
        }
    }

    /// <summary>
    /// Writes one row per concrete material. Column 2 gets Fc × 1000, columns 3 to 6 get fixed
    /// text, and columns 8 to 11 get the same constants on every row.
    /// </summary>
    private static void BuildConcreteMaterials(XLWorkbook wb, IReadOnlyList<ConcreteMaterial> concrete)
    {
        var ws = wb.Worksheets.Add("Concrete Materials 01 - General");
        ws.Cell(1, 1).Value = "TABLE:  Concrete Materials 01 - General";
        ws.Cell(2, 1).Value = "Material";
        ws.Cell(2, 2).Value = "FcPropType";
        ws.Cell(2, 3).Value = "Column3";
        ws.Cell(2, 4).Value = "Column4";
        ws.Cell(2, 5).Value = "Column5";
        ws.Cell(2, 6).Value = "Column6";
        ws.Cell(2, 7).Value = "Column7";
        ws.Cell(2, 8).Value = "Column8";
        ws.Cell(2, 9).Value = "Column9";
        ws.Cell(2, 10).Value = "Column10";
        ws.Cell(2, 11).Value = "Column11";
        ws.Cell(3, 2).Value = "text";
        ws.Cell(3, 7).Value = "strain";
        ws.Cell(3, 8).Value = "strain";
        ws.Cell(3, 10).Value = "Unit10";
        ws.Cell(3, 11).Value = "Unit11";

        int row = 4;
        foreach (var c in concrete)
        {
            var name = EtabsNameOf(c.EtabsName, c.DorleVanName);
            // The strain is 2 × Fc / ElasticModulus on the unscaled inputs, rounded to eight
            // places. Example: Fc 0.03 with ElasticModulus 25 gives 0.0024. Only ValidateMaterials
            // keeps ElasticModulus above zero.
            double strainAtFc = Math.Round(2.0 * c.Fc / c.ElasticModulus, 8);
            ws.Cell(row, 1).Value = name;
            ws.Cell(row, 2).Value = Math.Round(c.Fc * 1000.0, 4);
            ws.Cell(row, 3).Value = "Value3";
            ws.Cell(row, 4).Value = "Value4";
            ws.Cell(row, 5).Value = "Value5";
            ws.Cell(row, 6).Value = "Value6";
            ws.Cell(row, 7).Value = strainAtFc;
            ws.Cell(row, 8).Value = 0.005;
            ws.Cell(row, 9).Value = -0.1;
            ws.Cell(row, 10).Value = 0;
            ws.Cell(row, 11).Value = 0;
            row++;
        }
    }

    /// <summary>
    /// Lists every material in the same concrete, rebar, steel order as the Materials sheet, so
    /// rows line up by position. Columns 2 to 4 hold zeros whatever the material's data.
    /// </summary>
    private static void BuildMaterialOptionalData(XLWorkbook wb,
        IReadOnlyList<ConcreteMaterial> concrete,
        IReadOnlyList<RebarMaterial> rebar, IReadOnlyList<SteelMaterial> steel)
    {
        var ws = wb.Worksheets.Add("Material Optional Data");
        ws.Cell(1, 1).Value = "TABLE:  Material Optional Data";
        ws.Cell(2, 1).Value = "Material";
        ws.Cell(2, 2).Value = "DataType";
        ws.Cell(2, 3).Value = "Data";
        ws.Cell(2, 4).Value = "Column4";
        ws.Cell(3, 3).Value = "text";
        ws.Cell(3, 4).Value = "text";

        int row = 4;

        foreach (var c in concrete)
        {
            var name = EtabsNameOf(c.EtabsName, c.DorleVanName);
            ws.Cell(row, 1).Value = name;
            ws.Cell(row, 2).Value = 0;
            ws.Cell(row, 3).Value = 0;
            ws.Cell(row, 4).Value = 0;
            row++;
        }
        foreach (var r in rebar)
        {
            var name = EtabsNameOf(r.EtabsName, r.DorleVanName);
            ws.Cell(row, 1).Value = name;
            ws.Cell(row, 2).Value = 0;
            ws.Cell(row, 3).Value = 0;
            ws.Cell(row, 4).Value = 0;
            row++;
        }
        foreach (var s in steel)
        {
            var name = EtabsNameOf(s.EtabsName, s.DorleVanName);
            ws.Cell(row, 1).Value = name;
            ws.Cell(row, 2).Value = 0;
            ws.Cell(row, 3).Value = 0;
            ws.Cell(row, 4).Value = 0;
            row++;
        }
    }

    /// <summary>
    /// Gives each material one row whose Material and Specific columns both hold its resolved name.
    /// </summary>
    private static void BuildMaterialColor(XLWorkbook wb,
        IReadOnlyList<ConcreteMaterial> concrete,
        IReadOnlyList<RebarMaterial> rebar, IReadOnlyList<SteelMaterial> steel)
    {
        // Excel (and so ClosedXML) takes sheet names of at most 31 characters, so the longer tables
        // get a shorter sheet name; the table's own name is the title in row 1.
        var ws = wb.Worksheets.Add("Material Display Colors");
        ws.Cell(1, 1).Value = "TABLE:  Material Display Color Assignments";
        ws.Cell(2, 1).Value = "Material";
        ws.Cell(2, 2).Value = "Count";
        ws.Cell(2, 3).Value = "Related";
        ws.Cell(2, 4).Value = "Specific";
        ws.Cell(2, 5).Value = "Color";
        ws.Cell(2, 6).Value = "GUID";
        ws.Cell(2, 7).Value = "Filter";

        // Row 3 gets no unit labels on this sheet; data still starts at row 4.
        int row = 4;
        // One counter runs across all three lists, so colors continue where the previous kind
        // stopped. Example: with three concrete and two rebar materials, the rebar rows get Yellow
        // and Cyan, and the eleventh material overall gets Red again.
        int colorIdx = 0;

        foreach (var c in concrete)
        {
            var name = EtabsNameOf(c.EtabsName, c.DorleVanName);
            ws.Cell(row, 1).Value = name;
            ws.Cell(row, 2).Value = "Material";
            ws.Cell(row, 3).Value = "";
            ws.Cell(row, 4).Value = name;
            ws.Cell(row, 5).Value = ColorPalette[colorIdx % ColorPalette.Length];
            // A fresh random GUID in lowercase is made for every row on every export, so two
            // exports of the same materials differ in this column.
            ws.Cell(row, 6).Value = Guid.NewGuid().ToString().ToLower();
            ws.Cell(row, 7).Value = "0,All";
            row++; colorIdx++;
        }
        foreach (var r in rebar)
        {
            var name = EtabsNameOf(r.EtabsName, r.DorleVanName);
            ws.Cell(row, 1).Value = name;
            ws.Cell(row, 2).Value = "Material";
            ws.Cell(row, 3).Value = "";
            ws.Cell(row, 4).Value = name;
            ws.Cell(row, 5).Value = ColorPalette[colorIdx % ColorPalette.Length];
            ws.Cell(row, 6).Value = Guid.NewGuid().ToString().ToLower();
            ws.Cell(row, 7).Value = "0,All";
            row++; colorIdx++;
        }
        foreach (var s in steel)
        {
            var name = EtabsNameOf(s.EtabsName, s.DorleVanName);
            ws.Cell(row, 1).Value = name;
            ws.Cell(row, 2).Value = "Material";
            ws.Cell(row, 3).Value = "";
            ws.Cell(row, 4).Value = name;
            ws.Cell(row, 5).Value = ColorPalette[colorIdx % ColorPalette.Length];
            ws.Cell(row, 6).Value = Guid.NewGuid().ToString().ToLower();
            ws.Cell(row, 7).Value = "0,All";
            row++; colorIdx++;
        }
    }

    /// <summary>
    /// Writes one row per concrete material with its name and a fixed 0 in the Fc column. Row 3
    /// stays empty.
    /// </summary>
    private static void BuildConcreteProps01(XLWorkbook wb, IReadOnlyList<ConcreteMaterial> concrete)
    {
        var ws = wb.Worksheets.Add("Material Property 01 - General");
        ws.Cell(1, 1).Value = "TABLE:  Material Property 01 - General";
        ws.Cell(2, 1).Value = "Material";
        ws.Cell(2, 2).Value = "Fc";

        int row = 4;
        foreach (var c in concrete)
        {
            var name = EtabsNameOf(c.EtabsName, c.DorleVanName);
            ws.Cell(row, 1).Value = name;
            ws.Cell(row, 2).Value = 0;
            row++;
        }
    }

    /// <summary>
    /// Uses the same column layout as the steel sheet, minus SRup, and with different fixed
    /// strain values.
    /// </summary>
    private static void BuildRebarProps(XLWorkbook wb, IReadOnlyList<RebarMaterial> rebar)
    {
        var ws = wb.Worksheets.Add("Material Prop 03a - Steel Data");
        ws.Cell(1, 1).Value = "TABLE:  Material Property 03a - Steel Data";
        ws.Cell(2, 1).Value = "Material";
        ws.Cell(2, 2).Value = "Fy";
        ws.Cell(2, 3).Value = "Fu";
        ws.Cell(2, 4).Value = "EFy";
        ws.Cell(2, 5).Value = "EFu";
        ws.Cell(2, 6).Value = "SSCurveOpt";
        ws.Cell(2, 7).Value = "SSHysType";
        ws.Cell(2, 8).Value = "SHard";
        ws.Cell(2, 9).Value = "SMax";
        ws.Cell(2, 10).Value = "FinalSlope";
        ws.Cell(3, 2).Value = "psi";
        ws.Cell(3, 3).Value = "psi";
        ws.Cell(3, 4).Value = "psi";
        ws.Cell(3, 5).Value = "psi";
        ws.Cell(3, 8).Value = "strain";
        ws.Cell(3, 9).Value = "strain";

        int row = 4;
        foreach (var r in rebar)
        {
            var name = EtabsNameOf(r.EtabsName, r.DorleVanName);
            ws.Cell(row, 1).Value = name;
            // Stresses are multiplied by 1000 and rounded to four places, and EFy and EFu are 1.1
            // times Fy and Fu. Example: Fy 0.42 gives 420 and 462; the rounding trims any binary
            // floating-point residue from 0.42 × 1.1 × 1000.
            ws.Cell(row, 2).Value = Math.Round(r.Fy * 1000.0, 4);
            ws.Cell(row, 3).Value = Math.Round(r.Fu * 1000.0, 4);
            ws.Cell(row, 4).Value = Math.Round(r.Fy * 1.1 * 1000.0, 4);
            ws.Cell(row, 5).Value = Math.Round(r.Fu * 1.1 * 1000.0, 4);
            // Columns 6 to 10 are constants, the same for every rebar material.
            ws.Cell(row, 6).Value = "Simple";
            ws.Cell(row, 7).Value = "Elastic";
            ws.Cell(row, 8).Value = 0.01;
            ws.Cell(row, 9).Value = 0.09;
            ws.Cell(row, 10).Value = -0.1;
            row++;
        }
    }

    /// <summary>
    /// Uses the same scaling and 1.1 factor as BuildRebarProps. The extra SRup column at position
    /// 10, with its strain unit, moves FinalSlope to column 11.
    /// </summary>
    private static void BuildSteelProps(XLWorkbook wb, IReadOnlyList<SteelMaterial> steel)
    {
        var ws = wb.Worksheets.Add("Material Prop 03b - Steel Data");
        ws.Cell(1, 1).Value = "TABLE:  Material Property 03b - Steel Data";
        ws.Cell(2, 1).Value = "Material";
        ws.Cell(2, 2).Value = "Fy";
        ws.Cell(2, 3).Value = "Fu";
        ws.Cell(2, 4).Value = "EFy";
        ws.Cell(2, 5).Value = "EFu";
        ws.Cell(2, 6).Value = "SSCurveOpt";
        ws.Cell(2, 7).Value = "SSHysType";
        ws.Cell(2, 8).Value = "SHard";
        ws.Cell(2, 9).Value = "SMax";
        ws.Cell(2, 10).Value = "SRup";
        ws.Cell(2, 11).Value = "FinalSlope";
        ws.Cell(3, 2).Value = "psi";
        ws.Cell(3, 3).Value = "psi";
        ws.Cell(3, 4).Value = "psi";
        ws.Cell(3, 5).Value = "psi";
        ws.Cell(3, 8).Value = "strain";
        ws.Cell(3, 9).Value = "strain";
        ws.Cell(3, 10).Value = "strain";

        int row = 4;
        foreach (var s in steel)
        {
            var name = EtabsNameOf(s.EtabsName, s.DorleVanName);
            ws.Cell(row, 1).Value = name;
            ws.Cell(row, 2).Value = Math.Round(s.Fy * 1000.0, 4);
            ws.Cell(row, 3).Value = Math.Round(s.Fu * 1000.0, 4);
            ws.Cell(row, 4).Value = Math.Round(s.Fy * 1.1 * 1000.0, 4);
            ws.Cell(row, 5).Value = Math.Round(s.Fu * 1.1 * 1000.0, 4);
            ws.Cell(row, 6).Value = "Simple";
            ws.Cell(row, 7).Value = "Elastic";
            ws.Cell(row, 8).Value = 0.015;
            ws.Cell(row, 9).Value = 0.11;
            ws.Cell(row, 10).Value = 0.17;
            ws.Cell(row, 11).Value = -0.1;
            row++;
        }
    }

    /// <summary>
    /// Writes only the title, header and unit rows; no material rows are ever added.
    /// </summary>
    private static void BuildTCMaterials(XLWorkbook wb)
    {
        var ws = wb.Worksheets.Add("Temp Dependent Material Data");
        ws.Cell(1, 1).Value = "TABLE:  Temperature Dependent Material Data - Materials";
        ws.Cell(2, 1).Value = "Material";
        ws.Cell(2, 2).Value = "PropType";
        ws.Cell(2, 3).Value = "TempProp";
        ws.Cell(2, 4).Value = "TempDepend";
        ws.Cell(2, 5).Value = "SteelCode";
        ws.Cell(2, 6).Value = "TSAddTempCurves";
        ws.Cell(3, 2).Value = "text";
        ws.Cell(3, 3).Value = "text";
    }

    /// <summary>
    /// Does not depend on the inputs. It writes fixed headers in row 2 and one fixed row at row 4,
    /// leaving row 3 empty.
    /// </summary>
    private static void BuildTSACodes(XLWorkbook wb)
    {
        var ws = wb.Worksheets.Add("Temp Dependent Add-on Codes");
        ws.Cell(1, 1).Value = "TABLE:  Temperature Dependent Material Data - Add-on Codes";
        ws.Cell(2, 1).Value = "SteelCode";
        ws.Cell(2, 2).Value = "Column2";
        ws.Cell(2, 3).Value = "Column3";
        ws.Cell(2, 4).Value = "Column4";
        ws.Cell(2, 5).Value = "Column5";
        ws.Cell(2, 6).Value = "Column6";
        ws.Cell(2, 7).Value = "Column7";
        ws.Cell(2, 8).Value = "Column8";
        ws.Cell(2, 9).Value = "Column9";
        ws.Cell(2, 10).Value = "Column10";
        ws.Cell(2, 11).Value = "Column11";
        ws.Cell(2, 12).Value = "Column12";
        ws.Cell(4, 1).Value = "Value1";
        ws.Cell(4, 2).Value = "Value2";
        ws.Cell(4, 3).Value = "Value3";
        ws.Cell(4, 4).Value = "Value4";
        ws.Cell(4, 5).Value = "Value5";
        ws.Cell(4, 6).Value = "Value6";
        ws.Cell(4, 7).Value = "Value7";
        ws.Cell(4, 8).Value = "Value8";
        ws.Cell(4, 9).Value = "Value9";
        ws.Cell(4, 10).Value = "Value10";
        ws.Cell(4, 11).Value = "Value11";
        ws.Cell(4, 12).Value = "Value12";
    }

    /// <summary>
    /// Writes one row per size in list order. Column 4 has a header but never a value.
    /// </summary>
    private static void BuildRebarSizes(XLWorkbook wb, IReadOnlyList<RebarSize> sizes)
    {
        var ws = wb.Worksheets.Add("Rebar Sizes");
        ws.Cell(1, 1).Value = "TABLE:  Rebar Sizes";
        ws.Cell(2, 1).Value = "Name";
        ws.Cell(2, 2).Value = "Diameter";
        ws.Cell(2, 3).Value = "Area";
        ws.Cell(2, 4).Value = "Column4";
        ws.Cell(3, 2).Value = "in";
        ws.Cell(3, 3).Value = "in2";

        int row = 4;
        foreach (var size in sizes)
        {
            ws.Cell(row, 1).Value = size.BarId;
            ws.Cell(row, 2).Value = size.BarDiameter;
            // BarArea is divided by 100 and rounded to four places, while BarDiameter is written
            // unchanged. Example: BarArea 314.16 becomes 3.1416.
            ws.Cell(row, 3).Value = Math.Round(size.BarArea / 100.0, 4);
            row++;
        }
    }
}
