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
        private long _nextId = 1;
        internal Transaction OpenTransaction;

        public Document(string title = "Project1") { Title = title; }

        public string Title { get; }

        /// <summary>How many times the model was regenerated (each commit regenerates too).</summary>
        public int RegenerationCount { get; private set; }

        public Element GetElement(ElementId id) =>
            id != null && _elements.TryGetValue(id.Value, out var e) ? e : null;

        public void Regenerate() => RegenerationCount++;

        public ICollection<ElementId> Delete(ElementId id)
        {
            RequireTransaction();
            return _elements.Remove(id.Value) ? new List<ElementId> { id } : new List<ElementId>();
        }

        internal IEnumerable<Element> Elements => _elements.Values;

        internal T Add<T>(T element) where T : Element
        {
            RequireTransaction();
            element.Document = this;
            element.Id = new ElementId(_nextId++);
            _elements.Add(element.Id.Value, element);
            OpenTransaction.Created.Add(element.Id.Value);
            return element;
        }

        /// <summary>Adds an element that a project brings with it (a view type, a template), outside any transaction.</summary>
        public T Seed<T>(T element) where T : Element
        {
            element.Document = this;
            element.Id = new ElementId(_nextId++);
            _elements.Add(element.Id.Value, element);
            return element;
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
        public static readonly ElementId InvalidElementId = new ElementId(-1);
        public ElementId(long value) { Value = value; }
        public long Value { get; }
        public bool Equals(ElementId other) => other != null && other.Value == Value;
        public override bool Equals(object obj) => Equals(obj as ElementId);
        public override int GetHashCode() => Value.GetHashCode();
        public override string ToString() => Value.ToString();
    }

    public class Element
    {
        public Document Document { get; internal set; }
        public ElementId Id { get; internal set; }
        public virtual string Name { get; set; }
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
