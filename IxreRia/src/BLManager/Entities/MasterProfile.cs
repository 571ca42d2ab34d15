/*
 * Loads, saves, copies, deletes, activates, exports and imports a named set of per-device profiles
 * stored in SQLite through BLManager.DBM. Each MasterProfiles row links to Profile rows through
 * MasterProfileProfiles, and the names of its activation applications sit in
 * ActivationApplications under the master profile's own id. An instance carries one Profile for
 * the device it was loaded for. SetActive instead rebuilds a profile for every connected device
 * and feeds all of them in a single call. Writes that touch several tables run inside a DBM
 * transaction, begun here or by the caller, that is committed on success and rolled back when an
 * exception is caught. Export packs the same rows into AES-encrypted XML, which Import reinserts
 * under fresh ids.
 */
using System;
using IxreRia.Actions;
using IxreRia.BLManager.Entities;
using IxreRia.Devices;
using IxreRia.Utils;
using IxreRia.CommunicationsManager.ExtendedTrigger;
using System.Collections.Generic;
using System.Collections;
using System.Data.SQLite;
using System.Data.Common;
using System.Xml;
using System.Windows.Forms;
using System.Linq;
using DriverCommunication;
using System.IO;
using System.Text;

namespace IxreRia.BLManager.Entities
{
    public class MasterProfile : IDisposable
    {
        /// <summary>
        /// Backing field for Profile. It stays null after the private constructor, and its Parent
        /// link is set lazily by the Profile getter rather than on assignment.
        /// </summary>
        private Profile _profile = null;
        /// <summary>
        /// Starts as a fresh Guid, so an instance made by the private constructor, or one whose id
        /// has no stored row, still has a distinct id before any save.
        /// </summary>
        private Guid _id = Guid.NewGuid();
        private String _name = "";
        /// <summary>
        /// Defaults to User. Save writes this value to the State column on both insert and update.
        /// </summary>
        private ProfileStateEnum _state = ProfileStateEnum.User;
        /// <summary>
        /// Names of the applications tied to this master profile. They are read from
        /// ActivationApplications by this id, and loadActivationApplications replaces the list
        /// object wholesale.
        /// </summary>
        private List<String> _activationApps = new List<string>();

        //default constructor
        private MasterProfile() { }

        //constructor
        public MasterProfile(Guid id, Guid deviceID)
        {
            // Loads the master profile row with this id. In the same query, the scalar subquery
            // fetches the id of its linked profile for the given device, which comes back null
            // when no linked profile has that DeviceID.
            SQLiteParameter[] parameters = new SQLiteParameter[]
            {
                new SQLiteParameter("@mpID", id),
                new SQLiteParameter("@deviceID", deviceID)
            };

            String cmdText = @"
                select distinct 
                    mp.id, mp.Name,mp.State, mp.Version,
                    (
                    select p.id from MasterProfileProfiles mpp
                    inner join Profiles p on mpp.ProfileID = p.id 
                        and p.DeviceID = @deviceID 
                    where mpp.MasterProfileID = mp.id
                    ) as ProfileID
                from 
                    MasterProfiles mp
                where 
                    mp.id = @mpID
                order by mp.Name";

            // The reader stays open while the Profile and Device objects below are built, and it
            // is closed only after both branches finish.
            DbDataReader reader = BLManager.DBM.ExecuteReader(cmdText, parameters) as DbDataReader;
            if (reader.Read())
            {
                this._id = (Guid)reader["id"];
                this._name = (String)reader["Name"];
                // State is stored as an integer. Its decimal text is parsed back to the enum, so a
                // stored 0 becomes the member whose value is 0. Enum.Parse accepts numeric text
                // even when no named member has that value.
                this._state = (ProfileStateEnum)Enum.Parse(typeof(ProfileStateEnum), ((Int32)reader["State"]).ToString());
                this.Version = (Int32)reader["Version"];

                // DBNull means the master profile exists but has no profile for this device. A
                // fresh, unsaved profile is created for the device and given the master profile's
                // name, and it reaches the database only when Save runs.
                Object profileId = reader["ProfileID"];
                if (profileId == DBNull.Value)
                {
                    Device device = new Device(deviceID);
                    this.Profile = device.CreateProfile();
                    this.Profile.Name = this._name;
                }
                else
                {
                    // Loads the already linked profile for this device by its id.
                    this.Profile = new Profile((Guid)profileId);
                }
            }
            else
            {
                // When no row matches, _id keeps the fresh Guid from its initializer rather than
                // the id argument, and Version stays 0.
                Device dev = new Device(deviceID);
                this.Profile = dev.CreateProfile();
                this.Profile.Name = this._name;
                // No stored set has this id, so this is a new set, the user's own. Default sets
                // come with the template, and DBUtils deletes at start those the template lacks.
                this.State = ProfileStateEnum.User;
            }

            reader.Close();

            // Runs after either branch, so the activation apps are read for the final _id. For an
            // id with no stored rows the list comes back empty.
            loadActivationApplications();
        }

        /// <summary>
        /// create a new master profile for the device
        /// the master profile is not saved yet
        /// </summary>
        public static MasterProfile CreateMasterProfile(Guid deviceId)
        {
            // The constructor already gives the instance a device profile, because a new Guid has
            // no stored row. That profile is then replaced by another created the same way. The
            // instance's ID is the initializer's Guid, not the one passed here.
            MasterProfile mp = new MasterProfile(Guid.NewGuid(), deviceId);
            mp.Profile = new Device(deviceId).CreateProfile();
            return mp;
        }

        /// <summary>
        /// create a new empty master profile
        /// </summary>
        public static MasterProfile CreateMasterProfile()
        {
            // The result has no Profile. A caller must assign one before code that reads
            // Profile.Device, such as SetActive.
            MasterProfile mp = new MasterProfile();
            return mp;
        }

        public Guid ID
        {
            get { return _id; }
            set { _id = value; }
        }

        public String Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public ProfileStateEnum State
        {
            get { return _state; }
            set { _state = value; }
        }

        /// <summary>
        /// Read from the Version column when the row exists. Save never writes it, while createCopy
        /// copies it into the new row.
        /// </summary>
        public Int32 Version { get; set; }

        public Profile Profile
        {
            // The first read of a profile with no parent sets Parent to this master profile, so a
            // profile assigned through the setter gets its back-link lazily. Code that reads
            // _profile directly skips that step.
            get
            {
                if (_profile != null && _profile.Parent == null) _profile.Parent = this;
                return _profile;
            }
            set { _profile = value; }
        }

        /// <summary>
        /// activation applications for master profile
        /// </summary>
        public List<String> ActivationApps
        {
            // Returns the live list, so edits made by callers are exactly what Save writes after
            // it deletes the stored rows.
            get { return _activationApps; }
            set { _activationApps = value; }
        }

