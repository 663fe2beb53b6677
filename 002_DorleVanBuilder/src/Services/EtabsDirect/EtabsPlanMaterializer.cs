/*
 * Data types for a structural build: a plan lists column and beam specs, rigid links, section
 * definitions and rebar material names, and the result types collect counts, messages and
 * identifier maps. BuildPlan is filled once through init-only properties, but its warning and
 * error lists stay open for appending. BuildResult and ReportResult are settable throughout so
 * callers can fill them in step by step.
 */
using DorleVan.Builder.Models;

namespace DorleVan.Builder.Services.EtabsDirect;

/// <summary>
/// Each beam holds a single elevation shared by both ends, so it is always level, and it carries
/// two sets of plan coordinates: the working endpoints and the as-drawn ones.
/// </summary>
public sealed record BeamSpec(string DorleVanId, string Label, string LevelName, double ElevM,
    double StartXM, double StartYM, double EndXM, double EndYM, double WidthMm, double DepthMm,
    string EtabsMaterialName, string EtabsSectionName, string EtabsUserName,
    double AsDrawnStartXM, double AsDrawnStartYM, double AsDrawnEndXM, double AsDrawnEndYM);

public sealed record RigidLinkSpec(double IXM, double IYM, double IZM, double JXM, double JYM, double JZM, string EtabsUserName);

public sealed class BuildPlan
{
    public IReadOnlyList<FrameMemberSpec> Columns { get; init; } = Array.Empty<FrameMemberSpec>();
    public IReadOnlyList<BeamSpec> Beams { get; init; } = Array.Empty<BeamSpec>();
    /// <summary>
    /// These three settings have no initializer, so they keep their type's default unless set when
    /// the plan is created.
    /// </summary>
    public PropertyModifierSettings Modifiers { get; init; }
    public CoverSettings Cover { get; init; }
    public EtabsNamingSettings Naming { get; init; }
    /// <summary>
    /// An unset plan falls back to CenterToCenter.
    /// </summary>
    public BeamColumnModelingMethod BeamColumnMethod { get; init; } = BeamColumnModelingMethod.CenterToCenter;
    public IReadOnlyList<RigidLinkSpec> RigidLinks { get; init; } = Array.Empty<RigidLinkSpec>();
    public IReadOnlyList<ColumnSection> ColumnSections { get; init; } = Array.Empty<ColumnSection>();
    public IReadOnlyList<BeamSection> BeamSections { get; init; } = Array.Empty<BeamSection>();
    /// <summary>
    /// Material names default to an empty string, not null.
    /// </summary>
    public string ColRebarLonMat { get; init; } = string.Empty;
    public string ColRebarTiesMat { get; init; } = string.Empty;
    public string BeamRebarLonMat { get; init; } = string.Empty;
    public string BeamRebarStiMat { get; init; } = string.Empty;
    public IReadOnlyList<RebarMaterial> RequiredRebarMaterials { get; init; } = Array.Empty<RebarMaterial>();
    /// <summary>
    /// These lists are get-only but mutable: entries can be added after construction, while the
    /// lists themselves cannot be replaced.
    /// </summary>
    public List<string> PlanWarnings { get; } = new();
    public List<string> PlanErrors { get; } = new();
}

public sealed class BuildResult
{
    public bool Success { get; set; }
    public bool Blocked { get; set; }
    public string SafetyStatus { get; set; } = string.Empty;
    public int ColumnsAttempted { get; set; }
    public int ColumnsSucceeded { get; set; }
    public int ColumnsFailed { get; set; }
    public int ColumnsSkipped { get; set; }
    public int BeamsAttempted { get; set; }
    public int BeamsSucceeded { get; set; }
    public int BeamsFailed { get; set; }
    public int BeamsSkipped { get; set; }
    public int SectionsAttempted { get; set; }
    public int SectionsSucceeded { get; set; }
    public int SectionsSkipped { get; set; }
    public int SectionsFailed { get; set; }
    /// <summary>
    /// Links have no skipped counter, unlike columns, beams and sections.
    /// </summary>
    public int LinksAttempted { get; set; }
    public int LinksSucceeded { get; set; }
    public int LinksFailed { get; set; }
    public List<string> Warnings { get; } = new();
    public List<string> Errors { get; } = new();
    public List<string> LogEntries { get; } = new();
    /// <summary>
    /// Ordinal comparison makes keys match exactly and case-sensitively.
    /// </summary>
    public Dictionary<string, string> ObjectMap { get; } = new(StringComparer.Ordinal);
    public Dictionary<string, string> BeamObjectMap { get; } = new(StringComparer.Ordinal);
    /// <summary>
    /// Each key maps to a list, so one column can record several segment entries.
    /// </summary>
    public Dictionary<string, List<string>> ColumnSegmentMap { get; } = new(StringComparer.Ordinal);
    public string ReportText { get; set; } = string.Empty;
}

public sealed class ReportResult
{
    public bool Success { get; set; }
    public bool Blocked { get; set; }
    public string SafetyStatus { get; set; } = string.Empty;
    public string WriteBaseModelReport { get; set; } = string.Empty;
    public string DrawFramesReport { get; set; } = string.Empty;
    public string DrawAreasReport { get; set; } = string.Empty;
    public string LoadReport { get; set; } = string.Empty;
    public List<string> Errors { get; } = new();
    public List<string> Warnings { get; } = new();
    public string ReportText { get; set; } = string.Empty;
    /// <summary>
    /// Load assignment errors are kept apart from the general Errors list.
    /// </summary>
    public List<string> LoadAssignmentErrors { get; } = new();
}
