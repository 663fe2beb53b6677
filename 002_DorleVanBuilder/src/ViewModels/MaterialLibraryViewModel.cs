using System.Collections.ObjectModel;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.ViewModels
{
    /// <summary>
    /// The Material Library page: the project's concrete, rebar and steel materials, edited in
    /// place (the grids add rows; the view refuses duplicate names and deleting the last material of
    /// a kind).
    /// </summary>
    public class MaterialLibraryViewModel
    {
        public MaterialLibraryViewModel(
            ObservableCollection<ConcreteMaterial> concreteMaterials,
            ObservableCollection<RebarMaterial> rebarMaterials,
            ObservableCollection<SteelMaterial> steelMaterials)
        {
            ConcreteMaterials = concreteMaterials;
            RebarMaterials = rebarMaterials;
            SteelMaterials = steelMaterials;
        }

        public ObservableCollection<ConcreteMaterial> ConcreteMaterials { get; }
        public ObservableCollection<RebarMaterial> RebarMaterials { get; }
        public ObservableCollection<SteelMaterial> SteelMaterials { get; }
    }
}
