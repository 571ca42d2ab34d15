using System;

namespace PluginAbstract
{
    /// <summary>
    /// Base of the plug-ins' device settings, which the host stores with the profile.
    /// </summary>
    [Serializable]
    public class PluginSettings
    {
    }
}
