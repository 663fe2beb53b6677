/*
 * Maintains the slab type list shared with the caller. Adding reads the name and thickness text
 * fields, validates them in order, and reports the first failure through ErrorMessage. Deleting is
 * refused while any slab on any level still refers to the selected type by name. Both commands are
 * always enabled, with no predicate.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using DorleVan.Builder.Elements.Slabs;
using DorleVan.Builder.Models;


namespace DorleVan.Builder.ViewModels
{
    public class SlabTypeManagerViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// This field is used only to count slabs that use a type before it is deleted.
        /// </summary>
        private readonly Dictionary<string, System.Collections.Generic.List<SlabElement>> _slabsByLevel;

        public ObservableCollection<SlabTypeDefinition> SlabTypes { get; }

        private SlabTypeDefinition? _selectedType;
        public SlabTypeDefinition? SelectedType
        {
            get => _selectedType;
            set { _selectedType = value; OnPropertyChanged(); }
        }

        private string _newName = string.Empty;
        public string NewName
        {
            get => _newName;
            set { _newName = value; OnPropertyChanged(); }
        }

        private string _newThicknessMm = string.Empty;
        public string NewThicknessMm
        {
            get => _newThicknessMm;
            set { _newThicknessMm = value; OnPropertyChanged(); }
        }

        private string _errorMessage = string.Empty;
        public string ErrorMessage
        {
            get => _errorMessage;
            set { _errorMessage = value; OnPropertyChanged(); }
        }

        public RelayCommand AddCommand { get; }
        public RelayCommand DeleteSelectedCommand { get; }

        public SlabTypeManagerViewModel(
            ObservableCollection<SlabTypeDefinition> slabTypes,
            Dictionary<string, System.Collections.Generic.List<SlabElement>> slabsByLevel)
        {
            SlabTypes     = slabTypes;
            _slabsByLevel = slabsByLevel;
            AddCommand          = new RelayCommand(AddSlabType);
            DeleteSelectedCommand = new RelayCommand(DeleteSelectedType);
        }

        private void AddSlabType()
        {
            var name = NewName.Trim();
            if (string.IsNullOrEmpty(name))
            {
                ErrorMessage = "Name cannot be empty.";
                return;
            }
            // Duplicate names are detected with an exact, case-sensitive comparison, so "Slab" and
            // "slab" can both exist.
            if (SlabTypes.Any(t => t.Name == name))
            {
                ErrorMessage = $"'{name}' already exists.";
                return;
            }
            // Parsing uses the current culture, and zero is allowed. For example, "200" is
            // accepted, while "-5" and "abc" both fail.
            if (!double.TryParse(NewThicknessMm, out var thickness) || thickness < 0)
            {
                ErrorMessage = "Thickness must be ≥ 0.";
                return;
            }
            SlabTypes.Add(new SlabTypeDefinition { Name = name, ThicknessMm = thickness });
            // On success, the inputs and the error are cleared, ready for the next entry.
            NewName = string.Empty;
            NewThicknessMm = string.Empty;
            ErrorMessage = string.Empty;
        }

        private void DeleteSelectedType()
        {
            if (SelectedType == null) return;
            // Usage is counted by type name across every level. For example, three matching slabs
            // give "Cannot delete: 3 slab(s) use 'X'."
            int count = _slabsByLevel.Values
                .SelectMany(x => x)
                .Count(s => s.Definition.SlabType == SelectedType.Name);
            if (count > 0)
            {
                ErrorMessage = $"Cannot delete: {count} slab(s) use '{SelectedType.Name}'.";
                return;
            }
            SlabTypes.Remove(SelectedType);
            // The selection is cleared after removal so the deleted type is no longer selected.
            SelectedType = null;
            ErrorMessage = string.Empty;
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string? n = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(n));
    }
}
