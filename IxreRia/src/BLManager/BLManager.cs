/*
 * Acts as a static hub that links the device communication layer, the SQLite database and the user
 * interface. InitCore must run first. It connects to the bus driver, loads categories, hotkeys,
 * the device catalogue and plugins, and activates a master profile for the connected devices; for
 * client use it also subscribes to device, driver and macro-recording events. Those handlers and
 * the static constructor turn low-level notifications into the public static events that the
 * interface listens to for tray updates, message boxes, reloads and layer changes. All state lives
 * in static fields shared by every caller in the process, including the cached device catalogue,
 * the hotkey list and the active profiles.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using DriverCommunication;
using Localization;
using IxreRia.Actions;
using IxreRia.BLManager.Entities;
using IxreRia.CommunicationsManager;
using IxreRia.CoverFlasher;
using IxreRia.FirmwareFlasher;
using IxreRia.MivoVex;
using IxreRia.PluginsEngine;
using IxreRia.Utils;
using Utilities;

namespace IxreRia.BLManager
{
    /// <summary>
    /// All fields, properties, events and methods are static, so the class works as one
    /// process-wide instance. Its static constructor wires the communications manager events the
    /// first time the type is touched.
    /// </summary>
    public class BLManager
    {
        public const int maxTextLenght = 100;

        #region << Events >> //Services use this events to fire high level messages to possible listeners living in the same process

        /// <summary>
        /// Raised with a title and a body text when a device connects, from
        /// ComsManager_OnDeviceStateChange.
        /// </summary>
        public static event OnShowNotificationWindowHandler OnShowNotificationWindow;

        /// <summary>
        /// Carries tooltip text, which may be null, and the icon state; raised by
        /// UpdateNotificationIcon, UpdateNotificationToolTip and InitCore.
        /// </summary>
        public static event OnTrayNotificationChangedHandler OnTrayNotificationChanged;

        /// <summary>
        /// Raised by Reboot; nothing in this class raises it otherwise.
        /// </summary>
        public static event OnRebootNeededHandler OnRebootNeeded;

        /// <summary>
        /// Raised by FireShutdown and by InitDriver when the driver connection fails.
        /// </summary>
        public static event OnShutdownNeededHandler OnShutdownNeeded;

        public static event OnExternalActionExecuteHandler OnExternalActionExecute;

        public static event OnClipboardActionExecuteHandler OnClipboardActionExecute;

        public static event OnExternalExitRequestHandler ExternalExitRequest;
        /// <summary>
        /// Receives the device ID passed through unchanged by ComsManager_RequestRegionInput.
        /// </summary>
        public delegate void RequestRegionInputHandler(int deviceID);

        public static event RequestRegionInputHandler RequestRegionInput;

        /// <summary>
        /// Raised on device connection with a skin chosen from the device product ID.
        /// </summary>
        public static event SkinRequestHandler OnSkinRequest;
        /// <summary>
        /// Raised by the IsSSEActive setter on each real change of value, with a null sender and
        /// empty arguments.
        /// </summary>
        public static event EventHandler OnApplicationActiveChange;
        public delegate void LayerChangedHandler(uint layer);

        public delegate void OnSSENotificationHandler();
        /// <summary>
        /// Re-raised by ComsManager_RequestApexRawFWUpdate with null sender and null arguments.
        /// </summary>
        public static event EventHandler RequestApexRawFWUpdate;
        public static event OnWoWWirelessBatteryStateChangedHandler WoWWirelessBatteryStateChanged;
        /// <summary>
        /// This and the other layer events below are raised by ComsManager_LayerChanged, chosen by
        /// the product ID of the device that changed layer.
        /// </summary>
        public static event LayerChangedHandler ApexLayerChanged;
        public static event LayerChangedHandler MSIGT70LayerChanged;
        public static event LayerChangedHandler MSIGT72LayerChanged;
        public static event LayerChangedHandler MSIGEMonoLayerChanged;
        public static event LayerChangedHandler MSIGEColorLayerChanged;
        public static event LayerChangedHandler MSIGSLayerChanged;

        public static event OnSSENotificationHandler OnApexKeyboardFailed;

        #endregion << Events >>

        #region << Public Get Active Devices >>

        /// <summary>
        /// Reads the database manager singleton on every access rather than caching it, so every
        /// query in this class goes through the same shared instance.
        /// </summary>
        public static IxreRia.DBManager.DBManager DBM { get { return IxreRia.DBManager.DBManager.Instance; } }

        /// <summary>
        /// Created during type initialization, before the static constructor body runs, so the
        /// subscriptions made there always find this instance in place.
        /// </summary>
        public static IxreRia.CommunicationsManager.CommunicationsManager ComsManager = new IxreRia.CommunicationsManager.CommunicationsManager();

        /// <summary>
        /// Loads the device catalogue from the database the first time it is read; InitCore reloads
        /// it. The list holds every known device, connected or not, and ConnectedDevices filters it
        /// against the devices the driver enumerates.
        /// </summary>
        public static List<DeviceInfoStruct> AvailableDevices
        {
            get
            {
                if (_availableDevices == null)
                    _availableDevices = getAvailableDevices();

                return _availableDevices;
            }
        }
        /// <summary>
        /// Rebuilds SSERegions with strings for the current language. A new dictionary is assigned,
        /// so code holding the previous reference keeps the old strings. The keys are sparse and
        /// are kept exactly as given; the entry for key 82 is a literal and is not translated.
        /// </summary>
        public static void RefreshSSERegionsTranslations()
        {
            SSERegions = new Dictionary<int, string>(){
                { 1, new LString("ac0cd395-fefd-49e7-8fa0-288dc6584e26", "United States").Translated },// United States
                { 3, new LString("613b6143-e65f-486a-bcb0-1f6fec121279", "Chinese Traditional").Translated },// Chinese Traditional
                { 32, new LString("d8811a2f-8d91-44dc-9255-746485e7e6d1", "United Kingdom").Translated },// United Kingdom
                { 33, new LString("d232f428-1736-4a6f-915e-4c4df680bfea", "Germany").Translated },// Germany
                { 34, new LString("9559c208-7e71-4a21-87ea-0721cf2becd0", "Italy").Translated },// Italy
                { 35, new LString("28ce8a21-c66a-4ea9-8ea2-789b9f60725d", "France").Translated },// France
                { 36, new LString("d1d988ac-983f-4f3a-bcb6-731c2bbe8a3c", "Spain").Translated },// Spain
                { 39, new LString("455d43f5-832f-4233-9219-7954a9028fcd", "Nordic").Translated },// Nordic
                { 40, new LString("ecaf2cfb-208b-435c-b9fd-f0b4fc868116", "Portugal").Translated },// Portugal
                { 42, new LString("b00fd56c-e4bc-4e39-be7b-56d510a8722e", "Russia").Translated },// Russia
                { 48, new LString("22049798-b543-4061-8f45-e83893e20e05", "Belgium").Translated },// Belgium
                { 80, new LString("37f83de9-7072-4213-8e0c-a56f6398dba6", "Korea").Translated },// Korea
                { 81, new LString("bfcda5b5-9d38-4155-8142-da35dcb1647e", "Japan").Translated },// Japan
                { 82, "Thailand"}// Thailand
            };
        }
        /// <summary>
        /// Rebuilds PELRAVELRegions in the current language, replacing the dictionary object the
        /// same way RefreshSSERegionsTranslations does; the keys run from 1 to 17 with no gaps.
        /// </summary>
        public static void RefreshPELRAVELRegionsTranslations()
        {
            PELRAVELRegions = new Dictionary<int, string>(){
                { 1, new LString("6a0585fe-6dff-49e7-bf79-ab9c1ee11301", "Japanese").Translated },// Japanese
                { 2, new LString("6a0585fe-6dff-49e7-bf79-ab9c1ee11302", "French/English").Translated },// French/English
                { 3, new LString("6a0585fe-6dff-49e7-bf79-ab9c1ee11303", "United States").Translated },// United States
                { 4, new LString("6a0585fe-6dff-49e7-bf79-ab9c1ee11304", "United Kindom").Translated },// United Kindom
                { 5, new LString("6a0585fe-6dff-49e7-bf79-ab9c1ee11305", "German").Translated },// German
                { 6, new LString("6a0585fe-6dff-49e7-bf79-ab9c1ee11306", "French").Translated },// French
                { 7, new LString("6a0585fe-6dff-49e7-bf79-ab9c1ee11307", "Italian").Translated },// Italian
                { 8, new LString("6a0585fe-6dff-49e7-bf79-ab9c1ee11308", "Spanish").Translated },// Spanish
                { 9, new LString("6a0585fe-6dff-49e7-bf79-ab9c1ee11309", "Swiss").Translated },// Swiss
                { 10, new LString("6a0585fe-6dff-49e7-bf79-ab9c1ee11310", "Korean").Translated },// Korean
                { 11, new LString("6a0585fe-6dff-49e7-bf79-ab9c1ee11311", "Taiwanese").Translated },// Taiwanese
                { 12, new LString("6a0585fe-6dff-49e7-bf79-ab9c1ee11312", "Russian").Translated },// Russian
                { 13, new LString("6a0585fe-6dff-49e7-bf79-ab9c1ee11313", "Thai").Translated },// Thai
                { 14, new LString("6a0585fe-6dff-49e7-bf79-ab9c1ee11314", "Belgian").Translated },// Belgian
                { 15, new LString("6a0585fe-6dff-49e7-bf79-ab9c1ee11315", "Arabic").Translated },// Arabic
                { 16, new LString("6a0585fe-6dff-49e7-bf79-ab9c1ee11316", "Turkish").Translated },// Turkish
                { 17, new LString("6a0585fe-6dff-49e7-bf79-ab9c1ee11317", "Nordic").Translated }// Nordic
            };
        }
        /// <summary>
        /// Set by checkForUnknownDevices and read by UpdateNotificationIcon to choose the tray
        /// state; it reflects only the most recent enumeration.
        /// </summary>
        private static bool _unknownDeviceConnected = false;
        /// <summary>
        /// Plugins keyed by the physical ID of the device each one serves; LoadPlugins replaces the
        /// whole dictionary.
        /// </summary>
        public static Dictionary<string, ISSPlugin.ISSPlugin> Plugins = new Dictionary<string, ISSPlugin.ISSPlugin>();
        /// <summary>
        /// Backing cache for AvailableDevices; null means the catalogue has not been loaded yet.
        /// </summary>
        private static List<DeviceInfoStruct> _availableDevices = null;
        public static MasterProfile PreviousProfile = null;
        public static ProfileCategories ProfileCategories;
        public static ActionCategories ActionCategories;
        public static List<HotKey> HotKeys = new List<HotKey>();
        /// <summary>
        /// Lets PrepareDatabaseForUser run the database update once per process, even when it is
        /// called repeatedly.
        /// </summary>
        private static bool isDBUpdated = false;
        /// <summary>
        /// When true, a newly connected device does not trigger automatic profile activation in
        /// ComsManager_OnDeviceStateChange.
        /// </summary>
        public static bool IsGUIVisible = false;
        /// <summary>
        /// Placeholder names used until names are read from the device; LoadSenseiProfileNames and
        /// the device-connected handler replace the whole dictionary with what X2GetProfileNames
        /// returns.
        /// </summary>
        public static Dictionary<int, string> SenseiProfileNames = new Dictionary<int, string>() { { 1, "Profile 1" }, { 2, "Profile 2" }, { 3, "Profile 3" }, { 4, "Profile 4" }, { 5, "Profile 5" } };
        /// <summary>
        /// Same placeholder scheme as SenseiProfileNames, replaced with the result of
        /// MLGGetProfileNames.
        /// </summary>
        public static Dictionary<int, string> MLGProfileNames = new Dictionary<int, string>() { { 1, "Profile 1" }, { 2, "Profile 2" }, { 3, "Profile 3" }, { 4, "Profile 4" }, { 5, "Profile 5" } };
        /// <summary>
        /// Initial region table, translated with the language active at type initialization;
        /// RefreshSSERegionsTranslations rebuilds it with the same keys after a language change.
        /// </summary>
        public static Dictionary<int, string> SSERegions = new Dictionary<int, string>(){
                { 1, new LString("ac0cd395-fefd-49e7-8fa0-288dc6584e26", "United States").Translated },// United States
                { 3, new LString("613b6143-e65f-486a-bcb0-1f6fec121279", "Chinese Traditional").Translated },// Chinese Traditional
                { 32, new LString("d8811a2f-8d91-44dc-9255-746485e7e6d1", "United Kingdom").Translated },// United Kingdom
                { 33, new LString("d232f428-1736-4a6f-915e-4c4df680bfea", "Germany").Translated },// Germany
                { 34, new LString("9559c208-7e71-4a21-87ea-0721cf2becd0", "Italy").Translated },// Italy
                { 35, new LString("28ce8a21-c66a-4ea9-8ea2-789b9f60725d", "France").Translated },// France
                { 36, new LString("d1d988ac-983f-4f3a-bcb6-731c2bbe8a3c", "Spain").Translated },// Spain
                { 39, new LString("455d43f5-832f-4233-9219-7954a9028fcd", "Nordic").Translated },// Nordic
                { 40, new LString("ecaf2cfb-208b-435c-b9fd-f0b4fc868116", "Portugal").Translated },// Portugal
                { 42, new LString("b00fd56c-e4bc-4e39-be7b-56d510a8722e", "Russia").Translated },// Russia
                { 48, new LString("22049798-b543-4061-8f45-e83893e20e05", "Belgium").Translated },// Belgium
                { 80, new LString("37f83de9-7072-4213-8e0c-a56f6398dba6", "Korea").Translated },// Korea
                { 81, new LString("bfcda5b5-9d38-4155-8142-da35dcb1647e", "Japan").Translated },// Japan
                { 82, "Thailand"}// Thailand
            };
        /// <summary>
        /// Initial table for PELRAVEL regions, rebuilt by RefreshPELRAVELRegionsTranslations.
        /// </summary>
        public static Dictionary<int, string> PELRAVELRegions = new Dictionary<int, string>(){
                { 1, new LString("6a0585fe-6dff-49e7-bf79-ab9c1ee11301", "Japanese").Translated },// Japanese
                { 2, new LString("6a0585fe-6dff-49e7-bf79-ab9c1ee11302", "French/English").Translated },// French/English
                { 3, new LString("6a0585fe-6dff-49e7-bf79-ab9c1ee11303", "United States").Translated },// United States
                { 4, new LString("6a0585fe-6dff-49e7-bf79-ab9c1ee11304", "United Kingdom").Translated },// United Kingdom
                { 5, new LString("6a0585fe-6dff-49e7-bf79-ab9c1ee11305", "German").Translated },// German
                { 6, new LString("6a0585fe-6dff-49e7-bf79-ab9c1ee11306", "French").Translated },// French
                { 7, new LString("6a0585fe-6dff-49e7-bf79-ab9c1ee11307", "Italian").Translated },// Italian
                { 8, new LString("6a0585fe-6dff-49e7-bf79-ab9c1ee11308", "Spanish").Translated },// Spanish
                { 9, new LString("6a0585fe-6dff-49e7-bf79-ab9c1ee11309", "Swiss").Translated },// Swiss
                { 10, new LString("6a0585fe-6dff-49e7-bf79-ab9c1ee11310", "Korean").Translated },// Korean
                { 11, new LString("6a0585fe-6dff-49e7-bf79-ab9c1ee11311", "Taiwanese").Translated },// Taiwanese
                { 12, new LString("6a0585fe-6dff-49e7-bf79-ab9c1ee11312", "Russian").Translated },// Russian
                { 13, new LString("6a0585fe-6dff-49e7-bf79-ab9c1ee11313", "Thai").Translated },// Thai
                { 14, new LString("6a0585fe-6dff-49e7-bf79-ab9c1ee11314", "Belgian").Translated },// Belgian
                { 15, new LString("6a0585fe-6dff-49e7-bf79-ab9c1ee11315", "Arabic").Translated },// Arabic
                { 16, new LString("6a0585fe-6dff-49e7-bf79-ab9c1ee11316", "Turkish").Translated },// Turkish
                { 17, new LString("6a0585fe-6dff-49e7-bf79-ab9c1ee11317", "Nordic").Translated }// Nordic
            };
        public static bool VREnabled;
        /// <summary>
        /// Backing field of IsSSEActive. Because it is public, writing it directly skips the change
        /// event.
        /// </summary>
        public static bool isSSEActive = false;
        public static bool IsSSEActive
        {
            get
            {
                return isSSEActive;
            }
            set
            {
                // The event fires only when the value actually changes, so setting the same value
                // twice in a row raises OnApplicationActiveChange once.
                var firevent = isSSEActive != value;
                isSSEActive = value;

                if (firevent)
                    if (OnApplicationActiveChange != null)
                        OnApplicationActiveChange(null, EventArgs.Empty);
            }
        }

        public static bool TestModeEnabled = false;
        public static string VirtualDeviceString = "";
        public static bool AutoCheckUpdates = true;

        /// <summary>
        /// Read by ComsManager_OnUserRecordedAction to refresh hotkey layers after a recording; set
        /// to null when the last connected device disconnects.
        /// </summary>
        public static MasterProfile UserProfile { get; set; }

        /// <summary>
        /// When set, it is reactivated on every device connection instead of a profile being chosen
        /// from user settings, as long as the GUI is hidden.
        /// </summary>
        public static MasterProfile DriverProfile { get; set; }

        #endregion << Public Get Active Devices >>

        #region << Public Method >>

        public static bool IsD3Connected
        {
            get
            {
                // A version of zero counts as absent. The headset version counts only when
                // IsSiberiaFrostConnected is false, while a positive mouse version is enough on
                // its own.
                return ComsManager.GetD3MVersion() > 0 || (ComsManager.GetD3HeadsetVersion() > 0 && !ComsManager.IsSiberiaFrostConnected);
            }
        }

        public static bool IsWoWConnected
        {
            get
            {
                // True when any of the three version queries returns a positive value.
                return ComsManager.GetWoWGoldVersion() > 0 || ComsManager.GetWoWWirelessBaseVersion() > 0 || ComsManager.GetWoWWirelessDeviceVersion() > 0;
            }
        }

        public static bool IsFreeConnected
        {
            get
            {
                // Asks the bus driver directly, bypassing the communications manager, whether the
                // device with product ID zFREEPID is connected.
                return BusDriverWrapper.BusDriverInstance.IsConnected(BusDriverWrapper.zFREEPID);
            }
        }

        /// <summary>
        /// Makes sure the per-user database exists, and returns false only when it had to be
        /// created and creation failed. A missing file is copied from the template in the common
        /// application data folder; an existing one is updated from the template at most once per
        /// process, guarded by isDBUpdated.
        /// </summary>
        public static bool PrepareDatabaseForUser()
        {
            string dbFile = DBUtils.DBManager.getDatabaseFile();
            string dbFileTemplate = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            dbFileTemplate = Path.Combine(dbFileTemplate, @"SteelSeries\SteelSeries Engine\Database\SS.db");
            FileInfo db = new FileInfo(dbFile);
            if (!db.Exists)
            {
                try
                {
                    // Creates the containing folder first, because File.Copy does not create
                    // missing directories.
                    db.Directory.Create();
                    File.Copy(dbFileTemplate, db.FullName);
                    return true;
                }
                catch (Exception exc)
                {
                    // The error is logged and shown in a blocking message box before false is
                    // returned; shutting down is left to the caller.
                    LogWriter.LogSystem(exc.ToString());
                    System.Windows.Forms.MessageBox.Show(new LString("{8dcca07b-e5ec-4343-b2fa-9e47ff28e8f1}", "Database file cannot be created. Application will shutdown now.").Translated, new LString("{813d1a5c-b251-4411-900b-ec938e4a7d0c}", "Database creation failed").Translated, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
                    return false;
                }
            }
            else if (!isDBUpdated)
            {
                DBUtils.DBUtils.UpdateUserDatabase(dbFileTemplate, db.FullName);
                // The flag is set only after the update returns, so an exception in the update
                // leaves it false and the next call tries again.
                isDBUpdated = true;
            }

            return true;
        }

        /// <summary>
        /// Raises OnShutdownNeeded, and does nothing when no listener is attached.
        /// </summary>
        public static void FireShutdown()
        {
            if (OnShutdownNeeded != null)
                OnShutdownNeeded();
        }
        /// <summary>
        /// Every failure ends the same way, whether ConnectToBusDriver returns false or throws: the
        /// error is logged, OnShutdownNeeded is raised and DriverNotInitializedException reaches
        /// the caller. InitCore does not catch it, so nothing after InitDriver runs there.
        /// </summary>
        public static void InitDriver()
        {
            try
            {
                if (!ComsManager.ConnectToBusDriver())
                {
                    if (OnShowResultMessageBoxFromOtherThreadEvent != null)
                        OnShowResultMessageBoxFromOtherThreadEvent(new LString("{488957cd-1c4c-460d-8e00-a88a23d92b4a}", "Driver not available. Application will exit now").Translated);

                    FireShutdown();
                    throw new DriverNotInitializedException();
                }
            }
            catch (Exception exc)
            {
                LogWriter.LogSystem(exc.ToString());
                if (OnShowResultMessageBoxFromOtherThreadEvent != null)
                    OnShowResultMessageBoxFromOtherThreadEvent(new LString("{342e45a3-caab-433f-8b02-ceca00cd6449}", "Driver connection error:").Translated + exc.ToString());
                if (OnShutdownNeeded != null)
                    OnShutdownNeeded();
                throw new DriverNotInitializedException();
            }
        }

        /// <summary>
        /// Signals that the bus driver connection could not be made; it carries no message of its
        /// own.
        /// </summary>
        public class DriverNotInitializedException : Exception
        {
            public DriverNotInitializedException()
            {
            }
        }

        /// <summary>
        /// Returns true at the first enumerated device whose cover ID has both NoCover and
        /// UsesCover set. Each call enumerates the devices again.
        /// </summary>
        public static bool IsBaseConnected()
        {
            foreach (string dev in ComsManager.EnumerateDevices())
            {
                DeviceCoverID deviceCoverId = new DeviceCoverID(dev);
                if (deviceCoverId.NoCover && deviceCoverId.UsesCover)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Same test as IsBaseConnected, limited to devices for which DeviceIsZboardV2 returns
        /// true.
        /// </summary>
        public static bool IsShiftBaseConnected()
        {
            foreach (string dev in ComsManager.EnumerateDevices())
            {
                DeviceCoverID deviceCoverId = new DeviceCoverID(dev);
                if (deviceCoverId.NoCover && BusDriverWrapper.DeviceIsZboardV2(deviceCoverId.DeviceID) && deviceCoverId.UsesCover)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Same test as IsBaseConnected, limited to devices for which DeviceIsZboardV1 returns
        /// true.
        /// </summary>
        public static bool IsZboardBaseConnected()
        {
            foreach (string dev in ComsManager.EnumerateDevices())
            {
                DeviceCoverID deviceCoverId = new DeviceCoverID(dev);
                if (deviceCoverId.NoCover && BusDriverWrapper.DeviceIsZboardV1(deviceCoverId.DeviceID) && deviceCoverId.UsesCover)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Raises OnRebootNeeded if anyone listens, and otherwise does nothing.
        /// </summary>
        public static void Reboot()
        {
            if (OnRebootNeeded != null)
                OnRebootNeeded();
        }

        /// <summary>
        /// Passes the seven click counters straight through from the communications manager.
        /// </summary>
        public static void GetD3MouseLifetimeClicks(out uint leftClicks, out uint rightClicks, out uint button3, out uint button4, out uint button5, out uint button6, out uint button7)
        {
            ComsManager.D3GetClickCount(out leftClicks, out rightClicks, out button3, out button4, out button5, out button6, out button7);
        }

        /// <summary>
        /// Reads profile names from each connected device whose physical ID equals one of two
        /// hard-coded IDs, ignoring case. This is a full-equality test, whereas the connect handler
        /// matches the same IDs by prefix.
        /// </summary>
        public static void LoadSenseiProfileNames()
        {
            foreach (DeviceInfoStruct dev in ConnectedDevices)
            {
                if (String.Equals(dev.PhysicalID, "VID_1038&PID_1361", StringComparison.InvariantCultureIgnoreCase))
                    SenseiProfileNames = ComsManager.X2GetProfileNames();
                else if (String.Equals(dev.PhysicalID, "VID_1038&PID_136B", StringComparison.InvariantCultureIgnoreCase))
                    MLGProfileNames = ComsManager.MLGGetProfileNames();
            }
        }

        /// <summary>
        /// Builds the list of catalogue devices the driver currently reports. Each enumerated ID is
        /// trimmed and lower-cased and compared with catalogue IDs treated the same way. The
        /// SortedList keyed by that ID drops duplicates and returns entries sorted by lower-cased
        /// ID, so "vid_1038&amp;pid_1361" comes before "vid_1038&amp;pid_136b". Enumerated IDs
        /// missing from the catalogue are left out, and the list is rebuilt on every read.
        /// </summary>
        public static List<DeviceInfoStruct> ConnectedDevices
        {
            get
            {
                SortedList<string, DeviceInfoStruct> connected = new SortedList<string, DeviceInfoStruct>();
                // Without a driver connection the result is an empty list, never null.
                if (!ComsManager.CheckIsConnected())
                    return new List<DeviceInfoStruct>();

                foreach (string deviceId in ComsManager.EnumerateDevices())
                {
                    string deviceIDLower = deviceId.Trim().ToLowerInvariant();
                    foreach (DeviceInfoStruct infoStruct in AvailableDevices)
                    {
                        string deviceIDInfoLower = infoStruct.PhysicalID.Trim().ToLowerInvariant();
                        if (deviceIDInfoLower == deviceIDLower)
                            if (!connected.Keys.Contains(deviceIDLower))
                            {
                                connected.Add(deviceIDLower, infoStruct);
                                // Stops at the first catalogue match, so two catalogue entries
                                // with the same physical ID cannot both be added.
                                break;
                            }
                    }
                }
                return connected.Values.ToList();
            }
        }

        #endregion << Public Method >>

        #region << Public Fire Events >>

        /// <summary>
        /// Refreshes the tray state. Unknown devices take precedence, an empty device list comes
        /// next, and otherwise the status is Ok with a null tooltip. Both checks enumerate the
        /// devices again.
        /// </summary>
        public static void UpdateNotificationIcon()
        {
            checkForUnknownDevices();
            if (_unknownDeviceConnected)
            {
                if (OnTrayNotificationChanged != null)
                    OnTrayNotificationChanged(new LString("{19db2380-068c-47b8-8b02-a74eaba71f25}", "Unknown devices detected").Translated, TrayIconStatus.UnknownDevices);
            }
            else
            {
                List<DeviceInfoStruct> connectedDevices = ConnectedDevices;
                if (connectedDevices.Count <= 0)
                {
                    if (OnTrayNotificationChanged != null)
                        OnTrayNotificationChanged(new LString("{a0c34f3c-baa5-4b4b-ba6d-ca4b68b033cd}", "No devices detected").Translated, TrayIconStatus.NoDevices);
                }
                else
                {
                    if (OnTrayNotificationChanged != null)
                        OnTrayNotificationChanged(null, TrayIconStatus.Ok);
                }
            }
        }

        /// <summary>
        /// Changes only the tooltip text; TrayIconStatus.NoChange keeps the current icon.
        /// </summary>
        public static void UpdateNotificationToolTip(string toolTip)
        {
            if (OnTrayNotificationChanged != null)
                OnTrayNotificationChanged(toolTip, TrayIconStatus.NoChange);
        }

        /// <summary>
        /// Returns the highest priority level among connected devices of the given family. Product
        /// IDs are listed only for DiabloIII and WoW; any other family leaves the ID list empty and
        /// returns None.
        /// </summary>
        public static ConnectedDevicePriorityEnum GetHighestPriorityConnectedDevice(DeviceFamilyEnum family)
        {
            ConnectedDevicePriorityEnum retVal = ConnectedDevicePriorityEnum.None;
            var deviceIds = new List<int>();
            switch (family)
            {
                case DeviceFamilyEnum.DiabloIII:
                    deviceIds.Add(0x1362);
                    deviceIds.Add(0x8888);
                    break;
                case DeviceFamilyEnum.WoW:
                    deviceIds.Add(0x1311);
                    deviceIds.Add(0x1332);
                    break;
            }
            foreach (var devInfo in ConnectedDevices)
            {
                var devId = new DeviceHID(devInfo.PhysicalID);
                if (deviceIds.Contains(devId.Pid))
                {
                    // Each branch assigns only when the current result compares at or below the
                    // new level, so the result never decreases. Devices of any other type are
                    // skipped.
                    if (devInfo.DeviceType == DeviceType.Headset && retVal <= ConnectedDevicePriorityEnum.Headset)
                        retVal = ConnectedDevicePriorityEnum.Headset;
                    else if (devInfo.DeviceType == DeviceType.Mouse && retVal <= ConnectedDevicePriorityEnum.Mouse)
                        retVal = ConnectedDevicePriorityEnum.Mouse;
                    else if (devInfo.DeviceType == DeviceType.Keyboard && retVal <= ConnectedDevicePriorityEnum.Keyboard)
                        retVal = ConnectedDevicePriorityEnum.Keyboard;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Handles device connect and disconnect notifications. On connect it runs the firmware
        /// checks, activates a profile when the GUI is hidden, shows a notification, refreshes
        /// macros and profile names, and requests a skin. On disconnect it resets layers on cover
        /// devices and clears the active profiles once no device is left. Both paths end by
        /// refreshing the tray icon and asking the UI to save and reload. Any exception is logged
        /// and swallowed, so none reaches the communications manager.
        /// </summary>
        private static void ComsManager_OnDeviceStateChange(object sender, OnDeviceStateChangeEventArgs e)
        {
            try
            {
                if (e.NewState == IxreRia.CommunicationsManager.ConnectedDevice.State.Connected)
                {
                    if (ComsManager.CheckHasOutdatedDevices())
                        FlasherUtils.CheckFirmware();
                    if (RomFlasherUtils.HasOutdatedDevices())
                        RomFlasherUtils.CheckFirmware();

                    // Starts as a default struct with ID Guid.Empty and a null PhysicalID. Both
                    // stay that way when the new device is not in the catalogue, and the checks
                    // below rely on this.
                    DeviceInfoStruct device = new DeviceInfoStruct();
                    foreach (DeviceInfoStruct d in BLManager.AvailableDevices)
                    {
                        // Ignores case but does not trim, unlike the comparison in
                        // ConnectedDevices.
                        if (d.PhysicalID.ToLowerInvariant() == e.RelatedDevice.ToLowerInvariant())
                        {
                            device = d;
                            if (!BLManager.IsGUIVisible)
                            {
                                // A remembered driver profile wins. The break leaves the catalogue
                                // loop at once and skips the selection below.
                                if (DriverProfile != null)
                                {
                                    DriverProfile.SetActive();
                                    break;
                                }
                                // Otherwise the last selected master profile is reused if it is
                                // among those for the connected devices, with the first one in the
                                // list as the fallback. When the list is empty, nothing is
                                // activated.
                                List<ProfileInfoStruct> profiles = MasterProfile.GetMasterProfilesForConnectedDevices();
                                Guid lastSelectedProfile = UserSettings.LastSelectedProfile;
                                bool isset = false;
                                foreach (ProfileInfoStruct iST in profiles)
                                {
                                    if (iST.ID == lastSelectedProfile)
                                    {
                                        MasterProfile mpp = new MasterProfile(lastSelectedProfile, d.ID);
                                        mpp.SetActive();
                                        isset = true;
                                        break;
                                    }
                                }
                                if (!isset && profiles.Count > 0)
                                {
                                    MasterProfile mp = new MasterProfile(profiles[0].ID, d.ID);
                                    mp.SetActive();
                                }
                            }

                            break;
                        }
                    }

                    // Builds the notification body. A known device gets its catalogue name
                    // followed by the translated word for connected.
                    string extra = "";
                    if (device.ID == Guid.Empty)
                        extra = new LString("{a2f5211b-034c-4b52-983f-ec003d443950}", "Unknown device connected.").Translated;
                    else
                        extra = device.Name + " " + new LString("22122bd2-4152-49f4-a29d-e670e9dceaf7", "connected.").Translated;

                    if (OnShowNotificationWindow != null)
                        OnShowNotificationWindow(new LString("{c288f1d8-2e6e-4507-a23b-09bb47353a57}", "Device connected").Translated, extra);

                    // Only known devices whose physical ID starts with this prefix get their
                    // macros read from hardware. The hotkey list is reloaded afterwards because
                    // ReadDeviceMacros writes to the database but not to HotKeys.
                    if (device.ID != Guid.Empty && device.PhysicalID.StartsWith("VID_1038&PID_1100", StringComparison.InvariantCultureIgnoreCase))
                    {
                        ReadDeviceMacros(new DeviceHID(device.PhysicalID).MakeHardwareSID());
                        ReloadHotkeys();
                    }

                    // Profile names are refreshed for the same two IDs LoadSenseiProfileNames
                    // handles, here matched by prefix.
                    if (device.ID != Guid.Empty)
                    {
                        if (device.PhysicalID.StartsWith("VID_1038&PID_1361", StringComparison.InvariantCultureIgnoreCase))
                            SenseiProfileNames = ComsManager.X2GetProfileNames();
                        else if (device.PhysicalID.StartsWith("VID_1038&PID_136B", StringComparison.InvariantCultureIgnoreCase))
                            MLGProfileNames = ComsManager.MLGGetProfileNames();
                    }

                    // The null check keeps unknown devices out, since their PhysicalID is still
                    // null. Product IDs not listed here request no skin.
                    if (OnSkinRequest != null && device.PhysicalID != null)
                    {
                        DeviceHID devHID = new DeviceHID(device.PhysicalID);
                        if (devHID.Pid == 0x1362 || devHID.Pid == 0x8888)
                            OnSkinRequest(SkinRequestEnum.D3);
                        else if (devHID.Pid == 0x1311 || devHID.Pid == 0x1332)
                            OnSkinRequest(SkinRequestEnum.WoW);
                        else if (devHID.Pid == 0x1412)
                            OnSkinRequest(SkinRequestEnum.SSE);
                    }
                }
                else if (e.NewState == IxreRia.CommunicationsManager.ConnectedDevice.State.Disconnected)
                {
                    // While a cover base is still present, every enumerated device receives an
                    // ActionChangeLayer built with two zeros and a mask of BIT2 through BIT7.
                    if (IsBaseConnected())
                    {
                        ActionList changeLayerList = new ActionList();
                        changeLayerList.Add(new ActionChangeLayer(0, 0, BITS.BIT2 | BITS.BIT3 | BITS.BIT4 | BITS.BIT5 | BITS.BIT6 | BITS.BIT7));
                        DeviceCoverID devCover = null;
                        foreach (string devID in ComsManager.EnumerateDevices())
                        {
                            devCover = new DeviceCoverID(devID);
                            ComsManager.ExecuteActionList(changeLayerList, devCover);
                        }
                    }
                    // With no catalogue device left connected, both active profiles are dropped,
                    // so the next connection chooses a profile again.
                    List<DeviceInfoStruct> connectedDevices = ConnectedDevices;
                    if (connectedDevices.Count <= 0)
                    {
                        DriverProfile = null;
                        UserProfile = null;
                    }

                }
                // Runs for every state change, including states other than connected and
                // disconnected.
                UpdateNotificationIcon();
                TrySaveAndReload();
            }
            catch (Exception exc)
            {
                LogWriter.LogSystem(exc.ToString());
            }
        }

        /// <summary>
        /// Sets _unknownDeviceConnected to true as soon as one enumerated ID, compared trimmed and
        /// ignoring case, has no catalogue entry; one hard-coded ID is always skipped. With no
        /// unknown device, or no devices at all, the flag ends false.
        /// </summary>
        private static void checkForUnknownDevices()
        {
            foreach (string deviceStr in ComsManager.EnumerateDevices())
            {
                if (deviceStr.Equals("VID_1038&PID_9999", StringComparison.InvariantCultureIgnoreCase))
                    continue;

                bool found = false;
                foreach (DeviceInfoStruct infoStruct in BLManager.AvailableDevices)
                {
                    if (infoStruct.PhysicalID.Trim().ToLowerInvariant() == deviceStr.Trim().ToLowerInvariant())
                        found = true;
                }
                if (!found)
                {
                    _unknownDeviceConnected = true;
                    return;
                }
            }
            _unknownDeviceConnected = false;
        }

        #endregion << Public Fire Events >>

        #region << Hotkey Mgmt >>

        /// <summary>
        /// Reloads the hotkey list
        /// </summary>
        public static void ReloadHotkeys()
        {
            loadHotKeys();
        }

        /// <summary>
        /// Replaces HotKeys with a new list read from the Hotkeys table. The left outer join keeps
        /// hotkeys that have no action row; their action columns come back as DBNull, and
        /// processHotKeyReader leaves their Action null. Code still holding the old list keeps the
        /// old data.
        /// </summary>
        private static void loadHotKeys()
        {
            string query = @"
                select
                    h.ID, h.Layer, h.Position, h.ActionGUID,
                    ha.ID ActionID, Name, Actions, ToolTip, 
                    BackColor, ForeColor, FontFamily, 
                    FontSize, FontWeight, FontStyle, Icon
                from
                    Hotkeys h
                left outer join 
                    HotKeyActions ha on h.ActionID = ha.id";

            var rdr = DBM.ExecuteReader(query) as System.Data.Common.DbDataReader;
            HotKeys = new List<HotKey>();
            while (rdr.Read())
            {
                HotKey hotKey = processHotKeyReader(rdr);
                HotKeys.Add(hotKey);
            }
            rdr.Close();
        }

        /// <summary>
        /// Creates a new HotKey and fills it through the overload below.
        /// </summary>
        private static HotKey processHotKeyReader(System.Data.Common.DbDataReader rdr)
        {
            HotKey hk = new HotKey();
            processHotKeyReader(rdr, hk);
            return hk;
        }

        /// <summary>
        /// Copies one joined row into the hotkey. A DBNull ActionGUID becomes Guid.Empty, and an
        /// Action is created only when the joined action row exists. Optional style columns are
        /// applied only when present, so missing ones keep the ProfileAction defaults.
        /// </summary>
        private static void processHotKeyReader(System.Data.Common.DbDataReader rdr, HotKey hk)
        {
            hk.ID = (Guid)rdr["id"];
            hk.Layer = (int)rdr["Layer"];
            hk.Position = (int)rdr["Position"];
            hk.MacroGUID = (rdr["ActionGUID"] != System.DBNull.Value) ? (Guid)rdr["ActionGUID"] : Guid.Empty;
            if (rdr["ActionID"] != System.DBNull.Value)
            {
                hk.Action = new ProfileAction();
                hk.Action.ID = (Guid)rdr["ActionID"];
                hk.Action.State = ActionStateEnum.User;
                hk.Action.Name = (string)rdr["Name"];
                // The Actions blob is required once the action row exists; a DBNull value there
                // fails the byte array cast.
                hk.Action.ActionLists = IxreRia.Actions.ActionListCollection.Deserialize((byte[])rdr["Actions"]);
                hk.Action.ToolTip = rdr["ToolTip"] as string;
                object obj = rdr["BackColor"];
                if (obj != System.DBNull.Value)
                    hk.Action.BackgroundColor = SSUtil.IntToColor((int)obj);
                obj = rdr["ForeColor"];
                if (obj != System.DBNull.Value)
                    hk.Action.ForeColor = SSUtil.IntToColor((int)obj);
                obj = rdr["FontFamily"];
                if (obj != System.DBNull.Value)
                    hk.Action.FontFamily = new System.Drawing.FontFamily((string)obj);
                obj = rdr["FontSize"];
                if (obj != System.DBNull.Value)
                    hk.Action.FontSize = (double)obj;
                obj = rdr["FontWeight"];
                if (obj != System.DBNull.Value)
                    hk.Action.FontWeight = (FontWeightEnum)System.Enum.Parse(typeof(FontWeightEnum), (string)obj);
                obj = rdr["FontStyle"];
                if (obj != System.DBNull.Value)
                {
                    string fStyle = (string)obj;
                    // Only Regular and Bold are recognized. Any other stored style leaves the
                    // action's default font style.
                    switch (fStyle)
                    {
                        case "Regular":
                            hk.Action.FontStyle = System.Drawing.FontStyle.Regular;
                            break;
                        case "Bold":
                            hk.Action.FontStyle = System.Drawing.FontStyle.Bold;
                            break;
                    }
                }
            }
        }


        /// <summary>
        /// Returns the device ID of the given profile, or Guid.Empty when no profile has that ID.
        /// </summary>
        public static Guid GetDeviceByProfileID(Guid id)
        {
            System.Data.SQLite.SQLiteParameter[] parms = new System.Data.SQLite.SQLiteParameter[]
            {
                new System.Data.SQLite.SQLiteParameter("@id", id),
            };

            string query = @"
                select
                    DeviceID
                from
                    Profiles
                where 
                   id  = @id";

            var rdr = DBM.ExecuteReader(query, parms) as System.Data.Common.DbDataReader;
            Guid result = Guid.Empty;
            if (rdr.Read())
                result = ((Guid)rdr["DeviceID"]);
            rdr.Close();
            return result;
        }

        #endregion << Hotkey Mgmt >>

        #region << Profile Select & Manage >>

        /// <summary>
        /// Loads the ID, name and state of one master profile. With no matching row it returns a
        /// default struct whose ID is Guid.Empty. The subquery limits the profile column to the
        /// given device.
        /// </summary>
        public static ProfileInfoStruct GetProfileInfoStruct(Guid id, Guid deviceID)
        {
            ProfileInfoStruct ps = new ProfileInfoStruct();
            System.Data.SQLite.SQLiteParameter[] parms = new System.Data.SQLite.SQLiteParameter[]
            {
                new System.Data.SQLite.SQLiteParameter("@mpID", id),
                new System.Data.SQLite.SQLiteParameter("@deviceID", deviceID),
            };

            string query = @"
                select distinct 
                    mp.id, mp.Name, mp.State,
                    (
                    select p.id from MasterProfileProfiles mpp
                    inner join Profiles p on mpp.ProfileID = p.id 
                        and p.DeviceID = @deviceID 
                    where mpp.MasterProfileID = mp.id
                    ) as ProfileID
                from 
                    MasterProfiles mp
                where 
                    mp.id = @mpID
                order by mp.Name";

            var rdr = DBM.ExecuteReader(query, parms) as System.Data.Common.DbDataReader;
            if (rdr.Read())
            {
                ps.ID = (Guid)rdr["id"];
                ps.Name = (string)rdr["Name"];
                // State is stored as an integer. Enum.Parse accepts that number as text and
                // returns the enum value with that number, even when no named member has it.
                ps.State = (ProfileStateEnum)Enum.Parse(typeof(ProfileStateEnum), ((int)rdr["State"]).ToString());
            }
            rdr.Close();
            return ps;
        }

        /// <summary>
        /// Returns fully loaded profiles of a category, ordered by name. Rows that
        /// processProfileReader turns into null are skipped. loadProfileData runs for each profile
        /// only after the reader has been closed.
        /// </summary>
        public static List<Profile> GetProfiles(Guid categoryId)
        {
            List<Profile> retVal = new List<Profile>();
            System.Data.SQLite.SQLiteParameter[] parms = new System.Data.SQLite.SQLiteParameter[]
            {
                new System.Data.SQLite.SQLiteParameter("@categoryId", categoryId),
            };

            string query = @"
                select 
                    * 
                from 
                    Profiles p
                where
                    p.CategoryID = @categoryId
                order by Name";

            var rdr = DBM.ExecuteReader(query, parms) as System.Data.Common.DbDataReader;
            while (rdr.Read())
            {
                Profile prof = Profile.processProfileReader(rdr);
                if (prof != null)
                    retVal.Add(prof);
            }
            rdr.Close();

            foreach (Profile prof in retVal)
            {
                prof.loadProfileData();
            }

            return retVal;
        }

        /// <summary>
        /// Gets a minimum profile info. Profiles are not fully loaded
        /// </summary>
        /// <param name="categoryId">Category</param>
        public static List<ProfileInfoStruct> GetProfiles2(Guid categoryId)
        {
            List<ProfileInfoStruct> retVal = new List<ProfileInfoStruct>();
            System.Data.SQLite.SQLiteParameter[] parms = new System.Data.SQLite.SQLiteParameter[]
            {
                new System.Data.SQLite.SQLiteParameter("@categoryId", categoryId),
            };

            // The inner join drops profiles whose device has no row in the Devices table.
            string query = @"
                select 
                    p.id, p.Name, State, d.PhysID
                from 
                    Profiles p
                inner join Devices d on p.DeviceID = d.ID
                where
                    p.CategoryID = @categoryId
                order by p.Name";

            var rdr = DBM.ExecuteReader(query, parms) as System.Data.Common.DbDataReader;
            while (rdr.Read())
            {
                ProfileInfoStruct profile = new ProfileInfoStruct();
                profile.ID = (Guid)rdr["id"];
                profile.Name = (string)rdr["Name"];
                profile.State = (ProfileStateEnum)Enum.Parse(typeof(ProfileStateEnum), ((int)rdr["State"]).ToString());
                string physID = (string)rdr["PhysID"];
                // A profile is kept only when its device PhysID matches a connected device,
                // ignoring case. ConnectedDevices is rebuilt for every row, so each row enumerates
                // the driver's devices again.
                foreach (DeviceInfoStruct infoStruct in ConnectedDevices)
                {
                    if (infoStruct.PhysicalID.Equals(physID, StringComparison.InvariantCultureIgnoreCase))
                    {
                        retVal.Add(profile);
                        break;
                    }
                }
            }
            rdr.Close();
            return retVal;
        }

        /// <summary>
        /// Gets a minimum profile info. Profiles are not fully loaded
        /// </summary>
        /// <param name="deviceID">Device how are about get the profiles</param>
        public static List<ProfileInfoStruct> GetProfilesByDeviceID(Guid deviceID)
        {
            List<ProfileInfoStruct> retVal = new List<ProfileInfoStruct>();
            System.Data.SQLite.SQLiteParameter[] parms = new System.Data.SQLite.SQLiteParameter[]
            {
                new System.Data.SQLite.SQLiteParameter("@deviceID", deviceID),
            };

            // Same shape as GetProfiles2, selecting by device instead of category; a device that
            // is not connected yields an empty list.
            string query = @"
                select 
                    p.id, p.Name, State, d.PhysID
                from 
                    Profiles p
                inner join Devices d on p.DeviceID = d.ID
                where
                    p.DeviceID = @deviceID
                order by p.Name";

            var rdr = DBM.ExecuteReader(query, parms) as System.Data.Common.DbDataReader;
            while (rdr.Read())
            {
                ProfileInfoStruct profile = new ProfileInfoStruct();
                profile.ID = (Guid)rdr["id"];
                profile.Name = (string)rdr["Name"];
                profile.State = (ProfileStateEnum)Enum.Parse(typeof(ProfileStateEnum), ((int)rdr["State"]).ToString());
                string physID = (string)rdr["PhysID"];
                // Same connected-device filter as in GetProfiles2, again enumerating devices once
                // per row.
                foreach (DeviceInfoStruct infoStruct in ConnectedDevices)
                {
                    if (infoStruct.PhysicalID.Equals(physID, StringComparison.InvariantCultureIgnoreCase))
                    {
                        retVal.Add(profile);
                        break;
                    }
                }
            }
            rdr.Close();
            return retVal;
        }

        /// <summary>
        /// Gets a minimum profile info. Profiles are not fully loaded.
        /// Get profiles without assignment to categories. Appear in MainForm as "Others"
        /// </summary>
        public static List<Profile> GetProfilesWithoutCategories()
        {
            // The NOT IN test also drops rows whose CategoryID is NULL whenever ProfileCategories
            // has at least one row, because the comparison then yields NULL rather than true.
            List<Profile> retVal = new List<Profile>();

            // CategoryID
            string query = @"
                select 
                    * 
                from 
                    Profiles p
                where
                    p.CategoryID not in (select id from ProfileCategories)
                order by Name";

            var rdr = DBM.ExecuteReader(query) as System.Data.Common.DbDataReader;
            while (rdr.Read())
            {
                Profile prof = Profile.processProfileReader(rdr);
                if (prof != null)
                    retVal.Add(prof);
            }
            rdr.Close();

            foreach (Profile prof in retVal)
            {
                prof.loadProfileData();
            }

            return retVal;
        }

        /// <summary>
        /// Gets a minimum profile info. Profiles are not fully loaded
        /// Get profiles without assignment to categories. Appear in MainForm as "Others"
        /// </summary>
        public static List<ProfileInfoStruct> GetProfilesWithoutCategories2()
        {
            // Light version of GetProfilesWithoutCategories. It additionally needs a matching
            // Devices row and a connected device, and it does not load profile data.
            List<ProfileInfoStruct> retVal = new List<ProfileInfoStruct>();

            // CategoryID
            string query = @"
                select 
                    p.id, p.Name, p.State, d.PhysID
                from 
                    Profiles p
                inner join 
                    Devices d on p.DeviceID = d.ID
                where
                    p.CategoryID not in (select id from ProfileCategories)
                order by p.Name";

            var rdr = DBM.ExecuteReader(query) as System.Data.Common.DbDataReader;
            while (rdr.Read())
            {
                ProfileInfoStruct profile = new ProfileInfoStruct();
                profile.ID = (Guid)rdr["id"];
                profile.Name = (string)rdr["Name"];
                profile.State = (ProfileStateEnum)Enum.Parse(typeof(ProfileStateEnum), ((int)rdr["State"]).ToString());
                string physID = (string)rdr["PhysID"];
                // Same connected-device filter as in GetProfiles2.
                foreach (DeviceInfoStruct infoStruct in ConnectedDevices)
                {
                    if (infoStruct.PhysicalID.Equals(physID, StringComparison.InvariantCultureIgnoreCase))
                    {
                        retVal.Add(profile);
                        break;
                    }
                }
            }
            rdr.Close();
            return retVal;
        }

        #endregion << Profile Select & Manage >>

        #region << Core Methods >>

        /// <summary>
        /// Starts the core in a fixed order. The driver connection comes first, because InitDriver
        /// throws and stops everything else when it fails. Then come categories, hotkeys, the
        /// device catalogue, and plugins, which need the catalogue. Event handlers are attached
        /// only when clientUse is true, and the firmware checks run last either way.
        /// </summary>
        public static void InitCore(bool clientUse)
        {
            InitDriver();

            ProfileCategories = new ProfileCategories();
            ActionCategories = new ActionCategories();

            loadHotKeys();

            _availableDevices = getAvailableDevices();
            LoadPlugins();
            if (ConnectedDevices.Count > 0)
            {
                foreach (DeviceInfoStruct deviceStruct in ConnectedDevices)
                {
                    // Reads hardware macros from each connected device with this physical ID
                    // prefix, so the database matches the device before hotkeys are reloaded
                    // below.
                    if (deviceStruct.PhysicalID.StartsWith("VID_1038&PID_1100", StringComparison.InvariantCultureIgnoreCase))
                    {
                        ReadDeviceMacros(new DeviceCoverID(deviceStruct.PhysicalID).MakeHardwareSID());
                    }
                }
                // Defaults to the first connected device in ConnectedDevices order, unless the
                // last selected device is among them.
                Guid deviceID = ConnectedDevices[0].ID;
                Guid mpID = Guid.Empty;
                foreach (DeviceInfoStruct d in ConnectedDevices)
                {
                    if (d.ID == UserSettings.LastSelectedDevice)
                    {
                        deviceID = d.ID;
                        break;
                    }
                }
                // Picks the first master profile for the connected devices unless the last
                // selected one is present. When there are none, no profile is activated and the
                // tray text is left unchanged.
                List<ProfileInfoStruct> profiles = MasterProfile.GetMasterProfilesForConnectedDevices();
                if (profiles.Count > 0)
                {
                    mpID = profiles[0].ID;
                    foreach (ProfileInfoStruct iST in profiles)
                    {
                        if (iST.ID == UserSettings.LastSelectedProfile)
                        {
                            mpID = iST.ID;
                            break;
                        }
                    }
                    MasterProfile mp = new MasterProfile(mpID, deviceID);
                    mp.SetActive();
                    if (OnTrayNotificationChanged != null)
                        OnTrayNotificationChanged(mp.Name, TrayIconStatus.NoChange);
                    // Drops the reference and forces a full collection, waits for finalizers, then
                    // collects again so that objects released by finalizers are reclaimed too.
                    mp = null;
                    GC.Collect(GC.MaxGeneration);
                    GC.WaitForPendingFinalizers();
                    GC.WaitForFullGCComplete();
                    GC.Collect(GC.MaxGeneration);
                }
            }
            // Reloads hotkeys a second time so that rows ReadDeviceMacros may have written above
            // are picked up.
            ReloadHotkeys();
            // Only client use subscribes to the device, driver, recording, exit and battery
            // events; the static constructor subscribes its handlers regardless.
            if (clientUse)
            {
                ComsManager.OnDeviceStateChange += new EventHandler<OnDeviceStateChangeEventArgs>(ComsManager_OnDeviceStateChange);
                ComsManager.OnBusDriverStateChanged += new EventHandler<BusDriverWrapper.BusDriverStateEventArgs>(ComsManager_OnBusDriverStateChanged);
                ComsManager.OnUserRecordedAction += new EventHandler<CommunicationsManager.CommunicationsManager.UserRecordedActionEventArgs>(ComsManager_OnUserRecordedAction);
                ComsManager.ExternalExitRequest += new CommunicationsManager.CommunicationsManager.OnExternalExitRequestHandler(ComsManager_ExternalExitRequest);
                ComsManager.WoWWirelessBatteryStateChanged += new CommunicationsManager.CommunicationsManager.OnWoWWirelessBatteryStateChangedHandler(ComsManager_WoWWirelessBatteryStateChanged);
            }
            // Checks firmware for devices already connected at start; the connect handler repeats
            // these checks for devices that appear later.
            if (ComsManager.CheckHasOutdatedDevices())
                FlasherUtils.CheckFirmware();
            if (RomFlasherUtils.HasOutdatedDevices())
                RomFlasherUtils.CheckFirmware();
        }

        /// <summary>
        /// Forwards the communications manager's exit request to ExternalExitRequest listeners.
        /// Like the forwarders below it, it does nothing when no listener is attached.
        /// </summary>
        private static void ComsManager_ExternalExitRequest()
        {
            if (ExternalExitRequest != null)
                ExternalExitRequest();
        }

        private static void ComsManager_OnExternalExecuteRequest(string command)
        {
            if (OnExternalActionExecute != null)
                OnExternalActionExecute(command);
        }

        private static void ComsManager_OnClipboardActionRequested(ClipboardAction clipboardAction)
        {
            if (OnClipboardActionExecute != null)
                OnClipboardActionExecute(clipboardAction);
        }

        /// <summary>
        /// Forwards the message to the listener and returns its answer. With no listener it returns
        /// Ok, so callers carry on as if the user had confirmed.
        /// </summary>
        public static WPFMessageBoxResult ShowResultMessageBoxFromOtherThreadEvent(string message)
        {
            if (OnShowResultMessageBoxFromOtherThreadEvent != null)
                return OnShowResultMessageBoxFromOtherThreadEvent(message);
            return WPFMessageBoxResult.Ok;
        }

        /// <summary>
        /// Same as above with buttons and an icon, also defaulting to Ok.
        /// </summary>
        public static WPFMessageBoxResult ShowResultMessageBoxFromOtherThreadEvent2(string message, WPFMessageBoxButtons buttons, WPFMessageBoxImage image)
        {
            if (OnShowResultMessageBoxFromOtherThreadEvent2 != null)
                return OnShowResultMessageBoxFromOtherThreadEvent2(message, buttons, image);
            return WPFMessageBoxResult.Ok;
        }

        /// <summary>
        /// Without a listener, the default is Ok with ShowNextTime set to false.
        /// </summary>
        public static WPFMessageBoxComboResult ShowResultMessageBoxFromOtherThreadEvent4(string message, WPFMessageBoxButtons buttons, WPFMessageBoxImage image, bool showCheckbox)
        {
            if (OnShowResultMessageBoxFromOtherThreadEvent4 != null)
                return OnShowResultMessageBoxFromOtherThreadEvent4(message, buttons, image, showCheckbox);
            return new WPFMessageBoxComboResult() { ShowNextTime = false, Result = WPFMessageBoxResult.Ok };
        }

        /// <summary>
        /// Read the function key values from device
        /// Based on position and layer
        /// </summary>
        /// <param name="devId">Virtual ID of the device</param>
        public static void ReadDeviceMacros(string devId)
        {
            Dictionary<Guid, SSShiftDeviceFunctionKeyID> values = ComsManager.EnumerateDeviceFunctionKeys(devId);
            // A null result returns without touching the database.
            if (values == null)
                return;
            foreach (KeyValuePair<Guid, SSShiftDeviceFunctionKeyID> kvp in values)
            {
                foreach (HotKey hk in HotKeys)
                {
                    if (kvp.Value.KeyNr == hk.Position && kvp.Value.LayerNr == hk.Layer)
                    {
                        if (kvp.Key != hk.MacroGUID)
                        {
                            // Each key is written in its own transaction, so a failure rolls back
                            // only that key's two statements and the loop moves on to the next
                            // key.
                            DBM.BeginTransaction();
                            try
                            {
                                System.Data.SQLite.SQLiteParameter[] parms = new System.Data.SQLite.SQLiteParameter[] { };
                                string query = "";
                                Guid actID = Guid.Empty;

                                // Fetch action from firmware based on GUID
                                IxreRia.Actions.ActionListCollection lists = ComsManager.GetMacroByFunctionKeyID(kvp.Value);

                                if (hk.Action == null) // there is no action assigned to key, just save macro. Save and exit
                                {
                                    ProfileAction action = new ProfileAction();
                                    // Labels use one-based numbers: position 0 on layer 2 gets the
                                    // name "Hotkey 1[3]".
                                    string actionName = "Hotkey " + (hk.Position + 1) + "[" + (hk.Layer + 1) + "]";
                                    parms = new System.Data.SQLite.SQLiteParameter[]
                                    {
                                        new System.Data.SQLite.SQLiteParameter("@aid",   action.ID),
                                        new System.Data.SQLite.SQLiteParameter("@name",   actionName),
                                        new System.Data.SQLite.SQLiteParameter("@actions", IxreRia.Actions.ActionListCollection.Serialize(lists)),
                                        new System.Data.SQLite.SQLiteParameter("@toolTip", action.ToolTip),
                                        new System.Data.SQLite.SQLiteParameter("@backColor", IxreRia.Utils.SSUtil.ColorToInt(action.BackgroundColor)),
                                        new System.Data.SQLite.SQLiteParameter("@foreColor", IxreRia.Utils.SSUtil.ColorToInt(action.ForeColor)),
                                        new System.Data.SQLite.SQLiteParameter("@fontFamily", action.FontFamily.Name),
                                        new System.Data.SQLite.SQLiteParameter("@fontSize", action.FontSize),
                                        new System.Data.SQLite.SQLiteParameter("@fontWeight", action.FontWeight.ToString()),
                                        new System.Data.SQLite.SQLiteParameter("@fontStyle", action.FontStyle.ToString()),
                                        new System.Data.SQLite.SQLiteParameter("@icon", action.Icon?.ID)
                                    };
                                    query = @"
                                insert into
                                    HotKeyActions
                                    (id, Name, Actions, ToolTip, BackColor, ForeColor, 
                                    FontFamily, FontSize, FontWeight, FontStyle, Icon)
                                values
                                    (@aid, @name, @actions, @toolTip, @backColor, @foreColor,
                                    @fontFamily, @fontSize, @fontWeight, @fontStyle, @icon)";
                                    actID = action.ID;
                                }
                                else // there is an action. Update exising action macro
                                {
                                    parms = new System.Data.SQLite.SQLiteParameter[]
                                    {
                                        new System.Data.SQLite.SQLiteParameter("@aid",   hk.Action.ID),
                                        new System.Data.SQLite.SQLiteParameter("@actions", IxreRia.Actions.ActionListCollection.Serialize(lists)),
                                    };
                                    query = @"
                                update
                                    HotKeyActions
                                set
                                    Actions = @actions
                                where
                                    id = @aid";
                                    actID = hk.Action.ID;
                                }
                                // The action row is written before the hotkey row that points to
                                // it.
                                DBM.ExecuteNonQuery(query, parms);
                                query = @"
                                update
                                    Hotkeys
                                set
                                    ActionID = @actionID,
                                    ActionGUID = @macroID
                                where
                                    id = @id";
                                parms = new System.Data.SQLite.SQLiteParameter[]
                                {
                                    new System.Data.SQLite.SQLiteParameter("@actionID",   actID),
                                    new System.Data.SQLite.SQLiteParameter("@macroID",   kvp.Key),
                                    new System.Data.SQLite.SQLiteParameter("@id",   hk.ID),
                                };
                                DBM.ExecuteNonQuery(query, parms);
                                DBM.CommitTransaction();
                                // Both the success and failure paths break out of the hotkey loop,
                                // so only the first matching hotkey per function key is handled.
                                break;
                            }
                            catch (Exception exc)
                            {
                                LogWriter.LogSystem(exc.ToString());
                                DBM.RollbackTransaction();
                                break;
                            }
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Raised by TrySaveAndReload so the UI can offer to save pending edits before the device
        /// list and categories reload.
        /// </summary>
        public static event OfferToSaveEventHandler OnOfferToSaveEvent;

        public static event ReloadDeviceListEventHandler OnReloadDeviceListEvent;

        public static event ReloadProfileCategoriesPanelEventHandler OnReloadProfileCategoriesPanelEvent;

        public static event ReloadMappingsEventHandler OnReloadMappingsEvent;

        public static event SelectActionEventHandler OnSelectActionEvent;

        public static event SelectHotSpotEventHandler OnSelectHotSpotEvent;

        /// <summary>
        /// The Show methods above forward to these events and supply defaults when none is
        /// subscribed; the flasher and execution engine components reach them through the static
        /// constructor.
        /// </summary>
        public static event ShowResultMessageBoxFromOtherThreadEventHandler OnShowResultMessageBoxFromOtherThreadEvent;
        public static event ShowResultMessageBoxFromOtherThreadEventHandler2 OnShowResultMessageBoxFromOtherThreadEvent2;
        public static event ShowResultMessageBoxFromOtherThreadEventHandler3 OnShowResultMessageBoxFromOtherThreadEvent3;
        public static event ShowResultMessageBoxFromOtherThreadEventHandler4 OnShowResultMessageBoxFromOtherThreadEvent4;

        /// <summary>
        /// Guards TrySaveAndReload against re-entry while OnOfferToSaveEvent listeners are running.
        /// </summary>
        private static bool isSaving = false;

        /// <summary>
        /// Offers to save, then asks the UI to reload the device list and profile categories. A
        /// call made while the save offer is still running returns without doing anything. The flag
        /// is cleared before the reload events are raised, so a call made from a reload handler
        /// runs again.
        /// </summary>
        private static void TrySaveAndReload()
        {
            if (!isSaving)
            {
                isSaving = true;
                if (OnOfferToSaveEvent != null)
                    OnOfferToSaveEvent();
                isSaving = false;
                if (OnReloadDeviceListEvent != null)
                    OnReloadDeviceListEvent();
                if (OnReloadProfileCategoriesPanelEvent != null)
                    OnReloadProfileCategoriesPanelEvent();
            }
        }

        #endregion << Core Methods >>

        /// <summary>
        /// Clears the mapping held by the communications manager; it does not detach event handlers
        /// or unload plugins.
        /// </summary>
        public static void CleanupCore()
        {
            ComsManager.ClearMapping();
        }
        /// <summary>
        /// Loads one plugin per catalogue device that names a plugin DLL found next to the
        /// executing assembly; missing files and failed loads are skipped. Plugins reporting the
        /// hard-coded driver ID share the bus driver instance. Any other driver ID is initialized
        /// by the first plugin reporting it, and that instance is reused for later plugins with the
        /// same ID. A null driver ID leaves the plugin's driver unset.
        /// </summary>
        private static void LoadPlugins()
        {
            PluginEngine pe = new PluginEngine();
            string currDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            Plugins = new Dictionary<string, ISSPlugin.ISSPlugin>();
            Dictionary<string, object> loadedDrivers = new Dictionary<string, object>();
            foreach (DeviceInfoStruct dev in BLManager.AvailableDevices)
            {
                if (dev.PluginDLL != null && dev.PluginDLL.Trim() != "")
                {
                    FileInfo pluginFile = new FileInfo(Path.Combine(currDir, dev.PluginDLL));
                    if (pluginFile.Exists)
                    {
                        ISSPlugin.ISSPlugin plugin = pe.LoadPlugin(pluginFile.FullName);
                        if (plugin != null)
                        {
                            string driverId = plugin.GetDriverID();
                            if (driverId != null)
                            {
                                if (driverId == "00013440-10A3-11DF-9845-429656D89593")
                                    plugin.DriverInstance = DriverCommunication.BusDriverWrapper.BusDriverInstance;
                                else
                                {
                                    if (loadedDrivers.Keys.Contains(driverId))
                                        plugin.DriverInstance = loadedDrivers[driverId];
                                    else
                                    {
                                        string name = "";
                                        plugin.InitializeDriverInstance(driverId, out name);
                                        loadedDrivers.Add(driverId, plugin.DriverInstance);
                                    }
                                }
                            }
                            plugin.DeviceID = dev.PhysicalID;

                            // Add throws if two catalogue entries share a physical ID, which stops
                            // loading the remaining plugins.
                            Plugins.Add(dev.PhysicalID, plugin);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns baseName when no profile of the given device already uses it, and otherwise a
        /// numbered variant that fits maxLength. Only names of that device count, and the
        /// comparison is exact and case-sensitive.
        /// </summary>
        public static string GetUniqueProfileName(string baseName, Guid deviceID, int maxLength)
        {
            System.Data.SQLite.SQLiteParameter[] parms = new System.Data.SQLite.SQLiteParameter[]
            {
                new System.Data.SQLite.SQLiteParameter("@DeviceID", deviceID)
            };
            string query = @"
                select 
                    distinct Name
                from 
                    Profiles p
                where 
                    DeviceID == @DeviceID
                order by Name";

            var rdr = DBM.ExecuteReader(query, parms) as System.Data.Common.DbDataReader;
            List<string> lst = new List<string>();
            while (rdr.Read())
            {
                lst.Add((string)rdr["Name"]);
            }
            rdr.Close();
            if (!lst.Contains(baseName))
                return baseName;
            string name = GetUniqueProfileName(baseName, maxLength, lst, 1);
            return name;
        }

        /// <summary>
        /// Finds the first free "base (n)" name from startIndex upward. If it is longer than
        /// maxLength, the base is shortened by the suffix length and the search repeats from the
        /// same number. Example: base "Game Setup", maxLength 10, only "Game Setup" taken. "Game
        /// Setup (1)" has 14 characters, so the base loses 4 and becomes "Game S", and the retry
        /// returns "Game S (1)", exactly 10.
        /// </summary>
        private static string GetUniqueProfileName(string baseName, int maxLength, List<string> lst, int startIndex)
        {
            string retVal = "";
            for (int i = startIndex; i < int.MaxValue; i++)
            {
                retVal = baseName + " (" + i + ")";
                if (!lst.Contains(retVal))
                {
                    startIndex = i;
                    break;
                }
            }
            if (retVal.Length > maxLength)
            {
                retVal = baseName.Substring(0, baseName.Length - (retVal.Length - baseName.Length)).Trim();
                retVal = GetUniqueProfileName(retVal, maxLength, lst, startIndex);
            }
            return retVal;
        }

        /// <summary>
        /// Same as GetUniqueProfileName, but names are checked across all master profiles instead
        /// of per device.
        /// </summary>
        public static string GetUniqueMasterProfileName(string baseName, int maxLength)
        {

            string query = @"
                select 
                    distinct Name
                from 
                    MasterProfiles
                order by Name";

            var rdr = DBM.ExecuteReader(query) as System.Data.Common.DbDataReader;
            List<string> lst = new List<string>();
            while (rdr.Read())
            {
                lst.Add((string)rdr["Name"]);
            }
            rdr.Close();
            if (!lst.Contains(baseName))
                return baseName;
            string name = GetUniqueMasterProfileName(baseName, maxLength, lst, 1);
            return name;
        }

        /// <summary>
        /// Same search, shortening and retry as the profile-name version.
        /// </summary>
        private static string GetUniqueMasterProfileName(string baseName, int maxLength, List<string> lst, int startIndex)
        {
            string retVal = "";
            for (int i = startIndex; i < int.MaxValue; i++)
            {
                retVal = baseName + " (" + i + ")";
                if (!lst.Contains(retVal))
                {
                    startIndex = i;
                    break;
                }
            }
            if (retVal.Length > maxLength)
            {
                retVal = baseName.Substring(0, baseName.Length - (retVal.Length - baseName.Length)).Trim();
                retVal = GetUniqueMasterProfileName(retVal, maxLength, lst, startIndex);
            }
            return retVal;
        }

        /// <summary>
        /// Reads the device catalogue from the database on every call; AvailableDevices caches the
        /// result.
        /// </summary>
        private static List<DeviceInfoStruct> getAvailableDevices()
        {
            List<DeviceInfoStruct> retVal = Device.loadDevicesFromDB();
            return retVal;
        }

        /// <summary>
        /// Saves a macro the user recorded on the device. HIDToPosition turns the recorded HID into
        /// a key position, so HID 146 becomes position 2, and a fresh GUID identifies the macro.
        /// After the macro is written, the device is read back so the database picks it up, and the
        /// hotkey list is reloaded. If a user profile is open, its hotkey layers are rebuilt,
        /// mappings reload, and the mapping holding that key's HID is selected in the UI.
        /// </summary>
        private static void ComsManager_OnUserRecordedAction(object sender, IxreRia.CommunicationsManager.CommunicationsManager.UserRecordedActionEventArgs e)
        {
            Dictionary<SSShiftFunctionKeyIDWithGuid, IxreRia.Actions.ActionListCollection> functionKeys = new Dictionary<SSShiftFunctionKeyIDWithGuid, IxreRia.Actions.ActionListCollection>();

            // An HID outside 144 to 151 has no entry, so the indexer throws KeyNotFoundException,
            // which is not caught here.
            SSShiftFunctionKeyIDWithGuid FKid = new SSShiftFunctionKeyIDWithGuid(HIDToPosition[(int)e.Hid], (int)e.Layer, Guid.NewGuid());

            string deviceID = e.CoverID.DeviceID.MakeHardwareSID();
            functionKeys.Add(FKid, e.Actions);
            ComsManager.WriteDeviceMacros(functionKeys, deviceID);
            // Read saved functionKeys
            ReadDeviceMacros(deviceID);

            // Reload Hotkeys
            ReloadHotkeys();

            if (UserProfile != null)
            {
                UserProfile.Profile.PrepareHotkeyLayers();
                if (OnReloadMappingsEvent != null)
                    OnReloadMappingsEvent(false);
                foreach (Mapping ret in UserProfile.Profile.HotKeyLayers[FKid.LayerNr])
                {
                    // PositionToHID turns the position back into the recorded HID, so the mapping
                    // selected is the one for the recorded key.
                    if (ret.HID.Contains(PositionToHID[FKid.KeyNr]))
                    {
                        if (OnSelectActionEvent != null)
                            OnSelectActionEvent(ret.Action, false);
                        if (OnSelectHotSpotEvent != null)
                            OnSelectHotSpotEvent(ret);
                    }
                }
            }
        }

        /// <summary>
        /// Reacts only when the driver comes up, by refreshing the tray icon and device lists; a
        /// driver going down changes nothing here.
        /// </summary>
        private static void ComsManager_OnBusDriverStateChanged(object sender, DriverCommunication.BusDriverWrapper.BusDriverStateEventArgs e)
        {
            if (e.NewDriverState)
            {
                UpdateNotificationIcon();
                TrySaveAndReload();
            }
        }

        /// <summary>
        /// Maps key positions 0 to 7 to HIDs 144 to 151, each HID being the position plus 144.
        /// HIDToPosition is its exact inverse, so the two must be changed together.
        /// </summary>
        public static Dictionary<int, int> PositionToHID = new Dictionary<int, int>
        {
            // Position => HID
            { 0, 144 },
            { 1, 145 },
            { 2, 146 },
            { 3, 147 },
            { 4, 148 },
            { 5, 149 },
            { 6, 150 },
            { 7, 151 }
        };

        public static Dictionary<int, int> HIDToPosition = new Dictionary<int, int>
        {
            // HID => Position
            { 144, 0 },
            { 145, 1 },
            { 146, 2 },
            { 147, 3 },
            { 148, 4 },
            { 149, 5 },
            { 150, 6 },
            { 151, 7 }
        };

        /// <summary>
        /// Runs once, when the type is first used, after all static field initializers including
        /// ComsManager. It hooks the message box requests from the flashers and the execution
        /// engine, plus the communications events that need no client opt-in, so these work even
        /// when InitCore is called with clientUse false.
        /// </summary>
        static BLManager()
        {
            // Subscribe for showing messagebox
            FlasherUtils.ShowResultMessageBoxFromOtherThreadEvent += ShowResultMessageBoxFromOtherThreadEvent;
            RomFlasherUtils.ShowResultMessageBoxFromOtherThreadEvent += ShowResultMessageBoxFromOtherThreadEvent;
            ExecutionEngineManagedWrapper.ShowResultMessageBoxFromOtherThreadEvent += ShowResultMessageBoxFromOtherThreadEvent;

            ComsManager.OnExternalExecuteRequest += new CommunicationsManager.OnExternalExecuteRequestHandler(ComsManager_OnExternalExecuteRequest);
            ComsManager.OnClipboardActionRequested += new CommunicationsManager.OnClipboardActionRequestedHandler(ComsManager_OnClipboardActionRequested);
            ComsManager.RequestRegionInput += new CommunicationsManager.CommunicationsManager.RequestRegionInputHandler(ComsManager_RequestRegionInput);
            ComsManager.RequestApexRawFWUpdate += new EventHandler(ComsManager_RequestApexRawFWUpdate);
            ComsManager.LayerChanged += new CommunicationsManager.CommunicationsManager.LayerChangedHandler(ComsManager_LayerChanged);
            ComsManager.OnApexKeyboardFailed += new CommunicationsManager.CommunicationsManager.OnSSENotificationHandler(ComsManager_OnApexKeyboardFailed);
        }

        /// <summary>
        /// Shows a fixed English message with an OK button and an alert icon; without a listener
        /// nothing is shown.
        /// </summary>
        private static void ComsManager_OnApexKeyboardFailed()
        {
            ShowResultMessageBoxFromOtherThreadEvent2("An unexpected error has occurred with your Apex Keyboard.  Please disconnect and reconnect the keyboard.", WPFMessageBoxButtons.OK, WPFMessageBoxImage.Alert);
        }

        private static void ComsManager_RequestRegionInput(int deviceID)
        {
            if (RequestRegionInput != null)
                RequestRegionInput(deviceID);
        }

        /// <summary>
        /// Re-raises the event with a null sender and null arguments rather than forwarding the
        /// originals.
        /// </summary>
        private static void ComsManager_RequestApexRawFWUpdate(object sender, EventArgs e)
        {
            if (RequestApexRawFWUpdate != null)
                RequestApexRawFWUpdate(null, null);
        }

        private static void ComsManager_WoWWirelessBatteryStateChanged()
        {
            if (WoWWirelessBatteryStateChanged != null)
                WoWWirelessBatteryStateChanged();
        }

        /// <summary>
        /// Routes a layer change to the event for the device's product ID. Several events cover two
        /// IDs each, and unlisted IDs are ignored.
        /// </summary>
        private static void ComsManager_LayerChanged(DeviceHID id, uint layer)
        {
            switch (id.Pid)
            {
                case 0x1202: if (ApexLayerChanged != null) ApexLayerChanged(layer); break;
                case 0x303: case 0x304: if (MSIGT70LayerChanged != null) MSIGT70LayerChanged(layer); break;
                case 0x305: case 0x306: if (MSIGEMonoLayerChanged != null) MSIGEMonoLayerChanged(layer); break;
                case 0x307: case 0x308: if (MSIGEColorLayerChanged != null) MSIGEColorLayerChanged(layer); break;
                case 0x309: case 0x30A: if (MSIGSLayerChanged != null) MSIGSLayerChanged(layer); break;
                case 0x30B: if (MSIGT72LayerChanged != null) MSIGT72LayerChanged(layer); break;
            }
        }
    }
}
