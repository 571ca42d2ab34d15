using System;
using PluginAbstract;

namespace DorviVio.CommunicationsManager.ExtendedTrigger
{
    /// <summary>
    /// A voice command trigger: the words the speech engine must hear. Compared by reference, as
    /// the host keeps the same trigger object in its mapping.
    /// </summary>
    [Serializable]
    public class ZVoiceCommand : SSExtendedTrigger
    {
        private readonly string command;

        public string Command
        {
            get { return command; }
        }

        public ZVoiceCommand(string command, string name)
        {
            this.command = command;
        }
    }
}
