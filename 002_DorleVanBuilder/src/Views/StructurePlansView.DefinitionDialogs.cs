/*
 * Shows the definition dialogs for columns, beams and walls and turns what they return into
 * drawing state on the plan canvas. Each dialog is prefilled from the `_last*` fields, and only on
 * OK are those fields overwritten, so the next dialog reopens with the values just chosen. A
 * cancelled dialog leaves every field and the active tool as they were. Before any dialog opens,
 * any running drawing command is ended. This file also holds the select and grid tool buttons and
 * the mouse-wheel zoom that keeps the point under the cursor fixed.
 */
using Microsoft.Win32;
using SkiaSharp;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using DorleVan.Builder.Models;
using DorleVan.Builder.Services;
using DorleVan.Builder.ViewModels;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Content;
using PDFtoImage;
using DorleVan.Builder.Elements.Common;

namespace DorleVan.Builder.Views
{
    public partial class StructurePlansView : UserControl
    {
        #region Column Placement Handling

        private void ShowColumnDefinitionDialog()
        {
            // The view model check runs before `ExitCurrentDrawingCommand`, so without a
            // `StructurePlansViewModel` the current command keeps running.
            if (DataContext is not DorleVan.Builder.ViewModels.StructurePlansViewModel vm)
                return;

            ExitCurrentDrawingCommand();

            var dialog = new ColumnDefinitionDialog(
                vm.Levels.Select(l => l.Name),
                _lastColShape,
                _lastColWidth,
                _lastColDepth,
                _lastColSize,
                _lastColDiameter,
                _lastColBaseLevelName,
                _lastColTopLevelName,
                _lastColOrientationMode,
                _lastColRotationAngleDegrees,
                _lastColInsertionPoint)
            { Owner = Window.GetWindow(this) };

            // `ShowDialog` returns a nullable bool, so closing the window counts the same as
            // Cancel.
            if (dialog.ShowDialog() != true)
                return;

            _lastColShape = dialog.Shape;
            _lastColWidth = dialog.ColumnWidth;
            _lastColDepth = dialog.Depth;
            _lastColSize = dialog.Size;
            _lastColDiameter = dialog.Diameter;
            _lastColBaseLevelName = dialog.BaseLevelName;
            _lastColTopLevelName = dialog.TopLevelName;
            _lastColOrientationMode = dialog.OrientationMode;
            _lastColRotationAngleDegrees = dialog.RotationAngleDegrees;
            _lastColInsertionPoint = dialog.InsertionPoint;

            // The element is only held in `_pendingColumnDef` here. Setting
            // `_awaitingColumnPlacement` and `DrawColumn` below makes the next canvas click place
            // it.
            _pendingColumnDef = new DorleVan.Builder.Elements.Columns.ColumnElement
            {
                Identity = new ElementIdentity
                {
                    Category = "Structural.Column",
                    LevelId = dialog.BaseLevelName,
                },
                LevelSpan = new ElementLevelSpan
                {
                    TopLevelId = dialog.TopLevelName,
                },
                Display = new ElementDisplayProperties(),
                Snap = new ElementSnapProperties(),
                Metadata = new ElementMetadata(),
                Material = new ElementMaterialReference
                {
                    MaterialName = vm.ElementMaterialSettings
                        .FirstOrDefault(s => s.ElementType == "Column")?.ConcreteMaterialName ?? string.Empty,
                },
                Geometry = new DorleVan.Builder.Elements.Columns.ColumnGeometry
                {
                    Shape = dialog.Shape,
                    WidthMm = dialog.Shape == ColumnShape.Square ? dialog.Size : dialog.ColumnWidth,
                    DepthMm = dialog.Shape == ColumnShape.Square ? dialog.Size : dialog.Depth,
                    DiameterMm = dialog.Diameter,
                    OrientationMode = dialog.OrientationMode,
                    RotationAngleDegrees = dialog.RotationAngleDegrees,
                    InsertionPoint = dialog.InsertionPoint,
                },
                Revit = new DorleVan.Builder.Elements.Columns.ColumnRevitData(),
                Etabs = new DorleVan.Builder.Elements.Columns.ColumnEtabsData(),
            };

            _awaitingColumnPlacement = true;
            vm.ActiveTool = StructureTool.DrawColumn;
            StatusToolText.Text = "Tool: Column — click to place";
            // Focus returns to the main window so the placing click reaches the canvas right after
            // the modal dialog closes.
            Window.GetWindow(this)?.Activate();
        }

        private void ShowDetailLineDrawingSetup()
        {
            ExitCurrentDrawingCommand();

            if (DataContext is not DorleVan.Builder.ViewModels.StructurePlansViewModel vm)
                return;

            // Clearing `_isDrawingDetailLine` makes the next click a start point, as the status
            // text asks.
            _isDrawingDetailLine = false;
            vm.ActiveTool = StructureTool.DrawDetailLine;
            StatusToolText.Text = "Tool: Detail Line — click start point";
            Window.GetWindow(this)?.Activate();
        }

