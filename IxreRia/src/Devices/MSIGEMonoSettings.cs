using System;
using System.Collections.Generic;

namespace IxreRia.Devices
{
    /// <summary>
    /// Settings of the GE60/GE70 keyboards with a single-colour backlight: per layer a lighting
    /// mode and a brightness. Saved by binary serialization with the profile.
    /// </summary>
    [Serializable]
    public class MSIGEMonoSettings
    {
        /// <summary>
        /// Keys are layer numbers 0 to 3.
        /// </summary>
        public Dictionary<uint, MSIGEMonoLayer> Layers { get; set; }

        /// <summary>
        /// The four preset layers: normal, breathing, wave and gaming, each at full brightness.
        /// </summary>
        public MSIGEMonoSettings()
        {
            Layers = new Dictionary<uint, MSIGEMonoLayer>
            {
                { 0, new MSIGEMonoLayer { ColorMode = MSIGT70ColorModeEnum.MsiLedNormal, Intensity = MSIGEMonoLayer.MaxIntensity } },
                { 1, new MSIGEMonoLayer { ColorMode = MSIGT70ColorModeEnum.MsiLedBreathing, Intensity = MSIGEMonoLayer.MaxIntensity } },
                { 2, new MSIGEMonoLayer { ColorMode = MSIGT70ColorModeEnum.MsiLedWave, Intensity = MSIGEMonoLayer.MaxIntensity } },
                { 3, new MSIGEMonoLayer { ColorMode = MSIGT70ColorModeEnum.MsiLedGaming, Intensity = MSIGEMonoLayer.MaxIntensity } }
            };
        }
    }

    /// <summary>
    /// One layer of a single-colour keyboard: the lighting mode and its brightness, 0 (off) to
    /// MaxIntensity.
    /// </summary>
    [Serializable]
    public class MSIGEMonoLayer
    {
        public const int MaxIntensity = 8;

        public MSIGT70ColorModeEnum ColorMode { get; set; }
        public int Intensity { get; set; }
    }
}
