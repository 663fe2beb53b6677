/*
 * Holds one export snapshot of a building model for Revit: schema and source tags, project data,
 * levels, grids, per-category element lists and optional settings. The constructor copies each
 * argument into the init-only property of the same name. Deconstruct returns them in the same
 * nineteen-slot order, so building a model and taking it apart map slot for slot. Record equality
 * compares each property with its default comparer, so two models with equal contents but
 * different List instances are not equal.
 */
using System.Collections.Generic;

namespace DorleVan.Builder.Services
{
    /// <summary>
    /// A with-expression copies property values, not contents, so the copy and the source share the
    /// same List instances.
    /// </summary>
    public record BuilderRevitExportModel
    {
        /// <summary>
        /// The first thirteen parameters are required; the last six have defaults and can be
        /// omitted. No argument is checked, so a null list is stored as given.
        /// </summary>
        public BuilderRevitExportModel(
            string SchemaVersion,
            string Source,
            BuilderRevitProjectExport Project,
            List<BuilderRevitLevelExport> Levels,
            List<BuilderRevitGridExport> Grids,
            List<BuilderRevitUserGridExport> UserGrids,
            BuilderRevitElementsExport Elements,
            List<BuilderRevitWallExport> Walls,
            List<BuilderRevitRetainingWallExport> RetainingWalls,
            List<BuilderRevitSlabExport> Slabs,
            List<BuilderRevitOpeningExport> Openings,
            List<BuilderRevitFoundationExport> Foundations,
            List<BuilderRevitPileExport> Piles,
            BuilderRevitMappingSettingsExport? MappingSettings = null,
            string RotationConvention = "BuilderPlanXY: degrees, clockwise-positive, reference = X-axis (East), screen Y-down",
            BuilderRevitDrawingOutputSettingsExport? DrawingOutputSettings = null,
            BuilderRevitReinforcementRatioExport? ReinforcementRatioSettings = null,
            BuilderRevitPierSpandrelExport? PierSpandrelLabelSettings = null,
            string ProjectId = "")
        {
            // Each parameter has the same name as its property, so the this. prefix is needed;
            // without it every line would assign a parameter to itself and leave the property at
            // its default.
            this.SchemaVersion = SchemaVersion;
            this.Source = Source;
            this.Project = Project;
            this.Levels = Levels;
            this.Grids = Grids;
            this.UserGrids = UserGrids;
            this.Elements = Elements;
            this.Walls = Walls;
            this.RetainingWalls = RetainingWalls;
            this.Slabs = Slabs;
            this.Openings = Openings;
            this.Foundations = Foundations;
            this.Piles = Piles;
            // A null here is stored unchanged, so readers of the nullable settings must handle
            // their absence.
            this.MappingSettings = MappingSettings;
            // Unless a caller overrides it, the stored text states the angle convention for
            // rotations: degrees, clockwise-positive, measured from the East X-axis with screen Y
            // pointing down.
            this.RotationConvention = RotationConvention;
            this.DrawingOutputSettings = DrawingOutputSettings;
            this.ReinforcementRatioSettings = ReinforcementRatioSettings;
            this.PierSpandrelLabelSettings = PierSpandrelLabelSettings;
            // The default is an empty string rather than null, so the property is non-null when
            // the caller omits it.
            this.ProjectId = ProjectId;
        }

        public string SchemaVersion { get; init; }
        public string Source { get; init; }
        public BuilderRevitProjectExport Project { get; init; }
        public List<BuilderRevitLevelExport> Levels { get; init; }
        public List<BuilderRevitGridExport> Grids { get; init; }
        public List<BuilderRevitUserGridExport> UserGrids { get; init; }
        public BuilderRevitElementsExport Elements { get; init; }
        public List<BuilderRevitWallExport> Walls { get; init; }
        public List<BuilderRevitRetainingWallExport> RetainingWalls { get; init; }
        public List<BuilderRevitSlabExport> Slabs { get; init; }
        public List<BuilderRevitOpeningExport> Openings { get; init; }
        public List<BuilderRevitFoundationExport> Foundations { get; init; }
        public List<BuilderRevitPileExport> Piles { get; init; }
        public BuilderRevitMappingSettingsExport? MappingSettings { get; init; }
        /// <summary>
        /// Unlike the nullable settings, this string is always set, either by the caller or from
        /// the constructor default.
        /// </summary>
        public string RotationConvention { get; init; }
        public BuilderRevitDrawingOutputSettingsExport? DrawingOutputSettings { get; init; }
        public BuilderRevitReinforcementRatioExport? ReinforcementRatioSettings { get; init; }
        public BuilderRevitPierSpandrelExport? PierSpandrelLabelSettings { get; init; }
        public string ProjectId { get; init; }

        /// <summary>
        /// This enables positional deconstruction, such as var (version, source, ...) = model;,
        /// which must name or discard all nineteen slots in constructor order.
        /// </summary>
        public void Deconstruct(
            out string SchemaVersion,
            out string Source,
            out BuilderRevitProjectExport Project,
            out List<BuilderRevitLevelExport> Levels,
            out List<BuilderRevitGridExport> Grids,
            out List<BuilderRevitUserGridExport> UserGrids,
            out BuilderRevitElementsExport Elements,
            out List<BuilderRevitWallExport> Walls,
            out List<BuilderRevitRetainingWallExport> RetainingWalls,
            out List<BuilderRevitSlabExport> Slabs,
            out List<BuilderRevitOpeningExport> Openings,
            out List<BuilderRevitFoundationExport> Foundations,
            out List<BuilderRevitPileExport> Piles,
            out BuilderRevitMappingSettingsExport? MappingSettings,
            out string RotationConvention,
            out BuilderRevitDrawingOutputSettingsExport? DrawingOutputSettings,
            out BuilderRevitReinforcementRatioExport? ReinforcementRatioSettings,
            out BuilderRevitPierSpandrelExport? PierSpandrelLabelSettings,
            out string ProjectId)
        {
            // Reference-type outputs are the stored instances, not copies, so adding to a
            // deconstructed list also changes the model's list.
            SchemaVersion = this.SchemaVersion;
            Source = this.Source;
            Project = this.Project;
            Levels = this.Levels;
            Grids = this.Grids;
            UserGrids = this.UserGrids;
            Elements = this.Elements;
            Walls = this.Walls;
            RetainingWalls = this.RetainingWalls;
            Slabs = this.Slabs;
            Openings = this.Openings;
            Foundations = this.Foundations;
            Piles = this.Piles;
            MappingSettings = this.MappingSettings;
            RotationConvention = this.RotationConvention;
            DrawingOutputSettings = this.DrawingOutputSettings;
            ReinforcementRatioSettings = this.ReinforcementRatioSettings;
            PierSpandrelLabelSettings = this.PierSpandrelLabelSettings;
            ProjectId = this.ProjectId;
        }
    }
}
