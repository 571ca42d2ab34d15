using System;
using System.Data.Common;
using System.Data.SQLite;
using System.Drawing;
using IxreRia.Actions;
using IxreRia.Utils;
using Utilities;

namespace IxreRia.BLManager.Entities
{
    /// <summary>
    /// A named macro that mappings point at, together with the way its label is drawn. It is
    /// stored in the actions table of its owner, ProfileActions or DeviceActions, which TBLNAME
    /// selects the same way as it does for mappings.
    /// </summary>
    public abstract class Action
    {
        private Guid _id = Guid.NewGuid();

        /// <summary>
        /// The owner read with the row, used when Save is not given one.
        /// </summary>
        private Guid _parentId;

        private object _parent;

        public bool IsDirty;
        public bool IsDeleted;

        protected string TBLNAME = "";

        protected Action()
        {
            Name = "";
            State = ActionStateEnum.User;
            ActionLists = new ActionListCollection();
            BackgroundColor = Color.White;
            ForeColor = Color.Black;
            FontFamily = FontFamily.GenericSansSerif;
            FontSize = 12;
            FontWeight = FontWeightEnum.Normal;
            FontStyle = FontStyle.Regular;
        }

        /// <summary>
        /// A new action gets a fresh ID, so it can be inserted as a new row.
        /// </summary>
        public Guid ID
        {
            get { return _id; }
            set { _id = value; }
        }

        public string Name { get; set; }
        public ActionStateEnum State { get; set; }
        public ActionListCollection ActionLists { get; set; }
        public string ToolTip { get; set; }
        public Color BackgroundColor { get; set; }
        public Color ForeColor { get; set; }
        public FontFamily FontFamily { get; set; }
        public double FontSize { get; set; }
        public FontWeightEnum FontWeight { get; set; }
        public FontStyle FontStyle { get; set; }
        public MappingIcon Icon { get; set; }

        /// <summary>
        /// The profile, device or hotkey the action belongs to.
        /// </summary>
        public object Parent
        {
            get { return _parent; }
            set { _parent = value; }
        }

        /// <summary>
        /// A copy of the same kind with the same ID. The action lists and the icon are copied, so
        /// editing the copy leaves this action unchanged; the font family and Parent are shared.
        /// </summary>
        public Action Clone()
        {
            Action clone = (Action)MemberwiseClone();
            clone.ActionLists = ActionLists == null ? null : ActionLists.DeepClone();
            clone.Icon = Icon == null ? null : Icon.Clone();
            return clone;
        }

        /// <summary>
        /// Takes over what the action does and how it is drawn from an action of another kind,
        /// for example a device action copied into a profile. ID, owner and flags stay.
        /// </summary>
        internal void copyFrom(Action source)
        {
            Name = source.Name;
            State = source.State;
            ActionLists = source.ActionLists == null ? null : source.ActionLists.DeepClone();
            ToolTip = source.ToolTip;
            BackgroundColor = source.BackgroundColor;
            ForeColor = source.ForeColor;
            FontFamily = source.FontFamily;
            FontSize = source.FontSize;
            FontWeight = source.FontWeight;
            FontStyle = source.FontStyle;
            Icon = source.Icon == null ? null : source.Icon.Clone();
        }

