/*
 * Writes frame (column and beam) and area object data, offsets, load patterns and slab loads into
 * named worksheets of a ClosedXML workbook, one worksheet per method. Every writer starts its data
 * at row 4, leaving rows 1 to 3 for a title, column headers and a third header row. It overwrites
 * from there without clearing cells below, so leftover rows from a longer earlier write stay in
 * place. Most writers look up a sheet that must already exist, while the beam connectivity and the
 * two offset writers create theirs when absent. ResolveLoadPatternName is the one helper that
 * returns a value instead of writing cells.
 */
using System.Globalization;
using ClosedXML.Excel;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.Services;

public static partial class EtabsExporter
{
    /// <summary>
    /// Writes one connectivity row per beam, with a label and its two end point ids.
    /// </summary>
    private static void WriteBeamConnectivity(XLWorkbook workbook, List<BeamObj> beams)
    {
        // An empty beam list returns here, before any lookup, so no sheet is created when there
        // are no beams.
        if (beams.Count == 0)
        {
            return;
        }
        // The lookup ignores case, so a sheet already present under a different casing is reused
        // instead of being added a second time.
        IXLWorksheet sheet = workbook.Worksheets.FirstOrDefault((IXLWorksheet s) => s.Name.Equals("Beam Object Connectivity", StringComparison.OrdinalIgnoreCase));
        // Title and headers are written only into a newly added sheet; a sheet found by the lookup
        // keeps its existing rows 1 to 3.
        if (sheet == null)
        {
            sheet = workbook.Worksheets.Add("Beam Object Connectivity");
            sheet.Cell(1, 1).Value = "ETABS v22 - Beam Object Connectivity";
            sheet.Cell(2, 1).Value = "UniqueName";
            sheet.Cell(2, 2).Value = "Story";
            sheet.Cell(2, 3).Value = "BeamLabel";
            sheet.Cell(2, 4).Value = "UniqueName";
            sheet.Cell(2, 5).Value = "UniqueNamePt-I";
            sheet.Cell(2, 6).Value = "UniqueNamePt-J";
            sheet.Cell(2, 7).Value = "Length";
            sheet.Cell(2, 8).Value = "GUID";
            // This single cell on header row 3 sits in the Length column; every other cell of that
            // row is left empty.
            sheet.Cell(3, 7).Value = "Text";
        }
        // Data rows begin below the three header rows.
        int row = 4;
        foreach (BeamObj beam in beams)
        {
            sheet.Cell(row, 1).Value = beam.Id.ToString(CultureInfo.InvariantCulture);
            sheet.Cell(row, 2).Value = beam.Story;
            sheet.Cell(row, 3).Value = beam.BeamLabel;
            sheet.Cell(row, 4).Value = "Object";
            sheet.Cell(row, 5).Value = beam.PtI.ToString(CultureInfo.InvariantCulture);
            sheet.Cell(row, 6).Value = beam.PtJ.ToString(CultureInfo.InvariantCulture);
            // Lengths are rounded to six decimals, so 3.1234567 is stored as 3.123457.
            sheet.Cell(row, 7).Value = Math.Round(beam.Length, 6);
            // A new lowercase GUID is made for each row on every call, so two exports of the same
            // model never share GUIDs.
            sheet.Cell(row, 8).Value = Guid.NewGuid().ToString().ToLower(CultureInfo.InvariantCulture);
            row++;
        }
    }

