/*
 * Event arguments for a device state change, naming the device by string and holding the states
 * before and after as ConnectedDevice.State values fixed at construction.
 */
using System;

namespace IxreRia.CommunicationsManager
{
    public class OnDeviceStateChangeEventArgs : EventArgs
    {
        private readonly string _relatedDevice;
        private readonly ConnectedDevice.State _oldState;
        private readonly ConnectedDevice.State _newState;

        public string RelatedDevice
        {
            get { return _relatedDevice; }
        }

        public ConnectedDevice.State OldState
        {
            get { return _oldState; }
        }

        public ConnectedDevice.State NewState
        {
            get { return _newState; }
        }

        /// <summary>
        /// Arguments go old state, then new state; swapping them reverses the reported transition.
        /// </summary>
        public OnDeviceStateChangeEventArgs(string relatedDevice, ConnectedDevice.State oldState, ConnectedDevice.State newState)
        {
            _relatedDevice = relatedDevice;
            _oldState = oldState;
            _newState = newState;
        }
    }
}
