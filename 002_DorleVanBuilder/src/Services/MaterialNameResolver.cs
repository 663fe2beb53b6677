/*
 * Looks up the concrete material name set for each structural element kind, and the RevitName
 * paired with a concrete grade. Each method takes the first list entry whose key matches exactly,
 * using case-sensitive string equality. It returns an empty string when the list is null, nothing
 * matches or the matched name is null.
 */
using System.Collections.Generic;
using System.Linq;
using DorleVan.Builder.Models;

namespace DorleVan.Builder.Services;

public static class MaterialNameResolver
{
  public static string GetSlabConcreteMaterialName(IReadOnlyList<ElementTypeMaterialSettings>? a, SlabStructuralType b)
  {
    // PT slabs look up one resolved element-type key and every other slab type another, so both
    // share one settings list.
    string type = b == SlabStructuralType.PT ? StringLookup.Resolve(ConstantTables.Block16_45.Data16_45, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) : StringLookup.Resolve(ConstantTables.Block16_44.Data16_44, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
    string result = a?.FirstOrDefault(e => e.ElementType == type)?.ConcreteMaterialName;
    // A null list, no matching ElementType or a null ConcreteMaterialName all reach this default.
    if(result == null)
    {
      result = string.Empty;
    }
    return result;
  }

  public static string GetWallConcreteMaterialName(IReadOnlyList<ElementTypeMaterialSettings>? a, WallDrawingType b)
  {
    // Core walls use one resolved key and all other wall drawing types use the second.
    string type = b == WallDrawingType.CoreWall ? StringLookup.Resolve(ConstantTables.Block16_47.Data16_47, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01) : StringLookup.Resolve(ConstantTables.Block16_46.Data16_46, ConstantTables.Block8_02.Data8_02, ConstantTables.Block8_01.Data8_01);
    string result = a?.FirstOrDefault(e => e.ElementType == type)?.ConcreteMaterialName;
    if(result == null)
    {
      result = string.Empty;
    }
    return result;
  }

  public static string GetColumnConcreteMaterialName(IReadOnlyList<ElementTypeMaterialSettings>? a)
  {
    // Columns and beams use fixed literal keys rather than resolved ones.
    string result = a?.FirstOrDefault(e => e.ElementType == "Column")?.ConcreteMaterialName;
    if(result == null)
    {
      result = string.Empty;
    }
    return result;
  }

  public static string GetBeamConcreteMaterialName(IReadOnlyList<ElementTypeMaterialSettings>? a)
  {
    string result = a?.FirstOrDefault(e => e.ElementType == "Beam")?.ConcreteMaterialName;
    if(result == null)
    {
      result = string.Empty;
    }
    return result;
  }

  public static string GetRevitMaterialName(IReadOnlyList<ConcreteMaterial>? a, string b)
  {
    string grade = b;
    // The grade must equal DorleVanName exactly; the first matching material wins.
    string result = a?.FirstOrDefault(c => c.DorleVanName == grade)?.RevitName;
    // Callers get an empty string, never null, for an unknown grade.
    if(result == null)
    {
      result = string.Empty;
    }
    return result;
  }
}
