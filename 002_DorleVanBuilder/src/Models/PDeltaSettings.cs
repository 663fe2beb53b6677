using System.Collections.ObjectModel;

namespace DorleVan.Builder.Models;

public class PDeltaLoadPatternRow
{
    public string LoadPattern { get; set; } = string.Empty;
    public double ScaleFactor { get; set; } = 1.0;
}

/// <summary>
/// The ETABS P-Delta options. The load pattern rows are used by the iterative method.
/// </summary>
public class PDeltaSettings
{
    public PDeltaMethod Method { get; set; } = PDeltaMethod.IterativeBasedOnLoads;
    public double RelativeConvergenceTolerance { get; set; } = 0.001;
    public ObservableCollection<PDeltaLoadPatternRow> LoadPatternRows { get; } = new();
}
