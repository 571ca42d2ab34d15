/*
 * Holds joystick settings for a left and a right stick plus an SSE mode flag, as a serializable
 * object with public setters. The parameterless constructor fills in defaults, and the full
 * constructor copies every argument as given, checking no ranges. Setting SSEMode on an instance
 * sends nothing to the driver; only SetSSEModeDirectly does.
 */
using System;
using System.Windows;

namespace IxreRia.Devices
{
    [Serializable]
    public class FREESettings
    {
        /* Settings */
        public bool SSEMode { get; set; }
        /// <summary>
        /// Per-stick values mirror each other: every Left property has a Right counterpart of the
        /// same type.
        /// </summary>
        public int LeftJoystickType { get; set; }
        public bool LeftJoystickAutoCorners { get; set; }
        public int RightJoystickType { get; set; }
        public bool RightJoystickAutoCorners { get; set; }
        public int LeftDeadZone { get; set; }
        public double LeftSpeedMin { get; set; }
        public double LeftSpeedMax { get; set; }
        public bool LeftYInvert { get; set; }
        public int RightDeadZone { get; set; }
        public double RightSpeedMin { get; set; }
        public double RightSpeedMax { get; set; }
        public bool RightYInvert { get; set; }
        public int LeftAccelerationMode { get; set; }
        public int RightAccelerationMode { get; set; }


        /// <summary>
        /// Both sticks get the same defaults: dead zone 25, speeds 2.0 to 9.0, acceleration mode 1,
        /// auto corners on, Y not inverted. Only the joystick type differs, 2 on the left and 3 on
        /// the right.
        /// </summary>
        public FREESettings()
        {
            SSEMode = true;
            LeftJoystickType = 2;
            LeftJoystickAutoCorners = true;
            LeftAccelerationMode = 1;
            RightJoystickType = 3;
            RightJoystickAutoCorners = true;
            RightAccelerationMode = 1;
            LeftDeadZone = 25;
            LeftSpeedMin = 2.0;
            LeftSpeedMax = 9.0;
            LeftYInvert = false;
            RightDeadZone = 25;
            RightSpeedMin = 2.0;
            RightSpeedMax = 9.0;
            RightYInvert = false;
        }
        /// <summary>
        /// The speed parameters are int and are widened into the double properties, so a value such
        /// as 2 becomes 2.0 and fractional speeds can only be set afterwards through the
        /// properties.
        /// </summary>
        public FREESettings(bool sseMode, int leftJoystickType, bool leftJoystickAutoCorners,
            int leftDeadZone, int leftSpeedMin, int leftSpeedMax, bool leftYInvert, int leftAccelerationMode,
            int rightJoystickType, bool rightJoystickAutoCorners,
            int rightDeadZone, int rightSpeedMin, int rightSpeedMax, bool rightYInvert, int rightAccelerationMode)
        {
            SSEMode = sseMode;
            LeftJoystickType = leftJoystickType;
            LeftJoystickAutoCorners = leftJoystickAutoCorners;
            LeftAccelerationMode = leftAccelerationMode;
            RightJoystickType = rightJoystickType;
            RightJoystickAutoCorners = rightJoystickAutoCorners;
            RightAccelerationMode = rightAccelerationMode;
            LeftDeadZone = leftDeadZone;
            LeftSpeedMin = leftSpeedMin;
            LeftSpeedMax = leftSpeedMax;
            LeftYInvert = leftYInvert;
            RightDeadZone = rightDeadZone;
            RightSpeedMin = rightSpeedMin;
            RightSpeedMax = rightSpeedMax;
            RightYInvert = rightYInvert;
        }

        /// <summary>
        /// Skips every settings instance and forwards the flag straight to the shared bus driver
        /// instance, so the SSEMode property is left unchanged.
        /// </summary>
        public static void SetSSEModeDirectly(bool sseMode) => DriverCommunication.BusDriverWrapper.BusDriverInstance.FreeSetSSEMode(sseMode);
    }
}
