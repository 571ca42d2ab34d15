// Stand-in for the device driver layer: a device's hardware id, parsed from and made into its string form.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace DriverCommunication
{
    /// <summary>
    /// The vendor and product id of a device, read from a hardware id such as
    /// "USB\VID_1038&amp;PID_1361&amp;MI_00", "VID_1038&amp;PID_1100&amp;KID_001234" or "ACPI\PNP0309", and
    /// written back as "VID_1038&amp;PID_1361". Two ids are equal when vendor and product match; the
    /// interface, cover and revision parts are not part of the id.
    /// </summary>
    public class DeviceHID : IComparable<DeviceHID>, IEquatable<DeviceHID>
    {
        private const string VidKey = "vid";
        private const string PidKey = "pid";
        private const string AcpiPrefix = "ACPI";

        /// <summary>
        /// ACPI keyboards carry no vendor part; they are given this vendor, as the plug-ins do.
        /// </summary>
        private const string AcpiVid = "1038";

        private static readonly char[] Separators = { '\\', '/', '&' };

        private readonly int pid;
        private readonly int vid;

        /// <summary>
        /// Parses a hardware id. A missing or unreadable vendor or product part reads as 0.
        /// </summary>
        public DeviceHID(string hwId)
            : this(SplitString(hwId))
        {
        }

        /// <summary>
        /// Builds the id from the parts of SplitString (keys "vid" and "pid", hex values).
        /// </summary>
        public DeviceHID(Dictionary<string, string> parsed)
        {
            string value;
            if (parsed != null && parsed.TryGetValue(VidKey, out value))
            {
                vid = HexStringToInt(value);
            }
            if (parsed != null && parsed.TryGetValue(PidKey, out value))
            {
                pid = HexStringToInt(value);
            }
        }

        public DeviceHID(int pid, int vid)
        {
            this.pid = pid;
            this.vid = vid;
        }

        public int Pid
        {
            get { return pid; }
        }

        /// <summary>
        /// The id as the engine keys devices with: "VID_1038&amp;PID_1100" (four upper-case hex
        /// digits each).
        /// </summary>
        public string MakeHardwareSID()
        {
            return string.Format(CultureInfo.InvariantCulture, "VID_{0:X4}&PID_{1:X4}", vid, pid);
        }

        /// <summary>
        /// Splits a hardware id into its "NAME_value" parts, keyed by the lower-case name: for
        /// "USB\VID_1038&amp;PID_1361&amp;MI_00" the keys are vid, pid and mi. Parts without an
        /// underscore (such as "USB") are left out, and the first of two equal names wins. An
        /// "ACPI\PNPxxxx" id gives vid 1038 and pid xxxx.
        /// </summary>
        public static Dictionary<string, string> SplitString(string hwId)
        {
            var ret = new Dictionary<string, string>();
            if (string.IsNullOrEmpty(hwId))
            {
                return ret;
            }

            string[] parts = hwId.Split(Separators);
            if (parts.Length > 1 && parts[0].Equals(AcpiPrefix, StringComparison.InvariantCultureIgnoreCase))
            {
                ret[VidKey] = AcpiVid;
                if (parts[1].Length > 3)
                {
                    ret[PidKey] = parts[1].Substring(3);
                }
                return ret;
            }

            foreach (string part in parts)
            {
                int underscore = part.IndexOf('_');
                if (underscore <= 0)
                {
                    continue;
                }
                string key = part.Substring(0, underscore).ToLowerInvariant();
                if (!ret.ContainsKey(key))
                {
                    ret.Add(key, part.Substring(underscore + 1));
                }
            }
            return ret;
        }

        /// <summary>
        /// Reads a hex number such as "1038" or "0f7a6002". Text that is not hex reads as 0.
        /// </summary>
        public static int HexStringToInt(string hex)
        {
            uint value;
            if (hex != null && uint.TryParse(hex.Trim(), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
            {
                return unchecked((int)value);
            }
            return 0;
        }

        /// <summary>
        /// Writes a number as upper-case hex without padding, e.g. 0x1234 gives "1234".
        /// </summary>
        public static string IntToHexString(int value)
        {
            return unchecked((uint)value).ToString("X", CultureInfo.InvariantCulture);
        }

        public int CompareTo(DeviceHID other)
        {
            if (other == null)
            {
                return 1;
            }
            int result = vid.CompareTo(other.vid);
            if (result != 0)
            {
                return result;
            }
            return pid.CompareTo(other.pid);
        }

        public bool Equals(DeviceHID other)
        {
            return other != null && other.vid == vid && other.pid == pid;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DeviceHID);
        }

        public override int GetHashCode()
        {
            return (vid << 16) ^ pid;
        }
    }
}
