using System;
using System.Collections.Generic;
using ISSPlugin;
using DriverCommunication;

namespace IxreRia.Devices
{
    /// <summary>
    /// FREE gamepad detector: sends the joystick settings of the profile to the gamepad.
    /// </summary>
    public class FreeDetector : ISSDetector
    {
        /// <summary>
        /// Creates the detector; CommunicationsManager calls it when a mapping is fed to the device.
        /// </summary>
        public static FreeDetector CreateInstance()
        {
            return new FreeDetector();
        }

        /// <summary>
        /// Initializes the current detector.
        /// </summary>
        /// <param name="isInGameMode">Whether or not to be in Game Mode (off = preview mode, on = active gameplay mode).</param>
        public void Initialize(Dictionary<Object, int> triggers2ActionIDs, OnStatisticsEvent onStatisticsCallback, OnActionEvent onActionCallback, object settings, Boolean isInGameMode)
        {
            // A null or wrong-typed settings object falls back to the defaults.
            FREESettings freeSettings = settings as FREESettings;

            if (freeSettings == null)
            {
                freeSettings = new FREESettings();
            }

            // The values go in the order of the FREESettings constructor: the mode, then the left
            // stick, then the right stick.
            BusDriverWrapper.BusDriverInstance.FreeSetParams(freeSettings.SSEMode,
                freeSettings.LeftJoystickType, freeSettings.LeftJoystickAutoCorners,
                freeSettings.LeftDeadZone, freeSettings.LeftSpeedMin, freeSettings.LeftSpeedMax,
                freeSettings.LeftYInvert, freeSettings.LeftAccelerationMode,
                freeSettings.RightJoystickType, freeSettings.RightJoystickAutoCorners,
                freeSettings.RightDeadZone, freeSettings.RightSpeedMin, freeSettings.RightSpeedMax,
                freeSettings.RightYInvert, freeSettings.RightAccelerationMode);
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
