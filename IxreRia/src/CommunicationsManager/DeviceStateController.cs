/*
 * Polls a bus driver once a second on a WPF dispatcher timer for battery and wireless parameters,
 * and raises WoWBatteryStateEvent only when the battery charger mode or status differs from the
 * last values seen. One instance, created on first use through Instance or Initialize, owns the
 * timer, which starts in the constructor. Each tick reads the battery and then the wireless
 * parameters, logs both, compares the battery values with OldBatteryArgs, and stores the new
 * values only after subscribers have run.
 */
using System;
using System.Runtime.CompilerServices;
using System.Timers;
using System.Threading;
using System.Windows.Threading;

namespace IxreRia.CommunicationsManager
{
    public class DeviceStateController
    {
        #region Private Fields

        private DispatcherTimer checkBatteryTimer;
        /// <summary>
        /// Backing delegate for WoWBatteryStateEvent; the synchronized add and remove accessors
        /// lock on this instance while subscribers change.
        /// </summary>
        private EventHandler<BatterStateEventArgs> _WoWBatteryStateEvent;
        private BatterStateEventArgs _oldBatteryArgs;
        /// <summary>
        /// Set for the length of a tick, so a tick that starts while an earlier one is still
        /// running returns without polling.
        /// </summary>
        private bool eventInProgress = false;

        #endregion

        #region Public Properties

        public BatterStateEventArgs OldBatteryArgs
        {
            get { return _oldBatteryArgs; }
        }

        #endregion

        public event EventHandler<BatterStateEventArgs> WoWBatteryStateEvent
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { _WoWBatteryStateEvent += value; }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { _WoWBatteryStateEvent -= value; }
        }

        #region Event Handlers


        private void OnBatteryTimerElapsed(object sender, ElapsedEventArgs e)
        {
        }

        #endregion

        #region Constructors

        /// <summary>
        /// DispatcherTimer binds to the dispatcher of the creating thread, so the first call to
        /// Initialize or Instance decides which thread runs the polling.
        /// </summary>
        protected DeviceStateController()
        {
            checkBatteryTimer = new DispatcherTimer();
            checkBatteryTimer.Interval = new TimeSpan(0, 0, 1);
            checkBatteryTimer.Tick += new EventHandler(checkBatteryTimer_Tick);

            // Seeded with Error and Power0, so the first successful read raises the event unless
            // it returns exactly those two values.
            _oldBatteryArgs = new BatterStateEventArgs(BateryChargerModeEnum.Error, BateryStatusEnum.Power0);
            checkBatteryTimer.Start();
        }

        void checkBatteryTimer_Tick(object sender, EventArgs e)
        {
            // No polling while the bus driver reports it is not ready; the in-progress flag is
            // left untouched.
            if ((!DriverCommunication.BusDriverWrapper.BusDriverInstance.BusDriverState))
            {
                return;
            }

            if (eventInProgress)
            {
                return;
            }

            eventInProgress = true;
            try
            {
                try
                {
                    uint chargerState = 0;
                    uint batteryStatus = 0;
                    DriverCommunication.BusDriverWrapper.BusDriverInstance.WoWWirelessGetBatteryParams(ref chargerState, ref batteryStatus);

                    // A 50 ms pause between the two driver queries, which blocks the timer's
                    // thread for that time.
                    Thread.Sleep(50);

                    Int32 iState = 0;
                    Int32 iStrength = 0;
                    DriverCommunication.BusDriverWrapper.BusDriverInstance.WoWWirelessGetWirelessParams(ref iState, ref iStrength);
                    Utilities.SystemOutput.WriteLine("Battery {0} {1}", chargerState, batteryStatus);
                    Utilities.SystemOutput.WriteLine("Wireless {0} {1}", iState, iStrength);

                    // The raw driver values are cast straight to the enums, so a number with no
                    // named member still produces an enum value.
                    BatterStateEventArgs newBatteryArgs = new BatterStateEventArgs((BateryChargerModeEnum)chargerState, (BateryStatusEnum)batteryStatus);

                    // An unchanged reading returns here; the finally block still clears the
                    // in-progress flag.
                    if (newBatteryArgs.Equals(_oldBatteryArgs))
                    {
                        return;
                    }

                    if (_WoWBatteryStateEvent != null) 
                    { 
                        _WoWBatteryStateEvent(this, newBatteryArgs); 
                    }

                    // Stored after the handlers run, so if one throws, the catch logs it and the
                    // next differing tick raises the same change again.
                    _oldBatteryArgs = newBatteryArgs;
                }
                catch (Exception)
                {
                    Utilities.LogWriter.LogSystem("Error updating battery status");
                }
            }
            finally
            {
                eventInProgress = false;
            }

        }

        #endregion

        #region Singleton Implementation

        /// <summary>
        /// Instance object
        /// </summary>
        static DeviceStateController instance = null;

        /// <summary>
        /// Singleton instance of the DeviceStateController
        /// </summary>
        public static DeviceStateController Instance
        {
            get
            {
                Initialize();

                return instance;
            }
        }

        /// <summary>
        /// Creates the instance on the first call only; later calls leave the existing instance and
        /// its timer in place.
        /// </summary>
        public static void Initialize()
        {
            if (instance == null)
            {
                instance = new DeviceStateController();
            }
        }

        #endregion

        #region Nested Types

        public class BatterStateEventArgs : EventArgs, IEquatable<BatterStateEventArgs>
        {
            BateryChargerModeEnum charggingMode;
            BateryStatusEnum batteryStatus;

            public BateryChargerModeEnum ChargingMode { get { return charggingMode; } }
            public BateryStatusEnum BatteryStatus { get { return batteryStatus; } }

            public BatterStateEventArgs(BateryChargerModeEnum charggingMode, BateryStatusEnum batteryStatus)
            {
                this.charggingMode = charggingMode;
                this.batteryStatus = batteryStatus;
            }

            #region IEquatable<BatterStateEventArgs> Members

            /// <summary>
            /// Both the status and the charging mode must match for two readings to count as the
            /// same.
            /// </summary>
            public bool Equals(BatterStateEventArgs other)
            {
                if (other.batteryStatus != batteryStatus) { return false; }
                if (other.charggingMode != charggingMode) { return false; }

                return true;
            }

            #endregion
        }

        #endregion
    }
}
