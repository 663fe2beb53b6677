using Autodesk.Revit.DB;

namespace DorleVan;

/// <summary>The length unit a Builder project is written in, by its project's Units.</summary>
public static class BuilderUnits
{
    /// <summary>Metres for "m", centimetres for "cm", else millimetres (Builder's default).</summary>
    public static ForgeTypeId Of(BuilderImportData data)
    {
        string units = (data.Project?.Units ?? data.Units ?? string.Empty).Trim().ToLowerInvariant();
        return units == "m" ? UnitTypeId.Meters : units == "cm" ? UnitTypeId.Centimeters : UnitTypeId.Millimeters;
    }

    public static double ToFeet(double value, ForgeTypeId unit) => UnitUtils.ConvertToInternalUnits(value, unit);
}
