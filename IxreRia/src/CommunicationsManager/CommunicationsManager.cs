/*
 * Wraps one ExecutionEngineManagedWrapper and adds per-device detectors to it. It turns the
 * engine's callbacks into public events and forwards most device queries and commands straight to
 * the engine. FeedMapping is the central path: under a lock it drops the previous detectors and
 * engine entries, numbers every custom trigger and every external and clipboard action, feeds key
 * mappings and hotspot macros to the engine, then creates and initialises a detector per device
 * entry. Detectors report back through OnActionCallbackMethod and OnStatisticsCallbackMethod,
 * which find their device in detectorsToHardwareIDs and append to the shared statistics list.
 * Statistics recording runs from StartStatisticsRecording until the timer or a direct call reaches
 * StopRecordingStatistics, which hands the collected list to OnStatisticsFinished. External and
 * clipboard actions fired by the engine are resolved by id against dictionaries rebuilt by each
 * feed, so those ids only match the mapping fed last.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using IxreRia.BLManager;
using IxreRia.BLManager.Entities;
using IxreRia.MivoVex;
using Utilities;
using DorviVio.CommunicationsManager;
using DriverCommunication;
using DriverCommunication.ActionMemmory;
using System.Windows.Forms;
using IxreRia.Devices;
using IxreRia.Actions;
using CommunicationsManager;
using ISSPlugin;
using IxreRia.CommunicationsManager.ExtendedTrigger;
using System.Runtime.CompilerServices;
using System.Timers;
using Localization;
using PLUGIN = System.String;
using Mapping=IxreRia.BLManager.Entities.Mapping;

namespace IxreRia.CommunicationsManager
{
    public class CommunicationsManager
    {
        /// <summary>
        /// Carries the press events gathered between StartStatisticsRecording and
        /// StopRecordingStatistics. The list is the same object that was filled, not a copy. It is
        /// null when a stop happens without a prior start.
        /// </summary>
        public class StatisticsFinishedEventArgs : EventArgs
        {
            readonly List<StatisticsEvent> statisticsData;
            public List<StatisticsEvent> StatisticsData
            {
                get { return statisticsData; }
            }
            public StatisticsFinishedEventArgs(List<StatisticsEvent> statisticsData)
            {
                this.statisticsData = statisticsData;
            }
        }
        /// <summary>
        /// Raised once a recording ends. It carries the recorded keys under the KeyTrigger slot,
        /// plus the key, layer and device they were mapped to on the engine.
        /// </summary>
        public class UserRecordedActionEventArgs : EventArgs
        {
            readonly ActionListCollection actions;
            readonly uint hid;
            readonly uint layer;
            readonly DeviceCoverID coverID;

            public ActionListCollection Actions
            {
                get { return actions; }
            }
            /// <summary>
            /// Fixed at 7 whatever key was recorded, the same usage page number that
            /// ExecuteClipboardAction uses for its keys.
            /// </summary>
            public uint Page { get { return 7; } }
            public uint Hid { get { return hid; } }
            public uint Layer
            {
                get { return layer; }
            }

            public DeviceCoverID CoverID
            {
                get { return coverID; }
            }

            public UserRecordedActionEventArgs(ActionListCollection actions, uint hid, uint layer, DeviceCoverID coverID)
            {
                this.actions = actions;
                this.hid = hid;
                this.layer = layer;
                this.coverID = coverID;
            }
        }
        public const string MouseHardwareID = "MouseHardwareID";
        public const string VoiceDeviceID = "VoiceDeviceID";
        public delegate void OnExternalExitRequestHandler();
        /// <summary>
        /// Shared by every instance and used here only to serialise FeedMapping; the decorator adds
        /// logging around the named lock.
        /// </summary>
        private static readonly IMutexLock _mutexLock = new MutexLockLoggingDecorator(new MutexLock("CommunicationsManagerMutexLock"));
        public event OnExternalExitRequestHandler ExternalExitRequest;
        public delegate void OnWoWWirelessBatteryStateChangedHandler();
        public event OnWoWWirelessBatteryStateChangedHandler WoWWirelessBatteryStateChanged;

        /// <summary>
        /// Elapsed time of the statistics stopwatch. It is zero before the first recording and runs
        /// during one. It stays frozen at its final value once StopRecordingStatistics stops it,
        /// until the next start resets it.
        /// </summary>
        public TimeSpan GetStatisticsTimeSpan()
        {
            return durationTimer.Elapsed;
        }
        /// <summary>
        /// Last battery state reported by the device controller. It starts at full with the charger
        /// off, so a first report with exactly these values raises no change event.
        /// </summary>
        public  BateryStatusEnum WoWWirelessBatteryStatus = BateryStatusEnum.Power100;
        public  BateryChargerModeEnum WoWWirelessBatteryMode = BateryChargerModeEnum.ChargerOff;

        /// <summary>
        /// Set by the constructor and never cleared in this class, so constructing a second
        /// instance in the same process throws.
        /// </summary>
        private static CommunicationsManager _instance;
        public delegate void OnSSENotificationHandler();

        public event OnSSENotificationHandler OnApexKeyboardFailed;

        private void executionEngine_OnApexKeyboardFailed()
        {
            if (OnApexKeyboardFailed != null)
            {
                OnApexKeyboardFailed();
            }
        }

        public delegate void RequestRegionInputHandler(int deviceID);
        public event RequestRegionInputHandler RequestRegionInput;

        private void executionEngine_RequestRegionInput(int deviceID)
        {
            if(RequestRegionInput!=null)
            {
                RequestRegionInput(deviceID);
            }
        }
        public event EventHandler RequestApexRawFWUpdate;

        /// <summary>
        /// Re-raises with a null sender and null arguments, so subscribers must not rely on either.
        /// </summary>
        void executionEngine_RequestApexRawFWUpdate(object sender, EventArgs e)
        {
            if (RequestApexRawFWUpdate != null)
            {
                RequestApexRawFWUpdate(null, null);
            }
        }
        public delegate void LayerChangedHandler(DeviceHID id, uint layer);
        public event LayerChangedHandler LayerChanged;

        private void executionEngine_LayerChanged(DeviceHID id, uint layer)
        {
            if (LayerChanged != null)
            {
                LayerChanged(id, layer);
            }
        }
        /// <summary>
        /// Holds the detectors whose Initialize succeeded in the last FeedMapping;
        /// SetStatisticsMode and disposal walk this list.
        /// </summary>
        List<ISSDetector> detectors = new List<ISSDetector>();
        private readonly Stopwatch durationTimer = new Stopwatch();
        /// <summary>
        /// Maps each created detector to its device, including detectors whose Initialize threw.
        /// Both detector callbacks use it to build the device SID for statistics.
        /// </summary>
        Dictionary<ISSDetector, DeviceCoverID> detectorsToHardwareIDs = new Dictionary<ISSDetector, DeviceCoverID>();
        /// <summary>
        /// For each detector, holds the trigger objects handed to Initialize and the sequential ids
        /// FeedMapping gave them.
        /// </summary>
        Dictionary<ISSDetector, Dictionary<object, int>> triggersToActionIds = new Dictionary<ISSDetector, Dictionary<object, int>>();
        /// <summary>
        /// Both this dictionary and the next are keyed by ids from one shared counter in
        /// FeedMapping. An id therefore lands in at most one of them, and
        /// executionEngine_OnExternalAction can test them in turn.
        /// </summary>
        private Dictionary<uint, ExternalAction> externalActions = new Dictionary<uint, ExternalAction>();
        private Dictionary<uint, ClipboardAction> clipboardActions = new Dictionary<uint, ClipboardAction>();
        /// <summary>
        /// Fires after the recording duration and ends the recording. System.Timers.Timer raises it
        /// on a thread-pool thread, not the UI thread.
        /// </summary>
        private readonly System.Timers.Timer statisticsFinishTimer = new System.Timers.Timer();

        /// <summary>
        /// updates the wireless battery status and mode and notifies listeners when they change
        /// </summary>
        void Instance_WoWBatteryStateEvent(object sender, DeviceStateController.BatterStateEventArgs e)
        {
            // Raises WoWWirelessBatteryStateChanged only when mode or status actually differs, so
            // repeated identical reports stay silent.
            if ((WoWWirelessBatteryMode != e.ChargingMode) || (WoWWirelessBatteryStatus != e.BatteryStatus))
            {
                WoWWirelessBatteryMode = e.ChargingMode;
                WoWWirelessBatteryStatus = e.BatteryStatus;
                if (WoWWirelessBatteryStateChanged != null)
                {
                    WoWWirelessBatteryStateChanged();
                }
            }
        }
        private readonly ExecutionEngineManagedWrapper executionEngine;
        /// <summary>
        /// Hooks every engine event to a forwarding handler, then initialises the device state
        /// controller and subscribes to its battery reports.
        /// </summary>
        public CommunicationsManager()
        {
            if (_instance != null) throw new Exception("Error in core logic. Singletone class dublicated.");
            _instance = this;
            executionEngine = new ExecutionEngineManagedWrapper();
            executionEngine.OnDeviceStateChange += new EventHandler<OnDeviceStateChangeEventArgs>(executionEngine_OnDeviceStateChange);
            executionEngine.OnExternalAction += executionEngine_OnExternalAction;
            executionEngine.OnStatisticsEvent += executionEngine_OnStatisticsEvent;
            executionEngine.OnRecordKey += executionEngine_OnRecordKey;
            executionEngine.OnBusDriverStateChanged += executionEngine_OnBusDriverStateChanged;
            executionEngine.OnRecordStateChangeAction += executionEngine_OnRecordStateChangeAction;
            executionEngine.ExternalExitRequest += executionEngine_ExternalExitRequest;

            executionEngine.RequestRegionInput += new ExecutionEngineManagedWrapper.RequestRegionInputHandler(executionEngine_RequestRegionInput);
            executionEngine.RequestApexRawFWUpdate += new EventHandler(executionEngine_RequestApexRawFWUpdate);
            executionEngine.LayerChanged += new ExecutionEngineManagedWrapper.LayerChangedHandler(executionEngine_LayerChanged);

            executionEngine.OnApexKeyboardFailed += new ExecutionEngineManagedWrapper.OnSSENotificationHandler(executionEngine_OnApexKeyboardFailed);

            statisticsFinishTimer.Elapsed += statisticsFinishTimer_Elapsed;
            DeviceStateController.Initialize();
            DeviceStateController.Instance.WoWBatteryStateEvent += Instance_WoWBatteryStateEvent;
        }

        public event OnClipboardActionRequestedHandler OnClipboardActionRequested;
        public event OnExternalExecuteRequestHandler OnExternalExecuteRequest;
        /// <summary>
        /// Acts only on the Recording to None transition, and only when someone listens to
        /// OnUserRecordedAction. With no subscriber, the recorded keys are neither mapped on the
        /// engine nor reported.
        /// </summary>
        void executionEngine_OnRecordStateChangeAction(object sender, ExecutionEngineManagedWrapper.RecordStateEventArgs e)
        {
            if (e.NewState != ExecutionEngineManagedWrapper.RecordState.None)
            {
                return;
            }

            if (e.OldState != ExecutionEngineManagedWrapper.RecordState.Recording)
            {
                return;
            }

            if (onUserRecordedAction == null)
            {
                return;
            }

            // Converts first, then maps on the engine, and only afterwards notifies, so listeners
            // see a mapping that is already active. A failed conversion yields an empty list,
            // which is still mapped.
            ActionList keyList = ConvertFunctionKeysToActionList(e.Recorded);
            ActionListCollection keyCollection = new ActionListCollection();

            keyCollection.Add(ActionListCollection.ActionListType.KeyTrigger, keyList);

            executionEngine.MapKey(keyList, e.RecordingToKey, e.RecordingToLayer, e.DeviceCoverID);
            onUserRecordedAction(sender, new UserRecordedActionEventArgs(keyCollection, e.RecordingToKey, e.RecordingToLayer, e.DeviceCoverID));
        }

        /// <summary>
        /// All-or-nothing conversion: Key entries become keyboard actions named through
        /// HardcodedHIDNames and Delay entries become delays. Any other entry type, or any
        /// exception including one from a null list, is logged and answered with an empty list
        /// rather than a partial one.
        /// </summary>
        public ActionList ConvertFunctionKeysToActionList(List<FunctionKeyAction> functionKeys)
        {
            ActionList result = new ActionList();
            try
            {
                foreach (FunctionKeyAction zKey in functionKeys)
                {
                    if (zKey is Key)
                    {
                        Key k = (Key)zKey;
                        uint hid = k.KeyNr;
                        // The usage page is derived from the key number, while the stored HID
                        // stays the raw key number.
                        uint page = HIDChecker.GetPage(k.KeyNr);
                        string name = HardcodedHIDNames.GetName(new KeyIdentified(page, hid));
                        result.Add(new KeyboardAction(page, k.KeyNr , k.IsPress, name, false));
                    }
                    else if (zKey is Delay)
                    {
                        Delay k = (Delay)zKey;
                        result.Add(new DelayAction(k.Lenght));
                    }
                    else
                    {
                        // Thrown only to reach the catch below, which turns it into an empty
                        // result.
                        throw new Exception(new LString("{041eb519-7c14-4b72-b36e-f2897560f39c}", "Unknown action").Translated);
                    }


                }
            }
            catch (Exception ex)
            {
                LogWriter.LogSystem(ex.ToString());
                return new ActionList();
            }
            return result;
        }
        /// <summary>
        /// Reverses ConvertFunctionKeysToActionList for keyboard and delay actions. Any other
        /// action type is dropped without notice, so a list holding only external actions converts
        /// to an empty list.
        /// </summary>
        public  List<FunctionKeyAction> ConvertActionListToFunctionKeys(ActionList list)
        {
            List<FunctionKeyAction> result = new List<FunctionKeyAction>();

            foreach (ActionAbstract ea in list)
            {
                if (ea is KeyboardAction)
                {
                    KeyboardAction a = (KeyboardAction)ea;
                    result.Add(new Key(a.PressKey, (ushort)a.HidId));
                }
                else if (ea is DelayAction)
                {
                    DelayAction a = (DelayAction)ea;
                    // Delays are capped before the cast, so a 20000 ms delay is written as 16383
                    // ms and a 500 ms delay passes unchanged.
                    ushort miliseconds = (ushort)Math.Min(a.Miliseconds, 16383);
                    result.Add(new Delay(miliseconds));
                }
            }

            return result;
        }

        void executionEngine_OnBusDriverStateChanged(object sender, BusDriverWrapper.BusDriverStateEventArgs e)
        {
            if(busDriverStateChanged != null)
            {
                busDriverStateChanged(sender, e);
            }
        }

        void executionEngine_OnRecordKey(uint ID, uint UsagePage, uint UsageID, bool IsPress, string genericName)
        {
            if (onRecordKey != null)
            {
                onRecordKey(ID, UsagePage, UsageID, IsPress, genericName);
            }
        }
        /// <summary>
        /// Handles actions the engine hands back instead of running itself. The id is looked up
        /// first among external actions, whose Command goes out through OnExternalExecuteRequest,
        /// then among clipboard actions. An id found in neither dictionary is ignored.
        /// </summary>
        void executionEngine_OnExternalAction(object sender, OnActionArgs e)
        {
            DebugOutput.Print("IEC execution return");
            uint actionID = (uint)e.Action;
            if (externalActions.ContainsKey(actionID))
            {
                if (OnExternalExecuteRequest != null)
                {
                    OnExternalExecuteRequest(externalActions[actionID].Command);
                }
            }
            else if (clipboardActions.ContainsKey(actionID))
            {
                if (OnClipboardActionRequested != null)
                {
                    OnClipboardActionRequested(clipboardActions[actionID]);
                }
            }
        }

       
        /// <summary>
        /// The Synchronized attribute makes add and remove lock on this instance, so subscriptions
        /// from several threads do not lose each other. The other custom events below follow the
        /// same pattern.
        /// </summary>
        public event RecordKeyWithNameEventHandler OnRecordKey
        {
            [MethodImplAttribute(MethodImplOptions.Synchronized)]
            add { onRecordKey += value; }
            [MethodImplAttribute(MethodImplOptions.Synchronized)]
            remove { onRecordKey -= value; }
        }
        /// <summary>
        /// Runs on a timer thread and ends the recording exactly as a manual stop would.
        /// </summary>
        void statisticsFinishTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            StopRecordingStatistics();
        }
        /// <summary>
        /// Unlike FeedMapping, this clears the existing detectors list in place. It also skips the
        /// engine call when the bus driver is faulted.
        /// </summary>
        public void ClearMapping()
        {
            this.lastMapping = null;

            if (detectors != null)
            {
                foreach (ISSDetector d in detectors)
                {
                    d.Dispose();
                }
                detectors.Clear();
            }

            if (!executionEngine.IsFaulted) executionEngine.ClearAllDeviceEntry();
        }
        public event EventHandler<StatisticsFinishedEventArgs> OnStatisticsFinished
        {
            [MethodImplAttribute(MethodImplOptions.Synchronized)]
            add { onStatisticsFinished += value; }
            [MethodImplAttribute(MethodImplOptions.Synchronized)]
            remove { onStatisticsFinished -= value; }
        }

        public event EventHandler<UserRecordedActionEventArgs> OnUserRecordedAction
        {
            [MethodImplAttribute(MethodImplOptions.Synchronized)]
            add { onUserRecordedAction += value; }
            [MethodImplAttribute(MethodImplOptions.Synchronized)]
            remove { onUserRecordedAction -= value; }
        }

        void executionEngine_OnStatisticsEvent(object sender, ExecutionEngineManagedWrapper.StatisticsEventArgs e)
        {
            AddStatisticsEvent(e);
        }
        /// <summary>
        /// Drops everything while no recording runs (statisticsData is null) and keeps presses
        /// only. The event's timestamp is overwritten with milliseconds since the recording
        /// started, whatever the caller put there.
        /// </summary>
        private void AddStatisticsEvent(ExecutionEngineManagedWrapper.StatisticsEventArgs e)
        {
            if (statisticsData == null)
            {
                return;
            }
            if(e.Data.IsPress)
            {
                e.Data.TimeStamp = (int)durationTimer.ElapsedMilliseconds;
                statisticsData.Add(e.Data);
            }
        }
        /// <summary>
        /// Returns the engine's result of this connection attempt; IsBusDriverFaulted and
        /// BusDriverState report the ongoing state.
        /// </summary>
        public bool ConnectToBusDriver()
        {
            return executionEngine.ConnectToDriver();
           
        }

        public bool IsBusDriverFaulted
        {
            get
            {
                return executionEngine.IsFaulted;
            }
        }

        /// <summary>
        /// Raises with this manager as sender in place of the engine's sender, and logs the change
        /// afterwards.
        /// </summary>
        void executionEngine_OnDeviceStateChange(object sender, OnDeviceStateChangeEventArgs e)
        {
            if (onDeviceStateChange != null)
            {
                onDeviceStateChange(this, e);
            }
            DebugOutput.Print("Device {1} state changed to:{0}", e.NewState, e.RelatedDevice);
        }

        private bool IsDriverNotInstalled
        {
            get
            {
                return executionEngine.IsFaulted;
            }
        }

        public IEnumerable<string> EnumerateDevices()
        {
            return executionEngine.EnumerateDevicePIDs();
        }

        #region statistics
        public bool StatisticsModeOn { get { return statisticsModeOn; } }
        /// <summary>
        /// duration is in milliseconds because it becomes the timer interval. A value of zero or
        /// less makes that setter throw ArgumentException after statistics mode is already on and a
        /// fresh list exists. Calling again while recording discards the previous list and restarts
        /// both clocks.
        /// </summary>
        public void StartStatisticsRecording(int duration)
        {
            this.duration = duration;
            statisticsData = new List<StatisticsEvent>();
            SetStatisticsMode(true);
            durationTimer.Reset();
            durationTimer.Start();
            this.statisticsFinishTimer.Interval = duration;
            this.statisticsFinishTimer.Start();
        }

        /// <summary>
        /// Keeps the flag, the engine and every detector in the current list in the same mode.
        /// </summary>
        private void SetStatisticsMode(bool mode)
        {
            statisticsModeOn = mode;
            executionEngine.SetStatisticsMode(mode);
            foreach (ISSDetector d in detectors)
            {
                d.SetStatisticsMode(mode);
            }
        }

        /// <summary>
        /// The timer is stopped first, and the field is nulled before the event is raised. Events
        /// arriving late are therefore dropped rather than added to the list being handed out.
        /// </summary>
        public void StopRecordingStatistics()
        {
            statisticsFinishTimer.Stop();
            SetStatisticsMode(false);
            List<StatisticsEvent> returnWhat = statisticsData;
            executionEngine.SetStatisticsMode(false);
            statisticsData = null;
            durationTimer.Stop();
            FireStatisticsFinishedEvent(returnWhat);
        }

        void FireStatisticsFinishedEvent(List<StatisticsEvent> returnWhat)
        {
            if (onStatisticsFinished != null)
            {
                onStatisticsFinished(this, new StatisticsFinishedEventArgs(returnWhat));
            }
        }

        /// <summary>
        /// Each version getter below forwards one engine query. GetGW2Version, GetCODVersion and
        /// GetDoTA2Version call engine methods with different names.
        /// </summary>
        public int GetShiftVersion()
        {
            return executionEngine.GetShiftVersion();
        }
        public int GetSenseiVersion()
        {
            return executionEngine.GetSenseiVersion();
        }
        public int GetD3MVersion()
        {
            return executionEngine.GetD3MVersion();
        }
        public int GetKanaVersion()
        {
            return executionEngine.GetKanaVersion();
        }
        public int GetKanaV2Version()
        {
            return executionEngine.GetKanaV2Version();
        }

        public int GetKinzuV2Version()
        {
            return executionEngine.GetKinzuV2Version();
        }

        public int GetKinzuV21Version()
        {
            return executionEngine.GetKinzuV21Version();
        }

        public int GetSenseiRawVersion()
        {
            return executionEngine.GetSenseiRawVersion();
        }

        public int GetMLGSenseiVersion()
        {
            return executionEngine.GetMLGSenseiVersion();
        }

        public int GetWoWGoldVersion()
        {
            return executionEngine.GetWoWGoldVersion();
        }

        public int GetWoWWirelessDeviceVersion()
        {
            return executionEngine.GetWoWWirelessDeviceVersion();
        }

        public int GetApexRawDeviceVersion()
        {
            return executionEngine.GetApexRawDeviceVersion();
        }

        public int GetGW2KBDeviceVersion()
        {
            return executionEngine.GetGW2KBDeviceVersion();
        }

        public int GetApexDeviceVersion()
        {
            return executionEngine.GetApexDeviceVersion();
        }

        public int GetWoTMouseVersion()
        {
            return executionEngine.GetWoTMouseVersion();
        }

        public string GetFreeDeviceVersion()
        {
            return executionEngine.GetFreeDeviceVersion();
        }

        public int GetWoWWirelessBaseVersion()
        {
            return executionEngine.GetWoWWirelessBaseVersion();
        }

        public int GetGW2Version()
        {
            return executionEngine.GetGW2SenseiVersion();
        }
        public int GetCODVersion()
        {
            return executionEngine.GetCODSenseiVersion();
        }
        public int GetDoTA2Version()
        {
            return executionEngine.GetDOTA2Version();
        }

        public int GetCSGOVersion()
        {
            return executionEngine.GetCSGOVersion();
        }

        public int GetD3HeadsetVersion()
        {
            return executionEngine.GetD3HeadsetVersion();
        }

        /// <summary>
        /// True only when the engine reports a connected headset of exactly the SiberiaFrost type.
        /// </summary>
        public bool IsSiberiaFrostConnected { get { return executionEngine.ConnectedHeadsetType == BusDriverWrapper.HeadsetTypeEnum.SiberiaFrost; } }
#endregion

        #region events

        
        /// <summary>
        /// Holds the mapping passed to the last FeedMapping, so FindTrigger can resolve trigger
        /// objects to their CustomTrigger; ClearMapping sets it to null.
        /// </summary>
        List<ExtendedTrigger.DataFeeed> lastMapping;
        /// <summary>
        /// Non-null only between StartStatisticsRecording and StopRecordingStatistics;
        /// AddStatisticsEvent treats null as not recording.
        /// </summary>
        List<StatisticsEvent> statisticsData;
        private bool statisticsModeOn;
        private int duration;
        private RecordKeyWithNameEventHandler onRecordKey;
        private EventHandler<StatisticsFinishedEventArgs> onStatisticsFinished;
        private EventHandler<UserRecordedActionEventArgs> onUserRecordedAction;
        private EventHandler<OnDeviceStateChangeEventArgs> onDeviceStateChange;
        private EventHandler<BusDriverWrapper.BusDriverStateEventArgs> busDriverStateChanged;

        public event EventHandler<OnDeviceStateChangeEventArgs> OnDeviceStateChange
        {
            [MethodImplAttribute(MethodImplOptions.Synchronized)]
            add { onDeviceStateChange += value; }
            [MethodImplAttribute(MethodImplOptions.Synchronized)]
            remove { onDeviceStateChange -= value; }
        }
        #endregion

        /// <summary>
        /// /see plugin reference
        /// </summary>
        /// <param name="mapping"></param>
        public void FeedMapping(List<ExtendedTrigger.DataFeeed> mapping)
        {
            // The whole feed runs under the shared lock, so two feeds cannot interleave their
            // clearing and numbering. Everything from the previous feed is discarded before the
            // new one is built.
            _mutexLock.ExecuteCodeUsingLock(() =>
            {
            this.lastMapping = mapping;

            DisposeDetectors();

            executionEngine.ClearAllDeviceEntry();
            // Fresh dictionaries are created rather than cleared, and both id counters restart at
            // 1 for this feed.
            detectorsToHardwareIDs = new Dictionary<ISSDetector, DeviceCoverID>();
            triggersToActionIds = new Dictionary<ISSDetector, Dictionary<object, int>>();
            externalActions = new Dictionary<uint, ExternalAction>();
            clipboardActions = new Dictionary<uint, ClipboardAction>();

            // Both counters span all device entries rather than restarting per entry. For trigger
            // ids, two triggers on the first device get 1 and 2, and the next device's first
            // trigger gets 3. External action ids are shared by trigger actions, key mappings and
            // hotspots, numbered in that order.
            int lastActionID = 1;
            uint extActionId = 1;
            foreach (ExtendedTrigger.DataFeeed zmapping in mapping)
            {
                // Built per device entry and handed to that entry's detector. Triggers with null
                // TriggerData get no id. A second trigger with equal TriggerData in one entry
                // makes Add throw outside the try, which aborts the whole feed.
                Dictionary<object, int> dictionary = new Dictionary<object, int>();

                foreach (CustomTrigger ct in zmapping.CustomTriggers)
                {
                    if (ct.TriggerData != null)
                    {

                        dictionary.Add(ct.TriggerData, lastActionID);
                        lastActionID++;

                        //Update external action id's in the pictures after end actionlists
                        if (ct.Action != null)
                        {
                            // Actions are numbered only when their trigger has data; actions of
                            // triggers with null TriggerData keep whatever ids they had.
                            extActionId = UpdateActionIds(ref extActionId, ct.Action);
                        }
                    }
                }

                // Press and release lists are numbered before the engine receives the mappings, so
                // the ids inside them already match the dictionaries.
                foreach (Mapping m in zmapping.KeyMappings)
                {
                    if (m.Action.ActionLists.press != null)
                    {
                        extActionId = UpdateActionIds(ref extActionId, m.Action.ActionLists.press);
                    }

                    if (m.Action.ActionLists.release != null)
                    {
                        extActionId = UpdateActionIds(ref extActionId, m.Action.ActionLists.release);
                    }
                }

                // Key mappings go to every connected device matching the hardware ID. Hotspot
                // macros follow and continue the same action-id counter.
                executionEngine.FeedMapping(zmapping.CustomTriggers, Convert(zmapping.HardwareID, zmapping.KeyMappings));
                WriteHotkeys(zmapping.HardwareID, zmapping.Hotspots, ref extActionId);



                // Devices that are neither a built-in type nor a registered plugin get no
                // detector, but their key mappings and activation actions are still fed.
                ISSDetector detector = CreateDetector(zmapping.HardwareID);
                if (detector != null)
                {

                    // Registered before Initialize runs. A detector whose Initialize throws stays
                    // in this map but is not added to detectors, so it is neither switched for
                    // statistics nor disposed by a later feed.
                    detectorsToHardwareIDs.Add(detector, zmapping.HardwareID);
                    try
                    {
                        detector.Initialize(dictionary, OnStatisticsCallbackMethod, OnActionCallbackMethod, zmapping.Settings,zmapping.IsInGameMode);


                        triggersToActionIds.Add(detector, dictionary);
                        detectors.Add(detector);
                    }
                    catch (BusDriverWrapper.FatalD3MException ex)
                    {
                        // The specific firmware exceptions only choose the message. Every failure
                        // is logged and shown to the user, and the loop continues with the next
                        // device.
                        LogAndShowPluginInitializationError(ex, new LString("224d0196-7dba-4792-a938-ebba97354c94", "Fatal Diablo3 mouse firmware exception, please replug the device and restart the program.").Translated);
                    }
                    catch (BusDriverWrapper.FatalD3HException ex)
                    {
                        LogAndShowPluginInitializationError(ex, new LString("d635a744-df51-4c3a-9d9d-77dded77a3f8", "Fatal Diablo3 headset firmware exception, please replug the device and restart the program.").Translated);
                    }
                    catch (Exception ex)
                    {
                        LogAndShowPluginInitializationError(ex, new LString("bf4cf223-bc8c-4c65-a0a4-b9efc4bede76", "Error during plugin initialization.").Translated);
                    }
                    

                }

                // Runs for every entry, whether or not its detector initialised.
                executionEngine.ExecuteActionList(zmapping.ActivationActions, zmapping.HardwareID);
            }

            // Called once after all entries are fed, so the cache is built from every device's
            // final mappings.
            executionEngine.CacheAllDeviceKeys();
            }
        );
        }

        /// <summary>
        /// Logs the full exception but shows the user only the short translated message, through
        /// BLManager's helper for message boxes raised from other threads.
        /// </summary>
        private static void LogAndShowPluginInitializationError(Exception exception, String message)
        {
            LogWriter.LogSystem(String.Format("Error during plugin initialization {0}", exception));
            BLManager.BLManager.ShowResultMessageBoxFromOtherThreadEvent(message);
        }

        /// <summary>
        /// The X2 and MLG profile calls below forward to the engine by profile number. The save
        /// methods pass only the KeyMappings of the given DataFeeed, so its triggers and hotspots
        /// are not stored.
        /// </summary>
        public void X2GetProfileName(uint nr, out string name,out bool orientation)
        {
            executionEngine.X2GetProfileName(nr, out name,out orientation);
        }
        public void MLGGetProfileName(uint nr, out string name,out bool orientation)
        {
            executionEngine.MLGGetProfileName(nr, out name,out orientation);
        }


        public void X2SetProfileName(uint nr, string name, bool orientation)
        {
            executionEngine.X2SetProfileName(nr, name, orientation);
        }
        public void MLGSetProfileName(uint nr, string name, bool orientation)
        {
            executionEngine.MLGSetProfileName(nr, name, orientation);
        }

        public Dictionary<int, string> X2GetProfileNames()
        {
            return executionEngine.X2GetProfileNames();
        }
        public Dictionary<int, string> MLGGetProfileNames()
        {
            return executionEngine.MLGGetProfileNames();
        }

        public Dictionary<uint, ProfileMapping> X2LoadProfile(uint nr)
        {
            return executionEngine.X2LoadMappings(nr);
        }

        public Dictionary<uint, ProfileMapping> MLGLoadProfile(uint nr)
        {
            return executionEngine.MLGLoadMappings(nr);
        }

        public void X2SaveProfile(uint nr, DataFeeed saveWhat)
        {
            executionEngine.X2FeedMappings(nr, saveWhat.KeyMappings);
        }

        public void MLGSaveProfile(uint nr, DataFeeed saveWhat)
        {
            executionEngine.MLGFeedMappings(nr, saveWhat.KeyMappings);
        }
        
        public void ExecuteActionList(ActionList actionList)
        {
            executionEngine.ExecuteActionList(actionList);
        }

        /// <summary>
        /// Merging is done by the engine; ExecuteClipboardAction builds its whole sequence through
        /// repeated calls to this method.
        /// </summary>
        public ActionList CombineActionLists(ActionList actionList1, ActionList actionList2)
        {
            return executionEngine.Combine(actionList1, actionList2);
        }

        public void ExecuteActionList(ActionList actionList, DeviceCoverID cod)
        {
            executionEngine.ExecuteActionList(actionList, cod);
        }
        /// <summary>
        /// Works only on ZboardV2 devices; other devices return at once, and their hotspots get
        /// neither ids nor macros.
        /// </summary>
        private void WriteHotkeys(DeviceCoverID deviceCoverID, Dictionary<Mapping, Guid> list, ref uint extActionId)
        {
            if (!executionEngine.DeviceIsZboardV2(deviceCoverID)) return;
            Dictionary<SSShiftFunctionKeyIDWithGuid, ActionListCollection> fkmacros = new Dictionary<SSShiftFunctionKeyIDWithGuid, ActionListCollection>();
            foreach (Mapping m in list.Keys)
            {
                // Every action list of the hotspot is numbered, not just the KeyTrigger one that
                // GetCurrentActionList later writes.
                foreach (ActionList l in m.Action.ActionLists.Collection.Values)
                    extActionId = UpdateActionIds(ref extActionId, l);

                // A mapping may cover several HIDs, and each HID with a known position becomes its
                // own macro entry. HIDs without a position are skipped. Two entries with the same
                // position, alternator and guid make Add throw.
                foreach (int hid in m.HID)
                {
                    if (BLManager.BLManager.HIDToPosition.ContainsKey(hid))
                    {
                        int position = BLManager.BLManager.HIDToPosition[hid];
                        Guid guid = list[m];
                        SSShiftFunctionKeyIDWithGuid key = new SSShiftFunctionKeyIDWithGuid(position, m.Alternator, guid);
                        fkmacros.Add(key, m.Action.ActionLists);
                    }
                }
            }
            // Macros are written by hardware SID. Layer switching mappings follow, with the
            // counter passed by reference, so the caller's counter reflects whatever the engine
            // leaves in it.
            string deviceID = deviceCoverID.MakeHardwareSID();
            WriteDeviceMacros(fkmacros, deviceID);
            executionEngine.WriteLayerSwithingMappings(deviceCoverID, ref extActionId ,new List<Mapping>(list.Keys));
        }

        /// <summary>
        /// Assigns consecutive ids to external and clipboard actions in list order and registers
        /// them; other actions are untouched. Example: counter 5 and a list of external, keyboard,
        /// clipboard gives ids 5 and 6 and returns 7. The ref parameter and the return value carry
        /// the same number.
        /// </summary>
        private uint UpdateActionIds(ref uint extActionId, ActionList list)
        {
            foreach (ActionAbstract a in list)
            {

                if (a is ExternalAction)
                {
                    ExternalAction eAct = a as ExternalAction;
                    eAct.Id = extActionId++;
                    externalActions.Add(eAct.Id, eAct);
                }
                else if(a is ClipboardAction)
                {
                    ClipboardAction cAect = a as ClipboardAction;
                    cAect.Id = extActionId++;
                    clipboardActions.Add(cAect.Id, cAect);
                }
                
            }
            return extActionId;
        }
        /// <summary>
        /// Detector statistics callback. The detector must be in detectorsToHardwareIDs, or the
        /// lookup throws KeyNotFoundException, and only presses survive AddStatisticsEvent.
        /// </summary>
        public void OnStatisticsCallbackMethod(ISSDetector detector, int _timeStamp, int _hid, int _page, string _genericName, string _customTriggerName, bool _isPress)
        {
            string zDeviceId =detectorsToHardwareIDs[detector].MakeHardwareSID();
            AddStatisticsEvent(new ExecutionEngineManagedWrapper.StatisticsEventArgs(new StatisticsEvent(zDeviceId, _timeStamp, zDeviceId, _hid, _page, _isPress)));
        }
        /// <summary>
        /// The engine runs the action list tied to the trigger object. When statistics are on, a
        /// trigger that FindTrigger matches in the last mapping is also recorded under its name
        /// with the recording-relative time.
        /// </summary>
        public void OnActionCallbackMethod(ISSDetector detector, Object trigger, int action)
        {
            DebugOutput.Print("IEC dispatcher");
            executionEngine.InvokeActionList(trigger);
            if (statisticsModeOn)
            {
                CustomTrigger t = FindTrigger(trigger);
                if (t != null)
                {
                    string zDeviceId = detectorsToHardwareIDs[detector].MakeHardwareSID();
                    AddStatisticsEvent(new ExecutionEngineManagedWrapper.StatisticsEventArgs(new StatisticsEvent(t.Name, (int)durationTimer.ElapsedMilliseconds, zDeviceId, t.ID)));
                }
            }
        }

        /// <summary>
        /// Built-in device PIDs are checked first, including pairs of PIDs that share one detector
        /// type. Anything else is looked up as a plugin by hardware SID, and null means no
        /// detector.
        /// </summary>
        private ISSDetector CreateDetector(DeviceCoverID deviceIDTypeRegion)
        {
            if (deviceIDTypeRegion.DeviceID.Equals(BusDriverWrapper.zFREEPID))
            {
                return FreeDetector.CreateInstance();
            }
            else if (deviceIDTypeRegion.DeviceID.Equals(BusDriverWrapper.zApexRawPID))
            {
                return ApexRawDetector.CreateInstance();
            }
            else if (deviceIDTypeRegion.DeviceID.Equals(BusDriverWrapper.zGW2KBPID))
            {
                return GW2KBDetector.CreateInstance();
            }
            else if (deviceIDTypeRegion.DeviceID.Equals(BusDriverWrapper.zApexPID))
            {
                return ApexDetector.CreateInstance();
            }
            else if (deviceIDTypeRegion.DeviceID.Equals(BusDriverWrapper.zMSIGT70) || deviceIDTypeRegion.DeviceID.Equals(BusDriverWrapper.zMSIGT60))
            {
                return MSIGT70Detector.CreateInstance();
            }
            else if (deviceIDTypeRegion.DeviceID.Equals(BusDriverWrapper.zMSIGE60) || deviceIDTypeRegion.DeviceID.Equals(BusDriverWrapper.zMSIGE70))
            {
                return MSIGEMonoDetector.CreateInstance();
            }
            else if (deviceIDTypeRegion.DeviceID.Equals(BusDriverWrapper.zMSIGE60C) || deviceIDTypeRegion.DeviceID.Equals(BusDriverWrapper.zMSIGE70C))
            {
                return MSIGEColorDetector.CreateInstance();
            }
            else if (deviceIDTypeRegion.DeviceID.Equals(BusDriverWrapper.zMSIGS70) || deviceIDTypeRegion.DeviceID.Equals(BusDriverWrapper.zMSIGS60))
            {
                return MSIGSDetector.CreateInstance();
            }
            else if (deviceIDTypeRegion.DeviceID.Equals(BusDriverWrapper.zMSIGT72))
            {
                return MSIGT72Detector.CreateInstance();
            }

            string sid = deviceIDTypeRegion.MakeHardwareSID();

            #region plugin
            if (!BLManager.BLManager.Plugins.ContainsKey(sid))
            {
                return null;
            }
            return BLManager.BLManager.Plugins[sid].GetDetector();
            #endregion

        }
        void detector_OnStatisticsEvent(object sender, ExecutionEngineManagedWrapper.StatisticsEventArgs e)
        {
            AddStatisticsEvent(e);
        }
        /// <summary>
        /// Gives every connected device the engine matches for id the same mapping list object;
        /// null devices are skipped.
        /// </summary>
        private Dictionary<ConnectedDevice, List<Mapping>> Convert(DeviceCoverID id, List<Mapping> dictionary)
        {
            Dictionary<ConnectedDevice, List<Mapping>> result = new Dictionary<ConnectedDevice, List<Mapping>>();

            foreach (ConnectedDevice sd in executionEngine.FilterDevices(id))
            {
                if (sd != null)
                {
                    result.Add(sd, (List<Mapping>)dictionary);
                }
            }
            return result;
        }

        /// <summary>
        /// Disposes the detectors and then replaces the list with a new one, so anything holding
        /// the old list still sees the disposed detectors.
        /// </summary>
        private void DisposeDetectors()
        {

            if (detectors != null)
            {
                foreach (ISSDetector d in detectors)
                {
                    d.Dispose();
                }
            }
            detectors = new List<ISSDetector>();
        }
        /// <summary>
        /// Matches by reference, since == on object operands compares identity. Only the exact
        /// trigger object fed in the last mapping is found.
        /// </summary>
        private CustomTrigger FindTrigger(object zExtendedTrigger)
        {
            if (lastMapping == null) return null;
            foreach (ExtendedTrigger.DataFeeed a in lastMapping)
            {
                foreach (CustomTrigger t in a.CustomTriggers)
                {
                    if (t.TriggerData == zExtendedTrigger)
                    {
                        return t;
                    }
                }
            }
            return null;
        }
        public void FeedZBoardROMs(Dictionary<string, byte[]> roms)
        {
            executionEngine.FeedZBoardROMs(roms);
        }

        public void SimulateUserSwith(bool p)
        {
            executionEngine.SimulateUserSwith(p);
        }
        public event EventHandler<BusDriverWrapper.BusDriverStateEventArgs> OnBusDriverStateChanged
        {
            [MethodImplAttribute(MethodImplOptions.Synchronized)]
            add { busDriverStateChanged += value; }
            [MethodImplAttribute(MethodImplOptions.Synchronized)]
            remove { busDriverStateChanged -= value; }
        }

        public bool BusDriverState { get { return executionEngine.BusDriverState; } }

        public Dictionary<Guid, SSShiftDeviceFunctionKeyID> EnumerateDeviceFunctionKeys(string sid)
        {
            return executionEngine.EnumerateDeviceFunctionKeys(sid);
        }
        /// <summary>
        /// Returns null when the engine has no function key for id. Otherwise the macro is
        /// converted and placed under KeyTrigger, the slot GetCurrentActionList reads first when
        /// writing back.
        /// </summary>
        public ActionListCollection GetMacroByFunctionKeyID(SSShiftDeviceFunctionKeyID id)
        {
            SSShiftFunctionKey fk = executionEngine.GetFunctionKeysByID(id);
            if (fk == null) return null;
            ActionListCollection result = new ActionListCollection();
            ActionList macro = ConvertFunctionKeysToActionList(fk.Macro);
            result.Add(ActionListCollection.ActionListType.KeyTrigger, macro);
            return result;
        }


        /// <summary>
        /// Converts each macro to the device's function-key form before the engine writes it for
        /// the given SID.
        /// </summary>
        public void WriteDeviceMacros(Dictionary<SSShiftFunctionKeyIDWithGuid, ActionListCollection> macros, string sid)
        {
            executionEngine.WriteDeviceMacros(Convert(macros), sid);
        }

        /// <summary>
        /// For each key, picks one action list and keeps only its keyboard and delay actions.
        /// </summary>
        private Dictionary<SSShiftFunctionKeyIDWithGuid, List<FunctionKeyAction>> Convert(Dictionary<SSShiftFunctionKeyIDWithGuid, ActionListCollection> macros)
        {
            Dictionary<SSShiftFunctionKeyIDWithGuid, List<FunctionKeyAction>> result = new Dictionary<SSShiftFunctionKeyIDWithGuid, List<FunctionKeyAction>>();
            foreach (SSShiftFunctionKeyIDWithGuid k in macros.Keys)
            {
                ActionList macro = GetCurrentActionList(macros[k]);
                List<FunctionKeyAction> functionKeys = ConvertActionListToFunctionKeys(macro);
                result.Add(k, functionKeys);
            }
            return result;
        }

        /// <summary>
        /// Prefers the KeyTrigger list and falls back to press when the collection has none.
        /// </summary>
        private static ActionList GetCurrentActionList(ActionListCollection macros)
        {
            if (macros.Collection.ContainsKey(ActionListCollection.ActionListType.KeyTrigger))
            {
                return macros.Collection[ActionListCollection.ActionListType.KeyTrigger];
            }
            else
            {
                return macros.press;
            }
        }

        public void ClearMacros(string sid)
        {
            executionEngine.ClearMacros(sid);
        }

        public void UnregisterRecordKeyEvents()
        {
            executionEngine.UnregisterRecordKeyEvents();

        }

        #region events

        private void executionEngine_ExternalExitRequest()
        {
            if (ExternalExitRequest != null)
            {
                ExternalExitRequest();
            }
        }


        #endregion

        public void FeedBaseDeviceMappings(Dictionary<DeviceCoverID, List<Mapping>> baseMappings)
        {
            executionEngine.FeedBaseDeviceMappings(baseMappings);
        }

        public void ClearAllMacros()
        {
            executionEngine.ClearAllMacros();
        }

        /// <summary>
        /// Enumerates the devices again; true when a board with outdated firmware was left out.
        /// </summary>
        public bool CheckHasOutdatedDevices()
        {
            return executionEngine.CheckHasOutdatedDevices();
        }

        /// <summary>
        /// Connected means both a non-faulted bus driver and a true BusDriverState; a faulted
        /// driver returns before the state is read.
        /// </summary>
        internal bool CheckIsConnected()
        {
            if (IsBusDriverFaulted)
            {
                return false;
            }
            if (!this.BusDriverState)
            {
                return false;
            }
            return true;
        }

        public void ClearCaches()
        {
            this.executionEngine.ClearCachedKeyNames();
        }

        public void D3GetClickCount(out uint left, out uint right, out uint button3, out uint button4, out uint button5, out uint button6, out uint button7)
        {
            executionEngine.D3GetClickCount(out left, out right, out button3, out button4, out button5, out button6, out button7);
        }

        /// <summary>
        /// Builds one sequence and runs it on the engine without a device. The order is StartKey, a
        /// pause, the Shift+Insert chord (Shift down, Insert down, Insert up, Shift up), the same
        /// pause, then EndKey.
        /// </summary>
        public void ExecuteClipboardAction(ClipboardAction action)
        {
            ActionList startActionListWithFlushed = new ActionList();

            // A Delay of zero or less becomes 1, so Delay 0 gives a 1 ms pause. The list is cloned
            // for each use, so the two pauses are separate objects.
            ActionList afterInsertActionList = new ActionList
                                            {
                                                new DelayAction((uint)(action.Delay>0 ? action.Delay : 1))
                                            };
            ActionList flushActionList = new ActionList();
            flushActionList.Add(new KeyboardAction(7u, 0x00e1u, true, "Shift", false));
            flushActionList.Add(new KeyboardAction(7u, 0x0049u, true, "Insert", false));
            flushActionList.Add(new KeyboardAction(7u, 0x0049u, false, "Insert", false));
            flushActionList.Add(new KeyboardAction(7u, 0x00e1u, false, "Shift", false));

            startActionListWithFlushed = CombineActionLists(startActionListWithFlushed, action.StartKey);
            startActionListWithFlushed = CombineActionLists(startActionListWithFlushed, afterInsertActionList.Clone());
            startActionListWithFlushed = CombineActionLists(startActionListWithFlushed, flushActionList);
            startActionListWithFlushed = CombineActionLists(startActionListWithFlushed, afterInsertActionList.Clone());
            startActionListWithFlushed = CombineActionLists(startActionListWithFlushed, action.EndKey);

            ExecuteActionList(startActionListWithFlushed);  
        }

        public void PerformWoWInGameModeCleanup()
        {
            executionEngine.PerformWoWInGameModeCleanup();
        }

        /// <summary>
        /// This region and layer call and the ones below forward to the engine for the named
        /// keyboard family.
        /// </summary>
        public void SetApexRawRegionID(byte regionID, bool doDisconnect)
        {
            executionEngine.SetApexRawRegionID(regionID, doDisconnect);
        }

        public void SetApexRegionID(byte regionID, bool doDisconnect)
        {
            executionEngine.SetApexRegionID(regionID, doDisconnect);
        }



        public void DisconnectApex()
        {
            executionEngine.DisconnectApex();
        }

        public byte GetApexRawRegionID()
        {
            return executionEngine.GetApexRawRegionID();
        }

        public int GetApexRegionID()
        {
            return executionEngine.GetApexRegionID();
        }
        
        public uint GetCurrentApexLayer()
        {
            return executionEngine.GetCurrentApexLayer();
        }

        public uint GetCurrentMSIGT70Layer()
        {
            return executionEngine.GetCurrentMSIGT70Layer();
        }

        public uint GetCurrentMSIGEColorLayer()
        {
            return executionEngine.GetCurrentMSIGEColorLayer();
        }

        public uint GetCurrentMSIGSLayer()
        {
            return executionEngine.GetCurrentMSIGSLayer();
        }

        public uint GetCurrentMSIGT72Layer()
        {
            return executionEngine.GetCurrentMSIGT72Layer();
        }

        public byte GetMSIRegionID()
        {
            return executionEngine.GetMSIRegionID();
        }

        public void SetMSIRegionID(byte regionID, bool doDisconnect)
        {
            executionEngine.SetMSIRegionID(regionID, doDisconnect);
        }
    }
}
