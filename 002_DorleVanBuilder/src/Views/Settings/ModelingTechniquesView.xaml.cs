using System.Windows.Controls;

namespace DorleVan.Builder.Views.Settings
{
    public partial class ModelingTechniquesView : UserControl
    {
        /// <summary>
        /// The XAML holds only an empty Grid, so this view shows nothing.
        /// </summary>
        public ModelingTechniquesView()
        {
            InitializeComponent();
        }
    }
}
