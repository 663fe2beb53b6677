using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.ViewModels
{
    /// <summary>
    /// One section type's ETABS naming template, edited in place, with the concrete material its
    /// sections are made of.
    /// </summary>
    public class EtabsNamingTemplateRow : INotifyPropertyChanged
    {
        private readonly EtabsNamingTemplate _template;

        public EtabsNamingTemplateRow(EtabsNamingTemplate template, string materialName)
        {
            _template = template;
            MaterialName = materialName;
        }

        public string SectionType => _template.SectionType;
        public string MaterialName { get; }

        public string Template
        {
            get => _template.Template;
            set
            {
                _template.Template = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Template)));
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;
    }

    /// <summary>
    /// The ETABS section naming page: one template row per section type, written straight into the
    /// project's <see cref="EtabsNamingSettings"/>. The parameter buttons insert a size token into
    /// the selected template.
    /// </summary>
    public class EtabsNamingSettingsViewModel : INotifyPropertyChanged
    {
        private EtabsNamingTemplateRow? _selectedTemplate;

        public EtabsNamingSettingsViewModel(
            EtabsNamingSettings naming,
            ObservableCollection<ConcreteMaterial> concreteMaterials,
            ObservableCollection<ElementTypeMaterialSettings> elementMaterials)
        {
            Templates = naming.Templates
                .Select(t => new EtabsNamingTemplateRow(t, MaterialFor(t.SectionType, concreteMaterials, elementMaterials)))
                .ToList();
            _selectedTemplate = Templates.FirstOrDefault();
        }

        public IReadOnlyList<EtabsNamingTemplateRow> Templates { get; }
        /// <summary>The size tokens of the default templates.</summary>
        public IReadOnlyList<string> Parameters { get; } = new[] { "{Width}", "{Depth}", "{Diameter}", "{Thickness}" };

        public EtabsNamingTemplateRow? SelectedTemplate
        {
            get => _selectedTemplate;
            set { _selectedTemplate = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(SelectedTemplate))); }
        }

        /// <summary>Appends the parameter token to the selected template; nothing happens with none selected.</summary>
        public void InsertParameter(string token)
        {
            if (SelectedTemplate is null) return;
            SelectedTemplate.Template += token;
        }

        /// <summary>
        /// The ETABS name of the concrete assigned to the section type's element type (the library
        /// name when the material has no ETABS name), or empty when none is assigned.
        /// </summary>
        private static string MaterialFor(string sectionType,
            IEnumerable<ConcreteMaterial> materials, IEnumerable<ElementTypeMaterialSettings> assignments)
        {
            string elementType = sectionType switch
            {
                _ when sectionType.StartsWith("Column", StringComparison.OrdinalIgnoreCase) => "Column",
                "Wall" => "ShearWall",
                "Retaining Wall" => "RetainingWall",
                "RC Slab" => "RcSlab",
                "PT Slab" => "PtSlab",
                _ => sectionType,
            };
            string? assigned = assignments.FirstOrDefault(a => a.ElementType == elementType)?.ConcreteMaterialName;
            if (string.IsNullOrEmpty(assigned)) return string.Empty;
            ConcreteMaterial? material = materials.FirstOrDefault(m => m.DorleVanName == assigned);
            return string.IsNullOrWhiteSpace(material?.EtabsName) ? assigned : material!.EtabsName;
        }

        public event PropertyChangedEventHandler? PropertyChanged;
    }
}
