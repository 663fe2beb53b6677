/*
 * Holds mutable diagnostics for one import run: attempted, succeeded and failed counts per
 * category, unit-check results, and string lists for logs, warnings and errors; it has no logic,
 * so callers set and read every value.
 */
using System.Collections.Generic;

namespace DorleVan.Builder.Services.EtabsDirect;

/// <summary>
/// Per-adapter diagnostics: units, counts, warnings, errors, log.
/// </summary>
internal sealed class EtabsImportReport {
    public bool UnitsBlocked { get; set; }

    public int StoriesAttempted { get; set; }
    public int StoriesSucceeded { get; set; }
    public int StoriesFailed { get; set; }

    public int MaterialsAttempted { get; set; }
    public int MaterialsSucceeded { get; set; }
    public int MaterialsFailed { get; set; }

    public int FrameSectionsAttempted { get; set; }
    public int FrameSectionsSucceeded { get; set; }
    public int FrameSectionsFailed { get; set; }

    public int AreaSectionsAttempted { get; set; }
    public int AreaSectionsSucceeded { get; set; }
    public int AreaSectionsFailed { get; set; }

    /// <summary>
    /// X and Y grid attempts are counted separately, while results share the combined succeeded,
    /// failed and skipped counters below.
    /// </summary>
    public int GridXAttempted { get; set; }
    public int GridYAttempted { get; set; }
    public int GridsSucceeded { get; set; }
    public int GridsFailed { get; set; }
    public int GridsSkipped { get; set; }

    public string UnitLabel { get; set; } = "Not verified";
    /// <summary>
    /// -1 and "Unknown" are defaults that remain until a caller records a unit code or return code.
    /// </summary>
    public int PreviousUnitCode { get; set; } = -1;
    public string PreviousUnitName { get; set; } = "Unknown";
    public int SetPresentUnitsRc { get; set; } = -1;
    public int VerifiedUnitCode { get; set; } = -1;
    public string VerifiedUnitName { get; set; } = "Unknown";

    /// <summary>
    /// These getter-only lists are created with each report, so callers append to them rather than
    /// replace them.
    /// </summary>
    public List<string> StoryDiagLog { get; } = new();
    public List<string> GridDiagLog { get; } = new();
    public List<string> BaseRestraintLog { get; } = new();
    public List<string> Warnings { get; } = new();
    public List<string> Errors { get; } = new();
    public List<string> Log { get; } = new();
}
