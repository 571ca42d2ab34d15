// Stand-in for the device driver layer. No device is opened: it reports the devices it is
// told of (the RENMERIA_DEVICES environment variable, read when the driver connects, and
// AddDevice/RemoveDevice at run time), records what the engine writes to them and the steps of
// the action lists it executes, and raises the driver's measure events when a caller asks it
// to (RaiseMesureKey, RaiseMesureMouse).

using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using ISSPlugin;

namespace DriverCommunication
{
    /// <summary>
    /// The device driver as the engine and the plug-ins see it. One instance serves the whole
    /// process (BusDriverInstance). Devices are known by a handle, given out from 1 upward.
    /// </summary>
    public partial class BusDriverWrapper : ISSDriverWrapper
    {
        /// <summary>
        /// Semicolon-separated hardware ids of the devices reported when the driver connects,
        /// e.g. "USB\VID_1038&amp;PID_1361&amp;MI_00;USB\VID_1038&amp;PID_1100".
        /// </summary>
        private const string DevicesVariable = "RENMERIA_DEVICES";

        private const int DefaultVid = 0x1038;
        private const int DefaultFirmwareVersion = 100;

        #region Product ids

        public static readonly DeviceHID zBoardPID2 = new DeviceHID(0x1100, DefaultVid);
        public static readonly DeviceHID zApexRawPID = new DeviceHID(0x1200, DefaultVid);
        public static readonly DeviceHID zApexPID = new DeviceHID(0x1202, DefaultVid);
        public static readonly DeviceHID zMSIGT70 = new DeviceHID(0x303, DefaultVid);
        public static readonly DeviceHID zMSIGT60 = new DeviceHID(0x304, DefaultVid);
        public static readonly DeviceHID zMSIGE60 = new DeviceHID(0x305, DefaultVid);
        public static readonly DeviceHID zMSIGE70 = new DeviceHID(0x306, DefaultVid);
        public static readonly DeviceHID zMSIGE60C = new DeviceHID(0x307, DefaultVid);
        public static readonly DeviceHID zMSIGE70C = new DeviceHID(0x308, DefaultVid);
        public static readonly DeviceHID zMSIGS70 = new DeviceHID(0x309, DefaultVid);
        public static readonly DeviceHID zMSIGS60 = new DeviceHID(0x30A, DefaultVid);
        public static readonly DeviceHID zMSIGT72 = new DeviceHID(0x30B, DefaultVid);
        public static readonly DeviceHID zWoWGold = new DeviceHID(0x1311, DefaultVid);
        public static readonly DeviceHID zWoWWirelessDevice = new DeviceHID(0x1330, DefaultVid);
        public static readonly DeviceHID zWoWWirelessBase = new DeviceHID(0x1332, DefaultVid);
        public static readonly DeviceHID zSenseiPID = new DeviceHID(0x1361, DefaultVid);
        public static readonly DeviceHID zD3PID = new DeviceHID(0x1362, DefaultVid);
        public static readonly DeviceHID zKana = new DeviceHID(0x1364, DefaultVid);
        public static readonly DeviceHID zMLGSensei = new DeviceHID(0x136B, DefaultVid);
        public static readonly DeviceHID zKanaV2 = new DeviceHID(0x137A, DefaultVid);
        public static readonly DeviceHID zKinzuV2 = new DeviceHID(0x1401, DefaultVid);
        public static readonly DeviceHID zKinzuV21 = new DeviceHID(0x1402, DefaultVid);
        public static readonly DeviceHID zDOTA2 = new DeviceHID(0x1403, DefaultVid);
        public static readonly DeviceHID zCSGO = new DeviceHID(0x1404, DefaultVid);
        public static readonly DeviceHID zSenseiRaw = new DeviceHID(0x1405, DefaultVid);
        public static readonly DeviceHID zGW2Sensei = new DeviceHID(0x1406, DefaultVid);
        public static readonly DeviceHID zCODSensei = new DeviceHID(0x1407, DefaultVid);
        public static readonly DeviceHID zWoTMouse = new DeviceHID(0x1408, DefaultVid);
        public static readonly DeviceHID zGW2KBPID = new DeviceHID(0x1409, DefaultVid);
        public static readonly DeviceHID zFREEPID = new DeviceHID(0x140A, DefaultVid);
        public static readonly DeviceHID zSiberiaFrostHeadsetPID = new DeviceHID(0x140B, DefaultVid);
        public static readonly DeviceHID zD3HeadsetPID = new DeviceHID(0x8888, DefaultVid);

