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
            /// Init-only with empty defaults, so the snapshot's own properties cannot be reassigned
            /// after creation, and Type and LevelKey are empty rather than null when not given.
            /// </summary>
            public string Type { get; init; } = "";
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
            public string LevelKey { get; init; } = "";
        }

        // ==================== CAD TARGET ====================

        private readonly partial struct CadTarget : IEquatable<CadTarget>
        {
            public override string ToString()
            {
                var builder = new StringBuilder();
                builder.Append("CadTarget { ");
                // PrintMembers always returns true, so the output is always "CadTarget { Type =
                // ..., Id = ... }" with a space before the closing brace.
                if (PrintMembers(builder))
                {
                    builder.Append(' ');
                }
                builder.Append('}');
                return builder.ToString();
            }

            private bool PrintMembers(StringBuilder builder)
            {
                builder.Append("Type = ").Append(Type);
                builder.Append(", Id = ").Append(Id);
                return true;
            }

            public static bool operator ==(CadTarget left, CadTarget right) => left.Equals(right);

            public static bool operator !=(CadTarget left, CadTarget right) => !(left == right);

            public override int GetHashCode()
            {
                // Same two fields as Equals, so equal targets always hash alike; overflow wraps
                // rather than throws in the default unchecked context, and a null string hashes to
                // 0.
                return EqualityComparer<string>.Default.GetHashCode(cadType) * -1521134295
                    + EqualityComparer<string>.Default.GetHashCode(cadId);
            }

            public override bool Equals(object? obj) => obj is CadTarget other && Equals(other);

            public bool Equals(CadTarget other)
            {
                // Default string comparison is ordinal and case-sensitive, so IDs differing only
                // in case are different targets.
                return EqualityComparer<string>.Default.Equals(cadType, other.cadType)
                    && EqualityComparer<string>.Default.Equals(cadId, other.cadId);
            }

            /// <summary>
            /// Enables positional deconstruction such as var (type, id) = target.
            /// </summary>
            public void Deconstruct(out string Type, out string Id)
            {
                Type = this.Type;
                Id = this.Id;
            }
        }

        /// <summary>
        /// As a record, two snap lines are equal when all four coordinates are equal.
        /// </summary>
        private record SnapLine(double StartX2, double StartY2, double EndX2, double EndY2);
    }
}
