using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using DorleVan.Builder.Models;
using DorleVan.Builder.Views;

namespace DorleVan.Builder.ViewModels
{
    /// <summary>
    /// Quick Start: a regular grid (count and spacing per direction) and a stack of equal storeys,
    /// staged here and written into the project's grids and levels in one step by
    /// <see cref="TryCommit"/>. The staged values start from the project's current grids and levels.
    /// </summary>
    public class QuickStartViewModel : INotifyPropertyChanged
    {
        /// <summary>Size of the preview canvas the grid lines are laid out for, in pixels.</summary>
        private const double PreviewWidth = 360;
        private const double PreviewHeight = 260;
        private const double PreviewPad = 42;
        private const double DefaultSpacing = 5.0;
        private const double DefaultStoryHeight = 4.0;

        private readonly ObservableCollection<BuilderGrid> _xGrids;
        private readonly ObservableCollection<BuilderGrid> _yGrids;
        private readonly ObservableCollection<BuilderLevel> _levels;
        private readonly Func<int> _countLevelDependentElements;

        private int _xGridCount, _yGridCount, _storyCount;
        private double _xGridSpacing, _yGridSpacing, _storyHeight;
        private (int, double, int, double, int, double) _baseline;
        private bool _isConflicted;

        public ObservableCollection<GridPreviewLineItem> PreviewGridLines { get; } = new();
        public ObservableCollection<LevelPreviewRowItem> PreviewLevels { get; } = new();

        public RelayCommand ApplyCommand { get; }
        public RelayCommand CancelCommand { get; }
        public RelayCommand ReloadCommand { get; }

        /// <summary>Raised with true after Apply has committed, with false on Cancel.</summary>
        public event Action<bool>? RequestClose;

        public QuickStartViewModel(
            ObservableCollection<BuilderGrid> xGrids,
            ObservableCollection<BuilderGrid> yGrids,
            ObservableCollection<BuilderLevel> levels,
            Func<int> countLevelDependentElements)
        {
            _xGrids = xGrids;
            _yGrids = yGrids;
            _levels = levels;
            _countLevelDependentElements = countLevelDependentElements;

            // Apply does not close the page itself: the shell's leave guard calls TryCommit and
            // ends the session on its own.
            ApplyCommand = new RelayCommand(() => { if (TryCommit()) RequestClose?.Invoke(true); }, () => !IsConflicted);
            CancelCommand = new RelayCommand(() => RequestClose?.Invoke(false));
            ReloadCommand = new RelayCommand(LoadFromProject);

            LoadFromProject();
        }

        public int XGridCount { get => _xGridCount; set => SetStaged(ref _xGridCount, value); }
        public double XGridSpacing { get => _xGridSpacing; set => SetStaged(ref _xGridSpacing, value); }
        public int YGridCount { get => _yGridCount; set => SetStaged(ref _yGridCount, value); }
        public double YGridSpacing { get => _yGridSpacing; set => SetStaged(ref _yGridSpacing, value); }
        public int StoryCount { get => _storyCount; set => SetStaged(ref _storyCount, value); }
        public double StoryHeight { get => _storyHeight; set => SetStaged(ref _storyHeight, value); }

        private (int, double, int, double, int, double) Staged =>
            (XGridCount, XGridSpacing, YGridCount, YGridSpacing, StoryCount, StoryHeight);

        /// <summary>True while any staged value differs from what was last loaded or applied.</summary>
        public bool HasUnappliedEdits => Staged != _baseline;

        /// <summary>
        /// Set when the project's grids or levels were committed elsewhere while this page held
        /// unapplied edits: applying would overwrite that commit, so Apply is refused until the
        /// page is reloaded.
        /// </summary>
        public bool IsConflicted
        {
            get => _isConflicted;
            private set
            {
                if (_isConflicted == value) return;
                _isConflicted = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(StatusText));
                ApplyCommand.RaiseCanExecuteChanged();
            }
        }

        public string StatusText =>
            IsConflicted ? "Grids or levels were changed elsewhere. Reload before applying."
            : HasUnappliedEdits ? "Changes are not applied yet. Click Apply to update the project."
            : string.Empty;

        /// <summary>
        /// Another page committed grids or levels. Without unapplied edits the page simply shows
        /// the new project values; with them the session becomes conflicted.
        /// </summary>
        public void OnExternalCommit()
        {
            if (HasUnappliedEdits)
                IsConflicted = true;
            else
                LoadFromProject();
        }

        /// <summary>
        /// The grid count and the mean spacing of each direction, the number of non-base storeys
        /// and the first storey's height. Missing values take the defaults (5 m, 4 m).
        /// </summary>
        private void LoadFromProject()
        {
            _xGridCount = _xGrids.Count;
            _xGridSpacing = MeanSpacing(_xGrids);
            _yGridCount = _yGrids.Count;
            _yGridSpacing = MeanSpacing(_yGrids);
            List<BuilderLevel> stories = _levels.Where(l => !l.IsBase).ToList();
            _storyCount = stories.Count;
            _storyHeight = stories.Count > 0 && stories[0].Height > 0 ? stories[0].Height : DefaultStoryHeight;
            _baseline = Staged;
            IsConflicted = false;
            OnPropertyChanged(string.Empty);
            RebuildPreview();
        }

        private static double MeanSpacing(IList<BuilderGrid> grids) =>
            grids.Count > 1 && grids[^1].Position > grids[0].Position
                ? (grids[^1].Position - grids[0].Position) / (grids.Count - 1)
                : DefaultSpacing;

