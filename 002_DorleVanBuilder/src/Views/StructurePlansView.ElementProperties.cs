/*
 * Builds the editable property panel for a selected column, beam or wall by appending labels,
 * read-only rows, text boxes and combo boxes to PropertiesStack in the order they are created, so
 * the call order sets the panel layout. Each editor writes straight into the element's model
 * object and then calls DrawPlan so the plan reflects the change. Column and beam edits are
 * applied with no undo entry. Wall edits also record a DelegateUndoRedoAction through
 * PushUndoAction, and a base-level change also moves the wall between the per-level lists in
 * vm.WallsByLevel.
 */
using System;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using Microsoft.Win32;
using Ink = System.Windows.Ink;
using ClosedXML.Excel;
using DorleVan.Builder.Elements.Beams;
using DorleVan.Builder.Elements.Columns;
using DorleVan.Builder.Elements;
using DorleVan.Builder.Models;
using DorleVan.Builder.ViewModels;

namespace DorleVan.Builder.Views;

    public partial class StructurePlansView : UserControl
    {
        /// <summary>
        /// Fills the panel for a column: fixed rows, a system selector, size fields that depend on
        /// the section shape, base and top level selectors, an optional angle, material names and
        /// position. Text fields commit on LostFocus rather than on each keystroke.
        /// </summary>
        private void ShowColumnProperties(Elements.Columns.ColumnElement col, StructurePlansViewModel vm)
        {
            AddPropertyRow("Object", "Column");
            AddPropertyRow("Shape", col.Geometry.Shape.ToString());
            
            AddPropertyLabel("System");
            // Only the first item can be picked, so the only value this selector can write back is
            // ColumnSystem.Concrete.
            var sysCombo = new ComboBox { Style = TryFindResource("DarkComboBoxStyle") as Style, Margin = new Thickness(0,0,0,8) };
            sysCombo.Items.Add(new ComboBoxItem { Content = "Concrete", IsEnabled = true });
            sysCombo.Items.Add(new ComboBoxItem { Content = "Steel (Not Yet)", IsEnabled = false });
            sysCombo.Items.Add(new ComboBoxItem { Content = "Composite (Not Yet)", IsEnabled = false });
            // Default to Concrete if it's something else
            sysCombo.SelectedIndex = col.ColumnSystem == DorleVan.Builder.Models.ColumnSystem.Concrete ? 0 : 0; 
            sysCombo.SelectionChanged += (_, _) => 
            {
                if (sysCombo.SelectedIndex == 0) col.ColumnSystem = DorleVan.Builder.Models.ColumnSystem.Concrete;
            };
            PropertiesStack.Children.Add(sysCombo);

            // Each shape shows only the dimensions it uses. A square exposes WidthMm alone, and a
            // circle exposes only DiameterMm.
            switch (col.Geometry.Shape)
            {
                case Models.ColumnShape.Rectangular:
                    AddPropertyLabel("Width (mm)");
                    var wBox = MakePropTextBox(col.Geometry.WidthMm.ToString("F0"));
                    // double.TryParse uses the current culture. When the text does not parse,
                    // WidthMm keeps its old value, but the plan is still redrawn.
                    wBox.LostFocus += (_, _) => { if(double.TryParse(wBox.Text, out var v)) col.Geometry.WidthMm = v; DrawPlan(); };
                    PropertiesStack.Children.Add(wBox);
                    
                    AddPropertyLabel("Depth (mm)");
                    var dBox = MakePropTextBox(col.Geometry.DepthMm.ToString("F0"));
                    dBox.LostFocus += (_, _) => { if(double.TryParse(dBox.Text, out var v)) col.Geometry.DepthMm = v; DrawPlan(); };
                    PropertiesStack.Children.Add(dBox);
                    break;
                case Models.ColumnShape.Square:
                    AddPropertyLabel("Width (mm)");
                    var sBox = MakePropTextBox(col.Geometry.WidthMm.ToString("F0"));
                    sBox.LostFocus += (_, _) => { if(double.TryParse(sBox.Text, out var v)) col.Geometry.WidthMm = v; DrawPlan(); };
                    PropertiesStack.Children.Add(sBox);
                    break;
                case Models.ColumnShape.Circular:
                    AddPropertyLabel("Diameter (mm)");
                    var diaBox = MakePropTextBox(col.Geometry.DiameterMm.ToString("F0"));
                    diaBox.LostFocus += (_, _) => { if(double.TryParse(diaBox.Text, out var v)) col.Geometry.DiameterMm = v; DrawPlan(); };
                    PropertiesStack.Children.Add(diaBox);
                    break;
            }

            AddPropertyLabel("Base Level");
            var baseCombo = new ComboBox { Style = TryFindResource("DarkComboBoxStyle") as Style, Margin = new Thickness(0,0,0,8) };
            // The items are level names, and the column's LevelId is matched against them as a
            // string. If no name equals LevelId, the combo shows no selection.
            foreach (var lv in vm.Levels) baseCombo.Items.Add(lv.Name);
            baseCombo.SelectedItem = col.Identity.LevelId;
            // SelectedItem is cast with as, so a cleared selection stores null in LevelId.
            baseCombo.SelectionChanged += (_, _) => { col.Identity.LevelId = baseCombo.SelectedItem as string; DrawPlan(); };
            PropertiesStack.Children.Add(baseCombo);

            AddPropertyLabel("Top Level");
            var topCombo = new ComboBox { Style = TryFindResource("DarkComboBoxStyle") as Style, Margin = new Thickness(0,0,0,8) };
            foreach (var lv in vm.Levels) topCombo.Items.Add(lv.Name);
            topCombo.SelectedItem = col.LevelSpan.TopLevelId;
            // Top-level choices come from the same vm.Levels names and are stored in
            // LevelSpan.TopLevelId, separate from the base level in Identity.LevelId.
            topCombo.SelectionChanged += (_, _) => { col.LevelSpan.TopLevelId = topCombo.SelectedItem as string; DrawPlan(); };
            PropertiesStack.Children.Add(topCombo);

            // Rotation is offered only for rectangular and square sections. It is shown with one
            // decimal, while sizes are shown as whole millimetres.
            if (col.Geometry.Shape != Models.ColumnShape.Circular)
            {
                AddPropertyLabel("Angle (°)");
                var angBox = MakePropTextBox(col.Geometry.RotationAngleDegrees.ToString("F1"));
                angBox.LostFocus += (_, _) => { if(double.TryParse(angBox.Text, out var v)) col.Geometry.RotationAngleDegrees = v; DrawPlan(); };
                PropertiesStack.Children.Add(angBox);
            }

            // Material Settings
            var m = vm.ElementMaterialSettings.FirstOrDefault(x => x.ElementType == "Column");
            // Material names are display-only. They come from the first ElementMaterialSettings
            // entry whose ElementType is "Column", and the rows are omitted when there is no such
            // entry.
            if (m != null)
            {
                AddPropertyRow("Concrete", m.ConcreteMaterialName);
                AddPropertyRow("Long. / Vert. Rebar", m.Rebar1MaterialName);
                AddPropertyRow("Ties / Conf.", m.Rebar2MaterialName);
            }
            // Plan coordinates are shown in metres with two decimals. This differs from the
            // section sizes above, which are in millimetres.
            AddPropertyRow("X", $"{col.Geometry.X:F2} m");
            AddPropertyRow("Y", $"{col.Geometry.Y:F2} m");
            AddPropertyRow("Column Group", string.IsNullOrEmpty(col.ColumnGroupName) ? "Not Grouped" : col.ColumnGroupName);
        }

        /// <summary>
        /// Creates the shared dark-styled text box for numeric property fields. The caller attaches
        /// the LostFocus handler and adds the box to PropertiesStack.
        /// </summary>
        private static TextBox MakePropTextBox(string text) => new()
        {
            Text = text,
            Background = new SolidColorBrush(Color.FromRgb(10, 21, 32)),
            Foreground = new SolidColorBrush(Color.FromRgb(234, 242, 255)),
            BorderBrush = new SolidColorBrush(Color.FromRgb(30, 48, 72)),
            BorderThickness = new Thickness(1),
            Height = 26, Padding = new Thickness(5,0,0,0), FontSize = 12,
            VerticalContentAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0,0,0,8)
        };

        /// <summary>
        /// Fills the panel for a beam: width, depth, beam type and level editors, then read-only
        /// material rows and the beam's computed length and end points.
        /// </summary>
        private void ShowBeamProperties(Elements.Beams.BeamElement beam, StructurePlansViewModel vm)
        {
            AddPropertyRow("Object", "Beam");
            AddPropertyLabel("Width (mm)");
            var wBox = MakePropTextBox(beam.Geometry.WidthMm.ToString("F0"));
            wBox.LostFocus += (_, _) => { if (double.TryParse(wBox.Text, out var v)) beam.Geometry.WidthMm = v; DrawPlan(); };
            PropertiesStack.Children.Add(wBox);

            AddPropertyLabel("Depth (mm)");
            var dBox = MakePropTextBox(beam.Geometry.DepthMm.ToString("F0"));
            dBox.LostFocus += (_, _) => { if (double.TryParse(dBox.Text, out var v)) beam.Geometry.DepthMm = v; DrawPlan(); };
            PropertiesStack.Children.Add(dBox);

            AddPropertyLabel("Beam Type");
            var beamTypeCombo = new ComboBox { Style = TryFindResource("DarkComboBoxStyle") as Style, Margin = new Thickness(0,0,0,8) };
            beamTypeCombo.Items.Add("Typical Beam");
            beamTypeCombo.Items.Add("Spandrel Beam");
            // Index 1 maps to SpandrelBeam and index 0 to StandardBeam. Any BeamType other than
            // SpandrelBeam is shown as "Typical Beam".
            beamTypeCombo.SelectedIndex = beam.Geometry.BeamType == Models.BeamType.SpandrelBeam ? 1 : 0;
            beamTypeCombo.SelectionChanged += (_, _) => { 
                if(beamTypeCombo.SelectedIndex == 1) beam.Geometry.BeamType = Models.BeamType.SpandrelBeam;
                else if(beamTypeCombo.SelectedIndex == 0) beam.Geometry.BeamType = Models.BeamType.StandardBeam;
                DrawPlan(); 
            };
            PropertiesStack.Children.Add(beamTypeCombo);

            AddPropertyLabel("Level");
            var beamLvlCombo = new ComboBox { Style = TryFindResource("DarkComboBoxStyle") as Style, Margin = new Thickness(0,0,0,8) };
            foreach (var lv in vm.Levels) beamLvlCombo.Items.Add(lv.Name);
            beamLvlCombo.SelectedItem = beam.Identity.LevelId;
            // When the beam's LevelId is not in the list, the first level is shown instead. The
            // handler is attached only afterwards, so this fallback changes only the display and
            // does not rewrite LevelId.
            if (beamLvlCombo.SelectedItem == null && beamLvlCombo.Items.Count > 0) beamLvlCombo.SelectedIndex = 0;
            beamLvlCombo.SelectionChanged += (_, _) => { beam.Identity.LevelId = beamLvlCombo.SelectedItem as string; DrawPlan(); };
            PropertiesStack.Children.Add(beamLvlCombo);

            // Beam materials use the settings entry keyed "Beam". Its second rebar material is
            // labelled as stirrups here, whereas for columns it is labelled as ties.
            var m = vm.ElementMaterialSettings.FirstOrDefault(x => x.ElementType == "Beam");
            if (m != null)
            {
                AddPropertyRow("Concrete", m.ConcreteMaterialName);
                AddPropertyRow("Long. Rebar", m.Rebar1MaterialName);
                AddPropertyRow("Stirrups", m.Rebar2MaterialName);
            }
            // The length is the straight-line distance between the end points. For example, a
            // start of (0, 0) and an end of (3, 4) gives √(9 + 16) = 5.00 m.
            var len = Math.Sqrt(Math.Pow(beam.Geometry.EndX - beam.Geometry.StartX, 2) + Math.Pow(beam.Geometry.EndY - beam.Geometry.StartY, 2));
            AddPropertyRow("Length", $"{len:F2} m");
            AddPropertyRow("StartX", $"{beam.Geometry.StartX:F2} m");
            AddPropertyRow("StartY", $"{beam.Geometry.StartY:F2} m");
            AddPropertyRow("EndX", $"{beam.Geometry.EndX:F2} m");
            AddPropertyRow("EndY", $"{beam.Geometry.EndY:F2} m");
        }

        /// <summary>
        /// Fills the panel for a wall. Unlike the column and beam editors, each wall edit records
        /// an undo/redo action after applying the change and redrawing.
        /// </summary>
        private void ShowWallProperties(Models.StructureWall wall, StructurePlansViewModel vm)
        {
            AddPropertyRow("Object", "Wall");
            AddPropertyRow("Wall Label", string.IsNullOrEmpty(wall.WallLabel) ? "-" : wall.WallLabel);

            AddPropertyLabel("Thickness (mm)");
            var tBox = new TextBox
            {
                Text = wall.ThicknessMm.ToString("F0"),
                Background = new SolidColorBrush(Color.FromRgb(10, 21, 32)),
                Foreground = new SolidColorBrush(Color.FromRgb(234, 242, 255)),
                BorderBrush = new SolidColorBrush(Color.FromRgb(30, 48, 72)),
                BorderThickness = new Thickness(1),
                Height = 26, Padding = new Thickness(5,0,0,0), FontSize = 12,
                VerticalContentAlignment = System.Windows.VerticalAlignment.Center,
                Margin = new Thickness(0, 0, 0, 8)
            };
            tBox.LostFocus += (_, _) => {
                // A new value is applied only if it parses, is positive, and differs from the
                // current thickness by more than 0.001 mm. Leaving the box with "200" unchanged on
                // a 200 mm wall therefore pushes no undo entry.
                if (double.TryParse(tBox.Text, out var v) && v > 0 && Math.Abs(v - wall.ThicknessMm) > 0.001) {
                    // The old and new thickness are captured in locals, so the undo and redo
                    // closures restore these fixed values no matter what happens to the wall
                    // later.
                    var oldV = wall.ThicknessMm;
                    var newV = v;
                    wall.ThicknessMm = newV;
                    DrawPlan();
                    PushUndoAction(new DelegateUndoRedoAction("Edit Wall Thickness",
                        () => { wall.ThicknessMm = oldV; DrawPlan(); },
                        () => { wall.ThicknessMm = newV; DrawPlan(); }));
                }
            };
            PropertiesStack.Children.Add(tBox);

            // The materials key follows the wall's drawing type. A CoreWall uses the "CoreWall"
            // entry, and every other type uses "ShearWall".
            var m = vm.ElementMaterialSettings.FirstOrDefault(x => x.ElementType == (wall.WallDrawingType == Models.WallDrawingType.CoreWall ? "CoreWall" : "ShearWall"));
            if (m != null)
            {
                AddPropertyRow("Concrete", m.ConcreteMaterialName);
                AddPropertyRow("Rebar", m.Rebar1MaterialName);
                AddPropertyRow("Rebar Shear", m.Rebar2MaterialName);
            }

            AddPropertyLabel("Base Level");
            var baseLvlCombo = new ComboBox { Style = TryFindResource("DarkComboBoxStyle") as Style, Margin = new Thickness(0,0,0,8) };
            foreach (var lv in vm.Levels) baseLvlCombo.Items.Add(lv.Name);
                baseLvlCombo.SelectedItem = wall.BaseLevelName;
                // The fallback to the first level happens before SelectionChanged is subscribed.
                // It only affects what is displayed, so BaseLevelName is left unchanged until the
                // user picks a level.
                if (baseLvlCombo.SelectedItem == null && baseLvlCombo.Items.Count > 0) baseLvlCombo.SelectedIndex = 0;
                baseLvlCombo.SelectionChanged += (_, _) => {
                    var selLv = baseLvlCombo.SelectedItem as string;
                    // Picking the level the wall already has is ignored, so it neither moves the
                    // wall nor adds an undo entry.
                    if (selLv != null && selLv != wall.BaseLevelName) {
                        var oldLv = wall.BaseLevelName;
                        var newLv = selLv;
                        // vm.WallsByLevel groups walls by base level name. The wall is removed
                        // from its old group, and the new group's list is created on first use
                        // before the wall is added.
                        if (vm.WallsByLevel.TryGetValue(oldLv, out var oldList)) oldList.Remove(wall);
                        wall.BaseLevelName = newLv;
                        if (!vm.WallsByLevel.ContainsKey(newLv)) vm.WallsByLevel[newLv] = new List<StructureWall>();
                        vm.WallsByLevel[newLv].Add(wall);
                        DrawPlan();
                        PushUndoAction(new DelegateUndoRedoAction("Edit Wall Base Level",
                            () => { if (vm.WallsByLevel.TryGetValue(newLv, out var nl)) nl.Remove(wall); wall.BaseLevelName = oldLv; if (!vm.WallsByLevel.ContainsKey(oldLv)) vm.WallsByLevel[oldLv] = new List<StructureWall>(); if(!vm.WallsByLevel[oldLv].Contains(wall)) vm.WallsByLevel[oldLv].Add(wall); DrawPlan(); },
                            () => { if (vm.WallsByLevel.TryGetValue(oldLv, out var ol)) ol.Remove(wall); wall.BaseLevelName = newLv; if (!vm.WallsByLevel.ContainsKey(newLv)) vm.WallsByLevel[newLv] = new List<StructureWall>(); if(!vm.WallsByLevel[newLv].Contains(wall)) vm.WallsByLevel[newLv].Add(wall); DrawPlan(); }));
                    }
            };
            PropertiesStack.Children.Add(baseLvlCombo);

            AddPropertyLabel("Top Level");
            var topLvlCombo = new ComboBox { Style = TryFindResource("DarkComboBoxStyle") as Style, Margin = new Thickness(0,0,0,8) };
            foreach (var lv in vm.Levels) topLvlCombo.Items.Add(lv.Name);
                topLvlCombo.SelectedItem = wall.TopLevelName;
                if (topLvlCombo.SelectedItem == null && topLvlCombo.Items.Count > 0) topLvlCombo.SelectedIndex = 0;
                // Unlike the base level, a top-level change leaves vm.WallsByLevel alone because
                // that index is keyed only by base level.
                topLvlCombo.SelectionChanged += (_, _) => {
                    var newTop = topLvlCombo.SelectedItem as string;
                    // A null selection, or the same level again, changes nothing and records no
                    // undo action.
                    if (newTop != null && newTop != wall.TopLevelName) {
                        var oldTop = wall.TopLevelName;
                        wall.TopLevelName = newTop;
                        DrawPlan();
                        PushUndoAction(new DelegateUndoRedoAction("Edit Wall Top Level",
                            () => { wall.TopLevelName = oldTop; DrawPlan(); },
                            () => { wall.TopLevelName = newTop; DrawPlan(); }));
                    }
            };
            PropertiesStack.Children.Add(topLvlCombo);
            
            // Length is computed from the wall's end points the same way as for beams and shown in
            // metres. For example, walls from (1, 1) to (1, 7) read 6.00 m.
            var len = Math.Sqrt(Math.Pow(wall.EndX - wall.StartX, 2) + Math.Pow(wall.EndY - wall.StartY, 2));
            AddPropertyRow("Length", $"{len:F2} m");
            AddPropertyRow("StartX", $"{wall.StartX:F2} m");
            AddPropertyRow("StartY", $"{wall.StartY:F2} m");
            AddPropertyRow("EndX", $"{wall.EndX:F2} m");
            AddPropertyRow("EndY", $"{wall.EndY:F2} m");
        }
    }
