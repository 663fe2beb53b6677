/*
 * Copies plan elements and fills the right-hand properties panel for drawn grids and detail lines.
 * CopyOneTarget uses the target's type string to pick a view-model collection and finds the source
 * element by id. It builds a new element with a fresh Guid id and coordinates shifted by dx, dy,
 * appends it to the same collection and returns a target for it. Most types are looked up only on
 * the active level, but columns, piles and openings are found on any level, and drawn grids sit in
 * one flat list. The grid panel's name box writes renames back, redraws the plan and records an
 * undo step.
 */
using DorleVan.Builder.Elements.Beams;
using DorleVan.Builder.Elements.Columns;
using DorleVan.Builder.Elements.Common;
using DorleVan.Builder.Elements.Piles;
using DorleVan.Builder.Elements.Slabs;
using DorleVan.Builder.Models;
using DorleVan.Builder.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
namespace DorleVan.Builder.Views;

public partial class StructurePlansView : UserControl
{
    // ---- Per-type copy (offset by dx, dy) ----------------------------
    private CadTarget? CopyOneTarget(CadTarget t, double dx, double dy, StructurePlansViewModel vm)
    {
        // Beam, wall, slab, foundation, retaining wall and detail line lookups use this key. With
        // no active level the key is the empty string, so those lookups succeed only if a list is
        // stored under "".
        string lvl = vm.ActiveLevel?.Name ?? "";
        switch (t.Type)
        {
            // Unknown type strings fall out of the switch to the final return null, so callers get
            // null both for an unsupported type and for a missing source.
            case "Column":
                // Columns are searched on every level, not only the active one. The copy goes into
                // the same list that held the original, so it keeps the original's level bucket.
                foreach (var kv in vm.ColumnsByLevel)
                {
                    // Each level's list is scanned in turn. Levels that lack the id are skipped,
                    // and the first match ends the whole loop through the return below.
                    var orig = kv.Value.FirstOrDefault(c => c.Identity.InternalId == t.Id);
                    if (orig is null) continue;
                    // Only the listed properties are carried over. Name and Mark are left out of
                    // the new identity, snap settings start from defaults, and user tags get a new
                    // list so later tag edits on one column do not change the other.
                    var col = new ColumnElement
                    {
                        Identity = new ElementIdentity { InternalId = Guid.NewGuid().ToString(), Category = orig.Identity.Category, LevelId = orig.Identity.LevelId },
                        LevelSpan = new ElementLevelSpan { TopLevelId = orig.LevelSpan.TopLevelId },
                        Display = new ElementDisplayProperties { ColorKey = orig.Display.ColorKey },
                        Snap = new ElementSnapProperties(),
                        Metadata = new ElementMetadata { UserTags = new List<string>(orig.Metadata.UserTags) },
                        Material = new ElementMaterialReference { MaterialName = orig.Material.MaterialName },
                        Geometry = new ColumnGeometry
                        {
                            X = orig.Geometry.X + dx,
                            Y = orig.Geometry.Y + dy,
                            Shape = orig.Geometry.Shape,
                            WidthMm = orig.Geometry.WidthMm,
                            DepthMm = orig.Geometry.DepthMm,
                            DiameterMm = orig.Geometry.DiameterMm,
                            OrientationMode = orig.Geometry.OrientationMode,
                            RotationAngleDegrees = orig.Geometry.RotationAngleDegrees,
                            InsertionPoint = orig.Geometry.InsertionPoint
                        },
                        Revit = new ColumnRevitData { BaseLevel = orig.Revit.BaseLevel, TopLevel = orig.Revit.TopLevel },
                        Etabs = new ColumnEtabsData { StoryName = orig.Etabs.StoryName, SectionName = orig.Etabs.SectionName, LocalAxisAngle = orig.Etabs.LocalAxisAngle },
                        ColumnSystem = orig.ColumnSystem
                    };
                    // The list is changed while the foreach is still running over the dictionary's
                    // values. That is fine here because the return on the next line leaves the
                    // loop before it advances.
                    kv.Value.Add(col);
                    return new CadTarget("Column", col.Identity.InternalId);
                }
                // Reached only when no level's list holds the id.
                return null;

            case "Beam":
                {
                    // Returns null when the active level has no beam list. A beam stored on
                    // another level is therefore not copied, even if its id matches.
                    if (!vm.BeamsByLevel.TryGetValue(lvl, out var beamList)) return null;
                    var orig = beamList.FirstOrDefault(x => x.Identity.InternalId == t.Id);
                    if (orig is null) return null;
                    // Both end points move by the same dx, dy, so the copy keeps the original's
                    // length and direction. For example, with dx = 2 and dy = 0, a beam from (0,0)
                    // to (5,0) becomes (2,0) to (7,0).
                    var beam = new BeamElement
                    {
                        Identity = new ElementIdentity
                        {
                            InternalId = Guid.NewGuid().ToString(),
                            Category = orig.Identity.Category,
                            LevelId = orig.Identity.LevelId,
                            Name = orig.Identity.Name,
                            Mark = orig.Identity.Mark
                        },
                        Geometry = new BeamGeometry
                        {
                            StartX = orig.Geometry.StartX + dx,
                            StartY = orig.Geometry.StartY + dy,
                            EndX = orig.Geometry.EndX + dx,
                            EndY = orig.Geometry.EndY + dy,
                            WidthMm = orig.Geometry.WidthMm,
                            DepthMm = orig.Geometry.DepthMm,
                            BeamType = orig.Geometry.BeamType,
                            OffsetMm = orig.Geometry.OffsetMm
                        },
                        Material = new ElementMaterialReference
                        {
                            MaterialId = orig.Material.MaterialId,
                            MaterialName = orig.Material.MaterialName
                        },
                        Display = new ElementDisplayProperties { ColorKey = orig.Display.ColorKey },
                        Metadata = new ElementMetadata { UserTags = new List<string>(orig.Metadata.UserTags) }
                    };
                    beamList.Add(beam);
                    return new CadTarget("Beam", beam.Identity.InternalId);
                }

            case "Wall":
                {
                    if (!vm.WallsByLevel.TryGetValue(lvl, out var wallList)) return null;
                    var orig = wallList.FirstOrDefault(x => x.Id == t.Id);
                    if (orig is null) return null;
                    var wall = new StructureWall
                    {
                        Id = Guid.NewGuid().ToString(),
                        BaseLevelName = orig.BaseLevelName,
                        TopLevelName = orig.TopLevelName,
                        StartX = orig.StartX + dx,
                        StartY = orig.StartY + dy,
                        EndX = orig.EndX + dx,
                        EndY = orig.EndY + dy,
                        ThicknessMm = orig.ThicknessMm,
                        MaterialName = orig.MaterialName,
                        WallDrawingType = orig.WallDrawingType,
                        WallLabelMode = orig.WallLabelMode,
                    };
                    // The wall is added to the list only if this call succeeds. If it fails, the
                    // copy is dropped and null is returned, so the list is left unchanged.
                    if (!TryAssignFreshWallLabelForCopy(vm, wall, orig))
                        return null;
                    wallList.Add(wall);
                    return new CadTarget("Wall", wall.Id);
                }

            case "Slab":
                {
                    if (!vm.SlabsByLevel.TryGetValue(lvl, out var slabList)) return null;
                    var orig = slabList.FirstOrDefault(x => x.Identity.InternalId == t.Id);
                    if (orig is null) return null;
                    // The copy's category is set to the fixed value "Structural.Slab" instead of
                    // being read from the original. Every polygon point is shifted in X and Y
                    // while its Z is kept.
                    var slab = new SlabElement
                    {
                        Identity = new ElementIdentity { InternalId = Guid.NewGuid().ToString(), Category = "Structural.Slab", LevelId = orig.Identity.LevelId },
                        Definition = new SlabDefinition { SlabType = orig.Definition.SlabType },
                        Geometry = new SlabGeometry
                        {
                            Points = orig.Geometry.Points.Select(p => new BuilderPoint(p.X + dx, p.Y + dy, p.Z)).ToList(),
                            ThicknessMm = orig.Geometry.ThicknessMm,
                            DrawingMode = orig.Geometry.DrawingMode,
                            UsageName = orig.Geometry.UsageName,
                            StructuralType = orig.Geometry.StructuralType
                        },
                        Material = new ElementMaterialReference { MaterialName = orig.Material.MaterialName }
                    };
                    slabList.Add(slab);
                    return new CadTarget("Slab", slab.Identity.InternalId);
                }

            case "Foundation":
                {
                    // Like beams, foundations are looked up only on the active level. Both the two
                    // corner coordinates and every polygon point are shifted, so either form of
                    // footprint moves together.
                    if (!vm.FoundationsByLevel.TryGetValue(lvl, out var fl)) return null;
                    var orig = fl.FirstOrDefault(x => x.Id == t.Id);
                    if (orig is null) return null;
                    var fe = new FoundationElement
                    {
                        Id = Guid.NewGuid().ToString(),
                        LevelName = orig.LevelName,
                        MaterialName = orig.MaterialName,
                        FoundationType = orig.FoundationType,
                        X1 = orig.X1 + dx,
                        Y1 = orig.Y1 + dy,
                        X2 = orig.X2 + dx,
                        Y2 = orig.Y2 + dy,
                        ThicknessMm = orig.ThicknessMm,
                        DepthMm = orig.DepthMm,
                        WidthMm = orig.WidthMm,
                        LengthMm = orig.LengthMm,
                        DrawReference = orig.DrawReference,
                        PolygonPoints = orig.PolygonPoints.Select(p =>
                            new BuilderPoint(p.X + dx, p.Y + dy, p.Z)).ToList()
                    };
                    fl.Add(fe);
                    return new CadTarget("Foundation", fe.Id);
                }

            case "RetainingWall":
                {
                    // Retaining walls follow the same active-level rule. Only the two end points
                    // move; thickness, height and the level names are copied as they are.
                    if (!vm.RetainingWallsByLevel.TryGetValue(lvl, out var rwl)) return null;
                    var orig = rwl.FirstOrDefault(x => x.Id == t.Id);
                    if (orig is null) return null;
                    var rw = new RetainingWallElement
                    {
                        Id = Guid.NewGuid().ToString(),
                        BaseLevelName = orig.BaseLevelName,
                        TopLevelName = orig.TopLevelName,
                        StartX = orig.StartX + dx,
                        StartY = orig.StartY + dy,
                        EndX = orig.EndX + dx,
                        EndY = orig.EndY + dy,
                        ThicknessMm = orig.ThicknessMm,
                        HeightMm = orig.HeightMm,
                        MaterialName = orig.MaterialName
                    };
                    rwl.Add(rw);
                    return new CadTarget("RetainingWall", rw.Id);
                }

            case "Pile":
                {
                    // Piles are found across all levels through the distinct helper, so a pile on
                    // a non-active level can still be copied. This is the fullest copy in the
                    // method: display, snap and metadata fields are all carried over.
                    var orig = GetAllPilesDistinct(vm.PilesByLevel).FirstOrDefault(x => x.Identity.InternalId == t.Id);
                    if (orig is null) return null;
                    var p = new PileElement
                    {
                        Identity = new ElementIdentity
                        {
                            InternalId = Guid.NewGuid().ToString(),
                            Category = orig.Identity.Category,
                            LevelId = orig.Identity.LevelId,
                            Name = orig.Identity.Name,
                            Mark = orig.Identity.Mark
                        },
                        Geometry = new PileGeometry { X = orig.Geometry.X + dx, Y = orig.Geometry.Y + dy, DiameterMm = orig.Geometry.DiameterMm, LengthMm = orig.Geometry.LengthMm },
                        Material = new ElementMaterialReference { MaterialId = orig.Material.MaterialId, MaterialName = orig.Material.MaterialName },
                        Display = new ElementDisplayProperties
                        {
                            ColorKey = orig.Display.ColorKey,
                            HatchKey = orig.Display.HatchKey,
                            LineWeight = orig.Display.LineWeight,
                            ShowLabel = orig.Display.ShowLabel,
                            LabelPosition = orig.Display.LabelPosition,
                            IsVisible = orig.Display.IsVisible,
                            IsLocked = orig.Display.IsLocked
                        },
                        Snap = new ElementSnapProperties
                        {
                            SnapToCenter = orig.Snap.SnapToCenter,
                            SnapToCorners = orig.Snap.SnapToCorners,
                            SnapToEdges = orig.Snap.SnapToEdges,
                            SnapToMidpoints = orig.Snap.SnapToMidpoints,
                            SnapToIntersection = orig.Snap.SnapToIntersection,
                            SnapPriority = orig.Snap.SnapPriority
                        },
                        Metadata = new ElementMetadata
                        {
                            CreatedBy = orig.Metadata.CreatedBy,
                            CreatedDate = orig.Metadata.CreatedDate,
                            ModifiedDate = orig.Metadata.ModifiedDate,
                            Source = orig.Metadata.Source,
                            Notes = orig.Metadata.Notes,
                            UserTags = new List<string>(orig.Metadata.UserTags)
                        }
                    };
                    // The bucket is chosen by the original's LevelId, not by the active level
                    // name. It is created if missing, so the copy always lands beside its source's
                    // level entry.
                    if (!vm.PilesByLevel.ContainsKey(orig.Identity.LevelId))
                        vm.PilesByLevel[orig.Identity.LevelId] = new List<PileElement>();
                    vm.PilesByLevel[orig.Identity.LevelId].Add(p);
                    return new CadTarget("Pile", p.Identity.InternalId);
                }

            case "Opening":
                {
                    // Openings are also found on any level. The copy keeps the original's
                    // ParentSlabId, so it points at the same slab even after being moved by dx,
                    // dy.
                    var orig = GetAllOpeningsDistinct(vm.OpeningsByLevel).FirstOrDefault(x => x.Id == t.Id);
                    if (orig is null) return null;
                    var op = new SlabOpening
                    {
                        Id = Guid.NewGuid().ToString(),
                        DrawingMode = orig.DrawingMode,
                        LevelName = orig.LevelName,
                        ParentSlabId = orig.ParentSlabId,
                        BottomLevelName = orig.BottomLevelName,
                        TopLevelName = orig.TopLevelName,
                        BottomOffsetMm = orig.BottomOffsetMm,
                        TopOffsetMm = orig.TopOffsetMm,
                        Points = orig.Points.Select(p => new BuilderPoint(p.X + dx, p.Y + dy, p.Z)).ToList()
                    };
                    // The bucket key is the original's LevelName, and a new list is created when
                    // that key is missing.
                    if (!vm.OpeningsByLevel.ContainsKey(orig.LevelName))
                        vm.OpeningsByLevel[orig.LevelName] = new List<SlabOpening>();
                    vm.OpeningsByLevel[orig.LevelName].Add(op);
                    return new CadTarget("Opening", op.Id);
                }

            case "DrawnGrid":
                {
                    // Drawn grids live in one list shared by all levels, so the active level plays
                    // no part here.
                    var orig = vm.DrawnGrids.FirstOrDefault(x => x.Id == t.Id);
                    if (orig is null) return null;
                    // Append "_copy" (and a numeric suffix if needed) so the name stays unique
                    // across drawn and element grids on the sheet.
                    var usedNames = new HashSet<string>(
                        vm.DrawnGrids.Select(g => g.Name)
                            .Concat(vm.XGrids.Select(g => g.GridId))
                            .Concat(vm.YGrids.Select(g => g.GridId)),
                        StringComparer.OrdinalIgnoreCase);
                    // Name search: first try "<name>_copy", then "_copy2", "_copy3" and so on. For
                    // example, if "A_copy" and "A_copy2" are taken, the copy is named "A_copy3".
                    // Matching ignores case, so an existing "a_COPY" also counts as taken.
                    var baseName = orig.Name;
                    var candidate = $"{baseName}_copy";
                    int suffix = 2;
                    // Always ends, because each pass yields a new suffix and the set of used names
                    // is finite. The set is built once, so names added during this loop are not in
                    // it.
                    while (usedNames.Contains(candidate))
                        candidate = $"{baseName}_copy{suffix++}";
                    // Only the two end points are shifted. The copy gets its own Guid so it can be
                    // selected and undone separately from the original.
                    var g = new DrawnGrid
                    {
                        Id = Guid.NewGuid().ToString(),
                        Name = candidate,
                        X1 = orig.X1 + dx,
                        Y1 = orig.Y1 + dy,
                        X2 = orig.X2 + dx,
                        Y2 = orig.Y2 + dy
                    };
                    vm.DrawnGrids.Add(g);
                    return new CadTarget("DrawnGrid", g.Id);
                }

            case "DetailLine":
                {
                    if (!vm.DetailLinesByLevel.TryGetValue(lvl, out var dlList)) return null;
                    var orig = dlList.FirstOrDefault(x => x.Id == t.Id);
                    if (orig is null) return null;
                    var dl = new DetailLineElement
                    {
                        Id = Guid.NewGuid().ToString(),
                        Name = orig.Name,
                        LevelName = orig.LevelName,
                        StartX = orig.StartX + dx,
                        StartY = orig.StartY + dy,
                        EndX = orig.EndX + dx,
                        EndY = orig.EndY + dy
                    };
                    dlList.Add(dl);
                    return new CadTarget("DetailLine", dl.Id);
                }
        }
        // Reached only for type strings that no case handles.
        return null;
    }

