/*
 * Manages an imported DXF drawing as a reference background for the structural plan. It imports
 * the file through a review dialog, reloads it from saved state through a geometry cache, re-links
 * a moved source file after a hash check, filters layers, draws the result, and hit-tests it for
 * the Enquire Layer tool. Persistent settings live in the view model's CadReferenceState, while
 * the parsed geometry lives in private fields. The full store is always set first, then
 * ApplyLayerFilterAndRebuild derives the filtered store and its render data, then DrawPlan
 * repaints. The remaining fields hold the modal state of the plan's drawing, dragging, PDF,
 * measuring and CAD tools.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using DorleVan.Builder.Models;

using DorleVan.Builder.Services;
using DorleVan.Builder.ViewModels;
using DorleVan.Builder.Models.Cad;
using DorleVan.Builder.Services.Cad;
using DorleVan.Builder.Views.Cad;
using ClosedXML.Excel;
using Microsoft.Win32;
using DorleVan.Builder.Elements.Columns;
using DorleVan.Builder.Elements.Piles;
using DorleVan.Builder.Elements.Slabs;
using MouseButtonEventArgs = System.Windows.Input.MouseButtonEventArgs;
using Brushes = System.Windows.Media.Brushes;
using FontFamily = System.Windows.Media.FontFamily;
using GroupBox = System.Windows.Controls.GroupBox;
using ListBoxItem = System.Windows.Controls.ListBoxItem;
using MessageBox = System.Windows.MessageBox;
using TextBox = System.Windows.Controls.TextBox;
using Path = System.IO.Path;
using File = System.IO.File;
using Point = System.Windows.Point;
using Size = System.Windows.Size;
using Vector = System.Windows.Vector;
using Brush = System.Windows.Media.Brush;
using Color = System.Windows.Media.Color;
using DashStyles = System.Windows.Media.DashStyles;
using SolidColorBrush = System.Windows.Media.SolidColorBrush;
using Cursors = System.Windows.Input.Cursors;
using PenLineCap = System.Windows.Media.PenLineCap;
using Pen = System.Windows.Media.Pen;
using PathGeometry = System.Windows.Media.PathGeometry;
using PathFigure = System.Windows.Media.PathFigure;

namespace DorleVan.Builder.Views
{
    /// <summary>
    /// Interaction logic for StructurePlansView.xaml
    /// </summary>
    public partial class StructurePlansView : UserControl
    {
        // =========================================================
        // CAD REFERENCE (imported DXF/CAD background)
        // =========================================================

        // Full, unfiltered geometry (every layer, incl. removed ones) so the Layer
        // Manager can re-include a removed layer. _cadStore is this minus removed
        // layers plus the render batches built from what's left.
        CadGeometryStore? _cadFullStore;
        /// <summary>
        /// The active store after removed layers are excluded; drawing, snapping and Enquire Layer
        /// all read this one, never _cadFullStore.
        /// </summary>
        CadGeometryStore? _cadStore;
        /// <summary>
        /// Render data derived from _cadStore by RebuildCadBatches; it is null whenever _cadStore
        /// is null, and each site that clears the stores clears these as well.
        /// </summary>
        List<CadRenderBatch>? _cadBatches;
        CadVisualRender? _cadVisualRender;
        /// <summary>
        /// Created lazily on the first draw and reused on every redraw after that; RemoveCad_Click
        /// clears it but keeps the instance.
        /// </summary>
        CadVisualHost? _cadHost;

        private Point _panStart;
        private bool _isPanning;
        private bool _isDrawingPoly;
        private bool _isDrawingRect;
        private BuilderPoint _rectStart;
        private Point _rectPreviewEnd;
        private SlabDrawingMode _slabDrawingMode;
        private SlabStructuralType _slabStructuralType;
        private SlabDrawingMode _openingDrawingMode;
        private bool _isDrawingOpeningPoly;
        private bool _isDrawingOpeningRect;
        private BuilderPoint _openingRectStart;
        private ColumnElement _pendingColumnDef;
        private bool _awaitingColumnPlacement;
        private bool _isDrawingBeamLine;
        private BuilderPoint _beamLineStart;
        /// <summary>
        /// Status-bar prompts for the beam tool: first the start point, then the end point, then
        /// further end points until Esc ends the chain.
        /// </summary>
        private const string BeamPromptStart = "Tool: Beam — click start point";
        private const string BeamPromptEnd = "Tool: Beam — click end point";
        private const string BeamPromptNextEnd = "Tool: Beam — click next end point (Esc to finish)";
        private bool _isDrawingWallLine;
        private BuilderPoint _wallLineStart;
        private bool _isDrawingFoundationRect;
        private BuilderPoint _foundationRectStart;
        private Point _foundationRectPreviewEnd;
        private DrawReference _foundationDrawReference;
        private DrawReference _lastFoundationDrawReference;
        private bool _isDrawingFoundationStrip;
        private BuilderPoint _foundationStripStart;
        private bool _isDrawingFoundationRaft;
        private bool _isDrawingRetainingWallLine;
        private BuilderPoint _retainingWallLineStart;
        private bool _isCoreWallMode;
        private bool _isCoreWallDrawing;
        private BuilderPoint _coreWallLastPoint;
        private BeamType _beamBeamType;
        private FoundationType _foundationFoundationType;
        private bool _isDrawingGridLine;
        private Point? _gridLineStart;
        private bool _isDrawingDetailLine;
        private BuilderPoint _detailLineStart;
        private Point? _cadBasePoint;
        private bool _cadHasSecondPoint;
        private Point _rotateRefWorld;
        private Point _rotateCenterWorld;
        private bool _alignEdgeMode;
        private (double, double, double, double) _alignSourceEdge;
        private bool _awaitingPilePlacement;
        private bool _isDraggingPile;
        private PileElement _draggingPile;
        private Point _pileDragOffset;
        private bool _isDraggingBeamGrip;
        private int _beamGripIndex;
        private bool _isDraggingBeamBody;
        private Vector _beamBodyDragOffset;
        private bool _isDraggingWallGrip;
        private int _wallGripIndex;
        private bool _isDraggingWallBody;
        private Vector _wallBodyDragOffset;
        private bool _isDraggingDetailLineGrip;
        private int _detailLineGripIndex;
        private bool _isDraggingColumn;
        private Vector _columnDragOffset;
        private bool _isDraggingSlab;
        private Vector _slabDragOffset;
        private bool _isDraggingVertex;
        private bool _isEditingSlabBoundary;
        private SlabElement _editSlab;
        private List<BuilderPoint>? _editOriginalPoints;
        private bool _isRedrawingBoundary;
        private bool _isDragSelecting;
        private Point _dragSelectScreenStart;
        private Point _dragSelectScreenEnd;
        private bool _didDragSelect;
        private SlabStructuralType _lastSlabStructuralType;
        private ColumnShape _lastColShape;
        private ColumnOrientationMode _lastColOrientationMode;
        private ColumnInsertionPoint _lastColInsertionPoint;
        private BeamType _lastBeamType;
        private WallDrawingType _lastWallDrawingType;
        private DrawReference _beamDrawReference;
        private DrawReference _wallDrawReference;
        private DrawReference _retainingWallDrawReference;
        private DrawReference _lastBeamDrawReference;
        private DrawReference _lastWallDrawReference;
        private DrawReference _lastRetainingWallDrawReference;
        private bool _orthoMode;
        private BitmapSource? _pdfBitmap;
        private bool _isPdfCalibrating;
        private int _pdfCalibStep;
        private Point _pdfCalibWorld1;
        private Point _pdfCalibWorld2;
        private bool _isPdfInsertionMode;
        private int _pdfPageIndex;
        private double _pdfOriginX;
        private double _pdfOriginY;
        private double _pdfRotation;
        private bool _isPdfMoveMode;
        private int _pdfMoveStep;
        private Point _pdfMoveBase;
        private bool _isCadMoveMode;
        private int _cadMoveStep;
        private Point _cadMoveBase;
        private bool _isCadEnquireMode;
        private bool _isDraggingPdf;
        private bool _pdfSnapEnabled;
        private bool _pdfShowRefLines;
        private byte[]? _pdfRawBytes;
        private PdfQualityMode _pdfQualityMode;
        private DispatcherTimer? _pdfRenderTimer;
        /// <summary>
        /// Render resolution limits in dots per inch: at least 150, 300 by default, at most 600.
        /// </summary>
        private const int PdfMinRenderDpi = 150;
        private const int PdfDefaultRenderDpi = 300;
        private const int PdfMaxRenderDpi = 600;
        private const bool EnablePdfDebugLineDisplay = false;
        private bool _isPdfCalibXY;
        private int _pdfCalibXYStep;
        private Point _pdfCalibXY_XP1;
        private Point _pdfCalibXY_XP2;
        private Point _pdfCalibXY_YP1;
        private Point _pdfCalibXY_YP2;
        private bool _isMeasuring;
        private int _measureStep;
        private Point _measureWorld1;
        private bool _isMeasuringAngle;
        private int _measureAngleStep;
        private Point _measureAngleP1;
        private Point _measureAngleVertex;
        private bool _isDraggingOpening;
        private SlabOpening _draggingOpening;
        private Point _openingDragStartWorld;
        private List<BuilderPoint>? _openingOriginalPoints;
        private bool _isDraggingOpeningVertex;
        private Point? _drawingFromPoint;
        private Point _hoverWorldPoint;
        private bool _hasInitialized;
        private bool _initScheduled;
        private bool _initialFitDone;
        private bool _userAdjustedView;
        private bool _torn;
        private StructurePlansViewModel? _wiredVm;
        private readonly DispatcherTimer _shortcutTimer;
        /// <summary>
        /// Status text shown while a slab boundary is being edited; it lists the keys and clicks
        /// the edit mode accepts.
        /// </summary>
        private const string BoundaryEditInstruction = "Edit Boundary: drag vertices • click an edge to add • select a vertex + Del to remove • R = redraw • Enter = Finish • Esc = Cancel";
        private SnapOptionsWindow? _snapOptionsWindow;

        /// <summary>
        /// Null when the DataContext is not a StructurePlansViewModel or has no CadState; every CAD
        /// handler below returns early or falls back on null.
        /// </summary>
        CadReferenceState? CadStateOrNull => (DataContext as StructurePlansViewModel)?.CadState;

        /// <summary>Draw the CAD reference geometry under the DorleVan elements.</summary>
        private void DrawCadReference()
        {
            CadReferenceState? st = CadStateOrNull;
            // Nothing is drawn unless a reference is loaded and visible and the filtered store and
            // its batches exist, so a missing source file simply leaves the background empty.
            if (st == null || !st.IsLoaded || !st.IsVisible || _cadStore == null || _cadBatches == null) return;

            // The host is built on first use and then resized to the canvas on every call, so a
            // resized canvas is covered on the next redraw.
            if (_cadHost == null) _cadHost = new CadVisualHost();
            _cadHost.Width = PlanCanvas.ActualWidth;
            _cadHost.Height = PlanCanvas.ActualHeight;
            // The host is sized to the whole canvas, so its transform must sit at the
            // canvas origin; the world→screen mapping is carried by the matrix inside it.
            Canvas.SetLeft(_cadHost, 0); Canvas.SetTop(_cadHost, 0);

            // Matrix is a value type, so this copy can be changed without altering _viewMatrix.
            Matrix hostMatrix = _viewMatrix;
            // The Move CAD offset is prepended, so it applies in world units before the view
            // mapping. For example, MoveOffsetX = 5 at 20 px per unit moves the drawing 100 px on
            // screen, whatever the pan.
            if (st.MoveOffsetX != 0 || st.MoveOffsetY != 0)
                hostMatrix.TranslatePrepend(st.MoveOffsetX, st.MoveOffsetY);

            // Layer visibility is passed as a callback, so the host asks about each layer as it
            // renders.
            _cadHost.Render(_cadBatches, _cadVisualRender, hostMatrix, CadLayerVisible);
            PlanCanvas.Children.Add(_cadHost);
        }

        /// <summary>
        /// Decides whether a layer is shown. With no CAD state, it uses the layer's own flag in the
        /// active store and treats unknown layers as visible.
        /// </summary>
        private bool CadLayerVisible(string layer)
        {
            CadReferenceState? st = CadStateOrNull;
            if (st == null) return _cadStore?.LayerByName(layer)?.IsVisible ?? true;
            // The full store is searched first so that a layer removed from _cadStore can still be
            // resolved by name; the active store is the fallback when no full store exists.
            CadLayer? full = _cadFullStore?.LayerByName(layer) ?? _cadStore?.LayerByName(layer);
            return LayerFilter.IsLayerVisible(st, full, layer);
        }

        private void RebuildCadBatches()
        {
            // Both outputs are built from the same store with the same flag, so the batch geometry
            // and the visuals always describe one set of layers.
            _cadBatches = _cadStore != null ? CadRenderBuilder.Build(_cadStore, true) : null;
            _cadVisualRender = _cadStore != null ? CadRenderBuilder.BuildVisuals(_cadStore, true) : null;
        }

        /// <summary>
        /// Rebuild the active render/snap store from the full store: include only
        /// layers not in CadState.RemovedLayers, then regenerate the render batches.
        /// The full store is NOT touched.
        /// </summary>
        private void ApplyLayerFilterAndRebuild()
        {
            CadReferenceState? st = CadStateOrNull;
            // Without full geometry, nothing can be derived, so all derived data is cleared as
            // well, leaving no stale batches to draw.
            if (_cadFullStore == null) { _cadStore = null; _cadBatches = null; _cadVisualRender = null; return; }
            // With no state, or no RemovedLayers set, an empty case-insensitive set is used, so
            // every layer is kept.
            HashSet<string>? removed = st?.RemovedLayers ?? new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            // Returns a new filtered store; the layers chosen in the Layer Manager only affect
            // this copy.
            _cadStore = LayerFilter.ExcludeLayers(_cadFullStore, removed);
            RebuildCadBatches();
        }

        // True for a snap/enquire candidate whose layer is currently visible.
        private bool CadPrimVisibleForSnap(CadPrimitive p) => CadLayerVisible(p.Layer);

        /// <summary>Reload the geometry when CAD state was restored.</summary>
        private void RestoreCadFromState()
        {
            CadReferenceState? st = CadStateOrNull;
            // All geometry is dropped before anything else, so a failed or missing reload never
            // shows the previous reference.
            _cadFullStore = null; _cadStore = null; _cadBatches = null; _cadVisualRender = null;
            if (st == null || !st.IsLoaded) { RefreshCadUi(); return; }

            // A missing file keeps IsLoaded true but leaves no geometry; RefreshCadUi then sees
            // the missing path and shows the Re-link button.
            if (string.IsNullOrEmpty(st.SourceFilePath) || !System.IO.File.Exists(st.SourceFilePath))
            {
                // Neither this path nor the not-loaded path above calls DrawPlan; only a reload
                // attempt goes on to redraw.
                st.ImportStatus = "Missing CAD Reference — use Re-link File to find the source .dxf.";
                RefreshCadUi(); return;
            }

            // A parse or cache failure is reported through ImportStatus, which RefreshCadUi shows
            // because it does not start with "Imported" or "Loaded".
            try { LoadOrParseInto(st, st.SourceFilePath); }
            catch (Exception ex)
            {
                st.ImportStatus = "CAD reload failed: " + ex.Message;
            }
            RefreshCadUi();
            DrawPlan();
        }

        private void LoadOrParseInto(CadReferenceState st, string path)
        {
            // The key includes the file's current hash, parser version, units, placement and stored
            // offsets. Changing any of these, editing the file included, misses the cache and forces
            // a re-parse, and the entry is saved under the new key.
            string key = CadGeometryCache.ComputeCacheKey(CadDxfImporter.ComputeFileHash(path), st.ParserVersion,
                st.ConfirmedUnits, st.PlacementMode, st.LocalOriginOffsetX, st.LocalOriginOffsetY);
            // On a cache hit the DXF is not parsed at all; the stored geometry is used as the full
            // store.
            if (CadGeometryCache.TryLoadGeometry(key, out CadGeometryStore? cached))
            {
                _cadFullStore = cached;
            }
            else
            {
                CadImportReport parsed = CadDxfImporter.ImportDxf(path);
                // The offsets returned here are discarded, so a reload keeps the origin offsets
                // saved at import time; they are also part of the key above.
                _cadFullStore = CadDxfImporter.BuildGeometryStore(parsed, st.ConfirmedUnits, st.PlacementMode,
                    out double _, out double _);
                // The fresh geometry is saved under the key computed before parsing, so the next
                // reload of the same file with the same settings hits the cache.
                CadGeometryCache.SaveGeometry(key, _cadFullStore);
            }
            // The "Loaded" prefix marks this as a normal result, and RefreshCadUi hides it from
            // the status row.
            st.ImportStatus = $"Loaded {_cadFullStore.EntityCount} entities on {_cadFullStore.Layers.Count} layers.";
            // Isolation state is checked against the full store, including removed layers, before
            // the filter below is applied.
            LayerFilter.ResetStaleIsolation(st, _cadFullStore);
            ApplyLayerFilterAndRebuild();
        }

        /// <summary>
        /// Import runs in order: pick a file, parse it, confirm units and placement in the review
        /// dialog, build the geometry, write the state, filter, cache, optionally fit the view,
        /// then refresh. Cancelling or failing at any step before the state is written leaves the
        /// current reference untouched.
        /// </summary>
        private void ImportDxf_Click(object sender, RoutedEventArgs e)
        {
            CadReferenceState? st = CadStateOrNull;
            if (st == null) return;

            var dlg = new OpenFileDialog { Filter = "DXF drawing (*.dxf)|*.dxf", Title = "Import DXF reference" };
            if (dlg.ShowDialog(Window.GetWindow(this)) != true) return;

            CadImportReport parsed;
            // A file that cannot be parsed shows a warning and returns before any state changes.
            try { parsed = CadDxfImporter.ImportDxf(dlg.FileName); }
            catch (Exception ex)
            { DorleVanDialog.Show(Window.GetWindow(this), "Could not read the DXF file:\n" + ex.Message, "DXF Import", MessageBoxButton.OK, MessageBoxImage.Warning); return; }

            var review = new DxfImportReviewDialog(parsed) { Owner = Window.GetWindow(this) };
            // Cancelling the review dialog discards the parse result; nothing has been stored yet.
            if (review.ShowDialog() != true) return;

            CadGeometryStore full;
            try
            {
                // Building the geometry also computes the local origin offset for the chosen
                // placement; the offset is saved below and becomes part of the cache key.
                full = CadDxfImporter.BuildGeometryStore(parsed, review.ConfirmedUnit, review.Placement,
                    out double offx, out double offy);

                st.IsLoaded = true;
                st.SourceFilePath = parsed.FilePath;
                st.SourceFileHash = parsed.FileHash;
                st.DetectedUnits = parsed.DetectedUnit;
                st.ConfirmedUnits = review.ConfirmedUnit;
                st.UnitScaleToMeters = CadReferenceState.ScaleFor(review.ConfirmedUnit);
                st.PlacementMode = review.Placement;
                st.LocalOriginOffsetX = offx;
                st.LocalOriginOffsetY = offy;
                // Layer visibility starts from each layer's flag in the new store. ToDictionary
                // throws on a duplicate layer name, and the catch below would then report it.
                st.LayerVisibility = full.Layers.ToDictionary(l => l.Name, l => l.IsVisible);
                // Removed, isolated and pre-isolation layer sets are reset, so choices made for an
                // earlier reference do not carry over.
                st.RemovedLayers = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                st.IsolatedLayers = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                st.PreIsolationVisibility = new Dictionary<string, bool>();
                st.UnsupportedEntitySummary = parsed.Summarize();
                // The "Imported" prefix marks this as a normal result, and RefreshCadUi hides it
                // from the status row.
                st.ImportStatus = $"Imported {full.EntityCount} entities on {full.Layers.Count} layers.";
                // The parser version is stored with the state and is part of the cache key, so
                // geometry cached under another version is not reused.
                st.ParserVersion = 2;
                st.IsVisible = true;
            }
            catch (Exception ex)
            { DorleVanDialog.Show(Window.GetWindow(this), "Import failed while normalizing geometry:\n" + ex.Message, "DXF Import", MessageBoxButton.OK, MessageBoxImage.Warning); return; }

            // The new full store is installed only after the state write succeeded, so state and
            // geometry describe the same file.
            _cadFullStore = full;
            ApplyLayerFilterAndRebuild();
            // The key uses the same six inputs as LoadOrParseInto, taken from the state just
            // written, so a later reload can find this entry.
            string key = CadGeometryCache.ComputeCacheKey(st.SourceFileHash, st.ParserVersion,
                st.ConfirmedUnits, st.PlacementMode, st.LocalOriginOffsetX, st.LocalOriginOffsetY);
            CadGeometryCache.SaveGeometry(key, full);

            // The view is fitted before the redraw below, so the first frame already shows the
            // imported extents.
            if (review.FitImportedCad) FitViewToContent();
            RefreshCadUi();
            DrawPlan();
        }

        private void RelocateCad_Click(object sender, RoutedEventArgs e)
        {
            CadReferenceState? st = CadStateOrNull;
            if (st == null || !st.IsLoaded) return;

            var dlg = new OpenFileDialog { Filter = "DXF drawing (*.dxf)|*.dxf", Title = "Re-link CAD reference file" };
            if (dlg.ShowDialog(Window.GetWindow(this)) != true) return;

            // Verify the new file matches what was imported (hash), so a different file
            // with the same name is not silently linked.
            string newHash = CadDxfImporter.ComputeFileHash(dlg.FileName);
            // The check only runs when a hash was saved; with an empty stored hash, any chosen
            // file is accepted.
            if (!string.IsNullOrEmpty(st.SourceFileHash) &&
                !string.Equals(newHash, st.SourceFileHash, StringComparison.OrdinalIgnoreCase))
            {
                DorleVanDialog.Show(Window.GetWindow(this), "The selected file's contents do not match the saved CAD reference (hash mismatch). A different\nfile with the same name is not accepted. Import it as a new reference if that is intended.",
                    "Re-link CAD File", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            // The new path is stored before loading, so even if the reload fails the reference now
            // points at the chosen file.
            st.SourceFilePath = dlg.FileName;
            try { LoadOrParseInto(st, dlg.FileName); }
            catch (Exception ex) { st.ImportStatus = "Reload failed: " + ex.Message; }
            RefreshCadUi();
            DrawPlan();
        }

        private void ShowCad_Changed(object sender, RoutedEventArgs e)
        {
            CadReferenceState? st = CadStateOrNull; if (st == null) return;
            // Only the flag changes; DrawCadReference reads IsVisible and skips drawing when it is
            // false.
            st.IsVisible = (sender as CheckBox)?.IsChecked == true;
            DrawPlan();
        }

        private void SnapToCad_Changed(object sender, RoutedEventArgs e)
        {
            CadReferenceState? st = CadStateOrNull; if (st == null) return;
            // No redraw is needed, since the flag only affects snapping on later pointer input.
            st.IsSnapEnabled = (sender as CheckBox)?.IsChecked == true;
        }

        private void ManageLayers_Click(object sender, RoutedEventArgs e)
        {
            CadReferenceState? st = CadStateOrNull;
            // If no full store exists, the filtered store is used, so the dialog still opens, but
            // it can only show layers that were not removed.
            CadGeometryStore? full = _cadFullStore ?? _cadStore;
            if (st == null || full == null) return;
            // The callback re-filters and redraws after each change in the dialog, so the plan
            // updates while the dialog is still open.
            var dlg = new CadLayerManagerDialog(full, st, () => { ApplyLayerFilterAndRebuild(); DrawPlan(); })
            { Owner = Window.GetWindow(this) };
            dlg.ShowDialog();
            // The dialog already rebuilt as changes were made; refresh the status row.
            ApplyLayerFilterAndRebuild();
            DrawPlan();
            RefreshCadUi();
        }

        private void RemoveCad_Click(object sender, RoutedEventArgs e)
        {
            CadReferenceState? st = CadStateOrNull; if (st == null || !st.IsLoaded) return;
            if (DorleVanDialog.Show(Window.GetWindow(this),
                "Remove the CAD reference? The PDF background and all DorleVan elements are unaffected, and the\noriginal .dxf file on disk is not deleted.",
                "Remove CAD Reference", MessageBoxButton.OKCancel, MessageBoxImage.Question) != MessageBoxResult.OK) return;

            // The state is reset and all geometry cleared; the PDF background and the plan
            // elements are separate fields and are not touched.
            st.Reset();
            _cadFullStore = null; _cadStore = null; _cadBatches = null; _cadVisualRender = null; _cadHost?.Clear();
            RefreshCadUi();
            DrawPlan();
        }

        private void RefreshCadUi()
        {
            CadReferenceState? st = CadStateOrNull;
            bool loaded = st?.IsLoaded == true;
            // The details panel is collapsed when there is no state or no loaded reference, before
            // the early return below.
            CadDetailsPanel.Visibility = loaded ? Visibility.Visible : Visibility.Collapsed;
            if (st == null) return;
            // When nothing is loaded, the file row reads "(none)" and the units row is empty,
            // while the checkboxes still mirror the state's flags.
            CadFileText.Text = loaded ? Path.GetFileName(st.SourceFilePath) : "(none)";
            CadUnitsText.Text = loaded ? st.ConfirmedUnits.ToString() : "";
            ShowCadCheck.IsChecked = st.IsVisible;
            SnapToCadCheck.IsChecked = st.IsSnapEnabled;

            // Offer Re-link only when the source file is missing.
            bool missing = loaded && (string.IsNullOrEmpty(st.SourceFilePath) || !System.IO.File.Exists(st.SourceFilePath));
            RelocateCadButton.Visibility = missing ? Visibility.Visible : Visibility.Collapsed;

            // Keep the compact status clean — the file/units rows already show the
            // result, so don't duplicate a "Loaded N entities…" line after a normal
            // import/reload. Only surface a status when something needs attention.
            bool okMsg = st.ImportStatus.StartsWith("Imported", StringComparison.Ordinal)
                      || st.ImportStatus.StartsWith("Loaded", StringComparison.Ordinal);
            // For example, "Loaded 120 entities on 8 layers." gives an empty status row, while
            // "CAD reload failed: …" is shown.
            CadStatusText.Text = (loaded && !okMsg) ? st.ImportStatus : "";
        }

        // ---------------- Enquire Layer (view-only interrogation) ----------------

        private void EnquireLayer_Click(object sender, RoutedEventArgs e)
        {
            CadReferenceState? st = CadStateOrNull;
            // Enquiring needs the filtered store, because the hit test below runs only on visible,
            // non-removed layers.
            if (st == null || !st.IsLoaded || _cadStore == null)
            {
                DorleVanDialog.Show(Window.GetWindow(this), "Import a CAD reference first.", "Enquire Layer",
                    MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            // Any active drawing command is ended first, so a click in enquire mode is not also
            // taken by another tool.
            ExitCurrentDrawingCommand();
            _isCadEnquireMode = true;
            PlanCanvas.Cursor = Cursors.Cross;
            _cadInstructionText = "Enquire Layer: click a CAD entity";
            UpdateStatusBar();
            DrawPlan();
        }

        private void MoveCad_Click(object sender, RoutedEventArgs e)
        {
            CadReferenceState? st = CadStateOrNull;
            if (st == null || !st.IsLoaded)
            {
                DorleVanDialog.Show(Window.GetWindow(this), "Import a CAD reference first.", "Move CAD",
                    MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            ExitCurrentDrawingCommand();
            _isCadMoveMode = true;
            // Step 1 means the tool is waiting for the base point of the move.
            _cadMoveStep = 1;
            PlanCanvas.Cursor = Cursors.Cross;
            _cadInstructionText = "Move CAD: pick base point";
            UpdateStatusBar();
            DrawPlan();
        }

        private void EnquireLayerAtPoint(Point worldPt)
        {
            CadReferenceState? st = CadStateOrNull;
            // Without state or geometry, enquire mode is switched off instead of waiting for
            // another click.
            if (st == null || _cadStore == null) { _isCadEnquireMode = false; return; }

            // world → stored CAD world: subtract the current move offset.
            double cx = worldPt.X - st.MoveOffsetX;
            double cy = worldPt.Y - st.MoveOffsetY;
            // Eight pixels are converted to world units through the view scale; at 40 px per unit,
            // tol = 0.2. Math.Abs keeps the tolerance positive if the scale term is negative.
            double tol = 8.0 / Math.Abs(_viewMatrix.M11);   // 8 screen px tolerance
            string? layer = FindNearestCadLayer(cx, cy, tol);
            // The mode stays active after each result, so the user can click more entities until
            // Esc.
            _cadInstructionText = layer != null
                ? "Layer: " + layer + "   (click another entity, or press Esc to finish)"
                : "No CAD entity near the click — try again closer, or press Esc to finish.";
            UpdateStatusBar();
            DrawPlan();
        }

        // Nearest-layer hit test on the visible layers of the active store. Uses the
        // store's spatial index (candidates within the search radius) first, then
        // checks the visuals against their bounds.
        private string? FindNearestCadLayer(double x, double y, double tolWorld)
        {
            if (_cadStore == null) return null;
            Vec2 q = new(x, y);
            // The search reaches three times the click tolerance; a tolerance of 0.2 gives a
            // radius of 0.6 world units.
            double searchRadius = tolWorld * 3.0;
            string? best = null; double bestDist = double.MaxValue;

            // Candidates from the spatial index are pre-filtered to visible layers by the
            // callback; the nearest one wins.
            if (_cadStore.Index != null)
            {
                foreach (CadPrimitive p in _cadStore.Index.Query(q, searchRadius, CadPrimVisibleForSnap))
                {
                    double d = CadPrimDistance(p, q);
                    if (d < bestDist) { bestDist = d; best = p.Layer; }
                }
            }
            // A hit from the index inside the radius is returned at once, without scanning the
            // visuals.
            if (best != null && bestDist <= searchRadius) return best;

            // Check visuals against their bounds as well.
            foreach (CadVisual v in _cadStore.Visuals)
            {
                if (!CadLayerVisible(v.Layer)) continue;
                Aabb b = v.Bounds;
                if (b.IsEmpty) continue;
                // Distance from the point to the bounding box along each axis, 0 when inside. For
                // example, x = 5 with MinX = 2 and MaxX = 4 gives dx = 1.
                double dx = x < b.MinX ? b.MinX - x : (x > b.MaxX ? x - b.MaxX : 0);
                double dy = y < b.MinY ? b.MinY - y : (y > b.MaxY ? y - b.MaxY : 0);
                // A fill covering the point counts as distance 0; otherwise the distance to the
                // box is used.
                double d = (v is CadVisualFill f && f.CoversPoint(q)) ? 0 : Math.Sqrt(dx * dx + dy * dy);
                if (d < bestDist) { bestDist = d; best = v.Layer; }
            }
            // The result is filtered against the same radius, so a far-away nearest entity gives
            // null.
            return bestDist <= searchRadius ? best : null;
        }

        // Cheap distance from a point to a primitive's drawn geometry, for
        // hit-testing only (nearest candidate within the index's search radius).
        private static double CadPrimDistance(CadPrimitive p, Vec2 q)
        {
            switch (p)
            {
                case CadLine l:
                    return DistPointSeg(q, l.A, l.B);
                case CadCircle c:
                    // Distance to the circle line, not to its centre. For example, centre (0,0),
                    // radius 2 and q = (3,0) give 1, and so does q = (1,0).
                    return Math.Abs((q - c.Center).Length - c.Radius);
                case CadArc a:
                    // Inside the counter-clockwise sweep, the radial distance applies; outside it,
                    // the distance to the nearer endpoint.
                    if (CadAngles.InCcwSweep(Math.Atan2(q.Y - a.Center.Y, q.X - a.Center.X), a.StartAngle, a.EndAngle))
                        return Math.Abs((q - a.Center).Length - a.Radius);
                    return Math.Min((q - a.Start).Length, (q - a.End).Length);
                case CadEllipticalArc e:
                {
                    // A full ellipse is sampled over 2π from parameter 0; an arc is sampled over
                    // its normalised sweep from its start parameter.
                    double s0 = e.IsFullEllipse ? 0 : e.StartParam;
                    double sweep = e.IsFullEllipse ? Math.PI * 2.0 : CadAngles.Norm(e.EndParam - e.StartParam);
                    double best = double.MaxValue;
                    // 49 evenly spaced samples, k = 0 to 48, with both ends included; the result
                    // is an approximation, which is enough for picking.
                    for (int k = 0; k <= 48; k++)
                        best = Math.Min(best, (q - e.PointAt(s0 + sweep * k / 48.0)).Length);
                    return best;
                }
                default:
                    // Unhandled primitive types return the largest value, so they never win a
                    // nearest-layer search.
                    return double.MaxValue;
            }
        }
    }
}
