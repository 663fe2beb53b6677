using System.Collections.Generic;
using System.Linq;

namespace DorleVan.Builder.Models;

public class DiaphragmDefinition
{
    public string Name { get; set; } = string.Empty;
    public DiaphragmRigidity Rigidity { get; set; }
}

/// <summary>
/// Assigns a story to a diaphragm by name; an empty DiaphragmName means none.
/// </summary>
public class StoryDiaphragmAssignment
{
    public string StoryName { get; set; } = string.Empty;
    public string DiaphragmName { get; set; } = string.Empty;
}

/// <summary>
/// The project's diaphragms. The first definition is the primary one; Name and Rigidity hold it in
/// the single-diaphragm form older projects saved.
/// </summary>
public class DiaphragmSettings
{
    public string Name { get; set; } = "D1";
    public DiaphragmRigidity Rigidity { get; set; }
    public List<DiaphragmDefinition> Definitions { get; } = new();
    public List<StoryDiaphragmAssignment> StoryAssignments { get; } = new();

    /// <summary>
    /// With no definitions, Name and Rigidity become the primary definition (a blank Name gives
    /// "D1"). Name and Rigidity then follow the primary definition.
    /// </summary>
    public void EnsurePrimaryDefinition()
    {
        if (Definitions.Count == 0)
            Definitions.Add(new DiaphragmDefinition
            {
                Name = string.IsNullOrWhiteSpace(Name) ? "D1" : Name.Trim(),
                Rigidity = Rigidity,
            });
        Name = Definitions[0].Name;
        Rigidity = Definitions[0].Rigidity;
    }

    /// <summary>
    /// Each story without an assignment is assigned to the primary diaphragm; existing assignments,
    /// including those of stories not listed, are kept. Story names match exactly.
    /// </summary>
    public void EnsureStoryAssignments(IEnumerable<string> storyNames)
    {
        EnsurePrimaryDefinition();
        var assigned = new HashSet<string>(StoryAssignments.Select(a => a.StoryName), System.StringComparer.Ordinal);
        foreach (var story in storyNames)
        {
            if (assigned.Add(story))
                StoryAssignments.Add(new StoryDiaphragmAssignment { StoryName = story, DiaphragmName = Definitions[0].Name });
        }
    }
}
