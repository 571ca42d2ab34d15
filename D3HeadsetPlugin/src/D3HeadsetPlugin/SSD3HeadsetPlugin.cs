/*
 * Plugin entry point for the headset: it builds the detector and settings editor and supplies a
 * fixed driver ID. Both are told the device is the D3 variant when DeviceID contains "_8888". It
 * offers no trigger editor, and its prerequisite test and driver setup both report success.
 */
using System.Collections.Generic;
using ISSPlugin;
using D3HeadsetPlugin.D3;
using PluginAbstract;

namespace D3HeadsetPlugin {
    public class SSD3HeadsetPlugin:SSAbstractPlugin {
        public override ISSEditor GetEditor() {
            return null;
        }

        public override ISSDetector GetDetector()
        {
            // The driver instance is cast to ISSDriverWrapper, so the detector only works when
            // DriverInstance implements that interface.
            return new D3HeadsetDetector((ISSDriverWrapper)DriverInstance, DeviceID.Contains("_8888"));
        }
       
       
       public override bool TestPrerequisities(out Dictionary<int, string> testResults) {
           testResults = new Dictionary<int, string>();
           ISSEditor editor = GetEditor();
          

           return true;
       }

       public override ISSSettingsEditor GetSettingsEditor()
       {
           return new D3HeadsetSettingsEditor(DeviceID.Contains("_8888"));
       }

        public override string GetDriverID() {
            return "00013440-10A3-11DF-9845-429656D89593";
        }

      
       /// <summary>
       /// Reports success with code 0 and an empty error without doing any setup.
       /// </summary>
       public override int InitializeDriverInstance(out string error) {
            error = "";
            return 0;
        }
    }
}
