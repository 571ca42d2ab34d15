/*
 * Trigger editor stub: it loads nothing, saves null and never reports a valid save state, though
 * it still keeps OnStateChange subscribers.
 */
using System;
using ISSPlugin;

namespace D3HeadsetPlugin.D3 {
    public class D3HeadsetEditor : ISSEditor {
        EventHandler onStateChange;

        public void Load(object trigger)
        {
        }

        public object Save()
        {
            return null;
        }

        public event EventHandler OnStateChange {
            add
            {
                // Subscription changes are serialized by locking on the instance.
                lock (this)
                {
                    onStateChange += value;
                }
            }
            remove
            {
                lock (this)
                {
                    onStateChange -= value;
                }

            }
        }

        public bool IsValidSaveState()
        {
            return false;
        }
    }
}
