/*
 * Connects the mouse plugin to its driver and reads and writes hardware profiles. GetDriverWrapper
 * wraps the driver instance on first use and reuses that wrapper afterwards. Both profile methods
 * call it and pass the driver a zero-based profile index derived from the caller's number. Reading
 * converts raw driver output into an XnaMousePluginSettings object and rethrows failures. Writing
 * takes such an object, falls back to defaults when it is missing, and only logs failures.
 */
using System;
using System.Collections.Generic;
using PluginAbstract;
using ISSPlugin;
using Utilities;
using System.Windows.Controls;
using System.Windows.Media;

namespace MousePlugin
{
    public class SSPlugin : SSAbstractPlugin, ISSPlugin.ISSPlugin, ISSHardwareProfiles
    {

		DriverWrapper wrapper;

		public override ISSEditor GetEditor() {
			return null;
		}

		public override ISSDetector GetDetector() {
			return new XnaMouseDetector(this);
		}

		/// <summary>
		/// Reports success with an empty result map; no checks are run.
		/// </summary>
		public override bool TestPrerequisities(out Dictionary<int, string> testResults) {
			testResults = new Dictionary<int, string>();

			return true;
		}

		public override ISSSettingsEditor GetSettingsEditor() {
			return new XnaMouseSettingsEditor();
		}
        
		public override string GetDriverID()
        {
			return "00013440-10A3-11DF-9845-429656D89593";
        }

		public ISSDriverWrapper ZEngineDriverInstance
		{
			// Throws InvalidCastException if the driver instance is set but is not an
			// ISSDriverWrapper.
			get { return (ISSDriverWrapper)driverInstance; }
		}

		public override int InitializeDriverInstance(out string error) {
			error = "";
			int errorLevel = 0;
			try {
				errorLevel = 1;
				errorLevel = 2;

				return 0;
			}
			catch(Exception e) {
				LogWriter.LogSystem(e.ToString());
				error = e.ToString();
				return errorLevel;
			}
		}

		/// <summary>
		/// Caches the wrapper after it is first created; while no driver instance exists it returns
		/// null without caching, so a later call can still create the wrapper.
		/// </summary>
		internal DriverWrapper GetDriverWrapper() {
			if(wrapper == null) {
				if(this.ZEngineDriverInstance == null) {
					return null;
				}
				wrapper = new DriverWrapper(this.ZEngineDriverInstance, DeviceID);
			}
			return wrapper;
		}

		public object GetProfileSettings(int nr) {
			try {
				uint count; uint cpi; bool downsampling;

				uint speed;
				uint close;
				uint distance;
				uint surface;
				uint pollingRate;
				uint angle;
				uint liftDistance;
				uint reflection;

				byte r0, g0, b0, r1, g1, b1, r2, g2, b2, r3, g3, b3;
				bool disableIllumination;
				uint serialNr;
				byte[] bitmap;

				// nr is one-based: profile 1 is requested as driver index 0.
				GetDriverWrapper().X2GetParams(nr - 1, out bitmap, out serialNr, out count, out cpi, out downsampling, out speed, out close, out distance, out surface, out pollingRate, out angle, out liftDistance, out reflection,
					out r0, out g0, out b0, out r1, out g1, out b1, out r2, out g2, out b2, out r3, out g3, out b3, out disableIllumination);
				// A count above 5700 turns on exact lift: 6000 gives true, 5700 gives false.
				bool exactLift = count > 5700;
				uint arrDPIpollingRate = XnaMousePluginSettings.ConvertPollingRate(pollingRate);
				return new XnaMousePluginSettings(bitmap, serialNr, exactLift, count, cpi, arrDPIpollingRate, angle, reflection, liftDistance, downsampling, distance, surface, speed, close, Color.FromRgb(r0, g0, b0), Color.FromRgb(r1, g1, b1), Color.FromRgb(r2, g2, b2), Color.FromRgb(r3, g3, b3), disableIllumination);
			}
			catch(Exception e) {
				LogWriter.LogSystem(e.ToString());
				// Any failure inside the try, including dereferencing a null wrapper, is logged
				// and rethrown with the original as the inner exception.
				throw new Exception("Error loading settings", e);
			}
		}
		public void SetProfileSettings(int nr, object settings) {
			// Null or non-XnaMousePluginSettings input is replaced by default-constructed
			// settings, so the driver call is still attempted.
			XnaMousePluginSettings mSettings = settings as XnaMousePluginSettings;
			if(mSettings == null) {
				mSettings = new XnaMousePluginSettings();
			}

			try {
				uint pollingRate = mSettings.GetPollingRateFromArrValues();
				GetDriverWrapper().X2SetParams(nr - 1, mSettings.Bitmap, mSettings.ExactLift, mSettings.CpiLed1On, mSettings.CpiLed2Off, mSettings.HardwareAccell, mSettings.Illumnationuintensity, mSettings.IllumnationPulsation, mSettings.LcdBrightness, mSettings.LcdContrast, pollingRate, mSettings.SsEtaim, mSettings.SsExtAccel, mSettings.SsFreeMove, mSettings.WheelLedColor.R, mSettings.WheelLedColor.G, mSettings.WheelLedColor.B, mSettings.LogoLedColor.R, mSettings.LogoLedColor.G, mSettings.LogoLedColor.B, mSettings.CpiOffLed.R, mSettings.CpiOffLed.G, mSettings.CpiOffLed.B, mSettings.CpiOnLed.R, mSettings.CpiOnLed.G, mSettings.CpiOnLed.B, mSettings.DisableIllumination);
			}
			catch(Exception e) {
				// Errors are only logged; the caller gets no exception or return value that
				// signals the failure.
				LogWriter.LogSystem(e.ToString());
			}
		}
	}
}
