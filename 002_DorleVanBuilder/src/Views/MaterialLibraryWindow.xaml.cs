using System.Windows;
using DorleVan.Builder.ViewModels;
using DorleVan.Builder.Views.Settings;

namespace DorleVan.Builder.Views
{
    /// <summary>
    /// Hosts <see cref="MaterialLibraryView"/> as a dialog bound to the given view model; the page
    /// closes this window.
    /// </summary>
    public partial class MaterialLibraryWindow : Window
    {
        public MaterialLibraryWindow(MaterialLibraryViewModel vm)
        {
            InitializeComponent();
            DataContext = vm;
            PageHost.CloseAction = Close;
        }
    }
}
