/*
 * Turns lighting and polling settings into the form the bus driver takes and hands them over in
 * one call. Initialize builds a list of five packed zone values for each of layers 0 to 3 and
 * passes it with the polling rate to ApexSetParams. The other interface members do nothing.
 */
using System;
using System.Collections.Generic;

namespace IxreRia.Devices
{
    public class ApexDetector : ISSPlugin.ISSDetector, IDisposable
    {
        #region ISSPlugin.ISSDetector

        public static ApexDetector CreateInstance()
        {
            return new ApexDetector();
        }

        public void Initialize(Dictionary<object, int> triggers2ActionIDs,
                               ISSPlugin.OnStatisticsEvent onStatisticsCallback,
                               ISSPlugin.OnActionEvent onActionCallback,
                               object settings,
                               bool isInGameMode)
        {
            // Null settings, or settings of another type, fall back to a new default ApexSettings,
            // so the driver still receives a full set of values.
            ApexSettings myset = settings as ApexSettings;

            if (myset == null)
                myset = new ApexSettings();

            Dictionary<uint, List<int>> layers_info = new Dictionary<uint, List<int>>();
            // Reads Layers[0] through Layers[3], so Layers must hold at least four entries. With
            // per-zone illumination off, all five zones take the layer's single
            // IlluminationIntensity.
            for (uint c = 0; c < 4; ++c)
            {
                layers_info.Add(c, new List<int> { 
                    colorToOle2(myset.Layers[c].IsIlluminationPerZone ? myset.Layers[c].Z1Intensity : myset.Layers[c].IlluminationIntensity, myset.Layers[c].Z1Color.R, myset.Layers[c].Z1Color.G, myset.Layers[c].Z1Color.B),
                    colorToOle2(myset.Layers[c].IsIlluminationPerZone ? myset.Layers[c].Z2Intensity : myset.Layers[c].IlluminationIntensity, myset.Layers[c].Z2Color.R, myset.Layers[c].Z2Color.G, myset.Layers[c].Z2Color.B),
                    colorToOle2(myset.Layers[c].IsIlluminationPerZone ? myset.Layers[c].Z3Intensity : myset.Layers[c].IlluminationIntensity, myset.Layers[c].Z3Color.R, myset.Layers[c].Z3Color.G, myset.Layers[c].Z3Color.B),
                    colorToOle2(myset.Layers[c].IsIlluminationPerZone ? myset.Layers[c].Z4Intensity : myset.Layers[c].IlluminationIntensity, myset.Layers[c].Z4Color.R, myset.Layers[c].Z4Color.G, myset.Layers[c].Z4Color.B), 
                    colorToOle2(myset.Layers[c].IsIlluminationPerZone ? myset.Layers[c].Z5Intensity : myset.Layers[c].IlluminationIntensity, myset.Layers[c].Z5Color.R, myset.Layers[c].Z5Color.G, myset.Layers[c].Z5Color.B) });

            }

            DriverCommunication.BusDriverWrapper.BusDriverInstance.ApexSetParams(myset.PollingRate, layers_info);
        }

        /// <summary>
        /// Red goes in bits 0–7, green in 8–15, blue in 16–23 and a (the intensity) in 24–31.
        /// Example: a 100, r 1, g 2, b 3 gives 0x64030201; any a of 128 or more makes the result
        /// negative.
        /// </summary>
        private int colorToOle2(byte a, byte r, byte g, byte b)
        {
            int w = 0;
            w |= r;
            w |= (g << 8);
            w |= (b << 16);
            w |= (a << 24);
            return w;
        }
        public void SetStatisticsMode(bool mode)
        { }

        #endregion

        #region IDisposable Members

        public void Dispose()
        { }
        #endregion
    }
}
