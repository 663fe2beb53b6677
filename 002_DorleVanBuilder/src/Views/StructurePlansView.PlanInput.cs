/*
 * Private nested records hold plan data for the view: slabs that contain openings, columns, and
 * usage loads, with outlines stored as lists of 2D points.
 */
using DorleVan.Builder.Models;
using System.Collections.Generic;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace DorleVan.Builder.Views
{
    public partial class StructurePlansView
    {
        /// <summary>
        /// As records, two points with equal X and Y compare equal.
        /// </summary>
        private record Pt2D(double X, double Y);
        private record OpeningDto(
            string Id,
            string DrawingMode,
            string LevelName,
            string ParentSlabId,
            List<Pt2D> Points);
        /// <summary>
        /// Openings are nested inside a slab, yet each opening also carries its own ParentSlabId.
        /// </summary>
        private record SlabDto(
            string Id,
            List<Pt2D> Points,
            string SlabType,
            string LevelName,
            double ThicknessMm,
            string DrawingMode,
            string UsageName,
            string MaterialName,
            List<OpeningDto> Openings);
        /// <summary>
        /// Leaving out the last three arguments gives OrientationMode "Horizontal", zero rotation
        /// and ColumnSystem "Concrete".
        /// </summary>
        private record ColumnDto(
            string Id,
            string BaseLevelName,
            string TopLevelName,
            string Shape,
            double Width,
            double Depth,
            double Size,
            double Diameter,
            string MaterialName,
            double X,
            double Y,
            string OrientationMode = "Horizontal",
            double RotationAngleDegrees = 0,
            string ColumnSystem = "Concrete");
        /// <summary>
        /// Arguments bind by position, so the dead load comes before the live load.
        /// </summary>
        private record UsageDto(string Name, double SuperimposedDeadLoad, double LiveLoad);
    }
}
