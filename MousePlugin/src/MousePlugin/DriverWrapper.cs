/*
 * Wraps an ISSPlugin driver so the rest of the plugin sees only devices whose hardware ID carries
 * the same VID and PID tokens as the one given at construction. The constructor subscribes to the
 * driver's connect, key and mouse events, then builds the handle list and switches measure mode on
 * for each matching device. Each connect event rebuilds that list, and key and mouse events are
 * passed on only for handles in it. Lighting and X2 parameter calls go straight through to the
 * driver.
 */
using ISSPlugin;
using System;
using System.Collections.Generic;

namespace MousePlugin
{
    public class DriverWrapper
    {
        /// <summary>
        /// Replaced rather than cleared on each enumeration, so readers holding the old list keep a
        /// stable snapshot.
        /// </summary>
        private List<uint> handles = new List<uint>();
        private readonly ISSDriverWrapper driver;
        private readonly string hardwareID;
        private const string vid = "VID";
        private const string pid = "PID";
        private const string sepparators = @"\&_";
        private volatile bool editorIsWatching;
        private MesureKeyEventHandler measureKeyHandler;
        private MesureMouseEventHandler measureMouseHandler;
        public DriverWrapper(ISSDriverWrapper driver, string hardwareID)
        {
            this.driver = driver;
            this.hardwareID = hardwareID;

            this.driver.Connect += driver_Connect;
            this.driver.MesureKey += driver_MesureKey;
            this.driver.MesureMouse += driver_MesureMouse;

            EnumerateDevices(hardwareID);
        }

        public bool EditorIsWatching
        {
            get
            {
                return editorIsWatching;
            }

            set
            {
                editorIsWatching = value;
            }
        }

        /// <summary>
        /// Rebuilds the handle list from scratch: the driver's device count is re-queried on every
        /// loop test, and only devices that pass CheckDeviceSID get measure mode turned on and are
        /// kept.
        /// </summary>
        void EnumerateDevices(String hardwareID)
        {
            handles = new List<uint>();
            for (uint i = 0; i < driver.EnumerateDevices(); i++)
            {
                uint handle = driver.GetDeviceID(i);
                String HID = driver.GetHardwareID(handle);
                if (CheckDeviceSID(HID, hardwareID))
                {
                    driver.SetMesureMode(handle, true);
                    handles.Add(handle);

                }
            }
        }

