/*
 * Groups the five mapping tables in one container. Each collection is created once and exposed as
 * get-only, so callers change the contents rather than replacing the lists, and
 * ObservableCollection raises CollectionChanged when items are added or removed.
 */
using System.Collections.ObjectModel;

namespace DorleVan.Builder.Models;

public class RevitMappingSettings
{
    public ObservableCollection<RevitModelFamilyMapping> ModelFamilies { get; } = new();
    public ObservableCollection<RevitAnnotationFamilyMapping> AnnotationFamilies { get; } = new();
    public ObservableCollection<RevitViewMapping> ViewMappings { get; } = new();
    public ObservableCollection<RevitTypeNamingConvention> TypeNamingConventions { get; } = new();
    public ObservableCollection<RevitParameterMapping> ParameterMappings { get; } = new();
}
