/*
 * Keeps structure plan edits reversible by copying elements, finding them by kind and id, and
 * adding them to or removing them from the view model's collections. SnapshotById flattens every
 * level of the collection named by a kind string. It wraps a copy of the first id match in an
 * AnyElementSnapshot together with a level key. RestoreSnapshot and DeleteSnapshotElement add and
 * remove a snapshotted element; both switch on the same kind strings and match elements by id.
 * Code here that changes the shared _undoRedo stack then calls RefreshUndoRedoButtons, which
 * copies CanUndo and CanRedo into the Undo and Redo buttons.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Win32;
using System.Text.Json;
using DorleVan.Builder.Elements.Beams;
using DorleVan.Builder.Elements.Columns;
using DorleVan.Builder.Elements.Common;
using DorleVan.Builder.Elements.Piles;
using DorleVan.Builder.Elements.Slabs;
using DorleVan.Builder.Models;
using DorleVan.Builder.ViewModels;
using ClosedXML.Excel;
using UglyToad.PdfPig;
using PdfPigImage = UglyToad.PdfPig.Content.IPdfImage;
using WpfButton = System.Windows.Controls.Button;
using Color = System.Windows.Media.Color;
using ColorConverter = System.Windows.Media.ColorConverter;
using MessageBox = System.Windows.MessageBox;
using Orientation = System.Windows.Controls.Orientation;
using Point = System.Windows.Point;
using Rect = System.Windows.Rect;
using Size = System.Windows.Size;
using TextBox = System.Windows.Controls.TextBox;

namespace DorleVan.Builder.Views;

public partial class StructurePlansView : UserControl
{
    // ========================================================================
    // Snapshot helpers
    // ========================================================================

    private static DorleVan.Builder.Elements.Piles.PileElement ClonePile(DorleVan.Builder.Elements.Piles.PileElement p) => new()
    {
        Identity = new ElementIdentity
        {
            InternalId = p.Identity.InternalId, Category = p.Identity.Category,
            LevelId = p.Identity.LevelId, Name = p.Identity.Name, Mark = p.Identity.Mark
        },
        Geometry = new PileGeometry
        {
            X = p.Geometry.X, Y = p.Geometry.Y,
            DiameterMm = p.Geometry.DiameterMm, LengthMm = p.Geometry.LengthMm
        },
        Material = new ElementMaterialReference
        {
            MaterialId = p.Material.MaterialId, MaterialName = p.Material.MaterialName
        },
        Display = new ElementDisplayProperties
        {
            ColorKey = p.Display.ColorKey, HatchKey = p.Display.HatchKey,
            LineWeight = p.Display.LineWeight, ShowLabel = p.Display.ShowLabel,
            LabelPosition = p.Display.LabelPosition, IsVisible = p.Display.IsVisible,
            IsLocked = p.Display.IsLocked
        },
        Snap = new ElementSnapProperties
        {
            SnapToCenter = p.Snap.SnapToCenter, SnapToCorners = p.Snap.SnapToCorners,
            SnapToEdges = p.Snap.SnapToEdges, SnapToMidpoints = p.Snap.SnapToMidpoints,
            SnapToIntersection = p.Snap.SnapToIntersection,
            SnapPriority = p.Snap.SnapPriority
        },
        Metadata = new ElementMetadata
        {
            CreatedBy = p.Metadata.CreatedBy, CreatedDate = p.Metadata.CreatedDate,
            ModifiedDate = p.Metadata.ModifiedDate, Source = p.Metadata.Source,
            Notes = p.Metadata.Notes,
            UserTags = new System.Collections.Generic.List<string>(p.Metadata.UserTags)
        }
    };

    /// <summary>
    /// Points are rebuilt as new BuilderPoint objects in a new list, so moving or reshaping the
    /// live opening afterwards leaves the copy's outline unchanged; the remaining fields are
    /// assigned straight across.
    /// </summary>
    private static DorleVan.Builder.Models.SlabOpening CloneOpening(DorleVan.Builder.Models.SlabOpening o) => new()
    {
        Id = o.Id, DrawingMode = o.DrawingMode, LevelName = o.LevelName,
        ParentSlabId = o.ParentSlabId,
        Points = o.Points.Select(p => new DorleVan.Builder.Models.BuilderPoint(p.X, p.Y, p.Z)).ToList()
    };

    /// <summary>
    /// A slab copy carries the identity, slab type, geometry with its usage materials, material,
    /// display, snap and metadata of the live slab.
    /// </summary>
    private static DorleVan.Builder.Elements.Slabs.SlabElement CloneSlab(DorleVan.Builder.Elements.Slabs.SlabElement s) => new()
    {
        Identity = new ElementIdentity
        {
            InternalId = s.Identity.InternalId, Category = s.Identity.Category,
            LevelId = s.Identity.LevelId, Name = s.Identity.Name, Mark = s.Identity.Mark
        },
        Definition = new SlabDefinition { SlabType = s.Definition.SlabType },
        Geometry = new SlabGeometry
        {
            Points = s.Geometry.Points.Select(p => new DorleVan.Builder.Models.BuilderPoint(p.X, p.Y, p.Z)).ToList(),
            ThicknessMm = s.Geometry.ThicknessMm, DrawingMode = s.Geometry.DrawingMode,
            UsageName = s.Geometry.UsageName, StructuralType = s.Geometry.StructuralType,
            ConcreteMaterialName = s.Geometry.ConcreteMaterialName, Rebar1MaterialName = s.Geometry.Rebar1MaterialName
        },
        Material = new ElementMaterialReference { MaterialId = s.Material.MaterialId, MaterialName = s.Material.MaterialName },
        Display = new ElementDisplayProperties
        {
            ColorKey = s.Display.ColorKey, HatchKey = s.Display.HatchKey,
            LineWeight = s.Display.LineWeight, ShowLabel = s.Display.ShowLabel,
            LabelPosition = s.Display.LabelPosition, IsVisible = s.Display.IsVisible,
            IsLocked = s.Display.IsLocked
        },
        Snap = new ElementSnapProperties
        {
            SnapToCenter = s.Snap.SnapToCenter, SnapToCorners = s.Snap.SnapToCorners,
            SnapToEdges = s.Snap.SnapToEdges, SnapToMidpoints = s.Snap.SnapToMidpoints,
            SnapToIntersection = s.Snap.SnapToIntersection,
            SnapPriority = s.Snap.SnapPriority
        },
        Metadata = new ElementMetadata
        {
            CreatedBy = s.Metadata.CreatedBy, CreatedDate = s.Metadata.CreatedDate,
            ModifiedDate = s.Metadata.ModifiedDate, Source = s.Metadata.Source,
            Notes = s.Metadata.Notes,
            UserTags = new System.Collections.Generic.List<string>(s.Metadata.UserTags)
        }
    };

    /// <summary>
    /// A grid holds only an id, a name and two end points, so a field-by-field copy is the whole
    /// duplicate.
    /// </summary>
    private static DorleVan.Builder.Models.DrawnGrid CloneDrawnGrid(DorleVan.Builder.Models.DrawnGrid g) => new()
    {
        Id = g.Id, Name = g.Name, X1 = g.X1, Y1 = g.Y1, X2 = g.X2, Y2 = g.Y2
    };

    /// <summary>
    /// LevelName is copied along with the end points because RestoreSnapshot uses it as the key of
    /// the per-level list the line goes back into.
    /// </summary>
    private static DorleVan.Builder.Models.DetailLineElement CloneDetailLine(DorleVan.Builder.Models.DetailLineElement dl) => new()
    {
        Id = dl.Id, Name = dl.Name, LevelName = dl.LevelName,
        StartX = dl.StartX, StartY = dl.StartY, EndX = dl.EndX, EndY = dl.EndY
    };

    /// <summary>
    /// Returns null when the kind string is not one of the ten handled names or when no element has
    /// that id. Names must match exactly, so "column" falls to the default branch. Every level's
    /// list is flattened and only the first id match is copied, so the caller does not need to know
    /// which level holds the element.
    /// </summary>
    private AnyElementSnapshot? SnapshotById(string type, string id, DorleVan.Builder.ViewModels.StructurePlansViewModel vm)
    {
        switch (type)
        {
            case "Column":
                // Columns, beams, piles and slabs are matched on Identity.InternalId and keyed by
                // Identity.LevelId; walls, foundations, retaining walls, openings and detail lines
                // match on Id and take a level name field as the key instead.
                var col = vm.ColumnsByLevel.Values.SelectMany(l => l).FirstOrDefault(x => x.Identity.InternalId == id);
                return col != null ? new AnyElementSnapshot { Type = type, LevelKey = col.Identity.LevelId, Column = CloneColumn(col) } : null;
            case "Beam":
                var bm = vm.BeamsByLevel.Values.SelectMany(l => l).FirstOrDefault(x => x.Identity.InternalId == id);
                return bm != null ? new AnyElementSnapshot { Type = type, LevelKey = bm.Identity.LevelId, Beam = CloneBeam(bm) } : null;
            case "Wall":
                var wl = vm.WallsByLevel.Values.SelectMany(l => l).FirstOrDefault(x => x.Id == id);
                return wl != null ? new AnyElementSnapshot { Type = type, LevelKey = wl.BaseLevelName, Wall = CloneWall(wl) } : null;
            case "Foundation":
                var fd = vm.FoundationsByLevel.Values.SelectMany(l => l).FirstOrDefault(x => x.Id == id);
                return fd != null ? new AnyElementSnapshot { Type = type, LevelKey = fd.LevelName, Foundation = CloneFoundation(fd) } : null;
            case "RetainingWall":
                var rw = vm.RetainingWallsByLevel.Values.SelectMany(l => l).FirstOrDefault(x => x.Id == id);
                return rw != null ? new AnyElementSnapshot { Type = type, LevelKey = rw.BaseLevelName, RetainingWall = CloneRetainingWall(rw) } : null;
            case "Pile":
                var pile = vm.PilesByLevel.Values.SelectMany(l => l).FirstOrDefault(x => x.Identity.InternalId == id);
                // ClonePile builds new identity, geometry, material, display, snap and metadata
                // objects and a new UserTags list, so later edits to the live pile do not alter
                // the snapshot.
                return pile != null ? new AnyElementSnapshot { Type = type, LevelKey = pile.Identity.LevelId, Pile = ClonePile(pile) } : null;
            case "Slab":
                var slab = vm.SlabsByLevel.Values.SelectMany(l => l).FirstOrDefault(x => x.Identity.InternalId == id);
                // CloneSlab rebuilds the outline points as new BuilderPoint objects, so vertex
                // edits on the live slab leave this copy's outline intact.
                return slab != null ? new AnyElementSnapshot { Type = type, LevelKey = slab.Identity.LevelId, Slab = CloneSlab(slab) } : null;
            case "Opening":
                var op = vm.OpeningsByLevel.Values.SelectMany(l => l).FirstOrDefault(x => x.Id == id);
                return op != null ? new AnyElementSnapshot { Type = type, LevelKey = op.LevelName, Opening = CloneOpening(op) } : null;
            case "DrawnGrid":
                // Drawn grids sit in one flat list rather than per level, so the search is direct
                // and no level key is recorded.
                var gr = vm.DrawnGrids.FirstOrDefault(x => x.Id == id);
                return gr != null ? new AnyElementSnapshot { Type = type, LevelKey = "", Grid = CloneDrawnGrid(gr) } : null;
            case "DetailLine":
                var dl = vm.DetailLinesByLevel.Values.SelectMany(l => l).FirstOrDefault(x => x.Id == id);
                return dl != null ? new AnyElementSnapshot { Type = type, LevelKey = dl.LevelName, DetailLine = CloneDetailLine(dl) } : null;
            default:
                return null;
        }
    }

    /// <summary>
    /// Adds the snapshot's element back under the level key read from the element itself, not from
    /// snap.LevelKey, and creates that level's list when it is missing. An element whose id is
    /// already on that level is skipped, so restoring the same snapshot twice leaves one entry. The
    /// stored object is the snapshot's own instance, not a fresh copy, so after a restore the
    /// snapshot and the live list share it. A null payload or an unknown kind leaves the view model
    /// unchanged.
    /// </summary>
    private void RestoreSnapshot(AnyElementSnapshot snap, DorleVan.Builder.ViewModels.StructurePlansViewModel vm)
    {
        switch (snap.Type)
        {
            case "Column":
                if (snap.Column != null)
                {
                    // Creating the list first ensures that the lookup on the next line finds a
                    // list even for a level that has held no columns yet.
                    if (!vm.ColumnsByLevel.ContainsKey(snap.Column.Identity.LevelId))
                        vm.ColumnsByLevel[snap.Column.Identity.LevelId] = new System.Collections.Generic.List<DorleVan.Builder.Elements.Columns.ColumnElement>();
                    // The duplicate check only looks at the target level; a column with the same
                    // InternalId on another level does not stop the add.
                    if (!vm.ColumnsByLevel[snap.Column.Identity.LevelId].Any(c => c.Identity.InternalId == snap.Column.Identity.InternalId))
                        vm.ColumnsByLevel[snap.Column.Identity.LevelId].Add(snap.Column);
                }
                break;
            case "Beam":
                if (snap.Beam != null)
                {
                    if (!vm.BeamsByLevel.ContainsKey(snap.Beam.Identity.LevelId))
                        vm.BeamsByLevel[snap.Beam.Identity.LevelId] = new System.Collections.Generic.List<DorleVan.Builder.Elements.Beams.BeamElement>();
                    if (!vm.BeamsByLevel[snap.Beam.Identity.LevelId].Any(b => b.Identity.InternalId == snap.Beam.Identity.InternalId))
                        vm.BeamsByLevel[snap.Beam.Identity.LevelId].Add(snap.Beam);
                }
                break;
            case "Wall":
                if (snap.Wall != null)
                {
                    if (!vm.WallsByLevel.ContainsKey(snap.Wall.BaseLevelName))
                        vm.WallsByLevel[snap.Wall.BaseLevelName] = new System.Collections.Generic.List<DorleVan.Builder.Models.StructureWall>();
                    if (!vm.WallsByLevel[snap.Wall.BaseLevelName].Any(w => w.Id == snap.Wall.Id))
                        vm.WallsByLevel[snap.Wall.BaseLevelName].Add(snap.Wall);
                }
                break;
            case "Foundation":
                if (snap.Foundation != null)
                {
                    if (!vm.FoundationsByLevel.ContainsKey(snap.Foundation.LevelName))
                        vm.FoundationsByLevel[snap.Foundation.LevelName] = new System.Collections.Generic.List<DorleVan.Builder.Models.FoundationElement>();
                    if (!vm.FoundationsByLevel[snap.Foundation.LevelName].Any(f => f.Id == snap.Foundation.Id))
                        vm.FoundationsByLevel[snap.Foundation.LevelName].Add(snap.Foundation);
                }
                break;
            case "RetainingWall":
                if (snap.RetainingWall != null)
                {
                    if (!vm.RetainingWallsByLevel.ContainsKey(snap.RetainingWall.BaseLevelName))
                        vm.RetainingWallsByLevel[snap.RetainingWall.BaseLevelName] = new System.Collections.Generic.List<DorleVan.Builder.Models.RetainingWallElement>();
                    if (!vm.RetainingWallsByLevel[snap.RetainingWall.BaseLevelName].Any(r => r.Id == snap.RetainingWall.Id))
                        vm.RetainingWallsByLevel[snap.RetainingWall.BaseLevelName].Add(snap.RetainingWall);
                }
                break;
            case "Pile":
                if (snap.Pile != null)
                {
                    if (!vm.PilesByLevel.ContainsKey(snap.Pile.Identity.LevelId))
                        vm.PilesByLevel[snap.Pile.Identity.LevelId] = new System.Collections.Generic.List<DorleVan.Builder.Elements.Piles.PileElement>();
                    if (!vm.PilesByLevel[snap.Pile.Identity.LevelId].Any(p => p.Identity.InternalId == snap.Pile.Identity.InternalId))
                        vm.PilesByLevel[snap.Pile.Identity.LevelId].Add(snap.Pile);
                }
                break;
            case "Slab":
                if (snap.Slab != null)
                {
                    if (!vm.SlabsByLevel.ContainsKey(snap.Slab.Identity.LevelId))
                        vm.SlabsByLevel[snap.Slab.Identity.LevelId] = new System.Collections.Generic.List<DorleVan.Builder.Elements.Slabs.SlabElement>();
                    if (!vm.SlabsByLevel[snap.Slab.Identity.LevelId].Any(s => s.Identity.InternalId == snap.Slab.Identity.InternalId))
                        vm.SlabsByLevel[snap.Slab.Identity.LevelId].Add(snap.Slab);
                }
                break;
            case "Opening":
                if (snap.Opening != null)
                {
                    if (!vm.OpeningsByLevel.ContainsKey(snap.Opening.LevelName))
                        vm.OpeningsByLevel[snap.Opening.LevelName] = new System.Collections.Generic.List<DorleVan.Builder.Models.SlabOpening>();
                    if (!vm.OpeningsByLevel[snap.Opening.LevelName].Any(o => o.Id == snap.Opening.Id))
                        vm.OpeningsByLevel[snap.Opening.LevelName].Add(snap.Opening);
                }
                break;
            case "DrawnGrid":
                // Grids have no level, so the only guard before adding to the flat list is the id
                // check.
                if (snap.Grid != null)
                    if (!vm.DrawnGrids.Any(g => g.Id == snap.Grid.Id))
                        vm.DrawnGrids.Add(snap.Grid);
                break;
            case "DetailLine":
                if (snap.DetailLine != null)
                {
                    if (!vm.DetailLinesByLevel.ContainsKey(snap.DetailLine.LevelName))
                        vm.DetailLinesByLevel[snap.DetailLine.LevelName] = new System.Collections.Generic.List<DorleVan.Builder.Models.DetailLineElement>();
                    if (!vm.DetailLinesByLevel[snap.DetailLine.LevelName].Any(d => d.Id == snap.DetailLine.Id))
                        vm.DetailLinesByLevel[snap.DetailLine.LevelName].Add(snap.DetailLine);
                }
                break;
        }
    }

    /// <summary>
    /// Removes matching elements of the snapshot's kind from every level list, not only the
    /// snapshot's level, so an element moved to another level since the snapshot is still found.
    /// Lists emptied this way stay in their collections. A null payload or an unknown kind does
    /// nothing.
    /// </summary>
    private static void DeleteSnapshotElement(AnyElementSnapshot snap, DorleVan.Builder.ViewModels.StructurePlansViewModel vm)
    {
        switch (snap.Type)
        {
            case "Column":
                if (snap.Column != null)
                    foreach (var list in vm.ColumnsByLevel.Values)
                        list.RemoveAll(c => c.Identity.InternalId == snap.Column.Identity.InternalId);
                break;
            case "Beam":
                if (snap.Beam != null)
                    foreach (var list in vm.BeamsByLevel.Values)
                        list.RemoveAll(b => b.Identity.InternalId == snap.Beam.Identity.InternalId);
                break;
            case "Wall":
                if (snap.Wall != null)
                    foreach (var list in vm.WallsByLevel.Values)
                        list.RemoveAll(w => w.Id == snap.Wall.Id);
                break;
            case "Foundation":
                if (snap.Foundation != null)
                    foreach (var list in vm.FoundationsByLevel.Values)
                        list.RemoveAll(f => f.Id == snap.Foundation.Id);
                break;
            case "RetainingWall":
                if (snap.RetainingWall != null)
                    foreach (var list in vm.RetainingWallsByLevel.Values)
                        list.RemoveAll(r => r.Id == snap.RetainingWall.Id);
                break;
            case "Pile":
                if (snap.Pile != null)
                    foreach (var list in vm.PilesByLevel.Values)
                        list.RemoveAll(p => p.Identity.InternalId == snap.Pile.Identity.InternalId);
                break;
            case "Slab":
                if (snap.Slab != null)
                    foreach (var list in vm.SlabsByLevel.Values)
                        list.RemoveAll(s => s.Identity.InternalId == snap.Slab.Identity.InternalId);
                break;
            case "Opening":
                if (snap.Opening != null)
                    foreach (var list in vm.OpeningsByLevel.Values)
                        list.RemoveAll(o => o.Id == snap.Opening.Id);
                break;
            case "DrawnGrid":
                if (snap.Grid != null)
                {
                    // Unlike the per-level kinds, only the first grid with this id is found and
                    // removed; any further grid with the same id stays in the list.
                    var g = vm.DrawnGrids.FirstOrDefault(x => x.Id == snap.Grid.Id);
                    if (g != null) vm.DrawnGrids.Remove(g);
                }
                break;
            case "DetailLine":
                if (snap.DetailLine != null)
                    foreach (var list in vm.DetailLinesByLevel.Values)
                        list.RemoveAll(d => d.Id == snap.DetailLine.Id);
                break;
        }
    }

    /// <summary>
    /// Records the action on the shared stack, then refreshes so the buttons show the new CanUndo
    /// and CanRedo straight away.
    /// </summary>
    private void PushUndoAction(DorleVan.Builder.Models.IUndoRedoAction action)
    {
        _undoRedo.Push(action);
        RefreshUndoRedoButtons();
    }

    private void PerformUndo()
    {
        // A null description is reported as "Nothing to undo"; otherwise a description such as
        // "Add column" shows as "Undo: Add column" in the status text.
        var desc = _undoRedo.Undo();
        StatusToolText.Text = desc != null ? $"Undo: {desc}" : "Nothing to undo";
        RefreshUndoRedoButtons();
    }

    private void PerformRedo()
    {
        // Works like PerformUndo for the redo side: a null description gives "Nothing to redo",
        // otherwise the text is prefixed with "Redo: ".
        var desc = _undoRedo.Redo();
        StatusToolText.Text = desc != null ? $"Redo: {desc}" : "Nothing to redo";
        RefreshUndoRedoButtons();
    }

    /// <summary>
    /// Button state follows only CanUndo and CanRedo, so any code that changes _undoRedo outside
    /// these methods must call this to keep the buttons in step.
    /// </summary>
    private void RefreshUndoRedoButtons()
    {
        UndoBtn.IsEnabled = _undoRedo.CanUndo;
        RedoBtn.IsEnabled = _undoRedo.CanRedo;
    }

    /// <summary>Clears undo/redo stack and cancels any pending beam chain.</summary>
    public void ResetForProjectChange()
    {
        // The stack is emptied before the refresh so the buttons read the cleared state rather
        // than the previous project's.
        _undoRedo.Clear();
        RefreshUndoRedoButtons();
        CancelPendingBeamChain();
    }

    /// <summary>
    /// Both toolbar buttons route through PerformUndo and PerformRedo, so a click gets the same
    /// status text and button refresh as any other caller.
    /// </summary>
    private void UndoBtn_Click(object sender, RoutedEventArgs e)
        => PerformUndo();
    private void RedoBtn_Click(object sender, RoutedEventArgs e)
        => PerformRedo();
    /// <summary>
    /// Open3DAction may be unset; the null-conditional call makes the button do nothing in that
    /// case.
    /// </summary>
    private void Open3DViewBtn_Click(object sender, RoutedEventArgs e)
        => Open3DAction?.Invoke();
    /// <summary>
    /// Setting IsOpen to true on each click keeps the popup open rather than toggling it closed on
    /// a second click.
    /// </summary>
    private void ViewFlyoutBtn_Click(object sender, RoutedEventArgs e)
        => VisibilityPopup.IsOpen = true;
}
