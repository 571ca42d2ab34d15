using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using ISSPlugin;

namespace PluginAbstract
{
    /// <summary>
    /// Base of every device plug-in: holds the driver instance and the device id the host hands
    /// over, and stores the plug-in's trigger and settings objects as bytes for the database.
    /// </summary>
    public abstract class SSAbstractPlugin : ISSPlugin.ISSPlugin
    {
        protected ISSDriverWrapper driverInstance;

        public abstract ISSEditor GetEditor();

        public abstract ISSDetector GetDetector();

        public abstract bool TestPrerequisities(out Dictionary<int, string> testResults);

        public abstract ISSSettingsEditor GetSettingsEditor();

        public abstract string GetDriverID();

        public abstract int InitializeDriverInstance(out string error);

        /// <summary>
        /// The host's form of the call; the driver id is the one GetDriverID returned.
        /// </summary>
        public int InitializeDriverInstance(string driverID, out string error)
        {
            return InitializeDriverInstance(out error);
        }

        public object DriverInstance
        {
            get { return driverInstance; }
            set { driverInstance = (ISSDriverWrapper)value; }
        }

        /// <summary>
        /// Physical hardware id of the device this plug-in serves.
        /// </summary>
        public string DeviceID { get; set; }

        /// <summary>
        /// Hardware id the plug-in hands to its driver calls: the device's own id.
        /// </summary>
        public string DriverHWID
        {
            get { return DeviceID; }
        }

        public byte[] Serialize(object obj)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(stream, obj);
                return stream.ToArray();
            }
        }

        public object Deserialize(byte[] data)
        {
            using (MemoryStream stream = new MemoryStream(data))
            {
                return new BinaryFormatter().Deserialize(stream);
            }
        }
    }
}
