namespace DorleVan
{
    /// <summary>
    /// One loading region that the loading-plan bridge returns for a level. Regions are grouped
    /// by LevelName, or by LevelId when the name is blank. The centre is in Revit's internal units
    /// (feet), in plan coordinates.
    /// </summary>
    public class BuilderLoadingRegion
    {
        public string LevelName { get; set; }
        public string LevelId { get; set; }
        public string Name { get; set; }
        public double CenterX { get; set; }
        public double CenterY { get; set; }
    }
}
