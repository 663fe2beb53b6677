/*
 * Exposes the Revit mapping collections of a settings object to the view and derives two values
 * from the parameter mappings. The collections are the settings' own instances, so edits here
 * change the settings directly. A subscription to the mapping collection and to every mapping item
 * re-raises ColumnMappingWarning whenever a column mapping may have changed. AvailableParameters
 * is rebuilt from the mappings of the selected naming convention's element. Dispose detaches those
 * handlers.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.ViewModels
{
    public class RevitMappingViewModel : INotifyPropertyChanged, IDisposable
    {
        public ObservableCollection<RevitModelFamilyMapping> ModelFamilies { get; }
        public ObservableCollection<RevitAnnotationFamilyMapping> AnnotationFamilies { get; }
        public ObservableCollection<RevitViewMapping> ViewMappings { get; }
        public ObservableCollection<RevitTypeNamingConvention> TypeNamingConventions { get; }
        public ObservableCollection<RevitParameterMapping> ParameterMappings { get; }

        private RevitTypeNamingConvention? _selectedConvention;
        public RevitTypeNamingConvention? SelectedConvention
        {
            get => _selectedConvention;
            set
            {
                // There is no equality check, so every assignment refreshes AvailableParameters.
                // That refresh is the only point where the list is rebuilt; later mapping edits do
                // not update it.
                _selectedConvention = value;
                OnPropertyChanged();
                UpdateAvailableParameters();
            }
        }

        public ObservableCollection<string> AvailableParameters { get; } = new();

        // Per-element supplemental tokens. Only merged in when the element has no stored rows of its own.
        private static readonly Dictionary<string, string[]> _supplementalTokens = new(StringComparer.Ordinal)
        {
            ["RC Slab"] = new[] { "Thickness" },
            ["PT Slab"] = new[] { "Thickness" },
        };

        public RevitMappingViewModel(RevitMappingSettings settings)
        {
            ModelFamilies      = settings.ModelFamilies;
            AnnotationFamilies = settings.AnnotationFamilies;
            ViewMappings       = settings.ViewMappings;
            TypeNamingConventions = settings.TypeNamingConventions;
            ParameterMappings     = settings.ParameterMappings;

            // Items already present are subscribed here, because CollectionChanged only reports
            // later additions.
            ParameterMappings.CollectionChanged += OnParameterMappingsChanged;
            foreach (var m in ParameterMappings)
                m.PropertyChanged += OnParameterMappingItemChanged;
        }

        /// <summary>
        /// The _disposed flag makes repeated calls harmless, since the handlers are removed only
        /// once.
        /// </summary>
        public void Dispose()
        {
            if (_disposed) return;
            _disposed = true;
            ParameterMappings.CollectionChanged -= OnParameterMappingsChanged;
            foreach (var m in ParameterMappings)
                m.PropertyChanged -= OnParameterMappingItemChanged;
        }
        private bool _disposed;

        private void OnParameterMappingsChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
                foreach (RevitParameterMapping m in e.OldItems)
                    m.PropertyChanged -= OnParameterMappingItemChanged;
            // Any membership change can add or drop a column row, so the warning is re-raised
            // unconditionally.
            if (e.NewItems != null)
                foreach (RevitParameterMapping m in e.NewItems)
                    m.PropertyChanged += OnParameterMappingItemChanged;
            OnPropertyChanged(nameof(ColumnMappingWarning));
        }

        private void OnParameterMappingItemChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Only items whose element starts with "Column" feed the warning, so edits to other
            // rows skip the notification.
            if (sender is RevitParameterMapping m &&
                m.BuilderElement.StartsWith("Column", StringComparison.OrdinalIgnoreCase))
                OnPropertyChanged(nameof(ColumnMappingWarning));
        }

        /// <summary>
        /// Warning listing each column dimension that is mapped but has no Revit parameter name.
        /// </summary>
        public string ColumnMappingWarning
        {
            // The warning is recomputed on every read. For example, a "Column - Square"/"Size" row
            // with a blank name gives "Column - Square Size Revit parameter name is empty.", while
            // a dimension with no row at all is not reported. Messages are joined with two spaces.
            get
            {
                var msgs = new List<string>();
                void CheckMapped(string element, string property)
                {
                    bool isMapped = ParameterMappings.Any(m =>
                        string.Equals(m.BuilderElement, element, StringComparison.OrdinalIgnoreCase) &&
                        string.Equals(m.BuilderProperty, property, StringComparison.OrdinalIgnoreCase));
                    bool hasValue = ParameterMappings.Any(m =>
                        string.Equals(m.BuilderElement, element, StringComparison.OrdinalIgnoreCase) &&
                        string.Equals(m.BuilderProperty, property, StringComparison.OrdinalIgnoreCase) &&
                        !string.IsNullOrWhiteSpace(m.RevitParameterName));
                    if (isMapped && !hasValue)
                        msgs.Add(element + " " + property + " Revit parameter name is empty.");
                }
                CheckMapped("Column - Rectangular", "Width");
                CheckMapped("Column - Rectangular", "Length");
                CheckMapped("Column - Square", "Size");
                CheckMapped("Column - Circular", "Diameter");
                return msgs.Count > 0 ? string.Join("  ", msgs) : string.Empty;
            }
        }

        private void UpdateAvailableParameters()
        {
            AvailableParameters.Clear();
            if (_selectedConvention == null) return;

            foreach (var mapping in ParameterMappings)
            {
                // This comparison is ordinal and case-sensitive, unlike the warning's
                // case-insensitive match. Repeated properties are added once per row.
                if (mapping.BuilderElement == _selectedConvention.BuilderElement)
                    AvailableParameters.Add(mapping.BuilderProperty);
            }

            // Supplemental tokens are used only as a fallback. A slab element with no rows lists
            // "Thickness", but a single stored row replaces the fallback entirely.
            if (AvailableParameters.Count == 0
                && _supplementalTokens.TryGetValue(_selectedConvention.BuilderElement, out var extra))
            {
                foreach (var tok in extra)
                    AvailableParameters.Add(tok);
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        private void OnPropertyChanged([CallerMemberName] string? name = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
