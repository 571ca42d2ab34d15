// Stand-in for the device driver layer: the boards' function keys and macros, and the mice's on-board mappings.
using System;
using System.Collections.Generic;
using DriverCommunication.ActionMemmory;

namespace DriverCommunication
{
    /// <summary>
    /// Function keys and macros of the second board version, on-board mouse profiles,
    /// versions, regions, battery and flashing.
    /// </summary>
    public partial class BusDriverWrapper
    {
        private const int OnBoardProfileCount = 5;
        private const uint HardwareVersion = 1;
        private const uint CurrentRomNumber = 1;

        private readonly OnBoardProfiles x2Profiles = new OnBoardProfiles();
        private readonly OnBoardProfiles mlgProfiles = new OnBoardProfiles();
        private readonly Dictionary<int, object[]> x2Params = new Dictionary<int, object[]>();
        private int apexRawRegionID;
        private int apexRegionID;
        private byte msiRegionID;

        #region Function keys and macros

        /// <summary>
        /// Takes the function keys to be written to a board and gives back those whose macro id
        /// differs from the one on the board (they need WriteFunctionKey). The board's table then
        /// holds the new ids; guids gives the whole table for WriteMacroTable.
        /// </summary>
        public List<SSShiftFunctionKeyIDWithGuid> UpdateFunctionKeyTable(IEnumerable<SSShiftFunctionKeyIDWithGuid> keys, uint handle, out Guid[] guids)
        {
            var toWrite = new List<SSShiftFunctionKeyIDWithGuid>();
            HeldDevice dev = Find(handle);
            if (dev == null)
            {
                guids = new Guid[0];
                return toWrite;
            }
            foreach (SSShiftFunctionKeyIDWithGuid key in keys)
            {
                var slot = new FunctionKeySlot(key.KeyNr, key.LayerNr);
                Guid current;
                if (!dev.FunctionKeyGuids.TryGetValue(slot, out current) || current != key.Guid)
                {
                    toWrite.Add(key);
                }
                dev.FunctionKeyGuids[slot] = key.Guid;
            }
            guids = new List<Guid>(dev.FunctionKeyGuids.Values).ToArray();
            return toWrite;
        }

        public void WriteFunctionKey(SSShiftDeviceFunctionKeyID id, List<FunctionKeyAction> macro)
        {
            HeldDevice dev = Find(id.DeviceHandle);
            if (dev != null)
            {
                dev.Macros[new FunctionKeySlot(id.KeyNr, id.LayerNr)] = new List<FunctionKeyAction>(macro);
            }
        }

        public void WriteMacroTable(uint handle, Guid[] guids)
        {
            Remember("WriteMacroTable", handle, guids);
        }

        /// <summary>
        /// The function keys a board holds, by macro id.
        /// </summary>
        public Dictionary<Guid, SSShiftDeviceFunctionKeyID> EnumerateFunctionKeys(uint handle)
        {
            var ret = new Dictionary<Guid, SSShiftDeviceFunctionKeyID>();
            HeldDevice dev = Find(handle);
            if (dev != null)
            {
                foreach (KeyValuePair<FunctionKeySlot, Guid> item in dev.FunctionKeyGuids)
                {
                    ret[item.Value] = new SSShiftDeviceFunctionKeyID(item.Key.KeyNr, item.Key.LayerNr, handle);
                }
            }
            return ret;
        }

        /// <summary>
        /// A function key with its macro; null when the board holds nothing for it.
        /// </summary>
        public SSShiftFunctionKey ReadFunctionKey(SSShiftDeviceFunctionKeyID id)
        {
            HeldDevice dev = Find(id.DeviceHandle);
            var slot = new FunctionKeySlot(id.KeyNr, id.LayerNr);
            if (dev == null || !dev.FunctionKeyGuids.ContainsKey(slot))
            {
                return null;
            }
            List<FunctionKeyAction> macro;
            if (!dev.Macros.TryGetValue(slot, out macro))
            {
                macro = new List<FunctionKeyAction>();
            }
            return new SSShiftFunctionKey(new List<FunctionKeyAction>(macro));
        }

