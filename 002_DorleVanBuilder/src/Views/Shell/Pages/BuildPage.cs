/*
 * Code-behind for a page that only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace DorleVan.Builder.Views.Shell.Pages
{
    public partial class BuildPage : UserControl
    {
        public BuildPage()
        {
            InitializeComponent();
        }
    }
}
