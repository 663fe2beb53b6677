// Stand-in for the ETABS API (ETABSv1): the typed connection route (Helper → cOAPI → cSapModel).
// One ETABS instance runs per process, with an empty, unlocked, unsaved model; every GetObject
// call attaches to that same instance.
namespace ETABSv1;

public interface cHelper
{
    /// <summary>The running instance registered under the program id, or null when none is.</summary>
    cOAPI GetObject(string programId);
}

public class Helper : cHelper
{
    private const string EtabsProgramId = "CSI.ETABS.API.ETABSObject";

    private static readonly cOAPI RunningInstance = new();

    public cOAPI GetObject(string programId) => programId == EtabsProgramId ? RunningInstance : null;

    /// <summary>The program at the path, not yet started; one instance runs per process, so it is that one.</summary>
    public cOAPI CreateObject(string fullPath) => RunningInstance;
}

public sealed class cOAPI
{
    internal cOAPI()
    {
    }

    public cSapModel SapModel { get; } = new(new ModelData());

    /// <summary>Starts the program; the stand-in is always running.</summary>
    public int ApplicationStart() => 0;
}

public sealed class cSapModel
{
    private readonly ModelData model;

    internal cSapModel(ModelData model)
    {
        this.model = model;
        Story = new cStory(model);
        FrameObj = new cFrameObj(model);
        AreaObj = new cAreaObj(model);
        PointObj = new cPointObj(model);
        LinkObj = new cLinkObj(model);
        PropFrame = new cPropFrame(model);
        PropArea = new cPropArea(model);
        PropLink = new cPropLink(model);
        PropMaterial = new cPropMaterial(model);
        PierLabel = new cPierLabel(model);
        LoadPatterns = new cLoadPatterns(model);
        LoadCases = new cLoadCases(model);
        DatabaseTables = new cDatabaseTables(model);
        SelectObj = new cSelectObj(model);
    }

    public cSelectObj SelectObj { get; }

    public cStory Story { get; }
    public cFrameObj FrameObj { get; }
    public cAreaObj AreaObj { get; }
    public cPointObj PointObj { get; }
    public cLinkObj LinkObj { get; }
    public cPropFrame PropFrame { get; }
    public cPropArea PropArea { get; }
    public cPropLink PropLink { get; }
    public cPropMaterial PropMaterial { get; }
    public cPierLabel PierLabel { get; }
    public cLoadPatterns LoadPatterns { get; }
    public cLoadCases LoadCases { get; }
    public cDatabaseTables DatabaseTables { get; }

    public eUnits GetPresentUnits() => model.Units;

    public int SetPresentUnits(eUnits units)
    {
        model.Units = units;
        return 0;
    }

    /// <summary>
    /// ETABS locks a model when it is analysed; this stand-in does no analysis, so the model is
    /// locked only through SetModelIsLocked, and the stand-in keeps just the flag.
    /// </summary>
    public bool GetModelIsLocked() => model.IsLocked;

    public int SetModelIsLocked(bool locked)
    {
        model.IsLocked = locked;
        return 0;
    }

    /// <summary>The model has never been saved, so it has no file.</summary>
    public string GetModelFilepath() => "";

    public int GetProgramInfo(ref string programName, ref string programVersion, ref string programLevel)
    {
        programName = "ETABS API stand-in";
        programVersion = typeof(cSapModel).Assembly.GetName().Version?.ToString() ?? "";
        programLevel = "";
        return 0;
    }
}
