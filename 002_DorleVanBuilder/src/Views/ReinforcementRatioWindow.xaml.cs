/*
 * Only hands the window's Close to PageHost as its CloseAction; nothing is disposed when the
 * window closes.
 */
using System.Windows;
using DorleVan.Builder.Views.Settings;

namespace DorleVan.Builder.Views
{
    public partial class ReinforcementRatioWindow : Window
    {
        public ReinforcementRatioWindow()
        {
            InitializeComponent();
            PageHost.CloseAction = Close;
        }
    }
}
