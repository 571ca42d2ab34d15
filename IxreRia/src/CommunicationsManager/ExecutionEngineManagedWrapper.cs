using System;
using System.Collections.Generic;
using System.Linq;
using CommunicationsManager;
using DriverCommunication;
using ISSPlugin;
using Utilities;
using ActionMemmory = DriverCommunication.ActionMemmory;

namespace IxreRia.CommunicationsManager
{
    public class ExecutionEngineManagedWrapper
    {
        public static event ShowResultMessageBoxFromOtherThreadEventHandler ShowResultMessageBoxFromOtherThreadEvent;

        public event EventHandler<BusDriverWrapper.BusDriverStateEventArgs> OnBusDriverStateChanged;

        public bool BusDriverState
        {
            get { return busDriver.BusDriverState; }
        }

        private DriverCommunication.BusDriverWrapper busDriver
        {
            get { return BusDriverWrapper.BusDriverInstance; }
        }

        public event EventHandler<StatisticsEventArgs> OnStatisticsEvent;

        public event RecordKeyWithNameEventHandler OnRecordKey;
        public event EventHandler<RecordStateEventArgs> OnRecordStateChangeAction;

        private const uint recordKey = 155;
        private const uint zBoardEmptyCoverID = 0;
        private const uint ignoreKeyCode = 0;
        private const string reserved = "Reserved";
        private const int maxAlternatorLayersInDriver = 16;

        private BLManager.Entities.StatisticsEvent MakeStatisticsEventItem(uint ID, uint UsagePage, uint UsageID, bool IsPress, uint ClickTime)
        {
            var name = MivoVex.HardcodedHIDNames.GetName(new MivoVex.KeyIdentified(UsagePage, UsageID));
            ConnectedDevice conndev = FindDeviceHardwareByDriverHandleInCache(ID) ?? new ConnectedDevice(ID, busDriver.GetHardwareID(ID));
            var sidID = new MivoVex.DeviceCoverID(conndev.HardwareID);
            if (zBoardCovers.ContainsKey(conndev.Handle))
                    sidID = new MivoVex.DeviceCoverID(new DeviceHID(conndev.HardwareID), (int)zBoardCovers[conndev.Handle]);
            return new BLManager.Entities.StatisticsEvent(name, (int)ClickTime, sidID.MakeHardwareSID(), (int)UsageID,
                                       (int)UsagePage, IsPress);
        }

        private ConnectedDevice FindDeviceHardwareByDriverHandleInCache(uint ID)
        {
            if (connectedDevices.ContainsKey(ID))
                return connectedDevices[ID];
            return null;
        }

        private ConnectedDevice FindDeviceHardwareByDriverHandle(uint ID)
        {
            foreach (ConnectedDevice dev in EnumerateDevices())
                if (dev.Handle == ID)
                    return dev;
            return null;
        }

        private Dictionary<uint, ConnectedDevice> connectedDevices = new Dictionary<uint, ConnectedDevice>();

        private Dictionary<string, IxreRia.MivoVex.SSBoardHIDConverter> converters = new Dictionary<string, IxreRia.MivoVex.SSBoardHIDConverter>();

        private readonly Dictionary<uint, uint> zboardMMToHIDValues = new Dictionary<uint, uint>();
        private readonly Dictionary<uint, uint> zboardV2MMToHIDValues = new Dictionary<uint, uint>();

        private Dictionary<MivoVex.DeviceCoverID, List<Actions.ActionChangeLayer>> ledsByLayer = new Dictionary<MivoVex.DeviceCoverID, List<Actions.ActionChangeLayer>>();
        private Dictionary<MivoVex.DeviceCoverID, List<BLManager.Entities.Mapping>> baseMappings = new Dictionary<MivoVex.DeviceCoverID, List<BLManager.Entities.Mapping>>();
        private Dictionary<MivoVex.DeviceCoverID, List<BLManager.Entities.Mapping>> hotspotMappings = new Dictionary<MivoVex.DeviceCoverID, List<BLManager.Entities.Mapping>>();

        private readonly Dictionary<uint, HotspotActions.HotKeyActionAbstract> hotkeysToFunction = new Dictionary<uint, HotspotActions.HotKeyActionAbstract>();

        private List<ActionMemmory.FunctionKeyAction> recordedActions = new List<ActionMemmory.FunctionKeyAction>();
        /// <summary>
        /// MaxValue until the first key is recorded. No delay is computed from it before then.
        /// </summary>
        private DateTime lastActionTime = DateTime.MaxValue;
        private Dictionary<uint, HotspotActions.HotkeyActionForDevice> layerSwitchExternalActions = new Dictionary<uint, HotspotActions.HotkeyActionForDevice>();
        private Dictionary<HotspotActions.ExternalActionLayerID, uint> hotkeyActionSequences = new Dictionary<HotspotActions.ExternalActionLayerID, uint>();

        private readonly Dictionary<uint, uint> recordingLedByLayer = new Dictionary<uint, uint>();
        private readonly Dictionary<uint, uint> zBoardCovers = new Dictionary<uint, uint>();

        Dictionary<Guid, SortedDictionary<BLManager.Entities.Device.PageAndHIDs, string>> cachedKeyNames = new Dictionary<Guid, SortedDictionary<BLManager.Entities.Device.PageAndHIDs, string>>();
        /// <summary>
        /// The engine starts faulted until TryConnect succeeds.
        /// </summary>
        private bool isFaulted = true;
        private int updatingDeviceState = -1;

        private RecordState currentRecordState;
        private uint recordingToLayer;
        private uint recordingToKey;
        private MivoVex.DeviceCoverID recordingToDevice;

        public ExecutionEngineManagedWrapper()
        {
            busDriver.OnMesureKey += busDriver_OnMesureKey;
            busDriver.OnExternalAction += busDriver_OnExternalAction;
            busDriver.OnRecordKey += busDriver_OnRecordKey;
            busDriver.OnBusDriverStateChanged += busDriver_OnBusDriverStateChanged;
            busDriver.OnNonIDDeviceStateChange += busDriver_OnNonIDDeviceStateChange;
            busDriver.ExternalExitRequest += busDriver_ExternalExitRequest;
            busDriver.RequestRegionInput += busDriver_RequestRegionInput;
            busDriver.RequestApexRawFWUpdate += busDriver_RequestApexRawFWUpdate;
            busDriver.LayerChanged += busDriver_LayerChanged;
            busDriver.OnApexKeyboardFailed += busDriver_OnApexKeyboardFailed;
            // V1 multimedia keys arrive on the keyboard page and are mapped to consumer-page
            // usages. A value of 0 means there is no equivalent and the key is not recorded.
            zboardMMToHIDValues.Add(120, 234);//Mute
            zboardMMToHIDValues.Add(121, 233);//VolumeUp
            zboardMMToHIDValues.Add(122, 226);//VolumeDown
            zboardMMToHIDValues.Add(123, 182);//Prev
            zboardMMToHIDValues.Add(126, 181);//Next
            zboardMMToHIDValues.Add(124, 183);//Stop
            zboardMMToHIDValues.Add(125, 205);//Play
            zboardMMToHIDValues.Add(111, 404);//Num Lock
            zboardMMToHIDValues.Add(113, 402);//Page
            zboardMMToHIDValues.Add(114, 389);//Delete
            zboardMMToHIDValues.Add(116, 409);//Home
            zboardMMToHIDValues.Add(129, 394);//Ins
            zboardMMToHIDValues.Add(131, 406);//ScrollL
            zboardMMToHIDValues.Add(110, 387);//End
            zboardMMToHIDValues.Add(130, 545);//PageDown Fn=14
            zboardMMToHIDValues.Add(133, 0);//Media
            zboardMMToHIDValues.Add(132, 0);//Mail

            // On V2, all special keys map to 0, so they are never recorded as keys.
            zboardV2MMToHIDValues.Add(152, 0);//Media
            zboardV2MMToHIDValues.Add(153, 0);//Mail
            zboardV2MMToHIDValues.Add(154, 0);//Calc
            zboardV2MMToHIDValues.Add(recordKey, 0);//Record
            zboardV2MMToHIDValues.Add(144, 0);//Function layer 
            zboardV2MMToHIDValues.Add(145, 0);//FL1
            zboardV2MMToHIDValues.Add(146, 0);//FL2
            zboardV2MMToHIDValues.Add(147, 0);//FL3
            zboardV2MMToHIDValues.Add(148, 0);//FL4
            zboardV2MMToHIDValues.Add(149, 0);//FL5
            zboardV2MMToHIDValues.Add(150, 0);//FL6
            zboardV2MMToHIDValues.Add(151, 0);//FL7

            // Keys 144 to 151 run their own macros, 152 to 154 switch hotkey layers 0 to 2, and
            // 155 toggles recording.
            hotkeysToFunction.Add(144, new HotspotActions.PressHotKeyAction(144));
            hotkeysToFunction.Add(145, new HotspotActions.PressHotKeyAction(145));
            hotkeysToFunction.Add(146, new HotspotActions.PressHotKeyAction(146));
            hotkeysToFunction.Add(147, new HotspotActions.PressHotKeyAction(147));
            hotkeysToFunction.Add(148, new HotspotActions.PressHotKeyAction(148));
            hotkeysToFunction.Add(149, new HotspotActions.PressHotKeyAction(149));
            hotkeysToFunction.Add(150, new HotspotActions.PressHotKeyAction(150));
            hotkeysToFunction.Add(151, new HotspotActions.PressHotKeyAction(151));
            hotkeysToFunction.Add(152, new HotspotActions.HotKeySwithLayerAction(0));
            hotkeysToFunction.Add(153, new HotspotActions.HotKeySwithLayerAction(1));
            hotkeysToFunction.Add(154, new HotspotActions.HotKeySwithLayerAction(2));
            hotkeysToFunction.Add(recordKey, new HotspotActions.RecordKeyAction());

            recordingLedBlinkTimer = new System.Timers.Timer();
            recordingLedBlinkTimer.Elapsed += recordingLedBlinkTimer_Elapsed;
            // The timer toggles the record LED every 500 ms while Recording.
            recordingLedBlinkTimer.Interval = 500;

            recordingLedByLayer = new Dictionary<uint, uint>();
            // Record LED per hotkey layer: layer 0 uses LED 7, layer 1 uses LED 5, layer 2 uses
            // LED 3.
            recordingLedByLayer.Add(0, 7);
            recordingLedByLayer.Add(1, 5);
            recordingLedByLayer.Add(2, 3);
        }

        public delegate void OnSSENotificationHandler();

        public event OnSSENotificationHandler OnApexKeyboardFailed;
        private void busDriver_OnApexKeyboardFailed()
        {
            if (OnApexKeyboardFailed != null)
                OnApexKeyboardFailed();
        }


        public delegate void RequestRegionInputHandler(int deviceID);
        public event RequestRegionInputHandler RequestRegionInput;

        private void busDriver_RequestRegionInput(int deviceID)
        {
            if (RequestRegionInput != null)
                RequestRegionInput(deviceID);
        }

        public event EventHandler RequestApexRawFWUpdate;
        private void busDriver_RequestApexRawFWUpdate(object sender, EventArgs e)
        {
            if (this.RequestApexRawFWUpdate != null)
                RequestApexRawFWUpdate(null, null);
        }



        public delegate void LayerChangedHandler(DeviceHID id, uint layer);

        public event LayerChangedHandler LayerChanged;
        private  void busDriver_LayerChanged(DeviceHID id, uint layer)
        {
            if (LayerChanged != null)
                LayerChanged(id, layer);
        }
        public delegate void OnExternalExitRequestHandler();


        public event OnExternalExitRequestHandler ExternalExitRequest;
        void busDriver_ExternalExitRequest()
        {
            if (ExternalExitRequest != null)
                ExternalExitRequest();
        }

        void busDriver_OnNonIDDeviceStateChange(string sid, bool oldState, bool newState)
        {
            FireDeviceStateChangeEvent(sid, ConvertState(newState), ConvertState(oldState));
        }

