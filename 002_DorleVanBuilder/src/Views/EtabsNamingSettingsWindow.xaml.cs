/*
 * Shows the ETABS naming settings, bound to the given view model as its data context.
 */
using DorleVan.Builder.ViewModels;
using System.Windows;

namespace DorleVan.Builder.Views
{
    public partial class EtabsNamingSettingsWindow : Window
    {
        public EtabsNamingSettingsWindow(EtabsNamingSettingsViewModel vm)
        {
            InitializeComponent();
            DataContext = vm;
        }
    }
}
