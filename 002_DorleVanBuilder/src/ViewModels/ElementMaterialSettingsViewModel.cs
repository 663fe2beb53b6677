using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.ViewModels
{
    /// <summary>
    /// The Element Materials page: which library material each element type is built of, edited
    /// in place. Concrete element rows pick a concrete and up to two rebar materials; the steel
    /// rows ("SteelColumns", "SteelBeams") pick a steel material. The choices are the library
    /// names as the page opens.
    /// </summary>
    public class ElementMaterialSettingsViewModel
    {
        public ElementMaterialSettingsViewModel(
            ObservableCollection<ElementTypeMaterialSettings> settings,
            ObservableCollection<ConcreteMaterial> concreteMaterials,
            ObservableCollection<RebarMaterial> rebarMaterials,
            ObservableCollection<SteelMaterial> steelMaterials)
        {
            ConcreteElements = settings.Where(s => !IsSteel(s)).ToList();
            SteelElements = settings.Where(IsSteel).ToList();
            ConcreteMaterialNames = concreteMaterials.Select(m => m.DorleVanName).ToList();
            RebarMaterialNames = rebarMaterials.Select(m => m.DorleVanName).ToList();
            SteelMaterialNames = steelMaterials.Select(m => m.DorleVanName).ToList();
        }

        public IReadOnlyList<ElementTypeMaterialSettings> ConcreteElements { get; }
        public IReadOnlyList<ElementTypeMaterialSettings> SteelElements { get; }
        public IReadOnlyList<string> ConcreteMaterialNames { get; }
        public IReadOnlyList<string> RebarMaterialNames { get; }
        public IReadOnlyList<string> SteelMaterialNames { get; }

        private static bool IsSteel(ElementTypeMaterialSettings s) =>
            s.ElementType.StartsWith("Steel", StringComparison.Ordinal);
    }
}