        /// <summary>
        /// The first board version, which has covers but no function-key macros.
        /// </summary>
        private static readonly DeviceHID zBoardPID1 = new DeviceHID(0x1000, DefaultVid);

        #endregion

        private static readonly BusDriverWrapper instance = new BusDriverWrapper();

        /// <summary>
        /// Devices in the order they were added. Headsets are held here too but are not
        /// enumerated: the driver reports them through OnNonIDDeviceStateChange and
        /// ConnectedHeadsetType.
        /// </summary>
        private readonly List<HeldDevice> devices = new List<HeldDevice>();
        private readonly List<string> executedSteps = new List<string>();
        private readonly Dictionary<string, object[]> lastParams = new Dictionary<string, object[]>();
        private uint nextHandle = 1;
        private bool busDriverState;
        private bool configuredDevicesRead;

        private BusDriverWrapper()
        {
        }

        public static BusDriverWrapper BusDriverInstance
        {
            get { return instance; }
        }

        #region Events

        public event ConnectEventHandler OnConnect;
        public event MesureKeyEventHandler OnMesureKey;
        public event MesureMouseEventHandler MesureMouse;
        public event RecordKeyEventHandler OnRecordKey;
        public event ExternalActionEventHandler OnExternalAction;
        public event EventHandler<BusDriverStateEventArgs> OnBusDriverStateChanged;
        public event NonIDDeviceStateChangeHandler OnNonIDDeviceStateChange;
        public event ExternalExitRequestHandler ExternalExitRequest;
        public event RequestRegionInputHandler RequestRegionInput;
        public event EventHandler RequestApexRawFWUpdate;
        public event LayerChangedHandler LayerChanged;
        public event KeyboardFailedHandler OnApexKeyboardFailed;
        public event EventHandler<WirelessDeviceStateChangeArgs> WirelessDeviceStateChange;
        public event ZBoardKeysetHandler OnZBoardKeyset;
        public event BurnProgressHandler OnBurnProgress;

        event ConnectEventHandler ISSDriverWrapper.Connect
        {
            add { OnConnect += value; }
            remove { OnConnect -= value; }
        }

        event MesureKeyEventHandler ISSDriverWrapper.MesureKey
        {
            add { OnMesureKey += value; }
            remove { OnMesureKey -= value; }
        }

        #endregion

        #region What a caller can read

        /// <summary>
        /// Every step of every action list executed, in order (see ActionListExecute for the form
        /// of a step).
        /// </summary>
        public List<string> ExecutedSteps
        {
            get { return executedSteps; }
        }

        /// <summary>
        /// The last arguments of each write call that has no read-back call, keyed by the
        /// call's name (e.g. "WoWWirelessSetParams", "D3HeadsetSetParams", "KKSetParams",
        /// "ApexSetParams", "GT70SetParams", "FreeSetSSEMode", "UpdateFlash", "SetDeviceEntry",
        /// "WriteMacroTable").
        /// </summary>
        public Dictionary<string, object[]> LastParams
        {
            get { return lastParams; }
        }

        #endregion

        #region Connection

        /// <summary>
        /// Connects the driver. The first connection reports the devices named in
        /// RENMERIA_DEVICES (without OnConnect events: they are there already when the engine
        /// enumerates).
        /// </summary>
        public static bool InitializeBusDriver()
        {
            if (!instance.configuredDevicesRead)
            {
                instance.configuredDevicesRead = true;
                string configured = Environment.GetEnvironmentVariable(DevicesVariable);
                if (!string.IsNullOrEmpty(configured))
                {
                    foreach (string hardwareID in configured.Split(';'))
                    {
                        if (hardwareID.Trim().Length > 0)
                        {
                            instance.HoldDevice(hardwareID.Trim());
                        }
                    }
                }
            }
            instance.SetBusDriverState(true);
            return true;
        }

        public bool BusDriverState
        {
            get { return busDriverState; }
        }

        public void Disconnect()
        {
            SetBusDriverState(false);
        }

        public void Reconnect()
        {
            SetBusDriverState(true);
        }

