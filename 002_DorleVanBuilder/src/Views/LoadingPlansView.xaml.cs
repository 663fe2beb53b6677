/*
 * Draws an interactive loading plan on a WPF canvas and lets the user draft and select line loads
 * on it. One world-to-screen matrix drives all drawing, hit testing and snapping; it is first set
 * by fitting grids and active content into the canvas, then changed by wheel zoom and
 * middle-button pan. Every redraw clears the canvas and rebuilds all shapes in layer order from
 * the bound view model, whose ViewChanged and FitViewRequested events trigger redraws and refits.
 * Initialisation waits until the control is visible, bound to a LoadingPlansViewModel and laid out
 * at non-zero size, and the first automatic fit also needs more than 140 pixels on each canvas
 * axis.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Line = System.Windows.Shapes.Line;
using DorleVan.Builder.Display;
using DorleVan.Builder.ViewModels;
using DorleVan.Builder.Elements.Slabs;
using DorleVan.Builder.Elements.Columns;
using DorleVan.Builder.Elements.Beams;
using DorleVan.Builder.Geometry.Helpers;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.Views;

public partial class LoadingPlansView : UserControl
{
    /// <summary>Resolves a colour from the <c>StructuralPlan</c> palette section.
    /// Falls back to the supplied constant when the entry is absent.
    /// </summary>
    private static Color PaletteRgb(string key, Color fallback)
    {
        // Looks up the StructuralPlan section and then the key; a missing section or a missing key
        // both yield the fallback. A ColorHex the converter cannot parse is not caught here and
        // surfaces as the converter's exception.
        var entry = _palette.Get("StructuralPlan")?.Get(key);
        return entry is null ? fallback : (Color)ColorConverter.ConvertFromString(entry.ColorHex)!;
    }

    /// <summary>
    /// Created once and shared by every instance of the view, so all plans resolve colours from the
    /// same default palette.
    /// </summary>
    private static readonly DisplayPaletteService _palette = DisplayPaletteService.CreateDefault();

    /// <summary>
    /// Last mouse position in canvas pixels during a middle-button pan; each move translates the
    /// view by the difference from it and then replaces it.
    /// </summary>
    private System.Windows.Point _panStart;
    private bool   _isPanning         = false;
    /// <summary>
    /// True from the first click of the line-load tool until Escape; while set, mouse moves redraw
    /// a dashed preview from _lineLoadStart.
    /// </summary>
    private bool _isDrawingLineLoad;
    /// <summary>
    /// World-space start of the segment being drafted; after each committed segment it moves to
    /// that segment's end, so clicks chain into connected segments.
    /// </summary>
    private BuilderPoint _lineLoadStart;
    /// <summary>
    /// Snapped world position of the cursor while drafting, used as the preview's loose end.
    /// </summary>
    private System.Windows.Point _mouseWorldPos;
    /// <summary>
    /// Unsnapped world position under the cursor, shown in the status bar.
    /// </summary>
    private System.Windows.Point _hoverWorldPoint;
    /// <summary>
    /// Id of the selected line-load placement; an empty string means none, and the placement whose
    /// Id matches is drawn in gold.
    /// </summary>
    private string _selectedLineLoadId = string.Empty;
    // Coordinate transform: maps world coords (metres) to screen canvas pixels
    private System.Windows.Media.Matrix _viewMatrix = System.Windows.Media.Matrix.Identity;
    /// <summary>
    /// Set once by the deferred callback in TryInitializeView and never cleared, so ViewInitialized
    /// fires at most once per instance.
    /// </summary>
    private bool _hasInitialized;
    // Size changes do not redraw until the view has initialised on a laid-out,
    // visible canvas.
    private bool _isFirstRender = true;
    /// <summary>
    /// Prevents more than one deferred initialisation from being queued while one is still pending.
    /// </summary>
    private bool _initScheduled;
    /// <summary>
    /// Set once an automatic fit has found content; only ResetInitialFit clears it again.
    /// </summary>
    private bool _initialFitDone;
    private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // On becoming visible, initialisation and the first fit are both retried. The fit is
        // deferred to Loaded priority so layout can give the canvas its size first.
        if (e.NewValue is true)
        {
            TryInitializeView();
            Dispatcher.BeginInvoke(
                System.Windows.Threading.DispatcherPriority.Loaded,
                new Action(TryInitialFit));
        }
        else if (PlanCanvas.IsMouseCaptured)
        {
            // Releasing capture when hidden raises LostMouseCapture, which clears an in-progress
            // pan so it does not resume when the view returns.
            PlanCanvas.ReleaseMouseCapture();
        }
    }
    public bool IsViewInitialized => _hasInitialized;
    /// <summary>
    /// Raised once, from the dispatcher, after the view has been visible, bound to a
    /// LoadingPlansViewModel and sized at the same time.
    /// </summary>
    public event EventHandler? ViewInitialized;

    private void TryInitializeView()
    {
        // Each guard is a precondition for a usable canvas. A failed guard just returns, and the
        // constructor's event hooks call this method again later.
        if (_hasInitialized || _initScheduled) return;
        if (!IsVisible) return;
        if (DataContext is not LoadingPlansViewModel) return;
        if (!PlanCanvas.IsLoaded) return;
        if (PlanCanvas.ActualWidth <= 0 || PlanCanvas.ActualHeight <= 0) return;

        _initScheduled = true;
        // Deferred to Loaded priority so pending layout runs first. The conditions are checked
        // again inside because visibility, binding or size can change before the callback runs.
        Dispatcher.BeginInvoke(
            System.Windows.Threading.DispatcherPriority.Loaded,
            new Action(() =>
            {
                _initScheduled = false;
                if (_hasInitialized) return;
                if (!IsVisible || DataContext is not LoadingPlansViewModel
                    || PlanCanvas.ActualWidth <= 0 || PlanCanvas.ActualHeight <= 0)
                    return;

                // Clearing _isFirstRender lets later SizeChanged events redraw the plan.
                _isFirstRender = false;
                _hasInitialized = true;
                ViewInitialized?.Invoke(this, EventArgs.Empty);
            }));
    }

    // User-driven view state: once the user pans/zooms, never auto-fit again.
    private bool _userAdjustedView;
    // Zoom percentage tracked for status bar display.
    private double _zoomPercent = 100.0;
    /// <summary>
    /// Binding, resizing, loading and becoming visible can each complete readiness, and none
    /// guarantees the others have happened, so every one of these hooks calls TryInitializeView.
    /// </summary>
    public LoadingPlansView()
    {
        InitializeComponent();
        DataContextChanged += (_, _) =>
        {
            // Moves event subscriptions to the new view model. If the new context is not a
            // LoadingPlansViewModel, this only unwires the old one.
            WireViewModel();
            TryInitializeView();
        };
        SizeChanged += (_, _) =>
        {
            // Before initialisation a resize only retries it. Afterwards it redraws, because the
            // background, grid line extents and culling all depend on the canvas size in pixels.
            if (!_isFirstRender)
                DrawPlan();
            TryInitializeView();
        };
        PlanCanvas.SizeChanged += (_, _) =>
        {
            // Only the canvas's own size change retries the automatic fit, since the fit measures
            // the canvas, not the user control, against MinFitPixelExtent.
            TryInitializeView();
            TryInitialFit();
        };
        Loaded += (_, _) =>
        {
            TryInitializeView();
        };
        IsVisibleChanged += OnIsVisibleChanged;
    }
    private void TryInitialFit()
    {
        // Stops permanently after a successful fit or once the user has zoomed or panned. An empty
        // plan leaves _initialFitDone false, so a later call can still fit once content exists.
        if (_initialFitDone || _userAdjustedView) return;
        if (!IsVisible || DataContext is not LoadingPlansViewModel) return;
        if (PlanCanvas.ActualWidth <= MinFitPixelExtent
            || PlanCanvas.ActualHeight <= MinFitPixelExtent)
            return;

        // FitView returns true only when there was content and the canvas was large enough; only
        // then is the initial fit marked done.
        if (FitView())
            _initialFitDone = true;
    }

    /// <summary>Called after the ViewModel has been (re)initialised — clears the
    /// manual-view flag, re-enables initial auto-fit, and attempts the fit.</summary>
    public void ResetInitialFit()
    {
        // Clears both flags before the attempt so a fresh view model gets an automatic fit even if
        // the user had moved the previous view.
        _initialFitDone = false;
        _userAdjustedView = false;
        TryInitialFit();
    }
    /// <summary>Releases the ViewModel event subscriptions.</summary>
    public void Teardown()
    {
        // Repeated calls do nothing after the first. The current view model is unwired so it no
        // longer redraws or refits this view.
        if (_torn) return; _torn = true;
        if (_wiredVm != null)
        {
            UnwireViewModel(_wiredVm);
            _wiredVm = null;
        }
    }

    private bool _torn;
    // ── ViewModel wiring ──────────────────────────────────────────────────────
    private LoadingPlansViewModel? _wiredVm;

    private void WireViewModel()
    {
        var vm = DataContext as LoadingPlansViewModel;
        // Rebinding the same view model is a no-op. Without this check, DrawPlan and
        // FitViewHandler would be subscribed twice and run twice per event.
        if (ReferenceEquals(vm, _wiredVm)) return;

        // The previous view model is unwired first so it can no longer redraw or refit this view.
        if (_wiredVm is not null)
        {
            UnwireViewModel(_wiredVm);
        }

        // Recorded even when null, so switching back to a view model later counts as a change and
        // gets wired.
        _wiredVm = vm;

        if (vm is null) return;
        vm.ViewChanged      += DrawPlan;
        vm.FitViewRequested += FitViewHandler;
    }

    private void UnwireViewModel(LoadingPlansViewModel vm)
    {
        vm.ViewChanged      -= DrawPlan;
        vm.FitViewRequested -= FitViewHandler;
    }

    /// <summary>
    /// Adapts FitView to a parameterless handler and drops its result, so a requested fit on an
    /// empty plan still recentres on the default window.
    /// </summary>
    private void FitViewHandler() => FitView();

    // ── Coordinate helpers ────────────────────────────────────────────────────

    /// <summary>World (metres) → screen (pixels).</summary>
    private System.Windows.Point WorldToScreen(double wx, double wy)
        => _viewMatrix.Transform(new System.Windows.Point(wx, wy));

    /// <summary>Screen (pixels) → World (metres).</summary>
    private System.Windows.Point ScreenToWorld(double sx, double sy)
    {
        // Matrix is a struct, so inverting this local copy leaves _viewMatrix untouched. The
        // matrices built here have non-zero scale on both axes, so an inverse exists.
        var inv = _viewMatrix;
        inv.Invert();
        return inv.Transform(new System.Windows.Point(sx, sy));
    }

    // -- Fit-to-view ----------------------------------------------------------

    // Minimum extent (metres) for an axis to count as real content bounds.
    private const double MinFitWorldExtent = 1.0;
    // Span (metres) of the centered window used for an axis without real extent.
    private const double DefaultFitWorldSpan = 10.0;
    // Minimum on-screen width/height (pixels) on EACH axis before any fit is
    // applied.
    private const double MinFitPixelExtent = 140.0;

    /// <summary>
    /// Resolves one axis of the fit extent: real content bounds when the axis has
    /// enough span, otherwise a centered window of <paramref name="minSpan"/>. The SAME
    /// value produces both the world origin offset and the scale denominator.
    /// </summary>
    private static (double min, double max) ResolveFitAxis(bool hasContent, double min, double max, double minSpan)
    {
        // Example: a single grid at 5 m gives min = max = 5, which is below MinFitWorldExtent, so
        // the axis becomes the centred window 0 to 10 m. With no content on the axis, it becomes
        // -5 to 5 m around the origin.
        if (hasContent && max - min >= MinFitWorldExtent)
            return (min, max);
        var center = hasContent ? (min + max) / 2d : 0d;
        return (center - minSpan / 2d, center + minSpan / 2d);
    }

    private bool FitView()
    {
        if (DataContext is not LoadingPlansViewModel vm) return false;

        // Grids, active slabs and line loads all widen one bounding box. The two axes are tracked
        // separately because grids alone may supply only one of them.
        var acc = new BoundsAccumulator();
        AddGridBounds(vm, acc);
        AddActiveContentBounds(vm, acc);
        var hasContent = acc.HasValue;

        // The fit is applied even with no content, showing the default window around the origin.
        // FitView then reports false, so TryInitialFit keeps trying later.
        var fitted = ApplyFitBounds(acc);
        if (fitted)
        {
            // Each fit becomes the new 100 % baseline for the wheel-zoom percentage.
            _zoomPercent = 100.0;
            UpdateStatusBar();
        }

        return hasContent && fitted;
    }

    private bool ApplyFitBounds(BoundsAccumulator acc)
    {
        var cw = PlanCanvas.ActualWidth;
        var ch = PlanCanvas.ActualHeight;
        // Reject on EITHER axis being too small.
        if (cw <= MinFitPixelExtent || ch <= MinFitPixelExtent)
            return false;

        // An axis with too little extent falls back to a 10 m window, so extentX and extentY are
        // at least 1 m and the divisions below are never by zero.
        var (minX, maxX) = ResolveFitAxis(acc.HasX, acc.MinX, acc.MaxX, DefaultFitWorldSpan);
        var (minY, maxY) = ResolveFitAxis(acc.HasY, acc.MinY, acc.MaxY, DefaultFitWorldSpan);

        // Example: a 1000 x 600 canvas with content over X 0–20 m and Y 0–10 m gives min(860/20,
        // 460/10) = 43 px/m. Times 0.88 this is 37.84 px/m, so the reserved 140 px and the factor
        // leave a margin around the content.
        var extentX = maxX - minX;
        var extentY = maxY - minY;
        // Both axes participate so the scale is bounded by width and height.
        var scale = Math.Min((cw - 140) / extentX, (ch - 140) / extentY) * 0.88;

        // Centring for the example: tx = 500 − 10 × 37.84 = 121.6 and ty = 300 + 5 × 37.84 =
        // 489.2, which puts the world centre (10, 5) at the canvas centre.
        var cx = (minX + maxX) / 2.0;
        var cy = (minY + maxY) / 2.0;
        var tx = cw / 2.0 - cx * scale;
        var ty = ch / 2.0 + cy * scale;

        // The negative M22 flips Y so world Y grows upward on screen: world Y 10 lands at 489.2 −
        // 378.4 = 110.8 px. No rotation or shear is introduced, and the grid drawing relies on
        // this when it reads M11, M22 and the offsets directly.
        _viewMatrix = new System.Windows.Media.Matrix(scale, 0, 0, -scale, tx, ty);
        DrawPlan();
        return true;
    }

    // AddGridBounds uses Y grid positions for X (vertical) lines and X grid
    // positions for Y (horizontal) lines.
    private static void AddGridBounds(LoadingPlansViewModel vm, BoundsAccumulator acc)
    {
        // YGrids supply X values and XGrids supply Y values. This matches DrawGridLines, where a
        // YGrid is a vertical line at x = Position and an XGrid is a horizontal line at y =
        // Position.
        foreach (var g in vm.YGrids) acc.AddX(g.Position);
        foreach (var g in vm.XGrids) acc.AddY(g.Position);
    }

    private static void AddActiveContentBounds(LoadingPlansViewModel vm, BoundsAccumulator acc)
    {
        // Slab points are metres; line-load endpoints likewise. Both are included
        // so the initial Fit spans grids AND plan content.
        foreach (var slab in vm.ActiveSlabs)
            foreach (var p in slab.Geometry.Points)
                acc.Add(p.X, p.Y);

        // Both endpoints are added, so a load reaching past the slabs still falls inside the fit.
        foreach (var pl in vm.ActiveLineLoadPlacements)
        {
            acc.Add(pl.StartX, pl.StartY);
            acc.Add(pl.EndX, pl.EndY);
        }
    }

    /// <summary>
    /// Starts with min above max on each axis, so HasX and HasY stay false until a value is added
    /// on that axis. Grids on only one axis therefore leave the other axis empty.
    /// </summary>
    private sealed class BoundsAccumulator
    {
        public double MinX = double.MaxValue;
        public double MinY = double.MaxValue;
        public double MaxX = double.MinValue;
        public double MaxY = double.MinValue;

        public bool HasX => MaxX >= MinX;
        public bool HasY => MaxY >= MinY;
        public bool HasValue => HasX || HasY;

        public void Add(double x, double y)
        {
            AddX(x);
            AddY(y);
        }

        public void AddX(double x)
        {
            // The first value sets both min and max, giving a present extent of zero width.
            if (x < MinX) MinX = x;
            if (x > MaxX) MaxX = x;
        }

        public void AddY(double y)
        {
            if (y < MinY) MinY = y;
            if (y > MaxY) MaxY = y;
        }
    }

    private void DrawPlan()
    {
        if (DataContext is not LoadingPlansViewModel vm) return;

        var cw = PlanCanvas.ActualWidth;
        var ch = PlanCanvas.ActualHeight;
        // A zero-size canvas, before layout or while collapsed, has nothing to draw into.
        if (cw <= 0 || ch <= 0) return;

        // Every shape is rebuilt from scratch on each call, including every mouse move while
        // panning or drafting. Children added later paint above earlier ones, so this call order
        // is the layer order, with line loads and the preview on top.
        PlanCanvas.Children.Clear();
        DrawDraftBackground(cw, ch);

        if (vm.ShowGrids)    DrawGridLines(vm, cw, ch);
        if (vm.ShowSlabs)    DrawSlabsByUsage(vm);
        if (vm.ShowOpenings) DrawContextOpenings(vm);
        if (vm.ShowColumns)  DrawContextColumns(vm);
        if (vm.ShowBeams)    DrawContextBeams(vm);
        if (vm.ShowWalls)    DrawContextWalls(vm);
        if (vm.ShowFoundations) DrawContextFoundations(vm);
        if (vm.ShowRetainingWalls) DrawContextRetainingWalls(vm);
        DrawLineLoadPlacements(vm);

        if (_isDrawingLineLoad)
            DrawLineLoadPlacementPreview();

        UpdateStatusBar();
    }
    // ── Status bar ────────────────────────────────────────────────────────────

    /// <summary>
    /// Updates the bottom status bar text fields with the current tool, zoom
    /// percentage, and hover world coordinates (X / Y in metres).
    /// </summary>
    private void UpdateStatusBar()
    {
        var vm = DataContext as LoadingPlansViewModel;
        // Shows Select when no view model is bound.
        StatusToolText.Text    = $"Tool: {vm?.ActiveTool.ToString() ?? "Select"}";
        // Rounded to whole percent. After two zoom-in notches the value is 100 × 1.15² = 132.25,
        // shown as 132%.
        StatusZoomText.Text    = $"Zoom: {_zoomPercent:F0}%";
        StatusCoordsText.Text  = $"X: {_hoverWorldPoint.X:F2} m   Y: {_hoverWorldPoint.Y:F2} m";
    }

    // ── Draft grid background ─────────────────────────────────────────────────
    private void DrawDraftBackground(double w, double h)
    {
        // A 1.2 px dot tiled every 40 px in absolute canvas units, so the dot pattern stays fixed
        // on screen while the plan pans and zooms beneath it.
        var pattern = new EllipseGeometry(new System.Windows.Point(0, 0), 1.2, 1.2);
        var brush = new DrawingBrush(new GeometryDrawing(
            new SolidColorBrush(Color.FromArgb(18, 43, 156, 255)), null, pattern))
        {
            TileMode = TileMode.Tile,
            Viewport = new Rect(0, 0, 40, 40),
            ViewportUnits = BrushMappingMode.Absolute,
            Stretch = Stretch.None
        };

        // Covers exactly the canvas size passed in and ignores hit testing, so clicks pass through
        // to the canvas handlers.
        var rect = new Rectangle
        {
            Width = w,
            Height = h,
            Fill = brush,
            IsHitTestVisible = false
        };

        Canvas.SetLeft(rect, 0);
        Canvas.SetTop(rect, 0);
        PlanCanvas.Children.Add(rect);
    }

    // ── Grid lines ────────────────────────────────────────────────────────────
    private void DrawGridLines(LoadingPlansViewModel vm, double w, double h)
    {
        var gridBrush   = new SolidColorBrush(Color.FromArgb(125, 43, 156, 255));
        var bubbleFill  = new SolidColorBrush(Color.FromRgb(14, 30, 48));
        var bubbleStroke= new SolidColorBrush(Color.FromArgb(125, 43, 156, 255));
        var bubbleText  = new SolidColorBrush(Color.FromRgb(184, 196, 208));

        // Grid extent with a 2 m margin (metres)
        var minY = vm.YGrids.Count > 0 ? vm.YGrids.Min(g => g.Position) - 2 : -2;
        var maxY = vm.YGrids.Count > 0 ? vm.YGrids.Max(g => g.Position) + 2 : 2;
        var minX = vm.XGrids.Count > 0 ? vm.XGrids.Min(g => g.Position) - 2 : -2;
        var maxX = vm.XGrids.Count > 0 ? vm.XGrids.Max(g => g.Position) + 2 : 2;

        // Lines run 2 m beyond the outermost grid of the other family, or from −2 to 2 m when that
        // family is empty. With no rotation, a world x maps to M11·x + OffsetX and a world y to
        // M22·y + OffsetY; because M22 is negative, sy0 (from maxX) is the top end and sy1 the
        // bottom.
        var sx0 = _viewMatrix.M11 * minY + _viewMatrix.OffsetX;
        var sx1 = _viewMatrix.M11 * maxY + _viewMatrix.OffsetX;
        var sy0 = _viewMatrix.M22 * maxX + _viewMatrix.OffsetY;
        var sy1 = _viewMatrix.M22 * minX + _viewMatrix.OffsetY;

        const double BubbleR = 9.0;
        // Lines more than three bubble radii (27 px) outside the canvas are skipped. A line just
        // off-screen is still drawn, so its bubbles near the edge remain.
        const double CullMargin = BubbleR * 3;

        // Each XGrid is a horizontal dashed line at y = Position, with a labelled bubble beyond
        // each end.
        foreach (var g in vm.XGrids)
        {
            var sy = _viewMatrix.M22 * g.Position + _viewMatrix.OffsetY;
            if (sy < -CullMargin || sy > h + CullMargin) continue;
            PlanCanvas.Children.Add(new Line
            {
                X1 = sx0, Y1 = sy, X2 = sx1, Y2 = sy,
                Stroke = gridBrush, StrokeThickness = 1.2,
                StrokeDashArray = new DoubleCollection { 8, 5 },
                IsHitTestVisible = false
            });
            // Each bubble's centre is one radius plus one pixel past the line end, so the circle
            // lies wholly outside the line's span.
            AddGridBubble(g.GridId, sx0 - BubbleR - 1, sy, BubbleR, bubbleFill, bubbleStroke, bubbleText);
            AddGridBubble(g.GridId, sx1 + BubbleR + 1, sy, BubbleR, bubbleFill, bubbleStroke, bubbleText);
        }

        // Each YGrid is a vertical dashed line at x = Position, with bubbles below sy1 and above
        // sy0.
        foreach (var g in vm.YGrids)
        {
            var sx = _viewMatrix.M11 * g.Position + _viewMatrix.OffsetX;
            if (sx < -CullMargin || sx > w + CullMargin) continue;
            PlanCanvas.Children.Add(new Line
            {
                X1 = sx, Y1 = sy0, X2 = sx, Y2 = sy1,
                Stroke = gridBrush, StrokeThickness = 1.2,
                StrokeDashArray = new DoubleCollection { 8, 5 },
                IsHitTestVisible = false
            });
            AddGridBubble(g.GridId, sx, sy1 + BubbleR + 1, BubbleR, bubbleFill, bubbleStroke, bubbleText);
            AddGridBubble(g.GridId, sx, sy0 - BubbleR - 1, BubbleR, bubbleFill, bubbleStroke, bubbleText);
        }
    }

    private void AddGridBubble(string id, double cx, double cy, double r,
        System.Windows.Media.Brush fill, System.Windows.Media.Brush stroke, System.Windows.Media.Brush textBrush)
    {
        var ellipse = new Ellipse
        {
            Width = r * 2, Height = r * 2,
            Fill = fill, Stroke = stroke, StrokeThickness = 1.0,
            IsHitTestVisible = false
        };
        Canvas.SetLeft(ellipse, cx - r);
        Canvas.SetTop(ellipse, cy - r);
        PlanCanvas.Children.Add(ellipse);

        var lbl = new TextBlock
        {
            Text = id, Foreground = textBrush,
            FontSize = 9, FontWeight = FontWeights.Bold, IsHitTestVisible = false
        };
        // Measuring with unlimited space gives the text's DesiredSize before layout, so the label
        // can be centred on the bubble immediately.
        lbl.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
        Canvas.SetLeft(lbl, cx - lbl.DesiredSize.Width / 2);
        Canvas.SetTop(lbl, cy - lbl.DesiredSize.Height / 2);
        PlanCanvas.Children.Add(lbl);
    }

    // ── Plan content ──────────────────────────────────────────────────────────

    private void DrawSlabsByUsage(LoadingPlansViewModel vm)
    {
        var slabs = vm.ActiveSlabs;
        // Null when no slab is selected.
        var selectedId = vm.SelectedSlab?.Identity.InternalId;

        foreach (var slab in slabs)
        {
            // Fewer than three points cannot enclose an area, so such slabs are not drawn here and
            // HitTestSlab skips them too.
            if (slab.Geometry.Points.Count < 3) continue;
            var isSelected = slab.Identity.InternalId == selectedId;

            // Blank or whitespace usage names share the Unassigned colour.
            var color = LoadingPlansViewModel.GetUsageColor(
                string.IsNullOrWhiteSpace(slab.Geometry.UsageName) ? "Unassigned" : slab.Geometry.UsageName);

            var screenPts = new PointCollection(
                slab.Geometry.Points.Select(p => WorldToScreen(p.X, p.Y)));
            // A selected slab gets a stronger fill (alpha 90 instead of 55), a gold outline and a
            // thicker stroke, while keeping its usage colour in the fill.
            var fill = new SolidColorBrush(Color.FromArgb(isSelected ? (byte)90 : (byte)55, color.R, color.G, color.B));
            var stroke = new SolidColorBrush(isSelected ? Colors.Gold : color);
            var polygon = new Polygon
            {
                Points = screenPts,
                Fill = fill,
                Stroke = stroke,
                StrokeThickness = isSelected ? 2.0 : 1.5
            };
            PlanCanvas.Children.Add(polygon);

            // Label centroid
            if (slab.Geometry.Points.Count > 0)
            {
                // The label anchor is the average of the screen vertices, not the area centroid,
                // so on irregular outlines it can sit off-centre. It is then shifted by a fixed 24
                // px left and 5 px up.
                var cx = screenPts.Average(p => p.X);
                var cy = screenPts.Average(p => p.Y);
                var usageLabel = string.IsNullOrWhiteSpace(slab.Geometry.UsageName)
                    ? "—"
                    : slab.Geometry.UsageName;
                // Example: usage Office with ThicknessMm 200 reads "Office 200". A zero or
                // negative thickness drops the number.
                var thicknessLabel = slab.Geometry.ThicknessMm > 0
                    ? $" {slab.Geometry.ThicknessMm:F0}"
                    : "";
                var lbl = new TextBlock
                {
                    Text = usageLabel + thicknessLabel,
                    FontSize = 8,
                    Foreground = new SolidColorBrush(Color.FromArgb(200, 224, 234, 244))
                };

                Canvas.SetLeft(lbl, cx - 24);
                Canvas.SetTop(lbl, cy - 5);
                PlanCanvas.Children.Add(lbl);
            }
        }
    }

    private void DrawContextOpenings(LoadingPlansViewModel vm)
    {
        // With no active level, an empty name is passed to the eligibility check.
        var levelName = vm.ActiveLevel?.Name ?? "";
        // Only openings eligible for the active level are drawn.
        var openings = LoadingPlansLevelVisibility.GetAllOpeningsDistinct(vm.OpeningsByLevel)
            .Where(o => LoadingPlansLevelVisibility.IsOpeningEligibleForLevel(o, levelName, vm.Levels))
            .ToList();
        if (openings.Count == 0) return;

        // Dashed outline with a light wash and crossed diagonals.
        var strokeColor = PaletteRgb("Structural.Opening", Color.FromRgb(224, 92, 92)); // #E05C5C
        var strokeBrush = new SolidColorBrush(Color.FromArgb(220, strokeColor.R, strokeColor.G, strokeColor.B));
        var fillBrush   = new SolidColorBrush(Color.FromArgb(30, strokeColor.R, strokeColor.G, strokeColor.B));
        var diagBrush   = new SolidColorBrush(Color.FromArgb(180, 255, 160, 160));

        foreach (var opening in openings)
        {
            // Outlines need at least two points; the polygon and the crossing lines below use them
            // as given.
            if (opening.Points.Count < 2) continue;
            var screenPts = new PointCollection(
                opening.Points.Select(p => WorldToScreen(p.X, p.Y)));
            PlanCanvas.Children.Add(new Polygon
            {
                Points = screenPts,
                Fill = fillBrush,
                Stroke = strokeBrush,
                StrokeThickness = 1.5,
                StrokeDashArray = new DoubleCollection { 5, 3 },
                IsHitTestVisible = false
            });

            // The cross spans the opening's screen bounding box, so on non-rectangular openings it
            // can extend past the outline.
            var minX = screenPts.Min(p => p.X);
            var maxX = screenPts.Max(p => p.X);
            var minY = screenPts.Min(p => p.Y);
            var maxY = screenPts.Max(p => p.Y);
            PlanCanvas.Children.Add(new Line
            {
                X1 = minX, Y1 = minY,
                X2 = maxX, Y2 = maxY,
                Stroke = diagBrush,
                StrokeThickness = 1.0,
                IsHitTestVisible = false
            });
            PlanCanvas.Children.Add(new Line
            {
                X1 = maxX, Y1 = minY,
                X2 = minX, Y2 = maxY,
                Stroke = diagBrush,
                StrokeThickness = 1.0,
                IsHitTestVisible = false
            });
        }
    }

    private void DrawContextColumns(LoadingPlansViewModel vm)
    {
        var gold      = PaletteRgb("Structural.Column", Color.FromRgb(0xFF, 0xD7, 0x00));
        var fillBrush = new SolidColorBrush(Color.FromArgb(35, gold.R, gold.G, gold.B));
        var strokeBrush = new SolidColorBrush(Color.FromArgb(70, gold.R, gold.G, gold.B));

        // Pixels per world metre, read from M11 because the view matrix carries no rotation.
        var scale = Math.Abs(_viewMatrix.M11);

        // Columns from every level are considered, and the visibility helper decides which show on
        // the active level. Beams and foundations, by contrast, are looked up only under the
        // active level's name.
        foreach (var kv in vm.ColumnsByLevel)
            foreach (var col in kv.Value)
            {
                if (!LoadingPlansLevelVisibility.IsColumnVisibleOnLevel(col, vm.ActiveLevel, vm.Levels))
                    continue;

                if (col.Geometry.Shape == ColumnShape.Circular)
                {
                    // Converts the diameter in millimetres to a radius in metres: 400 mm gives 0.2
                    // m, which at 40 px/m is an 8 px radius. A zero or negative diameter is
                    // skipped.
                    var radiusM = col.Geometry.DiameterMm / 2000.0;
                    if (radiusM <= 0) continue;
                    var radiusPx = radiusM * scale;
                    var center   = WorldToScreen(col.Geometry.X, col.Geometry.Y);

                    var ellipse = new Ellipse
                    {
                        Width           = radiusPx * 2,
                        Height          = radiusPx * 2,
                        Fill            = fillBrush,
                        Stroke          = strokeBrush,
                        StrokeThickness = 0.8
                    };
                    Canvas.SetLeft(ellipse, center.X - radiusPx);
                    Canvas.SetTop(ellipse,  center.Y - radiusPx);
                    PlanCanvas.Children.Add(ellipse);
                }
                else
                {
                    var widthMm = col.Geometry.WidthMm;
                    var depthMm = col.Geometry.DepthMm;
                    if (widthMm <= 0 || depthMm <= 0) continue;

                    // Corners are built around the origin from the millimetre dimensions and the
                    // rotation. Each offset is then multiplied by the pixel scale and added to the
                    // column's screen centre, with Y added as is rather than passed through the
                    // flipped matrix.
                    var corners = WallShapeFactory.RotatedRectCorners(0, 0, widthMm, depthMm, col.Geometry.RotationAngleDegrees);

                    var center = WorldToScreen(col.Geometry.X, col.Geometry.Y);
                    var poly   = new Polygon { Fill = fillBrush, Stroke = strokeBrush, StrokeThickness = 0.8 };
                    foreach (var corner in corners)
                    {
                        poly.Points.Add(new System.Windows.Point(center.X + corner.X * scale, center.Y + corner.Y * scale));
                    }
                    PlanCanvas.Children.Add(poly);
                }
            }
    }

    private void DrawContextWalls(LoadingPlansViewModel vm)
    {
        var blue = PaletteRgb("Structural.Wall", Color.FromRgb(0x90, 0xA0, 0xC0));
        var strokeBrush = new SolidColorBrush(Color.FromArgb(90, blue.R, blue.G, blue.B));
        var scale = Math.Abs(_viewMatrix.M11);
        foreach (var kv in vm.WallsByLevel)
            foreach (var wall in kv.Value)
            {
                if (!LoadingPlansLevelVisibility.IsWallVisibleOnLevel(wall, vm.ActiveLevel, vm.Levels))
                    continue;

                var start = WorldToScreen(wall.StartX, wall.StartY);
                var end = WorldToScreen(wall.EndX, wall.EndY);
                // Converts millimetres to pixels with a 1.5 px floor: 200 mm at 40 px/m is 8 px,
                // but at 5 px/m it would be 1 px and is raised to 1.5.
                var widthPx = Math.Max(1.5, wall.ThicknessMm / 1000.0 * scale);
                // Square caps extend each end by half the thickness, so segments that share an
                // endpoint overlap there.
                PlanCanvas.Children.Add(new Line
                {
                    X1 = start.X,
                    Y1 = start.Y,
                    X2 = end.X,
                    Y2 = end.Y,
                    Stroke = strokeBrush,
                    StrokeThickness = widthPx,
                    StrokeStartLineCap = PenLineCap.Square,
                    StrokeEndLineCap = PenLineCap.Square,
                    IsHitTestVisible = false
                });
            }
    }

    private void DrawContextRetainingWalls(LoadingPlansViewModel vm)
    {
        // Contextual, non-selectable stroke overlay like walls.
        var green = PaletteRgb("Structural.RetainingWall", Color.FromRgb(0x60, 0xB0, 0x80));
        var strokeBrush = new SolidColorBrush(Color.FromArgb(70, green.R, green.G, green.B));
        var scale = Math.Abs(_viewMatrix.M11);
        foreach (var kv in vm.RetainingWallsByLevel)
            foreach (var wall in kv.Value)
            {
                if (!LoadingPlansLevelVisibility.IsRetainingWallVisibleOnLevel(wall, vm.ActiveLevel, vm.Levels))
                    continue;

                var start = WorldToScreen(wall.StartX, wall.StartY);
                var end = WorldToScreen(wall.EndX, wall.EndY);
                // Same width conversion and floor as walls, but with the default caps, so ends
                // stop exactly at the endpoints.
                var widthPx = Math.Max(1.5, wall.ThicknessMm / 1000.0 * scale);
                PlanCanvas.Children.Add(new Line
                {
                    X1 = start.X,
                    Y1 = start.Y,
                    X2 = end.X,
                    Y2 = end.Y,
                    Stroke = strokeBrush,
                    StrokeThickness = widthPx,
                    IsHitTestVisible = false
                });
            }
    }

    private void DrawContextBeams(LoadingPlansViewModel vm)
    {
        var levelName = vm.ActiveLevel?.Name ?? "";
        // Only beams stored under the active level's exact name are drawn; if there is no entry
        // for that name, nothing is drawn.
        if (!vm.BeamsByLevel.TryGetValue(levelName, out var beams))
            return;

        var orange = PaletteRgb("Structural.Beam", Color.FromRgb(0xFF, 0x8C, 0x00));
        var strokeBrush = new SolidColorBrush(Color.FromArgb(90, orange.R, orange.G, orange.B));
        var scale = Math.Abs(_viewMatrix.M11);
        foreach (var beam in beams)
        {
            var start = WorldToScreen(beam.Geometry.StartX, beam.Geometry.StartY);
            var end = WorldToScreen(beam.Geometry.EndX, beam.Geometry.EndY);
            // Beam width uses the same millimetre-to-pixel conversion and 1.5 px floor as walls.
            var widthPx = Math.Max(1.5, beam.Geometry.WidthMm / 1000.0 * scale);
            PlanCanvas.Children.Add(new Line
            {
                X1 = start.X,
                Y1 = start.Y,
                X2 = end.X,
                Y2 = end.Y,
                Stroke = strokeBrush,
                StrokeThickness = widthPx,
                StrokeStartLineCap = PenLineCap.Square,
                StrokeEndLineCap = PenLineCap.Square,
                IsHitTestVisible = false
            });
        }
    }

    private void DrawContextFoundations(LoadingPlansViewModel vm)
    {
        var levelName = vm.ActiveLevel?.Name ?? "";
        if (!vm.FoundationsByLevel.TryGetValue(levelName, out var foundations))
            return;

        var brown = PaletteRgb("Structural.Foundation", Color.FromRgb(0x8B, 0x4F, 0x13));
        var strokeBrush = new SolidColorBrush(Color.FromArgb(90, brown.R, brown.G, brown.B));
        var fillBrush = new SolidColorBrush(Color.FromArgb(25, brown.R, brown.G, brown.B));
        var scale = Math.Abs(_viewMatrix.M11);
        foreach (var f in foundations)
        {
            // Foundations that fail the scope check are skipped entirely.
            if (!LoadingPlansLevelVisibility.IsFoundationInRev01Scope(f))
                continue;

            // Strip footings draw as thick lines. Rafts draw as their polygon, or as the
            // X1/Y1–X2/Y2 rectangle when they have fewer than three polygon points. Every other
            // type draws as that rectangle.
            switch (f.FoundationType)
            {
                case FoundationType.StripFooting:
                    {
                        var start = WorldToScreen(f.X1, f.Y1);
                        var end = WorldToScreen(f.X2, f.Y2);
                        var widthPx = Math.Max(1.5, f.ThicknessMm / 1000.0 * scale);
                        PlanCanvas.Children.Add(new Line
                        {
                            X1 = start.X,
                            Y1 = start.Y,
                            X2 = end.X,
                            Y2 = end.Y,
                            Stroke = strokeBrush,
                            StrokeThickness = widthPx,
                            StrokeStartLineCap = PenLineCap.Square,
                            StrokeEndLineCap = PenLineCap.Square,
                            IsHitTestVisible = false
                        });
                    }
                    break;
                case FoundationType.Raft:
                    {
                        var pts = f.PolygonPoints.Count >= 3
                            ? new PointCollection(f.PolygonPoints.Select(p => WorldToScreen(p.X, p.Y)))
                            : RectPoints(f.X1, f.Y1, f.X2, f.Y2);
                        PlanCanvas.Children.Add(new Polygon
                        {
                            Points = pts,
                            Fill = fillBrush,
                            Stroke = strokeBrush,
                            StrokeThickness = 1.0,
                            IsHitTestVisible = false
                        });
                    }
                    break;
                default:
                    {
                        var pts = RectPoints(f.X1, f.Y1, f.X2, f.Y2);
                        PlanCanvas.Children.Add(new Polygon
                        {
                            Points = pts,
                            Fill = fillBrush,
                            Stroke = strokeBrush,
                            StrokeThickness = 1.0,
                            IsHitTestVisible = false
                        });
                    }
                    break;
            }
        }
    }

    private PointCollection RectPoints(double ax, double ay, double bx, double by)
    {
        // Normalising the corners makes the result independent of which diagonal pair is given:
        // (5, 2) and (1, 8) give the same rectangle as (1, 2) and (5, 8).
        var minX = Math.Min(ax, bx);
        var maxX = Math.Max(ax, bx);
        var minY = Math.Min(ay, by);
        var maxY = Math.Max(ay, by);
        return new PointCollection(new[]
        {
            WorldToScreen(minX, minY), WorldToScreen(maxX, minY),
            WorldToScreen(maxX, maxY), WorldToScreen(minX, maxY)
        });
    }

    private void DrawLineLoadPlacements(LoadingPlansViewModel vm)
    {
        var levelName = vm.ActiveLevel?.Name ?? "";
        // Only placements under the active level's name are drawn.
        if (!vm.LineLoadPlacementsByLevel.TryGetValue(levelName, out var placements))
            return;

        var orangeBrush = new SolidColorBrush(Color.FromArgb(220, 255, 128, 32));
        foreach (var pl in placements)
        {
            var isSel = pl.Id == _selectedLineLoadId;
            var start = WorldToScreen(pl.StartX, pl.StartY);
            var end   = WorldToScreen(pl.EndX, pl.EndY);
            PlanCanvas.Children.Add(new Line
            {
                X1 = start.X, Y1 = start.Y, X2 = end.X, Y2 = end.Y,
                Stroke = isSel ? Brushes.Gold : orangeBrush,
                StrokeThickness = isSel ? 2.5 : 2.0,
                StrokeStartLineCap = PenLineCap.Round,
                StrokeEndLineCap = PenLineCap.Round
            });

            // The definition name is placed beside the segment's screen midpoint, 4 px right and 8
            // px up.
            var midX = (start.X + end.X) / 2.0;
            var midY = (start.Y + end.Y) / 2.0;
            var lbl = new TextBlock
            {
                Text = pl.LineLoadDefinitionName,
                FontSize = 9,
                Foreground = new SolidColorBrush(Color.FromArgb(200, 255, 192, 112))
            };
            Canvas.SetLeft(lbl, midX + 4);
            Canvas.SetTop(lbl, midY - 8);
            PlanCanvas.Children.Add(lbl);
        }
    }

    private void DrawLineLoadPlacementPreview()
    {
        // Runs from the fixed start to the latest snapped cursor point and is drawn only while
        // drafting.
        var a = WorldToScreen(_lineLoadStart.X, _lineLoadStart.Y);
        var b = WorldToScreen(_mouseWorldPos.X, _mouseWorldPos.Y);
        PlanCanvas.Children.Add(new Line
        {
            X1 = a.X, Y1 = a.Y, X2 = b.X, Y2 = b.Y,
            Stroke = new SolidColorBrush(Color.FromArgb(160, 255, 128, 32)),
            StrokeThickness = 1.5,
            StrokeDashArray = new DoubleCollection { 6, 4 }
        });
    }

    // ── Hit testing ───────────────────────────────────────────────────────────
    private SlabElement? HitTestSlab(System.Windows.Point worldPt, LoadingPlansViewModel vm)
    {
        // Searches in reverse draw order, so where slabs overlap the one painted last, which is on
        // top, wins.
        foreach (var slab in vm.ActiveSlabs.AsEnumerable().Reverse())
            if (slab.Geometry.Points.Count >= 3 && PointInPolygon(worldPt, slab.Geometry.Points))
                return slab;
        return null;
    }

    private LineLoadPlacement? HitTestLineLoadPlacement(System.Windows.Point world, LoadingPlansViewModel vm)
    {
        var levelName = vm.ActiveLevel?.Name ?? "";
        if (!vm.LineLoadPlacementsByLevel.TryGetValue(levelName, out var placements))
            return null;
        var scale = Math.Abs(_viewMatrix.M11);
        // Converts an 8 px pick radius to metres: at 40 px/m the threshold is 0.2 m. The first
        // placement in range is returned, not the nearest.
        var thresh = 8.0 / scale;
        foreach (var pl in placements)
            if (DistanceToSegment(world, pl.StartX, pl.StartY, pl.EndX, pl.EndY) <= thresh)
                return pl;
        return null;
    }

    private static double DistanceToSegment(System.Windows.Point p,
        double x1, double y1, double x2, double y2)
    {
        var dx = x2 - x1; var dy = y2 - y1;
        // A zero-length segment reduces to the distance from its single point, which avoids
        // dividing by zero below.
        if (dx == 0 && dy == 0)
            return Math.Sqrt((p.X - x1) * (p.X - x1) + (p.Y - y1) * (p.Y - y1));
        // t is p's projection onto the segment, clamped to 0..1 so points beyond an end measure to
        // that end. Example: for segment (0,0)–(10,0), p (5,3) gives t 0.5 and distance 3; p
        // (−4,3) clamps to t 0 and gives distance 5.
        var t = Math.Max(0, Math.Min(1, ((p.X - x1) * dx + (p.Y - y1) * dy) / (dx * dx + dy * dy)));
        var projX = x1 + t * dx; var projY = y1 + t * dy;
        return Math.Sqrt((p.X - projX) * (p.X - projX) + (p.Y - projY) * (p.Y - projY));
    }

    private static bool PointInPolygon(System.Windows.Point pt, IReadOnlyList<BuilderPoint> pts)
    {
        // Even-odd ray casting: each edge crossed by a horizontal ray running right from pt flips
        // inside.
        var inside = false;
        int n = pts.Count, j = n - 1;
        for (int i = 0; i < n; j = i++)
        {
            var pi = pts[i]; var pj = pts[j];
            // The first test passes only when the edge straddles pt.Y, so pj.Y − pi.Y is non-zero
            // in the division, and horizontal edges never count.
            if ((pi.Y > pt.Y) != (pj.Y > pt.Y) &&
                pt.X < (pj.X - pi.X) * (pt.Y - pi.Y) / (pj.Y - pi.Y) + pi.X)
                inside = !inside;
        }
        return inside;
    }

    // ── Snapping ──────────────────────────────────────────────────────────────

    /// <summary>
    /// Snaps a world point to a grid intersection, a column centre on the active
    /// level, or a placed line-load endpoint when within SnapTolerancePx / scale.
    /// Returns the original point unchanged when nothing is in range.
    /// </summary>
    private System.Windows.Point TrySnapLoadingPlan(System.Windows.Point world, LoadingPlansViewModel vm)
    {
        double SnapTolerancePx = 10;
        var scale = Math.Abs(_viewMatrix.M11);
        // Converts 10 px to metres, so the snap reach on screen is the same at every zoom.
        var tol   = SnapTolerancePx / scale;

        // Grid intersections
        foreach (var xg in vm.XGrids)
            foreach (var yg in vm.YGrids)
            {
                // A YGrid position gives X and an XGrid position gives Y, as in AddGridBounds.
                var gp = new System.Windows.Point(yg.Position, xg.Position);
                if (Dist(world, gp) < tol) return gp;
            }

        // Column centres for the active level
        var levelName = vm.ActiveLevel?.Name ?? "";
        // Only columns stored under the active level's name are snap targets, although
        // DrawContextColumns can show columns from other levels.
        if (vm.ColumnsByLevel.TryGetValue(levelName, out var columns))
            foreach (var col in columns)
            {
                var cp = new System.Windows.Point(col.Geometry.X, col.Geometry.Y);
                if (Dist(world, cp) < tol) return cp;
            }

        // Endpoints of existing line-load placements
        if (vm.LineLoadPlacementsByLevel.TryGetValue(levelName, out var placements))
            foreach (var pl in placements)
            {
                var cp1 = new System.Windows.Point(pl.StartX, pl.StartY);
                if (Dist(world, cp1) < tol) return cp1;
                var cp2 = new System.Windows.Point(pl.EndX, pl.EndY);
                if (Dist(world, cp2) < tol) return cp2;
            }

        return world;
    }

    private static double Dist(System.Windows.Point a, System.Windows.Point b)
        => Math.Sqrt((a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y));

    // -- Placement drafting -----------------------------------------------------

    private void CommitLineLoadPlacement(BuilderPoint start, System.Windows.Point end, LoadingPlansViewModel vm)
    {
        // Discards segments shorter than 1 mm on both axes, such as a second click at the start
        // point.
        if (Math.Abs(start.X - end.X) < 0.001 && Math.Abs(start.Y - end.Y) < 0.001) return;
        // Level and definition names fall back to empty strings when none is active, and the empty
        // level name is then used as the dictionary key.
        var pl = new LineLoadPlacement
        {
            LevelName = vm.ActiveLevel?.Name ?? string.Empty,
            LineLoadDefinitionName = vm.ActiveLineLoadDefinition?.Name ?? string.Empty,
            StartX = start.X,
            StartY = start.Y,
            EndX = end.X,
            EndY = end.Y
        };
        // Creates the level's list on first use. The placement goes straight into the view model's
        // dictionary, and this method redraws the plan itself.
        if (!vm.LineLoadPlacementsByLevel.ContainsKey(pl.LevelName))
            vm.LineLoadPlacementsByLevel[pl.LevelName] = new List<LineLoadPlacement>();
        vm.LineLoadPlacementsByLevel[pl.LevelName].Add(pl);
        DrawPlan();
    }

    // ── Mouse events ──────────────────────────────────────────────────────────
    private void Window_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.Escape) return;
        // Escape is consumed only when there is a draft or a selection to cancel; otherwise the
        // event is left unhandled.
        if (!(_isDrawingLineLoad || !string.IsNullOrEmpty(_selectedLineLoadId))) return;
        // Cancelling discards only the pending segment; segments already committed in the chain
        // stay.
        _isDrawingLineLoad = false;
        _selectedLineLoadId = string.Empty;
        if (DataContext is LoadingPlansViewModel vm)
            vm.SelectedPlacement = null;
        DrawPlan();
        e.Handled = true;
    }

    private void PlanCanvas_MouseWheel(object sender, MouseWheelEventArgs e)
    {
        var pos = e.GetPosition(PlanCanvas);
        _userAdjustedView = true;
        // Each notch scales by 1.15 in or 1/1.15 out. Only the sign of Delta matters, not its
        // size.
        var factor = e.Delta > 0 ? 1.15 : 1.0 / 1.15;
        _zoomPercent *= factor;
        // ScaleAt keeps the world point under the cursor fixed on screen while zooming.
        _viewMatrix.ScaleAt(factor, factor, pos.X, pos.Y);
        DrawPlan();
    }

    private void PlanCanvas_MouseDown(object sender, MouseButtonEventArgs e)
    {
        PlanCanvas.Focus();
        if (e.ChangedButton == MouseButton.Middle)
        {
            // The middle button starts a pan and marks the view as user-adjusted so no automatic
            // fit overrides it. Capturing the mouse keeps the pan going when the cursor leaves the
            // canvas.
            _panStart = e.GetPosition(PlanCanvas);
            _isPanning = true;
            _userAdjustedView = true;
            PlanCanvas.CaptureMouse();
            PlanCanvas.Cursor = Cursors.Hand;
            e.Handled = true;
            return;
        }
        if (e.ChangedButton != MouseButton.Left) return;

        if (DataContext is not LoadingPlansViewModel vm) return;

        var canvasPt = e.GetPosition(PlanCanvas);
        var world    = ScreenToWorld(canvasPt.X, canvasPt.Y);
        // Snapping applies only to line-load drafting; the selection branch below hit-tests the
        // raw world point.
        var snapped  = TrySnapLoadingPlan(world, vm);

        if (vm.ActiveTool == LoadingTool.DrawLineLoad)
        {
            // Without an active definition the click does nothing and no draft starts.
            if (vm.ActiveLineLoadDefinition is null) return;

            if (!_isDrawingLineLoad)
            {
                _lineLoadStart = new BuilderPoint(snapped.X, snapped.Y, 0);
                _isDrawingLineLoad = true;
                _mouseWorldPos = snapped;
                DrawPlan();
            }
            else
            {
                // Each later click commits a segment from the start to the click, then starts the
                // next segment there, chaining segments until Escape.
                CommitLineLoadPlacement(_lineLoadStart, snapped, vm);
                _lineLoadStart = new BuilderPoint(snapped.X, snapped.Y, 0);
            }
            e.Handled = true;
            return;
        }

        if (vm.ActiveTool == LoadingTool.Select)
        {
            // Line loads take precedence over slabs under the same click.
            var pl = HitTestLineLoadPlacement(new System.Windows.Point(world.X, world.Y), vm);
            if (pl is not null)
            {
                _selectedLineLoadId = pl.Id;
                vm.SelectedPlacement = pl;
                vm.SelectedSlab = null;
                DrawPlan();
                e.Handled = true;
                return;
            }
            // A click that misses every line load clears that selection and selects the slab
            // underneath, or clears the slab selection when there is none.
            _selectedLineLoadId = string.Empty;
            vm.SelectedPlacement = null;

            var slab = HitTestSlab(new System.Windows.Point(world.X, world.Y), vm);
            vm.SelectedSlab = slab;
            DrawPlan();
            e.Handled = true;
        }
        // Other tools: no-op.
    }

    private void PlanCanvas_MouseMove(object sender, MouseEventArgs e)
    {
        var pos = e.GetPosition(PlanCanvas);
        // The hover point is updated on every move, unsnapped, whatever the tool.
        _hoverWorldPoint = ScreenToWorld(pos.X, pos.Y);
        UpdateStatusBar();

        // Pan — delta must be computed and applied per-frame
        if (_isPanning)
        {
            // Applies the delta since the last move and resets the anchor to the current position,
            // so each frame translates by its own increment rather than by the total.
            var delta = pos - _panStart;
            _viewMatrix.Translate(delta.X, delta.Y);
            _panStart = pos;
            DrawPlan();
            return;
        }
        if (_isDrawingLineLoad)
        {
            if (DataContext is not LoadingPlansViewModel vm) return;
            var world   = ScreenToWorld(pos.X, pos.Y);
            // The preview end snaps with the same rules as a click, so it shows exactly where the
            // segment would be committed.
            var snapped = TrySnapLoadingPlan(world, vm);
            _mouseWorldPos = snapped;
            DrawPlan();
        }
    }

    private void PlanCanvas_MouseUp(object sender, MouseButtonEventArgs e)
    {
        // Only a middle-button release ends a pan; other buttons leave it running.
        if (_isPanning && e.ChangedButton == MouseButton.Middle)
        {
            _isPanning = false;
            PlanCanvas.ReleaseMouseCapture();
            PlanCanvas.Cursor = Cursors.Arrow;
            e.Handled = true;
        }
    }

    private void PlanCanvas_LostMouseCapture(object sender, MouseEventArgs e)
    {
        // Covers capture lost without a middle-button release, for example when OnIsVisibleChanged
        // releases it, so the pan flag does not stay set.
        if (_isPanning)
        {
            _isPanning = false;
            PlanCanvas.Cursor = Cursors.Arrow;
        }
    }

    private void ViewFlyoutBtn_Click(object sender, RoutedEventArgs e)
    {
        VisibilityPopup.IsOpen = true;
    }
}
