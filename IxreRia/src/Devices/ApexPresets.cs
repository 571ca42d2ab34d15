/*
 * Supplies a fixed palette of twelve single-color ApexLayer presets. A single static method builds
 * the list fresh on every call, so there is no shared state and no call order to respect. Each
 * entry gives all five zones the same named System.Drawing color at intensity 100, with per-zone
 * illumination turned off, so the presets differ only in that color.
 */
using System.Collections.Generic;

namespace IxreRia.Devices
{
    /// <summary>
    /// Has no fields or instance members, so callers use the static method without creating an
    /// instance.
    /// </summary>
    public class ApexPresets
    {
        /// <summary>
        /// Builds the list from scratch on each call, so the list and every ApexLayer in it are new
        /// objects. A caller can edit or reorder what it gets without changing what the next caller
        /// receives. Entries keep their written order, so index 0 is Violet and index 11 is
        /// SandyBrown. Inserting or moving an entry shifts the index of every entry after it.
        /// </summary>
        public static List<ApexLayer> GetPresets()
        {
            // Every entry follows the same pattern: IlluminationIntensity 100,
            // IsIlluminationPerZone false, and Z1 through Z5 each set to one shared color at
            // intensity 100. A new preset that keeps this shape must put the same color in all
            // five zone color properties. Setting only some of them would make it the first entry
            // whose zones differ.
            List<ApexLayer> presets = new List<ApexLayer>() 
            {
                new ApexLayer() { IlluminationIntensity = 100, IsIlluminationPerZone = false, Z1Color = System.Drawing.Color.Violet, Z1Intensity = 100, Z2Color = System.Drawing.Color.Violet, Z2Intensity = 100, Z3Color = System.Drawing.Color.Violet, Z3Intensity = 100, Z4Color = System.Drawing.Color.Violet, Z4Intensity = 100, Z5Color = System.Drawing.Color.Violet, Z5Intensity = 100 },
                new ApexLayer() { IlluminationIntensity = 100, IsIlluminationPerZone = false, Z1Color = System.Drawing.Color.Tomato, Z1Intensity = 100, Z2Color = System.Drawing.Color.Tomato, Z2Intensity = 100, Z3Color = System.Drawing.Color.Tomato, Z3Intensity = 100, Z4Color = System.Drawing.Color.Tomato, Z4Intensity = 100, Z5Color = System.Drawing.Color.Tomato, Z5Intensity = 100 },
                new ApexLayer() { IlluminationIntensity = 100, IsIlluminationPerZone = false, Z1Color = System.Drawing.Color.Magenta, Z1Intensity = 100, Z2Color = System.Drawing.Color.Magenta, Z2Intensity = 100, Z3Color = System.Drawing.Color.Magenta, Z3Intensity = 100, Z4Color = System.Drawing.Color.Magenta, Z4Intensity = 100, Z5Color = System.Drawing.Color.Magenta, Z5Intensity = 100 },
                new ApexLayer() { IlluminationIntensity = 100, IsIlluminationPerZone = false, Z1Color = System.Drawing.Color.DarkSalmon, Z1Intensity = 100, Z2Color = System.Drawing.Color.DarkSalmon, Z2Intensity = 100, Z3Color = System.Drawing.Color.DarkSalmon, Z3Intensity = 100, Z4Color = System.Drawing.Color.DarkSalmon, Z4Intensity = 100, Z5Color = System.Drawing.Color.DarkSalmon, Z5Intensity = 100 },
                new ApexLayer() { IlluminationIntensity = 100, IsIlluminationPerZone = false, Z1Color = System.Drawing.Color.Aqua, Z1Intensity = 100, Z2Color = System.Drawing.Color.Aqua, Z2Intensity = 100, Z3Color = System.Drawing.Color.Aqua, Z3Intensity = 100, Z4Color = System.Drawing.Color.Aqua, Z4Intensity = 100, Z5Color = System.Drawing.Color.Aqua, Z5Intensity = 100 },
                new ApexLayer() { IlluminationIntensity = 100, IsIlluminationPerZone = false, Z1Color = System.Drawing.Color.CornflowerBlue, Z1Intensity = 100, Z2Color = System.Drawing.Color.CornflowerBlue, Z2Intensity = 100, Z3Color = System.Drawing.Color.CornflowerBlue, Z3Intensity = 100, Z4Color = System.Drawing.Color.CornflowerBlue, Z4Intensity = 100, Z5Color = System.Drawing.Color.CornflowerBlue, Z5Intensity = 100 },
                new ApexLayer() { IlluminationIntensity = 100, IsIlluminationPerZone = false, Z1Color = System.Drawing.Color.Turquoise, Z1Intensity = 100, Z2Color = System.Drawing.Color.Turquoise, Z2Intensity = 100, Z3Color = System.Drawing.Color.Turquoise, Z3Intensity = 100, Z4Color = System.Drawing.Color.Turquoise, Z4Intensity = 100, Z5Color = System.Drawing.Color.Turquoise, Z5Intensity = 100 },
                new ApexLayer() { IlluminationIntensity = 100, IsIlluminationPerZone = false, Z1Color = System.Drawing.Color.SteelBlue, Z1Intensity = 100, Z2Color = System.Drawing.Color.SteelBlue, Z2Intensity = 100, Z3Color = System.Drawing.Color.SteelBlue, Z3Intensity = 100, Z4Color = System.Drawing.Color.SteelBlue, Z4Intensity = 100, Z5Color = System.Drawing.Color.SteelBlue, Z5Intensity = 100 },
                new ApexLayer() { IlluminationIntensity = 100, IsIlluminationPerZone = false, Z1Color = System.Drawing.Color.DarkOrange, Z1Intensity = 100, Z2Color = System.Drawing.Color.DarkOrange, Z2Intensity = 100, Z3Color = System.Drawing.Color.DarkOrange, Z3Intensity = 100, Z4Color = System.Drawing.Color.DarkOrange, Z4Intensity = 100, Z5Color = System.Drawing.Color.DarkOrange, Z5Intensity = 100 },
                new ApexLayer() { IlluminationIntensity = 100, IsIlluminationPerZone = false, Z1Color = System.Drawing.Color.Goldenrod, Z1Intensity = 100, Z2Color = System.Drawing.Color.Goldenrod, Z2Intensity = 100, Z3Color = System.Drawing.Color.Goldenrod, Z3Intensity = 100, Z4Color = System.Drawing.Color.Goldenrod, Z4Intensity = 100, Z5Color = System.Drawing.Color.Goldenrod, Z5Intensity = 100 },
                new ApexLayer() { IlluminationIntensity = 100, IsIlluminationPerZone = false, Z1Color = System.Drawing.Color.Gold, Z1Intensity = 100, Z2Color = System.Drawing.Color.Gold, Z2Intensity = 100, Z3Color = System.Drawing.Color.Gold, Z3Intensity = 100, Z4Color = System.Drawing.Color.Gold, Z4Intensity = 100, Z5Color = System.Drawing.Color.Gold, Z5Intensity = 100 },
                new ApexLayer() { IlluminationIntensity = 100, IsIlluminationPerZone = false, Z1Color = System.Drawing.Color.SandyBrown, Z1Intensity = 100, Z2Color = System.Drawing.Color.SandyBrown, Z2Intensity = 100, Z3Color = System.Drawing.Color.SandyBrown, Z3Intensity = 100, Z4Color = System.Drawing.Color.SandyBrown, Z4Intensity = 100, Z5Color = System.Drawing.Color.SandyBrown, Z5Intensity = 100 }
            };
            // Always returns the same twelve entries, because nothing in the method depends on
            // input or state, and it has no path that returns null or an empty list.
            return presets;
        }
    }
}
