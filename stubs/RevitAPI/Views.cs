// Stand-in for the Revit API (Autodesk.Revit.DB): not the real library. Levels, views, view
// types, print sets and the collector that finds elements.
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

    public enum ViewFamily { Drafting = 108, FloorPlan = 109, Section = 112, StructuralPlan = 120 }

    public enum ViewType { Undefined = 0, FloorPlan = 1, DraftingView = 10, EngineeringPlan = 115, Section = 117 }

    public class ViewFamilyType : Element
    {
        public ViewFamily ViewFamily { get; internal set; }
    }

    public class View : Element
    {
        private string _name;

        public bool IsTemplate { get; internal set; }
        public ViewType ViewType { get; internal set; }
        public int Scale { get; set; } = 100;
        public ElementId ViewTemplateId { get; set; } = ElementId.InvalidElementId;
        public BoundingBoxXYZ CropBox { get; set; } = new BoundingBoxXYZ();
        public bool CropBoxActive { get; set; }
        internal ElementId ViewFamilyTypeId { get; set; } = ElementId.InvalidElementId;

        protected override BuiltInCategory? DefaultCategory => BuiltInCategory.OST_Views;

        /// <summary>View names are unique in a project, without regard to case.</summary>
        public override string Name
        {
            get => _name;
            set
            {
                if (Document != null && Document.Elements.OfType<View>().Any(v => v != this && string.Equals(v.Name, value, StringComparison.OrdinalIgnoreCase)))
                    throw new Exceptions.ArgumentException("The name \"" + value + "\" is already in use by another view.");
                _name = value;
            }
        }

        public override ElementId GetTypeId() => ViewFamilyTypeId;

        /// <summary>A view template made from this view's settings, named after it.</summary>
        public View CreateViewTemplate()
        {
            var template = Document.Add(new View { IsTemplate = true, ViewType = ViewType, Scale = Scale, ViewFamilyTypeId = ViewFamilyTypeId });
            template.Name = FreeName(Document, Name + " Template");
            return template;
        }

        /// <summary>The first free name of the form "base", "base(1)", "base(2)", … as Revit names new views.</summary>
        internal static string FreeName(Document document, string baseName)
        {
            var taken = new HashSet<string>(document.Elements.OfType<View>().Select(v => v.Name), StringComparer.OrdinalIgnoreCase);
            string name = baseName;
            for (int n = 1; taken.Contains(name); n++) name = baseName + "(" + n + ")";
            return name;
        }

        internal static ViewFamilyType TypeOf(Document document, ElementId viewFamilyTypeId) =>
            document.GetElement(viewFamilyTypeId) as ViewFamilyType
            ?? throw new Exceptions.ArgumentException("viewFamilyTypeId is not a view family type of this document.");
    }

    public class ViewPlan : View
    {
        public Level GenLevel => (Level)Document.GetElement(LevelId);

        /// <summary>Creates a plan of the level with a plan view type of the document, named after the level.</summary>
        public static ViewPlan Create(Document document, ElementId viewFamilyTypeId, ElementId levelId)
        {
            ViewFamilyType vft = TypeOf(document, viewFamilyTypeId);
            if (!(document.GetElement(levelId) is Level level))
                throw new Exceptions.ArgumentException("levelId is not a level of this document.");
            ViewType viewType = vft.ViewFamily == ViewFamily.StructuralPlan ? ViewType.EngineeringPlan
                : vft.ViewFamily == ViewFamily.FloorPlan ? ViewType.FloorPlan
                : throw new Exceptions.ArgumentException("The view family type is not a plan type.");
            var plan = document.Add(new ViewPlan { LevelId = levelId, ViewFamilyTypeId = viewFamilyTypeId, ViewType = viewType });
            plan.Name = FreeName(document, level.Name);
            return plan;
        }
    }

    public class ViewSection : View
    {
        /// <summary>A section whose box gives its extent and, through its transform, its direction.</summary>
        public static ViewSection CreateSection(Document document, ElementId viewFamilyTypeId, BoundingBoxXYZ sectionBox)
        {
            if (TypeOf(document, viewFamilyTypeId).ViewFamily != ViewFamily.Section)
                throw new Exceptions.ArgumentException("The view family type is not a section type.");
            var section = document.Add(new ViewSection { ViewFamilyTypeId = viewFamilyTypeId, ViewType = ViewType.Section, CropBox = sectionBox, CropBoxActive = true });
            section.Name = FreeName(document, "Section 1");
            return section;
        }

        /// <summary>
        /// A callout of the parent view between two corner points, of the parent's kind: a plan's
        /// callout is a ViewPlan, any other's a ViewSection.
        /// </summary>
        public static View CreateCallout(Document document, ElementId parentViewId, ElementId viewFamilyTypeId, XYZ point1, XYZ point2)
        {
            if (!(document.GetElement(parentViewId) is View parent))
                throw new Exceptions.ArgumentException("parentViewId is not a view of this document.");
            TypeOf(document, viewFamilyTypeId);
            var box = new BoundingBoxXYZ
            {
                Min = new XYZ(Math.Min(point1.X, point2.X), Math.Min(point1.Y, point2.Y), Math.Min(point1.Z, point2.Z)),
                Max = new XYZ(Math.Max(point1.X, point2.X), Math.Max(point1.Y, point2.Y), Math.Max(point1.Z, point2.Z)),
            };
            View callout = document.Add(parent is ViewPlan ? new ViewPlan() : (View)new ViewSection());
            callout.ViewFamilyTypeId = viewFamilyTypeId;
            callout.ViewType = parent.ViewType;
            callout.LevelId = parent.LevelId;
            callout.CropBox = box;
            callout.CropBoxActive = true;
            callout.Name = FreeName(document, "Callout of " + parent.Name);
            return callout;
        }
    }

    /// <summary>A view of 2D drawing only, not of the model.</summary>
    public class ViewDrafting : View
    {
        public static ViewDrafting Create(Document document, ElementId viewFamilyTypeId)
        {
            if (TypeOf(document, viewFamilyTypeId).ViewFamily != ViewFamily.Drafting)
                throw new Exceptions.ArgumentException("The view family type is not a drafting type.");
            var view = document.Add(new ViewDrafting { ViewFamilyTypeId = viewFamilyTypeId, ViewType = ViewType.DraftingView });
            view.Name = FreeName(document, "Drafting 1");
            return view;
        }
    }

    /// <summary>A set of views: a print set's members.</summary>
    public class ViewSet : IEnumerable
    {
        private readonly List<View> _views = new List<View>();
        public int Size => _views.Count;
        public bool Insert(View view)
        {
            if (Contains(view)) return false;
            _views.Add(view);
            return true;
        }
        public bool Contains(View view) => _views.Any(v => v.Id.Equals(view.Id));
        public IEnumerator GetEnumerator() => _views.GetEnumerator();
    }

    public interface IViewSheetSet
    {
        ViewSet Views { get; set; }
    }

    /// <summary>A print set saved in the project.</summary>
    public class ViewSheetSet : Element, IViewSheetSet
    {
        public ViewSet Views { get; set; } = new ViewSet();
    }

    public class InSessionViewSheetSet : IViewSheetSet
    {
        public ViewSet Views { get; set; } = new ViewSet();
    }

    public class PrintManager
    {
        internal PrintManager(Document document) { ViewSheetSetting = new ViewSheetSetting(document); }
        public ViewSheetSetting ViewSheetSetting { get; }
    }

    /// <summary>The print set being edited: the in-session one, or a saved one made current.</summary>
    public class ViewSheetSetting
    {
        private readonly Document _document;

        internal ViewSheetSetting(Document document) { _document = document; }

        public IViewSheetSet CurrentViewSheetSet { get; set; } = new InSessionViewSheetSet();

        /// <summary>Saves the current set's views as a new saved set of that name.</summary>
        public bool SaveAs(string newName)
        {
            if (_document.Elements.OfType<ViewSheetSet>().Any(s => s.Name == newName))
                throw new Exceptions.ArgumentException("A view sheet set named \"" + newName + "\" exists already.");
            var views = new ViewSet();
            foreach (View view in CurrentViewSheetSet.Views) views.Insert(view);
            CurrentViewSheetSet = _document.Add(new ViewSheetSet { Name = newName, Views = views });
            return true;
        }

        /// <summary>Keeps the current saved set's views.</summary>
        public bool Save()
        {
            if (!(CurrentViewSheetSet is ViewSheetSet)) throw new InvalidOperationException("The in-session set cannot be saved; use SaveAs.");
            _document.RequireTransaction();
            return true;
        }
    }

    public class FilteredElementCollector : IEnumerable<Element>
    {
        private IEnumerable<Element> _items;

        public FilteredElementCollector(Document document) { _items = document.Elements.ToList(); }

        public FilteredElementCollector OfClass(Type type)
        {
            // Any type is accepted as a filter here, unlike Revit, which throws an
            // ArgumentException for some Element subclasses that its class filter cannot use
            // directly.
            _items = _items.Where(type.IsInstanceOfType);
            return this;
        }

        public FilteredElementCollector OfCategory(BuiltInCategory category)
        {
            _items = _items.Where(e => e.Category?.BuiltInCategory == category);
            return this;
        }

        /// <summary>The annotations and other elements the view owns.</summary>
        public FilteredElementCollector OwnedByView(ElementId viewId)
        {
            _items = _items.Where(e => e.OwnerViewId.Equals(viewId));
            return this;
        }

        /// <summary>
        /// Iterating gives every element in the document when no filter was applied, unlike Revit,
        /// which throws an InvalidOperationException for a collector with no filter.
        /// </summary>
        public IEnumerator<Element> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

namespace Autodesk.Revit.DB.Structure
{
    /// <summary>How a placed family instance takes part in the structure.</summary>
    public enum StructuralType { Beam = 1, Column = 3, Footing = 4 }
}

namespace Autodesk.Revit.Exceptions
{
    public class ArgumentException : System.ArgumentException
    {
        public ArgumentException(string message) : base(message) { }
    }
}