        private void SetBusDriverState(bool newState)
        {
            if (busDriverState == newState)
            {
                return;
            }
            busDriverState = newState;
            if (OnBusDriverStateChanged != null)
            {
                OnBusDriverStateChanged(this, new BusDriverStateEventArgs(newState));
            }
        }

        #endregion

        #region Devices

        /// <summary>
        /// Plugs in a device: it is held with a new handle and, while the driver is connected,
        /// OnConnect (or OnNonIDDeviceStateChange for a headset) is raised for it.
        /// </summary>
        /// <returns>The device's handle.</returns>
        public uint AddDevice(string hardwareId)
        {
            HeldDevice dev = HoldDevice(hardwareId);
            if (busDriverState)
            {
                RaiseConnect(dev);
            }
            return dev.Handle;
        }

        /// <summary>
        /// Unplugs a device; while the driver is connected, the disconnect is raised as in
        /// AddDevice. Returns false for an unknown handle.
        /// </summary>
        public bool RemoveDevice(uint handle)
        {
            HeldDevice dev = Find(handle);
            if (dev == null)
            {
                return false;
            }
            int deviceNr = EnumeratedDevices().IndexOf(dev);
            devices.Remove(dev);
            if (busDriverState)
            {
                if (dev.IsHeadset)
                {
                    RaiseNonIDDeviceStateChange(dev, true, false);
                }
                else if (OnConnect != null)
                {
                    OnConnect((int)dev.Handle, false, deviceNr);
                }
            }
            return true;
        }

        private HeldDevice HoldDevice(string hardwareId)
        {
            var dev = new HeldDevice(nextHandle++, hardwareId);
            devices.Add(dev);
            return dev;
        }

        private void RaiseConnect(HeldDevice dev)
        {
            if (dev.IsHeadset)
            {
                RaiseNonIDDeviceStateChange(dev, false, true);
            }
            else if (OnConnect != null)
            {
                OnConnect((int)dev.Handle, true, EnumeratedDevices().IndexOf(dev));
            }
        }

        private void RaiseNonIDDeviceStateChange(HeldDevice dev, bool oldState, bool newState)
        {
            if (OnNonIDDeviceStateChange != null)
            {
                OnNonIDDeviceStateChange(dev.ID.MakeHardwareSID(), oldState, newState);
            }
        }

        private List<HeldDevice> EnumeratedDevices()
        {
            var ret = new List<HeldDevice>();
            if (!busDriverState)
            {
                return ret;
            }
            foreach (HeldDevice dev in devices)
            {
                if (!dev.IsHeadset)
                {
                    ret.Add(dev);
                }
            }
            return ret;
        }

        private HeldDevice Find(uint handle)
        {
            foreach (HeldDevice dev in devices)
            {
                if (dev.Handle == handle)
                {
                    return dev;
                }
            }
            return null;
        }

