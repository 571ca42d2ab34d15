using System;
using System.Collections.Generic;
using ISSPlugin;
using DriverCommunication;

namespace IxreRia.Devices
{
    /// <summary>
    /// Apex raw keyboard detector.
    /// </summary>
    public class ApexRawDetector : ISSDetector
    {
        /// <summary>
        /// Static class initializer. This is used by the SSEngine to instantiate an instance of the custom detector.
        /// </summary>
        public static ApexRawDetector CreateInstance()
        {
            return new ApexRawDetector();
        }

        /// <summary>
        /// Initializes the current detector.
        /// </summary>
        /// <param name="isInGameMode">Whether or not to be in Game Mode (off = preview mode, on = active gameplay mode).</param>
        public void Initialize(Dictionary<Object, int> triggers2ActionIDs, OnStatisticsEvent onStatisticsCallback, OnActionEvent onActionCallback, object settings, Boolean isInGameMode)
        {
            // A null or wrong-typed settings object falls back to the defaults, so the driver
            // always gets a value pair.
            ApexRawSettings apexRawSettings = settings as ApexRawSettings;

            if (apexRawSettings == null)
            {
                apexRawSettings = new ApexRawSettings();
            }
            
            // Only intensity and polling rate go to the driver; Region is not sent.
            BusDriverWrapper.BusDriverInstance.ApexRawSetParams(apexRawSettings.IlluminationIntensity, apexRawSettings.PollingRate);
        }

        /// <summary>
        /// Notifies the detector to be in statistics mode or not.
        /// </summary>
        public void SetStatisticsMode(Boolean mode)
        {
        }

        /// <summary>
        /// Disposes the internal resources of the detector.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
