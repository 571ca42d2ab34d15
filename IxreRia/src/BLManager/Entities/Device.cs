/*
 * Loads one device and everything stored with it from SQLite, writes it back, and pushes its key
 * layout to the communications manager. The Guid constructor reads the Devices row and then calls
 * loadData, which fills the picture's hotspots, the device actions, the mappings for each
 * alternator, the custom data and the hotkey layers. That order matters: loadMappings looks up
 * each row's action in Actions and its geometry in the picture's hotspots, so both must be loaded
 * first. Save rewrites the device row, alternators and hotspots, and Modify wraps that and the
 * mapping saves in one transaction. SetActive merges base and alternator mappings with the hotkey
 * layers into one feed for the device's physical ID.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using DriverCommunication;
using ISSPlugin;
using IxreRia.Actions;
using IxreRia.Devices;
using IxreRia.Utils;
using Utilities;

namespace IxreRia.BLManager.Entities
{
    /// <summary>
    /// Most state is filled by the Guid constructor. The parameterless constructor leaves every
    /// field at its default, with the picture, alternators and physical ID all null.
    /// </summary>
    public class Device : IDisposable
    {
        #region Memebers
        /// <summary>
        /// ID-ul in sql lite al dispozitivului
        /// </summary>
        private Guid _id;

        /// <summary>
        /// Device ID-ul fizic
        /// </summary>
        private string _physId;

        /// <summary>
        /// Numele dispozitivului
        /// </summary>
        private string _name;

        /// <summary>
        /// Imaginea asociata dispozitivului
        /// </summary>
        private DevicePicture _picture;

        /// <summary>
        /// DLL-ul pugin-ului pentru dispozitiv
        /// </summary>
        private string _pluginDll;

        /// <summary>
        /// Tipul dispozitivului
        /// </summary>
        private DeviceType _type;

        /// <summary>
        /// Alternatorii dispozitivului
        /// </summary>
        private Dictionary<int, string> _alternators;

        /// <summary>
        /// Raw bytes from the ZTranslation column. Save writes null or a zero-length array as
        /// DBNull, and both read back as null.
        /// </summary>
        private byte[] _sstranslation = null;

        /// <summary>
        /// Maparile existente
        /// </summary>
        public Dictionary<int, Mappings> Mappings = new Dictionary<int, Mappings>();

        /// <summary>
        /// Maparile de hotkey repartizate pe layere
        /// </summary>
        private Dictionary<int, Mappings> HotKeyLayers = new Dictionary<int, Mappings>();

        /// <summary>
        /// Keyed by data type, with values decoded as images by loadData. loadData replaces the
        /// whole dictionary, so any entries added earlier are dropped.
        /// </summary>
        public Dictionary<CustomDeviceDataTypeEnum, object> CustomDeviceData = new Dictionary<CustomDeviceDataTypeEnum, object>();

        /// <summary>
        /// Starts as an empty list. processDeviceReader replaces it only when the result set has a
        /// StartupAction column.
        /// </summary>
        private ActionList _startupAction = new ActionList();

        /// <summary>
        /// Actiunile pe care le foloseste dispozitivul
        /// </summary>
        private readonly List<Action> _actions = new List<Action>();

        /// <summary>
        /// Returns the raw field, which may be null. DevicePicture instead creates an empty picture
        /// on first access.
        /// </summary>
        public DevicePicture Picture
        {
            get
            {
                return _picture;
            }
        }

        #endregion Memebers

        #region Constructors

        /// <summary>
        /// Does no database access. processDeviceReader(rdr) uses it and then fills only the row
        /// fields, without hotspots, actions or mappings.
        /// </summary>
        public Device()
        {
        }

        /// <summary>
        /// Creaza obiectul Device impreuna cu tot ce este in baza de date
        /// legat de el.
        /// </summary>
        /// <param name="devId">ID-ul intern dla SQLite al dispozitivului</param>
        public Device(Guid devId)
        {
            SQLiteParameter[] parameters = new SQLiteParameter[]
            {
                new SQLiteParameter("@devId", devId)
            };

            // Reads at most one row, because only the first Read result is used below.
            DbDataReader rdr = BLManager.DBM.ExecuteReader(@"
                select * from 
                    Devices 
                where 
                    id = @devId", parameters) as DbDataReader;

            // If no row matches, the fields stay at their defaults and loadData still runs, using
            // whatever _id holds.
            if (rdr.Read())
            {
                processDeviceReader(rdr, this);
            }
            
            // The reader is closed before loadData opens its own readers on the same manager.
            rdr.Close();

            // Needs _id, which processDeviceReader has just set from the row.
            loadData();
        }

        #endregion Constructors

        #region Properties

        /// <summary>
        /// ID-ul in sql lite al dispozitivului
        /// </summary>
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

        /// <summary>
        /// Device ID-ul fizic
        /// </summary>
        public string PhysicalID
        {
            get
            {
                return _physId;
            }
            set
            {
                _physId = value;
            }
        }

        /// <summary>
        /// Numele dispozitivului
        /// </summary>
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

        /// <summary>
        /// Actiunile pe care le foloseste dispozitivul
        /// </summary>
        public List<Action> Actions
        {
            get
            {
                return _actions;
            }
        }

        /// <summary>
        /// Tipul dispozitivului
        /// </summary>
        public DeviceType DeviceType
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
            }
        }

        /// <summary>
        /// Imaginea asociata dispozitivului
        /// </summary>
        public DevicePicture DevicePicture
        {
            get
            {
                // Lazy creation lets loadData and processDeviceReader add hotspots and image data
                // through this property without a null check.
                if (_picture == null)
                {
                    _picture = new DevicePicture();
                }
                return _picture;
            }
            set
            {
                if (_picture == null)
                {
                    _picture = new DevicePicture();
                }
                // The assigned value always replaces the field, even null, so the picture created
                // just above is discarded.
                _picture = value;
            }
        }

        /// <summary>
        /// DLL-ul pugin-ului pentru dispozitiv
        /// </summary>
        public string PluginDLL
        {
            get
            {
                return _pluginDll;
            }
            set
            {
                _pluginDll = value;
            }
        }

        public byte[] SSTranslation
        {
            get
            {
                // Hands out the stored array itself, so changes made by a caller show up in what
                // Save writes.
                return _sstranslation;
            }
            set
            {
                _sstranslation = value;
            }
        }

        public ActionList StartupAction
        {
            get
            {
                // CreateProfile passes this same instance to new profiles, so changes made through
                // one are seen by the other.
                return _startupAction;
            }
            set
            {
                _startupAction = value;
            }
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Builds the mappings of one alternator from DeviceMappings joined to DeviceHotspots,
        /// keeping only hotspots whose IsHotKey is 0. Each row borrows its geometry from the
        /// hotspot already in the picture, so loadData must have added the hotspots and actions
        /// before calling this.
        /// </summary>
        private Mappings loadMappings(int alternator)
        {
            Mappings mappings = new Mappings();

            SQLiteParameter[] pars = new SQLiteParameter[]
                                  {
                                      new SQLiteParameter("@deviceId", _id),
                                      new SQLiteParameter("@alternator", alternator)
                                  };

            // The inner join drops any mapping whose hotspot row no longer exists.
            DbDataReader rdr = BLManager.DBM.ExecuteReader(@"
                select 
                    dm.*, dh.[Key], dh.[Page]
                from 
                    DeviceMappings dm
                inner join 
                    DeviceHotspots dh on dm.HotspotID = dh.id and IsHotKey = 0
                where 
                    dm.DeviceID = @deviceId and
                    Alternator = @alternator", pars) as DbDataReader;

            while (rdr.Read())
            {
                DeviceMapping map = new DeviceMapping();

                map.ID = (Guid)rdr["id"];

                string strHid = (string)rdr["Key"];

                // The Key column holds the key codes as text, which the extension turns back into
                // an int array. Save uses ConvertKeyArrayToString for the reverse step.
                map.HID = strHid.ConvertKeyStringToArray();
                map.Page = (int)rdr["Page"];
                map.Alternator = (int)rdr["Alternator"];

                // A linear search over the already loaded actions. If no action has this ID,
                // map.Action keeps whatever DeviceMapping starts with.
                Guid actionId = (Guid)rdr["Action"];

                foreach (Action action in Actions)
                {
                    if (action.ID == actionId)
                    {
                        map.Action = action;
                        break;
                    }
                }

                Guid hotspotId = (Guid)rdr["HotspotID"];

                map.HotspotID = hotspotId;

                // The hotspot is found by its Guid in the picture's collection, which loadData has
                // filled from the same DeviceHotspots table.
                Hotspot hotspot = _picture.Hotspots[hotspotId];

                // The coordinates are copied into a new list, so editing a mapping's points leaves
                // the hotspot's own list unchanged.
                map.Points = new List<Point>(hotspot.Coordinates);
                map.LabelRectangle = hotspot.LabelRectangle;
                map.Type = hotspot.Type;
                // A back-reference that lets each mapping reach its owning device.
                map.Device = this;

                mappings.Add(map);
            }

            rdr.Close();

            return mappings;
        }

        /// <summary>
        /// Ia mapari, actiuni, si profile pentru cheile dispozitivului
        /// </summary>
        internal void loadData()
        {
            // Runs five loads in a fixed order: hotspots, actions, mappings for each alternator,
            // custom data, and finally the hotkey layers built from the loaded hotspots. It adds
            // to Mappings and to the picture's hotspots without clearing them, so it expects a
            // freshly constructed device.
            SQLiteParameter[] pars = new SQLiteParameter[]
                                  {
                                      new SQLiteParameter("@devId", _id)
                                  };

            // Ordering by Name makes the hotspots enter the picture sorted by name.
            DbDataReader rdr = BLManager.DBM.ExecuteReader(@"
                select * from 
                    DeviceHotspots 
                where 
                DeviceId = @devId order by Name", pars) as DbDataReader;

            while (rdr.Read())
            {
                Hotspot sm = new Hotspot();

                sm.Id = (Guid)rdr["id"];
                sm.Name = (String)rdr["Name"];

                string strHid = (string)rdr["key"];

                sm.Key = strHid.ConvertKeyStringToArray();

                sm.Page = (int)rdr["page"];

                sm.IsHotKey = (bool)rdr["IsHotKey"];

                string strCoords = (string)rdr["coords"];

                // Coords hold flat x|y pairs. For example, "10|20|30|40" gives points (10,20) and
                // (30,40).
                string[] coordinates = strCoords.Split('|');

                // Integer division drops an unpaired trailing value, so five values give two
                // points. An empty string splits into one empty element, so l is 0 and no points
                // are added.
                int l = coordinates.Length / 2;

                for (int i = 0; i < l; i++)
                {
                    // int.Parse throws FormatException on a non-numeric part, and that aborts the
                    // whole load.
                    int x = int.Parse(coordinates[i * 2]);

                    int y = int.Parse(coordinates[i * 2 + 1]);

                    Point point = new Point(x, y);

                    sm.Coordinates.Add(point);
                }

                string lCoords = (string)rdr["LabelCoords"];

                string[] lCoordinates = lCoords.Split('|');

                // Label coords are two opposite corners as x1|y1|x2|y2. Any count other than four
                // leaves LabelRectangle at its default.
                if (lCoordinates.Length == 4)
                {
                    sm.LabelRectangle = new Rect(
                        new Point(int.Parse(lCoordinates[0]), int.Parse(lCoordinates[1])),
                        new Point(int.Parse(lCoordinates[2]), int.Parse(lCoordinates[3])));
                }

                // The stored integer is parsed through its string form. Enum.Parse accepts numeric
                // strings even when no enum member has that value.
                sm.Type = (HotspotTypeEnum)Enum.Parse(typeof(HotspotTypeEnum), ((int)rdr["HotspotType"]).ToString());

                DevicePicture.Hotspots.Add(sm);
            }

            rdr.Close();

            // Selects every column plus DeviceID again under the name ParentID.
            const string strAction = @"
                select
                    *, DeviceID ParentID
                from
                    DeviceActions
                where 
                    DeviceID = @devId";
            pars = new SQLiteParameter[]
                                  {
                                      new SQLiteParameter("@devId", _id)
                                  };

            rdr = BLManager.DBM.ExecuteReader(strAction, pars) as DbDataReader;

            while (rdr.Read())
            {
                DeviceAction ac = new DeviceAction();

                // The shared action reader fills the DeviceAction from the current row.
                Action.readActionReader(rdr, ac);

                _actions.Add(ac);
            }

            rdr.Close();

            // The Alternators getter runs its query on first use and always yields at least one
            // key. Mappings.Add throws ArgumentException if the key already exists.
            foreach (KeyValuePair<int, string> pair in Alternators)
            {
                Mappings maps = loadMappings(pair.Key);

                Mappings.Add(pair.Key, maps);
            }

            // Load CustomDeviceData
            CustomDeviceData = new Dictionary<CustomDeviceDataTypeEnum, object>();

            const string strCustomData = @"
                select 
                    *
                from
                    CustomDeviceData
                where 
                    DeviceID = @devId";
            pars = new SQLiteParameter[]
                                  {
                                      new SQLiteParameter("@devId", _id)
                                  };

            rdr = BLManager.DBM.ExecuteReader(strCustomData, pars) as DbDataReader;

            while (rdr.Read())
            {
                byte[] navBytes = (byte[])rdr["DataObject"];

                // The same string-parse conversion as HotspotType. An undefined number simply
                // matches none of the cases below.
                CustomDeviceDataTypeEnum dataType = (CustomDeviceDataTypeEnum)Enum.Parse(typeof(CustomDeviceDataTypeEnum), ((int)rdr["DataType"]).ToString());

                // The four handled types each decode the bytes into an image. Any other type is
                // skipped, and a second row with the same handled type makes Add throw.
                switch (dataType)
                {
                    case CustomDeviceDataTypeEnum.MLGSenseiBackgroundImage:
                        CustomDeviceData.Add(CustomDeviceDataTypeEnum.MLGSenseiBackgroundImage, Utils.ByteArrayToImage(navBytes));
                        break;
                    case CustomDeviceDataTypeEnum.GW2MouseBackgroundImage:
                        CustomDeviceData.Add(CustomDeviceDataTypeEnum.GW2MouseBackgroundImage, Utils.ByteArrayToImage(navBytes));
                        break;
                    case CustomDeviceDataTypeEnum.CSGOMouseBackgroundImage:
                        CustomDeviceData.Add(CustomDeviceDataTypeEnum.CSGOMouseBackgroundImage, Utils.ByteArrayToImage(navBytes));
                        break;
                    case CustomDeviceDataTypeEnum.DoTA2MouseBackgroundImage:
                        CustomDeviceData.Add(CustomDeviceDataTypeEnum.DoTA2MouseBackgroundImage, Utils.ByteArrayToImage(navBytes));
                        break;
                }
            }

            rdr.Close();

            // Must run after the hotspot load, because it matches hotkeys against the picture's
            // hotspots.
            PrepareHotkeyLayers();
        }

        /// <summary>
        /// Modifica device-ul existent in DB
        /// </summary>
        public void Modify()
        {
            // Only the Devices row is deleted here. Save(true) clears and rewrites the alternators
            // and hotspots itself inside the same transaction.
            bool result = false;

            try
            {
                BLManager.DBM.BeginTransaction();

                SQLiteParameter[] parDel = new SQLiteParameter[]
                                               {
                                                   new SQLiteParameter("@id", _id)
                                               };

                BLManager.DBM.ExecuteNonQuery("DELETE FROM Devices WHERE id = @id;", parDel);

                // Passing true makes Save leave the commit or rollback to this method.
                result = Save(true);

                foreach (KeyValuePair<int, string> pair in Alternators)
                {
                    // Throws KeyNotFoundException if an alternator has no entry in Mappings. The
                    // catch below then rolls everything back.
                    foreach (Mapping mapping in Mappings[pair.Key])
                    {
                        mapping.Save(false);
                    }
                }

                // A false result from Save means it already logged an exception, so the deleted
                // row is restored by the rollback.
                if (result)
                {
                    BLManager.DBM.CommitTransaction();
                }
                else
                {
                    BLManager.DBM.RollbackTransaction();
                }
            }
            catch (Exception ex)
            {
                // Any exception, including one thrown by a mapping save, is logged and undoes the
                // whole transaction.
                LogWriter.LogSystem(ex.ToString());

                BLManager.DBM.RollbackTransaction();
            }
        }

        /// <summary>
        /// Salveaza device-ul
        /// </summary>
        public void Save()
        {
            // Runs in its own transaction, and the success flag is discarded.
            Save(false);
        }

        /// <summary>
        /// Serializeaza dispozitivul si il insereaza in DB
        /// </summary>
        /// <param name="transactionOpen">Daca tranzactia e deschisaca in afara acestei metode</param>
        public bool Save(bool transactionOpen)
        {
            // When transactionOpen is true the caller owns the transaction, so this method never
            // commits or rolls back. Any exception is logged and turned into a false result.
            try
            {
                if (!transactionOpen)
                {
                    BLManager.DBM.BeginTransaction();
                }

                SQLiteParameter[] pars;

                // Parameters are later adjusted by position, with index 5 the plugin and index 6
                // the translation, so the order here must be kept. @region gets a new Guid on
                // every call, so each save stores a different Region value.
                pars = new SQLiteParameter[]
                {
                    new SQLiteParameter("@id", _id),
                    new SQLiteParameter("@physId", _physId),
                    new SQLiteParameter("@name", _name),
                    new SQLiteParameter("@devType", (int)_type),
                    new SQLiteParameter("@image", _picture.ImageData),
                    new SQLiteParameter("@plugin", _pluginDll)
                    {
                        DbType = DbType.String
                    },
                    new SQLiteParameter("@ztran", _sstranslation)
                    {
                        DbType = DbType.Object
                    },
                    new SQLiteParameter("@region", Guid.NewGuid())
                };

                // A null or whitespace-only plugin name, such as "  ", is stored as NULL. The
                // readers turn NULL back into null.
                if(_pluginDll == null || _pluginDll.Trim() == "")
                {
                    pars[5].Value = DBNull.Value;
                }
                else
                {
                    pars[5].Value = _pluginDll;
                }

                // A null or zero-length translation becomes NULL. An empty array therefore reads
                // back as null.
                if(_sstranslation == null || _sstranslation.Length == 0)
                {
                    pars[6].Value = DBNull.Value;
                }
                else
                {
                    pars[6].Value = _sstranslation;
                }

                // Always an insert, never an update, so an existing row for this id has to be
                // removed first, as Modify does.
                BLManager.DBM.ExecuteNonQuery(@"
                insert into 
                    Devices  
                    (id, PhysID, Name, [Image], DeviceType, Region, PluginDLL, ZTranslation) 
                    
                    Values 
                    (@id, @physId, @name,@image,@devType, @region, @plugin, @ztran)", pars);

                pars = new SQLiteParameter[]
                                  {
                                      new SQLiteParameter("@deviceId", _id)
                                  };

                // Alternators are replaced by deleting every row for the device and inserting the
                // current set.
                BLManager.DBM.ExecuteNonQuery(@"
                delete from DeviceAlternators
                    where DeviceId = @deviceId", pars);

                foreach (KeyValuePair<int, string> pair in Alternators)
                {
                    pars = new SQLiteParameter[]
                                  {
                                      new SQLiteParameter("@id", pair.Key)
                                      {
                                          // The key is bound explicitly as Int32 to match how
                                          // getAlternators reads the id back with an (int) cast.
                                          DbType = DbType.Int32
                                      },
                                      new SQLiteParameter("@deviceId", _id),
                                      new SQLiteParameter("@name", pair.Value)
                                  };

                    BLManager.DBM.ExecuteNonQuery(@"
                        insert into 
                            DeviceAlternators
                            (id, DeviceId, [Name]) 
                        Values 
                            (@id, @deviceId, @name)", pars);
                }

                pars = new SQLiteParameter[]
                                  {
                                      new SQLiteParameter("@deviceId", _id)
                                  };

                // Hotspots follow the same delete-then-insert pattern, so hotspots removed from
                // the picture disappear from the table.
                BLManager.DBM.ExecuteNonQuery(@"
                delete from DeviceHotspots
                    where DeviceId = @deviceId", pars);

                foreach (Hotspot sm in _picture.Hotspots)
                {
                    // The key array and coordinates are serialized back into the text formats that
                    // loadData parses.
                    pars = new SQLiteParameter[]
                    {
                        new SQLiteParameter("@id", sm.Id),
                        new SQLiteParameter("@deviceId", _id),
                        new SQLiteParameter("@name", sm.Name),
                        new SQLiteParameter("@key", sm.Key.ConvertKeyArrayToString()),
                        new SQLiteParameter("@page", sm.Page),
                        new SQLiteParameter("@coords", sm.GetCoordString()),
                        new SQLiteParameter("@lcoords", sm.GetLabelCoordString()),
                        new SQLiteParameter("@isHotKey", sm.IsHotKey),
                        new SQLiteParameter("@hotspotType", (int)sm.Type)
                    };

                    BLManager.DBM.ExecuteNonQuery(@"
                        insert into 
                            DeviceHotspots  
                            (id, DeviceId, [Name], [Key], [Page], Coords, LabelCoords, IsHotKey, HotspotType) 
                        Values 
                            (@id, @deviceId, @name, @key, @page, @coords, @lcoords, @isHotKey, @hotspotType)", pars);
                }

                if (!transactionOpen)
                {
                    BLManager.DBM.CommitTransaction();
                }

                return true;
            }
            catch (Exception ex)
            {
                LogWriter.LogSystem(ex.ToString());

                if (!transactionOpen)
                {
                    BLManager.DBM.RollbackTransaction();
                }

                return false;
            }
        }

        /// <summary>
        /// Incarca dispozitivele din db
        /// </summary>
        internal static List<DeviceInfoStruct> loadDevicesFromDB()
        {
            // Reads every device row into small summaries, without hotspots, actions, mappings or
            // images.
            List<DeviceInfoStruct> devs = new List<DeviceInfoStruct>();
            DbDataReader rdr = BLManager.DBM.ExecuteReader("select * from Devices") as DbDataReader;

            while (rdr.Read())
            {
                DeviceInfoStruct deviceInfo = new DeviceInfoStruct();

                deviceInfo.ID = (Guid)rdr["id"];
                deviceInfo.Name = (String)rdr["Name"];
                deviceInfo.PhysicalID = (string)rdr["PhysID"];
                // NULL becomes null here, the reverse of how Save stores a blank plugin name.
                deviceInfo.PluginDLL = rdr["PluginDLL"] == DBNull.Value ? null : (string)rdr["PluginDLL"];
                deviceInfo.DeviceType = (DeviceType)Enum.Parse(typeof(DeviceType), ((int)rdr["DeviceType"]).ToString());

                devs.Add(deviceInfo);
            }

            rdr.Close();

            return devs;
        }

        /// <summary>
        /// Creaza un device din randul curent al reader-ului
        /// </summary>
        /// <param name="rdr">Queryul de unde se ia datele</param>
        private static Device processDeviceReader(DbDataReader rdr)
        {
            // The result has only its row fields set, because loadData is not called here.
            Device dev = new Device();

            processDeviceReader(rdr, dev);

            return dev;
        }

        /// <summary>
        /// Completeaza device-ul din randul curent al reader-ului
        /// </summary>
        /// <param name="rdr">Queryul de unde se ia datele</param>
        private static void processDeviceReader(DbDataReader rdr, Device dev)
        {
            dev.ID = (Guid)rdr["id"];
            dev.PhysicalID = (string)rdr["PhysID"];
            dev.Name = (string)rdr["Name"];
            // Going through the DevicePicture property creates the picture before the image bytes
            // are stored.
            dev.DevicePicture.ImageData = (byte[])rdr["Image"];
            // Sets the field directly, parsing the stored integer through its string form.
            dev._type = (DeviceType)Enum.Parse(typeof(DeviceType), ((int)rdr["DeviceType"]).ToString());
            dev.PluginDLL = rdr["PluginDLL"] == DBNull.Value ? null : (string)rdr["PluginDLL"];
            dev.SSTranslation = rdr["ZTranslation"] == DBNull.Value ? null : (byte[])rdr["ZTranslation"];

            // Not every query includes a StartupAction column, so the column list is scanned
            // first. Reading a missing column by name would throw.
            for (int i = 0; i < rdr.FieldCount; i++)
            {
                if (rdr.GetName(i).Equals("StartupAction", StringComparison.InvariantCultureIgnoreCase))
                {
                    // A NULL value resets the device to an empty list, while a missing column
                    // keeps the current one.
                    if (rdr["StartupAction"] != DBNull.Value)
                    {
                        dev.StartupAction = ActionList.Deserialize((byte[])rdr["StartupAction"]);
                    }
                    else
                    {
                        dev.StartupAction = new ActionList();
                    }
                    break;
                }
            }
        }

        public Dictionary<int, string> Alternators
        {
            get
            {
                // Loaded once and cached, so later changes to DeviceAlternators are not seen by
                // this instance.
                if (_alternators == null)
                {
                    _alternators = getAlternators();
                }

                return _alternators;
            }
        }

        /// <summary>
        /// Ia alternatorii dispozitivului
        /// </summary>
        /// <returns>Alternatorii dispozitivului</returns>
        private Dictionary<int, string> getAlternators()
        {
            // Returns one entry per DeviceAlternators row, keyed by its integer id.
            Dictionary<int, string> alternators = new Dictionary<int, string>();

            SQLiteParameter[] pars = new SQLiteParameter[]
                                  {
                                      new SQLiteParameter("@deviceId", _id)
                                  };

            DbDataReader rdr = BLManager.DBM.ExecuteReader(@"
                select * from 
                    DeviceAlternators 
                where 
                    DeviceID = @deviceId", pars) as DbDataReader;

            while (rdr.Read())
            {
                alternators.Add((int)rdr["id"], (string)rdr["Name"]);
            }

            rdr.Close();

            // With no rows, a single alternator 0 named "Base" is supplied. This way loadData
            // always has at least one alternator to load mappings for.
            if (alternators.Count == 0)
            {
                alternators.Add(0, "Base");
            }
            
            return alternators;
        }


        /// <summary>
        /// Creaza un profil nou pentru device-ul curent
        /// </summary>
        public Profile CreateProfile()
        {
            // The new profile gets a fresh ID, the device's ID and name, and User state.
            Profile newProfile = new Profile();
                
            newProfile.ID = Guid.NewGuid();
            newProfile.DeviceID = _id;
            newProfile.Name = _name;
            newProfile.State = ProfileStateEnum.User;
            // The alternator dictionary is copied, so adding or removing alternators on the
            // profile leaves the device's dictionary alone.
            newProfile.Alternators = new Dictionary<int, string>(Alternators);
            // The device's StartupAction instance is shared, not copied.
            newProfile.StartupAction = StartupAction;
            newProfile.populateProfileFromDevice();

            // Copy the device, profile setting to be appropriate to the Hardware Version
            if (new DeviceHID(newProfile.Device.PhysicalID).Equals(BusDriverWrapper.zFREEPID))
            {
                // For the FREE
                newProfile.Settings = new FREESettings();
            }
            else if (new DeviceHID(newProfile.Device.PhysicalID).Equals(BusDriverWrapper.zApexRawPID))
            {
                // For the Apex Raw
                newProfile.Settings = new ApexRawSettings();
            }
            else if (new DeviceHID(newProfile.Device.PhysicalID).Equals(BusDriverWrapper.zApexPID))
            {
                // For the Apex
                newProfile.Settings = new ApexSettings();
            }
            else if (new DeviceHID(newProfile.Device.PhysicalID).Equals(BusDriverWrapper.zGW2KBPID))
            {
                // For the GW2 Keyboard
                newProfile.Settings = new GW2KBSettings();
            }
            else if (new DeviceHID(newProfile.Device.PhysicalID).Equals(BusDriverWrapper.zMSIGT70)
                || new DeviceHID(newProfile.Device.PhysicalID).Equals(BusDriverWrapper.zMSIGT60))
            {
                // For the PELRAVEL GT70
                newProfile.Settings = new MSIGT70Settings();
            }
            else if (new DeviceHID(newProfile.Device.PhysicalID).Equals(BusDriverWrapper.zMSIGE60)
                || new DeviceHID(newProfile.Device.PhysicalID).Equals(BusDriverWrapper.zMSIGE70))
            {
                // For the PELRAVEL GE60/GE70 Mono
                newProfile.Settings = new MSIGEMonoSettings();
            }
            else if (new DeviceHID(newProfile.Device.PhysicalID).Equals(BusDriverWrapper.zMSIGE60C)
                || new DeviceHID(newProfile.Device.PhysicalID).Equals(BusDriverWrapper.zMSIGE70C))
            {
                // For the PELRAVEL GE60/GE70 Color
                newProfile.Settings = new MSIGEColorSettings();
            }
            else if (new DeviceHID(newProfile.Device.PhysicalID).Equals(BusDriverWrapper.zMSIGS70)
                || new DeviceHID(newProfile.Device.PhysicalID).Equals(BusDriverWrapper.zMSIGS60))
            {
                // For the PELRAVEL GS60/GS70
                newProfile.Settings = new MSIGSSettings();
            }
            else if (new DeviceHID(newProfile.Device.PhysicalID).Equals(BusDriverWrapper.zMSIGT72))
            {
                // For the PELRAVEL GT72
                newProfile.Settings = new MSIGT72Settings();
            }

            // Settings is replaced only when PhysicalID matches one of the IDs tested above, and
            // the first match wins. Otherwise the profile keeps whatever Settings it already had.
            return newProfile;
        }

        /// <summary>
        /// Seteaza device-ul ca fiind cel selectat din combobox
        /// </summary>
        public void SetActive()
        {
            // Does nothing when the device is not among the enumerated devices. Any exception
            // while building or feeding the layout is logged and swallowed.
            try
            {
                // Device not connected
                if (!IsConnected)
                {
                    return;
                }

                // Lista de actiuni ce trebuie curatata la schimbarea device-ului
                List<IxreRia.CommunicationsManager.ExtendedTrigger.DataFeeed> _cleanUpActions =
                    new List<IxreRia.CommunicationsManager.ExtendedTrigger.DataFeeed>();

                List<Mapping> mappings = new List<Mapping>();
                List<CustomTrigger> customTriggers = new List<CustomTrigger>();
                Dictionary<Mapping, Guid> hotkeyLayers = new Dictionary<Mapping, Guid>();

                // Only physical IDs starting with this prefix, compared case-insensitively, get
                // hotkey layers. Every other device sends an empty hotkey dictionary.
                if (this.PhysicalID.StartsWith("VID_1038&PID_1100",
                    StringComparison.InvariantCultureIgnoreCase))
                {
                    foreach (KeyValuePair<int, string> pair in GetHotKeyAlternators())
                    {
                        // Only layers that PrepareHotkeyLayers built an entry for are read. Both
                        // collections come from the same BLManager.HotKeys.
                        if (HotKeyLayers.Keys.Contains(pair.Key))
                        {
                            foreach (Mapping map in HotKeyLayers[pair.Key])
                            {
                                // A hotkey with no matching hotspot has no key codes to send.
                                if (map.HID == null)
                                {
                                    continue;
                                }

                                // The first key code of the hotspot is turned into a position, and
                                // the macro ID is looked up by that position and layer.
                                // HIDToPosition throws if the code has no position.
                                Guid mGuid = this.getHotKeyMacroID(BLManager.HIDToPosition[map.HID[0]], map.Alternator);

                                if (mGuid != Guid.Empty)
                                {
                                    hotkeyLayers.Add(map, mGuid);
                                }
                                else
                                {
                                    // When getHotKeyMacroID finds nothing, this fixed non-empty
                                    // Guid is stored in place of Guid.Empty.
                                    hotkeyLayers.Add(map, new Guid("ffffffffffffffffffffffffffffffff"));
                                }

                            }
                        }
                    }
                }

                // Adaugam mapping-ul curent
                foreach (KeyValuePair<int, string> pair in Alternators)
                {
                    // Each alternator contributes its merged set, so base mappings appear once per
                    // alternator with that alternator's number.
                    Mappings mm = getMappings(pair.Key);

                    mappings.AddRange(mm);
                }

                // An empty ActionList is sent. The device's StartupAction property is not used in
                // this feed.
                ActionList startup = new ActionList();

                // Scriem tot layout-ul pentru device-ul curent
                IxreRia.CommunicationsManager.ExtendedTrigger.DataFeeed df = new IxreRia.CommunicationsManager.ExtendedTrigger.DataFeeed(this.PhysicalID,
                    startup,
                    customTriggers,
                    mappings,
                    hotkeyLayers,
                    null,
                    false);


                _cleanUpActions.Add(df);
                // The feed is passed as a one-element list.
                BLManager.ComsManager.FeedMapping(_cleanUpActions);
                BLManager.UpdateNotificationToolTip(_name);
            }
            catch (Exception ex)
            {
                LogWriter.LogSystem(ex.ToString());
            }
        }

        /// <summary>
        /// Builds the mappings of an alternator from the base mappings,
        /// overridden by those defined on the alternator itself
        /// </summary>
        private Mappings getMappings(int alternator)
        {
            // Starts from clones of the alternator 0 mappings and then overlays the alternator's
            // own mappings by hotspot. For example, if base maps hotspots A and B and alternator 2
            // maps only B', the result is A and B', both marked as alternator 2. Cloning keeps the
            // stored Mappings untouched.
            Mappings result = new Mappings();

            // Requires an entry for key 0 in Mappings. loadData creates one only when Alternators
            // contains 0.
            foreach (DeviceMapping baseMap in Mappings[0])
            {
                Mapping clone = baseMap.Clone();
                clone.Alternator = alternator;

                // This relies on the Mappings indexer returning null for a hotspot that has no
                // mapping yet.
                if (result[baseMap.HotspotID] == null)
                {
                    result.Add(clone);
                }
                else
                {
                    result[baseMap.HotspotID] = clone;
                }
            }

            // For alternator 0 the base mappings are the full answer, so the overlay is skipped.
            if (alternator != 0)
            {
                foreach (DeviceMapping altMap in Mappings[alternator])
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
        /// Get pools of device key names
        /// </summary>
        public SortedDictionary<PageAndHIDs, String> DeviceKeyNames
        {
            get
            {
                // Runs a fresh query on every read.
                return GetDeviceKeyNames(this._id);
            }
        }
        /// <summary>
        /// Maps each page and key-code combination to its hotspot name for the given device. When
        /// two hotspots share the same page and keys, the first row's name is kept.
        /// </summary>
        public static SortedDictionary<PageAndHIDs, String> GetDeviceKeyNames(Guid deviceId)
        {
            SortedDictionary<PageAndHIDs, String> dict = new SortedDictionary<PageAndHIDs, String>();

            string query = @"
                select 
                    dh.Name, dh.Key, dh.Page, d.PhysID 
                from 
                    DeviceHotspots dh
                inner join
                    Devices d on d.id = dh.DeviceID
                where 
                    dh.DeviceID = @did";
            SQLiteParameter[] parameters = new SQLiteParameter[]
                                         {
                                             new SQLiteParameter("@did", deviceId)
                                         };
            DbDataReader rdr = BLManager.DBM.ExecuteReader(query, parameters) as DbDataReader;

            // Stays empty when the device has no hotspot rows, which skips the extra entries
            // below.
            string parentPhysID = "";

            while (rdr.Read())
            {
                string name = (string)rdr["Name"];
                int page = (int)rdr["Page"];
                int[] hids = ((string)rdr["Key"]).ConvertKeyStringToArray();
                PageAndHIDs pah = new PageAndHIDs(page, hids);
                // SortedDictionary finds keys through PageAndHIDs.CompareTo, not Equals or
                // GetHashCode.
                if (!dict.ContainsKey(pah))
                {
                    dict.Add(pah, name);
                }
                // Every row belongs to the same device, so the value from the last row is used.
                parentPhysID = rdr["PhysID"] as String;
            }

            rdr.Close();

            if (parentPhysID != "")
            {
                DeviceHID hid = new DeviceHID(parentPhysID);
                // For this product ID, six fixed entries on page 12 are added with the names
                // written below.
                if (hid.Pid == 4608)
                {
                    dict.Add(new PageAndHIDs(12, new int[] { 226 }), "Mute");
                    dict.Add(new PageAndHIDs(12, new int[] { 233 }), "Volume Up");
                    dict.Add(new PageAndHIDs(12, new int[] { 234 }), "Volume Down");
                    dict.Add(new PageAndHIDs(12, new int[] { 205 }), "Play/Pause");
                    dict.Add(new PageAndHIDs(12, new int[] { 181 }), "Next Track");
                    dict.Add(new PageAndHIDs(12, new int[] { 182 }), "Previous Track");
                }
            }

            return dict;
        }

        /// <summary>
        /// Seteaza daca acest device e conectat la calculator
        /// </summary>
        public bool IsConnected
        {
            get
            {
                // Enumerates the connected devices on every call, so each read queries the
                // communications manager again.
                foreach (String phys in BLManager.ComsManager.EnumerateDevices())
                {
                    // Matching ignores case and surrounding whitespace, so " vid_x " equals
                    // "VID_X". _physId must not be null here.
                    if (phys.ToLowerInvariant().Trim() == _physId.ToLowerInvariant().Trim())
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        public object GetCustomDeviceData(CustomDeviceDataTypeEnum dataType)
        {
            // Returns null for a type that was not loaded, rather than throwing.
            if (!CustomDeviceData.Keys.Contains(dataType))
            {
                return null;
            }

            return CustomDeviceData[dataType];
        }

        public Dictionary<int, string> GetHotKeyAlternators()
        {
            // Builds one entry per distinct hotkey layer, labelled with its one-based number in
            // brackets. For example, layer 0 becomes "[1]".
            Dictionary<int, string> alternators = new Dictionary<int, string>();

            foreach (HotKey hotKey in BLManager.HotKeys)
            {
                if (!alternators.Keys.Contains(hotKey.Layer))
                {
                    alternators.Add(hotKey.Layer,
                        "[" + (hotKey.Layer + 1).ToString() + "]");
                }
            }

            return alternators;
        }

        private void PrepareHotkeyLayers()
        {
            // Rebuilt from scratch on every call, with one mapping per hotkey grouped by layer.
            HotKeyLayers = new Dictionary<int, Mappings>();

            ProfileMapping map;

            foreach (HotKey hotKey in BLManager.HotKeys)
            {
                if (!HotKeyLayers.Keys.Contains(hotKey.Layer))
                {
                    HotKeyLayers.Add(hotKey.Layer,
                        new Mappings());
                }

                // A mapping is created for every hotkey, even one with no matching hotspot. In
                // that case HID stays unset, and SetActive skips it.
                map = new ProfileMapping();

                map.ID = Guid.NewGuid();
                map.Parent = hotKey;
                map.Alternator = hotKey.Layer;
                map.IsHotKey = true;

                foreach (Hotspot hotspot in DevicePicture.Hotspots)
                {
                    // PositionToHID throws if the hotkey's position has no key code. If several
                    // hotkey hotspots contain the code, the last one overwrites the earlier ones.
                    if (hotspot.IsHotKey && hotspot.Key.Contains(BLManager.PositionToHID[hotKey.Position]))
                    {
                        map.HotspotID = hotspot.Id;
                        map.HID = hotspot.Key;
                        map.Page = hotspot.Page;
                        map.LabelRectangle = hotspot.LabelRectangle;
                        map.Points = hotspot.Coordinates;
                        map.Type = hotspot.Type;
                        // When a hotspot matches, Parent changes from the hotkey to this device.
                        map.Parent = this;
                        map.Alternator = hotKey.Layer;

                        // With no action the mapping stays empty. A live action is cloned twice,
                        // as current and default, and IsOriginal is false. A deleted action sets
                        // IsOriginal to true and leaves the mapping without an action.
                        if (hotKey.Action == null)
                        {
                            map.Action = null;
                        }
                        else if (!hotKey.Action.IsDeleted)
                        {
                            map.IsOriginal = false;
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

        internal Guid getHotKeyMacroID(int poz, int layer)
        {
            // Returns the macro of the first hotkey matching both position and layer, or
            // Guid.Empty when none does.
            foreach (HotKey hotKey in BLManager.HotKeys)
            {
                if (hotKey.Position == poz && hotKey.Layer == layer)
                {
                    return hotKey.MacroGUID;
                }
            }

            return Guid.Empty;
        }

        public void Dispose()
        {
            // After Dispose, any code that reads Mappings, such as getMappings or Modify, throws
            // NullReferenceException. Actions stays usable but empty.
            Mappings = null;
            Actions.Clear();
        }
        #endregion Methods
        /// <summary>
        /// A key for sorted lookups that orders by page, then by key count, then element by
        /// element. Each comparison is written as other against this, so a SortedDictionary
        /// iterates higher values first. For example, page 12 sorts before page 7.
        /// </summary>
        public class PageAndHIDs : IEquatable<PageAndHIDs>, IComparable<PageAndHIDs>
        {
            private readonly int page;
            public int Page
            {
                get { return page; }
            }
            private readonly int[] hids;
            public int[] Hids
            {
                get { return hids; }
            }

            public PageAndHIDs(int page, int[] hids)
            {
                this.page = page;
                // Stores the caller's array without copying it. Changing it after the key is in a
                // dictionary changes where the key belongs.
                this.hids = hids;
            }

            public bool Equals(PageAndHIDs other)
            {
                // Equality is defined by the comparison. Keys with the same page and the same key
                // codes in the same order are equal.
                return other.CompareTo(this) == 0;
            }

            public int CompareTo(PageAndHIDs other)
            {
                int value = other.page.CompareTo(page);
                if (value != 0) return value;
                value = other.hids.Length.CompareTo(hids.Length);
                if (value != 0) return value;

                // Lengths are already equal at this point, so indexing both arrays with the same i
                // stays in range.
                for (int i = 0; i < other.hids.Length; i++)
                {
                    value = other.hids[i].CompareTo(hids[i]);
                    if (value != 0) return value;
                }

                return 0;
            }

            public override int GetHashCode()
            {
                // Uses only the page, which stays consistent with Equals because equal keys always
                // share a page.
                return page;
            }
        }
    }

    /// <summary>
    /// The light summary returned by loadDevicesFromDB, without picture, actions or mappings.
    /// </summary>
    public struct DeviceInfoStruct
    {
        public Guid ID; // Internal SQLite ID
        public String Name; // Device Name
        public String PhysicalID; // USB Hardware ID
        public DeviceType DeviceType;
        public string PluginDLL;

        public override string ToString()
        {
            // Returns "Unnamed" instead of null when the device has no name.
            if (Name == null)
                return "Unnamed";

            return this.Name;
        }

    }
}