    // ---- Right-panel properties --------------------------------------

    private void ShowDrawnGridProperties(DrawnGrid grid, StructurePlansViewModel vm)
    {
        // Each call adds to PropertiesStack; clearing old rows is left to the caller.
        AddPropertyRow("Object", "Drawn Grid");
        AddPropertyLabel("Name");
        var nameBox = MakePropTextBox(grid.Name);
        // The rename is checked when the box loses focus, not on every keystroke, so half-typed
        // names are never checked or applied.
        nameBox.LostFocus += (_, _) =>
        {
            var newName = nameBox.Text.Trim();
            // Blank input is ignored and the box keeps the typed text. The equality test here is
            // ordinal, so a change that only alters case, such as "A" to "a", still goes on. It
            // then passes the duplicate check because that check excludes this grid's own id.
            if (string.IsNullOrEmpty(newName) || newName == grid.Name) return;

            // Duplicate name check
            bool dup = vm.DrawnGrids.Any(g => g.Id != grid.Id &&
                string.Equals(g.Name, newName, StringComparison.OrdinalIgnoreCase));
            // A name already used by another drawn grid, or by any X or Y grid id, ignoring case,
            // is rejected by putting the current name back in the box. No undo entry is recorded
            // in that case.
            if (!dup)
            {
                var xDup = vm.XGrids.Any(g => string.Equals(g.GridId, newName, StringComparison.OrdinalIgnoreCase));
                var yDup = vm.YGrids.Any(g => string.Equals(g.GridId, newName, StringComparison.OrdinalIgnoreCase));
                if (xDup || yDup)
                {
                    nameBox.Text = grid.Name;
                    return;
                }
                // The old name is captured before assignment so the undo closure can restore it.
                // The change is applied and drawn first, and then recorded; the undo and redo
                // closures each redraw after setting the name.
                var beforeName = grid.Name;
                grid.Name = newName;
                DrawPlan();
                PushUndoAction(new DelegateUndoRedoAction(
                    "Edit Grid Name",
                    () => { grid.Name = beforeName; DrawPlan(); },
                    () => { grid.Name = newName; DrawPlan(); }));
            }
            else
            {
                nameBox.Text = grid.Name;
            }
        };
        PropertiesStack.Children.Add(nameBox);

        // Straight-line distance between the end points, shown in metres to two decimals. For
        // example, (0,0) to (3,4) gives 5.00 m.
        double len = Math.Sqrt(Math.Pow(grid.X2 - grid.X1, 2) + Math.Pow(grid.Y2 - grid.Y1, 2));
        AddPropertyRow("Length", $"{len:F2} m");
        // These rows are display only; only the name box above can edit the grid.
        AddPropertyRow("Start X", $"{grid.X1:F2} m");
        AddPropertyRow("Start Y", $"{grid.Y1:F2} m");
        AddPropertyRow("End X", $"{grid.X2:F2} m");
        AddPropertyRow("End Y", $"{grid.Y2:F2} m");
    }

