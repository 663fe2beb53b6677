namespace DorleVan.Builder.Views.Settings;

/// <summary>The sub-tabs of <see cref="PropertyModifiersView"/>: frame elements, then areas.</summary>
public enum PropertyModifiersSubTab
{
    FrameElements,
    Areas,
}