        private ConnectedDevice.State ConvertState(bool newState)
        {
            if (newState)
                return ConnectedDevice.State.Connected;
            return ConnectedDevice.State.Disconnected;
        }

        public void CacheAllDeviceKeys()
        {
            foreach (var d in BLManager.BLManager.AvailableDevices)
            {
                var ID = d.ID;
                CacheKeyNames(null, ID);
            }
        }

        private void recordingLedBlinkTimer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            SetLedState(GetRecordLedNr(), !recordingCurrentLedState);
        }

        private readonly System.Timers.Timer recordingLedBlinkTimer;

        private bool statisticsExternalOn;
        private bool statisticsInternalOn;
        private bool statisticsCurrentOn;
        private bool recordingCurrentLedState;

        public uint GetRecordLedNr()
        {
            if (recordingLedByLayer.ContainsKey(currentDeviceHotkeyLayer))
            {
                return recordingLedByLayer[currentDeviceHotkeyLayer];
            }
            // Unknown layers fall back to LED 7, the same LED as layer 0.
            return 7;
        }

        private void SetLedState(uint recordingLedNr, bool newState)
        {
            DoActionForSid((dev) =>
            {
                busDriver.SetLedState(dev.Handle, recordingLedNr, newState);
            }, recordingToDevice.MakeHardwareSID());
            // The state is remembered even when no device matched, so the next blink toggles from
            // this value.
            recordingCurrentLedState = newState;
        }

        public void UnregisterRecordKeyEvents()
        {
            busDriver.OnRecordKey -= busDriver_OnRecordKey;
        }

        void busDriver_OnBusDriverStateChanged(object sender, BusDriverWrapper.BusDriverStateEventArgs e)
        {
            // The device list is refreshed only when the driver becomes available after a
            // successful connect.
            if (e.NewDriverState && (!IsFaulted))
            {
                EnumerateDevices();
            }

            if (OnBusDriverStateChanged != null)
                OnBusDriverStateChanged(sender, e);
        }

        public void ClearCachedKeyNames()
        {
            cachedKeyNames = new Dictionary<Guid, SortedDictionary<BLManager.Entities.Device.PageAndHIDs, string>>();
        }

        private string GetKeyName(uint ID, uint UsagePage, uint UsageID, bool IsPress)
        {
            var rbase = "";
            string sid = GetDeviceSID(ID);

            // Without a known device, names come from the built-in HID table. A lookup failure is
            // logged and gives "Reserved".
            if (sid == null)
                try
                {
                    rbase = MivoVex.HardcodedHIDNames.GetName(new MivoVex.KeyIdentified(UsagePage, UsageID));
                }
                catch (Exception ex)
                {
                    Utilities.LogWriter.LogSystem(ex.ToString());
                    rbase = "Reserved";
                }
            else
            {
                SortedDictionary<BLManager.Entities.Device.PageAndHIDs, string> deviceKeyNames = null;

                var selectedDevice = FindDevice(sid);

                if (selectedDevice == null)
                {
                    try
                    {
                        rbase = MivoVex.HardcodedHIDNames.GetName(new MivoVex.KeyIdentified(UsagePage, UsageID));
                    }
                    catch (Exception ex)
                    {
                        Utilities.LogWriter.LogSystem(ex.ToString());
                        rbase = "Reserved";
                    }
                }
                else
                {
                    Guid guid = selectedDevice.Value.ID;
                    deviceKeyNames = CacheKeyNames(deviceKeyNames, guid);

                    // Keys not in the device's name table are reported as "Reserved".
                    if (deviceKeyNames == null) return "Reserved";
                    foreach (var item in deviceKeyNames.Keys)
                    {
                        if (item.Page == (long)UsagePage)
                            foreach (var id in item.Hids)
                            {
                                if (id == UsageID)
                                    return deviceKeyNames[item];
                            }
                    }
                    return "Reserved";
                }
            }
            return rbase;
        }

        /// <summary>
        /// A stored null entry is loaded again on the next call instead of being served from the
        /// cache.
        /// </summary>
        private SortedDictionary<BLManager.Entities.Device.PageAndHIDs, string> CacheKeyNames(SortedDictionary<BLManager.Entities.Device.PageAndHIDs, string> deviceKeyNames, Guid deviceGUID)
        {
            if (cachedKeyNames.ContainsKey(deviceGUID))
                deviceKeyNames = cachedKeyNames[deviceGUID];

            if (deviceKeyNames == null)
            {
                deviceKeyNames = BLManager.Entities.Device.GetDeviceKeyNames(deviceGUID);
                cachedKeyNames[deviceGUID] = deviceKeyNames;
            }
            return deviceKeyNames;
        }

        private static BLManager.Entities.DeviceInfoStruct? FindDevice(string sid)
        {
            foreach (var d in BLManager.BLManager.AvailableDevices)
            {
                if (d.PhysicalID == sid)
                {
                    return d;
                }
            }
            return null;
        }

        void busDriver_OnRecordKey(uint ID, uint UsagePage, uint UsageID, bool IsPress)
        {
            if (this.OnRecordKey != null)
            {
                uint beforeId;
                // The page passed on is the translated one, but the name is looked up with the
                // original ID.
                UsageID = TranslateUsageID(ID, ref UsagePage, UsageID, out beforeId);
                string name = GetKeyName(ID, UsagePage, beforeId, IsPress);

                DebugOutput.Print("KeyEvent Name:{0} Page:{1} BeforeID:{2} AfterID:{3} Press:{4}", name, UsagePage, beforeId, UsageID, IsPress);
                this.OnRecordKey(ID, UsagePage, UsageID, IsPress, name);
            }
        }

        /// <summary>
        /// The page is rewritten through ref, and beforeId keeps the untranslated ID. A result of 0
        /// means the key has no translation: either a table entry of 0, or a base mapping that is
        /// not a single keyboard action.
        /// </summary>
        private uint TranslateUsageID(uint ID, ref uint UsagePage, uint UsageID, out uint beforeId)
        {
            beforeId = UsageID;
            if (DeviceIsZboardV1(ID))
            {
                if (TranslateZboardIDS(zboardMMToHIDValues, ID, ref UsagePage, ref UsageID))
                    UsageID = TranslateKey(ID, ref UsagePage, UsageID);

                SystemOutput.WriteLine("Check key {0} == {1}", UsageID, 0);
                // Recording ignores a result of 0, so keys such as Media, Mail and the
                // function-layer keys are never recorded as key strokes.
                if (UsageID == 0)
                {
                    SystemOutput.WriteLine("Yes key {0} == {1}", UsageID, 0);
                    //no corresponding key should send it as is
                    return 0;
                }
            }
            else if (DeviceIsZboardV2(ID))
            {
                if (TranslateZboardIDS(zboardV2MMToHIDValues, ID, ref UsagePage, ref UsageID))
                    UsageID = TranslateKey(ID, ref UsagePage, UsageID);
                if (UsageID == 0) //no corresponding key should send it as is
                    return 0;
            }
            return UsageID;
        }

        private bool TranslateZboardIDS(Dictionary<uint, uint> zboardMMToHIDValues, uint ID, ref uint UsagePage, ref uint UsageID)
        {

            // Only keyboard-page (0x07) codes found in the table are moved to the consumer page.
            // For example, page 7 ID 120 becomes page 0x0C ID 234.
            if (UsagePage == 0x07)
            {
                if (zboardMMToHIDValues.ContainsKey(UsageID))
                {
                    UsagePage = 0x0C;
                    UsageID = zboardMMToHIDValues[UsageID];
                    // Returns false when the code was remapped, so the caller skips the
                    // base-mapping lookup. Returns true when the code still needs TranslateKey.
                    return false;
                }
                return true;
            }
            return true;
        }


        private bool DeviceIsZboardV1(uint ID)
        {
            ConnectedDevice dev = FindDeviceByHandleExaustive(ID);
            if (dev != null)
            {
                DeviceHID hid = new DeviceHID(dev.HardwareID);
                if (BusDriverWrapper.DeviceIsZboardV1(hid))
                    return true;
            }

            return false;
        }

        public bool DeviceIsZboardV2(uint ID)
        {
            ConnectedDevice dev = FindDeviceByHandleExaustive(ID);
            if (dev != null)
            {
                DeviceHID hid = new DeviceHID(dev.HardwareID);
                if (BusDriverWrapper.DeviceIsZboardV2(hid))
                    return true;
            }

            return false;
        }

        void busDriver_OnExternalAction(uint EventCode)
        {
            DebugOutput.Print("HS:External action");
            DebugOutput.Print("HS:Record state {0}", currentRecordState);

            if (layerSwitchExternalActions.ContainsKey(EventCode))
            {
                HotspotActions.HotKeyActionAbstract action = layerSwitchExternalActions[EventCode].Action;
                MivoVex.DeviceCoverID deviceCoverId = layerSwitchExternalActions[EventCode].Id;
                // The device that raised the hotkey becomes the target for LED changes and for the
                // recorded macro.
                recordingToDevice = deviceCoverId;
                if (action is HotspotActions.RecordKeyAction) //caught but not necessarily called
                {
                    DebugOutput.Print("HS:RecordKeyAction");
                    // The record key toggles recording. From None it passes through RecordPressed
                    // straight to LayerChosen. Pressed in any other state, it cancels.
                    if (currentRecordState == RecordState.None)
                    {
                        recordedActions = new List<ActionMemmory.FunctionKeyAction>();
                        recordingToLayer = this.currentDeviceHotkeyLayer;
                        SetNewRecordingState(RecordState.RecordPressed);
                        SetNewRecordingState(RecordState.LayerChosen);
                        return;
                    }
                    SetNewRecordingState(RecordState.None);
                    return;
                }
                if (action is HotspotActions.PressHotKeyAction)
                {
                    DebugOutput.Print("HS:PressHotKeyAction");
                    var ph = action as HotspotActions.PressHotKeyAction;
                    if (currentRecordState == RecordState.None)
                    {
                        RunHotspotAction(ph, EventCode);
                        return;
                    }
                    // In LayerChosen, pressing a function hotkey picks it as the recording target
                    // and starts recording. Any other state cancels.
                    if (currentRecordState == RecordState.LayerChosen)
                    {
                        recordingToDevice = deviceCoverId;
                        recordingToKey = (uint)ph.Hid;
                        SetNewRecordingState(RecordState.Recording);
                        return;
                    }
                    SetNewRecordingState(RecordState.None);
                    return;
                }
                if (action is HotspotActions.HotKeySwithLayerAction)
                {
                    DebugOutput.Print("HS:HotKeySwithLayerAction");
                    var lsa = action as HotspotActions.HotKeySwithLayerAction;
                    // Switching layer during recording moves the lit record LED to the LED of the
                    // new layer. Without recording, only the old LEDs are restored.
                    bool oldLayerToNewLayer = recordingToLayer != lsa.Layer;
                    if (oldLayerToNewLayer)
                    {
                        RestoreLedState();
                    }
                    recordingToLayer = lsa.Layer;
                    SetDeviceHotKeyLayer(lsa.Layer);
                    if (oldLayerToNewLayer && (currentRecordState != RecordState.None))
                    {
                        SetLedState(GetRecordLedNr(), true);
                    }
                    return;
                }
                // Every hotkey action type registered in hotkeysToFunction must be handled above.
                throw new Exception("Invalid action type");
            }

            // Event codes that are not hotkeys are passed on unchanged.
            if (OnExternalAction != null)
                OnExternalAction(this, new OnActionArgs((int)EventCode,null,""));
            return;
        }

