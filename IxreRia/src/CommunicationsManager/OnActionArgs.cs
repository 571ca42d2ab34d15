/*
 * Event arguments for one fired action: the action number, the object that triggered it and the id
 * string of the hardware device it came from, all set once in the constructor and read-only
 * afterwards.
 */
using System;

namespace CommunicationsManager
{
    public class OnActionArgs : EventArgs
    {
        private readonly object _trigger;
        private readonly int _action;
        private readonly string _hardwareDeviceId;

        /// <summary>
        /// Event trigger
        /// </summary>
        public object Trigger
        {
            get { return _trigger; }
        }

        /// <summary>
        /// Action assigned by game
        /// </summary>
        public int Action
        {
            get { return _action; }
        }

        public string HardwareDeviceId
        {
            get { return _hardwareDeviceId; }
        }

        /// <summary>
        /// Note the parameter order: action first, then trigger, then device id.
        /// </summary>
        public OnActionArgs(int action, object trigger, string hardwareDeviceId)
        {
            _action = action;
            _trigger = trigger;
            _hardwareDeviceId = hardwareDeviceId;
        }
    }
}
