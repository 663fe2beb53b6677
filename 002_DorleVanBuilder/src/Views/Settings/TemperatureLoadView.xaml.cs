/*
 * Code-behind for a temperature load settings control whose CancelPendingEdit discards the grid's
 * in-progress cell edit, then its row edit.
 */
using System.Windows.Controls;

namespace DorleVan.Builder.Views.Settings;

public partial class TemperatureLoadView : UserControl
{
    public TemperatureLoadView()
    {
        InitializeComponent();
    }

    public void CancelPendingEdit()
    {
        TemperatureRowsGrid.CancelEdit(DataGridEditingUnit.Cell);
        TemperatureRowsGrid.CancelEdit(DataGridEditingUnit.Row);
    }
}
