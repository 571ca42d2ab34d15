using System;

namespace IxreRia.Devices
{
    /// <summary>
    /// Guild Wars 2 keyboard settings holder: the Apex raw keyboard's illumination intensity and
    /// polling rate, stored with the profile.
    /// </summary>
    [Serializable]
    public class GW2KBSettings : ApexRawSettings
    {
    }
}
