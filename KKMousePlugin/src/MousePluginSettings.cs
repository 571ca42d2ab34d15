/*
 * Serializable, read-only holder for the two CPI levels, their two intensities and the polling
 * rate, as the codes MouseDetector passes to the driver. The field initializers supply the
 * defaults. The bool constructor overrides only the two CPI levels (to 7 and 5), and the
 * five-value constructor replaces all five values.
 */
using System;
using PluginAbstract;

namespace KKMousePlugin {
	[Serializable]
	public class MousePluginSettings : PluginSettings {

		public uint CpiLed1 { get {	return cpiLed1;} }
		public uint CpiLed2 { get { return cpiLed2; } }
		public uint CpiIntensity1 { get { return cpiIntensity1; } }
		public uint CpiIntensity2 { get { return cpiIntensity2; } }
		public uint PollingRate { get { return pollingRate; } }

		private readonly uint cpiLed1 = 3;
		private readonly uint cpiLed2 = 1;
		private readonly uint cpiIntensity1 = 1;
		private readonly uint cpiIntensity2 = 4;
		private readonly uint pollingRate = 1;

		public MousePluginSettings(bool isKanaV2) {
			if (isKanaV2) {
				cpiLed1 = 7;
				cpiLed2 = 5;
				
			}
		}

		public MousePluginSettings(uint cpiLed1, uint cpiLed2, uint cpiIntensity1, uint cpiIntensity2, uint pollingRate) {
			this.cpiLed1 = cpiLed1;
			this.cpiLed2 = cpiLed2;
			this.cpiIntensity1 = cpiIntensity1;
			this.cpiIntensity2 = cpiIntensity2;
			this.pollingRate = pollingRate;
		}
	}
}
