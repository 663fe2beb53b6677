using DorleVan.Builder.Models;

namespace DorleVan.Builder.Services;

public static partial class EtabsExporter
{
    /// <summary>The first of the names that is not blank, else "".</summary>
    private static string FirstNonBlank(params string?[] names)
        => names.FirstOrDefault(n => !string.IsNullOrWhiteSpace(n)) ?? "";

    /// <summary>
    /// The export's model while it is collected: the stories above the base, the joints (one per
    /// position, numbered from 1 in the order they are first used) and the frame, circular and area
    /// sections (one per name, the first definition kept), with the modifier lookups the section
    /// sheets use.
    /// </summary>
    private sealed class EtabsModel
    {
        /// <summary>Joint positions are rounded to this many decimals (metres); joints that then agree are one.</summary>
        private const int CoordinateDecimals = 6;

        public PropertyModifierSettings? modifiers;
        public List<BuilderLevel> storyLevels = new();
        public List<EtabsPt> ptList = new();
        public Dictionary<(double X, double Y, double Z), int> ptDict = new();
        public int nextPtId = 1;
        public List<FrameSec> frameSecs = new();
        public HashSet<string> frameSecSet = new(StringComparer.OrdinalIgnoreCase);
        public List<CircSec> circSecs = new();
        public HashSet<string> circSecSet = new(StringComparer.OrdinalIgnoreCase);
        public List<AreaSec> areaSecs = new();
        public HashSet<string> areaSecSet = new(StringComparer.OrdinalIgnoreCase);

        /// <summary>The id of the joint at this position, added under the story when it is new.</summary>
        public int GetOrAddPoint(string story, double x, double y, double z)
        {
            var key = (Math.Round(x, CoordinateDecimals), Math.Round(y, CoordinateDecimals), Math.Round(z, CoordinateDecimals));
            if (ptDict.TryGetValue(key, out int id))
                return id;
            id = nextPtId++;
            ptDict[key] = id;
            ptList.Add(new EtabsPt(id, story, x, y, z));
            return id;
        }

        public string AddFrameSection(string name, double depthM, double widthM, string designType, string material)
        {
            if (frameSecSet.Add(name))
                frameSecs.Add(new FrameSec(name, material, depthM, widthM, designType));
            return name;
        }

        public string AddCircularSection(string name, double diameterMm, string material)
        {
            if (circSecSet.Add(name))
                circSecs.Add(new CircSec(name, material, diameterMm));
            return name;
        }

        public string AddAreaSection(string name, string sectionType, double thicknessM, string material)
        {
            if (areaSecSet.Add(name))
                areaSecs.Add(new AreaSec(name, sectionType, material, thicknessM));
            return name;
        }

        /// <summary>
        /// The stories an opening is cut on: those between its bottom and top level (either order)
        /// when both name a story, else its own level's story. The base level is no story.
        /// </summary>
        public IEnumerable<BuilderLevel> GetStoryRange(SlabOpening opening)
        {
            var bottom = FindStory(opening.BottomLevelName);
            var top = FindStory(opening.TopLevelName);
            if (bottom is null || top is null)
                return storyLevels.Where(l => string.Equals(l.Name, opening.LevelName, StringComparison.OrdinalIgnoreCase)).Take(1);
            double low = Math.Min(bottom.Elevation, top.Elevation), high = Math.Max(bottom.Elevation, top.Elevation);
            return storyLevels.Where(l => l.Elevation >= low - 1e-6 && l.Elevation <= high + 1e-6);
        }

        /// <summary>The eight frame modifiers for sections of this design type: the column ones for column types, else the beam ones.</summary>
        public double[]? GetFrameModifierValues(string designType)
        {
            bool column = designType == "ConcCol" || designType == DelegateCache.ColumnDesignType;
            var modifier = modifiers?.FrameModifiers.FirstOrDefault(column ? DelegateCache.Instance.IsColumnModifier2 : DelegateCache.Instance.IsBeamModifier2);
            return modifier is null ? null : FramePropertyValues(modifier);
        }

        /// <summary>The ten area modifiers for the section's element type, or null when there are none.</summary>
        public double[]? GetAreaModifierValues(string sectionName)
        {
            var section = areaSecs.FirstOrDefault(s => string.Equals(s.Name, sectionName, StringComparison.OrdinalIgnoreCase));
            string? elementType = section is null ? null : DelegateCache.ModifierElementType(section.SecType);
            var modifier = elementType is null ? null
                : modifiers?.AreaModifiers.FirstOrDefault(m => string.Equals(m.ElementName, elementType, StringComparison.OrdinalIgnoreCase));
            return modifier is null ? null : AreaPropertyValues(modifier);
        }

        /// <summary>All ten area modifiers of the section's element type for the per-object sheet; ten 1s when it has none.</summary>
        public double[] GetAreaModifierFull(string sectionName)
            => GetAreaModifierValues(sectionName) ?? Enumerable.Repeat(1.0, 10).ToArray();

        private BuilderLevel? FindStory(string name) => string.IsNullOrWhiteSpace(name) ? null
            : storyLevels.FirstOrDefault(l => string.Equals(l.Name, name, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// The filters the export applies to its collections. A section's kind is told by the design
    /// or section type the export gave it; the sheet for slabs takes every area section that is
    /// not a wall ("except wall").
    /// </summary>
    private sealed class DelegateCache
    {
        public static readonly DelegateCache Instance = new();

        internal static readonly string ColumnDesignType = StringLookup.Resolve(ConstantTables.DataBlock02.Bytes02, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
        private static readonly string BeamDesignType = StringLookup.Resolve(ConstantTables.DataBlock13.Bytes13, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
        private static readonly string ShearWallType = StringLookup.Resolve(ConstantTables.DataBlock47.Bytes47, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
        private static readonly string CoreWallType = StringLookup.Resolve(ConstantTables.DataBlock49.Bytes49, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
        private static readonly string RetainingWallType = StringLookup.Resolve(ConstantTables.DataBlock59.Bytes59, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
        private static readonly string PtSlabType = StringLookup.Resolve(ConstantTables.DataBlock20.Bytes20, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
        private static readonly string RcSlabType = StringLookup.Resolve(ConstantTables.DataBlock22.Bytes22, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);

        public bool HasPositiveTotalSdl2(SlabLoadEntry entry) => entry.TotalSdl > 0;
        public bool IsColumnSection2(FrameSec section) => section.DesignType == ColumnDesignType;
        public bool IsBeamSection2(FrameSec section) => section.DesignType == BeamDesignType;
        public bool IsWallSection2(AreaSec section) => section.SecType == ShearWallType || section.SecType == CoreWallType || section.SecType == RetainingWallType;
        public bool IsSlabSection2(AreaSec section) => !IsWallSection2(section);
        public bool IsColumnModifier2(FramePropertyModifier modifier) => string.Equals(modifier.ElementName, "Column", StringComparison.OrdinalIgnoreCase);
        public bool IsBeamModifier2(FramePropertyModifier modifier) => string.Equals(modifier.ElementName, "Beam", StringComparison.OrdinalIgnoreCase);

        /// <summary>The area modifier element type ("Wall", "Retaining Wall", "Slab - RC", "Slab - PT") of a section type; null for a raft.</summary>
        internal static string? ModifierElementType(string sectionType)
            => sectionType == ShearWallType || sectionType == CoreWallType ? "Wall"
                : sectionType == RetainingWallType ? "Retaining Wall"
                : sectionType == RcSlabType ? "Slab - RC"
                : sectionType == PtSlabType ? "Slab - PT"
                : null;
    }
}
