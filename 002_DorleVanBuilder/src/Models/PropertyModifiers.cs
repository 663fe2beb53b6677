/*
 * Holds ETABS property modifier factors for one element type, with a switch between default and
 * edited values. The abstract base keeps the element name and the mode, and its Read helper picks
 * which of two values a getter returns. Each derived class keeps, per factor, a read-only default
 * and a backing field for the edited value; the constructor seeds both from the same argument.
 * Every factor getter goes through Read, while every setter writes the backing field whatever the
 * mode, so edits survive a switch to DefaultGoodValues and reappear on switching back.
 */
namespace DorleVan.Builder.Models;

/// <summary>
/// What frame and area modifiers share: the element type they apply to and the mode. In
/// DefaultGoodValues mode each factor reads as its default; in UserDefined mode it reads as the
/// value last set, which starts at the default.
/// </summary>
public abstract class PropertyModifier
{
    /// <summary>
    /// The element name is fixed here and has no setter, so a modifier cannot be moved to another
    /// element type after construction.
    /// </summary>
    protected PropertyModifier(string elementName) => ElementName = elementName;

    public string ElementName { get; }
    /// <summary>
    /// Not set by the constructor, so a new modifier starts in DefaultGoodValues, the enum's first
    /// member, and reports its defaults until it is switched to UserDefined.
    /// </summary>
    public ModifierMode Mode { get; set; }
    public bool IsDefaultMode => Mode == ModifierMode.DefaultGoodValues;
    public bool IsUserDefined => Mode == ModifierMode.UserDefined;

    /// <summary>
    /// Chooses between the edited and the default factor by mode alone. Example: edited 0.35 and
    /// default 0.7 give 0.35 in UserDefined mode and 0.7 in DefaultGoodValues mode.
    /// </summary>
    protected double Read(double userValue, double defaultValue) => IsUserDefined ? userValue : defaultValue;
}

/// <summary>
/// The eight ETABS frame property modifiers of one element type ("Column", "Beam"). The
/// constructor's factors are the default good values.
/// </summary>
public class FramePropertyModifier : PropertyModifier
{
    /// <summary>
    /// Backing fields for the edited factors. In default mode they stay unread, but they are not
    /// cleared.
    /// </summary>
    private double _axialArea, _shearArea2, _shearArea3, _torsionalConstant, _momentOfInertia2, _momentOfInertia3, _mass, _weight;

    /// <summary>
    /// Each argument serves as both the default and the starting edited value. Example: i3 = 0.7
    /// sets DefaultMomentOfInertia3 and the edited factor to 0.7, so switching to UserDefined
    /// before any edit still shows 0.7.
    /// </summary>
    public FramePropertyModifier(string elementName, double axialArea, double shearArea2, double shearArea3,
        double torsionalConstant, double i2, double i3, double mass, double weight) : base(elementName)
    {
        // The chained assignment sets the default property first, then copies the same value into
        // the backing field.
        _axialArea = DefaultAxialArea = axialArea;
        _shearArea2 = DefaultShearArea2 = shearArea2;
        _shearArea3 = DefaultShearArea3 = shearArea3;
        _torsionalConstant = DefaultTorsionalConstant = torsionalConstant;
        _momentOfInertia2 = DefaultMomentOfInertia2 = i2;
        _momentOfInertia3 = DefaultMomentOfInertia3 = i3;
        _mass = DefaultMass = mass;
        _weight = DefaultWeight = weight;
    }

    /// <summary>
    /// The defaults are get-only and keep their constructor values for the life of the object.
    /// </summary>
    public double DefaultAxialArea { get; }
    public double DefaultShearArea2 { get; }
    public double DefaultShearArea3 { get; }
    public double DefaultTorsionalConstant { get; }
    public double DefaultMomentOfInertia2 { get; }
    public double DefaultMomentOfInertia3 { get; }
    public double DefaultMass { get; }
    public double DefaultWeight { get; }

