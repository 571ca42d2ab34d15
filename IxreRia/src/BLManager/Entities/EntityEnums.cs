using System;

namespace IxreRia.BLManager.Entities
{
    /// <summary>
    /// Stored as an integer in the State columns. Default profiles come with the program and are
    /// replaced by database updates; User profiles are the user's own.
    /// </summary>
    public enum ProfileStateEnum
    {
        User = 0,
        Default = 1
    }

    /// <summary>
    /// Stored as an integer in the State column of the action tables, like ProfileStateEnum.
    /// </summary>
    public enum ActionStateEnum
    {
        User = 0,
        Default = 1
    }

    /// <summary>
    /// Stored by name in the FontWeight column of the action tables.
    /// </summary>
    public enum FontWeightEnum
    {
        Normal,
        Bold
    }

    /// <summary>
    /// What a hotspot of a device picture stands for, stored as an integer in
    /// DeviceHotspots.HotspotType. Joystick directions are drawn on their own layers.
    /// </summary>
    public enum HotspotTypeEnum
    {
        Regular = 0,
        LeftJoystickUp = 1,
        LeftJoystickLeft = 2,
        LeftJoystickDown = 3,
        LeftJoystickRight = 4,
        LeftJoystickUpperLeft = 5,
        LeftJoystickUpperRight = 6,
        LeftJoystickLowerLeft = 7,
        LeftJoystickLowerRight = 8,
        RightJoystickUp = 9,
        RightJoystickLeft = 10,
        RightJoystickDown = 11,
        RightJoystickRight = 12,
        RightJoystickUpperLeft = 13,
        RightJoystickUpperRight = 14,
        RightJoystickLowerLeft = 15,
        RightJoystickLowerRight = 16
    }

    /// <summary>
    /// A layer of the device picture, chosen by how a joystick is set to work.
    /// </summary>
    public enum HotspotLayerType
    {
        Regular,
        LeftJoystick4Direction,
        LeftJoystick8Direction,
        LeftJoystickMouseMovement,
        RightJoystick4Direction,
        RightJoystick8Direction,
        RightJoystickMouseMovement
    }

    /// <summary>
    /// The kind of a CustomDeviceData row, stored as an integer in its DataType column.
    /// </summary>
    public enum CustomDeviceDataTypeEnum
    {
        MLGSenseiBackgroundImage = 0,
        GW2MouseBackgroundImage = 1,
        CSGOMouseBackgroundImage = 2,
        DoTA2MouseBackgroundImage = 3
    }

    /// <summary>
    /// Stored as an integer in Devices.DeviceType.
    /// </summary>
    public enum DeviceType
    {
        Mouse = 0,
        Keyboard = 1,
        Headset = 2
    }
}
