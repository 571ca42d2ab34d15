// Stand-in for the device driver layer: the driver's delegates, event arguments and enums.
using System;
using System.Collections.Generic;

namespace DriverCommunication
{
    /// <summary>
    /// The types that the driver's calls and events take.
    /// </summary>
    public partial class BusDriverWrapper
    {
        public delegate void RecordKeyEventHandler(uint ID, uint UsagePage, uint UsageID, bool IsPress);

        public delegate void ExternalActionEventHandler(uint EventCode);

        public delegate void NonIDDeviceStateChangeHandler(string sid, bool oldState, bool newState);

        public delegate void ExternalExitRequestHandler();

        public delegate void RequestRegionInputHandler(int deviceID);

        public delegate void LayerChangedHandler(DeviceHID id, uint layer);

        public delegate void KeyboardFailedHandler();

        public delegate void ZBoardKeysetHandler(uint ID, uint KeysetID, bool IsCoverInstalled);

        public delegate void BurnProgressHandler(uint percent, uint status);

        public class BusDriverStateEventArgs : EventArgs
        {
            private readonly bool newDriverState;

            public BusDriverStateEventArgs(bool newDriverState)
            {
                this.newDriverState = newDriverState;
            }

            public bool NewDriverState
            {
                get { return newDriverState; }
            }
        }

        public enum WirelessDeviceState
        {
            Detached,
            Attached
        }

        public class WirelessDeviceStateChangeArgs : EventArgs
        {
            private readonly uint deviceID;
            private readonly WirelessDeviceState newState;

            public WirelessDeviceStateChangeArgs(uint deviceID, WirelessDeviceState newState)
            {
                this.deviceID = deviceID;
                this.newState = newState;
            }

            /// <summary>
            /// The driver handle of the wireless base.
            /// </summary>
            public uint DeviceID
            {
                get { return deviceID; }
            }

            public WirelessDeviceState NewState
            {
                get { return newState; }
            }
        }

        public enum HeadsetTypeEnum
        {
            None,
            D3,
            SiberiaFrost
        }

        public class FatalD3MException : Exception
        {
            public FatalD3MException(string message)
                : base(message)
            {
            }
        }

        public class FatalD3HException : Exception
        {
            public FatalD3HException(string message)
                : base(message)
            {
            }
        }

        /// <summary>
        /// A keyset ROM file.
        /// </summary>
        public class RomFILE
        {
        }

        /// <summary>
        /// What one button of an on-board mouse profile does.
        /// </summary>
        public abstract class X2MappingAbstract
        {
            private readonly uint buttonIndex;
            private readonly uint function;

            protected X2MappingAbstract(uint buttonIndex, uint function)
            {
                this.buttonIndex = buttonIndex;
                this.function = function;
            }

            /// <summary>
            /// The button, 0-based.
            /// </summary>
            public uint ButtonIndex
            {
                get { return buttonIndex; }
            }

            /// <summary>
            /// What the button does: 0 a mouse click, 2 a key, 3 a macro, 255 nothing.
            /// </summary>
            public uint Function
            {
                get { return function; }
            }
        }

        /// <summary>
        /// A button that sends one key or click: Code is the key usage or the click bits.
        /// </summary>
        public class X2KeyButtonMapping : X2MappingAbstract
        {
            private readonly uint code;

            public X2KeyButtonMapping(uint buttonIndex, uint function, uint code, uint param1, uint param2, uint param3)
                : base(buttonIndex, function)
            {
                this.code = code;
            }

            public uint Code
            {
                get { return code; }
            }
        }

        /// <summary>
        /// A button that runs a macro on press and another on release (either may be null).
        /// </summary>
        public class X2MacroButtonMapping : X2MappingAbstract
        {
            private readonly X2Macro macroPress;
            private readonly X2Macro macroRelease;

            public X2MacroButtonMapping(X2Macro macroPress, X2Macro macroRelease, uint buttonIndex, uint function, uint param1, uint param2, uint param3, uint param4)
                : base(buttonIndex, function)
            {
                this.macroPress = macroPress;
                this.macroRelease = macroRelease;
            }

            public X2Macro MacroPress
            {
                get { return macroPress; }
            }

            public X2Macro MacroRelease
            {
                get { return macroRelease; }
            }
        }

        public class X2Macro
        {
            private readonly List<X2MacroEvent> events;

            public X2Macro(List<X2MacroEvent> events, uint buttonIndex, uint eventCount, uint param1, uint param2)
            {
                this.events = events;
            }

            public List<X2MacroEvent> Events
            {
                get { return events; }
            }
        }

        /// <summary>
        /// One event of a macro: EventType 1 is a key (Action is its usage), 0x10 a mouse click
        /// (Action holds the click bits); Make 0 is a press, 1 a release; Delay in milliseconds
        /// follows the event.
        /// </summary>
        public class X2MacroEvent
        {
            private readonly uint eventType;
            private readonly uint action;
            private readonly uint make;

            public X2MacroEvent(uint buttonIndex, uint eventIndex, uint eventType, uint action, uint make, uint delay)
            {
                this.eventType = eventType;
                this.action = action;
                this.make = make;
                Delay = delay;
            }

            public uint EventType
            {
                get { return eventType; }
            }

            public uint Action
            {
                get { return action; }
            }

            public uint Make
            {
                get { return make; }
            }

            public uint Delay { get; set; }
        }
    }
}
