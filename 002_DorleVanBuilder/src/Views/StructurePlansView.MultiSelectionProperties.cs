/*
 * Builds the properties panel for a group of selected plan elements, opens the snap options window
 * and manages a PDF page shown as a background under the plan. Multi-selection rows read current
 * values from the view model's per-level element collections and write edits straight back into
 * the matched objects, usually followed by DrawPlan. The PDF handlers share a set of _pdf* fields
 * (raw bytes, page size, scale, origin, extracted lines, calibration flags). Import fills these
 * fields and clear resets them; both then call DrawPlan and SyncPdfState so the canvas and view
 * state pick up the change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using DorleVan.Builder.Elements.Beams;
using DorleVan.Builder.Elements.Columns;
using DorleVan.Builder.Elements.Slabs;
using DorleVan.Builder.Geometry;
using DorleVan.Builder.Models;
using DorleVan.Builder.ViewModels;
using PDFtoImage;
using UglyToad.PdfPig;

namespace DorleVan.Builder.Views
{
    public partial class StructurePlansView : UserControl
    {
        // ── Properties panel ───────────────────────────────────────────────────

        private void ShowMultiSelectionProperties(StructurePlansViewModel vm)
        {
            // Determine which categories are present in the selection.
            var types  = _multiSelection.Select(x => x.ObjectType).Distinct().ToList();
            // This is the number of selected entries, not the number of objects later found in the
            // view model, so the header can show more items than the rows edit.
            int count  = _multiSelection.Count;

            // Filter button — only when the selection can be filtered.
            if (CanFilterSelection(vm))
            {
                // The filter button is added ahead of the header, so it shows for mixed and
                // single-category selections alike.
                var filterBtn = new Button
                {
                    Content             = "Filter Selection…",
                    Style               = TryFindResource("BuilderButtonStyle") as Style,
                    Margin              = new Thickness(0, 0, 0, 12),
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                    ToolTip             = "Keep only some element categories of this selection",
                };
                filterBtn.Click += (_, _) => OpenSelectionFilter();
                PropertiesStack.Children.Add(filterBtn);
            }

            // A selection with more than one category gets only a summary header; the early return
            // means no shared edit rows are offered.
            if (types.Count > 1)
            {
                PropertiesStack.Children.Add(new TextBlock
                {
                    Text       = $"Mixed Selection ({count} items)",
                    Foreground = new SolidColorBrush(Color.FromRgb(0xEA, 0xF2, 0xFF)),
                    FontSize   = 12,
                    FontWeight = FontWeights.SemiBold,
                    Margin     = new Thickness(0, 0, 0, 12),
                });
                return;
            }

            // Indexing element zero requires a non-empty selection; at this point every selected
            // item has the same category.
            var type = types[0];
            PropertiesStack.Children.Add(new TextBlock
            {
                Text       = $"{type}  ({count} selected)",
                Foreground = new SolidColorBrush(Color.FromRgb(0xEA, 0xF2, 0xFF)),
                FontSize   = 12,
                FontWeight = FontWeights.SemiBold,
                Margin     = new Thickness(0, 0, 0, 10),
            });

            // Each case resolves the selected ids to live model objects and builds rows over them;
            // a category without a case gets only the header.
            switch (type)
            {
                case "Slab":
                {
                    // Every selected id is searched across all levels' lists flattened together;
                    // the first match wins, ids with no match are dropped, and the edit callbacks
                    // capture this resulting list.
                    var objs = _multiSelection
                        .Select(x => vm.SlabsByLevel.SelectMany(kv => kv.Value).FirstOrDefault(s => s.Identity.InternalId == x.ObjectId))
                        .Where(s => s != null).ToList()!;
                    // The value is written only when it parses as a number above zero, so clearing
                    // the box or typing text leaves every object unchanged.
                    AddMultiEditRow("Thickness",
                        objs.Select(s => s.Geometry.ThicknessMm.ToString("F0")).ToList(),
                        val => { if (double.TryParse(val, out double v) && v > 0) { foreach (var s in objs) s.Geometry.ThicknessMm = v; DrawPlan(); } });
                    // The option list is the usage definition names; picking one assigns it to
                    // every matched slab.
                    AddMultiComboRow("Usage",
                        objs.Select(s => s.Geometry.UsageName).ToList(),
                        vm.UsageDefinitions.Select(u => u.Name).ToList(),
                        val => { foreach (var s in objs) s.Geometry.UsageName = val; });
                    break;
                }
                case "Beam":
                {
                    var objs = _multiSelection
                        .Select(x => vm.BeamsByLevel.SelectMany(kv => kv.Value).FirstOrDefault(b => b.Identity.InternalId == x.ObjectId))
                        .Where(b => b != null).ToList()!;
                    AddMultiEditRow("Width (mm)",
                        objs.Select(b => b.Geometry.WidthMm.ToString("F0")).ToList(),
                        val => { if (double.TryParse(val, out double v) && v > 0) { foreach (var b in objs) b.Geometry.WidthMm = v; DrawPlan(); } });
                    AddMultiEditRow("Depth (mm)",
                        objs.Select(b => b.Geometry.DepthMm.ToString("F0")).ToList(),
                        val => { if (double.TryParse(val, out double v) && v > 0) { foreach (var b in objs) b.Geometry.DepthMm = v; DrawPlan(); } });
                    break;
                }
                case "Wall":
                {
                    var objs = _multiSelection
                        .Select(x => vm.WallsByLevel.SelectMany(kv => kv.Value).FirstOrDefault(w => w.Id == x.ObjectId))
                        .Where(w => w != null).ToList()!;
                    AddMultiEditRow("Thickness (mm)",
                        objs.Select(w => w.ThicknessMm.ToString("F0")).ToList(),
                        val => { if (double.TryParse(val, out double v) && v > 0) { foreach (var w in objs) w.ThicknessMm = v; DrawPlan(); } });
                    // Walls store level names, so the option list is built from the level names
                    // and the chosen name is written as is.
                    AddMultiComboRow("Base Level",
                        objs.Select(w => w.BaseLevelName).ToList(),
                        vm.Levels.Select(l => l.Name).ToList(),
                        val => { foreach (var w in objs) { w.BaseLevelName = val; DrawPlan(); } });
                    AddMultiComboRow("Top Level",
                        objs.Select(w => w.TopLevelName).ToList(),
                        vm.Levels.Select(l => l.Name).ToList(),
                        val => { foreach (var w in objs) { w.TopLevelName = val; DrawPlan(); } });
                    break;
                }
                case "Column":
                {
                    var objs = _multiSelection
                        .Select(x => vm.ColumnsByLevel.SelectMany(kv => kv.Value).FirstOrDefault(c => c.Identity.InternalId == x.ObjectId))
                        .Where(c => c != null).ToList()!;
                    // Columns keep their base level in Identity.LevelId, and it is filled with the
                    // chosen level name from the same name list used for walls.
                    AddMultiComboRow("Base Level",
                        objs.Select(c => c.Identity.LevelId).ToList(),
                        vm.Levels.Select(l => l.Name).ToList(),
                        val => { foreach (var c in objs) { c.Identity.LevelId = val; DrawPlan(); } });
                    AddMultiComboRow("Top Level",
                        objs.Select(c => c.LevelSpan.TopLevelId).ToList(),
                        vm.Levels.Select(l => l.Name).ToList(),
                        val => { foreach (var c in objs) { c.LevelSpan.TopLevelId = val; DrawPlan(); } });
                    break;
                }
                case "Opening":
                    // Openings get only a read-only count row and no editable rows.
                    AddPropertyRow("Count", count.ToString());
                    break;
            }
        }

        /// <summary>
        /// Adds a label and a text box that shows the shared value, or a greyed placeholder when
        /// the values differ, and passes the typed text to applyFn when focus leaves; the callback
        /// checks the text itself.
        /// </summary>
        private void AddMultiEditRow(string label, List<string> values, Action<string> applyFn)
        {
            AddPropertyLabel(label);
            // For example, thicknesses "200", "200", "250" give two distinct values, so allSame is
            // false and the placeholder is shown.
            bool allSame = values.Distinct().Count() == 1;

            var box = new TextBox
            {
                Text            = allSame ? values[0] : "<Multiple Values>",
                IsReadOnly      = false,
                Background      = new SolidColorBrush(Color.FromRgb(0x0A, 0x15, 0x20)),
                Foreground      = new SolidColorBrush(allSame
                    ? Color.FromRgb(0xEA, 0xF2, 0xFF)
                    : Color.FromRgb(0x7A, 0x8F, 0xA8)),
                BorderBrush     = new SolidColorBrush(Color.FromRgb(0x1E, 0x30, 0x48)),
                BorderThickness = new Thickness(1),
                Height          = 26,
                Padding         = new Thickness(5, 0, 0, 0),
                FontSize        = 12,
                VerticalContentAlignment = System.Windows.VerticalAlignment.Center,
                Margin          = new Thickness(0, 0, 0, 8),
            };
            // On focus the placeholder is cleared and the text switches to the normal colour, so
            // the placeholder text itself is never handed to applyFn.
            box.GotFocus   += (_, _) => { if (!allSame) { box.Text = ""; box.Foreground = new SolidColorBrush(Color.FromRgb(0xEA, 0xF2, 0xFF)); } };
            // Leaving the box always calls applyFn, even when nothing was typed; with a
            // placeholder cleared to "" the parse fails and nothing is written.
            box.LostFocus  += (_, _) => applyFn(box.Text);

            PropertiesStack.Children.Add(box);
        }

        /// <summary>
        /// Adds a label and a combo box over the given options; only a user choice sends the chosen
        /// string to applyFn.
        /// </summary>
        private void AddMultiComboRow(string label, List<string> values, List<string> options, Action<string> applyFn)
        {
            AddPropertyLabel(label);
            bool allSame = values.Distinct().Count() == 1;

            var combo = new ComboBox
            {
                Style  = TryFindResource("DarkComboBoxStyle") as Style,
                Margin = new Thickness(0, 0, 0, 8),
            };
            foreach (var opt in options) combo.Items.Add(opt);
            // The preselection is made before the handler below is attached, so building the panel
            // does not call applyFn; if the shared value is not among the options, nothing is
            // selected.
            if (allSame) combo.SelectedItem = values[0];
            // When the values differ, no item starts selected, so the first choice fires this
            // handler and sets every object.
            combo.SelectionChanged += (_, _) =>
            {
                if (combo.SelectedItem is string s) applyFn(s);
            };

            PropertiesStack.Children.Add(combo);
        }

        // ── Snap options ───────────────────────────────────────────────────────

        private void OrthoCheck_Changed(object sender, RoutedEventArgs e)
            => _orthoMode = OrthoCheck.IsChecked == true;

        private void SnapOptionsButton_Click(object sender, RoutedEventArgs e)
        {
            var vm = DataContext as StructurePlansViewModel;
            if (vm is null) return;

            // An existing window is reused while it is still loaded; once it has been closed,
            // IsLoaded is false and a new one is made from the view model's snap options and CAD
            // state.
            if (_snapOptionsWindow is null || !_snapOptionsWindow.IsLoaded)
            {
                _snapOptionsWindow = new SnapOptionsWindow(vm.SnapOptions, vm.CadState)
                {
                    Owner = Window.GetWindow(this),
                };
            }
            _snapOptionsWindow.Show();
            _snapOptionsWindow.Activate();
        }

        // ── PDF background ─────────────────────────────────────────────────────

        private void ImportPdf_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new Microsoft.Win32.OpenFileDialog
            {
                Filter = "PDF Files (*.pdf)|*.pdf",
                Title  = "Import PDF Background",
            };
            // A cancelled or closed dialog ends the import before any PDF state is touched.
            if (dlg.ShowDialog() != true) return;

            try
            {
                var path = dlg.FileName;
                if (!File.Exists(path))
                {
                    DorleVanDialog.Show($"File not found:\n{path}", "Import Error",
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }

                var rawBytes = File.ReadAllBytes(path);
                int pageCount = Conversion.GetPageCount(rawBytes, string.Empty);

                int pageIndex = 0;
                // Single-page files skip the picker and use page index zero; cancelling the picker
                // ends the import.
                if (pageCount > 1)
                {
                    var picker = new PdfPagePickerDialog(pageCount) { Owner = Window.GetWindow(this) };
                    if (picker.ShowDialog() != true) return;
                    pageIndex = picker.PageIndex;
                }

                var sizes    = Conversion.GetPageSizes(rawBytes, string.Empty).ToList();
                // When the size list has no entry for the chosen page, a fixed 595 by 842 point
                // size is used.
                var pageSize = sizes.Count > pageIndex ? sizes[pageIndex] : new System.Drawing.SizeF(595f, 842f);

                // The raw bytes are kept because later renders at other resolutions re-read them;
                // rotation, opacity and visibility restart at their import defaults.
                _pdfRawBytes = rawBytes;
                _pdfFilePath = path;
                _pdfPageIndex = pageIndex;
                _pdfPointsW  = pageSize.Width;
                _pdfPointsH  = pageSize.Height;
                _pdfRotation = 0;
                _pdfOpacity  = 0.6;
                _pdfVisible  = true;

                _pdfQualityMode = PdfQualityMode.Auto;
                _pdfRenderTimer?.Stop();
                _pdfCurrentRenderDpi = PdfDefaultRenderDpi;
                // The page is rendered at the default resolution, and the resolution actually used
                // comes back through the out argument.
                _pdfBitmap = RenderPdfPageToBitmapSafe(PdfDefaultRenderDpi, out _pdfCurrentRenderDpi);

                // Auto-fit scale to current view
                double pdfW_m = _pdfPointsW / 2834.645;
                double pdfH_m = _pdfPointsH / 2834.645;
                // Dividing the canvas size in pixels by the view matrix scale gives the visible
                // width and height in world units; Abs keeps the result positive for a flipped
                // axis.
                double viewW  = PlanCanvas.ActualWidth  / Math.Abs(_viewMatrix.M11);
                double viewH  = PlanCanvas.ActualHeight / Math.Abs(_viewMatrix.M22);
                // The smaller ratio makes the page fill 70% of the view in its tighter direction;
                // for example, a 20 by 12 view and a 0.21 by 0.297 page give min(66.7, 28.3) =
                // 28.3.
                double autoScale = Math.Min((viewW * 0.7) / pdfW_m, (viewH * 0.7) / pdfH_m);
                _pdfScaleX = autoScale;
                _pdfScaleY = autoScale;

                // Centre on canvas
                var viewCenter = ScreenToWorld(PlanCanvas.ActualWidth / 2, PlanCanvas.ActualHeight / 2);
                // Subtracting half the scaled page size from the world point under the canvas
                // centre places the page centre there; with width 0.21 and scale 28.3 the origin
                // moves 2.97 left.
                _pdfOriginX = viewCenter.X - pdfW_m * _pdfScaleX / 2.0;
                _pdfOriginY = viewCenter.Y - pdfH_m * _pdfScaleY / 2.0;

                if (PdfScaleXBox != null) PdfScaleXBox.Text = _pdfScaleX.ToString("F4");
                if (PdfScaleYBox != null) PdfScaleYBox.Text = _pdfScaleY.ToString("F4");
                if (PdfRotBox    != null) PdfRotBox.Text   = _pdfRotation.ToString("F0");
                // Opacity is shown as a percentage, so the 0.6 set above appears as 60.
                if (PdfOpacityBox != null) PdfOpacityBox.Text = "60";
                if (ShowPdfCheck != null) ShowPdfCheck.IsChecked = true;
                if (PdfQualityCombo != null) PdfQualityCombo.SelectedIndex = 0; // Auto

                PdfControlsPanel.Visibility = Visibility.Visible;
                PdfButtonsPanel.Visibility  = Visibility.Visible;

                // Reset snap state
                _pdfLocalLines.Clear();
                // Snap data from a previous PDF is cleared and PDF snapping is turned off before
                // new lines are extracted for this file.
                _pdfWorldLines.Clear();
                _pdfIntersections.Clear();
                _pdfSnapEnabled = false;
                _pdfShowRefLines = false;
                if (SnapToPdfCheck != null) SnapToPdfCheck.IsChecked = false;

                // Extract vector lines once at import.
                _pdfLocalLines = PdfGeometryExtract(path, pageIndex);
                // Zero extracted lines means the page has no usable vector geometry; the
                // background is kept but there is nothing to snap to.
                if (_pdfLocalLines.Count == 0)
                {
                    DorleVanDialog.Show(
                        "No vector lines were detected in this PDF.\n" +
                        "Snap to PDF lines is available only for vector PDFs.\n\n" +
                        "The PDF background is still available visually.",
                        "PDF Snap",
                        MessageBoxButton.OK, MessageBoxImage.Information);
                }
                else
                {
                    // Extracted lines are in page coordinates; this maps them into world space
                    // using the scale and origin just set.
                    TransformPdfWorldLines();
                }

                // The plan is redrawn first with the new background, then the PDF state is synced
                // to the view model.
                DrawPlan();
                SyncPdfState();
            }
            catch (Exception ex)
            {
                // Any failure while reading, counting pages, rendering or extracting lines ends up
                // here and is shown with the selected file name and the exception message.
                DorleVanDialog.Show($"Failed to load PDF background.\nFile: {dlg.FileName}\nReason: {ex.Message}",
                    "Import Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Drops the background and every mode, calibration step and snap list tied to it, then
        /// hides the PDF panels; origin, rotation and opacity are left as they are because the next
        /// import sets them again.
        /// </summary>
        private void ClearPdf_Click(object sender, RoutedEventArgs e)
        {
            _pdfBitmap           = null;
            _pdfFilePath         = string.Empty;
            _pdfRawBytes         = null;
            _pdfCurrentRenderDpi = PdfDefaultRenderDpi;
            _pdfRenderTimer?.Stop();
            // A scale of 1 on both axes is the neutral value until the next import fits a new
            // scale.
            _pdfScaleX = 1;
            _pdfScaleY = 1;
            _isPdfMoveMode      = false;
            _isPdfCalibrating   = false;
            _isPdfInsertionMode = false;
            _isPdfCalibXY       = false;
            _pdfCalibStep       = 0;
            _pdfCalibXYStep     = 0;
            _pdfLocalLines.Clear();
            _pdfWorldLines.Clear();
            _pdfIntersections.Clear();
            _pdfSnapEnabled  = false;
            _pdfShowRefLines = false;

            PlanCanvas.Cursor = Cursors.Arrow;
            PdfControlsPanel.Visibility = Visibility.Collapsed;
            PdfButtonsPanel.Visibility  = Visibility.Collapsed;

            DrawPlan();
            SyncPdfState();
        }

        private void CalibratePdf_Click(object sender, RoutedEventArgs e)
        {
            // Calibration needs a rendered page, so it is refused while no PDF bitmap is loaded.
            if (_pdfBitmap == null)
            {
                DorleVanDialog.Show("Please import a PDF background first.", "Calibrate PDF",
                    MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // Any drawing command in progress is ended first, so the following canvas clicks go to
            // calibration step one.
            ExitCurrentDrawingCommand();
            _isPdfCalibrating = true;
            _pdfCalibStep     = 1;
            PlanCanvas.Cursor = Cursors.Cross;
            DrawPlan();
        }
    }
}
