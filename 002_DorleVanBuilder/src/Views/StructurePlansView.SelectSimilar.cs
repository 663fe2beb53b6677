/*
 * Widens the current multi-selection to every element across all levels that resembles the first
 * selected element, then redraws the plan. The handler finds that reference element by id in the
 * view model's per-level collections. It then tests each element of the same kind with a
 * kind-specific similarity check and tags each match with its level. The selection is replaced
 * only when something matched.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Linq;
using DorleVan.Builder.Elements.Beams;
using DorleVan.Builder.Elements.Columns;
using DorleVan.Builder.Elements.Slabs;
using DorleVan.Builder.Models;
using DorleVan.Builder.ViewModels;

namespace DorleVan.Builder.Views;

public partial class StructurePlansView : UserControl
{
    #region Select Similar — Entire Project

    private void OnSelectSimilarEntireProject(StructurePlansViewModel vm)
    {
        // With nothing selected there is no reference, so the method returns before the redraw.
        if (_multiSelection.Count == 0) return;

        // Get the first selected element as the reference
        var first = _multiSelection[0];
        var matches = new List<SelectionItem>();

        // Only the first item's type and id drive the search. Selected items of other types are
        // dropped once the selection is replaced.
        switch (first.ObjectType)
        {
            case "Slab":
                // Flattening every level's list finds the reference wherever it sits. An id that
                // is not found yields null, no matches, and an unchanged selection.
                var refSlab = vm.SlabsByLevel.SelectMany(kv => kv.Value)
                    .FirstOrDefault(s => s.Identity.InternalId == first.ObjectId);
                if (refSlab != null)
                {
                    foreach (var (level, slabs) in vm.SlabsByLevel)
                    {
                        foreach (var s in slabs)
                        {
                            // The reference passes its own test, so it stays in the new selection
                            // alongside its matches.
                            if (AreSimilarSlab(s, refSlab))
                                matches.Add(new SelectionItem("Slab", s.Identity.InternalId, level));
                        }
                    }
                }
                break;

            case "Beam":
                var refBeam = vm.BeamsByLevel.SelectMany(kv => kv.Value)
                    .FirstOrDefault(b => b.Identity.InternalId == first.ObjectId);
                if (refBeam != null)
                {
                    foreach (var (level, beams) in vm.BeamsByLevel)
                    {
                        foreach (var b in beams)
                        {
                            if (AreSimilarBeam(b, refBeam))
                                matches.Add(new SelectionItem("Beam", b.Identity.InternalId, level));
                        }
                    }
                }
                break;

            case "Wall":
                var refWall = vm.WallsByLevel.SelectMany(kv => kv.Value)
                    .FirstOrDefault(w => w.Id == first.ObjectId);
                if (refWall != null)
                {
                    foreach (var (level, walls) in vm.WallsByLevel)
                    {
                        foreach (var w in walls)
                        {
                            if (AreSimilarWall(w, refWall))
                                matches.Add(new SelectionItem("Wall", w.Id, level));
                        }
                    }
                }
                break;

            case "Column":
                var refCol = vm.ColumnsByLevel.SelectMany(kv => kv.Value)
                    .FirstOrDefault(c => c.Identity.InternalId == first.ObjectId);
                if (refCol != null)
                {
                    foreach (var (level, cols) in vm.ColumnsByLevel)
                    {
                        foreach (var c in cols)
                        {
                            if (AreSimilarColumn(c, refCol))
                                matches.Add(new SelectionItem("Column", c.Identity.InternalId, level));
                        }
                    }
                }
                break;

            case "Opening":
                var refOpening = vm.OpeningsByLevel.SelectMany(kv => kv.Value)
                    .FirstOrDefault(o => o.Id == first.ObjectId);
                if (refOpening != null)
                {
                    foreach (var (level, openings) in vm.OpeningsByLevel)
                    {
                        foreach (var o in openings)
                        {
                            // Openings match on drawing mode alone; no size or material is
                            // compared.
                            if (o.DrawingMode == refOpening.DrawingMode)
                                matches.Add(new SelectionItem("Opening", o.Id, level));
                        }
                    }
                }
                break;

            case "DetailLine":
                // Detail lines need no reference lookup: every detail line on every level is
                // selected.
                foreach (var (level, details) in vm.DetailLinesByLevel)
                {
                    foreach (var d in details)
                        matches.Add(new SelectionItem("DetailLine", d.Id, level));
                }
                break;
        }

        // Keeping the old selection when nothing matched stops a failed lookup or unknown type
        // from clearing it.
        if (matches.Count > 0)
        {
            _multiSelection.Clear();
            _multiSelection.AddRange(matches);
        }

        // The redraw runs even when the selection did not change.
        DrawPlan();
    }

    private static bool AreSimilarSlab(DorleVan.Builder.Elements.Slabs.SlabElement a,
        DorleVan.Builder.Elements.Slabs.SlabElement b)
    {
        // A half-millimetre tolerance absorbs rounding in stored sizes: 200.3 against 200.0
        // differs by 0.3 and matches, while 200.5 against 200.0 differs by 0.5 and does not. The
        // usage and material names must be exactly equal.
        return Math.Abs(a.Geometry.ThicknessMm - b.Geometry.ThicknessMm) < 0.5
            && a.Geometry.UsageName == b.Geometry.UsageName
            && a.Material.MaterialName == b.Material.MaterialName;
    }

    private static bool AreSimilarBeam(DorleVan.Builder.Elements.Beams.BeamElement a,
        DorleVan.Builder.Elements.Beams.BeamElement b)
    {
        // Both cross-section sizes must agree within the tolerance, so a 300×600 beam does not
        // match a 600×300 one.
        return Math.Abs(a.Geometry.WidthMm - b.Geometry.WidthMm) < 0.5
            && Math.Abs(a.Geometry.DepthMm - b.Geometry.DepthMm) < 0.5
            && a.Material.MaterialName == b.Material.MaterialName;
    }

    private static bool AreSimilarWall(DorleVan.Builder.Models.StructureWall a,
        DorleVan.Builder.Models.StructureWall b)
    {
        // Walls compare only thickness and material, so walls of any length or height can match.
        return Math.Abs(a.ThicknessMm - b.ThicknessMm) < 0.5
            && a.MaterialName == b.MaterialName;
    }

    private static bool AreSimilarColumn(DorleVan.Builder.Elements.Columns.ColumnElement a,
        DorleVan.Builder.Elements.Columns.ColumnElement b)
    {
        // Requiring the same shape first lets the switch read only the dimensions that shape uses.
        // Square columns compare width only. A shape outside the three listed cases falls to
        // false, so such a column matches nothing, not even itself.
        if (a.Geometry.Shape != b.Geometry.Shape) return false;
        bool sizeMatch = a.Geometry.Shape switch
        {
            ColumnShape.Circular => Math.Abs(a.Geometry.DiameterMm - b.Geometry.DiameterMm) < 0.5,
            ColumnShape.Square => Math.Abs(a.Geometry.WidthMm - b.Geometry.WidthMm) < 0.5,
            ColumnShape.Rectangular => Math.Abs(a.Geometry.WidthMm - b.Geometry.WidthMm) < 0.5
                && Math.Abs(a.Geometry.DepthMm - b.Geometry.DepthMm) < 0.5,
            _ => false
        };
        return sizeMatch && a.Material.MaterialName == b.Material.MaterialName;
    }

    #endregion
}
