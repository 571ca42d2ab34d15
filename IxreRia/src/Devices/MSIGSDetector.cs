using System;
using System.Collections.Generic;
using DriverCommunication;
using ISSPlugin;
using Utilities;

namespace IxreRia.Devices
{
    /// <summary>
    /// Serializable so that the layer can be stored in a profile with color and intensity kept as
    /// separate values.
    /// </summary>
    [Serializable]
    public class ApexLayer
    {
        //Apex Layer parameters
        public byte IlluminationIntensity { get; set; }
        public bool IsIlluminationPerZone { get; set; }

        public System.Drawing.Color Z1Color { get; set; }
        public byte Z1Intensity { get; set; }
        public System.Drawing.Color Z2Color { get; set; }
        public byte Z2Intensity { get; set; }
        public System.Drawing.Color Z3Color { get; set; }
        public byte Z3Intensity { get; set; }
        public System.Drawing.Color Z4Color { get; set; }
        public byte Z4Intensity { get; set; }
        public System.Drawing.Color Z5Color { get; set; }
        public byte Z5Intensity { get; set; }


        // Apex Layers apply intensity change to the color in GUI.
        // While such behaviour is okay for preset applications, in automatical / profile application it would mean
        // that when detector is applied to device, intensity is than applied to color again and again -> no color change effect.
        // Therefore we need to store color and intensity separately in profile, but keep current behaviour in GUI.
        // Intensity must be in range 1-Max.
        public System.Drawing.Color Z1DisplayColor
        {
            get
            {

                // Per-zone mode uses the zone's own intensity. Otherwise the layer-wide
                // IlluminationIntensity applies to every zone.
                return recalculateColor(Z1Color, IsIlluminationPerZone ? Z1Intensity : IlluminationIntensity);
            }
        }
        public System.Drawing.Color Z2DisplayColor
        {
            get
            {

                return recalculateColor(Z2Color, IsIlluminationPerZone ? Z2Intensity : IlluminationIntensity);
            }
        }
        public System.Drawing.Color Z3DisplayColor
        {
            get
            {

                return recalculateColor(Z3Color, IsIlluminationPerZone ? Z3Intensity : IlluminationIntensity);
            }
        }
        public System.Drawing.Color Z4DisplayColor
        {
            get
            {
                return recalculateColor(Z4Color, IsIlluminationPerZone ? Z4Intensity : IlluminationIntensity);
            }
        }
        public System.Drawing.Color Z5DisplayColor
        {
            get
            {
                return recalculateColor(Z5Color, IsIlluminationPerZone ? Z5Intensity : IlluminationIntensity);
            }
        }

        /// <summary>
        /// Only used for preview colors. The stored ZnColor and ZnIntensity values are never
        /// changed, so repeated reads do not keep dimming the color.
        /// </summary>
        private System.Drawing.Color recalculateColor(System.Drawing.Color startColor, int intensityLevel)
        {
            float factor = 0;
            switch (intensityLevel)
            {
                // Level 1 scales every channel to 0, so the result is pure black, which
                // calculateVisibleBlack then lifts to (50,50,50). The preview never shows true
                // black.
                case 1:
                    factor = 0f;
                    break;
                case 2:
                    factor = 0.125f;
                    break;
                case 3:
                    factor = 0.25f;
                    break;
                case 4:
                    factor = 0.375f;
                    break;
                case 5:
                    factor = 0.5f;
                    break;
                case 6:
                    factor = 0.625f;
                    break;
                case 7:
                    factor = 0.750f;
                    break;
                // Level 0 and every level of 8 or above fall through to full strength, so an
                // out-of-range intensity shows the unscaled color rather than a dimmed one.
                default:
                    factor = 1.0f;
                    break;
            }
            // The casts truncate toward zero. Example: (200,100,40) at level 5 gives (100,50,20).
            // The three-component FromArgb overload makes the result fully opaque.
            System.Drawing.Color ret = System.Drawing.Color.FromArgb((byte)(startColor.R * factor),
                                                           (byte)(startColor.G * factor),
                                                           (byte)(startColor.B * factor));
            return calculateVisibleBlack(ret);
        }

        private System.Drawing.Color calculateVisibleBlack(System.Drawing.Color color)
        {
            //if all components are too dark, make them lighter by the same amount to maintain color hue
            if (color.R < 50 && color.G < 50 && color.B < 50)
            {
                //find "highest" color component
                byte biggestLvlComponent = Math.Max(color.R, Math.Max(color.G, color.B));
                //find how much we are below 50 threshold
                byte amountToAdd = (byte)(50 - biggestLvlComponent);

                // Every component is below 50 here, so each sum stays at or under 99 and fits in a
                // byte. Example: (10,20,5) has its highest component at 20, so 30 is added to give
                // (40,50,35), which keeps the ratios between channels.
                return System.Drawing.Color.FromArgb(color.R + amountToAdd, color.G + amountToAdd, color.B + amountToAdd);
            }

            return color;
        }
    }

