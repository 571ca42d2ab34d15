using ISSPlugin;

namespace KKMousePlugin {
	/// <summary>
	/// The plug-in's way to the driver that the host hands in.
	/// </summary>
	public class DriverWrapper {
		private readonly ISSDriverWrapper driver;

		public DriverWrapper(ISSDriverWrapper driver, string hardwareID) {
			this.driver = driver;
		}

		public void KKSetParams(string hardwareID, uint cpiLed1, uint cpiLed2, uint cpiIntensity1, uint cpiIntensity2, uint pollingRate) {
			driver.KKSetParams(hardwareID, cpiLed1, cpiLed2, cpiIntensity1, cpiIntensity2, pollingRate);
		}
	}
}
