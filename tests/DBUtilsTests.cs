using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using DBUtils;
using Xunit;

namespace RenmeRia.Tests
{
    public class DBUtilsTests
    {
        internal const string Schema = @"
            create table DBInfo(Version int NOT NULL DEFAULT 0); insert into DBInfo values(4);
            create table Devices(id uniqueidentifier PRIMARY KEY, Name nvarchar(50), Version int NOT NULL DEFAULT 0);
            create table DeviceAlternators(id uniqueidentifier, DeviceID uniqueidentifier);
            create table DeviceActions(id uniqueidentifier, DeviceID uniqueidentifier, Name nvarchar(50), FontSize real);
            create table DeviceHotspots(id int, DeviceID uniqueidentifier, HotspotType int NOT NULL DEFAULT 0);
            create table DeviceMappings(id uniqueidentifier, DeviceID uniqueidentifier);
            create table CustomDeviceData(id uniqueidentifier PRIMARY KEY, DeviceID uniqueidentifier, DataType int, DataObject image);
            create table Profiles(id uniqueidentifier PRIMARY KEY, DeviceID uniqueidentifier, Name nvarchar(50), State int, Version int NOT NULL DEFAULT 0, IsLeftHanded bit NOT NULL DEFAULT 0, IsInGameMode bit NOT NULL DEFAULT 0);
            create table ProfileAlternators(id uniqueidentifier, ProfileID uniqueidentifier);
            create table ProfileActions(id uniqueidentifier, ProfileID uniqueidentifier);
            create table ProfileMappings(id uniqueidentifier, ProfileID uniqueidentifier);
            create table MasterProfiles(id uniqueidentifier PRIMARY KEY, Name nvarchar(50), State int, Version int NOT NULL DEFAULT 0);
            create table MasterProfileProfiles(MasterProfileID uniqueidentifier, ProfileID uniqueidentifier);
            create table Hotkeys(id uniqueidentifier PRIMARY KEY, Layer int, Position int, ActionID uniqueidentifier, ActionGUID uniqueidentifier);";

        internal static void Device(string db, Guid id, string name, int version)
        {
            TestDb.Exec(db, "insert into Devices(id, Name, Version) values(@id, @n, @v)",
                new SQLiteParameter("@id", id), new SQLiteParameter("@n", name), new SQLiteParameter("@v", version));
        }

        static void Profile(string db, Guid id, Guid device, int state, int version)
        {
            TestDb.Exec(db, "insert into Profiles(id, DeviceID, Name, State, Version) values(@id, @d, 'p', @s, @v)",
                new SQLiteParameter("@id", id), new SQLiteParameter("@d", device), new SQLiteParameter("@s", state), new SQLiteParameter("@v", version));
        }

        static void MasterProfile(string db, Guid id, Guid profile, int version)
        {
            TestDb.Exec(db, "insert into MasterProfiles(id, Name, State, Version) values(@id, 'm', 1, @v); insert into MasterProfileProfiles values(@id, @p)",
                new SQLiteParameter("@id", id), new SQLiteParameter("@p", profile), new SQLiteParameter("@v", version));
        }

        static long Count(string db, string sql, Guid id)
        {
            return (long)TestDb.Scalar(db, sql, new SQLiteParameter("@id", id));
        }

