/*
 * Records, stores and queries usage statistics. A Statistics session owns a list of
 * StatisticsEvent entries. It is saved as one row in the Statistics table plus one row per event
 * in StatisticsEvents, linked by the session id. The static helpers start, stop and query
 * recording through BLManager.ComsManager. GetAllStatistics returns session headers only, each
 * session's events are fetched on first read of Data, and Save and DeleteStatistics each run
 * inside a single BLManager.DBM transaction that logs and rolls back on any exception without
 * rethrowing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using DriverCommunication;

namespace IxreRia.BLManager.Entities
{
    public class Statistics
    {
        /// <summary>
        /// These static accessors and StartStatistics/FinishStatistics read or drive
        /// BLManager.ComsManager directly and never touch the database.
        /// </summary>
        public static TimeSpan GetStatTimeSpan()
        {
            return BLManager.ComsManager.GetStatisticsTimeSpan();
        }

        public static bool CheckIsRecordingState()
        {
            return BLManager.ComsManager.StatisticsModeOn;
        }

        public Guid ID { get { return _id; } set { _id = value; } }
        public DateTime ColectionDate { get { return _collectionDate; } set { _collectionDate = value; } }
        /// <summary>
        /// A session built by GetAllStatistics starts with an empty list, so the first read queries
        /// its events by _id. A list set to null is returned as null without querying. A list that
        /// is still empty after loading is queried again on the next read.
        /// </summary>
        public List<StatisticsEvent> Data
        {
            get
            {
                if (_data == null)
                    return null;
                if (_data.Count == 0)
                    loadData();
                return _data;
            }
            set { _data = value; }
        }

        /// <summary>
        /// Counts events with the given custom trigger id over _data as it currently stands. It
        /// reads the field, not Data, so stored events are counted only after Data has been read.
        /// Events made by the hardware constructor or by loadData carry Guid.Empty here.
        /// </summary>
        public int GetActivationCount(Guid customTriggerID)
        {
            int count = 0;
            foreach (StatisticsEvent sE in _data)
            {
                if (sE.CustomTriggerID == customTriggerID)
                    count++;
            }
            return count;
        }

        /// <summary>
        /// Counts events that are not custom triggers (CustomTriggerID is Guid.Empty), whose
        /// HardwareID matches by DeviceHID equality, whose HID is any of the given codes and whose
        /// Page equals Page. Like the other overload it reads _data without loading it.
        /// </summary>
        public int GetActivationCount(string deviceHardwareId, int[] HID, int Page)
        {
            int count = 0;
            DeviceHID device = new DeviceHID(deviceHardwareId);
            foreach (StatisticsEvent sE in _data)
            {
                if ((sE.CustomTriggerID == Guid.Empty) &&
                    (new DeviceHID(sE.HardwareID).Equals(device)) &&
                    (HID.Contains(sE.HID))
                    && (sE.Page == Page))
                    count++;
            }
            return count;
        }

        /// <summary>
        /// Returns lifetime click totals from BLManager only for this exact device id string
        /// (compared case-insensitively) and page 9. They are keyed 1 to 7 in the order left,
        /// middle, right, forward, back, horizDiv, sensSwitch. Any other device or page gives null.
        /// </summary>
        public Dictionary<int, uint> GetD3MLifeActivationCounts(string deviceHardwareId, int Page)
        {
            if (!deviceHardwareId.Equals("VID_1038&PID_1362", StringComparison.InvariantCultureIgnoreCase))
                return null;
            if (Page != 9)
                return null;
            uint left, middle, right, forward, back, horizDiv, sensSwitch;
            BLManager.GetD3MouseLifetimeClicks(out left, out middle, out right, out forward, out back, out horizDiv, out sensSwitch);
            return new Dictionary<int, uint>()
            {
                {1, left},
                {2, middle},
                {3, right},
                {4, forward},
                {5, back},
                {6, horizDiv},
                {7, sensSwitch}
            };
        }

        /// <summary>
        /// Uses the same source and key mapping as GetD3MLifeActivationCounts, but returns the
        /// counter for the first code in HID that lies in 1..7. For example, HID {0, 3, 1} yields
        /// the right-button total. Other devices, pages, or an array with no such code give 0. The
        /// uint totals are cast to int, so under the default unchecked context a total above
        /// int.MaxValue comes back negative.
        /// </summary>
        public int GetD3MLifeActivationCount(string deviceHardwareId, int[] HID, int Page)
        {
            if (!deviceHardwareId.Equals("VID_1038&PID_1362", StringComparison.InvariantCultureIgnoreCase))
                return 0;
            if (Page != 9)
                return 0;
            uint left, middle, right, forward, back, horizDiv, sensSwitch;
            BLManager.GetD3MouseLifetimeClicks(out left, out middle, out right, out forward, out back, out horizDiv, out sensSwitch);
            foreach (int i in HID)
            {
                switch (i)
                {
                    case 1:
                        return (int)left;
                    case 2:
                        return (int)middle;
                    case 3:
                        return (int)right;
                    case 4:
                        return (int)forward;
                    case 5:
                        return (int)back;
                    case 6:
                        return (int)horizDiv;
                    case 7:
                        return (int)sensSwitch;
                }
            }
            return 0;
        }

        public void Save()
        {
            // The session row and all its event rows share one transaction, so they are committed
            // together or rolled back together.
            BLManager.DBM.BeginTransaction();
            try
            {
                SQLiteParameter[] paramArr = new SQLiteParameter[]
            {
                new SQLiteParameter("@id", _id),
                new SQLiteParameter("@collectionDate", _collectionDate)
            };

                string cmdTxt =
                         @"
                        insert into 
                            [Statistics]
                                (id, CollectionDate)
                        Values 
                                (@id, @collectionDate)";
                BLManager.DBM.ExecuteNonQuery(cmdTxt, paramArr);
                foreach (StatisticsEvent se in _data)
                {
                    paramArr = new SQLiteParameter[]
                    {
                        new SQLiteParameter("@statId", _id),
                        new SQLiteParameter("@timestamp", se.TimeStamp),
                        new SQLiteParameter("@hid", se.HID),
                        new SQLiteParameter("@page", se.Page),
                        new SQLiteParameter("@genericName", se.GenericName),
                        new SQLiteParameter("@triggerName", se.CustomTriggerName)
                    };
                    // HID and Page of 0 or less, and null names, are stored as NULL. loadData maps
                    // NULL back to 0 or null, so a 0 round-trips while a negative value comes back
                    // as 0. DbType is set after each value so the parameter carries an explicit
                    // type even when it holds DBNull.
                    if (se.HID > 0)
                        paramArr[2].Value = se.HID;
                    else
                        paramArr[2].Value = DBNull.Value;
                    paramArr[2].DbType = DbType.Int32;
                    if (se.Page > 0)
                        paramArr[3].Value = se.Page;
                    else
                        paramArr[3].Value = DBNull.Value;
                    paramArr[3].DbType = DbType.Int32;
                    if (se.GenericName != null)
                        paramArr[4].Value = se.GenericName;
                    else
                        paramArr[4].Value = DBNull.Value;
                    paramArr[4].DbType = DbType.String;
                    if (se.CustomTriggerName != null)
                        paramArr[5].Value = se.CustomTriggerName;
                    else
                        paramArr[5].Value = DBNull.Value;
                    paramArr[5].DbType = DbType.String;
                    // Only the session id, timestamp, HID, Page and the two names are inserted.
                    // HardwareID, IsPress and CustomTriggerID are not among the columns.
                    cmdTxt =
                                @"
                        insert into 
                            StatisticsEvents
                                (StatisticsID, Timestamp, HID, Page, GenericName, CustomTriggerName)
                        Values 
                                (@statId, @timestamp, @hid, @page, @genericName, @triggerName)";
                    BLManager.DBM.ExecuteNonQuery(cmdTxt, paramArr);
                }
                BLManager.DBM.CommitTransaction();
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed after rollback, so Save returns normally
                // whether or not the rows were written.
                Utilities.LogWriter.LogSystem(ex.ToString());
                BLManager.DBM.RollbackTransaction();
            }
        }

        /// <summary>
        /// Deletes a session row and its events by id inside one transaction. An id with no rows
        /// deletes nothing and still commits. Failures are logged and rolled back without
        /// rethrowing.
        /// </summary>
        public static void DeleteStatistics(Guid id)
        {
            BLManager.DBM.BeginTransaction();
            try
            {
                SQLiteParameter[] paramArr = new SQLiteParameter[]
            {
                new SQLiteParameter("@id", id)
            };

                string cmdTxt =
                        @"
                        delete from 
                            [Statistics]
                        where
                            id = @id";
                BLManager.DBM.ExecuteNonQuery(cmdTxt, paramArr);

                paramArr = new SQLiteParameter[]
            {
                new SQLiteParameter("@id", id)
            };

                cmdTxt =
                        @"
                        delete from 
                            StatisticsEvents
                        where
                            StatisticsID = @id";
                BLManager.DBM.ExecuteNonQuery(cmdTxt, paramArr);

                BLManager.DBM.CommitTransaction();
            }
            catch (Exception ex)
            {
                Utilities.LogWriter.LogSystem(ex.ToString());
                BLManager.DBM.RollbackTransaction();
            }
        }

        /// <summary>
        /// Builds one Statistics header per row, ordered by CollectionDate. Events are not read
        /// here but on first access to Data. SortedList.Add throws ArgumentException if two
        /// sessions have the same CollectionDate.
        /// </summary>
        public static SortedList<DateTime, Statistics> GetAllStatistics()
        {
            SortedList<DateTime, Statistics> stats = new SortedList<DateTime, Statistics>();
            DbDataReader rdr = BLManager.DBM.ExecuteReader(
                    @"
                        select * from
                            [Statistics]") as DbDataReader;
            while (rdr.Read())
            {
                Statistics s = new Statistics();
                // Overwrites the new Guid and DateTime.Now that the field initializers gave this
                // instance.
                s.ID = (Guid)rdr["id"];
                s.ColectionDate = (DateTime)rdr["CollectionDate"];
                stats.Add(s.ColectionDate, s);
            }
            rdr.Close();
            return stats;
        }

        /// <summary>
        /// Replaces _data with the events stored under _id, turning NULL HID or Page into 0 and
        /// NULL names into null, which mirrors how Save writes them. Each event comes from the
        /// parameterless constructor and HardwareID is not read, so IsCustomTrigger is false and
        /// CustomTriggerID is Guid.Empty.
        /// </summary>
        private void loadData()
        {
            _data = new List<StatisticsEvent>();
            SQLiteParameter[] paramArr = new SQLiteParameter[]
            {
                new SQLiteParameter("@id", _id)
            };

            DbDataReader rdr = BLManager.DBM.ExecuteReader(
                    @"
                        select * from
                            StatisticsEvents
                        where StatisticsID = @id", paramArr) as DbDataReader;
            while (rdr.Read())
            {
                StatisticsEvent sE = new StatisticsEvent();
                sE.TimeStamp = (int)rdr["Timestamp"];
                object obj = rdr["HID"];
                sE.HID = (obj == DBNull.Value ? 0 : (int)obj);
                obj = rdr["Page"];
                sE.Page = (obj == DBNull.Value ? 0 : (int)obj);
                obj = rdr["GenericName"];
                sE.GenericName = (obj == DBNull.Value ? null : (string)obj);
                obj = rdr["CustomTriggerName"];
                sE.CustomTriggerName = (obj == DBNull.Value ? null : (string)obj);
                _data.Add(sE);
            }
            rdr.Close();
        }

        /// <summary>
        /// Starts recording through ComsManager with the value 600000 passed unchanged.
        /// CheckIsRecordingState reports the resulting mode flag.
        /// </summary>
        public static void StartStatistics()
        {
            BLManager.ComsManager.StartStatisticsRecording(600000);
        }

        public static void FinishStatistics()
        {
            BLManager.ComsManager.StopRecordingStatistics();
        }
        /// <summary>
        /// Each new instance gets a fresh id and the current local time. GetAllStatistics
        /// overwrites both when rebuilding stored sessions.
        /// </summary>
        private Guid _id = Guid.NewGuid();
        private DateTime _collectionDate = DateTime.Now;
        /// <summary>
        /// Starts empty rather than null, so the Data getter treats a new instance as not yet
        /// loaded.
        /// </summary>
        private List<StatisticsEvent> _data = new List<StatisticsEvent>();
    }

    /// <summary>
    /// One recorded input: either a hardware event identified by HardwareID, HID and Page, or a
    /// custom-trigger event identified by CustomTriggerID. The readonly trigger fields can be set
    /// only by the constructors.
    /// </summary>
    public class StatisticsEvent
    {
        private readonly bool _isCustomTrigger;
        private readonly Guid _customTriggerID;

        public bool IsCustomTrigger { get { return _isCustomTrigger; } }
        public Guid CustomTriggerID { get { return _customTriggerID; } }

        public int TimeStamp { get; set; }
        public string HardwareID { get; set; }
        public int HID { get; set; }
        public int Page { get; set; }
        public string GenericName { get; set; }
        public string CustomTriggerName { get; set; }
        public bool IsPress { get; set; }

        public StatisticsEvent()
        {

        }

        public StatisticsEvent(string _genericName, int _timeStamp, string _hardwareId, int _hid, int _page, bool _isPress)
        {
            GenericName = _genericName;
            TimeStamp = _timeStamp;
            HardwareID = _hardwareId;
            HID = _hid;
            Page = _page;
            IsPress = _isPress;
            _isCustomTrigger = false;
        }

        /// <summary>
        /// Custom-trigger events leave HID and Page at 0, which Save stores as NULL. The hardware
        /// overload of GetActivationCount skips them.
        /// </summary>
        public StatisticsEvent(string _genericName, int _timeStamp, string _hardwareId, Guid customTriggerID)
        {
            GenericName = _genericName;
            TimeStamp = _timeStamp;
            HardwareID = _hardwareId;
            _isCustomTrigger = true;
            _customTriggerID = customTriggerID;
        }
    }
}
