using System;

namespace MousePlugin.Gma.UserActivityMonitor
{
    /// <summary>
    /// Contains data about mouse button event.
    /// </summary>
    public class ZMouseButtonEventArgs : EventArgs
    {
        private readonly ZMouseButton _button;
        private readonly bool _press;

        /// <summary>
        /// Which mouse button was pressed.
        /// </summary>
        public ZMouseButton Button
        {
            get { return _button; }
        }

        /// <summary>
        /// True for a press, false for a release. The same type serves both MouseDown and MouseUp.
        /// </summary>
        public bool Press
        {
            get { return _press; }
        }

        public ZMouseButtonEventArgs(ZMouseButton button, bool press)
        {
            _button = button;
            _press = press;
        }
    }
}
