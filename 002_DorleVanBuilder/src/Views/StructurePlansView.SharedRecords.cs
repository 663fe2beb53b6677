/*
 * Shared static state and record types for the view: one palette for all instances, the object
 * type names that may rotate, a guarded command runner, and records for selections, lines,
 * measurements and snaps.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using DorleVan.Builder.Display;
using DorleVan.Builder.ViewModels;
using Point = System.Windows.Point;

namespace DorleVan.Builder.Views
{
    public partial class StructurePlansView : UserControl
    {
        private static readonly DisplayPaletteService _palette = DisplayPaletteService.CreateDefault();
        /// <summary>
        /// Uses the default string comparer, so membership checks are case-sensitive.
        /// </summary>
        private static readonly HashSet<string> RotatableCadTypes = new HashSet<string> { "Column", "Beam", "Wall", "RetainingWall", "DetailLine", "DrawnGrid", "Slab", "Opening", "Foundation" };

        /// <summary>
        /// Does nothing when the command is null or CanExecute(null) returns false.
        /// </summary>
        internal static void ExecuteIfAllowed(RelayCommand c) { if (c != null && c.CanExecute(null)) c.Execute(null); }
        record SelectionItem(string ObjectType, string ObjectId, string LevelName);
        record PdfLocalLine(double Ax, double Ay, double Bx, double By);
        record MeasureLine(Point P1, Point P2);
        record MeasureAngleAnnotation(Point P1, Point Vertex, Point P2);
        record SnapResult(bool HasSnap, Point WorldPoint, string SnapType, string SourceId = "");
    }
}