        /// <summary>
        /// Inserts the action, or updates it when its ID is already stored. With
        /// alreadyInTransaction set, the caller's open transaction is used and the caller owns
        /// commit and rollback; otherwise this call owns them. Failures are logged, not thrown,
        /// and return false while leaving IsDirty set.
        /// </summary>
        /// <param name="parentId">The owning profile or device; Guid.Empty keeps the owner read with the row.</param>
        public bool Save(bool alreadyInTransaction, Guid parentId)
        {
            if (!alreadyInTransaction)
            {
                BLManager.DBM.BeginTransaction();
            }

            try
            {
                if (parentId != Guid.Empty)
                {
                    _parentId = parentId;
                }

                SQLiteParameter[] pars = new SQLiteParameter[]
                {
                    new SQLiteParameter("@id", _id)
                };

                object result = BLManager.DBM.ExecuteScalar(string.Format(@"
                select
                    id
                from
                    {0}Actions
                where
                    id = @id", TBLNAME), pars);

                pars = new SQLiteParameter[]
                {
                    new SQLiteParameter("@id", _id),
                    new SQLiteParameter("@parentId", _parentId),
                    new SQLiteParameter("@name", Name),
                    new SQLiteParameter("@actions", ActionListCollection.Serialize(ActionLists)),
                    new SQLiteParameter("@state", (int)State),
                    new SQLiteParameter("@toolTip", (object)ToolTip ?? DBNull.Value),
                    new SQLiteParameter("@backColor", SSUtil.ColorToInt(BackgroundColor)),
                    new SQLiteParameter("@foreColor", SSUtil.ColorToInt(ForeColor)),
                    new SQLiteParameter("@fontFamily", FontFamily.Name),
                    new SQLiteParameter("@fontSize", FontSize),
                    new SQLiteParameter("@fontWeight", FontWeight.ToString()),
                    new SQLiteParameter("@fontStyle", FontStyle.ToString()),
                    new SQLiteParameter("@icon", Icon == null ? (object)DBNull.Value : Icon.ID)
                };

                string sql;
                // The owner column is written only with a new row, like the parent of a mapping.
                if (result == null)
                {
                    sql = @"
                    insert into {0}Actions
                        (id, {0}ID, Name, Actions, State, ToolTip, BackColor, ForeColor,
                        FontFamily, FontSize, FontWeight, FontStyle, Icon)
                    values
                        (@id, @parentId, @name, @actions, @state, @toolTip, @backColor, @foreColor,
                        @fontFamily, @fontSize, @fontWeight, @fontStyle, @icon)";
                }
                else
                {
                    sql = @"
                    update
                        {0}Actions
                    set
                        Name = @name,
                        Actions = @actions,
                        State = @state,
                        ToolTip = @toolTip,
                        BackColor = @backColor,
                        ForeColor = @foreColor,
                        FontFamily = @fontFamily,
                        FontSize = @fontSize,
                        FontWeight = @fontWeight,
                        FontStyle = @fontStyle,
                        Icon = @icon
                    where
                        id = @id";
                }

                BLManager.DBM.ExecuteNonQuery(string.Format(sql, TBLNAME), pars);

                if (!alreadyInTransaction)
                {
                    BLManager.DBM.CommitTransaction();
                }

                IsDirty = false;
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

        /// <summary>
        /// Fills the action from the current row of a reader over ProfileActions or DeviceActions.
        /// The query must name the owner column ParentID. Empty style columns keep the defaults.
        /// </summary>
        internal static void readActionReader(DbDataReader rdr, Action ac)
        {
            ac._id = (Guid)rdr["id"];
            ac._parentId = (Guid)rdr["ParentID"];
            ac.Name = (string)rdr["Name"];
            ac.ActionLists = ActionListCollection.Deserialize((byte[])rdr["Actions"]);
            ac.State = (ActionStateEnum)Enum.Parse(typeof(ActionStateEnum), ((int)rdr["State"]).ToString());
            ac.ToolTip = rdr["ToolTip"] as string;

            object obj = rdr["BackColor"];
            if (obj != DBNull.Value)
                ac.BackgroundColor = SSUtil.IntToColor((int)obj);
            obj = rdr["ForeColor"];
            if (obj != DBNull.Value)
                ac.ForeColor = SSUtil.IntToColor((int)obj);
            obj = rdr["FontFamily"];
            if (obj != DBNull.Value)
                ac.FontFamily = new FontFamily((string)obj);
            obj = rdr["FontSize"];
            if (obj != DBNull.Value)
                ac.FontSize = (double)obj;
            obj = rdr["FontWeight"];
            if (obj != DBNull.Value)
                ac.FontWeight = (FontWeightEnum)Enum.Parse(typeof(FontWeightEnum), (string)obj);
            obj = rdr["FontStyle"];
            if (obj != DBNull.Value)
                ac.FontStyle = (FontStyle)Enum.Parse(typeof(FontStyle), (string)obj);
            obj = rdr["Icon"];
            if (obj != DBNull.Value)
                ac.Icon = new MappingIcon { ID = (Guid)obj };

            ac.IsDirty = false;
            ac.IsDeleted = false;
        }

        /// <summary>
        /// Reads the stored action with the given ID from the actions table of tableName
        /// ("Profile" or "Device") into action. Returns false, leaving the action unchanged, when
        /// no row has that ID. An action of another table is read as a copy: it gets a new ID and
        /// is marked dirty, so saving it adds a row of its own instead of overwriting a row that
        /// other mappings may share.
        /// </summary>
        internal static bool reloadAction(Guid id, Action action, string tableName)
        {
            SQLiteParameter[] pars = new SQLiteParameter[]
            {
                new SQLiteParameter("@id", id)
            };

            DbDataReader rdr = BLManager.DBM.ExecuteReader(string.Format(@"
                select
                    *, {0}ID ParentID
                from
                    {0}Actions
                where
                    id = @id", tableName), pars) as DbDataReader;

            bool found = rdr.Read();
            if (found)
            {
                readActionReader(rdr, action);
            }

            rdr.Close();

            if (found && tableName != action.TBLNAME)
            {
                action._id = Guid.NewGuid();
                action.IsDirty = true;
            }

            return found;
        }
    }
}
