using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows;
using IxreRia.Actions;
using Utilities;

namespace IxreRia.BLManager.Entities
{
    /// <summary>
    /// A profile row of the local database for one device, with its actions, alternator layers,
    /// mappings, custom triggers and device settings. A master profile holds one profile per
    /// device. It can be saved back, copied, or fed to the driver through its master profile.
    /// </summary>
    public class Profile
    {
        #region Members
        private Guid _id;

        private Guid _deviceId;

        private string _name;

        private ProfileStateEnum _state = ProfileStateEnum.User;

        /// <summary>
        /// The category and version the row was read with. They are written again only when the
        /// profile is inserted, for example as a copy.
        /// </summary>
        private Guid? _categoryId;

        private int _version;

        private Device _device;

        private Dictionary<int, string> _alternators;

        private ActionList _startupAction = new ActionList();

        /// <summary>
        /// The actions of the profile: its copies of the device's actions and the user's own.
        /// </summary>
        private readonly List<Action> _actions = new List<Action>();

        private readonly List<CustomTrigger> _customTriggers = new List<CustomTrigger>();

        /// <summary>
        /// The mappings of each alternator layer, keyed by alternator. A layer holds only the
        /// mappings defined on it; GetMappings adds those of the base layer.
        /// </summary>
        public Dictionary<int, Mappings> Layers = new Dictionary<int, Mappings>();

        /// <summary>
        /// The hotkey mappings, grouped by hotkey layer.
        /// </summary>
        public Dictionary<int, Mappings> HotKeyLayers = new Dictionary<int, Mappings>();
        #endregion Members

        #region Constructors

        public Profile()
        {
        }