        private void SetNewRecordingState(RecordState recordState)
        {
            if (recordState == RecordState.Recording)
            {
                StartRecordingTimer();
            }
            else
            {
                // Leaving or skipping Recording drops internal statistics mode. It is turned back
                // on for RecordPressed and LayerChosen, so the driver keeps reporting key events
                // through OnMesureKey while the user picks a key. Entering Recording leaves it
                // unchanged.
                SetStatisticsModeInternal(false);

                if (currentRecordState == RecordState.Recording)
                {
                    StopRecordingTimer();

                    if (recordState == RecordState.None)
                    {
                        RestoreLedState();
                    }
                }
                else
                {
                    if (recordState == RecordState.None)
                    {
                        RestoreLedState();
                    }
                    else
                    {
                        if (!statisticsInternalOn)
                            SetStatisticsModeInternal(true);

                    }
                }
                // RecordPressed lights the record LED steadily. Blinking only comes from the timer
                // while Recording.
                if (recordState == RecordState.RecordPressed)
                {
                    SetLedState(GetRecordLedNr(), true);
                }
            }

            // The event fires before currentRecordState is updated, so handlers see both the old
            // and the new state.
            FireRecordStateChangeAction(new RecordStateEventArgs(currentRecordState, recordState, recordedActions, recordingToLayer, recordingToKey, recordingToDevice));
            currentRecordState = recordState;
        }

        private void StopRecordingTimer()
        {
            recordingLedBlinkTimer.Enabled = false;
            RestoreLedState();
        }

        /// <summary>
        /// After the record LED is switched off, the LEDs configured for the device's current layer
        /// are reapplied.
        /// </summary>
        private void RestoreLedState()
        {
            SetLedState(GetRecordLedNr(), false);
            DoActionForSid(delegate(ConnectedDevice dev)
                               {
                                   uint layer = busDriver.GetCurrentLayer(dev.Handle);
                                   RestoreLedsForDeviceLayer(dev, layer);
                               }, recordingToDevice.MakeHardwareSID()
                               );
            
        }

        private void RestoreLedsForDeviceLayer(ConnectedDevice dev, uint layer)
        {
           
                foreach (var item in ledsByLayer.Keys)
                {

                    // Matching ignores the cover, so layer LEDs stored for any cover of the device
                    // apply.
                    if (item.DeviceID.Equals(dev.MakeIDWithCoverFromSID().DeviceID))
                    {
                        foreach (var actfromlayer in ledsByLayer[item])
                        {
                            if (actfromlayer.LayerTo == layer)
                                if (actfromlayer.ChangeLeds)
                                {
                                    busDriver.SetLayerAndLed(dev.Handle, layer, actfromlayer.LedsOn, actfromlayer.LedsOff);
                                }
                        }
                    }
                }
        }


        private void StartRecordingTimer()
        {
            recordingLedBlinkTimer.Enabled = true;
        }

        private bool GetLedState(int recordingLedNr)
        {
            bool state = false;
            DoActionForSid(delegate(ConnectedDevice dev)
                            {
                                state = busDriver.GetLedState(dev.Handle, recordingLedNr);
                            }, recordingToDevice.MakeHardwareSID());
            return state;
        }

        private void RunHotspotAction(HotspotActions.PressHotKeyAction ph, uint EventCode)
        {
            uint layer = currentDeviceHotkeyLayer;

            uint? id = FindAction(hotkeyActionSequences, layer, EventCode);

            if (id != null)
                busDriver.ActionListExecute(id.Value);
        }

        private uint GetDeviceHotKeyLayer()
        {
            return currentDeviceHotkeyLayer;
        }

        private void SetDeviceHotKeyLayer(uint layer)
        {
            currentDeviceHotkeyLayer = layer;
        }

        private uint currentDeviceHotkeyLayer;

        private uint? FindAction(Dictionary<HotspotActions.ExternalActionLayerID, uint> hotkeyActionSequences, uint layer, uint EventCode)
        {
            foreach (var item in hotkeyActionSequences.Keys)
            {
                if ((item.LayerID == layer) && (item.ExternalActionID == EventCode))
                {
                    return hotkeyActionSequences[item];
                }
            }
            return null;
        }

        public enum RecordState
        {
            None, RecordPressed, LayerChosen, Recording
        }

        public class RecordStateEventArgs : EventArgs
        {
            private readonly RecordState oldState;
            private readonly RecordState newState;
            private readonly List<ActionMemmory.FunctionKeyAction> recorded;
            private readonly uint recordingToLayer;
            private readonly uint recordingToKey;
            private readonly IxreRia.MivoVex.DeviceCoverID deviceCoverID;

            public RecordState OldState
            {
                get { return oldState; }
            }

            public RecordState NewState
            {
                get { return newState; }
            }

            public List<ActionMemmory.FunctionKeyAction> Recorded
            {
                get { return recorded; }
            }

            public uint RecordingToLayer
            {
                get { return recordingToLayer; }
            }

            public uint RecordingToKey
            {
                get { return recordingToKey; }
            }

            public IxreRia.MivoVex.DeviceCoverID DeviceCoverID
            {
                get { return deviceCoverID; }
            }

            public RecordStateEventArgs(RecordState oldState, RecordState newState, List<ActionMemmory.FunctionKeyAction> recorded, uint recordingToLayer, uint recordingToKey, MivoVex.DeviceCoverID deviceCoverID)
            {
                this.oldState = oldState;
                this.newState = newState;
                this.recorded = recorded;
                this.deviceCoverID = deviceCoverID;
                this.recordingToKey = recordingToKey;
                this.recordingToLayer = recordingToLayer;
            }
        }



        private void FireRecordStateChangeAction(RecordStateEventArgs args)
        {
            if (OnRecordStateChangeAction != null)
            {
                OnRecordStateChangeAction(this, args);
            }
        }

        void busDriver_OnMesureKey(uint ID, uint UsagePage, uint UsageID, bool IsPress, uint ClickTime)
        {
            // The original page and ID are kept for statistics, because TranslateUsageID rewrites
            // UsagePage in place.
            uint save = UsageID;
            uint page = UsagePage;
            if (this.currentRecordState == RecordState.Recording)
            {
                uint beforeId;
                uint converted = TranslateUsageID(ID, ref UsagePage, UsageID, out beforeId);
                // Only keys with a non-zero translation are recorded.
                if (converted > 0)
                {
                    DateTime newTime = DateTime.Now;
                    // A delay is inserted only between keys, so the first recorded key has none
                    // before it. For example, two key events 120 ms apart give Key, Delay(120),
                    // Key.
                    if (recordedActions.Count > 0)
                    {
                        var ts = newTime.Subtract(lastActionTime);
                        recordedActions.Add(new ActionMemmory.Delay(Cap(ts.TotalMilliseconds)));
                    }
                    lastActionTime = newTime;
                    recordedActions.Add(new ActionMemmory.Key(IsPress, (ushort)converted));
                }
            }
            else if (currentRecordState != RecordState.None)
            {
                // While a record key or layer is being chosen, any keyboard key that is not a
                // hotkey, or any event from another page, cancels recording.
                if (UsagePage == 7)
                {
                    if (!hotkeysToFunction.ContainsKey(UsageID))
                    {
                        SetNewRecordingState(RecordState.None);
                    }
                }
                else
                {
                    SetNewRecordingState(RecordState.None);
                }
            }

            // Statistics are sent only when the external switch is on, even while recording has
            // turned measure mode on.
            if (!statisticsExternalOn) return;


            if (OnStatisticsEvent != null)
            {
                OnStatisticsEvent(this, new StatisticsEventArgs(MakeStatisticsEventItem(ID, page, save, IsPress, ClickTime)));
            }

        }

        public class StatisticsEventArgs : EventArgs
        {
            private readonly BLManager.Entities.StatisticsEvent data;

            public BLManager.Entities.StatisticsEvent Data
            {
                get { return data; }
            }

            public StatisticsEventArgs(BLManager.Entities.StatisticsEvent data)
            {
                this.data = data;
            }
        }

        /// <summary>
        /// The delay is clamped to short.MaxValue even though the result is ushort. For example,
        /// 40000 ms becomes 32767 and 250.7 ms becomes 250.
        /// </summary>
        private ushort Cap(double value)
        {
            if (value > short.MaxValue)
                return (ushort)short.MaxValue;
            return (ushort)value;
        }

        private uint TranslateKey(uint ID, ref uint UsagePage, uint UsageID)
        {
            var dev = FindDeviceByHandleExaustive(ID);
            var map = FindMappingInBase(dev, UsagePage, UsageID);
            if (map != null)
            {

                var action = ExtractKeyboardAction(map.Action.ActionLists);
                if (action != null)
                {
                    UsagePage = action.HidPage;
                    return action.HidId;
                }
                else
                    UsageID = 0;

                return UsageID;
            }
            return UsageID;
        }

        private Actions.KeyboardAction ExtractKeyboardAction(Actions.ActionListCollection actionList)
        {
            if (actionList == null)
                return null;
            if (actionList.press == null)
                return null;
            if (actionList.release == null)
                return null;
            if (actionList.press.Count != 1)
                return null;
            if (actionList.release.Count != 1)
                return null;
            foreach (var item in actionList.press)
            {
                if (item is Actions.KeyboardAction)
                    return item as Actions.KeyboardAction;
            }
            return null;
        }

        private BLManager.Entities.Mapping FindMappingInBase(ConnectedDevice dev, uint UsagePage, uint UsageID)
        {
            MivoVex.DeviceCoverID pid = GetDevicePID(dev);
            if (!baseMappings.ContainsKey(pid)) return null;
            foreach (var map in baseMappings[pid])
            {
                if (map.Page == UsagePage)
                    foreach (var hid in map.HID)
                    {
                        if (hid == UsageID)
                            return map;
                    }
            }
            return null;
        }

        private uint TranslateZBoardHID(string p, uint UsageID)
        {
            if (!converters.ContainsKey(p))
                return UsageID;

            uint usageId = converters[p].TranslateSSBoardToCover((byte) UsageID);
            if (usageId == 0)
                return UsageID;

            return usageId;
        }

        public bool IsFaulted
        {
            get { return isFaulted; }
        }

        public bool TryConnectEatExeption()
        {
            try
            {
                return TryConnect();
            }
            catch (Exception ex)
            {
                Utilities.LogWriter.LogSystem(ex.ToString());
                isFaulted = true;
                return false;
            }
        }

        public bool ConnectToDriver()
        {
            return TryConnectEatExeption();
        }

        private void UpdateDeviceList(ConnectedDevice.State newState, uint id)
        {
            if (newState == ConnectedDevice.State.Connected)
            {
                if (!connectedDevices.ContainsKey(id))
                {
                    string hardwareID = busDriver.GetHardwareID(id);
                    connectedDevices.Add(id, new ConnectedDevice(id, hardwareID));
                }
            }
            else
            {
                if (connectedDevices.ContainsKey(id))
                    connectedDevices.Remove(id);
            }
        }

        public void busDriver_WirelessDeviceStateChange(object sender, BusDriverWrapper.WirelessDeviceStateChangeArgs e)
        {
            UpdateDeviceStateCatchEx(e);
        }

