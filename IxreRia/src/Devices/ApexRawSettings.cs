/*
 * Carries the Apex raw keyboard's illumination intensity and polling rate, which ApexRawDetector
 * hands to the bus driver; the parameterless constructor supplies 8 and 3, used whenever the
 * detector gets no settings of this type.
 */
using System;

namespace IxreRia.Devices
{
    /// <summary>
    /// Apex raw keyboard settings holder.
    /// </summary>
    [Serializable]
    public class ApexRawSettings
    {
        public Int32 IlluminationIntensity
        {
            get;
            set;
        }

        public Int32 PollingRate
        {
            get;
            set;
        }

        /// <summary>
        /// Excluded from serialization, so a deserialized copy has Region 0.
        /// </summary>
        [NonSerialized]
        public Byte Region = 0;

        public ApexRawSettings()
        {
            IlluminationIntensity = 8;
            PollingRate = 3;
        }

        public ApexRawSettings(Int32 illuminationIntensity, Int32 pollingRate, Byte region)
        {
            IlluminationIntensity = illuminationIntensity;
            PollingRate = pollingRate;
            Region = region;
        }
    }
}
