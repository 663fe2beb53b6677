using System.Windows.Controls;

namespace DorleVan.Builder.Views.Settings
{
    public partial class ModelingTechniquesView : UserControl
    {
        /// <summary>
        /// The XAML binds two radio buttons to the ModelingTechniquesViewModel's method choices.
        /// </summary>
        public ModelingTechniquesView()
        {
            InitializeComponent();
        }
    }
}
