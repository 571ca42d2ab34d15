using System;
using System.Collections.Generic;
using ISSPlugin;
using DriverCommunication;

namespace IxreRia.Devices
{
    /// <summary>
    /// GE60/GE70 single-colour keyboard lighting detector.
    /// </summary>
    public class MSIGEMonoDetector : ISSDetector
    {
        /// <summary>
        /// Creates the detector; CommunicationsManager calls it when a mapping is fed to the device.
        /// </summary>
        public static MSIGEMonoDetector CreateInstance()
        {
            return new MSIGEMonoDetector();
        }

        /// <summary>
        /// Initializes the current detector: each of the four layers goes to the keyboard as its
        /// mode followed by its brightness.
        /// </summary>
        /// <param name="isInGameMode">Whether or not to be in Game Mode (off = preview mode, on = active gameplay mode).</param>
        public void Initialize(Dictionary<Object, int> triggers2ActionIDs, OnStatisticsEvent onStatisticsCallback, OnActionEvent onActionCallback, object settings, Boolean isInGameMode)
        {
            // A null or wrong-typed settings object falls back to the defaults.
            MSIGEMonoSettings geSettings = settings as MSIGEMonoSettings;

            if (geSettings == null)
            {
                geSettings = new MSIGEMonoSettings();
            }

            Dictionary<UInt32, List<int>> geSettingsDict = new Dictionary<uint, List<int>>();

            for (uint i = 0; i < 4; ++i)
            {
                geSettingsDict.Add(i, new List<int>() { (int)geSettings.Layers[i].ColorMode, geSettings.Layers[i].Intensity });
            }

            BusDriverWrapper.BusDriverInstance.GEMonoSetParams(geSettingsDict);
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