    /// <summary>
    /// Lists columns first and then beams on one shared row counter, so with 3 columns the first
    /// beam lands on row 7. The Section value fills both columns 6 and 7, and column 8 is the
    /// constant 3 for every row.
    /// </summary>
    private static void WriteFrameSections(XLWorkbook workbook, List<ColSeg> columns, List<BeamObj> beams)
    {
        // ClosedXML's Worksheet(name) throws when no sheet has that name, so this sheet must
        // already be in the workbook.
        IXLWorksheet sheet = workbook.Worksheet("Frame_ConnectivityFrame_Assignme");
        int row = 4;
        foreach (ColSeg column in columns)
        {
            sheet.Cell(row, 1).Value = column.Story;
            sheet.Cell(row, 2).Value = column.ColLabel;
            sheet.Cell(row, 3).Value = column.Id.ToString(CultureInfo.InvariantCulture);
            sheet.Cell(row, 4).Value = "Column";
            sheet.Cell(row, 5).Value = Math.Round(column.Length, 6);
            sheet.Cell(row, 6).Value = column.Section;
            sheet.Cell(row, 7).Value = column.Section;
            sheet.Cell(row, 8).Value = 3;
            row++;
        }
        foreach (BeamObj beam in beams)
        {
            sheet.Cell(row, 1).Value = beam.Story;
            sheet.Cell(row, 2).Value = beam.BeamLabel;
            sheet.Cell(row, 3).Value = beam.Id.ToString(CultureInfo.InvariantCulture);
            sheet.Cell(row, 4).Value = "Beam";
            sheet.Cell(row, 5).Value = Math.Round(beam.Length, 6);
            sheet.Cell(row, 6).Value = beam.Section;
            sheet.Cell(row, 7).Value = beam.Section;
            sheet.Cell(row, 8).Value = 3;
            row++;
        }
    }

    /// <summary>
    /// Follows the same column-then-beam row order as WriteFrameSections. Columns take their shape
    /// from ShapeType, while every beam is written as "Rectangular".
    /// </summary>
    private static void WriteFrameShapes(XLWorkbook workbook, List<ColSeg> columns, List<BeamObj> beams)
    {
        IXLWorksheet sheet = workbook.Worksheet("Frame_AssignmentsSectionProper");
        int row = 4;
        foreach (ColSeg column in columns)
        {
            sheet.Cell(row, 1).Value = column.Story;
            sheet.Cell(row, 2).Value = column.ColLabel;
            sheet.Cell(row, 3).Value = column.Id.ToString(CultureInfo.InvariantCulture);
            sheet.Cell(row, 4).Value = column.ShapeType;
            // The zero is written as the text "0" and not as a number.
            sheet.Cell(row, 5).Value = "0";
            sheet.Cell(row, 6).Value = column.Section;
            row++;
        }
        foreach (BeamObj beam in beams)
        {
            sheet.Cell(row, 1).Value = beam.Story;
            sheet.Cell(row, 2).Value = beam.BeamLabel;
            sheet.Cell(row, 3).Value = beam.Id.ToString(CultureInfo.InvariantCulture);
            sheet.Cell(row, 4).Value = "Rectangular";
            sheet.Cell(row, 5).Value = "0";
            sheet.Cell(row, 6).Value = beam.Section;
            row++;
        }
    }

    /// <summary>
    /// Writes one geometry row per area, including openings, since this writer applies no PropType
    /// filter.
    /// </summary>
    private static void WriteAreaGeometry(XLWorkbook workbook, List<AreaObj> areas)
    {
        IXLWorksheet sheet = workbook.Worksheet("Area_ConnectivityAreaObjects");
        int row = 4;
        foreach (AreaObj area in areas)
        {
            sheet.Cell(row, 1).Value = area.Id.ToString(CultureInfo.InvariantCulture);
            sheet.Cell(row, 2).Value = area.Story;
            sheet.Cell(row, 3).Value = area.Label;
            sheet.Cell(row, 4).Value = area.Pt1.ToString(CultureInfo.InvariantCulture);
            sheet.Cell(row, 5).Value = area.Pt2.ToString(CultureInfo.InvariantCulture);
            sheet.Cell(row, 6).Value = area.Pt3.ToString(CultureInfo.InvariantCulture);
            // A Pt4 of zero or less leaves the fourth point cell blank instead of writing a
            // number, so an area with only three points shows three point ids.
            sheet.Cell(row, 7).Value = (area.Pt4 > 0) ? area.Pt4.ToString(CultureInfo.InvariantCulture) : "";
            // Perimeter and area are rounded to six decimals, matching the frame lengths.
            sheet.Cell(row, 8).Value = Math.Round(area.Perimeter, 6);
            sheet.Cell(row, 9).Value = Math.Round(area.Area, 6);
            sheet.Cell(row, 10).Value = Guid.NewGuid().ToString().ToLower(CultureInfo.InvariantCulture);
            row++;
        }
    }

