// Stand-in for the ETABS API (ETABSv1): the model's selection, as the user's picks in ETABS leave it.
// Only frame objects can be selected here.
namespace ETABSv1;

public sealed class cSelectObj
{
    /// <summary>The object type number ETABS gives frame objects in a selection list.</summary>
    private const int FrameObjectType = 2;

    private readonly ModelData model;

    internal cSelectObj(ModelData model) => this.model = model;

    public int GetSelected(ref int count, ref int[] objectTypes, ref string[] objectNames)
    {
        var names = model.Frames.Where(f => f.Value.Selected).Select(f => f.Key).ToArray();
        count = names.Length;
        objectTypes = names.Select(_ => FrameObjectType).ToArray();
        objectNames = names;
        return 0;
    }

    public int ClearSelection()
    {
        foreach (var frame in model.Frames.Values)
            frame.Selected = false;
        return 0;
    }
}