    /// <summary>
    /// Detector allowing for custom MSI ColorTool~based control of GS70 LED lighting.
    /// </summary>
    public class MSIGSDetector : ISSDetector
    {
        /// <summary>
        /// Creates an instance of the detector.
        /// </summary>
        /// <returns>The detector instance.</returns>
        public static MSIGSDetector CreateInstance()
        {
            return new MSIGSDetector();
        }

        /// <summary>
        /// Initializes the detector.
        /// </summary>
        /// <param name="triggers2ActionIDs">Dictionary containing all possible triggers for this detector.</param>
        /// <param name="onStatisticsCallback">Callback that should be invoked when any statistics changes.</param>
        /// <param name="onActionCallback">Callback that should be invoked when any action is being invoked.</param>
        /// <param name="settings">Detector settings.</param>
        public void Initialize(Dictionary<object, int> triggers2ActionIDs, OnStatisticsEvent onStatisticsCallback, OnActionEvent onActionCallback, object settings, bool isInGameMode)
        {
            // A missing settings object or one of another type falls back to default settings, so
            // the driver still receives a full set of parameters.
            MSIGSSettings tmp_settings = settings as MSIGSSettings;

            if (tmp_settings == null)
            {
                tmp_settings = new MSIGSSettings();
            }

            Dictionary<uint, List<int>> newParams = new Dictionary<uint, List<int>>();

            // Exactly four layers are always sent, so Layers must hold at least four entries or
            // indexing throws.
            for (uint layerIndex = 0; layerIndex < 4; layerIndex++)
            {
                int color_1 = 0;
                int color_2 = 0;
                int color_3 = 0;
                int color_4 = 0;
                int color_5 = 0;

                switch (tmp_settings.Layers[layerIndex].ColorMode)
                {
                    // These three modes share the first three zone colors. Zones 4 and 5 are never
                    // sent.
                    case MSIGSColorModeEnum.MsiLedNormal:
                    case MSIGSColorModeEnum.MsiLedBreathing:
                    case MSIGSColorModeEnum.MsiLedWave:
                        color_1 = colorToOle2(tmp_settings.Layers[layerIndex].Z1Color.R,
                                              tmp_settings.Layers[layerIndex].Z1Color.G,
                                              tmp_settings.Layers[layerIndex].Z1Color.B);

                        color_2 = colorToOle2(tmp_settings.Layers[layerIndex].Z2Color.R,
                                              tmp_settings.Layers[layerIndex].Z2Color.G,
                                              tmp_settings.Layers[layerIndex].Z2Color.B);

                        color_3 = colorToOle2(tmp_settings.Layers[layerIndex].Z3Color.R,
                                              tmp_settings.Layers[layerIndex].Z3Color.G,
                                              tmp_settings.Layers[layerIndex].Z3Color.B);

                        break;

                    // Dual-color mode fills only slots 4 and 5, and slots 1 to 3 stay 0.
                    case MSIGSColorModeEnum.MsiLedDualColor:
                        color_4 = colorToOle2(tmp_settings.Layers[layerIndex].DualModeColor1.R,
                                              tmp_settings.Layers[layerIndex].DualModeColor1.G,
                                              tmp_settings.Layers[layerIndex].DualModeColor1.B);

                        color_5 = colorToOle2(tmp_settings.Layers[layerIndex].DualModeColor2.R,
                                              tmp_settings.Layers[layerIndex].DualModeColor2.G,
                                              tmp_settings.Layers[layerIndex].DualModeColor2.B);
                        break;

                    // Gaming mode sends a single color in slot 1.
                    case MSIGSColorModeEnum.MsiLedGaming:
                        color_1 = colorToOle2(tmp_settings.Layers[layerIndex].GamingColor.R,
                                              tmp_settings.Layers[layerIndex].GamingColor.G,
                                              tmp_settings.Layers[layerIndex].GamingColor.B);

                        color_2 = 0;
                        color_3 = 0;
                        break;
                }

                // The driver reads each list by position: the mode first, then colors 1 to 5.
                // Slots the current mode does not use stay 0. Keys 0 to 3 are unique, so Add never
                // meets a duplicate.
                newParams.Add(layerIndex, new List<int>() { (int)tmp_settings.Layers[layerIndex].ColorMode, color_1, color_2, color_3, color_4, color_5});                
            }

            // All layers go to the driver in one call, after the whole dictionary is built.
            BusDriverWrapper.BusDriverInstance.MSIGSSetParams(newParams);            
        }


        //switches RGB to R-G-B format instead of R-0-G-0-B-0
        private int colorToOle2(byte r, byte g, byte b)
        {
            // Red goes in the lowest byte, green in the next and blue in the third, and the top
            // byte stays 0. Example: r=0x12, g=0x34, b=0x56 gives 0x00563412.
            int color = 0;
            color |= r;
            color |= g << 8;
            color |= b << 16;

            return color;
        }

        /// <summary>
        /// Sets to which mode should statistics refer to.
        /// </summary>
        /// <param name="mode">false = acknowledging (acks), true = ignoring (ignores).</param>
        public void SetStatisticsMode(bool mode)
        {
            //we do not have any statistics
        }

        /// <summary>
        /// Disposes this instance
        /// </summary>
        public void Dispose()
        {
            //nothing to dispose here...
        }
    }
}
