using System.Windows;
using DorleVan.Builder.Views.Settings;

namespace DorleVan.Builder.Views
{
    /// <summary>
    /// Hosts <see cref="LevelManagerView"/> as a dialog; the page closes this window.
    /// </summary>
    public partial class LevelManagerWindow : Window
    {
        public LevelManagerWindow()
        {
            InitializeComponent();
            PageHost.CloseAction = Close;
        }
    }
}
