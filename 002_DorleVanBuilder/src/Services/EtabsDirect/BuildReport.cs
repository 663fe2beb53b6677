/*
 * Holds the result of one native build: success and blocked flags, per-category counters for wall
 * and slab sections, walls, slabs and openings, pier counts, ordinal-keyed maps, and message
 * lists. A caller creates one, sets values and adds to lists as the build runs.
 */
using System;
using System.Collections.Generic;

namespace DorleVan.Builder.Services.EtabsDirect;

// Outcome and reconciliation counts of one native build.
public sealed class BuildReport
{
    /// <summary>
    /// Success and Blocked are set independently; nothing here keeps them consistent with each
    /// other or with the counters.
    /// </summary>
    public bool Success { get; set; }
    public bool Blocked { get; set; }
    public int WallSectionsAttempted { get; set; }
    public int WallSectionsSucceeded { get; set; }
    public int WallSectionsSkipped { get; set; }
    public int WallSectionsFailed { get; set; }
    public int SlabSectionsAttempted { get; set; }
    public int SlabSectionsSucceeded { get; set; }
    public int SlabSectionsSkipped { get; set; }
    public int SlabSectionsFailed { get; set; }
    public int WallsAttempted { get; set; }
    public int WallsSucceeded { get; set; }
    public int WallsFailed { get; set; }
    public int WallsSkipped { get; set; }
    public int SlabsAttempted { get; set; }
    public int SlabsSucceeded { get; set; }
    public int SlabsFailed { get; set; }
    public int SlabsSkipped { get; set; }
    public int WallOpeningsAttempted { get; set; }
    public int WallOpeningsSucceeded { get; set; }
    public int WallOpeningsFailed { get; set; }
    public int SlabOpeningsAttempted { get; set; }
    public int SlabOpeningsSucceeded { get; set; }
    public int SlabOpeningsFailed { get; set; }
    public int PierLabelsAssigned { get; set; }
    public int PierOverwriteRowsAttempted { get; set; }
    /// <summary>
    /// Starts as an empty string rather than null, so readers can use it without a null check.
    /// </summary>
    public string SafetyStatus { get; set; } = string.Empty;
    /// <summary>
    /// Keys compare ordinally, so "W1" and "w1" are separate entries; each key holds its own list
    /// of strings.
    /// </summary>
    public Dictionary<string, List<string>> WallSegmentMap { get; } = new(StringComparer.Ordinal);
    /// <summary>
    /// Ordinal keys as in WallSegmentMap, but each key maps to exactly one string, and a repeated
    /// key overwrites the earlier value.
    /// </summary>
    public Dictionary<string, string> SlabObjectMap { get; } = new(StringComparer.Ordinal);
    /// <summary>
    /// These lists are get-only: the instances are never replaced, so callers add entries to them.
    /// </summary>
    public List<string> Warnings { get; } = new();
    public List<string> Errors { get; } = new();
    public List<string> LogEntries { get; } = new();
    /// <summary>
    /// Empty until a caller assigns the finished text.
    /// </summary>
    public string ReportText { get; set; } = string.Empty;
    public List<string> DatabaseImportLogs { get; } = new();
}
