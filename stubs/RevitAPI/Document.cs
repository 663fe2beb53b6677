// Stand-in for the Revit API (Autodesk.Revit.DB): not the real library. A Document keeps the
// elements created in it, so what the add-in made can be read back; changes are allowed only
// inside a started Transaction, as in Revit.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class Document
    {
        private readonly Dictionary<long, Element> _elements = new Dictionary<long, Element>();
        private readonly Dictionary<BuiltInCategory, Category> _categories = new Dictionary<BuiltInCategory, Category>();
        private long _nextId = 1;
        internal Transaction OpenTransaction;

        internal Document(string title = "Project1")
        {
            Title = title;
            Create = new Creation.Document(this);
            ParameterBindings = new BindingMap();
            PrintManager = new PrintManager(this);
        }

        public string Title { get; }

        /// <summary>True for a family opened in the family editor, false for a project.</summary>
        public bool IsFamilyDocument { get; }

        /// <summary>Where the project was saved; empty for a project that never was.</summary>
        public string PathName { get; } = string.Empty;

        public ApplicationServices.Application Application { get; } = new ApplicationServices.Application();

        public Creation.Document Create { get; }

        public BindingMap ParameterBindings { get; }

        public PrintManager PrintManager { get; }

        public Element GetElement(ElementId id) =>
            id != null && _elements.TryGetValue(id.Value, out var e) ? e : null;

        /// <summary>The stand-in keeps no derived geometry, so there is nothing to bring up to date.</summary>
        public void Regenerate() { }

        /// <summary>Deletes the element and what it owns (a view's annotations); gives the deleted ids.</summary>
        public ICollection<ElementId> Delete(ElementId id)
        {
            RequireTransaction();
            if (!_elements.ContainsKey(id.Value)) return new List<ElementId>();
            var deleted = new List<ElementId> { id };
            _elements.Remove(id.Value);
            foreach (Element owned in _elements.Values.Where(e => e.OwnerViewId.Equals(id)).ToList())
                deleted.AddRange(Delete(owned.Id));
            return deleted;
        }

        /// <summary>
        /// Loads the family file as a family of its file's name with one type of that name (the
        /// stand-in reads no family content); false when the file is missing or the family is loaded.
        /// </summary>
        public bool LoadFamily(string filename, out Family family)
        {
            RequireTransaction();
            string name = System.IO.Path.GetFileNameWithoutExtension(filename);
            family = null;
            if (!System.IO.File.Exists(filename) || Elements.OfType<Family>().Any(f => f.Name == name)) return false;
            family = Add(new Family { Name = name });
            Add(new FamilySymbol { Name = name, FamilyName = name, Family = family });
            return true;
        }

        internal IEnumerable<Element> Elements => _elements.Values;

        internal T Add<T>(T element) where T : Element
        {
            RequireTransaction();
            Register(element);
            OpenTransaction.Created.Add(element.Id.Value);
            return element;
        }

        /// <summary>Adds an element that a project brings with it (a view type, a template), outside any transaction.</summary>
        internal T Seed<T>(T element) where T : Element => Register(element);

        private T Register<T>(T element) where T : Element
        {
            element.Document = this;
            element.Id = new ElementId(_nextId++);
            _elements.Add(element.Id.Value, element);
            return element;
        }

        internal Category CategoryOf(BuiltInCategory builtIn)
        {
            if (!_categories.TryGetValue(builtIn, out var category))
                _categories[builtIn] = category = new Category(builtIn);
            return category;
        }

        internal void Undo(IEnumerable<long> created)
        {
            foreach (long id in created) _elements.Remove(id);
        }

        internal void RequireTransaction()
        {
            if (OpenTransaction == null || OpenTransaction.GetStatus() != TransactionStatus.Started)
                throw new Exceptions.ModificationOutsideTransactionException();
        }
    }

    public class ElementId : IEquatable<ElementId>
    {
        public static ElementId InvalidElementId { get; } = new ElementId(-1);
        internal ElementId(long value) { Value = value; }
        internal long Value { get; }
        public bool Equals(ElementId other) => other != null && other.Value == Value;
        public override bool Equals(object obj) => Equals(obj as ElementId);
        public override int GetHashCode() => Value.GetHashCode();
        public override string ToString() => Value.ToString();
        public static bool operator ==(ElementId a, ElementId b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(ElementId a, ElementId b) => !(a == b);
    }

    public class Element
    {
        private readonly Dictionary<string, Parameter> _parameters = new Dictionary<string, Parameter>();
        private Category _category;

        internal Document Document { get; set; }
        public ElementId Id { get; internal set; }
        public virtual string Name { get; set; }

        /// <summary>The view that owns the element (an annotation), else InvalidElementId.</summary>
        internal ElementId OwnerViewId { get; set; } = ElementId.InvalidElementId;
        public ElementId LevelId { get; internal set; } = ElementId.InvalidElementId;
        public ElementId GroupId { get; } = ElementId.InvalidElementId;
        public bool Pinned { get; set; }

        public Category Category
        {
            get => _category ?? (DefaultCategory is BuiltInCategory c && Document != null ? Document.CategoryOf(c) : null);
            internal set => _category = value;
        }

        /// <summary>The category elements of this class take unless given another.</summary>
        protected virtual BuiltInCategory? DefaultCategory => null;

        public virtual ElementId GetTypeId() => ElementId.InvalidElementId;

        /// <summary>A built-in parameter of the element; the stand-in gives every element each one it is asked for.</summary>
        public Parameter get_Parameter(BuiltInParameter parameter) => ParameterNamed(parameter.ToString(), create: true);

        /// <summary>A parameter by name: one the element holds, or a shared one bound to its category.</summary>
        public Parameter LookupParameter(string name)
        {
            bool bound = Document != null && Category != null && Document.ParameterBindings.IsBound(name, Category);
            return ParameterNamed(name, bound);
        }

        private Parameter ParameterNamed(string name, bool create)
        {
            if (!_parameters.TryGetValue(name, out var parameter) && create)
                _parameters[name] = parameter = new Parameter(this);
            return parameter;
        }

        /// <summary>The element itself and the elements that refer to it (tags of it, tags of its room).</summary>
        public IList<ElementId> GetDependentElements(ElementFilter filter) =>
            new[] { Id }.Concat(Document.Elements.OfType<IRefersTo>().Where(r => r.RefersTo.Contains(Id)).Select(r => ((Element)r).Id)).ToList();
    }

    /// <summary>An element that refers to other elements (a tag to what it tags).</summary>
    internal interface IRefersTo
    {
        IEnumerable<ElementId> RefersTo { get; }
    }

    public class ElementFilter
    {
    }

    /// <summary>The elements a failed command points at.</summary>
    public class ElementSet
    {
    }

    public class Parameter
    {
        private object _value;

        private readonly Element _element;

        internal Parameter(Element element) { _element = element; }

        public string AsString() => _value as string;
        public double AsDouble() => _value is double d ? d : 0;

        public bool Set(string value) => Store(value);
        public bool Set(double value) => Store(value);
        public bool Set(ElementId value) => Store(value);

        private bool Store(object value)
        {
            _element.Document?.RequireTransaction();
            _value = value;
            return true;
        }
    }

    public enum BuiltInParameter
    {
        VIEWER_VOLUME_OF_INTEREST_CROP,
        FAMILY_TOP_LEVEL_PARAM,
        WALL_HEIGHT_TYPE,
        ALL_MODEL_MARK,
    }
}

namespace Autodesk.Revit.Exceptions
{
    public class ModificationOutsideTransactionException : InvalidOperationException
    {
        public ModificationOutsideTransactionException()
            : base("The document cannot be modified outside a started transaction.") { }
    }
}
