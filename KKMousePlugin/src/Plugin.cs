/*
 * Adapts a mouse device to the plugin host by handing out a MouseDetector tied to the driver
 * hardware ID and a MouseSettingsEditor tied to the device ID, with no general editor. It reports
 * prerequisites as met with an empty result set. It builds a DriverWrapper on first use and pushes
 * profile settings (LED, intensity and polling values) to the driver through it.
 */
using System.Collections.Generic;
using ISSPlugin;
using PluginAbstract;


namespace KKMousePlugin
{
    public class Plugin : SSAbstractPlugin
    {
        /// <summary>
        /// Cached wrapper, created by GetDriverWrapper and read directly by SetProfileSettings.
        /// </summary>
        private DriverWrapper wrapper;

        public override ISSEditor GetEditor()
        {
            return null;
        }

        public override ISSDetector GetDetector()
        {
            MouseDetector detector = new MouseDetector(DriverHWID, this);
            return detector;
        }

        public override bool TestPrerequisities(out Dictionary<int, string> testResults)
        {
            testResults = new Dictionary<int, string>();
            return true;
        }

        public override ISSSettingsEditor GetSettingsEditor()
        {
            MouseSettingsEditor editor = new MouseSettingsEditor(DeviceID);
            return editor;
        }

        public override string GetDriverID()
        {
            return "00013440-10A3-11DF-9845-429656D89593";
        }

        public ISSPlugin.ISSDriverWrapper ZEngineDriverInstance
        {
            // A direct cast, so a null driverInstance gives null, while an object of another type
            // throws InvalidCastException.
            get { return (ISSPlugin.ISSDriverWrapper) driverInstance; }
        }

        public override int InitializeDriverInstance(out string error)
        {
            error = "";
            int returnCode = 0;
            try
            {
                returnCode = 1;
                returnCode = 2;
            }
            catch(System.Exception ex)
            {
                Utilities.LogWriter.LogSystem(ex.ToString());
                error = ex.ToString();
                return returnCode;
            }
            return 0;
        }

        internal DriverWrapper GetDriverWrapper()
        {
            // A null driver instance returns null without caching anything, so a later call can
            // still build the wrapper once the instance exists.
            if(wrapper == null)
            {
                if(ZEngineDriverInstance == null) return null;
                wrapper = new DriverWrapper(ZEngineDriverInstance, DeviceID);
            }
            return wrapper;
        }

        public void SetProfileSettings(int nr, object settings)
        {
            MousePluginSettings mouseSettings = settings as MousePluginSettings;
            if (mouseSettings == null)
            {
                // Fallback defaults, with the constructor flag set when the device ID contains
                // "pid_137a" in any letter case.
                mouseSettings = new MousePluginSettings(DeviceID.IndexOf("pid_137a", System.StringComparison.InvariantCultureIgnoreCase) >= 0);
            }
            try
            {
                // Reads the wrapper field, so GetDriverWrapper must have built it first; any
                // exception here is logged and not rethrown.
                wrapper.KKSetParams(DriverHWID,
                                         mouseSettings.CpiLed1, mouseSettings.CpiLed2,
                                         mouseSettings.CpiIntensity1, mouseSettings.CpiIntensity2,
                                         mouseSettings.PollingRate);
            }
            catch(System.Exception ex)
            {
                Utilities.LogWriter.LogSystem(ex.ToString());
            }
        }
    }
}