    /// <summary>
    /// Writes every area, openings included, and marks each row "Yes" in column 6.
    /// </summary>
    private static void WriteAreaProperties(XLWorkbook workbook, List<AreaObj> areas)
    {
        IXLWorksheet sheet = workbook.Worksheet("Area_AssignmentsSectionPropertie");
        int row = 4;
        foreach (AreaObj area in areas)
        {
            sheet.Cell(row, 1).Value = area.Story;
            sheet.Cell(row, 2).Value = area.Label;
            sheet.Cell(row, 3).Value = area.Id.ToString(CultureInfo.InvariantCulture);
            sheet.Cell(row, 4).Value = area.Section;
            sheet.Cell(row, 5).Value = area.PropType;
            sheet.Cell(row, 6).Value = "Yes";
            row++;
        }
    }

    /// <summary>
    /// Skips areas whose PropType is exactly "Opening"; the comparison is case-sensitive, so
    /// "opening" would still be written.
    /// </summary>
    private static void WriteAreaSections(XLWorkbook workbook, List<AreaObj> areas)
    {
        IXLWorksheet sheet = workbook.Worksheet("Area_AssignmentsSoilPropertyObje");
        int row = 4;
        foreach (AreaObj area in from ar in areas
            where ar.PropType != "Opening"
            select ar)
        {
            sheet.Cell(row, 1).Value = area.Story;
            sheet.Cell(row, 2).Value = area.Label;
            sheet.Cell(row, 3).Value = area.Id.ToString(CultureInfo.InvariantCulture);
            sheet.Cell(row, 4).Value = area.Section;
            sheet.Cell(row, 5).Value = area.PropType;
            row++;
        }
    }

    /// <summary>
    /// Writes the same two offset arrays to every column and every beam, so each element of one
    /// kind gets identical values. Each array must hold at least eight values or the copy loop
    /// throws IndexOutOfRangeException.
    /// </summary>
    private static void WriteFrameResults(XLWorkbook workbook, List<ColSeg> columns, List<BeamObj> beams, double[] columnOffsets, double[] beamOffsets)
    {
        // Unlike the beam connectivity sheet, the title and headers here are rewritten on every
        // call, whether or not the sheet was found.
        IXLWorksheet sheet = FindWorksheet(workbook, "Frame_Local1AxisOffset") ?? workbook.Worksheets.Add("Frame_Local1AxisOffset");
        sheet.Cell(1, 1).Value = "ETABS v22 - Frame Local 1-Axis Offset";
        sheet.Cell(2, 1).Value = "Story";
        sheet.Cell(2, 2).Value = "Label";
        sheet.Cell(2, 3).Value = "UniqueName";
        sheet.Cell(2, 4).Value = "AxisOffsetI0";
        sheet.Cell(2, 5).Value = "AxisOffsetJ0";
        sheet.Cell(2, 6).Value = "AxisOffsetI2";
        sheet.Cell(2, 7).Value = "AxisOffsetJ2";
        sheet.Cell(2, 8).Value = "AxisOffsetI3";
        sheet.Cell(2, 9).Value = "AxisOffsetJ3";
        sheet.Cell(2, 10).Value = "RigidJoint";
        sheet.Cell(2, 11).Value = "If_rigid_0_mean_offset_L";
        int row = 4;
        foreach (ColSeg column in columns)
        {
            sheet.Cell(row, 1).Value = column.Story;
            sheet.Cell(row, 2).Value = column.ColLabel;
            sheet.Cell(row, 3).Value = column.Id.ToString(CultureInfo.InvariantCulture);
            // Values 0 to 7 fill columns 4 to 11. The first six fall under the six AxisOffset
            // headers, index 6 under RigidJoint and index 7 under the last header.
            for (int i = 0; i < 8; i++)
            {
                sheet.Cell(row, 4 + i).Value = columnOffsets[i];
            }
            row++;
        }
        foreach (BeamObj beam in beams)
        {
            sheet.Cell(row, 1).Value = beam.Story;
            sheet.Cell(row, 2).Value = beam.BeamLabel;
            sheet.Cell(row, 3).Value = beam.Id.ToString(CultureInfo.InvariantCulture);
            for (int j = 0; j < 8; j++)
            {
                sheet.Cell(row, 4 + j).Value = beamOffsets[j];
            }
            row++;
        }
    }

