/*
 * Supplies a palette of twelve lighting layers, each painting all three zones in one named
 * System.Drawing color; every call builds a new list, so callers may change entries freely. When a
 * layer's mode is Normal, Breathing or Wave, MSIGT70Detector packs zone colors as R | G<<8 |
 * B<<16, so Gold (255, 215, 0) becomes 55,295.
 */
using System.Collections.Generic;
using System.Drawing;
using IxreRia.BLManager.Entities;
using DriverCommunication;

namespace IxreRia.Devices
{
    public class MSIGT70Presets
    {
        public static List<MSIGT70Layer> GetPresets()
        {
            // Only the three zone colors are set; every other MSIGT70Layer property keeps whatever
            // its constructor gives it.
            List<MSIGT70Layer> ret = new List<MSIGT70Layer>()
            {
                new MSIGT70Layer() { Z1Color = Color.Violet, Z2Color = Color.Violet, Z3Color = Color.Violet },
                new MSIGT70Layer() { Z1Color = Color.Tomato, Z2Color = Color.Tomato, Z3Color = Color.Tomato },
                new MSIGT70Layer() { Z1Color = Color.Magenta, Z2Color = Color.Magenta, Z3Color = Color.Magenta },
                new MSIGT70Layer() { Z1Color = Color.DarkSalmon, Z2Color = Color.DarkSalmon, Z3Color = Color.DarkSalmon },
                new MSIGT70Layer() { Z1Color = Color.Aqua, Z2Color = Color.Aqua, Z3Color = Color.Aqua },
                new MSIGT70Layer() { Z1Color = Color.CornflowerBlue, Z2Color = Color.CornflowerBlue, Z3Color = Color.CornflowerBlue },
                new MSIGT70Layer() { Z1Color = Color.Turquoise, Z2Color = Color.Turquoise, Z3Color = Color.Turquoise },
                new MSIGT70Layer() { Z1Color = Color.SteelBlue, Z2Color = Color.SteelBlue, Z3Color = Color.SteelBlue },
                new MSIGT70Layer() { Z1Color = Color.DarkOrange, Z2Color = Color.DarkOrange, Z3Color = Color.DarkOrange },
                new MSIGT70Layer() { Z1Color = Color.Goldenrod, Z2Color = Color.Goldenrod, Z3Color = Color.Goldenrod },
                new MSIGT70Layer() { Z1Color = Color.Gold, Z2Color = Color.Gold, Z3Color = Color.Gold },
                new MSIGT70Layer() { Z1Color = Color.SandyBrown, Z2Color = Color.SandyBrown, Z3Color = Color.SandyBrown }
            };

            return ret;
        }
    }
}