        /// <summary>
        /// Adds every function key a board holds to keys.
        /// </summary>
        public void ReadDeviceFunctionKeys(uint handle, SSShiftFunctionKeys keys)
        {
            foreach (SSShiftDeviceFunctionKeyID id in EnumerateFunctionKeys(handle).Values)
            {
                keys.Add(ReadFunctionKey(id));
            }
        }

        public void ClearAllMacros(uint handle)
        {
            HeldDevice dev = Find(handle);
            if (dev != null)
            {
                dev.FunctionKeyGuids.Clear();
                dev.Macros.Clear();
            }
        }

        public void SetZBordMode(bool mode)
        {
            CurrentZboardMode = mode;
        }

        public bool CurrentZboardMode { get; private set; }

        public bool ChangingZBoardMode
        {
            get { return false; }
        }

        #endregion

        #region On-board mouse profiles

        /// <param name="profileNr">0-based.</param>
        public void X2FeedMappings(uint profileNr, List<X2MappingAbstract> mappings)
        {
            x2Profiles.Mappings[profileNr] = new List<X2MappingAbstract>(mappings);
        }

        public void MLGFeedMappings(uint profileNr, List<X2MappingAbstract> mappings)
        {
            mlgProfiles.Mappings[profileNr] = new List<X2MappingAbstract>(mappings);
        }

        /// <summary>
        /// The buttons of a profile as macros: a key button reads back as a macro that presses
        /// the key and one that releases it.
        /// </summary>
        public List<X2MacroButtonMapping> X2LoadMappings(uint profileNr)
        {
            return x2Profiles.LoadMappings(profileNr);
        }

        public List<X2MacroButtonMapping> MLGLoadMappings(uint profileNr)
        {
            return mlgProfiles.LoadMappings(profileNr);
        }

        public void X2SetProfileName(uint profileNr, string name, bool orientation)
        {
            x2Profiles.SetName(profileNr, name, orientation);
        }

        public void MLGSetProfileName(uint profileNr, string name, bool orientation)
        {
            mlgProfiles.SetName(profileNr, name, orientation);
        }

        /// <summary>
        /// A profile's name ("Profile n", n 1-based, until one is set) and orientation.
        /// </summary>
        public void X2GetProfileName(uint profileNr, out string name, out bool orientation)
        {
            x2Profiles.GetName(profileNr, out name, out orientation);
        }

        public void MLGGetProfileName(uint profileNr, out string name, out bool orientation)
        {
            mlgProfiles.GetName(profileNr, out name, out orientation);
        }

        /// <summary>
        /// The names of the profiles keyed 1 to 5.
        /// </summary>
        public Dictionary<int, string> X2GetProfileNames()
        {
            return x2Profiles.GetNames();
        }

        public Dictionary<int, string> MLGGetProfileNames()
        {
            return mlgProfiles.GetNames();
        }

        public void X2SetParams(int profileNr, byte[] bitmap, uint exactLift, uint cpiLed1On, uint cpiLed2Off, bool hardwareAccell, uint illumnationIntensity, uint illumnationPulsation, uint lcdBrightness, uint lcdContrast, uint pollingRate, uint ssEtaim, uint ssExtAccel, uint ssFreeMove, byte wheelR, byte wheelG, byte wheelB, byte logoR, byte logoG, byte logoB, byte dpiHiR, byte dpiHiG, byte dpiHiB, byte dpiLoR, byte dpiLoG, byte dpiLoB, bool disableIllumination)
        {
            x2Params[profileNr] = new object[]
            {
                bitmap, exactLift, cpiLed1On, cpiLed2Off, hardwareAccell, illumnationIntensity, illumnationPulsation,
                lcdBrightness, lcdContrast, pollingRate, ssEtaim, ssExtAccel, ssFreeMove,
                wheelR, wheelG, wheelB, logoR, logoG, logoB, dpiHiR, dpiHiG, dpiHiB, dpiLoR, dpiLoG, dpiLoB,
                disableIllumination
            };
        }

