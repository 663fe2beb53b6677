namespace DorleVan.Builder.Views
{
    /// <summary>
    /// The pages of the shell (ShellNavigationController.CurrentPage). The first member is the
    /// page the shell opens on; the staged sessions (Quick Start, Levels, Grids) return to it.
    /// </summary>
    public enum ShellPage
    {
        ProjectParameters,
        QuickStart,
        Grids,
        Levels,
        StructurePlans,
        LoadingPlans,
        ThreeDView,
        UsageManager,
        LoadPatterns,
        LoadCombinations,
        LineLoads,
        SeismicWind,
        TemperatureLoad,
        MaterialLibrary,
        ElementMaterialSettings,
        RebarSizes,
        CoverSettings,
        PropertyModifiers,
        ReinforcementRatio,
        WallReinforcement,
        ColumnGrouping,
        SectionNaming,
        ModelingTechniques,
        BaseRestraint,
        Diaphragm,
        PDelta,
        MassSource,
        WallLabel,
        RevitMapping,
        DrawingOutputSetup,
    }

    /// <summary>The main tabs of the Loads area; Seismic and Wind share the SeismicWind page.</summary>
    public enum LoadsSubTab
    {
        LoadPatterns,
        LoadCombinations,
        LineLoads,
        UsageManager,
        TemperatureLoad,
        Seismic,
        Wind,
    }

    /// <summary>The tabs of the Workspaces area.</summary>
    public enum WorkspacesSubTab
    {
        StructurePlans,
        LoadingPlans,
        ThreeD,
    }

    public enum QuickStartSubTab
    {
        QuickDefinition,
    }

    public enum MaterialLibrarySubTab
    {
        Concrete,
    }

    public enum PropertyModifiersSubTab
    {
        FrameElements,
    }

    public enum RevitMappingSubTab
    {
        ModelFamilies,
    }

    public enum ElementMaterialsSubTab
    {
        ConcreteElements,
    }

    /// <summary>Which section of the shared Seismic + Wind view is shown.</summary>
    public enum SeismicWindSubTab
    {
        Seismic,
        Wind,
    }

    /// <summary>
    /// The choice made in <see cref="UnsavedChangesDialog"/>. Stay is the default, so closing the
    /// dialog without a button keeps the user on the page.
    /// </summary>
    public enum UnsavedChangesResult
    {
        Stay,
        DiscardAndLeave,
        ApplyAndLeave,
    }
}
