/*
 * Writes the structure plan held by StructurePlansViewModel to a JSON file and rebuilds it from
 * one, and lets other windows set or clear the element selected in this view. Saving flattens
 * every per-level dictionary into one SaveDto, with each slab carrying its own openings. Loading
 * clears the per-level dictionaries and the selection fields, refills the dictionaries keyed by
 * level name, and then redraws. The selection methods share the same _selected* fields that the
 * properties panel reads, resetting all of them before setting one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using DorleVan.Builder.Elements.Beams;
using DorleVan.Builder.Elements.Columns;
using DorleVan.Builder.Elements.Common;
using DorleVan.Builder.Elements.Slabs;
using DorleVan.Builder.Models;
using DorleVan.Builder.ViewModels;
using SkiaSharp;

namespace DorleVan.Builder.Views
{
    public partial class StructurePlansView : UserControl
    {
        // Save / Load Plan

        private void SavePlan_Click(object sender, RoutedEventArgs e)
        {
            // Without the view model there is nothing to save, so the handler quietly does
            // nothing.
            if (DataContext is not StructurePlansViewModel vm) return;

            var dlg = new Microsoft.Win32.SaveFileDialog
            {
                Title = "Save Structure Plan",
                Filter = "JSON files (*.json)|*.json",
                DefaultExt = "json",
                FileName = "StructurePlan"
            };
            // ShowDialog returns a nullable bool, so both Cancel (false) and a closed dialog
            // (null) stop here before any data is gathered.
            if (dlg.ShowDialog(Window.GetWindow(this)) != true) return;

            // Openings from all levels are gathered once so each slab below can pick out its own
            // by ParentSlabId.
            var allOpenings = vm.OpeningsByLevel.Values.SelectMany(o => o).ToList();
            var dto = new SaveDto(
                vm.SlabsByLevel.Values.SelectMany(s => s).Select(s => {
                    // Enums are written by name via ToString so the loader can read them back with
                    // Enum.TryParse.
                    return new SlabDto(s.Identity.InternalId,
                        s.Geometry.Points.Select(p => new Pt2D(p.X, p.Y)).ToList(),
                        s.Definition.SlabType, s.Identity.LevelId,
                        s.Geometry.ThicknessMm, s.Geometry.DrawingMode.ToString(),
                        s.Geometry.UsageName, s.Material.MaterialName,
                        allOpenings.Where(o => o.ParentSlabId == s.Identity.InternalId).Select(o => new OpeningDto(o.Id, o.DrawingMode.ToString(), o.LevelName, o.ParentSlabId, o.Points.Select(p => new Pt2D(p.X, p.Y)).ToList())).ToList()
                    );
                }).ToList(),
                vm.ColumnsByLevel.Values.SelectMany(c => c).Select(col => new ColumnDto(
                    col.Identity.InternalId, col.Identity.LevelId, col.LevelSpan.TopLevelId,
                    col.Geometry.Shape.ToString(),
                    col.Geometry.WidthMm, col.Geometry.DepthMm,
                    col.Geometry.WidthMm, col.Geometry.DiameterMm,
                    col.Material.MaterialName ?? "", col.Geometry.X, col.Geometry.Y,
                    col.Geometry.OrientationMode.ToString(),
                    col.Geometry.RotationAngleDegrees,
                    col.ColumnSystem.ToString()
                )).ToList(),
                vm.UsageDefinitions.Select(u => new UsageDto(u.Name, u.SuperDeadLoadKNPerM2, u.LiveLoadKNPerM2)).ToList(),
                null,
                vm.BeamsByLevel.Values.SelectMany(b => b).Select(b => new BeamDto(
                    b.Identity.InternalId, b.Identity.LevelId,
                    b.Geometry.StartX, b.Geometry.StartY, b.Geometry.EndX, b.Geometry.EndY,
                    b.Geometry.WidthMm, b.Geometry.DepthMm, b.Material.MaterialName
                )).ToList(),
                vm.WallsByLevel.Values.SelectMany(w => w).Select(w => new WallDto(
                    w.Id, w.BaseLevelName, w.TopLevelName,
                    w.StartX, w.StartY, w.EndX, w.EndY, w.ThicknessMm, w.MaterialName
                )).ToList()
            );
            // Serialization and the file write share one try block, so any I/O or serializer
            // exception ends in the error dialog and leaves the view model untouched.
            try
            {
                var json = JsonSerializer.Serialize(dto, new JsonSerializerOptions { WriteIndented = true });
                File.WriteAllText(dlg.FileName, json);
            }
            catch (Exception ex)
            {
                DorleVanDialog.Show($"Failed to save plan:\n{ex.Message}", "Save Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Replaces the whole plan in the view model with the contents of a chosen JSON file and
        /// redraws it.
        /// </summary>
        private void LoadPlan_Click(object sender, RoutedEventArgs e)
        {
            if (DataContext is not StructurePlansViewModel vm) return;

            var dlg = new Microsoft.Win32.OpenFileDialog
            {
                Title = "Load Structure Plan",
                Filter = "JSON files (*.json)|*.json"
            };
            if (dlg.ShowDialog(Window.GetWindow(this)) != true) return;

            try
            {
                var json = File.ReadAllText(dlg.FileName);
                // Case-insensitive property matching lets files whose property names differ only
                // in case still map onto SaveDto.
                var dto = JsonSerializer.Deserialize<SaveDto>(json, new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                // A file that holds only the JSON literal null returns before anything is cleared,
                // so the current plan stays as it was.
                if (dto is null) return;

                // All per-level dictionaries are emptied first because the load replaces the plan
                // rather than merging into it.
                vm.SlabsByLevel.Clear();
                vm.OpeningsByLevel.Clear();
                vm.ColumnsByLevel.Clear();
                vm.BeamsByLevel.Clear();
                vm.WallsByLevel.Clear();
                // Selection fields are reset because the ids and indexes they hold refer to
                // elements that were just removed.
                _selectedSlabIndex = -1;
                _selectedOpeningId = string.Empty;
                _selectedColumnId = string.Empty;
                _selectedBeamId = string.Empty;
                _selectedWallId = string.Empty;

                // Slabs and each slab's Openings are read without a fallback to an empty list, so
                // a file missing either throws here and is reported by the catch below.
                foreach (var s in dto.Slabs)
                {
                    // If the stored name does not match a SlabDrawingMode member, TryParse leaves
                    // mode at the enum's zero value instead of failing the load.
                    Enum.TryParse<SlabDrawingMode>(s.DrawingMode, out var mode);
                    var slab = new SlabElement
                    {
                        Identity = new ElementIdentity
                        {
                            InternalId = string.IsNullOrEmpty(s.Id) ? Guid.NewGuid().ToString() : s.Id,
                            Category = "Structural.Slab",
                            LevelId = s.LevelName
                        },
                        Definition = new SlabDefinition { SlabType = s.SlabType ?? string.Empty },
                        Geometry = new SlabGeometry
                        {
                            Points = s.Points.Select(p => new BuilderPoint(p.X, p.Y, 0)).ToList(),
                            ThicknessMm = s.ThicknessMm,
                            DrawingMode = mode,
                            UsageName = string.IsNullOrEmpty(s.UsageName) ? "Define Later" : s.UsageName,
                StructuralType = SlabStructuralType.RC
                        },
                        Material = new ElementMaterialReference
                        {
                            MaterialName = string.IsNullOrEmpty(s.MaterialName) ? "Concrete" : s.MaterialName
                        }
                    };
                    // Slabs are grouped under the level name from the file, the same value stored
                    // as the slab's LevelId.
                    if (!vm.SlabsByLevel.ContainsKey(s.LevelName))
                        vm.SlabsByLevel[s.LevelName] = new List<SlabElement>();
                    vm.SlabsByLevel[s.LevelName].Add(slab);
                    
                    // Openings were saved nested in their parent slab, so they are restored here
                    // while that slab's level name is at hand as a fallback.
                    foreach (var o in s.Openings)
                    {
                        Enum.TryParse<SlabDrawingMode>(o.DrawingMode, out var omode);
                        var opening = new SlabOpening
                        {
                            Id = string.IsNullOrEmpty(o.Id) ? Guid.NewGuid().ToString() : o.Id,
                            DrawingMode = omode,
                            LevelName = string.IsNullOrEmpty(o.LevelName) ? s.LevelName : o.LevelName,
                            ParentSlabId = o.ParentSlabId,
                            Points = (o.Points ?? []).Select(p => new BuilderPoint(p.X, p.Y, 0)).ToList()
                        };
                        // The opening is filed under its own level name, which is the parent
                        // slab's level only when the file left it empty.
                        string key = opening.LevelName;
                        if (!vm.OpeningsByLevel.ContainsKey(key))
                            vm.OpeningsByLevel[key] = new List<SlabOpening>();
                        vm.OpeningsByLevel[key].Add(opening);
                    }
                }

                // A missing Columns list is treated as empty.
                foreach (var col in dto.Columns ?? [])
                {
                    // Each enum falls back to its zero value when the stored text cannot be
                    // parsed.
                    Enum.TryParse<ColumnShape>(col.Shape, out var shape);
                    Enum.TryParse<ColumnOrientationMode>(col.OrientationMode, out var orientMode);
                    Enum.TryParse<ColumnSystem>(col.ColumnSystem, out var colSys);
                    var column = new ColumnElement
                    {
                        Identity    = new ElementIdentity { InternalId = string.IsNullOrEmpty(col.Id) ? Guid.NewGuid().ToString() : col.Id, Category = "Structural.Column", LevelId = col.BaseLevelName },
                        LevelSpan   = new ElementLevelSpan { TopLevelId = col.TopLevelName },
                        Display     = new ElementDisplayProperties(),
                        Snap        = new ElementSnapProperties(),
                        Metadata    = new ElementMetadata(),
                        Material    = new ElementMaterialReference { MaterialName = string.IsNullOrEmpty(col.MaterialName) ? "Concrete" : col.MaterialName },
                        Geometry    = new ColumnGeometry
                        {
                            Shape                = shape,
                            WidthMm              = shape == ColumnShape.Square  ? (col.Width > 0 ? col.Width : col.Size) : col.Width,
                            DepthMm              = shape == ColumnShape.Square  ? (col.Width > 0 ? col.Width : col.Size) : col.Depth,
                            DiameterMm           = col.Diameter,
                            X                    = col.X,
                            Y                    = col.Y,
                            OrientationMode      = orientMode,
                            RotationAngleDegrees = col.RotationAngleDegrees
                        },
                        Revit        = new ColumnRevitData(),
                        Etabs        = new ColumnEtabsData(),
                        ColumnSystem = colSys
                    };
                    // Columns are grouped by their base level, which is the level they were saved
                    // under.
                    if (!vm.ColumnsByLevel.ContainsKey(column.Identity.LevelId))
                        vm.ColumnsByLevel[column.Identity.LevelId] = new List<ColumnElement>();
                    vm.ColumnsByLevel[column.Identity.LevelId].Add(column);
                }

                // Usage definitions are replaced only when the file lists at least one; a null or
                // empty list keeps the current definitions, since a null Count makes the
                // comparison false.
                if (dto.Usages?.Count > 0)
                {
                    vm.UsageDefinitions.Clear();
                    foreach (var u in dto.Usages)
                        vm.UsageDefinitions.Add(new SlabUsageDefinition { Name = u.Name, SuperDeadLoadKNPerM2 = u.SuperimposedDeadLoad, LiveLoadKNPerM2 = u.LiveLoad });
                }

                // Beams keep the material name from the file as is, with no "Concrete" default
                // unlike slabs and columns.
                foreach (var b in dto.Beams ?? [])
                {
                    var beam = new BeamElement
                    {
                        Identity = new ElementIdentity { InternalId = string.IsNullOrEmpty(b.Id) ? Guid.NewGuid().ToString() : b.Id, Category = "Structural.Beam", LevelId = b.LevelName },
                        Geometry = new BeamGeometry { StartX = b.StartX, StartY = b.StartY, EndX = b.EndX, EndY = b.EndY, WidthMm = b.WidthMm, DepthMm = b.DepthMm },
                        Material = new ElementMaterialReference { MaterialName = b.MaterialName }
                    };
                    if (!vm.BeamsByLevel.ContainsKey(beam.Identity.LevelId))
                        vm.BeamsByLevel[beam.Identity.LevelId] = new List<BeamElement>();
                    vm.BeamsByLevel[beam.Identity.LevelId].Add(beam);
                }

                // A missing Walls list is treated as empty.
                foreach (var wl in dto.Walls ?? [])
                {
                    var wall = new StructureWall
                    {
                        Id = string.IsNullOrEmpty(wl.Id) ? Guid.NewGuid().ToString() : wl.Id,
                        BaseLevelName = wl.BaseLevelName, TopLevelName = wl.TopLevelName,
                        StartX = wl.StartX, StartY = wl.StartY, EndX = wl.EndX, EndY = wl.EndY,
                        ThicknessMm = wl.ThicknessMm, MaterialName = wl.MaterialName
                    };
                    // Walls are grouped under their base level name.
                    if (!vm.WallsByLevel.ContainsKey(wall.BaseLevelName))
                        vm.WallsByLevel[wall.BaseLevelName] = new List<StructureWall>();
                    vm.WallsByLevel[wall.BaseLevelName].Add(wall);
                }

                // Redrawing happens only after every list has been rebuilt, so the canvas never
                // shows a half-loaded plan on success.
                DrawPlan();
            }
            catch (Exception ex)
            {
                // Because the dictionaries were cleared before rebuilding, an exception partway
                // through leaves only the elements added up to that point.
                DorleVanDialog.Show($"Failed to load plan:\n{ex.Message}", "Load Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        // External selection sync

        /// <summary>
        /// Sets the selection state for a structural element of the given type,
        /// updates the properties panel and brings this window to front.
        /// </summary>
        public void SetExternalSelection(string type, string id)
        {
            // Without the view model there is no plan to look up, so the call is ignored and the
            // current selection is kept.
            if (DataContext is not StructurePlansViewModel vm) return;

            // Clear all selections first
            _selectedSlabIndex = -1;
            // Every selection field is cleared so that only the element named by type stays
            // selected after the switch.
            _selectedColumnId  = string.Empty;
            _selectedBeamId    = string.Empty;
            _selectedWallId    = string.Empty;
            _selectedOpeningId = string.Empty;
            _selectedFoundationId  = string.Empty;
            _selectedRetainingWallId = string.Empty;

            // Type is matched exactly and case-sensitively; an unknown type leaves everything
            // cleared, so the panel shows no selection.
            switch (type)
            {
                // For the id-based element types the id is stored as given, with no check that
                // such an element exists.
                case "Column":
                    _selectedColumnId = id;
                    break;
                case "Beam":
                    _selectedBeamId = id;
                    break;
                case "Wall":
                    _selectedWallId = id;
                    break;
                case "Foundation":
                    _selectedFoundationId = id;
                    break;
                case "RetainingWall":
                    _selectedRetainingWallId = id;
                    break;
                // Slabs are selected by position, not id, so the slab's level must first be
                // located.
                case "Slab":
                    // Find slab across all levels
                    foreach (var (levelName, slabs) in vm.SlabsByLevel)
                    {
                        // The index found is the slab's position within that level's list, which
                        // is what _selectedSlabIndex holds.
                        int idx = slabs.FindIndex(s => s.Identity.InternalId == id);
                        if (idx >= 0)
                        {
                            // Switch to the level where this slab lives
                            var lvl = vm.Levels.FirstOrDefault(l => l.Name == levelName);
                            // If no level in Levels has that name, the active level is left
                            // unchanged but the index is still set.
                            if (lvl is not null)
                                vm.ActiveLevel = lvl;
                            _selectedSlabIndex = idx;
                            // This break leaves the level loop at the first match; the break below
                            // then leaves the switch.
                            break;
                        }
                    }
                    break;
            }

            UpdatePropertiesPanel();
            // The null-conditional covers a control that is not hosted in a window, where
            // GetWindow returns null.
            Window.GetWindow(this)?.Activate();
        }

        /// <summary>
        /// Clears all selections and updates the properties panel.
        /// </summary>
        public void ClearExternalSelection()
        {
            // Resets the same selection fields as SetExternalSelection but does not bring the
            // window to the front.
            _selectedSlabIndex = -1;
            _selectedColumnId  = string.Empty;
            _selectedBeamId    = string.Empty;
            _selectedWallId    = string.Empty;
            _selectedOpeningId = string.Empty;
            _selectedFoundationId  = string.Empty;
            _selectedRetainingWallId = string.Empty;

            // The properties panel is refreshed so it stops showing the element that was selected.
            UpdatePropertiesPanel();
        }
    }
}
