/*
 * Wraps an ISSDriverWrapper so the rest of the plugin sees only devices whose hardware ID carries
 * one of two VID/PID pairs. Construction subscribes to the driver's connect, key and mouse events,
 * then builds the handle list, and each connect or disconnect rebuilds that list. Matched devices
 * are put into measure mode. Key and mouse measurements reach this class's own events only for IDs
 * in the list. Parameter writes pass straight through to the driver.
 */
using System;
using System.Collections.Generic;
using ISSPlugin;

namespace WoWWirelessPlugin
{
    public class DriverWrapper
    {
        private const string Vid = "VID";
        private const string Pid = "PID";
        private const string Sepparators = @"\&_";

        /// <summary>
        /// Either pattern counts as a match. Only their VID and PID tokens are compared, so the
        /// order of the parts in a hardware string does not matter.
        /// </summary>
        public static string zWoWWirelessBaseStr = @"PID_1332&VID_1038";
        public static string zWoWWirelessDeviceStr = @"PID_1330&VID_1038";

        private readonly ISSDriverWrapper _driver;
        private readonly string _hardwareID;
        private volatile bool _editorIsWatching;

        public bool EditorIsWatching
        {
            get { return this._editorIsWatching; }
            set { this._editorIsWatching = value; }
        }

        private List<uint> _handles = new List<uint>();
        private MesureKeyEventHandler _MeasureKey;
        private MesureMouseEventHandler _MeasureMouseMovement;

        public DriverWrapper(ISSDriverWrapper driver, string hardwareID)
        {
            _driver = driver;
            _driver.Connect += driver_Connect;
            _driver.MesureKey += driver_MesureKey;
            _driver.MesureMouse += driver_MesureMouse;
            _hardwareID = hardwareID;
            EnumerateDevices();
        }

        private void EnumerateDevices()
        {
            // A fresh list is built on each call, so devices the driver no longer reports drop out
            // instead of lingering.
            _handles = new List<uint>();
            // The driver is asked for the count on every pass, and each index from 0 to count-1 is
            // mapped to a device ID before its hardware ID is read.
            for (uint index = 0; index < _driver.EnumerateDevices(); index++)
            {
                uint id = _driver.GetDeviceID(index);
                string test = _driver.GetHardwareID(id);

                // A hardware ID that cannot be parsed is treated as not matching.
                bool matches;
                try
                {
                    matches = CheckDeviceSID(test, zWoWWirelessDeviceStr) || CheckDeviceSID(test, zWoWWirelessBaseStr);
                }
                catch (Exception)
                {
                    matches = false;
                }

                if (matches)
                {
                    _driver.SetMesureMode(id, true);
                    _handles.Add(id);
                }
            }
        }

        /// <summary>
        /// Returns true only when both the VID and the PID extracted from the two strings are equal
        /// by ordinal comparison; a parse error thrown by ExtractPart reaches the caller.
        /// </summary>
        private bool CheckDeviceSID(string deviceSID, string hardwareID)
        {
            if (ExtractVid(deviceSID) != ExtractVid(hardwareID))
            {
                return false;
            }
            if (ExtractPid(deviceSID) != ExtractPid(hardwareID))
            {
                return false;
            }
            return true;
        }

        public static string ExtractVid(string hardwareString)
        {
            return ExtractPart(hardwareString, Vid);
        }

        public static string ExtractPid(string hardwareString)
        {
            return ExtractPart(hardwareString, Pid);
        }

        /// <summary>
        /// Splits on backslash, ampersand and underscore, then returns the token after the one
        /// equal, ignoring case, to the requested part name. For example "PID_1332&amp;VID_1038"
        /// splits to PID, 1332, VID, 1038, so asking for VID returns "1038". When the first token
        /// is ACPI, the VID is fixed to "1038" and the PID is the second token minus its first
        /// three characters. If nothing matches, an exception is thrown.
        /// </summary>
        private static string ExtractPart(string hardwareString, string part)
        {
            string[] split = hardwareString.Split(Sepparators.ToCharArray());
            if (split.Length > 0)
            {
                if (split[0].Equals("ACPI", StringComparison.InvariantCultureIgnoreCase))
                {
                    if (part.Equals("vid", StringComparison.InvariantCultureIgnoreCase))
                        return "1038";
                    if (part.Equals("pid", StringComparison.InvariantCultureIgnoreCase))
                        return split[1].Substring(3);
                }
                else
                {
                    for (int j = 0; j < split.Length; j++)
                    {
                        if (split[j].ToLowerInvariant() == part.ToLowerInvariant())
                        {
                            return split[j + 1];
                        }
                    }
                }
            }
            throw new Exception("Error parsing pid");
        }

        public IEnumerable<uint> EnumerateHandles()
        {
            // Iteration is deferred, so the list read is whichever one is current when enumeration
            // starts.
            foreach (uint handle in this._handles)
                yield return handle;
        }

        private void driver_MesureMouse(uint ID, int MoveX, int MoveY, int MoveW)
        {
            // Forwarded only when a subscriber exists and the ID belongs to a matched device;
            // measurements from other devices are dropped.
            if (_MeasureMouseMovement != null)
                if (this._handles.Contains(ID))
                    _MeasureMouseMovement(ID, MoveX, MoveY, MoveW);
        }

        public event MesureKeyEventHandler MeasureKey
        {
            add { this._MeasureKey += value; }
            remove { this._MeasureKey -= value; }
        }

        public event MesureMouseEventHandler MeasureMouseMovement
        {
            add { this._MeasureMouseMovement += value; }
            remove { this._MeasureMouseMovement -= value; }
        }

        private void driver_MesureKey(uint ID, uint UsagePage, uint UsageID, bool IsPress, uint ClickTime)
        {
            if (_MeasureKey != null)
                if (this._handles.Contains(ID))
                    _MeasureKey(ID, UsagePage, UsageID, IsPress, ClickTime);
        }

        /// <summary>
        /// The arguments are ignored: any connect or disconnect triggers a full re-enumeration.
        /// </summary>
        private void driver_Connect(int ID, bool IsConnect, int Device)
        {
            this.EnumerateDevices();
        }

        public void WoWWirelessSetParams(uint cpi1, uint cpi2, uint intensity, uint pulsation, uint polling, uint lift, bool isInGameMode)
        {
            _driver.WoWWirelessSetParams(cpi1, cpi2, intensity, pulsation, polling, lift, isInGameMode);
        }
    }
}
