using System.Collections.Generic;

namespace DorleVan.Builder.Models
{
    /// <summary>
    /// A single named diaphragm definition with its rigidity setting.
    /// </summary>
    public record DiaphragmDefinitionDto(
        string Name,
        string Rigidity
    );

    /// <summary>
    /// A per-story diaphragm assignment (story name → diaphragm name).
    /// </summary>
    public record StoryDiaphragmAssignmentDto(
        string StoryName,
        string DiaphragmName
    );

    /// <summary>
    /// Diaphragm settings snapshot for persistence.
    /// </summary>
    public record DiaphragmSettingsDto(
        string Name,
        string Rigidity,
        List<DiaphragmDefinitionDto>? Definitions = null,
        List<StoryDiaphragmAssignmentDto>? StoryAssignments = null
    );
}
