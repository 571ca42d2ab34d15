using System;
using System.Data.Common;
using System.Data.SQLite;
using Utilities;

namespace DBUtils
{
    public class DBVersioning
    {
        /// <summary>
        /// When the server first connects to the database, this code is run.
        /// Looks for a table named "DBInfo" and if it exists, looks for a row in that table.
        /// If the row doesn't exist (either the table doesn't exist or its a new table) we know
        /// that the database is out of date.  It does a simple if(fails) statement to check if
        /// it needs to upgrade the database and then runs upgrade versions.
        /// 
        /// ****IMPORTANT****
        /// DBInfo is the table that stores version number and when upgrading the database you must increment the proper 
        /// version number you are upgrading to.  So if you are upgrading from version 2 to 3, for instance, you do your
        /// ALTER commands and udpdate the DBInfo table to Version = 3.  That way this code will know where to pick up when
        /// doing upgrades.
        /// </summary>
        public static Boolean CheckAndUpdateDB( SQLiteConnection sqlConn, out int dbVersion )
        {
            // -1 means no version could be read, whether from a missing table, an empty table or a
            // failed cast. updateDB treats -1 as the stage that creates DBInfo.
            dbVersion = -1;

            DbCommand sqlComm = sqlConn.CreateCommand();

            sqlComm.CommandText = "select Version from DBInfo";

            try
            {
                // ExecuteScalar returns null when DBInfo has no row, and unboxing null to int
                // throws, so an empty table also leaves -1.
                dbVersion = (int)sqlComm.ExecuteScalar();
            }
            catch (Exception ex)
            {
                LogWriter.LogSystem(ex.ToString());
            }

            try
            {
                // dbVersion keeps the version read before upgrading and is not refreshed after
                // updateDB runs.
                updateDB(dbVersion, sqlConn);
            }
            catch(Exception ex)
            {
                LogWriter.LogSystem(ex.ToString());
                // Statements that finished before the failure are not undone here. Each stage
                // probes before altering and writes its version last, so the next run starts again
                // at the stage that failed.
                return false;
            }
            return true;
        }

