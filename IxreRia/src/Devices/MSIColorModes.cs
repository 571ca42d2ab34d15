using System;

namespace IxreRia.Devices
{
    /// <summary>
    /// Lighting modes of the GT70/GT60 keyboards. The number is what the driver receives.
    /// </summary>
    public enum MSIGT70ColorModeEnum
    {
        MsiLedNormal = 1,
        MsiLedBreathing = 2,
        MsiLedWave = 3,
        MsiLedDualColor = 4,
        MsiLedGaming = 5
    }

    /// <summary>
    /// Lighting modes of the GS70/GS60 keyboards. The number is what the driver receives.
    /// </summary>
    public enum MSIGSColorModeEnum
    {
        MsiLedNormal = 1,
        MsiLedBreathing = 2,
        MsiLedWave = 3,
        MsiLedDualColor = 4,
        MsiLedGaming = 5
    }

    /// <summary>
    /// Lighting modes of the GT72 keyboard: the modes of its four layers, then the modes of its
    /// sleep layer. The number is what the driver receives.
    /// </summary>
    public enum MSIGT72ColorModeEnum
    {
        MsiLedNormal = 1,
        MsiLedBreathing = 2,
        MsiLedWave = 3,
        MsiLedDualColor = 4,
        MsiLedGaming = 5,
        MsiLedSleepOff = 6,
        MsiLedSleepBreathing = 7,
        MsiLedSleepWave = 8,
        MsiLedSleepDualColor = 9
    }
}
