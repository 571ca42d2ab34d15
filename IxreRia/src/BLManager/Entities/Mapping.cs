/*
 * Base mapping entity that links a hotspot and alternator to an action for a parent object. Clone
 * picks DeviceMapping or ProfileMapping from TBLNAME and copies the fields. Save stores the action
 * first, then checks whether a row with this id exists in the TBLNAME plus "Mappings" table, and
 * inserts or updates it, optionally in its own transaction. The parent id is read from Parent, so
 * Parent must hold a Device or Profile before saving.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Utilities;

namespace IxreRia.BLManager.Entities
{
    public class Mapping
    {
        private Guid _id;
        private Guid _hotspotId;
        private int _alternator;
        private object _parent;

        /// <summary>
        /// IsDirty gates Save. When it is false, Save returns true without touching the database,
        /// and a successful Save clears it.
        /// </summary>
        public bool IsDirty;
        public bool IsFresh;
        public bool IsDeleted;

        public bool IsHotKey;

        public Guid ID
        {
            get { return _id; }
            set { _id = value; }
        }
        public int[] HID { get; set; }
        public int Page { get; set; }

        public int Alternator
        {
            get { return _alternator; }
            set { _alternator = value; }
        }
        public Guid HotspotID
        {
            get { return _hotspotId; }
            set { _hotspotId = value; }
        }
        public List<Point> Points { get; set; }
        public HotspotTypeEnum Type { get; set; }
        public Rect LabelRectangle { get; set; }
        public virtual Action Action { get; set; }
        public virtual Action DefaultAction { get; set; }

        /// <summary>
        /// Subclass constructors set this prefix. Save puts it into the table and column names, so
        /// "Device" yields DeviceMappings and DeviceID.
        /// </summary>
        protected string TBLNAME = "";
        public bool IsOriginal = true;


        //custom methods
        public Mapping Clone()
        {
            Mapping m;
            if (TBLNAME == "Device")
                m = new DeviceMapping();
            else
                m = new ProfileMapping();
            // HID, Points and Parent are shared by reference, so editing the Points list through
            // one copy changes the other. IsDeleted and IsHotKey are not copied and stay false.
            m.Action = Action.Clone();
            if (DefaultAction != null)
                m.DefaultAction = DefaultAction.Clone();
            m.Alternator = Alternator;
            m.HID = HID;
            m.HotspotID = HotspotID;
            m.ID = ID;
            m.IsDirty = IsDirty;
            m.IsFresh = IsFresh;
            m.IsOriginal = IsOriginal;
            m.LabelRectangle = LabelRectangle;
            m.Page = Page;
            m.Parent = Parent;
            m.Points = Points;
            m.Type = Type;
            m.TBLNAME = TBLNAME;

            return m;
        }

        public bool Save(bool transaction) //save to db, returns true if successful
        {
            if (!this.IsDirty)
            {
                return true;
            }
            if (transaction == true)
            {
                BLManager.DBM.BeginTransaction();
            }
            try
            {
                Guid parentID = Guid.Empty;
                // These are exact type checks, so any other type leaves parentID as Guid.Empty.
                if (this.GetType() == typeof(DeviceMapping))
                    parentID = ((Device)this._parent).ID;
                else if (this.GetType() == typeof(ProfileMapping))
                    parentID = ((Profile)this._parent).ID;

                // The action is saved first with the parent id, and the mapping row then records
                // its ID.
                if (this.Action.IsDirty)
                {
                    Action.Save(true, parentID);
                }

                System.Data.SQLite.SQLiteParameter[] p =
                    new System.Data.SQLite.SQLiteParameter[]{
						new System.Data.SQLite.SQLiteParameter("@id", _id)
						};
                string sql = @"
                select
                    id
                from
                    {0}Mappings
                where
                    id = @id";
                sql = string.Format(sql, TBLNAME);
                // A null scalar means no row has this id, which selects the insert branch.
                object result = BLManager.DBM.ExecuteScalar(sql, p);

                p = new System.Data.SQLite.SQLiteParameter[]{
					new System.Data.SQLite.SQLiteParameter("@id", _id),
					new System.Data.SQLite.SQLiteParameter("@parentId", parentID),
					new System.Data.SQLite.SQLiteParameter("@hotspotId", _hotspotId),
					new System.Data.SQLite.SQLiteParameter("@alternator", _alternator),
					new System.Data.SQLite.SQLiteParameter("@action", Action.ID),
					new System.Data.SQLite.SQLiteParameter("@defaultAction", DefaultAction == null? (Guid?) null : DefaultAction.ID)
					};
                if (result == null)
                {
                    sql = @"
                    insert into {0}Mappings
                        (id, {0}ID, HotspotID, Alternator, Action, DefaultAction)
                    values
                        (@id, @parentId, @hotspotId, @alternator, @action, @defaultAction)";
                }
                else
                {
                    // For an existing row only the Action column is rewritten. Parent, hotspot,
                    // alternator and default action keep their stored values.
                    sql = @"
                    update
                        {0}Mappings
                    set
                        Action = @action
                    where
                        id = @id";
                }
                sql = string.Format(sql, TBLNAME);
                BLManager.DBM.ExecuteNonQuery(sql, p);

                if (transaction == true)
                {
                    BLManager.DBM.CommitTransaction();
                }
                this.IsDirty = false;
                return true;
            }
            catch (Exception ex)
            {
                // A failure is logged and, if this call opened the transaction, rolled back.
                // IsDirty stays true, so a later Save tries again.
                LogWriter.LogSystem(ex.ToString());
                if (transaction == true)
                {
                    BLManager.DBM.RollbackTransaction();
                }
                return false;
            }
        }

        public object Parent
        {
            get
            {
                return _parent;
            }
            set
            {
                _parent = value;
            }
        }

        public override string ToString()
        {
            return this.Action.Name;
        }
    }
}
