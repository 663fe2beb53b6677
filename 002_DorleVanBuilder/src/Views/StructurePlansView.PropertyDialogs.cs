/*
 * Fills the side properties panel for a selected foundation, retaining wall or pile, and opens the
 * dialogs that set up slab and opening drawing. Each Show*Properties method appends rows and
 * editors to PropertiesStack. Each editor writes to the element as soon as it commits, redraws
 * through DrawPlan, and pushes a DelegateUndoRedoAction whose closures hold the before and after
 * values. Level edits on foundations and retaining-wall base levels also move the element between
 * the view model's per-level lists, so the stored level name and list membership stay matched. The
 * dialog methods end any drawing command first, copy the dialog's choices into view fields the
 * drawing code reads, reset in-progress drawing state, and then switch the active tool.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DorleVan.Builder.Models;
using DorleVan.Builder.Elements.Piles;
using DorleVan.Builder.ViewModels;

namespace DorleVan.Builder.Views;

public partial class StructurePlansView
{
    /// <summary>
    /// Appends foundation rows to PropertiesStack without clearing it first. Editable fields are
    /// thickness and level; the geometry and material rows are read-only.
    /// </summary>
    private void ShowFoundationProperties(FoundationElement f, StructurePlansViewModel vm)
    {
        // Any FoundationType not matched here, including IsolatedFooting, is labelled "Isolated
        // Footing".
        string typeName = f.FoundationType switch { FoundationType.StripFooting => "Strip Footing", FoundationType.PileCap => "Pile Cap", FoundationType.Raft => "Raft", _ => "Isolated Footing" };
        AddPropertyRow("Object", typeName);

        AddPropertyLabel("Thickness (mm)");
        var tBox = new TextBox { Text = f.ThicknessMm.ToString("F0"), Background = new SolidColorBrush(Color.FromRgb(10, 21, 32)), Foreground = new SolidColorBrush(Color.FromRgb(234, 242, 255)), BorderBrush = new SolidColorBrush(Color.FromRgb(30, 48, 72)), BorderThickness = new Thickness(1), Height = 26, Padding = new Thickness(5, 0, 0, 0), FontSize = 12, VerticalContentAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 0, 8) };
        // The edit commits on LostFocus only if the text parses, is positive and differs from the
        // current value by more than 0.001. Text such as "abc", "0" or an unchanged value is
        // ignored and stays in the box as typed.
        tBox.LostFocus += (_, _) => {
            if (double.TryParse(tBox.Text, out double val) && val > 0 && Math.Abs(val - f.ThicknessMm) > 0.001)
            {
                // The old value is read before the assignment so undo can restore it, and both
                // values are captured for the undo and redo closures.
                var beforeVal = f.ThicknessMm;
                var afterVal = val;
                f.ThicknessMm = afterVal;
                DrawPlan();
                PushUndoAction(new DelegateUndoRedoAction("Edit Foundation Thickness",
                    () => {
                        f.ThicknessMm = beforeVal;
                        DrawPlan();
                    },
                    () => {
                        f.ThicknessMm = afterVal;
                        DrawPlan();
                    }));
            }
        };
        PropertiesStack.Children.Add(tBox);

        if (f.FoundationType == FoundationType.IsolatedFooting || f.FoundationType == FoundationType.PileCap)
        {
            // Corner coordinates are treated as metres and scaled to mm. For example, X1=0,
            // X2=1.2, Y1=0, Y2=0.8 gives a width of 1200 mm and a length of 800 mm. Abs makes the
            // corner order irrelevant.
            double w = Math.Abs(f.X2 - f.X1) * 1000, h = Math.Abs(f.Y2 - f.Y1) * 1000;
            AddPropertyRow("Width", $"{w:F0} mm");
            AddPropertyRow("Length", $"{h:F0} mm");
            // Both sides are converted back to metres before multiplying, so 1200 × 800 mm shows
            // as 0.96 m².
            AddPropertyRow("Area", $"{(w / 1000.0 * (h / 1000.0)):F2} m²");
        }
        else if (f.FoundationType == FoundationType.StripFooting)
        {
            // A strip footing's length is the straight distance between its end points. For
            // example, (0,0) to (3,4) is 5 m, shown as 5000 mm.
            double lenM = Math.Sqrt(Math.Pow(f.X2 - f.X1, 2) + Math.Pow(f.Y2 - f.Y1, 2));
            AddPropertyRow("Length", $"{lenM * 1000:F0} mm");
            AddPropertyRow("Draw Ref", f.DrawReference.ToString());
        }
        else if (f.FoundationType == FoundationType.Raft)
        {
            int nPts = f.PolygonPoints.Count;
            AddPropertyRow("Vertices", nPts.ToString());
            // With fewer than three vertices there is no enclosed area, so no Area row is added.
            if (nPts >= 3)
            {
                // Shoelace sum over the raft outline, with (i + 1) % nPts closing the last edge
                // back to the first vertex. For the square (0,0),(2,0),(2,2),(0,2), the terms are
                // 0, 4, 4, 0, giving 8 / 2 = 4 m². Abs makes the winding direction irrelevant.
                double area = Math.Abs(Enumerable.Range(0, nPts).Sum(i =>
                {
                    var pi = f.PolygonPoints[i]; var pj = f.PolygonPoints[(i + 1) % nPts];
                    return pi.X * pj.Y - pj.X * pi.Y;
                }) / 2.0);
                AddPropertyRow("Area", $"{area:F2} m²");
            }
        }

        AddPropertyLabel("Level");
        // If the style resource is not found, the cast yields null and the combo keeps its default
        // look.
        var lvlCombo = new ComboBox { Style = TryFindResource("DarkComboBoxStyle") as Style, Margin = new Thickness(0, 0, 0, 8) };
        foreach (var lvl in vm.Levels) lvlCombo.Items.Add(lvl.Name);
        lvlCombo.SelectedItem = f.LevelName;
        // An unknown level name falls back to showing the first level. This only changes the
        // display: f.LevelName is not changed, because the SelectionChanged handler is attached
        // afterwards and does not fire here.
        if (lvlCombo.SelectedItem == null && lvlCombo.Items.Count > 0) lvlCombo.SelectedIndex = 0;
        
        lvlCombo.SelectionChanged += (_, _) => {
            string newLvl = lvlCombo.SelectedItem as string;
            // A null selection or the level the foundation already has is a no-op, so no undo
            // entry is recorded.
            if (newLvl == null || newLvl == f.LevelName) return;
            
            string beforeLvl = f.LevelName;
            string afterLvl = newLvl;

            // The element is removed from the old level's list if that list exists. The target
            // list is created on demand, so a level with no foundations yet still works.
            if (vm.FoundationsByLevel.TryGetValue(beforeLvl, out var oldL)) oldL.Remove(f);
            f.LevelName = afterLvl;
            if (!vm.FoundationsByLevel.ContainsKey(afterLvl)) vm.FoundationsByLevel[afterLvl] = new System.Collections.Generic.List<FoundationElement>();
            vm.FoundationsByLevel[afterLvl].Add(f);
            DrawPlan();
            PushUndoAction(new DelegateUndoRedoAction("Edit Foundation Level",
                () => {
                    // Undo reverses the move. The Contains check before adding stops repeated
                    // undo/redo from putting the element into a list twice.
                    if (vm.FoundationsByLevel.TryGetValue(afterLvl, out var nl)) nl.Remove(f);
                    f.LevelName = beforeLvl;
                    if (!vm.FoundationsByLevel.ContainsKey(beforeLvl)) vm.FoundationsByLevel[beforeLvl] = new System.Collections.Generic.List<FoundationElement>();
                    if (!vm.FoundationsByLevel[beforeLvl].Contains(f)) vm.FoundationsByLevel[beforeLvl].Add(f);
                    DrawPlan();
                },
                () => {
                    // Redo repeats the forward move with the same duplicate guard.
                    if (vm.FoundationsByLevel.TryGetValue(beforeLvl, out var ol)) ol.Remove(f);
                    f.LevelName = afterLvl;
                    if (!vm.FoundationsByLevel.ContainsKey(afterLvl)) vm.FoundationsByLevel[afterLvl] = new System.Collections.Generic.List<FoundationElement>();
                    if (!vm.FoundationsByLevel[afterLvl].Contains(f)) vm.FoundationsByLevel[afterLvl].Add(f);
                    DrawPlan();
                }));
        };
        PropertiesStack.Children.Add(lvlCombo);

        // Material names come from the first settings entry whose ElementType is "Foundation". If
        // there is none, the Concrete and Rebar rows are left out.
        var matSettings = vm.ElementMaterialSettings.FirstOrDefault(x => x.ElementType == "Foundation");
        if (matSettings != null)
        {
            AddPropertyRow("Concrete", matSettings.ConcreteMaterialName);
            AddPropertyRow("Rebar", matSettings.Rebar1MaterialName);
        }
    }

    /// <summary>
    /// Builds the retaining-wall panel. Thickness, base level and top level are editable;
    /// materials, length and height are shown read-only.
    /// </summary>
    private void ShowRetainingWallProperties(RetainingWallElement rw, StructurePlansViewModel vm)
    {
        AddPropertyRow("Object", "Retaining Wall");
        
        AddPropertyLabel("Thickness (mm)");
        var tBox = new TextBox { Text = rw.ThicknessMm.ToString("F0"), Background = new SolidColorBrush(Color.FromRgb(10, 21, 32)), Foreground = new SolidColorBrush(Color.FromRgb(234, 242, 255)), BorderBrush = new SolidColorBrush(Color.FromRgb(30, 48, 72)), BorderThickness = new Thickness(1), Height = 26, Padding = new Thickness(5, 0, 0, 0), FontSize = 12, VerticalContentAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 0, 8) };
        tBox.LostFocus += (_, _) => {
            // Uses the same commit rule as foundation thickness: it must parse, be positive and
            // change by more than 0.001.
            if (double.TryParse(tBox.Text, out double val) && val > 0 && Math.Abs(val - rw.ThicknessMm) > 0.001)
            {
                var beforeVal = rw.ThicknessMm;
                var afterVal = val;
                rw.ThicknessMm = afterVal;
                DrawPlan();
                PushUndoAction(new DelegateUndoRedoAction("Edit Retaining Wall Thickness",
                    () => {
                        rw.ThicknessMm = beforeVal;
                        DrawPlan();
                    },
                    () => {
                        rw.ThicknessMm = afterVal;
                        DrawPlan();
                    }));
            }
        };
        PropertiesStack.Children.Add(tBox);

        // Retaining walls use the "RetainingWall" settings entry and show a third material for
        // shear rebar.
        var matSettings = vm.ElementMaterialSettings.FirstOrDefault(x => x.ElementType == "RetainingWall");
        if (matSettings != null)
        {
            AddPropertyRow("Concrete", matSettings.ConcreteMaterialName);
            AddPropertyRow("Rebar", matSettings.Rebar1MaterialName);
            AddPropertyRow("Rebar Shear", matSettings.Rebar2MaterialName);
        }

        AddPropertyLabel("Base Level");
        var baseLvlCombo = new ComboBox { Style = TryFindResource("DarkComboBoxStyle") as Style, Margin = new Thickness(0, 0, 0, 8) };
        foreach (var lvl in vm.Levels) baseLvlCombo.Items.Add(lvl.Name);
        baseLvlCombo.SelectedItem = rw.BaseLevelName;
        // If BaseLevelName is not in the list, the first level is shown without changing the wall.
        if (baseLvlCombo.SelectedItem == null && baseLvlCombo.Items.Count > 0) baseLvlCombo.SelectedIndex = 0;

        baseLvlCombo.SelectionChanged += (_, _) => {
            string newLvl = baseLvlCombo.SelectedItem as string;
            if (newLvl == null || newLvl == rw.BaseLevelName) return;
            
            string beforeLvl = rw.BaseLevelName;
            string afterLvl = newLvl;

            // The wall is indexed in RetainingWallsByLevel by its base level, so changing the base
            // level moves it between lists, just as a foundation level change does.
            if (vm.RetainingWallsByLevel.TryGetValue(beforeLvl, out var oldL)) oldL.Remove(rw);
            rw.BaseLevelName = afterLvl;
            if (!vm.RetainingWallsByLevel.ContainsKey(afterLvl)) vm.RetainingWallsByLevel[afterLvl] = new System.Collections.Generic.List<RetainingWallElement>();
            vm.RetainingWallsByLevel[afterLvl].Add(rw);
            DrawPlan();
            PushUndoAction(new DelegateUndoRedoAction("Edit Retaining Wall Base Level",
                () => {
                    // Undo takes the wall out of the new level's list and restores the old one,
                    // guarding against duplicates.
                    if (vm.RetainingWallsByLevel.TryGetValue(afterLvl, out var nl)) nl.Remove(rw);
                    rw.BaseLevelName = beforeLvl;
                    if (!vm.RetainingWallsByLevel.ContainsKey(beforeLvl)) vm.RetainingWallsByLevel[beforeLvl] = new System.Collections.Generic.List<RetainingWallElement>();
                    if (!vm.RetainingWallsByLevel[beforeLvl].Contains(rw)) vm.RetainingWallsByLevel[beforeLvl].Add(rw);
                    DrawPlan();
                },
                () => {
                    // Redo moves the wall back to the new level's list, again only adding it if it
                    // is absent.
                    if (vm.RetainingWallsByLevel.TryGetValue(beforeLvl, out var ol)) ol.Remove(rw);
                    rw.BaseLevelName = afterLvl;
                    if (!vm.RetainingWallsByLevel.ContainsKey(afterLvl)) vm.RetainingWallsByLevel[afterLvl] = new System.Collections.Generic.List<RetainingWallElement>();
                    if (!vm.RetainingWallsByLevel[afterLvl].Contains(rw)) vm.RetainingWallsByLevel[afterLvl].Add(rw);
                    DrawPlan();
                }));
        };
        PropertiesStack.Children.Add(baseLvlCombo);

        AddPropertyLabel("Top Level");
        var topLvlCombo = new ComboBox { Style = TryFindResource("DarkComboBoxStyle") as Style, Margin = new Thickness(0, 0, 0, 8) };
        foreach (var lvl in vm.Levels) topLvlCombo.Items.Add(lvl.Name);
        topLvlCombo.SelectedItem = rw.TopLevelName;
        if (topLvlCombo.SelectedItem == null && topLvlCombo.Items.Count > 0) topLvlCombo.SelectedIndex = 0;

        topLvlCombo.SelectionChanged += (_, _) => {
            var sel = topLvlCombo.SelectedItem;
            // The pattern match rejects a null selection and an unchanged value in one test. The
            // top level is not used as a list key, so only the field changes.
            if (sel is string newLvl && newLvl != rw.TopLevelName)
            {
                string beforeVal = rw.TopLevelName;
                rw.TopLevelName = newLvl;
                DrawPlan();
                PushUndoAction(new DelegateUndoRedoAction("Edit Retaining Wall Top Level",
                    () => {
                        rw.TopLevelName = beforeVal;
                        DrawPlan();
                    },
                    () => {
                        rw.TopLevelName = newLvl;
                        DrawPlan();
                    }));
            }
        };
        PropertiesStack.Children.Add(topLvlCombo);

        // The wall length is the distance between its start and end points, shown in metres to two
        // decimals. Foundation lengths above are shown in mm.
        double lenM = Math.Sqrt(Math.Pow(rw.EndX - rw.StartX, 2) + Math.Pow(rw.EndY - rw.StartY, 2));
        AddPropertyRow("Length", $"{lenM:F2} m");
        AddPropertyRow("Height", $"{rw.HeightMm:F0} mm");
    }

    /// <summary>
    /// Builds the pile panel. Diameter, length and reference level are editable, and position is
    /// shown read-only.
    /// </summary>
    private void ShowPileProperties(PileElement pile, StructurePlansViewModel vm)
    {
        AddPropertyRow("Object", "Pile");

        AddPropertyLabel("Diameter (mm)");
        var dBox = new TextBox { Text = pile.Geometry.DiameterMm.ToString("F0"), Background = new SolidColorBrush(Color.FromRgb(10, 21, 32)), Foreground = new SolidColorBrush(Color.FromRgb(234, 242, 255)), BorderBrush = new SolidColorBrush(Color.FromRgb(30, 48, 72)), BorderThickness = new Thickness(1), Height = 26, Padding = new Thickness(5, 0, 0, 0), FontSize = 12, VerticalContentAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 0, 8) };
        dBox.LostFocus += (_, _) => {
            // The diameter commits with the same parse, positive and changed-by-more-than-0.001
            // rule as the thickness boxes.
            if (double.TryParse(dBox.Text, out double val) && val > 0 && Math.Abs(val - pile.Geometry.DiameterMm) > 0.001)
            {
                var beforeVal = pile.Geometry.DiameterMm;
                var afterVal = val;
                pile.Geometry.DiameterMm = afterVal;
                DrawPlan();
                PushUndoAction(new DelegateUndoRedoAction("Edit Pile Diameter",
                    () => {
                        pile.Geometry.DiameterMm = beforeVal;
                        DrawPlan();
                    },
                    () => {
                        pile.Geometry.DiameterMm = afterVal;
                        DrawPlan();
                    }));
            }
        };
        PropertiesStack.Children.Add(dBox);

        AddPropertyLabel("Length (mm)");
        var lBox = new TextBox { Text = pile.Geometry.LengthMm.ToString("F0"), Background = new SolidColorBrush(Color.FromRgb(10, 21, 32)), Foreground = new SolidColorBrush(Color.FromRgb(234, 242, 255)), BorderBrush = new SolidColorBrush(Color.FromRgb(30, 48, 72)), BorderThickness = new Thickness(1), Height = 26, Padding = new Thickness(5, 0, 0, 0), FontSize = 12, VerticalContentAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 0, 8) };
        lBox.LostFocus += (_, _) => {
            // The length uses the same commit rule and writes to pile.Geometry.LengthMm.
            if (double.TryParse(lBox.Text, out double val) && val > 0 && Math.Abs(val - pile.Geometry.LengthMm) > 0.001)
            {
                var beforeVal = pile.Geometry.LengthMm;
                var afterVal = val;
                pile.Geometry.LengthMm = afterVal;
                DrawPlan();
                PushUndoAction(new DelegateUndoRedoAction("Edit Pile Length",
                    () => {
                        pile.Geometry.LengthMm = beforeVal;
                        DrawPlan();
                    },
                    () => {
                        pile.Geometry.LengthMm = afterVal;
                        DrawPlan();
                    }));
            }
        };
        PropertiesStack.Children.Add(lBox);

        AddPropertyLabel("Reference Level");
        var lvlCombo = new ComboBox { Style = TryFindResource("DarkComboBoxStyle") as Style, Margin = new Thickness(0, 0, 0, 8) };
        foreach (var lvl in vm.Levels) lvlCombo.Items.Add(lvl.Name);
        // The pile's LevelId is matched against level names. If it is not found, the first level
        // is shown without changing the pile.
        lvlCombo.SelectedItem = pile.Identity.LevelId;
        if (lvlCombo.SelectedItem == null && lvlCombo.Items.Count > 0) lvlCombo.SelectedIndex = 0;

        lvlCombo.SelectionChanged += (_, _) => {
            var sel = lvlCombo.SelectedItem;
            if (sel is string newLvl && newLvl != pile.Identity.LevelId)
            {
                string beforeVal = pile.Identity.LevelId;
                // LevelId and BaseReferenceLevelId are always set together, and undo and redo
                // restore them as a pair so they stay equal.
                pile.Identity.LevelId = newLvl;
                pile.Geometry.BaseReferenceLevelId = newLvl;
                DrawPlan();
                PushUndoAction(new DelegateUndoRedoAction("Edit Pile Reference Level",
                    () => {
                        pile.Identity.LevelId = beforeVal;
                        pile.Geometry.BaseReferenceLevelId = beforeVal;
                        DrawPlan();
                    },
                    () => {
                        pile.Identity.LevelId = newLvl;
                        pile.Geometry.BaseReferenceLevelId = newLvl;
                        DrawPlan();
                    }));
            }
        };
        PropertiesStack.Children.Add(lvlCombo);

        // Plan coordinates are shown in metres to two decimals.
        AddPropertyRow("X", $"{pile.Geometry.X:F2} m");
        AddPropertyRow("Y", $"{pile.Geometry.Y:F2} m");
    }

    /// <summary>
    /// Adds a muted caption that sits above the editor added next.
    /// </summary>
    private void AddPropertyLabel(string label)
    {
        PropertiesStack.Children.Add(new TextBlock { Text = label, Foreground = new SolidColorBrush(Color.FromRgb(122, 143, 168)), FontSize = 11, Margin = new Thickness(0, 0, 0, 3) });
    }

    private void AddPropertyRow(string label, string value)
    {
        var sp = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 5) };
        // The fixed label width lines up the value column across rows.
        sp.Children.Add(new TextBlock { Text = label, Foreground = new SolidColorBrush(Color.FromRgb(122, 143, 168)), FontSize = 11, Width = 52 });
        sp.Children.Add(new TextBlock { Text = value, Foreground = new SolidColorBrush(Color.FromRgb(234, 242, 255)), FontSize = 11 });
        PropertiesStack.Children.Add(sp);
    }

    /// <summary>
    /// Shoelace area where j trails i, starting at the last vertex so the closing edge is included.
    /// For the triangle (0,0),(4,0),(0,3), the terms are 0, 0, 12, giving 6. An empty list returns
    /// 0.
    /// </summary>
    static double PolygonArea(System.Collections.Generic.List<BuilderPoint> pts)
    {
        double area = 0;
        for (int i = 0, j = pts.Count - 1; i < pts.Count; j = i++)
            area += pts[j].X * pts[i].Y - pts[i].X * pts[j].Y;
        return Math.Abs(area) / 2.0;
    }

    private void UpdateStatusBar()
    {
        var vm = DataContext as StructurePlansViewModel;
        // A pending instruction text takes priority over the tool name. Without a view model the
        // tool shows as "Select".
        StatusToolText.Text = string.IsNullOrEmpty(_cadInstructionText)
            ? $"Tool: {vm?.ActiveTool.ToString() ?? "Select"}"
            : _cadInstructionText;
        StatusZoomText.Text = $"Zoom: {_zoomPercent:F0}%";
        StatusCoordsText.Text = $"X: {_hoverWorldPoint.X:F2} m   Y: {_hoverWorldPoint.Y:F2} m";

        var canFilter = CanFilterSelection(vm);
        // The filter button appears only when CanFilterSelection allows it, and its caption shows
        // the size of the multi-selection.
        SelectionFilterBtn.Visibility = canFilter ? Visibility.Visible : Visibility.Collapsed;
        if (canFilter)
            SelectionFilterBtn.Content = $"Filter ({_multiSelection.Count})";
    }

    private void ShowSlabDefinitionDialog()
    {
        if (DataContext is not StructurePlansViewModel vm) return;
        ExitCurrentDrawingCommand();
        // The dialog is seeded with the _last* values, so it reopens with the previous choices.
        var dlg = new SlabDefinitionDialog(vm.UsageDefinitions, _lastSlabDrawingMode,
            _lastSlabThicknessMm, _lastSlabUsageName, _lastSlabStructuralType) { Owner = Window.GetWindow(this) };
        // On cancel nothing else changes, but the drawing command ended above stays ended.
        if (dlg.ShowDialog() != true) return;

        _slabDrawingMode = dlg.DrawingMode;
        _slabThicknessMm = dlg.ThicknessMm;
        _slabUsageName = dlg.UsageName;
        _slabStructuralType = dlg.StructuralType;
        // The choices are stored both as the active slab settings and as the defaults for the next
        // time the dialog opens.
        _lastSlabDrawingMode = _slabDrawingMode;
        _lastSlabThicknessMm = _slabThicknessMm;
        _lastSlabUsageName = _slabUsageName;
        _lastSlabStructuralType = dlg.StructuralType;
        // Any partly drawn polygon or rectangle is discarded so the new slab starts fresh.
        _polyPoints.Clear();
        _isDrawingPoly = false;
        _isDrawingRect = false;

        vm.BeginSlabDrawing();
        // This returns focus to the host window after the modal dialog closes, so canvas input
        // goes back to the plan.
        Window.GetWindow(this)?.Activate();
    }

    private void ShowDrawOpeningDialog()
    {
        if (DataContext is not StructurePlansViewModel vm) return;
        ExitCurrentDrawingCommand();

        var levelNames   = vm.Levels.Select(l => l.Name);
        // The bottom level defaults to the active level, or to an empty name when there is no
        // active level.
        var bottomLevel  = vm.ActiveLevel?.Name ?? "";
        var dlg = new DrawOpeningDialog(levelNames, bottomLevel) { Owner = Window.GetWindow(this) };
        if (dlg.ShowDialog() != true) return;

        _openingDrawingMode   = dlg.DrawingMode;
        _openingBottomLevelName = dlg.BottomLevelName;
        _openingTopLevelName    = dlg.TopLevelName;
        _openingBottomOffsetMm  = dlg.BottomOffsetMm;
        _openingTopOffsetMm     = dlg.TopOffsetMm;
        _isDrawingOpeningPoly = false;
        _isDrawingOpeningRect = false;
        _openingPolyPoints.Clear();
        vm.ActiveTool = StructureTool.DrawOpening;
        // The tool hint is written directly here to match the chosen drawing mode.
        StatusToolText.Text = _openingDrawingMode == SlabDrawingMode.Rectangular
            ? "Tool: Opening (Rect) — click two corners"
            : "Tool: Opening (Sketch) — click vertices, double-click to finish";
        Window.GetWindow(this)?.Activate();
    }
}
