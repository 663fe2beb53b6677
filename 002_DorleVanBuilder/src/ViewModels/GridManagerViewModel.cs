using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using DorleVan.Builder.Models;
using DorleVan.Builder.Views;

namespace DorleVan.Builder.ViewModels
{
    /// <summary>
    /// One editable grid line. Spacing is the distance from the previous line of the same
    /// direction (for the first line, from the origin); AbsolutePosition is the running sum and is
    /// what the project stores as <see cref="BuilderGrid.Position"/>.
    /// </summary>
    public class GridDisplayRow : INotifyPropertyChanged
    {
        private string _id;
        private double _spacing;
        private double _absolutePosition;

        public GridDisplayRow(string id, double spacing, double absolutePosition)
        {
            _id = id;
            _spacing = spacing;
            _absolutePosition = absolutePosition;
        }

        public string Id { get => _id; set => Set(ref _id, value); }
        public double Spacing { get => _spacing; set => Set(ref _spacing, value); }
        public double AbsolutePosition { get => _absolutePosition; set => Set(ref _absolutePosition, value); }

        public event PropertyChangedEventHandler? PropertyChanged;

        private void Set<T>(ref T field, T value, [CallerMemberName] string? name = null)
        {
            if (Equals(field, value)) return;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }

    /// <summary>One staged grid line as the preview canvas draws it.</summary>
    public sealed record GridPreviewLine(string Id, GridDirection Direction, double AbsolutePosition);

    /// <summary>
    /// Edits working copies of the X and Y grid lines. The project's grid collections are touched
    /// only on commit, which refills them from the rows, raises Committed and asks to close.
    /// </summary>
    public class GridManagerViewModel : INotifyPropertyChanged
    {
        private const double DirtyTolerance = 1e-6;

        private readonly ObservableCollection<BuilderGrid> _xSource;
        private readonly ObservableCollection<BuilderGrid> _ySource;
        private List<GridDisplayRow> _selectedX = new();
        private List<GridDisplayRow> _selectedY = new();
        private bool _hasStagedChanges;
        private IReadOnlyList<GridPreviewLine> _previewLines = Array.Empty<GridPreviewLine>();

        public ObservableCollection<GridDisplayRow> XRows { get; }
        public ObservableCollection<GridDisplayRow> YRows { get; }

        public RelayCommand AddXCommand { get; }
        public RelayCommand AddYCommand { get; }
        public RelayCommand DeleteXCommand { get; }
        public RelayCommand DeleteYCommand { get; }
        public RelayCommand OkCommand { get; }
        public RelayCommand CancelCommand { get; }

        public event Action<bool>? RequestClose;
        public event Action? Committed;

        public GridManagerViewModel(ObservableCollection<BuilderGrid> xGrids, ObservableCollection<BuilderGrid> yGrids)
        {
            _xSource = xGrids;
            _ySource = yGrids;
            XRows = new ObservableCollection<GridDisplayRow>(ToRows(xGrids));
            YRows = new ObservableCollection<GridDisplayRow>(ToRows(yGrids));
            foreach (GridDisplayRow row in XRows.Concat(YRows))
                row.PropertyChanged += OnRowPropertyChanged;
            XRows.CollectionChanged += (_, _) => OnRowsChanged();
            YRows.CollectionChanged += (_, _) => OnRowsChanged();

            AddXCommand = new RelayCommand(() => AddRow(XRows, GridDirection.X));
            AddYCommand = new RelayCommand(() => AddRow(YRows, GridDirection.Y));
            DeleteXCommand = new RelayCommand(() => DeleteRows(XRows, _selectedX), () => _selectedX.Count > 0);
            DeleteYCommand = new RelayCommand(() => DeleteRows(YRows, _selectedY), () => _selectedY.Count > 0);
            OkCommand = new RelayCommand(() => TryCommit());
            CancelCommand = new RelayCommand(() => RequestClose?.Invoke(false));

            OnRowsChanged();
        }

        public bool HasStagedChanges
        {
            get => _hasStagedChanges;
            private set
            {
                if (_hasStagedChanges == value) return;
                _hasStagedChanges = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(FooterStatusText));
            }
        }

        public string FooterStatusText =>
            HasStagedChanges ? "Changes are not applied yet. Click OK to update the project." : string.Empty;

        /// <summary>Rebuilt (a new list) on every change, so the view redraws on PropertyChanged.</summary>
        public IReadOnlyList<GridPreviewLine> PreviewLines
        {
            get => _previewLines;
            private set { _previewLines = value; OnPropertyChanged(); }
        }

        public void SetSelectedXRows(IEnumerable<GridDisplayRow> rows)
        {
            _selectedX = rows.ToList();
            DeleteXCommand.RaiseCanExecuteChanged();
        }

