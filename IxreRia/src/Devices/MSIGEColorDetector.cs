namespace IxreRia.Devices
{
    /// <summary>
    /// GE60/GE70 colour keyboard lighting detector: the GT70's, fed MSIGEColorSettings.
    /// </summary>
    public class MSIGEColorDetector : MSIGT70Detector
    {
        /// <summary>
        /// Creates the detector; CommunicationsManager calls it when a mapping is fed to the device.
        /// </summary>
        public static new MSIGEColorDetector CreateInstance()
        {
            return new MSIGEColorDetector();
        }
    }
}