    private void ShowDetailLineProperties(DetailLineElement dl)
    {
        AddPropertyRow("Object", "Detail Line");
        // Shows at most the first 8 characters of the id, followed by an ellipsis. The ellipsis is
        // added even when the id is shorter than 8 characters.
        AddPropertyRow("Id", dl.Id.Substring(0, Math.Min(8, dl.Id.Length)) + "…");
        AddPropertyRow("Level", dl.LevelName);
        // Same distance formula as for grids, but shown to three decimals. For example, (1,1) to
        // (1,3.5) shows 2.500 m.
        double len = Math.Sqrt(Math.Pow(dl.EndX - dl.StartX, 2) + Math.Pow(dl.EndY - dl.StartY, 2));
        AddPropertyRow("Length", $"{len:F3} m");
        AddPropertyRow("Start X", $"{dl.StartX:F3} m");
        AddPropertyRow("Start Y", $"{dl.StartY:F3} m");
        AddPropertyRow("End X", $"{dl.EndX:F3} m");
        AddPropertyRow("End Y", $"{dl.EndY:F3} m");
    }

    // ---- ExitCurrentDrawingCommand -----------------------------------

    private void ExitCurrentDrawingCommand()
    {
        // The tool is switched back to Select only when the view model is bound.
        if (DataContext is StructurePlansViewModel vm)
            vm.ActiveTool = StructureTool.Select;
        // Pending tool state is reset in every case, even when no view model is bound, so any
        // half-finished drawing input is dropped.
        ResetPendingToolState();
    }
}
