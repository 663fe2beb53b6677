using System.Collections.Generic;

namespace DorleVan
{
    /// <summary>
    /// A DorleVan Builder project as its Revit export writes it (one JSON object, camelCase names):
    /// project, levels, grids, elements (columns and beams), walls, retaining walls, slabs,
    /// openings and foundations. Read by <see cref="BuilderImportReader"/>.
    /// </summary>
    public class BuilderImportData
    {
        public string SchemaVersion { get; set; }
        public BuilderImportProject Project { get; set; }

        // Older files carry the project name and units at the top level instead of in Project.
        public string ProjectName { get; set; }
        public string Units { get; set; }

        public List<BuilderImportItem> Levels { get; set; }
        public List<BuilderImportItem> Grids { get; set; }
        public BuilderImportElements Elements { get; set; }
        public List<BuilderImportItem> Walls { get; set; }
        public List<BuilderImportItem> RetainingWalls { get; set; }
        public List<BuilderImportItem> Slabs { get; set; }
        public List<BuilderImportItem> Openings { get; set; }
        public List<BuilderImportItem> Foundations { get; set; }

        /// <summary>Set by the reader when the file's schema version is not one it knows; not fatal.</summary>
        public string SchemaVersionWarning { get; set; }
    }

    public class BuilderImportProject
    {
        public string Name { get; set; }
        public string Units { get; set; }
    }

    public class BuilderImportElements
    {
        public List<BuilderImportItem> Columns { get; set; }
        public List<BuilderImportItem> Beams { get; set; }
    }

    /// <summary>One level, grid or element of the file, named by its name (levels, grids) or id.</summary>
    public class BuilderImportItem
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }
}