    /// <summary>
    /// The setter stores the value in every mode. A value set while in DefaultGoodValues mode is
    /// not reported until Mode becomes UserDefined.
    /// </summary>
    public double AxialArea { get => Read(_axialArea, DefaultAxialArea); set => _axialArea = value; }
    public double ShearArea2 { get => Read(_shearArea2, DefaultShearArea2); set => _shearArea2 = value; }
    public double ShearArea3 { get => Read(_shearArea3, DefaultShearArea3); set => _shearArea3 = value; }
    public double TorsionalConstant { get => Read(_torsionalConstant, DefaultTorsionalConstant); set => _torsionalConstant = value; }
    public double MomentOfInertia2 { get => Read(_momentOfInertia2, DefaultMomentOfInertia2); set => _momentOfInertia2 = value; }
    public double MomentOfInertia3 { get => Read(_momentOfInertia3, DefaultMomentOfInertia3); set => _momentOfInertia3 = value; }
    public double Mass { get => Read(_mass, DefaultMass); set => _mass = value; }
    public double Weight { get => Read(_weight, DefaultWeight); set => _weight = value; }
}

/// <summary>
/// The ten ETABS area property modifiers of one element type ("Slab - RC", "Slab - PT", "Wall",
/// "Retaining Wall"), in ETABS order. The constructor's factors are the default good values.
/// </summary>
public class AreaPropertyModifier : PropertyModifier
{
    private double _membraneF11, _membraneF22, _membraneF12, _bendingM11, _bendingM22, _bendingM12, _shearV13, _shearV23, _mass, _weight;

    /// <summary>
    /// Follows the same seeding pattern as the frame modifier, with ten factors taken in the
    /// parameter order membrane, bending, shear, mass, weight.
    /// </summary>
    public AreaPropertyModifier(string elementName, double membraneF11, double membraneF22, double membraneF12,
        double bendingM11, double bendingM22, double bendingM12, double shearV13, double shearV23, double mass, double weight) : base(elementName)
    {
        _membraneF11 = DefaultMembraneF11 = membraneF11;
        _membraneF22 = DefaultMembraneF22 = membraneF22;
        _membraneF12 = DefaultMembraneF12 = membraneF12;
        _bendingM11 = DefaultBendingM11 = bendingM11;
        _bendingM22 = DefaultBendingM22 = bendingM22;
        _bendingM12 = DefaultBendingM12 = bendingM12;
        _shearV13 = DefaultShearV13 = shearV13;
        _shearV23 = DefaultShearV23 = shearV23;
        _mass = DefaultMass = mass;
        _weight = DefaultWeight = weight;
    }

    public double DefaultMembraneF11 { get; }
    public double DefaultMembraneF22 { get; }
    public double DefaultMembraneF12 { get; }
    public double DefaultBendingM11 { get; }
    public double DefaultBendingM22 { get; }
    public double DefaultBendingM12 { get; }
    public double DefaultShearV13 { get; }
    public double DefaultShearV23 { get; }
    public double DefaultMass { get; }
    public double DefaultWeight { get; }

    /// <summary>
    /// As with the frame factors, the getters follow the mode and the setters always write the
    /// backing field.
    /// </summary>
    public double MembraneF11 { get => Read(_membraneF11, DefaultMembraneF11); set => _membraneF11 = value; }
    public double MembraneF22 { get => Read(_membraneF22, DefaultMembraneF22); set => _membraneF22 = value; }
    public double MembraneF12 { get => Read(_membraneF12, DefaultMembraneF12); set => _membraneF12 = value; }
    public double BendingM11 { get => Read(_bendingM11, DefaultBendingM11); set => _bendingM11 = value; }
    public double BendingM22 { get => Read(_bendingM22, DefaultBendingM22); set => _bendingM22 = value; }
    public double BendingM12 { get => Read(_bendingM12, DefaultBendingM12); set => _bendingM12 = value; }
    public double ShearV13 { get => Read(_shearV13, DefaultShearV13); set => _shearV13 = value; }
    public double ShearV23 { get => Read(_shearV23, DefaultShearV23); set => _shearV23 = value; }
    public double Mass { get => Read(_mass, DefaultMass); set => _mass = value; }
    public double Weight { get => Read(_weight, DefaultWeight); set => _weight = value; }
}
