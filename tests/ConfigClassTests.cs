using System;
using System.IO;
using Xunit;

namespace RenmeRia.Tests
{
    /// <summary>
    /// The program's own settings file (ConfigClass, in RenmeRia.exe): what SaveConf writes,
    /// LoadConf reads back. The user's file, if any, is put back afterwards.
    /// </summary>
    public class ConfigClassTests
    {
        static readonly string File_ = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "RenmeRia"), "RenmeRia.config.xml");

        static void WithUserFileKept(Action test)
        {
            byte[] kept = File.Exists(File_) ? File.ReadAllBytes(File_) : null;
            try
            {
                test();
            }
            finally
            {
                if (kept != null)
                    File.WriteAllBytes(File_, kept);
                else if (File.Exists(File_))
                    File.Delete(File_);
            }
        }

        [Fact]
        public void SavedGuiStateIsLoadedAgain()
        {
            WithUserFileKept(() =>
            {
                ConfigClass.ConfData.GuiState = -1;
                ConfigClass.SaveConf();
                ConfigClass.ConfData.GuiState = 1;
                ConfigClass.LoadConf();
                Assert.Equal(-1, ConfigClass.ConfData.GuiState);
            });
        }

        [Fact]
        public void WithoutFileTheWindowShows()
        {
            WithUserFileKept(() =>
            {
                if (File.Exists(File_))
                    File.Delete(File_);
                ConfigClass.ConfData.GuiState = -1;
                ConfigClass.LoadConf();
                Assert.Equal(0, ConfigClass.ConfData.GuiState);
            });
        }
    }
}