        /// <summary>
        /// Checks the staged values, confirms when elements are already placed on levels, then
        /// replaces the grids (X named 1, 2, 3…, Y named A, B, C…, from 0 at the spacing) and the
        /// levels (Base at its current elevation, then Story1…StoryN of the storey height).
        /// Returns false, leaving the project unchanged, when refused.
        /// </summary>
        public bool TryCommit()
        {
            if (IsConflicted)
                return Refuse("Grids or levels were changed elsewhere. Reload before applying.");
            if (XGridCount < 1 || YGridCount < 1)
                return Refuse("Each direction needs at least one grid line.");
            if ((XGridCount > 1 && XGridSpacing <= 0) || (YGridCount > 1 && YGridSpacing <= 0))
                return Refuse("Grid spacing must be positive (> 0 m).");
            if (StoryCount < 1)
                return Refuse("At least one storey is needed above the base.");
            if (StoryHeight <= 0)
                return Refuse("Storey height must be positive (> 0 m).");

            int placed = _countLevelDependentElements();
            if (placed > 0 && DorleVanDialog.Show(
                    $"{placed} element(s) are placed on the current levels. Levels are rebuilt as Base and Story1…Story{StoryCount}; elements on a level that no longer exists stay in the project but are not shown. Continue?",
                    "Quick Start", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
                return false;

            double baseElevation = _levels.FirstOrDefault(l => l.IsBase)?.Elevation ?? 0;

            _xGrids.Clear();
            for (int i = 0; i < XGridCount; i++)
                _xGrids.Add(new BuilderGrid { GridId = (i + 1).ToString(CultureInfo.InvariantCulture), Direction = GridDirection.X, Position = i * XGridSpacing });
            _yGrids.Clear();
            for (int i = 0; i < YGridCount; i++)
                _yGrids.Add(new BuilderGrid { GridId = GridManagerViewModel.LetterName(i + 1), Direction = GridDirection.Y, Position = i * YGridSpacing });

            IReadOnlyList<StoryColorItem> palette = LevelManagerViewModel.ColorPalette;
            _levels.Clear();
            _levels.Add(new BuilderLevel { Name = "Base", IsBase = true, Height = 0, Elevation = baseElevation, StoryColor = palette[0].Hex });
            for (int i = 1; i <= StoryCount; i++)
            {
                _levels.Add(new BuilderLevel
                {
                    Name = $"Story{i}",
                    Height = StoryHeight,
                    Elevation = baseElevation + i * StoryHeight,
                    StoryColor = palette[i % palette.Count].Hex,
                });
            }

            _baseline = Staged;
            OnPropertyChanged(nameof(HasUnappliedEdits));
            OnPropertyChanged(nameof(StatusText));
            return true;
        }

        private static bool Refuse(string message)
        {
            DorleVanDialog.Show(message, "Quick Start", MessageBoxButton.OK, MessageBoxImage.Warning);
            return false;
        }

        /// <summary>
        /// Lays the staged grid out on the preview canvas the way the Grid Manager draws it: X lines
        /// horizontal, Y lines vertical, each overrunning the other direction by 10 px with a 20 px
        /// bubble centred 20 px past each end. The levels list shows the top storey first.
        /// </summary>
        private void RebuildPreview()
        {
            PreviewGridLines.Clear();
            double spanX = Math.Max(0, YGridCount - 1) * Math.Max(0, YGridSpacing);
            double spanY = Math.Max(0, XGridCount - 1) * Math.Max(0, XGridSpacing);
            double scaleX = (PreviewWidth - 2 * PreviewPad) / (spanX > 0 ? spanX : 1);
            double scaleY = (PreviewHeight - 2 * PreviewPad) / (spanY > 0 ? spanY : 1);
            double scale = Math.Min(scaleX, scaleY);
            double left = PreviewPad, right = PreviewPad + spanX * scale;
            double bottom = PreviewHeight - PreviewPad, top = bottom - spanY * scale;

            for (int i = 0; i < XGridCount; i++)
            {
                double y = bottom - i * Math.Max(0, XGridSpacing) * scale;
                PreviewGridLines.Add(new GridPreviewLineItem((i + 1).ToString(CultureInfo.InvariantCulture),
                    left - 10, y, right + 10, y, left - 30, y - 10, right + 10, y - 10));
            }
            for (int i = 0; i < YGridCount; i++)
            {
                double x = left + i * Math.Max(0, YGridSpacing) * scale;
                PreviewGridLines.Add(new GridPreviewLineItem(GridManagerViewModel.LetterName(i + 1),
                    x, top - 10, x, bottom + 10, x - 10, top - 30, x - 10, bottom + 10));
            }

            double baseElevation = _levels.FirstOrDefault(l => l.IsBase)?.Elevation ?? 0;
            PreviewLevels.Clear();
            for (int i = StoryCount; i >= 1; i--)
                PreviewLevels.Add(new LevelPreviewRowItem($"Story{i}", ElevationText(baseElevation + i * StoryHeight), false));
            PreviewLevels.Add(new LevelPreviewRowItem("Base", ElevationText(baseElevation), true));
        }

        private static string ElevationText(double elevation) =>
            elevation.ToString("+0.00;-0.00;0.00", CultureInfo.InvariantCulture) + " m";

        private void SetStaged<T>(ref T field, T value, [CallerMemberName] string? name = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return;
            field = value;
            OnPropertyChanged(name);
            OnPropertyChanged(nameof(HasUnappliedEdits));
            OnPropertyChanged(nameof(StatusText));
            RebuildPreview();
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        private void OnPropertyChanged([CallerMemberName] string? name = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
