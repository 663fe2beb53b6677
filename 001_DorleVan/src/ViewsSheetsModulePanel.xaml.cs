/*
 * A WPF user control whose code only loads its XAML-defined content in the constructor.
 */
using Autodesk.Revit.UI;
using System.Windows.Controls;
using System.Windows;

namespace DorleVan
{
    public partial class ViewsSheetsModulePanel : System.Windows.Controls.UserControl
    {
        public ViewsSheetsModulePanel()
        {
            InitializeComponent();
        }
    }
}
