using System.Windows;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.Views
{
    /// <summary>
    /// Dialog host for the wall (pier/spandrel) label naming page, <see cref="Settings.WallLabelView"/>.
    /// Save copies the edits into the naming passed in and closes; without one the page shows the
    /// default naming and Save only closes.
    /// </summary>
    public partial class PierSpandrelWindow : Window
    {
        public PierSpandrelWindow() : this(null)
        {
        }

        public PierSpandrelWindow(WallLabelNamingSettings? naming)
        {
            InitializeComponent();
            PageHost.CloseAction = Close;
            PageHost.BeginSession(naming!);
        }
    }
}