        /// <summary>
        /// What X2SetParams stored for the profile; zeros and an empty bitmap before that.
        /// </summary>
        public void X2GetParams(int profileNr, out byte[] bitmap, out uint exactLift, out uint cpiLed1On, out uint cpiLed2Off, out bool hardwareAccell, out uint illumnationIntensity, out uint illumnationPulsation, out uint lcdBrightness, out uint lcdContrast, out uint pollingRate, out uint ssEtaim, out uint ssExtAccel, out uint ssFreeMove, out byte wheelR, out byte wheelG, out byte wheelB, out byte logoR, out byte logoG, out byte logoB, out byte dpiHiR, out byte dpiHiG, out byte dpiHiB, out byte dpiLoR, out byte dpiLoG, out byte dpiLoB, out bool disableIllumination)
        {
            object[] p;
            if (!x2Params.TryGetValue(profileNr, out p))
            {
                p = new object[]
                {
                    new byte[0], 0u, 0u, 0u, false, 0u, 0u, 0u, 0u, 0u, 0u, 0u, 0u,
                    (byte)0, (byte)0, (byte)0, (byte)0, (byte)0, (byte)0, (byte)0, (byte)0, (byte)0, (byte)0, (byte)0, (byte)0,
                    false
                };
            }
            bitmap = (byte[])p[0];
            exactLift = (uint)p[1];
            cpiLed1On = (uint)p[2];
            cpiLed2Off = (uint)p[3];
            hardwareAccell = (bool)p[4];
            illumnationIntensity = (uint)p[5];
            illumnationPulsation = (uint)p[6];
            lcdBrightness = (uint)p[7];
            lcdContrast = (uint)p[8];
            pollingRate = (uint)p[9];
            ssEtaim = (uint)p[10];
            ssExtAccel = (uint)p[11];
            ssFreeMove = (uint)p[12];
            wheelR = (byte)p[13];
            wheelG = (byte)p[14];
            wheelB = (byte)p[15];
            logoR = (byte)p[16];
            logoG = (byte)p[17];
            logoB = (byte)p[18];
            dpiHiR = (byte)p[19];
            dpiHiG = (byte)p[20];
            dpiHiB = (byte)p[21];
            dpiLoR = (byte)p[22];
            dpiLoG = (byte)p[23];
            dpiLoB = (byte)p[24];
            disableIllumination = (bool)p[25];
        }

        /// <summary>
        /// The lifetime click counts of the mouse; the stand-in counts none.
        /// </summary>
        public void D3GetClickCount(out uint left, out uint right, out uint button3, out uint button4, out uint button5, out uint button6, out uint button7)
        {
            left = 0;
            right = 0;
            button3 = 0;
            button4 = 0;
            button5 = 0;
            button6 = 0;
            button7 = 0;
        }

        #endregion

        #region Versions

        /// <summary>
        /// The firmware version of the first device with this id; 0 when none is connected.
        /// </summary>
        public int GetSWVersion(DeviceHID id)
        {
            HeldDevice dev = busDriverState ? FindFirst(id) : null;
            return dev == null ? 0 : DefaultFirmwareVersion;
        }

        /// <summary>
        /// The firmware version of a connected headset of either kind; 0 when none is connected.
        /// </summary>
        public int GetD3HeadsetFWVersion()
        {
            HeldDevice dev = busDriverState ? FindFirst(zD3HeadsetPID, zSiberiaFrostHeadsetPID) : null;
            return dev == null ? 0 : DefaultFirmwareVersion;
        }

