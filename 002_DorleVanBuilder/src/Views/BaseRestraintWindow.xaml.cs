using System.Windows;

namespace DorleVan.Builder.Views
{
    /// <summary>
    /// Dialog host for <see cref="Settings.BaseRestraintView"/>. The caller sets the view model as
    /// the DataContext and points its CloseAction at this window (Done); Cancel closes it here.
    /// </summary>
    public partial class BaseRestraintWindow : Window
    {
        public BaseRestraintWindow()
        {
            InitializeComponent();
            PageHost.CloseAction = Close;
        }
    }
}
