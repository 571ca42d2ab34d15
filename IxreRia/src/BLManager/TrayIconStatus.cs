using System;

namespace IxreRia.BLManager
{
    /// <summary>
    /// The state the tray icon shows. BLManager sends NoChange, Ok, NoDevices and UnknownDevices;
    /// the tray window reads the same values under the names enable, invalidMouse and disabled.
    /// NoChange, the default value, only changes the tooltip.
    /// </summary>
    public enum TrayIconStatus
    {
        NoChange = 0,

        /// <summary>
        /// Known devices are connected.
        /// </summary>
        Ok = 1,
        enable = Ok,

        /// <summary>
        /// A device with no entry in the database is connected.
        /// </summary>
        UnknownDevices = 2,
        invalidMouse = UnknownDevices,

        /// <summary>
        /// Shown like an unknown device; BLManager does not send it.
        /// </summary>
        invalidKeyboard = 3,

        /// <summary>
        /// No device is connected.
        /// </summary>
        NoDevices = 4,
        disabled = NoDevices
    }
}
