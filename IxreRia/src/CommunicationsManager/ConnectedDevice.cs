using System;

namespace IxreRia.CommunicationsManager
{
    /// <summary>
    /// Equality and hashing both use only Handle, so two instances with the same handle but
    /// different hardware IDs count as the same device.
    /// </summary>
    public class ConnectedDevice : IEquatable<ConnectedDevice>
    {
        #region Nested Types

        public enum State
        {
            Unknown,
            Connected,
            Disconnected
        }

        #endregion

        readonly uint _handle;
        readonly string _hardwareID;

        #region Properties

        /// <summary>
        /// Handle to device
        /// </summary>
        public uint Handle 
        { 
            get { return _handle; } 
        }

        /// <summary>
        /// HID to device
        /// </summary>
        public string HardwareID 
        { 
            get { return _hardwareID; }
        }

        #endregion
        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="handle"></param>
        /// <param name="hardwareID"></param>
        public ConnectedDevice(uint handle, string hardwareID)
        {
            _handle = handle;
            _hardwareID = hardwareID;
        }

        #endregion

        /// <summary>
        /// Builds the driver-side identifier straight from the stored hardware ID string.
        /// </summary>
        public DriverCommunication.DeviceHID MakeDeviceIDWithoutCover()
        {
            return new DriverCommunication.DeviceHID(_hardwareID);
        }

        #region IEquatable implementation

        /// <summary>
        /// Checks the equality of this instance with some other for value equality.
        /// </summary>
        /// <param name="other">The value with which to check equality.</param>
        /// <returns>True if the values are equal; otherwise, false.</returns>
        public bool Equals(ConnectedDevice other)
        {
            // Throws on a null argument, since other is dereferenced without a check.
            return other.Handle == Handle;
        }

        /// <summary>
        /// Gets a hash code for this ConnectedDevice.
        /// </summary>
        /// <returns>A hash code for this ConnectedDevice.</returns>
        public override int GetHashCode()
        {
            // Kept in line with Equals, so dictionaries and sets key a device by handle alone.
            return Handle.GetHashCode();
        }

        #endregion

        #region Internal Methods

        /// <summary>
        /// Builds the scripting engine's identifier from the same hardware ID.
        /// </summary>
        internal IxreRia.MivoVex.DeviceCoverID MakeIDWithCoverFromSID()
        {
            return new MivoVex.DeviceCoverID(this.HardwareID);
        }

        #endregion
    }
}