        /// <summary>
        /// Loads the profile and everything stored for it. If no row has this ID, the fields keep
        /// their defaults and loadProfileData finds nothing.
        /// </summary>
        public Profile(Guid profileId)
        {
            SQLiteParameter[] parameters = new SQLiteParameter[]
            {
                new SQLiteParameter("@id", profileId)
            };

            DbDataReader rdr = BLManager.DBM.ExecuteReader(@"
                select * from 
                    Profiles 
                where 
                    id = @id", parameters) as DbDataReader;

            if (rdr.Read())
            {
                processProfileReader(rdr, this);
            }

            rdr.Close();

            loadProfileData();
        }

        #endregion Constructors

        #region Properties

        public Guid ID
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// The database ID of the profile's device.
        /// </summary>
        public Guid DeviceID
        {
            get { return _deviceId; }
            set { _deviceId = value; }
        }

        public string Name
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
        /// The device of DeviceID, loaded with the profile's data.
        /// </summary>
        public Device Device
        {
            get { return _device; }
        }

        /// <summary>
        /// The master profile that holds this profile.
        /// </summary>
        public MasterProfile Parent { get; set; }

        /// <summary>
        /// The settings object of the device kind (ApexSettings, FREESettings, ...), handed to the
        /// device's detector. Null means the detector's defaults.
        /// </summary>
        public object Settings { get; set; }

        public bool IsLeftHanded { get; set; }

        public bool IsInGameMode { get; set; }

        public ActionList StartupAction
        {
            get { return _startupAction; }
            set { _startupAction = value; }
        }

        public List<Action> Actions
        {
            get { return _actions; }
        }

        public List<CustomTrigger> CustomTriggers
        {
            get { return _customTriggers; }
        }

        public Dictionary<int, string> Alternators
        {
            get
            {
                // Alternators are queried once and cached. Later changes to the dictionary are
                // what Save writes back.
                if (_alternators == null)
                {
                    _alternators = getAlternators();
                }

                return _alternators;
            }
            set
            {
                _alternators = value;
            }
        }

        #endregion Properties

        #region Load

        /// <summary>
        /// Makes a profile from the current row of the reader. Only the row is read; the caller
        /// runs loadProfileData once the reader is closed.
        /// </summary>
        internal static Profile processProfileReader(DbDataReader rdr)
        {
            Profile prof = new Profile();

            processProfileReader(rdr, prof);

            return prof;
        }

        private static void processProfileReader(DbDataReader rdr, Profile prof)
        {
            prof._id = (Guid)rdr["id"];
            prof._deviceId = (Guid)rdr["DeviceID"];
            prof._name = (string)rdr["Name"];
            prof._state = (ProfileStateEnum)Enum.Parse(typeof(ProfileStateEnum), ((int)rdr["State"]).ToString());
            prof._categoryId = rdr["CategoryID"] == DBNull.Value ? (Guid?)null : (Guid)rdr["CategoryID"];
            prof._version = (int)rdr["Version"];
            prof.IsLeftHanded = (bool)rdr["IsLeftHanded"];
            prof.IsInGameMode = (bool)rdr["IsInGameMode"];
            prof.Settings = rdr["Settings"] == DBNull.Value ? null : deserializeSettings((byte[])rdr["Settings"]);
            prof.StartupAction = rdr["StartupAction"] == DBNull.Value ? new ActionList() : ActionList.Deserialize((byte[])rdr["StartupAction"]);
        }

        /// <summary>
        /// Loads the device, then the profile's actions, its mappings and its custom triggers.
        /// </summary>
        internal void loadProfileData()
        {
            _device = new Device(_deviceId);

            _actions.Clear();

            SQLiteParameter[] pars = new SQLiteParameter[]
            {
                new SQLiteParameter("@profId", _id)
            };

            DbDataReader rdr = BLManager.DBM.ExecuteReader(@"
                select
                    *, ProfileID ParentID
                from
                    ProfileActions
                where 
                    ProfileID = @profId", pars) as DbDataReader;

            while (rdr.Read())
            {
                ProfileAction ac = new ProfileAction();

                Action.readActionReader(rdr, ac);
                ac.Parent = this;

                _actions.Add(ac);
            }

            rdr.Close();

            // Mappings are loaded after the actions, because each row's action is looked up in
            // Actions, and its hotspot in the device picture.
            Layers = new Dictionary<int, Mappings>();
            foreach (KeyValuePair<int, string> pair in Alternators)
            {
                Layers.Add(pair.Key, loadMappings(pair.Key));
            }

            // The trigger data is read through the plug-in of the device, which needs Device.
            _customTriggers.Clear();

            pars = new SQLiteParameter[]
            {
                new SQLiteParameter("@profId", _id)
            };

            rdr = BLManager.DBM.ExecuteReader(@"
                select 
                    *
                from
                    CustomTriggers
                where 
                    ProfileID = @profId", pars) as DbDataReader;

            while (rdr.Read())
            {
                CustomTrigger ct = new CustomTrigger(this);

                ct.loadFromDataReader(rdr);

                _customTriggers.Add(ct);
            }

            rdr.Close();

            // Hotkey layers depend on the hotspots of the device, so this call stays last.
            PrepareHotkeyLayers();
        }

        private Mappings loadMappings(int alternator)
        {
            Mappings mappings = new Mappings();

            SQLiteParameter[] pars = new SQLiteParameter[]
            {
                new SQLiteParameter("@profileId", _id),
                new SQLiteParameter("@alternator", alternator)
            };

            DbDataReader rdr = BLManager.DBM.ExecuteReader(@"
                select 
                    pm.*, dh.[Key], dh.[Page]
                from 
                    ProfileMappings pm
                inner join 
                    DeviceHotspots dh on pm.HotspotID = dh.id and IsHotKey = 0
                where 
                    pm.ProfileID = @profileId and
                    Alternator = @alternator", pars) as DbDataReader;

            while (rdr.Read())
            {
                ProfileMapping map = new ProfileMapping();

                map.ID = (Guid)rdr["id"];
                map.HID = ((string)rdr["Key"]).ConvertKeyStringToArray();
                map.Page = (int)rdr["Page"];
                map.Alternator = (int)rdr["Alternator"];

                // If no action of the profile has the stored ID, map.Action stays unset and the
                // mapping makes an empty one when read.
                Guid actionId = (Guid)rdr["Action"];
                map.Action = _actions.FirstOrDefault(a => a.ID == actionId);

                // The default action may also be one of the device's own actions.
                if (rdr["DefaultAction"] != DBNull.Value)
                {
                    Guid defaultId = (Guid)rdr["DefaultAction"];
                    map.DefaultAction = _actions.FirstOrDefault(a => a.ID == defaultId)
                        ?? _device.Actions.FirstOrDefault(a => a.ID == defaultId);
                }

                Guid hotspotId = (Guid)rdr["HotspotID"];

                map.HotspotID = hotspotId;

                // The hotspot must be in the device picture. Its shape, label rectangle and type
                // are copied onto the mapping rather than stored in ProfileMappings.
                Hotspot hotspot = _device.DevicePicture.Hotspots[hotspotId];

                map.Points = new List<Point>(hotspot.Coordinates);
                map.LabelRectangle = hotspot.LabelRectangle;
                map.Type = hotspot.Type;
                map.Profile = this;

                mappings.Add(map);
            }

            rdr.Close();

            return mappings;
        }

        /// <summary>
        /// Reads the alternators of the profile.
        /// </summary>
        private Dictionary<int, string> getAlternators()
        {
            Dictionary<int, string> alternators = new Dictionary<int, string>();

            SQLiteParameter[] pars = new SQLiteParameter[]
            {
                new SQLiteParameter("@profileId", _id)
            };

            DbDataReader rdr = BLManager.DBM.ExecuteReader(@"
                select * from 
                    ProfileAlternators 
                where 
                    ProfileID = @profileId", pars) as DbDataReader;

            while (rdr.Read())
            {
                alternators.Add((int)rdr["id"], (string)rdr["Name"]);
            }

            rdr.Close();

            // A profile with no stored alternators still gets the base layer 0, which loading,
            // saving and GetMappings all rely on.
            if (alternators.Count == 0)
            {
                alternators.Add(0, "Base");
            }

            return alternators;
        }

        /// <summary>
        /// Fills a new profile from its device: each device action is copied into a profile
        /// action, and each device mapping of the profile's alternators into a profile mapping
        /// pointing at the copy, which is also its default action. Everything gets new IDs and is
        /// marked dirty, so Save inserts it all.
        /// </summary>
        internal void populateProfileFromDevice()
        {
            _device = new Device(_deviceId);

            _actions.Clear();
            Dictionary<Guid, Action> copies = new Dictionary<Guid, Action>();

            foreach (Action deviceAction in _device.Actions)
            {
                ProfileAction action = new ProfileAction();

                action.copyFrom(deviceAction);
                action.Parent = this;
                action.IsDirty = true;

                _actions.Add(action);
                copies[deviceAction.ID] = action;
            }

            Layers = new Dictionary<int, Mappings>();
            foreach (KeyValuePair<int, string> pair in Alternators)
            {
                Mappings layer = new Mappings();

                if (_device.Mappings.ContainsKey(pair.Key))
                {
                    foreach (Mapping deviceMapping in _device.Mappings[pair.Key])
                    {
                        ProfileMapping map = new ProfileMapping();

                        map.ID = Guid.NewGuid();
                        map.HotspotID = deviceMapping.HotspotID;
                        map.HID = deviceMapping.HID;
                        map.Page = deviceMapping.Page;
                        map.Alternator = pair.Key;
                        map.Points = deviceMapping.Points;
                        map.LabelRectangle = deviceMapping.LabelRectangle;
                        map.Type = deviceMapping.Type;

                        Action action;
                        if (copies.TryGetValue(deviceMapping.Action.ID, out action))
                        {
                            map.Action = action;
                            map.DefaultAction = action;
                        }

                        map.Profile = this;
                        map.IsDirty = true;

                        layer.Add(map);
                    }
                }

                Layers.Add(pair.Key, layer);
            }

            PrepareHotkeyLayers();
        }

        #endregion Load

        #region Save and delete

        /// <summary>
        /// Saves the profile; a Default profile is left as it is (see Save(bool, bool)).
        /// </summary>
        public bool Save(bool alreadyInTransaction)
        {
            return Save(alreadyInTransaction, false);
        }

        /// <summary>
        /// Writes the profile row, its alternators, its dirty actions and mappings and its custom
        /// triggers. Rows of actions and mappings marked deleted are removed. A Default profile
        /// comes with the program and is written only when overwriteDefaultProfile is set;
        /// otherwise nothing is written and false is returned.
        /// </summary>
        /// <param name="alreadyInTransaction">The caller holds an open transaction and owns its
        /// commit and rollback; this method then only reports failure through its return value.</param>
        public bool Save(bool alreadyInTransaction, bool overwriteDefaultProfile)
        {
            if (_state == ProfileStateEnum.Default && !overwriteDefaultProfile)
            {
                return false;
            }

            try
            {
                if (!alreadyInTransaction)
                {
                    BLManager.DBM.BeginTransaction();
                }

                SQLiteParameter[] pars = new SQLiteParameter[]
                {
                    new SQLiteParameter("@id", _id)
                };

                object existing = BLManager.DBM.ExecuteScalar(@"
                select
                    id
                from
                    Profiles
                where
                    id = @id", pars);

                byte[] settings = serializeSettings(Settings);

                pars = new SQLiteParameter[]
                {
                    new SQLiteParameter("@id", _id),
                    new SQLiteParameter("@deviceId", _deviceId),
                    new SQLiteParameter("@name", _name),
                    new SQLiteParameter("@state", (int)_state),
                    new SQLiteParameter("@categoryId", _categoryId.HasValue ? (object)_categoryId.Value : DBNull.Value),
                    new SQLiteParameter("@version", _version),
                    new SQLiteParameter("@isLeftHanded", IsLeftHanded),
                    new SQLiteParameter("@isInGameMode", IsInGameMode),
                    new SQLiteParameter("@settings", settings == null ? (object)DBNull.Value : settings)
                    {
                        DbType = DbType.Object
                    },
                    new SQLiteParameter("@startupAction", ActionList.Serialize(_startupAction ?? new ActionList()))
                };

                if (existing == null)
                {
                    BLManager.DBM.ExecuteNonQuery(@"
                    insert into
                        Profiles
                        (id, DeviceID, Name, State, CategoryID, Version, IsLeftHanded, IsInGameMode, Settings, StartupAction)
                    values
                        (@id, @deviceId, @name, @state, @categoryId, @version, @isLeftHanded, @isInGameMode, @settings, @startupAction)", pars);
                }
                else
                {
                    BLManager.DBM.ExecuteNonQuery(@"
                    update
                        Profiles
                    set
                        Name = @name,
                        State = @state,
                        IsLeftHanded = @isLeftHanded,
                        IsInGameMode = @isInGameMode,
                        Settings = @settings,
                        StartupAction = @startupAction
                    where
                        id = @id", pars);
                }

                // Alternators are replaced wholesale: all rows of the profile are deleted, then the
                // current dictionary is inserted.
                pars = new SQLiteParameter[]
                {
                    new SQLiteParameter("@profileId", _id)
                };

                BLManager.DBM.ExecuteNonQuery(@"
                delete from ProfileAlternators
                    where ProfileID = @profileId", pars);

                foreach (KeyValuePair<int, string> pair in Alternators)
                {
                    pars = new SQLiteParameter[]
                    {
                        new SQLiteParameter("@id", pair.Key)
                        {
                            DbType = DbType.Int32
                        },
                        new SQLiteParameter("@profileId", _id),
                        new SQLiteParameter("@name", pair.Value)
                    };

                    BLManager.DBM.ExecuteNonQuery(@"
                        insert into 
                            ProfileAlternators
                            (id, ProfileID, [Name]) 
                        Values 
                            (@id, @profileId, @name)", pars);
                }

                // Actions and mappings report failure through their return value, so their
                // results decide whether the whole save holds.
                bool saved = true;

                foreach (Action action in _actions)
                {
                    if (action.IsDeleted)
                    {
                        deleteRow("ProfileActions", action.ID);
                    }
                    else if (action.IsDirty)
                    {
                        saved &= action.Save(true, _id);
                    }
                }

                foreach (KeyValuePair<int, string> pair in Alternators)
                {
                    if (!Layers.ContainsKey(pair.Key))
                    {
                        continue;
                    }

                    foreach (Mapping mapping in Layers[pair.Key])
                    {
                        if (mapping.IsDeleted)
                        {
                            deleteRow("ProfileMappings", mapping.ID);
                        }
                        else
                        {
                            // Mapping.Save writes the ProfileID of its parent.
                            mapping.Parent = this;
                            saved &= mapping.Save(false);
                        }
                    }
                }

                // Custom triggers are replaced wholesale; each trigger inserts itself again.
                CustomTrigger.DeleteAllFromProfile(_id);
                foreach (CustomTrigger ct in _customTriggers)
                {
                    ct.Profile = this;
                    ct.Save();
                }

                if (!saved)
                {
                    if (!alreadyInTransaction)
                    {
                        BLManager.DBM.RollbackTransaction();
                    }

                    return false;
                }

                if (!alreadyInTransaction)
                {
                    BLManager.DBM.CommitTransaction();
                }

                // Deleted items leave memory only once their rows are gone.
                _actions.RemoveAll(a => a.IsDeleted);
                foreach (Mappings layer in Layers.Values)
                {
                    layer.RemoveAll(m => m.IsDeleted);
                }

                return true;
            }
            catch (Exception ex)
            {
                LogWriter.LogSystem(ex.ToString());

                if (!alreadyInTransaction)
                {
                    BLManager.DBM.RollbackTransaction();
                }

                return false;
            }
        }

        private static void deleteRow(string table, Guid id)
        {
            SQLiteParameter[] pars = new SQLiteParameter[]
            {
                new SQLiteParameter("@id", id)
            };

            BLManager.DBM.ExecuteNonQuery("delete from " + table + " where id = @id", pars);
        }

        /// <summary>
        /// Deletes the profile row and every row stored for it: mappings, actions, alternators,
        /// custom triggers and its links to master profiles. With alreadyInTransaction set, the
        /// caller's transaction is used and the caller owns commit and rollback.
        /// </summary>
        public static bool Delete(Guid profileId, bool alreadyInTransaction)
        {
            try
            {
                if (!alreadyInTransaction)
                {
                    BLManager.DBM.BeginTransaction();
                }

                string[] statements = new string[]
                {
                    "delete from ProfileMappings where ProfileID = @id",
                    "delete from ProfileActions where ProfileID = @id",
                    "delete from ProfileAlternators where ProfileID = @id",
                    "delete from CustomTriggers where ProfileID = @id",
                    "delete from MasterProfileProfiles where ProfileID = @id",
                    "delete from Profiles where id = @id"
                };

                foreach (string statement in statements)
                {
                    SQLiteParameter[] pars = new SQLiteParameter[]
                    {
                        new SQLiteParameter("@id", profileId)
                    };

                    BLManager.DBM.ExecuteNonQuery(statement, pars);
                }

                if (!alreadyInTransaction)
                {
                    BLManager.DBM.CommitTransaction();
                }

                return true;
            }
            catch (Exception ex)
            {
                LogWriter.LogSystem(ex.ToString());

                if (!alreadyInTransaction)
                {
                    BLManager.DBM.RollbackTransaction();
                }

                return false;
            }
        }

        #endregion Save and delete

        #region Mappings

        /// <summary>
        /// The actions of the profile that are not marked deleted.
        /// </summary>
        public List<Action> GetAllActions()
        {
            return _actions.Where(a => !a.IsDeleted).ToList();
        }

        /// <summary>
        /// Builds the mappings of an alternator from the base mappings, overridden by those
        /// defined on the alternator itself. The result holds clones tagged with the alternator;
        /// the stored mappings are never modified.
        /// </summary>
        public Mappings GetMappings(int alternator)
        {
            Mappings result = new Mappings();

            foreach (Mapping baseMap in Layers[0])
            {
                Mapping clone = baseMap.Clone();
                clone.Alternator = alternator;

                if (result[baseMap.HotspotID] == null)
                {
                    result.Add(clone);
                }
                else
                {
                    result[baseMap.HotspotID] = clone;
                }
            }

            // Alternator 0 is the base itself, so it gets no second pass.
            if (alternator != 0 && Layers.ContainsKey(alternator))
            {
                foreach (Mapping altMap in Layers[alternator])
                {
                    Mapping clone = altMap.Clone();
                    clone.Alternator = alternator;

                    if (result[altMap.HotspotID] == null)
                    {
                        result.Add(clone);
                    }
                    else
                    {
                        result[altMap.HotspotID] = clone;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Swaps the actions of the left and right buttons (usage page 9, buttons 1 and 2) on each
        /// alternator, for left-handed use. The list is changed in place.
        /// </summary>
        public static void MirrorButtons(string physicalID, Mappings mappings)
        {
            foreach (Mapping left in mappings.Where(m => isButton(m, 1)).ToList())
            {
                Mapping right = mappings.FirstOrDefault(m => isButton(m, 2) && m.Alternator == left.Alternator);
                if (right == null)
                {
                    continue;
                }

                Action leftAction = left.Action;
                left.Action = right.Action;
                right.Action = leftAction;
            }
        }

        private static bool isButton(Mapping mapping, int button)
        {
            return mapping.Page == 0x09 && mapping.HID != null && mapping.HID.Length == 1 && mapping.HID[0] == button;
        }

        public Dictionary<int, string> GetHotKeyAlternators()
        {
            return _device.GetHotKeyAlternators();
        }

        /// <summary>
        /// Builds one mapping per global hotkey, grouped by layer, on the hotkey hotspots of the
        /// device. A hotkey whose position matches no hotkey hotspot is still added, without
        /// hotspot data.
        /// </summary>
        public void PrepareHotkeyLayers()
        {
            HotKeyLayers = new Dictionary<int, Mappings>();

            ProfileMapping map;

            foreach (HotKey hotKey in BLManager.HotKeys)
            {
                if (!HotKeyLayers.Keys.Contains(hotKey.Layer))
                {
                    HotKeyLayers.Add(hotKey.Layer,
                        new Mappings());
                }

                map = new ProfileMapping();

                map.ID = Guid.NewGuid();
                map.Parent = hotKey;
                map.Alternator = hotKey.Layer;
                map.IsHotKey = true;

                foreach (Hotspot hotspot in _device.DevicePicture.Hotspots)
                {
                    // A hotspot matches when its key codes contain the hotkey position's code. If
                    // several match, the last one in the collection sets the fields.
                    if (hotspot.IsHotKey && hotspot.Key.Contains(BLManager.PositionToHID[hotKey.Position]))
                    {
                        map.HotspotID = hotspot.Id;
                        map.HID = hotspot.Key;
                        map.Page = hotspot.Page;
                        map.LabelRectangle = hotspot.LabelRectangle;
                        map.Points = hotspot.Coordinates;
                        map.Type = hotspot.Type;
                        // A matched mapping is parented to the profile instead of the hotkey.
                        map.Parent = this;
                        map.Alternator = hotKey.Layer;

                        if (hotKey.Action == null)
                        {
                            map.Action = null;
                        }
                        else if (!hotKey.Action.IsDeleted)
                        {
                            map.IsOriginal = false;
                            // Action and DefaultAction are separate clones, so editing one leaves
                            // the other unchanged.
                            map.Action = hotKey.Action.Clone();
                            map.DefaultAction = hotKey.Action.Clone();
                        }
                        else
                        {
                            map.IsOriginal = true;
                            map.Action = null;
                        }
                    }
                }

                HotKeyLayers[hotKey.Layer].Add(map);
            }
        }

        /// <summary>
        /// Returns Guid.Empty when no hotkey has this position on this layer.
        /// </summary>
        internal Guid getHotKeyMacroID(int poz, int layer)
        {
            return _device.getHotKeyMacroID(poz, layer);
        }

        #endregion Mappings

        #region Settings

        /// <summary>
        /// The device settings (the engine's own or a plug-in's) are stored in Profiles.Settings
        /// by binary serialization; the settings classes are marked [Serializable] for it.
        /// </summary>
        private static byte[] serializeSettings(object settings)
        {
            if (settings == null)
            {
                return null;
            }

            using (MemoryStream ms = new MemoryStream())
            {
                new BinaryFormatter().Serialize(ms, settings);
                return ms.ToArray();
            }
        }

        private static object deserializeSettings(byte[] data)
        {
            using (MemoryStream ms = new MemoryStream(data))
            {
                return new BinaryFormatter().Deserialize(ms);
            }
        }

        #endregion Settings
    }
}