        /// <summary>
        /// returns all master profiles
        /// </summary>
        public static List<ProfileInfoStruct> GetMasterProfiles()
        {
            // Lists every master profile row sorted by name without loading any profiles. Each row
            // is turned into a ProfileInfoStruct with its State parsed back from the stored
            // integer.
            List<ProfileInfoStruct> ret = new List<ProfileInfoStruct>();

            String cmdText = @"
                select distinct 
                    mp.id, mp.Name,mp.State
                from 
                    MasterProfiles mp
                order by mp.Name";

            DbDataReader reader = (DbDataReader)BLManager.DBM.ExecuteReader(cmdText);
            while (reader.Read())
            {
                ProfileInfoStruct mpis = new ProfileInfoStruct();
                mpis.ID = (Guid)reader["id"];
                mpis.Name = (String)reader["Name"];
                mpis.State = (ProfileStateEnum)Enum.Parse(typeof(ProfileStateEnum), ((Int32)reader["State"]).ToString());
                ret.Add(mpis);
            }
            reader.Close();

            return ret;
        }

        /// <summary>
        /// returns all master profiles of a device
        /// </summary>
        /// <param name="deviceID"></param>
        public static List<ProfileInfoStruct> GetMasterProfiles(Guid deviceID)
        {
            // Lists master profiles with at least one linked profile whose DeviceID matches. The
            // inner joins drop master profiles with no such link, and distinct folds a master
            // profile with several matching profiles into one row.
            List<ProfileInfoStruct> ret = new List<ProfileInfoStruct>();

            SQLiteParameter[] parameters = new SQLiteParameter[]
            {
                new SQLiteParameter("@deviceID", deviceID)
            };

            String cmdText = @"
                select distinct 
                    mp.id, mp.Name,mp.State
                from 
                    MasterProfiles mp
                inner join 
                    MasterProfileProfiles mpp on mpp.MasterProfileID = mp.id
                inner join 
                    Profiles p on mpp.ProfileID = p.id and p.DeviceID = @deviceID
                order by mp.Name";

            DbDataReader reader = (DbDataReader)BLManager.DBM.ExecuteReader(cmdText, parameters);
            while (reader.Read())
            {
                ProfileInfoStruct mpis = new ProfileInfoStruct();
                mpis.ID = (Guid)reader["id"];
                mpis.Name = (String)reader["Name"];
                mpis.State = (ProfileStateEnum)Enum.Parse(typeof(ProfileStateEnum), ((Int32)reader["State"]).ToString());
                ret.Add(mpis);
            }
            reader.Close();

            return ret;
        }

        /// <summary>
        /// returns all master profiles of the connected devices
        /// </summary>
        public static List<ProfileInfoStruct> GetMasterProfilesForConnectedDevices()
        {
            List<ProfileInfoStruct> ret = new List<ProfileInfoStruct>();
            // With no connected devices an empty list comes back before any SQL is built.
            if (BLManager.ConnectedDevices.Count <= 0) return ret;

            // Builds one parameter and one OR term per device, numbered from 0. With two devices
            // devStr becomes ' (p.DeviceID = @dev0) or  (p.DeviceID = @dev1) or '. Cutting the
            // last three characters drops the final 'or ' and leaves a trailing space.
            List<SQLiteParameter> parameters = new List<SQLiteParameter>();
            String devStr = "";
            Int32 i = 0;
            foreach (DeviceInfoStruct ddi in BLManager.ConnectedDevices)
            {
                parameters.Add(new SQLiteParameter("@dev" + i, ddi.ID));
                devStr += " (p.DeviceID = @dev" + i.ToString() + ") or ";
                i++;
            }
            // After at least one device the string is longer than three characters, so the
            // Substring below always gets a non-negative length.
            if (devStr.Length < 3 || devStr == "")
                return ret;
            devStr = devStr.Substring(0, devStr.Length - 3);

            // The join condition also accepts any Profiles row when mp.State is 2. Such master
            // profiles are listed whatever devices are connected, as long as they have a
            // MasterProfileProfiles row and the Profiles table is not empty.
            String cmdText = @"
                select distinct 
                    mp.id, mp.Name, mp.State
                from 
                    MasterProfiles mp
                inner join 
                    MasterProfileProfiles mpp on mpp.MasterProfileID = mp.id
                inner join 
                    Profiles p on (mpp.ProfileID = p.id and (" + devStr + @")) or mp.State = 2
            order by mp.Name";

            DbDataReader reader = (DbDataReader)BLManager.DBM.ExecuteReader(cmdText, parameters.ToArray());
            while (reader.Read())
            {
                ProfileInfoStruct mpis = new ProfileInfoStruct();
                mpis.ID = (Guid)reader["id"];
                mpis.Name = (String)reader["Name"];
                mpis.State = (ProfileStateEnum)Enum.Parse(typeof(ProfileStateEnum), ((Int32)reader["State"]).ToString());
                // One fixed id is left out of the result even when its row matches the query.
                if (mpis.ID != new Guid("{cba14f9e-f4c7-4a57-9f2b-a404593ba25d}"))
                    ret.Add(mpis);
            }
            reader.Close();

            return ret;
        }

