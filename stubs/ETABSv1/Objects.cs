// Stand-in for the ETABS API (ETABSv1): frame, area, point and link objects. Objects are drawn by
// coordinates in the global system; their end or corner points are made (or shared) as they are
// drawn. Every call returns 0 on success and 1 when it is refused.
namespace ETABSv1;

public sealed class cFrameObj
{
    private const int ModifierCount = 8;
    private readonly ModelData model;

    internal cFrameObj(ModelData model) => this.model = model;

    /// <summary>Every frame object here is of one kind, so the count is of all of them.</summary>
    public int Count(string mainType) => model.Frames.Count;

    /// <summary>
    /// Only the coordinate system named Global is taken (see ObjectCalls.Add). ETABS also accepts
    /// any coordinate system defined in the model and converts the coordinates from it.
    /// </summary>
    public int AddByCoord(double xi, double yi, double zi, double xj, double yj, double zj, ref string name,
        string propertyName, string userName, string coordinateSystem)
    {
        if (!model.FrameProps.ContainsKey(propertyName))
            return 1;
        return ObjectCalls.Add(model, model.Frames, new[] { xi, xj }, new[] { yi, yj }, new[] { zi, zj }, 2,
            propertyName, userName, coordinateSystem, ModifierCount, ref name);
    }

    public int GetNameList(ref int count, ref string[] names) => ModelData.NameList(model.Frames.Keys, ref count, ref names);

    public int GetSection(string name, ref string propertyName, ref string autoSelectList)
    {
        if (!model.Frames.TryGetValue(name, out var frame))
            return 1;
        propertyName = frame.Property;
        autoSelectList = "";
        return 0;
    }

    /// <summary>A level frame is a beam, a plumb one a column, any other a brace.</summary>
    public int GetDesignOrientation(string name, ref eFrameDesignOrientation orientation)
    {
        if (!model.Frames.TryGetValue(name, out var frame))
            return 1;
        PointData i = model.Points[frame.Points[0]], j = model.Points[frame.Points[1]];
        orientation = Math.Abs(i.Z - j.Z) < 1e-9 ? eFrameDesignOrientation.Beam
            : Math.Abs(i.X - j.X) < 1e-9 && Math.Abs(i.Y - j.Y) < 1e-9 ? eFrameDesignOrientation.Column
            : eFrameDesignOrientation.Brace;
        return 0;
    }

    /// <summary>Selects or clears a frame, as a user's pick in ETABS does.</summary>
    public int SetSelected(string name, bool selected, eItemType itemType = eItemType.Objects)
    {
        if (!model.Frames.TryGetValue(name, out var frame))
            return 1;
        frame.Selected = selected;
        return 0;
    }

    /// <summary>
    /// itemType is ignored, so name is always read as the name of one object. In ETABS, Group and
    /// SelectedObjects make the call act on a group or on the selection instead.
    /// </summary>
    public int SetLocalAxes(string name, double angleDegrees, eItemType itemType)
    {
        if (!model.Frames.TryGetValue(name, out var frame))
            return 1;
        frame.LocalAxisAngle = angleDegrees;
        return 0;
    }

    public int SetModifiers(string name, ref double[] values, eItemType itemType)
        => ObjectCalls.SetModifiers(model.Frames, name, values, ModifierCount);

    public int GetModifiers(string name, ref double[] values) => ObjectCalls.GetModifiers(model.Frames, name, ref values);

    public int SetLoadDistributed(string name, string loadPattern, int myType, int direction, double distance1,
        double distance2, double value1, double value2, string coordinateSystem, bool relativeDistances,
        bool replace, eItemType itemType)
    {
        var load = new LoadData(LoadKind.Distributed, loadPattern, myType, direction,
            new[] { distance1, distance2, value1, value2 }, coordinateSystem, relativeDistances);
        return ObjectCalls.AddLoad(model, model.Frames, name, load, replace);
    }

    public int SetLoadTemperature(string name, string loadPattern, int myType, double value, string jointPattern,
        bool replace, eItemType itemType)
        => ObjectCalls.AddTemperatureLoad(model, model.Frames, name, loadPattern, myType, value, jointPattern, replace);

    public int GetLoadTemperature(string name, ref int count, ref string[] objectNames, ref string[] loadPatterns,
        ref int[] myTypes, ref double[] values, ref string[] jointPatterns, eItemType itemType)
        => ObjectCalls.GetLoadTemperature(model.Frames, name, ref count, ref objectNames, ref loadPatterns, ref myTypes,
            ref values, ref jointPatterns);
}

