using System;
using System.IO;
using System.Xml.Serialization;

namespace RenmeRia
{
    /// <summary>
    /// The program's own settings, kept as XML in the user's application data folder.
    /// </summary>
    public static class ConfigClass
    {
        public static ConfData ConfData = new ConfData();

        private static string FileName
        {
            get
            {
                return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "RenmeRia"), "RenmeRia.config.xml");
            }
        }

        /// <summary>
        /// Without a saved file the defaults stay.
        /// </summary>
        public static void LoadConf()
        {
            ConfData = new ConfData();
            if (!File.Exists(FileName))
                return;

            using (FileStream stream = File.OpenRead(FileName))
            {
                ConfData = (ConfData)new XmlSerializer(typeof(ConfData)).Deserialize(stream);
            }
        }

        public static void SaveConf()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FileName));
            using (FileStream stream = File.Create(FileName))
            {
                new XmlSerializer(typeof(ConfData)).Serialize(stream, ConfData);
            }
        }
    }

    public class ConfData
    {
        /// <summary>
        /// How the main window starts: -1 hidden, 0 normal, 1 normal on the cursor's screen,
        /// 2 maximised.
        /// </summary>
        public int GuiState = 0;
    }
}
