using System.Windows;

namespace DorleVan.Builder.Views
{
    /// <summary>
    /// Dialog host for <see cref="Settings.LoadPatternsView"/>. The caller sets the view model as the
    /// DataContext; the page's Close button closes this window.
    /// </summary>
    public partial class LoadPatternsWindow : Window
    {
        public LoadPatternsWindow()
        {
            InitializeComponent();
            PageHost.CloseAction = Close;
        }
    }
}
