/*
 * Specializes a mapping whose parent is a Profile. The table prefix becomes Profile, the Action
 * getter creates a ProfileAction on demand, and ResetToDefault reloads this mapping's action from
 * the matching device mapping.
 */
using System;
using System.Windows;

namespace IxreRia.BLManager.Entities
{
    public class ProfileMapping : Mapping
    {
        public ProfileMapping()
        {
            TBLNAME = "Profile";
        }

        public Profile Profile
        {
            get { return (Profile)Parent; }
            set { Parent = value; }
        }

        /// <summary>
        /// Gets the Action member and automatically creates a new ProfileAction if it is null.
        /// </summary>
        public override Action Action
        {
            get
            {
                if (base.Action == null)
                {
                    base.Action = new ProfileAction();
                }
                return base.Action;
            }
        }

        public bool ResetToDefault()
        {
            // Finds the device mapping with the same hotspot and alternator for the profile's
            // device, so Profile and its Device must both be set.
            string sql = @"
                SELECT
                    Action 
                FROM 
                    DeviceMappings
                where
                    HotspotID = @hid and 
                    Alternator = @alt and 
                    DeviceID = @did";
            System.Data.SQLite.SQLiteParameter[] p = new System.Data.SQLite.SQLiteParameter[]{
                new System.Data.SQLite.SQLiteParameter("@hid", this.HotspotID),
                new System.Data.SQLite.SQLiteParameter("@alt", this.Alternator),
                new System.Data.SQLite.SQLiteParameter("@did", this.Profile.Device.ID)
            };
            object ID = BLManager.DBM.ExecuteScalar(sql, p);

            // If no device row matches, ID is null and the unboxing cast throws. Otherwise the
            // found id is passed to reloadAction along with this mapping's current Action and the
            // Device table name.
            return IxreRia.BLManager.Entities.Action.reloadAction((Guid)ID, this.Action, "Device");
        }
    }
}
