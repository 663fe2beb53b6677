namespace DorleVan.Builder.Services.EtabsDirect;

/// <summary>
/// Unit factors derived from the active ETABS unit system.
/// LengthCoordFactor converts model metres -> ETABS current length unit.
/// </summary>
internal readonly struct UnitSystem {
    public double LengthCoordFactor { get; init; }  // model m  -> ETABS coordinate length unit
    public double LengthDimFactor { get; init; }  // model m  -> ETABS dimension length unit
    public double StressFactor { get; init; }  // model kPa -> ETABS pressure/stress unit
    public double UnitWeightFactor { get; init; }  // model kN/m³ -> ETABS unit weight
    public string UnitLabel { get; init; }  // human-readable label

    public static bool TryGetUnitSystem(int code, out UnitSystem factors) {
        switch (code) {
            case 5:
                factors = new UnitSystem {
                    LengthCoordFactor = 1000.0,
                    LengthDimFactor = 1.0,
                    StressFactor = 1.0 / 1000.0,
                    UnitWeightFactor = 1.0 / 1e9,
                    UnitLabel = "kN/m°C"
                };
                return true;
            case 6:
                factors = new UnitSystem {
                    LengthCoordFactor = 1.0,
                    LengthDimFactor = 1.0 / 1000.0,
                    StressFactor = 1000.0,
                    UnitWeightFactor = 1.0,
                    UnitLabel = "kip/ft°F"
                };
                return true;
            case 9:
                factors = new UnitSystem {
                    LengthCoordFactor = 1000.0,
                    LengthDimFactor = 1.0,
                    StressFactor = 1.0,
                    UnitWeightFactor = 1e-6,
                    UnitLabel = "N/mm°C"
                };
                return true;
            case 10:
                factors = new UnitSystem {
                    LengthCoordFactor = 1.0,
                    LengthDimFactor = 0.001,
                    StressFactor = 1e6,
                    UnitWeightFactor = 1000.0,
                    UnitLabel = "kgf/mm°C"
                };
                return true;
            default:
                factors = default;
                return false;
        }
    }
}
