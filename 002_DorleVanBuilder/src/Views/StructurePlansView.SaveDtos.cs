/*
 * Holds private records for saved plan data (slabs, columns, usages and optional materials, beams
 * and walls) plus a helper that tracks the smallest and largest X and Y seen in a model.
 */
using System.Windows;
using System.Windows.Controls;

using HelixToolkit.Wpf;

using Microsoft.Win32;

using DorleVan.Builder.Services;

namespace DorleVan.Builder.Views;

public partial class StructurePlansView : UserControl
{
    private record MaterialDefDto(string ElementType, string DorleVanName, string RevitName, string EtabsName);
    private record BeamDto(string Id, string LevelName, double StartX, double StartY, double EndX, double EndY,
        double WidthMm, double DepthMm, string MaterialName);
    private record WallDto(string Id, string BaseLevelName, string TopLevelName, double StartX, double StartY,
        double EndX, double EndY, double ThicknessMm, string MaterialName);

    /// <summary>
    /// Materials, Beams and Walls default to null, so a SaveDto can be built from slabs, columns
    /// and usages alone.
    /// </summary>
    private record SaveDto(List<SlabDto> Slabs, List<ColumnDto> Columns, List<UsageDto> Usages,
        List<MaterialDefDto>? Materials = null,
        List<BeamDto>? Beams = null, List<WallDto>? Walls = null);

    // Accumulates X/Y coordinates to compute a model extent.
    private sealed class BoundsAccumulator
    {
        /// <summary>
        /// Min starts at double.MaxValue and max at double.MinValue, so the first point sets both;
        /// Add(3, 5) gives MinX = MaxX = 3.
        /// </summary>
        public double MinX = double.MaxValue;
        public double MinY = double.MaxValue;
        public double MaxX = double.MinValue;
        public double MaxY = double.MinValue;

        /// <summary>
        /// Stays false until an X is added, because MaxX starts below MinX; HasValue needs only one
        /// axis.
        /// </summary>
        public bool HasX => MaxX >= MinX;
        public bool HasY => MaxY >= MinY;
        public bool HasValue => HasX || HasY;

        public void Add(double x, double y) { AddX(x); AddY(y); }
        /// <summary>
        /// Both checks run separately, so one value can set min and max; NaN fails both and is
        /// ignored.
        /// </summary>
        public void AddX(double x) { if (x < MinX) MinX = x; if (x > MaxX) MaxX = x; }
        public void AddY(double y) { if (y < MinY) MinY = y; if (y > MaxY) MaxY = y; }
    }

    private readonly partial record struct CadTarget(string Type, string Id);
}