public sealed class cAreaObj
{
    private const int ModifierCount = 10;
    private readonly ModelData model;

    internal cAreaObj(ModelData model) => this.model = model;

    public int Count() => model.Areas.Count;

    public int AddByCoord(int pointCount, ref double[] x, ref double[] y, ref double[] z, ref string name,
        string propertyName, string userName, string coordinateSystem)
    {
        if (pointCount < 3 || !model.AreaProps.ContainsKey(propertyName))
            return 1;
        return ObjectCalls.Add(model, model.Areas, x, y, z, pointCount, propertyName, userName, coordinateSystem,
            ModifierCount, ref name);
    }

    public int SetOpening(string name, bool isOpening, eItemType itemType)
    {
        if (!model.Areas.TryGetValue(name, out var area))
            return 1;
        area.IsOpening = isOpening;
        return 0;
    }

    public int SetPier(string name, string pierLabel, eItemType itemType)
    {
        if (!model.Areas.TryGetValue(name, out var area)
            || !model.PierLabels.Contains(pierLabel, StringComparer.OrdinalIgnoreCase))
            return 1;
        area.Pier = pierLabel;
        return 0;
    }

    /// <summary>
    /// The story of an area is the lowest story at or above its highest point. The stand-in keeps
    /// no separate labels, so an object's label is its name.
    /// </summary>
    public int GetLabelFromName(string name, ref string label, ref string story)
    {
        if (!model.Areas.TryGetValue(name, out var area))
            return 1;
        double top = area.Points.Max(point => model.Points[point].Z);
        var storyAbove = model.Stories.Where(s => s.Elevation >= top - 1e-6).OrderBy(s => s.Elevation).FirstOrDefault();
        if (storyAbove == null)
            return 1;
        label = name;
        story = storyAbove.Name;
        return 0;
    }

    public int SetModifiers(string name, ref double[] values, eItemType itemType)
        => ObjectCalls.SetModifiers(model.Areas, name, values, ModifierCount);

    public int GetModifiers(string name, ref double[] values) => ObjectCalls.GetModifiers(model.Areas, name, ref values);

    public int SetLoadUniform(string name, string loadPattern, double value, int direction, bool replace,
        string coordinateSystem, eItemType itemType)
    {
        var load = new LoadData(LoadKind.Uniform, loadPattern, 1, direction, new[] { value }, coordinateSystem, false);
        return ObjectCalls.AddLoad(model, model.Areas, name, load, replace);
    }

    public int SetLoadTemperature(string name, string loadPattern, int myType, double value, string jointPattern,
        bool replace, eItemType itemType)
        => ObjectCalls.AddTemperatureLoad(model, model.Areas, name, loadPattern, myType, value, jointPattern, replace);

    public int GetLoadTemperature(string name, ref int count, ref string[] objectNames, ref string[] loadPatterns,
        ref int[] myTypes, ref double[] values, ref string[] jointPatterns, eItemType itemType)
        => ObjectCalls.GetLoadTemperature(model.Areas, name, ref count, ref objectNames, ref loadPatterns, ref myTypes,
            ref values, ref jointPatterns);
}

public sealed class cPointObj
{
    private readonly ModelData model;

    internal cPointObj(ModelData model) => this.model = model;

    public int Count() => model.Points.Count;

    public int GetNameList(ref int count, ref string[] names) => ModelData.NameList(model.Points.Keys, ref count, ref names);

    public int GetCoordCartesian(string name, ref double x, ref double y, ref double z, string coordinateSystem)
    {
        // Only Global is answered here. ETABS also gives the coordinates in any coordinate system
        // defined in the model.
        if (coordinateSystem != ObjectCalls.Global || !model.Points.TryGetValue(name, out var point))
            return 1;
        (x, y, z) = (point.X, point.Y, point.Z);
        return 0;
    }

    /// <summary>Six flags, U1, U2, U3, R1, R2, R3.</summary>
    public int SetRestraint(string name, ref bool[] values, eItemType itemType)
    {
        if (values == null || values.Length < 6 || !model.Points.TryGetValue(name, out var point))
            return 1;
        point.Restraint = values.Take(6).ToArray();
        return 0;
    }

    public int GetRestraint(string name, ref bool[] values)
    {
        if (!model.Points.TryGetValue(name, out var point))
            return 1;
        values = (bool[])point.Restraint.Clone();
        return 0;
    }
}

public sealed class cLinkObj
{
    private readonly ModelData model;

    internal cLinkObj(ModelData model) => this.model = model;

