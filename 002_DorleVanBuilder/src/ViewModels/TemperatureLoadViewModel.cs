/*
 * Exposes the temperature-load rows of a TemperatureLoadSettings object, first making the settings
 * hold rows for the names of the load patterns whose type is Temperature.
 */
using System.Collections.ObjectModel;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.ViewModels;

public class TemperatureLoadViewModel : System.ComponentModel.INotifyPropertyChanged
{
    private readonly TemperatureLoadSettings _settings;

    public TemperatureLoadViewModel(TemperatureLoadSettings settings, IEnumerable<LoadPatternDefinition> loadPatterns)
    {
        _settings = settings;
        _settings.EnsureRows(TemperaturePatternNames(loadPatterns));
    }

    public ObservableCollection<TemperatureLoadRow> Rows => _settings.Rows;

    public static IEnumerable<string> TemperaturePatternNames(IEnumerable<LoadPatternDefinition> loadPatterns)
    {
        return loadPatterns
            .Where(p => string.Equals(p.Type?.Trim(), "Temperature", StringComparison.OrdinalIgnoreCase))
            .Select(p => p.Name);
    }

    public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;
    protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string? name = null)
        => PropertyChanged?.Invoke(this, new(name));
}
