/*
 * Lets the user edit a list of building levels as staged rows and writes them back to the shared
 * level collection only on commit. The constructor copies each BuilderLevel into a LevelDisplayRow
 * and subscribes to row and collection changes. It also keeps two reversed copies of the rows and
 * the SimilarTo choices in step with DisplayRows. Height edits and base-elevation edits restack
 * elevations, and every change recomputes a dirty flag by comparing rows with the source by index.
 * On OK the rows are validated and replace the source collection. Renamed levels are then cascaded
 * into the optional per-level element dictionaries by moving their lists to the new keys and
 * updating owner fields.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using DorleVan.Builder.Elements.Beams;
using DorleVan.Builder.Elements.Columns;
using DorleVan.Builder.Elements.Slabs;
using DorleVan.Builder.Models;
using DorleVan.Builder.Views;

namespace DorleVan.Builder.ViewModels
{
    public class LevelManagerViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The level collection being edited. It is read for dirty checks and rename pairing, and
        /// is only rewritten in CommitAndClose.
        /// </summary>
        private readonly ObservableCollection<BuilderLevel> _source;
        private LevelDisplayRow _selectedRow;
        /// <summary>
        /// Snapshot of the row objects as of construction or the last commit, index-aligned with
        /// _source; CommitAndClose matches rows against it by reference to find renames.
        /// </summary>
        private List<LevelDisplayRow> _originalRows;

        /// <summary>
        /// Optional element lists keyed by level name; any of these may be null, and CascadeRename
        /// skips null ones.
        /// </summary>
        private readonly Dictionary<string, List<SlabElement>> _slabsByLevel;
        private readonly Dictionary<string, List<SlabOpening>> _openingsByLevel;
        private readonly Dictionary<string, List<ColumnElement>> _columnsByLevel;
        private readonly Dictionary<string, List<BeamElement>> _beamsByLevel;
        private readonly Dictionary<string, List<StructureWall>> _wallsByLevel;

        public ObservableCollection<LevelDisplayRow> DisplayRows { get; }

        /// <summary>
        /// Fills PreviewRows with DisplayRows in reverse, so the highest-index row comes first;
        /// e.g. rows Base, Story1, Story2 appear as Story2, Story1, Base.
        /// </summary>
        private void RebuildPreviewRows()
        {
            PreviewRows.Clear();
            for (int i = DisplayRows.Count - 1; i >= 0; i--)
                PreviewRows.Add(DisplayRows[i]);
        }

        /// <summary>
        /// Same reversed copy for the grid; both views hold the same row instances, so an edit in
        /// either one changes the DisplayRows entry.
        /// </summary>
        private void RebuildGridRows()
        {
            GridRows.Clear();
            for (int i = DisplayRows.Count - 1; i >= 0; i--)
                GridRows.Add(DisplayRows[i]);
        }

        public LevelDisplayRow SelectedRow
        {
            get => _selectedRow;
            // Raising CanExecuteChanged makes the delete button re-query CanDeleteStory, which
            // reads _selectedRows rather than this property.
            set { _selectedRow = value; OnPropertyChanged(nameof(SelectedRow)); DeleteStoryCommand.RaiseCanExecuteChanged(); }
        }

        public RelayCommand AddStoryCommand { get; }
        public RelayCommand DeleteStoryCommand { get; }
        public RelayCommand RefreshCommand { get; }
        public RelayCommand OkCommand { get; }
        public RelayCommand CancelCommand { get; }

        /// <summary>
        /// Carries true after a successful commit and false on cancel.
        /// </summary>
        public event Action<bool> RequestClose;
        /// <summary>
        /// Raised after the source has been rewritten and renames cascaded, just before
        /// RequestClose(true).
        /// </summary>
        public event Action Committed;

        /// <summary>
        /// Absolute tolerance so floating-point drift from restacking elevations does not count as
        /// a staged change.
        /// </summary>
        private const double DirtyTolerance = 1e-6;

        private bool _hasStagedChanges;

        public bool HasStagedChanges
        {
            get => _hasStagedChanges;
            private set
            {
                // Notifies only on a real transition; FooterStatusText is raised too because it is
                // derived from this flag.
                if (_hasStagedChanges == value) return;
                _hasStagedChanges = value;
                OnPropertyChanged(nameof(HasStagedChanges));
                OnPropertyChanged(nameof(FooterStatusText));
            }
        }

        public string FooterStatusText =>
            HasStagedChanges
                ? "Changes are not applied yet. Click Generate to update the project."
                : string.Empty;

        private void RecomputeDirty()
        {
            HasStagedChanges = ComputeDirty();
        }

        /// <summary>
        /// Rows are compared with the source by position, so a count mismatch or any field
        /// difference at the same index counts as staged. Names are trimmed on the row side only,
        /// matching how CommitAndClose stores them.
        /// </summary>
        private bool ComputeDirty()
        {
            if (DisplayRows.Count != _source.Count)
                return true;

            for (int i = 0; i < DisplayRows.Count; i++)
            {
                LevelDisplayRow row = DisplayRows[i];
                BuilderLevel source = _source[i];

                if (!string.Equals(row.Name.Trim(), source.Name, StringComparison.Ordinal))
                    return true;

                if (Math.Abs(row.Height - source.Height) > DirtyTolerance)
                    return true;

                if (Math.Abs(row.Elevation - source.Elevation) > DirtyTolerance)
                    return true;

                if (row.IsBase != source.IsBase)
                    return true;

                // Any MasterStory value other than exactly "Yes" counts as not master.
                bool rowIsMaster = row.MasterStory == "Yes";
                if (rowIsMaster != source.IsMasterStory)
                    return true;

                if (!string.Equals(row.SimilarTo, source.SimilarTo, StringComparison.Ordinal))
                    return true;

                if (!string.Equals(row.ColorHex, source.StoryColor, StringComparison.Ordinal))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Set by the view through SetSelectedRows and used for deletion, separately from
        /// SelectedRow.
        /// </summary>
        private List<LevelDisplayRow> _selectedRows = new();
        public ObservableCollection<LevelDisplayRow> PreviewRows { get; } = new();
        public ObservableCollection<LevelDisplayRow> GridRows { get; } = new();
        /// <summary>
        /// MasterStory is stored as one of these strings rather than a bool, and other code tests
        /// for exactly "Yes".
        /// </summary>
        public static IReadOnlyList<string> MasterStoryChoices { get; } = new[] { "Yes", "No" };

        /// <summary>
        /// Starts with "None"; RefreshSimilarToOptions rebuilds it from the non-base rows marked as
        /// master.
        /// </summary>
        public ObservableCollection<string> SimilarToOptions { get; } = new() { "None" };

        /// <summary>
        /// AddStory picks a colour by row count modulo the 20 entries here, so colours repeat after
        /// 20 rows.
        /// </summary>
        public static IReadOnlyList<StoryColorItem> ColorPalette { get; } = new[]
        {
            new StoryColorItem("Steel Blue",    "#4A90D9"),
            new StoryColorItem("Forest Green",  "#5BA85C"),
            new StoryColorItem("Brick Red",     "#C0392B"),
            new StoryColorItem("Purple",        "#8E44AD"),
            new StoryColorItem("Amber",         "#D68910"),
            new StoryColorItem("Teal",          "#17A589"),
            new StoryColorItem("Deep Blue",     "#2E86C1"),
            new StoryColorItem("Coral Red",     "#CB4335"),
            new StoryColorItem("Dark Green",    "#1E8449"),
            new StoryColorItem("Olive",         "#7D6608"),
            new StoryColorItem("Brown",         "#784212"),
            new StoryColorItem("Navy",          "#1A5276"),
            new StoryColorItem("Steel Gray",    "#717D7E"),
            new StoryColorItem("Ocean Blue",    "#1D6A96"),
            new StoryColorItem("Deep Purple",   "#6E2F80"),
            new StoryColorItem("Gold",          "#B7950B"),
            new StoryColorItem("Dark Teal",     "#0E6655"),
            new StoryColorItem("Slate",         "#5D6D7E"),
            new StoryColorItem("Rust",          "#935116"),
            new StoryColorItem("Crimson",       "#922B21"),
        };

        /// <summary>
        /// Each element dictionary is optional; passing null disables renaming for that kind of
        /// element.
        /// </summary>
        public LevelManagerViewModel(ObservableCollection<BuilderLevel> levels, Dictionary<string, List<SlabElement>> slabsByLevel = null, Dictionary<string, List<SlabOpening>> openingsByLevel = null, Dictionary<string, List<ColumnElement>> columnsByLevel = null, Dictionary<string, List<BeamElement>> beamsByLevel = null, Dictionary<string, List<StructureWall>> wallsByLevel = null)
        {
            _source = levels;
            _slabsByLevel   = slabsByLevel;
            _openingsByLevel = openingsByLevel;
            _columnsByLevel  = columnsByLevel;
            _beamsByLevel    = beamsByLevel;
            _wallsByLevel    = wallsByLevel;

            DisplayRows = new ObservableCollection<LevelDisplayRow>(
                levels.Select(ToDisplayRow));
            foreach (LevelDisplayRow row in DisplayRows)
                row.PropertyChanged += OnRowPropertyChanged;
            // Captured right after the rows are built, before any edit, so index i here lines up
            // with _source[i].
            _originalRows = DisplayRows.ToList();

            // Adding or removing rows re-syncs the SimilarTo choices, both reversed views and the
            // dirty flag. Edits inside a row do not fire this and go through OnRowPropertyChanged
            // instead.
            DisplayRows.CollectionChanged += (_, _) =>
            {
                RefreshSimilarToOptions();
                RebuildPreviewRows();
                RebuildGridRows();
                RecomputeDirty();
            };

            RebuildPreviewRows();
            RebuildGridRows();

            AddStoryCommand    = new RelayCommand(AddStory);
            DeleteStoryCommand = new RelayCommand(DeleteStories, CanDeleteStory);
            RefreshCommand     = new RelayCommand(ValidateAndRefresh);
            OkCommand          = new RelayCommand(CommitAndClose);
            CancelCommand      = new RelayCommand(() => RequestClose?.Invoke(false));

            RefreshSimilarToOptions();
            RecomputeDirty();
        }

        /// <summary>
        /// Maps one level to a row, turning IsMasterStory into "Yes" or "No".
        /// </summary>
        private static LevelDisplayRow ToDisplayRow(BuilderLevel l) => new(
            l.Name,
            l.Height,
            l.Elevation,
            l.IsBase,
            l.IsMasterStory ? "Yes" : "No",
            l.SimilarTo,
            l.StoryColor);

        /// <summary>
        /// Tries StoryN starting from the non-base count plus one and steps up until no row has
        /// that name, ignoring case. For example, with a base row plus Story1 and Story2 it tries
        /// Story3, and if "story3" already exists it moves on to Story4.
        /// </summary>
        private void AddStory()
        {
            int counter = DisplayRows.Count(r => !r.IsBase) + 1;
            string name = $"Story{counter}";
            while (DisplayRows.Any(r => r.Name.Equals(name, StringComparison.OrdinalIgnoreCase)))
                name = $"Story{++counter}";

            // Uses the count before adding; e.g. 21 existing rows gives palette index 1.
            string color = ColorPalette[DisplayRows.Count % ColorPalette.Count].Hex;
            // New rows are 4.0 high, not master and not similar to anything; the 0.0 elevation is
            // replaced by RecalculateElevations below.
            var row = new LevelDisplayRow(name, 4.0, 0.0, false, "No", "None", color);
            row.PropertyChanged += OnRowPropertyChanged;
            // Adding fires CollectionChanged, which refreshes the views and dirty state before
            // elevations are restacked.
            DisplayRows.Add(row);
            RecalculateElevations();
            DeleteStoryCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Called by the view with its current multi-selection; copying into a list keeps the
        /// command independent of the caller's enumerable.
        /// </summary>
        public void SetSelectedRows(IEnumerable<LevelDisplayRow> rows)
        {
            _selectedRows = rows.ToList();
            DeleteStoryCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Base rows cannot be deleted, so the command is enabled only when the selection holds at
        /// least one non-base row.
        /// </summary>
        private bool CanDeleteStory() => _selectedRows.Any(r => !r.IsBase);

        private void DeleteStories()
        {
            List<LevelDisplayRow> targets = _selectedRows.Where(r => !r.IsBase).ToList();
            if (targets.Count == 0) return;

            foreach (LevelDisplayRow row in targets)
            {
                // Unsubscribing first stops removed rows from driving elevation or dirty updates.
                // Each Remove raises CollectionChanged, so views and dirty state refresh once per
                // deleted row.
                row.PropertyChanged -= OnRowPropertyChanged;
                DisplayRows.Remove(row);
            }

            // Rows whose SimilarTo named a deleted master fall back to "None" here.
            RefreshSimilarToOptions();
            RecalculateElevations();
            DeleteStoryCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Restacks elevations and reports the first validation problem without committing
        /// anything.
        /// </summary>
        private void ValidateAndRefresh()
        {
            RecalculateElevations();
            Validate();
        }

        /// <summary>
        /// Stops at the first failure and shows a warning. The checks run in order: empty names,
        /// then duplicate trimmed names ignoring case (e.g. "Story1" and " story1 " clash), then
        /// for non-base rows a positive height and no self-reference. Base rows are exempt from the
        /// height rule.
        /// </summary>
        private bool Validate()
        {
            if (DisplayRows.Any(r => string.IsNullOrWhiteSpace(r.Name)))
            {
                DorleVanDialog.Show("Story names must not be empty.", "Level Manager", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            List<string> dupes = DisplayRows
                .Select(r => r.Name.Trim())
                .GroupBy(n => n, StringComparer.OrdinalIgnoreCase)
                .Where(g => g.Count() > 1)
                .Select(g => g.Key)
                .ToList();
            if (dupes.Count > 0)
            {
                DorleVanDialog.Show($"Duplicate story names: {string.Join(", ", dupes)}", "Level Manager", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }

            foreach (LevelDisplayRow r in DisplayRows.Where(r => !r.IsBase))
            {
                if (r.Height <= 0)
                {
                    DorleVanDialog.Show($"Story '{r.Name}' must have a positive height (> 0 m).", "Level Manager", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }

                if (r.SimilarTo != "None" && r.SimilarTo == r.Name)
                {
                    DorleVanDialog.Show($"Story '{r.Name}' cannot be similar to itself.", "Level Manager", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Elevations are restacked before validating so the stored values match the heights. If
        /// validation fails nothing is written and the dialog stays open.
        /// </summary>
        private void CommitAndClose()
        {
            RecalculateElevations();
            if (!Validate()) return;

            var renameMap = new Dictionary<string, string>(StringComparer.Ordinal);
            // Renames are paired by row identity. Each surviving original row is compared with the
            // level it was built from, so added or removed rows produce no entry.
            for (int i = 0; i < _source.Count && i < _originalRows.Count; i++)
            {
                LevelDisplayRow row = _originalRows[i];
                // Original rows that were deleted produce no rename.
                if (!DisplayRows.Any(r => ReferenceEquals(r, row))) continue;
                string oldName = _source[i].Name;
                string newName = row.Name.Trim();
                if (!string.Equals(oldName, newName, StringComparison.Ordinal))
                    renameMap[oldName] = newName;
            }

            // The source is rebuilt in DisplayRows order with trimmed names, so listeners on the
            // shared collection see a reset followed by one add per row.
            _source.Clear();
            foreach (LevelDisplayRow r in DisplayRows)
            {
                _source.Add(new BuilderLevel
                {
                    Name         = r.Name.Trim(),
                    Height       = r.Height,
                    Elevation    = r.Elevation,
                    IsBase       = r.IsBase,
                    IsMasterStory = r.MasterStory == "Yes",
                    SimilarTo    = r.SimilarTo,
                    StoryColor   = r.ColorHex
                });
            }
            // Re-baselines so a later commit pairs renames against the levels just written.
            _originalRows = DisplayRows.ToList();

            if (renameMap.Count > 0)
                CascadeRename(renameMap);

            // Rows now match the source, so the flag clears before Committed listeners run.
            RecomputeDirty();
            Committed?.Invoke();
            RequestClose?.Invoke(true);
        }

        /// <summary>
        /// Renames the dictionary keys and owner fields for every element kind. Columns and walls
        /// also hold a top-level name that can refer to a level other than the one they are keyed
        /// under, so those references are remapped across all lists.
        /// </summary>
        private void CascadeRename(Dictionary<string, string> map)
        {
            MoveLists(_slabsByLevel, map, (s, n) => s.Identity.LevelId = n);
            MoveLists(_openingsByLevel, map, (o, n) => o.LevelName = n);
            MoveLists(_beamsByLevel, map, (b, n) => b.Identity.LevelId = n);
            MoveLists(_columnsByLevel, map, (c, n) => c.Identity.LevelId = n);
            MoveLists(_wallsByLevel, map, (w, n) => w.BaseLevelName = n);

            if (_columnsByLevel != null)
            {
                foreach (List<ColumnElement> levelCols in _columnsByLevel.Values)
                    foreach (ColumnElement c in levelCols)
                        if (c.LevelSpan.TopLevelId != null && map.TryGetValue(c.LevelSpan.TopLevelId, out string top))
                            c.LevelSpan.TopLevelId = top;
            }

            if (_wallsByLevel != null)
            {
                foreach (List<StructureWall> levelWalls in _wallsByLevel.Values)
                    foreach (StructureWall w in levelWalls)
                        if (w.TopLevelName != null && map.TryGetValue(w.TopLevelName, out string top))
                            w.TopLevelName = top;
            }
        }

        /// <summary>
        /// Works in two passes: all old keys are removed first, then the lists are reinserted under
        /// their new names. This lets a swap such as A→B with B→A end up with each list under the
        /// other name. setOwner writes the new name into every moved item.
        /// </summary>
        private static void MoveLists<T>(Dictionary<string, List<T>> dict, Dictionary<string, string> map, Action<T, string> setOwner)
        {
            if (dict == null) return;
            var moved = new List<(string NewName, List<T> Items)>();
            foreach (var (oldName, newName) in map)
            {
                if (dict.TryGetValue(oldName, out List<T> items))
                {
                    dict.Remove(oldName);
                    moved.Add((newName, items));
                }
            }
            foreach (var (newName, items) in moved)
            {
                foreach (T item in items) setOwner(item, newName);
                dict[newName] = items;
            }
        }

        /// <summary>
        /// Keeps the first row's elevation and stacks each later row on the one before it by its
        /// own height; e.g. base at 0.0 with heights 4.0 and 3.5 gives 4.0 and 7.5. The first row's
        /// height is never used.
        /// </summary>
        private void RecalculateElevations()
        {
            if (DisplayRows.Count == 0) return;
            double running = DisplayRows[0].Elevation;
            for (int i = 1; i < DisplayRows.Count; i++)
            {
                running += DisplayRows[i].Height;
                DisplayRows[i].Elevation = running;
            }
        }

        /// <summary>
        /// Options become "None" plus the names of non-base master rows in row order. Any non-base
        /// row whose SimilarTo is no longer offered is reset to "None".
        /// </summary>
        private void RefreshSimilarToOptions()
        {
            SimilarToOptions.Clear();
            SimilarToOptions.Add("None");
            foreach (LevelDisplayRow row in DisplayRows)
                if (!row.IsBase && row.MasterStory == "Yes")
                    SimilarToOptions.Add(row.Name);

            foreach (LevelDisplayRow row in DisplayRows)
                if (!row.IsBase && row.SimilarTo != "None" && !SimilarToOptions.Contains(row.SimilarTo))
                    row.SimilarTo = "None";
        }

        /// <summary>
        /// Height edits and base-elevation edits restack elevations, and master or name changes
        /// rebuild the choices. Every property change ends with a dirty recompute, including the
        /// Elevation writes made while restacking.
        /// </summary>
        private void OnRowPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(LevelDisplayRow.Height):
                    RecalculateElevations();
                    break;
                case nameof(LevelDisplayRow.Elevation) when sender is LevelDisplayRow r && r.IsBase:
                    RecalculateElevations();
                    break;
                case nameof(LevelDisplayRow.MasterStory):
                    // A row marked as master cannot itself be similar to another story.
                    if (sender is LevelDisplayRow row && row.MasterStory == "Yes" && row.SimilarTo != "None")
                        row.SimilarTo = "None";
                    RefreshSimilarToOptions();
                    break;
                case nameof(LevelDisplayRow.Name):
                    RefreshSimilarToOptions();
                    break;
            }

            RecomputeDirty();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = null)
            => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
