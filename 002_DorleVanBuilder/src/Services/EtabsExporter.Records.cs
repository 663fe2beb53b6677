/*
 * Declares private positional records nested in EtabsExporter that hold beam and area objects,
 * frame and area sections, and slab load entries as immutable values, each compared by value.
 */
namespace DorleVan.Builder.Services;

public static partial class EtabsExporter
{
    private partial record CircSec;
    private record BeamObj(int Id, string Story, string BeamLabel, int PtI, int PtJ, double Length, string Section);
    /// <summary>
    /// Each area object stores four point ids together with its perimeter and area.
    /// </summary>
    private record AreaObj(int Id, string Story, string Label, int Pt1, int Pt2, int Pt3, int Pt4, double Perimeter, double Area,
                           string Section, string PropType, bool IsHorizontal);
    private record FrameSec(string Name, string Material, double DepthM, double WidthM, string DesignType);
    private record AreaSec(string Name, string SecType, string Material, double ThicknessM);
    private partial record SlabLoadEntry(string Story, string Label, string UniqueName, double TotalSdl, double Ll, string SdlPattern, string LlPattern);
}
