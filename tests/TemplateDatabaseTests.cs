using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using DBUtils;
using DriverCommunication;
using IxreRia.Actions;
using IxreRia.Devices;
using Xunit;
using KK = KKMousePlugin;
using WoW = WoWWirelessPlugin;

namespace RenmeRia.Tests
{
    /// <summary>
    /// The template database the program ships as IxreRia/Database/SS.sql, made into a file
    /// and read and synced through DBUtils as BLManager.PrepareDatabaseForUser does.
    /// </summary>
    public class TemplateDatabaseTests
    {
        static readonly Guid WoWGold = new Guid("a3623890-e5ec-4639-8770-ee477ac8ad06");
        static readonly Guid WoWWireless = new Guid("3ee888ff-2fe3-4fd5-a91c-518a0495bae0");

        /// <summary>
        /// The tables UpdateUserDatabase copies from the template.
        /// </summary>
        static readonly string[] SyncedTables =
        {
            "Devices", "DeviceAlternators", "DeviceActions", "DeviceHotspots", "DeviceMappings", "CustomDeviceData",
            "Profiles", "ProfileAlternators", "ProfileActions", "ProfileMappings", "MasterProfiles", "MasterProfileProfiles", "Hotkeys"
        };

        static string Sql
        {
            get { return File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SS.sql")); }
        }

        static SQLiteParameter P(string name, object value)
        {
            return new SQLiteParameter(name, value);
        }

        static string Dll(Type pluginType)
        {
            return Path.GetFileName(pluginType.Assembly.Location);
        }

        /// <summary>
        /// The rows of a query, each as one line of its values (blobs in hex), sorted.
        /// </summary>
        static List<string> Rows(DBManager dbm, string sql, params SQLiteParameter[] prms)
        {
            var rows = new List<string>();
            var rdr = (DbDataReader)dbm.ExecuteReader(sql, prms);
            while (rdr.Read())
            {
                var values = new List<string>();
                for (int i = 0; i < rdr.FieldCount; i++)
                {
                    object v = rdr[i];
                    values.Add(v is byte[] ? BitConverter.ToString((byte[])v) : v == DBNull.Value ? "NULL" : v.ToString());
                }
                rows.Add(string.Join("|", values));
            }
            rdr.Close();
            rows.Sort(StringComparer.Ordinal);
            return rows;
        }

        static List<string> Versions(string db)
        {
            return DBUtils.DBUtils.GetDeviceVersions(db).Concat(DBUtils.DBUtils.GetProfileVersions(db)).Concat(DBUtils.DBUtils.GetMasterProfileVersions(db))
                .Select(v => v.ToString()).OrderBy(s => s, StringComparer.Ordinal).ToList();
        }

        [Fact]
        public void TemplateOpensAtVersion4WithTheRowsTheCodeNames()
        {
            var dbm = new DBManager(TestDb.Create(Sql));

            Assert.Equal(4, dbm.DBVersion);

            // The devices the engine loads by id, and each plug-in's device, by the hardware id
            // the engine enumerates and the DLL it loads for it.
            Assert.Equal(BusDriverWrapper.zWoWGold.MakeHardwareSID(), dbm.ExecuteScalar("select PhysID from Devices where id = @id", new[] { P("@id", WoWGold) }));
            Assert.Equal(BusDriverWrapper.zWoWWirelessDevice.MakeHardwareSID(), dbm.ExecuteScalar("select PhysID from Devices where id = @id", new[] { P("@id", WoWWireless) }));
            var plugins = new List<string>
            {
                BusDriverWrapper.zWoWWirelessDevice.MakeHardwareSID() + "|" + Dll(typeof(WoW.Plugin)),
                BusDriverWrapper.zD3HeadsetPID.MakeHardwareSID() + "|" + Dll(typeof(D3HeadsetPlugin.SSD3HeadsetPlugin)),
                BusDriverWrapper.zKana.MakeHardwareSID() + "|" + Dll(typeof(KK.Plugin)),
                BusDriverWrapper.zKanaV2.MakeHardwareSID() + "|" + Dll(typeof(KK.Plugin)),
                BusDriverWrapper.zSenseiPID.MakeHardwareSID() + "|MousePlugin.dll",
                new DeviceHID(0x9999, 0x1038).MakeHardwareSID() + "|VoicePlugin.dll"
            };
            plugins.Sort(StringComparer.Ordinal);
            Assert.Equal(plugins, Rows(dbm, "select PhysID, PluginDLL from Devices where PluginDLL is not null"));

            // The devices the engine's own code handles by hardware id: the board, those with a
            // built-in detector, and the two mice BLManager reads on connect.
            foreach (DeviceHID id in new[] { BusDriverWrapper.zBoardPID2, BusDriverWrapper.zApexRawPID, BusDriverWrapper.zApexPID, BusDriverWrapper.zGW2KBPID,
                BusDriverWrapper.zMSIGT70, BusDriverWrapper.zMSIGT60, BusDriverWrapper.zMSIGE60, BusDriverWrapper.zMSIGE70, BusDriverWrapper.zMSIGE60C,
                BusDriverWrapper.zMSIGE70C, BusDriverWrapper.zMSIGS70, BusDriverWrapper.zMSIGS60, BusDriverWrapper.zMSIGT72, BusDriverWrapper.zMLGSensei, BusDriverWrapper.zD3PID })
            {
                Assert.Equal(1L, dbm.ExecuteScalar("select count(*) from Devices where PhysID = @phys", new[] { P("@phys", id.MakeHardwareSID()) }));
            }

            // The board's function keys: a hotkey hotspot on page 7 for the HID of each position
            // (144 to 151), and a Hotkeys row for each position in each of the three layers.
            Assert.Equal(Enumerable.Range(144, 8).Select(hid => hid + "|7").ToList(), Rows(dbm, @"
                select dh.[Key], dh.[Page] from DeviceHotspots dh inner join Devices d on d.id = dh.DeviceID
                where d.PhysID = @phys and dh.IsHotKey = 1", P("@phys", BusDriverWrapper.zBoardPID2.MakeHardwareSID())));
            Assert.Equal(Enumerable.Range(0, 24).Select(i => i / 8 + "|" + i % 8).ToList(), Rows(dbm, "select Layer, Position from Hotkeys"));

            // Each control FreeConstants names is a hotspot of the FREE, mapped on the device and
            // in its default profile.
            string free = BusDriverWrapper.zFREEPID.MakeHardwareSID();
            foreach (FieldInfo field in typeof(FreeConstants).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                var hotspot = (Guid)field.GetValue(null);
                Assert.Equal(1L, dbm.ExecuteScalar(@"
                    select count(*) from DeviceHotspots dh
                    inner join Devices d on d.id = dh.DeviceID and d.PhysID = @phys
                    inner join DeviceMappings dm on dm.HotspotID = dh.id and dm.DeviceID = d.id
                    inner join ProfileMappings pm on pm.HotspotID = dh.id
                    inner join Profiles p on p.id = pm.ProfileID and p.DeviceID = d.id and p.State = 1
                    where dh.id = @id", new[] { P("@phys", free), P("@id", hotspot) }));
            }

            // Each device has one default profile, in a profile category, in one default master
            // profile of its own.
            Assert.Equal(0L, dbm.ExecuteScalar(@"
                select count(*) from Devices d
                where (select count(*) from Profiles p
                    inner join MasterProfileProfiles mpp on mpp.ProfileID = p.id
                    inner join MasterProfiles mp on mp.id = mpp.MasterProfileID and mp.State = 1
                    where p.DeviceID = d.id and p.State = 1 and p.CategoryID in (select id from ProfileCategories)) <> 1"));
            Assert.Equal(dbm.ExecuteScalar("select count(*) from Devices"), dbm.ExecuteScalar("select count(*) from MasterProfiles"));

            // The stored actions and the FREE's settings read back as the engine reads them.
            var rdr = (DbDataReader)dbm.ExecuteReader("select Actions from DeviceActions union all select Actions from ProfileActions");
            while (rdr.Read())
            {
                var actions = ActionListCollection.Deserialize((byte[])rdr["Actions"]);
                Assert.Empty(actions.press);
                Assert.Empty(actions.release);
            }
            rdr.Close();
            var settings = (byte[])dbm.ExecuteScalar("select p.Settings from Profiles p inner join Devices d on d.id = p.DeviceID where d.PhysID = @phys", new[] { P("@phys", free) });
            Assert.True(((FREESettings)new BinaryFormatter().Deserialize(new MemoryStream(settings))).LeftJoystickAutoCorners);
        }

        [Fact]
        public void TemplateSyncedIntoAnEmptyUserDatabaseYieldsItsDevicesProfilesAndMasterProfiles()
        {
            var template = TestDb.Create(Sql);
            var user = TestDb.Create(Sql);
            foreach (string table in ((string)TestDb.Scalar(user, "select group_concat(name) from sqlite_master where type = 'table' and name <> 'DBInfo'")).Split(','))
            {
                TestDb.Exec(user, "delete from [" + table + "]");
            }
            Assert.Empty(Versions(user));

            DBUtils.DBUtils.UpdateUserDatabase(template, user);

            Assert.Equal(69, Versions(user).Count);
            Assert.Equal(Versions(template), Versions(user));
            DBManager templateDbm = new DBManager(template), userDbm = new DBManager(user);
            foreach (string table in SyncedTables)
            {
                Assert.Equal(Rows(templateDbm, "select * from " + table), Rows(userDbm, "select * from " + table));
            }

            // A later sync brings back a function key the user database lacks and keeps the
            // macro of a key it has.
            var macro = Guid.NewGuid();
            TestDb.Exec(user, "update Hotkeys set ActionGUID = @g where Layer = 1 and Position = 2", P("@g", macro));
            TestDb.Exec(user, "delete from Hotkeys where Layer = 2 and Position = 7");

            DBUtils.DBUtils.UpdateUserDatabase(template, user);

            Assert.Equal(24L, TestDb.Scalar(user, "select count(*) from Hotkeys"));
            Assert.Equal(1L, TestDb.Scalar(user, "select count(*) from Hotkeys where Layer = 2 and Position = 7"));
            Assert.Equal(macro, TestDb.Scalar(user, "select ActionGUID from Hotkeys where Layer = 1 and Position = 2"));
        }
    }
}
