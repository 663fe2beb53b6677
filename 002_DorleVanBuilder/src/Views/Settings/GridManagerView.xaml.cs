/*
 * Drives a grid-line editor panel from whichever GridManagerViewModel is its DataContext. It
 * forwards the X and Y tables' row selections into that view model, turns its RequestClose event
 * into the host-supplied CloseAction, and draws its PreviewLines onto a canvas. A draw happens in
 * three cases: once, deferred, after a view model is wired; on every PreviewLines change
 * notification; and on every canvas resize. Each draw clears the canvas and rebuilds it, so
 * repeated triggers never stack shapes. The old view model's handlers are removed before a new one
 * is hooked, so only the current view model drives the view.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using DorleVan.Builder.ViewModels;


namespace DorleVan.Builder.Views.Settings
{
    public partial class GridManagerView : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Set by the host and invoked when the view model raises RequestClose; while it is null a
        /// close request does nothing.
        /// </summary>
        public Action? CloseAction { get; set; }

        public GridManagerView()
        {
            InitializeComponent();

            // Wire the ViewModel's close event
            DataContextChanged += (_, _) => WireViewModel();

            // Row selection → ViewModel
            XGridData.SelectionChanged += OnXGridSelectionChanged;
            YGridData.SelectionChanged += OnYGridSelectionChanged;

            // Redraw the preview at the new scale whenever the canvas is laid out or resized
            GridPreviewCanvas.SizeChanged += (_, _) => DrawFromVm();
        }

        /// <summary>
        /// The view model whose events are currently hooked, kept so WireViewModel can detach from
        /// it on the next DataContext change; without it a replaced view model would keep redrawing
        /// or closing this view.
        /// </summary>
        private DorleVan.Builder.ViewModels.GridManagerViewModel? _wiredVm;

        private void WireViewModel()
        {
            if (_wiredVm != null)           // unhook the old VM first
            {
                _wiredVm.RequestClose   -= OnRequestClose;
                _wiredVm.PropertyChanged -= OnVmPropertyChanged;
                _wiredVm = null;
            }

            // A DataContext of any other type, or null, leaves nothing hooked and _wiredVm null,
            // so no close or redraw events arrive until a GridManagerViewModel is set.
            if (DataContext is DorleVan.Builder.ViewModels.GridManagerViewModel vm)
            {
                vm.RequestClose    += OnRequestClose;
                vm.PropertyChanged +=  OnVmPropertyChanged;
                _wiredVm = vm;

                // Draw the FIRST preview at Loaded priority so the grid has been laid
                // out and Canvas.ActualWidth/ActualHeight are > 0. (The DataContext
                // often arrives before the first layout pass.)
                Dispatcher.BeginInvoke(new Action(DrawFromVm), DispatcherPriority.Loaded);
            }
        }

        /// <summary>Draws the current preview from the ViewModel (guarded against unsized canvas).</summary>
        private void DrawFromVm()
        {
            // Reads DataContext fresh rather than _wiredVm, so resizes before wiring simply draw
            // nothing.
            if (DataContext is DorleVan.Builder.ViewModels.GridManagerViewModel vm)
                DrawPreview(vm.PreviewLines);
        }

        /// <summary>Redraw the preview whenever a property changes that affects it.</summary>
        private void OnVmPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Only PreviewLines notifications cause a redraw; every other property change is
            // ignored here.
            if (e.PropertyName == nameof(DorleVan.Builder.ViewModels.GridManagerViewModel.PreviewLines)
                && DataContext is DorleVan.Builder.ViewModels.GridManagerViewModel vm)
            {
                DrawPreview(vm.PreviewLines);
            }
        }

        // ── Close ─────────────────────────────────────────────────────────

        private void OnRequestClose(bool _) => CloseAction?.Invoke();

        // ── Flag selection tracking ───────────────────────────────────────

        private void OnXGridSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Passes the whole current selection rather than the added and removed items in e, so
            // the view model always receives the complete set; the Cast expects every selected
            // item to be a GridDisplayRow.
            if (DataContext is DorleVan.Builder.ViewModels.GridManagerViewModel vm)
                vm.SetSelectedXRows(XGridData.SelectedItems.Cast<DorleVan.Builder.ViewModels.GridDisplayRow>());
        }

        private void OnYGridSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DataContext is DorleVan.Builder.ViewModels.GridManagerViewModel vm)
                vm.SetSelectedYRows(YGridData.SelectedItems.Cast<DorleVan.Builder.ViewModels.GridDisplayRow>());
        }

        // ── Canvas preview ────────────────────────────────────────────────

        private void DrawPreview(IReadOnlyList<GridPreviewLine> lines)
        {
            // Clearing first makes each call a full replacement, and an empty line list leaves the
            // canvas blank.
            GridPreviewCanvas.Children.Clear();
            if (lines.Count == 0) return;

            double w = GridPreviewCanvas.ActualWidth;
            double h = GridPreviewCanvas.ActualHeight;
            // Before the first layout the canvas is 0 by 0, so nothing is drawn; the SizeChanged
            // handler draws again once a real size arrives.
            if (w <= 0 || h <= 0) return;

            // Compute bounding box with small margin
            var xLines = lines.Where(l => l.Direction == Models.GridDirection.X).ToList();
            var yLines = lines.Where(l => l.Direction == Models.GridDirection.Y).ToList();

            // Horizontal extent comes from Y-direction lines, which sit at a constant X, and
            // vertical extent from X-direction lines; a direction with no lines falls back to the
            // range 0 to 1.
            double xMin = yLines.Count > 0 ? yLines.Min(l => l.AbsolutePosition) : 0;
            double xMax = yLines.Count > 0 ? yLines.Max(l => l.AbsolutePosition) : 1;
            double yMin = xLines.Count > 0 ? xLines.Min(l => l.AbsolutePosition) : 0;
            double yMax = xLines.Count > 0 ? xLines.Max(l => l.AbsolutePosition) : 1;

            // One line, or several at the same position, gives a zero range; forcing it to 1
            // avoids dividing by zero. Example: a single Y line at 5 gives xMin 5, rangeX 1, and
            // ToScreenX(5) = 42, the left padded edge.
            double rangeX = xMax - xMin; if (rangeX == 0) rangeX = 1;
            double rangeY = yMax - yMin; if (rangeY == 0) rangeY = 1;
            // Leaves room beyond the outermost lines for the 10 px overhang and the bubbles, whose
            // centres sit 20 px out and whose radius is 10, so the bubble edge just reaches the
            // canvas border.
            const double pad = 42.0;

            // Axes scale independently, so the preview fills the canvas rather than keeping true
            // proportions. Example: w = 400 with Y lines at 0 and 6000 gives scaleX = (400 - 84) /
            // 6000, about 0.0527 px per unit.
            double scaleX = (w - pad * 2) / rangeX;
            double scaleY = (h - pad * 2) / rangeY;

            double ToScreenX(double x) => pad + (x - xMin) * scaleX;
            // Screen Y grows downward, so the model's yMin maps to h - pad at the bottom and
            // larger positions move up.
            double ToScreenY(double y) => h - pad - (y - yMin) * scaleY; // flip

            // Screen bounds of the drawn grid, with top taken from yMax because of the flip. When
            // a direction has no lines, the bounds fall back to the padded canvas edges, so the
            // perpendicular lines still span the canvas.
            double top    = xLines.Count > 0 ? ToScreenY(yMax) : pad;
            double bottom = xLines.Count > 0 ? ToScreenY(yMin) : h - pad;
            double left   = yLines.Count > 0 ? ToScreenX(xMin) : pad;
            double right  = yLines.Count > 0 ? ToScreenX(xMax) : w - pad;

            // Each brush is looked up in resources first, with a fixed colour as fallback; the
            // bubble stroke falls back to whichever line brush was resolved.
            var lineBrush   = TryFindResource("Zone1.Preview.Line")   as Brush ?? new SolidColorBrush(Color.FromRgb(43, 156, 255)) { Opacity = 0.55 };
            var bubbleFill  = TryFindResource("Zone1.Preview.BubbleFill")   as Brush ?? new SolidColorBrush(Color.FromRgb(14, 30, 48));
            var bubbleStroke= TryFindResource("Zone1.Preview.BubbleStroke") as Brush ?? lineBrush;
            var textBrush   = TryFindResource("Zone1.Preview.Label") as Brush ?? new SolidColorBrush(Color.FromRgb(234, 242, 255));

            // Draw X-direction gridlines (horizontal, at constant absolute Y)
            foreach (var line in xLines)
            {
                // Each horizontal line runs 10 px past the outermost vertical lines on both sides.
                double sy = ToScreenY(line.AbsolutePosition);
                var gLine = new System.Windows.Shapes.Line
                {
                    X1 = left - 10, Y1 = sy,
                    X2 = right + 10, Y2 = sy,
                    Stroke = lineBrush, StrokeThickness = 1.2,
                    StrokeDashArray = new DoubleCollection { 5, 3 }
                };
                GridPreviewCanvas.Children.Add(gLine);

                // A bubble labelled with the line's Id goes at both ends, centred 20 px outside
                // the bounds, which is 10 px past the end of the line.
                DrawBubble(left - 20, sy, line.Id);
                DrawBubble(right + 20, sy, line.Id);
            }

            // Draw Y-direction gridlines (vertical, at constant absolute X)
            foreach (var line in yLines)
            {
                double sx = ToScreenX(line.AbsolutePosition);
                var gLine = new System.Windows.Shapes.Line
                {
                    X1 = sx, Y1 = top - 10,
                    X2 = sx, Y2 = bottom + 10,
                    Stroke = lineBrush, StrokeThickness = 1.2,
                    StrokeDashArray = new DoubleCollection { 5, 3 }
                };
                GridPreviewCanvas.Children.Add(gLine);

                // Vertical lines get the same treatment above the top bound and below the bottom
                // bound.
                DrawBubble(sx, top - 20, line.Id);
                DrawBubble(sx, bottom + 20, line.Id);
            }

            // Local function that uses the brushes and canvas above; it draws a 20 px circle
            // centred on (cx, cy) with its label centred on the same point.
            void DrawBubble(double cx, double cy, string labelText)
            {
                var ellipse = new System.Windows.Shapes.Ellipse
                {
                    Width = 20, Height = 20,
                    Fill = bubbleFill,
                    Stroke = bubbleStroke, StrokeThickness = 1.0
                };
                Canvas.SetLeft(ellipse, cx - 10);
                Canvas.SetTop(ellipse, cy - 10);
                GridPreviewCanvas.Children.Add(ellipse);

                var tb = new TextBlock
                {
                    Text = labelText,
                    Foreground = textBrush,
                    FontSize = 9,
                    FontWeight = FontWeights.SemiBold
                };
                // Measuring with unbounded space fills DesiredSize before any layout pass, which
                // is needed to centre the label; unmeasured, DesiredSize is zero and the text
                // would sit right of and below the bubble centre.
                tb.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                Canvas.SetLeft(tb, cx - tb.DesiredSize.Width / 2);
                Canvas.SetTop(tb, cy - tb.DesiredSize.Height / 2);
                GridPreviewCanvas.Children.Add(tb);
            }
        }

        private void ProjectBasePoint_Click(object sender, RoutedEventArgs e)
        {
            DorleVanDialog.Show(
                "Project Base Point setup will be available in a future update.",
                "Project Base Point",
                MessageBoxButton.OK,
                MessageBoxImage.Information);
        }
}
}
