/*
 * Immutable snapshot of an imported drawing reference: its source file and hash, detected and
 * confirmed units with a meters scale, origin and move offsets, and visibility, snapping and
 * per-layer state.
 */
using System.Collections.Generic;

namespace DorleVan.Builder.Models
{
    /// <summary>
    /// The last five parameters are optional, so callers that omit them get null layer collections
    /// and zero move offsets.
    /// </summary>
    public record CadReferenceStateDto(
        bool IsLoaded,
        string SourceFilePath,
        string SourceFileHash,
        int DetectedUnits,
        int ConfirmedUnits,
        double UnitScaleToMeters,
        double LocalOriginOffsetX,
        double LocalOriginOffsetY,
        int PlacementMode,
        bool IsVisible,
        bool IsSnapEnabled,
        Dictionary<string, bool> LayerVisibility,
        string ImportStatus,
        string UnsupportedEntitySummary,
        int ParserVersion,
        List<string>? RemovedLayers = null,
        List<string>? IsolatedLayers = null,
        Dictionary<string, bool>? PreIsolationVisibility = null,
        double MoveOffsetX = 0.0,
        double MoveOffsetY = 0.0
    );
}