        public void SetSelectedYRows(IEnumerable<GridDisplayRow> rows)
        {
            _selectedY = rows.ToList();
            DeleteYCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Sources are read in their stored order; each spacing is the gap to the line before.
        /// With lines at 0, 5 and 10 the spacings are 0, 5 and 5.
        /// </summary>
        private static IEnumerable<GridDisplayRow> ToRows(IEnumerable<BuilderGrid> grids)
        {
            double previous = 0;
            foreach (BuilderGrid g in grids)
            {
                yield return new GridDisplayRow(g.GridId, g.Position - previous, g.Position);
                previous = g.Position;
            }
        }

        /// <summary>
        /// A new X line is named by number and a new Y line by letter, counting from the row count
        /// and skipping any name taken in either direction. The first line sits at the origin; a
        /// later one repeats the last positive spacing, or 5 m.
        /// </summary>
        private void AddRow(ObservableCollection<GridDisplayRow> rows, GridDirection direction)
        {
            int counter = rows.Count + 1;
            string NameFor(int n) => direction == GridDirection.X ? n.ToString() : LetterName(n);
            string id = NameFor(counter);
            while (AllRows().Any(r => string.Equals(r.Id.Trim(), id, StringComparison.OrdinalIgnoreCase)))
                id = NameFor(++counter);

            double spacing = rows.Count == 0 ? 0 : rows[^1].Spacing > 0 && rows.Count > 1 ? rows[^1].Spacing : 5.0;
            var row = new GridDisplayRow(id, spacing, 0);
            row.PropertyChanged += OnRowPropertyChanged;
            rows.Add(row);
        }

        /// <summary>1 → "A", 26 → "Z", 27 → "AA".</summary>
        public static string LetterName(int n)
        {
            string name = string.Empty;
            while (n > 0)
            {
                n--;
                name = (char)('A' + n % 26) + name;
                n /= 26;
            }
            return name;
        }

        private void DeleteRows(ObservableCollection<GridDisplayRow> rows, List<GridDisplayRow> selected)
        {
            foreach (GridDisplayRow row in selected.ToList())
            {
                row.PropertyChanged -= OnRowPropertyChanged;
                rows.Remove(row);
            }
            selected.Clear();
            DeleteXCommand.RaiseCanExecuteChanged();
            DeleteYCommand.RaiseCanExecuteChanged();
        }

        private IEnumerable<GridDisplayRow> AllRows() => XRows.Concat(YRows);

        private void OnRowPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // AbsolutePosition changes come from RecalculatePositions itself.
            if (e.PropertyName == nameof(GridDisplayRow.AbsolutePosition)) return;
            OnRowsChanged();
        }

        private void OnRowsChanged()
        {
            RecalculatePositions(XRows);
            RecalculatePositions(YRows);
            PreviewLines = XRows.Select(r => new GridPreviewLine(r.Id, GridDirection.X, r.AbsolutePosition))
                .Concat(YRows.Select(r => new GridPreviewLine(r.Id, GridDirection.Y, r.AbsolutePosition)))
                .ToList();
            HasStagedChanges = IsDirty(XRows, _xSource) || IsDirty(YRows, _ySource);
        }

        private static void RecalculatePositions(IList<GridDisplayRow> rows)
        {
            double running = 0;
            foreach (GridDisplayRow row in rows)
            {
                running += row.Spacing;
                row.AbsolutePosition = running;
            }
        }

        /// <summary>Rows are compared with the source by index; names are compared trimmed.</summary>
        private static bool IsDirty(IList<GridDisplayRow> rows, IList<BuilderGrid> source)
        {
            if (rows.Count != source.Count) return true;
            for (int i = 0; i < rows.Count; i++)
            {
                if (!string.Equals(rows[i].Id.Trim(), source[i].GridId, StringComparison.Ordinal)) return true;
                if (Math.Abs(rows[i].AbsolutePosition - source[i].Position) > DirtyTolerance) return true;
            }
            return false;
        }

        /// <summary>
        /// The first failing check shows one dialog and stops. Grid names must be present and
        /// unique across both directions (trimmed, ignoring case); every line after the first of
        /// its direction must lie a positive spacing past the one before.
        /// </summary>
        private bool Validate()
        {
            if (AllRows().Any(r => string.IsNullOrWhiteSpace(r.Id)))
                return Refuse("Grid names must not be empty.");

            List<string> dupes = AllRows()
                .Select(r => r.Id.Trim())
                .GroupBy(n => n, StringComparer.OrdinalIgnoreCase)
                .Where(g => g.Count() > 1)
                .Select(g => g.Key)
                .ToList();
            if (dupes.Count > 0)
                return Refuse($"Duplicate grid names: {string.Join(", ", dupes)}");

            foreach (GridDisplayRow r in XRows.Skip(1).Concat(YRows.Skip(1)))
                if (r.Spacing <= 0)
                    return Refuse($"Grid '{r.Id}' must have a positive spacing (> 0 m).");

            return true;
        }

        private static bool Refuse(string message)
        {
            DorleVanDialog.Show(message, "Grid Manager", MessageBoxButton.OK, MessageBoxImage.Warning);
            return false;
        }

        /// <summary>
        /// Validates, then refills both project collections with new BuilderGrid objects, raises
        /// Committed and asks to close. Returns false, leaving the project unchanged, when a check
        /// fails.
        /// </summary>
        public bool TryCommit()
        {
            if (!Validate()) return false;

            Refill(_xSource, XRows, GridDirection.X);
            Refill(_ySource, YRows, GridDirection.Y);

            OnRowsChanged();
            Committed?.Invoke();
            RequestClose?.Invoke(true);
            return true;
        }

        private static void Refill(ObservableCollection<BuilderGrid> source, IEnumerable<GridDisplayRow> rows, GridDirection direction)
        {
            source.Clear();
            foreach (GridDisplayRow r in rows)
                source.Add(new BuilderGrid { GridId = r.Id.Trim(), Direction = direction, Position = r.AbsolutePosition });
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        private void OnPropertyChanged([CallerMemberName] string? name = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
