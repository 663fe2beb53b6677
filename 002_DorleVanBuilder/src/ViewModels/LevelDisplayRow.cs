using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DorleVan.Builder.ViewModels
{
    /// <summary>
    /// One editable storey row of the Level Manager. MasterStory holds "Yes"/"No" and SimilarTo
    /// "None" or a master storey's name, as the grid's combo boxes show them. Base is fixed per row.
    /// </summary>
    public class LevelDisplayRow : INotifyPropertyChanged
    {
        private string _name;
        private double _height;
        private double _elevation;
        private string _masterStory;
        private string _similarTo;
        private string _colorHex;

        public LevelDisplayRow(string name, double height, double elevation, bool isBase,
            string masterStory, string similarTo, string colorHex)
        {
            _name = name;
            _height = height;
            _elevation = elevation;
            IsBase = isBase;
            _masterStory = masterStory;
            _similarTo = similarTo;
            _colorHex = colorHex;
        }

        public bool IsBase { get; }

        public string Name { get => _name; set => Set(ref _name, value); }
        public double Height { get => _height; set => Set(ref _height, value); }
        public double Elevation { get => _elevation; set => Set(ref _elevation, value); }
        public string MasterStory { get => _masterStory; set => Set(ref _masterStory, value); }
        public string SimilarTo { get => _similarTo; set => Set(ref _similarTo, value); }
        public string ColorHex { get => _colorHex; set => Set(ref _colorHex, value); }

        public event PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// An equal value raises nothing, so recalculated elevations that do not move a row do not
        /// re-run the Level Manager's handlers.
        /// </summary>
        private void Set<T>(ref T field, T value, [CallerMemberName] string? name = null)
        {
            if (Equals(field, value)) return;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    /// <summary>One entry of the storey colour palette: a display name and a "#RRGGBB" colour.</summary>
    public sealed record StoryColorItem(string Name, string Hex);
}
