/*
 * Builds an ETABS import workbook from the builder model, converting columns, beams, slabs,
 * openings, walls, retaining walls and raft foundations into joints, frame objects, area objects
 * and section definitions. Every element is validated and expanded one story span at a time, with
 * joint ids and section names gathered in one shared EtabsModel context. Sheet writers then fill a
 * workbook opened from an embedded template, so the write calls must follow the element loops that
 * fill that context. Problems are collected as warnings rather than thrown, and the workbook is
 * saved to filePath with a summary of counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ClosedXML.Excel;
using DorleVan.Builder.Elements.Beams;
using DorleVan.Builder.Elements.Columns;
using DorleVan.Builder.Elements.Slabs;
using DorleVan.Builder.Geometry.Helpers;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.Services;

/// <summary>ETABS: Excel .xlsx — Story Data, Grid Lines, Joints, Frame/Area connectivity.</summary>
public static partial class EtabsExporter
{
    public static ExportResult ExportToWorkbook(
        string defaultFcModelKey,
        IReadOnlyList<BuilderGrid> gridsX,
        IReadOnlyList<BuilderGrid> gridsY,
        IReadOnlyList<BuilderLevel> levels,
        IEnumerable<ColumnElement> columns,
        IEnumerable<BeamElement> beams,
        IEnumerable<StructureWall> walls,
        IEnumerable<RetainingWallElement> retainingWalls,
        IReadOnlyDictionary<string, List<SlabElement>> slabs,
        IReadOnlyDictionary<string, List<FoundationElement>> foundations,
        IReadOnlyList<ConcreteMaterial> concreteMaterials,
        string filePath,
        bool exportSlabLoads = false,
        IReadOnlyDictionary<string, List<SlabOpening>>? slabOpenings = null,
        IReadOnlyList<SlabUsageDefinition>? slabUsages = null,
        IReadOnlyList<UsageLoadPatternMapping>? usageLoadMappings = null,
        IReadOnlyList<LoadPatternDefinition>? loadPatterns = null,
        IReadOnlyList<RebarSize>? rebarSizes = null,
        IReadOnlyList<RebarMaterial>? rebarMaterials = null,
        IReadOnlyList<SteelMaterial>? steelMaterials = null,
        IReadOnlyList<ElementTypeMaterialSettings>? elementMaterialSettings = null,
        IReadOnlySet<string>? exportedCategories = null,
        PropertyModifierSettings? modifiers = null)
    {
        // The context holds all shared state for one export: the joint list and lookup, the next
        // joint id, the frame, circular and area section lists with their name sets, the story
        // list, and the modifiers that its modifier getters read later.
        var ctx = new EtabsModel { modifiers = modifiers };
        var warnings = new List<string>();
        // Each category gets its concrete material name by passing ResolveConcreteMaterial the
        // category key, the per-element settings and the available concrete materials. These names
        // are passed into every section created below for that category.
        string mFrC  = ResolveConcreteMaterial(elementMaterialSettings, StringLookup.Resolve(ConstantTables.Block16_48.Data16_48, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01), concreteMaterials);
        string mFrBv = ResolveConcreteMaterial(elementMaterialSettings, StringLookup.Resolve(ConstantTables.Block16_49.Data16_49, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01), concreteMaterials);
        string mRc   = ResolveConcreteMaterial(elementMaterialSettings, StringLookup.Resolve(ConstantTables.Block16_50.Data16_50, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01), concreteMaterials);
        string mPt   = ResolveConcreteMaterial(elementMaterialSettings, StringLookup.Resolve(ConstantTables.Block16_51.Data16_51, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01), concreteMaterials);
        string mWR   = ResolveConcreteMaterial(elementMaterialSettings, StringLookup.Resolve(ConstantTables.Block16_52.Data16_52, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01), concreteMaterials);
        string mWC   = ResolveConcreteMaterial(elementMaterialSettings, StringLookup.Resolve(ConstantTables.Block16_53.Data16_53, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01), concreteMaterials);
        string mRw   = ResolveConcreteMaterial(elementMaterialSettings, StringLookup.Resolve(ConstantTables.Block16_54.Data16_54, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01), concreteMaterials);
        string mFnd  = ResolveConcreteMaterial(elementMaterialSettings, StringLookup.Resolve(ConstantTables.Block16_55.Data16_55, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01), concreteMaterials);
        // Rebar material names for column and beam design are resolved the same way. The bool is
        // true for the L variables and false for the S variables, and a null rebar list becomes an
        // empty array.
        string rbrColL  = ResolveRebarMaterial(elementMaterialSettings, StringLookup.Resolve(ConstantTables.Block16_56.Data16_56, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01), true, rebarMaterials ?? Array.Empty<RebarMaterial>());
        string rbrColS  = ResolveRebarMaterial(elementMaterialSettings, StringLookup.Resolve(ConstantTables.Block16_57.Data16_57, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01), false, rebarMaterials ?? Array.Empty<RebarMaterial>());
        string rbrBeamL = ResolveRebarMaterial(elementMaterialSettings, StringLookup.Resolve(ConstantTables.Block16_58.Data16_58, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01), true, rebarMaterials ?? Array.Empty<RebarMaterial>());
        string rbrBeamS = ResolveRebarMaterial(elementMaterialSettings, StringLookup.Resolve(ConstantTables.Block16_59.Data16_59, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01), false, rebarMaterials ?? Array.Empty<RebarMaterial>());

        // Levels are sorted by elevation, and the lowest one becomes the base. levels must not be
        // empty, because indexing [0] on an empty list throws.
        var storiesOrdered = levels.OrderBy(l => l.Elevation).ToList();
        var ptBase = storiesOrdered[0];
        // Story levels exclude the base, so each one marks the top of a span that starts at the
        // level below it.
        ctx.storyLevels = storiesOrdered.Skip(1).ToList();
        // Level names are matched case-insensitively. Two levels whose names differ only by case
        // make ToDictionary throw.
        var levelByName = storiesOrdered.ToDictionary(l => l.Name, l => l, StringComparer.OrdinalIgnoreCase);

        // These fresh collections are filled as a side effect of GetOrAddPoint and the Add*Section
        // calls during the element loops. The section and joint sheets read them only after all
        // elements are processed.
        ctx.ptList      = new();
        ctx.ptDict      = new();
        ctx.nextPtId    = 1;
        ctx.frameSecs   = new();
        ctx.frameSecSet = new();
        ctx.circSecs    = new();
        ctx.circSecSet  = new();
        ctx.areaSecs    = new();
        ctx.areaSecSet  = new();

        // colPts collects only the base joint of each column's first segment, which the base-point
        // and point sheets receive later. colId numbers column segments and continues into the
        // beam numbering, while colSeq gives each exported column one label shared by all its
        // segments.
        var colSegs = new List<ColSeg>();
        var colPts  = new HashSet<int>();
        int colId = 1;
        int colSeq = 0;
        foreach (var col in columns)
        {
            // Only ColumnSystem.Concrete columns are exported, whatever their shape; any
            // other system is skipped with a warning.
            if (col.ColumnSystem != ColumnSystem.Concrete)
                warnings.Add(StringLookup.Resolve(ConstantTables.Block16_60.Data16_60, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) + col.Identity.InternalId
                    + StringLookup.Resolve(ConstantTables.Block32_61.Data32_61, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) + col.ColumnSystem
                    + StringLookup.Resolve(ConstantTables.Block48_62.Data48_62, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
            else if (!levelByName.TryGetValue(col.Identity.LevelId, out var cBase)
                  || !levelByName.TryGetValue(col.LevelSpan.TopLevelId, out var cTop))
                warnings.Add($"Column {col.Identity.InternalId}: skipped — level not found.");
            else
            {
                // secColName is the section name returned by the context. secType is the shape
                // label that the segment carries into the frame sheets.
                string secColName;
                string secType;
                if (col.Geometry.Shape == ColumnShape.Circular)
                {
                    // A diameter of zero or less skips the column. The continue moves on to the
                    // next column, so no segments or points are added for it.
                    double d = col.Geometry.DiameterMm;
                    if (d <= 0) { warnings.Add($"Column {col.Identity.InternalId}: skipped — diameter is 0."); continue; }
                    // The section name appends the diameter truncated to an integer, so 450.7
                    // gives 450. Diameters that differ only in the fraction therefore produce the
                    // same name.
                    secColName = ctx.AddCircularSection(StringLookup.Resolve(ConstantTables.Block16_67.Data16_67, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) + (int)d, d, mFrC);
                    secType    = StringLookup.Resolve(ConstantTables.Block16_68.Data16_68, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
                }
                else
                {
                    // Width and depth must both be positive. The section name appends both as
                    // truncated integers, and the section receives depth and width scaled by
                    // 1/1000, for example 400 becomes 0.4.
                    double w = col.Geometry.WidthMm, h = col.Geometry.DepthMm;
                    if (w <= 0 || h <= 0) { warnings.Add($"Column {col.Identity.InternalId}: skipped — width or depth is 0."); continue; }
                    secColName = ctx.AddFrameSection(
                        StringLookup.Resolve(ConstantTables.Block16_71.Data16_71, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) + (int)w
                            + StringLookup.Resolve(ConstantTables.Block16_72.Bytes01, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) + (int)h,
                        h / 1000.0, w / 1000.0,
                        StringLookup.Resolve(ConstantTables.DataBlock02.Bytes02, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01), mFrC);
                    secType    = StringLookup.Resolve(ConstantTables.DataBlock03.Bytes03, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
                }
                // The local-axis angle is 90 minus the column's rotation. A rotation of 0 gives
                // 90, and a rotation of 30 gives 60.
                double secAngle = 90d - col.Geometry.RotationAngleDegrees;
                colSeq++;
                // Every segment of this column carries the same unique label, built from a
                // resolved prefix and the running column count.
                string unique = StringLookup.Resolve(ConstantTables.DataBlock04.Bytes04, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) + colSeq;
                // Segments end at each level strictly above the column base and up to its top
                // level. The top gets a 0.001 tolerance for floating-point elevations. For levels
                // at 0, 3 and 6 with the base at 0 and the top at 6, this yields 3 and 6, giving
                // two segments.
                var storiesUpToTop = storiesOrdered
                    .Where(l => l.Elevation > cBase.Elevation && l.Elevation <= cTop.Elevation + 0.001)
                    .OrderBy(l => l.Elevation).ToList();

                double curBase = cBase.Elevation;
                string curBaseName = cBase.Name;
                // If the top is at or below the base, storiesUpToTop is empty. The column then
                // adds no segments and records no base joint.
                bool firstSeg = true;
                foreach (var seg in storiesUpToTop)
                {
                    // Both ends are requested through GetOrAddPoint with the story name and
                    // coordinates. Frame and area objects therefore refer only to ids that the
                    // context hands back.
                    int ptI  = ctx.GetOrAddPoint(curBaseName, col.Geometry.X, col.Geometry.Y, curBase);
                    int ptJ  = ctx.GetOrAddPoint(seg.Name,    col.Geometry.X, col.Geometry.Y, seg.Elevation);
                    if (firstSeg) { colPts.Add(ptI); firstSeg = false; }
                    // Each segment stores its length as the elevation difference, for example 6 −
                    // 3 = 3, together with the section, the angle and the shape label.
                    colSegs.Add(new ColSeg(colId++, seg.Name, unique, ptI, ptJ,
                        seg.Elevation - curBase, secColName, secAngle, secType));
                    curBase = seg.Elevation;
                    curBaseName = seg.Name;
                }
            }
        }

        var beamSegs = new List<BeamObj>();
        int beamSeq = 0;
        // Beam ids continue from colId. With three column segments, colId is 4, so the first beam
        // becomes frame 4 and frame ids never overlap.
        int nextFrObj = colId;
        foreach (var b in beams)
        {
            // A beam lies on a single level, so it needs only its own level to resolve.
            if (!levelByName.TryGetValue(b.Identity.LevelId, out var level))
            {
                warnings.Add($"Beam {b.Identity.InternalId}: skipped — level not found.");
                continue;
            }
            // Zero length is tested by exact coordinate equality. Nearly coincident ends still
            // pass this check.
            if (b.Geometry.StartX == b.Geometry.EndX && b.Geometry.StartY == b.Geometry.EndY)
            { warnings.Add($"Beam {b.Identity.InternalId}: skipped — zero length."); continue; }
            if (b.Geometry.WidthMm <= 0 || b.Geometry.DepthMm <= 0)
            { warnings.Add($"Beam {b.Identity.InternalId}: skipped — width or depth is 0."); continue; }

            // Beam sections use the frame material for this category and a name built from
            // truncated width and depth. As with columns, the section gets depth and width scaled
            // by 1/1000.
            string beamSec = ctx.AddFrameSection(
                StringLookup.Resolve(ConstantTables.DataBlock11.Bytes11, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) + (int)b.Geometry.WidthMm
                    + StringLookup.Resolve(ConstantTables.DataBlock12.Bytes12, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) + (int)b.Geometry.DepthMm,
                b.Geometry.DepthMm / 1000.0, b.Geometry.WidthMm / 1000.0,
                StringLookup.Resolve(ConstantTables.DataBlock13.Bytes13, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01), mFrBv);

            beamSeq++;
            string unique = StringLookup.Resolve(ConstantTables.DataBlock14.Bytes14, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) + beamSeq;
            // Both beam ends sit at the level's elevation, so beams framing into a column top at
            // that level can share its joint id.
            int ptI = ctx.GetOrAddPoint(level.Name, b.Geometry.StartX, b.Geometry.StartY, level.Elevation);
            int ptJ = ctx.GetOrAddPoint(level.Name, b.Geometry.EndX,   b.Geometry.EndY,   level.Elevation);
            // Length is the plan distance between the original start and end, so (0,0) to (3,4)
            // gives 5.
            double len = Math.Sqrt(Math.Pow(b.Geometry.EndX - b.Geometry.StartX, 2) + Math.Pow(b.Geometry.EndY - b.Geometry.StartY, 2));
            beamSegs.Add(new BeamObj(nextFrObj++, level.Name, unique, ptI, ptJ, len, beamSec));
        }

        // areaCounter numbers every area object in one shared sequence across slabs, openings,
        // walls, retaining walls and rafts. Each category also keeps its own counter for labels
        // and for the returned totals.
        var areaObjs   = new List<AreaObj>();
        var slabLoads  = new List<SlabLoadEntry>();
        int areaCounter = 1;
        int slbSeq = 0, wallSeq = 0, retSeq = 0, fndSeq = 0;
        // Slabs are grouped by level id. A group whose level is not found is skipped without a
        // warning.
        foreach (var (levelId, list) in slabs)
        {
            if (!levelByName.TryGetValue(levelId, out var slbLvl)) continue;

            foreach (var slb in list)
            {
                var uid = slb.Identity.InternalId;
                // Only triangles and quadrilaterals can be written, because an area object has
                // four joint slots. Polygons with fewer than 3 or more than 4 points are skipped
                // with a warning.
                if (slb.Geometry.Points.Count < 3) { warnings.Add("Slab " + uid + StringLookup.Resolve(ConstantTables.DataBlock16.Bytes16, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)); continue; }
                if (slb.Geometry.Points.Count > 4) { warnings.Add("Slab " + uid + StringLookup.Resolve(ConstantTables.DataBlock18.Bytes18, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)); continue; }

                // PT slabs take the mPt material and their own name prefix and type label. All
                // other structural types take mRc. The thickness appears in the name truncated and
                // in the section scaled by 1/1000.
                string secName = slb.Geometry.StructuralType == SlabStructuralType.PT
                    ? ctx.AddAreaSection(StringLookup.Resolve(ConstantTables.DataBlock19.Bytes19, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) + (int)slb.Geometry.ThicknessMm,
                        StringLookup.Resolve(ConstantTables.DataBlock20.Bytes20, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01), slb.Geometry.ThicknessMm / 1000.0, mPt)
                    : ctx.AddAreaSection(StringLookup.Resolve(ConstantTables.DataBlock21.Bytes21, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) + (int)slb.Geometry.ThicknessMm,
                        StringLookup.Resolve(ConstantTables.DataBlock22.Bytes22, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01), slb.Geometry.ThicknessMm / 1000.0, mRc);
                slbSeq++; string unique = StringLookup.Resolve(ConstantTables.DataBlock23.Bytes23, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) + slbSeq;
                var pts = slb.Geometry.Points;
                // Each vertex becomes a joint on the slab's level, in the polygon's own order.
                var ptIds = pts.Select(p => ctx.GetOrAddPoint(slbLvl.Name, p.X, p.Y, slbLvl.Elevation)).ToList();
                // For a triangle, the fourth joint slot is filled with 0.
                int pt4 = ptIds.Count == 4 ? ptIds[3] : 0;
                areaObjs.Add(new AreaObj(areaCounter++, slbLvl.Name, unique,
                    ptIds[0], ptIds[1], ptIds[2], pt4,
                    Perimeter2(slb.Geometry.Points),
                    PolygonArea(slb.Geometry.Points),
                    secName, StringLookup.Resolve(ConstantTables.DataBlock24.Bytes24, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01), true));

                // The area object is added before the load checks. A slab whose usage cannot be
                // resolved still exports its geometry and loses only its load entry.
                if (exportSlabLoads)
                {
                    // A null usage name falls back to a resolved default. If the resulting name is
                    // blank or whitespace, the slab gets a warning and no load.
                    string uname = slb.Geometry.UsageName ?? StringLookup.Resolve(ConstantTables.DataBlock25.Bytes25, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
                    if (string.IsNullOrWhiteSpace(uname))
                    {
                        warnings.Add(StringLookup.Resolve(ConstantTables.DataBlock26.Bytes26, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) + unique
                            + StringLookup.Resolve(ConstantTables.DataBlock27.Bytes27, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) + slbLvl.Name
                            + StringLookup.Resolve(ConstantTables.DataBlock28.Bytes28, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
                        continue;
                    }
                    // The usage is found by exact, case-sensitive name, and the first match wins.
                    // A null slabUsages list gives null here and also produces a warning.
                    var usageDef = slabUsages?.FirstOrDefault(u => u.Name == uname);
                    if (usageDef is null)
                    {
                        warnings.Add(StringLookup.Resolve(ConstantTables.DataBlock29.Bytes29, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) + unique
                            + StringLookup.Resolve(ConstantTables.DataBlock30.Bytes30, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) + uname
                            + StringLookup.Resolve(ConstantTables.DataBlock31.Bytes31, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
                        continue;
                    }
                    // areaCounter − 1 is the id just given to this slab's area object. If the slab
                    // became area 5, the counter is now 6 and the load refers to 5.
                    slabLoads.Add(new SlabLoadEntry(slbLvl.Name, unique, (areaCounter - 1).ToString(),
                        usageDef.TotalSdlKNPerM2, usageDef.LiveLoadKNPerM2,
                        string.IsNullOrEmpty(usageDef.SuperDeadLoadPatternName) ? StringLookup.Resolve(ConstantTables.DataBlock32.Bytes32, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) : usageDef.SuperDeadLoadPatternName,
                        string.IsNullOrEmpty(usageDef.LiveLoadPatternName) ? StringLookup.Resolve(ConstantTables.DataBlock33.Bytes33, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) : usageDef.LiveLoadPatternName));
                }
            }
        }

        // Slab openings
        if (slabOpenings is not null)
        {
            // Opening groups are walked without using their keys. Each opening itself decides
            // which stories it spans.
            foreach (var (_, openings) in slabOpenings)
            {
                foreach (var op in openings)
                {
                    // The same 3-to-4 point limit as slabs applies, and the warning includes the
                    // actual point count.
                    if (op.Points.Count < 3 || op.Points.Count > 4)
                    {
                        warnings.Add(StringLookup.Resolve(ConstantTables.DataBlock34.Bytes34, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) + op.Id
                            + StringLookup.Resolve(ConstantTables.DataBlock35.Bytes35, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) + op.Points.Count
                            + StringLookup.Resolve(ConstantTables.DataBlock36.Bytes36, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
                        continue;
                    }
                    // GetStoryRange can return several stories. One area object is then added per
                    // story, each with its own id and joints.
                    foreach (var opStory in ctx.GetStoryRange(op))
                    {
                        var ptIds = op.Points.Select(p => ctx.GetOrAddPoint(opStory.Name, p.X, p.Y, opStory.Elevation)).ToList();
                        int pt4 = ptIds.Count == 4 ? ptIds[3] : 0;
                        // The label is built from the id just assigned, so an opening stored as
                        // area 12 is labelled O-12. The final false flag differs from the true
                        // used for slabs and rafts.
                        areaObjs.Add(new AreaObj(areaCounter++, opStory.Name, $"O-{areaCounter-1}",
                            ptIds[0], ptIds[1], ptIds[2], pt4,
                            Perimeter2(op.Points), PolygonArea(op.Points),
                            StringLookup.Resolve(ConstantTables.DataBlock38.Bytes38, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01),
                            StringLookup.Resolve(ConstantTables.DataBlock39.Bytes39, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01), false));
                    }
                }
            }
        }

        // Walls and retaining walls are gathered into one list so AdjustWalls can treat them
        // together. Entries with no thickness or an unknown level are left out here without a
        // warning, and the passes below report them.
        var wallSegs  = new List<WallJoinGeometry.WallSeg>();
        foreach (var w in walls)
        {
            if (w.ThicknessMm <= 0) continue;
            if (!levelByName.TryGetValue(w.BaseLevelName, out var wBot) || !levelByName.TryGetValue(w.TopLevelName, out var wTop)) continue;
            wallSegs.Add(new WallJoinGeometry.WallSeg(w.Id, w.StartX, w.StartY, w.EndX, w.EndY, w.ThicknessMm, wBot.Elevation, wTop.Elevation));
        }
        foreach (var rw in retainingWalls)
        {
            if (rw.ThicknessMm <= 0) continue;
            if (!levelByName.TryGetValue(rw.BaseLevelName, out var rwBot) || !levelByName.TryGetValue(rw.TopLevelName, out var rwTop)) continue;
            wallSegs.Add(new WallJoinGeometry.WallSeg(rw.Id, rw.StartX, rw.StartY, rw.EndX, rw.EndY, rw.ThicknessMm, rwBot.Elevation, rwTop.Elevation));
        }

        // AdjustWalls returns adjusted plan lines keyed by wall Id, along with its own warnings,
        // which are merged into the export's warnings.
        var join = WallJoinGeometry.AdjustWalls(wallSegs);
        warnings.AddRange(join.Warnings);
        var adjLines = join.Adjusted;

        // The three checks are ordered level, thickness, then length, and each failure adds a
        // warning and skips the wall.
        foreach (var w in walls)
        {
            string secName; double wallLen;
            if (!levelByName.TryGetValue(w.BaseLevelName, out var wBase) || !levelByName.TryGetValue(w.TopLevelName, out var wTop))
            { warnings.Add("Wall " + w.Id + ": level not found — skipped."); continue; }
            if (w.ThicknessMm <= 0) { warnings.Add("Wall " + w.Id + ": thickness is 0 — skipped."); continue; }
            if (w.StartX == w.EndX && w.StartY == w.EndY) { warnings.Add("Wall " + w.Id + ": zero length — skipped."); continue; }

            double ax = w.StartX, ay = w.StartY, bx = w.EndX, by = w.EndY;
            // When the join step produced a line for this Id, its endpoints replace the wall's
            // own. Otherwise the raw start and end are used.
            if (adjLines.TryGetValue(w.Id, out var line)) { ax = line.Ax; ay = line.Ay; bx = line.Bx; by = line.By; }

            // Core walls take the mWC material and their own name prefix and type label. Every
            // other drawing type takes mWR.
            secName = w.WallDrawingType == WallDrawingType.CoreWall
                ? ctx.AddAreaSection(StringLookup.Resolve(ConstantTables.DataBlock48.Bytes48, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) + (int)w.ThicknessMm,
                    StringLookup.Resolve(ConstantTables.DataBlock49.Bytes49, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01), w.ThicknessMm / 1000.0, mWC)
                : ctx.AddAreaSection(StringLookup.Resolve(ConstantTables.DataBlock46.Bytes46, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) + (int)w.ThicknessMm,
                    StringLookup.Resolve(ConstantTables.DataBlock47.Bytes47, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01), w.ThicknessMm / 1000.0, mWR);
            // Panel length is measured on the possibly adjusted line, so it can differ from the
            // wall's drawn length.
            wallLen = Math.Sqrt(Math.Pow(bx - ax, 2) + Math.Pow(by - ay, 2));

            // The wall is cut at every level above its base up to its top, with the same 0.001
            // tolerance used for columns.
            var story = storiesOrdered.Where(l => l.Elevation > wBase.Elevation
                    && l.Elevation <= wTop.Elevation + 0.001)
                .OrderBy(l => l.Elevation).ToList();

            double secBot = wBase.Elevation;
            string botLvlName = wBase.Name;
            foreach (var seg in story)
            {
                // wallSeq counts panels, not walls. A wall spanning three stories adds three to
                // the returned wall count.
                wallSeq++; string unique = StringLookup.Resolve(ConstantTables.DataBlock50.Bytes50, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) + wallSeq;
                // The corners go bottom A, bottom B, top B, top A, so the four joints run around
                // the panel outline instead of crossing it.
                int ptI = ctx.GetOrAddPoint(botLvlName, ax, ay, secBot);
                int ptJ = ctx.GetOrAddPoint(botLvlName, bx, by, secBot);
                int ptK = ctx.GetOrAddPoint(seg.Name,   bx, by, seg.Elevation);
                int ptL = ctx.GetOrAddPoint(seg.Name,   ax, ay, seg.Elevation);
                double dh = seg.Elevation - secBot;
                // The perimeter and area are those of a rectangle of length by story height. With
                // a length of 5 and dh of 3, this gives 16 and 15.
                areaObjs.Add(new AreaObj(areaCounter++, seg.Name, unique, ptI, ptJ, ptK, ptL,
                    2 * (wallLen + dh), wallLen * dh, secName,
                    StringLookup.Resolve(ConstantTables.DataBlock51.Bytes51, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01), false));
                // The next panel starts at the story just reached, so stacked panels share their
                // edge joints.
                secBot = seg.Elevation;
                botLvlName = seg.Name;
            }
        }

        // Retaining walls follow the same checks, join adjustment and per-story panels as walls.
        // They use one section family with mRw and their own counter retSeq.
        foreach (var rw in retainingWalls)
        {
            if (!levelByName.TryGetValue(rw.BaseLevelName, out var rwBase) || !levelByName.TryGetValue(rw.TopLevelName, out var rwTop))
            { warnings.Add("RetainWall " + rw.Id + ": level not found — skipped."); continue; }
            if (rw.ThicknessMm <= 0) { warnings.Add("RetainWall " + rw.Id + ": thickness is 0 — skipped."); continue; }
            if (rw.StartX == rw.EndX && rw.StartY == rw.EndY) { warnings.Add("RetainWall " + rw.Id + ": zero length — skipped."); continue; }

            double ax = rw.StartX, ay = rw.StartY, bx = rw.EndX, by = rw.EndY;
            if (adjLines.TryGetValue(rw.Id, out var line)) { ax = line.Ax; ay = line.Ay; bx = line.Bx; by = line.By; }

            string secName = ctx.AddAreaSection(StringLookup.Resolve(ConstantTables.DataBlock58.Bytes58, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) + (int)rw.ThicknessMm,
                StringLookup.Resolve(ConstantTables.DataBlock59.Bytes59, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01), rw.ThicknessMm / 1000.0, mRw);
            // The length again comes from the adjusted line when one exists.
            double wallLen = Math.Sqrt(Math.Pow(bx - ax, 2) + Math.Pow(by - ay, 2));
            var story = storiesOrdered.Where(l => l.Elevation > rwBase.Elevation
                    && l.Elevation <= rwTop.Elevation + 0.001)
                .OrderBy(l => l.Elevation).ToList();

            double secBot = rwBase.Elevation;
            string botLvlName = rwBase.Name;
            foreach (var seg in story)
            {
                // Each retaining-wall panel gets its own label from retSeq, independent of the
                // wall labels.
                retSeq++; string unique = StringLookup.Resolve(ConstantTables.DataBlock60.Bytes60, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) + retSeq;
                int ptI = ctx.GetOrAddPoint(botLvlName, ax, ay, secBot);
                int ptJ = ctx.GetOrAddPoint(botLvlName, bx, by, secBot);
                int ptK = ctx.GetOrAddPoint(seg.Name,   bx, by, seg.Elevation);
                int ptL = ctx.GetOrAddPoint(seg.Name,   ax, ay, seg.Elevation);
                // dh is the height of this span, from the previous story up to seg. It gives the
                // panel's perimeter 2·(length + dh) and area length·dh.
                double dh = seg.Elevation - secBot;
                areaObjs.Add(new AreaObj(areaCounter++, seg.Name, unique, ptI, ptJ, ptK, ptL,
                    2 * (wallLen + dh), wallLen * dh, secName,
                    StringLookup.Resolve(ConstantTables.DataBlock61.Bytes61, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01), false));
                secBot = seg.Elevation;
                botLvlName = seg.Name;
            }
        }

        // Foundation groups whose level is not found are skipped without a warning.
        foreach (var (levelId, fnds) in foundations)
        {
            if (!levelByName.TryGetValue(levelId, out var fLvl)) continue;

            foreach (var f in fnds)
            {
                // Only Raft foundations become area objects. Every other foundation type is
                // skipped without a warning.
                if (f.FoundationType != FoundationType.Raft) continue;
                if (f.PolygonPoints.Count < 3) { warnings.Add("Raft " + f.Id + StringLookup.Resolve(ConstantTables.DataBlock63.Bytes63, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)); continue; }
                if (f.PolygonPoints.Count > 4) { warnings.Add("Raft " + f.Id + StringLookup.Resolve(ConstantTables.DataBlock65.Bytes65, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)); continue; }

                // Raft sections use the mFnd material, with the thickness truncated in the name
                // and scaled by 1/1000 in the section.
                string secName = ctx.AddAreaSection(StringLookup.Resolve(ConstantTables.DataBlock66.Bytes66, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) + (int)f.ThicknessMm,
                    StringLookup.Resolve(ConstantTables.DataBlock67.Bytes67, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01), f.ThicknessMm / 1000.0, mFnd);
                fndSeq++; string unique = StringLookup.Resolve(ConstantTables.DataBlock68.Bytes68, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) + fndSeq;
                var fPts = f.PolygonPoints;
                // Raft joints lie on the foundation's level, so a column base at that level and
                // position can share a joint id with the raft.
                var fPtIds = fPts.Select(p => ctx.GetOrAddPoint(fLvl.Name, p.X, p.Y, fLvl.Elevation)).ToList();
                int fPt4 = fPtIds.Count == 4 ? fPtIds[3] : 0;
                areaObjs.Add(new AreaObj(areaCounter++, fLvl.Name, unique,
                    fPtIds[0], fPtIds[1], fPtIds[2], fPt4,
                    Perimeter2(f.PolygonPoints), PolygonArea(f.PolygonPoints),
                    secName, StringLookup.Resolve(ConstantTables.DataBlock69.Bytes69, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01), true));
            }
        }

        // Loads are flagged for the pattern sheet only when slab loads were requested and at least
        // one entry passes HasPositiveTotalSdl2.
        bool exportLoads = exportSlabLoads && slabLoads.Any(DelegateCache.Instance.HasPositiveTotalSdl2);
        // The template stream and the workbook are disposed when the method returns, after SaveAs.
        using var ms = OpenTemplateResource();
        using var wb = new XLWorkbook(ms);

        // Data rows are cleared from every template sheet whose name is not in
        // CaseInsensitiveKeys, so no template rows mix with the exported ones.
        foreach (var ws in wb.Worksheets)
            if (!CaseInsensitiveKeys.Contains(ws.Name)) ClearDataRows(ws);

        // The writers run only now because the section, joint, frame and area collections are
        // complete. Moving any of these calls before the element loops would write partial tables.
        WriteColumnHeaders(wb);
        WriteProjectInfo(wb, ptBase);
        WriteStories(wb, storiesOrdered);
        WriteGeneralSettings(wb);
        WriteGrids(wb, gridsX, gridsY);
        WriteMaterialList(wb, concreteMaterials, rebarMaterials ?? Array.Empty<RebarMaterial>(), steelMaterials ?? Array.Empty<SteelMaterial>(), warnings);
        WriteMaterialProperties(wb, concreteMaterials, rebarMaterials ?? Array.Empty<RebarMaterial>(), steelMaterials ?? Array.Empty<SteelMaterial>(), warnings);
        WriteConcreteStrength(wb, concreteMaterials, warnings);
        WriteRebarMaterials(wb, rebarMaterials ?? Array.Empty<RebarMaterial>(), warnings);
        WriteSteelMaterials(wb, steelMaterials ?? Array.Empty<SteelMaterial>(), warnings);

        // At most one of the two modifier modes is active. With null modifiers both are false, and
        // no modifiers are written in either place.
        bool modsBySection = modifiers is not null && modifiers.AssignmentMethod == ModifierAssignmentMethod.AssignInSectionDefinition;
        bool modsByElement = modifiers is not null && modifiers.AssignmentMethod == ModifierAssignmentMethod.AssignToElements;
        // In section mode, the frame and area section writers receive getters from the context.
        // Otherwise they receive null.
        Func<string, double[]>? frModGet = modifiers is not null && modsBySection
            ? ctx.GetFrameModifierValues : null;
        Func<string, double[]>? arModGet = modifiers is not null && modsBySection
            ? ctx.GetAreaModifierValues  : null;
        WriteSectionProperties(wb, ctx.frameSecs, ctx.circSecs);
        WriteFrameSectionDefinitions(wb, ctx.frameSecs, frModGet);
        WriteConcreteCircularSections(wb, ctx.circSecs,  frModGet);
        // Design parameters get only the frame sections that pass IsColumnSection2, with the
        // column rebar materials. Detailing gets those that pass IsBeamSection2, with the beam
        // rebar materials.
        WriteFrameDesignParameters(wb, ctx.frameSecs.Where(DelegateCache.Instance.IsColumnSection2).ToList(), rbrColL, rbrColS);
        WriteFrameDetailing(wb, ctx.frameSecs.Where(DelegateCache.Instance.IsBeamSection2).ToList(),         rbrBeamL, rbrBeamS);
        // Area sections are split by IsWallSection2 and IsSlabSection2 into two sheets, while the
        // section-types sheet receives all of them.
        WriteAreaSectionDefinitions(wb, ctx.areaSecs.Where(DelegateCache.Instance.IsWallSection2).ToList(), arModGet);
        WriteAreaSectionProperties(wb, ctx.areaSecs.Where(DelegateCache.Instance.IsSlabSection2).ToList(),  arModGet);
        WriteAreaSectionTypes(wb, ctx.areaSecs);
        // The joint sheet is written after every element has registered its points. The frame and
        // area sheets refer to those joint ids.
        WriteJointCoordinates(wb, ctx.ptList);
        WriteColumnSegments(wb, colSegs);
        WriteBeamConnectivity(wb, beamSegs);
        WriteFrameSections(wb, colSegs, beamSegs);
        WriteFrameShapes(wb, colSegs, beamSegs);
        WriteFrameLocalAxes(wb, colSegs);
        WriteAreaGeometry(wb, areaObjs);
        WriteAreaProperties(wb, areaObjs);
        WriteAreaSections(wb, areaObjs);
        WriteAreaLoads(wb, areaObjs);
        WriteLoadPatterns(wb, exportSlabLoads, loadPatterns, exportLoads);
        WriteLoadCaseNames(wb, loadPatterns);
        WriteLoadPatternSheet(wb, loadPatterns);
        // Both point sheets receive the full joint list along with colPts, the set of column base
        // joints.
        WriteBasePointSheet(wb, ctx.ptList, colPts);
        WritePointSheet(wb, ctx.ptList, colPts);

        int slabLoadsWritten = 0;
        // WriteSlabLoads returns the number of load rows it wrote and may add warnings. That count
        // is returned in the result.
        if (exportSlabLoads)
            slabLoadsWritten = WriteSlabLoads(wb, slabLoads, warnings);

        // In element mode, one modifier set is used for every column and one for every beam. Each
        // is the first matching entry, or eight values of 1 when none matches.
        if (modifiers is not null && modsByElement)
        {
            var firstCol  = modifiers.FrameModifiers.FirstOrDefault(DelegateCache.Instance.IsColumnModifier2);
            var firstBeam = modifiers.FrameModifiers.FirstOrDefault(DelegateCache.Instance.IsBeamModifier2);
            double[] colVals  = firstCol  != null ? FramePropertyValues(firstCol)  : new double[]{1,1,1,1,1,1,1,1};
            double[] beamVals = firstBeam != null ? FramePropertyValues(firstBeam) : new double[]{1,1,1,1,1,1,1,1};
            WriteFrameResults(wb, colSegs, beamSegs, colVals, beamVals);
            // Area results get a per-name lookup from the context instead of one shared set.
            Func<string, double[]> arGet = ctx.GetAreaModifierFull;
            WriteAreaResults(wb, areaObjs, arGet);
        }

        // This note is added on every export.
        warnings.Add("Note: Could not modify the Functions sheet.");
        // storyLevels excludes the base, so lastStory is at index 1 or higher and lastIdx − 1 is
        // valid. For elevations 0, 3 and 6.5, the reported height is 6.5 − 3 = 3.5.
        if (ctx.storyLevels.Count > 0)
        {
            var lastStory = ctx.storyLevels.Last();
            int lastIdx = storiesOrdered.IndexOf(lastStory);
            double height = lastStory.Elevation - storiesOrdered[lastIdx - 1].Elevation;
            warnings.Add(StringLookup.Resolve(ConstantTables.DataBlock022.Bytes02, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) + lastStory.Name
                + StringLookup.Resolve(ConstantTables.DataBlock032.Bytes03, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)
                + height.ToString(StringLookup.Resolve(ConstantTables.DataBlock042.Bytes04, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01))
                + StringLookup.Resolve(ConstantTables.DataBlock052.Bytes05, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
        }
        // The first X grid's id and position are formatted into a warning with a resolved format
        // string. This is only done when at least one X grid exists.
        if (gridsX.Count > 0)
            warnings.Add(StringLookup.Resolve(ConstantTables.DataBlock062.Bytes06, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) + gridsX[0].GridId
                + StringLookup.Resolve(ConstantTables.DataBlock072.Bytes07, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)
                + gridsX[0].Position.ToString(StringLookup.Resolve(ConstantTables.DataBlock082.Bytes08, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01))
                + StringLookup.Resolve(ConstantTables.DataBlock092.Bytes09, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
        // The first joint's Z is reported the same way. This happens only when any joint was
        // created.
        if (ctx.ptList.Count > 0)
            warnings.Add(StringLookup.Resolve(ConstantTables.DataBlock102.Bytes10, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01)
                + ctx.ptList[0].Z.ToString(StringLookup.Resolve(ConstantTables.DataBlock112.Bytes11, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01))
                + StringLookup.Resolve(ConstantTables.DataBlock122.Bytes12, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01));
        // A null rebarSizes list is passed on unchanged.
        WriteRebarSizes(wb, rebarSizes);

        // Keep only the sheets of the selected categories
        if (exportedCategories is not null && exportedCategories.Count > 0)
        {
            // Category names are matched case-insensitively. A null or empty set keeps every
            // sheet.
            var pendingKeep = new HashSet<string>(exportedCategories, StringComparer.OrdinalIgnoreCase);
            // When any geometry was exported, the sheet names from BuildNameFilter are added to
            // the keep set alongside the chosen categories.
            if (ctx.ptList.Count > 0 || colSegs.Count > 0 || areaObjs.Count > 0 || beamSegs.Count > 0)
            {
                foreach (var sh in BuildNameFilter(false, false, false, false, true, true))
                    pendingKeep.Add(sh);
            }
            var systemKeep = pendingKeep;
            // The names are copied into a list before any deletion, so the worksheet collection is
            // not changed while it is being enumerated.
            var sheetsToDel = wb.Worksheets.Select(ws => ws.Name)
                .Where(n => !systemKeep.Contains(n)).ToList();
            foreach (var name in sheetsToDel) wb.Worksheets.Delete(name);
        }

        wb.SaveAs(filePath);
        // The counts report exported objects, not source elements. Columns and walls count one
        // entry per story span, and slabs and rafts count only those that became area objects.
        return new ExportResult(
            ctx.storyLevels.Count,
            gridsX.Count + gridsY.Count,
            ctx.ptList.Count,
            colSegs.Count,
            beamSegs.Count,
            slbSeq,
            wallSeq,
            retSeq,
            fndSeq,
            ctx.frameSecs.Count,
            ctx.areaSecs.Count,
            warnings,
            slabLoadsWritten);
    }
}
