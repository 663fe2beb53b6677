/*
 * Adapts SeismicWindSettings for the view: four story properties resolved against the project's
 * level names, plus fixed option lists. Changes to the settings' story fields are forwarded as
 * notifications under the view model's own property names. Changes to the level collection rebuild
 * the name list and re-notify all four stories, since their resolved values depend on that list.
 * Dispose detaches from both sources.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.ViewModels;

public class SeismicWindViewModel : INotifyPropertyChanged, IDisposable
{
    public SeismicWindSettings Settings { get; }

    /// <summary>
    /// The single-argument form has no level collection, so the level name list stays empty.
    /// </summary>
    public SeismicWindViewModel(SeismicWindSettings settings)
        : this(settings, null)
    {
    }

    private readonly ObservableCollection<BuilderLevel>? _levels;
    private List<string> _levelNames = new();
    private bool _disposed;

    public SeismicWindViewModel(SeismicWindSettings settings, ObservableCollection<BuilderLevel>? levels)
    {
        Settings = settings;
        _levels = levels;
        if (_levels != null)
            _levels.CollectionChanged += OnLevelsChanged;
        Settings.PropertyChanged += OnSettingsChanged;
        RebuildLevelNames();
    }

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        if (_levels != null)
            _levels.CollectionChanged -= OnLevelsChanged;
        Settings.PropertyChanged -= OnSettingsChanged;
    }

    private void OnSettingsChanged(object? sender, PropertyChangedEventArgs e)
    {
        // The settings property names differ from the view model's, so each one is translated.
        // Other settings changes are not forwarded.
        switch (e.PropertyName)
        {
            case nameof(SeismicWindSettings.TopStoryForSeismic):
                OnPropertyChanged(nameof(SeismicTopStory));
                break;
            case nameof(SeismicWindSettings.BottomStoryForSeismic):
                OnPropertyChanged(nameof(SeismicBottomStory));
                break;
            case nameof(SeismicWindSettings.WindTopStory):
                OnPropertyChanged(nameof(WindTopStory));
                break;
            case nameof(SeismicWindSettings.WindBottomStory):
                OnPropertyChanged(nameof(WindBottomStory));
                break;
        }
    }

    /// <summary>
    /// The getter passes the stored value and the current level list to ResolveStory, with wantTop
    /// set by whether this is a top story. The setter stores null as an empty string.
    /// </summary>
    public string SeismicTopStory { get => SeismicWindOptions.ResolveStory(Settings.TopStoryForSeismic,  _levelNames, wantTop: true);  set => Settings.TopStoryForSeismic  = value ?? string.Empty; }
    public string SeismicBottomStory { get => SeismicWindOptions.ResolveStory(Settings.BottomStoryForSeismic, _levelNames, wantTop: false); set => Settings.BottomStoryForSeismic = value ?? string.Empty; }
    public string WindTopStory    { get => SeismicWindOptions.ResolveStory(Settings.WindTopStory,    _levelNames, wantTop: true);  set => Settings.WindTopStory    = value ?? string.Empty; }
    public string WindBottomStory { get => SeismicWindOptions.ResolveStory(Settings.WindBottomStory, _levelNames, wantTop: false); set => Settings.WindBottomStory = value ?? string.Empty; }

    public IReadOnlyList<string> AsceCodes => SeismicWindOptions.AsceCodes;
    public IReadOnlyList<string> TimePeriodOptions => SeismicWindOptions.TimePeriodOptions;
    public IReadOnlyList<string> CtXOptions => SeismicWindOptions.CtXOptions;
    public IReadOnlyList<string> SiteClasses => SeismicWindOptions.SiteClasses;
    public IReadOnlyList<string> WindExposureTypes => SeismicWindOptions.WindExposureTypes;

    /// <summary>
    /// This returns the current list instance, which is replaced, not mutated, on each rebuild.
    /// </summary>
    public IReadOnlyList<string> LevelNames => _levelNames;

    /// <summary>
    /// Only membership changes are observed. Renaming a level or moving its elevation in place does
    /// not rebuild the list.
    /// </summary>
    private void OnLevelsChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        RebuildLevelNames();
    }

    private void RebuildLevelNames()
    {
        // Names are trimmed before Distinct, and the sort is stable. For example, levels " L1 " at
        // 0, "L1" at 0 and "L2" at 3000 give ["L1", "L2"]. A null level collection yields an empty
        // list.
        _levelNames = (_levels ?? new ObservableCollection<BuilderLevel>())
            .Where(l => l != null && !string.IsNullOrWhiteSpace(l.Name))
            .OrderBy(l => l.Elevation)
            .Select(l => l.Name.Trim())
            .Distinct(StringComparer.Ordinal)
            .ToList();
        OnPropertyChanged(nameof(LevelNames));
        OnPropertyChanged(nameof(SeismicTopStory));
        OnPropertyChanged(nameof(SeismicBottomStory));
        OnPropertyChanged(nameof(WindTopStory));
        OnPropertyChanged(nameof(WindBottomStory));
    }

    public event PropertyChangedEventHandler? PropertyChanged;
    private void OnPropertyChanged([CallerMemberName] string? name = null)
        => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}