    /// <summary>
    /// Asks the callback for an offset array by section name, once for each area that is not an
    /// opening. A null result drops that area, and the row counter only moves when a row is
    /// written, so skipped areas leave no blank lines.
    /// </summary>
    private static void WriteAreaResults(XLWorkbook workbook, List<AreaObj> areas, Func<string, double[]> offsetsForSection)
    {
        IXLWorksheet sheet = FindWorksheet(workbook, "Area_Local1AxisOffset") ?? workbook.Worksheets.Add("Area_Local1AxisOffset");
        sheet.Cell(1, 1).Value = "ETABS v22 - Area Local 1-Axis Offset";
        sheet.Cell(2, 1).Value = "Story";
        sheet.Cell(2, 2).Value = "Label";
        sheet.Cell(2, 3).Value = "UniqueName";
        sheet.Cell(2, 4).Value = "AxisOffsetI0";
        sheet.Cell(2, 5).Value = "AxisOffsetJ0";
        sheet.Cell(2, 6).Value = "AxisOffsetK0";
        sheet.Cell(2, 7).Value = "AxisOffsetI2";
        sheet.Cell(2, 8).Value = "AxisOffsetJ2";
        sheet.Cell(2, 9).Value = "AxisOffsetI3";
        sheet.Cell(2, 10).Value = "AxisOffsetJ3";
        sheet.Cell(2, 11).Value = "AxisOffsetI4";
        sheet.Cell(2, 12).Value = "AxisOffsetJ4";
        // The ten header names run across columns 4 to 13, matching the ten values copied per area
        // below.
        sheet.Cell(2, 13).Value = "If_rigid_0_mean_offset_L";
        int row = 4;
        foreach (AreaObj area in from ar in areas
            where ar.PropType != "Opening"
            select ar)
        {
            double[] offsets = offsetsForSection(area.Section);
            if (offsets != null)
            {
                sheet.Cell(row, 1).Value = area.Story;
                sheet.Cell(row, 2).Value = area.Label;
                sheet.Cell(row, 3).Value = area.Id.ToString(CultureInfo.InvariantCulture);
                // Every non-null array from the callback must hold at least ten values.
                for (int i = 0; i < 10; i++)
                {
                    sheet.Cell(row, 4 + i).Value = offsets[i];
                }
                row++;
            }
        }
    }

    /// <summary>
    /// Writes one mesh row per non-opening area, each with the fixed values "Default" and "Yes".
    /// </summary>
    private static void WriteAreaLoads(XLWorkbook workbook, List<AreaObj> areas)
    {
        IXLWorksheet sheet = workbook.Worksheet("Area_AssignmentsObjectMesh");
        int row = 4;
        foreach (AreaObj area in from ar in areas
            where ar.PropType != "Opening"
            select ar)
        {
            sheet.Cell(row, 1).Value = area.Story;
            sheet.Cell(row, 2).Value = area.Label;
            sheet.Cell(row, 3).Value = area.Id.ToString(CultureInfo.InvariantCulture);
            sheet.Cell(row, 4).Value = "Default";
            sheet.Cell(row, 5).Value = "Yes";
            row++;
        }
    }

    /// <summary>
    /// Only areas with IsHorizontal set get a row, each tagged "Diaphragm".
    /// </summary>
    private static void WriteHorizontalAreas(XLWorkbook workbook, List<AreaObj> areas)
    {
        IXLWorksheet sheet = workbook.Worksheet("Area_AssignmentsGenlConstraint");
        int row = 4;
        foreach (AreaObj area in from ar in areas
            where ar.IsHorizontal
            select ar)
        {
            sheet.Cell(row, 1).Value = area.Story;
            sheet.Cell(row, 2).Value = area.Label;
            sheet.Cell(row, 3).Value = area.Id.ToString(CultureInfo.InvariantCulture);
            sheet.Cell(row, 4).Value = "Diaphragm";
            row++;
        }
    }

