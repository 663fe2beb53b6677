// Stand-in for the Revit API (Autodesk.Revit.DB): not the real library. The model elements and
// annotations the add-in makes or reads: grids, walls, floors, family types and instances,
// openings, rooms, detail lines, tags and dimensions.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Structure;

namespace Autodesk.Revit.DB
{
    public enum BuiltInCategory
    {
        OST_Views = -2000279,
        OST_StructuralColumns = -2001330,
        OST_StructuralFraming = -2001320,
        OST_StructuralFoundation = -2001300,
        OST_VolumeOfInterest = -2006000,
    }

    public class Category
    {
        internal Category(BuiltInCategory builtIn) { BuiltInCategory = builtIn; }
        internal BuiltInCategory BuiltInCategory { get; }

        public static Category GetCategory(Document document, BuiltInCategory categoryId) => document.CategoryOf(categoryId);
    }

    public class ElementType : Element
    {
        public string FamilyName { get; internal set; }
    }

    public class FloorType : ElementType
    {
    }

    /// <summary>A loaded family; its types name it as their Family.</summary>
    public class Family : Element
    {
    }

    public class Material : Element
    {
        public static ElementId Create(Document document, string name)
        {
            if (document.Elements.OfType<Material>().Any(m => m.Name == name))
                throw new Exceptions.ArgumentException("A material named \"" + name + "\" exists already.");
            return document.Add(new Material { Name = name }).Id;
        }
    }

    /// <summary>A loaded family type; it must be active before instances of it are placed.</summary>
    public class FamilySymbol : ElementType
    {
        public Family Family { get; internal set; }
        public bool IsActive { get; private set; }
        public void Activate()
        {
            Document.RequireTransaction();
            IsActive = true;
        }
    }

    public class FamilyInstance : Element
    {
        public FamilySymbol Symbol { get; internal set; }
        public StructuralType StructuralType { get; internal set; }
        /// <summary>The axis of a line-placed instance (Revit gives it through Location, which the add-in does not read).</summary>
        internal Curve Curve { get; set; }
        public override ElementId GetTypeId() => Symbol.Id;
    }

    public class Grid : Element
    {
        public Curve Curve { get; private set; }

        public static Grid Create(Document document, Line line)
        {
            var grid = document.Add(new Grid { Curve = line });
            grid.Name = (document.Elements.OfType<Grid>().Count()).ToString();
            return grid;
        }
    }

    public class Wall : Element
    {
        /// <summary>
        /// This stub ignores the curve and the structural flag and builds no geometry, unlike
        /// Revit, which places the wall along the curve and marks it structural when asked.
        /// </summary>
        public static Wall Create(Document document, Curve curve, ElementId levelId, bool structural)
        {
            if (!(document.GetElement(levelId) is Level)) throw new Exceptions.ArgumentException("levelId is not a level.");
            return document.Add(new Wall { LevelId = levelId });
        }
    }

    public class Floor : Element
    {
        public override ElementId GetTypeId() => TypeId;
        private ElementId TypeId { get; set; }

        /// <summary>
        /// The profile is ignored here, so the floor has no boundary, unlike Revit, which builds
        /// the floor from the given curve loops.
        /// </summary>
        public static Floor Create(Document document, IList<CurveLoop> profile, ElementId floorTypeId, ElementId levelId)
        {
            if (!(document.GetElement(floorTypeId) is FloorType)) throw new Exceptions.ArgumentException("floorTypeId is not a floor type.");
            if (!(document.GetElement(levelId) is Level)) throw new Exceptions.ArgumentException("levelId is not a level.");
            return document.Add(new Floor { TypeId = floorTypeId, LevelId = levelId });
        }
    }

    /// <summary>A shaft opening between two levels.</summary>
    public class Opening : Element
    {
    }

    public abstract class CurveElement : Element
    {
        public Curve GeometryCurve { get; internal set; }
    }

    /// <summary>A line drawn in one view only.</summary>
    public class DetailCurve : CurveElement
    {
    }

    public class Reference
    {
        public Reference(Element element) { ElementId = element.Id; }
        public ElementId ElementId { get; }
    }

    /// <summary>
    /// This stub offers no way to add references, so Size is always 0, unlike Revit's
    /// ReferenceArray, which has Append and Insert.
    /// </summary>
    public class ReferenceArray
    {
        private readonly List<Reference> _references = new List<Reference>();
        public int Size => _references.Count;
    }

    public enum TagMode { TM_ADDBY_CATEGORY }

    public enum TagOrientation { Horizontal }

    public class IndependentTag : Element, IRefersTo
    {
        private ElementId _tagged;

        public XYZ TagHeadPosition { get; set; }
        IEnumerable<ElementId> IRefersTo.RefersTo => new[] { _tagged };

