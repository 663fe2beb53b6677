// Stand-in for the ETABS API (ETABSv1): frame, area, link and material properties. Defining a
// property under an existing name replaces it, with its rebar and modifiers back at their defaults.
// Every call returns 0 on success and 1 when it is refused.
namespace ETABSv1;

public sealed class cPropFrame
{
    private readonly ModelData model;

    internal cPropFrame(ModelData model) => this.model = model;

    /// <summary>
    /// Only properties of exactly this type are listed, so a type of 0 gives an empty list. ETABS
    /// lists properties of every type when the type is 0 or left out.
    /// </summary>
    public int GetNameList(ref int count, ref string[] names, eFramePropType propertyType)
        => ModelData.NameList(model.FrameProps.Where(p => p.Value.Type == propertyType).Select(p => p.Key),
            ref count, ref names);

    /// <summary>
    /// The color, notes and guid given to SetRectangle are not kept, so this stub always returns 0
    /// and empty strings for them. ETABS returns the values stored with the property.
    /// </summary>
    public int GetRectangle(string name, ref string fileName, ref string material, ref double depth, ref double width,
        ref int color, ref string notes, ref string guid)
    {
        if (!model.FrameProps.TryGetValue(name, out var prop) || prop.Type != eFramePropType.Rectangular)
            return 1;
        (fileName, material, depth, width, color, notes, guid) = ("", prop.Material, prop.Dimensions[0], prop.Dimensions[1], 0, "", "");
        return 0;
    }

    /// <summary>depth is along local axis 3, width along local axis 2.</summary>
    public int SetRectangle(string name, string material, double depth, double width, int color, string notes, string guid)
    {
        if (string.IsNullOrEmpty(name) || depth <= 0 || width <= 0)
            return 1;
        model.FrameProps[name] = new FramePropData(eFramePropType.Rectangular, material, new[] { depth, width });
        return 0;
    }

    public int SetCircle(string name, string material, double diameter, int color, string notes, string guid)
    {
        if (string.IsNullOrEmpty(name) || diameter <= 0)
            return 1;
        model.FrameProps[name] = new FramePropData(eFramePropType.Circle, material, new[] { diameter });
        return 0;
    }

    public int SetRebarColumn(string name, string longitudinalMaterial, string confinementMaterial, int pattern,
        int confinementType, double cover, int circularBars, int barsR3, int barsR2, string barSize, string tieSize,
        double tieSpacing, int tiesAlong2, int tiesAlong3, bool toBeDesigned)
    {
        if (!model.FrameProps.TryGetValue(name, out var property))
            return 1;
        property.ColumnRebar = new ColumnRebarData(longitudinalMaterial, confinementMaterial, pattern, confinementType,
            cover, circularBars, barsR3, barsR2, barSize, tieSize, tieSpacing, tiesAlong2, tiesAlong3, toBeDesigned);
        property.BeamRebar = null;
        return 0;
    }

    public int SetRebarBeam(string name, string longitudinalMaterial, string confinementMaterial, double coverTop,
        double coverBottom, double topLeftArea, double topRightArea, double bottomLeftArea, double bottomRightArea)
    {
        if (!model.FrameProps.TryGetValue(name, out var property))
            return 1;
        property.BeamRebar = new BeamRebarData(longitudinalMaterial, confinementMaterial, coverTop, coverBottom,
            topLeftArea, topRightArea, bottomLeftArea, bottomRightArea);
        property.ColumnRebar = null;
        return 0;
    }

    public int SetModifiers(string name, ref double[] values)
    {
        if (values == null || values.Length < 8 || !model.FrameProps.TryGetValue(name, out var property))
            return 1;
        property.Modifiers = values.Take(8).ToArray();
        return 0;
    }
}

public sealed class cPropArea
{
    private readonly ModelData model;

    internal cPropArea(ModelData model) => this.model = model;

    /// <summary>
    /// Type 0 lists every area property and type 1 the shell properties; every wall and slab
    /// property is a shell, so both list them all.
    /// </summary>
    public int GetNameList(ref int count, ref string[] names, int propertyType)
        => ModelData.NameList(propertyType is 0 or 1 ? model.AreaProps.Keys : Enumerable.Empty<string>(),
            ref count, ref names);

    public int SetWall(string name, eWallPropType wallType, eShellType shellType, string material, double thickness,
        int color, string notes, string guid)
        => Set(name, new AreaPropData(wallType, null, shellType, material, thickness));

    public int SetSlab(string name, eSlabType slabType, eShellType shellType, string material, double thickness,
        int color, string notes, string guid)
        => Set(name, new AreaPropData(null, slabType, shellType, material, thickness));

    public int SetModifiers(string name, ref double[] values)
    {
        if (values == null || values.Length < 10 || !model.AreaProps.TryGetValue(name, out var property))
            return 1;
        property.Modifiers = values.Take(10).ToArray();
        return 0;
    }

    private int Set(string name, AreaPropData property)
    {
        if (string.IsNullOrEmpty(name) || property.Thickness <= 0)
            return 1;
        model.AreaProps[name] = property;
        return 0;
    }
}

public sealed class cPropLink
{
    private readonly ModelData model;

    internal cPropLink(ModelData model) => this.model = model;

