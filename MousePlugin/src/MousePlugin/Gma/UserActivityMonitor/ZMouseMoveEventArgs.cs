/*
 * Immutable event data holding an X and Y position, which GlobalEventProvider fills with the
 * running sum of driver movement deltas.
 */
using System;

namespace MousePlugin.Gma.UserActivityMonitor
{
    public class ZMouseMoveEventArgs : EventArgs
    {
        private readonly int _x;
        private readonly int _y;

        public int X
        {
            get { return _x; }
        }

        public int Y
        {
            get { return _y; }
        }

        public ZMouseMoveEventArgs(int x, int y)
        {
            _x = x;
            _y = y;            
        }
    }
}
