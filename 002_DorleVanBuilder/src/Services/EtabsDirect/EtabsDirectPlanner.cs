/*
 * Plans and draws ETABS area objects for structure walls, retaining walls, slabs and slab
 * openings, in two stages. BuildPlan needs no model: it resolves materials and modifier arrays,
 * registers each long section name with a ShortNameRegistry and reads back short names, checks
 * levels and geometry element by element, gives every area a unique user name, and adjusts wall
 * end points through AdjustWallSegments, gathering problems as plan warnings and errors.
 * TryDrawModel connects and stops unless preflight reports an unlocked, verified model with no
 * objects; then it builds a plan and passes it to ExecuteAreaDraw. ExecuteAreaDraw sets units,
 * reads stories, defines pier labels, rebar sizes and sections, and draws wall panels per story
 * band, pier assignments and overwrites, slabs and openings, writing every count and message into
 * the shared BuildReport that BuildReportText renders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using ETABSv1;
using DorleVan.Builder.Elements.Slabs;
using DorleVan.Builder.Geometry.Helpers;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.Services.EtabsDirect;

/// <summary>
/// Plans wall, slab and slab-opening geometry for ETABS and draws it into the
/// open, empty ETABS model (sections, areas, pier labels, modifiers).
/// </summary>
public static class EtabsDirectPlanner
{
    // -------------------------------------------------------------------------
    // Geometry plan (model-free)
    // -------------------------------------------------------------------------

    public static ModelPlan BuildPlan(
        IReadOnlyList<BuilderLevel> levels,
        IReadOnlyList<ConcreteMaterial> concreteMaterials,
        IReadOnlyList<ElementTypeMaterialSettings> elementTypeMaterials,
        IReadOnlyList<StructureWall> structureWalls,
        IReadOnlyList<RetainingWallElement> retainingWalls,
        IReadOnlyList<SlabElement> slabs,
        PropertyModifierSettings? modifiers = null,
        EtabsNamingSettings? namingSettings = null,
        IReadOnlyList<SlabOpening>? openings = null)
    {
        // Planning warnings. They are copied into plan.PlanWarnings at the end. The list is also
        // handed to AdjustWallSegments, so wall-join warnings land here too, after the material,
        // collision and retaining-wall height messages.
        var log = new List<string>();

        // Per-element problems. An element that adds an entry here is left out of the plan, but
        // planning carries on with the remaining elements. The list ends up in plan.PlanErrors,
        // which TryDrawModel reports as warnings rather than errors.
        var errors2   = new List<string>();
        // Maps level name to elevation with ordinal comparison, so case matters when walls, slabs
        // and openings name their levels. ToDictionary throws ArgumentException if two levels
        // share a name, and that ends BuildPlan for every element.
        var levelMap  = levels.ToDictionary(l => l.Name, l => l.Elevation, StringComparer.Ordinal);

        // ---- Resolve materials ----
        string shearWallMat = MaterialResolver.ResolveEtabsNameWithWarnings(StringLookup.Resolve(ConstantTables.ConstantBlock32.Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix), concreteMaterials, elementTypeMaterials, log);
        // Each material name is resolved once, up front, from its own lookup key, and any
        // resolution warnings go into log. Core walls use coreWallMat and every other structure
        // wall uses shearWallMat. Retaining walls always use rwMat, and slabs use the RC or PT
        // material.
        string coreWallMat  = MaterialResolver.ResolveEtabsNameWithWarnings(StringLookup.Resolve(ConstantTables.ConstantBlock33.Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix), concreteMaterials, elementTypeMaterials, log);
        string rwMat        = MaterialResolver.ResolveEtabsNameWithWarnings(StringLookup.Resolve(ConstantTables.ConstantBlock34.Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix), concreteMaterials, elementTypeMaterials, log);
        string rcSlabMat    = MaterialResolver.ResolveEtabsNameWithWarnings(StringLookup.Resolve(ConstantTables.ConstantBlock35.Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix), concreteMaterials, elementTypeMaterials, log);
        string ptSlabMat    = MaterialResolver.ResolveEtabsNameWithWarnings(StringLookup.Resolve(ConstantTables.ConstantBlock36.Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix), concreteMaterials, elementTypeMaterials, log);

        // ---- Resolve modifier arrays ----
        double[] wallMods = ModifierValueLookup.GetAreaModifierValues(modifiers, StringLookup.Resolve(ConstantTables.ConstantBlock37.Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
        // Modifier arrays are fetched once per element kind. Each AreaSection built below gets its
        // own copy through ToArray, so one section's array never shares storage with another's or
        // with these source arrays.
        double[] rwMods   = ModifierValueLookup.GetAreaModifierValues(modifiers, StringLookup.Resolve(ConstantTables.ConstantBlock38.Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
        double[] rcMods   = ModifierValueLookup.GetAreaModifierValues(modifiers, StringLookup.Resolve(ConstantTables.ConstantBlock39.Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
        double[] ptMods   = ModifierValueLookup.GetAreaModifierValues(modifiers, StringLookup.Resolve(ConstantTables.ConstantBlock40.Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));

        // Turns the long, descriptive section names built below into the shorter names used in
        // ETABS. All three registration loops run, and ResolveCollisions is called, before the
        // first GetShortName lookup. Each lookup rebuilds the long name in exactly the way it was
        // registered.
        var ns = new ShortNameRegistry();

        // Picks the core-wall material only for CoreWall and the shear-wall material for every
        // other WallDrawingType. The same function serves registration, spec building and wall
        // planning, so the long name built from it matches in all three places.
        string WallMaterial(StructureWall w) =>
            w.WallDrawingType != WallDrawingType.CoreWall ? shearWallMat : coreWallMat;

        // Long section name for a retaining wall: two fixed pieces around the thickness and then
        // the retaining-wall material. The int cast truncates the thickness, so 250.7 mm and 250.2
        // mm both give 250 and share one section.
        string RetainingWallSectionName(RetainingWallElement rw) =>
            $"{StringLookup.Resolve(ConstantTables.LookupTable36.Data36, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{(int)rw.ThicknessMm}{StringLookup.Resolve(ConstantTables.LookupTable37.Data37, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{rwMat}";

        // ---- Register section names ----
        foreach (var sw in structureWalls)
        {
            string mat  = WallMaterial(sw);
            string base2 = BuildWallSectionName(sw, mat);
            // The naming template comes from namingSettings when it holds one for this element
            // kind. Otherwise it comes from EtabsNamingDefaults under a separate key.
            string? tpl  = namingSettings?.GetTemplate(StringLookup.Resolve(ConstantTables.ConstantBlock41.Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
            if (tpl is null)
                tpl = EtabsNamingDefaults.Get(StringLookup.Resolve(ConstantTables.ConstantBlock42.Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
            // The registry key is the long name, and the label is built from the template with
            // only thickness and material filled in. Walls of the same type, thickness and
            // material produce the same long name, so AddEntry can see a key more than once.
            ns.AddEntry(base2, LabelBuilder.BuildNumbered(tpl, null, null, null, (int)sw.ThicknessMm, mat, null));
        }

        // Retaining walls are registered the same way, with their own template keys and always
        // rwMat as the material.
        foreach (var rw2 in retainingWalls)
        {
            string base2 = RetainingWallSectionName(rw2);
            string? tpl  = namingSettings?.GetTemplate(StringLookup.Resolve(ConstantTables.ConstantBlock43.Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
            if (tpl is null)
                tpl = EtabsNamingDefaults.Get(StringLookup.Resolve(ConstantTables.ConstantBlock44.Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
            ns.AddEntry(base2, LabelBuilder.BuildNumbered(tpl, null, null, null, (int)rw2.ThicknessMm, rwMat, null));
        }

        foreach (var slab in slabs)
        {
            double depth = slab.Geometry.ThicknessMm;
            // Slabs with zero or negative thickness are not registered. The slab geometry loop
            // below reports them as errors, and the spec loop skips them by the same test.
            if (depth <= 0) continue;
            // Only PT counts as post-tensioned. Every other StructuralType value is treated as
            // reinforced concrete, for the material, the template key and the section name.
            bool    isRc = slab.Geometry.StructuralType != SlabStructuralType.PT;
            string  mat  = isRc ? rcSlabMat : ptSlabMat;
            string  base2 = BuildSlabSectionName(isRc, depth, mat);
            string? tpl  = namingSettings?.GetTemplate(isRc
                               ? StringLookup.Resolve(ConstantTables.ConstantBlock46.Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)
                               : StringLookup.Resolve(ConstantTables.ConstantBlock45.Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
            if (tpl is null)
                tpl = EtabsNamingDefaults.Get(isRc
                          ? StringLookup.Resolve(ConstantTables.ConstantBlock48.Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)
                          : StringLookup.Resolve(ConstantTables.ConstantBlock47.Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
            // The int cast truncates the depth in the label, just as BuildSlabSectionName does in
            // the long name, so 200.6 mm labels as 200.
            ns.AddEntry(base2, LabelBuilder.BuildNumbered(tpl, null, null, null, (int)depth, mat, null));
        }
        // Runs once, after all entries are in. It settles the final short names, and it lists in
        // Collisions any clashes it met.
        ns.ResolveCollisions();

        // Each collision becomes one plan warning that names both clashing entries. The first
        // tuple element is not used.
        foreach (var (_, eq1, eq2) in ns.Collisions)
            log.Add($"{StringLookup.Resolve(ConstantTables.ConstantBlock49.Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{eq1}{StringLookup.Resolve(ConstantTables.ConstantBlock50.Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{StringLookup.Resolve(ConstantTables.ConstantBlock51.Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{eq2}{StringLookup.Resolve(ConstantTables.ConstantBlock52.Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}");

        // ---- Wall specs ----
        var wallSpecs = new Dictionary<string, AreaSection>(StringComparer.Ordinal);
        // Specs are keyed by short name and added with TryAdd. The first element to use a section
        // defines its thickness, material and modifiers, and later elements with the same short
        // name add nothing. Walls and retaining walls are kept in separate dictionaries, so their
        // values can be joined walls first.
        var rwSpecs   = new Dictionary<string, AreaSection>(StringComparer.Ordinal);

        foreach (var sw in structureWalls)
        {
            string mat  = WallMaterial(sw);
            // Rebuilds the same long name used at registration, through WallMaterial and
            // BuildWallSectionName, and asks the registry for its short form.
            string secName = ns.GetShortName(BuildWallSectionName(sw, mat), StringLookup.Resolve(ConstantTables.ConstantBlock53.Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
            wallSpecs.TryAdd(secName, new AreaSection(
                secName, StringLookup.Resolve(ConstantTables.ConstantBlock54.Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix), sw.ThicknessMm,
                mat, wallMods.ToArray()));
        }
        foreach (var rw2 in retainingWalls)
        {
            string secName = ns.GetShortName(RetainingWallSectionName(rw2), StringLookup.Resolve(ConstantTables.ConstantBlock55.Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
            rwSpecs.TryAdd(secName, new AreaSection(
                secName, StringLookup.Resolve(ConstantTables.ConstantBlock56.Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix), rw2.ThicknessMm,
                rwMat, rwMods.ToArray()));
        }

        // ---- Slab specs ----
        var rcSlabSpecs = new Dictionary<string, AreaSection>(StringComparer.Ordinal);
        // RC and PT slab sections are collected separately, skipping non-positive depths just as
        // registration did. They are joined RC first.
        var ptSlabSpecs = new Dictionary<string, AreaSection>(StringComparer.Ordinal);
        foreach (var slab in slabs)
        {
            double depth = slab.Geometry.ThicknessMm;
            if (depth <= 0) continue;
            bool   isRc = slab.Geometry.StructuralType != SlabStructuralType.PT;
            string mat  = isRc ? rcSlabMat : ptSlabMat;
            string secName = ns.GetShortName(BuildSlabSectionName(isRc, depth, mat), StringLookup.Resolve(ConstantTables.ConstantBlock57.Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
            // mat already holds the right material. The two branches differ in the target
            // dictionary, the section type string and the modifier array: rcMods for RC and ptMods
            // for PT.
            if (isRc)
                rcSlabSpecs.TryAdd(secName, new AreaSection(
                    secName, StringLookup.Resolve(ConstantTables.ConstantBlock58.Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix), depth, rcSlabMat, rcMods.ToArray()));
            else
                ptSlabSpecs.TryAdd(secName, new AreaSection(
                    secName, StringLookup.Resolve(ConstantTables.ConstantBlock59.Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix), depth, ptSlabMat, ptMods.ToArray()));
        }

        // These are the section lists handed to the plan: wall sections followed by retaining-wall
        // sections, and RC slab sections followed by PT ones. AdjustWallSegments also reads
        // wallSections to find each wall's thickness.
        IReadOnlyList<AreaSection> wallSections = [.. wallSpecs.Values, .. rwSpecs.Values];
        IReadOnlyList<AreaSection> slabSections = [.. rcSlabSpecs.Values, .. ptSlabSpecs.Values];

        // Shared by walls, retaining walls, slabs and openings, so every area user name in the
        // plan is distinct under case-sensitive comparison. ExecuteAreaDraw keeps a separate set
        // for the per-story wall panel names it derives from these.
        var usedAreaNames = new HashSet<string>(StringComparer.Ordinal);

        // ---- Walls ----
        var walls = new List<EtabsWall>();

        // A structure wall needs a known base level, a known top level and a top strictly above
        // its base. The checks run in that order, and the first one that fails adds a single error
        // and leaves the wall out of the plan.
        foreach (var sw in structureWalls)
        {
            string baseLevel = sw.BaseLevelName;
            string topLevel  = sw.TopLevelName;
            if (!levelMap.TryGetValue(baseLevel, out double bottomRef))
            {
                errors2.Add($"{StringLookup.Resolve(ConstantTables.ConstantBlock60.Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{sw.Id}{StringLookup.Resolve(ConstantTables.ConstantBlock61.Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{baseLevel}{StringLookup.Resolve(ConstantTables.ConstantBlock62.Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}");
            }
            else if (!levelMap.TryGetValue(topLevel, out double topRef))
            {
                errors2.Add($"{StringLookup.Resolve(ConstantTables.ConstantBlock63.Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{sw.Id}{StringLookup.Resolve(ConstantTables.ConstantBlock64.Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{topLevel}{StringLookup.Resolve(ConstantTables.ConstantBlock65.Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}");
            }
            else if (topRef <= bottomRef)
            {
                errors2.Add($"{StringLookup.Resolve(ConstantTables.ConstantBlock66.Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{sw.Id}{StringLookup.Resolve(ConstantTables.ConstantBlock67.Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{topRef.ToString(StringLookup.Resolve(ConstantTables.ConstantBlock68.Data, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix))}{StringLookup.Resolve(ConstantTables.Block16Slot01.Bytes01, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{bottomRef.ToString(StringLookup.Resolve(ConstantTables.Block16Slot02.Bytes02, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix))}{StringLookup.Resolve(ConstantTables.Block16Slot03.Bytes03, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}");
            }
            else
            {
                string mat      = WallMaterial(sw);
                // Valid walls only. The short section name, the prefix and the short id together
                // make the wall's entry.
                string secName  = ns.GetShortName(BuildWallSectionName(sw, mat), StringLookup.Resolve(ConstantTables.Block16Slot04.Bytes04, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
                // The prefix tells core walls apart from other structure walls in the area user
                // name.
                string prefix   = sw.WallDrawingType == WallDrawingType.CoreWall
                    ? StringLookup.Resolve(ConstantTables.Block16Slot06.Bytes06, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)
                    : StringLookup.Resolve(ConstantTables.Block16Slot05.Bytes05, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix);
                string shortId  = ShortId(sw.Id);
                // The user base name is the prefix, a fixed separator and the short id, made
                // unique against usedAreaNames. ShortId keeps at most eight characters, so two
                // walls whose ids agree in those characters get the same candidate, and the later
                // one receives a numbered suffix from MakeUnique.
                string userBase = MakeUnique(string.Concat(prefix, StringLookup.Resolve(ConstantTables.Block16Slot07.Bytes07, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix), shortId), usedAreaNames);

                // The label is trimmed and null counts as empty, matching the duplicate-label
                // count further down. The false flag after the coordinates marks the wall as not a
                // retaining wall, and the last argument marks core walls.
                walls.Add(new EtabsWall(
                    sw.Id,
                    (sw.WallLabel ?? string.Empty).Trim(),
                    baseLevel,
                    topLevel,
                    bottomRef,
                    topRef,
                    sw.StartX,
                    sw.StartY,
                    sw.EndX,
                    sw.EndY,
                    false,
                    secName,
                    userBase,
                    sw.WallDrawingType == WallDrawingType.CoreWall));
            }
        }

        // Retaining walls need only a known base level. Their top can come either from a top level
        // or from their own height.
        foreach (var rw2 in retainingWalls)
        {
            string baseLevel = rw2.BaseLevelName;
            string topLevel  = rw2.TopLevelName;
            if (!levelMap.TryGetValue(baseLevel, out double bottomRef))
            {
                errors2.Add($"{StringLookup.Resolve(ConstantTables.Block32Slot08.Bytes08, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{rw2.Id}{StringLookup.Resolve(ConstantTables.Block16Slot09.Bytes09, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{baseLevel}{StringLookup.Resolve(ConstantTables.Block32Slot10.Bytes10, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}");
            }
            else
            {
                // Retaining walls carry their own height; without a resolvable
                // top level the wall spans Base + Height.
                double topRef;
                // Falls back when the top level name is empty or unknown. The top is then the base
                // elevation plus HeightMm converted from millimetres to metres. Example: a base at
                // 3.000 m with HeightMm 3500 gives 3.000 + 3500 × 0.001 = 6.500 m.
                if (string.IsNullOrEmpty(topLevel) || !levelMap.TryGetValue(topLevel, out topRef))
                {
                    topRef = bottomRef + rw2.HeightMm * 0.001;
                    // A top level that is named but unknown is logged as a warning, since the
                    // height still gives a top. An empty name takes the height silently.
                    if (!string.IsNullOrEmpty(topLevel))
                        log.Add($"{StringLookup.Resolve(ConstantTables.Block32Slot11.Bytes11, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{rw2.Id}{StringLookup.Resolve(ConstantTables.Block16Slot12.Bytes12, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{topLevel}{StringLookup.Resolve(ConstantTables.Block48Slot13.Bytes13, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{topRef.ToString(StringLookup.Resolve(ConstantTables.Block16Slot14.Bytes14, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix))}{StringLookup.Resolve(ConstantTables.Block16Slot15.Bytes15, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}");
                }

                // A zero or negative HeightMm, or a named top level at or below the base, leaves
                // topRef not above bottomRef, and the retaining wall is rejected.
                if (topRef <= bottomRef)
                {
                    errors2.Add($"{StringLookup.Resolve(ConstantTables.Block32Slot16.Bytes16, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{rw2.Id}{StringLookup.Resolve(ConstantTables.Block16Slot17.Bytes17, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{topRef.ToString(StringLookup.Resolve(ConstantTables.Block16Slot18.Bytes18, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix))}{StringLookup.Resolve(ConstantTables.Block16Slot19.Bytes19, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{bottomRef.ToString(StringLookup.Resolve(ConstantTables.Block16Slot20.Bytes20, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix))}{StringLookup.Resolve(ConstantTables.Block16Slot21.Bytes21, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}");
                }
                else
                {
                    string secName  = ns.GetShortName(RetainingWallSectionName(rw2), StringLookup.Resolve(ConstantTables.Block16Slot22.Bytes22, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
                    string shortId  = ShortId(rw2.Id);
                    // Retaining walls use one fixed prefix before the short id, with no core/shear
                    // split, made unique against the same set as every other area.
                    string userBase = MakeUnique(string.Concat(StringLookup.Resolve(ConstantTables.Block16Slot23.Bytes23, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix), shortId), usedAreaNames);

                    // The label is a fixed looked-up string, not one taken from the wall.
                    // IsRetainingWall is true and IsCoreWall false. ExecuteAreaDraw leaves
                    // retaining walls out when it collects pier labels and when it assigns them.
                    walls.Add(new EtabsWall(
                        rw2.Id,
                        StringLookup.Resolve(ConstantTables.Block16Slot24.Bytes24, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix),
                        baseLevel,
                        topLevel,
                        bottomRef,
                        topRef,
                        rw2.StartX,
                        rw2.StartY,
                        rw2.EndX,
                        rw2.EndY,
                        true,
                        secName,
                        userBase,
                        false));
                }
            }
        }

        // ---- Slabs: single polygon at the resolved level elevation ----
        var slabCoords = new List<EtabsFloorArea>();
        // Slab checks run in order: positive thickness, a non-blank level name, a known level, at
        // least three points, and all coordinates finite. The first failure adds one error and the
        // slab is left out, so it never reaches slabsById for openings.
        foreach (var slab in slabs)
        {
            string slabId = slab.Identity.InternalId;
            string lvl    = slab.Identity.LevelId;
            double depth  = slab.Geometry.ThicknessMm;
            var points    = slab.Geometry.Points;
            bool   isRc   = slab.Geometry.StructuralType != SlabStructuralType.PT;

            if (depth <= 0)
            {
                errors2.Add(string.Concat(StringLookup.Resolve(ConstantTables.Block16Slot25.Bytes25, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix), slabId, StringLookup.Resolve(ConstantTables.Block32Slot26.Bytes26, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)));
            }
            else if (string.IsNullOrWhiteSpace(lvl))
            {
                errors2.Add(string.Concat(StringLookup.Resolve(ConstantTables.Block16Slot27.Bytes27, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix), slabId, StringLookup.Resolve(ConstantTables.Block48Slot28.Bytes28, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)));
            }
            else if (!levelMap.TryGetValue(lvl, out double zElev))
            {
                errors2.Add($"{StringLookup.Resolve(ConstantTables.Block16Slot29.Bytes29, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{slabId}{StringLookup.Resolve(ConstantTables.Block16Slot30.Bytes30, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{lvl}{StringLookup.Resolve(ConstantTables.Block32Slot31.Bytes31, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}");
            }
            else if (points.Count < 3)
            {
                errors2.Add($"{StringLookup.Resolve(ConstantTables.Block16Slot32.Bytes32, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{slabId}{StringLookup.Resolve(ConstantTables.Block48Slot33.Bytes33, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{points.Count}{StringLookup.Resolve(ConstantTables.Block16Slot34.Bytes34, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}");
            }
            else if (!points.All(p => double.IsFinite(p.X) && double.IsFinite(p.Y)))
            {
                errors2.Add(string.Concat(StringLookup.Resolve(ConstantTables.Block16Slot35.Bytes35, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix), slabId, StringLookup.Resolve(ConstantTables.Block64Slot36.Bytes36, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)));
            }
            else
            {
                // The points are split into parallel X and Y arrays, the shape AddByCoord takes
                // later.
                var ptsX = points.Select(p => p.X).ToArray();
                var ptsY = points.Select(p => p.Y).ToArray();

                // The RC/PT token goes into the user name, so RC and PT slabs with the same short
                // id still get different candidates.
                string typeToken = isRc
                    ? StringLookup.Resolve(ConstantTables.Block16Slot38.Bytes38, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)
                    : StringLookup.Resolve(ConstantTables.Block16Slot37.Bytes37, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix);
                string mat      = isRc ? rcSlabMat : ptSlabMat;
                string secName  = ns.GetShortName(BuildSlabSectionName(isRc, depth, mat), StringLookup.Resolve(ConstantTables.Block16Slot39.Bytes39, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
                string shortId  = ShortId(slabId);
                // The user name is a fixed prefix, the type token, a separator and the short id,
                // made unique within usedAreaNames.
                string userName = MakeUnique(string.Concat(StringLookup.Resolve(ConstantTables.Block16Slot40.Bytes40, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix), typeToken, StringLookup.Resolve(ConstantTables.Block16Slot41.Bytes41, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix), shortId), usedAreaNames);

                // The level name is passed twice. The whole polygon sits at the single elevation
                // zElev as one flat area.
                slabCoords.Add(new EtabsFloorArea(slabId, lvl, lvl, zElev, ptsX, ptsY, isRc, secName, userName));
            }
        }

        // ---- Slab openings ----
        var openingSpecs = new List<EtabsSlabOpening>();
        // Only slabs that passed validation are in slabCoords. An opening whose parent slab was
        // rejected or is unknown finds no host here. Keys are slab internal ids; a repeated id
        // makes ToDictionary throw.
        var slabsById    = slabCoords.ToDictionary(s => s.DorleVanId, StringComparer.Ordinal);
        // Levels are sorted by elevation, so a bottom-to-top range yields its draw levels from
        // lowest to highest.
        var sortedLevels = levels.OrderBy(l => l.Elevation).ToList();

        // Openings with no slab section to host them get a fallback RC slab section.
        AreaSection? fallbackSlabSection = (openings ?? Array.Empty<SlabOpening>()).Any() && slabSections.Count == 0
            ? new AreaSection(
                StringLookup.Resolve(ConstantTables.Block16Slot42.Bytes42, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix),
                StringLookup.Resolve(ConstantTables.Block16Slot43.Bytes43, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix),
                200.0, rcSlabMat, rcMods.ToArray())
            : null;

        foreach (var opening in openings ?? Array.Empty<SlabOpening>())
        {
            slabsById.TryGetValue(opening.ParentSlabId, out var hostSlab);
            // The host section is chosen in order: the parent slab's section, then the section of
            // the first planned slab, then the fallback section. The fallback exists whenever
            // there are openings and no slab sections at all. So hostSection can be null only when
            // slab sections exist but no slab made it into the plan.
            string? hostSection = hostSlab?.EtabsSectionName
                ?? slabsById.Values.Select(s => s.EtabsSectionName).FirstOrDefault()
                ?? fallbackSlabSection?.Name;

            if (hostSection == null)
            {
                errors2.Add(string.Concat(StringLookup.Resolve(ConstantTables.Block16Slot44.Bytes44, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix), opening.Id, StringLookup.Resolve(ConstantTables.Block128Slot45.Bytes45, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)));
            }
            else if (opening.Points.Count < 3)
            {
                // Fewer than three points cannot form a polygon. The count is included in the
                // error.
                errors2.Add($"{StringLookup.Resolve(ConstantTables.Block16Slot46.Bytes46, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{opening.Id}{StringLookup.Resolve(ConstantTables.Block48Slot47.Bytes47, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{opening.Points.Count}{StringLookup.Resolve(ConstantTables.Block16Slot48.Bytes48, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}");
            }
            else if (!opening.Points.All(p => double.IsFinite(p.X) && double.IsFinite(p.Y)))
            {
                errors2.Add(string.Concat(StringLookup.Resolve(ConstantTables.Block16Slot49.Bytes49, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix), opening.Id, StringLookup.Resolve(ConstantTables.Block64Slot50.Bytes50, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)));
            }
            else
            {
                var ptsX = opening.Points.Select(p => p.X).ToArray();
                var ptsY = opening.Points.Select(p => p.Y).ToArray();

                // A bottom/top level range cuts the opening on every level in
                // between; otherwise it sits on its own level only.
                List<string> drawLevels;
                // The range form applies only when both the bottom and top names are non-blank. If
                // either is blank, the opening uses LevelName alone.
                if (!string.IsNullOrWhiteSpace(opening.BottomLevelName) && !string.IsNullOrWhiteSpace(opening.TopLevelName))
                {
                    if (!levelMap.TryGetValue(opening.BottomLevelName, out double bottomElev))
                    {
                        errors2.Add($"{StringLookup.Resolve(ConstantTables.Block16Slot51.Bytes51, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{opening.Id}{StringLookup.Resolve(ConstantTables.Block32Slot52.Bytes52, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{opening.BottomLevelName}{StringLookup.Resolve(ConstantTables.Block32Slot53.Bytes53, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}");
                        // An unknown bottom or top level rejects the whole opening, and continue
                        // skips its per-level loop.
                        continue;
                    }
                    if (!levelMap.TryGetValue(opening.TopLevelName, out double topElev))
                    {
                        errors2.Add($"{StringLookup.Resolve(ConstantTables.Block16Slot54.Bytes54, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{opening.Id}{StringLookup.Resolve(ConstantTables.Block16Slot55.Bytes55, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{opening.TopLevelName}{StringLookup.Resolve(ConstantTables.Block32Slot56.Bytes56, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}");
                        continue;
                    }

                    // Min and Max let the bottom and top names be given in either order. The 1e-6
                    // tolerance keeps end levels whose elevations differ only by rounding.
                    // Example: levels at 0.0, 3.2, 6.4 and 9.6, with bottom at 3.2 and top at 6.4,
                    // give the draw levels 3.2 and 6.4; swapping the two names gives the same
                    // pair.
                    double lo = Math.Min(bottomElev, topElev);
                    double hi = Math.Max(bottomElev, topElev);
                    drawLevels = sortedLevels
                        .Where(l => l.Elevation >= lo - 1e-6 && l.Elevation <= hi + 1e-6)
                        .Select(l => l.Name)
                        .ToList();
                    if (drawLevels.Count == 0)
                    {
                        errors2.Add($"{StringLookup.Resolve(ConstantTables.Block16Slot57.Bytes57, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{opening.Id}{StringLookup.Resolve(ConstantTables.Block32Slot58.Bytes58, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{opening.BottomLevelName}{StringLookup.Resolve(ConstantTables.Block16Slot59.Bytes59, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{opening.TopLevelName}{StringLookup.Resolve(ConstantTables.Block16Slot60.Bytes60, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}");
                        continue;
                    }
                }
                else
                {
                    // Single-level case. LevelName may be blank here, and the loop below reports
                    // that.
                    drawLevels = [opening.LevelName];
                }

                // Each draw level is checked on its own. A blank or unknown level adds an error,
                // but the other levels of the same opening are still planned.
                foreach (string drawLevel in drawLevels)
                {
                    if (string.IsNullOrWhiteSpace(drawLevel))
                    {
                        errors2.Add(string.Concat(StringLookup.Resolve(ConstantTables.Block16Slot61.Bytes61, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix), opening.Id, StringLookup.Resolve(ConstantTables.Block48Slot62.Bytes62, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)));
                    }
                    else if (!levelMap.TryGetValue(drawLevel, out double zElev))
                    {
                        errors2.Add($"{StringLookup.Resolve(ConstantTables.Block16Slot63.Bytes63, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{opening.Id}{StringLookup.Resolve(ConstantTables.Block16Slot64.Bytes64, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{drawLevel}{StringLookup.Resolve(ConstantTables.Block32Slot65.Bytes65, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}");
                    }
                    else
                    {
                        string shortId    = ShortId(opening.Id);
                        // The level token is part of the user name, so one opening drawn on
                        // several levels gets a distinct candidate per level.
                        string levelToken = SanitizeToken(drawLevel);
                        string userName   = MakeUnique(string.Concat(StringLookup.Resolve(ConstantTables.Block16Slot66.Bytes66, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix), shortId, StringLookup.Resolve(ConstantTables.Block16Slot67.Bytes67, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix), levelToken), usedAreaNames);
                        // Every level's spec refers to the same ptsX and ptsY arrays, and
                        // hostSection is the same for all of them.
                        openingSpecs.Add(new EtabsSlabOpening(opening.Id, opening.ParentSlabId, drawLevel, zElev, ptsX, ptsY, hostSection, userName));
                    }
                }
            }
        }

        // ---- Duplicate wall labels ----
        var labelCounts = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        // Counts trimmed, non-empty labels without regard to case, so "W1" and "w1 " are one
        // label. The count covers every input structure wall, including walls rejected above.
        // Retaining walls are not counted.
        foreach (var sw in structureWalls)
        {
            string label = (sw.WallLabel ?? string.Empty).Trim();
            if (label.Length == 0) continue;
            labelCounts[label] = labelCounts.TryGetValue(label, out int count) ? count + 1 : 1;
        }
        // A label seen more than once is listed. ExecuteAreaDraw blocks all drawing while this
        // list is non-empty.
        var duplicateLabels = labelCounts.Where(kv => kv.Value > 1).Select(kv => kv.Key).ToList();

        // Runs after every wall, retaining walls included, is in the list. It uses the wall
        // section thicknesses, and it changes only the end coordinates.
        walls = AdjustWallSegments(walls, wallSections, log);

        // The fallback section is appended to the slab sections only when it was created, so
        // openings that fall back to its name find it defined.
        var plan = new ModelPlan
        {
            WallSections = wallSections,
            SlabSections = fallbackSlabSection is null ? slabSections : [.. slabSections, fallbackSlabSection],
            Walls        = walls,
            Slabs        = slabCoords,
            Openings     = openingSpecs,
            Modifiers    = modifiers,
        };
        plan.DuplicateWallLabels.AddRange(duplicateLabels);
        plan.PlanWarnings.AddRange(log);
        plan.PlanErrors.AddRange(errors2);
        return plan;
    }

    /// <summary>
    /// Returns the list unchanged when it has fewer than two walls. Otherwise each wall becomes a
    /// WallSeg with its section thickness and its bottom and top elevations, and
    /// WallJoinGeometry.AdjustWalls computes the joined ends. Its warnings are appended to the
    /// caller's list. Each wall whose id appears in the result is copied with the new start and end
    /// points, and the other walls are kept as they are. Order and count match the input.
    /// </summary>
    internal static List<EtabsWall> AdjustWallSegments(
        List<EtabsWall> walls,
        IReadOnlyList<AreaSection> sections,
        List<string> warnings)
    {
        if (walls.Count < 2)
            return walls;

        // When two sections share a name, the later one's thickness wins.
        var thicknessBySection = new Dictionary<string, double>(StringComparer.Ordinal);
        foreach (var section in sections)
            thicknessBySection[section.Name] = section.ThicknessMm;

        var segments = new List<WallJoinGeometry.WallSeg>(walls.Count);
        foreach (var wall in walls)
        {
            // A wall whose section name is not in the list is treated as 200 mm thick for joining.
            double thickness = thicknessBySection.TryGetValue(wall.EtabsSectionName, out double t) ? t : 200.0;
            segments.Add(new WallJoinGeometry.WallSeg(
                wall.DorleVanId, wall.StartXM, wall.StartYM, wall.EndXM, wall.EndYM,
                thickness, wall.BottomElevM, wall.TopElevM));
        }

        var joined = WallJoinGeometry.AdjustWalls(segments);
        warnings.AddRange(joined.Warnings);

        var adjusted = new List<EtabsWall>(walls.Count);
        foreach (var wall in walls)
        {
            // A record with-expression copies the wall, so the input walls are not modified. Only
            // StartXM, StartYM, EndXM and EndYM change.
            adjusted.Add(joined.Adjusted.TryGetValue(wall.DorleVanId, out var seg)
                ? wall with { StartXM = seg.Ax, StartYM = seg.Ay, EndXM = seg.Bx, EndYM = seg.By }
                : wall);
        }
        return adjusted;
    }

    // -------------------------------------------------------------------------
    // Connect, validate the model, plan and draw
    // -------------------------------------------------------------------------

    public static BuildReport TryDrawModel(
        IReadOnlyList<BuilderLevel> levels,
        IReadOnlyList<ConcreteMaterial> concreteMaterials,
        IReadOnlyList<ElementTypeMaterialSettings> elementTypeMaterials,
        IReadOnlyList<StructureWall> structureWalls,
        IReadOnlyList<RetainingWallElement> retainingWalls,
        IReadOnlyList<SlabElement> slabs,
        PropertyModifierSettings? modifiers = null,
        EtabsNamingSettings? namingSettings = null)
    {
        // Checks run in order: connection, lock state, verified status and an empty model. The
        // first check that fails sets Blocked, writes the report text and returns before any
        // planning. Every return path fills ReportText.
        var report = new BuildReport();
        try
        {
            EtabsConnection connection = EtabsConnector.ConnectInternal();
            // A failed connection or a missing model object blocks the build. No preflight status
            // exists yet, so the report omits the status section.
            if (!connection.ConnectionResult.Success || connection.SapModel == null)
            {
                report.Blocked = true;
                report.SafetyStatus = StringLookup.Resolve(ConstantTables.ByteTable48A.ByteData48A, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix);
                report.Errors.Add(StringLookup.Resolve(ConstantTables.ByteTable48B.ByteData48B, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
                report.ReportText = BuildReportText(report, null, null);
                return report;
            }

            // Preflight supplies the lock state, the frame, area and point object counts, and
            // whether the status was verified. DescribeStatus turns them into the safety status
            // that the report prints.
            ModelReport status = EtabsPreflight.RunPreflight();
            report.SafetyStatus = EtabsPreflight.DescribeStatus(status.ModelIsLocked, status.FrameObjCount, status.AreaObjCount, status.PointObjCount, status.StatusVerified);

            // ModelIsLocked is nullable, and GetValueOrDefault treats an unknown lock state as
            // unlocked here. Whether such a model is blocked then depends on StatusVerified.
            if (status.ModelIsLocked.GetValueOrDefault())
            {
                report.Blocked = true;
                report.Errors.Add(StringLookup.Resolve(ConstantTables.ByteTable48C.ByteData48C, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
                report.ReportText = BuildReportText(report, status, null);
                return report;
            }

            // An unverified status blocks the build even when the model looks unlocked and empty.
            if (!status.StatusVerified)
            {
                report.Blocked = true;
                report.Errors.Add(StringLookup.Resolve(ConstantTables.ByteTable64A.ByteData64A, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
                report.ReportText = BuildReportText(report, status, null);
                return report;
            }

            // Drawing only goes ahead in a model with no frame, area or point objects. Any
            // existing object blocks the build, and all three counts appear in the error text.
            if (status.FrameObjCount > 0 || status.AreaObjCount > 0 || status.PointObjCount > 0)
            {
                report.Blocked = true;
                report.Errors.Add($"{StringLookup.Resolve(ConstantTables.ByteTable64B.ByteData64B, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{status.FrameObjCount}{StringLookup.Resolve(ConstantTables.ByteTable16A.ByteData16A, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{StringLookup.Resolve(ConstantTables.ByteTable16B.ByteData16B, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{status.AreaObjCount}{StringLookup.Resolve(ConstantTables.ByteTable16C.ByteData16C, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{status.PointObjCount}{StringLookup.Resolve(ConstantTables.ByteTable16D.ByteData16D, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}"
                    + StringLookup.Resolve(ConstantTables.ByteTable64C.ByteData64C, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
                report.ReportText = BuildReportText(report, status, null);
                return report;
            }

            // Openings are passed as null, so this path plans and draws no slab openings.
            ModelPlan plan = BuildPlan(levels, concreteMaterials, elementTypeMaterials,
                                       structureWalls, retainingWalls, slabs,
                                       modifiers, namingSettings, null);
            report.Warnings.AddRange(plan.PlanWarnings);
            // Plan errors are added as prefixed warnings. Elements that failed planning are only
            // left out; they do not on their own make Success false.
            foreach (string planError in plan.PlanErrors)
                report.Warnings.Add(StringLookup.Resolve(ConstantTables.ByteTable16E.ByteData16E, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix) + planError);

            // An exception while drawing is recorded as an error, with the type name, and in the
            // log, with the full type name. It does not set Blocked, and the counts recorded
            // before the throw are kept.
            try
            {
                ExecuteAreaDraw(connection.SapModel, plan, report);
            }
            catch (Exception ex)
            {
                report.Errors.Add(StringLookup.Resolve(ConstantTables.ByteTable32A.ByteData32A, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix) + ex.GetType().Name + StringLookup.Resolve(ConstantTables.ByteTable16F.ByteData16F, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix) + ex.Message);
                report.LogEntries.Add(StringLookup.Resolve(ConstantTables.ByteTable16G.ByteData16G, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix) + ex.GetType().FullName + StringLookup.Resolve(ConstantTables.ByteTable16H.ByteData16H, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix) + ex.Message);
            }

            // Success requires no block and no errors. Warnings do not count against it.
            report.Success = !report.Blocked && report.Errors.Count == 0;
            report.ReportText = BuildReportText(report, status, plan);
            return report;
        }
        catch (Exception ex)
        {
            // Exceptions outside the draw step, such as in connecting, preflight or planning,
            // block the build. The report is then rendered without status or plan sections.
            report.Blocked = true;
            report.Errors.Add(StringLookup.Resolve(ConstantTables.ByteTable32B.ByteData32B, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix) + ex.GetType().Name + StringLookup.Resolve(ConstantTables.ByteTable16I.ByteData16I, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix) + ex.Message);
            report.ReportText = BuildReportText(report, null, null);
            return report;
        }
    }

    /// <summary>
    /// Draws a plan in a fixed order: units, stories, pier labels, rebar sizes, section properties,
    /// wall panels, pier assignment and overwrites, slabs, then openings. Units, stories and pier
    /// labels must succeed, or the method sets Blocked and returns before any area is created.
    /// Later per-element failures are counted and reported, and drawing continues. The model
    /// arrives as object and is cast to cSapModel.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static void ExecuteAreaDraw(
        object sapModel,
        ModelPlan plan,
        BuildReport result,
        IReadOnlyList<RebarSize>? builderRebarSizes = null,
        double wallCoverMm = 40.0,
        double coreWallCoverMm = 40.0,
        WallReinforcementSettings? wallReinforcement = null)
    {
        var sap = (cSapModel)sapModel;
        // Log lines go straight into the report's own log list.
        List<string> log = result.LogEntries;

        // ---- Units ----
        if (sap.GetPresentUnits() != eUnits.kN_m_C)
        {
            // Units are changed only when they differ, and are then read back. If the read-back
            // still differs, the build is blocked before anything is drawn. Plan coordinates and
            // elevations are in metres.
            int setRc = sap.SetPresentUnits(eUnits.kN_m_C);
            log.Add($"  SetPresentUnits(kN_m_C) rc={setRc}");
            int unitsNow = (int)sap.GetPresentUnits();
            if (unitsNow != (int)eUnits.kN_m_C)
            {
                result.Errors.Add($"BLOCKED — Could not set ETABS units to kN_m_C. code={unitsNow}.");
                result.Blocked = true;
                return;
            }
        }
        // Supplies LengthDimFactor, which turns the sections' millimetre thicknesses into model
        // length units below.
        UnitSystem.TryGetUnitSystem((int)eUnits.kN_m_C, out UnitSystem units);

        // ---- Stories ----
        int storyCount = 0;
        string[] storyNames = Array.Empty<string>();
        double[] storyElevs = Array.Empty<double>();
        double[] storyHeights = Array.Empty<double>();
        bool[] isMasterStory = Array.Empty<bool>();
        string[] similarToStory = Array.Empty<string>();
        bool[] spliceAbove = Array.Empty<bool>();
        double[] spliceHeight = Array.Empty<double>();
        // GetStories fills the arrays by ref. The code here treats any nonzero return code as
        // failure.
        int storiesRc = sap.Story.GetStories(ref storyCount, ref storyNames, ref storyElevs, ref storyHeights,
                                             ref isMasterStory, ref similarToStory, ref spliceAbove, ref spliceHeight);
        // Rows are taken from the names array itself, guarding against a null array.
        int storyRows = storyNames != null ? storyNames.Length : 0;
        log.Add($"  GetStories: rc={storiesRc}, count={storyCount}, rows={storyRows}");
        // A nonzero return, zero stories or a null name array blocks the build, since walls, slabs
        // and openings are all placed by story.
        if (storiesRc != 0 || storyCount == 0 || storyNames == null)
        {
            result.Errors.Add("BLOCKED — GetStories failed. Write Base Model before drawing.");
            result.Blocked = true;
            return;
        }

        // Story names map to elevations without regard to case, unlike the ordinal level map in
        // BuildPlan, so a plan level "L1" matches a story "l1". The bounds check skips any name
        // that has no matching elevation entry.
        var storyElevByName = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);
        for (int s = 0; s < storyRows; s++)
        {
            if (s < storyElevs.Length)
                storyElevByName[storyNames[s]] = storyElevs[s];
        }
        // Stories sorted by elevation are the band boundaries used to split walls into panels.
        var sortedStories = storyElevByName.OrderBy(kv => kv.Value).ToList();

        // ---- Pier labels ----
        if (plan.DuplicateWallLabels.Count > 0)
        {
            // Duplicate labels stop the whole draw here, before any area object is created, with
            // one error per label.
            foreach (string duplicate in plan.DuplicateWallLabels)
                result.Errors.Add("Duplicate WallLabel found: " + duplicate + ". ETABS Pier Label assignment requires unique labels.");
            result.Blocked = true;
            log.Add("  BLOCKED — duplicate WallLabel(s) detected; no wall/slab area objects created.");
            return;
        }

        // Pier labels come from non-retaining walls with non-blank labels, de-duplicated without
        // regard to case. They are taken from every planned wall, whether or not it is drawn
        // later.
        var pierLabels = plan.Walls
            .Where(w => !w.IsRetainingWall)
            .Select(w => w.Label)
            .Where(l => !string.IsNullOrWhiteSpace(l))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
        // Every missing label must be defined before drawing. A single failure blocks the build.
        if (!EnsurePierLabelsDefined(sap, pierLabels, result, log))
        {
            result.Blocked = true;
            log.Add("  BLOCKED — one or more required ETABS Pier Labels could not be defined; no wall/slab area objects created.");
            return;
        }

        // ---- Rebar sizes ----
        var requiredBarIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "T16" };
        // T16 is in the required set from the start because piers with no reinforcement row fall
        // back to it. Each row's trimmed BarId is added, and case is ignored.
        foreach (var row in wallReinforcement?.Rows ?? Enumerable.Empty<WallReinforcementRow>())
        {
            if (!string.IsNullOrWhiteSpace(row.BarId))
                requiredBarIds.Add(row.BarId.Trim());
        }
        // A false result does not block drawing. It only makes the pier design overwrites be
        // skipped later.
        bool rebarSizesReady = BuilderRebarSizes.EnsureBuilderRebarSizesDefined(
            sap, builderRebarSizes ?? Array.Empty<RebarSize>(), result, log, requiredBarIds);

        // ---- Modifier method ----
        bool assignInSection  = plan.Modifiers?.AssignmentMethod == ModifierAssignmentMethod.AssignInSectionDefinition;
        // Both flags come from the plan's modifier settings. With null settings, both are false
        // and no modifiers are set anywhere. canAreaObjMods simply mirrors assignToElements.
        bool assignToElements = plan.Modifiers?.AssignmentMethod == ModifierAssignmentMethod.AssignToElements;
        bool canAreaObjMods   = assignToElements;
        log.Add("  Modifier method: " + (plan.Modifiers == null ? "none" : assignInSection ? "AssignInSectionDefinition" : "AssignToElements"));

        // ---- Sections ----
        HashSet<string> existingProps1 = ReadExistingAreaPropNames(sap, log, 1);
        // Existing area property names are read for property types 1 and 0 and merged without
        // regard to case. A failed read gives an empty set, so every section of that kind would be
        // defined anew.
        HashSet<string> existingProps0 = ReadExistingAreaPropNames(sap, log, 0);
        // Starts as the existing properties and gains each section defined successfully. Walls
        // drawn in bands, slabs and openings are drawn only when their section is in this set.
        var availableSections = new HashSet<string>(existingProps1, StringComparer.OrdinalIgnoreCase);
        foreach (string name in existingProps0)
            availableSections.Add(name);

        // A section that already exists counts as skipped and keeps its geometry. Its modifiers
        // are still set when they are assigned in the section definition.
        foreach (var section in plan.WallSections)
        {
            result.WallSectionsAttempted++;
            if (!availableSections.Contains(section.Name))
            {
                // The thickness is converted from millimetres with the unit factor. Example: with
                // a factor of 0.001, a 250 mm section gives 0.25.
                double thickness = section.ThicknessMm * units.LengthDimFactor;
                int rc = sap.PropArea.SetWall(section.Name, eWallPropType.Specified, eShellType.ShellThin, section.EtabsMaterialName, thickness, -1, "", "");
                log.Add($"  Wall prop '{section.Name}': SetWall(t={thickness:G4}m, mat={section.EtabsMaterialName}) rc={rc}");
                if (rc != 0)
                {
                    result.WallSectionsFailed++;
                    result.Warnings.Add($"Wall property '{section.Name}': SetWall rc={rc}.");
                    // A failed SetWall also skips the modifier step. The section stays out of
                    // availableSections, so banded walls that use it fail later with a "not
                    // available" error.
                    continue;
                }
                result.WallSectionsSucceeded++;
                availableSections.Add(section.Name);
            }
            else
            {
                result.WallSectionsSkipped++;
                log.Add("  Wall prop '" + section.Name + "': existed — geometry not redefined.");
            }

            if (assignInSection)
            {
                double[] mods = section.AreaModifiers;
                // mods is the section's own array and is passed by ref. The log shows its values
                // as they stand after the call.
                int modRc = sap.PropArea.SetModifiers(section.Name, ref mods);
                log.Add($"  Wall prop '{section.Name}': PropArea.SetModifiers rc={modRc} [{string.Join(",", mods.Select(v => v.ToString("G4")))}]");
                if (modRc != 0)
                    result.Warnings.Add($"Wall property '{section.Name}': PropArea.SetModifiers rc={modRc}.");
            }
        }

        // Slab sections follow the same path as wall sections, using SetSlab. This includes the
        // fallback section when BuildPlan added one.
        foreach (var section in plan.SlabSections)
        {
            result.SlabSectionsAttempted++;
            if (!availableSections.Contains(section.Name))
            {
                double thickness = section.ThicknessMm * units.LengthDimFactor;
                int rc = sap.PropArea.SetSlab(section.Name, eSlabType.Slab, eShellType.ShellThin, section.EtabsMaterialName, thickness, -1, "", "");
                log.Add($"  Slab prop '{section.Name}': SetSlab(t={thickness:G4}m, mat={section.EtabsMaterialName}) rc={rc}");
                if (rc != 0)
                {
                    result.SlabSectionsFailed++;
                    result.Warnings.Add($"Slab property '{section.Name}': SetSlab rc={rc}.");
                    continue;
                }
                result.SlabSectionsSucceeded++;
                availableSections.Add(section.Name);
            }
            else
            {
                result.SlabSectionsSkipped++;
                log.Add("  Slab prop '" + section.Name + "': existed — geometry not redefined.");
            }

            if (assignInSection)
            {
                double[] mods = section.AreaModifiers;
                int modRc = sap.PropArea.SetModifiers(section.Name, ref mods);
                log.Add($"  Slab prop '{section.Name}': PropArea.SetModifiers rc={modRc} [{string.Join(",", mods.Select(v => v.ToString("G4")))}]");
                if (modRc != 0)
                    result.Warnings.Add($"Slab property '{section.Name}': PropArea.SetModifiers rc={modRc}.");
            }
        }

        // ---- Walls: one quad per story band the wall crosses ----
        var sessionAreaNames = new HashSet<string>(StringComparer.Ordinal);
        // Per-story panel names are made unique in their own set, separate from the plan's
        // usedAreaNames.
        foreach (var wall in plan.Walls)
        {
            double botZ;
            double topZ;
            // Base and top are resolved by story name first and then by matching elevation. If
            // either fails, the base is resolved again on its own. An unresolved base fails the
            // wall, while an unresolved top falls back to the planned top elevation.
            if (!TryResolveStoryElevation(wall.BottomLevelName, wall.BottomElevM, storyElevByName, out botZ, out _)
                || !TryResolveStoryElevation(wall.TopLevelName, wall.TopElevM, storyElevByName, out topZ, out _))
            {
                if (!TryResolveStoryElevation(wall.BottomLevelName, wall.BottomElevM, storyElevByName, out botZ, out _))
                {
                    result.WallsFailed++;
                    result.Errors.Add($"Wall '{wall.DorleVanId}': could not resolve base level '{wall.BottomLevelName}'.");
                    continue;
                }
                topZ = wall.TopElevM;
            }

            // Bands are the sorted stories whose elevations lie within the wall's base-to-top
            // range, with a 1e-6 tolerance.
            var bands = sortedStories.Where(kv => kv.Value >= botZ - 1e-6 && kv.Value <= topZ + 1e-6).ToList();
            // When no story falls inside the range, or only one does and the top lies above it,
            // the first two stories at or above the base are used. Example: stories at 0, 3 and 6
            // with a wall from 0 to 6 give bands 0, 3, 6 and two panels. A wall from 0 to 2 finds
            // only story 0, so the bands become 0 and 3, giving one panel from 0 to 3.
            if (bands.Count == 0 || bands.Count == 1 && topZ > bands.Last().Value + 1e-6)
                bands = sortedStories.Where(kv => kv.Value >= botZ - 1e-6).Take(2).ToList();

            // With a single band left, one panel is drawn from the resolved base to topZ, keyed by
            // the base level name and "top". With no bands the wall fails.
            if (bands.Count < 2)
            {
                if (bands.Count == 1)
                {
                    DrawSingleWallPanel(sap, wall, wall.BottomLevelName, "top", botZ, topZ, units, sessionAreaNames,
                                        assignToElements, canAreaObjMods, plan, result, log);
                }
                else
                {
                    result.WallsFailed++;
                    result.Errors.Add($"Wall '{wall.DorleVanId}': no ETABS levels in [{botZ:F3}, {topZ:F3}].");
                }
            }
            else if (!availableSections.Contains(wall.EtabsSectionName))
            {
                result.WallsFailed++;
                result.Errors.Add($"Wall '{wall.DorleVanId}': section '{wall.EtabsSectionName}' not available — all segment(s) skipped.");
            }
            else
            {
                var createdAreas = new List<string>();
                // One quad for each pair of adjacent bands. Each panel spans story to story, not
                // the wall's own base and top elevations.
                for (int seg = 0; seg < bands.Count - 1; seg++)
                {
                    double z1 = bands[seg].Value;
                    double z2 = bands[seg + 1].Value;
                    // Skips zero-height bands, for example two stories at the same elevation.
                    if (z2 - z1 < 1e-6)
                        continue;

                    string lowerToken = SanitizeToken(bands[seg].Key);
                    string upperToken = SanitizeToken(bands[seg + 1].Key);
                    // The candidate is the base name, the lower story token and the upper story
                    // token. Past 60 characters it becomes the base name, "_S" and the band index.
                    // Example: base "A1" between stories "L 1" and "L2" gives "A1_L_1_L2".
                    string candidate = $"{wall.EtabsUserNameBase}_{lowerToken}_{upperToken}";
                    if (candidate.Length > 60)
                        candidate = $"{wall.EtabsUserNameBase}_S{seg}";
                    string userName = MakeUnique(candidate, sessionAreaNames);

                    result.WallsAttempted++;
                    string etabsName = "";
                    // The corners go start-bottom, end-bottom, end-top, start-top, so the four
                    // points run round the panel in order.
                    double[] xs = { wall.StartXM, wall.EndXM, wall.EndXM, wall.StartXM };
                    double[] ys = { wall.StartYM, wall.EndYM, wall.EndYM, wall.StartYM };
                    double[] zs = { z1, z1, z2, z2 };
                    // AddByCoord fills etabsName with the name the model gives the area. userName
                    // is the name requested.
                    int rc = sap.AreaObj.AddByCoord(4, ref xs, ref ys, ref zs, ref etabsName, wall.EtabsSectionName, userName, "Global");
                    log.Add($"  Wall '{wall.DorleVanId}' seg [{lowerToken}→{upperToken}] z1={z1:F3} z2={z2:F3} rc={rc} etabs='{etabsName}'");
                    if (rc != 0)
                    {
                        result.WallsFailed++;
                        result.Errors.Add($"Wall seg '{userName}': AddByCoord rc={rc}.");
                    }
                    else
                    {
                        result.WallsSucceeded++;
                        createdAreas.Add(etabsName);
                        // Element-level modifiers use the retaining-wall values for retaining
                        // walls and the wall values otherwise. They are fetched again for each
                        // panel.
                        if (assignToElements & canAreaObjMods)
                        {
                            double[] mods = wall.IsRetainingWall
                                ? ModifierValueLookup.GetAreaModifierValues(plan.Modifiers, "Retaining Wall")
                                : ModifierValueLookup.GetAreaModifierValues(plan.Modifiers, "Wall");
                            ApplyAreaObjModifiers(sap, etabsName, mods, log, result);
                        }
                    }
                }
                // Only walls with at least one created panel are mapped here. The single-panel
                // path adds its own entry in DrawSingleWallPanel.
                if (createdAreas.Count > 0)
                    result.WallSegmentMap[wall.DorleVanId] = createdAreas;
            }
        }

        // ---- Pier label assignment ----
        var sectionMaterial  = plan.WallSections.ToDictionary(s => s.Name, s => s.EtabsMaterialName, StringComparer.Ordinal);
        // Material and thickness for each wall section name. They are used to fill the per-label
        // pier settings below.
        var sectionThickness = plan.WallSections.ToDictionary(s => s.Name, s => s.ThicknessMm, StringComparer.Ordinal);
        var pierBarId        = new Dictionary<string, string>(StringComparer.Ordinal);
        var pierSpacing      = new Dictionary<string, double>(StringComparer.Ordinal);
        var pierStoryRows    = new List<(string Story, string Pier)>();
        var pierMaterial     = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        var pierCover        = new Dictionary<string, double>(StringComparer.OrdinalIgnoreCase);

        // Pier work covers every drawn wall, whether it went through the banded path or the
        // single-panel path, since both fill WallSegmentMap.
        foreach (var wall in plan.Walls)
        {
            // Retaining walls, and walls with no created panel, get no pier label.
            if (wall.IsRetainingWall
                || !result.WallSegmentMap.TryGetValue(wall.DorleVanId, out var areas)
                || areas.Count == 0)
                continue;

            string label = wall.Label;
            // An empty label cannot be assigned. A warning is added and the wall's panels stay
            // unlabelled.
            if (label.Length == 0)
            {
                result.Warnings.Add("Wall '" + wall.DorleVanId + "': Wall has empty WallLabel; ETABS Pier Label assignment skipped.");
                continue;
            }

            // The first wall processed with a given label fixes its material, cover, bar and
            // spacing. Later walls that share the label change none of them.
            if (!pierMaterial.ContainsKey(label))
                pierMaterial[label] = sectionMaterial.GetValueOrDefault(wall.EtabsSectionName, "");
            if (!pierCover.ContainsKey(label))
                pierCover[label] = wall.IsCoreWall ? coreWallCoverMm : wallCoverMm;
            if (!pierBarId.ContainsKey(label))
            {
                // Reinforcement is looked up by section thickness. Without a row, T16 at 200 mm is
                // used, and the warning is logged only when the thickness is positive.
                double thickness = sectionThickness.GetValueOrDefault(wall.EtabsSectionName, 0.0);
                WallReinforcementRow? reinforcement = wallReinforcement?.ForThickness(thickness);
                pierBarId[label]   = reinforcement?.BarId ?? "T16";
                pierSpacing[label] = reinforcement?.SpacingMm ?? 200.0;
                if (reinforcement == null && thickness > 0)
                    log.Add($"  [WARN] No Wall Reinforcement row for {(int)thickness} mm (pier '{label}') — using T16 / {200.0:0.#} mm.");
            }

            // Each panel is assigned separately. A failed SetPier is a warning, and that panel is
            // left out of the overwrite rows.
            foreach (string area in areas)
            {
                int rc = sap.AreaObj.SetPier(area, label, eItemType.Objects);
                log.Add($"  Wall '{wall.DorleVanId}' area '{area}': SetPier('{label}') rc={rc}");
                if (rc != 0)
                {
                    result.Warnings.Add($"Pier Label assignment failed: wall Id='{wall.DorleVanId}' label='{label}' area='{area}' rc={rc}.");
                    continue;
                }

                result.PierLabelsAssigned++;
                string areaLabel = "";
                string story = "";
                // The story of each labelled panel is read back. Each (story, label) pair becomes
                // a row for the design overwrites, and panels whose story cannot be read are
                // logged and skipped.
                int labelRc = sap.AreaObj.GetLabelFromName(area, ref areaLabel, ref story);
                if (labelRc == 0 && !string.IsNullOrWhiteSpace(story))
                    pierStoryRows.Add((story, label));
                else
                    log.Add($"  [WARN] Could not resolve story for area '{area}' (rc={labelRc}) — Pier Overwrite row for this segment skipped.");
            }
        }

        // Overwrites need the rebar sizes confirmed earlier. Without them, the step is skipped
        // with a log line and no warning.
        if (!rebarSizesReady)
        {
            log.Add("  Shear Wall Pier Design Overwrites skipped — required rebar size(s) not confirmed in ETABS.");
        }
        else if (pierStoryRows.Count > 0)
        {
            // Panels of one pier on the same story produce repeated pairs, and Distinct on the
            // tuple removes them.
            var distinctRows = pierStoryRows.Distinct().ToList();
            result.PierOverwriteRowsAttempted = distinctRows.Count;
            // T16, 200 and wallCoverMm go in as defaults next to the per-label maps.
            BuilderRebarSizes.ApplyShearWallPierOverwrites(sap, distinctRows, pierMaterial, pierBarId, pierSpacing,
                                                           "T16", 200.0, pierCover, wallCoverMm, result, log);
        }

        // ---- Slabs ----
        foreach (var slab in plan.Slabs)
        {
            // The slab level is matched by story name, or else by elevation within 1e-6. A match
            // by elevation gives a warning, not a failure.
            if (!TryResolveStoryElevation(slab.LevelName, slab.ElevM, storyElevByName, out double z, out string matchedStory))
            {
                result.SlabsFailed++;
                result.Errors.Add($"Slab '{slab.DorleVanId}': level '{slab.LevelName}' not found in ETABS stories.");
                continue;
            }
            if (matchedStory != slab.LevelName)
                result.Warnings.Add($"Slab '{slab.DorleVanId}': level '{slab.LevelName}' matched ETABS '{matchedStory}' by elevation.");
            // Slabs whose section failed to define, or was never planned, fail here before
            // AddByCoord is attempted.
            if (!availableSections.Contains(slab.EtabsSectionName))
            {
                result.SlabsFailed++;
                result.Errors.Add($"Slab '{slab.DorleVanId}': section '{slab.EtabsSectionName}' not available.");
                continue;
            }

            int pointCount = slab.PolygonXM.Length;
            double[] xs = slab.PolygonXM;
            double[] ys = slab.PolygonYM;
            // Every corner sits at the story elevation z, so the slab is flat.
            double[] zs = Enumerable.Repeat(z, pointCount).ToArray();
            result.SlabsAttempted++;
            string etabsName = "";
            int rc = sap.AreaObj.AddByCoord(pointCount, ref xs, ref ys, ref zs, ref etabsName, slab.EtabsSectionName, slab.EtabsUserName, "Global");
            log.Add($"  Slab '{slab.DorleVanId}' level='{slab.LevelName}' z={z:F3} pts={pointCount} rc={rc} etabs='{etabsName}'");
            if (rc != 0)
            {
                result.SlabsFailed++;
                result.Errors.Add($"Slab '{slab.EtabsUserName}': AddByCoord rc={rc}.");
                continue;
            }

            result.SlabsSucceeded++;
            // Maps the slab's source id to the area name the model assigned.
            result.SlabObjectMap[slab.DorleVanId] = etabsName;
            if (assignToElements & canAreaObjMods)
            {
                // The element-type strings select the RC or PT modifier values for this one area.
                string elementType = slab.IsRC ? "Slab - RC" : "Slab - PT";
                double[] mods = ModifierValueLookup.GetAreaModifierValues(plan.Modifiers, elementType);
                ApplyAreaObjModifiers(sap, etabsName, mods, log, result);
            }
        }

        // ---- Slab openings ----
        foreach (var opening in plan.Openings)
        {
            // Openings follow the slab path: resolve the story, require the host section, and draw
            // a flat polygon with that section. Then the new area is flagged with SetOpening.
            if (!TryResolveStoryElevation(opening.LevelName, opening.ElevM, storyElevByName, out double z, out string matchedStory))
            {
                result.SlabOpeningsFailed++;
                result.Errors.Add($"Opening '{opening.DorleVanId}': level '{opening.LevelName}' not found in ETABS stories.");
                continue;
            }
            if (matchedStory != opening.LevelName)
                result.Warnings.Add($"Opening '{opening.DorleVanId}': level '{opening.LevelName}' matched ETABS '{matchedStory}' by elevation.");
            if (!availableSections.Contains(opening.EtabsSectionName))
            {
                result.SlabOpeningsFailed++;
                result.Errors.Add($"Opening '{opening.DorleVanId}': host slab section '{opening.EtabsSectionName}' not available.");
                continue;
            }

            int pointCount = opening.PolygonXM.Length;
            double[] xs = opening.PolygonXM;
            double[] ys = opening.PolygonYM;
            double[] zs = Enumerable.Repeat(z, pointCount).ToArray();
            result.SlabOpeningsAttempted++;
            string etabsName = "";
            int rc = sap.AreaObj.AddByCoord(pointCount, ref xs, ref ys, ref zs, ref etabsName, opening.EtabsSectionName, opening.EtabsUserName, "Global");
            log.Add($"  Opening '{opening.DorleVanId}' level='{opening.LevelName}' z={z:F3} pts={pointCount} rc={rc} etabs='{etabsName}'");
            if (rc != 0)
            {
                result.SlabOpeningsFailed++;
                result.Errors.Add($"Opening '{opening.EtabsUserName}': AddByCoord rc={rc}.");
                continue;
            }

            // If SetOpening fails, the area stays as drawn and the opening counts as failed, not
            // succeeded.
            int openingRc = sap.AreaObj.SetOpening(etabsName, true, eItemType.Objects);
            log.Add($"  Opening '{opening.DorleVanId}' area '{etabsName}': SetOpening(true) rc={openingRc}");
            if (openingRc != 0)
            {
                result.SlabOpeningsFailed++;
                result.Errors.Add($"Opening '{etabsName}': SetOpening rc={openingRc}.");
            }
            else
            {
                result.SlabOpeningsSucceeded++;
            }
        }
    }

    /// <summary>
    /// Returns true at once when no labels are needed. Otherwise it reads the existing labels,
    /// trimmed and without regard to case, defines each label that is not there with SetPier, and
    /// returns true only if none failed. A failed GetNameList is only logged, and its list is used
    /// as returned.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static bool EnsurePierLabelsDefined(
        cSapModel sap,
        IReadOnlyCollection<string> requiredLabels,
        BuildReport result,
        List<string> log)
    {
        if (requiredLabels.Count == 0)
            return true;

        int count = 0;
        string[] names = Array.Empty<string>();
        int listRc = sap.PierLabel.GetNameList(ref count, ref names);
        log.Add($"  PierLabel.GetNameList: rc={listRc}, count={count}");

        var existing = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (string name in names ?? Array.Empty<string>())
        {
            if (!string.IsNullOrWhiteSpace(name))
                existing.Add(name.Trim());
        }

        int alreadyExisted = 0;
        int newlyDefined = 0;
        int failed = 0;
        foreach (string label in requiredLabels)
        {
            // Labels already in the model are counted but not redefined.
            if (existing.Contains(label))
            {
                alreadyExisted++;
                continue;
            }

            int rc = sap.PierLabel.SetPier(label);
            log.Add($"  PierLabel.SetPier('{label}') rc={rc}");
            if (rc != 0)
            {
                failed++;
                result.Errors.Add("Failed to define ETABS Pier Label '" + label + "'. Pier assignment cannot continue.");
                log.Add($"    FAILED — method=PierLabel.SetPier, label='{label}', rc={rc}");
            }
            else
            {
                newlyDefined++;
                // A newly defined label joins the set and counts toward the summary line.
                existing.Add(label);
            }
        }

        log.Add($"  Pier Label definition summary: required={requiredLabels.Count}, alreadyExisted={alreadyExisted}, newlyDefined={newlyDefined}, failed={failed}");
        return failed == 0;
    }

    /// <summary>
    /// Draws one quad between z1 and z2, named from the base name and the sanitized lower and upper
    /// keys, or from the base name and "_S0" past 60 characters. It records the area in
    /// WallSegmentMap and applies element modifiers when both flags are set. It does not check
    /// availableSections, so a missing section shows up as a failed AddByCoord.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void DrawSingleWallPanel(
        cSapModel sap,
        EtabsWall spec,
        string lowerKey,
        string upperKey,
        double z1,
        double z2,
        UnitSystem conv,
        HashSet<string> sessionAreaNames,
        bool assignToElems,
        bool canAreaObjMods,
        ModelPlan plan,
        BuildReport result,
        List<string> log)
    {
        string candidate = $"{spec.EtabsUserNameBase}_{SanitizeToken(lowerKey)}_{SanitizeToken(upperKey)}";
        if (candidate.Length > 60)
            candidate = spec.EtabsUserNameBase + "_S0";
        string userName = MakeUnique(candidate, sessionAreaNames);

        result.WallsAttempted++;
        string etabsName = "";
        double[] xs = { spec.StartXM, spec.EndXM, spec.EndXM, spec.StartXM };
        double[] ys = { spec.StartYM, spec.EndYM, spec.EndYM, spec.StartYM };
        double[] zs = { z1, z1, z2, z2 };
        int rc = sap.AreaObj.AddByCoord(4, ref xs, ref ys, ref zs, ref etabsName, spec.EtabsSectionName, userName, "Global");
        log.Add($"  Wall '{spec.DorleVanId}' single [{lowerKey}→{upperKey}] z1={z1:F3} z2={z2:F3} rc={rc} etabs='{etabsName}'");
        if (rc != 0)
        {
            result.WallsFailed++;
            result.Errors.Add($"Wall '{userName}': AddByCoord rc={rc}.");
            return;
        }

        result.WallsSucceeded++;
        // Creates the map entry when none exists, and otherwise appends to the existing one.
        if (!result.WallSegmentMap.TryGetValue(spec.DorleVanId, out var areas))
        {
            areas = new List<string>();
            result.WallSegmentMap[spec.DorleVanId] = areas;
        }
        areas.Add(etabsName);

        if (assignToElems & canAreaObjMods)
        {
            string elementType = spec.IsRetainingWall ? "Retaining Wall" : "Wall";
            double[] mods = ModifierValueLookup.GetAreaModifierValues(plan.Modifiers, elementType);
            ApplyAreaObjModifiers(sap, etabsName, mods, log, result);
        }
    }

    /// <summary>
    /// Sets modifiers on one area and reads them back into a ten-element array. A failed set, a
    /// failed read-back or an exception each becomes a warning, so modifier problems here never add
    /// errors or stop drawing.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void ApplyAreaObjModifiers(cSapModel sap, string areaName, double[] mods, List<string> log, BuildReport result)
    {
        try
        {
            // values refers to the caller's array and is passed by ref.
            double[] values = mods;
            int rc = sap.AreaObj.SetModifiers(areaName, ref values, eItemType.Objects);
            log.Add($"      AreaObj.SetModifiers('{areaName}') rc={rc}");
            if (rc != 0)
            {
                result.Warnings.Add($"Area '{areaName}': AreaObj.SetModifiers rc={rc}.");
                return;
            }

            double[] readBack = new double[10];
            int readRc = sap.AreaObj.GetModifiers(areaName, ref readBack);
            if (readRc != 0)
                result.Warnings.Add($"Area '{areaName}': GetModifiers read-back rc={readRc}.");
        }
        catch (Exception ex)
        {
            log.Add("      AreaObj.SetModifiers('" + areaName + "') failed: " + ex.Message);
            result.Warnings.Add("Area '" + areaName + "': AreaObj.SetModifiers threw: " + ex.Message);
        }
    }

    /// <summary>
    /// Returns the names of existing area properties of one type. The set is empty when the call
    /// fails or throws, and an exception is logged rather than passed on.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static HashSet<string> ReadExistingAreaPropNames(cSapModel sap, List<string> log, int propType)
    {
        var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        try
        {
            int count = 0;
            string[] list = Array.Empty<string>();
            int rc = sap.PropArea.GetNameList(ref count, ref list, propType);
            log.Add($"  PropArea.GetNameList(propType={propType}): rc={rc}, count={count}");
            if (rc == 0 && list != null)
            {
                foreach (string name in list)
                    names.Add(name);
            }
        }
        catch (Exception ex)
        {
            log.Add($"  PropArea.GetNameList(propType={propType}) failed: {ex.Message}");
        }
        return names;
    }

    // -------------------------------------------------------------------------
    // Report text
    // -------------------------------------------------------------------------

    private static string BuildReportText(BuildReport report, ModelReport? status, ModelPlan? plan)
    {
        // Builds the text in a fixed layout: a header; the model status, or one fixed line when
        // status is null; the safety status; plan counts when a plan exists; result counts; then
        // the log, warnings and errors sections, each only when non-empty; and a closing verdict.
        var sb = new StringBuilder();
        sb.AppendLine(StringLookup.Resolve(ConstantTables.ByteTable48D.ByteData48D, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
        sb.AppendLine(StringLookup.Resolve(ConstantTables.ByteTable48E.ByteData48E, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
        sb.AppendLine(StringLookup.Resolve(ConstantTables.ByteTable48F.ByteData48F, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
        sb.AppendLine();
        sb.AppendLine(StringLookup.Resolve(ConstantTables.ByteTable16J.ByteData16J, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
        sb.AppendLine(StringLookup.Resolve(ConstantTables.ByteTable48G.ByteData48G, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));

        if (status is null)
        {
            sb.AppendLine(StringLookup.Resolve(ConstantTables.ByteTable48H.ByteData48H, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
        }
        else
        {
            sb.AppendLine($"{StringLookup.Resolve(ConstantTables.ByteTable16K.ByteData16K, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{(status.Connection.Success ? StringLookup.Resolve(ConstantTables.ByteTable16M.ByteData16M, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix) : StringLookup.Resolve(ConstantTables.ByteTable16L.ByteData16L, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix))}");
            if (status.Connection.Success)
            {
                // The lock state has three texts: unknown when null, locked, and unlocked.
                string lockedText = !status.ModelIsLocked.HasValue
                    ? StringLookup.Resolve(ConstantTables.ByteTable16O.ByteData16O, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)
                    : status.ModelIsLocked.Value
                        ? StringLookup.Resolve(ConstantTables.ByteTable16Q.ByteData16Q, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)
                        : StringLookup.Resolve(ConstantTables.ByteTable16P.ByteData16P, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix);
                sb.AppendLine($"{StringLookup.Resolve(ConstantTables.ByteTable16N.ByteData16N, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{lockedText}");
                sb.AppendLine($"{StringLookup.Resolve(ConstantTables.ByteTable16R.ByteData16R, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{status.FrameObjCount}");
                sb.AppendLine($"{StringLookup.Resolve(ConstantTables.ByteTable16S.ByteData16S, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{status.AreaObjCount}");
                sb.AppendLine($"{StringLookup.Resolve(ConstantTables.ByteTable16T.ByteData16T, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{status.PointObjCount}");
            }
        }
        sb.AppendLine($"{StringLookup.Resolve(ConstantTables.ByteTable16U.ByteData16U, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{report.SafetyStatus}");

        if (plan != null)
        {
            sb.AppendLine();
            sb.AppendLine(StringLookup.Resolve(ConstantTables.ByteTable16V.ByteData16V, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
            sb.AppendLine(StringLookup.Resolve(ConstantTables.ByteTable48I.ByteData48I, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
            sb.AppendLine($"{StringLookup.Resolve(ConstantTables.ByteTable32C.ByteData32C, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{plan.WallSections.Count}");
            sb.AppendLine($"{StringLookup.Resolve(ConstantTables.ByteTable32D.ByteData32D, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{plan.SlabSections.Count}");
            sb.AppendLine($"{StringLookup.Resolve(ConstantTables.ByteTable32E.ByteData32E, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{plan.Walls.Count}");
            sb.AppendLine($"{StringLookup.Resolve(ConstantTables.ByteTable32F.ByteData32F, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{plan.Slabs.Count}");
            sb.AppendLine($"{StringLookup.Resolve(ConstantTables.ByteTable32G.ByteData32G, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{plan.Openings.Count}");
            // Prints the enum name of the assignment method when settings exist, and a fixed text
            // otherwise.
            string methodText = plan.Modifiers != null
                ? plan.Modifiers.AssignmentMethod.ToString()
                : StringLookup.Resolve(ConstantTables.ByteTable16W.ByteData16W, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix);
            sb.AppendLine($"{StringLookup.Resolve(ConstantTables.ByteTable32H.ByteData32H, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{methodText}");
        }

        sb.AppendLine();
        sb.AppendLine(StringLookup.Resolve(ConstantTables.ByteTable16X.ByteData16X, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
        sb.AppendLine(StringLookup.Resolve(ConstantTables.ByteTable48J.ByteData48J, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
        sb.AppendLine($"{StringLookup.Resolve(ConstantTables.ByteTable32I.ByteData32I, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{report.WallSectionsSucceeded}{StringLookup.Resolve(ConstantTables.ByteTable16Y.ByteData16Y, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{report.WallSectionsSkipped}{StringLookup.Resolve(ConstantTables.ByteTable16Z.ByteData16Z, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{report.WallSectionsFailed}{StringLookup.Resolve(ConstantTables.ByteTable16AA.ByteData16AA, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{report.WallSectionsAttempted}{StringLookup.Resolve(ConstantTables.ByteTable16AB.ByteData16AB, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}");
        sb.AppendLine($"{StringLookup.Resolve(ConstantTables.ByteTable32J.ByteData32J, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{report.SlabSectionsSucceeded}{StringLookup.Resolve(ConstantTables.ByteTable16AC.ByteData16AC, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{report.SlabSectionsSkipped}{StringLookup.Resolve(ConstantTables.ByteTable16AD.ByteData16AD, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{report.SlabSectionsFailed}{StringLookup.Resolve(ConstantTables.ByteTable16AE.ByteData16AE, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{report.SlabSectionsAttempted}{StringLookup.Resolve(ConstantTables.ByteTable16AF.ByteData16AF, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}");
        sb.AppendLine($"{StringLookup.Resolve(ConstantTables.ByteTable32K.ByteData32K, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{report.WallsSucceeded}{StringLookup.Resolve(ConstantTables.ByteTable16AG.ByteData16AG, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{report.WallsAttempted}{StringLookup.Resolve(ConstantTables.ByteTable16AH.ByteData16AH, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{report.WallsFailed}{StringLookup.Resolve(ConstantTables.ByteTable16AI.ByteData16AI, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{report.WallsSkipped}{StringLookup.Resolve(ConstantTables.ByteTable16AJ.ByteData16AJ, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}");
        sb.AppendLine($"{StringLookup.Resolve(ConstantTables.ByteTable32L.ByteData32L, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{report.SlabsSucceeded}{StringLookup.Resolve(ConstantTables.ByteTable16AK.ByteData16AK, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{report.SlabsAttempted}{StringLookup.Resolve(ConstantTables.ByteTable16AL.ByteData16AL, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{report.SlabsFailed}{StringLookup.Resolve(ConstantTables.ByteTable16AM.ByteData16AM, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{report.SlabsSkipped}{StringLookup.Resolve(ConstantTables.ByteTable16AN.ByteData16AN, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}");
        sb.AppendLine($"{StringLookup.Resolve(ConstantTables.LookupTable01.Data01, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{report.WallOpeningsSucceeded}{StringLookup.Resolve(ConstantTables.LookupTable02.Data02, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{report.WallOpeningsAttempted}{StringLookup.Resolve(ConstantTables.LookupTable03.Data03, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{report.WallOpeningsFailed}{StringLookup.Resolve(ConstantTables.LookupTable04.Data04, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}");
        sb.AppendLine($"{StringLookup.Resolve(ConstantTables.LookupTable05.Data05, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{report.SlabOpeningsSucceeded}{StringLookup.Resolve(ConstantTables.LookupTable06.Data06, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{report.SlabOpeningsAttempted}{StringLookup.Resolve(ConstantTables.LookupTable07.Data07, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{report.SlabOpeningsFailed}{StringLookup.Resolve(ConstantTables.LookupTable08.Data08, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}");

        if (report.LogEntries.Count > 0)
        {
            sb.AppendLine();
            sb.AppendLine(StringLookup.Resolve(ConstantTables.LookupTable09.Data09, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
            sb.AppendLine(StringLookup.Resolve(ConstantTables.LookupTable10.Data10, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
            foreach (string entry in report.LogEntries)
                sb.AppendLine(entry);
        }

        if (report.Warnings.Count > 0)
        {
            sb.AppendLine();
            sb.AppendLine(StringLookup.Resolve(ConstantTables.LookupTable11.Data11, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
            sb.AppendLine(StringLookup.Resolve(ConstantTables.LookupTable12.Data12, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
            foreach (string warning in report.Warnings)
                sb.AppendLine($"{StringLookup.Resolve(ConstantTables.LookupTable13.Data13, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{warning}");
        }

        if (report.Errors.Count > 0)
        {
            sb.AppendLine();
            sb.AppendLine(StringLookup.Resolve(ConstantTables.LookupTable14.Data14, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
            sb.AppendLine(StringLookup.Resolve(ConstantTables.LookupTable15.Data15, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
            foreach (string error in report.Errors)
                sb.AppendLine($"{StringLookup.Resolve(ConstantTables.LookupTable16.Data16, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{error}");
        }

        sb.AppendLine();
        sb.AppendLine(StringLookup.Resolve(ConstantTables.LookupTable17.Data17, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
        sb.AppendLine(StringLookup.Resolve(ConstantTables.LookupTable18.Data18, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
        sb.AppendLine(StringLookup.Resolve(ConstantTables.LookupTable19.Data19, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
        sb.AppendLine();
        sb.AppendLine(StringLookup.Resolve(ConstantTables.LookupTable20.Data20, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
        // Blocked takes precedence over Success. A build that is neither blocked nor successful
        // gets the third verdict.
        sb.AppendLine(report.Blocked
            ? StringLookup.Resolve(ConstantTables.LookupTable23.Data23, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)
            : report.Success
                ? StringLookup.Resolve(ConstantTables.LookupTable22.Data22, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)
                : StringLookup.Resolve(ConstantTables.LookupTable21.Data21, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
        sb.AppendLine(StringLookup.Resolve(ConstantTables.LookupTable24.Data24, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
        return sb.ToString();
    }

    // -------------------------------------------------------------------------
    // Naming helpers
    // -------------------------------------------------------------------------

    private static string SanitizeToken(string value)
    {
        // Null or empty input gives a fixed looked-up value. Otherwise each character that is not
        // a letter or digit becomes '_', and leading and trailing underscores are trimmed.
        // Example: " Level 2.5 " becomes "_Level_2_5_" and then "Level_2_5".
        if (string.IsNullOrEmpty(value))
            return StringLookup.Resolve(ConstantTables.LookupTable25.Data25, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix);

        var sb = new StringBuilder(value.Length);
        foreach (char ch in value)
            sb.Append(char.IsLetterOrDigit(ch) ? ch : '_');
        return sb.ToString().Trim('_');
    }

    private static string ShortId(string id)
    {
        // compact is the id after one replacement; it is upper-cased and cut to at most eight
        // characters. The length used for the cut is measured on the id after a second, separate
        // replacement.
        string compact = id.Replace(
            StringLookup.Resolve(ConstantTables.LookupTable26.Data26, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix),
            StringLookup.Resolve(ConstantTables.LookupTable27.Data27, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix));
        int length = id.Replace(
            StringLookup.Resolve(ConstantTables.LookupTable28.Data28, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix),
            StringLookup.Resolve(ConstantTables.LookupTable29.Data29, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)).Length;
        return compact.ToUpperInvariant().Substring(0, Math.Min(8, length));
    }

    private static string MakeUnique(string name, HashSet<string> used)
    {
        // Returns the name unchanged when it is new. Otherwise it appends a fixed separator and
        // the first free counter, counting up from 2. Either way, the returned name is added to
        // used. Example: with "A" and "A", separator, "2" both taken, a request for "A" returns
        // "A", separator, "3".
        if (used.Add(name))
            return name;

        int suffix = 2;
        string candidate;
        do
        {
            candidate = $"{name}{StringLookup.Resolve(ConstantTables.LookupTable30.Data30, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{suffix++}";
        }
        while (!used.Add(candidate));
        return candidate;
    }

    private static bool TryResolveStoryElevation(
        string levelName,
        double elevation,
        Dictionary<string, double> storyElevByName,
        out double resolvedElevation,
        out string matchedStory)
    {
        // Exact name match first, using the dictionary's own comparison, which is case-insensitive
        // here. Otherwise the first story within 1e-6 of the elevation wins, and matchedStory
        // tells the caller which story that was. On failure, the given elevation is passed back
        // with an empty story name.
        if (storyElevByName.TryGetValue(levelName, out resolvedElevation))
        {
            matchedStory = levelName;
            return true;
        }

        foreach (var (story, storyElev) in storyElevByName)
        {
            if (Math.Abs(storyElev - elevation) <= 1e-6)
            {
                resolvedElevation = storyElev;
                matchedStory = story;
                return true;
            }
        }

        resolvedElevation = elevation;
        matchedStory = string.Empty;
        return false;
    }

    /// <summary>
    /// Long wall section name: fixed pieces, the core/other type token, the thickness truncated to
    /// whole millimetres, and the material. It is used both to register and to look up the short
    /// name, so every caller must pass the material from WallMaterial.
    /// </summary>
    internal static string BuildWallSectionName(StructureWall w, string mat)
    {
        string typeToken = w.WallDrawingType == WallDrawingType.CoreWall
            ? StringLookup.Resolve(ConstantTables.LookupTable33.Data33, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)
            : StringLookup.Resolve(ConstantTables.LookupTable32.Data32, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix);
        return $"{StringLookup.Resolve(ConstantTables.LookupTable31.Data31, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{typeToken}{StringLookup.Resolve(ConstantTables.LookupTable34.Data34, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{(int)w.ThicknessMm}{StringLookup.Resolve(ConstantTables.LookupTable35.Data35, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{mat}";
    }

    /// <summary>
    /// Long slab section name: fixed pieces, the RC/PT token, the thickness truncated to whole
    /// millimetres, and the material. Example: 199.9 mm gives 199, so 199.9 and 199.2 share one
    /// name.
    /// </summary>
    internal static string BuildSlabSectionName(bool isRC, double t, string mat)
    {
        string typeToken = isRC
            ? StringLookup.Resolve(ConstantTables.LookupTable40.Data40, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)
            : StringLookup.Resolve(ConstantTables.LookupTable39.Data39, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix);
        return $"{StringLookup.Resolve(ConstantTables.LookupTable38.Data38, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{typeToken}{StringLookup.Resolve(ConstantTables.LookupTable41.Data41, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{(int)t}{StringLookup.Resolve(ConstantTables.LookupTable42.Data42, ConstantTables.Block8_02.PrimarySeparator, ConstantTables.Block8_01.DefaultSuffix)}{mat}";
    }
}
