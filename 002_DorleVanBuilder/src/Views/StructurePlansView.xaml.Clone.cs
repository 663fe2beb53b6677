/*
 * Builds by-value copies of plan elements, each by creating a new object and copying the members
 * listed from the source. Tag lists and foundation polygons get new lists, so changing a copy's
 * collection does not affect the source. The column copy creates new identity, level-span,
 * display, metadata, material, geometry, Revit and ETABS objects. Its Snap is a new, empty
 * properties object and is not copied. Members that a copier does not list keep whatever the new
 * object sets by default.
 */
using System.Linq;

namespace DorleVan.Builder.Views
{
    public partial class StructurePlansView
    {
        // ══════════════════════════════════════════════
        // Deep-clone helpers — by-value snapshot of an element.
        // ══════════════════════════════════════════════

        private static Elements.Columns.ColumnElement CloneColumn(Elements.Columns.ColumnElement src) => new()
        {
            Identity = new Elements.Common.ElementIdentity
            {
                InternalId = src.Identity.InternalId,
                Category   = src.Identity.Category,
                LevelId    = src.Identity.LevelId,
            },
            LevelSpan = new Elements.Common.ElementLevelSpan { TopLevelId = src.LevelSpan.TopLevelId },
            Display   = new Elements.Common.ElementDisplayProperties { ColorKey = src.Display.ColorKey },
            Snap      = new Elements.Common.ElementSnapProperties(),
            Metadata  = new Elements.Common.ElementMetadata
            {
                UserTags = new System.Collections.Generic.List<string>(src.Metadata.UserTags),
            },
            Material  = new Elements.Common.ElementMaterialReference { MaterialName = src.Material.MaterialName },
            Geometry = new Elements.Columns.ColumnGeometry
            {
                X = src.Geometry.X,
                Y = src.Geometry.Y,
                Shape = src.Geometry.Shape,
                WidthMm = src.Geometry.WidthMm,
                DepthMm = src.Geometry.DepthMm,
                DiameterMm = src.Geometry.DiameterMm,
                OrientationMode = src.Geometry.OrientationMode,
                RotationAngleDegrees = src.Geometry.RotationAngleDegrees,
                InsertionPoint = src.Geometry.InsertionPoint,
            },
            Revit = new Elements.Columns.ColumnRevitData
            {
                BaseLevel = src.Revit.BaseLevel,
                TopLevel  = src.Revit.TopLevel,
            },
            Etabs = new Elements.Columns.ColumnEtabsData
            {
                StoryName = src.Etabs.StoryName,
                SectionName = src.Etabs.SectionName,
                LocalAxisAngle = src.Etabs.LocalAxisAngle,
            },
        };

        /// <summary>
        /// The beam copy also carries over the identity's Name and Mark and the material's
        /// MaterialId. It does not set LevelSpan or Snap, so those keep their defaults.
        /// </summary>
        private static Elements.Beams.BeamElement CloneBeam(Elements.Beams.BeamElement b) => new()
        {
            Identity = new Elements.Common.ElementIdentity
            {
                InternalId = b.Identity.InternalId,
                Category   = b.Identity.Category,
                LevelId    = b.Identity.LevelId,
                Name       = b.Identity.Name,
                Mark       = b.Identity.Mark,
            },
            Geometry = new Elements.Beams.BeamGeometry
            {
                StartX = b.Geometry.StartX,
                StartY = b.Geometry.StartY,
                EndX   = b.Geometry.EndX,
                EndY   = b.Geometry.EndY,
                WidthMm = b.Geometry.WidthMm,
                DepthMm = b.Geometry.DepthMm,
                BeamType = b.Geometry.BeamType,
                OffsetMm = b.Geometry.OffsetMm,
            },
            Material = new Elements.Common.ElementMaterialReference
            {
                MaterialId = b.Material.MaterialId,
                MaterialName = b.Material.MaterialName,
            },
            Display = new Elements.Common.ElementDisplayProperties { ColorKey = b.Display.ColorKey },
            Metadata = new Elements.Common.ElementMetadata
            {
                UserTags = new System.Collections.Generic.List<string>(b.Metadata.UserTags),
            },
        };

        /// <summary>
        /// The wall copy is a flat assignment of its identity, level names, end points, thickness,
        /// material and label settings.
        /// </summary>
        private static Models.StructureWall CloneWall(Models.StructureWall w) => new()
        {
            Id = w.Id,
            BaseLevelName = w.BaseLevelName,
            TopLevelName = w.TopLevelName,
            StartX = w.StartX,
            StartY = w.StartY,
            EndX = w.EndX,
            EndY = w.EndY,
            ThicknessMm = w.ThicknessMm,
            MaterialName = w.MaterialName,
            WallDrawingType = w.WallDrawingType,
            WallLabel = w.WallLabel,
            WallLabelMode = w.WallLabelMode,
        };

        /// <summary>
        /// Each polygon vertex is rebuilt as a new point with its Z kept, in a new list. Moving a
        /// raft vertex on the copy therefore leaves the source's polygon unchanged.
        /// </summary>
        private static Models.FoundationElement CloneFoundation(Models.FoundationElement f) => new()
        {
            Id = f.Id,
            LevelName = f.LevelName,
            MaterialName = f.MaterialName,
            FoundationType = f.FoundationType,
            X1 = f.X1, Y1 = f.Y1, X2 = f.X2, Y2 = f.Y2,
            ThicknessMm = f.ThicknessMm,
            DepthMm = f.DepthMm,
            WidthMm = f.WidthMm,
            LengthMm = f.LengthMm,
            DrawReference = f.DrawReference,
            PolygonPoints = new System.Collections.Generic.List<Models.BuilderPoint>(
                f.PolygonPoints.Select(p => new Models.BuilderPoint(p.X, p.Y, p.Z))),
        };
        /// <summary>
        /// The retaining-wall copy assigns its level names, end points, thickness, height and
        /// material. No collection needs a new list.
        /// </summary>
        private static Models.RetainingWallElement CloneRetainingWall(Models.RetainingWallElement rw) => new()
        {
            Id = rw.Id, BaseLevelName = rw.BaseLevelName, TopLevelName = rw.TopLevelName,
            StartX = rw.StartX, StartY = rw.StartY, EndX = rw.EndX, EndY = rw.EndY,
            ThicknessMm = rw.ThicknessMm, HeightMm = rw.HeightMm, MaterialName = rw.MaterialName,
        };
    }
}
