// Stand-in for the device driver layer: the ids and contents of the boards' function keys.
using System;
using System.Collections.Generic;
using DriverCommunication.ActionMemmory;

namespace DriverCommunication
{
    /// <summary>
    /// A recorded key as the engine passes it on: the driver's record event plus the key's name.
    /// </summary>
    public delegate void RecordKeyWithNameEventHandler(uint ID, uint UsagePage, uint UsageID, bool IsPress, string genericName);

    /// <summary>
    /// A function key of one connected board: key position, layer and the board's driver handle.
    /// </summary>
    public class SSShiftDeviceFunctionKeyID
    {
        private readonly int keyNr;
        private readonly int layerNr;
        private readonly uint deviceHandle;

        public SSShiftDeviceFunctionKeyID(int keyNr, int layerNr, uint deviceHandle)
        {
            this.keyNr = keyNr;
            this.layerNr = layerNr;
            this.deviceHandle = deviceHandle;
        }

        public int KeyNr
        {
            get { return keyNr; }
        }

        public int LayerNr
        {
            get { return layerNr; }
        }

        public uint DeviceHandle
        {
            get { return deviceHandle; }
        }
    }

    /// <summary>
    /// A function key position and layer with the id of the macro written to it. Equal values are
    /// equal keys, so it can key a dictionary.
    /// </summary>
    public class SSShiftFunctionKeyIDWithGuid : IEquatable<SSShiftFunctionKeyIDWithGuid>
    {
        private readonly int keyNr;
        private readonly int layerNr;
        private readonly Guid guid;

        public SSShiftFunctionKeyIDWithGuid(int keyNr, int layerNr, Guid guid)
        {
            this.keyNr = keyNr;
            this.layerNr = layerNr;
            this.guid = guid;
        }

        public int KeyNr
        {
            get { return keyNr; }
        }

        public int LayerNr
        {
            get { return layerNr; }
        }

        public Guid Guid
        {
            get { return guid; }
        }

        public bool Equals(SSShiftFunctionKeyIDWithGuid other)
        {
            return other != null && other.keyNr == keyNr && other.layerNr == layerNr && other.guid == guid;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as SSShiftFunctionKeyIDWithGuid);
        }

        public override int GetHashCode()
        {
            return guid.GetHashCode() ^ (keyNr << 8) ^ layerNr;
        }
    }

    /// <summary>
    /// A function key as read from a board: its macro.
    /// </summary>
    public class SSShiftFunctionKey
    {
        private readonly List<FunctionKeyAction> macro;

        public SSShiftFunctionKey(List<FunctionKeyAction> macro)
        {
            this.macro = macro;
        }

        public List<FunctionKeyAction> Macro
        {
            get { return macro; }
        }
    }

    /// <summary>
    /// The function keys read from the connected boards.
    /// </summary>
    public class SSShiftFunctionKeys : List<SSShiftFunctionKey>
    {
    }
}

namespace DriverCommunication.ActionMemmory
{
    /// <summary>
    /// One step of a macro stored on a board: a key or a delay.
    /// </summary>
    public abstract class FunctionKeyAction
    {
    }

    public class Key : FunctionKeyAction
    {
        private readonly bool isPress;
        private readonly ushort keyNr;

        public Key(bool isPress, ushort keyNr)
        {
            this.isPress = isPress;
            this.keyNr = keyNr;
        }

        public bool IsPress
        {
            get { return isPress; }
        }

        public ushort KeyNr
        {
            get { return keyNr; }
        }
    }

    public class Delay : FunctionKeyAction
    {
        private readonly ushort lenght;

        /// <summary>
        /// A pause in milliseconds.
        /// </summary>
        public Delay(ushort lenght)
        {
            this.lenght = lenght;
        }

        public ushort Lenght
        {
            get { return lenght; }
        }
    }
}
