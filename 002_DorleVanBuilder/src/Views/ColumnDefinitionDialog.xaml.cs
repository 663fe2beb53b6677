/*
 * Collects a column's cross-section, level range, orientation and insertion point in a modal WPF
 * dialog, and keeps a scaled preview of the shape in step with the inputs. The constructor fills
 * the combos and loads the initial values into the controls. The Checked, TextChanged and
 * SizeChanged handlers each redraw through UpdatePreview, and Shape_Checked also shows or hides
 * the field groups that belong to the chosen shape. The public properties are written only in
 * Ok_Click, and the caller reads them once DialogResult is true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.Views
{
    /// <summary>
    /// Modal dialog for defining a column's cross-section + level range.
    /// </summary>
    public partial class ColumnDefinitionDialog : Window
    {
        /// <summary>
        /// Ok_Click writes only the dimension properties of the chosen shape; the others keep their
        /// default of zero, so read them according to Shape.
        /// </summary>
        public ColumnShape    Shape            { get; private set; }
        public double         ColumnWidth      { get; private set; }
        public double         Depth            { get; private set; }
        public double         Size             { get; private set; }
        public double         Diameter         { get; private set; }
        public string         BaseLevelName    { get; private set; } = string.Empty;
        public string         TopLevelName     { get; private set; } = string.Empty;
        public ColumnOrientationMode OrientationMode { get; private set; }
        /// <summary>
        /// Starts at 90, the same value Ok_Click stores for Horizontal; Vertical stores 0 and Angle
        /// stores the typed number.
        /// </summary>
        public double                RotationAngleDegrees { get; private set; } = 90.0;
        public ColumnInsertionPoint  InsertionPoint       { get; private set; }

        // levelNames is ordered bottom-to-top.
        public ColumnDefinitionDialog(
            IEnumerable<string>      levelNames,
            ColumnShape              initialShape              = ColumnShape.Rectangular,
            double                   initialWidth              = 400,
            double                   initialDepth              = 800,
            double                   initialSize               = 400,
            double                   initialDiameter           = 500,
            string                   initialBaseLevelName      = "",
            string                   initialTopLevelName       = "",
            ColumnOrientationMode    initialOrientationMode    = ColumnOrientationMode.Horizontal,
            double                   initialRotationAngleDegrees = 90.0,
            ColumnInsertionPoint    initialInsertionPoint       = ColumnInsertionPoint.Center)
        {
            InitializeComponent();

            var levels = levelNames.ToList();
            foreach (var name in levels)
            {
                BaseLevelCombo.Items.Add(name);
                TopLevelCombo.Items.Add(name);
            }
            BaseLevelCombo.SelectedIndex = 0;
            // The list runs bottom to top, so the base defaults to the lowest level and the top to
            // the highest; Math.Max keeps the index at 0 rather than -1 when no levels are given.
            TopLevelCombo.SelectedIndex  = Math.Max(0, levels.Count - 1);

            // The order of these five items is the index mapping used by the switch below and by
            // the one in Ok_Click, so reordering them means changing both switches.
            InsertionPointCombo.Items.Add("Center");
            InsertionPointCombo.Items.Add("Top Left");
            InsertionPointCombo.Items.Add("Top Right");
            InsertionPointCombo.Items.Add("Bottom Left");
            InsertionPointCombo.Items.Add("Bottom Right");
            InsertionPointCombo.SelectedIndex = 0;

            // A zero or negative initial value is replaced by a default before display; the F0
            // format drops decimals, so 412.6 shows as 413.
            WidthBox.Text    = (initialWidth    > 0 ? initialWidth    : 400).ToString("F0");
            DepthBox.Text    = (initialDepth    > 0 ? initialDepth    : 400).ToString("F0");
            SizeBox.Text     = (initialSize     > 0 ? initialSize     : 400).ToString("F0");
            DiameterBox.Text = (initialDiameter > 0 ? initialDiameter : 500).ToString("F0");

            // Only Square and Circular change a radio here; any other shape leaves the shape
            // radios as they start.
            if (initialShape == ColumnShape.Square)   SquareRadio.IsChecked = true;
            else if (initialShape == ColumnShape.Circular) CircleRadio.IsChecked = true;

            // A preset level name is applied only if it is one of the supplied levels; otherwise
            // the default selection stays.
            if (!string.IsNullOrEmpty(initialBaseLevelName) && levels.Contains(initialBaseLevelName))
                BaseLevelCombo.SelectedItem = initialBaseLevelName;
            if (!string.IsNullOrEmpty(initialTopLevelName) && levels.Contains(initialTopLevelName))
                TopLevelCombo.SelectedItem = initialTopLevelName;

            if      (initialOrientationMode == ColumnOrientationMode.Vertical) VerticalRadio.IsChecked = true;
            else if (initialOrientationMode == ColumnOrientationMode.Angle)
            {
                AngleRadio.IsChecked = true;
                AngleBox.Text = initialRotationAngleDegrees.ToString("F0");
            }

            // Center, and any value outside the four corners, maps to index 0.
            InsertionPointCombo.SelectedIndex = initialInsertionPoint switch
            {
                ColumnInsertionPoint.TopLeft     => 1,
                ColumnInsertionPoint.TopRight    => 2,
                ColumnInsertionPoint.BottomLeft  => 3,
                ColumnInsertionPoint.BottomRight => 4,
                _                               => 0
            };
        }

        /// <summary>
        /// The first real drawing happens here, because before layout the canvas has no ActualWidth
        /// or ActualHeight and UpdatePreview exits early.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e) => UpdatePreview();

        private void Shape_Checked(object sender, RoutedEventArgs e)
        {
            // The null check lets the handler return harmlessly if a radio's Checked event fires
            // while InitializeComponent is still loading the XAML, before the named panels are
            // assigned.
            if (RectFields == null) return;
            bool circle = CircleRadio.IsChecked == true;
            bool square = SquareRadio.IsChecked == true;

            RectFields.Visibility     = RectRadio.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
            SquareFields.Visibility   = square                      ? Visibility.Visible : Visibility.Collapsed;
            CircleFields.Visibility   = circle                      ? Visibility.Visible : Visibility.Collapsed;
            OrientationPanel.Visibility = circle ? Visibility.Collapsed : Visibility.Visible;
            // Square and circular sections hide the Horizontal and Vertical choices, which leaves
            // Angle as the only orientation for a square.
            HorizontalRadio.Visibility  = (square || circle) ? Visibility.Collapsed : Visibility.Visible;
            VerticalRadio.Visibility    = (square || circle) ? Visibility.Collapsed : Visibility.Visible;

            // Switching to square while Horizontal or Vertical is selected would leave a hidden
            // choice active, so Angle is selected instead.
            if (square && (HorizontalRadio.IsChecked == true || VerticalRadio.IsChecked == true))
                AngleRadio.IsChecked = true;

            AngleFields.Visibility = (!circle && AngleRadio.IsChecked == true)
                ? Visibility.Visible : Visibility.Collapsed;

            // Circular columns hide the insertion point because Ok_Click always stores Center for
            // them.
            if (InsertionPointPanel != null)
                InsertionPointPanel.Visibility = circle ? Visibility.Collapsed : Visibility.Visible;

            UpdatePreview();
        }

        private void Orientation_Checked(object sender, RoutedEventArgs e)
        {
            // Same early-return guard as Shape_Checked, for events raised before the panels exist.
            if (AngleFields == null) return;
            AngleFields.Visibility = AngleRadio.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
            UpdatePreview();
        }

        private void DimBox_TextChanged(object sender, TextChangedEventArgs e) => UpdatePreview();
        private void PreviewCanvas_SizeChanged(object sender, SizeChangedEventArgs e) => UpdatePreview();

        /// <summary>
        /// Validates and stores the values step by step. A failed check writes ErrorText and
        /// returns with the dialog still open; only a full pass sets DialogResult and closes.
        /// </summary>
        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            ErrorText.Text = string.Empty;

            if (RectRadio.IsChecked == true)
            {
                // TryParsePositive only validates, so each value is parsed a second time once both
                // checks pass.
                if (!TryParsePositive(WidthBox.Text, "Width") ||
                    !TryParsePositive(DepthBox.Text, "Depth"))
                    return;
                Shape       = ColumnShape.Rectangular;
                ColumnWidth = double.Parse(WidthBox.Text);
                Depth       = double.Parse(DepthBox.Text);
            }
            else if (SquareRadio.IsChecked == true)
            {
                if (!TryParsePositive(SizeBox.Text, "Size")) return;
                Shape = ColumnShape.Square;
                Size  = double.Parse(SizeBox.Text);
            }
            else
            {
                if (!TryParsePositive(DiameterBox.Text, "Diameter")) return;
                Shape    = ColumnShape.Circular;
                Diameter = double.Parse(DiameterBox.Text);
            }

            if (AngleRadio.IsChecked == true)
            {
                // The angle only has to parse; any value is accepted, including negatives and
                // values over 360.
                if (!double.TryParse(AngleBox.Text, out double angle))
                {
                    ErrorText.Text = "Angle must be a number.";
                    return;
                }
                OrientationMode      = ColumnOrientationMode.Angle;
                RotationAngleDegrees = angle;
            }
            else if (VerticalRadio.IsChecked == true)
            {
                OrientationMode      = ColumnOrientationMode.Vertical;
                RotationAngleDegrees = 0;
            }
            else
            {
                OrientationMode      = ColumnOrientationMode.Horizontal;
                RotationAngleDegrees = 90;
            }

            BaseLevelName = BaseLevelCombo.SelectedItem?.ToString() ?? string.Empty;
            TopLevelName  = TopLevelCombo.SelectedItem?.ToString()  ?? string.Empty;

            // Circular columns always store Center, whatever the hidden combo holds; otherwise the
            // index follows the item order set in the constructor.
            InsertionPoint = CircleRadio.IsChecked == true
                ? ColumnInsertionPoint.Center
                : InsertionPointCombo.SelectedIndex switch
                {
                    1    => ColumnInsertionPoint.TopLeft,
                    2    => ColumnInsertionPoint.TopRight,
                    3    => ColumnInsertionPoint.BottomLeft,
                    4    => ColumnInsertionPoint.BottomRight,
                    _    => ColumnInsertionPoint.Center
                };

            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Rebuilds the preview from scratch on each call. It reads the text boxes directly and
        /// falls back to default dimensions when the text does not parse, so half-typed input still
        /// draws.
        /// </summary>
        private void UpdatePreview()
        {
            if (PreviewCanvas == null) return;
            PreviewCanvas.Children.Clear();

            double cw = PreviewCanvas.ActualWidth;
            double ch = PreviewCanvas.ActualHeight;
            // Nothing is drawn when either side is below 20 pixels; this also covers the zero size
            // before the first layout pass.
            if (cw < 20 || ch < 20) return;

            double cx = cw / 2, cy = ch / 2;

            if (CircleRadio?.IsChecked == true)
            {
                double diam = double.TryParse(DiameterBox.Text, out double dv) ? dv : 500;
                // The scale always makes the diameter 65% of the smaller canvas side, so the drawn
                // circle keeps the same size and only the label changes. On a 200×150 canvas, r =
                // 150 × 0.65 / 2 = 48.75 for any diameter.
                double scale = Math.Min(cw, ch) * 0.65 / diam;
                double r = diam * scale / 2;
                var ellipse = new Ellipse { Width = r * 2, Height = r * 2,
                    Stroke = Brushes.LightSkyBlue, StrokeThickness = 2,
                    Fill = new SolidColorBrush(Color.FromArgb(40, 100, 160, 220)) };
                Canvas.SetLeft(ellipse, cx - r); Canvas.SetTop(ellipse, cy - r);
                PreviewCanvas.Children.Add(ellipse);
                AddDimLabel(PreviewCanvas, $"∅{diam:F0}", cx, cy + r + 10);
                return;
            }

            double shapeW, shapeH;
            if (SquareRadio?.IsChecked == true)
            {
                double s = double.TryParse(SizeBox.Text, out double sv) ? sv : 400;
                shapeW = shapeH = s;
            }
            else
            {
                shapeW = double.TryParse(WidthBox.Text, out double wv) ? wv : 400;
                shapeH = double.TryParse(DepthBox.Text, out double dv) ? dv : 800;
            }

            // Horizontal previews at 90 degrees and Vertical at 0, matching what Ok_Click stores;
            // an angle that does not parse previews as 0.
            double angleDeg = AngleRadio?.IsChecked == true
                ? (double.TryParse(AngleBox.Text, out double av) ? av : 0)
                : (VerticalRadio?.IsChecked == true ? 0 : 90);

            // Bounding box of rotated shape
            double rad  = angleDeg * Math.PI / 180;
            // The absolute cosine and sine give the axis-aligned bounding box of the rotated
            // rectangle in any quadrant. For 400×800 at 90 degrees, bw = 800 and bh = 400.
            double cosA = Math.Abs(Math.Cos(rad)), sinA = Math.Abs(Math.Sin(rad));
            double bw   = shapeW * cosA + shapeH * sinA;
            double bh   = shapeW * sinA + shapeH * cosA;

            const double dimSpace = 28;
            double drawH  = ch - dimSpace;
            // Fits the bounding box into 80% of the width and 80% of the height above the label
            // strip. For a 300×228 canvas and that 800×400 box, drawH = 200 and scale2 =
            // min(240/800, 160/400) = 0.3, which gives pw = 60 and ph = 120.
            double scale2 = Math.Min(cw * 0.8 / bw, drawH * 0.8 / bh);
            double pw = shapeW * scale2 / 2, ph = shapeH * scale2 / 2;
            // The shape is centred in the area above the dimSpace strip, not on the canvas centre
            // cy.
            double pcy = drawH / 2;

            // Rotated rectangle corners
            var corners = new[]
            {
                RotatePoint(-pw, -ph, angleDeg),
                RotatePoint( pw, -ph, angleDeg),
                RotatePoint( pw,  ph, angleDeg),
                RotatePoint(-pw,  ph, angleDeg),
            };

            var poly = new Polygon
            {
                Stroke = Brushes.LightSkyBlue, StrokeThickness = 2,
                Fill = new SolidColorBrush(Color.FromArgb(40, 100, 160, 220))
            };
            foreach (var corner in corners)
                poly.Points.Add(new System.Windows.Point(cx + corner.X, pcy + corner.Y));
            PreviewCanvas.Children.Add(poly);

            // pw·sinA + ph·cosA is half the rotated height, so the label sits 8 pixels below the
            // lowest corner; in the example above that is 100 + 60 + 8 = 168.
            double labelY = pcy + (pw * sinA + ph * cosA) + 8;
            string dimLabel = SquareRadio?.IsChecked == true
                ? $"{shapeW:F0}×{shapeW:F0}"
                : $"{shapeW:F0}×{shapeH:F0}";
            AddDimLabel(PreviewCanvas, dimLabel, cx, labelY);
        }

        /// <summary>
        /// Applies the standard rotation matrix about the origin. Canvas y grows downward, so a
        /// positive angle turns the point clockwise on screen; at 90 degrees, (-60, -120) becomes
        /// (120, -60).
        /// </summary>
        private static System.Windows.Point RotatePoint(double x, double y, double angleDeg)
        {
            double rad = angleDeg * Math.PI / 180;
            return new System.Windows.Point(
                x * Math.Cos(rad) - y * Math.Sin(rad),
                x * Math.Sin(rad) + y * Math.Cos(rad));
        }

        /// <summary>
        /// Measures the TextBlock with unbounded space so DesiredSize is known before layout and
        /// the label can be centred on cx; labelY is its top edge.
        /// </summary>
        private static void AddDimLabel(Canvas c, string text, double cx, double labelY)
        {
            var tb = new TextBlock { Text = text, Foreground = Brushes.LightGray, FontSize = 11 };
            c.Children.Add(tb);
            tb.Measure(new System.Windows.Size(double.PositiveInfinity, double.PositiveInfinity));
            Canvas.SetLeft(tb, cx - tb.DesiredSize.Width / 2);
            Canvas.SetTop(tb, labelY);
        }

        /// <summary>
        /// Rejects text that does not parse and values of zero or below, writing the field name
        /// into ErrorText.
        /// </summary>
        private bool TryParsePositive(string text, string field)
        {
            if (!double.TryParse(text, out double v) || v <= 0)
            {
                ErrorText.Text = $"{field} must be a positive number.";
                return false;
            }
            return true;
        }

        private void InsertionInfoBtn_Click(object sender, RoutedEventArgs e)
        {
            // Owner ties the info window to this dialog, and ShowDialog blocks until the info
            // window is closed.
            var dlg = new InsertionPointInfoWindow { Owner = this };
            dlg.ShowDialog();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
