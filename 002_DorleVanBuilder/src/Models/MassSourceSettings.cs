using System.Collections.ObjectModel;

namespace DorleVan.Builder.Models;

public class MassSourceLoadPatternRow
{
    public string LoadPattern { get; set; } = string.Empty;
    public double Multiplier { get; set; } = 1.0;
}

/// <summary>
/// The ETABS mass source: which load patterns, times their multipliers, make up the mass. The
/// defaults are those of <see cref="MassSourceSettingsDto"/>.
/// </summary>
public class MassSourceSettings
{
    public string Name { get; set; } = "MsSrc1";
    public bool IncludeLateralMass { get; set; } = true;
    public bool IncludeVerticalMass { get; set; }
    public bool LumpLateralMassAtStoryLevels { get; set; } = true;
    public ObservableCollection<MassSourceLoadPatternRow> LoadPatternRows { get; } = new();
}