        [Fact]
        public void OldLayoutIsUpgradedToVersion4()
        {
            var db = TestDb.Create(@"create table Devices(id uniqueidentifier);
                create table Profiles(id uniqueidentifier, State int);
                create table DeviceHotspots(id int);");

            new DBManager(db);

            Assert.Equal(4, new DBManager(db).DBVersion);
            TestDb.Exec(db, "select Version from Devices; select Version, IsLeftHanded, IsInGameMode from Profiles; select HotspotType from DeviceHotspots; select id, DeviceID, DataType, DataObject from CustomDeviceData");
        }

        [Fact]
        public void OldLayoutWithoutDevicesFailsToOpen()
        {
            var db = TestDb.Create("create table Profiles(id uniqueidentifier, State int)");
            Assert.Throws<ApplicationException>(() => new DBManager(db));
        }

        [Fact]
        public void UpdateUserDatabaseCopiesNewerAndMissingAndRemovesDropped()
        {
            Guid devA = Guid.NewGuid(), devB = Guid.NewGuid(), devC = Guid.NewGuid();
            Guid p1 = Guid.NewGuid(), p2 = Guid.NewGuid(), userProfile = Guid.NewGuid();
            Guid m1 = Guid.NewGuid(), m2 = Guid.NewGuid(), templateUserProfile = Guid.NewGuid(), templateUserSet = Guid.NewGuid();
            var template = TestDb.Create(Schema);
            var user = TestDb.Create(Schema);

            Device(template, devA, "A new", 2);
            Device(template, devB, "B", 1);
            TestDb.Exec(template, "insert into DeviceActions values(@id, @d, 'act', 10.5)", new SQLiteParameter("@id", Guid.NewGuid()), new SQLiteParameter("@d", devB));
            Profile(template, p1, devB, 1, 1);
            MasterProfile(template, m1, p1, 1);
            Profile(template, templateUserProfile, devB, 0, 1);
            TestDb.Exec(template, "insert into MasterProfiles(id, Name, State, Version) values(@id, 'u', 0, 1)", new SQLiteParameter("@id", templateUserSet));

            Device(user, devA, "A old", 1);
            Device(user, devC, "C", 1);
            Profile(user, p2, devC, 1, 1);
            Profile(user, userProfile, devA, 0, 0);
            MasterProfile(user, m2, p2, 1);

            // Where the decimal separator is a comma, as in Germany.
            var culture = System.Threading.Thread.CurrentThread.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                DBUtils.DBUtils.UpdateUserDatabase(template, user);
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
            }

            Assert.Equal(10.5, TestDb.Scalar(user, "select FontSize from DeviceActions where DeviceID = @id", new SQLiteParameter("@id", devB)));
            Assert.Equal("A new", TestDb.Scalar(user, "select Name from Devices where id = @id", new SQLiteParameter("@id", devA)));
            Assert.Equal(1L, Count(user, "select count(*) from DeviceActions where DeviceID = @id", devB));
            Assert.Equal(0L, Count(user, "select count(*) from Devices where id = @id", devC));
            Assert.Equal(1L, Count(user, "select count(*) from Profiles where id = @id", p1));
            Assert.Equal(0L, Count(user, "select count(*) from Profiles where id = @id", p2));
            Assert.Equal(1L, Count(user, "select count(*) from Profiles where id = @id", userProfile));
            Assert.Equal(1L, Count(user, "select count(*) from MasterProfileProfiles where MasterProfileID = @id", m1));
            Assert.Equal(0L, Count(user, "select count(*) from MasterProfiles where id = @id", m2));
            Assert.Equal(0L, Count(user, "select count(*) from Profiles where id = @id", templateUserProfile));
            Assert.Equal(0L, Count(user, "select count(*) from MasterProfiles where id = @id", templateUserSet));
        }

        [Fact]
        public void VersionsReportWhatTheFileHolds()
        {
            Guid dev = Guid.NewGuid(), p = Guid.NewGuid(), userProfile = Guid.NewGuid(), m = Guid.NewGuid();
            var db = TestDb.Create(Schema);
            Device(db, dev, "D", 7);
            Profile(db, p, dev, 1, 3);
            Profile(db, userProfile, dev, 0, 5);
            MasterProfile(db, m, p, 2);

            var devices = DBUtils.DBUtils.GetDeviceVersions(db);
            var profiles = DBUtils.DBUtils.GetProfileVersions(db);
            var masters = DBUtils.DBUtils.GetMasterProfileVersions(db);

            Assert.Equal(new[] { "Driver 7 " + dev }, devices.Select(v => v.ToString()));
            Assert.Equal(new[] { "Profile 3 " + p }, profiles.Select(v => v.ToString()));
            Assert.Equal(new[] { "MasterProfile 2 " + m }, masters.Select(v => v.ToString()));
            Assert.Equal(4, DBUtils.DBUtils.GetDBVersion(db));
        }
    }
}
