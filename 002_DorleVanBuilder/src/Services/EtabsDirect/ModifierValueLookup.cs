/*
 * Looks up property modifiers for an element by name and returns them as a new double array: eight
 * values for frames and ten for areas. When settings are null or no entry matches, a copy of the
 * all-ones defaults is returned, so callers can change the result without altering the shared
 * defaults.
 */
using System;
using System.Linq;

namespace DorleVan.Builder.Services.EtabsDirect
{
    internal static class ModifierValueLookup
    {
        internal static double[] GetFrameModifierValues(DorleVan.Builder.Models.PropertyModifierSettings settings, string elementName)
        {
            string name = elementName;
            if (settings is null) return DefaultFrameModifiers.ToArray();
            // Names match without regard to case; when entries repeat a name, the first in list
            // order wins.
            var FirstOrDefault = settings.FrameModifiers.FirstOrDefault(f => string.Equals(f.ElementName, name, StringComparison.OrdinalIgnoreCase));
            if (FirstOrDefault is null) return DefaultFrameModifiers.ToArray();
            // Index order is fixed: axial area, shear areas 2 and 3, torsion, inertias 2 and 3,
            // mass, weight. Each field is cast to double.
            return new[]
            {
                (double)FirstOrDefault.AxialArea,
                (double)FirstOrDefault.ShearArea2,
                (double)FirstOrDefault.ShearArea3,
                (double)FirstOrDefault.TorsionalConstant,
                (double)FirstOrDefault.MomentOfInertia2,
                (double)FirstOrDefault.MomentOfInertia3,
                (double)FirstOrDefault.Mass,
                (double)FirstOrDefault.Weight
            };
        }

        internal static double[] GetAreaModifierValues(DorleVan.Builder.Models.PropertyModifierSettings settings, string elementName)
        {
            string name = elementName;
            if (settings is null) return DefaultAreaModifiers.ToArray();
            // Matching works as for frames: case-insensitive, first entry wins.
            var FirstOrDefault = settings.AreaModifiers.FirstOrDefault(f => string.Equals(f.ElementName, name, StringComparison.OrdinalIgnoreCase));
            if (FirstOrDefault is null) return DefaultAreaModifiers.ToArray();
            // Ten values in fixed order: membrane F11, F22 and F12, bending M11, M22 and M12,
            // shear V13 and V23, mass, weight.
            return new[]
            {
                (double)FirstOrDefault.MembraneF11,
                (double)FirstOrDefault.MembraneF22,
                (double)FirstOrDefault.MembraneF12,
                (double)FirstOrDefault.BendingM11,
                (double)FirstOrDefault.BendingM22,
                (double)FirstOrDefault.BendingM12,
                (double)FirstOrDefault.ShearV13,
                (double)FirstOrDefault.ShearV23,
                (double)FirstOrDefault.Mass,
                (double)FirstOrDefault.Weight
            };
        }

        /// <summary>
        /// These are shared templates and are never returned directly; the lookups hand out ToArray
        /// copies.
        /// </summary>
        private static readonly double[] DefaultFrameModifiers = new double[] { 1.0, 1.0, 1.0, 1.0, 1.0, 1.0, 1.0, 1.0 };
        private static readonly double[] DefaultAreaModifiers = new double[] { 1.0, 1.0, 1.0, 1.0, 1.0, 1.0, 1.0, 1.0, 1.0, 1.0 };
    }
}
