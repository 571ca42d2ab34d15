/*
 * Pushes the stored mouse settings to the driver when the detector initializes, falling back to
 * default settings when none of the right type are present.
 */
#region

using System;
using System.Collections.Generic;
using ISSPlugin;
using PluginAbstract;
using Utilities;

#endregion

namespace WoWWirelessPlugin
{
    public class MouseDetector : DetectorAbstract
    {
        private const int defaultProfileNr = 0;
        private readonly Plugin plugin;
        private readonly DriverWrapper wrapper;
        private string sid;

        public MouseDetector(string s, Plugin p)
        {
            sid = s;
            plugin = p;
            // May be null when the plugin has no driver instance yet; Initialize then sends
            // nothing.
            this.wrapper = plugin.GetDriverWrapper();
        }

        public override void Dispose()
        {

        }

        protected override void Initialize(Dictionary<object, int> triggers2ActionIDs)
        {


            var sett = settings as MousePluginSettings;
            if (sett == null)
                sett = new MousePluginSettings();

            if (sett != null && wrapper != null)
            {
                foreach (var handle in wrapper.EnumerateHandles())
                {
                    // Each write is wrapped separately, so a failure is logged and the loop goes
                    // on with the next handle.
                    try
                    {
                        wrapper.WoWWirelessSetParams(sett.CPI1, sett.CPI2, sett.LedIntensity, sett.LedPulsation, sett.PollingRate, sett.LiftDistance, isInGameMode);
                    }
                    catch (Exception ex)
                    {
                        LogWriter.LogSystem(ex.ToString());
                    }
                }

            }
        }
    }
}
