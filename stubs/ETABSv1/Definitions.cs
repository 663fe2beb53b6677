// Stand-in for the ETABS API (ETABSv1): stories, pier labels, load patterns and load cases. Every
// call returns 0 on success and 1 when it is refused.
namespace ETABSv1;

public sealed class cStory
{
    private readonly ModelData model;

    /// <summary>The name ETABS gives the base of the stories.</summary>
    private const string BaseStory = "Base";

    internal cStory(ModelData model) => this.model = model;

    public int GetNameList(ref int count, ref string[] names)
        => ModelData.NameList(model.Stories.Select(s => s.Name), ref count, ref names);

    /// <summary>
    /// Defines the stories, bottom up, above a base at baseElevation; GetStories then lists the
    /// base (named "Base") and the stories. Refused while the model holds any object, as ETABS
    /// redefines stories only in an empty model.
    /// </summary>
    public int SetStories_2(double baseElevation, int numberStories, ref string[] storyNames, ref double[] storyHeights,
        ref bool[] isMasterStory, ref string[] similarToStory, ref bool[] spliceAbove, ref double[] spliceHeight,
        ref int[] color)
    {
        var names = storyNames;
        if (numberStories < 1 || model.Points.Count > 0 || names == null || storyHeights == null
            || isMasterStory == null || similarToStory == null || spliceAbove == null || spliceHeight == null
            || new[] { names.Length, storyHeights.Length, isMasterStory.Length, similarToStory.Length,
                spliceAbove.Length, spliceHeight.Length }.Any(length => length < numberStories)
            || names.Take(numberStories).Any(string.IsNullOrEmpty)
            || names.Take(numberStories).Distinct(StringComparer.OrdinalIgnoreCase).Count() < numberStories
            || storyHeights.Take(numberStories).Any(height => height <= 0))
            return 1;

        model.Stories.Clear();
        model.Stories.Add(new StoryData(BaseStory, baseElevation, 0, false, "", false, 0));
        double elevation = baseElevation;
        for (int i = 0; i < numberStories; i++)
        {
            elevation += storyHeights[i];
            model.Stories.Add(new StoryData(names[i], elevation, storyHeights[i], isMasterStory[i], similarToStory[i],
                spliceAbove[i], spliceHeight[i]));
        }
        return 0;
    }

    public int GetStories(ref int count, ref string[] names, ref double[] elevations, ref double[] heights,
        ref bool[] isMasterStory, ref string[] similarTo, ref bool[] spliceAbove, ref double[] spliceHeights)
    {
        var stories = model.Stories;
        count = stories.Count;
        names = stories.Select(s => s.Name).ToArray();
        elevations = stories.Select(s => s.Elevation).ToArray();
        heights = stories.Select(s => s.Height).ToArray();
        isMasterStory = stories.Select(s => s.IsMaster).ToArray();
        similarTo = stories.Select(s => s.SimilarTo).ToArray();
        spliceAbove = stories.Select(s => s.SpliceAbove).ToArray();
        spliceHeights = stories.Select(s => s.SpliceHeight).ToArray();
        return 0;
    }
}

public sealed class cPierLabel
{
    private readonly ModelData model;

    internal cPierLabel(ModelData model) => this.model = model;

    public int GetNameList(ref int count, ref string[] names) => ModelData.NameList(model.PierLabels, ref count, ref names);

    /// <summary>Defines a new pier label; a name already defined is refused.</summary>
    public int SetPier(string name)
    {
        if (string.IsNullOrWhiteSpace(name) || model.PierLabels.Contains(name, StringComparer.OrdinalIgnoreCase))
            return 1;
        model.PierLabels.Add(name);
        return 0;
    }
}

public sealed class cLoadPatterns
{
    private readonly ModelData model;

    internal cLoadPatterns(ModelData model) => this.model = model;

    public int GetNameList(ref int count, ref string[] names) => ModelData.NameList(model.Patterns.Keys, ref count, ref names);

    /// <summary>
    /// Adds a new pattern (a name already used is refused); with addCase, also a linear static
    /// case of the same name that applies the pattern at scale 1.
    /// </summary>
    public int Add(string name, eLoadPatternType patternType, double selfWeightMultiplier, bool addCase)
    {
        if (string.IsNullOrEmpty(name) || model.Patterns.ContainsKey(name))
            return 1;
        model.Patterns[name] = new PatternData(patternType, selfWeightMultiplier);
        if (addCase)
        {
            var loadCase = new CaseData();
            loadCase.Loads.Add((cCaseStaticLinear.PatternLoad, name, 1.0));
            model.Cases[name] = loadCase;
        }
        return 0;
    }

    /// <summary>Nothing in this stand-in gives a pattern an automatic lateral load, so the code is empty.</summary>
    public int GetAutoSeismicCode(string name, ref string code) => AutoCode(name, ref code);

    /// <summary>Nothing in this stand-in gives a pattern an automatic lateral load, so the code is empty.</summary>
    public int GetAutoWindCode(string name, ref string code) => AutoCode(name, ref code);

    private int AutoCode(string name, ref string code)
    {
        if (!model.Patterns.ContainsKey(name))
            return 1;
        code = "";
        return 0;
    }
}

public sealed class cLoadCases
{
    private readonly ModelData model;

    internal cLoadCases(ModelData model)
    {
        this.model = model;
        StaticLinear = new cCaseStaticLinear(model);
    }

    public cCaseStaticLinear StaticLinear { get; }

    /// <summary>Type 0 (the default) lists cases of every type.</summary>
    public int GetNameList(ref int count, ref string[] names, eLoadCaseType caseType)
        => ModelData.NameList(model.Cases.Where(c => caseType == 0 || c.Value.Type == caseType).Select(c => c.Key),
            ref count, ref names);
}

public sealed class cCaseStaticLinear
{
    /// <summary>The load type that applies a load pattern.</summary>
    internal const string PatternLoad = "Load";

    private readonly ModelData model;

    internal cCaseStaticLinear(ModelData model) => this.model = model;

    /// <summary>Makes a linear static case with no loads, replacing a case of the same name.</summary>
    public int SetCase(string name)
    {
        if (string.IsNullOrEmpty(name))
            return 1;
        model.Cases[name] = new CaseData();
        return 0;
    }

    /// <summary>Sets the case's loads; each is a load pattern (type "Load") with its scale factor.</summary>
    public int SetLoads(string name, int count, ref string[] loadTypes, ref string[] loadNames, ref double[] scaleFactors)
    {
        if (!model.Cases.TryGetValue(name, out var loadCase) || loadTypes == null || loadNames == null || scaleFactors == null
            || loadTypes.Length < count || loadNames.Length < count || scaleFactors.Length < count)
            return 1;
        for (int i = 0; i < count; i++)
        {
            if (loadTypes[i] != PatternLoad || !model.Patterns.ContainsKey(loadNames[i]))
                return 1;
        }

        loadCase.Loads.Clear();
        for (int i = 0; i < count; i++)
            loadCase.Loads.Add((loadTypes[i], loadNames[i], scaleFactors[i]));
        return 0;
    }
}
