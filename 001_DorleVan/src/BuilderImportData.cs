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

    /// <summary>
    /// One level, grid or element of the file, named by its name (levels, grids) or id, with the
    /// fields its kind carries. Lengths are in the project's units, except the *Mm sizes.
    /// </summary>
    public class BuilderImportItem
    {
        public string Id { get; set; }
        public string Name { get; set; }

        // Levels
        public double Elevation { get; set; }

        // Grids: the axis they cross, their extent along the other axis, and their position on it.
        public string Axis { get; set; }
        public double Start { get; set; }
        public double End { get; set; }
        public double Offset { get; set; }

        // Elements
        public string FamilyName { get; set; }
        public string TypeName { get; set; }
        public string Level { get; set; }
        public string BaseLevel { get; set; }
        public string TopLevel { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
        public double CenterX { get; set; }
        public double CenterY { get; set; }
        public double StartX { get; set; }
        public double StartY { get; set; }
        public double EndX { get; set; }
        public double EndY { get; set; }
        public double WidthMm { get; set; }
        public double DepthMm { get; set; }
        public string Usage { get; set; }
        public List<BuilderImportPoint> BoundaryPoints { get; set; }
    }

    public class BuilderImportPoint
    {
        public double X { get; set; }
        public double Y { get; set; }
    }
}
