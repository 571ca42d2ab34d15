namespace IxreRia.Devices
{
    /// <summary>
    /// Guild Wars 2 keyboard detector: the Apex raw keyboard's, fed GW2KBSettings.
    /// </summary>
    public class GW2KBDetector : ApexRawDetector
    {
        /// <summary>
        /// Creates the detector; CommunicationsManager calls it when a mapping is fed to the device.
        /// </summary>
        public static new GW2KBDetector CreateInstance()
        {
            return new GW2KBDetector();
        }
    }
}
