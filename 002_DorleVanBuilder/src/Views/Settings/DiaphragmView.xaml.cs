/*
 * Copies a DiaphragmSettings model into scratch rows, lets the user edit them, and writes them
 * back only on OK. BeginSession must run first: it fills Definitions and Assignments from the
 * model and builds the name list for the per-story combo, and every add, delete or rename rebuilds
 * that list. The rename handler checks each new name and moves story assignments to it. Delete
 * refuses the first row and any row still assigned to a story. OK checks the names again, replaces
 * both model lists and closes, while Cancel only closes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.Views.Settings;

/// <summary>
/// Staged diaphragm definition row: edits go to this scratch copy and touch the real
/// model only when the author presses OK (Cancel discards everything).
/// </summary>
public sealed class StagedDiaphragmDefinition : INotifyPropertyChanged
{
    private string _name = string.Empty;
    /// <summary>
    /// Matches the first entry of TypeOptions, so a new row starts as Rigid.
    /// </summary>
    private string _type = "Rigid";

    public string Name
    {
        get => _name;
        set
        {
            // Skipping equal values means PropertyChanged fires only on a real change.
            if (_name == value) return;
            _name = value;
            OnPropertyChanged(nameof(Name));
        }
    }

    /// <summary>"Rigid" or "Semi-Rigid".</summary>
    public string Type
    {
        get => _type;
        set
        {
            if (_type == value) return;
            _type = value;
            OnPropertyChanged(nameof(Type));
        }
    }

    /// <summary>
    /// True for the first (primary) definition, which cannot be deleted.
    /// </summary>
    public bool IsLegacyPrimary { get; init; }

    public event PropertyChangedEventHandler? PropertyChanged;
    private void OnPropertyChanged([CallerMemberName] string? n = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(n));
}

/// <summary>Staged mapping of one building story to the diaphragm assigned to it.</summary>
public sealed class StagedStoryAssignment : INotifyPropertyChanged
{
    private string _assigned = string.Empty;

    public string StoryName { get; init; } = string.Empty;

    /// <summary>Diaphragm name; empty means "None" (no diaphragm on this story).</summary>
    public string AssignedDiaphragm
    {
        get => _assigned;
        set
        {
            if (_assigned == value) return;
            _assigned = value;
            OnPropertyChanged(nameof(AssignedDiaphragm));
        }
    }

    public event PropertyChangedEventHandler? PropertyChanged;
    private void OnPropertyChanged([CallerMemberName] string? n = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(n));
}

/// <summary>
/// Editable Diaphragms settings.
/// </summary>
public partial class DiaphragmView : UserControl
{
    public static readonly DependencyProperty IsWindowHostedProperty =
        DependencyProperty.Register("IsWindowHosted", typeof(bool), typeof(DiaphragmView), new PropertyMetadata(false));

    public bool IsWindowHosted
    {
        get => (bool)GetValue(IsWindowHostedProperty);
        set => SetValue(IsWindowHostedProperty, value);
    }

    public Action? CloseAction { get; set; }

    /// <summary>
    /// Holds the model passed to BeginSession. While it is null, OK only closes.
    /// </summary>
    private DiaphragmSettings? _settings;

    /// <summary>Staged definitions (scratch copies — commit only on OK).</summary>
    public ObservableCollection<StagedDiaphragmDefinition> Definitions { get; } = new();

    /// <summary>Staged story → diaphragm assignments.</summary>
    public ObservableCollection<StagedStoryAssignment> Assignments { get; } = new();

    /// <summary>Names available to the per-story combo: "None" first, then each definition.</summary>
    public ObservableCollection<string> AssignableNames { get; } = new();

    /// <summary>Fixed list for the Type combo.</summary>
    public IReadOnlyList<string> TypeOptions { get; } = ["Rigid", "Semi-Rigid"];

    public DiaphragmView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Loads the current diaphragm state into staged copies.
    /// </summary>
    public void BeginSession(DiaphragmSettings settings, IReadOnlyList<string> storyNames)
    {
        _settings = settings;
        // These calls run before copying, so anything they add to the model appears in the staged
        // rows.
        settings.EnsurePrimaryDefinition();
        settings.EnsureStoryAssignments(storyNames);

        Definitions.Clear();
        Assignments.Clear();
        // An index loop is used because only index 0 is marked as the primary row.
        for (int i = 0; i < settings.Definitions.Count; i++)
        {
            var d = settings.Definitions[i];
            Definitions.Add(new StagedDiaphragmDefinition
            {
                Name = d.Name,
                Type = d.Rigidity == DiaphragmRigidity.SemiRigid ? "Semi-Rigid" : "Rigid",
                IsLegacyPrimary = i == 0,
            });
        }

        // Story names are matched case-sensitively. ToDictionary throws if the model holds two
        // entries for the same story.
        var assignedByStory = settings.StoryAssignments
            .ToDictionary(a => a.StoryName, a => a.DiaphragmName, StringComparer.Ordinal);
        // Rows come from storyNames, not from the model, so a story with no entry stages as
        // "None". A model entry for a story not in the list is not staged, and OK then drops it.
        foreach (var story in storyNames)
        {
            Assignments.Add(new StagedStoryAssignment
            {
                StoryName = story,
                AssignedDiaphragm = assignedByStory.TryGetValue(story, out var assigned) ? assigned : string.Empty,
            });
        }

        RebuildAssignableNames();
    }

    /// <summary>
    /// Rebuilds the list with the empty "None" entry first, then each staged name in grid order.
    /// For example, rows D1 and D2 give "", "D1", "D2".
    /// </summary>
    private void RebuildAssignableNames()
    {
        AssignableNames.Clear();
        AssignableNames.Add(string.Empty);
        foreach (var d in Definitions)
            AssignableNames.Add(d.Name);
    }

    /// <summary>
    /// The comparison ignores case and skips the row passed as except, compared by reference.
    /// Renaming D2 to "d1" while D1 exists is a duplicate, but renaming D1 to "d1" is not. Passing
    /// null checks every row.
    /// </summary>
    private bool IsDuplicate(string name, StagedDiaphragmDefinition? except)
        => Definitions.Any(d => !ReferenceEquals(d, except)
                                && string.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase));

    private void DefName_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
    {
        // Only committed edits from a TextBox editor are handled. Cancelled edits and other
        // editors pass through unchanged.
        if (e.EditAction != DataGridEditAction.Commit || e.EditingElement is not TextBox tb) return;
        var def = (StagedDiaphragmDefinition)e.Row.Item;
        var oldName = def.Name;
        var newName = tb.Text.Trim();

        // Cancelling stops the cell from leaving edit mode, and resetting the text puts the old
        // name back in the editor.
        if (newName.Length == 0)
        {
            e.Cancel = true;
            tb.Text = oldName;
            DorleVanDialog.Show(Window.GetWindow(this), "Diaphragm name cannot be empty.", "Invalid Name", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }
        if (IsDuplicate(newName, def))
        {
            e.Cancel = true;
            tb.Text = oldName;
            DorleVanDialog.Show(Window.GetWindow(this), $"A diaphragm named '{newName}' already exists. Names must be unique.", "Duplicate Name", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        // Puts the trimmed name in the editor so the cell commits it without surrounding spaces.
        tb.Text = newName;

        // Keep existing story assignments attached across a rename (staged copies only).
        if (!string.Equals(oldName, newName, StringComparison.Ordinal))
        {
            // oldName was read before the row changed, so it still matches the stories' stored
            // names, compared case-sensitively. For example, if stories S1 and S2 use "D2" and it
            // is renamed "Core", both now point to "Core".
            foreach (var a in Assignments.Where(a => a.AssignedDiaphragm == oldName))
                a.AssignedDiaphragm = newName;
        }

        // Refresh the combo's source list after the current edit settles.
        Dispatcher.BeginInvoke(new Action(RebuildAssignableNames), System.Windows.Threading.DispatcherPriority.Background);
    }

    private void AddDefinition_Click(object sender, RoutedEventArgs e)
    {
        // Tries D2, D3 and so on, and takes the first name no row holds, ignoring case. For
        // example, with D1, D2 and d3 present it picks D4.
        int n = 2;
        string candidate;
        do { candidate = $"D{n++}"; } while (IsDuplicate(candidate, null));
        Definitions.Add(new StagedDiaphragmDefinition { Name = candidate, Type = "Rigid" });
        RebuildAssignableNames();
    }

    private void DeleteDefinition_Click(object sender, RoutedEventArgs e)
    {
        // Acts on the grid's selected row. With nothing selected, or a non-definition item
        // selected, it does nothing.
        var def = DefinitionsGrid.SelectedItem as StagedDiaphragmDefinition;
        if (def == null) return;

        if (def.IsLegacyPrimary)
        {
            DorleVanDialog.Show(Window.GetWindow(this), "The primary diaphragm cannot be deleted.", "Cannot Delete", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        // Stories are matched by exact name. The message lists at most six of them, then an
        // ellipsis. For example, eight stories give "assigned to 8 stories (S1, …, S6, …)".
        var usedBy = Assignments.Where(a => a.AssignedDiaphragm == def.Name).Select(a => a.StoryName).ToList();
        if (usedBy.Count > 0)
        {
            DorleVanDialog.Show(Window.GetWindow(this),
                $"'{def.Name}' is assigned to {usedBy.Count} {(usedBy.Count == 1 ? "story" : "stories")} "
                + $"({string.Join(", ", usedBy.Take(6))}{(usedBy.Count > 6 ? ", …" : "")}).\n\n"
                + "Reassign those stories before deleting this diaphragm.",
                "Diaphragm In Use", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        Definitions.Remove(def);
        RebuildAssignableNames();
    }

    private void Ok_Click(object sender, RoutedEventArgs e)
    {
        // Validate: every definition needs a unique non-empty name before commit.
        foreach (var d in Definitions)
        {
            // Rejects whitespace-only names and case-insensitive clashes, checking every row once
            // more before anything is written to the model.
            if (string.IsNullOrWhiteSpace(d.Name) || IsDuplicate(d.Name, d))
            {
                DorleVanDialog.Show(Window.GetWindow(this), "Every diaphragm must have a unique, non-empty name before you can continue.", "Invalid Names", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
        }

        if (_settings != null)
        {
            // The model list is replaced in staged order, so the first staged row stays first.
            _settings.Definitions.Clear();
            foreach (var d in Definitions)
            {
                // Any Type other than "Semi-Rigid" commits as Rigid.
                _settings.Definitions.Add(new DiaphragmDefinition
                {
                    Name = d.Name.Trim().Length > 0 ? d.Name.Trim() : "D1",
                    Rigidity = d.Type == "Semi-Rigid" ? DiaphragmRigidity.SemiRigid : DiaphragmRigidity.Rigid,
                });
            }

            // Assignments are rewritten from the staged rows only. An empty DiaphragmName is
            // stored for a story set to "None".
            _settings.StoryAssignments.Clear();
            foreach (var a in Assignments)
            {
                _settings.StoryAssignments.Add(new StoryDiaphragmAssignment
                {
                    StoryName = a.StoryName,
                    DiaphragmName = a.AssignedDiaphragm,
                });
            }

            // Runs again after the rewrite so whatever this call ensures also holds for the
            // committed lists.
            _settings.EnsurePrimaryDefinition();
        }

        CloseAction?.Invoke();
    }

    /// <summary>
    /// Staged edits are dropped simply by not copying them back. The next BeginSession restages
    /// from the model.
    /// </summary>
    private void Cancel_Click(object sender, RoutedEventArgs e) => CloseAction?.Invoke();
}