    /// <summary>A single-joint link has only the point at I.</summary>
    public int AddByCoord(double xi, double yi, double zi, double xj, double yj, double zj, ref string name,
        bool isSingleJoint, string propertyName, string userName, string coordinateSystem)
    {
        if (!model.LinkProps.ContainsKey(propertyName))
            return 1;
        return ObjectCalls.Add(model, model.Links, new[] { xi, xj }, new[] { yi, yj }, new[] { zi, zj },
            isSingleJoint ? 1 : 2, propertyName, userName, coordinateSystem, 0, ref name);
    }
}

/// <summary>What frame, area and link objects do alike.</summary>
internal static class ObjectCalls
{
    public const string Global = "Global";

    public static int Add(ModelData model, Dictionary<string, ObjectData> objects, double[] x, double[] y, double[] z,
        int pointCount, string propertyName, string userName, string coordinateSystem, int modifierCount, ref string name)
    {
        string newName = ModelData.FreeName(objects, userName);
        // A user name that is already taken, or any coordinate system but Global, makes the call
        // fail here. ETABS also takes coordinates in other systems defined in the model.
        if (newName == null || coordinateSystem != Global || x == null || y == null || z == null
            || x.Length < pointCount || y.Length < pointCount || z.Length < pointCount)
            return 1;
        var points = Enumerable.Range(0, pointCount).Select(i => model.PointAt(x[i], y[i], z[i])).ToArray();
        objects[newName] = new ObjectData(points, propertyName, modifierCount);
        name = newName;
        return 0;
    }

    public static int SetModifiers(Dictionary<string, ObjectData> objects, string name, double[] values, int count)
    {
        if (values == null || values.Length < count || !objects.TryGetValue(name, out var item))
            return 1;
        item.Modifiers = values.Take(count).ToArray();
        return 0;
    }

    public static int GetModifiers(Dictionary<string, ObjectData> objects, string name, ref double[] values)
    {
        if (!objects.TryGetValue(name, out var item))
            return 1;
        values = (double[])item.Modifiers.Clone();
        return 0;
    }

    /// <summary>
    /// Adds a load of an existing pattern to an object. With replace, the object's loads of the
    /// same kind and pattern are removed first; without it the new load comes on top of them.
    /// </summary>
    public static int AddLoad(ModelData model, Dictionary<string, ObjectData> objects, string name, LoadData load, bool replace)
    {
        // A load in any coordinate system but Global is refused in this stub. ETABS also takes
        // Local and the coordinate systems defined in the model.
        if (!objects.TryGetValue(name, out var item) || !model.Patterns.ContainsKey(load.Pattern)
            || load.CoordinateSystem != Global)
            return 1;
        if (replace)
            item.Loads.RemoveAll(l => l.Kind == load.Kind && string.Equals(l.Pattern, load.Pattern, StringComparison.OrdinalIgnoreCase));
        item.Loads.Add(load);
        return 0;
    }

    /// <summary>
    /// A temperature load: MyType 1 is a uniform temperature change. The stand-in keeps no joint
    /// pattern, so only a uniform change with an empty joint pattern is taken.
    /// </summary>
    public static int AddTemperatureLoad(ModelData model, Dictionary<string, ObjectData> objects, string name,
        string loadPattern, int myType, double value, string jointPattern, bool replace)
    {
        // ETABS also takes MyType 2 and 3, temperature gradients along local axes 2 and 3, and a
        // named joint pattern. The stub refuses all of these.
        if (myType != 1 || !string.IsNullOrEmpty(jointPattern))
            return 1;
        return AddLoad(model, objects, name,
            new LoadData(LoadKind.Temperature, loadPattern, myType, 0, new[] { value }, Global, false), replace);
    }

    public static int GetLoadTemperature(Dictionary<string, ObjectData> objects, string name, ref int count,
        ref string[] objectNames, ref string[] loadPatterns, ref int[] myTypes, ref double[] values, ref string[] jointPatterns)
    {
        if (!objects.TryGetValue(name, out var item))
            return 1;
        var loads = item.Loads.Where(l => l.Kind == LoadKind.Temperature).ToArray();
        count = loads.Length;
        objectNames = loads.Select(_ => name).ToArray();
        loadPatterns = loads.Select(l => l.Pattern).ToArray();
        myTypes = loads.Select(l => l.MyType).ToArray();
        values = loads.Select(l => l.Values[0]).ToArray();
        jointPatterns = loads.Select(_ => "").ToArray();
        return 0;
    }
}
