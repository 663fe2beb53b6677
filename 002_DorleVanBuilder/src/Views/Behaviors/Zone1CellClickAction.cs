namespace DorleVan.Builder.Views.Behaviors
{
    /// <summary>What a left click on a Zone 1 grid cell does (see Zone1DorleVanEdit.DecideClickAction).</summary>
    public enum Zone1CellClickAction
    {
        SelectOnly,
        EditAndFocusTextBox,
        EditAndOpenDropDown,
    }
}
