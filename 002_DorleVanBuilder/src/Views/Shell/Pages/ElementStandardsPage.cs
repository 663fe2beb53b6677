/*
 * Code-behind for a page that only loads its XAML layout, nothing more.
 */
using System.Windows;
using System.Windows.Controls;

namespace DorleVan.Builder.Views.Shell.Pages
{
    public partial class ElementStandardsPage : UserControl
    {
        public ElementStandardsPage()
        {
            InitializeComponent();
        }
    }
}