    /// <summary>Six entries per array, one per degree of freedom U1, U2, U3, R1, R2, R3.</summary>
    public int SetLinear(string name, ref bool[] dof, ref bool[] isFixed, ref double[] stiffness, ref double[] damping,
        double distanceJ2, double distanceJ3, bool stiffnessCoupled, bool dampingCoupled, string notes, string guid)
    {
        if (string.IsNullOrEmpty(name) || dof?.Length != 6 || isFixed?.Length != 6 || stiffness?.Length != 6
            || damping?.Length != 6)
            return 1;
        model.LinkProps[name] = new LinkPropData
        {
            Dof = (bool[])dof.Clone(),
            Fixed = (bool[])isFixed.Clone(),
            Stiffness = (double[])stiffness.Clone(),
            Damping = (double[])damping.Clone(),
            DistanceJ2 = distanceJ2,
            DistanceJ3 = distanceJ3,
            StiffnessCoupled = stiffnessCoupled,
            DampingCoupled = dampingCoupled,
            Notes = notes,
            Guid = guid,
        };
        return 0;
    }

    public int GetLinear(string name, ref bool[] dof, ref bool[] isFixed, ref double[] stiffness, ref double[] damping,
        ref double distanceJ2, ref double distanceJ3, ref bool stiffnessCoupled, ref bool dampingCoupled,
        ref string notes, ref string guid)
    {
        if (!model.LinkProps.TryGetValue(name, out var property))
            return 1;
        dof = (bool[])property.Dof.Clone();
        isFixed = (bool[])property.Fixed.Clone();
        stiffness = (double[])property.Stiffness.Clone();
        damping = (double[])property.Damping.Clone();
        (distanceJ2, distanceJ3) = (property.DistanceJ2, property.DistanceJ3);
        (stiffnessCoupled, dampingCoupled) = (property.StiffnessCoupled, property.DampingCoupled);
        (notes, guid) = (property.Notes, property.Guid);
        return 0;
    }

    public int SetWeightAndMass(string name, double weight, double mass, double inertia1, double inertia2, double inertia3)
    {
        if (!model.LinkProps.TryGetValue(name, out var property))
            return 1;
        (property.Weight, property.Mass) = (weight, mass);
        property.RotationalInertia = new[] { inertia1, inertia2, inertia3 };
        return 0;
    }
}

public sealed class cPropMaterial
{
    private readonly ModelData model;

    internal cPropMaterial(ModelData model) => this.model = model;

    /// <summary>
    /// Only materials of exactly this type are listed, so 0 gives an empty list. ETABS lists
    /// materials of every type when the type is 0 or left out.
    /// </summary>
    public int GetNameList(ref int count, ref string[] names, eMatType materialType)
        => ModelData.NameList(model.Materials.Where(m => m.Value.Type == materialType).Select(m => m.Key), ref count, ref names);

    /// <summary>Defines a material of the type, or redefines one of that name with no properties.</summary>
    public int SetMaterial(string name, eMatType materialType, int color, string notes, string guid)
    {
        if (string.IsNullOrEmpty(name))
            return 1;
        model.Materials[name] = new MaterialData(materialType);
        return 0;
    }

    public int SetMPIsotropic(string name, double e, double u, double a, double temp)
        => Set(name, m => e > 0, m => (m.E, m.U, m.A) = (e, u, a));

    /// <summary>Option 1 gives the weight per unit volume (the only option the stand-in keeps).</summary>
    public int SetWeightAndMass(string name, int option, double value)
        => Set(name, m => option == 1 && value >= 0, m => m.WeightPerVolume = value);

    public int SetOConcrete_1(string name, double fc, bool isLightweight, double fcsFactor, int ssType, int ssHysType,
        double strainAtFc, double strainUltimate, double finalSlope, double frictionAngle, double dilatationalAngle,
        double temp)
        => Set(name, m => m.Type == eMatType.Concrete && fc > 0, m => m.Fc = fc);

    /// <summary>
    /// Only fy and fu are kept. The expected strengths and the stress-strain settings are ignored,
    /// whereas ETABS stores them with the material.
    /// </summary>
    public int SetORebar_1(string name, double fy, double fu, double eFy, double eFu, int ssType, int ssHysType,
        double strainAtHardening, double strainUltimate, double finalSlope, bool useCaltransSSDefaults, double temp)
        => Set(name, m => m.Type == eMatType.Rebar && fy > 0, m => (m.Fy, m.Fu) = (fy, fu));

    /// <summary>
    /// As with rebar, only fy and fu are kept. eFy, eFu and the stress-strain arguments are
    /// dropped, unlike in ETABS, which stores them.
    /// </summary>
    public int SetOSteel_1(string name, double fy, double fu, double eFy, double eFu, int ssType, int ssHysType,
        double strainAtHardening, double strainAtMaxStress, double strainAtRupture, double finalSlope, double temp)
        => Set(name, m => m.Type == eMatType.Steel && fy > 0, m => (m.Fy, m.Fu) = (fy, fu));

    /// <summary>Sets properties of an existing material; refused when it is missing or the values do not fit it.</summary>
    private int Set(string name, Func<MaterialData, bool> accepts, Action<MaterialData> apply)
    {
        if (!model.Materials.TryGetValue(name, out var material) || !accepts(material))
            return 1;
        apply(material);
        return 0;
    }
}
