namespace DorleVan
{
    /// <summary>
    /// One loading region that the loading-plan bridge returns for a level. Regions are grouped
    /// by LevelName, or by LevelId when the name is blank.
    /// </summary>
    public class BuilderLoadingRegion
    {
        public string LevelName { get; set; }
        public string LevelId { get; set; }
    }
}
