/*
 * Code-behind that only loads the shared-parameters info window's markup.
 */
using System.Windows;


namespace DorleVan
{
    public partial class SharedParametersInfoWindow : Window
    {
        public SharedParametersInfoWindow()
        {
            InitializeComponent();
        }
    }
}
