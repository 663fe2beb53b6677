/*
 * Turns Builder levels, materials, columns, beams and walls into a write plan of frame sections,
 * frame members and rigid links, then draws that plan into an open ETABS model through the ETABSv1
 * API. BuildPlan makes no ETABS calls. It resolves materials, registers every section signature
 * with a short-name registry before any lookup, and validates levels, giving per-element errors
 * and warnings. DrawModelSafely connects, runs pre-flight checks that block drawing into a locked,
 * unverified or non-empty model, builds the plan and hands it to ExecuteDraw. ExecuteDraw writes
 * units, sections, rebar, modifiers, column segments per story, beams and rigid links, in that
 * order, into one BuildResult, which BuildReportText then renders.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using DorleVan.Builder.Elements.Beams;
using DorleVan.Builder.Elements.Columns;
using DorleVan.Builder.Geometry.Helpers;
using DorleVan.Builder.Models;
using DorleVan.Builder.Services.ColumnReinforcement;
using Strings = global::StringLookup;
using Tables = global::ConstantTables;

namespace DorleVan.Builder.Services.EtabsDirect;

public static class EtabsDrawPlanner
{
    /// <summary>
    /// Link property name used both when the property is checked or defined and when each link
    /// object is added. The messages in EnsureRigidLinkProperty spell out the same text, so
    /// renaming it means editing those literals too.
    /// </summary>
    private const string RigidLinkPropName = "OC_RIGID LINK";
    // =========================================================================
    // BuildPlan — derive a write plan from Builder models (no ETABS calls)
    // =========================================================================

    public static BuildPlan BuildPlan(
        IReadOnlyList<BuilderLevel>           levels,
        IReadOnlyList<ConcreteMaterial>       concreteMats,
        IReadOnlyList<RebarMaterial>          rebarMats,
        IReadOnlyList<ElementTypeMaterialSettings> materialSettings,
        IReadOnlyList<ColumnElement> columns,
        IReadOnlyList<BeamElement> beams,
        PropertyModifierSettings? modifiers       = null,
        CoverSettings?            cover           = null,
        EtabsNamingSettings?      naming          = null,
        ColumnDesignResult? reinfContext = null,
        BeamColumnModelingSettings? beamColumnModeling = null,
        IReadOnlyList<EtabsWall>? walls = null,
        IReadOnlyList<AreaSection>? wallTypes = null)
    {
        // Both lists are filled during planning and copied into the plan at the end. An error
        // always comes with the element being left out of the plan, while a warning leaves the
        // element in.
        var warnings   = new List<string>();
        var errors     = new List<string>();

        // Elevations are keyed by exact level name. ToDictionary throws on two levels with the
        // same name, so level names must be unique before planning starts. The later error texts
        // print these values with an "m" suffix.
        var levelMap = levels.ToDictionary(
            lv => lv.Name, lv => lv.Elevation, StringComparer.Ordinal);

        // Column cover in millimetres, falling back to 40 when no cover settings are given. It
        // only feeds reinforcement selection. ExecuteDraw reads the cover written to ETABS again
        // from plan.Cover.
        double columnCoverMm = cover?.CoverForKey(Strings.Resolve(Tables.ByteBlock487.Values, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01), 40) ?? 40.0;
        // One concrete material name is resolved for all columns and one for all beams. The
        // resolver may append to the shared warnings list.
        string colConcreteMat  = MaterialResolver.ResolveEtabsNameWithWarnings(
            Strings.Resolve(Tables.ByteBlock497.Values, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01),
            concreteMats, materialSettings, warnings);
        string beamConcreteMat = MaterialResolver.ResolveEtabsNameWithWarnings(
            Strings.Resolve(Tables.ByteBlock507.Values, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01),
            concreteMats, materialSettings, warnings);
        // Side index 1 asks for the longitudinal material and 2 for the transverse one. An empty
        // result later makes ExecuteDraw skip rebar assignment for that element type.
        string colRebarLonMat  = BuildRebarPlanning(Strings.Resolve(Tables.ByteBlock517.Values, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01), 1, rebarMats, materialSettings);
        string colRebarTiesMat = BuildRebarPlanning(Strings.Resolve(Tables.ByteBlock527.Values, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01), 2, rebarMats, materialSettings);
        string beamRebarLonMat = BuildRebarPlanning(Strings.Resolve(Tables.ByteBlock537.Values, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01), 1, rebarMats, materialSettings);
        string beamRebarStiMat = BuildRebarPlanning(Strings.Resolve(Tables.ByteBlock547.Values, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01), 2, rebarMats, materialSettings);

        // Only names that match a known rebar material end up in the required list that
        // ExecuteDraw makes sure exists in ETABS.
        var requiredRebar = ResolveRequiredRebarMaterials(
            rebarMats, new[] { colRebarLonMat, colRebarTiesMat, beamRebarLonMat, beamRebarStiMat });

        // Modifier values are fetched once per element type. Each section below gets its own copy
        // through ToArray.
        var frameModsCol  = ModifierValueLookup.GetFrameModifierValues(modifiers, "Column");
        var frameModsBeam = ModifierValueLookup.GetFrameModifierValues(modifiers, "Beam");

        // First occurrence of an InternalId wins and later duplicates are skipped silently. The
        // set is cleared after the column loop, so a beam may reuse a column's id.
        var seenIds       = new HashSet<string>(StringComparer.Ordinal);
        // Shared by column, beam and rigid-link user names, so every name in the plan is unique
        // across all three kinds.
        var usedUserNames = new HashSet<string>(StringComparer.Ordinal);
        var colRef        = new List<FrameMemberSpec>();
        // Keyed by short section name. TryAdd keeps the first column's geometry for every later
        // column that resolves to the same name.
        var colSections   = new Dictionary<string, ColumnSection>(StringComparer.Ordinal);
        // Every signature must be registered before the first GetShortName call, so collisions can
        // be settled across columns and beams together.
        var shortNames    = new ShortNameRegistry();

        // Per-reinforcement-group cache for deriving reinforcement specs.
        var reinfByGroup = new Dictionary<string, ReinforcementDesign?>(StringComparer.Ordinal);

        // Returns null when no design context is supplied. Otherwise it picks reinforcement once
        // per cache key. A circular column is keyed by diameter with a second dimension of 0. A
        // rectangular or square column is keyed by width and depth.
        ReinforcementDesign? ResolveColumnReinforcement(ColumnElement c)
        {
            if (reinfContext == null) return null;

            bool circular = c.Geometry.Shape == ColumnShape.Circular;
            double dimA   = circular ? c.Geometry.DiameterMm : c.Geometry.WidthMm;
            double dimB   = circular ? 0.0 : c.Geometry.DepthMm;
            // Example: group C1, 400 x 600 rectangular, gives a key built from C1, 400, 600 and
            // False. Two columns of the same group and size share one selection.
            string key    = $"{c.ColumnGroupKey}|{dimA}|{dimB}|{circular}";
            if (reinfByGroup.TryGetValue(key, out var cached))
                return cached;

            // Circular columns are passed as Rectangular here, and the separate circular flag
            // carries their shape. Only Square maps to the square reinforcement shape.
            var selected = ReinforcementSelector.SelectReinforcement(
                c.ColumnGroupKey,
                c.Geometry.Shape == ColumnShape.Square
                    ? ColumnReinforcementShape.Square
                    : ColumnReinforcementShape.Rectangular,
                dimA, dimB, circular,
                reinfContext.AcceptedByGroup,
                reinfContext.SelectedSolutions,
                reinfContext.MainEligible,
                reinfContext.ColumnsReinfRatioPct,
                columnCoverMm,
                reinfContext.SelectedTieBarId,
                reinfContext.TieDiameterMm);
            // An invalid selection is cached as null. A group that fails selection is not retried
            // for later columns with the same key and always comes back as null.
            var accepted = selected.IsValid ? selected : null;
            reinfByGroup[key] = accepted;
            return accepted;
        }

        // Builds the string used as the registry key. It is the plain signature, or the signature
        // combined with the reinforcement label. Registration and lookup both go through this
        // helper, and the reinforcement is cached, so the same column always gives the same key.
        string ColumnLabelWithReinf(ColumnElement c, string mat)
        {
            string signature = ColumnSignature(c, mat);
            var reinf = ResolveColumnReinforcement(c);
            return reinf != null ? ColumnLabels.BuildLabelSource(signature, reinf) : signature;
        }

        (double Bot, double Top) ColumnBandElevations(ColumnElement c)
        {
            // A missing or unknown level gives NaN for that end. Beam support matching then
            // ignores the column, because its band test rejects NaN.
            string? botLevel = c.Identity.LevelId;
            string? topLevel = c.LevelSpan.TopLevelId;
            return (
                !string.IsNullOrEmpty(botLevel) && levelMap.TryGetValue(botLevel, out var bot) ? bot : double.NaN,
                !string.IsNullOrEmpty(topLevel) && levelMap.TryGetValue(topLevel, out var top) ? top : double.NaN);
        }

        // Register every section signature first so short names can be de-collided.
        foreach (var col in columns)
        {
            // The key carries the reinforcement label. The preferred section name carries the
            // reinforcement signature as a suffix, so the same geometry with different bars gets a
            // different name.
            shortNames.AddEntry(
                ColumnLabelWithReinf(col, colConcreteMat),
                ColumnSectionName(col, colConcreteMat, naming, ReinforcementSignature(ResolveColumnReinforcement(col))));
        }
        foreach (var bm in beams)
        {
            shortNames.AddEntry(BeamSignature(bm, beamConcreteMat), BeamSectionName(bm, beamConcreteMat, naming));
        }
        // Collisions can only be settled once every entry is in. Each reported pair becomes a
        // planning warning below, and drawing is not blocked.
        shortNames.ResolveCollisions();
        foreach (var (_, first, second) in shortNames.Collisions)
        {
            warnings.Add(
                Strings.Resolve(Tables.ByteBlock577.Values, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) + first +
                Strings.Resolve(Tables.ByteBlock587.Values, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) +
                Strings.Resolve(Tables.ByteBlock597.Values, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) + second +
                Strings.Resolve(Tables.ByteBlock607.Values, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01));
        }

        // Derive column sections and frame objects.
        foreach (var col in columns)
        {
            // Duplicate column ids are dropped without a message. Only the first column with that
            // id reaches the plan.
            string columnId = col.Identity.InternalId;
            if (!seenIds.Add(columnId))
                continue;

            // Steel columns are not drawn. They only produce a warning, so the plan can still
            // succeed without them.
            if (col.ColumnSystem == ColumnSystem.Steel)
            {
                warnings.Add(
                    Strings.Resolve(Tables.ByteBlock617.Values, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) + columnId +
                    Strings.Resolve(Tables.ByteBlock626.Values, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) + col.Identity.Name +
                    Strings.Resolve(Tables.ByteBlock636.Values, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01));
                continue;
            }

            var levelName = col.Identity.LevelId;
            var topName   = col.LevelSpan.TopLevelId;

            // Both the bottom and the top level name are required. A column with either one blank
            // gets an error and is left out.
            if (string.IsNullOrWhiteSpace(levelName) ||
                string.IsNullOrWhiteSpace(topName))
            {
                errors.Add($"Column '{columnId}' ('{col.Identity.Name}') " +
                    $"has missing level reference.");
                continue;
            }

            // The level name must match a Builder level exactly, because the map is ordinal. A
            // case difference counts as not found.
            if (!levelMap.TryGetValue(levelName, out var botElevM))
            { errors.Add($"Column '{columnId}' ('{col.Identity.Name}'): '{levelName}' not in Builder Levels."); continue; }
            if (!levelMap.TryGetValue(topName, out var topElevM))
            { errors.Add($"Column '{columnId}' ('{col.Identity.Name}'): '{topName}' not in Builder Levels."); continue; }
            // A zero or negative span is rejected. For example, bottom 3.000 m with top 3.000 m
            // gives an error.
            if (topElevM <= botElevM)
            { errors.Add($"Column '{columnId}' ('{col.Identity.Name}'): top ({topElevM:F3}m) at or below bottom ({botElevM:F3}m)."); continue; }

            bool isCircular = col.Geometry.Shape == ColumnShape.Circular;
            bool isSquare   = col.Geometry.Shape == ColumnShape.Square;
            // Returns the cached design, so this call and the one inside ColumnLabelWithReinf
            // agree and the lookup key matches the registered one.
            var reinf       = ResolveColumnReinforcement(col);
            var secName     = shortNames.GetShortName(
                ColumnLabelWithReinf(col, colConcreteMat),
                Strings.Resolve(Tables.FixedBlob19.Data19, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01));

            // A design context was given but no valid reinforcement was found. The column is still
            // planned, its section later gets geometry only, and a warning names the group and
            // section.
            if (reinfContext != null && reinf == null)
            {
                warnings.Add(
                    Strings.Resolve(Tables.FixedBlob20.Data20, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) + col.ColumnGroupKey +
                    Strings.Resolve(Tables.FixedBlob21.Data21, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) + col.Identity.Name +
                    Strings.Resolve(Tables.FixedBlob22.Data22, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) + secName +
                    Strings.Resolve(Tables.FixedBlob23.Data23, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01));
            }

            // User name is a fixed prefix plus the normalised id. When that name is taken,
            // AllocateUnique adds a numbered suffix.
            var userName = AllocateUnique(
                Strings.Resolve(Tables.FixedBlob24.Data24, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) + NormaliseId(columnId),
                usedUserNames);

            // The spec keeps the Builder level names and elevations. ExecuteDraw re-matches them
            // to ETABS stories before drawing.
            colRef.Add(new FrameMemberSpec(
                columnId, col.Identity.Name, levelName, topName, botElevM, topElevM,
                col.Geometry.X, col.Geometry.Y, isCircular, isSquare,
                col.Geometry.WidthMm, col.Geometry.DepthMm, col.Geometry.DiameterMm,
                col.Geometry.RotationAngleDegrees, colConcreteMat, secName, userName));

            // The first column to claim a section name defines its geometry and reinforcement.
            // Later columns with the same name only reference it.
            colSections.TryAdd(secName, new ColumnSection(
                secName, isCircular, col.Geometry.WidthMm, col.Geometry.DepthMm, col.Geometry.DiameterMm,
                colConcreteMat, frameModsCol.ToArray(), reinf));
        }
        // Clearing the set lets beam ids be deduplicated separately from column ids.
        seenIds.Clear();

        var beamRef          = new List<BeamSpec>();
        var beamSections     = new Dictionary<string, BeamSection>(StringComparer.Ordinal);
        // Without modelling settings, beams are drawn as drawn. No support snapping and no rigid
        // links happen then.
        var beamColumnMethod = beamColumnModeling?.Method ?? BeamColumnModelingMethod.AsDrawn;

        // Built from every input column, including steel columns and columns left out of the plan,
        // so any of them can act as a beam support.
        var connColumns = columns.Select(c => new ColumnProximity.ConnColumn(
            c.Identity.InternalId, c.Geometry.X, c.Geometry.Y,
            c.Geometry.WidthMm, c.Geometry.DepthMm, c.Geometry.DiameterMm,
            c.Geometry.RotationAngleDegrees, c.Geometry.Shape == ColumnShape.Circular)).ToList();

        // A repeated InternalId keeps the band of its first occurrence, as in the column loop
        // above.
        var colBands = columns.GroupBy(c => c.Identity.InternalId, StringComparer.Ordinal).ToDictionary(
            g => g.Key, g => ColumnBandElevations(g.First()), StringComparer.Ordinal);

        // Wall thickness by section name. A later wall type with the same name overwrites the
        // earlier one.
        var wallThickness = new Dictionary<string, double>(StringComparer.Ordinal);
        foreach (var wallType in wallTypes ?? Array.Empty<AreaSection>())
            wallThickness[wallType.Name] = wallType.ThicknessMm;

        var connWalls = new List<WallProximity.ConnWall>();
        var wallBands = new Dictionary<string, (double Bot, double Top)>(StringComparer.Ordinal);
        foreach (var wall in walls ?? Array.Empty<EtabsWall>())
        {
            // Retaining walls never act as beam supports.
            if (wall.IsRetainingWall)
                continue;
            // A wall whose section has no known thickness falls back to 200.
            double thickness = wallThickness.TryGetValue(wall.EtabsSectionName, out var t) ? t : 200.0;
            connWalls.Add(new WallProximity.ConnWall(
                wall.DorleVanId, wall.StartXM, wall.StartYM, wall.EndXM, wall.EndYM, thickness));
            // Bands are keyed by wall id. A repeated id overwrites the band, while the list above
            // keeps both wall segments.
            wallBands[wall.DorleVanId] = (wall.BottomElevM, wall.TopElevM);
        }

        // Collected in beam order and deduplicated after the loop, because several beams can ask
        // for the same link.
        var linkCandidates = new List<(double X1, double Y1, double Z1, double X2, double Y2, double Z2)>();

        // Derive beam sections and frame objects.
        foreach (var bm in beams)
        {
            string beamId = bm.Identity.InternalId;
            // Duplicate beam ids are skipped without a message, as with columns.
            if (!seenIds.Add(beamId))
                continue;

            string levelName = bm.Identity.LevelId;
            // A beam without a level gets an error and is left out of the plan.
            if (string.IsNullOrWhiteSpace(levelName))
            {
                errors.Add(
                    Strings.Resolve(Tables.FixedBlob25.Data25, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) + beamId +
                    Strings.Resolve(Tables.FixedBlob26.Data26, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) + bm.Identity.Name +
                    Strings.Resolve(Tables.FixedBlob27.Data27, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01));
                continue;
            }
            // The beam's single elevation comes from its level. That elevation is used for support
            // matching and for the link end points.
            if (!levelMap.TryGetValue(levelName, out var elev))
            {
                errors.Add(
                    Strings.Resolve(Tables.FixedBlob28.Data28, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) + beamId +
                    Strings.Resolve(Tables.FixedBlob29.Data29, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) + bm.Identity.Name +
                    Strings.Resolve(Tables.FixedBlob30.Data30, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) + levelName +
                    Strings.Resolve(Tables.FixedBlob31.Data31, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01));
                continue;
            }

            double dx = bm.Geometry.EndX - bm.Geometry.StartX;
            double dy = bm.Geometry.EndY - bm.Geometry.StartY;
            double length = Math.Sqrt(dx * dx + dy * dy);
            // A beam shorter than 0.001 in plan, measured in its coordinate units, is rejected
            // before any section or user name is allocated.
            if (length < 0.001)
            {
                errors.Add(
                    Strings.Resolve(Tables.FixedBlob32.Data32, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) + beamId +
                    Strings.Resolve(Tables.FixedBlob33.Data33, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) + bm.Identity.Name +
                    Strings.Resolve(Tables.FixedBlob34.Data34, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) +
                    length.ToString(Strings.Resolve(Tables.FixedBlob35.Data35, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01)) +
                    Strings.Resolve(Tables.FixedBlob36.Data36, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) + 0.001 +
                    Strings.Resolve(Tables.FixedBlob37.Data37, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01));
                continue;
            }

            // Same signature as at registration, so the registered short name is found.
            string secName = shortNames.GetShortName(
                BeamSignature(bm, beamConcreteMat),
                Strings.Resolve(Tables.FixedBlob38.Data38, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01));
            // Allocated before any support snapping. A beam dropped later in center-to-center mode
            // still keeps this name reserved.
            string userName = AllocateUnique(
                Strings.Resolve(Tables.FixedBlob39.Data39, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) + NormaliseId(beamId),
                usedUserNames);

            // Working end points. Center-to-center mode may move them to support centres. The
            // original drawn coordinates are passed to BeamSpec separately.
            double x1 = bm.Geometry.StartX;
            double y1 = bm.Geometry.StartY;
            double x2 = bm.Geometry.EndX;
            double y2 = bm.Geometry.EndY;

            if (beamColumnMethod != BeamColumnModelingMethod.AsDrawn)
            {
                // A column counts when its known band covers the beam elevation, within 1e-6 at
                // both ends. Example: a column from 0.0 to 3.5 touches beams at 0.0 and 3.5 but
                // not at 7.0.
                var touchingColumns = connColumns.FindAll(cc =>
                    colBands.TryGetValue(cc.Id, out var band)
                    && !double.IsNaN(band.Bot) && !double.IsNaN(band.Top)
                    && elev >= band.Bot - 1e-6 && elev <= band.Top + 1e-6);
                // Walls use the same band test. Their bands have no explicit NaN check, but a NaN
                // bound makes both comparisons false anyway.
                var touchingWalls = connWalls.FindAll(cw =>
                    wallBands.TryGetValue(cw.Id, out var band)
                    && elev >= band.Bot - 1e-6 && elev <= band.Top + 1e-6);

                if (touchingColumns.Count > 0 || touchingWalls.Count > 0)
                {
                    (double X, double Y)? startSupport = null;
                    (double X, double Y)? endSupport   = null;

                    // Columns are tried first for both ends. Walls below only fill an end that no
                    // column claimed, so a column wins over a nearby wall.
                    if (touchingColumns.Count > 0)
                    {
                        // The start and end are looked up separately with the same 0.05 argument
                        // that the wall lookups use. Only the first two items of the hit become
                        // the support point.
                        var hit = ColumnProximity.FindNearestColumn(x1, y1, touchingColumns, 0.05);
                        if (hit.HasValue)
                            startSupport = (hit.Value.Item1, hit.Value.Item2);
                        hit = ColumnProximity.FindNearestColumn(x2, y2, touchingColumns, 0.05);
                        if (hit.HasValue)
                            endSupport = (hit.Value.Item1, hit.Value.Item2);
                    }

                    if (touchingWalls.Count > 0)
                    {
                        if (!startSupport.HasValue)
                        {
                            var hit = WallProximity.FindNearestWall(x1, y1, touchingWalls, 0.05);
                            if (hit.HasValue)
                                startSupport = (hit.Value.Item1, hit.Value.Item2);
                        }
                        if (!endSupport.HasValue)
                        {
                            var hit = WallProximity.FindNearestWall(x2, y2, touchingWalls, 0.05);
                            if (hit.HasValue)
                                endSupport = (hit.Value.Item1, hit.Value.Item2);
                        }
                    }

                    // Both ends move onto their support points. An end without a support keeps its
                    // drawn position.
                    if (beamColumnMethod == BeamColumnModelingMethod.CenterToCenter)
                    {
                        if (startSupport.HasValue)
                            (x1, y1) = startSupport.Value;
                        if (endSupport.HasValue)
                            (x2, y2) = endSupport.Value;

                        double cdx = x2 - x1;
                        double cdy = y2 - y1;
                        // When both ends snap to the same support, the beam would have no length.
                        // It is dropped with a warning and gets no BeamSpec and no section entry.
                        if (Math.Sqrt(cdx * cdx + cdy * cdy) < 0.001)
                        {
                            warnings.Add(
                                Strings.Resolve(Tables.FixedBlob40.Data40, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) + beamId +
                                Strings.Resolve(Tables.FixedBlob41.Data41, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) + bm.Identity.Name +
                                Strings.Resolve(Tables.FixedBlob42.Data42, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01));
                            continue;
                        }
                    }
                    else
                    {
                        // Rigid link from the drawn beam end to the support centre.
                        if (startSupport.HasValue)
                        {
                            var s = startSupport.Value;
                            // A link is only needed when the drawn end lies off the support point
                            // by 1e-6 or more on either axis. Example: end (5.00, 2.00) with
                            // support (5.20, 2.00) adds a link from (5.00, 2.00, z) to (5.20,
                            // 2.00, z).
                            if (!(Math.Abs(x1 - s.X) < 1e-6) || !(Math.Abs(y1 - s.Y) < 1e-6))
                                linkCandidates.Add((x1, y1, elev, s.X, s.Y, elev));
                        }
                        if (endSupport.HasValue)
                        {
                            var e = endSupport.Value;
                            if (!(Math.Abs(x2 - e.X) < 1e-6) || !(Math.Abs(y2 - e.Y) < 1e-6))
                                linkCandidates.Add((x2, y2, elev, e.X, e.Y, elev));
                        }
                    }
                }
            }

            // The spec carries the possibly snapped end points used for drawing, followed by the
            // original drawn coordinates.
            beamRef.Add(new BeamSpec(
                beamId, bm.Identity.Name, levelName, elev, x1, y1, x2, y2,
                bm.Geometry.WidthMm, bm.Geometry.DepthMm, beamConcreteMat, secName, userName,
                bm.Geometry.StartX, bm.Geometry.StartY, bm.Geometry.EndX, bm.Geometry.EndY));
            // The first beam with a given short name defines the section. Later beams only reuse
            // it.
            beamSections.TryAdd(secName, new BeamSection(
                secName, bm.Geometry.WidthMm, bm.Geometry.DepthMm, beamConcreteMat, frameModsBeam.ToArray()));
        }

        // Rigid link elements — de-duplicated by rounded end coordinates.
        var rigidLinks = new List<RigidLinkSpec>();
        // Keys are built from coordinates rounded to 3 decimals, with the start point first. Two
        // identical links collapse to one, while a link listed end-first gives a different key.
        if (linkCandidates.Count > 0)
        {
            var seenLinks = new HashSet<string>(StringComparer.Ordinal);
            int linkIndex = 0;
            foreach (var lk in linkCandidates)
            {
                string key =
                    RoundCoordinate(lk.X1) + Strings.Resolve(Tables.FixedBlob43.Data43, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) +
                    RoundCoordinate(lk.Y1) + Strings.Resolve(Tables.FixedBlob44.Data44, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) +
                    RoundCoordinate(lk.Z1) + Strings.Resolve(Tables.FixedBlob45.Data45, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) +
                    RoundCoordinate(lk.X2) + Strings.Resolve(Tables.FixedBlob46.Data46, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) +
                    RoundCoordinate(lk.Y2) + Strings.Resolve(Tables.FixedBlob47.Data47, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) +
                    RoundCoordinate(lk.Z2);
                // Repeated links are dropped before the index is taken, so link names are numbered
                // only over kept links.
                if (!seenLinks.Add(key))
                    continue;

                // Link names draw on the same used-name set as columns and beams, so they cannot
                // clash with frame user names.
                rigidLinks.Add(new RigidLinkSpec(
                    lk.X1, lk.Y1, lk.Z1, lk.X2, lk.Y2, lk.Z2,
                    AllocateUnique(
                        Strings.Resolve(Tables.FixedBlob48.Data48, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) + linkIndex++,
                        usedUserNames)));
            }
        }

        // Section lists are snapshots of the dictionary values, taken once the loops have
        // finished.
        var plan = new BuildPlan
        {
            Columns                = colRef,
            Beams                  = beamRef,
            ColumnSections         = new ReadOnlyArrayView<ColumnSection>(colSections.Values.ToArray()),
            BeamSections           = new ReadOnlyArrayView<BeamSection>(beamSections.Values.ToArray()),
            ColRebarLonMat         = colRebarLonMat,
            ColRebarTiesMat        = colRebarTiesMat,
            BeamRebarLonMat        = beamRebarLonMat,
            BeamRebarStiMat        = beamRebarStiMat,
            RequiredRebarMaterials = requiredRebar,
            Modifiers              = modifiers,
            Cover                  = cover,
            Naming                 = naming,
            BeamColumnMethod       = beamColumnMethod,
            RigidLinks             = rigidLinks,
        };

        // Warnings and errors are appended after construction, so any entries already in the
        // plan's lists stay in front.
        plan.PlanWarnings.AddRange(warnings);
        plan.PlanErrors.AddRange(errors);

        return plan;
    }

    // =========================================================================
    // DrawModelSafely — connect, pre-flight, plan and draw
    // =========================================================================

    public static BuildResult DrawModelSafely(
        IReadOnlyList<BuilderLevel>           levels,
        IReadOnlyList<ConcreteMaterial>       concreteMats,
        IReadOnlyList<RebarMaterial>          rebarMats,
        IReadOnlyList<ElementTypeMaterialSettings> materialSettings,
        IReadOnlyList<ColumnElement> columns,
        IReadOnlyList<BeamElement> beams,
        PropertyModifierSettings? modifiers = null,
        CoverSettings?            cover     = null,
        EtabsNamingSettings?      naming    = null)
    {
        // One result object collects everything. Each exit path sets ReportText before returning.
        var result = new BuildResult();
        try
        {
            // If ETABS cannot be reached, or there is no model, the draw is blocked at once. The
            // report then has neither a status nor a plan.
            var connection = EtabsConnector.ConnectInternal();
            if (!connection.ConnectionResult.Success || connection.SapModel == null)
            {
                result.Blocked = true;
                result.SafetyStatus = Strings.Resolve(Tables.FixedBlob49.Data49, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01);
                result.Errors.Add(Strings.Resolve(Tables.FixedBlob50.Data50, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01));
                result.ReportText = BuildReportText(result, null, null);
                return result;
            }

            // The status is described into SafetyStatus before any check, so blocked reports still
            // show what pre-flight saw.
            var status = EtabsPreflight.RunPreflight();
            result.SafetyStatus = EtabsPreflight.DescribeStatus(
                status.ModelIsLocked, status.FrameObjCount, status.AreaObjCount,
                status.PointObjCount, status.StatusVerified);

            // An unknown lock state counts as not locked here. It is still blocked by the
            // verification check that follows when the status is unverified.
            if (status.ModelIsLocked.GetValueOrDefault())
            {
                result.Blocked = true;
                result.Errors.Add(Strings.Resolve(Tables.FixedBlob51.Data51, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01));
                result.ReportText = BuildReportText(result, status, null);
                return result;
            }
            if (!status.StatusVerified)
            {
                result.Blocked = true;
                result.Errors.Add(Strings.Resolve(Tables.FixedBlob52.Data52, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01));
                result.ReportText = BuildReportText(result, status, null);
                return result;
            }
            // Drawing only goes ahead into a model with no frame, area or point objects. Any
            // existing object blocks the whole run.
            if (status.FrameObjCount > 0 || status.AreaObjCount > 0 || status.PointObjCount > 0)
            {
                result.Blocked = true;
                result.Errors.Add(
                    Strings.Resolve(Tables.FixedBlob53.Data53, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) +
                    Strings.Resolve(Tables.FixedBlob54.Data54, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) + status.FrameObjCount +
                    Strings.Resolve(Tables.FixedBlob55.Data55, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) + status.AreaObjCount +
                    Strings.Resolve(Tables.FixedBlob56.Data56, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) +
                    Strings.Resolve(Tables.FixedBlob57.Data57, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) + status.PointObjCount +
                    Strings.Resolve(Tables.FixedBlob58.Data58, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) +
                    Strings.Resolve(Tables.FixedBlob59.Data59, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01));
                result.ReportText = BuildReportText(result, status, null);
                return result;
            }

            // Reinforcement, beam-column modelling, walls and wall types are passed as null. This
            // path therefore draws as-drawn beams without rigid links and column sections without
            // bars.
            var plan = BuildPlan(levels, concreteMats, rebarMats, materialSettings, columns, beams,
                modifiers, cover, naming, null, null, null, null);
            result.Warnings.AddRange(plan.PlanWarnings);
            // Planning errors are turned into prefixed warnings. The elements they name are simply
            // absent from the plan, and the run can still report success.
            foreach (var planError in plan.PlanErrors)
                result.Warnings.Add(Strings.Resolve(Tables.FixedBlob60.Data60, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) + planError);

            // An exception during drawing is recorded as an error and a log entry. It does not
            // mark the run as blocked, and the report still includes the status and the plan.
            try
            {
                ExecuteDraw(connection.SapModel, plan, result, null);
            }
            catch (Exception ex)
            {
                result.Errors.Add(
                    Strings.Resolve(Tables.FixedBlob61.Data61, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) + ex.GetType().Name +
                    Strings.Resolve(Tables.FixedBlob62.Data62, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) + ex.Message);
                result.LogEntries.Add(
                    Strings.Resolve(Tables.FixedBlob63.Data63, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) + ex.GetType().FullName +
                    Strings.Resolve(Tables.FixedBlob64.Data64, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) + ex.Message);
            }

            // Warnings never affect success. Any error, including one from a single failed
            // segment, makes the run unsuccessful.
            result.Success = !result.Blocked && result.Errors.Count == 0;
            result.ReportText = BuildReportText(result, status, plan);
            return result;
        }
        catch (Exception ex)
        {
            result.Blocked = true;
            result.Errors.Add(
                Strings.Resolve(Tables.FixedBlob65.Data65, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) + ex.GetType().Name +
                Strings.Resolve(Tables.DataBlock017.Bytes, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) + ex.Message);
            result.ReportText = BuildReportText(result, null, null);
            return result;
        }
    }

    // =========================================================================
    // Draw — execute write plan in ETABS (NON-DESTRUCTIVE)
    // =========================================================================

    /// <summary>
    /// Execute a pre-built write plan against an open ETABS sapModel.
    /// Units are switched to kN_m_C when needed. No disconnect, no unlock.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(
        System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal static void ExecuteDraw(
        object          sapModel,
        BuildPlan plan,
        BuildResult result,
        IReadOnlyList<RebarSize>? rebarSizes = null)
    {
        // The model is passed as object and cast here. A wrong type throws InvalidCastException
        // before anything is written.
        var sap = (ETABSv1.cSapModel)sapModel;
        var log = result.LogEntries;

        // Ensure kN_m_C.
        int units     = (int)sap.GetPresentUnits();
        // The unit code is logged as an integer, both before and after any change.
        log.Add($"  Current ETABS units: code={units}");

        // After a change the units are read back, rather than trusting the return code. The draw
        // is blocked if they still differ. The switched units are not restored when the method
        // returns.
        if (units != (int)ETABSv1.eUnits.kN_m_C)
        {
            int rc = sap.SetPresentUnits(ETABSv1.eUnits.kN_m_C);
            log.Add($"  SetPresentUnits(kN_m_C) rc={rc}");
            var cur2 = (int)sap.GetPresentUnits();
            if (cur2 != (int)ETABSv1.eUnits.kN_m_C)
            {
                result.Errors.Add(
                    $"BLOCKED — Could not set ETABS units to kN_m_C. code={cur2}.");
                result.Blocked = true;
                return;
            }
            log.Add("  Units set to kN_m_C.");
        }
        else
        {
            log.Add("  Units already kN_m_C.");
        }

        // Length-dimension factor for kN_m_C.
        UnitSystem.TryGetUnitSystem((int)ETABSv1.eUnits.kN_m_C, out var unitSystem);

        // Read existing stories.
        int      numStories     = 0;
        // Empty arrays are passed by reference and GetStories replaces them.
        string[] storyNames     = Array.Empty<string>();
        double[] elevations     = Array.Empty<double>();
        double[] storyHeights   = Array.Empty<double>();
        bool[]   isMasterStory  = Array.Empty<bool>();
        string[] similarToStory = Array.Empty<string>();
        bool[]   spliceAbove    = Array.Empty<bool>();
        double[] spliceHeights  = Array.Empty<double>();

        int storyRc = sap.Story.GetStories(
            ref numStories,
            ref storyNames,
            ref elevations,
            ref storyHeights,
            ref isMasterStory,
            ref similarToStory,
            ref spliceAbove,
            ref spliceHeights);

        // Rows are counted from the returned names array, which can differ from numStories. The
        // elevation loop below guards against a shorter elevations array.
        int storyCount = storyNames != null ? storyNames.Length : 0;
        log.Add($"  GetStories: rc={storyRc}, count={numStories}, returnedRows={storyCount}");

        // A failed call, zero stories or a null names array blocks the draw before anything is
        // written.
        if (storyRc != 0 || numStories == 0 || storyNames == null)
        {
            result.Errors.Add(
                $"BLOCKED — GetStories failed or returned no stories (rc={storyRc}, " +
                $"count={numStories}). Write Base Model before drawing.");
            result.Blocked = true;
            return;
        }

        // Story name → elevation map (case-insensitive).
        var etabsElevMap = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
        // The map is case-insensitive. Two stories whose names differ only in case collapse into
        // one entry, and the later elevation wins.
        for (int i = 0; i < storyCount; i++)
        {
            if (i >= elevations.Length) continue;
            etabsElevMap[storyNames[i]] = elevations[i];
            log.Add($"    [{i}] '{storyNames[i]}' elev={elevations[i]:F3}m");
        }

        // Sorted by elevation. Each column's segments are cut from consecutive entries of this
        // list.
        var etabsLevelsSorted = etabsElevMap.OrderBy(kv => kv.Value).ToList();

        // ------------------------------------------------------------
        // Level-to-story coverage check: every column top/bottom and
        // every beam level must map to an ETABS story.
        // ------------------------------------------------------------
        {
            // Every column end and every beam level is checked before anything is written. One
            // unmatched level blocks the whole draw.
            var ltsMissing = new List<string>();
            foreach (var cr  in plan.Columns)
            {
                if (!TryMatchElevation(cr.BottomLevelName, cr.BottomElevM, etabsElevMap,
                        out _, out _))
                    ltsMissing.Add($"Column '{cr.DorleVanId}' bottom '{cr.BottomLevelName}'");
                if (!TryMatchElevation(cr.TopLevelName, cr.TopElevM, etabsElevMap,
                        out _, out _))
                    ltsMissing.Add($"Column '{cr.DorleVanId}' top '{cr.TopLevelName}'");
            }
            foreach (var br in plan.Beams)
            {
                if (!TryMatchElevation(br.LevelName, br.ElevM, etabsElevMap,
                        out _, out _))
                    ltsMissing.Add($"Beam '{br.DorleVanId}' level '{br.LevelName}'");
            }
            if (ltsMissing.Count > 0)
            {
                result.Blocked = true;
                result.Errors.Add(
                    "BLOCKED — Builder levels could not be mapped to ETABS stories. " +
                    "Run Write Base Model first.");
                foreach (var m in ltsMissing)
                    result.Errors.Add($"  Missing: {m}");
                return;
            }
        }

        // Matched ETABS elevations replace the Builder elevations for drawing. Keys are unique
        // because BuildPlan already deduplicated the ids.
        var colFrameMatch = new Dictionary<string, (double Bot, double Top)>(StringComparer.Ordinal);
        var beamZMatch    = new Dictionary<string, double>(StringComparer.Ordinal);

        // Every match succeeds here because the coverage check passed. A warning only appears when
        // the story was found by elevation instead of by name. A case-only name difference counts
        // as a name match, because the story map ignores case.
        foreach (var cr  in plan.Columns)
        {
            TryMatchElevation(cr.BottomLevelName, cr.BottomElevM, etabsElevMap,
                out var bm, out var bmh);
            TryMatchElevation(cr.TopLevelName, cr.TopElevM, etabsElevMap,
                out var tm, out var tmh);
            if (bmh != cr.BottomLevelName)
                result.Warnings.Add(
                    $"Column '{cr.DorleVanId}' bottom '{cr.BottomLevelName}' matched ETABS '{bmh}' by elevation.");
            if (tmh != cr.TopLevelName)
                result.Warnings.Add(
                    $"Column '{cr.DorleVanId}' top '{cr.TopLevelName}' matched ETABS '{tmh}' by elevation.");
            colFrameMatch[cr.DorleVanId] = (bm, tm);
        }
        foreach (var br in plan.Beams)
        {
            TryMatchElevation(br.LevelName, br.ElevM, etabsElevMap,
                out var zm, out var zmh);
            if (zmh != br.LevelName)
                result.Warnings.Add(
                    $"Beam '{br.DorleVanId}' level '{br.LevelName}' matched ETABS '{zmh}' by elevation.");
            beamZMatch[br.DorleVanId] = zm;
        }

        // Resolve modifier assignment method.
        bool useAssignInSectionDefinition =
            plan.Modifiers?.AssignmentMethod == ModifierAssignmentMethod.AssignInSectionDefinition;
        // When there are no modifier settings, both flags are false and no modifiers are written.
        bool useAssignToElements =
            plan.Modifiers?.AssignmentMethod == ModifierAssignmentMethod.AssignToElements;
        // Per-object writes follow element assignment exactly. The combined condition at each call
        // site reduces to that single flag.
        bool writeFrameObjOverrides = useAssignToElements;

        var modifierMethodDesc = plan.Modifiers == null ? "none"
            : useAssignInSectionDefinition ? "AssignInSectionDefinition"
            : "AssignToElements";
        log.Add($"  Modifier assignment method: {modifierMethodDesc}");

        // Cover values in metres, as passed to SetRebarColumn / SetRebarBeam.
        double colCoverM  = (plan.Cover?.CoverForKey("Columns", 40) ?? 40.0) * 0.001;
        double beamCoverM = (plan.Cover?.CoverForKey("Beams",   40) ?? 40.0) * 0.001;
        log.Add($"  Cover: column={colCoverM * 1000:G4}mm beam={beamCoverM * 1000:G4}mm");

        // The existing names are compared case-insensitively. A planned section differing only in
        // case from an existing one counts as existing and is not redefined. Each newly created
        // section is added to this set so that frame objects can find it.
        var existingSections = ReadExistingSectionNames(sap, log);
        log.Add($"  Existing ETABS frame sections: {existingSections.Count}");

        // Rebar materials must exist before SetRebarColumn or SetRebarBeam refers to them.
        EnsureRequiredRebarMaterials(sap, plan.RequiredRebarMaterials, log, result);

        // Define Rebar Sizes in ETABS before SetRebarColumn so the named size
        // resolves; only when column reinforcement exists.
        if (rebarSizes != null)
        {
            bool hasReinf = plan.ColumnSections.Any(s =>
                s.Reinforcement != null && s.Reinforcement.IsValid);
            if (hasReinf)
            {
                // The BuildReport passed in is a fresh object that is not kept. Only the shared
                // log records what this step did.
                BuilderRebarSizes.EnsureBuilderRebarSizesDefined(sap, rebarSizes, new BuildReport(), log, null);
                log.Add("  Rebar Sizes ensured in ETABS before SetRebarColumn (R1).");
            }
        }

        string colRebarLonMat  = plan.ColRebarLonMat;
        string colRebarTiesMat = plan.ColRebarTiesMat;
        string beamRebarLonMat = plan.BeamRebarLonMat;
        string beamRebarStiMat = plan.BeamRebarStiMat;

        // Both materials must be resolved. With only one, no rebar is assigned to that element
        // type at all.
        bool colRebarAssignable  = !string.IsNullOrEmpty(colRebarLonMat) && !string.IsNullOrEmpty(colRebarTiesMat);
        bool beamRebarAssignable = !string.IsNullOrEmpty(beamRebarLonMat) && !string.IsNullOrEmpty(beamRebarStiMat);

        log.Add($"  Rebar resolved: colLon={colRebarLonMat} colTies={colRebarTiesMat} " +
                $"beamLon={beamRebarLonMat} beamSti={beamRebarStiMat}");
        if (!colRebarAssignable)
            result.Warnings.Add($"SetRebarColumn will be skipped: colLon='{colRebarLonMat}' colTies='{colRebarTiesMat}' — one or both materials unresolved.");
        if (!beamRebarAssignable)
            result.Warnings.Add($"SetRebarBeam will be skipped: beamLon='{beamRebarLonMat}' beamSti='{beamRebarStiMat}' — one or both materials unresolved.");

        // Counts sections, not columns. An existing section counts as skipped but can still get
        // section modifiers below.
        foreach (var sec in plan.ColumnSections)
        {
            result.SectionsAttempted++;
            if (existingSections.Contains(sec.Name))
            {
                result.SectionsSkipped++;
                log.Add($"  Col section '{sec.Name}': existed — geometry not redefined.");
            }
            else
            {
                int rc;
                if (sec.IsCircular)
                {
                    // A non-positive diameter fails the section and skips its rebar and modifiers.
                    // Columns using it then fail with "not available".
                    if (sec.DiameterMm <= 0)
                    {
                        result.SectionsFailed++;
                        result.Errors.Add($"Circular col section '{sec.Name}': " +
                            $"DiameterMm={sec.DiameterMm:G4} is invalid — section skipped.");
                        continue;
                    }
                    double dM = sec.DiameterMm * unitSystem.LengthDimFactor;
                    // The last three arguments, -1 and two empty strings, are the same for every
                    // section this method defines.
                    rc = sap.PropFrame.SetCircle(sec.Name, sec.EtabsMaterialName, dM, -1, "", "");
                    log.Add($"  Col section '{sec.Name}': SetCircle(DiameterMm={sec.DiameterMm:G4} → D={dM:G4}m, mat={sec.EtabsMaterialName}) rc={rc}");
                }
                else
                {
                    // Depth goes to T3 and width to T2, in both the column and beam loops.
                    // Example: width 300 and depth 600 give T3 from 600 and T2 from 300.
                    double hx = sec.DepthMm * unitSystem.LengthDimFactor;
                    double hy = sec.WidthMm * unitSystem.LengthDimFactor;
                    rc = sap.PropFrame.SetRectangle(sec.Name, sec.EtabsMaterialName, hx, hy, -1, "", "");
                    log.Add($"  Col section '{sec.Name}': SetRectangle(T3={hx:G4}m T2={hy:G4}m, mat={sec.EtabsMaterialName}) rc={rc}");
                }

                // Any failure skips rebar and modifiers, and the section never enters the existing
                // set. A failed circular section is an error, while a failed rectangular one is
                // only a warning.
                if (rc != 0)
                {
                    result.SectionsFailed++;
                    if (sec.IsCircular)
                        result.Errors.Add($"Circular col section '{sec.Name}': SetCircle FAILED rc={rc}. " +
                            $"Column will be skipped.");
                    else
                        result.Warnings.Add($"Col section '{sec.Name}': SetRectangle rc={rc}.");
                    continue;
                }
                result.SectionsSucceeded++;
                existingSections.Add(sec.Name);

                // Bars are only set on sections created in this run. Sections that already existed
                // keep whatever reinforcement ETABS holds.
                if (colRebarAssignable && sec.Reinforcement is { IsValid: true } reinf)
                {
                    int rrc;
                    // A circular section passes 2 and 2 with the total bar count. A rectangular
                    // one passes 1 and 1 with bars along width and then depth, plus 2 and 2 near
                    // the end. Both pass a fixed 0.15 and false last.
                    if (reinf.IsCircular)
                    {
                        rrc = sap.PropFrame.SetRebarColumn(
                            sec.Name, colRebarLonMat, colRebarTiesMat,
                            2, 2, colCoverM,
                            reinf.TotalBarCount, 0, 0,
                            reinf.MainBarId, reinf.TieBarId ?? "",
                            0.15, 0, 0, false);
                    }
                    else
                    {
                        rrc = sap.PropFrame.SetRebarColumn(
                            sec.Name, colRebarLonMat, colRebarTiesMat,
                            1, 1, colCoverM,
                            0, reinf.BarsAlongWidth, reinf.BarsAlongDepth,
                            reinf.MainBarId, reinf.TieBarId ?? "",
                            0.15, 2, 2, false);
                    }
                    log.Add($"    SetRebarColumn(ACCEPTED {(reinf.IsCircular ? $"circular N={reinf.TotalBarCount}" : $"{reinf.BarsAlongWidth}x{reinf.BarsAlongDepth}")} " +
                            $"main={reinf.MainBarId} tie={reinf.TieBarId} cover={colCoverM*1000:G4}mm) rc={rrc}");
                    // A nonzero return only warns, because the section itself was created. The
                    // message points at bar sizes that may not be defined.
                    if (rrc != 0)
                        result.Warnings.Add($"Col section '{sec.Name}': SetRebarColumn rc={rrc} — bar size '{reinf.MainBarId}'/'{reinf.TieBarId}' may be undefined in ETABS.");
                }
                else if (colRebarAssignable)
                {
                    log.Add($"  Col section '{sec.Name}': no accepted reinforcement — geometry-only (SetRebarColumn skipped).");
                }
            }

            // Section-wide modifiers — only when method is AssignInSectionDefinition.
            if (useAssignInSectionDefinition)
            {
                var mArr = sec.FrameModifiers;
                int mRc = sap.PropFrame.SetModifiers(sec.Name, ref mArr);
                log.Add($"  Col section '{sec.Name}': PropFrame.SetModifiers rc={mRc} [{string.Join(",", mArr.Select(v => v.ToString("G4")))}]");
                if (mRc != 0)
                    result.Warnings.Add($"Col section '{sec.Name}': PropFrame.SetModifiers rc={mRc}.");
            }
        }

        // Beam sections follow the column pattern, but every failure here is only a warning.
        foreach (var sec in plan.BeamSections)
        {
            result.SectionsAttempted++;
            if (existingSections.Contains(sec.Name))
            {
                result.SectionsSkipped++;
                log.Add($"  Beam section '{sec.Name}': existed — geometry not redefined.");
            }
            else
            {
                double hx = sec.DepthMm * unitSystem.LengthDimFactor;  // vertical depth  (T3)
                double hy = sec.WidthMm * unitSystem.LengthDimFactor;  // plan width      (T2)
                int rc = sap.PropFrame.SetRectangle(sec.Name, sec.EtabsMaterialName, hx, hy, -1, "", "");
                log.Add($"  Beam section '{sec.Name}': SetRectangle(T3={hx:G4}m T2={hy:G4}m, mat={sec.EtabsMaterialName}) rc={rc}");
                if (rc != 0)
                {
                    result.SectionsFailed++;
                    result.Warnings.Add($"Beam section '{sec.Name}': SetRectangle rc={rc}.");
                    continue;
                }
                result.SectionsSucceeded++;
                existingSections.Add(sec.Name);

                if (beamRebarAssignable)
                {
                    // The same cover is used for top and bottom, and the four reinforcement-area
                    // values are all zero.
                    int rrc = sap.PropFrame.SetRebarBeam(
                        sec.Name, beamRebarLonMat, beamRebarStiMat,
                        beamCoverM, beamCoverM, 0, 0, 0, 0);
                    log.Add($"    SetRebarBeam(lon={beamRebarLonMat}, sti={beamRebarStiMat}, coverTop={beamCoverM*1000:G4}mm, coverBot={beamCoverM*1000:G4}mm) rc={rrc}");
                    if (rrc != 0)
                        result.Warnings.Add($"Beam section '{sec.Name}': SetRebarBeam rc={rrc} — may fall back to ETABS defaults.");
                }
            }

            if (useAssignInSectionDefinition)
            {
                var mArr = sec.FrameModifiers;
                int mRc = sap.PropFrame.SetModifiers(sec.Name, ref mArr);
                log.Add($"  Beam section '{sec.Name}': PropFrame.SetModifiers rc={mRc} [{string.Join(",", mArr.Select(v => v.ToString("G4")))}]");
                if (mRc != 0)
                    result.Warnings.Add($"Beam section '{sec.Name}': PropFrame.SetModifiers rc={mRc}.");
            }
        }

        // Frame objects.
        const double Epsilon = 1e-6;
        // Holds only the segment names generated in this method. Beams and links use the unique
        // names already allocated by BuildPlan.
        var usedFrameNames = new HashSet<string>(StringComparer.Ordinal);
        bool orientationLogged = false;

        foreach (var cr in plan.Columns)
        {
            // Every planned column has a match once the coverage check has passed.
            if (!colFrameMatch.TryGetValue(cr.DorleVanId, out var frameZs))
                continue;

            double botZ = frameZs.Bot;
            double topZ = frameZs.Top;

            // Stories whose elevation lies within the column span, with 1e-6 tolerance, become
            // segment ends. Example: bottom 0.0 and top 7.0 with stories at 0.0, 3.5 and 7.0 give
            // two segments, 0.0 to 3.5 and 3.5 to 7.0.
            var suppStories = etabsLevelsSorted
                .Where(lv => lv.Value >= botZ - Epsilon && lv.Value <= topZ + Epsilon)
                .ToList();

            // At least two stories are needed to draw even one segment. The column counts as
            // failed once.
            if (suppStories.Count < 2)
            {
                result.ColumnsFailed++;
                // Hyphens are removed and the first 8 characters are kept. This short form appears
                // in messages and segment names.
                var col = cr.DorleVanId.Replace("-", "");
                var colShort = col.Substring(0, Math.Min(8, col.Length));
                result.Errors.Add(
                    $"Column '{cr.Label}' ({colShort}…): only {suppStories.Count} ETABS level(s) in " +
                    $"[{botZ:F3}m, {topZ:F3}m] — no segments created.");
                continue;
            }

            {
                var col      = cr.DorleVanId.Replace("-", "");
                var colShort = col.Substring(0, Math.Min(8, col.Length));
                int nSeg     = suppStories.Count - 1;

                log.Add($"  Column '{cr.Label}' ({colShort}…): {nSeg} segment(s) " +
                        $"x={cr.CenterXM:F3}m y={cr.CenterYM:F3}m " +
                        $"sec='{cr.EtabsSectionName}'");

                // One angle serves every segment of the column.
                var orient = OrientationAngle(cr.RotationDeg, cr.IsCircular);

                // Orientation diagnostic for the first column only.
                if (!orientationLogged)
                {
                    orientationLogged = true;
                    log.Add($"    [OrientDiag] Builder rot={cr.RotationDeg:F2}° W={cr.WidthMm:G0}mm " +
                            $"D={cr.DepthMm:G0}mm circular={cr.IsCircular} → ETABS angle={orient:F2}°");
                }

                // A column whose section was not created or found fails as a whole, with no
                // segments drawn.
                if (!existingSections.Contains(cr.EtabsSectionName))
                {
                    result.ColumnsFailed++;
                    result.Errors.Add(
                        $"Column '{cr.Label}': section '{cr.EtabsSectionName}' not available — " +
                        $"all {nSeg} segment(s) skipped.");
                    continue;
                }

                var segs = new List<string>();
                for (int seg = 0; seg < nSeg; seg++)
                {
                    double z1      = suppStories[seg].Value;
                    double z2      = suppStories[seg + 1].Value;
                    var    fromSto = Sanitise(suppStories[seg].Key);
                    var    toSto   = Sanitise(suppStories[seg + 1].Key);

                    // Two stories at the same elevation give a zero-height pair, which is skipped.
                    // Its index is then missing from the object map.
                    if (z2 - z1 < Epsilon)
                    {
                        log.Add($"    Seg {seg}: zero-height at z={z1:F3}m — skipped.");
                        continue;
                    }

                    // Example: stories "Level 1" and "Level 2" give OC_COL_<short
                    // id>_Level_1_Level_2. A name over 60 characters falls back to the segment
                    // index instead.
                    string hint = $"OC_COL_{colShort}_{fromSto}_{toSto}";
                    if (hint.Length > 60)
                        hint = $"OC_COL_{colShort}_S{seg}";

                    var uid = AllocateUnique(hint, usedFrameNames);
                    // Attempted, succeeded and failed counts here are per segment. A whole column
                    // that fails above adds to the same failed count.
                    result.ColumnsAttempted++;

                    string rowName = "";
                    // Each segment is a vertical frame at the column centre. ETABS returns the
                    // name it actually used in rowName, and that returned name is the one
                    // recorded.
                    int arc = sap.FrameObj.AddByCoord(
                        cr.CenterXM, cr.CenterYM, z1,
                        cr.CenterXM, cr.CenterYM, z2,
                        ref rowName, cr.EtabsSectionName, uid, "Global");

                    log.Add($"    Seg {seg} [{suppStories[seg].Key}→{suppStories[seg+1].Key}] " +
                            $"z1={z1:F3}m z2={z2:F3}m rc={arc} etabs='{rowName}'");

                    if (arc != 0)
                    {
                        result.ColumnsFailed++;
                        result.Errors.Add($"Col seg '{uid}': AddByCoord rc={arc}.");
                        continue;
                    }

                    result.ColumnsSucceeded++;
                    segs.Add(rowName);
                    // Segment keys carry the index in brackets. BuildReportText relies on that
                    // bracket to keep segments out of its frame list.
                    result.ObjectMap[$"{cr.DorleVanId}[{seg}]"] = rowName;

                    // Circular sections get no local-axis rotation.
                    if (!cr.IsCircular)
                    {
                        int sla = sap.FrameObj.SetLocalAxes(rowName, orient,
                            ETABSv1.eItemType.Objects);
                        log.Add($"      SetLocalAxes(ang={orient:F2}°) rc={sla}");
                        if (sla != 0)
                            result.Warnings.Add($"Col seg '{rowName}': SetLocalAxes(ang={orient:F2}°) rc={sla}.");
                    }

                    if (useAssignToElements && writeFrameObjOverrides)
                    {
                        // The modifier values are fetched again for every segment.
                        var mArr = ModifierValueLookup.GetFrameModifierValues(plan.Modifiers, "Column");
                        ApplyFrameObjModifiers(sap, rowName, mArr, log, result);
                    }
                }

                // Only columns with at least one drawn segment appear in the segment map.
                if (segs.Count > 0)
                    result.ColumnSegmentMap[cr.DorleVanId] = segs;
            }
        }

        // Beams — one 2-node segment.
        foreach (var br in plan.Beams)
        {
            if (!beamZMatch.TryGetValue(br.DorleVanId, out var bz))
                continue;
            // A beam counts as attempted before its section is checked, so a missing section also
            // counts as a failure.
            result.BeamsAttempted++;

            if (!existingSections.Contains(br.EtabsSectionName))
            {
                result.BeamsFailed++;
                result.Errors.Add(
                    $"Beam '{br.EtabsUserName}': section '{br.EtabsSectionName}' not available.");
                continue;
            }

            string rowName = "";
            // Both ends are drawn at the matched story elevation, using the user name allocated in
            // the plan.
            int arc = sap.FrameObj.AddByCoord(
                br.StartXM, br.StartYM, bz,
                br.EndXM,   br.EndYM,   bz,
                ref rowName, br.EtabsSectionName, br.EtabsUserName, "Global");

            log.Add($"  Beam '{br.EtabsUserName}' ({br.Label}): " +
                    $"x1={br.StartXM:F3} y1={br.StartYM:F3} x2={br.EndXM:F3} y2={br.EndYM:F3} " +
                    $"z={bz:F3}m sec='{br.EtabsSectionName}' rc={arc} etabs='{rowName}'");

            if (arc != 0)
            {
                result.BeamsFailed++;
                result.Errors.Add($"Beam '{br.EtabsUserName}': AddByCoord rc={arc}.");
                continue;
            }

            result.BeamsSucceeded++;
            // Beam keys have no brackets, so they appear in the report's frame list.
            result.ObjectMap[br.DorleVanId] = rowName;
            result.BeamObjectMap[br.DorleVanId] = rowName;

            // Beam local axes are not assigned.
            log.Add("    Beam local axis not assigned in v1.");

            if (useAssignToElements && writeFrameObjOverrides)
            {
                var mArr = ModifierValueLookup.GetFrameModifierValues(plan.Modifiers, "Beam");
                ApplyFrameObjModifiers(sap, rowName, mArr, log, result);
            }
        }

        // Rigid link elements after frame object creation.
        if (plan.RigidLinks.Count > 0 && EnsureRigidLinkProperty(sap, log, result))
        {
            foreach (var rl in plan.RigidLinks)
            {
                result.LinksAttempted++;
                string linkRow = "";
                int lrc = sap.LinkObj.AddByCoord(
                    rl.IXM, rl.IYM, rl.IZM,
                    rl.JXM, rl.JYM, rl.JZM,
                    ref linkRow, false,
                    RigidLinkPropName,
                    rl.EtabsUserName,
                    "Global");
                log.Add($"  Link '{rl.EtabsUserName}': I=({rl.IXM:F3},{rl.IYM:F3},{rl.IZM:F3}) " +
                        $"J=({rl.JXM:F3},{rl.JYM:F3},{rl.JZM:F3}) rc={lrc} etabs='{linkRow}'");

                if (lrc != 0)
                {
                    result.LinksFailed++;
                    result.Errors.Add($"Link '{rl.EtabsUserName}': AddByCoord rc={lrc}.");
                }
                else
                {
                    result.LinksSucceeded++;
                }
            }
        }
    }

    // =========================================================================
    // Private helpers
    // =========================================================================

    /// <summary>
    /// Ensure the rigid link property exists with all 6 DOF fixed. An existing
    /// non-rigid property of the same name is never overwritten.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(
        System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static bool EnsureRigidLinkProperty(ETABSv1.cSapModel sap, List<string> log, BuildResult result)
    {
        try
        {
            bool[]   dof       = new bool[6];
            bool[]   isFixed   = new bool[6];
            double[] ke        = new double[6];
            double[] ce        = new double[6];
            double   dj2       = 0;
            double   dj3       = 0;
            bool     keCoupled = false;
            bool     ceCoupled = false;
            string   notes     = "";
            string   guid      = "";

            // A zero return means a linear property with this name exists. It is reused only when
            // all six degrees of freedom are fixed, and is never changed. Any other return code
            // leads to defining the property.
            if (sap.PropLink.GetLinear(RigidLinkPropName, ref dof, ref isFixed, ref ke, ref ce,
                    ref dj2, ref dj3, ref keCoupled, ref ceCoupled, ref notes, ref guid) == 0)
            {
                // The length check keeps a short returned array from being indexed past its end.
                bool allFixed = isFixed.Length >= 6
                    && isFixed[0] && isFixed[1] && isFixed[2]
                    && isFixed[3] && isFixed[4] && isFixed[5];
                if (!allFixed)
                {
                    result.Errors.Add("Link property 'OC_RIGID LINK' already exists with conflicting (non-rigid) properties — not overwritten; rigid links skipped.");
                    log.Add("  Link prop 'OC_RIGID LINK' exists but is not all-6-DOF-fixed — skipped (no overwrite).");
                    return false;
                }
                log.Add("  Link prop 'OC_RIGID LINK' already exists and is rigid — reused.");
                return true;
            }

            // All six degrees of freedom are active and fixed, with zero stiffness and damping
            // arrays.
            bool[]   newDof   = { true, true, true, true, true, true };
            bool[]   newFixed = { true, true, true, true, true, true };
            double[] newKe    = new double[6];
            double[] newCe    = new double[6];
            int setRc = sap.PropLink.SetLinear(RigidLinkPropName, ref newDof, ref newFixed, ref newKe, ref newCe,
                0, 0, false, false, "", "");
            if (setRc != 0)
            {
                result.Errors.Add($"Link property '{RigidLinkPropName}': SetLinear rc={setRc}.");
                return false;
            }

            // Weight and mass are set to zero. A failure here only warns, and the links are still
            // drawn.
            int massRc = sap.PropLink.SetWeightAndMass(RigidLinkPropName, 0, 0, 0, 0, 0);
            if (massRc != 0)
                result.Warnings.Add($"Link property '{RigidLinkPropName}': SetWeightAndMass rc={massRc}.");

            log.Add("  Link prop 'OC_RIGID LINK' defined (Linear, all 6 DOF fixed, mass=0, weight=0).");
            return true;
        }
        catch (Exception ex)
        {
            // Any exception counts as failure, so all rigid links are skipped.
            result.Errors.Add($"Link property '{RigidLinkPropName}': {ex.GetType().Name}: {ex.Message}");
            return false;
        }
    }

    [System.Runtime.CompilerServices.MethodImpl(
        System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static void ApplyFrameObjModifiers(
        ETABSv1.cSapModel sap, string frameName, double[] mods, List<string> log, BuildResult result)
    {
        try
        {
            // After a successful set, the values are read back into an 8-slot array. Only the
            // return code of the read-back is checked, not the values.
            double[] values = mods;
            int rc = sap.FrameObj.SetModifiers(frameName, ref values, ETABSv1.eItemType.Objects);
            log.Add($"      FrameObj.SetModifiers('{frameName}') rc={rc}");
            if (rc != 0)
            {
                result.Warnings.Add($"Frame '{frameName}': FrameObj.SetModifiers rc={rc}.");
                return;
            }

            double[] readBack = new double[8];
            int getRc = sap.FrameObj.GetModifiers(frameName, ref readBack);
            if (getRc != 0)
                result.Warnings.Add($"Frame '{frameName}': GetModifiers read-back rc={getRc}.");
        }
        catch (Exception ex)
        {
            // Exceptions become warnings, so one failing frame does not stop the draw.
            log.Add("      FrameObj.SetModifiers('" + frameName + "') failed: " + ex.Message);
            result.Warnings.Add("Frame '" + frameName + "': FrameObj.SetModifiers threw: " + ex.Message);
        }
    }

    [System.Runtime.CompilerServices.MethodImpl(
        System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static HashSet<string> ReadExistingSectionNames(ETABSv1.cSapModel sap, List<string> log)
    {
        // Rectangular, circle and general section names are gathered case-insensitively. An
        // exception is logged, and whatever was gathered so far is returned.
        var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        try
        {
            int rectCount = 0;
            string[] rectNames = Array.Empty<string>();
            int rectRc = sap.PropFrame.GetNameList(ref rectCount, ref rectNames, ETABSv1.eFramePropType.Rectangular);
            log.Add($"  PropFrame.GetNameList(Rectangular): rc={rectRc}, count={rectCount}");
            if (rectRc == 0 && rectNames != null)
            {
                foreach (var n in rectNames)
                    names.Add(n);
            }

            int circCount = 0;
            string[] circNames = Array.Empty<string>();
            int circRc = sap.PropFrame.GetNameList(ref circCount, ref circNames, ETABSv1.eFramePropType.Circle);
            log.Add($"  PropFrame.GetNameList(Circle): rc={circRc}, count={circCount}");
            if (circRc == 0 && circNames != null)
            {
                foreach (var n in circNames)
                    names.Add(n);
            }

            int generalCount = 0;
            string[] generalNames = Array.Empty<string>();
            // A failed general-type query is ignored without a log line, unlike the two queries
            // above.
            if (sap.PropFrame.GetNameList(ref generalCount, ref generalNames, ETABSv1.eFramePropType.General) == 0
                && generalNames != null)
            {
                foreach (var n in generalNames)
                    names.Add(n);
            }
        }
        catch (Exception ex)
        {
            log.Add("  ReadExistingSectionNames failed: " + ex.Message);
        }
        return names;
    }

    private static string BuildReportText(BuildResult result, ModelReport? status, BuildPlan? plan)
    {
        // Sections of the report appear depending on which of status and plan are present.
        // Counters, the log, warnings and errors always come from the result.
        var sb = new StringBuilder();
        sb.AppendLine(Strings.Resolve(Tables.DataBlock0211.Bytes, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01));
        sb.AppendLine(Strings.Resolve(Tables.DataBlock0311.Bytes, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01));
        sb.AppendLine(Strings.Resolve(Tables.DataBlock0411.Bytes, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01));
        sb.AppendLine();
        sb.AppendLine(Strings.Resolve(Tables.DataBlock0511.Bytes, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01));
        sb.AppendLine(Strings.Resolve(Tables.DataBlock0611.Bytes, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01));

        if (status == null)
        {
            sb.AppendLine(Strings.Resolve(Tables.DataBlock0711.Bytes, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01));
        }
        else
        {
            sb.AppendLine(
                Strings.Resolve(Tables.DataBlock0811.Bytes, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) +
                (status.Connection.Success
                    ? Strings.Resolve(Tables.DataBlock1011.Bytes, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01)
                    : Strings.Resolve(Tables.DataBlock0911.Bytes, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01)));
            if (status.Connection.Success)
            {
                sb.AppendLine(Strings.Resolve(Tables.DataBlock1111.Bytes, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) + status.ProgramVersion);

                // A lock state has three possible values: unknown, locked or unlocked.
                string lockText = !status.ModelIsLocked.HasValue
                    ? Strings.Resolve(Tables.DataBlock1311.Bytes, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01)
                    : status.ModelIsLocked.Value
                        ? Strings.Resolve(Tables.DataBlock1511.Bytes, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01)
                        : Strings.Resolve(Tables.DataBlock1411.Bytes, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01);
                sb.AppendLine(Strings.Resolve(Tables.DataBlock1211.Bytes, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) + lockText);
                sb.AppendLine(Strings.Resolve(Tables.DataBlock1611.Bytes, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) + status.FrameObjCount);
                sb.AppendLine(Strings.Resolve(Tables.DataBlock1711.Bytes, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) + status.AreaObjCount);
                sb.AppendLine(Strings.Resolve(Tables.DataBlock1811.Bytes, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) + status.PointObjCount);
            }
        }
        sb.AppendLine(Strings.Resolve(Tables.DataBlock1911.Bytes, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) + result.SafetyStatus);

        if (plan != null)
        {
            // Cover is shown in millimetres straight from the plan settings, not converted.
            double colCover  = plan.Cover?.CoverForKey(Strings.Resolve(Tables.DataBlock2011.Bytes, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01), 40) ?? 40.0;
            double beamCover = plan.Cover?.CoverForKey(Strings.Resolve(Tables.DataBlock2111.Bytes, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01), 40) ?? 40.0;
            sb.AppendLine();
            sb.AppendLine(Strings.Resolve(Tables.DataBlock2211.Bytes, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01));
            sb.AppendLine(Strings.Resolve(Tables.DataBlock2311.Bytes, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01));
            sb.AppendLine(
                Strings.Resolve(Tables.DataBlock2411.Bytes, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) +
                colCover.ToString(Strings.Resolve(Tables.DataBlock2511.Bytes, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01)) +
                Strings.Resolve(Tables.DataBlock2611.Bytes, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01));
            sb.AppendLine(
                Strings.Resolve(Tables.DataBlock2711.Bytes, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) +
                beamCover.ToString(Strings.Resolve(Tables.DataBlock2811.Bytes, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01)) +
                Strings.Resolve(Tables.DataBlock2911.Bytes, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01));
            sb.AppendLine(
                Strings.Resolve(Tables.DataBlock3011.Bytes, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) +
                (string.IsNullOrEmpty(plan.ColRebarLonMat)
                    ? Strings.Resolve(Tables.DataBlock3111.Bytes, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01)
                    : plan.ColRebarLonMat) +
                Strings.Resolve(Tables.DataBlock3211.Bytes, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01));
            sb.AppendLine(
                Strings.Resolve(Tables.DataBlock3311.Bytes, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) +
                (string.IsNullOrEmpty(plan.ColRebarTiesMat)
                    ? Strings.Resolve(Tables.DataBlock3411.Bytes, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01)
                    : plan.ColRebarTiesMat) +
                Strings.Resolve(Tables.DataBlock3511.Bytes, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01));
            sb.AppendLine(
                Strings.Resolve(Tables.DataBlock3611.Bytes, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) +
                (string.IsNullOrEmpty(plan.BeamRebarLonMat)
                    ? Strings.Resolve(Tables.DataBlock3711.Bytes, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01)
                    : plan.BeamRebarLonMat) +
                Strings.Resolve(Tables.DataBlock3811.Bytes, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01));
            sb.AppendLine(
                Strings.Resolve(Tables.DataBlock3911.Bytes, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) +
                (string.IsNullOrEmpty(plan.BeamRebarStiMat)
                    ? Strings.Resolve(Tables.DataBlock4011.Bytes, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01)
                    : plan.BeamRebarStiMat) +
                Strings.Resolve(Tables.DataBlock4111.Bytes, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01));
        }

        sb.AppendLine();
        sb.AppendLine(Strings.Resolve(Tables.DataBlock4211.Bytes, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01));
        sb.AppendLine(Strings.Resolve(Tables.DataBlock4311.Bytes, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01));
        if (plan == null)
        {
            sb.AppendLine(Strings.Resolve(Tables.DataBlock4411.Bytes, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01));
        }
        else
        {
            sb.AppendLine(Strings.Resolve(Tables.DataBlock4511.Bytes, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) + plan.Columns.Count);
            sb.AppendLine(Strings.Resolve(Tables.DataBlock4611.Bytes, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) + plan.Beams.Count);
            sb.AppendLine(Strings.Resolve(Tables.DataBlock4711.Bytes, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) + plan.ColumnSections.Count);
            sb.AppendLine(Strings.Resolve(Tables.DataBlock4811.Bytes, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) + plan.BeamSections.Count);
            sb.AppendLine(
                Strings.Resolve(Tables.DataBlock4911.Bytes, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) +
                (string.IsNullOrEmpty(plan.ColRebarLonMat)
                    ? Strings.Resolve(Tables.DataBlock5011.Bytes, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01)
                    : plan.ColRebarLonMat));
            sb.AppendLine(
                Strings.Resolve(Tables.DataBlock5111.Bytes, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) +
                (string.IsNullOrEmpty(plan.ColRebarTiesMat)
                    ? Strings.Resolve(Tables.DataBlock5211.Bytes, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01)
                    : plan.ColRebarTiesMat));
            sb.AppendLine(
                Strings.Resolve(Tables.DataBlock5311.Bytes, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) +
                (string.IsNullOrEmpty(plan.BeamRebarLonMat)
                    ? Strings.Resolve(Tables.DataBlock5411.Bytes, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01)
                    : plan.BeamRebarLonMat));
            sb.AppendLine(
                Strings.Resolve(Tables.DataBlock5510.Bytes, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) +
                (string.IsNullOrEmpty(plan.BeamRebarStiMat)
                    ? Strings.Resolve(Tables.DataBlock5610.Bytes, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01)
                    : plan.BeamRebarStiMat));
            sb.AppendLine(Strings.Resolve(Tables.DataBlock579.Bytes, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) + plan.PlanWarnings.Count);
            sb.AppendLine(Strings.Resolve(Tables.DataBlock588.Bytes, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) + plan.PlanErrors.Count);
        }

        sb.AppendLine();
        sb.AppendLine(Strings.Resolve(Tables.DataBlock598.Bytes, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01));
        sb.AppendLine(Strings.Resolve(Tables.DataBlock608.Bytes, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01));
        sb.AppendLine(Strings.Resolve(Tables.ByteTable014.Payload01, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) + result.SectionsAttempted);
        sb.AppendLine(Strings.Resolve(Tables.ByteTable025.Payload02, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) + result.SectionsSucceeded);
        sb.AppendLine(
            Strings.Resolve(Tables.ByteTable035.Payload03, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) + result.SectionsSkipped +
            Strings.Resolve(Tables.ByteTable045.Payload04, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01));
        sb.AppendLine(Strings.Resolve(Tables.ByteTable055.Payload05, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) + result.SectionsFailed);

        sb.AppendLine();
        sb.AppendLine(Strings.Resolve(Tables.ByteTable065.Payload06, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01));
        sb.AppendLine(Strings.Resolve(Tables.ByteTable075.Payload07, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01));
        sb.AppendLine(Strings.Resolve(Tables.ByteTable085.Payload08, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) + (plan?.Columns.Count ?? 0));
        sb.AppendLine(Strings.Resolve(Tables.ByteTable095.Payload09, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) + result.ColumnsAttempted);
        sb.AppendLine(Strings.Resolve(Tables.ByteTable105.Payload10, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) + result.ColumnsSucceeded);
        sb.AppendLine(Strings.Resolve(Tables.ByteTable115.Payload11, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) + result.ColumnsFailed);
        sb.AppendLine(Strings.Resolve(Tables.ByteTable125.Payload12, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) + result.ColumnsSkipped);

        sb.AppendLine();
        sb.AppendLine(Strings.Resolve(Tables.ByteTable135.Payload13, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01));
        sb.AppendLine(Strings.Resolve(Tables.ByteTable145.Payload14, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01));
        sb.AppendLine(Strings.Resolve(Tables.ByteTable155.Payload15, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) + result.BeamsAttempted);
        sb.AppendLine(Strings.Resolve(Tables.ByteTable165.Payload16, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) + result.BeamsSucceeded);
        sb.AppendLine(Strings.Resolve(Tables.ByteTable175.Payload17, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) + result.BeamsFailed);
        sb.AppendLine(Strings.Resolve(Tables.ByteTable185.Payload18, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) + result.BeamsSkipped);

        if (result.ColumnSegmentMap.Count > 0)
        {
            sb.AppendLine();
            sb.AppendLine(Strings.Resolve(Tables.ByteTable195.Payload19, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01));
            sb.AppendLine(Strings.Resolve(Tables.ByteTable205.Payload20, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01));
            foreach (var (columnId, segments) in result.ColumnSegmentMap)
            {
                // Column ids longer than 24 characters are cut to 24 and given a suffix.
                string shortId = columnId.Length > 24
                    ? columnId.Substring(0, 24) + Strings.Resolve(Tables.ByteTable215.Payload21, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01)
                    : columnId;
                sb.AppendLine(
                    Strings.Resolve(Tables.ByteTable225.Payload22, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) + shortId +
                    Strings.Resolve(Tables.ByteTable235.Payload23, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) + segments.Count +
                    Strings.Resolve(Tables.ByteTable245.Payload24, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01));
                foreach (var segment in segments)
                    sb.AppendLine(Strings.Resolve(Tables.ByteTable255.Payload25, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) + segment);
            }
        }

        // Keys with a bracket are column segments, which are already listed per column above. This
        // leaves the beam entries.
        var frameMap = result.ObjectMap.Where(kv => !kv.Key.Contains('[')).ToList();
        if (frameMap.Count > 0)
        {
            sb.AppendLine();
            sb.AppendLine(Strings.Resolve(Tables.ByteTable265.Payload26, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01));
            sb.AppendLine(Strings.Resolve(Tables.ByteTable275.Payload27, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01));
            foreach (var (key, etabsName) in frameMap)
            {
                // Keys over 28 characters are cut and given a suffix. Shorter keys are padded to
                // 29 so the names line up.
                string label = key.Length > 28
                    ? key.Substring(0, 28) + Strings.Resolve(Tables.ByteTable285.Payload28, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01)
                    : key.PadRight(29);
                sb.AppendLine(
                    Strings.Resolve(Tables.ByteTable295.Payload29, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) + label +
                    Strings.Resolve(Tables.ByteTable305.Payload30, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) + etabsName);
            }
        }

        if (plan != null && plan.ColumnSections.Count + plan.BeamSections.Count > 0)
        {
            sb.AppendLine();
            sb.AppendLine(Strings.Resolve(Tables.ByteTable315.Payload31, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01));
            sb.AppendLine(Strings.Resolve(Tables.ByteTable325.Payload32, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01));
            foreach (var sec in plan.ColumnSections)
            {
                string dims = !sec.IsCircular
                    ? sec.WidthMm.ToString(Strings.Resolve(Tables.ByteTable335.Payload33, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01)) +
                      Strings.Resolve(Tables.ByteTable345.Payload34, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) +
                      sec.DepthMm.ToString(Strings.Resolve(Tables.ByteTable355.Payload35, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01)) +
                      Strings.Resolve(Tables.ByteTable365.Payload36, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01)
                    : Strings.Resolve(Tables.ByteTable375.Payload37, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) +
                      sec.DiameterMm.ToString(Strings.Resolve(Tables.ByteTable385.Payload38, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01)) +
                      Strings.Resolve(Tables.ByteTable395.Payload39, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01);
                sb.AppendLine(
                    Strings.Resolve(Tables.ByteTable405.Payload40, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) + sec.Name +
                    Strings.Resolve(Tables.ByteTable415.Payload41, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) + dims +
                    Strings.Resolve(Tables.ByteTable425.Payload42, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) + sec.EtabsMaterialName);
            }
            foreach (var sec in plan.BeamSections)
            {
                sb.AppendLine(
                    Strings.Resolve(Tables.ByteTable435.Payload43, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) + sec.Name +
                    Strings.Resolve(Tables.ByteTable445.Payload44, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) +
                    sec.WidthMm.ToString(Strings.Resolve(Tables.ByteTable455.Payload45, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01)) +
                    Strings.Resolve(Tables.ByteTable465.Payload46, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) +
                    sec.DepthMm.ToString(Strings.Resolve(Tables.ByteTable475.Payload47, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01)) +
                    Strings.Resolve(Tables.ByteTable485.Payload48, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) + sec.EtabsMaterialName);
            }
        }

        if (result.LogEntries.Count > 0)
        {
            sb.AppendLine();
            sb.AppendLine(Strings.Resolve(Tables.ByteTable495.Payload49, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01));
            sb.AppendLine(Strings.Resolve(Tables.ByteTable505.Payload50, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01));
            foreach (var entry in result.LogEntries)
                sb.AppendLine(entry);
        }

        if (result.Warnings.Count > 0)
        {
            sb.AppendLine();
            sb.AppendLine(Strings.Resolve(Tables.ByteTable515.Payload51, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01));
            sb.AppendLine(Strings.Resolve(Tables.ByteTable525.Payload52, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01));
            foreach (var warning in result.Warnings)
                sb.AppendLine(Strings.Resolve(Tables.ByteTable535.Payload53, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) + warning);
        }

        if (result.Errors.Count > 0)
        {
            sb.AppendLine();
            sb.AppendLine(Strings.Resolve(Tables.ByteTable545.Payload54, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01));
            sb.AppendLine(Strings.Resolve(Tables.ByteTable555.Payload55, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01));
            foreach (var error in result.Errors)
                sb.AppendLine(Strings.Resolve(Tables.ByteTable565.Payload56, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) + error);
        }

        sb.AppendLine();
        sb.AppendLine(Strings.Resolve(Tables.ByteTable575.Payload57, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01));
        sb.AppendLine(Strings.Resolve(Tables.ByteTable585.Payload58, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01));
        sb.AppendLine(Strings.Resolve(Tables.ByteTable595.Payload59, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01));
        sb.AppendLine(Strings.Resolve(Tables.ByteTable605.Payload60, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01));
        sb.AppendLine(Strings.Resolve(Tables.ByteTable615.Payload61, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01));
        sb.AppendLine(Strings.Resolve(Tables.ByteTable015.Data01, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01));
        sb.AppendLine();
        sb.AppendLine(Strings.Resolve(Tables.ByteTable026.Data02, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01));
        // A blocked run reports as blocked even if nothing failed. Otherwise the report shows the
        // success flag.
        sb.AppendLine(result.Blocked
            ? Strings.Resolve(Tables.ByteTable056.Data05, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01)
            : result.Success
                ? Strings.Resolve(Tables.ByteTable046.Data04, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01)
                : Strings.Resolve(Tables.ByteTable036.Data03, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01));
        sb.AppendLine(Strings.Resolve(Tables.ByteTable066.Data06, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01));
        return sb.ToString();
    }

    /// <summary>ETABS local-axis angle for a column: 90° − Builder rotation; 0 for circular.</summary>
    private static double OrientationAngle(double rotationDeg, bool isCircular)
    {
        // Example: a Builder rotation of 30 gives 60, and a rotation of 0 gives 90. Circular
        // sections always give 0.
        if (isCircular)
            return 0.0;
        return 90.0 - rotationDeg;
    }

    /// <summary>
    /// Resolve the ETABS rebar material name for an element type and side
    /// (1 = longitudinal, 2 = transverse). Without a configured name, the
    /// rebar material with Fy closest to 500 is used.
    /// </summary>
    private static string BuildRebarPlanning(
        string elementType, int sideIndex,
        IReadOnlyList<RebarMaterial> rebarMats,
        IReadOnlyList<ElementTypeMaterialSettings> matSettings)
    {
        // The element type is matched case-insensitively, and the first matching settings entry is
        // used.
        var settings = matSettings.FirstOrDefault(x =>
            string.Equals(x.ElementType, elementType, StringComparison.OrdinalIgnoreCase));

        string name = settings == null
            ? string.Empty
            : sideIndex == 1 ? settings.Rebar1MaterialName : settings.Rebar2MaterialName;

        // With no configured name, the material whose Fy lies closest to 500 is chosen, and on a
        // tie the earlier one in the list wins. Example: Fy 420 and 520 give distances 80 and 20,
        // so 520 is chosen. An empty list gives an empty string.
        if (string.IsNullOrEmpty(name))
            return rebarMats.OrderBy(r => Math.Abs(r.Fy - 500.0)).FirstOrDefault()?.EtabsName ?? string.Empty;

        // A configured name may be either the DorleVan or the ETABS name. A name that matches
        // neither is returned as given.
        return rebarMats.FirstOrDefault(m => m.DorleVanName == name || m.EtabsName == name)?.EtabsName ?? name;
    }

    /// <summary>
    /// The result keeps the order of the first appearance of each name. A name matching no material
    /// is dropped, so it is never defined in ETABS.
    /// </summary>
    private static IReadOnlyList<RebarMaterial> ResolveRequiredRebarMaterials(
        IReadOnlyList<RebarMaterial> rebarMats,
        params string[] etabsNames)
    {
        var result = new List<RebarMaterial>();

        foreach (var name in etabsNames.Where(n => !string.IsNullOrEmpty(n)).Distinct(StringComparer.Ordinal))
        {
            var mat = rebarMats.FirstOrDefault(m =>
                string.Equals(m.EtabsName, name, StringComparison.Ordinal) ||
                string.Equals(m.DorleVanName, name, StringComparison.Ordinal));
            if (mat != null && !result.Contains(mat))
                result.Add(mat);
        }

        return result;
    }

    /// <summary>
    /// Make sure every required rebar material exists in ETABS; missing ones
    /// are defined on a best-effort basis.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(
        System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static void EnsureRequiredRebarMaterials(
        ETABSv1.cSapModel sap, IReadOnlyList<RebarMaterial> required, List<string> log, BuildResult result)
    {
        // With nothing required, ETABS is not queried at all.
        if (required.Count == 0)
            return;

        // If the name query fails, this set stays empty and every required material is passed to
        // EtabsWriter for definition.
        var existing = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        try
        {
            int count = 0;
            string[] names = Array.Empty<string>();
            int rc = sap.PropMaterial.GetNameList(ref count, ref names, ETABSv1.eMatType.Rebar);
            log.Add($"  PropMaterial.GetNameList(Rebar): rc={rc}, count={count}");
            if (rc == 0 && names != null)
            {
                foreach (var n in names)
                    existing.Add(n);
            }
        }
        catch (Exception ex)
        {
            log.Add("  PropMaterial.GetNameList(Rebar) failed: " + ex.Message);
        }

        foreach (var mat in required)
        {
            if (existing.Contains(mat.EtabsName))
            {
                log.Add("  Rebar material '" + mat.EtabsName + "': already exists in ETABS.");
            }
            else
            {
                log.Add("  Rebar material '" + mat.EtabsName + "': not found — attempting to define...");
                EtabsWriter.EnsureRebarMaterial(sap, mat, log);
            }
        }
    }

    /// <summary>
    /// The template depends on shape: square, circular, or the rest. Naming settings are used
    /// first, then the defaults. Dimensions are truncated to whole millimetres, so 399.9 becomes
    /// 399.
    /// </summary>
    private static string ColumnSectionName(
        ColumnElement column, string material, EtabsNamingSettings? naming, string reinfSuffix = "")
    {
        string template;
        switch (column.Geometry.Shape)
        {
            case ColumnShape.Square:
                template = naming?.GetTemplate(Strings.Resolve(Tables.ByteTable096.Data09, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01))
                    ?? EtabsNamingDefaults.Get(Strings.Resolve(Tables.ByteTable106.Data10, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01));
                break;
            case ColumnShape.Circular:
                template = naming?.GetTemplate(Strings.Resolve(Tables.ByteTable076.Data07, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01))
                    ?? EtabsNamingDefaults.Get(Strings.Resolve(Tables.ByteTable086.Data08, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01));
                break;
            default:
                template = naming?.GetTemplate(Strings.Resolve(Tables.ByteTable116.Data11, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01))
                    ?? EtabsNamingDefaults.Get(Strings.Resolve(Tables.ByteTable126.Data12, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01));
                break;
        }

        return LabelBuilder.BuildNumbered(
            template,
            (int)column.Geometry.WidthMm,
            (int)column.Geometry.DepthMm,
            (int)column.Geometry.DiameterMm,
            null,
            material,
            reinfSuffix);
    }

    /// <summary>
    /// Beams use one template, with width and depth truncated to whole millimetres and no
    /// reinforcement suffix.
    /// </summary>
    private static string BeamSectionName(BeamElement beam, string material, EtabsNamingSettings? naming)
    {
        string template = naming?.GetTemplate(Strings.Resolve(Tables.ByteTable136.Data13, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01))
            ?? EtabsNamingDefaults.Get(Strings.Resolve(Tables.ByteTable146.Data14, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01));

        return LabelBuilder.BuildNumbered(
            template,
            (int)beam.Geometry.WidthMm,
            (int)beam.Geometry.DepthMm,
            null,
            null,
            material,
            null);
    }

    /// <summary>Replace every non-alphanumeric character with '_' and trim underscores.</summary>
    private static string Sanitise(string storyName)
    {
        // An empty story name gets a fixed replacement. A name made entirely of symbols, such as
        // "--", ends up as an empty string after trimming.
        if (string.IsNullOrEmpty(storyName))
            return Strings.Resolve(Tables.ByteTable156.Data15, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01);

        var sb = new StringBuilder(storyName.Length);
        foreach (char ch in storyName)
            sb.Append(char.IsLetterOrDigit(ch) ? ch : '_');
        // Example: "Level 1" becomes "Level_1", and "-B1-" becomes "B1" once the outer underscores
        // are trimmed.
        return sb.ToString().Trim('_');
    }

    private static string NormaliseId(string id)
    {
        // One substring is replaced throughout the id and the result is upper-cased with the
        // invariant culture, so the output does not depend on locale.
        return id.Replace(
                Strings.Resolve(Tables.ByteTable166.Data16, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01),
                Strings.Resolve(Tables.ByteTable176.Data17, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01))
            .ToUpperInvariant();
    }

    /// <summary>Return <paramref name="baseName"/> or the first free numbered variant of it.</summary>
    private static string AllocateUnique(string baseName, HashSet<string> used)
    {
        // The set is changed in place. Example: if baseName is taken, candidates are baseName plus
        // a separator and 2, then 3, until one is free.
        if (used.Add(baseName))
            return baseName;

        int suffix = 2;
        string candidate;
        do
        {
            candidate = baseName + Strings.Resolve(Tables.ByteTable186.Data18, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) + suffix++;
        }
        while (!used.Add(candidate));
        return candidate;
    }

    /// <summary>Match a Builder level to an ETABS story by name, else by elevation.</summary>
    private static bool TryMatchElevation(
        string levelName, double elevation, Dictionary<string, double> storyElevations,
        out double matchedElevation, out string matchedName)
    {
        // The name lookup uses the map's own comparer, which ignores case for ETABS stories, and
        // reports the caller's spelling. The elevation fallback takes the first story within 1e-6
        // in map order. Example: Builder "L2" at 3.5 matches ETABS "Story2" at 3.5 by elevation.
        // On failure the input elevation and an empty name are returned.
        if (storyElevations.TryGetValue(levelName, out matchedElevation))
        {
            matchedName = levelName;
            return true;
        }

        foreach (var (name, value) in storyElevations)
        {
            if (Math.Abs(value - elevation) <= 1e-6)
            {
                matchedElevation = value;
                matchedName = name;
                return true;
            }
        }

        matchedElevation = elevation;
        matchedName = string.Empty;
        return false;
    }

    internal static string ColumnSignature(ColumnElement c, string mat)
    {
        // Dimensions are truncated to whole millimetres, so 400.0 and 400.7 give the same
        // signature and share a section.
        return Strings.Resolve(Tables.ByteTable196.Data19, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) + c.Geometry.Shape +
               Strings.Resolve(Tables.ByteTable206.Data20, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) + (int)c.Geometry.WidthMm +
               Strings.Resolve(Tables.ByteTable216.Data21, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) + (int)c.Geometry.DepthMm +
               Strings.Resolve(Tables.ByteTable226.Data22, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) + (int)c.Geometry.DiameterMm +
               Strings.Resolve(Tables.ByteTable236.Data23, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) + mat;
    }

    internal static string BeamSignature(BeamElement b, string mat)
    {
        // A beam signature has only width, depth and material.
        return Strings.Resolve(Tables.ByteTable246.Data24, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) + (int)b.Geometry.WidthMm +
               Strings.Resolve(Tables.ByteTable256.Data25, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) + (int)b.Geometry.DepthMm +
               Strings.Resolve(Tables.ByteTable266.Data26, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01) + mat;
    }

    internal static string ReinforcementSignature(ReinforcementDesign? design)
    {
        // A missing or invalid design gives a fixed text. A valid design gives the total bar count
        // followed by the main bar id, for example 8 bars of B20 gives "8B20".
        if (design == null || !design.IsValid)
            return Strings.Resolve(Tables.ByteTable276.Data27, Tables.Block8_02.Data8_02, Tables.Block8_01.Data8_01);
        return $"{design.TotalBarCount}{design.MainBarId}";
    }

    internal static string RoundCoordinate(double v)
    {
        // Rounding to 3 decimals with the invariant culture makes link keys independent of locale.
        // Example: 1.23456 becomes "1.235".
        return Math.Round(v, 3).ToString(CultureInfo.InvariantCulture);
    }
}
