using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.ViewModels
{
    /// <summary>One level offered to a drawing output; ticking it adds the level to the output's selection.</summary>
    public class DrawingOutputLevelChoice : INotifyPropertyChanged
    {
        private readonly DrawingOutputDefinition _definition;

        public DrawingOutputLevelChoice(DrawingOutputDefinition definition, string levelName)
        {
            _definition = definition;
            LevelName = levelName;
        }

        public string LevelName { get; }

        public bool IsSelected
        {
            get => _definition.SelectedLevelNames.Contains(LevelName);
            set
            {
                if (value == IsSelected) return;
                if (value) _definition.SelectedLevelNames.Add(LevelName);
                else _definition.SelectedLevelNames.Remove(LevelName);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
            }
        }

        public event PropertyChangedEventHandler? PropertyChanged;
    }

    /// <summary>One drawing output type, edited in place on its <see cref="DrawingOutputDefinition"/>.</summary>
    public class DrawingOutputRow : INotifyPropertyChanged
    {
        private readonly DrawingOutputDefinition _definition;

        public DrawingOutputRow(DrawingOutputDefinition definition, IEnumerable<BuilderLevel> levels)
        {
            _definition = definition;
            Levels = levels.Select(l => new DrawingOutputLevelChoice(definition, l.Name)).ToList();
        }

        public DrawingOutputType Type => _definition.Type;
        public IReadOnlyList<DrawingOutputLevelChoice> Levels { get; }

        public bool Enabled { get => _definition.Enabled; set { _definition.Enabled = value; OnPropertyChanged(); } }

        /// <summary>While set, the output covers every level and the level ticks are not used.</summary>
        public bool AllLevels
        {
            get => _definition.AllLevels;
            set { _definition.AllLevels = value; OnPropertyChanged(); OnPropertyChanged(nameof(PicksLevels)); }
        }

        public bool PicksLevels => !AllLevels;

        public string ViewNamePrefix { get => _definition.ViewNamePrefix; set { _definition.ViewNamePrefix = value; OnPropertyChanged(); } }
        public string SheetGroup { get => _definition.SheetGroup; set { _definition.SheetGroup = value; OnPropertyChanged(); } }
        public string Notes { get => _definition.Notes; set { _definition.Notes = value; OnPropertyChanged(); } }

        public event PropertyChangedEventHandler? PropertyChanged;
        private void OnPropertyChanged([CallerMemberName] string? name = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }

    /// <summary>
    /// The Drawing Output Setup page: one row per drawing output type, with the project's levels to
    /// pick from. Edits go straight into the project's definitions.
    /// </summary>
    public class DrawingOutputSetupViewModel
    {
        public DrawingOutputSetupViewModel(
            ObservableCollection<DrawingOutputDefinition> outputs,
            ObservableCollection<BuilderLevel> levels)
        {
            Outputs = outputs.Select(d => new DrawingOutputRow(d, levels)).ToList();
        }

        public IReadOnlyList<DrawingOutputRow> Outputs { get; }
    }
}
