using System.Windows;
using System.Windows.Controls;
using DorleVan.Builder.ViewModels;

namespace DorleVan.Builder.Views.Settings;

/// <summary>
/// Code-behind for the embedded ETABS Naming settings tab.
/// </summary>
public partial class EtabsNamingSettingsView : UserControl
{
    public EtabsNamingSettingsView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Click handler for the parameter buttons in the templates grid; passes the
    /// button's text content to the view model.
    /// </summary>
    private void InsertParameter_Click(object sender, RoutedEventArgs e)
    {
        // Clicks are ignored unless the DataContext is the naming view model and the button's
        // content is plain text.
        if (DataContext is not EtabsNamingSettingsViewModel vm) return;
        if (sender is not Button btn
            || btn.Content is not string glyph) return;
        vm.InsertParameter(glyph);
    }
}
