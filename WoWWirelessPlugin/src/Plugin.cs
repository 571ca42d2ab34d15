/*
 * Hands out a detector, a settings editor and a driver ID, and reports success for the
 * prerequisite test and driver initialization without doing any work. The single DriverWrapper is
 * created lazily from the driver instance and reused once built.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using ISSPlugin;
using PluginAbstract;
using Localization;
using Utilities;

namespace WoWWirelessPlugin
{
    public class Plugin : SSAbstractPlugin
    {
        private DriverWrapper _wrapper;

        public override ISSEditor GetEditor()
        {
            return null;
        }

        public override ISSDetector GetDetector()
        {
            return new MouseDetector(DriverHWID, this);
        }

        public override bool TestPrerequisities(out Dictionary<int, string> testResults)
        {
            testResults = new Dictionary<int, string>();
            return true;
        }

        public override ISSSettingsEditor GetSettingsEditor()
        {
            var editor = new MouseSettingsEditor();
            return editor;
        }

        public override string GetDriverID()
        {
            return "00013440-10A3-11DF-9845-429656D89593";
        }

        public ISSDriverWrapper ZEngineDriverInstance
        {
            get { return driverInstance; }
        }

        public override int InitializeDriverInstance(out string error)
        {
            error = "";
            return 0;
        }

        internal DriverWrapper GetDriverWrapper()
        {
            // Returns null until a driver instance exists and tries again on later calls; once
            // built, the wrapper is kept for the life of the plugin.
            if (this._wrapper == null)
            {
                if (ZEngineDriverInstance == null)
                    return null;
                this._wrapper = new DriverWrapper(ZEngineDriverInstance, this.DeviceID);
            }

            return this._wrapper;
        }
    }
}
