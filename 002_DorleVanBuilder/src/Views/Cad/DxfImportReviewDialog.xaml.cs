/*
 * Modal review step for a DXF import report. The constructor shows the file name, version and
 * detected unit, preselects the unit, and preselects a placement based on how far the bounds reach
 * from the origin. Import requires a confirmed unit, stores the unit, placement and fit choice in
 * the public properties, and closes with DialogResult true. Cancel closes with false. Callers read
 * the properties only after a true result.
 */
using System.IO;
using System.Windows;
using DorleVan.Builder.Models.Cad;
using DorleVan.Builder.Services.Cad;

namespace DorleVan.Builder.Views.Cad;

public partial class DxfImportReviewDialog : Window
{
    private readonly CadImportReport _result;

    public CadPlacementMode Placement { get; private set; } = CadPlacementMode.KeepOrigin;
    public CadUnit ConfirmedUnit { get; private set; } = CadUnit.Millimeters;
    public bool FitImportedCad { get; private set; }

    public DxfImportReviewDialog(CadImportReport result)
    {
        _result = result;
        InitializeComponent();
        FileText.Text = Path.GetFileName(result.FilePath);
        VerText.Text = result.DxfVersion;
        DetectedText.Text = result.DetectedUnit == CadUnit.Unknown ? "Unknown (please select)" : result.DetectedUnit.ToString();

        Aabb b = result.NativeBounds;
        // These indices must match the mapping in Import_Click: 0 is millimeters, 1 centimeters, 2
        // meters. An unknown unit gives -1, so nothing is selected and the user must choose.
        UnitCombo.SelectedIndex = result.DetectedUnit switch
        {
            CadUnit.Millimeters => 0,
            CadUnit.Centimeters => 1,
            CadUnit.Meters => 2,
            _ => -1
        };

        // An unknown unit falls back to the millimeter scale, for this placement heuristic only.
        double scale = CadReferenceState.ScaleFor(result.DetectedUnit == CadUnit.Unknown ? CadUnit.Millimeters : result.DetectedUnit);
        double maxExtCm = Math.Max(Math.Abs(b.MinX), Math.Max(Math.Abs(b.MinY), Math.Max(Math.Abs(b.MaxX), Math.Abs(b.MaxY)))) * scale;
        // If the largest absolute bound coordinate, multiplied by the unit scale, exceeds 10000,
        // centering is preselected. Empty bounds never count as far away.
        bool farAway = !b.IsEmpty && maxExtCm > 10000;
        KeepOriginRadio.IsChecked = !farAway;
        CenterRadio.IsChecked = farAway;
    }

    private void Import_Click(object sender, RoutedEventArgs e)
    {
        CadUnit unit = UnitCombo.SelectedIndex switch
        {
            0 => CadUnit.Millimeters,
            1 => CadUnit.Centimeters,
            2 => CadUnit.Meters,
            _ => CadUnit.Unknown
        };
        // With no unit selected, the user sees a message and the dialog stays open.
        if (unit == CadUnit.Unknown)
        {
            DorleVanDialog.Show(this, "Please confirm the drawing units before importing.", "Import DXF",
                MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }
        ConfirmedUnit = unit;
        Placement = CenterRadio.IsChecked == true ? CadPlacementMode.CenterOnImportedBounds : CadPlacementMode.KeepOrigin;
        FitImportedCad = FitCheck.IsChecked == true;
        // Setting DialogResult closes the dialog and returns true to the ShowDialog caller.
        DialogResult = true;
    }

    private void Cancel_Click(object sender, RoutedEventArgs e) => DialogResult = false;
}