        private void ShowBeamDefinitionDialog()
        {
            if (DataContext is not DorleVan.Builder.ViewModels.StructurePlansViewModel vm)
                return;

            ExitCurrentDrawingCommand();

            var dialog = new BeamDefinitionDialog(_lastBeamWidthMm, _lastBeamDepthMm, _lastBeamType, _lastBeamDrawReference)
            { Owner = Window.GetWindow(this) };
            if (dialog.ShowDialog() != true) return;

            // The `_last*` fields only prefill the next dialog. The `_beam*` fields below are the
            // values the beam being drawn will use.
            _lastBeamWidthMm = dialog.WidthMm;
            _lastBeamDepthMm = dialog.DepthMm;
            _lastBeamType = dialog.SelectedBeamType;
            _lastBeamDrawReference = dialog.DrawReference;

            _beamWidthMm = dialog.WidthMm;
            _beamDepthMm = dialog.DepthMm;
            _beamBeamType = dialog.SelectedBeamType;
            _beamDrawReference = dialog.DrawReference;
            // Clearing `_isDrawingBeamLine` makes the next click a start point, not the end of an
            // older segment.
            _isDrawingBeamLine = false;
            vm.BeginBeamDrawing();
            _cadInstructionText = BeamPromptStart;
            UpdateStatusBar();
            Window.GetWindow(this)?.Activate();
        }

        private void ShowWallDefinitionDialog()
            => ShowWallDefinitionDialog(null);

        private void ShowWallDefinitionDialog(WallDrawingType? forcedType)
        {
            if (DataContext is not DorleVan.Builder.ViewModels.StructurePlansViewModel vm)
                return;

            ExitCurrentDrawingCommand();

            // A forced type is shown locked in the dialog and replaces the remembered type as the
            // start value. The dialog's result is still stored in `_lastWallDrawingType`.
            var lockType = forcedType.HasValue;
            var initialType = forcedType ?? _lastWallDrawingType;
            var dialog = new WallDefinitionDialog(
                vm.Levels.Select(l => l.Name),
                _lastWallThicknessMm,
                _lastWallBaseLevelName,
                _lastWallTopLevelName,
                initialType,
                _lastWallDrawReference,
                lockType)
            { Owner = Window.GetWindow(this) };
            if (dialog.ShowDialog() != true) return;

            _lastWallThicknessMm = dialog.ThicknessMm;
            _lastWallBaseLevelName = dialog.BaseLevelName;
            _lastWallTopLevelName = dialog.TopLevelName;
            _lastWallDrawingType = dialog.WallDrawingType;
            _lastWallDrawReference = dialog.DrawReference;

            _wallThicknessMm = dialog.ThicknessMm;
            _wallBaseLevelName = dialog.BaseLevelName;
            _wallTopLevelName = dialog.TopLevelName;
            _wallDrawReference = dialog.DrawReference;
            // Only `CoreWall` turns on core-wall mode. Every other type is drawn and labelled as a
            // shear wall.
            _isCoreWallMode = dialog.WallDrawingType == WallDrawingType.CoreWall;
            // Both drawing flags are cleared so the first click starts a new core or straight
            // wall.
            _isCoreWallDrawing = false;
            _isDrawingWallLine = false;
            vm.BeginWallDrawing();
            StatusToolText.Text = _isCoreWallMode
                ? "Tool: Core Wall — click start point"
                : "Tool: Shear Wall — click start point";
            Window.GetWindow(this)?.Activate();
        }
        #endregion

        #region Tool Button Commands

        private void SelectButton_Click(object sender, RoutedEventArgs e)
        {
            ExitCurrentDrawingCommand();
        }

        private void GridTool_Click(object sender, RoutedEventArgs e)
        {
            ExitCurrentDrawingCommand();
            // Ending the command first clears any other tool before the cross cursor and grid
            // prompt are set.
            PlanCanvas.Cursor = Cursors.Cross;
            StatusToolText.Text = "Tool: Grid — click start point";
            DrawPlan();
        }

        private void PlanCanvas_MouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
            var pos = e.GetPosition(PlanCanvas);
            // Marks the view as changed by the user, which the rest of the view can check.
            _userAdjustedView = true;

            // Each wheel notch zooms in by 15 percent or out by the inverse, so one notch in then
            // one out brings 100 back to 100. A delta of zero counts as zooming out.
            double zoomFactor = e.Delta > 0 ? 1.15 : 1.0 / 1.15;
            _zoomPercent *= zoomFactor;
            // Scaling about the cursor keeps the plan point under the mouse in place, and
            // `_zoomPercent` follows the same factor.
            _viewMatrix.ScaleAt(zoomFactor, zoomFactor, pos.X, pos.Y);

            DrawPlan();
            // The plan is redrawn at once, while the PDF underlay is only scheduled to render
            // again at the new scale.
            SchedulePdfRerender();
        }

        #endregion
    }
}
