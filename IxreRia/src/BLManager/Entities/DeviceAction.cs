using System;

namespace IxreRia.BLManager.Entities
{
    /// <summary>
    /// A predefined action of a device, stored in DeviceActions under its DeviceID.
    /// </summary>
    public class DeviceAction : Action
    {
        public DeviceAction()
        {
            // Selects the DeviceActions table and the DeviceID column used by Save.
            TBLNAME = "Device";
        }
    }
}
