// Stand-in for the Revit API (Autodesk.Revit.ApplicationServices, shared parameters): not the real
// library. The application a document belongs to, its version, and the shared parameter file it
// reads and writes (Revit's tab-separated text format) with the bindings of its parameters.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.ApplicationServices
{
    public class ControlledApplication
    {
        /// <summary>
        /// A fixed value in this stub; Revit reports the sub-version of the session that is
        /// running.
        /// </summary>
        public string SubVersionNumber { get; } = "2026.3";
    }

    public class Application
    {
        public Creation.Application Create { get; } = new Creation.Application();

        /// <summary>The shared parameter file the session uses; empty when none is set.</summary>
        public string SharedParametersFilename { get; set; } = string.Empty;

        /// <summary>The file's groups and definitions, or null when no file is set or it does not exist.</summary>
        public DefinitionFile OpenSharedParameterFile() =>
            string.IsNullOrEmpty(SharedParametersFilename) || !File.Exists(SharedParametersFilename)
                ? null
                : new DefinitionFile(SharedParametersFilename);
    }
}

namespace Autodesk.Revit.Creation
{
    public class Application
    {
        public CategorySet NewCategorySet() => new CategorySet();
        public InstanceBinding NewInstanceBinding(CategorySet categories) => new InstanceBinding(categories);
    }
}

namespace Autodesk.Revit.DB
{
    public class Definition
    {
        internal Definition(string name) { Name = name; }
        internal string Name { get; }
    }

    public class ExternalDefinition : Definition
    {
        internal ExternalDefinition(string name, Guid guid, string dataType) : base(name) { GUID = guid; DataType = dataType; }
        internal Guid GUID { get; }
        internal string DataType { get; }
    }

    public class ExternalDefinitionCreationOptions
    {
        public ExternalDefinitionCreationOptions(string name, ForgeTypeId dataType) { Name = name; Type = dataType; }
        internal string Name { get; }
        internal ForgeTypeId Type { get; }
    }

    /// <summary>
    /// A shared parameter file, read when opened; creating a group or a definition writes the
    /// file again, as Revit does.
    /// </summary>
    public class DefinitionFile
    {
        internal readonly List<string> Header = new List<string>();

        internal DefinitionFile(string path)
        {
            Filename = path;
            Groups = new DefinitionGroups(this);
            var groupsById = new Dictionary<string, DefinitionGroup>();
            foreach (string line in File.ReadAllLines(path))
            {
                string[] f = line.Split('\t');
                if (f[0] == "GROUP" && f.Length >= 3)
                    groupsById[f[1]] = Groups.Add(f[2]);
                else if (f[0] == "PARAM" && f.Length >= 6 && groupsById.TryGetValue(f[5], out var group))
                    group.Definitions.Add(new ExternalDefinition(f[2], Guid.Parse(f[1]), f[3]));
                else if (line.StartsWith("#") || line.StartsWith("*") || f[0] == "META")
                    Header.Add(line);
            }
        }

        internal string Filename { get; }
        public DefinitionGroups Groups { get; }

        internal void Write()
        {
            var lines = new List<string>(Header.Where(h => !h.StartsWith("*GROUP") && !h.StartsWith("*PARAM")));
            lines.Add("*GROUP\tID\tNAME");
            var groups = Groups.ToList();
            for (int i = 0; i < groups.Count; i++) lines.Add($"GROUP\t{i + 1}\t{groups[i].Name}");
            lines.Add("*PARAM\tGUID\tNAME\tDATATYPE\tDATACATEGORY\tGROUP\tVISIBLE\tDESCRIPTION\tUSERMODIFIABLE\tHIDEWHENNOVALUE");
            // Every parameter is written visible, user-modifiable, not hidden when empty and with
            // no description in this stub; Revit writes the values given in the creation options.
            for (int i = 0; i < groups.Count; i++)
                foreach (ExternalDefinition d in groups[i].Definitions.Cast<ExternalDefinition>())
                    lines.Add($"PARAM\t{d.GUID}\t{d.Name}\t{d.DataType}\t\t{i + 1}\t1\t\t1\t0");
            File.WriteAllLines(Filename, lines);
        }
    }

