using System;

namespace IxreRia.BLManager
{
    /// <summary>
    /// The kind of the most important connected device of a family. The order is the rank:
    /// a higher value wins over a lower one.
    /// </summary>
    public enum ConnectedDevicePriorityEnum
    {
        None = 0,
        Headset = 1,
        Mouse = 2,
        Keyboard = 3
    }

    /// <summary>
    /// Device families that share a GUI skin.
    /// </summary>
    public enum DeviceFamilyEnum
    {
        DiabloIII,
        WoW
    }

    /// <summary>
    /// The GUI skins the engine can ask for.
    /// </summary>
    public enum SkinRequestEnum
    {
        SSE,
        D3,
        WoW
    }
}
