using System;
using System.Collections.Generic;
using ISSPlugin;
using DriverCommunication;

namespace IxreRia.Devices
{
    /// <summary>
    /// GT70 keyboard lighting detector.
    /// </summary>
    public class MSIGT70Detector : ISSDetector
    {
        /// <summary>
        /// Static class initializer. This is used by the SSEngine to instantiate an instance of the custom detector.
        /// </summary>
        public static MSIGT70Detector CreateInstance()
        {
            return new MSIGT70Detector();
        }

        /// <summary>
        /// Initializes the current detector.
        /// </summary>
        /// <param name="isInGameMode">Whether or not to be in Game Mode (off = preview mode, on = active gameplay mode).</param>
        public void Initialize(Dictionary<Object, int> triggers2ActionIDs, OnStatisticsEvent onStatisticsCallback, OnActionEvent onActionCallback, object settings, Boolean isInGameMode)
        {
            // A null or wrong-typed settings object falls back to the defaults, so all four layers
            // still get sent.
            MSIGT70Settings gt70Settings = settings as MSIGT70Settings;

            if (gt70Settings == null)
            {
                gt70Settings = new MSIGT70Settings();
            }

            Dictionary<UInt32, List<int>> gt70SettingsDict = new Dictionary<uint, List<int>>();

            // Sends exactly four layers, indices 0 to 3, so Layers needs at least four entries or
            // the indexer will fail.
            for (uint i = 0; i < 4; ++i)
            {
                // Colours not used by the mode stay 0, so every entry keeps the same six-value
                // layout.
                int z1 = 0;
                int z2 = 0;
                int z3 = 0;
                int c1 = 0;
                int c2 = 0;

                // A mode not listed here still gets sent, with all five colour values left at 0.
                switch (gt70Settings.Layers[i].ColorMode)
                {
                    case MSIGT70ColorModeEnum.MsiLedNormal:
                    case MSIGT70ColorModeEnum.MsiLedBreathing:
                    case MSIGT70ColorModeEnum.MsiLedWave:
                        z1 = colorToOle2(gt70Settings.Layers[i].Z1Color.R, gt70Settings.Layers[i].Z1Color.G, gt70Settings.Layers[i].Z1Color.B);
                        z2 = colorToOle2(gt70Settings.Layers[i].Z2Color.R, gt70Settings.Layers[i].Z2Color.G, gt70Settings.Layers[i].Z2Color.B);
                        z3 = colorToOle2(gt70Settings.Layers[i].Z3Color.R, gt70Settings.Layers[i].Z3Color.G, gt70Settings.Layers[i].Z3Color.B);
                    break;
                    case MSIGT70ColorModeEnum.MsiLedDualColor:
                        c1 = colorToOle2(gt70Settings.Layers[i].DualModeColor1.R, gt70Settings.Layers[i].DualModeColor1.G, gt70Settings.Layers[i].DualModeColor1.B);
                        c2 = colorToOle2(gt70Settings.Layers[i].DualModeColor2.R, gt70Settings.Layers[i].DualModeColor2.G, gt70Settings.Layers[i].DualModeColor2.B);
                    break;
                    // Gaming mode sends one colour in the z1 slot and leaves the other zones at 0.
                    case MSIGT70ColorModeEnum.MsiLedGaming:
                        z1 = colorToOle2(gt70Settings.Layers[i].GamingColor.R, gt70Settings.Layers[i].GamingColor.G, gt70Settings.Layers[i].GamingColor.B);
                        z2 = 0;
                        z3 = 0;
                    break;
                }
                // Entry order is fixed as mode, z1, z2, z3, c1, c2, and this position order is
                // what reaches the driver.
                gt70SettingsDict.Add(i, new List<int>() { (int)gt70Settings.Layers[i].ColorMode, z1, z2, z3, c1, c2 });
            }

            BusDriverWrapper.BusDriverInstance.GT70SetParams(gt70SettingsDict);
        }

        /// <summary>
        /// Packs the colour as 0x00BBGGRR with red in the low byte. Example: r=0x12, g=0x34, b=0x56
        /// gives 0x563412.
        /// </summary>
        private int colorToOle2(byte r, byte g, byte b)
        {
            int ret = 0;

            ret |= r;
            ret |= (int)g << 8;
            ret |= (int)b << 16;

            return ret;
        }

        /// <summary>
        /// Notifies the detector to be in statistics mode or not.
        /// </summary>
        public void SetStatisticsMode(Boolean mode)
        {
        }

        /// <summary>
        /// Disposes the internal resources of the detector.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
