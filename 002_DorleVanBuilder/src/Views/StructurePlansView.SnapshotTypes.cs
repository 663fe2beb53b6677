/*
 * Declares two private data types nested in the plans view: a snapshot with a text tag, a level
 * key and nullable slots for many element kinds, and a positional record holding the start and end
 * coordinates of a line segment.
 */
using System;
using System.Buffers;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using Microsoft.Win32;
using DorleVan.Builder.Services;
using DorleVan.Builder.Elements;
using DorleVan.Builder.Elements.Columns;
using DorleVan.Builder.Elements.Beams;
using DorleVan.Builder.Elements.Piles;
using DorleVan.Builder.Elements.Slabs;
using DorleVan.Builder.Models;
using DorleVan.Builder.Geometry;
using PdfPigPath = UglyToad.PdfPig.Graphics.PdfPath;
using WpfMatrix = System.Windows.Media.Matrix;
using WpfPath = System.Windows.Shapes.Path;
using WpfPoint = System.Windows.Point;
using WpfSize = System.Windows.Size;

namespace DorleVan.Builder.Views
{
    /// <summary>
    /// Dedicated view for structure structural plans.
    /// </summary>
    public partial class StructurePlansView : UserControl
    {
        // ==================== CLASSES ====================

        private sealed class AnyElementSnapshot
        {
            /// <summary>
            /// Init-only, so the tag is fixed once the object initializer finishes; it starts as an
            /// empty string rather than null.
            /// </summary>
            public string Type { get; init; } = "";
            /// <summary>
            /// Each element slot is nullable with no default, and nothing here ties Type to which
            /// slots are filled, so callers must check for null.
            /// </summary>
            public ColumnElement? Column { get; init; }
            public BeamElement? Beam { get; init; }
            public StructureWall? Wall { get; init; }
            public FoundationElement? Foundation { get; init; }
            public RetainingWallElement? RetainingWall { get; init; }
            public PileElement? Pile { get; init; }
            public SlabElement? Slab { get; init; }
            public SlabOpening? Opening { get; init; }
            public DrawnGrid? Grid { get; init; }
            public DetailLineElement? DetailLine { get; init; }
            /// <summary>
            /// Also starts empty rather than null.
            /// </summary>
            public string LevelKey { get; init; } = "";
        }

        /// <summary>
        /// Positional record gives value equality over all four coordinates in order, so
        /// SnapLine(0,0,10,0) equals another SnapLine(0,0,10,0) but not SnapLine(10,0,0,0).
        /// </summary>
        private record SnapLine(double StartX2, double StartY2, double EndX2, double EndY2);
    }
}
