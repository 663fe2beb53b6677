/*
 * Code-behind for a 3D preview panel. It follows the BuilderViewModel set as DataContext through
 * its ElementSelected3D and ElementDeselected3D events. A left click in the viewport is
 * hit-tested, and the tag of the mesh that was hit is passed to the view model as a select
 * request; a click on empty space is passed as a deselect request. The side panel
 * PropertiesStack3D is cleared and rebuilt in code for each selection. Its edit boxes and combo
 * boxes write straight into the element objects and the per-level dictionaries, then call
 * RefreshPreview so the scene is rebuilt. Buttons also swap the camera between fixed perspective
 * and orthographic presets.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using DorleVan.Builder.ViewModels;
using DorleVan.Builder.Elements.Columns;
using DorleVan.Builder.Elements.Beams;
using DorleVan.Builder.Elements.Slabs;
using DorleVan.Builder.Elements.Piles;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.Views;

public partial class Preview3DView : UserControl
{
    public Preview3DView()
    {
        InitializeComponent();
        // The subscription is made in the constructor so that any later DataContext assignment,
        // including the first one, goes through OnDataContextChanged.
        DataContextChanged += OnDataContextChanged;
    }

    /// <summary>
    /// Handlers are detached from the old view model before being attached to the new one.
    /// Otherwise a replaced view model could still fill this panel with its own elements. The panel
    /// is reset because any selection shown belonged to the previous model.
    /// </summary>
    private void OnDataContextChanged(object s, DependencyPropertyChangedEventArgs e)
    {
        if (e.OldValue is BuilderViewModel oldB)
        {
            oldB.ElementSelected3D -= OnElement3DSelected;
            oldB.ElementDeselected3D -= OnElement3DDeselected;
        }
        if (e.NewValue is BuilderViewModel newB)
        {
            newB.ElementSelected3D += OnElement3DSelected;
            newB.ElementDeselected3D += OnElement3DDeselected;
            ShowNoSelection3D();
        }
    }

    /// <summary>
    /// Runs when the view model reports a selection. The type and id arrive already split; the id
    /// is matched against the view model's element collections, not against scene geometry.
    /// </summary>
    private void OnElement3DSelected(string type, string id)
    {
        if (DataContext is BuilderViewModel b)
            ShowPropertiesForElement(type, id, b);
    }

    private void OnElement3DDeselected()
    {
        ShowNoSelection3D();
    }

    /// <summary>
    /// Field of view is 55 degrees, with clipping from 0.01 to 1000 scene units. The preset sets
    /// position, look direction and up vector, then ZoomExtents is called on the viewport.
    /// </summary>
    private void SetPerspectiveCamera(Point3D pos, Vector3D look, Vector3D up)
    {
        ((Action)(() => Viewport3D.Camera = new PerspectiveCamera
        {
            Position = pos,
            LookDirection = look,
            UpDirection = up,
            FieldOfView = 55,
            NearPlaneDistance = 0.01,
            FarPlaneDistance = 1000
        }))();
        Viewport3D.ZoomExtents();
    }

    /// <summary>
    /// The near plane is negative (-1000), so geometry between the camera position and the target,
    /// or slightly behind the position, is not clipped. Width 50 is the starting visible span
    /// before ZoomExtents is called.
    /// </summary>
    private void SetOrthographicCamera(Point3D pos, Vector3D look, Vector3D up)
    {
        ((Action)(() => Viewport3D.Camera = new OrthographicCamera
        {
            Position = pos,
            LookDirection = look,
            UpDirection = up,
            Width = 50,
            NearPlaneDistance = -1000,
            FarPlaneDistance = 1000
        }))();
        Viewport3D.ZoomExtents();
    }

    private void RefreshBtn_Click(object sender, RoutedEventArgs e)
    {
        if (DataContext is BuilderViewModel b) b.RefreshPreview();
    }
    /// <summary>
    /// Isometric preset: the camera sits at (22,-18,16) and looks along (-1.3,1.1,-0.8), toward -X,
    /// +Y and down. Z is up, as in all presets except Top.
    /// </summary>
    private void ViewIso_Click(object s, RoutedEventArgs e) => SetPerspectiveCamera(new Point3D(22, -18, 16), new Vector3D(-1.3, 1.1, -0.8), new Vector3D(0, 0, 1));
    /// <summary>
    /// Top looks straight down -Z, so Z cannot be the up vector; +Y is used instead, which puts +Y
    /// at the top of the screen.
    /// </summary>
    private void ViewTop_Click(object s, RoutedEventArgs e) => SetOrthographicCamera(new Point3D(0, 0, 50), new Vector3D(0, 0, -1), new Vector3D(0, 1, 0));
    /// <summary>
    /// Front, Back, Left and Right all sit 50 units out on one horizontal axis at height 5, look
    /// back along that axis and keep Z up.
    /// </summary>
    private void ViewFront_Click(object s, RoutedEventArgs e) => SetOrthographicCamera(new Point3D(0, -50, 5), new Vector3D(0, 1, 0), new Vector3D(0, 0, 1));
    private void ViewBack_Click(object s, RoutedEventArgs e) => SetOrthographicCamera(new Point3D(0, 50, 5), new Vector3D(0, -1, 0), new Vector3D(0, 0, 1));
    private void ViewLeft_Click(object s, RoutedEventArgs e) => SetOrthographicCamera(new Point3D(-50, 0, 5), new Vector3D(1, 0, 0), new Vector3D(0, 0, 1));
    private void ViewRight_Click(object s, RoutedEventArgs e) => SetOrthographicCamera(new Point3D(50, 0, 5), new Vector3D(-1, 0, 0), new Vector3D(0, 0, 1));

    /// <summary>
    /// Only left-button presses count. Other buttons return early so they neither select nor
    /// deselect.
    /// </summary>
    private void Viewport3D_MouseDown(object sender, MouseButtonEventArgs e)
    {
        if (e.ChangedButton != MouseButton.Left) return;
        var pos = e.GetPosition(Viewport3D);
        HitTestResult? result = null;
        // The callback keeps only the first result it receives and stops the hit test, so any
        // surface reported after it is ignored.
        VisualTreeHelper.HitTest(Viewport3D, null, r => { result = r; return HitTestResultBehavior.Stop; }, new PointHitTestParameters(pos));

        // This assumes the DataContext is a BuilderViewModel. The direct cast has no fallback,
        // unlike the pattern checks used in the other handlers.
        var vm = (BuilderViewModel)DataContext;
        // If we hit geometry, select; otherwise deselect
        if (result is RayMeshGeometry3DHitTestResult meshHit &&
            meshHit.ModelHit is GeometryModel3D gm &&
            Builder.Services.GeometryBuilder.ElementTags.TryGetValue(gm, out string tag))
        {
            // Tags are split at the first colon into type and id. For example, "Beam:B7" gives
            // type "Beam" and id "B7". A tag with no colon, or one that starts with a colon, is
            // used whole as the type with an empty id. Such a tag normally finds no element and
            // ends at the placeholder.
            int sep = tag.IndexOf(':');
            string type = sep > 0 ? tag.Substring(0, sep) : tag;
            string id = sep > 0 ? tag.Substring(sep + 1) : string.Empty;
            // Only the view model is told here. The panel itself is filled by the
            // ElementSelected3D and ElementDeselected3D handlers when the view model raises them.
            vm.Select3DElement(type, id);
        }
        else
        {
            // Any left click that does not land on tagged mesh geometry counts as a deselect,
            // including a click on untagged models or empty space.
            vm.Deselect3DElement();
        }
    }

    /// <summary>
    /// Restores the default title as well as the placeholder text. Every not-found branch in
    /// ShowPropertiesForElement relies on this to undo a title it may not have set.
    /// </summary>
    private void ShowNoSelection3D()
    {
        PropertiesTitle3D.Text = "Properties";
        PropertiesStack3D.Children.Clear();
        PropertiesStack3D.Children.Add(new TextBlock
        {
            Text = "No element selected",
            Foreground = new SolidColorBrush(Color.FromRgb(74, 106, 138)),
            FontSize = 11,
            Margin = new Thickness(0, 8, 0, 0),
            TextWrapping = TextWrapping.Wrap
        });
    }

    /// <summary>
    /// The stack is cleared once at the top, so each Show*Properties3D method only appends rows.
    /// Each branch flattens all level buckets and takes the first element whose id matches.
    /// Columns, beams, slabs and piles match on Identity.InternalId; walls, foundations and
    /// retaining walls match on Id. If nothing matches, or the type is unknown, the placeholder is
    /// shown.
    /// </summary>
    private void ShowPropertiesForElement(string type, string id, BuilderViewModel bvm)
    {
        PropertiesStack3D.Children.Clear();
        switch (type)
        {
            case "Column":
                var col = bvm.ColumnsByLevel.Values.SelectMany(c => c).FirstOrDefault(c => c.Identity.InternalId == id);
                if (col != null) { PropertiesTitle3D.Text = "Column Properties"; ShowColumnProperties3D(col, bvm); }
                else ShowNoSelection3D();
                break;
            case "Beam":
                var bm = bvm.BeamsByLevel.Values.SelectMany(b => b).FirstOrDefault(b => b.Identity.InternalId == id);
                if (bm != null) { PropertiesTitle3D.Text = "Beam Properties"; ShowBeamProperties3D(bm, bvm); }
                else ShowNoSelection3D();
                break;
            case "Wall":
                var wall = bvm.WallsByLevel.Values.SelectMany(w => w).FirstOrDefault(w => w.Id == id);
                if (wall != null) { PropertiesTitle3D.Text = "Wall Properties"; ShowWallProperties3D(wall, bvm); }
                else ShowNoSelection3D();
                break;
            case "Slab":
                var slab = bvm.SlabsByLevel.Values.SelectMany(s => s).FirstOrDefault(s => s.Identity.InternalId == id);
                if (slab != null) { PropertiesTitle3D.Text = "Slab Properties"; ShowSlabProperties3D(slab, bvm); }
                else ShowNoSelection3D();
                break;
            case "Foundation":
                var fnd = bvm.FoundationsByLevel.Values.SelectMany(x => x).FirstOrDefault(x => x.Id == id);
                if (fnd != null) { PropertiesTitle3D.Text = "Foundation Properties"; ShowFoundationProperties3D(fnd, bvm); }
                else ShowNoSelection3D();
                break;
            case "RetainingWall":
                var rw = bvm.RetainingWallsByLevel.Values.SelectMany(x => x).FirstOrDefault(x => x.Id == id);
                if (rw != null) { PropertiesTitle3D.Text = "Retaining Wall Properties"; ShowRetainingWallProperties3D(rw, bvm); }
                else ShowNoSelection3D();
                break;
            case "Pile":
                var pile = bvm.PilesByLevel.Values.SelectMany(x => x).FirstOrDefault(x => x.Identity.InternalId == id);
                if (pile != null) { PropertiesTitle3D.Text = "Pile Properties"; ShowPileProperties3D(pile, bvm); }
                else ShowNoSelection3D();
                break;
            default:
                ShowNoSelection3D();
                break;
        }
    }

    /// <summary>
    /// Which size fields appear depends on the shape. Rectangular shows width and depth, Square
    /// shows one width that writes both, and any other shape shows a diameter.
    /// </summary>
    private void ShowColumnProperties3D(ColumnElement col, BuilderViewModel bvm)
    {
        AddRow3D("Object", "Column");
        if (col.Geometry.Shape == ColumnShape.Rectangular)
        {
            AddLabel3D("Width (mm)");
            // Edits are applied when the box loses focus. Text that does not parse, or a value of
            // zero or less, is ignored: the model keeps its old value while the box keeps showing
            // the typed text.
            AddEditBox3D(col.Geometry.WidthMm.ToString("F0"), v => { if (double.TryParse(v, out double w) && w > 0) { col.Geometry.WidthMm = w; bvm.RefreshPreview(); } });
            AddLabel3D("Depth (mm)");
            AddEditBox3D(col.Geometry.DepthMm.ToString("F0"), v => { if (double.TryParse(v, out double d) && d > 0) { col.Geometry.DepthMm = d; bvm.RefreshPreview(); } });
        }
        else if (col.Geometry.Shape == ColumnShape.Square)
        {
            AddLabel3D("Width (mm)");
            // Square columns keep width and depth equal by writing the one entered value to both.
            AddEditBox3D(col.Geometry.WidthMm.ToString("F0"), v => { if (double.TryParse(v, out double w) && w > 0) { col.Geometry.WidthMm = w; col.Geometry.DepthMm = w; bvm.RefreshPreview(); } });
        }
        else
        {
            AddLabel3D("Diameter (mm)");
            AddEditBox3D(col.Geometry.DiameterMm.ToString("F0"), v => { if (double.TryParse(v, out double d) && d > 0) { col.Geometry.DiameterMm = d; bvm.RefreshPreview(); } });
        }

        // Both level combos share one name list, built once when the panel is created. Levels
        // added later will not appear until the panel is rebuilt.
        var levels = bvm.Levels.Select(l => l.Name).ToList();
        AddLabel3D("Base Level");
        var baseCombo = MakeDarkComboBox(levels, col.Identity.LevelId);
        // This handler is attached after MakeDarkComboBox has set the initial selection, so
        // building the panel does not fire it. Reselecting the current base level returns early,
        // and that same check ends the second call caused by the revert below.
        baseCombo.SelectionChanged += (_, _) =>
        {
            if (baseCombo.SelectedItem is not string val || val == col.Identity.LevelId) return;
            // A level name that is not found gives elevation 0 for the new base. A missing top
            // level gives double.MaxValue, so any base is accepted against it. For example, with
            // L1 at 0, L2 at 3 and a top of L2, choosing L2 as base compares 3 > 3 and is
            // rejected.
            double newElev = bvm.Levels.FirstOrDefault(l => l.Name == val)?.Elevation ?? 0;
            double topElev = bvm.Levels.FirstOrDefault(l => l.Name == col.LevelSpan.TopLevelId)?.Elevation ?? double.MaxValue;
            if (topElev > newElev)
            {
                // Remove from old level bucket and add to new level bucket
                string oldKey = col.Identity.LevelId;
                // ColumnsByLevel is keyed by the base level. The column is removed under its old
                // key before LevelId changes and added under the new key afterwards, creating the
                // list if needed, so it sits in exactly one bucket.
                if (bvm.ColumnsByLevel.TryGetValue(oldKey, out var oldList)) oldList.Remove(col);
                col.Identity.LevelId = val;
                if (!bvm.ColumnsByLevel.ContainsKey(val)) bvm.ColumnsByLevel[val] = [];
                bvm.ColumnsByLevel[val].Add(col);
                bvm.RefreshPreview();
            }
            else
            {
                DorleVanDialog.Show(Window.GetWindow(this), "Base Level must be below Top Level.", "Validation", MessageBoxButton.OK, MessageBoxImage.Warning);
                baseCombo.SelectedItem = col.Identity.LevelId; // revert
            }
        };
        PropertiesStack3D.Children.Add(baseCombo);

        AddLabel3D("Top Level");
        var topCombo = MakeDarkComboBox(levels, col.LevelSpan.TopLevelId);
        // A missing base level gives double.MinValue, so any top level is accepted against it. The
        // rejected choice is reverted by setting SelectedItem back, which calls this handler again
        // with the stored value.
        topCombo.SelectionChanged += (_, _) =>
        {
            if (topCombo.SelectedItem is not string val) return;
            double baseElev = bvm.Levels.FirstOrDefault(l => l.Name == col.Identity.LevelId)?.Elevation ?? double.MinValue;
            double newElev = bvm.Levels.FirstOrDefault(l => l.Name == val)?.Elevation ?? 0;
            if (newElev > baseElev)
            {
                col.LevelSpan.TopLevelId = val;
                bvm.RefreshPreview();
            }
            else
            {
                DorleVanDialog.Show(Window.GetWindow(this), "Top Level must be above Base Level.", "Validation", MessageBoxButton.OK, MessageBoxImage.Warning);
                topCombo.SelectedItem = col.LevelSpan.TopLevelId; // revert
            }
        };
        PropertiesStack3D.Children.Add(topCombo);

        // The concrete row is read-only, taken from the first settings entry whose ElementType is
        // "Column". If there is no such entry, the row is left out.
        var concSettings = bvm.ElementMaterialSettings.FirstOrDefault(x => x.ElementType == "Column");
        if (concSettings != null) { AddRow3D("Concrete", concSettings.ConcreteMaterialName); }
    }

    private void ShowBeamProperties3D(BeamElement bm, BuilderViewModel bvm)
    {
        AddRow3D("Object", "Beam");
        AddLabel3D("Width (mm)");
        AddEditBox3D(bm.Geometry.WidthMm.ToString("F0"), v => { if (double.TryParse(v, out double w) && w > 0) { bm.Geometry.WidthMm = w; bvm.RefreshPreview(); } });
        AddLabel3D("Depth (mm)");
        AddEditBox3D(bm.Geometry.DepthMm.ToString("F0"), v => { if (double.TryParse(v, out double d) && d > 0) { bm.Geometry.DepthMm = d; bvm.RefreshPreview(); } });

        // Plan length is the straight distance between the end points. For example, (0,0) to (3,4)
        // gives 5.00, shown with the unit "m".
        double len = Math.Sqrt(Math.Pow(bm.Geometry.EndX - bm.Geometry.StartX, 2) + Math.Pow(bm.Geometry.EndY - bm.Geometry.StartY, 2));
        AddLabel3D("Level");
        var lvlCombo = MakeDarkComboBox(bvm.Levels.Select(l => l.Name), bm.Identity.LevelId);
        // Beams have a single level with no elevation check. Changing it only moves the beam
        // between BeamsByLevel buckets, removing it under the old key before re-adding it under
        // the new one.
        lvlCombo.SelectionChanged += (_, _) =>
        {
            if (lvlCombo.SelectedItem is not string val || val == bm.Identity.LevelId) return;
            string oldLvl = bm.Identity.LevelId;
            if (bvm.BeamsByLevel.TryGetValue(oldLvl, out var oldBeamList)) oldBeamList.Remove(bm);
            bm.Identity.LevelId = val;
            if (!bvm.BeamsByLevel.ContainsKey(val)) bvm.BeamsByLevel[val] = [];
            bvm.BeamsByLevel[val].Add(bm);
            bvm.RefreshPreview();
        };
        PropertiesStack3D.Children.Add(lvlCombo);
        AddRow3D("Length", $"{len:F2} m");
        var concSettings = bvm.ElementMaterialSettings.FirstOrDefault(x => x.ElementType == "Beam");
        if (concSettings != null) { AddRow3D("Concrete", concSettings.ConcreteMaterialName); }
    }

    private void ShowWallProperties3D(StructureWall wall, BuilderViewModel bvm)
    {
        AddRow3D("Object", "Wall");
        AddLabel3D("Thickness (mm)");
        AddEditBox3D(wall.ThicknessMm.ToString("F0"), v => { if (double.TryParse(v, out double t) && t > 0) { wall.ThicknessMm = t; bvm.RefreshPreview(); } });

        var wallLevels = bvm.Levels.Select(l => l.Name).ToList();
        AddLabel3D("Base Level");
        var wallBaseCombo = MakeDarkComboBox(wallLevels, wall.BaseLevelName);
        // Walls are bucketed in WallsByLevel by BaseLevelName. A valid base change therefore moves
        // the wall between buckets, using the same elevation rule as columns.
        wallBaseCombo.SelectionChanged += (_, _) =>
        {
            if (wallBaseCombo.SelectedItem is not string val || val == wall.BaseLevelName) return;
            double newElev = bvm.Levels.FirstOrDefault(l => l.Name == val)?.Elevation ?? 0;
            double topElev = bvm.Levels.FirstOrDefault(l => l.Name == wall.TopLevelName)?.Elevation ?? double.MaxValue;
            if (topElev > newElev)
            {
                string oldKey = wall.BaseLevelName;
                if (bvm.WallsByLevel.TryGetValue(oldKey, out var ol)) ol.Remove(wall);
                wall.BaseLevelName = val;
                if (!bvm.WallsByLevel.ContainsKey(val)) bvm.WallsByLevel[val] = [];
                bvm.WallsByLevel[val].Add(wall);
                bvm.RefreshPreview();
            }
            else
            {
                DorleVanDialog.Show(Window.GetWindow(this), "Base Level must be below Top Level.", "Validation", MessageBoxButton.OK, MessageBoxImage.Warning);
                wallBaseCombo.SelectedItem = wall.BaseLevelName;
            }
        };
        PropertiesStack3D.Children.Add(wallBaseCombo);

        AddLabel3D("Top Level");
        var wallTopCombo = MakeDarkComboBox(wallLevels, wall.TopLevelName);
        // Changing the top level does not move buckets, because the dictionary key is the base
        // level. Only TopLevelName changes.
        wallTopCombo.SelectionChanged += (_, _) =>
        {
            if (wallTopCombo.SelectedItem is not string val) return;
            double baseElev = bvm.Levels.FirstOrDefault(l => l.Name == wall.BaseLevelName)?.Elevation ?? double.MinValue;
            double newElev = bvm.Levels.FirstOrDefault(l => l.Name == val)?.Elevation ?? 0;
            if (newElev > baseElev)
            {
                wall.TopLevelName = val;
                bvm.RefreshPreview();
            }
            else
            {
                DorleVanDialog.Show(Window.GetWindow(this), "Top Level must be above Base Level.", "Validation", MessageBoxButton.OK, MessageBoxImage.Warning);
                wallTopCombo.SelectedItem = wall.TopLevelName;
            }
        };
        PropertiesStack3D.Children.Add(wallTopCombo);

        double len = Math.Sqrt(Math.Pow(wall.EndX - wall.StartX, 2) + Math.Pow(wall.EndY - wall.StartY, 2));
        AddRow3D("Length", $"{len:F2} m");
        // Core walls look up the "CoreWall" material entry; every other drawing type looks up
        // "ShearWall".
        var concSettings = bvm.ElementMaterialSettings.FirstOrDefault(x => x.ElementType == (wall.WallDrawingType == WallDrawingType.CoreWall ? "CoreWall" : "ShearWall"));
        if (concSettings != null) { AddRow3D("Concrete", concSettings.ConcreteMaterialName); }
    }

    private void ShowSlabProperties3D(SlabElement slab, BuilderViewModel bvm)
    {
        AddRow3D("Object", "Slab");
        AddLabel3D("Thickness (mm)");
        AddEditBox3D(slab.Geometry.ThicknessMm.ToString("F0"), v => { if (double.TryParse(v, out double t) && t > 0) { slab.Geometry.ThicknessMm = t; bvm.RefreshPreview(); } });

        AddLabel3D("Structural Type");
        var typeCombo = MakeDarkComboBox(["RC Slab", "PT Slab"], slab.Geometry.StructuralType == SlabStructuralType.PT ? "PT Slab" : "RC Slab");
        // There is no same-value guard here: every selection change rewrites StructuralType and
        // refreshes. Any text other than "PT Slab" maps to RC.
        typeCombo.SelectionChanged += (_, _) =>
        {
            slab.Geometry.StructuralType = typeCombo.SelectedItem?.ToString() == "PT Slab" ? SlabStructuralType.PT : SlabStructuralType.RC;
            bvm.RefreshPreview();
        };
        PropertiesStack3D.Children.Add(typeCombo);

        AddLabel3D("Level");
        var slabLvlCombo = MakeDarkComboBox(bvm.Levels.Select(l => l.Name), slab.Identity.LevelId);
        slabLvlCombo.SelectionChanged += (_, _) =>
        {
            if (slabLvlCombo.SelectedItem is not string val || val == slab.Identity.LevelId) return;
            string oldSlabLvl = slab.Identity.LevelId;
            if (bvm.SlabsByLevel.TryGetValue(oldSlabLvl, out var oldSlabList)) oldSlabList.Remove(slab);
            slab.Identity.LevelId = val;
            if (!bvm.SlabsByLevel.ContainsKey(val)) bvm.SlabsByLevel[val] = [];
            bvm.SlabsByLevel[val].Add(slab);
            bvm.RefreshPreview();
        };
        PropertiesStack3D.Children.Add(slabLvlCombo);

        AddLabel3D("Usage");
        var usages = bvm.UsageDefinitions.Select(u => u.Name).ToList();
        // If no usage definitions exist, the slab's own usage name is added so the combo can still
        // show its current value.
        if (usages.Count == 0) usages.Add(slab.Geometry.UsageName);
        var usageCombo = MakeDarkComboBox(usages, slab.Geometry.UsageName);
        usageCombo.SelectionChanged += (_, _) => { if (usageCombo.SelectedItem is string u) { slab.Geometry.UsageName = u; bvm.RefreshPreview(); } };
        PropertiesStack3D.Children.Add(usageCombo);

        // Concrete
        string etype = slab.Geometry.StructuralType == SlabStructuralType.PT ? "PtSlab" : "RcSlab";
        var concSettings = bvm.ElementMaterialSettings.FirstOrDefault(x => x.ElementType == etype);
        if (concSettings != null) { AddRow3D("Concrete", concSettings.ConcreteMaterialName); }
    }

    private void ShowFoundationProperties3D(FoundationElement f, BuilderViewModel bvm)
    {
        AddRow3D("Object", "Foundation");
        AddLabel3D("Thickness (mm)");
        AddEditBox3D(f.ThicknessMm.ToString("F0"), v => { if (double.TryParse(v, out double t) && t > 0) { f.ThicknessMm = t; bvm.RefreshPreview(); } });
        AddLabel3D("Depth (mm)");
        AddEditBox3D(f.DepthMm.ToString("F0"), v => { if (double.TryParse(v, out double d) && d > 0) { f.DepthMm = d; bvm.RefreshPreview(); } });
        // Foundations show their level as plain text; there is no control here to move them
        // between buckets.
        AddRow3D("Level", f.LevelName);
        // Width and length come from the corner coordinates, whatever their order, multiplied by
        // 1000 for display in mm. For example, X1=2 and X2=3.5 show as 1500 mm.
        double w = Math.Abs(f.X2 - f.X1), l = Math.Abs(f.Y2 - f.Y1);
        AddRow3D("Width", $"{w * 1000:F0} mm"); AddRow3D("Length", $"{l * 1000:F0} mm");
        var concSettings = bvm.ElementMaterialSettings.FirstOrDefault(x => x.ElementType == "Foundation");
        if (concSettings != null) { AddRow3D("Concrete", concSettings.ConcreteMaterialName); }
    }

    private void ShowRetainingWallProperties3D(RetainingWallElement rw, BuilderViewModel bvm)
    {
        AddRow3D("Object", "Retaining Wall");
        AddLabel3D("Thickness (mm)");
        AddEditBox3D(rw.ThicknessMm.ToString("F0"), v => { if (double.TryParse(v, out double t) && t > 0) { rw.ThicknessMm = t; bvm.RefreshPreview(); } });

        var rwLevels = bvm.Levels.Select(l => l.Name).ToList();
        AddLabel3D("Base Level");
        var rwBaseCombo = MakeDarkComboBox(rwLevels, rw.BaseLevelName);
        rwBaseCombo.SelectionChanged += (_, _) =>
        {
            if (rwBaseCombo.SelectedItem is not string val || val == rw.BaseLevelName) return;
            double newElev = bvm.Levels.FirstOrDefault(l => l.Name == val)?.Elevation ?? 0;
            double topElev = bvm.Levels.FirstOrDefault(l => l.Name == rw.TopLevelName)?.Elevation ?? double.MaxValue;
            if (topElev > newElev)
            {
                string oldRwKey = rw.BaseLevelName;
                if (bvm.RetainingWallsByLevel.TryGetValue(oldRwKey, out var orw)) orw.Remove(rw);
                rw.BaseLevelName = val;
                if (!bvm.RetainingWallsByLevel.ContainsKey(val)) bvm.RetainingWallsByLevel[val] = [];
                bvm.RetainingWallsByLevel[val].Add(rw);
                bvm.RefreshPreview();
            }
            else
            {
                DorleVanDialog.Show(Window.GetWindow(this), "Base Level must be below Top Level.", "Validation", MessageBoxButton.OK, MessageBoxImage.Warning);
                rwBaseCombo.SelectedItem = rw.BaseLevelName;
            }
        };
        PropertiesStack3D.Children.Add(rwBaseCombo);

        AddLabel3D("Top Level");
        var rwTopCombo = MakeDarkComboBox(rwLevels, rw.TopLevelName);
        // Unlike the column and wall top combos, this one returns early when the top level is
        // unchanged, so the revert below does not validate or refresh again.
        rwTopCombo.SelectionChanged += (_, _) =>
        {
            if (rwTopCombo.SelectedItem is not string val || val == rw.TopLevelName) return;
            double baseElev = bvm.Levels.FirstOrDefault(l => l.Name == rw.BaseLevelName)?.Elevation ?? double.MinValue;
            double newElev = bvm.Levels.FirstOrDefault(l => l.Name == val)?.Elevation ?? 0;
            if (newElev > baseElev)
            {
                rw.TopLevelName = val;
                bvm.RefreshPreview();
            }
            else
            {
                DorleVanDialog.Show(Window.GetWindow(this), "Top Level must be above Base Level.", "Validation", MessageBoxButton.OK, MessageBoxImage.Warning);
                rwTopCombo.SelectedItem = rw.TopLevelName;
            }
        };
        PropertiesStack3D.Children.Add(rwTopCombo);

        double len = Math.Sqrt(Math.Pow(rw.EndX - rw.StartX, 2) + Math.Pow(rw.EndY - rw.StartY, 2));
        // Height is shown as read-only text; in this panel only thickness and the two levels can
        // be edited.
        AddRow3D("Length", $"{len:F2} m"); AddRow3D("Height", $"{rw.HeightMm:F0} mm");
        var concSettings = bvm.ElementMaterialSettings.FirstOrDefault(x => x.ElementType == "RetainingWall");
        if (concSettings != null) { AddRow3D("Concrete", concSettings.ConcreteMaterialName); }
    }

    private void ShowPileProperties3D(PileElement pile, BuilderViewModel bvm)
    {
        AddRow3D("Object", "Pile");
        AddLabel3D("Diameter (mm)");
        AddEditBox3D(pile.Geometry.DiameterMm.ToString("F0"), v => { if (double.TryParse(v, out double d) && d > 0) { pile.Geometry.DiameterMm = d; bvm.RefreshPreview(); } });
        AddLabel3D("Length (mm)");
        // Diameter and length use the same rule as other edit boxes: a value is applied on lost
        // focus only if it parses and is greater than zero.
        AddEditBox3D(pile.Geometry.LengthMm.ToString("F0"), v => { if (double.TryParse(v, out double l) && l > 0) { pile.Geometry.LengthMm = l; bvm.RefreshPreview(); } });
        AddLabel3D("Reference Level");
        // The pile's reference level is its PilesByLevel key. Changing it moves the pile between
        // buckets without any elevation check.
        var lvlCombo = MakeDarkComboBox(bvm.Levels.Select(l => l.Name), pile.Identity.LevelId);
        lvlCombo.SelectionChanged += (_, _) =>
        {
            if (lvlCombo.SelectedItem is not string val || val == pile.Identity.LevelId) return;
            string oldPileLvl = pile.Identity.LevelId;
            if (bvm.PilesByLevel.TryGetValue(oldPileLvl, out var oldPileList)) oldPileList.Remove(pile);
            pile.Identity.LevelId = val;
            if (!bvm.PilesByLevel.ContainsKey(val)) bvm.PilesByLevel[val] = [];
            bvm.PilesByLevel[val].Add(pile);
            bvm.RefreshPreview();
        };
        PropertiesStack3D.Children.Add(lvlCombo);

        // Piles take their concrete from the "Foundation" settings entry.
        var concSettings = bvm.ElementMaterialSettings.FirstOrDefault(x => x.ElementType == "Foundation");
        if (concSettings != null) { AddRow3D("Concrete", concSettings.ConcreteMaterialName); }
    }

    private void AddLabel3D(string label)
        => PropertiesStack3D.Children.Add(new TextBlock { Text = label, Foreground = new SolidColorBrush(Color.FromRgb(122, 143, 168)), FontSize = 11, Margin = new Thickness(0, 0, 0, 3), TextWrapping = TextWrapping.Wrap });

    private void AddRow3D(string label, string value)
    {
        // The label column is fixed at 60 units wide, and values wrap at 120. Long labels are cut
        // off rather than pushing the value across.
        var sp = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 5) };
        sp.Children.Add(new TextBlock { Text = label, Foreground = new SolidColorBrush(Color.FromRgb(122, 143, 168)), FontSize = 11, Width = 60 });
        sp.Children.Add(new TextBlock { Text = value, Foreground = new SolidColorBrush(Color.FromRgb(234, 242, 255)), FontSize = 11, TextWrapping = TextWrapping.Wrap, MaxWidth = 120 });
        PropertiesStack3D.Children.Add(sp);
    }

    /// <summary>
    /// The callback receives the box text only when focus leaves the box. Typing alone changes
    /// nothing in the model, so parsing and range checks are the caller's job.
    /// </summary>
    private void AddEditBox3D(string value, Action<string> onLostFocus)
    {
        var box = new TextBox
        {
            Text = value,
            Background = new SolidColorBrush(Color.FromRgb(7, 17, 31)),
            Foreground = new SolidColorBrush(Color.FromRgb(234, 242, 255)),
            BorderBrush = new SolidColorBrush(Color.FromRgb(30, 48, 72)),
            BorderThickness = new Thickness(1),
            Height = 26,
            Padding = new Thickness(5, 0, 0, 0),
            FontSize = 12,
            VerticalContentAlignment = VerticalAlignment.Center,
            Margin = new Thickness(0, 0, 0, 8)
        };
        box.LostFocus += (_, _) => onLostFocus(box.Text);
        PropertiesStack3D.Children.Add(box);
    }

    /// <summary>
    /// Items are added before SelectedItem is set, so the current value can match an entry. If the
    /// value is not in the list, WPF leaves the selection empty. Callers attach SelectionChanged
    /// only after this returns, so this first selection raises no handlers.
    /// </summary>
    private static ComboBox MakeDarkComboBox(IEnumerable<string> items, string selected)
    {
        var cb = new ComboBox
        {
            Background = new SolidColorBrush(Color.FromRgb(10, 21, 32)),
            Foreground = new SolidColorBrush(Color.FromRgb(234, 242, 255)),
            BorderBrush = new SolidColorBrush(Color.FromRgb(30, 48, 72)),
            BorderThickness = new Thickness(1),
            Margin = new Thickness(0, 0, 0, 8),
            Height = 26
        };
        foreach (var item in items) cb.Items.Add(item);
        cb.SelectedItem = selected;
        return cb;
    }
}
