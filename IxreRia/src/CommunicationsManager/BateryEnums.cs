using System;

namespace IxreRia.CommunicationsManager
{
    /// <summary>
    /// The battery charge the wireless mouse reports, in percent.
    /// </summary>
    public enum BateryStatusEnum
    {
        Power0 = 0,
        Power100 = 100
    }

    /// <summary>
    /// The charging state the wireless mouse reports.
    /// </summary>
    public enum BateryChargerModeEnum
    {
        ChargerOff = 0,
        Error = 255
    }
}
