using System;
using System.Data.Common;
using System.Data.SQLite;
using ISSPlugin;
using IxreRia.Actions;
using Utilities;

namespace IxreRia.BLManager.Entities
{
    /// <summary>
    /// Holds one named trigger that belongs to a profile, with plugin-specific data and an action
    /// list, and stores it as a row of the CustomTriggers table keyed by ID.
    /// </summary>
    [Serializable]
    public class CustomTrigger
    {
        Guid _id;
        string _name;
        object _data;
        ActionList _action;
        Profile _prof;
        /// <summary>
        /// Set to true after Save or after loading from a reader; ResetCustomTrigger uses it to
        /// choose between reloading the stored row and clearing the fields.
        /// </summary>
        bool _isSaved;

        /// <summary>
        /// Each new trigger gets a fresh GUID, so its first Save inserts a new row; Name,
        /// TriggerData and Action start out null.
        /// </summary>
        internal CustomTrigger(Profile profile)
		{
			_prof = profile;
            _id = Guid.NewGuid();
		}

        internal Profile Profile
        {
            get { return _prof; }
            set { _prof = value; }
        }

        public Guid ID
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;

            }
        }

        public object TriggerData
        {
            get
            {
                return _data;
            }
            set
            {
                _data = value;
            }
        }

        public ActionList Action
        {
            get
            {
                return _action;
            }
            set
            {
                _action = value;
            }
        }

        /// <summary>
        /// Removes every stored trigger of the profile in one statement; trigger objects in memory
        /// are not touched and keep their _isSaved flag.
        /// </summary>
        public static void DeleteAllFromProfile(Guid _profileId)
        {
            SQLiteParameter[] paramList;
            paramList = new SQLiteParameter[] {new SQLiteParameter("@profileId", _profileId)};

            BLManager.DBM.ExecuteNonQuery(@"
                    delete from
                        CustomTriggers
                        Where
                            profileId = @profileId", paramList);
        }

        /// <summary>
        /// Looks the row up by ID first and then takes one of three paths: with no row it inserts;
        /// with a row under another profile it takes a new ID and inserts a copy; with a row under
        /// the same profile it updates Name, Data and Action.
        /// </summary>
        public void Save()
        {
            //If changing profile nead a new ID.
            SQLiteParameter[] paramList = { new SQLiteParameter("@id", _id) };
            object profId = BLManager.DBM.ExecuteScalar(
                "select ProfileID from CustomTriggers where id = @id",
                paramList);

            // A null result from the lookup is taken to mean the trigger has not been stored yet.
            if (profId != null)
            {
                // For example, a trigger loaded under profile A and then given profile B is
                // inserted as a new row under B, and A's row stays as it was.
                if ((Guid)profId != this.Profile.ID)
                {
                    // The new ID is set before the parameters are built, so the insert uses it and
                    // the object now refers to the new row.
                    _id = Guid.NewGuid();
                    paramList = new SQLiteParameter[] {new SQLiteParameter("@id", _id),
                                                        new SQLiteParameter("@profileId", _prof.ID),
                                                        new SQLiteParameter("@name", _name),
                                                        new SQLiteParameter("@data", serializeData(_data)),
                                                        new SQLiteParameter("@action", ActionList.Serialize(_action))};

                    BLManager.DBM.ExecuteNonQuery(@"
                    insert into
                        CustomTriggers
                            (id, ProfileID, Name, Data, Action)
                        values
                            (@id, @profileId, @name, @data, @action)", paramList);
                }
                else
                {


                    // ProfileID is not updated here because it already equals the current
                    // profile's ID.
                    paramList = new SQLiteParameter[] {new SQLiteParameter("@id", _id),
                                                       new SQLiteParameter("@name", _name),
                                                       new SQLiteParameter("@data", serializeData(_data)),
                                                       new SQLiteParameter("@action", ActionList.Serialize(_action))};

                    BLManager.DBM.ExecuteNonQuery(@"
                    update
                        CustomTriggers
                    set
                        Name = @name,
                        Data = @data,
                        Action = @action
                    where
                        id = @id", paramList);
                }
            }
            else
            {
                paramList = new SQLiteParameter[] {new SQLiteParameter("@id", _id),
                                                    new SQLiteParameter("@profileId", _prof.ID),
                                                    new SQLiteParameter("@name", _name),
                                                    new SQLiteParameter("@data", serializeData(_data)),
                                                    new SQLiteParameter("@action", ActionList.Serialize(_action))};

                BLManager.DBM.ExecuteNonQuery(@"
                insert into
                    CustomTriggers
                        (id, ProfileID, Name, Data, Action)
                    values
                        (@id, @profileId, @name, @data, @action)", paramList);
            }
            _isSaved = true;
        }

        /// <summary>
        /// Reads the id, Name, Data and Action columns but not ProfileID. Data is decoded with the
        /// plugin of the current profile's device, so the profile must be set before this is
        /// called.
        /// </summary>
        internal void loadFromDataReader(DbDataReader rdr)
        {
            _id = (Guid)rdr["id"];
            _name = (string)rdr["Name"];
            _data = deserializeData((byte[])rdr["Data"]);
            _action = ActionList.Deserialize((byte[])rdr["Action"]);
            _isSaved = true;
        }

        /// <summary>
        /// Looks up the plugin by the profile device's PhysicalID; when there is none, null is
        /// returned and written to the Data column.
        /// </summary>
        private byte[] serializeData(object obj)
        {
            ISSPlugin.ISSPlugin plugin = BLManager.Plugins[_prof.Device.PhysicalID];
            if (plugin == null) return null;
            return plugin.Serialize(obj);
        }

        /// <summary>
        /// A plugin failure is logged and gives null instead of throwing, so a row with unreadable
        /// data still loads with a null TriggerData.
        /// </summary>
        private object deserializeData(byte[] data)
        {
            ISSPlugin.ISSPlugin plugin = BLManager.Plugins[_prof.Device.PhysicalID];
            if (plugin != null)
            {
                try
                {
                    return plugin.Deserialize(data);
                }
                catch(Exception ex)
                {
                    LogWriter.LogSystem(ex.ToString());
                    return null;
                }

            }
            return null;
        }

        /// <summary>
        /// Reset trigger to its initial values.
        /// </summary>
        public void ResetCustomTrigger()
        {
            
            // A saved trigger reloads its stored values; if the row no longer exists, Read returns
            // false and the fields stay unchanged.
            if (_isSaved)
            {
                SQLiteParameter[] paramList;
                paramList = new SQLiteParameter[] { new SQLiteParameter("@id", _id) };


                DbDataReader rdr = BLManager.DBM.ExecuteReader(@"
                            select * from 
                                 CustomTriggers
                            where 
                                id = @id", paramList) as DbDataReader;
                // The finally block closes the reader even when loading fails, for example on a
                // cast error.
                try
                {
                    if (rdr.Read())
                    {
                        loadFromDataReader(rdr);
                    }
                }
                finally
                {
                    rdr.Close();
                }
            }
            else
            {
                // An unsaved trigger keeps its ID and profile; only its content is cleared.
                _name = null;
                _data = null;
                _action = null;
            }

        }
    }
}
