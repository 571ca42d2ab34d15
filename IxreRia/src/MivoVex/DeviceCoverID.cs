using DriverCommunication;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxreRia.MivoVex
{
    //MWheel_Zbtn_dwheel/VID_1038&PID_1838/col02&REV_1

    /// <summary>
    /// Class storing the HID of device and the cover ID.
    /// </summary>
    public class DeviceCoverID : IComparable<DeviceCoverID>, IEquatable<DeviceCoverID>
    {
        private const string kid_string = "kid";

        /// <summary>
        /// This is the base device reported HID.
        /// </summary>
        readonly DeviceHID deviceID;

        /// <summary>
        /// This is the cover ID. 0 means no cover, otherwise it is supposed to be a number that varies 
        /// with the product EG: 259532416 or 078172416
        /// </summary>
        readonly int coverID;

        /// <summary>
        /// Returns the HID of the device.
        /// </summary>
        public DeviceHID DeviceID
        {
            get
            {
                return deviceID;
            }
        }

        /// <summary>
        /// Returns the cover ID, where 0 means no, positive numbers yes.
        /// </summary>
        public int CoverID
        {
            get
            {
                return coverID;
            }
        }

        /// <summary>
        /// Constructs an object from a string, eg: "Mouse/VID_1038&PID_1854&kid_0f7a6002&MI_02"
        /// </summary>
        /// <param name="hid">what to parse.</param>
        public DeviceCoverID(string hid) :
            this(DeviceHID.SplitString(hid))
        {

        }
        /// <summary>
        /// Constructs an object, from a dictionary with potential keys of "vid", "pid" and "kid".
        /// </summary>
        /// <param name="parsed"></param>
        public DeviceCoverID(Dictionary<string, string> parsed)
        {
            //Parse the DeviceHID using the base implementation
            deviceID = new DeviceHID(parsed);
            // Get the cover ID
            coverID = ExtractCoverID(parsed);
        }

        /// <summary>
        /// Extracts the cover ID from the dictionary.
        /// </summary>
        /// <param name="parsed"></param>
        /// <returns>0 if it doesn't exist, otherwise the number as int.</returns>
        private int ExtractCoverID(Dictionary<string, string> parsed)
        {
            // The key is matched exactly against lowercase "kid".
            if (parsed.ContainsKey(kid_string))
            {
                // it is here, so we need to convert our string to int
                return DeviceHID.HexStringToInt(parsed[kid_string]);
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Check if the object is a simple HID with 0 cover ID.
        /// </summary>
        public bool NoCover
        {
            get
            {
                // A kid of 0 is indistinguishable from no kid at all.
                return coverID == 0;
            }
        }

        /// <summary>
        /// Returns if the device uses covers or not (It has a color, but the base model is B.Strike L, for example).
        /// </summary>
        public bool UsesCover
        {
            get
            {
                return BusDriverWrapper.DeviceUsesCover(deviceID.Pid);
            }
        }


        /// <summary>
        /// Constructs an object.
        /// </summary>
        /// <param name="deviceID">The core device ID</param>
        /// <param name="coverID">The ID of the cover</param>
        public DeviceCoverID(DeviceHID deviceID, int coverID)
        {
            this.deviceID = deviceID;
            this.coverID = coverID;
        }

        /// <summary>
        /// Constructs an object from string components.
        /// EG:
        ///   DeviceCoverID cd = new DeviceCoverID("1038", "1858", "01234");
        /// </summary>
        /// <param name="vidStr">VID string, EG: "1038"</param>
        /// <param name="pidStr">PID string, EG: "1858"</param>
        /// <param name="kidStr">KID (cover ID) string, EG: "01234"</param>
        public DeviceCoverID(string vidStr, string pidStr, string kidStr)
        {
            int vidInt = DeviceHID.HexStringToInt(vidStr);
            int pidInt = DeviceHID.HexStringToInt(pidStr);
            int kidInt = DeviceHID.HexStringToInt(kidStr);

            deviceID = new DeviceHID(pidInt, vidInt);
            coverID = kidInt;
        }

        /// <summary>
        /// Creates a string used for HID matching.
        /// </summary>
        /// <returns>HID string.</returns>
        public string MakeHardwareSID()
        {
            if (NoCover)
            {
                return deviceID.MakeHardwareSID();
            }
            else
            {
                // Pads the hex cover ID to at least six digits, e.g. 0x1234 gives "001234" and the
                // result "<device SID>&KID_001234".
                string hexStr = DeviceHID.IntToHexString(coverID);

                while (hexStr.Length < 6)
                {
                    hexStr = "0" + hexStr;
                }

                return string.Format("{2}&{0}_{1}", kid_string.ToUpperInvariant(), hexStr, deviceID.MakeHardwareSID());
            }
        }

        /// <summary>
        /// Gets the hash code of the object.
        /// </summary>
        /// <returns>Hash of cover ID.</returns>
        public override int GetHashCode()
        {
            // Hashes only the cover ID; this stays consistent with Equals, since equal objects
            // share a cover ID, but devices with the same cover collide.
            return coverID.GetHashCode();
        }

        #region IComparable<DeviceCoverID> Members

        public int CompareTo(DeviceCoverID other)
        {
            // Device order is reversed (other compared to this) while cover order is ascending;
            // sorting depends on this mix.
            int result = other.DeviceID.CompareTo(DeviceID);

            if (result != 0)
            {
                return result;
            }

            return coverID.CompareTo(other.CoverID);
        }

        #endregion

        #region IEquatable<DeviceCoverID> Members

        public bool Equals(DeviceCoverID other)
        {
            // Throws on a null argument, because CompareTo dereferences it. Object.Equals is not
            // overridden, so non-generic equality stays reference-based.
            return CompareTo(other) == 0;
        }

        #endregion
    }
}
