using System;

namespace IxreRia.Devices
{
    /// <summary>
    /// Settings of the GE60/GE70 colour keyboards. Their three lighting zones and colour modes
    /// are those of the GT70. Saved by binary serialization with the profile.
    /// </summary>
    [Serializable]
    public class MSIGEColorSettings : MSIGT70Settings
    {
    }
}
