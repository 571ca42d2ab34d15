/*
 * Pushes the stored mouse settings to the device driver when the detector is initialized. The
 * constructor takes the driver wrapper from the plugin. Initialize then sends the two CPI levels,
 * the two intensities and the polling rate to KKSetParams, and logs any exception instead of
 * rethrowing it.
 */
using System;
using System.Collections.Generic;
using ISSPlugin;
using PluginAbstract;

namespace KKMousePlugin {
	public class MouseDetector:DetectorAbstract {

		private const int defaultProfileNr = 0;

		private readonly Plugin plugin;
		private readonly DriverWrapper wrapper;

		private string sid;

		public MouseDetector(string s, Plugin p) {
			sid = s;
			plugin = p;
			wrapper = plugin.GetDriverWrapper();
		}

		#region IDisposable Members

		public override void Dispose() {
		}

		#endregion

		protected override void Initialize(Dictionary<object, int> triggers2ActionIDs) {
			MousePluginSettings mss = settings as MousePluginSettings;

			// When settings are missing or of another type, defaults are used: a device ID
			// containing pid_137a (in any case) gets CPI levels 7 and 5 instead of 3 and 1.
			if(mss == null)
				mss = new MousePluginSettings(plugin.DeviceID.IndexOf("pid_137a", StringComparison.InvariantCultureIgnoreCase) >= 0);

			if (mss != null && wrapper != null) {
				try {
					wrapper.KKSetParams(plugin.DeviceID,mss.CpiLed1,mss.CpiLed2,mss.CpiIntensity1,mss.CpiIntensity2,mss.PollingRate);
				} catch (Exception ex) {
					Utilities.LogWriter.LogSystem(ex.ToString());
				}
			}
		}
	}
}
