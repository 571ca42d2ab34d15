// Stand-in for the device driver layer: action lists, recorded and executed step by step, and key-table entries.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace DriverCommunication
{
    /// <summary>
    /// Action lists, the devices' key tables, layers and LEDs.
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
            AddStep(ActionStepKind.Press, executeWithNext, page, hid);
        }

        public void ActionListAddRelease(uint page, uint hid, bool executeWithNext)
        {
            AddStep(ActionStepKind.Release, executeWithNext, page, hid);
        }

        /// <summary>
        /// An event step: executing it raises OnExternalAction with the id.
        /// </summary>
        public void ActionListAddEvent(uint id, bool executeWithNext)
        {
            AddStep(ActionStepKind.Event, executeWithNext, id);
        }

        public void ActionListAddRepeat()
        {
            AddStep(ActionStepKind.Repeat, false);
        }

        public void ActionListAddSpecial(uint specialHidID, uint a, uint b)
        {
            AddStep(ActionStepKind.Special, false, specialHidID, a, b);
        }

        public void ActionListAddDelay(uint miliseconds)
        {
            AddStep(ActionStepKind.Delay, false, miliseconds);
        }

        /// <summary>
        /// A step that switches the LED numbered led on or off.
        /// </summary>
        public void ActionListAddLed(ulong led, bool state)
        {
            AddStep(ActionStepKind.Led, false, led, state);
        }

        /// <param name="axis">1 for X, 2 for Y.</param>
        public void ActionListAddMouseMovment(uint axis, double delta, bool executeWithNext)
        {
            AddStep(ActionStepKind.MouseMove, executeWithNext, axis, delta);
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

        private void AddStep(ActionStepKind kind, bool executeWithNext, params object[] values)
        {
            if (openActionList == null)
            {
                throw new InvalidOperationException("No action list is open");
            }
            openActionList.Add(new ActionStep(kind, executeWithNext, values));
        }

        #endregion

        #region Key tables

        /// <summary>
        /// Clears what a key does on a layer of a device, for its press or its release.
        /// </summary>
        public void ClearDeviceEntry(uint handle, uint layer, uint page, uint hid, bool isPress)
        {
            HeldDevice dev = Find(handle);
            if (dev != null)
            {
                dev.Entries.Remove(new EntryKey(layer, page, hid, isPress));
            }
        }

        /// <summary>
        /// The key runs an action list.
        /// </summary>
        public void SetDeviceEntry(uint handle, uint layer, uint page, uint hid, bool isPress, uint actionListID)
        {
            SetEntry(handle, layer, page, hid, isPress, DeviceEntry.Sequence(actionListID));
        }

        /// <summary>
        /// The key sends another key straight away.
        /// </summary>
        public void SetDeviceEntryDirect(uint handle, uint layer, uint page, uint hid, bool isPress, uint targetPage, uint targetHid, bool targetIsPress)
        {
            SetEntry(handle, layer, page, hid, isPress, DeviceEntry.Direct(targetPage, targetHid, targetIsPress));
        }

        /// <summary>
        /// The key switches the device to another layer and, if changeLeds, sets the LEDs whose
        /// bits are in ledsOn and clears those in ledsOff.
        /// </summary>
        public void SetLayerChangeKey(uint handle, uint layer, uint page, uint hid, bool isPress, uint layerTo, bool changeLeds, uint ledsOn, uint ledsOff)
        {
            SetEntry(handle, layer, page, hid, isPress, DeviceEntry.LayerChange(layerTo, changeLeds, ledsOn, ledsOff));
        }

        /// <summary>
        /// The key does what the key firstHid does on the same layer (press and release).
        /// </summary>
        public void SetKeyLink(uint handle, uint layer, uint page, uint hid, uint firstHid)
        {
            SetEntry(handle, layer, page, hid, true, DeviceEntry.Link(firstHid));
            SetEntry(handle, layer, page, hid, false, DeviceEntry.Link(firstHid));
        }

        private void SetEntry(uint handle, uint layer, uint page, uint hid, bool isPress, DeviceEntry entry)
        {
            HeldDevice dev = Find(handle);
            if (dev != null)
            {
                dev.Entries[new EntryKey(layer, page, hid, isPress)] = entry;
            }
        }

        /// <summary>
        /// Does what the key's entry on the device's current layer says.
        /// </summary>
        private void RunDeviceEntry(HeldDevice dev, uint page, uint hid, bool isPress)
        {
            DeviceEntry entry;
            if (!dev.Entries.TryGetValue(new EntryKey(dev.Layer, page, hid, isPress), out entry))
            {
                return;
            }
            if (entry.Kind == DeviceEntryKind.Link
                && !dev.Entries.TryGetValue(new EntryKey(dev.Layer, page, entry.First, isPress), out entry))
            {
                return;
            }
            switch (entry.Kind)
            {
                case DeviceEntryKind.Sequence:
                    ActionListExecute(entry.First);
                    break;
                case DeviceEntryKind.Direct:
                    executedSteps.Add(new ActionStep(entry.Flag ? ActionStepKind.Press : ActionStepKind.Release, false, new object[] { entry.First, entry.Second }).ToString());
                    break;
                case DeviceEntryKind.LayerChange:
                    if (entry.Flag)
                    {
                        ChangeLeds(dev, entry.Second, entry.Third);
                    }
                    if (dev.Layer != entry.First)
                    {
                        dev.Layer = entry.First;
                        if (LayerChanged != null)
                        {
                            LayerChanged(dev.ID, dev.Layer);
                        }
                    }
                    break;
            }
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
            public ActionStep(ActionStepKind kind, bool executeWithNext, object[] values)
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

        private struct EntryKey : IEquatable<EntryKey>
        {
            private readonly uint layer;
            private readonly uint page;
            private readonly uint hid;
            private readonly bool isPress;

            public EntryKey(uint layer, uint page, uint hid, bool isPress)
            {
                this.layer = layer;
                this.page = page;
                this.hid = hid;
                this.isPress = isPress;
            }

            public bool Equals(EntryKey other)
            {
                return layer == other.layer && page == other.page && hid == other.hid && isPress == other.isPress;
            }

            public override bool Equals(object obj)
            {
                return obj is EntryKey && Equals((EntryKey)obj);
            }

            public override int GetHashCode()
            {
                return (int)((layer << 24) ^ (page << 16) ^ hid) ^ (isPress ? 1 : 0);
            }
        }

        private enum DeviceEntryKind
        {
            Sequence,
            Direct,
            LayerChange,
            Link
        }

        /// <summary>
        /// One key table entry. First holds the action list id, the target page, the new layer or
        /// the linked key; Second and Third the target key or the LED bits; Flag the target's
        /// press or whether LEDs change.
        /// </summary>
        private class DeviceEntry
        {
            public DeviceEntryKind Kind;
            public uint First;
            public uint Second;
            public uint Third;
            public bool Flag;

            public static DeviceEntry Sequence(uint actionListID)
            {
                return new DeviceEntry { Kind = DeviceEntryKind.Sequence, First = actionListID };
            }

            public static DeviceEntry Direct(uint page, uint hid, bool isPress)
            {
                return new DeviceEntry { Kind = DeviceEntryKind.Direct, First = page, Second = hid, Flag = isPress };
            }

            public static DeviceEntry LayerChange(uint layerTo, bool changeLeds, uint ledsOn, uint ledsOff)
            {
                return new DeviceEntry { Kind = DeviceEntryKind.LayerChange, First = layerTo, Flag = changeLeds, Second = ledsOn, Third = ledsOff };
            }

            public static DeviceEntry Link(uint firstHid)
            {
                return new DeviceEntry { Kind = DeviceEntryKind.Link, First = firstHid };
            }

        }
        #endregion
    }
}
