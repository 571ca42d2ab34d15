using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Threading;
using DBUtils;
using ICSharpCode.SharpZipLib.Zip;
using IxreRia.DownloaderDB;
using IxreRia.DownloaderEngine;
using Xunit;

namespace RenmeRia.Tests
{
    /// <summary>
    /// The update clients against the stand-in update server (stubs/UpdateServer), pointed at it
    /// by the "UpdateServer" setting.
    /// </summary>
    public class UpdateTests : LoopbackServerTest
    {
        /// <summary>The client calls the tests make, run in the AppDomain that holds the setting.</summary>
        public class Clients : MarshalByRefObject
        {
            /// <summary>What App sets at start from the user database.</summary>
            public void SetCurrentVersions(string userDb)
            {
                var versions = new List<ItemVersion>();
                versions.AddRange(DBUtils.DBUtils.GetProfileVersions(userDb));
                versions.AddRange(DBUtils.DBUtils.GetDeviceVersions(userDb));
                versions.AddRange(DBUtils.DBUtils.GetMasterProfileVersions(userDb));
                DBUpdateClient.SetCurrentVersions(versions, DBUtils.DBUtils.GetDBVersion(userDb));
            }

            public bool? NewDatabaseUpdateAvailable() { return DBUpdateClient.NewUpdateAvailable(true); }

            public bool DownloadDatabaseUpdate() { return DBUpdateClient.DownloadUpdate((progress, operation) => true); }

            /// <summary>
            /// NewUpdateAvailable reads BLManager.TestModeEnabled, and BLManager does not load
            /// under Mono (WPF): the version it finds is set here as it sets it.
            /// </summary>
            public bool DownloadAndApplyProgramUpdate(int[] found)
            {
                typeof(UpdateClient).GetField("lastUpdateChecked", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, found);
                return UpdateClient.DownloadAndApplyUpdate((progress, operation) => true);
            }
        }

        static string TempName()
        {
            return Path.Combine(Path.GetTempPath(), "rr_" + Guid.NewGuid().ToString("N"));
        }

        readonly string configHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

        public override void Dispose()
        {
            base.Dispose();
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", configHome);
        }

        Clients ClientsPointedAtPort()
        {
            return ClientWithSetting<Clients>("UpdateServer", "http://127.0.0.1:" + port + "/");
        }

        void StartServer(string db, string folder)
        {
            StartServer("UpdateServer.exe \"" + db + "\" " + port + " \"" + folder + "\"");
        }

        [Fact]
        public void DatabaseUpdateBringsNewerAndNewDevicesIntoTheUserDatabase()
        {
            Guid known = Guid.NewGuid(), added = Guid.NewGuid();
            var serverDb = TestDb.Create(DBUtilsTests.Schema);
            DBUtilsTests.Device(serverDb, known, "d", 2);
            DBUtilsTests.Device(serverDb, added, "d", 1);
            StartServer(serverDb, Path.GetTempPath());

            // DownloadUpdate writes into the user database under ApplicationData.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", TempName());
            var userDb = DBManager.getDatabaseFile();
            Directory.CreateDirectory(Path.GetDirectoryName(userDb));
            TestDb.Exec(userDb, DBUtilsTests.Schema);
            DBUtilsTests.Device(userDb, known, "d", 1);
            var clients = ClientsPointedAtPort();
            clients.SetCurrentVersions(userDb);

            Assert.True(clients.NewDatabaseUpdateAvailable());
            Assert.True(clients.DownloadDatabaseUpdate());

            Assert.Equal(2L, Convert.ToInt64(TestDb.Scalar(userDb, "select Version from Devices where id = @id", new SQLiteParameter("@id", known))));
            Assert.Equal(1L, TestDb.Scalar(userDb, "select count(*) from Devices where id = @id", new SQLiteParameter("@id", added)));
            // The program starts again after an update, and sets the versions anew.
            clients.SetCurrentVersions(userDb);
            Assert.False(clients.NewDatabaseUpdateAvailable());
        }

        [Fact]
        public void UnreachableServerGivesNoAnswerAndNoUpdate()
        {
            var clients = ClientsPointedAtPort();

            Assert.Null(clients.NewDatabaseUpdateAvailable());
            Assert.False(clients.DownloadDatabaseUpdate());
            Assert.False(clients.DownloadAndApplyProgramUpdate(new[] { 2, 1, 0 }));
        }

        [Fact]
        public void ProgramUpdateIsDownloadedAndItsSetupStarted()
        {
            var folder = Directory.CreateDirectory(TempName()).FullName;
            File.WriteAllText(Path.Combine(folder, "versions.txt"), "2.1.0\n");
            var marker = Path.Combine(folder, "setup started");
            var setupName = (string)typeof(UpdateClient).GetField("updaterExeName", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var package = Path.Combine(folder, "2.1.0_" + (Environment.Is64BitOperatingSystem ? "x64" : "x86") + ".zip");
            using (var zip = new ZipOutputStream(File.Create(package)))
            {
                var setup = SetupThatWrites(marker);
                zip.PutNextEntry(new ZipEntry(setupName));
                zip.Write(setup, 0, setup.Length);
            }
            StartServer(TestDb.Create(DBUtilsTests.Schema), folder);
            var clients = ClientsPointedAtPort();

            Assert.True(clients.DownloadAndApplyProgramUpdate(new[] { 2, 1, 0 }));
            for (int i = 0; i < 100 && !File.Exists(marker); i++)
            {
                Thread.Sleep(100);
            }
            Assert.True(File.Exists(marker));
        }

        /// <summary>A harmless setup: a program that only writes the given file.</summary>
        static byte[] SetupThatWrites(string file)
        {
            var dir = Directory.CreateDirectory(TempName()).FullName;
            var ab = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("setup"), AssemblyBuilderAccess.Save, dir);
            var tb = ab.DefineDynamicModule("setup", "setup.exe").DefineType("Setup");
            var main = tb.DefineMethod("Main", MethodAttributes.Public | MethodAttributes.Static, typeof(void), Type.EmptyTypes);
            var il = main.GetILGenerator();
            il.Emit(OpCodes.Ldstr, file);
            il.Emit(OpCodes.Ldstr, "");
            il.Emit(OpCodes.Call, typeof(File).GetMethod("WriteAllText", new[] { typeof(string), typeof(string) }));
            il.Emit(OpCodes.Ret);
            tb.CreateType();
            ab.SetEntryPoint(main, PEFileKinds.ConsoleApplication);
            ab.Save("setup.exe");
            return File.ReadAllBytes(Path.Combine(dir, "setup.exe"));
        }
    }
}
