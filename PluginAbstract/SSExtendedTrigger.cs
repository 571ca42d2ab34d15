using System;

namespace PluginAbstract
{
    /// <summary>
    /// Base of the plug-ins' own triggers (mouse gestures, voice commands), which the host keeps
    /// as custom triggers of a profile.
    /// </summary>
    [Serializable]
    public abstract class SSExtendedTrigger
    {
    }
}