        private static void updateDB(int version, SQLiteConnection sqlConn)
        {
            // Each case falls into the next with goto case, so every stage after the stored
            // version runs in order. A database at version 2 runs cases 2 and 3 and ends at
            // version 4. A version of 4 or any other unlisted value reaches default and changes
            // nothing.
            switch (version)
            {
                case -1:
                    DbCommand command = sqlConn.CreateCommand();
                    command.CommandText = "create table DBInfo(Version int NOT NULL DEFAULT 0)";
                    command.ExecuteNonQuery();
                    //WE WANT TO FAIL IF IT EXISTS.  INTENTIONALLY REMOVING TRY CATCH
                    command = sqlConn.CreateCommand();
                    // The row must exist so the later "update DBInfo" statements have something to
                    // change, because an update on an empty table changes nothing.
                    command.CommandText = "insert into DBInfo(Version) values(0)";
                    command.ExecuteNonQuery();

                    /******************************************************************
                     * BEGIN UPGRADE COMMANDS THAT DO NOT EFFECT THE DBVERSION
                     * THESE COMMANDS SHOULD ONLY BE RUN IF THE STRUCTURE WAS CHANGED
                     * WITHOUT CHANGING THE TABLE SCHEMA OR THE DATABASE SCHEMA. WE SHOULD
                     * AVOID THIS!
                     ******************************************************************/
                    command = sqlConn.CreateCommand();
                    // This is a probe. SQLite rejects an unknown column when the statement runs,
                    // so an exception is taken to mean the column is missing. The reader is
                    // disposed at once because only the outcome matters.
                    command.CommandText = "select Version from Devices";

                    try
                    {
                        using (var reader = command.ExecuteReader()) { }
                    }
                    catch (Exception ex)
                    {
                        LogWriter.LogSystem(ex.ToString());
                        command = sqlConn.CreateCommand();
                        // SQLite will not add a NOT NULL column without a non-null default, so
                        // existing rows get 0. If Devices itself is missing, this throws and
                        // CheckAndUpdateDB returns false.
                        command.CommandText = "alter table Devices add column Version int NOT NULL DEFAULT 0";
                        command.ExecuteNonQuery();

                    }
                    /******************************************************************
                     * END UPGRADE FOR DEVICES TO ADD A VERSION COLUMN
                     ******************************************************************/
                    /******************************************************************
                     * BEGIN UPGRADE COMMANDS FOR PROFILES TO ADD A VERSION COLUMN
                     ******************************************************************/
                    command = sqlConn.CreateCommand();
                    command.CommandText = "select Version from Profiles";

                    try
                    {
                        using (var reader = command.ExecuteReader()) { }
                    }
                    catch (Exception ex)
                    {
                        LogWriter.LogSystem(ex.ToString());
                        command = sqlConn.CreateCommand();
                        // Same probe-then-alter pattern as for Devices, so running this again on
                        // an upgraded table does nothing.
                        command.CommandText = "alter table Profiles add column Version int NOT NULL DEFAULT 0";
                        command.ExecuteNonQuery();
                    }

                    /******************************************************************
                     * END UPGRADE COMMANDS FOR PROFILES TO ADD A VERSION COLUMN
                     ******************************************************************/
                    goto case 0;

                case 0:
                    /******************************************************************
                         *  BEGIN UPGRADE COMMANDS FOR PROFILES TO ADD AN ISLEFT HANDED COLUMN
                         ******************************************************************/
                    command = sqlConn.CreateCommand();
                    command.CommandText = "select IsLeftHanded from Profiles";

                    try
                    {
                        using (var reader = command.ExecuteReader()) { }
                    }
                    catch (Exception ex)
                    {
                        LogWriter.LogSystem(ex.ToString());
                        command = sqlConn.CreateCommand();
                        command.CommandText = "alter table Profiles add column IsLeftHanded bit NOT NULL DEFAULT 0";
                        command.ExecuteNonQuery();
                    }
                    /******************************************************************
                     * END UPGRADE COMMANDS FOR PROFILES TO ADD AN ISLEFT HANDED COLUMN
                     ******************************************************************/
                    //Always updated version to 1 here because when old columns are installed they will be a version of 0
                    //So we want to update it to a version of 1 when its first upgraded.
                    command = sqlConn.CreateCommand();
                    command.CommandText = "update DBInfo set Version = 1";
                    command.ExecuteNonQuery();
                    /******************************************************************
                     * END DBINFO VERSION 1 UPGRADES
                     ******************************************************************/
                    goto case 1;

                case 1:

                    /******************************************************************
                     * BEGIN DBINFO VERSION 2 UPGRADES - ADDING CUSTOMDEVICEDATA TABLE
                     ******************************************************************/
                    command = sqlConn.CreateCommand();
                    // select * only tests whether the table exists. No columns are checked.
                    command.CommandText = "select * from CustomDeviceData";

                    try
                    {
                        using (SQLiteDataReader reader = (SQLiteDataReader)command.ExecuteReader()) { }
                    }
                    catch (Exception ex)
                    {
                        LogWriter.LogSystem(ex.ToString());

                        command = sqlConn.CreateCommand();
                        command.CommandText = "create table CustomDeviceData(id uniqueidentifier PRIMARY KEY  NOT NULL, DeviceID uniqueidentifier NOT NULL, DataType int NOT NULL, DataObject image NOT NULL)";
                        command.ExecuteNonQuery();

                    }

                    command = sqlConn.CreateCommand();
                    // The version is written only after the stage's changes, so a failure earlier
                    // in the stage leaves the old version for a retry.
                    command.CommandText = "update DBInfo set Version = 2";
                    command.ExecuteNonQuery();
                    /******************************************************************
                     * END DBINFO VERSION 2 UPGRADES
                     ******************************************************************/
                    goto case 2;

                case 2:

                    /******************************************************************
                     *  BEGIN UPGRADE COMMANDS FOR PROFILES TO ADD AN ISINGAMEMODEHANDED COLUMN
                     ******************************************************************/
                    command = sqlConn.CreateCommand();
                    command.CommandText = "select IsInGameMode from Profiles";

                    try
                    {
                        using (var reader = command.ExecuteReader()) { }
                    }
                    catch (Exception ex)
                    {
                        LogWriter.LogSystem(ex.ToString());
                        command = sqlConn.CreateCommand();
                        command.CommandText = "alter table Profiles add column IsInGameMode bit NOT NULL DEFAULT 0";
                        command.ExecuteNonQuery();
                    }
                    /******************************************************************
                     * END UPGRADE COMMANDS FOR PROFILES TO ADD AN ISINGAMEMODE HANDED COLUMN
                     ******************************************************************/

                    /******************************************************************
                     * BEGIN DBINFO VERSION 3 UPGRADES
                     ******************************************************************/
                    command = sqlConn.CreateCommand();
                    command.CommandText = "update DBInfo set Version = 3";
                    command.ExecuteNonQuery();
                    /******************************************************************
                     * END DBINFO VERSION 3 UPGRADES
                     ******************************************************************/

                    goto case 3;

                case 3:
                    /******************************************************************
                     *  BEGIN UPGRADE COMMANDS FOR DEVICEHOTSPOTS TO ADD AN HOTSPOTTYPE COLUMN
                     ******************************************************************/
                    command = sqlConn.CreateCommand();
                    command.CommandText = "select HotspotType from DeviceHotspots";

                    try
                    {
                        using (var reader = command.ExecuteReader()) { }
                    }
                    catch (Exception ex)
                    {
                        LogWriter.LogSystem(ex.ToString());
                        command = sqlConn.CreateCommand();
                        command.CommandText = "alter table DeviceHotspots add column HotspotType int NOT NULL DEFAULT 0";
                        command.ExecuteNonQuery();
                    }
                    /******************************************************************
                     * END UPGRADE COMMANDS FOR DEVICEHOTSPOTS TO ADD A HOTSPOTTYPE COLUMN
                     ******************************************************************/
                    command = sqlConn.CreateCommand();
                    // This is the last stage. A new stage must replace the break below with goto
                    // case 4 and set its own version number.
                    command.CommandText = "update DBInfo set Version = 4";
                    command.ExecuteNonQuery();

                    break;
                default:
                    break;
            }
        }
    }
}