        /// <summary>The tagged elements that are still in the document.</summary>
        public ISet<ElementId> GetTaggedLocalElementIds() =>
            Document.GetElement(_tagged) == null ? new HashSet<ElementId>() : new HashSet<ElementId> { _tagged };

        /// <summary>
        /// The leader flag, tag mode and orientation are ignored in this stub, unlike Revit, which
        /// uses them to decide how the tag is drawn.
        /// </summary>
        public static IndependentTag Create(Document document, ElementId ownerViewId, Reference referenceToTag,
            bool addLeader, TagMode tagMode, TagOrientation tagOrientation, XYZ point)
        {
            if (!(document.GetElement(ownerViewId) is View)) throw new Exceptions.ArgumentException("ownerViewId is not a view.");
            return document.Add(new IndependentTag { OwnerViewId = ownerViewId, _tagged = referenceToTag.ElementId, TagHeadPosition = point });
        }
    }

    public enum DimensionShape { Linear, Angular, Radial, Diameter, ArcLength, SpotElevation, SpotCoordinate, SpotSlope }

    public class Dimension : Element
    {
        public DimensionShape DimensionShape { get; internal set; }
        public ReferenceArray References { get; internal set; } = new ReferenceArray();
        /// <summary>The line a linear dimension measures along; null for the others.</summary>
        public Curve Curve { get; internal set; }
    }

    public class LinkElementId
    {
        public LinkElementId(ElementId hostElementId) { HostElementId = hostElementId; }
        internal ElementId HostElementId { get; }
    }
}

namespace Autodesk.Revit.DB.Architecture
{
    public class Room : Element
    {
    }

    public class RoomTag : Element, IRefersTo
    {
        public Room Room { get; internal set; }
        IEnumerable<ElementId> IRefersTo.RefersTo => new[] { Room.Id };
    }
}

namespace Autodesk.Revit.Creation
{
    /// <summary>The document's creation methods (Document.Create).</summary>
    public class Document
    {
        private readonly DB.Document _document;

        internal Document(DB.Document document) { _document = document; }

        public DB.DetailCurve NewDetailCurve(DB.View view, DB.Curve geometryCurve) =>
            _document.Add(new DB.DetailCurve { OwnerViewId = view.Id, GeometryCurve = geometryCurve });

        /// <summary>A linear dimension along the line between the references.</summary>
        public DB.Dimension NewDimension(DB.View view, DB.Line line, DB.ReferenceArray references) =>
            _document.Add(new DB.Dimension { OwnerViewId = view.Id, DimensionShape = DB.DimensionShape.Linear, Curve = line, References = references });

        /// <summary>
        /// The location point is dropped here, since Place gets a null curve, so the instance has
        /// no position, unlike Revit, which places it at the point.
        /// </summary>
        public DB.FamilyInstance NewFamilyInstance(DB.XYZ location, DB.FamilySymbol symbol, DB.Level level, StructuralType structuralType) =>
            Place(symbol, level, structuralType, null);

        public DB.FamilyInstance NewFamilyInstance(DB.Curve curve, DB.FamilySymbol symbol, DB.Level level, StructuralType structuralType) =>
            Place(symbol, level, structuralType, curve);

        private DB.FamilyInstance Place(DB.FamilySymbol symbol, DB.Level level, StructuralType type, DB.Curve curve)
        {
            if (!symbol.IsActive) throw new InvalidOperationException("The family symbol is not active.");
            return _document.Add(new DB.FamilyInstance
            {
                Symbol = symbol, StructuralType = type, LevelId = level.Id, Curve = curve,
                Category = symbol.Category, Name = symbol.Name,
            });
        }

        /// <summary>
        /// Only the bottom level is kept here; the top level and the profile are ignored, unlike
        /// Revit, which cuts the shaft to that outline between both levels.
        /// </summary>
        public DB.Opening NewOpening(DB.Level bottomLevel, DB.Level topLevel, DB.CurveArray profile) =>
            _document.Add(new DB.Opening { LevelId = bottomLevel.Id });

        /// <summary>
        /// The point is ignored in this stub, unlike Revit, which places the room at that point on
        /// the level.
        /// </summary>
        public Room NewRoom(DB.Level level, DB.UV point) =>
            _document.Add(new Room { LevelId = level.Id, Name = "Room" });

        public RoomTag NewRoomTag(DB.LinkElementId roomId, DB.UV point, DB.ElementId viewId)
        {
            if (!(_document.GetElement(roomId.HostElementId) is Room room)) throw new Exceptions.ArgumentException("roomId is not a room.");
            if (!(_document.GetElement(viewId) is DB.View)) throw new Exceptions.ArgumentException("viewId is not a view.");
            return _document.Add(new RoomTag { Room = room, OwnerViewId = viewId });
        }
    }
}
