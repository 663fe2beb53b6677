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
        public DrawingOutputRow(DrawingOutputDefinition definition, IEnumerable<BuilderLevel> levels)
        {
            Definition = definition;
            Levels = levels.Select(l => new DrawingOutputLevelChoice(definition, l.Name)).ToList();
        }

        public DrawingOutputDefinition Definition { get; }
        public DrawingOutputType Type => Definition.Type;
        public IReadOnlyList<DrawingOutputLevelChoice> Levels { get; }

        public bool Enabled { get => Definition.Enabled; set { Definition.Enabled = value; OnPropertyChanged(); } }

        /// <summary>While set, the output covers every level and the level ticks are not used.</summary>
        public bool AllLevels
        {
            get => Definition.AllLevels;
            set { Definition.AllLevels = value; OnPropertyChanged(); OnPropertyChanged(nameof(PicksLevels)); }
        }

        public bool PicksLevels => !AllLevels;

        public string ViewNamePrefix { get => Definition.ViewNamePrefix; set { Definition.ViewNamePrefix = value; OnPropertyChanged(); } }
        public string SheetGroup { get => Definition.SheetGroup; set { Definition.SheetGroup = value; OnPropertyChanged(); } }
        public string Notes { get => Definition.Notes; set { Definition.Notes = value; OnPropertyChanged(); } }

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
