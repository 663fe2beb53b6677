/*
 * Fills the sheets of a ClosedXML workbook being edited for export with material rows, column
 * headers, a project-info row, stories, general settings and grid lines, and also holds a name
 * filter and two polygon helpers. Every sheet name, header and fixed cell text comes from
 * StringLookup.Resolve over a ConstantTables block, always with the same two Block8 tables as its
 * second and third arguments. Rows 1 to 3 are treated as header rows and most writers put their
 * first data row at row 4, the same row ClearDataRows deletes down to. The material writers find
 * or create their sheet and record a creation in the caller's coll list, while the other writers
 * look their sheet up by name with no fallback. Several cells get a fresh lowercase GUID on each
 * call, so two exports of the same model differ there.
 */
using System.IO;
using ClosedXML.Excel;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.Services;

public static partial class EtabsExporter
{
    // ---- Rebar-materials sheet updater ------------------------------------

    private static void WriteRebarMaterials(XLWorkbook editingWb, IReadOnlyList<RebarMaterial> uiRebars, List<string> coll)
    {
        // Writes one row per rebar material, in list order, into the sheet FindWorksheet returns
        // for the resolved name; an empty uiRebars list leaves the sheet's rows untouched.
        var sheet = FindWorksheet(editingWb, StringLookup.Resolve(ConstantTables.ByteTable68.Bytes68, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
        // FindWorksheet can return null here, and that case is handled before any cell is written.
        if (sheet is null)
        {
            // Appending the resolved text to coll before creating the sheet lets the caller see
            // that the sheet was built here rather than found in the workbook.
            coll.Add(StringLookup.Resolve(ConstantTables.ByteTable69.Block01Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            // The replacement comes from CreateSteelDesignSheet and is then filled exactly like a
            // found sheet.
            sheet = CreateSteelDesignSheet(editingWb);
        }
        // Row 4 is the first data row, so rows 1 to 3 of the sheet keep their existing content.
        int r = 4;
        foreach (var m in uiRebars)
        {
            // EtabsName is passed to FirstNonBlank ahead of DorleVanName.
            sheet.Cell(r, 1).Value = FirstNonBlank(m.EtabsName, m.DorleVanName);
            // Fy and Fu are scaled by 1000 and rounded to four decimals, so Fy = 0.4 is stored as
            // 400.
            sheet.Cell(r, 2).Value = Math.Round(m.Fy * 1000.0, 4);
            sheet.Cell(r, 3).Value = Math.Round(m.Fu * 1000.0, 4);
            // Columns 4 and 5 are 1.10 times the values in columns 2 and 3: Fy = 0.4 gives 0.4 ×
            // 1.10 × 1000 = 440, and the rounding keeps that as 440 instead of a double with a
            // long binary tail.
            sheet.Cell(r, 4).Value = Math.Round(m.Fy * 1.10 * 1000.0, 4);
            sheet.Cell(r, 5).Value = Math.Round(m.Fu * 1.10 * 1000.0, 4);
            // Columns 6 and 7 take the same two resolved strings on every row; they do not depend
            // on m.
            sheet.Cell(r, 6).Value = StringLookup.Resolve(ConstantTables.DataBlock023.Block02Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
            sheet.Cell(r, 7).Value = StringLookup.Resolve(ConstantTables.DataBlock033.Block03Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
            // These three numbers are written unchanged on every row, whatever the material.
            sheet.Cell(r, 8).Value = 0.010;
            sheet.Cell(r, 9).Value = 0.090;
            sheet.Cell(r, 10).Value = -0.100;
            r++;
        }
    }
    // ---- Steel-materials sheet updater ------------------------------------

    private static void WriteSteelMaterials(XLWorkbook editingWb, IReadOnlyList<SteelMaterial> uiSteels,
                                              List<string> coll)
    {
        // Same pattern as WriteRebarMaterials, with a different sheet name, CreateSectionSheet as
        // the fallback, and eleven columns per row instead of ten.
        var sheet = FindWorksheet(editingWb, StringLookup.Resolve(ConstantTables.DataBlock043.Block04Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
        if (sheet is null)
        {
            // The appended text comes from a different table than the rebar case, so the caller
            // can tell which sheet had to be created.
            coll.Add(StringLookup.Resolve(ConstantTables.DataBlock053.Block05Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            sheet = CreateSectionSheet(editingWb);
        }
        // Data again starts at row 4, leaving rows 1 to 3 as they are.
        int r = 4;
        foreach (var m in uiSteels)
        {
            sheet.Cell(r, 1).Value = FirstNonBlank(m.EtabsName, m.DorleVanName);
            // Same scaling as the rebar rows: each strength is multiplied by 1000 and rounded to
            // four decimals.
            sheet.Cell(r, 2).Value = Math.Round(m.Fy * 1000.0, 4);
            sheet.Cell(r, 3).Value = Math.Round(m.Fu * 1000.0, 4);
            // Columns 4 and 5 are again 1.10 times columns 2 and 3, so Fu = 0.5 gives 500 and then
            // 550.
            sheet.Cell(r, 4).Value = Math.Round(m.Fy * 1.10 * 1000.0, 4);
            sheet.Cell(r, 5).Value = Math.Round(m.Fu * 1.10 * 1000.0, 4);
            // Columns 6 and 7 repeat the same two resolved strings for every steel row.
            sheet.Cell(r, 6).Value = StringLookup.Resolve(ConstantTables.DataBlock063.Block06Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
            sheet.Cell(r, 7).Value = StringLookup.Resolve(ConstantTables.DataBlock073.Block07Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
            // Four fixed numbers fill columns 8 to 11 on every row; unlike the rebar rows there is
            // one extra column here.
            sheet.Cell(r, 8).Value = 0.0150;
            sheet.Cell(r, 9).Value = 0.1100;
            sheet.Cell(r, 10).Value = 0.1700;
            sheet.Cell(r, 11).Value = -0.100;
            r++;
        }
    }

    /// <summary>
    /// Names to keep for the selected groups, or null when no group is selected.
    /// </summary>
    public static HashSet<string>? BuildNameFilter(
        bool primeRebar, bool primeConcrete, bool primeSteel,
        bool extraShell = false, bool extraAR = false, bool extraAP = false)
    {
        // With all six flags false the method returns null before allocating anything; any true
        // flag leads to at least one Add, so a non-null result is never empty.
        if (!primeRebar && !primeConcrete && !primeSteel && !extraShell && !extraAR && !extraAP) return null;
        // The set ignores case, so lookups against it match names regardless of letter case, and
        // two resolved names that differ only in case collapse into one entry.
        var allow = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // primeRebar contributes three names.
        if (primeRebar)
        {
            allow.Add(StringLookup.Resolve(ConstantTables.DataBlock083.Block08Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            allow.Add(StringLookup.Resolve(ConstantTables.DataBlock093.Block09Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            allow.Add(StringLookup.Resolve(ConstantTables.DataBlock103.Block10Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
        }
        // primeConcrete contributes three names.
        if (primeConcrete)
        {
            allow.Add(StringLookup.Resolve(ConstantTables.DataBlock113.Block11Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            allow.Add(StringLookup.Resolve(ConstantTables.DataBlock123.Block12Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            allow.Add(StringLookup.Resolve(ConstantTables.DataBlock133.Block13Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
        }
        // primeSteel contributes seven names.
        if (primeSteel)
        {
            allow.Add(StringLookup.Resolve(ConstantTables.DataBlock143.Block14Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            allow.Add(StringLookup.Resolve(ConstantTables.DataBlock153.Block15Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            allow.Add(StringLookup.Resolve(ConstantTables.DataBlock163.Block16Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            allow.Add(StringLookup.Resolve(ConstantTables.DataBlock173.Block17Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            allow.Add(StringLookup.Resolve(ConstantTables.DataBlock183.Block18Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            allow.Add(StringLookup.Resolve(ConstantTables.DataBlock193.Block19Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            allow.Add(StringLookup.Resolve(ConstantTables.DataBlock203.Block20Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
        }
        // extraShell contributes nine names.
        if (extraShell)
        {
            allow.Add(StringLookup.Resolve(ConstantTables.DataBlock213.Block21Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            allow.Add(StringLookup.Resolve(ConstantTables.DataBlock223.Block22Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            allow.Add(StringLookup.Resolve(ConstantTables.DataBlock233.Block23Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            allow.Add(StringLookup.Resolve(ConstantTables.DataBlock243.Block24Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            allow.Add(StringLookup.Resolve(ConstantTables.DataBlock253.Block25Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            allow.Add(StringLookup.Resolve(ConstantTables.DataBlock263.Block26Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            allow.Add(StringLookup.Resolve(ConstantTables.DataBlock273.Block27Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            allow.Add(StringLookup.Resolve(ConstantTables.DataBlock283.Block28Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            allow.Add(StringLookup.Resolve(ConstantTables.DataBlock293.Block29Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
        }
        // This group of nine names is shared: it is added when either extraAR or extraAP is set,
        // so extraAP alone yields exactly these nine (fewer if any coincide).
        if (extraAR || extraAP)
        {
            allow.Add(StringLookup.Resolve(ConstantTables.DataBlock303.Block30Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            allow.Add(StringLookup.Resolve(ConstantTables.DataBlock313.Block31Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            allow.Add(StringLookup.Resolve(ConstantTables.DataBlock323.Block32Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            allow.Add(StringLookup.Resolve(ConstantTables.DataBlock333.Block33Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            allow.Add(StringLookup.Resolve(ConstantTables.DataBlock343.Block34Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            allow.Add(StringLookup.Resolve(ConstantTables.DataBlock353.Block35Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            allow.Add(StringLookup.Resolve(ConstantTables.DataBlock363.Block36Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            allow.Add(StringLookup.Resolve(ConstantTables.DataBlock373.Block37Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            allow.Add(StringLookup.Resolve(ConstantTables.DataBlock383.Block38Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
        }
        // extraAR adds 32 further names on top of the shared nine, so extraAR alone gives at most
        // 41 entries; flags combine by union.
        if (extraAR)
        {
            allow.Add(StringLookup.Resolve(ConstantTables.DataBlock393.Block39Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            allow.Add(StringLookup.Resolve(ConstantTables.DataBlock403.Block40Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            allow.Add(StringLookup.Resolve(ConstantTables.DataBlock413.Block41Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            allow.Add(StringLookup.Resolve(ConstantTables.DataBlock423.Block42Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            allow.Add(StringLookup.Resolve(ConstantTables.DataBlock433.Block43Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            allow.Add(StringLookup.Resolve(ConstantTables.DataBlock443.Block44Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            allow.Add(StringLookup.Resolve(ConstantTables.DataBlock453.Block45Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            allow.Add(StringLookup.Resolve(ConstantTables.DataBlock463.Block46Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            allow.Add(StringLookup.Resolve(ConstantTables.DataBlock473.Block47Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            allow.Add(StringLookup.Resolve(ConstantTables.DataBlock483.Block48Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            allow.Add(StringLookup.Resolve(ConstantTables.DataBlock493.Block49Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            allow.Add(StringLookup.Resolve(ConstantTables.DataBlock503.Block50Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            allow.Add(StringLookup.Resolve(ConstantTables.DataBlock513.Block51Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            allow.Add(StringLookup.Resolve(ConstantTables.DataBlock523.Block52Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            allow.Add(StringLookup.Resolve(ConstantTables.DataBlock533.Block53Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            allow.Add(StringLookup.Resolve(ConstantTables.DataBlock543.Block54Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            allow.Add(StringLookup.Resolve(ConstantTables.DataBlock553.Block55Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            allow.Add(StringLookup.Resolve(ConstantTables.DataBlock563.Block56Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            allow.Add(StringLookup.Resolve(ConstantTables.DataBlock573.Block57Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            allow.Add(StringLookup.Resolve(ConstantTables.DataBlock583.Block58Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            allow.Add(StringLookup.Resolve(ConstantTables.DataBlock593.Block59Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            allow.Add(StringLookup.Resolve(ConstantTables.DataBlock603.Block60Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            allow.Add(StringLookup.Resolve(ConstantTables.DataBlock613.Block61Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            allow.Add(StringLookup.Resolve(ConstantTables.ByteBlock01.Block62Data, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            allow.Add(StringLookup.Resolve(ConstantTables.ByteBlock02.Payload, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            allow.Add(StringLookup.Resolve(ConstantTables.ByteBlock03.Payload, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            allow.Add(StringLookup.Resolve(ConstantTables.ByteBlock04.Payload, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            allow.Add(StringLookup.Resolve(ConstantTables.ByteBlock05.Payload, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            allow.Add(StringLookup.Resolve(ConstantTables.ByteBlock06.Payload, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            allow.Add(StringLookup.Resolve(ConstantTables.ByteBlock07.Payload, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            allow.Add(StringLookup.Resolve(ConstantTables.ByteBlock08.Payload, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            allow.Add(StringLookup.Resolve(ConstantTables.ByteBlock09.Payload, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
        }

        // Because the set ignores case, its Count can be lower than the number of Add calls when
        // resolved names coincide.
        return allow;
    }

    // ---- Template and geometry helpers ------------------------------------

    private static Stream OpenTemplateResource()
    {
        // GetManifestResourceStream returns null when no embedded resource has the resolved name,
        // which the ?? turns into an InvalidOperationException with a resolved message; the
        // returned stream is not disposed here, so the caller must dispose it.
        return typeof(EtabsExporter).Assembly.GetManifestResourceStream(StringLookup.Resolve(ConstantTables.ByteBlock10.Payload, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01))
            ?? throw new InvalidOperationException(StringLookup.Resolve(ConstantTables.ByteBlock11.Payload, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
    }

    private static void ClearDataRows(IXLWorksheet sheet)
    {
        // Starts at the last used row, or at 3 when LastRowUsed returns null for an empty sheet,
        // so the loop body never runs and rows 1 to 3 are never deleted.
        for (int r = sheet.LastRowUsed()?.RowNumber() ?? 3; r >= 4; r--)
        {
            // Deleting from the bottom up keeps the row numbers of rows not yet visited unchanged;
            // with row 10 as the last used row, rows 10 down to 4 are removed, seven rows in all.
            sheet.Row(r).Delete();
        }
    }

    private static double Perimeter2(IReadOnlyList<BuilderPoint> points)
    {
        // Returns the length of the closed outline, including the edge from the last point back to
        // the first; an empty list or a single point gives 0.
        double total = 0.0;
        for (int i = 0; i < points.Count; i++)
        {
            var p = points[i];
            // The modulo wraps the last index to 0, which adds the closing edge: the unit square
            // (0,0), (1,0), (1,1), (0,1) gives 1 + 1 + 1 + 1 = 4.
            var q = points[(i + 1) % points.Count];
            total += Math.Sqrt((q.X - p.X) * (q.X - p.X) + (q.Y - p.Y) * (q.Y - p.Y));
        }
        return total;
    }

    private static double PolygonArea(IReadOnlyList<BuilderPoint> points)
    {
        // Shoelace sum of cross products over the closed outline; fewer than three points give 0.
        double sum = 0.0;
        for (int i = 0; i < points.Count; i++)
        {
            var p = points[i];
            var q = points[(i + 1) % points.Count];
            sum += p.X * q.Y - q.X * p.Y;
        }
        // The absolute value makes the result independent of winding order. For the square (0,0),
        // (2,0), (2,2), (0,2) the terms are 0, 4, 4 and 0, so the sum is 8 and the area is 4.
        return Math.Abs(sum) / 2.0;
    }

    // ---- Column headers ---------------------------------------------------

    private static void WriteColumnHeaders(XLWorkbook editingWb)
    {
        // Looked up by name with no null check or creation fallback, so the sheet must already be
        // in the workbook; the twelve resolved headers go into row 4, columns 1 to 12.
        var sheet = editingWb.Worksheet(StringLookup.Resolve(ConstantTables.ByteBlock12.Payload, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
        // Each write post-increments col; the last write uses col without incrementing it, which
        // leaves col at 12 after the final cell.
        int col = 1;
        sheet.Cell(4, col++).Value = StringLookup.Resolve(ConstantTables.ByteBlock13.Payload, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
        sheet.Cell(4, col++).Value = StringLookup.Resolve(ConstantTables.ByteBlock14.Payload, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
        sheet.Cell(4, col++).Value = StringLookup.Resolve(ConstantTables.ByteBlock15.Payload, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
        sheet.Cell(4, col++).Value = StringLookup.Resolve(ConstantTables.ByteBlock16.Payload, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
        sheet.Cell(4, col++).Value = StringLookup.Resolve(ConstantTables.ByteBlock17.Payload, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
        sheet.Cell(4, col++).Value = StringLookup.Resolve(ConstantTables.ByteBlock18.Payload, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
        sheet.Cell(4, col++).Value = StringLookup.Resolve(ConstantTables.ByteBlock19.Payload, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
        sheet.Cell(4, col++).Value = StringLookup.Resolve(ConstantTables.ByteBlock20.Payload, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
        sheet.Cell(4, col++).Value = StringLookup.Resolve(ConstantTables.ByteBlock21.Payload, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
        sheet.Cell(4, col++).Value = StringLookup.Resolve(ConstantTables.ByteBlock22.Payload, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
        sheet.Cell(4, col++).Value = StringLookup.Resolve(ConstantTables.ByteBlock23.Payload, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
        sheet.Cell(4, col).Value = StringLookup.Resolve(ConstantTables.ByteBlock24.Payload, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
    }

    // ---- Stories sheet ----------------------------------------------------

    private static void WriteProjectInfo(XLWorkbook editingWb, BuilderLevel level)
    {
        // Writes a single row, row 4, of the resolved sheet, which must already exist, mixing
        // fixed resolved strings with the given level's name and elevation.
        var sheet = editingWb.Worksheet(StringLookup.Resolve(ConstantTables.ByteBlock25.Payload, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
        sheet.Cell(4, 1).Value = StringLookup.Resolve(ConstantTables.ByteBlock26.Payload, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
        sheet.Cell(4, 2).Value = StringLookup.Resolve(ConstantTables.ByteBlock27.Payload, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
        // A fresh lowercase GUID is generated on every call, so this cell differs between exports
        // of the same model.
        sheet.Cell(4, 3).Value = Guid.NewGuid().ToString().ToLower();
        sheet.Cell(4, 4).Value = StringLookup.Resolve(ConstantTables.ByteBlock28.Payload, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
        // The level name and elevation are written as given; unlike story heights, the elevation
        // is not rounded.
        sheet.Cell(4, 5).Value = level.Name;
        sheet.Cell(4, 6).Value = level.Elevation;
        sheet.Cell(4, 7).Value = StringLookup.Resolve(ConstantTables.ByteBlock29.Payload, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
    }

    private static void WriteStories(XLWorkbook editingWb, List<BuilderLevel> levels)
    {
        // Writes two fixed header rows, adjusts row 3, then one row per level above the first,
        // starting at row 4 with the topmost level.
        var sheet = editingWb.Worksheet(StringLookup.Resolve(ConstantTables.ByteBlock30.Payload, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
        sheet.Cell(1, 1).Value = StringLookup.Resolve(ConstantTables.ByteBlock31.Payload, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
        sheet.Cell(2, 1).Value = StringLookup.Resolve(ConstantTables.ByteBlock32.Payload, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
        sheet.Cell(2, 2).Value = StringLookup.Resolve(ConstantTables.ByteBlock33.Payload, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
        sheet.Cell(2, 3).Value = StringLookup.Resolve(ConstantTables.ByteBlock34.Payload, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
        sheet.Cell(2, 4).Value = StringLookup.Resolve(ConstantTables.ByteBlock35.Payload, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
        sheet.Cell(2, 5).Value = StringLookup.Resolve(ConstantTables.ByteBlock36.Payload, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
        sheet.Cell(2, 6).Value = StringLookup.Resolve(ConstantTables.ByteBlock37.Payload, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
        sheet.Cell(2, 7).Value = StringLookup.Resolve(ConstantTables.ByteBlock38.Payload, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
        sheet.Cell(2, 8).Value = StringLookup.Resolve(ConstantTables.ByteBlock39.Payload, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);

        // Clear with XLClearOptions.Contents removes only the value, so the cell's formatting from
        // the workbook is kept.
        sheet.Cell(3, 2).Clear(XLClearOptions.Contents);
        sheet.Cell(3, 3).Value = StringLookup.Resolve(ConstantTables.ByteBlock40.Payload, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);

        // Skip the first (bottom) level and list the rest from the top down.
        var visible = levels.Skip(1).ToList().AsEnumerable().Reverse().ToList();
        // The statement above calls AsEnumerable before Reverse so that LINQ's Reverse returns a
        // new sequence; List<T>.Reverse reverses in place and returns nothing. An empty list or
        // one with a single level gives no rows.
        int outputRow = 4;
        for (int fi = 0; fi < visible.Count; fi++)
        {
            var l = visible[fi];
            // IndexOf finds l's position in the full bottom-up list so that the level directly
            // below it can be read; after the Skip(1) this index is expected to be at least 1.
            int gi = levels.IndexOf(l);
            // A story's height is its elevation minus the one below it. Elevations 0, 4 and 7 give
            // rows for the top level (height 3) and then the middle level (height 4).
            double height = l.Elevation - levels[gi - 1].Elevation;

            sheet.Cell(outputRow, 1).Value = StringLookup.Resolve(ConstantTables.ByteBlock41.Payload, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
            sheet.Cell(outputRow, 2).Value = l.Name;
            // Rounding to six decimals removes subtraction noise, so 3.3 − 0.1, which is
            // 3.1999999999999997 as a double, is stored as 3.2.
            sheet.Cell(outputRow, 3).Value = Math.Round(height, 6);
            // Column 4 holds one of two resolved strings, chosen by IsMasterStory.
            sheet.Cell(outputRow, 4).Value = l.IsMasterStory
                ? StringLookup.Resolve(ConstantTables.ByteBlock43.Payload, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)
                : StringLookup.Resolve(ConstantTables.ByteBlock42.Payload, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
            // A null, empty or whitespace-only SimilarTo is replaced by a resolved default string;
            // otherwise the text is written as given.
            sheet.Cell(outputRow, 5).Value = string.IsNullOrWhiteSpace(l.SimilarTo)
                ? StringLookup.Resolve(ConstantTables.ByteBlock44.Payload, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)
                : l.SimilarTo;
            sheet.Cell(outputRow, 6).Value = StringLookup.Resolve(ConstantTables.ByteBlock45.Payload, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
            // Labels repeat through CycleLabels by output position, not by level: with three
            // labels, the fifth row (fi = 4) gets label index 1. The array must not be empty, or
            // the modulo throws.
            sheet.Cell(outputRow, 7).Value = CycleLabels[fi % CycleLabels.Length];
            // Each story row gets its own new GUID.
            sheet.Cell(outputRow, 8).Value = Guid.NewGuid().ToString().ToLower();
            outputRow++;
        }
    }

    private static void WriteGeneralSettings(XLWorkbook editingWb)
    {
        // Fills a fixed layout in the resolved sheet, which must already exist: ten header texts
        // across rows 1 and 2, a partly cleared row 3, and one settings row at row 4.
        var sheet = editingWb.Worksheet(StringLookup.Resolve(ConstantTables.ByteBlock46.Payload, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
        sheet.Cell(1, 1).Value = StringLookup.Resolve(ConstantTables.ByteBlock47.Payload, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
        sheet.Cell(2, 1).Value = StringLookup.Resolve(ConstantTables.ByteBlock48.Payload, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
        sheet.Cell(2, 2).Value = StringLookup.Resolve(ConstantTables.ByteBlock49.Payload, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
        sheet.Cell(2, 3).Value = StringLookup.Resolve(ConstantTables.ByteBlock50.Payload, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
        sheet.Cell(2, 4).Value = StringLookup.Resolve(ConstantTables.ByteBlock51.Payload, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
        sheet.Cell(2, 5).Value = StringLookup.Resolve(ConstantTables.ByteBlock52.Payload, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
        sheet.Cell(2, 6).Value = StringLookup.Resolve(ConstantTables.ByteBlock53.Payload, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
        sheet.Cell(2, 7).Value = StringLookup.Resolve(ConstantTables.ByteBlock54.Payload, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
        sheet.Cell(2, 8).Value = StringLookup.Resolve(ConstantTables.ByteBlock55.Payload, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
        sheet.Cell(2, 9).Value = StringLookup.Resolve(ConstantTables.ByteBlock56.Payload, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
        sheet.Cell(2, 10).Value = StringLookup.Resolve(ConstantTables.ByteBlock57.Payload, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);

        // Columns 3 and 7 of row 3 lose their values but keep formatting, while columns 4, 5, 6
        // and 8 of that row get resolved text.
        sheet.Cell(3, 3).Clear(XLClearOptions.Contents);
        sheet.Cell(3, 7).Clear(XLClearOptions.Contents);
        sheet.Cell(3, 4).Value = StringLookup.Resolve(ConstantTables.ByteBlock58.Payload, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
        sheet.Cell(3, 5).Value = StringLookup.Resolve(ConstantTables.ByteBlock59.Payload, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
        sheet.Cell(3, 6).Value = StringLookup.Resolve(ConstantTables.ByteBlock60.Payload, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
        sheet.Cell(3, 8).Value = StringLookup.Resolve(ConstantTables.ByteBlock61.Payload, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);

        sheet.Cell(4, 1).Value = StringLookup.Resolve(ConstantTables.ByteBlock62.Payload, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
        sheet.Cell(4, 2).Value = StringLookup.Resolve(ConstantTables.ByteBlock63.Payload, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
        sheet.Cell(4, 3).Value = StringLookup.Resolve(ConstantTables.ByteBlock64.Payload, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
        // Columns 4 to 6 are written as the number 0, and column 8 as the fixed number 750.
        sheet.Cell(4, 4).Value = 0;
        sheet.Cell(4, 5).Value = 0;
        sheet.Cell(4, 6).Value = 0;
        sheet.Cell(4, 7).Value = StringLookup.Resolve(ConstantTables.ByteBlock65.Payload, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
        sheet.Cell(4, 8).Value = 750;
        sheet.Cell(4, 9).Value = StringLookup.Resolve(ConstantTables.ByteBlock66.Payload, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
        // Like the project-info and story rows, this row gets a new lowercase GUID on every call.
        sheet.Cell(4, 10).Value = System.Guid.NewGuid().ToString().ToLower();
    }


    // ---- Grids sheet ------------------------------------------------------

    private static void WriteGrids(XLWorkbook editingWb, IReadOnlyList<BuilderGrid> xGrids, IReadOnlyList<BuilderGrid> yGrids)
    {
        // Writes every x grid and then every y grid into one resolved sheet, which must already
        // exist, one row per grid.
        var sheet = editingWb.Worksheet(StringLookup.Resolve(ConstantTables.ByteBlock67.Payload, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
        // One row counter runs through both loops, so the y grids follow the x grids with no gap:
        // three x grids fill rows 4 to 6 and two y grids fill rows 7 and 8.
        int outputRow = 4;
        foreach (var g in xGrids)
        {
            // Columns 1, 2, 5 and 6 hold fixed resolved strings; the x loop and the y loop read
            // them from different tables.
            sheet.Cell(outputRow, 1).Value = StringLookup.Resolve(ConstantTables.ByteBlock68.Payload, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
            sheet.Cell(outputRow, 2).Value = StringLookup.Resolve(ConstantTables.ByteBlock69.Payload, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
            sheet.Cell(outputRow, 3).Value = g.GridId;
            // GridId and Position are written as given, with no rounding.
            sheet.Cell(outputRow, 4).Value = g.Position;
            sheet.Cell(outputRow, 5).Value = StringLookup.Resolve(ConstantTables.ByteBlock70.Payload, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
            sheet.Cell(outputRow, 6).Value = StringLookup.Resolve(ConstantTables.Blob01.Bytes01, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
            outputRow++;
        }
        // Reuses outputRow from the x loop rather than resetting it to 4, so y rows never
        // overwrite x rows.
        foreach (var g in yGrids)
        {
            sheet.Cell(outputRow, 1).Value = StringLookup.Resolve(ConstantTables.Blob02.Bytes02, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
            sheet.Cell(outputRow, 2).Value = StringLookup.Resolve(ConstantTables.Blob03.Bytes03, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
            sheet.Cell(outputRow, 3).Value = g.GridId;
            // Like the x rows, the y grid's Position goes in column 4 unrounded.
            sheet.Cell(outputRow, 4).Value = g.Position;
            sheet.Cell(outputRow, 5).Value = StringLookup.Resolve(ConstantTables.Blob04.Bytes04, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
            sheet.Cell(outputRow, 6).Value = StringLookup.Resolve(ConstantTables.Blob05.Bytes05, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
            outputRow++;
        }
    }
}