        /// <summary>
        /// The firmware version of the connected controller as text; empty when none is connected.
        /// </summary>
        public string GetFreeDeviceVersion()
        {
            int version = GetSWVersion(zFREEPID);
            return version == 0 ? "" : version.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        public void GetVersion(uint handle, out uint hardwareVersion, out uint firmwareVersion)
        {
            HeldDevice dev = Find(handle);
            hardwareVersion = dev == null ? 0 : HardwareVersion;
            firmwareVersion = dev == null ? 0 : (uint)DefaultFirmwareVersion;
        }

        /// <summary>
        /// Whether a board's firmware is current: true for a held device, null for an unknown
        /// handle.
        /// </summary>
        public bool? V2IsUptoDate(uint handle)
        {
            if (Find(handle) == null)
            {
                return null;
            }
            return true;
        }

        #endregion

        #region Regions

        public int GetApexRawRegionID()
        {
            return apexRawRegionID;
        }

        public void SetApexRawRegionID(byte regionID, bool doDisconnect)
        {
            apexRawRegionID = regionID;
        }

        public int GetApexRegionID()
        {
            return apexRegionID;
        }

        public void SetApexRegionID(byte regionID, bool doDisconnect)
        {
            apexRegionID = regionID;
        }

        public byte GetMSIRegionID()
        {
            return msiRegionID;
        }

        public void SetMSIRegionID(byte regionID, bool doDisconnect)
        {
            msiRegionID = regionID;
        }

        public void DisconnectApex()
        {
            Remember("DisconnectApex");
        }

        #endregion

        #region Wireless and battery

        /// <summary>
        /// The charger is off (0) and the battery full (100).
        /// </summary>
        public void WoWWirelessGetBatteryParams(ref uint chargerState, ref uint batteryStatus)
        {
            chargerState = 0;
            batteryStatus = 100;
        }

        /// <summary>
        /// The wireless link of the first base: state 1 and strength 100 while a base is connected
        /// (its device is always attached), 0 and 0 otherwise.
        /// </summary>
        public void WoWWirelessGetWirelessParams(ref int state, ref int strength)
        {
            HeldDevice dev = busDriverState ? FindFirst(zWoWWirelessBase) : null;
            bool attached = dev != null;
            state = attached ? 1 : 0;
            strength = attached ? 100 : 0;
        }

        #endregion

        #region Flashing

        /// <summary>
        /// Set by the flashing code once it has flashed.
        /// </summary>
        public static bool IsFlashed { get; set; }

        public bool KeyboardInBootMode
        {
            get { return false; }
        }

        public bool CheckIfBootmodeDeviceExists()
        {
            return false;
        }

        public void RebootZBoardIntoBootMode(uint handle)
        {
            Remember("RebootZBoardIntoBootMode", handle);
        }

        /// <summary>
        /// Burns a firmware file: reports 100 percent with status 0 through OnBurnProgress.
        /// </summary>
        public void UpdateFlash(string fileName)
        {
            Remember("UpdateFlash", fileName);
            if (OnBurnProgress != null)
            {
                OnBurnProgress(100, 0);
            }
        }

        public void CMP_WaitNoPendingInstallEvents()
        {
        }

        /// <summary>
        /// The keyset ROM number of a board; every board holds the current one.
        /// </summary>
        public uint GetROMNR(uint handle)
        {
            return CurrentRomNumber;
        }

        public bool DeviceROMIsOutdated(uint rom)
        {
            return rom < CurrentRomNumber;
        }

        public bool CheckIfDeviceIsOldROM(uint handle)
        {
            return DeviceROMIsOutdated(GetROMNR(handle));
        }

        /// <summary>
        /// Eight upper-case hex digits, e.g. 1 gives "00000001".
        /// </summary>
        public static string ToStringRomID(uint rom)
        {
            return rom.ToString("X8", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The update file for a ROM, named "old-new.asm".
        /// </summary>
        public string GetRomUpdateFile(string romID)
        {
            return romID + "-" + ToStringRomID(CurrentRomNumber) + ".asm";
        }

        public void UpdateKeyset(uint handle, string fileName)
        {
            Remember("UpdateKeyset", handle, fileName);
        }

        #endregion

        #region Stored forms

        private struct FunctionKeySlot : IEquatable<FunctionKeySlot>
        {
            private readonly int keyNr;
            private readonly int layerNr;

            public FunctionKeySlot(int keyNr, int layerNr)
            {
                this.keyNr = keyNr;
                this.layerNr = layerNr;
            }

            public int KeyNr
            {
                get { return keyNr; }
            }

            public int LayerNr
            {
                get { return layerNr; }
            }

            public bool Equals(FunctionKeySlot other)
            {
                return keyNr == other.keyNr && layerNr == other.layerNr;
            }

            public override bool Equals(object obj)
            {
                return obj is FunctionKeySlot && Equals((FunctionKeySlot)obj);
            }

            public override int GetHashCode()
            {
                return (keyNr << 16) ^ layerNr;
            }
        }

        /// <summary>
        /// The profiles a mouse keeps: names, orientations and button mappings, by 0-based number.
        /// </summary>
        private class OnBoardProfiles
        {
            private readonly Dictionary<uint, string> names = new Dictionary<uint, string>();
            private readonly Dictionary<uint, bool> orientations = new Dictionary<uint, bool>();

            public OnBoardProfiles()
            {
                Mappings = new Dictionary<uint, List<X2MappingAbstract>>();
            }

            public Dictionary<uint, List<X2MappingAbstract>> Mappings { get; private set; }

            public void SetName(uint profileNr, string name, bool orientation)
            {
                names[profileNr] = name;
                orientations[profileNr] = orientation;
            }

            public void GetName(uint profileNr, out string name, out bool orientation)
            {
                if (!names.TryGetValue(profileNr, out name))
                {
                    name = "Profile " + (profileNr + 1);
                }
                orientations.TryGetValue(profileNr, out orientation);
            }

            public Dictionary<int, string> GetNames()
            {
                var ret = new Dictionary<int, string>();
                for (uint nr = 0; nr < OnBoardProfileCount; nr++)
                {
                    string name;
                    bool orientation;
                    GetName(nr, out name, out orientation);
                    ret.Add((int)nr + 1, name);
                }
                return ret;
            }

            public List<X2MacroButtonMapping> LoadMappings(uint profileNr)
            {
                var ret = new List<X2MacroButtonMapping>();
                List<X2MappingAbstract> stored;
                if (!Mappings.TryGetValue(profileNr, out stored))
                {
                    return ret;
                }
                foreach (X2MappingAbstract mapping in stored)
                {
                    var macro = mapping as X2MacroButtonMapping;
                    if (macro != null)
                    {
                        ret.Add(macro);
                        continue;
                    }
                    var key = mapping as X2KeyButtonMapping;
                    if (key != null)
                    {
                        ret.Add(AsMacro(key));
                    }
                }
                return ret;
            }

            /// <summary>
            /// Function 2 sends a key (event type 1), any other a mouse click (event type 0x10).
            /// </summary>
            private static X2MacroButtonMapping AsMacro(X2KeyButtonMapping key)
            {
                uint eventType = key.Function == 2 ? 1u : 0x10u;
                var press = new X2MacroEvent(key.ButtonIndex, 0, eventType, key.Code, 0, 0);
                var release = new X2MacroEvent(key.ButtonIndex, 0, eventType, key.Code, 1, 0);
                return new X2MacroButtonMapping(
                    new X2Macro(new List<X2MacroEvent> { press }, key.ButtonIndex, 1, 0, 0),
                    new X2Macro(new List<X2MacroEvent> { release }, key.ButtonIndex, 1, 0, 0),
                    key.ButtonIndex, key.Function, 0, 0, 0, 0);
            }
        }

        #endregion
    }
}
