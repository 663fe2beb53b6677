/*
 * Immutable positional records carry concrete, rebar and steel material properties, each under
 * three names, plus an element-to-material mapping that refers to materials only by name strings.
 */
namespace DorleVan.Builder.Models
{
    public record ConcreteMaterialDto(
        string DorleVanName,
        string RevitName,
        string EtabsName,
        double Fc,
        double ElasticModulus,
        double PoissonRatio,
        double UnitWeight,
        double ThermalCoeff);
        
    /// <summary>
    /// Unlike the concrete and steel records, this one carries no Poisson ratio.
    /// </summary>
    public record RebarMaterialDto(
        string DorleVanName,
        string RevitName,
        string EtabsName,
        double Fy,
        double Fu,
        double ElasticModulus,
        double UnitWeight,
        double ThermalCoeff);
        
    public record SteelMaterialDto(
        string DorleVanName,
        string RevitName,
        string EtabsName,
        double Fy,
        double Fu,
        double ElasticModulus,
        double PoissonRatio,
        double UnitWeight,
        double ThermalCoeff);
        
    /// <summary>
    /// Has two rebar name slots, and nothing here checks that a name matches a defined material.
    /// </summary>
    public record ElementMaterialDto(
        string ElementType,
        string ConcreteMaterialName,
        string Rebar1MaterialName,
        string Rebar2MaterialName,
        string SteelMaterialName);
}
