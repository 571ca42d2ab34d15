// Stand-in for the device driver layer: action lists, recorded and executed step by step, and the key-table calls, recorded in LastParams.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace DriverCommunication
{
    /// <summary>
    /// Action lists, the devices' key-table calls, layers and LEDs.
    /// </summary>
    public partial class BusDriverWrapper
    {
        private readonly Dictionary<uint, List<ActionStep>> actionLists = new Dictionary<uint, List<ActionStep>>();
        private List<ActionStep> openActionList;
        private uint nextActionListID = 1;

        #region Action lists

        /// <summary>
        /// Opens a new action list; the Add calls append to it until ActionListClose.
        /// </summary>
        public void ActionListCreate()
        {
            openActionList = new List<ActionStep>();
        }

        public void ActionListAddPress(uint page, uint hid, bool executeWithNext)
        {
            AddStep(ActionStepKind.Press, page, hid);
        }

        public void ActionListAddRelease(uint page, uint hid, bool executeWithNext)
        {
            AddStep(ActionStepKind.Release, page, hid);
        }

        /// <summary>
        /// An event step: executing it raises OnExternalAction with the id.
        /// </summary>
        public void ActionListAddEvent(uint id, bool executeWithNext)
        {
            AddStep(ActionStepKind.Event, id);
        }

        public void ActionListAddRepeat()
        {
            AddStep(ActionStepKind.Repeat);
        }

        public void ActionListAddSpecial(uint specialHidID, uint a, uint b)
        {
            AddStep(ActionStepKind.Special, specialHidID, a, b);
        }

        public void ActionListAddDelay(uint miliseconds)
        {
            AddStep(ActionStepKind.Delay, miliseconds);
        }

        /// <summary>
        /// A step that switches the LED numbered led on or off.
        /// </summary>
        public void ActionListAddLed(ulong led, bool state)
        {
            AddStep(ActionStepKind.Led, led, state);
        }

        /// <param name="axis">1 for X, 2 for Y.</param>
        public void ActionListAddMouseMovment(uint axis, double delta, bool executeWithNext)
        {
            AddStep(ActionStepKind.MouseMove, axis, delta);
        }

        /// <summary>
        /// Closes the open list and keeps it under a new id (from 1 upward until ActionListReset).
        /// </summary>
        public uint ActionListClose()
        {
            if (openActionList == null)
            {
                throw new InvalidOperationException("No action list is open");
            }
            uint id = nextActionListID++;
            actionLists.Add(id, openActionList);
            openActionList = null;
            return id;
        }

        /// <summary>
        /// Carries out a list: each step is added to ExecutedSteps in order, as "Press 7:4",
        /// "Release 7:4", "Event 12", "Repeat", "Special 1:2:3", "Delay 50", "MouseMove 1:-5" or
        /// "Led 3:True"; an event step also raises OnExternalAction with its id. An unknown id does
        /// nothing.
        /// </summary>
        public void ActionListExecute(uint id)
        {
            List<ActionStep> steps;
            if (!actionLists.TryGetValue(id, out steps))
            {
                return;
            }
            foreach (ActionStep step in steps)
            {
                executedSteps.Add(step.ToString());
                if (step.Kind == ActionStepKind.Event && OnExternalAction != null)
                {
                    OnExternalAction(Convert.ToUInt32(step.Values[0], CultureInfo.InvariantCulture));
                }
            }
        }

        /// <summary>
        /// Drops every action list; ids start again from 1.
        /// </summary>
        public void ActionListReset()
        {
            actionLists.Clear();
            openActionList = null;
            nextActionListID = 1;
        }

        private void AddStep(ActionStepKind kind, params object[] values)
        {
            if (openActionList == null)
            {
                throw new InvalidOperationException("No action list is open");
            }
            openActionList.Add(new ActionStep(kind, values));
        }

        #endregion

        #region Key tables

        /// <summary>
        /// Clears what a key does on a layer of a device, for its press or its release.
        /// </summary>
        public void ClearDeviceEntry(uint handle, uint layer, uint page, uint hid, bool isPress)
        {
            Remember("ClearDeviceEntry", handle, layer, page, hid, isPress);
        }

        /// <summary>
        /// The key runs an action list.
        /// </summary>
        public void SetDeviceEntry(uint handle, uint layer, uint page, uint hid, bool isPress, uint actionListID)
        {
            Remember("SetDeviceEntry", handle, layer, page, hid, isPress, actionListID);
        }

        /// <summary>
        /// The key sends another key straight away.
        /// </summary>
        public void SetDeviceEntryDirect(uint handle, uint layer, uint page, uint hid, bool isPress, uint targetPage, uint targetHid, bool targetIsPress)
        {
            Remember("SetDeviceEntryDirect", handle, layer, page, hid, isPress, targetPage, targetHid, targetIsPress);
        }

        /// <summary>
        /// The key switches the device to another layer and, if changeLeds, sets the LEDs whose
        /// bits are in ledsOn and clears those in ledsOff.
        /// </summary>
        public void SetLayerChangeKey(uint handle, uint layer, uint page, uint hid, bool isPress, uint layerTo, bool changeLeds, uint ledsOn, uint ledsOff)
        {
            Remember("SetLayerChangeKey", handle, layer, page, hid, isPress, layerTo, changeLeds, ledsOn, ledsOff);
        }

        /// <summary>
        /// The key does what the key firstHid does on the same layer (press and release).
        /// </summary>
        public void SetKeyLink(uint handle, uint layer, uint page, uint hid, uint firstHid)
        {
            Remember("SetKeyLink", handle, layer, page, hid, firstHid);
        }

        #endregion

        #region Layers and LEDs

        public uint GetCurrentLayer(uint handle)
        {
            HeldDevice dev = Find(handle);
            return dev == null ? 0 : dev.Layer;
        }

        /// <summary>
        /// Switches the device's layer and sets the LEDs whose bits are in ledsOn, clearing those
        /// in ledsOff.
        /// </summary>
        public void SetLayerAndLed(uint handle, uint layer, uint ledsOn, uint ledsOff)
        {
            HeldDevice dev = Find(handle);
            if (dev != null)
            {
                dev.Layer = layer;
                ChangeLeds(dev, ledsOn, ledsOff);
            }
        }

        public void SetLedState(uint handle, uint ledNr, bool state)
        {
            HeldDevice dev = Find(handle);
            if (dev != null && ledNr < 32)
            {
                ChangeLeds(dev, state ? 1u << (int)ledNr : 0, state ? 0 : 1u << (int)ledNr);
            }
        }

        public bool GetLedState(uint handle, int ledNr)
        {
            HeldDevice dev = Find(handle);
            return dev != null && ledNr >= 0 && ledNr < 32 && (dev.Leds & (1u << ledNr)) != 0;
        }

        public uint GetCurrentApexLayer()
        {
            return LayerOfFirst(zApexPID);
        }

        public uint GetCurrentGT70Layer()
        {
            return LayerOfFirst(zMSIGT70, zMSIGT60);
        }

        public uint GetCurrentGEColorLayer()
        {
            return LayerOfFirst(zMSIGE60C, zMSIGE70C);
        }

        public uint GetCurrentMSIGSLayer()
        {
            return LayerOfFirst(zMSIGS70, zMSIGS60);
        }

        public uint GetCurrentMSIGT72Layer()
        {
            return LayerOfFirst(zMSIGT72);
        }

        private uint LayerOfFirst(params DeviceHID[] ids)
        {
            HeldDevice dev = FindFirst(ids);
            return dev == null ? 0 : dev.Layer;
        }

        private static void ChangeLeds(HeldDevice dev, uint ledsOn, uint ledsOff)
        {
            dev.Leds = (dev.Leds | ledsOn) & ~ledsOff;
        }

        #endregion

        #region Stored forms

        private enum ActionStepKind
        {
            Press,
            Release,
            Event,
            Repeat,
            Special,
            Delay,
            MouseMove,
            Led
        }

        private class ActionStep
        {
            public ActionStep(ActionStepKind kind, object[] values)
            {
                Kind = kind;
                Values = values;
            }

            public ActionStepKind Kind { get; private set; }
            public object[] Values { get; private set; }

            public override string ToString()
            {
                if (Values.Length == 0)
                {
                    return Kind.ToString();
                }
                var parts = new string[Values.Length];
                for (int i = 0; i < Values.Length; i++)
                {
                    parts[i] = Convert.ToString(Values[i], CultureInfo.InvariantCulture);
                }
                return Kind + " " + string.Join(":", parts);
            }
        }

        #endregion
    }
}
