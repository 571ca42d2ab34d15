/*
 * Turns the driver wrapper's measurement callbacks into mouse-style events. Key callbacks become
 * MouseDown or MouseUp depending on the press flag. Movement callbacks are summed into a running
 * position that MouseMove reports. That position lives in this object's own fields and starts at
 * zero when the object is built. MouseEventExtArgs wraps a Windows Forms MouseEventArgs and adds a
 * settable Handled flag.
 */
using System;
using MousePlugin;
using System.Windows.Forms;

namespace Gma.UserActivityMonitor
{
    public class GlobalEventProvider
    {
        public event EventHandler<MousePlugin.Gma.UserActivityMonitor.ZMouseMoveEventArgs> MouseMove;

        public event EventHandler<MousePlugin.Gma.UserActivityMonitor.ZMouseButtonEventArgs> MouseDown;
        
        public event EventHandler<MousePlugin.Gma.UserActivityMonitor.ZMouseButtonEventArgs> MouseUp;

        private DriverWrapper _busDriver;

        private int _x;
        private int _y;

        public GlobalEventProvider(DriverWrapper busDriver)
        {
            _busDriver = busDriver;
            _busDriver.MeasureMouseMovement += new ISSPlugin.MesureMouseEventHandler(busDriver_MesureMouse);
            _busDriver.MeasureKey += new ISSPlugin.MesureKeyEventHandler(busDriver_MesureKey);
        }

        /// <summary>
        /// Each key report becomes a ZMouseButton built from the usage ID and then the usage page,
        /// so the button's identity depends on both values.
        /// </summary>
        void busDriver_MesureKey(uint ID, uint UsagePage, uint UsageID, bool IsPress, uint ClickTime)
        {            
            if (IsPress)
            {
                if (MouseDown != null)
                {
                    MouseDown(this, 
                        new MousePlugin.Gma.UserActivityMonitor.ZMouseButtonEventArgs(new ZMouseButton((int) UsageID, (int) UsagePage), IsPress));
                }
            }
            else
            {
                if (MouseUp != null)
                {
                    MouseUp(this, 
                        new MousePlugin.Gma.UserActivityMonitor.ZMouseButtonEventArgs(new ZMouseButton((int) UsageID, (int) UsagePage), IsPress));
                }
            }
        }

        void busDriver_MesureMouse(uint ID, int MoveX, int MoveY, int MoveW)
        {
            if (MouseMove != null)
            {
                // Deltas are summed only while MouseMove has a subscriber, so movement reported
                // with no listener never reaches the position. Example: moves (3, -2) then (1, 5)
                // on a fresh provider report (3, -2) and then (4, 3).
                _x += MoveX;
                _y += MoveY;
                MouseMove(this, new MousePlugin.Gma.UserActivityMonitor.ZMouseMoveEventArgs(_x, _y));
            }
        }

        internal void Dispose()
        {
            _busDriver = null;
        }
    }

    public class MouseEventExtArgs : MouseEventArgs
    {
        public MouseEventExtArgs(MouseButtons buttons, int clicks, int x, int y, int delta) : base(buttons, clicks, x, y, delta) { }

        /// <summary>
        /// Copies button, clicks, position and wheel delta from an existing event so that Handled
        /// can travel with them.
        /// </summary>
        internal MouseEventExtArgs(MouseEventArgs e) : base(e.Button, e.Clicks, e.X, e.Y, e.Delta) { }
        public bool Handled { get; set; }
    }
}