        /// <summary>
        /// Any parse failure counts as a mismatch. This includes ExtractPart's own exception, a
        /// matching token that is the last one so parts[i + 1] is out of range, and an ACPI string
        /// too short for parts[1] or Substring(3). The extracted values are compared
        /// case-sensitively, though token names are matched case-insensitively.
        /// </summary>
        bool CheckDeviceSID(String deviceSID, String hardwareID)
        {
            try
            {
                if (ExtractVid(deviceSID) != ExtractVid(hardwareID))
                    return false;

                if (ExtractPid(deviceSID) != ExtractPid(hardwareID))
                    return false;
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }   


        public static string ExtractVid(string hardwareString)
        {
            return ExtractPart(hardwareString, vid);

        }

        public static string ExtractPid(string hardwareString)
        {
            return ExtractPart(hardwareString, pid);

        }

        /// <summary>
        /// Splits on backslash, ampersand and underscore, then returns the token that follows the
        /// one named by part. For example, "USB\VID_ABCD&amp;PID_0012" splits to USB, VID, ABCD,
        /// PID, 0012, so the VID part is "ABCD" and the PID part is "0012".
        /// </summary>
        private static string ExtractPart(string hardwareString, string part)
        {
            string[] parts = hardwareString.Split(sepparators.ToCharArray());
            if (parts.Length > 0)
            {
                // For a string such as "ACPI\XYZ0001", the VID is a fixed constant and the PID is
                // the second token minus its first three characters, here "0001".
                if (parts[0].Equals("ACPI", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (part.Equals("vid", StringComparison.InvariantCultureIgnoreCase))
                        return "1038";
                    if (part.Equals("pid", StringComparison.InvariantCultureIgnoreCase))
                        return parts[1].Substring(3);
                }
                else
                {
                    for (int i = 0; i < parts.Length; i++)
                    {
                        if (parts[i].ToLowerInvariant() == part.ToLowerInvariant())
                        {
                            return parts[i + 1];
                        }
                    }
                }
            }
            // Reached for an empty first token match, a non-ACPI string without the requested
            // token, or an ACPI string asking for a part other than vid or pid; public callers of
            // ExtractVid and ExtractPid receive this exception directly.
            throw new Exception("Error parsing pid");
        }       


        /// <summary>
        /// The foreach reads the field once, so a reconnect that swaps the list mid-iteration does
        /// not affect the handles already being yielded.
        /// </summary>
        public IEnumerable<uint> EnumerateHandles()
        {
            foreach(var handle in handles)
                yield return handle;
        }

        /// <summary>
        /// Events from devices that did not match the hardware ID are dropped, as are all events
        /// while no subscriber is attached.
        /// </summary>
        void driver_MesureMouse(uint ID, int MoveX, int MoveY, int MoveW)
        {
            if (measureMouseHandler != null)
                if(this.handles.Contains(ID))
                    measureMouseHandler(ID, MoveX, MoveY, MoveW);
        }

        /// <summary>
        /// Custom accessors keep subscribers on a private delegate, so only this class can raise
        /// the event after filtering by handle.
        /// </summary>
        public event MesureMouseEventHandler MeasureMouseMovement
        {
            add
            {
                measureMouseHandler += value;
            }
            remove
            {
                measureMouseHandler -= value;
            }
        }

        public event MesureKeyEventHandler MeasureKey
        {
            add
            {
                measureKeyHandler += value;
            }
            remove
            {
                measureKeyHandler -= value;
            }
        }

        void driver_MesureKey(uint ID, uint UsagePage, uint UsageID, bool IsPress, uint ClickTime)
        {
            if (measureKeyHandler != null)
                if (this.handles.Contains(ID))
                    measureKeyHandler(ID, UsagePage, UsageID, IsPress, ClickTime);
        }

        /// <summary>
        /// The event arguments are ignored; any connect or disconnect triggers a full
        /// re-enumeration and re-enables measure mode on matching devices.
        /// </summary>
        void driver_Connect(int ID, bool IsConnect, int Device)
        {
            EnumerateDevices(hardwareID);
        }

        /// <summary>
        /// Handles are passed to the driver without checking that they are in the matched list.
        /// </summary>
        internal void SetWOWBackColor(uint handle, ushort p, ushort p_3, ushort p_4)
        {
            driver.SetWOWBackColor(handle, p, p_3, p_4);
        }

        internal void SetWOWLightIntensity(uint handle, ushort p)
        {
            driver.SetWOWLightIntensity(handle, p);
        }

        internal void SetWOWLightPulsation(uint handle, ushort p)
        {
            driver.SetWOWLightPulsation(handle, p);
        }



        /// <summary>
        /// Forwards every argument to the driver unchanged, in the same order; X2GetParams mirrors
        /// it through out parameters.
        /// </summary>
        internal void X2SetParams(int profileNr, byte[] bitmap, uint exactLift, uint CpiLed1On, uint CpiLed2Off, bool HardwareAccell, uint IllumnationIntensity, uint IllumnationPulsation, uint LcdBrightness, uint LcdContrast, uint PollingRate, uint SsEtaim, uint SsExtAccel, uint SsFreeMove, byte wheelR, byte wheelG, byte wheelB, byte logoR, byte logoG, byte logoB, byte dpiHiR, byte dpiHiG, byte dpiHiB, byte dpiLoR, byte dpiLoG, byte dpiLoB, bool disableIllumination)
        {
            driver.X2SetParams(profileNr, bitmap, exactLift, CpiLed1On, CpiLed2Off, HardwareAccell, IllumnationIntensity, IllumnationPulsation, LcdBrightness, LcdContrast, PollingRate, SsEtaim, SsExtAccel, SsFreeMove, wheelR, wheelG, wheelB, logoR, logoG, logoB, dpiHiR, dpiHiG, dpiHiB, dpiLoR, dpiLoG, dpiLoB, disableIllumination);
        }

        internal void X2GetParams(int nr, out byte[] bitmap, out uint ExactLift, out uint CpiLed1On, out uint CpiLed2Off, out bool HardwareAccell, out uint IllumnationIntensity, out uint IllumnationPulsation, out uint LcdBrightness, out uint LcdContrast, out uint PollingRate, out uint SsEtaim, out uint SsExtAccel, out uint SsFreeMove, out byte wheelR, out byte wheelG, out byte wheelB, out byte logoR, out byte logoG, out byte logoB, out byte dpiHiR, out byte dpiHiG, out byte dpiHiB, out byte dpiLoR, out byte dpiLoG, out byte dpiLoB, out bool disableIllumination)
        {
            driver.X2GetParams(nr, out bitmap, out ExactLift, out CpiLed1On, out CpiLed2Off, out HardwareAccell, out IllumnationIntensity, out IllumnationPulsation, out LcdBrightness, out LcdContrast, out PollingRate, out SsEtaim, out SsExtAccel, out SsFreeMove, out wheelR, out wheelG, out wheelB, out logoR, out logoG, out logoB, out dpiHiR, out dpiHiG, out dpiHiB, out dpiLoR, out dpiLoG, out dpiLoB, out disableIllumination);
        }
    }
}
