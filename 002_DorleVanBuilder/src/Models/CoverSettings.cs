using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace DorleVan.Builder.Models;

/// <summary>
/// The concrete cover of one element class. Key is a <see cref="CoverCategory"/> key; rows saved
/// before keys existed have none.
/// </summary>
public class CoverSetting
{
    public string? Key { get; set; }
    public string ElementName { get; set; } = string.Empty;
    public double CoverMm { get; set; }
}

public class CoverSettings
{
    public ObservableCollection<CoverSetting> Items { get; } = new();

    /// <summary>
    /// The cover of the first row whose Key matches, ignoring case as <see cref="CoverCategory"/>
    /// does; fallbackMm when no row has the key.
    /// </summary>
    public double CoverForKey(string key, double fallbackMm) =>
        Items.FirstOrDefault(i => string.Equals(i.Key, key, StringComparison.OrdinalIgnoreCase))?.CoverMm ?? fallbackMm;
}
