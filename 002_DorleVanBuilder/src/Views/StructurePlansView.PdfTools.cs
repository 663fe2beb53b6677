/*
 * Manages the plan's PDF background and two plan tools. The PDF work covers setting the origin,
 * calibrating scale, moving, and per-field edits of scale, rotation and opacity. It also renders
 * the page at a DPI chosen by quality mode or zoom, extracts its stroke geometry, and saves or
 * restores its settings through the view model. The two plan tools are distance and angle
 * measuring, and selecting an element by ID. Tool buttons only set a mode flag, a step counter and
 * the cross cursor, then redraw. The shared _pdf* fields hold the page state. Handlers that change
 * origin, scale or rotation call TransformPdfWorldLines, then DrawPlan, then SyncPdfState, so
 * world lines, the canvas and PdfState stay consistent.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Interop;
using DorleVan.Builder.Elements.Beams;
using DorleVan.Builder.Elements.Columns;
using DorleVan.Builder.Elements.Piles;
using DorleVan.Builder.Elements.Slabs;
using DorleVan.Builder.Geometry;
using DorleVan.Builder.Models;
using DorleVan.Builder.Services;
using DorleVan.Builder.ViewModels;

namespace DorleVan.Builder.Views;

public partial class StructurePlansView : UserControl
{
    private void PdfSetOrigin_Click(object sender, RoutedEventArgs e)
    {
        // When no PDF bitmap exists, the only effect is the hint dialog; no mode or cursor
        // changes.
        if (_pdfBitmap == null) { DorleVanDialog.Show("Please import a PDF background first.", "Set PDF Origin", MessageBoxButton.OK, MessageBoxImage.Information); return; }
        ExitCurrentDrawingCommand();
        // The drawing command is exited before the flag is set, and the plan is redrawn at once.
        _isPdfInsertionMode = true;
        PlanCanvas.Cursor = System.Windows.Input.Cursors.Cross;
        DrawPlan();
    }

    // ── CAL X/Y: separate X-axis and Y-axis calibration ──────────────────────

    private void CalibratePdfXY_Click(object sender, RoutedEventArgs e)
    {
        if (_pdfBitmap == null) { DorleVanDialog.Show("Please import a PDF background first.", "Cal X/Y", MessageBoxButton.OK, MessageBoxImage.Information); return; }
        ExitCurrentDrawingCommand();
        // Start with the X pair: pick two points that share the same Y
        _isPdfCalibXY = true;
        // Step numbering starts at 1 for this mode, unlike the measure tools, which start at 0.
        _pdfCalibXYStep = 1;
        PlanCanvas.Cursor = System.Windows.Input.Cursors.Cross;
        DrawPlan();
    }

    /// <summary>
    /// Rescales each axis on its own and keeps the first point of each pair fixed in world space.
    /// Only the X span of the X pair and the Y span of the Y pair count, so any offset along the
    /// other axis is ignored.
    /// </summary>
    private void ApplyPdfXYCalibration()
    {
        double worldDist_X = System.Math.Abs(_pdfCalibXY_XP2.X - _pdfCalibXY_XP1.X);
        double worldDist_Y = System.Math.Abs(_pdfCalibXY_YP2.Y - _pdfCalibXY_YP1.Y);
        // Aborts only when both spans are under 1e-6 m. If just one is, that axis is skipped below
        // and keeps its old scale.
        if (worldDist_X < 1e-6 && worldDist_Y < 1e-6)
        { DorleVanDialog.Show("Both point pairs are at the same position.", "Cal X/Y", MessageBoxButton.OK, MessageBoxImage.Warning); return; }

        if (worldDist_X >= 1e-6)
        {
            var dlgX = new PdfCalibrationDialog("Real X distance (horizontal, meters):") { Owner = System.Windows.Window.GetWindow(this) };
            // Cancelling the X dialog also skips the Y step, but the lines, plan and saved state
            // are still refreshed.
            if (!(dlgX.ShowDialog() ?? false)) { TransformPdfWorldLines(); DrawPlan(); SyncPdfState(); return; }
            double newScaleX = dlgX.RealDistanceMeters / worldDist_X;
            // Example: origin X 0, picks at 2 and 6 (span 4), real distance 8 gives factor 2. The
            // origin becomes 2 - (2 - 0) * 2 = -2 and the scale doubles, so the pick at 2 stays at
            // 2 and the one at 6 maps to -2 + 12 = 10, a span of 8.
            _pdfOriginX = _pdfCalibXY_XP1.X - (_pdfCalibXY_XP1.X - _pdfOriginX) * newScaleX;
            _pdfScaleX *= newScaleX;
            if (PdfScaleXBox != null) PdfScaleXBox.Text = _pdfScaleX.ToString("F4");
        }

        if (worldDist_Y >= 1e-6)
        {
            var dlgY = new PdfCalibrationDialog("Real Y distance (vertical, meters):") { Owner = System.Windows.Window.GetWindow(this) };
            // Cancelling here keeps the X change already applied above.
            if (!(dlgY.ShowDialog() ?? false)) { TransformPdfWorldLines(); DrawPlan(); SyncPdfState(); return; }
            double newScaleY = dlgY.RealDistanceMeters / worldDist_Y;
            // Same pivot rule as the X axis, using the first pick of the Y pair.
            _pdfOriginY = _pdfCalibXY_YP1.Y - (_pdfCalibXY_YP1.Y - _pdfOriginY) * newScaleY;
            _pdfScaleY *= newScaleY;
            if (PdfScaleYBox != null) PdfScaleYBox.Text = _pdfScaleY.ToString("F4");
        }

        // Runs once after both axes, so the lines are rebuilt with the final origin and scales
        // before the redraw and the save.
        TransformPdfWorldLines();
        DrawPlan();
        SyncPdfState();
    }

    // ── Measure tool ──────────────────────────────────────────────────────────

    private void MeasureTool_Click(object sender, RoutedEventArgs e)
    {
        ExitCurrentDrawingCommand();
        // Distance measuring starts at step 0. Earlier measure lines stay until Clear Measures.
        _isMeasuring = true;
        _measureStep = 0;
        PlanCanvas.Cursor = System.Windows.Input.Cursors.Cross;
        DrawPlan();
    }

    private void MeasureAngleTool_Click(object sender, RoutedEventArgs e)
    {
        ExitCurrentDrawingCommand();
        _isMeasuringAngle = true;
        _measureAngleStep = 0;
        // Unlike the distance tool, the angle tool sets its first prompt here.
        _cadInstructionText = "Angle: specify vertex point";
        PlanCanvas.Cursor = System.Windows.Input.Cursors.Cross;
        DrawPlan();
    }

    private void ClearMeasures_Click(object sender, RoutedEventArgs e)
    {
        // Removes both kinds of measure annotation and ends any measure in progress, so a
        // half-finished pick does not survive the clear.
        _measureLines.Clear();
        _measureAngleAnnotations.Clear();
        _isMeasuring = false;
        _measureStep = 0;
        _isMeasuringAngle = false;
        _measureAngleStep = 0;
        _cadInstructionText = null;
        DrawPlan();
    }

    // ── Select by ID ──────────────────────────────────────────────────────────

    private void SelectById_Click(object sender, RoutedEventArgs e)
    {
        // The search needs the view model's per-level collections, so nothing happens with any
        // other DataContext.
        if (DataContext is not StructurePlansViewModel vm) return;

        // A small modal prompt built in code. Owner together with CenterOwner places it over the
        // host window.
        var win = new Window
        {
            Title = "Select by ID",
            Width = 340, Height = 130,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            Owner = System.Windows.Window.GetWindow(this),
            ResizeMode = ResizeMode.NoResize,
            ShowInTaskbar = false,
            Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(15, 28, 45))
        };
        var panel = new StackPanel { Margin = new Thickness(12) };
        var label = new System.Windows.Controls.TextBlock { Text = "Enter element ID:", Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(234, 242, 255)), Margin = new Thickness(0, 0, 0, 6) };
        var input = new TextBox { Width = 308 };
        var btns = new StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, HorizontalAlignment = System.Windows.HorizontalAlignment.Right, Margin = new Thickness(0, 10, 0, 0) };
        var okBtn = new Button { Content = "OK", Width = 70, Margin = new Thickness(0, 0, 6, 0), IsDefault = true };
        // IsCancel lets Escape or this button close the window with a false result, and IsDefault
        // lets Enter trigger OK.
        var cancelBtn = new Button { Content = "Cancel", Width = 70, IsCancel = true };
        // Setting DialogResult to true is what makes ShowDialog below return true.
        okBtn.Click += (_, _) => { win.DialogResult = true; win.Close(); };
        btns.Children.Add(okBtn); btns.Children.Add(cancelBtn);
        panel.Children.Add(label); panel.Children.Add(input); panel.Children.Add(btns);
        win.Content = panel;
        input.Focus();

        if (!(win.ShowDialog() ?? false))
            return;

        // Surrounding whitespace is trimmed, and an empty or blank entry does nothing.
        string id = input.Text.Trim();
        if (string.IsNullOrEmpty(id)) return;
        SelectElementById(id, vm);
    }

    /// <summary>
    /// Searches kinds in a fixed order: columns, beams, walls, slabs, foundations, retaining walls,
    /// piles. It stops at the first level holding the ID, so if two kinds share an ID the earlier
    /// kind wins. Columns, beams and piles match Identity.InternalId; walls, foundations and
    /// retaining walls match Id.
    /// </summary>
    private void SelectElementById(string id, StructurePlansViewModel vm)
    {
        foreach (var kv in vm.ColumnsByLevel)
            if (kv.Value.Any(c => c.Identity.InternalId == id)) { SwitchToLevel(kv.Key, vm); ClearAllSelection(); _selectedColumnId = id; DrawPlan(); return; }

        foreach (var kv in vm.BeamsByLevel)
            if (kv.Value.Any(b => b.Identity.InternalId == id)) { SwitchToLevel(kv.Key, vm); ClearAllSelection(); _selectedBeamId = id; DrawPlan(); return; }

        foreach (var kv in vm.WallsByLevel)
            if (kv.Value.Any(w => w.Id == id)) { SwitchToLevel(kv.Key, vm); ClearAllSelection(); _selectedWallId = id; DrawPlan(); return; }

        foreach (var kv in vm.SlabsByLevel)
        {
            // Slabs are selected by their position in the level's list rather than by ID, hence
            // FindIndex.
            int idx = kv.Value.FindIndex(s => s.Identity.InternalId == id);
            if (idx >= 0) { SwitchToLevel(kv.Key, vm); ClearAllSelection(); _selectedSlabIndex = idx; DrawPlan(); return; }
        }

        foreach (var kv in vm.FoundationsByLevel)
            if (kv.Value.Any(f => f.Id == id)) { SwitchToLevel(kv.Key, vm); ClearAllSelection(); _selectedFoundationId = id; DrawPlan(); return; }

        foreach (var kv in vm.RetainingWallsByLevel)
            if (kv.Value.Any(r => r.Id == id)) { SwitchToLevel(kv.Key, vm); ClearAllSelection(); _selectedRetainingWallId = id; DrawPlan(); return; }

        foreach (var kv in vm.PilesByLevel)
            if (kv.Value.Any(p => p.Identity.InternalId == id)) { SwitchToLevel(kv.Key, vm); ClearAllSelection(); _selectedPileId = id; DrawPlan(); return; }

        // Reached only when no collection on any level holds the ID.
        DorleVanDialog.Show($"No element found with ID:\n{id}", "Select by ID", MessageBoxButton.OK, MessageBoxImage.Information);
    }

    private void SwitchToLevel(string levelName, StructurePlansViewModel vm)
    {
        // Matches by level name. If no level has that name, the active level is left unchanged.
        var level = vm.Levels.FirstOrDefault(l => l.Name == levelName);
        // Skips the assignment when that level is already active.
        if (level != null && vm.ActiveLevel?.Name != levelName)
            vm.ActiveLevel = level;
    }

    // ── Calibrate PDF (2-point scale/rotation) ────────────────────────────────

    private void ShowPdfCalibrationDialog()
    {
        // Uses the straight-line distance between the two picks and applies one factor to both
        // axes, keeping the first pick fixed.
        double worldDist = System.Math.Sqrt(
            (_pdfCalibWorld2.X - _pdfCalibWorld1.X) * (_pdfCalibWorld2.X - _pdfCalibWorld1.X) +
            (_pdfCalibWorld2.Y - _pdfCalibWorld1.Y) * (_pdfCalibWorld2.Y - _pdfCalibWorld1.Y));
        // Coincident picks would make the division below meaningless, so they are rejected.
        if (worldDist < 1e-6)
        { DorleVanDialog.Show("Calibration points must be different.", "Calibrate PDF", MessageBoxButton.OK, MessageBoxImage.Warning); return; }

        var dlg = new PdfCalibrationDialog(null) { Owner = System.Windows.Window.GetWindow(this) };
        // Cancelling leaves origin and scales untouched and skips the refresh.
        if (!(dlg.ShowDialog() ?? false)) return;

        double newScale = dlg.RealDistanceMeters / worldDist;
        // Example: origin (0,0), first pick (1,1), second (4,5), span 5. A real distance of 10
        // gives factor 2, so the origin moves to (1 - 2, 1 - 2) = (-1,-1) and the first pick stays
        // at (1,1).
        _pdfOriginX = _pdfCalibWorld1.X - (_pdfCalibWorld1.X - _pdfOriginX) * newScale;
        _pdfOriginY = _pdfCalibWorld1.Y - (_pdfCalibWorld1.Y - _pdfOriginY) * newScale;
        _pdfScaleX *= newScale;
        _pdfScaleY *= newScale;

        if (PdfScaleXBox != null) PdfScaleXBox.Text = _pdfScaleX.ToString("F4");
        if (PdfScaleYBox != null) PdfScaleYBox.Text = _pdfScaleY.ToString("F4");
        TransformPdfWorldLines();
        DrawPlan();
        SyncPdfState();
    }

    // ── Set PDF insertion (M-key) ─────────────────────────────────────────────

    private void ShowPdfInsertionDialog(System.Windows.Point pickedWorld)
    {
        // Translates the page so the picked world point lands on the typed target; scale and
        // rotation are untouched.
        var dlg = new PdfInsertionPointDialog
        {
            Owner = System.Windows.Window.GetWindow(this)
        };
        if (!(dlg.ShowDialog() ?? false)) return;

        // Example: a pick at (3,4) with target (0,0) shifts the origin by (-3,-4).
        double deltaX = dlg.TargetX - pickedWorld.X;
        double deltaY = dlg.TargetY - pickedWorld.Y;
        _pdfOriginX += deltaX;
        _pdfOriginY += deltaY;
        TransformPdfWorldLines();
        DrawPlan();
        SyncPdfState();
    }

    // ── Show / Hide PDF ───────────────────────────────────────────────────────

    private void ShowPdf_Changed(object sender, RoutedEventArgs e)
    {
        // Visibility affects only drawing, so the world lines are not transformed.
        _pdfVisible = ShowPdfCheck.IsChecked == true;
        DrawPlan();
        SyncPdfState();
    }

    // ── Move PDF ──────────────────────────────────────────────────────────────

    private void MovePdf_Click(object sender, RoutedEventArgs e)
    {
        // Does nothing without a bitmap, with no hint dialog, unlike the origin and calibration
        // buttons.
        if (_pdfBitmap == null) return;
        ExitCurrentDrawingCommand();
        _isPdfMoveMode = true;
        // Step 1 is the base-point pick, matching the status text.
        _pdfMoveStep = 1;
        PlanCanvas.Cursor = System.Windows.Input.Cursors.Cross;
        StatusToolText.Text = "Move PDF: pick base point";
        DrawPlan();
    }

    // ── Parameter boxes LostFocus ─────────────────────────────────────────────

    private void PdfScaleXBox_LostFocus(object sender, RoutedEventArgs e)
    {
        // Text that fails to parse, or a zero or negative scale, is ignored, and the box keeps the
        // rejected text. Parsing follows the current culture.
        if (double.TryParse(PdfScaleXBox.Text, out double v) && v > 0) { _pdfScaleX = v; TransformPdfWorldLines(); DrawPlan(); SyncPdfState(); }
    }

    private void PdfScaleYBox_LostFocus(object sender, RoutedEventArgs e)
    {
        if (double.TryParse(PdfScaleYBox.Text, out double v) && v > 0) { _pdfScaleY = v; TransformPdfWorldLines(); DrawPlan(); SyncPdfState(); }
    }

    private void PdfRotBox_LostFocus(object sender, RoutedEventArgs e)
    {
        // Any parsed angle is accepted, including negative values and values past 360;
        // PdfPtToWorld reads it in degrees.
        if (double.TryParse(PdfRotBox.Text, out double v)) { _pdfRotation = v; TransformPdfWorldLines(); DrawPlan(); SyncPdfState(); }
    }

    private void PdfOpacityBox_LostFocus(object sender, RoutedEventArgs e)
    {
        if (double.TryParse(PdfOpacityBox.Text, out double v))
        {
            // The box holds a percentage, clamped to 5..100 %, so 150 gives 1.0 and 2 gives 0.05.
            // Opacity only changes drawing, so the lines are not transformed.
            _pdfOpacity = System.Math.Clamp(v / 100.0, 0.05, 1.0);
            DrawPlan();
            SyncPdfState();
        }
    }

    // ══════════════════════════════════════════════════════════════════════════
    // PDF FULL-QUALITY RENDERING
    // ══════════════════════════════════════════════════════════════════════════

    private static System.Windows.Media.Imaging.BitmapSource SkBitmapToBitmapSource(SkiaSharp.SKBitmap skBitmap)
    {
        // Copying to Bgra8888 gives a pixel layout that matches WPF's Bgra32 whatever the source
        // color type was.
        using var argb = skBitmap.Copy(SkiaSharp.SKColorType.Bgra8888);
        var src = System.Windows.Media.Imaging.BitmapSource.Create(
            argb.Width, argb.Height, 96, 96,
            System.Windows.Media.PixelFormats.Bgra32, null,
            argb.GetPixels(), argb.ByteCount, argb.RowBytes);
        // Freezing makes the source immutable and usable from any thread.
        src.Freeze();
        return src;
    }

    /// <summary>
    /// Returns the DPIs to try in descending order, starting at the highest tier the target reaches
    /// and ending at the minimum. Example: a target of 450 gives 450, then the default, then the
    /// minimum; a target under the default yields only the minimum.
    /// </summary>
    private static int[] GetDpiFallbackChain(int targetDpi)
    {
        // If target is above max, start at max and only step down
        if (targetDpi >= StructurePlansView.PdfMaxRenderDpi)
            return new[] { StructurePlansView.PdfMaxRenderDpi, 450, StructurePlansView.PdfDefaultRenderDpi, StructurePlansView.PdfMinRenderDpi };
        if (targetDpi >= 450)
            return new[] { 450, StructurePlansView.PdfDefaultRenderDpi, StructurePlansView.PdfMinRenderDpi };
        if (targetDpi >= StructurePlansView.PdfDefaultRenderDpi)
            return new[] { StructurePlansView.PdfDefaultRenderDpi, StructurePlansView.PdfMinRenderDpi };
        return new[] { StructurePlansView.PdfMinRenderDpi };
    }

    private BitmapSource? RenderPdfPageToBitmapSafe(int targetDpi, out int actualDpi)
    {
        // Starts as the current DPI, so each early return reports the resolution of the bitmap it
        // hands back.
        actualDpi = _pdfCurrentRenderDpi;
        // Without raw bytes no new render is possible, so the existing bitmap is returned, which
        // may be null.
        if (_pdfRawBytes == null) return _pdfBitmap;

        foreach (int dpi in GetDpiFallbackChain(targetDpi))
        {
            // An out-of-memory failure moves on to the next lower DPI. Any other failure returns
            // the existing bitmap at once, with actualDpi left as the current DPI.
            try
            {
                using var skBitmap = PDFtoImage.Conversion.ToImage(_pdfRawBytes, string.Empty, _pdfPageIndex,
                    new PDFtoImage.RenderOptions(dpi, default(int?), default(int?), false, false, false,
                        PDFtoImage.PdfRotation.Rotate0, PDFtoImage.PdfAntiAliasing.All, null, null, false));
                actualDpi = dpi;
                return SkBitmapToBitmapSource(skBitmap);
            }
            catch (System.OutOfMemoryException) { /* try lower DPI */ }
            catch { return _pdfBitmap; }
        }
        // Reached when every DPI in the chain ran out of memory.
        return _pdfBitmap;
    }

    /// <summary>Computes the required DPI based on current quality mode and zoom level.</summary>
    private int ComputeRequiredDpi()
    {
        // Normal, High and Ultra pin fixed DPIs; every other value, Auto included, follows the
        // zoom.
        return _pdfQualityMode switch
        {
            PdfQualityMode.Normal => PdfMinRenderDpi,
            PdfQualityMode.High   => PdfDefaultRenderDpi,
            PdfQualityMode.Ultra  => PdfMaxRenderDpi,
            _                     => ComputeAutoDpi()   // Auto — adapts to zoom
        };
    }

    /// <summary>Converts the current plan zoom into the DPI needed to render the PDF sharply.</summary>
    private int ComputeAutoDpi()
    {
        // Without a bitmap there is no loaded page to size against.
        if (_pdfBitmap == null) return PdfDefaultRenderDpi;

        // 2834.645 is PDF points per meter (72 per inch over 0.0254 m per inch), so this is the
        // page width in meters times the calibrated X scale.
        double worldWidthMeters = (_pdfPointsW / 2834.645) * _pdfScaleX;
        // M11 is the view's horizontal scale in screen pixels per world meter; Abs keeps a
        // mirrored view positive.
        double screenCoveragePerInch = System.Math.Abs(_viewMatrix.M11);
        // Ratio of screen pixels to render pixels across the page width, measured against a render
        // at the minimum DPI so the result does not depend on the current bitmap. A 0.5 m page at
        // 4000 px per meter covers 2000 screen pixels; over a 1000-pixel render that gives 2.0,
        // which selects the default DPI.
        double basePixelWidth = (_pdfPointsW / 72.0) * PdfMinRenderDpi;
        double screenPixelsPerRenderPixel = (worldWidthMeters * screenCoveragePerInch) / basePixelWidth;
        // A higher ratio means each rendered pixel is stretched over more screen pixels, so a
        // finer render is chosen.
        if (screenPixelsPerRenderPixel < 1.2) return PdfMinRenderDpi;
        if (screenPixelsPerRenderPixel < 2.5) return PdfDefaultRenderDpi;
        if (screenPixelsPerRenderPixel < 5.0) return 450;
        return PdfMaxRenderDpi;
    }

    /// <summary>Schedules a re-render after a short idle delay; cancels any pending one.</summary>
    private void SchedulePdfRerender()
    {
        // Without the raw PDF bytes there is nothing to re-render from.
        if (_pdfRawBytes == null) return;

        // The timer is created once and reused, so its Tick handler is attached only once.
        if (_pdfRenderTimer == null)
        {
            _pdfRenderTimer = new System.Windows.Threading.DispatcherTimer
            {
                Interval = System.TimeSpan.FromMilliseconds(250)
            };
            _pdfRenderTimer.Tick += (_, _) =>
            {
                // Stopping first makes each scheduled render fire once instead of repeating every
                // 250 ms.
                _pdfRenderTimer.Stop();
                int required = ComputeRequiredDpi();
                // If a fallback left the current DPI below the required one, the next scheduled
                // tick tries the higher DPI again.
                if (required == _pdfCurrentRenderDpi) return; // already at the required resolution
                var rendered = RenderPdfPageToBitmapSafe(required, out int actualDpi);
                // Null arises only when no bitmap existed and no render succeeded, so the old
                // state is kept.
                if (rendered != null)
                {
                    _pdfBitmap        = rendered;
                    _pdfCurrentRenderDpi = actualDpi;
                    DrawPlan();
                }
            };
        }

        // Stop then Start restarts the 250 ms wait, so rapid successive calls collapse into one
        // render after they pause.
        _pdfRenderTimer.Stop();
        _pdfRenderTimer.Start();
    }

    // ── Vector geometry extraction ────────────────────────────────────────────

    /// <summary>Extracts all stroke lines from the PDF page using PdfPig.
    /// Lines are stored in PDF-local coordinate space (0..width, 0..height).</summary>
    private static List<PdfLocalLine> PdfGeometryExtract(string filePath, int pageIndex)
    {
        // The list is returned even if extraction fails part way, holding the lines gathered
        // before the failure.
        var result = new List<PdfLocalLine>();
        try
        {
            using var doc = UglyToad.PdfPig.PdfDocument.Open(filePath, null);
            // PdfPig numbers pages from 1, while the stored index is 0-based.
            var page = doc.GetPage(pageIndex + 1);
            foreach (var path in page.ExperimentalAccess.Paths)
            {
                foreach (var sub in path)
                {
                    // The subpath's start and current point: a Close ('h', or the end of 're')
                    // draws the segment from the current point back to the start.
                    UglyToad.PdfPig.Core.PdfPoint start = default, at = default;
                    foreach (var cmd in sub.Commands)
                    {
                        // The 50000 cap is checked before each command and again after each
                        // subpath and path, so every loop exits and the list never grows past it.
                        // AppendBezierChords receives the same limit.
                        if (result.Count >= 50000) break;
                        if (cmd is UglyToad.PdfPig.Core.PdfSubpath.Move move)
                        {
                            // A move starts a new subpath and adds no line of its own.
                            start = at = move.Location;
                        }
                        else if (cmd is UglyToad.PdfPig.Core.PdfSubpath.Line line)
                        {
                            result.Add(new PdfLocalLine(line.From.X, line.From.Y, line.To.X, line.To.Y));
                            at = line.To;
                        }
                        else if (cmd is UglyToad.PdfPig.Core.PdfSubpath.BezierCurve bc)
                        {
                            // Curves are flattened, so the list holds only straight segments.
                            AppendBezierChords(result, bc, 50000);
                            at = bc.EndPoint;
                        }
                        else if (cmd is UglyToad.PdfPig.Core.PdfSubpath.Close && !at.Equals(start))
                        {
                            // Skipped when the current point already equals the start, so a closed
                            // shape gets no zero-length closing segment.
                            result.Add(new PdfLocalLine(at.X, at.Y, start.X, start.Y));
                            at = start;
                        }
                    }
                    if (result.Count >= 50000) break;
                }
                if (result.Count >= 50000) break;
            }
        }
        catch { /* geometry extraction is best-effort; background image still works */ }
        return result;
    }

    /// <summary>Approximates a cubic Bezier with 4 straight-line segments.</summary>
    private static void AppendBezierChords(List<PdfLocalLine> lines,
        UglyToad.PdfPig.Core.PdfSubpath.BezierCurve bc, int maxLines)
    {
        // The endpoints are read before the cast, so the fallback chord below can use them.
        double x0 = bc.StartPoint.X, y0 = bc.StartPoint.Y;
        double x3 = bc.EndPoint.X,   y3 = bc.EndPoint.Y;
        double x1, y1, x2, y2;
        try
        {
            // The cast throws for any non-cubic curve, and the catch turns that curve into one
            // straight chord.
            var cubic = (UglyToad.PdfPig.Core.PdfSubpath.CubicBezierCurve)bc; // a quadratic one falls to the chord
            x1 = cubic.FirstControlPoint.X;  y1 = cubic.FirstControlPoint.Y;
            x2 = cubic.SecondControlPoint.X; y2 = cubic.SecondControlPoint.Y;
        }
        catch
        {
            // no exposed control points – straight chord
            if (lines.Count < maxLines) lines.Add(new PdfLocalLine(x0, y0, x3, y3));
            return;
        }
        double px = x0, py = y0;
        // Samples the curve at t = 0.25, 0.5, 0.75 and 1, with each chord starting where the
        // previous one ended. The cap can stop this early and leave a partial curve.
        for (int i = 1; i <= 4 && lines.Count < maxLines; i++)
        {
            double t = i / 4.0;
            double t2 = t * t, t3 = t2 * t, mt = 1 - t, mt2 = mt * mt, mt3 = mt2 * mt;
            // At t = 0.5 the weights are 1/8, 3/8, 3/8 and 1/8 for the start point, the two
            // control points and the end point.
            double bx = mt3 * x0 + 3 * mt2 * t * x1 + 3 * mt * t2 * x2 + t3 * x3;
            double by = mt3 * y0 + 3 * mt2 * t * y1 + 3 * mt * t2 * y2 + t3 * y3;
            lines.Add(new PdfLocalLine(px, py, bx, by));
            px = bx; py = by;
        }
    }

    // ── Convert PDF local point → world meters ────────────────────────────────

    private System.Windows.Point PdfPtToWorld(double pdfX, double pdfY)
    {
        // Page size in meters per axis, scaled by calibration. For example, a 595-point-wide page
        // at scale 1 is 595 / 2834.645 ≈ 0.21 m wide.
        double worldW = (_pdfPointsW / 2834.645) * _pdfScaleX;
        double worldH = (_pdfPointsH / 2834.645) * _pdfScaleY;
        double wx = _pdfOriginX + (pdfX / _pdfPointsW) * worldW;
        // PDF y runs upward from the page bottom. pdfY equal to the page height maps to
        // _pdfOriginY, and pdfY 0 maps to _pdfOriginY minus the page height, so the origin is
        // where the page's top-left corner lands.
        double wy = _pdfOriginY + ((pdfY / _pdfPointsH) - 1.0) * worldH;
        if (_pdfRotation == 0) return new System.Windows.Point(wx, wy);
        // Rotation is applied in screen space about the origin's screen position and then mapped
        // back to world, so it uses the current view transform.
        var base_ = WorldToScreen(_pdfOriginX, _pdfOriginY);
        var p     = WorldToScreen(wx, wy);
        double rad = _pdfRotation * System.Math.PI / 180.0;
        double dx = p.X - base_.X, dy = p.Y - base_.Y;
        // Rotates (dx, dy) with the matrix [cos sin; -sin cos]; at 90° a screen offset of (1,0)
        // becomes (0,-1).
        double rx = dx * System.Math.Cos(rad) + dy * System.Math.Sin(rad);
        double ry = -dx * System.Math.Sin(rad) + dy * System.Math.Cos(rad);
        return ScreenToWorld(base_.X + rx, base_.Y + ry);
    }

    // ── Persist PDF background to ViewModel ──────────────────────────────────

    private void SyncPdfState()
    {
        // Copies every background setting into the view model's PdfState, or does nothing when the
        // DataContext is another type.
        if (DataContext is not StructurePlansViewModel svm) return;
        var state = svm.PdfState;
        // Counted as loaded only when both a rendered bitmap and a file path exist.
        state.IsLoaded       = _pdfBitmap != null && !string.IsNullOrEmpty(_pdfFilePath);
        state.FilePath       = _pdfFilePath;
        // PdfState stores 1-based page numbers, while the view keeps a 0-based index.
        state.PageNumber     = _pdfPageIndex + 1;
        state.OriginX        = _pdfOriginX;
        state.OriginY        = _pdfOriginY;
        state.ScaleX         = _pdfScaleX;
        state.ScaleY         = _pdfScaleY;
        state.Rotation       = _pdfRotation;
        state.Opacity        = _pdfOpacity;
        state.IsVisible      = _pdfVisible;
        state.SnapEnabled    = _pdfSnapEnabled;
        state.QualityMode    = (int)_pdfQualityMode;
        state.RenderDpi      = _pdfCurrentRenderDpi;
    }

    /// <summary>
    /// Rebuilds the background by re-reading the file from disk, since PdfState holds only its path
    /// and settings.
    /// </summary>
    private void RestorePdfFromState()
    {
        if (DataContext is not StructurePlansViewModel svm) return;
        var state = svm.PdfState;
        // Nothing is restored when the state is not marked loaded or has no path.
        if (!state.IsLoaded || string.IsNullOrEmpty(state.FilePath)) return;
        if (!System.IO.File.Exists(state.FilePath))
        {
            DorleVanDialog.Show(
                $"PDF background file was not found:\n{state.FilePath}\n\nPlease import the PDF again.",
                "PDF Not Found", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        try
        {
            _pdfRawBytes   = System.IO.File.ReadAllBytes(state.FilePath);
            _pdfFilePath   = state.FilePath;
            _pdfPageIndex  = state.PageNumber - 1;
            var sizes      = PDFtoImage.Conversion.GetPageSizes(_pdfRawBytes, string.Empty).ToList();
            // A page index beyond the document's page count falls back to a fixed 595 by 842 point
            // size instead of failing.
            var pageSize   = sizes.Count > _pdfPageIndex ? sizes[_pdfPageIndex] : new System.Drawing.SizeF(595, 842);
            _pdfPointsW    = pageSize.Width;
            _pdfPointsH    = pageSize.Height;
            _pdfOriginX    = state.OriginX;
            _pdfOriginY    = state.OriginY;
            _pdfScaleX     = state.ScaleX;
            _pdfScaleY     = state.ScaleY;
            _pdfRotation   = state.Rotation;
            _pdfOpacity    = state.Opacity;
            _pdfVisible        = state.IsVisible;
            _pdfSnapEnabled    = state.SnapEnabled;
            _pdfQualityMode    = (PdfQualityMode)state.QualityMode;
            _pdfCurrentRenderDpi = state.RenderDpi;
            // Needs the raw bytes and page index set above. The saved DPI is the render target,
            // and the out argument then overwrites it with the DPI actually reached.
            _pdfBitmap = RenderPdfPageToBitmapSafe(_pdfCurrentRenderDpi, out _pdfCurrentRenderDpi);
            // Lines are extracted in page coordinates, and TransformPdfWorldLines then uses the
            // page size, origin, scales and rotation restored above.
            _pdfLocalLines = PdfGeometryExtract(state.FilePath, _pdfPageIndex);
            TransformPdfWorldLines();
            PdfScaleXBox.Text = _pdfScaleX.ToString("F4");
            PdfScaleYBox.Text = _pdfScaleY.ToString("F4");
            PdfRotBox.Text    = _pdfRotation.ToString("F2");
            // Opacity is stored as a fraction and shown as a whole percentage, matching
            // PdfOpacityBox_LostFocus.
            PdfOpacityBox.Text = (_pdfOpacity * 100).ToString("F0");
            ShowPdfCheck.IsChecked    = _pdfVisible;
            SnapToPdfCheck.IsChecked  = _pdfSnapEnabled;
            // The combo index is the enum's integer value, the same cast SyncPdfState stores.
            PdfQualityCombo.SelectedIndex = (int)_pdfQualityMode;
            PdfControlsPanel.Visibility = Visibility.Visible;
            PdfButtonsPanel.Visibility  = Visibility.Visible;
            DrawPlan();
        }
        catch (System.Exception ex)
        {
            // Failures from reading the file or its page sizes end up here as a warning. Fields
            // assigned before the failure keep their new values.
            DorleVanDialog.Show($"Failed to restore PDF background:\n{ex.Message}",
                "PDF Restore Error", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }
}
