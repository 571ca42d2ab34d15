/*
 * A do-nothing editor: Load ignores its argument, Save returns null, the state always counts as
 * valid, and the change event stores subscribers but nothing here raises it.
 */
using System;
using ISSPlugin;

namespace WoWWirelessPlugin
{
    public class EmptyEditor : ISSEditor
    {
        public void Load(object trigger)
        {
        }

        public object Save()
        {
            return null;
        }

        private EventHandler _OnStateChange;
        public event EventHandler OnStateChange
        {
            add { _OnStateChange += value; }
            remove { _OnStateChange -= value; }
        }

        public bool IsValidSaveState()
        {
            return true;
        }
    }
}
