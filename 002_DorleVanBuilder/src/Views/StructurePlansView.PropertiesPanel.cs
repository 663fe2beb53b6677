/*
 * Rebuilds the structure-plan properties panel in code each time it is called.
 * UpdatePropertiesPanel clears PropertiesStack, adds a header, and fills the panel for one
 * selection. That selection is found by checking the view's selected-id fields in a fixed order,
 * falling back to the slab at _selectedSlabIndex. Each editor is built with its current value
 * first and gets its event handler afterward; the handlers write straight into the captured
 * element object and report the change through vm.StatusMessage. Text boxes commit on LostFocus
 * only when the text parses as a double, while combo boxes commit on SelectionChanged.
 * ShowOpeningProperties adds the opening editor, including a bottom/top level range that is
 * checked against the order of vm.Levels.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using DorleVan.Builder.Elements.Slabs;
using System.Windows.Input;
using System.Windows.Media;
using DorleVan.Builder.Diagnostics;
using DorleVan.Builder.Elements;
using DorleVan.Builder.Elements.Beams;
using DorleVan.Builder.Elements.Columns;
using DorleVan.Builder.Elements.Piles;
using DorleVan.Builder.Models;
using DorleVan.Builder.ViewModels;
using ClosedXML.Excel;
using SkiaSharp;
using Rect = System.Windows.Rect;
using Brush = System.Windows.Media.Brush;
using Brushes = System.Windows.Media.Brushes;
using Color = System.Windows.Media.Color;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using MouseButtonEventArgs = System.Windows.Input.MouseButtonEventArgs;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using Models = DorleVan.Builder.Models;

namespace DorleVan.Builder.Views;

public partial class StructurePlansView
{
    /// <summary>
    /// Nothing on the panel is data-bound, so it reflects the model only as of the last call and
    /// must be called again after any selection or model change.
    /// </summary>
    private void UpdatePropertiesPanel()
    {
        // Without the expected view model the method returns before clearing, so whatever the
        // panel showed before stays on screen.
        if (DataContext is not StructurePlansViewModel vm) return;

        // The old editors and the handlers they carried are discarded here, so the panel is
        // rebuilt from scratch on every call.
        PropertiesStack.Children.Clear();

        // Header
        PropertiesStack.Children.Add(new TextBlock
        {
            Text = "PROPERTIES",
            Foreground = new SolidColorBrush(Color.FromRgb(0x7A, 0x8F, 0xA8)),
            FontSize = 10,
            FontWeight = FontWeights.SemiBold,
            Margin = new Thickness(0, 0, 0, 8)
        });

        PropertiesStack.Children.Add(new Separator
        {
            Background = new SolidColorBrush(Color.FromRgb(0x1E, 0x30, 0x48)),
            Margin = new Thickness(0, 0, 0, 12)
        });

        // Show multi-selection properties if multiple items selected
        if (_multiSelection.Count > 1)
        {
            // More than one selected item takes precedence over every single-item id checked
            // below.
            ShowMultiSelectionProperties(vm);
            return;
        }

        // Column selected
        if (!string.IsNullOrEmpty(_selectedColumnId))
        {
            // The id checks run in a fixed order (column, beam, wall, foundation, retaining wall,
            // pile, drawn grid, detail line, opening), and the first id that still resolves
            // decides the panel, so if several ids are set only the earliest is shown; columns are
            // searched across every level by InternalId and the first match wins.
            var column = vm.ColumnsByLevel.SelectMany(kv => kv.Value).FirstOrDefault(c => c.Identity.InternalId == _selectedColumnId);
            if (column != null)
            {
                ShowColumnProperties(column, vm);
                return;
            }
            else
            {
                // An id whose element no longer exists is cleared, so the next check runs now and
                // later calls skip this branch instead of searching again.
                _selectedColumnId = string.Empty;
            }
        }

        // Beam selected — search across all levels
        if (!string.IsNullOrEmpty(_selectedBeamId))
        {
            var beam = vm.BeamsByLevel.SelectMany(kv => kv.Value).FirstOrDefault(b => b.Identity.InternalId == _selectedBeamId);
            if (beam != null)
            {
                ShowBeamProperties(beam, vm);
                return;
            }
            else
            {
                _selectedBeamId = string.Empty; // Clear invalid selection
            }
        }

        // Wall selected — search across all levels
        if (!string.IsNullOrEmpty(_selectedWallId))
        {
            var wall = vm.WallsByLevel.SelectMany(kv => kv.Value).FirstOrDefault(w => w.Id == _selectedWallId);
            if (wall != null)
            {
                ShowWallProperties(wall, vm);
                return;
            }
            else
            {
                _selectedWallId = string.Empty; // Clear invalid selection
            }
        }

        // Foundation selected
        if (!string.IsNullOrEmpty(_selectedFoundationId))
        {
            var foundation = vm.FoundationsByLevel.SelectMany(kv => kv.Value).FirstOrDefault(f => f.Id == _selectedFoundationId);
            if (foundation != null)
            {
                ShowFoundationProperties(foundation, vm);
                return;
            }
            else
            {
                _selectedFoundationId = string.Empty;
            }
        }

        // RetainingWall selected
        if (!string.IsNullOrEmpty(_selectedRetainingWallId))
        {
            var rw = vm.RetainingWallsByLevel.SelectMany(kv => kv.Value).FirstOrDefault(r => r.Id == _selectedRetainingWallId);
            if (rw != null)
            {
                ShowRetainingWallProperties(rw, vm);
                return;
            }
            else
            {
                _selectedRetainingWallId = string.Empty;
            }
        }

        // Pile selected
        if (!string.IsNullOrEmpty(_selectedPileId))
        {
            var pile = vm.PilesByLevel.SelectMany(kv => kv.Value).FirstOrDefault(p => p.Identity.InternalId == _selectedPileId);
            if (pile != null)
            {
                ShowPileProperties(pile, vm);
                return;
            }
            else
            {
                _selectedPileId = string.Empty;
            }
        }

        // Drawn Grid selected
        if (!string.IsNullOrEmpty(_selectedDrawnGridId))
        {
            // Drawn grids are held in one flat list rather than per level, so no flattening is
            // needed before the lookup.
            var grid = vm.DrawnGrids.FirstOrDefault(g => g.Id == _selectedDrawnGridId);
            if (grid != null)
            {
                ShowDrawnGridProperties(grid, vm);
                return;
            }
            else
            {
                _selectedDrawnGridId = string.Empty;
            }
        }

        // Detail Line selected
        if (!string.IsNullOrEmpty(_selectedDetailLineId))
        {
            var detail = vm.DetailLinesByLevel.SelectMany(kv => kv.Value).FirstOrDefault(line => line.Id == _selectedDetailLineId);
            if (detail != null)
            {
                ShowDetailLineProperties(detail);
                return;
            }
            else
            {
                _selectedDetailLineId = string.Empty;
            }
        }

        // Opening selected
        if (!string.IsNullOrEmpty(_selectedOpeningId))
        {
            // Openings are matched by Id over the result of GetAllOpeningsDistinct on
            // OpeningsByLevel.
            var opening = GetAllOpeningsDistinct(vm.OpeningsByLevel).FirstOrDefault(o => o.Id == _selectedOpeningId);
            if (opening != null)
            {
                ShowOpeningProperties(opening, vm);
                return;
            }
            else
            {
                _selectedOpeningId = string.Empty;
            }
        }

        // Slab selected
        var slabs = vm.ActiveSlabs;
        // Slabs are reached last, by position in vm.ActiveSlabs; a negative index or one past the
        // end shows the placeholder text instead.
        if (_selectedSlabIndex < 0 || _selectedSlabIndex >= slabs.Count)
        {
            PropertiesStack.Children.Add(new TextBlock
            {
                Text = "No object selected",
                Foreground = new SolidColorBrush(Color.FromRgb(0x7A, 0x8F, 0xA8)),
                FontSize = 12,
                FontStyle = FontStyles.Italic,
                TextWrapping = TextWrapping.Wrap
            });
            return;
        }

        // This slab object is captured by every handler below, so later edits go to it even if the
        // ActiveSlabs list changes afterwards.
        var s = slabs[_selectedSlabIndex];

        AddPropertyRow("Object", "Slab");

        // Thickness
        AddPropertyLabel("Thickness");
        var thickGrid = new Grid { Margin = new Thickness(0, 0, 0, 8) };
        thickGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        thickGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });

        var thickBox = new TextBox
        {
            Text = s.Geometry.ThicknessMm.ToString("F0"),
            Background = new SolidColorBrush(Color.FromRgb(0x0A, 0x15, 0x20)),
            Foreground = new SolidColorBrush(Color.FromRgb(0xEA, 0xF2, 0xFF)),
            BorderBrush = new SolidColorBrush(Color.FromRgb(0x1E, 0x30, 0x48)),
            BorderThickness = new Thickness(1),
            Height = 26,
            Padding = new Thickness(5, 0, 0, 0),
            FontSize = 12,
            VerticalContentAlignment = VerticalAlignment.Center
        };
        // Thickness commits only when the box loses focus and the text parses as a double in the
        // current culture; otherwise ThicknessMm keeps its old value. The box shows the value
        // rounded to whole millimetres, so 180.4 is displayed as 180 and is written back as 180 on
        // the next focus loss.
        thickBox.LostFocus += (_, _) =>
        {
            if (double.TryParse(thickBox.Text, out var newThick))
            {
                s.Geometry.ThicknessMm = newThick;
                vm.StatusMessage = $"Thickness updated: {newThick:F0}mm";
            }
        };

        var mmLabel = new TextBlock
        {
            Text = " mm",
            Foreground = new SolidColorBrush(Color.FromRgb(0x7A, 0x8F, 0xA8)),
            FontSize = 12,
            VerticalAlignment = VerticalAlignment.Center
        };

        Grid.SetColumn(thickBox, 0);
        Grid.SetColumn(mmLabel, 1);
        thickGrid.Children.Add(thickBox);
        thickGrid.Children.Add(mmLabel);
        PropertiesStack.Children.Add(thickGrid);

        // Usage
        AddPropertyLabel("Usage");
        var usageCombo = new ComboBox
        {
            Style = TryFindResource("DarkComboBoxStyle") as Style,
            Margin = new Thickness(0, 0, 0, 8)
        };
        foreach (var usage in vm.UsageDefinitions)
            usageCombo.Items.Add(usage.Name);
        // The combo holds plain names, so the slab's UsageName must equal a definition name
        // exactly to be preselected; otherwise the selection stays null.
        usageCombo.SelectedItem = s.Geometry.UsageName;

        // If nothing is selected yet and there are items, select the first one
        if (usageCombo.SelectedItem == null && usageCombo.Items.Count > 0)
            usageCombo.SelectedIndex = 0;
        // The handler is attached only after the initial and fallback selection, so preselecting
        // the first usage does not write to the slab; the geometry keeps its old UsageName until
        // the user picks one.
        usageCombo.SelectionChanged += (_, _) =>
        {
            if (usageCombo.SelectedItem is not string usageName) return;
            s.Geometry.UsageName = usageName;
            // Picking a usage also copies that definition's concrete and rebar material names onto
            // the slab; if no definition has the name, only UsageName changes.
            var usage = vm.UsageDefinitions.FirstOrDefault(u => u.Name == usageName);
            if (usage != null)
            {
                s.Geometry.ConcreteMaterialName = usage.ConcreteMaterial;
                s.Geometry.Rebar1MaterialName = usage.RebarMaterial;
                vm.StatusMessage = $"Usage changed: {usageName} → Concrete:{usage.ConcreteMaterial} Rebar:{usage.RebarMaterial}";
            }
        };
        PropertiesStack.Children.Add(usageCombo);

        // Structural Type
        AddPropertyLabel("Structural Type");
        var typeCombo = new ComboBox
        {
            Style = TryFindResource("DarkComboBoxStyle") as Style,
            Margin = new Thickness(0, 0, 0, 8)
        };
        typeCombo.Items.Add("RC Slab");
        typeCombo.Items.Add("PT Slab");
        // The selection is set before the handler is attached, so showing the panel never rewrites
        // StructuralType.
        typeCombo.SelectedItem = s.Geometry.StructuralType == SlabStructuralType.PT ? "PT Slab" : "RC Slab";
        typeCombo.SelectionChanged += (_, _) =>
        {
            // Any item other than "PT Slab", including no selection, maps to
            // SlabStructuralType.RC.
            s.Geometry.StructuralType = typeCombo.SelectedItem?.ToString() == "PT Slab"
                ? SlabStructuralType.PT
                : SlabStructuralType.RC;
            vm.StatusMessage = $"Type changed: {typeCombo.SelectedItem}";
        };
        PropertiesStack.Children.Add(typeCombo);

        // Material row (read-only — from ElementTypeMaterialSettings)
        var settings = vm.ElementMaterialSettings.FirstOrDefault(e => e.ElementType == "Slab");
        // These rows come from the shared settings entry for the "Slab" element type, not from the
        // material names stored on this slab, and they are left out when no such entry exists.
        if (settings != null)
        {
            AddPropertyRow("Concrete", settings.ConcreteMaterialName);
            AddPropertyRow("Rebar", settings.Rebar1MaterialName);
        }

        // Level
        AddPropertyLabel("Level");
        var levelCombo = new ComboBox
        {
            Style = TryFindResource("DarkComboBoxStyle") as Style,
            Margin = new Thickness(0, 0, 0, 8)
        };
        foreach (var level in vm.Levels)
            levelCombo.Items.Add(level.Name);
        // The items are level names, so LevelId is matched as a name here and written back as one.
        levelCombo.SelectedItem = s.Identity.LevelId;
        levelCombo.SelectionChanged += (_, _) =>
        {
            if (levelCombo.SelectedItem is not string lvl) return;
            s.Identity.LevelId = lvl;
            vm.StatusMessage = $"Level changed: {lvl}";
        };
        PropertiesStack.Children.Add(levelCombo);

        // Dimensions
        if (s.Geometry.Points.Count >= 2)
        {
            // Width and height are the sides of the axis-aligned bounding box of the outline; for
            // points (1,2), (7,2) and (4,6) that gives 7−1 = 6 and 6−2 = 4.
            var maxX = s.Geometry.Points.Max(p => p.X);
            var minX = s.Geometry.Points.Min(p => p.X);
            var maxY = s.Geometry.Points.Max(p => p.Y);
            var minY = s.Geometry.Points.Min(p => p.Y);
            var w = maxX - minX;
            var h = maxY - minY;
            // With only two points there is no polygon, so the area shows as 0.00 while width and
            // height still appear.
            var area = s.Geometry.Points.Count >= 3 ? PolygonArea(s.Geometry.Points) : 0;

            AddPropertyRow("Width", $"{w:F2} m");
            AddPropertyRow("Height", $"{h:F2} m");
            AddPropertyRow("Area", $"{area:F2} m²");
        }
    }


    /// <summary>
    /// Appends the opening's editor rows below the header already added by UpdatePropertiesPanel;
    /// every edit is written directly onto the passed SlabOpening.
    /// </summary>
    private void ShowOpeningProperties(Models.SlabOpening o, StructurePlansViewModel vm)
    {
        AddPropertyRow("Object", "Opening");

        // Level dropdown
        AddPropertyLabel("Level");
        var lvlCombo = new ComboBox
        {
            Style = TryFindResource("DarkComboBoxStyle") as Style,
            Margin = new Thickness(0, 0, 0, 8)
        };
        foreach (var l in vm.Levels)
            lvlCombo.Items.Add(l.Name);
        lvlCombo.SelectedItem = o.LevelName;
        lvlCombo.SelectionChanged += (_, _) =>
        {
            if (lvlCombo.SelectedItem is not string lvl) return;
            o.LevelName = lvl;
            vm.StatusMessage = $"Opening level: {lvl}";
        };
        PropertiesStack.Children.Add(lvlCombo);

        // Bottom Level dropdown
        AddPropertyLabel("Bottom Level");
        var btmCombo = new ComboBox
        {
            Style = TryFindResource("DarkComboBoxStyle") as Style,
            Margin = new Thickness(0, 0, 0, 4)
        };
        foreach (var l in vm.Levels)
            btmCombo.Items.Add(l.Name);
        // An empty bottom or top level name is displayed as the opening's own level, without
        // writing that default back to the model.
        btmCombo.SelectedItem = string.IsNullOrEmpty(o.BottomLevelName) ? o.LevelName : o.BottomLevelName;
        // One error label is shared by both range checks and shows whichever message was set last.
        var rangeErrorLbl = new TextBlock
        {
            Text = string.Empty,
            Foreground = new SolidColorBrush(Color.FromRgb(0xFF, 0x55, 0x55)),
            FontSize = 10,
            Margin = new Thickness(0, 0, 0, 4),
            Visibility = Visibility.Collapsed
        };

        // Top Level dropdown
        AddPropertyLabel("Top Level");
        var topLvlCombo = new ComboBox
        {
            Style = TryFindResource("DarkComboBoxStyle") as Style,
            Margin = new Thickness(0, 0, 0, 8)
        };
        foreach (var l in vm.Levels)
            topLvlCombo.Items.Add(l.Name);
        topLvlCombo.SelectedItem = string.IsNullOrEmpty(o.TopLevelName) ? o.LevelName : o.TopLevelName;

        // Bottom level change validation
        btmCombo.SelectionChanged += (_, _) =>
        {
            if (btmCombo.SelectedItem is not string btmLvl) return;
            // Levels are compared by their position in vm.Levels, so a lower index counts as a
            // lower level, and the bottom must have a strictly smaller index than the top. A name
            // not in the list gives -1, so with no top selected every bottom choice fails. With
            // levels [B1, L1, L2] and top L1, picking L2 gives 2 >= 1 and fails, while picking B1
            // gives 0 < 1 and is stored.
            var btmIdx = vm.Levels.ToList().FindIndex(l => l.Name == btmLvl);
            var topIdx = vm.Levels.ToList().FindIndex(l => l.Name == (topLvlCombo.SelectedItem as string));
            if (btmIdx >= topIdx)
            {
                rangeErrorLbl.Text = "Bottom level must be below top level";
                rangeErrorLbl.Visibility = Visibility.Visible;
                // Snapping the bottom to the top selection raises this handler once more. Equal
                // indices fail again, and assigning the same item raises no further event, so the
                // combo ends on the top level while BottomLevelName keeps its previous value.
                btmCombo.SelectedItem = topLvlCombo.SelectedItem;
                vm.StatusMessage = "Bottom level must be below top level";
            }
            else
            {
                rangeErrorLbl.Visibility = Visibility.Collapsed;
                o.BottomLevelName = btmLvl;
                vm.StatusMessage = $"Opening bottom level: {btmLvl}";
            }
        };

        // Top level change validation
        topLvlCombo.SelectionChanged += (_, _) =>
        {
            if (topLvlCombo.SelectedItem is not string topLvl) return;
            // This mirrors the bottom check: the top must have a strictly larger index than the
            // bottom. With [B1, L1, L2] and bottom L1, picking B1 gives 0 <= 1 and fails, while
            // picking L2 gives 2 > 1 and is stored.
            var topIdx = vm.Levels.ToList().FindIndex(l => l.Name == topLvl);
            var btmIdx = vm.Levels.ToList().FindIndex(l => l.Name == (btmCombo.SelectedItem as string));
            if (topIdx <= btmIdx)
            {
                rangeErrorLbl.Text = "Top level must be above bottom level";
                rangeErrorLbl.Visibility = Visibility.Visible;
                // As with the bottom combo, the snap re-enters this handler once, fails on equal
                // indices and stops, leaving TopLevelName unchanged.
                topLvlCombo.SelectedItem = btmCombo.SelectedItem;
                vm.StatusMessage = "Top level must be above bottom level";
            }
            else
            {
                rangeErrorLbl.Visibility = Visibility.Collapsed;
                o.TopLevelName = topLvl;
                vm.StatusMessage = $"Opening top level: {topLvl}";
            }
        };

        // The two combos and the error label are appended only now, after both handlers exist, so
        // in the stack they follow both level labels.
        PropertiesStack.Children.Add(btmCombo);
        PropertiesStack.Children.Add(rangeErrorLbl);
        PropertiesStack.Children.Add(topLvlCombo);

        // Bottom level offset from the selected bottom level
        AddPropertyLabel("Bottom Offset (mm)");
        // Offsets commit on LostFocus just like slab thickness: text that does not parse leaves
        // the value unchanged, and the box shows the value rounded to whole millimetres.
        var btmOffBox = MakePropTextBox(o.BottomOffsetMm.ToString("F0"));
        btmOffBox.LostFocus += (_, _) =>
        {
            if (double.TryParse(btmOffBox.Text, out var val))
            {
                o.BottomOffsetMm = val;
                vm.StatusMessage = $"Opening bottom offset: {val:F0}mm";
            }
        };
        PropertiesStack.Children.Add(btmOffBox);

        // Top level offset from the selected top level
        AddPropertyLabel("Top Offset (mm)");
        // This offset uses the same commit rule as the bottom offset, and no check ties the two
        // offsets or their levels to each other.
        var topOffBox = MakePropTextBox(o.TopOffsetMm.ToString("F0"));
        topOffBox.LostFocus += (_, _) =>
        {
            if (double.TryParse(topOffBox.Text, out var val))
            {
                o.TopOffsetMm = val;
                vm.StatusMessage = $"Opening top offset: {val:F0}mm";
            }
        };
        PropertiesStack.Children.Add(topOffBox);

        // The area row is omitted for outlines with fewer than three points.
        if (o.Points.Count >= 3)
        {
            var area = PolygonArea(o.Points);
            AddPropertyRow("Area", $"{area:F2} m²");
        }
        // Only whether a parent exists is shown: an empty ParentSlabId reads "None" and any other
        // value reads "Slab".
        AddPropertyRow("Parent", string.IsNullOrEmpty(o.ParentSlabId) ? "None" : "Slab");
    }

}
