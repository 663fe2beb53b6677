/*
 * Edits the project's list of rebar sizes and keeps everything keyed by Bar ID in step with it.
 * Rows are tracked through the collection's change events and each row's PropertyChanged, and any
 * change to membership, the tie flag or a Bar ID rebuilds the tie-eligible subset. Bar ID edits go
 * through TryApplyBarIdEdit, which validates the new id and then renames references through
 * delegates supplied by the owner. A per-row record of the last committed id provides the old key
 * for that rename. The tie pick itself is never stored here; it is read and written through the
 * owner's getter and setter.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using DorleVan.Builder.Models;
using DorleVan.Builder.Services.ColumnReinforcement;

namespace DorleVan.Builder.ViewModels
{
    public class RebarSizesViewModel : INotifyPropertyChanged
    {
        private readonly Func<string?> _getSelectedTie;
        private readonly Action<string?> _setSelectedTie;
        /// <summary>
        /// The three rename and normalize delegates are optional; when one is null, that set of
        /// references is simply skipped.
        /// </summary>
        private readonly Action<string, string>? _renameAcceptedReinf;
        private readonly Action<string, string>? _renameWallReinf;
        private readonly Action? _normalizeWallReinf;

        public ObservableCollection<RebarSize> RebarSizes { get; }
        public ObservableCollection<RebarSize> TieEligibleSizes { get; } = new();

        public RelayCommand AddCommand { get; }
        public RelayCommand<RebarSize> DeleteSelectedCommand { get; }

        // The last-committed Bar ID per row, so rename propagation knows the exact old key even
        // if the row's property has already been overwritten by the time the commit arrives.
        private readonly Dictionary<RebarSize, string> _committedBarIds = new();

        private string _validationMessage = "";

        public RebarSizesViewModel(
            ObservableCollection<RebarSize> rebarSizes,
            Func<string?> getSelectedTie,
            Action<string?> setSelectedTie,
            Action<string, string>? renameAcceptedReinf = null,
            Action<string, string>? renameWallReinf = null,
            Action? normalizeWallReinf = null)
        {
            // The collection is shared with the caller, so rows added or removed elsewhere still
            // reach OnRebarSizesChanged.
            RebarSizes = rebarSizes;
            _getSelectedTie = getSelectedTie;
            _setSelectedTie = setSelectedTie;
            _renameAcceptedReinf = renameAcceptedReinf;
            _renameWallReinf = renameWallReinf;
            _normalizeWallReinf = normalizeWallReinf;

            AddCommand = new RelayCommand(AddBar);
            DeleteSelectedCommand = new RelayCommand<RebarSize>(DeleteBar);

            // Committed ids are seeded from the loaded rows so that the first rename of a
            // preexisting row has an old key to move from.
            foreach (RebarSize r in RebarSizes)
            {
                _committedBarIds[r] = r.BarId ?? "";
                Subscribe(r);
            }
            RebarSizes.CollectionChanged += OnRebarSizesChanged;

            // The tie rebuild clears ValidationMessage, so it has to run before the duplicate
            // check, or it would wipe that warning.
            RebuildTieEligible();

            // Duplicates are only reported, never fixed. Any later rebuild replaces or clears the
            // message.
            var duplicates = FindPreexistingDuplicateIds();
            if (duplicates.Count > 0)
                ValidationMessage = "Warning: duplicate Bar IDs already in this project ("
                    + string.Join(", ", duplicates)
                    + "). Existing entries were left unchanged; please make Bar IDs unique before relying on them.";
        }

        public string? SelectedColumnTieBarId
        {
            get => _getSelectedTie();
            set
            {
                // An ordinal comparison skips the setter and the notification when the value is
                // the same. A change in letter case alone still counts as a change.
                if (string.Equals(_getSelectedTie(), value, StringComparison.Ordinal)) return;
                _setSelectedTie(value);
                OnPropertyChanged();
            }
        }

        public string ValidationMessage
        {
            get => _validationMessage;
            set { _validationMessage = value ?? ""; OnPropertyChanged(); }
        }

        private void AddBar() => RebarSizes.Add(new RebarSize());

        /// <summary>
        /// The row may be null, because the generic command passes default when its parameter is
        /// not a RebarSize. Removing the row triggers the tie rebuild through CollectionChanged
        /// before wall reinforcement is normalized.
        /// </summary>
        private void DeleteBar(RebarSize bar)
        {
            if (bar == null) return;
            RebarSizes.Remove(bar);
            _normalizeWallReinf?.Invoke();
        }

        // Called when a Bar ID cell edit is committed. Normalizes first, then validates.
        // Returns false to let the caller revert the edit.
        public bool TryApplyBarIdEdit(RebarSize row, string proposedBarId, out string error)
        {
            error = "";
            // Validation uses the normalized form, so blank and uniqueness checks see the same key
            // that gets stored.
            var normalized = ColumnRebarHelpers.NormalizeBarId(proposedBarId);

            if (ColumnRebarHelpers.IsBlank(normalized))
            {
                error = "Bar ID cannot be blank.";
                return false;
            }

            if (!ColumnRebarHelpers.IsBarIdUnique(RebarSizes, normalized, row))
            {
                error = $"Bar ID '{normalized}' is already used.";
                return false;
            }

            // The committed id is preferred over row.BarId because the row may already hold the
            // uncommitted text.
            string oldId = _committedBarIds.TryGetValue(row, out var c) ? c : (row.BarId ?? "");
            bool oldBlank = ColumnRebarHelpers.IsBlank(oldId);
            // A first naming, where the old id is blank, renames nothing. If the old and new ids
            // differ only in letter case, changed is false, so no references move, but the row
            // still takes the new spelling.
            bool changed = !oldBlank && !ColumnRebarHelpers.NormalizeBarId(oldId).Equals(normalized, StringComparison.OrdinalIgnoreCase);
            if (changed)
            {
                // If the rename fails, the method returns before the row or the committed id is
                // touched, so the caller can revert the cell.
                try { RenameReferences(oldId, normalized); }
                catch { error = $"Could not rename Bar ID '{oldId}'."; return false; }
            }

            row.BarId = normalized;
            _committedBarIds[row] = normalized;
            return true;
        }

        // Repoints every id-keyed reference from oldId to newId: the global tie pick, column picks,
        // wall picks. On any throw, rolls back whatever already moved so the sets stay consistent.
        private void RenameReferences(string oldId, string newId)
        {
            // The prior tie is captured so it can be restored if a later step throws.
            string? priorTie = SelectedColumnTieBarId;
            var rolls = new List<Action>();

            bool tieMatches = !ColumnRebarHelpers.IsBlank(priorTie) && ColumnRebarHelpers.NormalizeBarId(priorTie!).Equals(ColumnRebarHelpers.NormalizeBarId(oldId), StringComparison.OrdinalIgnoreCase);

            try
            {
                if (tieMatches)
                    SelectedColumnTieBarId = newId;

                // Each undo step is queued before its rename is invoked. A rename that throws
                // partway through is therefore still reverted.
                rolls.Add(() => _renameAcceptedReinf?.Invoke(newId, oldId));
                _renameAcceptedReinf?.Invoke(oldId, newId);

                rolls.Add(() => _renameWallReinf?.Invoke(newId, oldId));
                _renameWallReinf?.Invoke(oldId, newId);
            }
            catch
            {
                // Undo steps run in reverse order, and each one swallows its own failure so the
                // rest still run. The tie is restored last, and the exception is rethrown to
                // TryApplyBarIdEdit, which reports it.
                for (int i = rolls.Count - 1; i >= 0; i--)
                {
                    try { rolls[i](); } catch { /* best effort */ }
                }
                SelectedColumnTieBarId = priorTie;
                throw;
            }
        }

        // Keeps TieEligibleSizes in sync and clears the tie pick when it drops out of the eligible set.
        private void RebuildTieEligible()
        {
            // A row is eligible only if it is flagged as a tie bar and has a non-blank id.
            var eligible = RebarSizes.Where(r => r.CanBeUsedAsTie && !ColumnRebarHelpers.IsBlank(r.BarId)).ToList();

            // Removal walks backwards so that RemoveAt does not shift indices that have not been
            // visited yet. New eligible rows are appended, so existing entries keep their places.
            for (int i = TieEligibleSizes.Count - 1; i >= 0; i--)
                if (!eligible.Contains(TieEligibleSizes[i]))
                    TieEligibleSizes.RemoveAt(i);
            foreach (var r in eligible)
                if (!TieEligibleSizes.Contains(r))
                    TieEligibleSizes.Add(r);

            var sel = SelectedColumnTieBarId;
            if (!ColumnRebarHelpers.IsBlank(sel))
            {
                string selKey = ColumnRebarHelpers.NormalizeBarId(sel!);
                // The tie pick is matched by normalized id, ignoring case. If no eligible row
                // matches, the pick is cleared and the user is warned.
                if (!TieEligibleSizes.Any(r => ColumnRebarHelpers.NormalizeBarId(r.BarId).Equals(selKey, StringComparison.OrdinalIgnoreCase)))
                {
                    SelectedColumnTieBarId = null;
                    ValidationMessage = "Selected Column Tie Size is no longer available — please select a tie-eligible bar.";
                    return;
                }
            }
            ValidationMessage = "";
        }

        // Scans for id collisions already present in the loaded collection. The caller displays
        // them as a warning and never mutates the existing entries.
        private List<string> FindPreexistingDuplicateIds()
        {
            // seen maps each normalized key to the raw id of its first row, and reported makes
            // each key appear once. For example, three rows that share one key produce a single
            // entry: the first row's raw BarId.
            var seen = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            var reported = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var warnings = new List<string>();
            foreach (var r in RebarSizes)
            {
                if (ColumnRebarHelpers.IsBlank(r.BarId)) continue;
                string key = ColumnRebarHelpers.NormalizeBarId(r.BarId);
                if (seen.ContainsKey(key))
                {
                    if (reported.Add(key)) warnings.Add(seen[key]);
                }
                else
                {
                    seen[key] = r.BarId;
                }
            }
            return warnings;
        }

        private void OnRebarSizesChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // A Reset carries no OldItems, so the dictionary keys serve as the list of rows that
            // are still subscribed.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
            {
                foreach (var old in _committedBarIds.Keys.ToList()) Unsubscribe(old);
                _committedBarIds.Clear();
                foreach (var r in RebarSizes)
                {
                    _committedBarIds[r] = r.BarId ?? "";
                    Subscribe(r);
                }
            }
            else
            {
                // Replace and Move report both old and new items. The row is unsubscribed and then
                // resubscribed, and its committed id is reset to its current BarId.
                if (e.OldItems != null)
                    foreach (RebarSize r in e.OldItems) { Unsubscribe(r); _committedBarIds.Remove(r); }
                if (e.NewItems != null)
                    foreach (RebarSize r in e.NewItems) { _committedBarIds[r] = r.BarId ?? ""; Subscribe(r); }
            }

            RebuildTieEligible();
        }

        private void Subscribe(RebarSize r) => r.PropertyChanged += OnRowPropertyChanged;
        private void Unsubscribe(RebarSize r) => r.PropertyChanged -= OnRowPropertyChanged;
        private void OnRowPropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            // Only these two properties affect tie eligibility, so other row edits do not trigger
            // a rebuild.
            if (e.PropertyName == nameof(RebarSize.CanBeUsedAsTie) || e.PropertyName == nameof(RebarSize.BarId))
                RebuildTieEligible();
        }

        public event PropertyChangedEventHandler? PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string? name = null) =>
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
    }
}
