/*
 * Import records the document's existing levels in a name map, then passes each kind of item
 * through Each, which sorts every item into created, skipped with a reason, or failed. The order
 * of the kinds matters: levels go first, so the columns, beams, walls, slabs, openings and
 * foundations after them can find new levels by name. Plan lengths are converted from the
 * project's unit in Point, while heights come from Level.Elevation and are already in feet.
 * DrawIntoActiveDocument wraps the whole run in one transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;

namespace DorleVan;

/// <summary>
/// Writes a DorleVan Builder project into a Revit document: levels and grids by name (an existing
/// one of the same name is kept and counted as skipped), then the columns, beams and foundations
/// as instances of the loaded family types the project names, the walls, the slabs as floors and
/// the openings as shafts. Runs inside the caller's transaction; each element that cannot be made
/// is skipped with the reason in the report.
/// </summary>
public class BuilderImportWriter
{
    private readonly Document _doc;
    /// <summary>
    /// Keys ignore case, so an item naming "level 1" finds "Level 1". The map starts with the
    /// document's levels and grows as ImportLevel creates levels; a later level of the same name
    /// overwrites an earlier entry.
    /// </summary>
    private readonly Dictionary<string, Level> _levels = new Dictionary<string, Level>(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Set by each Import before any item is converted. Feet, and so Point, read it.
    /// </summary>
    private ForgeTypeId _unit;
    private BuilderImportReport _report;

    public BuilderImportWriter(Document doc) { _doc = doc; }

    /// <summary>The bridge's drawing: the package goes into the active document in one transaction.</summary>
    public static BuilderImportReport DrawIntoActiveDocument(BuilderImportData data)
    {
        // With no UI document or no open document, the report carries one error and no transaction
        // is started.
        Document doc = RevitContext.UIDocument?.Document;
        if (doc == null)
        {
            var none = new BuilderImportReport();
            none.Errors.Add("No Revit document is open to draw the Builder project in.");
            return none;
        }
        // Commit follows Import whatever was skipped. Each catches failures item by item, so one
        // bad element does not undo the rest.
        using var transaction = new Transaction(doc, "DorleVan: draw Builder project");
        transaction.Start();
        BuilderImportReport report = new BuilderImportWriter(doc).Import(data);
        transaction.Commit();
        return report;
    }

    public BuilderImportReport Import(BuilderImportData data)
    {
        _report = new BuilderImportReport();
        // Must come before the levels, because ImportLevel converts elevations through Feet.
        _unit = BuilderUnits.Of(data);
        foreach (Level level in new LevelCollector(_doc).GetLevels())
            _levels[level.Name] = level;

        // Walls and retaining walls share ImportWall but keep separate counters.
        Each(data.Levels, "level", ImportLevel, () => _report.LevelsCreated++, () => _report.LevelsSkipped++);
        Each(data.Grids, "grid", ImportGrid, () => _report.GridsCreated++, () => _report.GridsSkipped++);
        Each(data.Elements?.Columns, "column", ImportColumn, () => _report.ColumnsCreated++, () => _report.ColumnsSkipped++);
        Each(data.Elements?.Beams, "beam", ImportBeam, () => _report.BeamsCreated++, () => _report.BeamsSkipped++);
        Each(data.Walls, "wall", ImportWall, () => _report.WallsCreated++, () => _report.WallsSkipped++);
        Each(data.RetainingWalls, "retaining wall", ImportWall, () => _report.RetainingWallsCreated++, () => _report.RetainingWallsSkipped++);
        Each(data.Slabs, "slab", ImportSlab, () => _report.SlabsCreated++, () => _report.SlabsSkipped++);
        Each(data.Openings, "opening", ImportOpening, () => _report.OpeningsCreated++, () => _report.OpeningsSkipped++);
        Each(data.Foundations, "foundation", ImportFoundation, () => _report.FoundationsCreated++, () => _report.FoundationsSkipped++);
        return _report;
    }

    /// <summary>
    /// Runs the import of each item: it returns null when the item was made, else why it was
    /// skipped (a warning); an exception is an error and skips the item too.
    /// </summary>
    private void Each(List<BuilderImportItem> items, string kind, Func<BuilderImportItem, string> import, Action created, Action skipped)
    {
        // A missing list counts as empty, so a file without that kind adds nothing to the report.
        foreach (BuilderImportItem item in items ?? new List<BuilderImportItem>())
        {
            // The name is preferred and the id used only when the name is null, e.g. "column C1".
            string label = $"{kind} {item.Name ?? item.Id}";
            try
            {
                string reason = import(item);
                // The reason has three meanings: null means made, an empty string means skipped
                // silently (an existing level or grid), and any other text means skipped with a
                // warning.
                if (reason == null)
                {
                    created();
                    continue;
                }
                if (reason.Length > 0) _report.Warnings.Add($"{label}: {reason}");
            }
            catch (Exception ex)
            {
                _report.Errors.Add($"{label}: {ex.Message}");
            }
            // Reached both after a returned reason and after a caught exception.
            skipped();
        }
    }

    /// <summary>
    /// For example, with millimetres as the unit, 3000 becomes about 9.84 ft.
    /// </summary>
    private double Feet(double value) => BuilderUnits.ToFeet(value, _unit);

    /// <summary>
    /// The *Mm sizes are always millimetres, whatever the project's unit: 300 becomes about 0.98
    /// ft.
    /// </summary>
    private static double MmToFeet(double mm) => UnitUtils.ConvertToInternalUnits(mm, UnitTypeId.Millimeters);

    /// <summary>
    /// Only x and y are converted. Callers pass z already in feet, either a level's elevation or 0.
    /// </summary>
    private XYZ Point(double x, double y, double z) => new XYZ(Feet(x), Feet(y), z);

    /// <summary>A level that exists already is kept as it is; that is no warning.</summary>
    private string ImportLevel(BuilderImportItem item)
    {
        // The existing level's elevation is not compared with the file's.
        if (_levels.ContainsKey(item.Name)) return string.Empty;
        Level level = Level.Create(_doc, Feet(item.Elevation));
        level.Name = item.Name;
        _levels[item.Name] = level;
        return null;
    }

    /// <summary>An X grid is a line x = offset across Start..End of Y; a Y grid the other way round.</summary>
    private string ImportGrid(BuilderImportItem item)
    {
        // Unlike levels, grid names are matched against the document each time, and case counts.
        bool exists = new FilteredElementCollector(_doc).OfClass(typeof(Grid)).Any(g => g.Name == item.Name);
        if (exists) return string.Empty;
        string axis = (item.Axis ?? string.Empty).Trim().ToUpperInvariant();
        // With Offset 0, Start 0 and End 12000 mm, an X grid runs from (0, 0) to (0, about 39.4
        // ft). If Start equals End, the line has no length, CreateBound throws, and Each records
        // an error.
        Line line = axis == "X" ? Line.CreateBound(Point(item.Offset, item.Start, 0), Point(item.Offset, item.End, 0))
            : axis == "Y" ? Line.CreateBound(Point(item.Start, item.Offset, 0), Point(item.End, item.Offset, 0))
            : null;
        if (line == null) return $"the grid's axis \"{item.Axis}\" is neither X nor Y";
        Grid.Create(_doc, line).Name = item.Name;
        return null;
    }

    private string ImportColumn(BuilderImportItem item)
    {
        if (!TryLevel(item.BaseLevel, out Level baseLevel, out string missing)) return missing;
        FamilySymbol symbol = Symbol(BuiltInCategory.OST_StructuralColumns, item);
        if (symbol == null) return NoType(item);
        FamilyInstance column = _doc.Create.NewFamilyInstance(Point(item.X, item.Y, baseLevel.Elevation), symbol, baseLevel, StructuralType.Column);
        // A top level that is absent or unknown leaves the column at its default top, without a
        // warning.
        if (TryLevel(item.TopLevel, out Level top, out _))
            column.get_Parameter(BuiltInParameter.FAMILY_TOP_LEVEL_PARAM)?.Set(top.Id);
        return null;
    }

    private string ImportBeam(BuilderImportItem item)
    {
        if (!TryLevel(item.Level, out Level level, out string missing)) return missing;
        FamilySymbol symbol = Symbol(BuiltInCategory.OST_StructuralFraming, item);
        if (symbol == null) return NoType(item);
        Line axis = Line.CreateBound(Point(item.StartX, item.StartY, level.Elevation), Point(item.EndX, item.EndY, level.Elevation));
        FamilyInstance beam = _doc.Create.NewFamilyInstance(axis, symbol, level, StructuralType.Beam);
        // The size parameters are set only when the family has parameters of the names in
        // AppSettings.
        beam.LookupParameter(AppSettings.BeamWidthParameterName)?.Set(MmToFeet(item.WidthMm));
        beam.LookupParameter(AppSettings.BeamHeightParameterName)?.Set(MmToFeet(item.DepthMm));
        return null;
    }

    private string ImportWall(BuilderImportItem item)
    {
        if (!TryLevel(item.BaseLevel, out Level baseLevel, out string missing)) return missing;
        Line axis = Line.CreateBound(Point(item.StartX, item.StartY, baseLevel.Elevation), Point(item.EndX, item.EndY, baseLevel.Elevation));
        // The wall is structural and uses the document's default wall type. The file's type name
        // is not read.
        Wall wall = Wall.Create(_doc, axis, baseLevel.Id, true);
        if (TryLevel(item.TopLevel, out Level top, out _))
            wall.get_Parameter(BuiltInParameter.WALL_HEIGHT_TYPE)?.Set(top.Id);
        return null;
    }

    private string ImportSlab(BuilderImportItem item)
    {
        if (!TryLevel(item.Level, out Level level, out string missing)) return missing;
        if (!TryOutline(item, level.Elevation, out CurveLoop outline, out string bad)) return bad;
        // Ordering by the match puts the type of the item's name first. Otherwise the first floor
        // type is taken, without a warning.
        FloorType type = new FilteredElementCollector(_doc).OfClass(typeof(FloorType)).Cast<FloorType>()
            .OrderByDescending(t => t.Name == item.TypeName).FirstOrDefault();
        if (type == null) return "the project has no floor type";
        Floor.Create(_doc, new List<CurveLoop> { outline }, type.Id, level.Id);
        return null;
    }

    private string ImportOpening(BuilderImportItem item)
    {
        if (!TryLevel(item.Level, out Level level, out string missing)) return missing;
        if (!TryOutline(item, level.Elevation, out CurveLoop outline, out string bad)) return bad;
        // The shaft runs up to the first level LevelCollector yields above this one. With no such
        // level, it stays within its own level.
        Level top = new LevelCollector(_doc).GetLevels().FirstOrDefault(l => l.Elevation > level.Elevation) ?? level;
        var profile = new CurveArray();
        foreach (Curve edge in outline) profile.Append(edge);
        _doc.Create.NewOpening(level, top, profile);
        return null;
    }

    private string ImportFoundation(BuilderImportItem item)
    {
        // Level is preferred, and BaseLevel is used when Level is null.
        if (!TryLevel(item.Level ?? item.BaseLevel, out Level level, out string missing)) return missing;
        FamilySymbol symbol = Symbol(BuiltInCategory.OST_StructuralFoundation, item);
        if (symbol == null) return NoType(item);
        _doc.Create.NewFamilyInstance(Point(item.CenterX, item.CenterY, level.Elevation), symbol, level, StructuralType.Footing);
        return null;
    }

    private bool TryLevel(string name, out Level level, out string missing)
    {
        level = null;
        // The message is filled in before the lookup; callers read it only when this returns
        // false. A null name fails without a lookup.
        missing = $"its level \"{name}\" is not in the project";
        return name != null && _levels.TryGetValue(name, out level);
    }

    private bool TryOutline(BuilderImportItem item, double z, out CurveLoop outline, out string bad)
    {
        outline = null;
        bad = "its outline has fewer than three points";
        var points = (item.BoundaryPoints ?? new List<BuilderImportPoint>()).Select(p => Point(p.X, p.Y, z)).ToList();
        if (points.Count < 3) return false;
        // The modulo closes the loop: four points give edges 0–1, 1–2, 2–3 and 3–0. Two equal
        // points in a row make CreateBound throw.
        outline = CurveLoop.Create(points.Select((p, i) => (Curve)Line.CreateBound(p, points[(i + 1) % points.Count])).ToList());
        return true;
    }

    /// <summary>The loaded type of the item's family and type names, else any loaded type of the type name; activated for use.</summary>
    private FamilySymbol Symbol(BuiltInCategory category, BuilderImportItem item)
    {
        // The type name must match exactly. A family-name match is preferred among the results,
        // and otherwise any family with that type name is used.
        List<FamilySymbol> symbols = new FilteredElementCollector(_doc).OfClass(typeof(FamilySymbol)).OfCategory(category)
            .Cast<FamilySymbol>().Where(s => s.Name == item.TypeName).ToList();
        FamilySymbol symbol = symbols.FirstOrDefault(s => s.FamilyName == item.FamilyName) ?? symbols.FirstOrDefault();
        // Revit needs a family type to be active before instances of it are placed.
        if (symbol != null && !symbol.IsActive) symbol.Activate();
        return symbol;
    }

    private static string NoType(BuilderImportItem item) => $"no loaded family type \"{item.FamilyName}: {item.TypeName}\"";
}
