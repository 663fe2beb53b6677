using System.Collections.Generic;

namespace DorleVan
{
    /// <summary>
    /// What one import of a Builder project did in Revit: per kind, how many were created and
    /// how many skipped; the plans and schedule made with it; and the notes gathered on the way.
    /// </summary>
    public class BuilderImportReport
    {
        public int LevelsCreated { get; set; }
        public int LevelsSkipped { get; set; }
        public int GridsCreated { get; set; }
        public int GridsSkipped { get; set; }
        public int ColumnsCreated { get; set; }
        public int ColumnsSkipped { get; set; }
        public int BeamsCreated { get; set; }
        public int BeamsSkipped { get; set; }
        public int WallsCreated { get; set; }
        public int WallsSkipped { get; set; }
        public int RetainingWallsCreated { get; set; }
        public int RetainingWallsSkipped { get; set; }
        public int SlabsCreated { get; set; }
        public int SlabsSkipped { get; set; }
        public int OpeningsCreated { get; set; }
        public int OpeningsSkipped { get; set; }
        public int FoundationsCreated { get; set; }
        public int FoundationsSkipped { get; set; }

        public int StructuralFramingPlansCreated { get; set; }
        public int LoadingPlansCreated { get; set; }
        public int ColumnsAndAxesPlansCreated { get; set; }
        public bool ColumnScheduleCreated { get; set; }
        public int SectionsCreated { get; set; }

        public List<string> Warnings { get; } = new List<string>();
        public List<string> Errors { get; } = new List<string>();
        public List<string> Messages { get; } = new List<string>();
    }
}