    public class DefinitionGroups : IEnumerable<DefinitionGroup>
    {
        private readonly DefinitionFile _file;
        private readonly List<DefinitionGroup> _groups = new List<DefinitionGroup>();

        internal DefinitionGroups(DefinitionFile file) { _file = file; }

        public DefinitionGroup get_Item(string name) => _groups.FirstOrDefault(g => g.Name == name);

        public DefinitionGroup Create(string name)
        {
            if (get_Item(name) != null) throw new Exceptions.ArgumentException("A group named \"" + name + "\" exists already.");
            DefinitionGroup group = Add(name);
            _file.Write();
            return group;
        }

        internal DefinitionGroup Add(string name)
        {
            var group = new DefinitionGroup(_file, name);
            _groups.Add(group);
            return group;
        }

        public IEnumerator<DefinitionGroup> GetEnumerator() => _groups.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class DefinitionGroup
    {
        internal DefinitionGroup(DefinitionFile file, string name) { Name = name; Definitions = new Definitions(file); }
        internal string Name { get; }
        public Definitions Definitions { get; }
    }

    public class Definitions : IEnumerable<Definition>
    {
        private readonly DefinitionFile _file;
        private readonly List<Definition> _definitions = new List<Definition>();

        internal Definitions(DefinitionFile file) { _file = file; }

        public Definition get_Item(string name) => _definitions.FirstOrDefault(d => d.Name == name);

        public Definition Create(ExternalDefinitionCreationOptions options)
        {
            if (get_Item(options.Name) != null) throw new Exceptions.ArgumentException("A definition named \"" + options.Name + "\" exists already.");
            // Any spec other than length is written as TEXT in this stub, whereas Revit writes
            // each spec's own data type into the file.
            string dataType = options.Type.TypeId == SpecTypeId.Length.TypeId ? "LENGTH" : "TEXT";
            var definition = new ExternalDefinition(options.Name, Guid.NewGuid(), dataType);
            _definitions.Add(definition);
            _file.Write();
            return definition;
        }

        internal void Add(Definition definition) => _definitions.Add(definition);

        public IEnumerator<Definition> GetEnumerator() => _definitions.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class CategorySet
    {
        private readonly List<Category> _categories = new List<Category>();
        public bool Insert(Category category)
        {
            if (Contains(category)) return false;
            _categories.Add(category);
            return true;
        }
        internal bool Contains(Category category) => _categories.Any(c => c.BuiltInCategory == category.BuiltInCategory);
    }

    public abstract class Binding
    {
    }

    public abstract class ElementBinding : Binding
    {
        protected ElementBinding(CategorySet categories) { Categories = categories; }
        internal CategorySet Categories { get; }
    }

    public class InstanceBinding : ElementBinding
    {
        internal InstanceBinding(CategorySet categories) : base(categories) { }
    }

    /// <summary>The document's parameter bindings: which categories' elements carry each shared parameter.</summary>
    public class BindingMap
    {
        private readonly List<(Definition Definition, ElementBinding Binding, ForgeTypeId Group)> _bindings =
            new List<(Definition, ElementBinding, ForgeTypeId)>();

        public bool Contains(Definition definition) => _bindings.Any(b => b.Definition.Name == definition.Name);

        /// <summary>
        /// Needs no started transaction in this stub, unlike Revit, where changing the bindings
        /// modifies the document and must run inside one.
        /// </summary>
        public bool Insert(Definition definition, Binding binding, ForgeTypeId groupTypeId)
        {
            if (Contains(definition)) return false;
            _bindings.Add((definition, (ElementBinding)binding, groupTypeId));
            return true;
        }

        public int Size => _bindings.Count;

        internal bool IsBound(string name, Category category) =>
            _bindings.Any(b => b.Definition.Name == name && b.Binding.Categories.Contains(category));
    }
}