        /// <summary>
        /// Reads the App values stored under this master profile's id into a new list and swaps it
        /// in. A list reference taken earlier from ActivationApps then no longer follows the loaded
        /// state.
        /// </summary>
        internal void loadActivationApplications()
        {
            SQLiteParameter[] parameters = new SQLiteParameter[]
            {
                new SQLiteParameter("@profileId",this._id)
            };

            DbDataReader dr = BLManager.DBM.ExecuteReader(@"
                select App from 
                    ActivationApplications
                where 
                    ProfileID = @profileId", parameters) as DbDataReader;
            List<String> tempActApp = new List<string>();

            while (dr.Read())
            {
                tempActApp.Add((String)dr["App"]);
            }
            dr.Close();

            this._activationApps = tempActApp;
        }

        /// <summary>
        /// checks if the left click is present in the default layer mapping
        /// </summary>
        public Boolean IsLeftClickPresentInMapping
        {
            // Returns true without scanning when there is no profile or the device is not a mouse.
            get
            {
                if (_profile == null) return true;
                if (_profile.Device.DeviceType != DeviceType.Mouse) return true;

                // Only layer 0 is scanned. A mapping counts only when its press list and its
                // release list each hold exactly one KeyboardAction with HidPage 9 and HidId 1. A
                // press list of two actions, or a null release list, does not count.
                foreach (Mapping mapping in _profile.Layers[0])
                {
                    if (
                        mapping.Action.ActionLists.press != null && mapping.Action.ActionLists.press.Count == 1 &&
                        mapping.Action.ActionLists.press[0] is KeyboardAction &&
                        ((KeyboardAction)mapping.Action.ActionLists.press[0]).HidPage == 9 &&
                        ((KeyboardAction)mapping.Action.ActionLists.press[0]).HidId == 1 &&

                        mapping.Action.ActionLists.release != null && mapping.Action.ActionLists.release.Count == 1 &&
                        mapping.Action.ActionLists.release[0] is KeyboardAction &&
                        ((KeyboardAction)mapping.Action.ActionLists.release[0]).HidPage == 9 &&
                        ((KeyboardAction)mapping.Action.ActionLists.release[0]).HidId == 1
                        )
                        return true;
                }
                // Reached only when no layer-0 mapping matched.
                return false;
            }
        }

        /// <summary>
        /// saves on client
        /// </summary>
        public Boolean Save(Boolean alreadyInTransaction)
        {
            return Save(alreadyInTransaction, false);
        }

        /// <summary>
        /// saves on client
        /// </summary>
        /// <param name="alreadyInTransaction"></param>
        public Boolean Save(Boolean alreadyInTransaction, Boolean overwriteDefaultProfile)
        {
            // When alreadyInTransaction is true the caller owns the transaction. This method then
            // neither commits nor rolls back, and after a false result the rollback is left to the
            // caller.
            if (!alreadyInTransaction)
                BLManager.DBM.BeginTransaction();

            // The order is: linked profile, then the MasterProfiles row, then the activation
            // applications, then the link row. The profile is saved through the Profile getter, so
            // its Parent is set first.
            try
            {
                //save also the client profile
                if (_profile != null)
                    Profile.Save(true, overwriteDefaultProfile);

                SQLiteParameter[] parameters = new SQLiteParameter[] 
                { 
                    new SQLiteParameter("@mpID",this._id)
                };

                String cmdText = @"
                    select
                        id
                    from
                        MasterProfiles
                    where
                        id = @mpID";

                // A null scalar means no row with this id exists yet, so the insert path runs.
                // Otherwise the update path runs against the id that was found.
                Object p = BLManager.DBM.ExecuteScalar(cmdText, parameters);
                if (p == null)
                {
                    // object not saved yet, insert
                    String uniqueName = BLManager.GetUniqueMasterProfileName(_name, 100);
                    // A null name from GetUniqueMasterProfileName abandons the save and returns
                    // false, after a rollback if this method began the transaction.
                    if (uniqueName == null)
                    {
                        if (!alreadyInTransaction)
                            BLManager.DBM.RollbackTransaction();
                        return false;
                    }

                    // _name is overwritten with the unique name, so callers see the stored name
                    // once the call returns.
                    _name = uniqueName;

                    parameters = new SQLiteParameter[] 
                    { 
                        new SQLiteParameter("@id",this._id), 
                        new SQLiteParameter("@name",this._name), 
                        new SQLiteParameter("@state",this._state)
                    };

                    // The insert writes id, Name and State only, so Version is not part of it.
                    cmdText = @"
                        insert into MasterProfiles
                            (id, Name, State)
                        values
                            (@id, @name, @state)";

                    BLManager.DBM.ExecuteNonQuery(cmdText, parameters);
                }
                else
                {
                    // object already saved, update only
                    parameters = new SQLiteParameter[] 
                    { 
                        new SQLiteParameter("@id",(Guid)p)
                    };

                    cmdText = @"
                            select
                                Name
                            from
                                MasterProfiles
                            where
                                id = @id";

                    Object name = BLManager.DBM.ExecuteScalar(cmdText, parameters);
                    // The comparison ignores case, so a rename that only changes letter case skips
                    // the uniqueness check. For example, a stored 'Game' and a new 'GAME' go
                    // straight to the update, which stores 'GAME'.
                    if (((String)name).ToLowerInvariant() != _name.ToLowerInvariant())
                    {
                        // check if name is modified
                        String uniqueName = BLManager.GetUniqueMasterProfileName(_name, 100);
                        if (uniqueName == null)
                        {
                            if (!alreadyInTransaction)
                                BLManager.DBM.RollbackTransaction();
                            return false;
                        }

                        _name = uniqueName;
                    }

                    parameters = new SQLiteParameter[] 
                    { 
                        new SQLiteParameter("@id",this._id),
                        new SQLiteParameter("@name",this._name),
                        new SQLiteParameter("@state",this._state)
                    };

                    // The update writes Name and State only, and the stored Version is left as it
                    // is.
                    cmdText = @"
                        update MasterProfiles
                        set
                            Name = @name,
                            State = @state
                        where
                            id = @id";

                    BLManager.DBM.ExecuteNonQuery(cmdText, parameters);
                }

                parameters = new SQLiteParameter[] 
                { 
                    new SQLiteParameter("@id",this._id)
                };
                // Activation applications are replaced, not merged. Every stored row for this id
                // is deleted and the current list reinserted, so an empty list clears them all.
                BLManager.DBM.ExecuteNonQuery(@"
                    delete from 
                        ActivationApplications
                    where 
                        ProfileID = @id", parameters);

                saveActivationApplications(this._id);

                // The link row is inserted only when this exact pair is missing, so repeated saves
                // do not duplicate it. Links to other profiles of the same master profile are left
                // untouched.
                if (_profile != null)
                {
                    parameters = new SQLiteParameter[] 
                    { 
                        new SQLiteParameter("@mpid", this._id),
                        new SQLiteParameter("@pid",this.Profile.ID)
                    };
                    cmdText = @"
                        select ProfileID from
                            MasterProfileProfiles
                        where 
                            ProfileID = @pid and MasterProfileID = @mpid";

                    p = BLManager.DBM.ExecuteScalar(cmdText, parameters);
                    if (p == null)
                    {
                        // object not saved yet, insert
                        parameters = new SQLiteParameter[] 
                        { 
                            new SQLiteParameter("@mpid",this._id),
                            new SQLiteParameter("@pid",this.Profile.ID)
                        };

                        cmdText = @"
                        insert into
                            MasterProfileProfiles
                            (ProfileID, MasterProfileID)
                        values
                            (@pid, @mpid)";

                        BLManager.DBM.ExecuteNonQuery(cmdText, parameters);
                    }
                }
                if (!alreadyInTransaction)
                    BLManager.DBM.CommitTransaction();
                return true;
            }
            catch (Exception ex)
            {
                // Any exception is logged and turned into false. The rollback happens only when
                // the transaction was begun here.
                Utilities.LogWriter.LogSystem(ex.ToString());
                if (!alreadyInTransaction)
                    BLManager.DBM.RollbackTransaction();
                return false;
            }
        }

        /// <summary>
        /// Runs in its own transaction and passes false for overwriteDefaultProfile.
        /// </summary>
        public Boolean Save()
        {
            return Save(false);
        }

        /// <summary>
        /// save the activation applications
        /// </summary>
        /// <param name="profId"></param>
        private void saveActivationApplications(Guid profId)
        {
            // Inserts one row per list entry under profId with no duplicate check. Because Save
            // deletes the old rows first, a name listed twice becomes two stored rows.
            foreach (String actApp in _activationApps)
            {
                SQLiteParameter[] parameters = new SQLiteParameter[]
                {
                    new SQLiteParameter("@app",actApp),
                    new SQLiteParameter("@p",profId)
                };
                //insert
                BLManager.DBM.ExecuteNonQuery(@"
                    insert into  
                        ActivationApplications
                        (App, ProfileID)
                    values
                        (@app, @p)", parameters);
            }
        }

        public void SetActive()
        {
            SetActive(false);
        }

        /// <summary>
        /// userInteraction only decides whether the profile is recorded as the last one selected.
        /// The mappings fed to the driver are the same either way.
        /// </summary>
        public void SetActive(Boolean userInteraction)
        {
            // Builds one DataFeeed per connected device and sends them together in a single
            // FeedMapping call. With no devices, an empty list is fed.
            List<DataFeeed> datafeeders = new List<DataFeeed>();
            foreach (DeviceInfoStruct mInfo in BLManager.ConnectedDevices)
            {
                // Each device's profile is loaded afresh from the database for this master profile
                // id, so in-memory edits to this.Profile are not what gets fed. A device with no
                // linked profile gets a newly created one.
                Profile prof = new MasterProfile(this._id, mInfo.ID).Profile;
                Mappings mappings = new Mappings();
                // Mappings from every alternator layer are cloned into one flat collection. Each
                // clone is stamped with its alternator key, and the loaded profile's own mappings
                // stay unchanged.
                foreach (KeyValuePair<int, String> alt in prof.Alternators)
                {
                    List<Mapping> ms = prof.GetMappings(alt.Key);
                    foreach (Mapping m in ms)
                    {
                        ProfileMapping tempNewClone = (ProfileMapping)m.Clone();
                        tempNewClone.Alternator = alt.Key;
                        mappings.Add(tempNewClone);
                    }
                }

                // Mirroring is applied to the flat collection only, not to the stored profile.
                if (prof.IsLeftHanded)
                {
                    Profile.MirrorButtons(prof.Device.PhysicalID, mappings);
                }

                // Extra mappings are added only for the device whose HID equals zFREEPID. Its
                // settings are read as FREESettings.
                if ((new DriverCommunication.DeviceHID(prof.Device.PhysicalID)).Equals(BusDriverWrapper.zFREEPID))
                {
                    FREESettings fs = prof.Settings as FREESettings;


                    // Four combined mappings are added on alternator 0 and page 0x09, with HID 9,
                    // 15, 13 and 11. Each merges the action lists of two d-pad directions, taken
                    // in order: up with right, up with left, down with left, and down with right.
                    ProfileMapping up_right = new ProfileMapping();
                    up_right.Alternator = 0;
                    up_right.Page = 0x09;
                    up_right.HID = new Int32[] { 9 };
                    up_right.Action = new ProfileAction();
                    up_right.Action.ActionLists = ActionListCollection.Merge(mappings[FreeConstants.HS_DPad_Up].Action.ActionLists, mappings[FreeConstants.HS_DPad_Right].Action.ActionLists);
                    mappings.Add(up_right);

                    ProfileMapping up_left = new ProfileMapping();
                    up_left.Alternator = 0;
                    up_left.Page = 0x09;
                    up_left.HID = new Int32[] { 15 };
                    up_left.Action = new ProfileAction();
                    up_left.Action.ActionLists = ActionListCollection.Merge(mappings[FreeConstants.HS_DPad_Up].Action.ActionLists, mappings[FreeConstants.HS_DPad_Left].Action.ActionLists);
                    mappings.Add(up_left);

                    ProfileMapping down_left = new ProfileMapping();
                    down_left.Alternator = 0;
                    down_left.Page = 0x09;
                    down_left.HID = new Int32[] { 13 };
                    down_left.Action = new ProfileAction();
                    down_left.Action.ActionLists = ActionListCollection.Merge(mappings[FreeConstants.HS_DPad_Down].Action.ActionLists, mappings[FreeConstants.HS_DPad_Left].Action.ActionLists);
                    mappings.Add(down_left);

                    ProfileMapping down_right = new ProfileMapping();
                    down_right.Alternator = 0;
                    down_right.Page = 0x09;
                    down_right.HID = new Int32[] { 11 };
                    down_right.Action = new ProfileAction();
                    down_right.Action.ActionLists = ActionListCollection.Merge(mappings[FreeConstants.HS_DPad_Down].Action.ActionLists, mappings[FreeConstants.HS_DPad_Right].Action.ActionLists);
                    mappings.Add(down_right);

                    // When enabled, the four left-joystick corner mappings are overwritten with
                    // merges of their two neighbouring directions, for example upper-right from up
                    // and right. Whatever was mapped to a corner before is replaced.
                    if (fs.LeftJoystickAutoCorners)
                    {
                        mappings[FreeConstants.HS_LJ_UpperRight].Action.ActionLists = ActionListCollection.Merge(mappings[FreeConstants.HS_LJ_Up].Action.ActionLists, mappings[FreeConstants.HS_LJ_Right].Action.ActionLists);
                        mappings[FreeConstants.HS_LJ_UpperLeft].Action.ActionLists = ActionListCollection.Merge(mappings[FreeConstants.HS_LJ_Up].Action.ActionLists, mappings[FreeConstants.HS_LJ_Left].Action.ActionLists);
                        mappings[FreeConstants.HS_LJ_LowerLeft].Action.ActionLists = ActionListCollection.Merge(mappings[FreeConstants.HS_LJ_Down].Action.ActionLists, mappings[FreeConstants.HS_LJ_Left].Action.ActionLists);
                        mappings[FreeConstants.HS_LJ_LowerRight].Action.ActionLists = ActionListCollection.Merge(mappings[FreeConstants.HS_LJ_Down].Action.ActionLists, mappings[FreeConstants.HS_LJ_Right].Action.ActionLists);
                    }

                    // The same corner overwrite is done for the right joystick when its own flag
                    // is set.
                    if (fs.RightJoystickAutoCorners)
                    {                                                                                                                                                                                                                                                  
                        mappings[FreeConstants.HS_RJ_UpperRight].Action.ActionLists = ActionListCollection.Merge(mappings[FreeConstants.HS_RJ_Up].Action.ActionLists, mappings[FreeConstants.HS_RJ_Right].Action.ActionLists);
                        mappings[FreeConstants.HS_RJ_UpperLeft].Action.ActionLists = ActionListCollection.Merge(mappings[FreeConstants.HS_RJ_Up].Action.ActionLists, mappings[FreeConstants.HS_RJ_Left].Action.ActionLists);
                        mappings[FreeConstants.HS_RJ_LowerLeft].Action.ActionLists = ActionListCollection.Merge(mappings[FreeConstants.HS_RJ_Down].Action.ActionLists, mappings[FreeConstants.HS_RJ_Left].Action.ActionLists);
                        mappings[FreeConstants.HS_RJ_LowerRight].Action.ActionLists = ActionListCollection.Merge(mappings[FreeConstants.HS_RJ_Down].Action.ActionLists, mappings[FreeConstants.HS_RJ_Right].Action.ActionLists);
                    }
                }

                // hot key macro ids:
                Dictionary<Mapping, Guid> mappingWithMacroId = new Dictionary<Mapping, Guid>();

                // Hotkey macro ids are collected only for physical ids that start with this
                // prefix, compared without regard to case. For any other device the dictionary is
                // fed empty.
                if (mInfo.PhysicalID.StartsWith(@"VID_1038&PID_1100", StringComparison.InvariantCultureIgnoreCase))
                {
                    foreach (KeyValuePair<int, string> hotkeyAlternator in prof.GetHotKeyAlternators())
                    {
                        // Alternators listed by GetHotKeyAlternators but with no entry in
                        // HotKeyLayers are skipped.
                        if (prof.HotKeyLayers.Keys.Contains(hotkeyAlternator.Key))
                        {
                            foreach (Mapping hotKeyMapping in prof.HotKeyLayers[hotkeyAlternator.Key])
                            {
                                // A hotkey with no matching hotspot has no key codes to send.
                                if (hotKeyMapping.HID == null)
                                {
                                    continue;
                                }

                                // The first HID code is turned into a position through
                                // BLManager.HIDToPosition, and that position is looked up together
                                // with the mapping's own alternator.
                                Guid macroID = prof.getHotKeyMacroID(BLManager.HIDToPosition[hotKeyMapping.HID[0]], hotKeyMapping.Alternator);

                                // Every hotkey mapping with a HID gets an entry: its macro id, or
                                // the all-ones Guid when the lookup returns Guid.Empty. Adding the
                                // same mapping twice would throw.
                                if (macroID != Guid.Empty)
                                {
                                    mappingWithMacroId.Add(hotKeyMapping, macroID);
                                }
                                else
                                {
                                    mappingWithMacroId.Add(hotKeyMapping, new Guid("ffffffffffffffffffffffffffffffff"));
                                }
                            }
                        }
                    }
                }
                
                // The custom triggers are copied into a new list before being handed to DataFeeed.
                DataFeeed data = new DataFeeed(prof.Device.PhysicalID, prof.StartupAction, new List<CustomTrigger>(prof.CustomTriggers), mappings, mappingWithMacroId, prof.Settings, prof.IsInGameMode);
                datafeeders.Add(data);
            }

            // After feeding, this instance becomes the driver profile. The last selected device is
            // taken from this.Profile, not from the per-device copies, so Profile must be set.
            BLManager.ComsManager.FeedMapping(datafeeders);
            BLManager.DriverProfile = this;
            UserSettings.LastSelectedDevice = this.Profile.Device.ID;

            if (userInteraction)
                UserSettings.LastSelectedProfile = this.ID;

            // The tooltip shows this master profile's name, and the Sensei profile names are
            // reloaded last.
            BLManager.UpdateNotificationToolTip(this._name);
            BLManager.LoadSenseiProfileNames();
        }

        /// <summary>
        /// create a copy from this master profile
        /// </summary>
        public Boolean CreateCopy()
        {
            // The copy is written by changing this instance. After success, its ID, Name and State
            // describe the new copy rather than the source.
            return createCopy(this);
        }

        /// <summary>
        /// create a copy 
        /// </summary>
        /// <param name="id"></param>
        /// <param name="deviceID"></param>
        public static Guid CreateCopy(Guid id, Guid deviceID, ref String name)
        {
            // Loads the master profile for one device, renames it to the requested name and copies
            // it. name comes back holding the unique name actually stored. The method returns
            // Guid.Empty when the copy fails.
            MasterProfile mp = new MasterProfile(id, deviceID);
            mp.Name = name;
            if (mp.CreateCopy())
            {
                name = mp.Name;
                return mp.ID;
            }
            return Guid.Empty;
        }

        private Boolean createCopy(MasterProfile mp)
        {
            // Opens its own transaction, so every insert below commits or rolls back together.
            BLManager.DBM.BeginTransaction();
            try
            {
                // The source id and the id of this instance's own device profile are kept before
                // the instance is changed. They are used later to find the remaining linked
                // profiles.
                Guid id = mp.ID;
                Guid newId = Guid.NewGuid();
                Guid clientProfileId = _profile.ID;

                mp.ID = newId;
                mp.Name = BLManager.GetUniqueMasterProfileName(mp.Name, 100);
                mp.State = ProfileStateEnum.User;

                // The copy keeps Version and the activation apps, but it is always a User set with
                // a name made unique.
                String cmdText = @"
                            insert into MasterProfiles
                                (id, Name, State, Version)
                            values
                                (@newId, @name, @state, @version)";

                SQLiteParameter[] parameters = new SQLiteParameter[]
                        {
                            new SQLiteParameter("@newId", mp.ID), 
                            new SQLiteParameter("@state", (Int32)mp.State), 
                            new SQLiteParameter("@name", mp.Name),
                            new SQLiteParameter("@version", mp.Version)
                        };

                BLManager.DBM.ExecuteNonQuery(cmdText, parameters);

                foreach (String activationApp in mp.ActivationApps)
                {
                    parameters = new SQLiteParameter[] 
                    { 
                        new SQLiteParameter("@newProfileId", mp.ID),
                        new SQLiteParameter("@app", activationApp)
                    };

                    cmdText = @"
                        insert into ActivationApplications
                            (App, ProfileID)
                        values
                            (@app, @newProfileId)";

                    BLManager.DBM.ExecuteNonQuery(cmdText, parameters);
                }

                //update ids
                Dictionary<Guid, Guid> actionReplacement = new Dictionary<Guid, Guid>();
                // The device profile gets a new id, and each of its actions gets one too. The
                // old-to-new pairs go into actionReplacement so mappings can be pointed at the
                // renumbered actions. A repeated action id makes Add throw, which rolls the whole
                // copy back.
                mp.Profile.ID = Guid.NewGuid();
                foreach (Action action in mp.Profile.Actions)
                {
                    actionReplacement.Add(action.ID, Guid.NewGuid());
                    action.ID = actionReplacement[action.ID];
                    action.Parent = mp.Profile;
                    action.IsDirty = true;
                }

                foreach (KeyValuePair<int, String> alt in mp.Profile.Alternators)
                {
                    foreach (Mapping mapping in mp.Profile.Layers[alt.Key])
                    {
                        mapping.ID = Guid.NewGuid();
                        // Action ids that are not in the dictionary are kept unchanged.
                        mapping.Action.ID = actionReplacement.ContainsKey(mapping.Action.ID) ? actionReplacement[mapping.Action.ID] : mapping.Action.ID;
                        // DefaultAction may be null, as in the loop over the other profiles, so it
                        // is checked first.
                        if (mapping.DefaultAction != null)
                            mapping.DefaultAction.ID = actionReplacement.ContainsKey(mapping.DefaultAction.ID) ? actionReplacement[mapping.DefaultAction.ID] : mapping.DefaultAction.ID;
                        mapping.Parent = mp.Profile;
                        mapping.IsDirty = true;
                    }
                }

                mp.Profile.State = ProfileStateEnum.User;
                // Saved inside this transaction once all ids are replaced, with State forced to
                // User and every action and mapping flagged dirty above.
                mp.Profile.Save(true);

                parameters = new SQLiteParameter[] 
                { 
                    new SQLiteParameter("@mpId", mp.ID), 
                    new SQLiteParameter("@pId", mp.Profile.ID)
                };

                cmdText = @"
                        insert into MasterProfileProfiles
                            (MasterProfileID, ProfileID)
                        values
                            (@mpId, @pId)";

                BLManager.DBM.ExecuteNonQuery(cmdText, parameters);

                // Every other profile linked to the source master profile is copied the same way.
                // The instance's own profile is excluded because it was copied just above.
                cmdText = @"
                    select ProfileID from MasterProfileProfiles
                    where
                        MasterProfileID = @mpid and ProfileID <> @pid";

                parameters = new SQLiteParameter[]
                {
                    new SQLiteParameter("@mpid", id), 
                    new SQLiteParameter("@pid", clientProfileId)
                };

                // The reader stays open while each listed profile is loaded, renumbered, saved and
                // linked to the new master profile.
                var dr = BLManager.DBM.ExecuteReader(cmdText, parameters) as DbDataReader;
                while (dr.Read())
                {
                    Guid profileId = (Guid)dr["ProfileID"];
                    Profile profile = new Profile(profileId);
                    // A new dictionary is made per profile, so action ids are renumbered
                    // independently within each copied profile.
                    actionReplacement = new Dictionary<Guid, Guid>();
                    profile.ID = Guid.NewGuid();
                    foreach (Action action in profile.Actions)
                    {
                        actionReplacement.Add(action.ID, Guid.NewGuid());
                        action.ID = actionReplacement[action.ID];
                        action.Parent = profile;
                        action.IsDirty = true;
                    }

                    foreach (KeyValuePair<int, String> alt in profile.Alternators)
                    {
                        foreach (Mapping mapping in profile.Layers[alt.Key])
                        {
                            mapping.ID = Guid.NewGuid();
                            mapping.Action.ID = actionReplacement.ContainsKey(mapping.Action.ID) ? actionReplacement[mapping.Action.ID] : mapping.Action.ID;
                            if (mapping.DefaultAction != null)
                                mapping.DefaultAction.ID = actionReplacement.ContainsKey(mapping.DefaultAction.ID) ? actionReplacement[mapping.DefaultAction.ID] : mapping.DefaultAction.ID;
                            mapping.Parent = profile;
                            mapping.IsDirty = true;
                        }
                    }

                    profile.State = ProfileStateEnum.User;
                    profile.Save(true);

                    parameters = new SQLiteParameter[] 
                    { 
                        new SQLiteParameter("@mpId", mp.ID), 
                        new SQLiteParameter("@pId", profile.ID)
                    };

                    cmdText = @"
                        insert into MasterProfileProfiles
                            (MasterProfileID, ProfileID)
                        values
                            (@mpId, @pId)";

                    BLManager.DBM.ExecuteNonQuery(cmdText, parameters);
                }
                dr.Close();


                // Commits the master profile row, activation apps, all copied profiles and their
                // links at once.
                BLManager.DBM.CommitTransaction();
                return true;
            }
            catch (Exception ex)
            {
                Utilities.LogWriter.LogSystem(ex.ToString());
                BLManager.DBM.RollbackTransaction();
                return false;
            }
        }

        public static Boolean Delete(Guid masterProfileId)
        {
            // Passing false for deleteIfDefault means a stored State of 1 is refused.
            return Delete(masterProfileId, false);
        }

        public static Boolean Delete(Guid masterProfileId, Boolean deleteIfDefault)
        {
            SQLiteParameter[] parameters = new SQLiteParameter[] 
            { 
                new SQLiteParameter("@id", masterProfileId)
            };

            String cmdText = @"
                    select 
                        State
                    from 
                        MasterProfiles 
                    where 
                        id = @id";
            // A missing row or a null State returns false without opening a transaction. A stored
            // State of 1 is also refused unless deleteIfDefault is true.
            Object readState = BLManager.DBM.ExecuteScalar(cmdText, parameters);
            if (readState == null || readState == DBNull.Value)
                return false;
            if (!deleteIfDefault)
                if ((Int32)readState == 1) return false;

            BLManager.DBM.BeginTransaction();

            try
            {
                parameters = new SQLiteParameter[] 
                { 
                    new SQLiteParameter("@id",masterProfileId)
                };

                cmdText = @"
                    select
                        ProfileID as id
                    from
                        MasterProfileProfiles
                    where 
                        MasterProfileID = @id";

                // Linked profile ids are gathered and the reader closed before any Profile.Delete
                // runs, so no delete happens while the reader is open.
                DbDataReader dr = BLManager.DBM.ExecuteReader(cmdText, parameters) as DbDataReader;
                List<Guid> toDelProf = new List<Guid>();
                while (dr.Read())
                {
                    toDelProf.Add((Guid)dr["id"]);
                }
                dr.Close();

                foreach (Guid id in toDelProf)
                {
                    Profile.Delete(id, true);
                }

                parameters = new SQLiteParameter[] 
                { 
                    new SQLiteParameter("@id", masterProfileId)
                };

                // Activation applications are keyed by the master profile id, so they are removed
                // here directly rather than through the profiles.
                cmdText = @"
                    delete from
                        ActivationApplications
                    where 
                        ProfileID = @id";

                BLManager.DBM.ExecuteNonQuery(cmdText, parameters);

                parameters = new SQLiteParameter[] 
                { 
                    new SQLiteParameter("@id", masterProfileId)
                };

                cmdText = @"
                    delete from
                        MasterProfiles
                    where 
                        id = @id";

                BLManager.DBM.ExecuteNonQuery(cmdText, parameters);

                BLManager.DBM.CommitTransaction();

                // PreviousProfile is cleared only after a successful commit, and only when it
                // points at the deleted id.
                if (BLManager.PreviousProfile != null && BLManager.PreviousProfile.ID == masterProfileId)
                    BLManager.PreviousProfile = null;

                return true;
            }
            catch (Exception ex)
            {
                Utilities.LogWriter.LogSystem(ex.ToString());
                BLManager.DBM.RollbackTransaction();
                return false;
            }
        }

        public static MasterProfile GetMasterProfileByAppName(String applicationName)
        {
            // Passes Guid.Empty, so a match is loaded for the first connected device.
            return GetMasterProfileByAppName(applicationName, Guid.Empty);
        }

        public static MasterProfile GetMasterProfileByAppName(String applicationName, Guid deviceID)
        {
            // With no devices, null comes back early. The guard also keeps the Substring below
            // from getting a negative length on an empty string.
            if (BLManager.ConnectedDevices.Count == 0) return null;

            // Device parameters are numbered from 1. With devices A and B, str becomes '
            // p.DeviceID = @devId1 or  p.DeviceID = @devId2 or '. Dropping the last four
            // characters removes the trailing ' or '.
            ArrayList parameters = new ArrayList();
            parameters.Add(new SQLiteParameter("@appName", applicationName));

            String str = "";
            Int32 i = 1;
            foreach (DeviceInfoStruct dis in BLManager.ConnectedDevices)
            {
                parameters.Add(new SQLiteParameter("@devId" + i.ToString(), dis.ID));
                str += " p.DeviceID = @devId" + i.ToString() + " or ";
                i++;
            }
            str = str.Substring(0, str.Length - 4);

            // ActivationApplications.ProfileID is joined as a master profile id. The master
            // profile must also link to a profile of a connected device, and app names are
            // compared ignoring case.
            String cmdText = @"select
                    distinct aa.ProfileID
                from 
                    ActivationApplications aa
                inner join MasterProfileProfiles mpp on mpp.MasterProfileID = aa.ProfileID
                inner join MasterProfiles mp on mp.id = aa.ProfileID
                inner join Profiles p on p.id = mpp.ProfileID and (" + str + @")
                where 
                    LOWER(App) = LOWER(@appName)
                order by mp.State desc, mp.Name asc";

            SQLiteParameter[] parameters2 = (SQLiteParameter[])parameters.ToArray(typeof(SQLiteParameter));

            // ExecuteScalar takes the first row, so the ordering decides among several matches:
            // higher State first, then name A to Z. For example, 'Beta' with State 1 beats 'Alpha'
            // with State 0, while between two State 0 sets 'Alpha' wins.
            Object p = BLManager.DBM.ExecuteScalar(cmdText, parameters2);
            if (p != null)
            {
                // The match is loaded for deviceID when one is given, otherwise for the first
                // connected device.
                if (deviceID != Guid.Empty)
                {
                    return new MasterProfile((Guid)p, deviceID);
                }
                return new MasterProfile((Guid)p, BLManager.ConnectedDevices[0].ID);
            }

            return null;
        }

        public static MasterProfile GetMasterProfileByAppNameRemoveSpaces(String applicationName, Guid deviceID)
        {
            // Works like GetMasterProfileByAppName, except both names are lowered and stripped of
            // space characters before comparing. 'My Game.exe' therefore matches 'mygame.exe',
            // while tabs and other whitespace still count.
            if (BLManager.ConnectedDevices.Count == 0) return null;

            ArrayList parameters = new ArrayList();
            parameters.Add(new SQLiteParameter("@appName", applicationName));

            String str = "";
            Int32 i = 1;
            foreach (DeviceInfoStruct dis in BLManager.ConnectedDevices)
            {
                parameters.Add(new SQLiteParameter("@devId" + i.ToString(), dis.ID));
                str += " p.DeviceID = @devId" + i.ToString() + " or ";
                i++;
            }
            str = str.Substring(0, str.Length - 4);

            String cmdText = @"select
                    distinct aa.ProfileID
                from 
                    ActivationApplications aa
                inner join MasterProfileProfiles mpp on mpp.MasterProfileID = aa.ProfileID
                inner join MasterProfiles mp on mp.id = aa.ProfileID
                inner join Profiles p on p.id = mpp.ProfileID and (" + str + @")
                where 
                    REPLACE(LOWER(App),' ','') = REPLACE(LOWER(@appName),' ','')
                order by mp.State desc, mp.Name asc";

            SQLiteParameter[] parameters2 = (SQLiteParameter[])parameters.ToArray(typeof(SQLiteParameter));

            // Ordering and the device fallback below match the exact-name lookup.
            Object p = BLManager.DBM.ExecuteScalar(cmdText, parameters2);
            if (p != null)
            {
                if (deviceID != Guid.Empty)
                {
                    return new MasterProfile((Guid)p, deviceID);
                }
                return new MasterProfile((Guid)p, BLManager.ConnectedDevices[0].ID);
            }

            return null;
        }

        public static byte[] Export(Guid masterProfileId)
        {
            // Writes into an XML tree under EXPORT: the master profile row, its activation
            // applications and, for each linked profile, its rows from Profiles,
            // ProfileAlternators, CustomTriggers, ProfileMappings and ProfileActions. The UTF-8
            // bytes are then encrypted. Import reads this same layout, so element names and
            // nesting must stay in step with it.
            MemoryStream ms = new MemoryStream();

            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            // No XML declaration is written, so the output starts at the EXPORT element.
            settings.OmitXmlDeclaration = true;
            settings.NewLineOnAttributes = false;
            settings.Encoding = Encoding.UTF8;
            XmlWriter xtw = XmlWriter.Create(ms, settings);

            xtw.WriteStartElement("EXPORT");

            xtw.WriteStartElement("MasterProfiles");
            SQLiteParameter[] parameters = new SQLiteParameter[] { new SQLiteParameter("@mpId", masterProfileId) };
            DbDataReader dr = BLManager.DBM.ExecuteReader("select * from MasterProfiles where id = @mpId", parameters) as DbDataReader;
            // Utils.GetTableXML writes the reader's rows under the current element, and Import
            // reads them back as r elements.
            Utils.GetTableXML(ref xtw, dr);
            dr.Close();
            xtw.WriteEndElement();

            xtw.WriteStartElement("ActivationApplications");
            parameters = new SQLiteParameter[] { new SQLiteParameter("@mpId", masterProfileId) };
            dr = BLManager.DBM.ExecuteReader("select * from ActivationApplications where ProfileID = @mpId", parameters) as DbDataReader;
            Utils.GetTableXML(ref xtw, dr);
            dr.Close();
            xtw.WriteEndElement();

            // Linked profile ids are collected and the reader closed before the per-profile
            // queries run.
            List<Guid> profiles = new List<Guid>();
            parameters = new SQLiteParameter[] { new SQLiteParameter("@mpId", masterProfileId) };
            dr = BLManager.DBM.ExecuteReader("select ProfileID from MasterProfileProfiles where MasterProfileID = @mpId", parameters) as DbDataReader;
            while (dr.Read())
            {
                profiles.Add((Guid)dr[0]);
            }
            dr.Close();
            foreach (Guid prId in profiles)
            {
                // Each Profile element holds its Profiles row directly, followed by one child
                // element per dependent table.
                xtw.WriteStartElement("Profile");
                // Parameter names are matched exactly, so each is spelled as in its SQL.
                parameters = new SQLiteParameter[] { new SQLiteParameter("@pid", prId) };
                dr = BLManager.DBM.ExecuteReader("select * from  Profiles where id = @pid", parameters) as DbDataReader;
                Utils.GetTableXML(ref xtw, dr);
                dr.Close();

                xtw.WriteStartElement("ProfileAlternators");
                parameters = new SQLiteParameter[] { new SQLiteParameter("@pid", prId) };
                dr = BLManager.DBM.ExecuteReader("select * from  ProfileAlternators where ProfileID = @pid", parameters) as DbDataReader;
                Utils.GetTableXML(ref xtw, dr);
                dr.Close();
                xtw.WriteEndElement();

                xtw.WriteStartElement("CustomTriggers");
                parameters = new SQLiteParameter[] { new SQLiteParameter("@pid", prId) };
                dr = BLManager.DBM.ExecuteReader("select * from  CustomTriggers where ProfileID = @pid", parameters) as DbDataReader;
                Utils.GetTableXML(ref xtw, dr);
                dr.Close();
                xtw.WriteEndElement();

                xtw.WriteStartElement("ProfileMappings");
                parameters = new SQLiteParameter[] { new SQLiteParameter("@pid", prId) };
                dr = BLManager.DBM.ExecuteReader("select * from  ProfileMappings where ProfileID = @pid", parameters) as DbDataReader;
                Utils.GetTableXML(ref xtw, dr);
                dr.Close();
                xtw.WriteEndElement();

                xtw.WriteStartElement("ProfileActions");
                parameters = new SQLiteParameter[] { new SQLiteParameter("@pid", prId) };
                dr = BLManager.DBM.ExecuteReader("select * from  ProfileActions  where ProfileID = @pid", parameters) as DbDataReader;
                Utils.GetTableXML(ref xtw, dr);
                dr.Close();
                xtw.WriteEndElement();

                xtw.WriteEndElement();
            }

            xtw.WriteEndElement();

            // Flush pushes buffered XML into the stream before its bytes are taken. ToArray copies
            // the whole buffer whatever the position.
            xtw.Flush();

            ms.Seek(0, SeekOrigin.Begin);
            Crypto c = new Crypto();
            // The XML bytes are encrypted with Crypto's AES method, and Import reverses this with
            // Decrypt_Aes.
            byte[] retVal = c.Encrypt_Aes(ms.ToArray());
            return retVal;
        }

        public static Boolean Import(byte[] data, out Guid masterProfileId)
        {
            // The new master profile id is chosen up front and is assigned to the out parameter
            // even when the import fails.
            masterProfileId = Guid.NewGuid();
            try
            {
                // Maps each exported action id to its new id. The map spans every profile in the
                // file, and for a repeated old id the first pair is the one kept.
                Dictionary<Guid, Guid> action = new Dictionary<Guid, Guid>();

                Crypto c = new Crypto();
                byte[] buffer = c.Decrypt_Aes(data);
                XmlDocument doc = new XmlDocument();
                // A null resolver stops the document from resolving external resources while
                // loading.
                doc.XmlResolver = null;
                doc.Load(new MemoryStream(buffer));
                XmlNodeList nodes;
                // The transaction begins only after decryption and parsing have finished.
                BLManager.DBM.BeginTransaction();

                // Only the first MasterProfiles row is used. Its name is made unique and its id
                // replaced, while its other columns keep their exported values.
                XmlNode xnd = doc.SelectSingleNode("/EXPORT/MasterProfiles/r");
                List<SQLiteParameter> parameters = new List<SQLiteParameter>();
                String cmdText = Utils.GetInsertStatement(ref parameters, "MasterProfiles", xnd);

                String name = Utils.GetParamValue(ref parameters, "Name") as String;
                name = BLManager.GetUniqueMasterProfileName(name, 100);
                Utils.ReplaceParamValue(ref parameters, "Name", name);
                Utils.ReplaceParamValue(ref parameters, "id", masterProfileId);

                BLManager.DBM.ExecuteNonQuery(cmdText, parameters.ToArray());

                nodes = doc.SelectNodes("/EXPORT/ActivationApplications/r");
                foreach (XmlNode xn in nodes)
                {
                    parameters = new List<SQLiteParameter>();
                    cmdText = Utils.GetInsertStatement(ref parameters, "ActivationApplications", xn);
                    // Activation application rows are re-pointed at the new master profile id.
                    Utils.ReplaceParamValue(ref parameters, "ProfileID", masterProfileId);
                    BLManager.DBM.ExecuteNonQuery(cmdText, parameters.ToArray());
                }

                XmlNodeList profiles = doc.SelectNodes("/EXPORT/Profile");
                foreach (XmlNode xnProfile in profiles)
                {
                    // Each profile row is inserted under a new id, with its DeviceID kept as
                    // exported. Its alternators, triggers, actions and mappings are then
                    // re-pointed at that id.
                    XmlNode xndProf = xnProfile.SelectSingleNode("r");
                    parameters = new List<SQLiteParameter>();
                    cmdText = Utils.GetInsertStatement(ref parameters, "Profiles", xndProf);

                    Guid id = Guid.NewGuid();
                    Utils.ReplaceParamValue(ref parameters, "id", id);

                    Guid deviceID = (Guid)Utils.GetParamValue(ref parameters, "DeviceID");
                    Device dev = new Device(deviceID);

                    BLManager.DBM.ExecuteNonQuery(cmdText, parameters.ToArray());

                    //add profile alternators
                    XmlNodeList alts = xnProfile.SelectNodes("ProfileAlternators/r");
                    foreach (XmlNode xn in alts)
                    {
                        parameters = new List<SQLiteParameter>();
                        cmdText = Utils.GetInsertStatement(ref parameters, "ProfileAlternators", xn);
                        Utils.ReplaceParamValue(ref parameters, "ProfileID", id);
                        BLManager.DBM.ExecuteNonQuery(cmdText, parameters.ToArray());
                    }

                    //add custom trigger
                    XmlNodeList ctrigs = xnProfile.SelectNodes("CustomTriggers/r");
                    foreach (XmlNode xn in ctrigs)
                    {
                        parameters = new List<SQLiteParameter>();
                        cmdText = Utils.GetInsertStatement(ref parameters, "CustomTriggers", xn);
                        // Custom triggers get new ids of their own as well as the new profile id.
                        Utils.ReplaceParamValue(ref parameters, "id", Guid.NewGuid());
                        Utils.ReplaceParamValue(ref parameters, "ProfileID", id);
                        BLManager.DBM.ExecuteNonQuery(cmdText, parameters.ToArray());
                    }

                    //add actions
                    XmlNodeList actions = xnProfile.SelectNodes("ProfileActions/r");
                    // Actions are inserted before mappings, so the old-to-new action ids are known
                    // when the mappings are rewritten. Each row still gets its own new id even if
                    // its old id was seen before.
                    foreach (XmlNode xn in actions)
                    {
                        parameters = new List<SQLiteParameter>();
                        cmdText = Utils.GetInsertStatement(ref parameters, "ProfileActions", xn);
                        Guid newGuid = Guid.NewGuid();
                        Guid oldGuid = (Guid)Utils.GetParamValue(ref parameters, "id");
                        if (!action.ContainsKey(oldGuid))
                            action.Add(oldGuid, newGuid);
                        Utils.ReplaceParamValue(ref parameters, "id", newGuid);
                        Utils.ReplaceParamValue(ref parameters, "ProfileID", id);
                        BLManager.DBM.ExecuteNonQuery(cmdText, parameters.ToArray());
                    }

                    //add mappings
                    XmlNodeList mappings = xnProfile.SelectNodes("ProfileMappings/r");
                    foreach (XmlNode xn in mappings)
                    {

                        parameters = new List<SQLiteParameter>();
                        cmdText = Utils.GetInsertStatement(ref parameters, "ProfileMappings", xn);
                        // Action and DefaultAction are remapped only when their old id was seen
                        // among the imported actions, otherwise the exported id is kept. A null
                        // DefaultAction stays null.
                        Guid act = (Guid)Utils.GetParamValue(ref parameters, "Action");
                        if (action.ContainsKey(act))
                            Utils.ReplaceParamValue(ref parameters, "Action", action[act]);

                        Object o = Utils.GetParamValue(ref parameters, "DefaultAction");
                        if (o != DBNull.Value)
                        {
                            Guid act2 = (Guid)o;
                            if (action.ContainsKey(act2))
                                Utils.ReplaceParamValue(ref parameters, "DefaultAction", action[act2]);
                        }

                        Utils.ReplaceParamValue(ref parameters, "id", Guid.NewGuid());
                        Utils.ReplaceParamValue(ref parameters, "ProfileID", id);

                        BLManager.DBM.ExecuteNonQuery(cmdText, parameters.ToArray());
                    }


                    // Links each imported profile to the new master profile.
                    cmdText = @"insert into MasterProfileProfiles(MasterProfileID, ProfileID) values(@MasterProfileID, @ProfileID)";
                    parameters = new List<SQLiteParameter>();
                    parameters.Add(new SQLiteParameter("@MasterProfileID", masterProfileId));
                    parameters.Add(new SQLiteParameter("@ProfileID", id));
                    BLManager.DBM.ExecuteNonQuery(cmdText, parameters.ToArray());
                }

                BLManager.DBM.CommitTransaction();
                return true;
            }
            catch
            {
                // Any failure rolls back and returns false without logging. masterProfileId still
                // holds the new id, which was never committed.
                BLManager.DBM.RollbackTransaction();
                return false;
            }
        }
        /// <summary>
        /// Holds nothing to release, so the body is empty.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