        private HeldDevice FindFirst(params DeviceHID[] ids)
        {
            foreach (HeldDevice dev in devices)
            {
                foreach (DeviceHID id in ids)
                {
                    if (dev.ID.Equals(id))
                    {
                        return dev;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The number of connected devices (0 while the driver is disconnected).
        /// </summary>
        public uint EnumerateDevices()
        {
            return (uint)EnumeratedDevices().Count;
        }

        /// <summary>
        /// The handle of the device at an enumeration index.
        /// </summary>
        public uint GetDeviceID(uint index)
        {
            List<HeldDevice> list = EnumeratedDevices();
            if (index >= list.Count)
            {
                throw new ArgumentOutOfRangeException("index", "No device at this index");
            }
            return list[(int)index].Handle;
        }

        /// <summary>
        /// The device's hardware id. A wireless base reports the id of the wireless device it
        /// serves (its product id replaced); GetHardwareIDDontReplace gives its own.
        /// </summary>
        public string GetHardwareID(uint id)
        {
            HeldDevice dev = FindKnown(id);
            if (dev.ID.Equals(zWoWWirelessBase))
            {
                return Regex.Replace(dev.HardwareID, "PID_" + DeviceHID.IntToHexString(zWoWWirelessBase.Pid),
                    "PID_" + DeviceHID.IntToHexString(zWoWWirelessDevice.Pid), RegexOptions.IgnoreCase);
            }
            return dev.HardwareID;
        }

        public string GetHardwareIDDontReplace(uint id)
        {
            return FindKnown(id).HardwareID;
        }

        private HeldDevice FindKnown(uint id)
        {
            HeldDevice dev = Find(id);
            if (dev == null)
            {
                throw new ArgumentException("Unknown device handle " + id, "id");
            }
            return dev;
        }

        /// <summary>
        /// Runs an action for each connected device with its hardware id and handle.
        /// </summary>
        public void RunAction(Action<string, uint> action)
        {
            foreach (HeldDevice dev in EnumeratedDevices())
            {
                action(GetHardwareID(dev.Handle), dev.Handle);
            }
        }

        public bool IsConnected(DeviceHID id)
        {
            return busDriverState && FindFirst(id) != null;
        }

        public HeadsetTypeEnum ConnectedHeadsetType
        {
            get
            {
                if (!busDriverState)
                {
                    return HeadsetTypeEnum.None;
                }
                if (FindFirst(zD3HeadsetPID) != null)
                {
                    return HeadsetTypeEnum.D3;
                }
                if (FindFirst(zSiberiaFrostHeadsetPID) != null)
                {
                    return HeadsetTypeEnum.SiberiaFrost;
                }
                return HeadsetTypeEnum.None;
            }
        }

        public static bool DeviceIsZboardV1(DeviceHID id)
        {
            return zBoardPID1.Equals(id);
        }

        public static bool DeviceIsZboardV2(DeviceHID id)
        {
            return zBoardPID2.Equals(id);
        }

        public static bool DeviceIsUsingCovers(DeviceHID id)
        {
            return id != null && DeviceUsesCover(id.Pid);
        }

        public static bool DeviceUsesCover(int pid)
        {
            return pid == zBoardPID1.Pid || pid == zBoardPID2.Pid;
        }

        public static bool DeviceIsWoWGold(DeviceHID id)
        {
            return zWoWGold.Equals(id);
        }

        public static bool DeviceIsWoWWireless(DeviceHID id)
        {
            return zWoWWirelessDevice.Equals(id);
        }

        public static bool DeviceIsWoWWirelessBase(DeviceHID id)
        {
            return zWoWWirelessBase.Equals(id);
        }

        /// <summary>
        /// Whether a wireless base has its device attached: Attached for a held device, Detached
        /// for an unknown handle.
        /// </summary>
        public WirelessDeviceState GetWirelessDeviceState(uint id)
        {
            return Find(id) == null ? WirelessDeviceState.Detached : WirelessDeviceState.Attached;
        }

        #endregion

        #region Measure and record

        /// <summary>
        /// Devices in measure mode report their keys and mouse moves through OnMesureKey and
        /// MesureMouse.
        /// </summary>
        public void SetMesureMode(uint id, bool mode)
        {
            HeldDevice dev = Find(id);
            if (dev != null)
            {
                dev.MesureMode = mode;
            }
        }

        public void SetRecordMode(bool mode)
        {
            CurrentRecordMode = mode;
        }

        public bool CurrentRecordMode { get; private set; }

        /// <summary>
        /// Raises OnMesureKey (MesureKey) for a key of a device in measure mode.
        /// </summary>
        public void RaiseMesureKey(uint id, uint page, uint usage, bool isPress, uint clickTime)
        {
            HeldDevice dev = Find(id);
            if (dev == null || !dev.MesureMode || !busDriverState || OnMesureKey == null)
            {
                return;
            }
            OnMesureKey(id, page, usage, isPress, clickTime);
        }

        /// <summary>
        /// Raises MesureMouse for a mouse move of a device in measure mode.
        /// </summary>
        public void RaiseMesureMouse(uint id, int moveX, int moveY, int moveW)
        {
            HeldDevice dev = Find(id);
            if (dev == null || !dev.MesureMode || !busDriverState || MesureMouse == null)
            {
                return;
            }
            MesureMouse(id, moveX, moveY, moveW);
        }

        public void SimulateUserSwith(bool p)
        {
            Remember("SimulateUserSwith", p);
        }

        #endregion

        #region Set-params calls of the plug-ins and devices

        public void WoWWirelessSetParams(uint cpi1, uint cpi2, uint intensity, uint pulsation, uint polling, uint lift, bool isInGameMode)
        {
            Remember("WoWWirelessSetParams", cpi1, cpi2, intensity, pulsation, polling, lift, isInGameMode);
        }

        public void D3HeadsetSetParams(Dictionary<int, int> mixer, int preamp, int mic, int intensity, int pulsation)
        {
            Remember("D3HeadsetSetParams", mixer, preamp, mic, intensity, pulsation);
        }

        public void KKSetParams(string hardwareID, uint cpiLed1, uint cpiLed2, uint cpiIntensity1, uint cpiIntensity2, uint pollingRate)
        {
            Remember("KKSetParams", hardwareID, cpiLed1, cpiLed2, cpiIntensity1, cpiIntensity2, pollingRate);
        }

        public void SetWOWBackColor(uint id, ushort red, ushort green, ushort blue)
        {
            Remember("SetWOWBackColor", id, red, green, blue);
        }

        public void SetWOWLightIntensity(uint id, ushort intensity)
        {
            Remember("SetWOWLightIntensity", id, intensity);
        }

        public void SetWOWLightPulsation(uint id, ushort pulsation)
        {
            Remember("SetWOWLightPulsation", id, pulsation);
        }

        /// <param name="layers">Per layer: the colour mode, then the zone colours.</param>
        public void ApexSetParams(int pollingRate, Dictionary<uint, List<int>> layers)
        {
            Remember("ApexSetParams", pollingRate, layers);
        }

        public void ApexRawSetParams(int illuminationIntensity, int pollingRate)
        {
            Remember("ApexRawSetParams", illuminationIntensity, pollingRate);
        }

        public void GT70SetParams(Dictionary<uint, List<int>> layers)
        {
            Remember("GT70SetParams", layers);
        }

        public void MSIGSSetParams(Dictionary<uint, List<int>> layers)
        {
            Remember("MSIGSSetParams", layers);
        }

        public void MSIGT72SetParams(Dictionary<uint, List<int>> layers)
        {
            Remember("MSIGT72SetParams", layers);
        }

        public void GEMonoSetParams(Dictionary<uint, List<int>> layers)
        {
            Remember("GEMonoSetParams", layers);
        }

        public void FreeSetParams(bool sseMode, int leftJoystickType, bool leftJoystickAutoCorners, int leftDeadZone, double leftSpeedMin, double leftSpeedMax, bool leftYInvert, int leftAccelerationMode, int rightJoystickType, bool rightJoystickAutoCorners, int rightDeadZone, double rightSpeedMin, double rightSpeedMax, bool rightYInvert, int rightAccelerationMode)
        {
            Remember("FreeSetParams", sseMode, leftJoystickType, leftJoystickAutoCorners, leftDeadZone, leftSpeedMin, leftSpeedMax, leftYInvert, leftAccelerationMode, rightJoystickType, rightJoystickAutoCorners, rightDeadZone, rightSpeedMin, rightSpeedMax, rightYInvert, rightAccelerationMode);
        }

        public void FreeSetSSEMode(bool sseMode)
        {
            Remember("FreeSetSSEMode", sseMode);
        }

        public void PerformWoWInGameModeCleanup()
        {
            Remember("PerformWoWInGameModeCleanup");
        }

        private void Remember(string call, params object[] args)
        {
            lastParams[call] = args;
        }

        #endregion

        /// <summary>
        /// A device the driver reports, with what was written to it.
        /// </summary>
        private class HeldDevice
        {
            public HeldDevice(uint handle, string hardwareID)
            {
                Handle = handle;
                HardwareID = hardwareID;
                ID = new DeviceHID(hardwareID);
                FunctionKeyGuids = new Dictionary<FunctionKeySlot, Guid>();
                Macros = new Dictionary<FunctionKeySlot, List<ActionMemmory.FunctionKeyAction>>();
            }

            public uint Handle { get; private set; }
            public string HardwareID { get; private set; }
            public DeviceHID ID { get; private set; }

            public bool IsHeadset
            {
                get { return ID.Equals(zD3HeadsetPID) || ID.Equals(zSiberiaFrostHeadsetPID); }
            }

            public bool MesureMode { get; set; }
            public uint Layer { get; set; }

            /// <summary>
            /// LED n is bit n.
            /// </summary>
            public uint Leds { get; set; }

            public Dictionary<FunctionKeySlot, Guid> FunctionKeyGuids { get; private set; }
            public Dictionary<FunctionKeySlot, List<ActionMemmory.FunctionKeyAction>> Macros { get; private set; }
        }
    }
}
