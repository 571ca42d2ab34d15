/*
 * Applies stored mouse configuration to every device the driver wrapper reports when the detector
 * is initialized. The constructor takes the driver wrapper from the plugin once, and Initialize
 * later reads the detector's settings and sends the same full parameter set to each handle under
 * one fixed profile number. A failure on one handle is logged and does not stop the others.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using ISSPlugin;
using Utilities;

namespace MousePlugin
{
    public class XnaMouseDetector : PluginAbstract.DetectorAbstract, ISSDetector
    { 
        /// <summary>
        /// Profile number passed on every X2SetParams call, so all handles receive the settings
        /// under profile 0.
        /// </summary>
        private const int defaultProfileNr = 0;

		private SSPlugin plugin;
        /// <summary>
        /// Obtained once in the constructor; if it is null, Initialize configures no device.
        /// </summary>
        private readonly DriverWrapper wrapper;

        public XnaMouseDetector(SSPlugin plugin)
        {
            this.plugin = plugin; // store for later use
            this.wrapper = plugin.GetDriverWrapper();
        }

        #region ISSDetector Members
        /// <summary>
        /// Holds no resources of its own to release, so nothing is done here.
        /// </summary>
        public override void Dispose()
        {
        }
        #endregion

        /// <summary>
        /// The triggers2ActionIDs map is not read; this method only pushes hardware settings.
        /// </summary>
        protected override void Initialize(Dictionary<object, int> triggers2ActionIDs)
        {
            XnaMousePluginSettings mysettings = this.settings as XnaMousePluginSettings;
            // When the settings are missing or of another type, a default settings object is used,
            // so devices still get a complete parameter set.
            if (mysettings == null) { mysettings = new XnaMousePluginSettings();}
            if (mysettings != null && this.wrapper != null)
            {
                // Each enumerated handle gets an identical call; an empty enumeration means no
                // device is touched.
                foreach (uint handle in wrapper.EnumerateHandles())
                {
                    // Each color is split into separate R, G and B arguments, in the order wheel,
                    // logo, CPI off, CPI on.
                    try
                    {
                       // profilenr, settings, wheelcolor, logocol,ledoffcol, ledoncol, bool disable
                        wrapper.X2SetParams(defaultProfileNr,
                                            mysettings.Bitmap,
                                            mysettings.ExactLift,
                                            mysettings.CpiLed1On,
                                            mysettings.CpiLed2Off,
                                            mysettings.HardwareAccell,
                                            mysettings.Illumnationuintensity,
                                            mysettings.IllumnationPulsation,
                                            mysettings.LcdBrightness,
                                            mysettings.LcdContrast,
                                            mysettings.GetPollingRateFromArrValues(),
                                            mysettings.SsEtaim,
                                            mysettings.SsExtAccel,
                                            mysettings.SsFreeMove,
                                            mysettings.WheelLedColor.R,
                                            mysettings.WheelLedColor.G,
                                            mysettings.WheelLedColor.B,
                                            mysettings.LogoLedColor.R,
                                            mysettings.LogoLedColor.G,
                                            mysettings.LogoLedColor.B,
                                            mysettings.CpiOffLed.R,
                                            mysettings.CpiOffLed.G,
                                            mysettings.CpiOffLed.B,
                                            mysettings.CpiOnLed.R,
                                            mysettings.CpiOnLed.G,
                                            mysettings.CpiOnLed.B,
                                            mysettings.DisableIllumination);
                    }
                    catch (System.Exception ex)
                    {
                        // Logging inside the loop lets the remaining handles still be configured.
                        LogWriter.LogSystem(ex.ToString());
                    }
                }
            }
        }
    }
}
