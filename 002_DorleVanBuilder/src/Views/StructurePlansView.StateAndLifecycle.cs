/*
 * Holds the structural plan view's editing state and manages its lifecycle. That state covers
 * default and last-used element dimensions, selections, the PDF underlay and the measure tools.
 * The constructor hooks data-context, size, load and visibility events to TryInitializeView. That
 * method posts a one-time initialisation once the view is visible, has a StructurePlansViewModel
 * and a sized canvas; it then restores PDF and CAD state and raises ViewInitialized. WireViewModel
 * swaps event subscriptions when the view model changes, and Teardown removes them. The fit
 * methods collect world bounds into a BoundsAccumulator and rebuild the Y-flipped _viewMatrix that
 * WorldToScreen and ScreenToWorld depend on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using DorleVan.Builder.Elements.Beams;
using DorleVan.Builder.Elements.Columns;
using DorleVan.Builder.Elements.Piles;
using DorleVan.Builder.Elements.Slabs;
using DorleVan.Builder.Models;
using DorleVan.Builder.ViewModels;

namespace DorleVan.Builder.Views
{
    public partial class StructurePlansView : UserControl
    {
        /// <summary>
        /// Parser for typed drawing shortcuts; the constructor also sets up a 400 ms timer whose
        /// tick calls OnShortcutSequenceTimeout.
        /// </summary>
        private DorleVan.Builder.Services.DrawingShortcuts.DrawingShortcutParser _shortcuts = new();
        /// <summary>
        /// Distance from p to the closest point of segment ab: p is projected onto the segment's
        /// line and the parameter t is clamped to [0,1], so points beyond an end measure to that
        /// end. Example: a=(0,0), b=(10,0), p=(15,3) gives t=150/100=1.5, clamped to 1, so the
        /// nearest point is (10,0) and the distance is sqrt(25+9)≈5.83.
        /// </summary>
        private static double DistPointSeg(DorleVan.Builder.Models.Cad.Vec2 p, DorleVan.Builder.Models.Cad.Vec2 a, DorleVan.Builder.Models.Cad.Vec2 b)
        {
            DorleVan.Builder.Models.Cad.Vec2 ab = b - a;
            double l2 = ab.LengthSq;
            // A zero-length segment would divide by almost nothing below, so it is measured as the
            // single point a.
            if (l2 < 1e-18) return (p - a).Length;
            double t = System.Math.Clamp((p - a).Dot(ab) / l2, 0.0, 1.0);
            return (p - (a + ab * t)).Length;
        }

        public Action? Open3DAction { get; set; }

        private DorleVan.Builder.Models.UndoRedoManager _undoRedo = new DorleVan.Builder.Models.UndoRedoManager();
        private readonly EditorSpatialIndex _editorSpatial = new();
        private SnapResult _snapResult = new(false, new Point(0, 0), "", "");
        /// <summary>
        /// ApplyFitBounds sets this back to 100 on every fit, so the percentage is relative to the
        /// last fitted view.
        /// </summary>
        private double _zoomPercent = 100.0;

        // ── 2D View pan/zoom state ────────────────────────────────────────────
        // _viewMatrix IS the single view state: world→screen, Y flipped (+Y up),
        // origin = screen point shown for the world origin. All 2D drawing converts via
        // WorldToScreen; waiting for the canvas to have real dimensions avoids the stale
        // ActualWidth=0 origin that made every first/zoom view start off-screen.
        private Matrix _viewMatrix = Matrix.Identity;

        // All-time flag (NOT reset in Loaded).
        private bool _isFirstRender = true;

        private List<Point> _polyPoints = new List<Point>();
        /// <summary>
        /// Defaults offered for the next element of each kind; the _last… fields further down keep
        /// the values most recently used so a repeat or copy can reuse them.
        /// </summary>
        private double _slabThicknessMm = 200;
        private string _slabUsageName = "Define Later";
        private List<Point> _openingPolyPoints = new List<Point>();
        private string _openingBottomLevelName = "";
        private string _openingTopLevelName = "";
        /// <summary>
        /// Opening extents default to 500 below the bottom level and 500 above the top level.
        /// </summary>
        private double _openingBottomOffsetMm = -500;
        private double _openingTopOffsetMm = 500;
        private double _beamWidthMm = 300;
        private double _beamDepthMm = 600;
        private string _selectedBeamId = string.Empty;
        private double _wallThicknessMm = 200;
        private string _wallBaseLevelName = string.Empty;
        private string _wallTopLevelName = string.Empty;
        private string _selectedWallId = string.Empty;
        private double _foundationThicknessMm = 500;
        private double _foundationDepthMm = 1000;
        private string _selectedFoundationId = string.Empty;
        private double _foundationWidthMm = 1000;
        private double _foundationLengthMm = 1000;
        private double _lastFoundationWidthMm = 1000;
        private double _lastFoundationLengthMm = 1000;
        private List<Point> _foundationRaftPolyPoints = new List<Point>();
        private double _retainingWallThicknessMm = 300;
        private double _retainingWallHeightMm = 4000;
        private string _retainingWallBaseLevelName = string.Empty;
        private string _retainingWallTopLevelName = string.Empty;
        private string _selectedRetainingWallId = string.Empty;

        // ── Core Wall Handles-Dialog Session Bookkeeping ─────────────────────
        private int _coreWallSessionCoreIndex = 1;
        private int _coreWallSessionNextWallIndex = 1;
        private string _selectedDrawnGridId = string.Empty;
        private string _selectedDetailLineId = string.Empty;
        private double _pileDiameterMm = 600;
        private double _pileLengthMm = 10000;
        private string _selectedPileId = string.Empty;
        private string _pileLevelName = string.Empty;
        private double _lastPileDiameterMm = 600;
        private double _lastPileLengthMm = 10000;
        private string _lastPileLevelName = string.Empty;
        // Slab Polygon Edit State
        private int _selectedSlabIndex = -1;
        private string _selectedOpeningId = string.Empty;
        private string _selectedColumnId = string.Empty;
        private int _dragVertexIndex = -1;
        private int _editSlabIndex = -1;
        private int _editSelectedVertex = -1;
        private List<SelectionItem> _multiSelection = new();
        private HashSet<string> _multiSelectionIds = new();

        // "Repeat/Copy" state tracking
        private DorleVan.Builder.Models.SlabDrawingMode _lastSlabDrawingMode = DorleVan.Builder.Models.SlabDrawingMode.Rectangular;
        private double _lastSlabThicknessMm = 200;
        private string _lastSlabUsageName = "";
        private double _lastColWidth = 400;
        private double _lastColDepth = 800;
        private double _lastColSize = 400;
        private double _lastColDiameter = 500;
        private string _lastColBaseLevelName = "";
        private string _lastColTopLevelName = "";
        private double _lastColRotationAngleDegrees = 90;
        private double _lastBeamWidthMm = 300;
        private double _lastBeamDepthMm = 600;
        private double _lastWallThicknessMm = 200;
        private string _lastWallBaseLevelName = "";
        private string _lastWallTopLevelName = "";
        private string _wallLabelMode = "Auto Label";
        private string _retainingWallLabelMode = "Auto Label";

        // ── PDF Underlay State ────────────────────────────────────────────────
        private string _pdfFilePath = string.Empty;
        private double _pdfPointsW = 595;
        private double _pdfPointsH = 842;
        private double _pdfScaleX = 1.0;
        private double _pdfScaleY = 1.0;
        private bool _pdfVisible = true;
        private double _pdfOpacity = 0.6;
        private List<PdfLocalLine> _pdfLocalLines = new();
        private List<SnapLine> _pdfWorldLines = new();
        private List<Point> _pdfIntersections = new();
        /// <summary>
        /// Resolution at which the PDF underlay is rendered.
        /// </summary>
        private int _pdfCurrentRenderDpi = 300;

        // ── Measure State ─────────────────────────────────────────────────────
        // Measure Tool State
        private List<MeasureLine> _measureLines = new();
        private List<MeasureAngleAnnotation> _measureAngleAnnotations = new();
        /// <summary>
        /// -1 means no opening vertex is being dragged.
        /// </summary>
        private int _openingVertexDragIndex = -1;

        /// <summary>
        /// Every layout or context event re-attempts initialisation, because any one of them may be
        /// the last missing condition.
        /// </summary>
        public StructurePlansView()
        {
            InitializeComponent();
            DataContextChanged += (_, _) =>
            {
                WireViewModel();
                TryInitializeView();
            };
            SizeChanged += (_, _) =>
            {
                // Redraws on resize only after the deferred initialisation has cleared
                // _isFirstRender, so nothing is drawn before restore has run.
                if (!_isFirstRender) DrawPlan();
                TryInitializeView();
            };
            // The initial fit is tried here because it needs the canvas's final size, and that is
            // known only when the canvas itself resizes.
            PlanCanvas.SizeChanged += (_, _) =>
            {
                TryInitializeView();
                TryInitialFit();
            };
            Loaded += (_, _) => TryInitializeView();
            IsVisibleChanged += OnIsVisibleChanged;
            _shortcutTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(400) };
            _shortcutTimer.Tick += OnShortcutSequenceTimeout;
        }

        /// <summary>
        /// Becomes true only inside the deferred initialisation, after the PDF and CAD state have
        /// been restored.
        /// </summary>
        public bool IsViewInitialized => _hasInitialized;

        public event EventHandler? ViewInitialized;

        /// <summary>
        /// All five conditions must hold at once; a zero canvas size would place the fitted origin
        /// wrongly.
        /// </summary>
        private bool CanInitialize()
        {
            return IsVisible
                && DataContext is StructurePlansViewModel
                && PlanCanvas.IsLoaded
                && PlanCanvas.ActualWidth > 0
                && PlanCanvas.ActualHeight > 0;
        }

        /// <summary>
        /// _initScheduled keeps several events firing in one layout pass from posting more than one
        /// callback. The callback checks both flags and the conditions again, because visibility or
        /// the data context may change before the dispatcher runs it at Loaded priority.
        /// </summary>
        private void TryInitializeView()
        {
            if (_hasInitialized || _initScheduled) return;
            if (!CanInitialize()) return;

            _initScheduled = true;
            Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
            {
                _initScheduled = false;
                if (_hasInitialized) return;
                if (!CanInitialize()) return;

                // Cleared before restoring, so size changes from here on redraw the plan.
                _isFirstRender = false;
                RestorePdfFromState();
                RestoreCadFromState();
                _hasInitialized = true;
                ViewInitialized?.Invoke(this, EventArgs.Empty);
            }));
        }

        /// <summary>
        /// Fits once only, and never after the user has adjusted the view. The 140-pixel floor
        /// matches the total margin ApplyFitBounds subtracts. _initialFitDone is set only when
        /// FitView reports real content, so an empty model keeps retrying on later size or
        /// visibility changes.
        /// </summary>
        private void TryInitialFit()
        {
            if (_initialFitDone || _userAdjustedView) return;
            if (!IsVisible || DataContext is not StructurePlansViewModel) return;
            if (PlanCanvas.ActualWidth <= 140 || PlanCanvas.ActualHeight <= 140) return;

            if (FitView())
            {
                _initialFitDone = true;
            }
        }

        /// <summary>
        /// Clears both guards so the next attempt refits even after the user has panned or zoomed.
        /// </summary>
        public void ResetInitialFit()
        {
            _initialFitDone = false;
            _userAdjustedView = false;
            TryInitialFit();
        }

        /// <summary>
        /// Any pending shortcut sequence is cancelled whether the view is shown or hidden.
        /// </summary>
        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            CancelShortcutSequence();
            if (e.NewValue is bool visible && visible)
            {
                TryInitializeView();
                // Posted at Loaded priority so layout has sized the canvas first. Focus is posted
                // at the lower Input priority, so it runs after the fit and checks visibility
                // again.
                Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(TryInitialFit));
                Dispatcher.BeginInvoke(DispatcherPriority.Input, new Action(() =>
                {
                    if (IsVisible) PlanCanvas.Focus();
                }));
                return;
            }

            // Releasing capture on hide stops a drag that was in progress from keeping the mouse.
            if (PlanCanvas.IsMouseCaptured)
            {
                PlanCanvas.ReleaseMouseCapture();
            }
        }

        /// <summary>
        /// _torn makes repeated calls harmless; the PDF render timer is stopped and the wired view
        /// model's handlers are removed.
        /// </summary>
        public void Teardown()
        {
            if (_torn) return;
            _torn = true;
            _pdfRenderTimer?.Stop();
            if (_wiredVm != null)
            {
                UnwireViewModel(_wiredVm);
                _wiredVm = null;
            }
        }

        /// <summary>
        /// Comparing by reference stops the same view model from being subscribed twice. The
        /// previous one is unwired before the new one is stored, and a null context leaves nothing
        /// wired.
        /// </summary>
        private void WireViewModel()
        {
            var vm = DataContext as StructurePlansViewModel;
            if (ReferenceEquals(vm, _wiredVm)) return;

            if (_wiredVm != null)
            {
                UnwireViewModel(_wiredVm);
            }
            _wiredVm = vm;
            if (vm == null) return;

            vm.ViewChanged += DrawPlan;
            vm.FitViewRequested += FitViewHandler;
            vm.OpenSlabDefinitionDialogRequested += ShowSlabDefinitionDialog;
            vm.OpenDrawOpeningDialogRequested += ShowDrawOpeningDialog;
            vm.OpenColumnDefinitionDialogRequested += ShowColumnDefinitionDialog;
            vm.OpenBeamDefinitionDialogRequested += ShowBeamDefinitionDialog;
            vm.OpenWallDefinitionDialogRequested += ShowWallDefinitionDialog;
            vm.OpenShearWallDialogRequested += OnShearWallDialogRequested;
            vm.OpenCoreWallDialogRequested += OnCoreWallDialogRequested;
            vm.OpenFoundationDefinitionDialogRequested += ShowFoundationDefinitionDialog;
            vm.OpenRetainingWallDefinitionDialogRequested += ShowRetainingWallDefinitionDialog;
            vm.OpenPileDefinitionDialogRequested += ShowPileDefinitionDialog;
            vm.OpenDetailLineDrawingRequested += ShowDetailLineDrawingSetup;
            vm.PropertyChanged += OnVmPropertyChanged;

            // Uses the first usage definition's name, or "Define Later" when there are none, and
            // copies it into the repeat value.
            _slabUsageName = vm.UsageDefinitions.FirstOrDefault()?.Name ?? "Define Later";
            _lastSlabUsageName = _slabUsageName;
        }

        /// <summary>
        /// Must remove exactly the handlers WireViewModel adds, or the old view model keeps calling
        /// into this view.
        /// </summary>
        private void UnwireViewModel(StructurePlansViewModel vm)
        {
            vm.ViewChanged -= DrawPlan;
            vm.FitViewRequested -= FitViewHandler;
            vm.OpenSlabDefinitionDialogRequested -= ShowSlabDefinitionDialog;
            vm.OpenDrawOpeningDialogRequested -= ShowDrawOpeningDialog;
            vm.OpenColumnDefinitionDialogRequested -= ShowColumnDefinitionDialog;
            vm.OpenBeamDefinitionDialogRequested -= ShowBeamDefinitionDialog;
            vm.OpenWallDefinitionDialogRequested -= ShowWallDefinitionDialog;
            vm.OpenShearWallDialogRequested -= OnShearWallDialogRequested;
            vm.OpenCoreWallDialogRequested -= OnCoreWallDialogRequested;
            vm.OpenFoundationDefinitionDialogRequested -= ShowFoundationDefinitionDialog;
            vm.OpenRetainingWallDefinitionDialogRequested -= ShowRetainingWallDefinitionDialog;
            vm.OpenPileDefinitionDialogRequested -= ShowPileDefinitionDialog;
            vm.OpenDetailLineDrawingRequested -= ShowDetailLineDrawingSetup;
            vm.PropertyChanged -= OnVmPropertyChanged;
        }

        /// <summary>
        /// Wraps FitView for the view model's event, dropping its bool result.
        /// </summary>
        private void FitViewHandler()
        {
            FitView();
        }

        private void OnShearWallDialogRequested()
        {
            ShowWallDefinitionDialog(WallDrawingType.ShearWall);
        }

        private void OnCoreWallDialogRequested()
        {
            ShowWallDefinitionDialog(WallDrawingType.CoreWall);
        }

        /// <summary>
        /// A tool change is handled and stops here. A level change matters only while the beam tool
        /// is active: a beam chain started on the old level is discarded.
        /// </summary>
        private void OnVmPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ActiveTool" && sender is StructurePlansViewModel toolVm)
            {
                OnActiveToolChanged(toolVm);
                return;
            }

            if (e.PropertyName == "ActiveLevel"
                && sender is StructurePlansViewModel levelVm
                && levelVm.ActiveTool == StructureTool.DrawBeam)
            {
                RestartBeamChainOnActiveLevel();
            }
        }

        /// <summary>
        /// True only for the three beam prompts, so prompts set by other tools are told apart.
        /// </summary>
        private static bool IsBeamPrompt(string? text)
        {
            return text == BeamPromptStart || text == BeamPromptEnd || text == BeamPromptNextEnd;
        }

        /// <summary>
        /// The start point is cleared only while a chain is active. The instruction text is cleared
        /// only when it is a beam prompt, so another tool's prompt survives.
        /// </summary>
        private void CancelPendingBeamChain()
        {
            if (_isDrawingBeamLine)
            {
                _drawingFromPoint = null;
            }
            _isDrawingBeamLine = false;
            if (IsBeamPrompt(_cadInstructionText))
            {
                _cadInstructionText = null!;
            }
        }

        /// <summary>
        /// After the active level changes, the chain starts over and asks for a new start point.
        /// </summary>
        private void RestartBeamChainOnActiveLevel()
        {
            CancelPendingBeamChain();
            _cadInstructionText = BeamPromptStart;
        }

        /// <summary>
        /// Leaving the beam tool drops any unfinished chain and redraws to remove its preview.
        /// Switching to one of the four drawing tools also resets any pending measure, CAD
        /// base-point or align-edge state, so those clicks don't leak into the new tool.
        /// </summary>
        private void OnActiveToolChanged(StructurePlansViewModel vm)
        {
            if (vm.ActiveTool != StructureTool.DrawBeam
                && (_isDrawingBeamLine || IsBeamPrompt(_cadInstructionText)))
            {
                CancelPendingBeamChain();
                DrawPlan();
            }

            bool isDrawingTool = vm.ActiveTool is StructureTool.DrawSlab
                or StructureTool.DrawOpening
                or StructureTool.DrawColumn
                or StructureTool.DrawBeam;
            if (!isDrawingTool) return;

            if (_isMeasuring || _isMeasuringAngle || _cadBasePoint.HasValue || _cadHasSecondPoint || _alignEdgeMode)
            {
                ResetPendingToolState();
            }
        }

        /// <summary>
        /// An opening without a bottom level belongs only to its own LevelName. Otherwise it spans
        /// every level whose position in the list lies between its bottom and top levels,
        /// inclusive. Example: with levels [L0,L1,L2,L3], bottom L1 and top L2 match L1 and L2 but
        /// not L3. List order decides, not elevation. An unknown name or a bottom listed after the
        /// top gives false.
        /// </summary>
        private static bool IsOpeningEligibleForLevel(SlabOpening o, string levelName, IReadOnlyList<BuilderLevel> levels)
        {
            if (string.IsNullOrEmpty(o.BottomLevelName))
            {
                return o.LevelName == levelName;
            }

            // Reuses the argument when it is already a List, since FindIndex needs one; otherwise
            // a copy is made.
            var levelList = levels as List<BuilderLevel> ?? levels.ToList();
            int bottomIndex = levelList.FindIndex(l => l.Name == o.BottomLevelName);
            int topIndex = levelList.FindIndex(l => l.Name == o.TopLevelName);
            int levelIndex = levelList.FindIndex(l => l.Name == levelName);

            if (bottomIndex < 0 || topIndex < 0 || levelIndex < 0) return false;
            if (bottomIndex > topIndex) return false;
            return levelIndex >= bottomIndex && levelIndex <= topIndex;
        }

        /// <summary>
        /// An opening stored under several levels is returned once per Id; the first one met in
        /// dictionary order is kept.
        /// </summary>
        private static IEnumerable<SlabOpening> GetAllOpeningsDistinct(Dictionary<string, List<SlabOpening>> openingsByLevel)
        {
            return openingsByLevel.Values
                .SelectMany(list => list)
                .GroupBy(o => o.Id)
                .Select(g => g.First());
        }

        /// <summary>
        /// Same de-duplication for piles, keyed on the identity's InternalId.
        /// </summary>
        private static IEnumerable<PileElement> GetAllPilesDistinct(Dictionary<string, List<PileElement>> pilesByLevel)
        {
            return pilesByLevel
                .SelectMany(kv => kv.Value)
                .DistinctBy(p => p.Identity.InternalId);
        }

        /// <summary>
        /// A pile spans from its level's elevation down to its tip, inclusive. Elevations are
        /// compared with LengthMm/1000. Example: a top at 0.0 with a length of 10000 gives a tip at
        /// -10.0, so a level at -3.5 matches and one at -12 does not. If the pile's LevelId names
        /// no level, plain name equality decides; an unknown levelName gives false.
        /// </summary>
        private static bool IsPileEligibleForLevel(PileElement pile, string levelName, IReadOnlyList<BuilderLevel> levels)
        {
            var pileLevel = levels.FirstOrDefault(l => l.Name == pile.Identity.LevelId);
            if (pileLevel == null)
            {
                return pile.Identity.LevelId == levelName;
            }

            double topElevation = pileLevel.Elevation;
            double tipElevation = topElevation - pile.Geometry.LengthMm / 1000.0;

            var level = levels.FirstOrDefault(l => l.Name == levelName);
            if (level == null) return false;

            return level.Elevation >= tipElevation && level.Elevation <= topElevation;
        }

        /// <summary>
        /// Missing lists are stored in the view model's dictionary, so what the caller adds
        /// persists. Without a view model the returned list is detached and additions to it are
        /// lost.
        /// </summary>
        private List<SlabElement> GetOrCreateSlabs(string levelName)
        {
            if (DataContext is not StructurePlansViewModel vm)
            {
                return new List<SlabElement>();
            }
            if (!vm.SlabsByLevel.ContainsKey(levelName))
            {
                vm.SlabsByLevel[levelName] = new List<SlabElement>();
            }
            return vm.SlabsByLevel[levelName];
        }

        private Point WorldToScreen(double wx, double wy)
        {
            return _viewMatrix.Transform(new Point(wx, wy));
        }

        /// <summary>
        /// Matrix is a value type, so the inverse is built on a copy each call and _viewMatrix
        /// stays unchanged.
        /// </summary>
        private Point ScreenToWorld(double sx, double sy)
        {
            Matrix inverse = _viewMatrix;
            inverse.Invert();
            return inverse.Transform(new Point(sx, sy));
        }

        private Point ScreenToWorld(Point sp)
        {
            return ScreenToWorld(sp.X, sp.Y);
        }

        private BuilderPoint ToBp(Point screenPt)
        {
            return new BuilderPoint(_hoverWorldPoint.X, _hoverWorldPoint.Y, 0);
        }

        /// <summary>
        /// Grid lines take priority: if they yield any bounds, the fit covers the grid only and
        /// ignores other content. ApplyFitBounds runs even with no content and shows a default
        /// 10-unit window around the origin, but the result is false then, so TryInitialFit keeps
        /// trying.
        /// </summary>
        private bool FitView()
        {
            if (DataContext is not StructurePlansViewModel vm) return false;

            var acc = new BoundsAccumulator();
            AddGridBounds(vm, acc);
            if (!acc.HasValue)
            {
                AddDrawnGridBounds(vm, acc);
                AddModelElementBounds(vm, acc);
                AddCadBounds(vm, acc);
                AddPdfBounds(acc);
            }

            bool applied = ApplyFitBounds(acc);
            return acc.HasValue & applied;
        }

        /// <summary>
        /// Unlike FitView, this joins grids, drawn grids, elements, CAD and PDF into one extent.
        /// </summary>
        private bool FitViewToContent()
        {
            if (DataContext is not StructurePlansViewModel vm) return false;

            var acc = new BoundsAccumulator();
            AddGridBounds(vm, acc);
            AddDrawnGridBounds(vm, acc);
            AddModelElementBounds(vm, acc);
            AddCadBounds(vm, acc);
            AddPdfBounds(acc);

            bool hasContent = acc.HasValue;
            bool applied = ApplyFitBounds(acc);
            return hasContent & applied;
        }

        /// <summary>
        /// Leaves 70 px on each side and then scales by 0.88. Example: a 1140×840 canvas with x
        /// 0..50 and y 0..20 gives min(1000/50, 700/20)=20, then 17.6 px per unit. The centre
        /// (25,10) gives offsets 570-440=130 and 420+176=596, so world (0,0) lands at screen
        /// (130,596).
        /// </summary>
        private bool ApplyFitBounds(BoundsAccumulator acc)
        {
            double canvasWidth = PlanCanvas.ActualWidth;
            double canvasHeight = PlanCanvas.ActualHeight;
            // Too small a canvas would make the usable width zero or negative, and so the scale.
            if (canvasWidth <= 140 || canvasHeight <= 140) return false;

            var (minX, maxX) = ResolveFitAxis(acc.HasX, acc.MinX, acc.MaxX, 10);
            var (minY, maxY) = ResolveFitAxis(acc.HasY, acc.MinY, acc.MaxY, 10);

            double spanX = maxX - minX;
            double spanY = maxY - minY;
            double scale = Math.Min((canvasWidth - 140) / spanX, (canvasHeight - 140) / spanY) * 0.88;

            double centerX = (minX + maxX) / 2;
            double centerY = (minY + maxY) / 2;
            double offsetX = canvasWidth / 2 - centerX * scale;
            double offsetY = canvasHeight / 2 + centerY * scale;

            _zoomPercent = 100;
            // The negative M22 flips Y so world +Y points up on screen. Recomputing the whole
            // matrix also discards any earlier pan or zoom.
            _viewMatrix = new Matrix(scale, 0, 0, -scale, offsetX, offsetY);
            DrawPlan();
            return true;
        }

        /// <summary>
        /// A span under 1 unit would make the scale huge or infinite, so such an axis is widened to
        /// minSpan around its centre, or around 0 with no content. Example: a single column at x=7
        /// gives (2,12).
        /// </summary>
        private static (double Min, double Max) ResolveFitAxis(bool hasContent, double min, double max, double minSpan)
        {
            if (hasContent && max - min >= 1)
            {
                return (min, max);
            }
            double center = hasContent ? (min + max) / 2 : 0;
            return (center - minSpan / 2, center + minSpan / 2);
        }

        /// <summary>
        /// Y grids contribute only X extents and X grids only Y extents, so a grid set with lines
        /// in one direction alone bounds a single axis.
        /// </summary>
        private static void AddGridBounds(StructurePlansViewModel vm, BoundsAccumulator acc)
        {
            foreach (BuilderGrid grid in vm.YGrids)
            {
                acc.AddX(grid.Position);
            }
            foreach (BuilderGrid grid in vm.XGrids)
            {
                acc.AddY(grid.Position);
            }
        }

        private static void AddDrawnGridBounds(StructurePlansViewModel vm, BoundsAccumulator acc)
        {
            foreach (DrawnGrid grid in vm.DrawnGrids)
            {
                acc.Add(grid.X1, grid.Y1);
                acc.Add(grid.X2, grid.Y2);
            }
        }

        /// <summary>
        /// Columns and piles add only their insertion point, not their size. Beams and walls add
        /// both ends. Foundations add their two corner points and any polygon vertices.
        /// </summary>
        private static void AddModelElementBounds(StructurePlansViewModel vm, BoundsAccumulator acc)
        {
            foreach (List<ColumnElement> columns in vm.ColumnsByLevel.Values)
            {
                foreach (ColumnElement column in columns)
                {
                    acc.Add(column.Geometry.X, column.Geometry.Y);
                }
            }

            foreach (List<PileElement> piles in vm.PilesByLevel.Values)
            {
                foreach (PileElement pile in piles)
                {
                    acc.Add(pile.Geometry.X, pile.Geometry.Y);
                }
            }

            foreach (List<BeamElement> beams in vm.BeamsByLevel.Values)
            {
                foreach (BeamElement beam in beams)
                {
                    acc.Add(beam.Geometry.StartX, beam.Geometry.StartY);
                    acc.Add(beam.Geometry.EndX, beam.Geometry.EndY);
                }
            }

            foreach (List<StructureWall> walls in vm.WallsByLevel.Values)
            {
                foreach (StructureWall wall in walls)
                {
                    acc.Add(wall.StartX, wall.StartY);
                    acc.Add(wall.EndX, wall.EndY);
                }
            }

            foreach (List<RetainingWallElement> retainingWalls in vm.RetainingWallsByLevel.Values)
            {
                foreach (RetainingWallElement wall in retainingWalls)
                {
                    acc.Add(wall.StartX, wall.StartY);
                    acc.Add(wall.EndX, wall.EndY);
                }
            }

            foreach (List<FoundationElement> foundations in vm.FoundationsByLevel.Values)
            {
                foreach (FoundationElement foundation in foundations)
                {
                    acc.Add(foundation.X1, foundation.Y1);
                    acc.Add(foundation.X2, foundation.Y2);
                    foreach (BuilderPoint pt in foundation.PolygonPoints)
                    {
                        acc.Add(pt.X, pt.Y);
                    }
                }
            }

            foreach (List<SlabElement> slabs in vm.SlabsByLevel.Values)
            {
                foreach (SlabElement slab in slabs)
                {
                    foreach (BuilderPoint pt in slab.Geometry.Points)
                    {
                        acc.Add(pt.X, pt.Y);
                    }
                }
            }

            foreach (List<SlabOpening> openings in vm.OpeningsByLevel.Values)
            {
                foreach (SlabOpening opening in openings)
                {
                    foreach (BuilderPoint pt in opening.Points)
                    {
                        acc.Add(pt.X, pt.Y);
                    }
                }
            }
        }

        /// <summary>
        /// Included only when a CAD reference is loaded and visible and the store exists. The
        /// stored content bounds are shifted by the user's move offset, and empty bounds are
        /// skipped.
        /// </summary>
        private void AddCadBounds(StructurePlansViewModel vm, BoundsAccumulator acc)
        {
            DorleVan.Builder.Models.Cad.CadReferenceState? cad = vm.CadState;
            if (cad == null || !cad.IsLoaded || !cad.IsVisible || _cadStore == null) return;

            DorleVan.Builder.Models.Cad.Aabb bounds = _cadStore.ContentBounds;
            if (bounds.IsEmpty) return;

            acc.Add(bounds.MinX + cad.MoveOffsetX, bounds.MinY + cad.MoveOffsetY);
            acc.Add(bounds.MaxX + cad.MoveOffsetX, bounds.MaxY + cad.MoveOffsetY);
        }
    }
}