    /// <summary>
    /// Given patterns, writes one row per pattern and returns, ignoring both boolean flags. With no
    /// patterns, writes Dead and Live on rows 4 and 5, and a third SuperDead row only when both
    /// flags are true. For example, hasSuperDead true with addSuperDead false gives two rows.
    /// </summary>
    private static void WriteLoadPatterns(XLWorkbook workbook, bool hasSuperDead, IReadOnlyList<LoadPatternDefinition> patterns, bool addSuperDead)
    {
        IXLWorksheet sheet = workbook.Worksheet("Objects and Elements - Load Pat");
        int row = 4;
        if (patterns != null && patterns.Count > 0)
        {
            foreach (LoadPatternDefinition pattern in patterns)
            {
                sheet.Cell(row, 1).Value = pattern.Name;
                // The type column is checked in order: a type accepted by IsSupportedType gives
                // "Super Dead", else "Live" matched without case gives "Live", and anything else
                // falls to "Dead".
                sheet.Cell(row, 2).Value = IsSupportedType(pattern.Type) ? "Super Dead" : (string.Equals(pattern.Type, "Live", StringComparison.OrdinalIgnoreCase) ? "Live" : "Dead");
                sheet.Cell(row, 3).Value = pattern.Type;
                // Column 4 is 1 only for a type that is exactly "Dead" with that casing; every
                // other type gets 0.
                sheet.Cell(row, 4).Value = (pattern.Type == "Dead") ? 1 : 0;
                sheet.Cell(row, 5).Value = IsSupportedType(pattern.Type) ? "Seismic" : "None";
                sheet.Cell(row, 6).Value = Guid.NewGuid().ToString().ToLower(CultureInfo.InvariantCulture);
                row++;
            }
            return;
        }
        sheet.Cell(row, 1).Value = "Dead";
        sheet.Cell(row, 2).Value = "Dead";
        sheet.Cell(row, 3).Value = "Dead";
        sheet.Cell(row, 4).Value = 1;
        sheet.Cell(row, 5).Value = "None";
        sheet.Cell(row, 6).Value = Guid.NewGuid().ToString().ToLower(CultureInfo.InvariantCulture);
        row++;
        sheet.Cell(row, 1).Value = "Live";
        sheet.Cell(row, 2).Value = "Live";
        sheet.Cell(row, 3).Value = "Live";
        sheet.Cell(row, 4).Value = 0;
        sheet.Cell(row, 5).Value = "None";
        sheet.Cell(row, 6).Value = Guid.NewGuid().ToString().ToLower(CultureInfo.InvariantCulture);
        row++;
        // This branch runs only when patterns is null or empty.
        if (hasSuperDead && addSuperDead)
        {
            sheet.Cell(row, 1).Value = "SuperDead";
            sheet.Cell(row, 2).Value = "Super Dead";
            sheet.Cell(row, 3).Value = "SuperDead";
            sheet.Cell(row, 4).Value = 0;
            sheet.Cell(row, 5).Value = "Seismic";
            sheet.Cell(row, 6).Value = Guid.NewGuid().ToString().ToLower(CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Picks a pattern name in three steps. First comes a mapping whose usage and component both
    /// match without regard to case, then the first pattern whose Type matches fallbackComponent
    /// without case, and last a fixed name.
    /// </summary>
    private static string ResolveLoadPatternName(string usageName, string component, IReadOnlyList<UsageLoadPatternMapping> mappings, IReadOnlyList<LoadPatternDefinition> patterns, string fallbackComponent)
    {
        if (mappings != null)
        {
            // Only the first matching mapping is tried. If its assigned name is blank, later
            // mappings are not searched and resolution falls to the pattern list.
            UsageLoadPatternMapping? mapping = mappings.FirstOrDefault((UsageLoadPatternMapping x) => string.Equals(x.UsageName, usageName, StringComparison.OrdinalIgnoreCase) && string.Equals(x.LoadComponent, component, StringComparison.OrdinalIgnoreCase));
            if (!string.IsNullOrWhiteSpace(mapping?.AssignedLoadPatternName))
            {
                return mapping.AssignedLoadPatternName;
            }
        }
        LoadPatternDefinition pattern = ((patterns != null) ? patterns.FirstOrDefault((LoadPatternDefinition p) => string.Equals(p.Type, fallbackComponent, StringComparison.OrdinalIgnoreCase)) : null);
        if (pattern != null)
        {
            return pattern.Name;
        }
        // This final test is case-sensitive, so only "SD" gives "DEAD". For example, "sd" with no
        // matching pattern yields "LIVE".
        if (!(fallbackComponent == "SD"))
        {
            return "LIVE";
        }
        return "DEAD";
    }

    /// <summary>
    /// Each entry adds up to two rows, SDL first and then LL, and the return value counts rows
    /// written, not entries. An entry with TotalSdl 2.5 and Ll 1.0 adds 2, while one with only Ll
    /// 3.0 adds 1.
    /// </summary>
    private static int WriteSlabLoads(XLWorkbook workbook, List<SlabLoadEntry> entries, List<string> messages)
    {
        IXLWorksheet sheet = workbook.Worksheet("Area_AssignmentsLoad2Uniform");
        if (sheet == null)
        {
            messages.Add("Sheet missing: Area_AssignmentsLoad2Uniform");
            return 0;
        }
        int row = 4;
        int count = 0;
        foreach (SlabLoadEntry entry in entries)
        {
            // Values of zero or less produce no row, so a negative load is treated as absent.
            if (entry.TotalSdl > 0.0)
            {
                sheet.Cell(row, 1).Value = entry.Story;
                sheet.Cell(row, 2).Value = entry.Label;
                sheet.Cell(row, 3).Value = entry.UniqueName;
                sheet.Cell(row, 4).Value = entry.SdlPattern;
                sheet.Cell(row, 5).Value = "Area";
                // Load values are rounded to four decimals, not the six used for geometry, so
                // 1.23456 becomes 1.2346.
                sheet.Cell(row, 6).Value = Math.Round(entry.TotalSdl, 4);
                sheet.Cell(row, 7).Value = Guid.NewGuid().ToString().ToLower(CultureInfo.InvariantCulture);
                row++;
                count++;
            }
            if (entry.Ll > 0.0)
            {
                sheet.Cell(row, 1).Value = entry.Story;
                sheet.Cell(row, 2).Value = entry.Label;
                sheet.Cell(row, 3).Value = entry.UniqueName;
                sheet.Cell(row, 4).Value = entry.LlPattern;
                sheet.Cell(row, 5).Value = "Area";
                sheet.Cell(row, 6).Value = Math.Round(entry.Ll, 4);
                sheet.Cell(row, 7).Value = Guid.NewGuid().ToString().ToLower(CultureInfo.InvariantCulture);
                row++;
                count++;
            }
            // A message is added only when neither load produced a row, so an entry with just one
            // positive load adds no message.
            if (entry.TotalSdl <= 0.0 && entry.Ll <= 0.0)
            {
                messages.Add($"Zero load skipped: {entry.Label} / {entry.Story}");
            }
        }
        return count;
    }

    /// <summary>
    /// Writes each name from SelectLoadPatternNames on its own row, starting at row 4, with "No" in
    /// column 2 and a fresh lowercase GUID in column 3.
    /// </summary>
    private static void WriteLoadCaseNames(XLWorkbook workbook, IReadOnlyList<LoadPatternDefinition> patterns)
    {
        IXLWorksheet sheet = workbook.Worksheet("Area_AssignmentsLoad3Uni-Temp");
        IEnumerable<string> names = SelectLoadPatternNames(patterns);
        int row = 4;
        foreach (string name in names)
        {
            sheet.Cell(row, 1).Value = name;
            sheet.Cell(row, 2).Value = "No";
            sheet.Cell(row, 3).Value = Guid.NewGuid().ToString().ToLower(CultureInfo.InvariantCulture);
            row++;
        }
    }
}
