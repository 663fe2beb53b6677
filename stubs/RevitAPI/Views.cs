// Stand-in for the Revit API (Autodesk.Revit.DB): not the real library. Levels, views, view
// types and the collector that finds them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class Level : Element
    {
        public double Elevation { get; set; }

        public static Level Create(Document document, double elevation) =>
            document.Add(new Level { Elevation = elevation, Name = "Level " + elevation });
    }

    public enum ViewFamily { Invalid, FloorPlan, CeilingPlan, StructuralPlan, Section, Elevation, Schedule }

    public enum ViewType { Undefined, FloorPlan, CeilingPlan, EngineeringPlan, Section, Elevation, Schedule, DrawingSheet }

    public class ViewFamilyType : Element
    {
        public ViewFamily ViewFamily { get; set; }
    }

    public class View : Element
    {
        public bool IsTemplate { get; set; }
        public ViewType ViewType { get; set; }
        public int Scale { get; set; } = 100;
        public ElementId ViewTemplateId { get; set; } = ElementId.InvalidElementId;
    }

    public class ViewPlan : View
    {
        public ElementId LevelId { get; private set; }
        public ElementId ViewFamilyTypeId { get; private set; }
        public Level GenLevel => (Level)Document.GetElement(LevelId);

        /// <summary>Creates a plan of the level with a plan view type of the document.</summary>
        public static ViewPlan Create(Document document, ElementId viewFamilyTypeId, ElementId levelId)
        {
            if (!(document.GetElement(viewFamilyTypeId) is ViewFamilyType vft))
                throw new ArgumentException("viewFamilyTypeId is not a view family type of this document.");
            if (!(document.GetElement(levelId) is Level level))
                throw new ArgumentException("levelId is not a level of this document.");
            if (document.Elements.OfType<ViewPlan>().Any(v => !v.IsTemplate && v.Name == level.Name && v.ViewFamilyTypeId.Equals(viewFamilyTypeId)))
                throw new ArgumentException("A plan of this type already exists for the level.");
            return document.Add(new ViewPlan
            {
                Name = level.Name,
                LevelId = levelId,
                ViewFamilyTypeId = viewFamilyTypeId,
                ViewType = vft.ViewFamily == ViewFamily.StructuralPlan ? ViewType.EngineeringPlan
                    : vft.ViewFamily == ViewFamily.CeilingPlan ? ViewType.CeilingPlan : ViewType.FloorPlan
            });
        }
    }

    public class FilteredElementCollector : IEnumerable<Element>
    {
        private IEnumerable<Element> _items;

        public FilteredElementCollector(Document document) { _items = document.Elements.ToList(); }

        public FilteredElementCollector OfClass(Type type)
        {
            _items = _items.Where(type.IsInstanceOfType);
            return this;
        }

        public FilteredElementCollector WhereElementIsNotElementType()
        {
            _items = _items.Where(e => !(e is ViewFamilyType));
            return this;
        }

        public IList<Element> ToElements() => _items.ToList();

        public IEnumerator<Element> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Autodesk.Revit.DB.Structure
{
    /// <summary>How a placed family instance takes part in the structure.</summary>
    public enum StructuralType { NonStructural, Beam, Brace, Column, Footing, UnknownFraming }
}

namespace Autodesk.Revit.DB.Architecture
{
    public class Room : Element
    {
    }
}