        private void UpdateDeviceStateCatchEx(BusDriverWrapper.WirelessDeviceStateChangeArgs e)
        {
            // The update is queued on the dispatcher of the thread that raises the event.
            // Exceptions are logged and not rethrown.
            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
            {
                try
                {
                    UpdateDeviceState((int)e.DeviceID, e.NewState == BusDriverWrapper.WirelessDeviceState.Attached);
                }
                catch (Exception ex)
                {
                    Utilities.LogWriter.LogSystem(string.Format("Error updating device state {0}", ex));
                }
            }));
        }

        private bool TryConnect()
        {
            // The device cache is rebuilt from scratch on every connect attempt.
            connectedDevices = new Dictionary<uint, ConnectedDevice>();

            busDriver.OnConnect += busDriver_Connect;
            busDriver.WirelessDeviceStateChange += busDriver_WirelessDeviceStateChange;
            busDriver.OnZBoardKeyset += BusDriverWrapper_OnZBoardKeyset;

            // isFaulted stays true when the driver fails to initialize, so every call that goes
            // through CheckIfInitialized throws.
            if (!DriverCommunication.BusDriverWrapper.InitializeBusDriver())
                return false;

            this.isFaulted = false;
            UpdateConnectedDeviceList();
            // ZBoard mode is switched on only after the device list is filled.
            busDriver.SetZBordMode(true);
            return true;
        }

        private void UpdateConnectedDeviceList()
        {
            foreach (var dev in EnumerateDevices())
            {
                UpdateDeviceList(ConnectedDevice.State.Connected, dev.Handle);
            }
        }

        private void BusDriverWrapper_OnZBoardKeyset(uint ID, uint KeysetID, bool IsCoverInstalled)
        {
            if (!connectedDevices.ContainsKey(ID))
                UpdateConnectedDeviceList();
            SetNewCover(ID, KeysetID);
            // Keyset events raised by UpdateDeviceState itself are not reported twice.
            if (updatingDeviceState != ID)
            {
                ConnectedDevice dev = FindDeviceByHandleExaustive(ID);
                if (dev == null)
                    return;
                string fullSID = MakeFullSID(dev);
                // Keyset 0 is reported as the covered device disconnecting. Any other keyset is
                // reported as it connecting.
                if (KeysetID == 0)
                {
                    FireDeviceStateChangeEvent(fullSID, ConnectedDevice.State.Disconnected, ConnectedDevice.State.Connected);
                }
                else
                {
                    FireDeviceStateChangeEvent(fullSID, ConnectedDevice.State.Connected, ConnectedDevice.State.Disconnected);
                }
            }
        }

        private void SetNewCover(uint ID, uint KeysetID)
        {
            zBoardCovers[ID] = KeysetID;
        }

        void busDriver_Connect(int ID, bool IsConnect, int DeviceNr)
        {
            UpdateDeviceState(ID, IsConnect);
        }

        private void UpdateDeviceState(int ID, bool IsConnect)
        {
            // The handle being processed is marked so that a keyset event raised during this
            // update does not fire a second state event (see BusDriverWrapper_OnZBoardKeyset). A
            // value of -1 means no update is in progress.
            updatingDeviceState = ID;
            ConnectedDevice.State newstate = ConnectedDevice.State.Disconnected;
            ConnectedDevice.State oldstate = ConnectedDevice.State.Connected;
            if (IsConnect)
            {
                newstate = ConnectedDevice.State.Connected;
                oldstate = ConnectedDevice.State.Disconnected;
            }
            // The device is looked up before the cache is updated, because a disconnect removes it
            // and enumeration no longer finds it.
            ConnectedDevice argsData = FindDeviceByHandleExaustive((uint)ID);

            UpdateDeviceList(newstate, (uint)ID);

            if (argsData == null)
                argsData = FindDeviceByHandleExaustive((uint)ID);
            if (argsData == null)
            {
                // An unknown device is reported with an empty SID.
                FireDeviceStateChangeEvent("", newstate, oldstate);
                return;
            }
            // The ZBoard mode is sent again whenever a device that uses covers changes state.
            if (DeviceIsUsingCovers(argsData))
                busDriver.SetZBordMode(this.busDriver.CurrentZboardMode);
            if (argsData == null)
                throw new Exception(new Localization.LString("{9856d485-ec9f-4f09-b44d-482391f59835}", "Device not found").Translated);
            if (newstate == ConnectedDevice.State.Connected)
            {
                // The current record mode is applied again to a newly connected device.
                busDriver.SetRecordMode(busDriver.CurrentRecordMode);
            }
            else
            {
                // On disconnect of these devices, the cached region is dropped so it is read again
                // on the next connect.
                if (argsData.HardwareID.ToLowerInvariant().Contains("pid_1200")
                    || argsData.HardwareID.ToLowerInvariant().Contains("pid_1202") || argsData.HardwareID.ToLowerInvariant().Contains("acpi\\pnp03"))
                {
                    if (zBoardCovers.ContainsKey(argsData.Handle))
                        zBoardCovers.Remove(argsData.Handle);
                }
            }

            FireDeviceStateChangeEvent(MakeFullSID(argsData), newstate, oldstate);
            updatingDeviceState = -1;
        }

        private void FireDeviceStateChangeEvent(string sid, ConnectedDevice.State newState, ConnectedDevice.State oldState)
        {
            if (OnDeviceStateChange != null)
            {
                OnDeviceStateChange(this, new OnDeviceStateChangeEventArgs(sid, oldState, newState));
            }
        }

        public string GetDeviceSID(uint ID)
        {
            var dev = FindDeviceByHandleExaustive(ID);
            if (dev == null)
                return null;
            MivoVex.DeviceCoverID p = GetDevicePID(dev);
            return p.MakeHardwareSID();
        }

        private IxreRia.MivoVex.DeviceCoverID GetDevicePID(ConnectedDevice dev)
        {
            if (dev == null)
                throw new Exception(new Localization.LString("{7ac21896-302b-4506-8e35-764816529f29}", "Device is null").Translated);
            if (zBoardCovers.ContainsKey(dev.Handle))
                return new MivoVex.DeviceCoverID(new DeviceHID(dev.HardwareID), (int)zBoardCovers[dev.Handle]);

            // Devices with no cached cover get their keyboard region from the driver by PID. Other
            // PIDs use the hardware ID alone.
            int regionID = 0;
            switch (dev.MakeDeviceIDWithoutCover().Pid)
            {
                case 0x1200:
                    regionID = busDriver.GetApexRawRegionID();
                    // A raw region of 0 is treated as unknown and is not cached, so the driver is
                    // asked again on the next call.
                    if (regionID == 0)
                        goto default;
                    // The detected region is cached per handle, so later calls for this device
                    // take the early return above. That is also why Add cannot meet a duplicate
                    // key here.
                    zBoardCovers.Add(dev.Handle, (uint)regionID);
                    return new MivoVex.DeviceCoverID(new DeviceHID(dev.HardwareID), (int)zBoardCovers[dev.Handle]);
                case 0x1202:
                    regionID = busDriver.GetApexRegionID();
                    if (regionID > 0)
                    {
                        zBoardCovers.Add(dev.Handle, (uint)regionID);
                        return new MivoVex.DeviceCoverID(new DeviceHID(dev.HardwareID), (int)zBoardCovers[dev.Handle]);
                    }
                    else if (regionID == -1)
                    {
                        zBoardCovers.Add(dev.Handle, 0);
                        return new MivoVex.DeviceCoverID(new DeviceHID(dev.HardwareID), (int)zBoardCovers[dev.Handle]);
                    }
                    goto default;
                case 0x0303:
                case 0x0304:
                case 0x0305:
                case 0x0306:
                case 0x0307:
                case 0x0308:
                case 0x0309:
                case 0x030A:
                case 0x030B:
                    regionID = busDriver.GetMSIRegionID();
                    // Zero or negative regions fall back to the plain hardware ID and are not
                    // cached.
                    if (regionID <= 0) goto default;
                    zBoardCovers.Add(dev.Handle, (uint)regionID);
                    return new MivoVex.DeviceCoverID(new DeviceHID(dev.HardwareID), (int)zBoardCovers[dev.Handle]);

                default:
                    return new MivoVex.DeviceCoverID(dev.HardwareID);
            }

        }
    
            

        private ConnectedDevice FindDeviceByHandleExaustive(uint ID)
        {
            ConnectedDevice ret = FindDeviceHardwareByDriverHandleInCache(ID);
            if (ret == null)
                ret = FindDeviceHardwareByDriverHandle(ID);
            return ret;
        }

        private bool DeviceIsUsingCovers(ConnectedDevice dev)
        {
            MivoVex.DeviceCoverID didcID = GetDevicePID(dev);
            return BusDriverWrapper.DeviceIsUsingCovers(didcID.DeviceID);
        }

        public Dictionary<Guid, SSShiftDeviceFunctionKeyID> EnumerateDeviceFunctionKeys(string sid)
        {
            var lastDevice = GetLastDeviceBySIDZboardV2(sid);

            if (lastDevice != null)
            {
                if (!this.DeviceIsZboardV2(lastDevice.Handle))
                    return null;
                    return busDriver.EnumerateFunctionKeys(lastDevice.Handle);
            }
            return null;
        }

        public SSShiftFunctionKey GetFunctionKeysByID(SSShiftDeviceFunctionKeyID id)
        {
            if (!connectedDevices.ContainsKey(id.DeviceHandle))
            {
                return null;
            }

            if (!DeviceIsZboardV2(id.DeviceHandle))
                return null;

            return busDriver.ReadFunctionKey(id);
        }

        /// <summary>
        /// When several devices match, the last one enumerated is returned.
        /// </summary>
        private ConnectedDevice GetLastDeviceBySIDZboardV2(string sid)
        {
            ConnectedDevice lastConnected = null;
            DoActionForSid(delegate(ConnectedDevice dev)
                               {
                                   lastConnected = dev;
                               }, sid);
            return lastConnected;
        }

        public SSShiftFunctionKeys ReadDeviceFunctionKeys()
        {


            SSShiftFunctionKeys ret = new SSShiftFunctionKeys();

            foreach (var item in EnumerateDevices())
            {
                if (DeviceIsZboardV2(item.Handle))
                {
                    busDriver.ReadDeviceFunctionKeys(item.Handle, ret);
                }
            }
            return ret;
        }

        private string MakeFullSID(ConnectedDevice dev)
        {
            return GetDevicePID(dev).MakeHardwareSID();
        }

        private void FireDeviceCoverChange(uint ID, uint newCoverID, bool trashData)
        {
            // No state events are fired while the driver is changing ZBoard mode.
            bool isCoverInstalled = !busDriver.ChangingZBoardMode;
            DebugOutput.Print("FireDeviceCoverChange ID:{0}, newCoverID:{1}, isCoverInstalled:{2}", ID, newCoverID, isCoverInstalled);
            ConnectedDevice dev = FindDeviceByHandleExaustive(ID);
            // A non-zero old cover is reported as disconnected before the cover is replaced, so
            // listeners see the old SID leave before the new one arrives.
            if (zBoardCovers.ContainsKey(ID))
            {
                uint oldCoverID = zBoardCovers[ID];
                if (oldCoverID != 0)
                {

                    if (isCoverInstalled)
                        FireDeviceStateChangeEvent(MakeFullSID(dev), ConnectedDevice.State.Disconnected, ConnectedDevice.State.Connected);
                }
            }
            zBoardCovers[ID] = newCoverID;
            if (newCoverID != 0)
            {
                // ROM-based mappings are loaded only when a real (non-zero) cover is present.
                FeedROMMapping(dev);
            }
            if (isCoverInstalled)
            {
                if (newCoverID != 0)
                {

                    FireDeviceStateChangeEvent(MakeFullSID(dev), ConnectedDevice.State.Connected, ConnectedDevice.State.Disconnected);
                }
                else
                {
                    FireDeviceStateChangeEvent(MakeFullSID(dev), ConnectedDevice.State.Disconnected, ConnectedDevice.State.Connected);
                }
            }
        }

        private Dictionary<object, uint> triggersMap = new Dictionary<object, uint>();

        public void InvokeActionList(object trigger)
        {
            CheckIfInitialized();
            if (triggersMap.ContainsKey(trigger))
            {
                busDriver.ActionListExecute(triggersMap[trigger]);
            }
        }

        private void FeedMappingCustomTrigger(List<BLManager.Entities.CustomTrigger> map)
        {
            CheckIfInitialized();
            foreach (var item in map)
            {
                if (item.TriggerData != null)
                {
                    uint id = InitializeActionSequence(item.Action);
                    // Add throws on a repeated trigger until ClearAllDeviceEntry resets the map.
                    triggersMap.Add(item.TriggerData, id);
                }
            }
        }

        private void CheckIfInitialized()
        {
            if (IsFaulted)
                throw
                    new ExecutionEngineException(new Localization.LString("{b0635ec7-227f-49c3-bb28-fa3673fb7738}", "Driver not initialized").Translated);
        }

        /// <summary>
        /// Each call opens a new action list in the driver and returns its ID. The ID stays valid
        /// until ActionListReset.
        /// </summary>
        private uint InitializeActionSequence(Actions.ActionList actions)
        {
            CheckIfInitialized();
            busDriver.ActionListCreate();
            if (actions == null)
                actions = new Actions.ActionList();
            foreach (var action in actions)
            {
                if (action is IxreRia.Actions.KeyboardAction)
                {
                    var ka = action as IxreRia.Actions.KeyboardAction;
                    // Keyboard actions with ID 0 or an invalid page and ID pair are left out
                    // without error.
                    if ((ka.HidId != 0) && (DorviVio.CommunicationsManager.HIDChecker.IsValid ((int)ka.HidId, (int) ka.HidPage)))
                    {
                        if (ka.PressKey)
                        {
                            busDriver.ActionListAddPress(ka.HidPage, ka.HidId, ka.ExecuteWithNext);
                        }
                        else
                        {
                            busDriver.ActionListAddRelease(ka.HidPage, ka.HidId, ka.ExecuteWithNext);
                        }
                    }
                }
                else if (action is IxreRia.Actions.ExternalAction)
                {
                    var esa = action as IxreRia.Actions.ExternalAction;
                    busDriver.ActionListAddEvent(esa.Id, esa.ExecuteWithNext);
                }
                else if (action is IxreRia.Actions.ClipboardAction)
                {
                    var cba = action as IxreRia.Actions.ClipboardAction;
                    busDriver.ActionListAddEvent(cba.Id, cba.ExecuteWithNext);
                }
                else if (action is IxreRia.Actions.RepeatAction)
                {
                    busDriver.ActionListAddRepeat();
                }
                else if (action is IxreRia.Actions.SpecialAction)
                {
                    var sa = action as IxreRia.Actions.SpecialAction;

                    busDriver.ActionListAddSpecial(sa.SpecialHidID, sa.A, sa.B);
                }
                else if (action is IxreRia.Actions.DelayAction)
                {
                    var da = action as IxreRia.Actions.DelayAction;
                    busDriver.ActionListAddDelay(da.Miliseconds);
                }
                else if (action is IxreRia.Actions.MouseMoveAction)
                {
                    var mm = action as IxreRia.Actions.MouseMoveAction;
                    // A mouse move becomes two entries: axis 1 for X and axis 2 for Y.
                    busDriver.ActionListAddMouseMovment(1, mm.DeltaX, mm.ExecuteWithNext);
                    busDriver.ActionListAddMouseMovment(2, mm.DeltaY, mm.ExecuteWithNext);
                }
                else if (action is IxreRia.Actions.SetLedAction)
                {
                    var la = action as IxreRia.Actions.SetLedAction;
                    busDriver.ActionListAddLed(la.Led, la.State);
                }
                else if (action is IxreRia.Actions.ActionChangeLayer)
                {
                    // Layer changes cannot be part of a sequence. AssignMapping writes them with
                    // SetLayerChangeKey instead.
                    throw new Exception(new Localization.LString("{063d60e1-1538-4b7a-839d-e996b39e05e5}", "Invalid action").Translated);
                }
                else
                {
                    DebugOutput.Print("KB:Exeption");
                    throw new Exception("Unknown action type");
                }
            }
            uint ID = busDriver.ActionListClose();
            return ID;
        }

        public IEnumerable<string> EnumerateDevicePIDs()
        {
            bool driverNotInitialized = true;
            try
            {
                CheckIfInitialized();
                driverNotInitialized = false;
            }
            catch (ExecutionEngineException ex)
            {
                Utilities.LogWriter.LogSystem(ex.ToString());
            }
            // When the driver is not initialized, nothing is yielded, not even the virtual
            // devices.
            if (driverNotInitialized)
                yield break;
            bool haswow = false;
            foreach (var item in EnumerateDevices())
            {
                // WoW wireless devices are not listed one by one. If any non-base device is
                // present, or the base has its device attached, one combined wireless SID is
                // emitted at the end. A base with nothing attached is hidden.
                if (DriverCommunication.BusDriverWrapper.DeviceIsWoWWireless(item.MakeDeviceIDWithoutCover()))
                {

                    if (!DriverCommunication.BusDriverWrapper.DeviceIsWoWWirelessBase(new DeviceHID(busDriver.GetHardwareIDDontReplace(item.Handle))))
                    {
                        haswow = true;
                        continue;
                    }
                    if (busDriver.GetWirelessDeviceState(item.Handle) == DriverCommunication.BusDriverWrapper.WirelessDeviceState.Attached)
                    {
                        haswow = true;
                        continue;
                    }
                    continue;
                }
                yield return MakeFullSID(item);
            }
            // The virtual devices below are listed after the real ones.
            if (BLManager.BLManager.VREnabled)
            {
                yield return new DeviceHID(0x9999, 0x1038).MakeHardwareSID();
            }
            if (haswow)
            {
                yield return BusDriverWrapper.zWoWWirelessDevice.MakeHardwareSID();
            }
            // An empty VirtualDeviceString means there is no virtual device.
            if (BLManager.BLManager.VirtualDeviceString != "")
            {
                yield return new DriverCommunication.DeviceHID(BLManager.BLManager.VirtualDeviceString).MakeHardwareSID();
            }
            if (busDriver.ConnectedHeadsetType == DriverCommunication.BusDriverWrapper.HeadsetTypeEnum.D3)
            {
                yield return BusDriverWrapper.zD3HeadsetPID.MakeHardwareSID();
            }
            else if (busDriver.ConnectedHeadsetType == DriverCommunication.BusDriverWrapper.HeadsetTypeEnum.SiberiaFrost)
            {
                yield return BusDriverWrapper.zSiberiaFrostHeadsetPID.MakeHardwareSID();
            }
        }

        public void ClearAllMacros()
        {
            foreach (var dev in EnumerateDevices())
            {
                if (DeviceIsZboardV2(dev.Handle))
                    busDriver.ClearAllMacros(dev.Handle);
            }
        }

        /// <summary>
        /// Returns null, not an empty list, when the driver is not initialized. ZBoard V2 devices
        /// with outdated or unknown firmware are left out, and hasOutdatedDevices is set instead.
        /// </summary>
        public List<ConnectedDevice> EnumerateDevices()
        {
            try
            {
                CheckIfInitialized();
            }
            catch (ExecutionEngineException ex)
            {
                Utilities.LogWriter.LogSystem(ex.ToString());
                return new List<ConnectedDevice>();
            }
            var ret = new List<ConnectedDevice>();
            // The flag is reset on each enumeration, so it only describes the last scan.
            hasOutdatedDevices = false;
            var cnt = busDriver.EnumerateDevices();
            for (uint idx = 0; idx < cnt; idx++)
            {
                try
                {
                    uint id = busDriver.GetDeviceID(idx);
                    string hardwareID = busDriver.GetHardwareID(id);
                    var ndev = new ConnectedDevice(id, hardwareID);
                    if (DeviceIsZboardV2(ndev.MakeIDWithCoverFromSID()))
                    {
                        bool? v2outayte = busDriver.V2IsUptoDate(ndev.Handle);
                        if (v2outayte == false || v2outayte == null)
                        {
                            hasOutdatedDevices = true;
                            continue;
                        }
                    }
                    ret.Add(new ConnectedDevice(id, hardwareID));
                }
                catch (Exception ex)
                {
                    Utilities.LogWriter.LogSystem(string.Format("Cant get device id:{0}", ex.ToString()));
                }
            }
            return ret;
        }

        bool hasOutdatedDevices;
        public bool HasOutdatedDevices
        {
            get
            {
                return hasOutdatedDevices;
            }
        }


        public event EventHandler<OnDeviceStateChangeEventArgs> OnDeviceStateChange;

        public event EventHandler<OnActionArgs> OnExternalAction;



        internal void FeedMapping(List<BLManager.Entities.CustomTrigger> customTriggers, Dictionary<ConnectedDevice, List<BLManager.Entities.Mapping>> mappings)
        {
            FeedMappingCustomTrigger(customTriggers);
            FeedKeyTriggerMapping(mappings);
        }

        public void ClearAllDeviceEntry()
        {
            layerSwitchExternalActions = new Dictionary<uint, IxreRia.CommunicationsManager.HotspotActions.HotkeyActionForDevice>();
            hotspotMappings = new Dictionary<MivoVex.DeviceCoverID, List<BLManager.Entities.Mapping>>();
            hotkeyActionSequences = new Dictionary<HotspotActions.ExternalActionLayerID, uint>();
            triggersMap = new Dictionary<object, uint>();
            ledsByLayer = new Dictionary<MivoVex.DeviceCoverID, List<Actions.ActionChangeLayer>>();
            DebugOutput.Print("KB:Clear");

            // Resetting the driver's action lists makes every stored sequence ID stale, so all
            // maps holding them are cleared together.
            busDriver.ActionListReset();

        }

        private void FeedKeyTriggerMapping(Dictionary<ConnectedDevice, List<BLManager.Entities.Mapping>> list)
        {
            var connected = MakeConnectedDictionary();

            foreach (var key in list.Keys)
            {
                if (connected.ContainsKey(key.Handle))
                {
                    foreach (var map in list[key])
                    {
                        AssignMapping(key, map, (uint)map.Alternator);
                        
                    }
                }
            }
        }

        private void AssignMapping(ConnectedDevice dev, BLManager.Entities.Mapping map, uint overrideAlternator)
        {
            uint firstHid = 0;
            Actions.KeyboardAction konepress = null;
            Actions.KeyboardAction konerelease = null;
            // A single press and release of one key is written straight into the device entry.
            // Anything else goes through action sequences or layer-change keys.
            bool singleKey = CheckIsSingleKeyMapping(map.Action.ActionLists, out konepress, out konerelease);
            for (int i = 0; i < map.HID.Length; i++)
            {
                // HID values of 0 are skipped. Only the first HID gets real entries, and every
                // later HID is linked to it.
                if (map.HID[i] > 0)
                {
                    // Both the press and the release entries are cleared before being set, so
                    // nothing stays from a previous mapping.
                    busDriver.ClearDeviceEntry(dev.Handle, overrideAlternator, (uint)map.Page, (uint)map.HID[i], true);
                    busDriver.ClearDeviceEntry(dev.Handle, overrideAlternator, (uint)map.Page, (uint)map.HID[i], false);
                    if (i == 0)
                    {
                        if (singleKey)
                        {
                            busDriver.SetDeviceEntryDirect(dev.Handle, overrideAlternator, (uint)map.Page, (uint)map.HID[i], true,
                                                          konepress.HidPage, konepress.HidId, true);
                            busDriver.SetDeviceEntryDirect(dev.Handle, overrideAlternator, (uint)map.Page, (uint)map.HID[i], false,
                                                            konerelease.HidPage, konerelease.HidId, false);
                        }
                        else
                        {
                            var pressLayerChange = GetActionIfIsLayerChange(map.Action.ActionLists.press);
                            // A layer change must be the only action in its list (see
                            // GetActionIfIsLayerChange). It is written as a layer key, and its
                            // LEDs are remembered for RestoreLedState.
                            if (pressLayerChange != null)
                            {
                                busDriver.SetLayerChangeKey(dev.Handle, overrideAlternator,
                                                            (uint)map.Page, (uint)map.HID[i], true, pressLayerChange.LayerTo,
                                                            pressLayerChange.ChangeLeds, pressLayerChange.LedsOn, pressLayerChange.LedsOff);
                                StoreLedByLayer(pressLayerChange, dev);

                            }
                            else
                            {
                                uint actionSequenceNr = InitializeActionSequence(map.Action.ActionLists.press);
                                busDriver.SetDeviceEntry(dev.Handle, overrideAlternator, (uint)map.Page, (uint)map.HID[i], true, actionSequenceNr);
                            }
                            var releaseLayerChange = GetActionIfIsLayerChange(map.Action.ActionLists.release);
                            if (releaseLayerChange != null)
                            {
                                busDriver.SetLayerChangeKey(dev.Handle, overrideAlternator,
                                                            (uint)map.Page, (uint)map.HID[i], false, releaseLayerChange.LayerTo,
                                                            releaseLayerChange.ChangeLeds, releaseLayerChange.LedsOn, releaseLayerChange.LedsOff);
                                StoreLedByLayer(releaseLayerChange, dev);
                            }
                            else
                            {
                                uint actionSequenceNr = InitializeActionSequence(map.Action.ActionLists.release);
                                busDriver.SetDeviceEntry(dev.Handle, overrideAlternator, (uint)map.Page, (uint)map.HID[i], false, actionSequenceNr);
                            }
                        }
                        firstHid = (uint)map.HID[i];
                    }
                    else
                    {
                        busDriver.SetKeyLink(dev.Handle, overrideAlternator, (uint)map.Page, (uint)map.HID[i], firstHid);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only for a combined list of one key press followed by one key release, with
        /// at most one delay and no other action types. A list of one item or fewer is never a
        /// single-key mapping.
        /// </summary>
        private static bool CheckIsSingleKeyMapping(Actions.ActionListCollection actionListCollection, out Actions.KeyboardAction press, out Actions.KeyboardAction release)
        {
            var actionList = actionListCollection.Combine();
            int keyActionsCount = 0;
            int delayActionsCount = 0;
            press = null;
            release = null;
            if (actionList.Count > 1)
            {
                foreach (var item in actionList)
                {
                    var ka = item as Actions.KeyboardAction;
                    if (ka != null)
                    {
                        if (ka.PressKey)
                        {
                            if (keyActionsCount != 0)
                                return false;
                            press = ka;
                        }
                        else
                        {
                            if (!ka.PressKey)
                                if (keyActionsCount != 1)
                                    return false;
                            release = ka;
                        }
                        keyActionsCount++;
                    }
                    else
                    {
                        if (!(item is Actions.DelayAction))
                            return false;
                        delayActionsCount++;
                        if (delayActionsCount > 1)
                            return false;
                    }
                }
                if (keyActionsCount >= 2)
                    return true;
            }
            return false;
        }

        private void StoreLedByLayer(Actions.ActionChangeLayer pressLayerChange, ConnectedDevice dev)
        {
            var id = dev.MakeIDWithCoverFromSID();
            if(!ledsByLayer.ContainsKey(id))
            {
                ledsByLayer.Add(id, new List<Actions.ActionChangeLayer>());
            }
            ledsByLayer[id].Add(pressLayerChange);
        }

        /// <summary>
        /// A layer change counts only when it is the only action in the list.
        /// </summary>
        private Actions.ActionChangeLayer GetActionIfIsLayerChange(Actions.ActionList actionList)
        {
            if (actionList == null) return null;
            if (actionList.Count != 1) return null;
            if (actionList[0] is Actions.ActionChangeLayer)
                return actionList[0] as Actions.ActionChangeLayer;
            return null;
        }

        private SortedDictionary<uint, ConnectedDevice> MakeConnectedDictionary()
        {
            SortedDictionary<uint, ConnectedDevice> ret = new SortedDictionary<uint, ConnectedDevice>();
            foreach (var item in EnumerateDevices())
            {
                ret.Add(item.Handle, item);
            }
            return ret;
        }

        /// <summary>
        /// This is the external (UI) half of the statistics switch. Recording uses the internal
        /// half.
        /// </summary>
        internal void SetStatisticsMode(bool modeState)
        {
            statisticsExternalOn = modeState;
            SetStatisticsAccordingToState();
        }

        private void SetStatisticsModeInternal(bool modeState)
        {
            statisticsInternalOn = modeState;
            SetStatisticsAccordingToState();
        }

        private void SetStatisticsAccordingToState()
        {
            // Driver measure mode is on when either the external caller or recording wants it. The
            // driver is only called when the combined value changes.
            bool newState = statisticsExternalOn | statisticsInternalOn;
            if (newState == statisticsCurrentOn) return;
            statisticsCurrentOn = newState;
            uint count = busDriver.EnumerateDevices();
            for (uint idx = 0; idx < count; idx++)
            {
                uint id = busDriver.GetDeviceID(idx);
                busDriver.SetMesureMode(id, newState);
            }
        }

        internal IEnumerable<ConnectedDevice> FilterDevices(MivoVex.DeviceCoverID id)
        {

            foreach (ConnectedDevice dev in EnumerateDevices())
            {
                MivoVex.DeviceCoverID didID = GetDevicePID(dev);
                if (didID.Equals(id))
                    yield return dev;
            }
        }

        public void FeedZBoardROMs(Dictionary<string, byte[]> roms)
        {
            converters = new Dictionary<string, IxreRia.MivoVex.SSBoardHIDConverter>();
            foreach (var device in roms.Keys)
            {
                var converter = IxreRia.MivoVex.SSBoardHIDConverter.Split(roms[device]);
                converters.Add(device, converter);
            }
        }

        private void FeedROMMapping(ConnectedDevice dev)
        {

            if (converters == null)
                return;

            string sid = GetDeviceSID(dev.Handle);
            var map = new Dictionary<ConnectedDevice, List<BLManager.Entities.Mapping>>();

            if (converters.ContainsKey(sid))
            {
                var converter = converters[sid];
                var list = MakeMapping(converter);
                map.Add(dev, list);
                
                FeedKeyTriggerMapping(map);
            }
        }


        private List<BLManager.Entities.Mapping> MakeMapping(MivoVex.SSBoardHIDConverter converter)
        {
            var ret = new List<BLManager.Entities.Mapping>();

            for (uint i = 0; i < 255; i++)
            {
                converter.TranslateCoverToSSboardM((byte)i);
            }
            return ret;
        }

        private Actions.ActionList MakeActionListOneHID(uint i, bool press)
        {
            return new Actions.ActionList() { new Actions.KeyboardAction(0x07, i, press, "", false) };
        }

        internal void SimulateUserSwith(bool p)
        {
            busDriver.SimulateUserSwith(p);
        }

        internal void WriteDeviceMacros(Dictionary<SSShiftFunctionKeyIDWithGuid, List<ActionMemmory.FunctionKeyAction>> macros, string sid)
        {
            DoActionForSid(delegate(ConnectedDevice dev)
                               {
                                   WriteDeviceMacros(macros, dev);
                               }, sid);
        }

        internal void ClearMacros(string sid)
        {
            DoActionForSid(delegate(ConnectedDevice dev)
                               {
                                   busDriver.ClearAllMacros(dev.Handle);
                               }, sid);
            
        }

        private void DoActionForSid(DeviceAction action, string sid)
        {
            // The comparison ignores the cover, so the action runs for every connected device with
            // the same hardware ID.
            MivoVex.DeviceCoverID comparator = new MivoVex.DeviceCoverID(sid);
            foreach (ConnectedDevice dev in EnumerateDevices())
            {
                MivoVex.DeviceCoverID currentId = GetDevicePID(dev);
                if ((comparator.DeviceID.MakeHardwareSID() == currentId.DeviceID.MakeHardwareSID()) && (action != null))
                    action(dev);
            }
        }

        private delegate void DeviceAction(ConnectedDevice dev);

        private void WriteDeviceMacros(Dictionary<SSShiftFunctionKeyIDWithGuid, List<ActionMemmory.FunctionKeyAction>> macros, ConnectedDevice lastConnected)
        {
            if (!this.DeviceIsZboardV2(lastConnected.Handle))
                return;
            Guid[] guidToWrite;
            // The driver decides which macros need writing. The macro table is written after the
            // keys. A key that fails is logged and skipped.
            var macrosToWrite = busDriver.UpdateFunctionKeyTable(macros.Keys, lastConnected.Handle, out guidToWrite);
            foreach (SSShiftFunctionKeyIDWithGuid item in macros.Keys)
            {
                var actions = macros[item];
                try
                {
                    if (macrosToWrite.Contains(item))
                    {
                        busDriver.WriteFunctionKey(new SSShiftDeviceFunctionKeyID(item.KeyNr, item.LayerNr, lastConnected.Handle), actions);
                    }
                }
                catch (Exception ex)
                {
                    Utilities.LogWriter.LogSystem(ex.ToString());
                    DebugOutput.Print("Exception in writing key {0} {1} {2} {3}", item.KeyNr, item.LayerNr, lastConnected.Handle, actions.Count);
                }
            }
            busDriver.WriteMacroTable(lastConnected.Handle, guidToWrite);
        }


        internal void FeedBaseDeviceMappings(Dictionary<MivoVex.DeviceCoverID, List<BLManager.Entities.Mapping>> baseMappings)
        {
            // The stored base mappings are also used by TranslateKey while recording.
            this.baseMappings = baseMappings;
            FeedKeyTriggerMapping(Convert(baseMappings));
        }

        private Dictionary<ConnectedDevice, List<BLManager.Entities.Mapping>> Convert(Dictionary<MivoVex.DeviceCoverID, List<BLManager.Entities.Mapping>> baseMappings)
        {
            var ret = new Dictionary<ConnectedDevice, List<BLManager.Entities.Mapping>>();
            foreach (var dev in EnumerateDevices())
            {
                // The lookup uses the full SID including the cover, so mappings are per cover.
                var coverID = new MivoVex.DeviceCoverID(MakeFullSID(dev));
                if (baseMappings.ContainsKey(coverID))
                {
                    ret.Add(dev, baseMappings[coverID]);
                }
            }
            return ret;
        }

        internal void ExecuteActionList(Actions.ActionList actionList)
        {
            uint id = this.InitializeActionSequence(actionList);

            busDriver.ActionListExecute(id);
        }

        internal void ExecuteActionList(Actions.ActionList actionList, MivoVex.DeviceCoverID cod)
        {
            var chlayer = GetActionIfIsLayerChange(actionList);
            foreach (ConnectedDevice dev in this.FilterDevices(cod))
            {
                if (dev != null)
                {
                    if (chlayer != null)
                    {
                        busDriver.SetLayerAndLed(dev.Handle, chlayer.LayerTo, chlayer.LedsOn, chlayer.LedsOff);
                    }
                }
            }
        }

        internal void WriteLayerSwithingMappings(MivoVex.DeviceCoverID deviceCoverID, ref uint extActionId, List<BLManager.Entities.Mapping> list)
        {
            if (!DeviceIsZboardV2(deviceCoverID))
                return;
            Dictionary<uint, HotspotActions.HotKeyActionAbstract> trackedHotkeyFunctions = this.hotkeysToFunction;
            foreach (var hotkeyFunctionHid in trackedHotkeyFunctions.Keys)
            {
                // The ID is advanced once per tracked hotkey, whether or not the list maps it. It
                // is passed by ref so numbering continues across devices. A repeated ID would make
                // the Add in RememberHotspotMapping throw.
                extActionId++;
                foreach (var item in list)
                {
                    foreach (var hids in item.HID)
                    {
                        if (hids == hotkeyFunctionHid) //is it hotspot? find acctions else leave it empty
                        {
                            AssignHotkeyAction(extActionId, GetMacroActionList(item.Action.ActionLists), (uint)item.Alternator, hids);
                        }
                    }
                }
                RememberHotspotMapping(deviceCoverID, ref extActionId, trackedHotkeyFunctions[hotkeyFunctionHid], hotkeyFunctionHid);
            }
            // Add throws if the same device is fed twice before ClearAllDeviceEntry.
            this.hotspotMappings.Add(deviceCoverID, list);
        }

        private void AssignHotkeyAction(uint extActionId, Actions.ActionList actions, uint alternator, int keyHid)
        {
            uint actionId = InitializeActionSequence(actions);
            HotspotActions.ExternalActionLayerID eai = new HotspotActions.ExternalActionLayerID(alternator, extActionId, (uint)keyHid);
            hotkeyActionSequences[eai] = actionId;
        }

        private void RememberHotspotMapping(MivoVex.DeviceCoverID deviceCoverID, ref uint extActionId, HotspotActions.HotKeyActionAbstract abstractAction, uint keyId)
        {
            this.layerSwitchExternalActions.Add(extActionId, new HotspotActions.HotkeyActionForDevice(abstractAction, deviceCoverID, extActionId));
            uint actionId = extActionId;
            DoActionForSid(delegate(ConnectedDevice dev)
                               {
                                   MapLayerSwitchExternalAction(dev, keyId, actionId);
                               }, deviceCoverID.MakeHardwareSID());
        }


        private void MapLayerSwitchExternalAction(ConnectedDevice dev, uint key, uint actionId)
        {
            Actions.ExternalAction esa = new Actions.ExternalAction();
            esa.Id = actionId;
            Actions.ActionList l = new Actions.ActionList();
            l.Add(esa);
            uint sequenceID = InitializeActionSequence(l);
            // The hotkey is bound on page 0x07 on all 16 driver alternator layers, so it fires
            // whatever layer is active. Only the press runs the sequence, and the release is left
            // cleared.
            for (uint i = 0; i < maxAlternatorLayersInDriver; i++)
            {
                uint ledMode = 0x07;
                busDriver.ClearDeviceEntry(dev.Handle, i, ledMode, key, true);
                busDriver.ClearDeviceEntry(dev.Handle, i, ledMode, key, false);
                busDriver.SetDeviceEntry(dev.Handle, i, ledMode, key, true, sequenceID);
            }
        }

        internal bool DeviceIsZboardV2(MivoVex.DeviceCoverID deviceCoverID)
        {
            return BusDriverWrapper.DeviceIsZboardV2(deviceCoverID.DeviceID);
        }

        /// <summary>
        /// A key-trigger list takes priority over the press list.
        /// </summary>
        private Actions.ActionList GetMacroActionList(Actions.ActionListCollection actionList)
        {
            if (actionList.Collection.ContainsKey(Actions.ActionListCollection.ActionListType.KeyTrigger))
                return actionList.Collection[Actions.ActionListCollection.ActionListType.KeyTrigger];
            return actionList.press;
        }

        internal bool CheckHasOutdatedDevices()
        {
            EnumerateDevices();
            return hasOutdatedDevices;
        }

        internal void MapKey(Actions.ActionList list, uint key, uint layer, MivoVex.DeviceCoverID deviceCoverID)
        {
            uint actionId = InitializeActionSequence(list);
            HotspotActions.ExternalActionLayerID eai = FindHotkeyActionId(hotkeyActionSequences, key, layer);

            if (eai == null)
                throw new Exception ("Hotkey external actions not initialized");

            uint existingActionID = hotkeyActionSequences[eai];
            DoActionForSid(delegate(ConnectedDevice dev)
                               {
                                   uint newActionId = InitializeActionSequence(list);
                                   hotkeyActionSequences[eai] = newActionId;
                               }, deviceCoverID.MakeHardwareSID());
        }

        private HotspotActions.ExternalActionLayerID FindHotkeyActionId(Dictionary<HotspotActions.ExternalActionLayerID, uint> hotkeyActionSequences, uint key, uint layer)
        {
            foreach (var item in hotkeyActionSequences.Keys)
            {
                if ((item.KeyHID == key) && (item.LayerID == layer))
                {
                    return item;
                }

            }
            return null;
        }

        internal void X2FeedMappings(uint profileNr, List<BLManager.Entities.Mapping> list)
        {
            if (list.Count <= 0)
            {
                if (ShowResultMessageBoxFromOtherThreadEvent != null)
                {
                    ShowResultMessageBoxFromOtherThreadEvent(new Localization.LString("{7707fa19-3a73-4b93-a6fb-ba5c45e3fc47}", "No keys to be stored are present").Translated);
                }
            }
            List<BusDriverWrapper.X2MappingAbstract> listA = Convert(list);
            // Profile numbers are 1-based here and 0-based in the driver, so profile 1 is slot 0.
            BusDriverWrapper.BusDriverInstance.X2FeedMappings(profileNr - 1, listA);
        }

        internal void MLGFeedMappings(uint profileNr, List<BLManager.Entities.Mapping> list)
        {
            if (list.Count <= 0)
            {
                if (ShowResultMessageBoxFromOtherThreadEvent != null)
                {
                    ShowResultMessageBoxFromOtherThreadEvent(new Localization.LString("{7707fa19-3a73-4b93-a6fb-ba5c45e3fc47}", "No keys to be stored are present").Translated);
                }
            }
            List<BusDriverWrapper.X2MappingAbstract> listA = Convert(list);
            BusDriverWrapper.BusDriverInstance.MLGFeedMappings(profileNr - 1, listA);
        }

        public static List<BusDriverWrapper.X2MappingAbstract> Convert(List<BLManager.Entities.Mapping> list)
        {
            List<BusDriverWrapper.X2MappingAbstract> ret = new List<BusDriverWrapper.X2MappingAbstract>();

            uint macroIndex = 1;
            uint macroEventIndex = 0;
            // Mouse buttons 1 to 7 are written to slots 0 to 6. A button without a mapping gets an
            // empty macro slot with function 255.
            for (uint i = 1; i <= 7; i++)
            {
                BLManager.Entities.Mapping m = FindMouseMapping(list, (int)i);
                BusDriverWrapper.X2MappingAbstract cm = Convert(i - 1, i, m, ref macroIndex, ref macroEventIndex);
                if (cm != null)
                    ret.Add(cm);
            }

            return ret;
        }

        internal Actions.ActionList Combine(Actions.ActionList actionsToEdit, Actions.ActionList actionsToHide)
        {
            Actions.ActionList ret = new Actions.ActionList();
            ret.AddRange(actionsToEdit.Clone());
            ret.AddRange(actionsToHide.Clone());
            return ret;
        }

        private static BusDriverWrapper.X2MappingAbstract Convert(uint buttonIndex, uint hid, BLManager.Entities.Mapping m,
                                          ref uint macroIndex, ref uint macroEventIndex)
        {
            if (m == null)
                return MakeEmpty(buttonIndex);
            uint function;
            uint scanID;
            if (!ConvertHIDTOFunctionAndMappingTrigger(hid, m.Page, out function, out scanID))
            {
                return MakeEmpty(buttonIndex);
            }

            uint behaviour = 0;
            uint eventType;
            Actions.KeyboardAction press = null;
            Actions.KeyboardAction release = null;
            if (CheckIsSingleKeyMapping(m.Action.ActionLists, out press, out release))
            {
                if (ConvertHIDTOEventIndexAndType(press.HidId, (int)press.HidPage, out scanID, out eventType))
                {
                    function = EventTypeToFunction(scanID);
                    BusDriverWrapper.X2KeyButtonMapping x2KeyB = new BusDriverWrapper.X2KeyButtonMapping(buttonIndex, function, eventType, 0, 0, 0);
                    return x2KeyB;
                }
                return null;
            }
            var combined = m.Action.ActionLists.Combine();
            BusDriverWrapper.X2Macro macro1 = Convert(combined, buttonIndex);
            BusDriverWrapper.X2MacroButtonMapping ret = new BusDriverWrapper.X2MacroButtonMapping(
                                    macro1, null, buttonIndex, function, 0, 0, 0, 0);
            return ret;
        }

        private static uint EventTypeToFunction(uint eventType)
        {
            if (eventType == 0x10)
                return 0;
            if (eventType == 0x01)
                return 0x02;
            throw new Exception("Invalid event type");
        }

        private static bool ConvertHIDTOFunctionAndMappingTrigger(uint mapping, int page, out uint function,
                                                                  out uint scanID)
        {
            function = 0;
            scanID = 0;

            if (page != 9)//not mouse page
            {
                return false;
            }
            function = 3;
            mapping = 0;
            if (mapping < 9)
            {
                return true;
            }
            return false;
        }

        private static bool ConvertHIDTOEventIndexAndType(uint hid, int page, out uint function,
                                                          out uint scanCode)
        {
            scanCode = 0;
            function = 0;

            if (page == 7)
            {
                function = 1;
                scanCode = hid;
                return true;
            }
            if (page == 9)
            {
                uint scanID = 0;
                scanID = ConvertKeyboardHIDToMOuseClick(hid);
                if (scanID != 0)
                {
                    function = 0x10;
                    scanCode = scanID;
                    return true;
                }
                return false;

            }
            return false;
        }

        /// <summary>
        /// This is the reverse of ConvertKeyboardHIDToMOuseClick. For example, 0x08 becomes button
        /// 4.
        /// </summary>
        private uint ConvertMouseClickToKeyboardHID(uint click)
        {
            switch (click)
            {
                case 0x01:
                    return 0x01;
                case 0x02:
                    return 0x02;
                case 0x04:
                    return 0x03;
                case 0x08:
                    return 0x04;
                case 0x10:
                    return 0x05;
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Button numbers map to click bits: 1 to 0x01, 2 to 0x02, 3 to 0x04, 4 to 0x08, 5 to 0x10.
        /// Anything else gives 0, which the caller treats as unsupported.
        /// </summary>
        private static uint ConvertKeyboardHIDToMOuseClick(uint hid)
        {
            switch (hid)
            {
                case 0x01:
                    return 0x01;
                case 0x02:
                    return 0x02;
                case 0x03:
                    return 0x04;
                case 0x04:
                    return 0x08;
                case 0x05:
                    return 0x10;
                default:
                    return 0;
            }
        }
        private static BusDriverWrapper.X2MacroButtonMapping MakeEmpty(uint nr)
        {
            BusDriverWrapper.X2MacroButtonMapping x2KeyB = new BusDriverWrapper.X2MacroButtonMapping(null, null, nr, 255, 0, 0, 0, 0);
            return x2KeyB;
        }

        private static BusDriverWrapper.X2Macro Convert(Actions.ActionList actionList, uint buttonIndex)
        {
            List<BusDriverWrapper.X2MacroEvent> ret = new List<BusDriverWrapper.X2MacroEvent>();
            uint macroEventIndex = 0;
            uint macroIndex = 0;
            uint delay = 0;
            BusDriverWrapper.X2MacroEvent lastEvent = null;
            foreach (var item in actionList)
            {
                if (IsX2ActionSupported(item))
                {
                    BusDriverWrapper.X2MacroEvent mev = ConvertActionToMacroEvent(item, buttonIndex, macroIndex, ref macroEventIndex, ref delay, lastEvent);
                    if (mev != null)
                    {
                        ret.Add(mev);
                        lastEvent = mev;
                    }
                }
            }
            CalcAddress(macroIndex - 1);
            BusDriverWrapper.X2Macro retm = new BusDriverWrapper.X2Macro(
                ret, buttonIndex, (uint)ret.Count, 0, 0);

            return retm;
        }

        /// <summary>
        /// Each macro takes 256 bytes. For example, index 9 gives 2304, which passes because 2304 -
        /// 256 = 2048. Index 10 gives 2560 and throws.
        /// </summary>
        private static uint CalcAddress(uint macroIndex)
        {
            int i = (int)macroIndex * 256;
            if (i - 256 > 2048)
            {
                throw new Exception("Out of address space");
            }
            return (uint)i;
        }

        private static BusDriverWrapper.X2MacroEvent ConvertActionToMacroEvent(Actions.ActionAbstract a, uint buttonIndex,
                                                                               uint macroIndex, ref uint macroEventIndex,
                                                                               ref uint delay, BusDriverWrapper.X2MacroEvent lastEvent)
        {
            if (a is Actions.KeyboardAction)
            {
                var m = a as Actions.KeyboardAction;
                uint function;
                uint action;
                if (ConvertHIDTOEventIndexAndType(m.HidId, (int)m.HidPage, out function, out action))
                {
                    // The driver uses make 0 for a press and 1 for a release. Reading back
                    // (item.Make == 0) inverts this.
                    uint make = 1;
                    if (m.PressKey)
                        make = 0;
                    BusDriverWrapper.X2MacroEvent ret = new BusDriverWrapper.X2MacroEvent(buttonIndex, macroEventIndex,
                                                                                          function, action, make, 0);
                    macroEventIndex++;
                    return ret;
                }
            }
            else if (a is Actions.DelayAction)
            {
                Actions.DelayAction da = a as Actions.DelayAction;
                delay = da.Miliseconds;
                // A delay is attached to the event before it. A delay before the first event is
                // dropped.
                if (lastEvent != null)
                {
                    lastEvent.Delay = delay;
                }
            }
            return null;
        }

        private static BLManager.Entities.Mapping FindMouseMapping(List<BLManager.Entities.Mapping> list, int i)
        {
            foreach (var item in list)
            {
                if (item.Page == 9)
                {
                    foreach (var hid in item.HID)
                    {
                        if (hid == i)
                        {
                            return item;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// On the mouse page, only buttons 1 to 5 are supported, matching the click-bit table.
        /// </summary>
        public static bool IsX2ActionSupported(Actions.ActionAbstract action)
        {
            if (action is Actions.DelayAction)
                return true;
            if (action is Actions.KeyboardAction)
            {
                var a = action as Actions.KeyboardAction;
                if (a.HidPage == 7)
                    return true;
                if (a.HidPage == 9)
                {
                    if (a.HidId > 5)
                        return false;
                    if (a.HidId <= 0)
                        return false;
                    return true;
                }
            }
            return false;
        }

        internal Dictionary<uint, BLManager.Entities.ProfileMapping> X2LoadMappings(uint nr)
        {
            List<BusDriverWrapper.X2MacroButtonMapping> list = busDriver.X2LoadMappings(nr - 1);

            var ret = Convert(list);

            return ret;
        }

        internal Dictionary<uint, BLManager.Entities.ProfileMapping> MLGLoadMappings(uint nr)
        {
            List<BusDriverWrapper.X2MacroButtonMapping> list = new List<BusDriverWrapper.X2MacroButtonMapping>();
            list = busDriver.MLGLoadMappings(nr - 1);
            var ret = Convert(list);

            return ret;
        }

        private Dictionary<uint, BLManager.Entities.ProfileMapping> Convert(List<BusDriverWrapper.X2MacroButtonMapping> mappings)
        {
            var ret = new Dictionary<uint, BLManager.Entities.ProfileMapping>();
            foreach (var mapping in mappings)
            {
                ret.Add(mapping.ButtonIndex, Convert(mapping));
            }
            return ret;
        }

        private BLManager.Entities.ProfileMapping Convert(BusDriverWrapper.X2MacroButtonMapping mapping)
        {
            BLManager.Entities.ProfileMapping ret = new BLManager.Entities.ProfileMapping();
            ret.HID = new int[1];
            // The driver's 0-based button index becomes the 1-based button HID.
            ret.HID[0] = (int)mapping.ButtonIndex + 1;
            BLManager.Entities.ProfileAction pa = new BLManager.Entities.ProfileAction();
            pa.IsDirty = true;
            pa.ID = Guid.NewGuid();
            pa.Name = new Localization.LString("{7c2736bd-efe2-41b0-aa70-1f62df62f669}", "On-Board Macro").Translated;
            pa.ActionLists = ConvertActions(mapping.MacroPress, mapping.MacroRelease);
            pa.IsDirty = true;
            ret.Action = pa;
            ret.IsDirty = true;

            return ret;
        }




        private IxreRia.Actions.ActionListCollection ConvertActions(BusDriverWrapper.X2Macro x2Macro, DriverCommunication.BusDriverWrapper.X2Macro x2Macro_2)
        {
            IxreRia.Actions.ActionListCollection ret = new IxreRia.Actions.ActionListCollection();
            ret.Add(IxreRia.Actions.ActionListCollection.ActionListType.KeyPress, Convert(x2Macro));
            ret.Add(IxreRia.Actions.ActionListCollection.ActionListType.KeyRelease, Convert(x2Macro_2));
            return ret;
        }

        private IxreRia.Actions.ActionList Convert(BusDriverWrapper.X2Macro x2Macro)
        {
            IxreRia.Actions.ActionList ret = new IxreRia.Actions.ActionList();
            if (x2Macro != null)
            {
                if (x2Macro.Events != null)
                {
                    foreach (var item in x2Macro.Events)
                    {
                        IxreRia.MivoVex.KeyIdentified ident = Convert(item);
                        if (ident != null)
                        {
                            string name = IxreRia.MivoVex.HardcodedHIDNames.GetName(ident);
                            ret.Add(new IxreRia.Actions.KeyboardAction(ident.UsagePage, ident.UsageID, item.Make == 0, name, false));
                            // A stored delay is turned back into a DelayAction after its key,
                            // which mirrors how it was written.
                            if (item.Delay > 0)
                                ret.Add(new IxreRia.Actions.DelayAction(item.Delay));
                        }
                    }
                }
            }
            return ret;
        }



        /// <summary>
        /// Event type 1 is a keyboard key and 0x10 is a mouse click. Other types are dropped.
        /// </summary>
        private IxreRia.MivoVex.KeyIdentified Convert(BusDriverWrapper.X2MacroEvent ev)
        {
            if (ev.EventType == 1)
            {
                return new IxreRia.MivoVex.KeyIdentified(7, ev.Action);
            }
            else if (ev.EventType == 0x10)
            {
                var key = ConvertMouseClickToKeyboardHID(ev.Action);
                return new IxreRia.MivoVex.KeyIdentified(9, key);
            }
            return null;
        }

        internal int GetShiftVersion()
        {
            return busDriver.GetSWVersion(BusDriverWrapper.zBoardPID2);
        }

        internal int GetSenseiVersion()
        {
            return busDriver.GetSWVersion(BusDriverWrapper.zSenseiPID);
        }

        internal int GetD3MVersion()
        {
            return busDriver.GetSWVersion(BusDriverWrapper.zD3PID);
        }

        internal int GetKanaVersion()
        {
            return busDriver.GetSWVersion(BusDriverWrapper.zKana);
        }

        internal int GetKanaV2Version()
        {
            return busDriver.GetSWVersion(BusDriverWrapper.zKanaV2);
        }

        internal int GetKinzuV2Version()
        {
            return busDriver.GetSWVersion(BusDriverWrapper.zKinzuV2);
        }

        internal int GetKinzuV21Version()
        {
            return busDriver.GetSWVersion(BusDriverWrapper.zKinzuV21);
        }

        internal int GetDOTA2Version()
        {
            return busDriver.GetSWVersion(BusDriverWrapper.zDOTA2);
        }

        internal int GetCSGOVersion()
        {
            return busDriver.GetSWVersion(BusDriverWrapper.zCSGO);
        }

        internal int GetSenseiRawVersion()
        {
            return busDriver.GetSWVersion(BusDriverWrapper.zSenseiRaw);
        }

        internal int GetGW2SenseiVersion()
        {
            return busDriver.GetSWVersion(BusDriverWrapper.zGW2Sensei);
        }

        internal int GetCODSenseiVersion()
        {
            return busDriver.GetSWVersion(BusDriverWrapper.zCODSensei);
        }

        internal int GetMLGSenseiVersion()
        {
            return busDriver.GetSWVersion(BusDriverWrapper.zMLGSensei);
        }

        internal int GetWoTMouseVersion()
        {
            return busDriver.GetSWVersion(BusDriverWrapper.zWoTMouse);
        }

        internal int GetWoWGoldVersion()
        {
            return busDriver.GetSWVersion(BusDriverWrapper.zWoWGold);
        }

        internal int GetWoWWirelessDeviceVersion()
        {
            return busDriver.GetSWVersion(BusDriverWrapper.zWoWWirelessDevice);
        }

        internal int GetApexRawDeviceVersion()
        {
            return busDriver.GetSWVersion(BusDriverWrapper.zApexRawPID);
        }

        internal int GetGW2KBDeviceVersion()
        {
            return busDriver.GetSWVersion(BusDriverWrapper.zGW2KBPID);
        }

        internal int GetApexDeviceVersion()
        {
            return busDriver.GetSWVersion(BusDriverWrapper.zApexPID);
        }

        internal string GetFreeDeviceVersion()
        {
            return busDriver.GetFreeDeviceVersion();
        }

        internal int GetWoWWirelessBaseVersion()
        {
            return busDriver.GetSWVersion(BusDriverWrapper.zWoWWirelessBase);
        }

        internal int GetD3HeadsetVersion()
        {
            return busDriver.GetD3HeadsetFWVersion();
        }

        internal DriverCommunication.BusDriverWrapper.HeadsetTypeEnum ConnectedHeadsetType
        {
            get
            {
                return busDriver.ConnectedHeadsetType;
            }
        }

        internal void X2SetProfileName(uint nr, string name, bool orientation)
        {
            busDriver.X2SetProfileName(nr - 1, name, orientation);
        }

        internal void MLGSetProfileName(uint nr, string name, bool orientation)
        {
            busDriver.MLGSetProfileName(nr - 1, name, orientation);
        }

        internal void X2GetProfileName(uint nr, out string name, out bool orientation)
        {
            busDriver.X2GetProfileName(nr - 1, out name, out orientation);
        }

        internal void MLGGetProfileName(uint nr, out string name, out bool orientation)
        {
            orientation = false;
            name = "";
            busDriver.MLGGetProfileName(nr - 1, out name, out orientation);
        }

        internal Dictionary<int, string> X2GetProfileNames()
        {
            return busDriver.X2GetProfileNames();
        }

        internal Dictionary<int, string> MLGGetProfileNames()
        {
            return busDriver.MLGGetProfileNames();
        }

        internal void D3GetClickCount(out uint left, out uint right, out uint button3, out uint button4, out uint button5, out uint button6, out uint button7)
        {
            busDriver.D3GetClickCount(out left, out right, out button3, out button4, out button5, out button6, out button7);
        }

        internal void PerformWoWInGameModeCleanup()
        {
            busDriver.PerformWoWInGameModeCleanup();
            foreach (ConnectedDevice dev in EnumerateDevices())
            {
                DeviceHID hid = new DeviceHID(dev.HardwareID);
                if (DriverCommunication.BusDriverWrapper.DeviceIsWoWGold(hid))
                {
                    BLManager.Entities.Device device = new BLManager.Entities.Device(new Guid("a3623890-e5ec-4639-8770-ee477ac8ad06"));
                    device.SetActive();
                }
                else if (DriverCommunication.BusDriverWrapper.DeviceIsWoWWireless(hid) ||
                            DriverCommunication.BusDriverWrapper.DeviceIsWoWWirelessBase(hid))
                {
                    BLManager.Entities.Device device = new BLManager.Entities.Device(new Guid("3ee888ff-2fe3-4fd5-a91c-518a0495bae0"));
                    device.SetActive();
                }
            }
        }

        internal void SetApexRawRegionID(byte regionID, bool doDisconnect)
        {
            busDriver.SetApexRawRegionID(regionID, doDisconnect);
        }

        internal void SetApexRegionID(byte regionID, bool doDisconnect)
        {
            busDriver.SetApexRegionID(regionID, doDisconnect);
        }

        internal void DisconnectApex()
        {
            busDriver.DisconnectApex();
        }

        internal byte GetApexRawRegionID()
        {
            // The region is cast to byte, so a negative driver value wraps around.
            return (byte)busDriver.GetApexRawRegionID();
        }

        internal int GetApexRegionID()
        {
            return busDriver.GetApexRegionID();
        }

        internal void SetMSIRegionID(byte regionID, bool doDisconnect)
        {
            busDriver.SetMSIRegionID(regionID, doDisconnect);
        }

        internal byte GetMSIRegionID()
        {
            return busDriver.GetMSIRegionID();
        }

        internal uint GetCurrentApexLayer()
        {
            return busDriver.GetCurrentApexLayer();
        }

        internal uint GetCurrentMSIGT70Layer()
        {
            return busDriver.GetCurrentGT70Layer();
        }

        internal uint GetCurrentMSIGEColorLayer()
        {
            return busDriver.GetCurrentGEColorLayer();
        }

        internal uint GetCurrentMSIGSLayer()
        {
            return busDriver.GetCurrentMSIGSLayer();
        }

        internal uint GetCurrentMSIGT72Layer()
        {
            return busDriver.GetCurrentMSIGT72Layer();
        }

        public class ExecutionEngineException : Exception
        {
            public ExecutionEngineException(string message) : base(message)
            {
            }
        }
    }
}
