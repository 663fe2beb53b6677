/*
 * Checks grid and level input and writes it into an Excel workbook through ClosedXML.
 * ValidateInputs returns a result record instead of throwing. ExportWorkbook then adds five
 * worksheets in a fixed order, one per private static writer, and saves the workbook to the given
 * path. The writers share no state, and each fills its own sheet with a title in row 1, headers in
 * row 2 and data from row 4. Export does not call ValidateInputs itself, yet the story and
 * drawing-section writers need at least one level, and story heights assume strictly rising
 * elevations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ClosedXML.Excel;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.Services;

public class BuilderReportService
{
    /// <summary>
    /// Cycled by story index in WriteStoriesSheet, so the eleventh story from the top (index 10,
    /// and 10 % 10 = 0) reuses Red.
    /// </summary>
    private static readonly string[] StoryColors = ["Red", "Blue", "Green", "Cyan", "Magenta", "Yellow", "Orange", "Purple", "Black", "Gray"];

    /// <summary>
    /// Outcome of ValidateInputs: Message is empty when IsValid is true and otherwise holds the
    /// text of the first check that failed.
    /// </summary>
    public record ValidationResult(bool IsValid, string Message);

    /// <summary>
    /// Runs its checks in a fixed order and returns at the first failure, so one call reports only
    /// one problem. The order is empty X grids, empty Y grids, fewer than two levels, blank X grid
    /// ids, blank Y grid ids, blank level names, then repeated elevations.
    /// </summary>
    public ValidationResult ValidateInputs(
                                                                    IReadOnlyList<BuilderGrid> xGrids,
                                                                    IReadOnlyList<BuilderGrid> yGrids,
                                                                    IReadOnlyList<BuilderLevel> levels)
    {
        if (xGrids.Count == 0)
            return new ValidationResult(false, StringLookup.Resolve(ConstantTables.ByteBlock273.Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
        if (yGrids.Count == 0)
            return new ValidationResult(false, StringLookup.Resolve(ConstantTables.ByteBlock283.Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
        // Two levels are the minimum because stories are built from the gaps between consecutive
        // levels, and the lowest level only serves as the base.
        if (levels.Count < 2)
            return new ValidationResult(false, StringLookup.Resolve(ConstantTables.ByteBlock293.Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));

        // X grid ids are checked before Y grid ids, so when both lists have a blank id only the X
        // message is returned.
        var invalidGridIds = xGrids.Any(g => string.IsNullOrWhiteSpace(g.GridId));

        if (invalidGridIds)
            return new ValidationResult(false, StringLookup.Resolve(ConstantTables.ByteBlock303.Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
        if (yGrids.Any(g => string.IsNullOrWhiteSpace(g.GridId)))
            return new ValidationResult(false, StringLookup.Resolve(ConstantTables.ByteBlock313.Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
        if (levels.Any(l => string.IsNullOrWhiteSpace(l.Name)))
            return new ValidationResult(false, StringLookup.Resolve(ConstantTables.ByteBlock323.Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));

        // After sorting, a gap of zero or less between neighbours can only come from a repeated
        // elevation. For elevations 0, 3000, 3000 the second pair gives 0, and the message names
        // both levels, the earlier one in sorted order first.
        var ordered = levels.OrderBy(l => l.Elevation).ToList();
        for (var i = 1; i < ordered.Count; i++)
        {
            if (ordered[i].Elevation - ordered[i - 1].Elevation <= 0)
            {
                return new ValidationResult(false,
                    $"{StringLookup.Resolve(ConstantTables.ByteBlock333.Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{ordered[i - 1].Name}" +
                    $"{StringLookup.Resolve(ConstantTables.ByteBlock343.Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{ordered[i].Name}" +
                    $"{StringLookup.Resolve(ConstantTables.ByteBlock353.Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}");
            }
        }

        return new ValidationResult(true, string.Empty);
    }

    public void ExportWorkbook(
                                IReadOnlyList<BuilderGrid> xGrids,
                                IReadOnlyList<BuilderGrid> yGrids,
                                IReadOnlyList<BuilderLevel> levels,
                                string outputPath)
    {
        // The using declaration disposes the workbook when the method returns, after SaveAs has
        // written the file.
        using var workbook = new XLWorkbook();
        // Sheets appear in the workbook in the order of these calls.
        WriteModelInfoSheet(workbook);
        WriteGridSheet(workbook, xGrids, yGrids);
        WriteStoryDataSheet(workbook);
        WriteStoriesSheet(workbook, levels);
        WriteDrawingSectionsSheet(workbook, levels);
        workbook.SaveAs(outputPath);
    }

    private static void WriteModelInfoSheet(XLWorkbook workbook)
    {
        var ws = workbook.Worksheets.Add(StringLookup.Resolve(ConstantTables.ByteBlock363.Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
        ws.Cell(1, 1).Value = StringLookup.Resolve(ConstantTables.ByteBlock373.Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix);

        ws.Cell(2, 1).Value = "StoryDefinitions";
        ws.Cell(2, 2).Value = "Top";
        ws.Cell(2, 3).Value = "Simple";
        ws.Cell(2, 4).Value = "Custom";
        ws.Cell(2, 5).Value = "Height";
        ws.Cell(2, 6).Value = "IsMaster";
        ws.Cell(2, 7).Value = "SimilarTo";
        ws.Cell(2, 8).Value = "SpliceAbove";
        ws.Cell(2, 9).Value = "SpliceHeight";
        
        // Row 3 holds fixed entries under some of the header columns. These cells are set out of
        // column order, which does not change the result.
        ws.Cell(3, 4).Value = "Stories - Custom";
        ws.Cell(3, 3).Value = "Stories - Simple";
        ws.Cell(3, 5).Value = StringLookup.Resolve(ConstantTables.ByteBlock493.Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix);
        ws.Cell(3, 7).Value = "Yes";

        ws.Cell(4, 1).Value = "Story4";
        ws.Cell(4, 2).Value = "Yes";
        ws.Cell(4, 3).Value = 0;
        ws.Cell(4, 4).Value = 0;
        ws.Cell(4, 5).Value = 0;
        ws.Cell(4, 6).Value = "Yes";
        ws.Cell(4, 7).Value = 750;
        ws.Cell(4, 8).Value = "No";
        // A new lower-case GUID is made on every export, so exports of identical input still
        // differ in this cell.
        ws.Cell(4, 9).Value = Guid.NewGuid().ToString().ToLowerInvariant();
    }

    private static void WriteGridSheet(XLWorkbook workbook, IReadOnlyList<BuilderGrid> xGrids, IReadOnlyList<BuilderGrid> yGrids)
    {
        var ws = workbook.Worksheets.Add(StringLookup.Resolve(ConstantTables.ByteBlock553.Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
        ws.Cell(1, 1).Value = StringLookup.Resolve(ConstantTables.ByteBlock563.Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix);
        ws.Cell(2, 1).Value = "DefaultGridSystem";
        ws.Cell(2, 2).Value = "StartAt";
        ws.Cell(2, 3).Value = "GridID";
        ws.Cell(2, 4).Value = "PositionX";
        ws.Cell(2, 5).Value = "Position Y";
        ws.Cell(2, 6).Value = "BubbleLocation";
        ws.Cell(3, 4).Value = StringLookup.Resolve(ConstantTables.ByteBlock633.Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix);

        // X grids fill rows from 4 downward and Y grids continue directly below them. For example,
        // 3 X grids and 2 Y grids occupy rows 4 to 6 and 7 to 8.
        var row = 4;
        foreach (var grid in xGrids)
        {
            ws.Cell(row, 1).Value = "DefaultGridSystem";
            ws.Cell(row, 2).Value = "X";
            ws.Cell(row, 3).Value = grid.GridId;
            // Each grid's Position goes in column 4 whether it is an X or a Y grid, and column 2
            // tells the two axes apart.
            ws.Cell(row, 4).Value = grid.Position;
            ws.Cell(row, 5).Value = StringLookup.Resolve(ConstantTables.ByteBlock663.Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix);
            ws.Cell(row, 6).Value = "L";
            row++;
        }

        foreach (var grid in yGrids)
        {
            ws.Cell(row, 1).Value = "DefaultGridSystem";
            ws.Cell(row, 2).Value = "Y";
            ws.Cell(row, 3).Value = grid.GridId;
            ws.Cell(row, 4).Value = grid.Position;
            ws.Cell(row, 5).Value = StringLookup.Resolve(ConstantTables.DataBlock025.Bytes02, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix);
            ws.Cell(row, 6).Value = "L";
            row++;
        }
    }

    private static void WriteStoryDataSheet(XLWorkbook workbook)
    {
        var ws = workbook.Worksheets.Add(StringLookup.Resolve(ConstantTables.DataBlock045.Bytes04, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
        ws.Cell(1, 1).Value = StringLookup.Resolve(ConstantTables.DataBlock055.Bytes05, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix);
        ws.Cell(2, 1).Value = "Name";
        ws.Cell(2, 2).Value = "Height";
        ws.Cell(2, 3).Value = "IsMaster";
        ws.Cell(2, 4).Value = "ReplicateType";
        ws.Cell(2, 5).Value = "FloorMass";
        ws.Cell(2, 6).Value = "FloorWeight";
        ws.Cell(2, 7).Value = "FloorStiffness";
        ws.Cell(2, 8).Value = "FloorDisplaceRatio";
        ws.Cell(2, 9).Value = "DiaphragmCM";
        ws.Cell(2, 10).Value = "ExtraEccentricity";
        ws.Cell(2, 11).Value = "EnableStoryForces";
        ws.Cell(2, 12).Value = "AllowNotes";

        // Row 4 is written entirely from resolved text and does not depend on the input, and row 3
        // is left empty.
        ws.Cell(4, 1).Value = StringLookup.Resolve(ConstantTables.DataBlock185.Bytes18, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix);
        ws.Cell(4, 2).Value = StringLookup.Resolve(ConstantTables.DataBlock195.Bytes19, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix);
        ws.Cell(4, 3).Value = StringLookup.Resolve(ConstantTables.DataBlock205.Bytes20, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix);
        ws.Cell(4, 4).Value = StringLookup.Resolve(ConstantTables.DataBlock215.Bytes21, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix);
        ws.Cell(4, 5).Value = StringLookup.Resolve(ConstantTables.DataBlock225.Bytes22, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix);
        ws.Cell(4, 6).Value = StringLookup.Resolve(ConstantTables.DataBlock235.Bytes23, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix);
        ws.Cell(4, 7).Value = StringLookup.Resolve(ConstantTables.DataBlock245.Bytes24, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix);
        ws.Cell(4, 8).Value = StringLookup.Resolve(ConstantTables.DataBlock255.Bytes25, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix);
        ws.Cell(4, 9).Value = StringLookup.Resolve(ConstantTables.DataBlock265.Bytes26, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix);
        ws.Cell(4, 10).Value = StringLookup.Resolve(ConstantTables.DataBlock275.Bytes27, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix);
        ws.Cell(4, 11).Value = StringLookup.Resolve(ConstantTables.DataBlock285.Bytes28, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix);
        ws.Cell(4, 12).Value = StringLookup.Resolve(ConstantTables.DataBlock295.Bytes29, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix);
    }

    private static void WriteStoriesSheet(XLWorkbook workbook, IReadOnlyList<BuilderLevel> levels)
    {
        var ws = workbook.Worksheets.Add(StringLookup.Resolve(ConstantTables.DataBlock305.Bytes30, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
        ws.Cell(1, 1).Value = StringLookup.Resolve(ConstantTables.DataBlock315.Bytes31, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix);
        ws.Cell(2, 1).Value = "Name";
        ws.Cell(2, 2).Value = "Height";
        ws.Cell(2, 3).Value = "Color";
        ws.Cell(2, 4).Value = "Elevation";
        ws.Cell(2, 5).Value = "Splice";
        ws.Cell(2, 6).Value = "GUID";
        ws.Cell(2, 7).Value = StringLookup.Resolve(ConstantTables.DataBlock385.Bytes38, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix);
        ws.Cell(3, 2).Value = "mm";

        // Levels are sorted by elevation, the base is dropped, and the rest are reversed so the
        // highest story is written first, at row 4. For elevations 0, 3000 and 6500, row 4 gets
        // the 6500 level with height 3500 and Red, and row 5 gets the 3000 level with height 3000
        // and Blue. The base level gets no row.
        var ordered = levels.OrderBy(l => l.Elevation).ToList();
        var reversedAboveBase = ordered.Skip(1).ToList().AsEnumerable().Reverse().ToList();
        var row = 4;
        for (var i = 0; i < reversedAboveBase.Count; i++)
        {
            var level = reversedAboveBase[i];
            // Height is measured down to the next lower level in sorted order. Once ValidateInputs
            // has passed, elevations rise strictly, so sourceIndex is at least 1 and each height
            // is positive.
            var sourceIndex = ordered.IndexOf(level);
            var height = level.Elevation - ordered[sourceIndex - 1].Elevation;
            // The color is chosen by the story's position counted from the top, not by its
            // elevation.
            var color = StoryColors[i % StoryColors.Length];
            ws.Cell(row, 1).Value = level.Name;
            // Rounding to six decimals trims floating-point residue left by the subtraction, for
            // example a gap that comes out a tiny fraction off a whole number.
            ws.Cell(row, 2).Value = Math.Round(height, 6);
            ws.Cell(row, 3).Value = color;
            ws.Cell(row, 4).Value = StringLookup.Resolve(ConstantTables.DataBlock415.Bytes41, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix);
            ws.Cell(row, 5).Value = StringLookup.Resolve(ConstantTables.DataBlock425.Bytes42, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix);
            ws.Cell(row, 6).Value = StringLookup.Resolve(ConstantTables.DataBlock405.Bytes40, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix);
            // Each story row gets its own new GUID on every export.
            ws.Cell(row, 7).Value = Guid.NewGuid().ToString().ToLowerInvariant();
            row++;
        }
    }

    private static void WriteDrawingSectionsSheet(XLWorkbook workbook, IReadOnlyList<BuilderLevel> levels)
    {
        var ws = workbook.Worksheets.Add(StringLookup.Resolve(ConstantTables.DataBlock435.Bytes43, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
        ws.Cell(1, 1).Value = StringLookup.Resolve(ConstantTables.DataBlock445.Bytes44, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix);
        ws.Cell(2, 1).Value = "Name";
        ws.Cell(2, 2).Value = "CutByStory";
        ws.Cell(2, 3).Value = "CutByBeams";
        ws.Cell(2, 4).Value = "CutByAreas";
        ws.Cell(2, 5).Value = "CutByLinks";
        ws.Cell(2, 6).Value = "Bypass";
        ws.Cell(2, 7).Value = "CutEndPointLoc";
        ws.Cell(3, 6).Value = "No";

        // First throws InvalidOperationException when levels is empty. OrderBy is stable, so when
        // several levels share the lowest elevation, the one listed first in the input is used.
        var baseLevel = levels.OrderBy(l => l.Elevation).First();
        ws.Cell(4, 1).Value = "DCLim3D";
        ws.Cell(4, 2).Value = "Yes";
        // A new GUID is made here on each export, like the other GUID cells in this workbook.
        ws.Cell(4, 3).Value = Guid.NewGuid().ToString().ToLowerInvariant();
        ws.Cell(4, 4).Value = "Local Axes";
        ws.Cell(4, 5).Value = baseLevel.Name;
        ws.Cell(4, 6).Value = baseLevel.Elevation;
        ws.Cell(4, 7).Value = "Middle";
    }
}
