using System.Collections.Generic;

namespace DorleVan.Builder.Services;

public static partial class EtabsExporter
{
    // ─── ExportResult ──────────────────────────────────────────────────────────
    public record ExportResult(int StoriesExported, int GridsExported, int PointsExported,
        int ColFramesExported, int BeamFramesExported, int SlabsExported,
        int WallsExported, int RetWallsExported, int RaftsExported,
        int FrameSecsExported, int AreaSecsExported,
        List<string> Warnings, int AreaLoadsExported = 0);
}
