using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace DorleVan.Core.Curation;

/// <summary>
/// The template library the curator audits a project against: the items each category requires
/// (families, materials, view templates), the renames that turn old names into required ones,
/// and the names cleanup never deletes. Read from template.json in the library folder.
/// </summary>
public sealed class TemplateManifest
{
    public const string Families = "families";
    public const string Materials = "materials";
    public const string Views = "views";

    public string TemplateName { get; set; } = "DorleVan";
    /// <summary>Where the required families' .rfa files are (relative to the library folder); null for its Families folder.</summary>
    public string FamiliesFolder { get; set; }
    /// <summary>Whether items the library does not require may be offered for deletion.</summary>
    public bool DeleteScan { get; set; }
    /// <summary>An apply that only counts what it would do and changes nothing.</summary>
    public bool DryRun { get; set; }
    public Dictionary<string, List<string>> Categories { get; set; } = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
    /// <summary>Old name → required name.</summary>
    public Dictionary<string, string> Renames { get; set; } = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    public List<string> Protected { get; set; } = new List<string>();

    public List<string> Required(string category) =>
        Categories.TryGetValue(category, out var names) ? names : new List<string>();
}

/// <summary>One row of an audit: a project or library item, what it is and what the curator plans for it.</summary>
public sealed class CurationItem
{
    public string Category { get; set; }
    public string Name { get; set; }
    /// <summary>For a rename, the name the item is to take.</summary>
    public string TargetName { get; set; }
    public CuratorStatus Status { get; set; }
    public CuratorAction PlannedAction { get; set; }
    /// <summary>The user's tick.</summary>
    public bool Apply { get; set; }

    /// <summary>An add or update the apply carries out (deletions are the cleanup's).</summary>
    public bool IsActionable =>
        PlannedAction != CuratorAction.None && PlannedAction != CuratorAction.Skip && PlannedAction != CuratorAction.Delete;

    /// <summary>What identifies the row across audits, e.g. "materials|Concrete C30".</summary>
    public string SelectionKey => Category + "|" + Name;
}

/// <summary>An audit's rows, or what an apply or cleanup did.</summary>
public sealed class CurationReport
{
    public List<CurationItem> Items { get; } = new List<CurationItem>();
    public List<string> Warnings { get; } = new List<string>();
    public List<string> Errors { get; } = new List<string>();
    public bool WasDryRun { get; set; }
    public int ImportedCount { get; set; }
    public int ReplacedCount { get; set; }
    public int LeftUnchangedCount { get; set; }
    public int DeletedCount { get; set; }
    public int SkippedCount { get; set; }
    public int StillRequiredMissingCount { get; set; }
    public Dictionary<string, int> DeletedByCategory { get; } = new Dictionary<string, int>();
    public Dictionary<string, int> SkippedByReason { get; } = new Dictionary<string, int>();
    public Dictionary<string, int> MaterialsSkippedByReason { get; } = new Dictionary<string, int>();

    public void AddDeleted(string category)
    {
        DeletedCount++;
        Increment(DeletedByCategory, category);
    }

    public void AddSkip(string reason, string category)
    {
        SkippedCount++;
        Increment(SkippedByReason, reason);
        if (category == TemplateManifest.Materials) Increment(MaterialsSkippedByReason, reason);
    }

    private static void Increment(Dictionary<string, int> counts, string key) =>
        counts[key] = counts.TryGetValue(key, out int n) ? n + 1 : 1;
}

/// <summary>What the loaded library holds, for the audit's first line.</summary>
public sealed class TemplateLoadInfo
{
    public string TemplateName { get; set; }
    public int RuleCount { get; set; }
    public bool DeleteScanAvailable { get; set; }
    public int CategoryCount { get; set; }
    public int FamilyCount { get; set; }
}

/// <summary>The template library folder (DorleVan\TemplateLibrary under the user's application data) and its manifest.</summary>
public static class TemplateLoader
{
    public static string Root =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "DorleVan", "TemplateLibrary");

    public static string FamiliesRoot => Path.Combine(Root, "Families");

    public static string ManifestPath => Path.Combine(Root, "template.json");

    /// <summary>
    /// Reads the manifest. Without one, an empty manifest is written for the user to fill in;
    /// an unreadable one is used as empty. Either way the warning says so.
    /// </summary>
    public static TemplateManifest LoadOrCreate(out string warning, out TemplateLoadInfo info)
    {
        warning = null;
        TemplateManifest manifest;
        if (!File.Exists(ManifestPath))
        {
            manifest = new TemplateManifest();
            Directory.CreateDirectory(Root);
            File.WriteAllText(ManifestPath, JsonConvert.SerializeObject(manifest, Formatting.Indented));
            warning = "No template manifest was found; an empty one was written to " + ManifestPath + ". List the library's items in it.";
        }
        else
        {
            try
            {
                manifest = JsonConvert.DeserializeObject<TemplateManifest>(File.ReadAllText(ManifestPath)) ?? new TemplateManifest();
            }
            catch (JsonException ex)
            {
                manifest = new TemplateManifest();
                warning = "The template manifest could not be read (" + ex.Message + "); the audit uses an empty library.";
            }
        }

        int required = 0;
        foreach (var names in manifest.Categories.Values) required += names.Count;
        info = new TemplateLoadInfo
        {
            TemplateName = manifest.TemplateName,
            RuleCount = required + manifest.Renames.Count,
            DeleteScanAvailable = manifest.DeleteScan,
            CategoryCount = manifest.Categories.Count,
            FamilyCount = manifest.Required(TemplateManifest.Families).Count,
        };
        return manifest;
    }
}
