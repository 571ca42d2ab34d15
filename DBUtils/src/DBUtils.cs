/*
 * Copies devices, profiles and master profiles between SQLite databases by turning rows into
 * compressed XML and replaying that XML as inserts. Each Retrieve method selects the top-level
 * rows a caller lacks or holds in an older version. It writes each row as an element holding its
 * fields and the rows of its child tables, then compresses the result. The matching Store method
 * decompresses the data, deletes the listed ids with their child rows, and inserts the records
 * again in one transaction. Instance methods share one DBManager held in a field, which the
 * overloads taking a path create on first use. UpdateUserDatabase chains these steps from a base
 * database into a user database, adds missing hotkeys, then deletes user items the base no longer
 * holds.
 */
using System;
using System.IO;
using System.Xml;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Collections.Generic;
using Utilities;


namespace DBUtils
{
    /// <summary>
    /// Each instance wraps one database through its manager. UpdateUserDatabase uses two instances:
    /// one only reads the base database and the other writes the user database.
    /// </summary>
    public class DBUtils
    {
        /// <summary>
        /// Shared by every instance method. It is set by the path constructor, or by the first
        /// overload given a path. Once it is set, later path arguments are not consulted, so an
        /// instance keeps working on the database it first opened.
        /// </summary>
        private DBManager DBM;

        /// <summary>
        /// Leaves DBM null. An overload taking a path must be called before any overload without
        /// one, because those use DBM directly.
        /// </summary>
        public DBUtils()
        {

        }

        public DBUtils(string dbPath)
        {
            // Opening the manager here lets the path-less overloads be called at once.
            DBM = new DBManager(dbPath);        
        }

        /// <summary>
        /// Retrieves devices and their data that are updated on the referenced database
        /// The result is the binary compressed form of an xml containing the requested data
        /// </summary>
        /// <param name="dbPath"></param>
        /// <param name="ids"></param>
        /// <returns></returns>
        public byte[] RetrieveDevices(string dbPath, Dictionary<Guid, int> ids)
        {
            // The manager is created only when none exists yet. Otherwise dbPath is ignored and
            // the database opened earlier is read.
            if (DBM == null)
            {
                DBM = new DBManager(dbPath);
            }
            return RetrieveDevices(ids);
        }

        /// <summary>
        /// Returns compressed XML with one "d" element per Devices row that the caller is missing
        /// or holds in an older version. Keys of ids are device ids, values are the versions the
        /// caller already has. An empty dictionary, a caller that holds none, stands as the one id
        /// Guid.Empty, which no row has, so every row is returned.
        /// </summary>
        public byte[] RetrieveDevices(Dictionary<Guid, int> ids)
        {
            if (ids.Count == 0)
            {
                // Rebinding the parameter leaves the caller's dictionary untouched.
                ids = new Dictionary<Guid, int> { { Guid.Empty, 0 } };
            }
            string whereClause = "";
            string whereClause2 = "";
            // Parameters are numbered from 1, so the k-th id gets @pk and its version gets @pvk.
            int counter = 1;

            List<SQLiteParameter> prms = new List<SQLiteParameter>();

            foreach (KeyValuePair<Guid, int> kv in ids)
            {
                // For ids {A: 3, B: 5} the loop builds " (id = @p1 and Version > @pv1) or  (id =
                // @p2 and Version > @pv2) or " and "(id <> @p1) and (id <> @p2) and ", binding
                // @p1=A, @pv1=3, @p2=B and @pv2=5.
                whereClause = whereClause + " (id = @p" + counter.ToString() + " and Version > @pv" + counter.ToString() + ") or ";
                // This second clause matches rows whose id is none of the caller's, that is, rows
                // the caller does not hold at all.
                whereClause2 = whereClause2 + "(id <> @p" + counter.ToString() + ") and ";
                prms.Add(new SQLiteParameter("@p" + counter.ToString(), kv.Key));
                prms.Add(new SQLiteParameter("@pv" + counter.ToString(), kv.Value));
                counter++;
            }

            // Cuts the trailing " or " (4 characters) and, on the next line, the trailing " and "
            // (5 characters). This is only sound because the empty case has been given one id.
            whereClause = whereClause.Substring(0, whereClause.Length - 4);
            whereClause2 = whereClause2.Substring(0, whereClause2.Length - 5);


            // The XML is built in memory as UTF-16. The reader loop and the child-table queries
            // write into it before it is flushed and compressed.
            using (MemoryStream ms = new MemoryStream())
            using (var w = new XmlTextWriter(ms, System.Text.Encoding.Unicode))
            {

                w.Formatting = Formatting.Indented;
                w.WriteStartElement("root");


                // Selects rows the caller holds in an older version, or does not hold at all. With
                // the example above, a row A at Version 4 is returned, A at Version 3 is not, and
                // a row C is.
                string sql = "select * from Devices where " + whereClause + " or (" + whereClause2 + ")";
                DbDataReader drd = null;
                try
                {
                    // The child-table readers below are opened on the same manager while this
                    // reader stays open, one device row at a time.
                    drd = (DbDataReader)DBM.ExecuteReader(sql, prms.ToArray());
                    while (drd.Read())
                    {
                        // The id is read as a Guid. The same value labels the element and keys
                        // every child-table query for this row.
                        Guid ID = (Guid)drd["id"];

                        w.WriteStartElement("d");

                        w.WriteAttributeString("id", ID.ToString());

                        // The device's own row comes first as an r element, followed by one tbl
                        // element per child table. StoreDevices relies on this layout and takes
                        // the first r under d as the Devices row.
                        writeRecord(w, drd);

                        // Each child table is written even when it has no rows. That gives a tbl
                        // element with no r children, which StoreDevices simply skips.
                        writeDeviceTable(w, "DeviceAlternators", DBM, ID);

                        writeDeviceTable(w, "DeviceActions", DBM, ID);

                        writeDeviceTable(w, "DeviceHotspots", DBM, ID);

                        writeDeviceTable(w, "DeviceMappings", DBM, ID);

                        writeDeviceTable(w, "CustomDeviceData", DBM, ID);

                        w.WriteEndElement();
                    }
                    drd.Close();
                }
                finally
                {
                    if (!drd.IsClosed)
                    {
                        drd.Close();
                    }
                }

                w.WriteEndElement();
                // Flush must come before ToArray, or output still buffered in the writer would be
                // missing from the compressed bytes.
                w.Flush();
                // The Store methods reverse this with Compressor.decompress before loading the
                // XML.
                var bites = Compressor.compress(ms.ToArray(), Compressor.CompressionLevel.Fast);
                return bites;
            }
        }

        
        public bool StoreDevices(string dbPath, byte[] data)
        {
            if (DBM == null)
            {
                // Same lazy creation as in RetrieveDevices. A manager that already exists is kept.
                DBM = new DBManager(dbPath);
            }
            return StoreDevices(data);
        }

        /// <summary>
        /// Replaces the device and child-table rows of each d element in data, all inside one
        /// transaction. Returns true when data is empty or every write commits. Returns false after
        /// logging and rolling back any exception raised once the transaction has begun.
        /// </summary>
        public bool StoreDevices(byte[] data)
        {
            // Empty input means there is nothing to apply, and the database is not touched.
            if (data.Length == 0)
            {
                return true;
            }
            var doc = new XmlDocument();
            // With a null resolver, XmlDocument does not fetch external DTDs or entities named in
            // the document.
            doc.XmlResolver = null;
            // Decompression and parsing sit outside the try, so input that fails to decompress or
            // parse throws to the caller instead of returning false.
            var rawData = Compressor.decompress(data);
            var dataStream = new MemoryStream(rawData);
            doc.Load(dataStream);
            try
            {
                // One transaction covers every device, so a failure on any row undoes all of them.
                DBM.BeginTransaction();
                var devices = doc.SelectNodes("//root/d");
                foreach(XmlNode d in devices)
                {
                    // A missing id attribute or a malformed Guid throws here and rolls back the
                    // whole batch.
                    var sid = d.Attributes["id"].Value;
                    var ID = new Guid(sid);

                    var prms = new List<SQLiteParameter>();
                    prms.Add(new SQLiteParameter("@id", ID));
                    // Deleting first turns the following inserts into a replace. Old child rows
                    // absent from the XML disappear, and rows present in both are inserted fresh.
                    DBM.ExecuteNonQuery("delete from Devices where id = @id", prms.ToArray());
                    DBM.ExecuteNonQuery("delete from DeviceAlternators where DeviceID = @id", prms.ToArray());
                    DBM.ExecuteNonQuery("delete from DeviceActions where DeviceID = @id", prms.ToArray());
                    DBM.ExecuteNonQuery("delete from DeviceHotspots where DeviceID = @id", prms.ToArray());
                    DBM.ExecuteNonQuery("delete from DeviceMappings where DeviceID = @id", prms.ToArray());
                    DBM.ExecuteNonQuery("delete from CustomDeviceData where DeviceID = @id", prms.ToArray());

                    var deviceParams = new List<SQLiteParameter>();
                    // parseRecord turns the first r under d into an insert into Devices with one
                    // parameter per field.
                    var deviceSQL = parseRecord(d.SelectSingleNode("r"), "Devices", out deviceParams);
                    DBM.ExecuteNonQuery(deviceSQL, deviceParams.ToArray());

                    var deviceTables = d.SelectNodes("tbl");
                    // Rows go into the table named by each tbl element. parseRecord rejects a name
                    // that is not a plain identifier before it reaches the SQL text.
                    foreach (XmlNode dt in deviceTables)
                    {
                        var tableName = dt.Attributes["name"].Value;
                        var rows = dt.SelectNodes("r");
                        foreach (XmlNode r in rows)
                        {
                            var rowParams = new List<SQLiteParameter>();
                            var rowSQL = parseRecord(r, tableName, out rowParams);
                            DBM.ExecuteNonQuery(rowSQL, rowParams.ToArray());
                        }
                        
                    }

                }
                DBM.CommitTransaction();

            }
            catch (Exception ex)
            {
                // Logs the full exception before undoing the batch. Callers only see false.
                Utilities.LogWriter.LogSystem(ex.ToString());
                DBM.RollbackTransaction();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Retrieves profiles and their data that are updated on the referenced database
        /// The result is the binary compressed form of an xml containing the requested data
        /// </summary>
        /// <param name="dbPath"></param>
        /// <param name="ids"></param>
        /// <returns></returns>
        public byte[] RetrieveProfiles(string dbPath, Dictionary<Guid, int> ids)
        {
            // Same lazy creation as in RetrieveDevices.
            if (DBM == null)
            {
                DBM = new DBManager(dbPath);
            }
            return RetrieveProfiles(ids);
        }

        /// <summary>
        /// Same selection and XML layout as RetrieveDevices, but limited to Profiles rows with
        /// State = 1 and carrying three child tables keyed by ProfileID.
        /// </summary>
        public byte[] RetrieveProfiles(Dictionary<Guid, int> ids)
        {
            if (ids.Count == 0)
            {
                // Guid.Empty with version 0 stands in for an empty request, exactly as in
                // RetrieveDevices, so the clause trimming below has text to cut.
                ids = new Dictionary<Guid, int> { { Guid.Empty, 0 } };
            }
            string whereClause = "";
            string whereClause2 = "";
            int counter = 1;

            List<SQLiteParameter> prms = new List<SQLiteParameter>();

            foreach (KeyValuePair<Guid, int> kv in ids)
            {
                whereClause = whereClause + " (id = @p" + counter.ToString() + " and Version > @pv" + counter.ToString() + ") or ";
                whereClause2 = whereClause2 + "(id <> @p" + counter.ToString() + ") and ";
                prms.Add(new SQLiteParameter("@p" + counter.ToString(), kv.Key));
                prms.Add(new SQLiteParameter("@pv" + counter.ToString(), kv.Value));
                counter++;
            }

            whereClause = whereClause.Substring(0, whereClause.Length - 4);
            whereClause2 = whereClause2.Substring(0, whereClause2.Length - 5);


            using (MemoryStream ms = new MemoryStream())
            using (var w = new XmlTextWriter(ms, System.Text.Encoding.Unicode))
            {

                w.Formatting = Formatting.Indented;
                w.WriteStartElement("root");


                // The version clauses are parenthesised so that State = 1 applies to both
                // alternatives. Without the brackets, AND binds tighter than OR, and only the
                // first id group would be filtered by State.
                string sql = "select * from Profiles where State = 1 and (" + whereClause + " or (" + whereClause2 + "))";
                DbDataReader drd = null;
                try
                {
                    // Errors from the query or from the writer are logged and not rethrown. The
                    // method then still returns the compressed XML written up to the failure.
                    try
                    {
                        drd = DBM.ExecuteReader(sql, prms.ToArray()) as DbDataReader;
                        while (drd.Read())
                        {
                            Guid ID = (Guid)drd["id"];

                            w.WriteStartElement("d");

                            w.WriteAttributeString("id", ID.ToString());

                            writeRecord(w, drd);

                            writeProfileTable(w, "ProfileAlternators", DBM, ID);

                            writeProfileTable(w, "ProfileActions", DBM, ID);

                            writeProfileTable(w, "ProfileMappings", DBM, ID);

                            w.WriteEndElement();
                        }
                        drd.Close();

                    }
                    catch (Exception ex)
                    {
                        Utilities.LogWriter.LogSystem(ex.ToString());
                    }
                }
                finally
                {
                    // drd is null when ExecuteReader threw, or when its result is not a
                    // DbDataReader, since the as cast yields null; hence the check before closing.
                    if (drd != null && !drd.IsClosed)
                    {
                        drd.Close();
                    }
                }

                w.WriteEndElement();
                w.Flush();
                var bites = Compressor.compress(ms.ToArray(), Compressor.CompressionLevel.Fast);
                return bites;
            }
        }

        /// <summary>
        /// Same lazy creation as in StoreDevices, then the same replace flow for profiles.
        /// </summary>
        public bool StoreProfiles(string dbPath, byte[] data)
        {
            if (DBM == null)
            {
                DBM = new DBManager(dbPath);
            }
            return StoreProfiles(data);
        }

        /// <summary>
        /// Same replace-in-a-transaction flow as StoreDevices, for Profiles and three child tables
        /// keyed by ProfileID. It returns true or false on the same terms.
        /// </summary>
        public bool StoreProfiles(byte[] data)
        {
            if (data.Length == 0)
            {
                return true;
            }
            var doc = new XmlDocument();
            // Keeps XmlDocument from resolving external DTDs or entities, as in StoreDevices.
            doc.XmlResolver = null;
            var rawData = Compressor.decompress(data);
            var dataStream = new MemoryStream(rawData);
            doc.Load(dataStream);
            try
            {
                DBM.BeginTransaction();
                // Only d elements directly under root are taken. This matches what
                // RetrieveProfiles writes.
                var profiles = doc.SelectNodes("//root/d");
                foreach (XmlNode d in profiles)
                {
                    var sid = d.Attributes["id"].Value;
                    var ID = new Guid(sid);

                    var prms = new List<SQLiteParameter>();
                    prms.Add(new SQLiteParameter("@id", ID));
                    // The profile row and all of its child rows go before the inserts, so the XML
                    // fully defines the profile afterwards.
                    DBM.ExecuteNonQuery("delete from Profiles where id = @id", prms.ToArray());
                    DBM.ExecuteNonQuery("delete from ProfileAlternators where ProfileID = @id", prms.ToArray());
                    DBM.ExecuteNonQuery("delete from ProfileActions where ProfileID = @id", prms.ToArray());
                    DBM.ExecuteNonQuery("delete from ProfileMappings where ProfileID = @id", prms.ToArray());

                    var profileParams = new List<SQLiteParameter>();
                    // The first r under d is the Profiles row. Its insert must run before the
                    // child rows are added from the tbl elements.
                    var profileSQL = parseRecord(d.SelectSingleNode("r"), "Profiles", out profileParams);
                    DBM.ExecuteNonQuery(profileSQL, profileParams.ToArray());

                    var profileTables = d.SelectNodes("tbl");
                    foreach (XmlNode dt in profileTables)
                    {
                        var tableName = dt.Attributes["name"].Value;
                        var rows = dt.SelectNodes("r");
                        foreach (XmlNode r in rows)
                        {
                            var rowParams = new List<SQLiteParameter>();
                            var rowSQL = parseRecord(r, tableName, out rowParams);
                            DBM.ExecuteNonQuery(rowSQL, rowParams.ToArray());
                        }

                    }

                }
                DBM.CommitTransaction();

            }
            catch (Exception ex)
            {
                // Logs and rolls back every profile in this batch, then reports false.
                Utilities.LogWriter.LogSystem(ex.ToString());
                DBM.RollbackTransaction();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Retrieves master profiles and their data that are updated on the referenced database
        /// The result is the binary compressed form of an xml containing the requested data
        /// </summary>
        /// <param name="dbPath"></param>
        /// <param name="ids"></param>
        /// <returns></returns>
        public byte[] RetrieveMasterProfiles(string dbPath, Dictionary<Guid, int> ids)
        {
            // Same lazy creation as in RetrieveDevices.
            if (DBM == null)
            {
                DBM = new DBManager(dbPath);
            }
            return RetrieveMasterProfiles(ids);
        }

        /// <summary>
        /// Same as RetrieveProfiles for MasterProfiles rows with State = 1. Each row becomes an mp
        /// element with a single child table, MasterProfileProfiles.
        /// </summary>
        public byte[] RetrieveMasterProfiles(Dictionary<Guid, int> ids)
        {
            if (ids.Count == 0)
            {
                ids = new Dictionary<Guid, int> { { Guid.Empty, 0 } };
            }
            string whereClause = "";
            string whereClause2 = "";
            int counter = 1;

            List<SQLiteParameter> prms = new List<SQLiteParameter>();

            foreach (KeyValuePair<Guid, int> kv in ids)
            {
                whereClause = whereClause + " (id = @p" + counter.ToString() + " and Version > @pv" + counter.ToString() + ") or ";
                whereClause2 = whereClause2 + "(id <> @p" + counter.ToString() + ") and ";
                prms.Add(new SQLiteParameter("@p" + counter.ToString(), kv.Key));
                prms.Add(new SQLiteParameter("@pv" + counter.ToString(), kv.Value));
                counter++;
            }

            whereClause = whereClause.Substring(0, whereClause.Length - 4);
            whereClause2 = whereClause2.Substring(0, whereClause2.Length - 5);


            using (MemoryStream ms = new MemoryStream())
            using (var w = new XmlTextWriter(ms, System.Text.Encoding.Unicode))
            {

                w.Formatting = Formatting.Indented;
                w.WriteStartElement("root");


                // Parenthesised as in RetrieveProfiles, so State = 1 filters both the
                // newer-version and the not-held alternatives.
                string sql = "select * from MasterProfiles where State = 1 and (" + whereClause + " or (" + whereClause2 + "))";
                DbDataReader drd = null;
                try
                {
                    try
                    {
                        drd = DBM.ExecuteReader(sql, prms.ToArray()) as DbDataReader;
                        while (drd.Read())
                        {
                            Guid ID = (Guid)drd["id"];

                            // StoreMasterProfiles selects //root/mp, so this element name must
                            // match it.
                            w.WriteStartElement("mp");

                            w.WriteAttributeString("id", ID.ToString());

                            writeRecord(w, drd);

                            writeMasterProfileTable(w, "MasterProfileProfiles", DBM, ID);

                            w.WriteEndElement();
                        }
                        drd.Close();

                    }
                    catch (Exception ex)
                    {
                        // Logged and swallowed as in RetrieveProfiles, so partial output is still
                        // compressed and returned.
                        Utilities.LogWriter.LogSystem(ex.ToString());
                    }
                }
                finally
                {
                    if (drd != null && !drd.IsClosed)
                    {
                        drd.Close();
                    }
                }

                w.WriteEndElement();
                w.Flush();
                var bites = Compressor.compress(ms.ToArray(), Compressor.CompressionLevel.Fast);
                return bites;
            }
        }

        public bool StoreMasterProfiles(string dbPath, byte[] data)
        {
            if (DBM == null)
            {
                DBM = new DBManager(dbPath);
            }
            return StoreMasterProfiles(data);
        }

        /// <summary>
        /// Replaces each mp element's MasterProfiles row and its MasterProfileProfiles rows in one
        /// transaction. It returns true or false on the same terms as StoreDevices.
        /// </summary>
        public bool StoreMasterProfiles(byte[] data)
        {
            if (data.Length == 0)
            {
                return true;
            }
            var doc = new XmlDocument();
            doc.XmlResolver = null;
            var rawData = Compressor.decompress(data);
            var dataStream = new MemoryStream(rawData);
            doc.Load(dataStream);
            try
            {
                DBM.BeginTransaction();
                var mprofiles = doc.SelectNodes("//root/mp");
                foreach (XmlNode mp in mprofiles)
                {
                    var sid = mp.Attributes["id"].Value;
                    var ID = new Guid(sid);

                    var prms = new List<SQLiteParameter>();
                    prms.Add(new SQLiteParameter("@id", ID));
                    DBM.ExecuteNonQuery("delete from MasterProfiles where id = @id", prms.ToArray());
                    // Children are keyed by MasterProfileID, so all links of this master profile
                    // are cleared before the XML's rows are inserted.
                    DBM.ExecuteNonQuery("delete from MasterProfileProfiles where MasterProfileID = @id", prms.ToArray());

                    var mProfileParams = new List<SQLiteParameter>();
                    // Inserts the master profile's own record, taken from the first r under mp.
                    var mProfileSQL = parseRecord(mp.SelectSingleNode("r"), "MasterProfiles", out mProfileParams);
                    DBM.ExecuteNonQuery(mProfileSQL, mProfileParams.ToArray());

                    var mprofileTables = mp.SelectNodes("tbl");
                    foreach (XmlNode dt in mprofileTables)
                    {
                        var tableName = dt.Attributes["name"].Value;
                        var rows = dt.SelectNodes("r");
                        foreach (XmlNode r in rows)
                        {
                            var rowParams = new List<SQLiteParameter>();
                            var rowSQL = parseRecord(r, tableName, out rowParams);
                            DBM.ExecuteNonQuery(rowSQL, rowParams.ToArray());
                        }

                    }

                }
                // Commits only after every mp element has been replaced, so a failure rolls back
                // the whole batch.
                DBM.CommitTransaction();

            }
            catch (Exception ex)
            {
                Utilities.LogWriter.LogSystem(ex.ToString());
                DBM.RollbackTransaction();
                return false;
            }

            return true;
        }


        /// <summary>
        /// Writes one tbl element named after the table, holding an r element for each row whose
        /// DeviceID equals DEVID. The table name is concatenated into the SQL, so it has to be one
        /// of the fixed names the callers pass.
        /// </summary>
        private void writeDeviceTable(XmlWriter w, string name, DBManager dbm, Guid DEVID)
        {
            w.WriteStartElement("tbl");

            w.WriteAttributeString("name", name);

            var sql = "select * from " + name + " where DeviceID = @did";

            var prms = new SQLiteParameter[] { new SQLiteParameter("@did", DEVID) };
            var drd = dbm.ExecuteReader(sql, prms) as DbDataReader;
            while (drd.Read())
            {
                writeRecord(w, drd);
            }
            // Closing here matters, because the caller's outer reader keeps running on the same
            // manager and further child queries follow.
            drd.Close();

            w.WriteEndElement();
        }

        /// <summary>
        /// Same as writeDeviceTable, but filtering child rows on ProfileID.
        /// </summary>
        private void writeProfileTable(XmlWriter w, string name, DBManager dbm, Guid PROID)
        {
            w.WriteStartElement("tbl");

            w.WriteAttributeString("name", name);

            var sql = "select * from " + name + " where ProfileID = @pid";

            var prms = new SQLiteParameter[] { new SQLiteParameter("@pid", PROID) };
            var drd = dbm.ExecuteReader(sql, prms) as DbDataReader;
            while (drd.Read())
            {
                writeRecord(w, drd);
            }
            drd.Close();

            w.WriteEndElement();
        }

        /// <summary>
        /// Reads MasterProfileProfiles by MasterProfileID whatever name is passed. name only sets
        /// the tbl element's attribute, which StoreMasterProfiles later uses as the insert target.
        /// </summary>
        private void writeMasterProfileTable(XmlWriter w, string name, DBManager dbm, Guid MPID)
        {
            w.WriteStartElement("tbl");

            w.WriteAttributeString("name", name);

            var sql = "select * from MasterProfileProfiles where MasterProfileID = @mpid";

            var prms = new SQLiteParameter[] { new SQLiteParameter("@mpid", MPID) };
            var drd = dbm.ExecuteReader(sql, prms) as DbDataReader;
            while (drd.Read())
            {
                writeRecord(w, drd);
            }
            drd.Close();

            w.WriteEndElement();
        }

        /// <summary>
        /// Writes the reader's current row as an r element with one f element per column, in column
        /// order. Each f carries n (the column name), t (the .NET type name, such as System.String)
        /// and, for NULL, isn="t" with no content. parseRecord reads the same attributes back.
        /// </summary>
        private void writeRecord(XmlWriter w, DbDataReader rdr)
        {
            w.WriteStartElement("r");
            for (int i = 0; i < rdr.FieldCount; i++)
            {
                // GetFieldType gives the column's .NET type. It picks the branch below, and its
                // name is what Type.GetType resolves in parseRecord.
                var t = rdr.GetFieldType(i);
                w.WriteStartElement("f");
                w.WriteAttributeString("n", rdr.GetName(i));
                w.WriteAttributeString("t", t.ToString());
                if (rdr.IsDBNull(i))
                {
                    w.WriteAttributeString("isn", "t");
                }
                else if (t == typeof(string))
                {
                    try
                    {
                        // CDATA keeps markup characters in the text as they are. If the writer
                        // rejects the text, the error is logged and the f element is left without
                        // content.
                        w.WriteCData((string)rdr[i]);
                    }
                    catch (Exception ex)
                    {
                        Utilities.LogWriter.LogSystem(ex.ToString());
                    }
                }
                else if (t == typeof(int))
                {
                    w.WriteValue((int)rdr[i]);
                }
                else if (t == typeof(Guid))
                {
                    // Guids are written in the default hyphenated form, which new Guid(string)
                    // parses.
                    w.WriteValue(((Guid)rdr[i]).ToString());
                }
                else if (t == typeof(byte[]))
                {
                    try
                    {
                        // InsertLineBreaks wraps the Base64 text every 76 characters.
                        // Convert.FromBase64String ignores that whitespace when parseRecord
                        // decodes it.
                        var s = Convert.ToBase64String((byte[])rdr[i],Base64FormattingOptions.InsertLineBreaks);
                        w.WriteCData(s);
                    }
                    catch (Exception ex)
                    {
                        Utilities.LogWriter.LogSystem(ex.ToString());
                    }
                }
                else if (t == typeof(double))
                {
                    w.WriteValue((double)rdr[i]);
                }
                else if (t == typeof(bool))
                {
                    w.WriteValue((bool)rdr[i]);
                }

                // Column types outside the six handled branches still produce an f element,
                // carrying only its attributes.
                w.WriteEndElement();
            }


            w.WriteEndElement();
        }

        /// <summary>
        /// Accepts only names that start with a letter or underscore, followed by letters, digits
        /// or underscores. \z anchors at the very end, so a name with a trailing newline fails,
        /// whereas $ would let it through. DeviceActions passes; "Device Actions" or "x;y" throws
        /// ArgumentException.
        /// </summary>
        private static string checkIdentifier(string name)
        {
            if (!System.Text.RegularExpressions.Regex.IsMatch(name, "^[A-Za-z_][A-Za-z0-9_]*\\z"))
            {
                throw new ArgumentException("Invalid identifier: " + name);
            }
            return name;
        }

        private string parseRecord(XmlNode xn, string tblName, out List<SQLiteParameter> prms)
        {
            prms = new List<SQLiteParameter>();
            var fields = xn.SelectNodes("f");
            // The table name is checked before it enters the format string. A bad name from a tbl
            // attribute throws here, inside the Store methods' try.
            var sql = "insert into " + checkIdentifier(tblName) + "({0}) values({1})";
            var fieldNames = "";
            var paramNames = "";
            foreach (XmlNode f in fields)
            {
                // Column names are checked too, since they become both SQL text and parameter
                // names.
                string nm = checkIdentifier(f.Attributes["n"].Value);

                fieldNames = fieldNames + nm + ", ";
                paramNames = paramNames + "@" + nm + ", ";
                
                // The presence of isn marks a NULL, not its value. The type attribute is then not
                // read at all.
                if (f.Attributes["isn"] != null)
                {
                    prms.Add(new SQLiteParameter("@" + nm, DBNull.Value));
                    continue;
                }
                string typ = f.Attributes["t"].Value;
                // Type.GetType resolves the core type names written by writeRecord, such as
                // System.Int32 or System.Byte[].
                var type = Type.GetType(typ);
                if (type == typeof(string))
                {
                    // InnerText of an f holding CDATA yields the stored text. An f with no content
                    // yields an empty string, not NULL.
                    prms.Add(new SQLiteParameter("@" + nm, f.InnerText));
                    continue;
                }
                if (type == typeof(int))
                {
                    prms.Add(new SQLiteParameter("@" + nm, int.Parse(f.InnerText)));
                    continue;
                }
                if (type == typeof(Guid))
                {
                    prms.Add(new SQLiteParameter("@" + nm, new Guid(f.InnerText)));
                    continue;
                }
                if (type == typeof(byte[]))
                {
                    
                    var b = Convert.FromBase64String(f.InnerText);
                    prms.Add(new SQLiteParameter("@" + nm, b));
                    
                    continue;
                }
                if (type == typeof(double))
                {
                    prms.Add(new SQLiteParameter("@" + nm, XmlConvert.ToDouble(f.InnerText)));
                    continue;
                }
                if (type == typeof(bool))
                {
                    prms.Add(new SQLiteParameter("@" + nm, bool.Parse(f.InnerText)));
                    continue;
                }
            }

            // Trims the trailing ", " from both lists. An r element with no f children leaves both
            // strings empty, so Substring throws, which the Store methods catch and roll back.
            fieldNames = fieldNames.Substring(0, fieldNames.Length - 2);
            paramNames = paramNames.Substring(0, paramNames.Length - 2);

            // Only the table and column names enter the SQL text. Every value travels as a
            // parameter.
            sql = string.Format(sql, fieldNames, paramNames);
            return sql;
        }

        /// <summary>
        /// Retrieves the version numbers, from the device list, of drivers stored on the referenced database
        /// Each item holds the driver GUID and its version number
        /// </summary>
        /// <param name="dbPath"></param>
        /// <returns></returns>
        public List<ItemVersion> GetDeviceVersions2(string dbPath)
        {
            // Reuses DBM. dbPath only matters when no manager exists yet.
            if (DBM == null)
            {
                DBM = new DBManager(dbPath);
            }
            
            var ret = new List<ItemVersion>();
            
            var drd = (DbDataReader)DBM.ExecuteReader(@"
                select id, Version from 
                    Devices");

            while (drd.Read())
            {
                // A NULL Version counts as 0. The base then sends that device whenever its own row
                // has a Version above 0.
                ret.Add(new ItemVersion(drd["Version"] != System.DBNull.Value ? (int)drd["Version"] : 0, ItemVersion.ItemType.Driver, (Guid)drd["id"]));
            }
            drd.Close();
  
            return ret;

        }

        /// <summary>
        /// Opens a separate manager, reads every device's version, and disposes the manager again,
        /// leaving no state on any instance.
        /// </summary>
        public static List<ItemVersion> GetDeviceVersions(string dbPath)
        {
            var DBM = new DBManager(dbPath);

            var ret = new List<ItemVersion>();

            var drd = DBM.ExecuteReader(@"
                select id, CAST(IFNULL(Version,0) AS int) Version from 
                    Devices") as DbDataReader;

            while (drd.Read())
            {
                // IFNULL maps NULL to 0 in SQL. The computed column comes back as Int64, hence the
                // unbox to Int64 before narrowing to int.
                ret.Add(new ItemVersion((int)(Int64)drd["Version"], ItemVersion.ItemType.Driver, (Guid)drd["id"]));
            }
            drd.Close();
            DBM.Dispose();

            return ret;

        }

        /// <summary>
        /// Retrieves the version numbers, from the profile list, of profiles stored on the referenced database
        /// Each item holds the profile GUID and its version number
        /// </summary>
        /// <param name="dbPath"></param>
        /// <returns></returns>
        public List<ItemVersion> GetProfileVersions2(string dbPath)
        {
            // Only profiles with State = 1 are listed, matching the State filter in
            // RetrieveProfiles and in cleanRemovedProfiles.
            if (DBM == null)
            {
                DBM = new DBManager(dbPath);
            }
            var ret = new List<ItemVersion>();
            
            var drd = DBM.ExecuteReader(@"
                select id, Version from 
                    Profiles
                where State = 1") as DbDataReader;

            while (drd.Read())
            {
                ret.Add(new ItemVersion((int)drd["Version"], ItemVersion.ItemType.Profile, (Guid)drd["id"]));
            }
            drd.Close();
            

            return ret;
        }

        /// <summary>
        /// Static twin of GetProfileVersions2 that opens and disposes its own manager.
        /// </summary>
        public static List<ItemVersion> GetProfileVersions(string dbPath)
        {
            var DBM = new DBManager(dbPath);
            var ret = new List<ItemVersion>();

            var drd = DBM.ExecuteReader(@"
                select id, Version from 
                    Profiles
                where State = 1") as DbDataReader;

            while (drd.Read())
            {
                ret.Add(new ItemVersion((int)drd["Version"], ItemVersion.ItemType.Profile, (Guid)drd["id"]));
            }
            drd.Close();
            DBM.Dispose();


            return ret;
        }

        /// <summary>
        /// Lists master profiles with State = 1 through the shared manager, creating it from dbPath
        /// if none exists.
        /// </summary>
        public List<ItemVersion> GetMasterProfileVersions2(string dbPath)
        {
            if (DBM == null)
            {
                DBM = new DBManager(dbPath);
            }
            var ret = new List<ItemVersion>();
            
            var drd = DBM.ExecuteReader(@"
                select id, Version from 
                    MasterProfiles
                where State = 1") as DbDataReader;

            while (drd.Read())
            {
                ret.Add(new ItemVersion((int)drd["Version"], ItemVersion.ItemType.MasterProfile, (Guid)drd["id"]));
            }
            drd.Close();

            return ret;
        }

        /// <summary>
        /// Static twin of GetMasterProfileVersions2 with its own short-lived manager.
        /// </summary>
        public static List<ItemVersion> GetMasterProfileVersions(string dbPath)
        {
            var DBM = new DBManager(dbPath);

            var ret = new List<ItemVersion>();

            var drd = DBM.ExecuteReader(@"
                select id, Version from 
                    MasterProfiles
                where State = 1") as DbDataReader;

            while (drd.Read())
            {
                ret.Add(new ItemVersion((int)drd["Version"], ItemVersion.ItemType.MasterProfile, (Guid)drd["id"]));
            }
            drd.Close();
            DBM.Dispose();

            return ret;
        }

        /// <summary>
        /// Reports the version held by the shared manager, opening it from dbPath on first use.
        /// </summary>
        public int GetDBVersion2(string dbPath)
        {
            if (DBM == null)
            {
                DBM = new DBManager(dbPath);
            }

            return DBM.DBVersion;
        }

        public static int GetDBVersion(string dbPath)
        {
            // using disposes the temporary manager once the value has been read.
            using (var DBM = new DBManager(dbPath))
                return DBM.DBVersion;
        }

        /// <summary>
        /// Brings the user database in line with the base one. It first gathers the user's
        /// versions, then copies newer or missing devices, profiles and master profiles, adds the
        /// base's function keys the user database lacks, and finally removes what the base no
        /// longer holds. Each Store call commits on its own, so one failing kind does not undo the
        /// others, and their results are not checked here.
        /// </summary>
        public static void UpdateUserDatabase(string baseDBPath, string userDBPath)
        {
            // Two instances keep two managers open at once. The base one is only read and the user
            // one is written.
            var baseDBUtils = new DBUtils(baseDBPath);
            var userDBUtils = new DBUtils(userDBPath);
            var userVersions = new List<ItemVersion>();

            // The constructor has already opened each manager, so these path arguments are not
            // used.
            userVersions.AddRange(userDBUtils.GetDeviceVersions2(userDBPath));
            userVersions.AddRange(userDBUtils.GetProfileVersions2(userDBPath));
            userVersions.AddRange(userDBUtils.GetMasterProfileVersions2(userDBPath));
            var deviceVersions = new Dictionary<Guid, int>();
            var profileVersions = new Dictionary<Guid, int>();
            var masterProfileVersions = new Dictionary<Guid, int>();

            // Sorts the versions into one dictionary per kind. Add throws if an id appears twice
            // within one kind.
            foreach (var iv in userVersions)
            {
                switch (iv.Item)
                {
                    case ItemVersion.ItemType.Driver:
                        deviceVersions.Add(iv.Id, iv.Version);
                        break;
                    case ItemVersion.ItemType.Profile:
                        profileVersions.Add(iv.Id, iv.Version);
                        break;
                    case ItemVersion.ItemType.MasterProfile:
                        masterProfileVersions.Add(iv.Id, iv.Version);
                        break;
                }
            }

            // Each Retrieve sends what the user lacks or holds in an older version. An empty
            // dictionary makes it send every eligible row.
            var devicesZip = baseDBUtils.RetrieveDevices(deviceVersions);
            userDBUtils.StoreDevices(devicesZip);

            var profilesZip = baseDBUtils.RetrieveProfiles(profileVersions);
            userDBUtils.StoreProfiles(profilesZip);

            var mprofilesZip = baseDBUtils.RetrieveMasterProfiles(masterProfileVersions);
            userDBUtils.StoreMasterProfiles(mprofilesZip);

            // Runs after the copies and only touches the Hotkeys table.
            userDBUtils.storeMissingHotkeys(baseDBUtils);

            // Cleanup runs last, comparing the user database against the base's current ids.
            cleanRemovedItems(baseDBUtils, userDBUtils, baseDBPath);
        }

        /// <summary>
        /// Adds the base's function keys (Hotkeys) at the layers and positions the user database
        /// lacks; keys the user has keep their macros.
        /// </summary>
        private void storeMissingHotkeys(DBUtils baseDBUtils)
        {
            // Reads through the base instance's manager while writing through this instance's, so
            // two connections are in use at once.
            var drd = (DbDataReader)baseDBUtils.DBM.ExecuteReader("select id, Layer, Position from Hotkeys");
            while (drd.Read())
            {
                // The insert-select adds a row only when no Hotkeys row holds that Layer and
                // Position, and it carries the base id along. With base keys at (0,1) and (0,2)
                // and a user key at (0,1), only (0,2) is added. No transaction wraps these
                // inserts.
                DBM.ExecuteNonQuery(@"
                    insert into Hotkeys(id, Layer, Position)
                    select @id, @layer, @position
                    where not exists (select 1 from Hotkeys where Layer = @layer and Position = @position)",
                    new[] { new SQLiteParameter("@id", drd["id"]), new SQLiteParameter("@layer", drd["Layer"]), new SQLiteParameter("@position", drd["Position"]) });
            }
            drd.Close();
        }

        /// <summary>
        /// Updating only adds or replaces database items (driver, profile, etc).
        /// This function deletes items that are still found in the user database but were removed from the base database.
        /// </summary>
        /// <param name="userDBUtils"></param>
        private static void cleanRemovedItems(DBUtils baseDBUtils, DBUtils userDBUtils, string baseDBPath)
        {
            // Only ids matter here. The versions fill the dictionary values but are never read.
            var baseVersions = new List<ItemVersion>();

            baseVersions.AddRange(baseDBUtils.GetDeviceVersions2(baseDBPath));
            baseVersions.AddRange(baseDBUtils.GetProfileVersions2(baseDBPath));
            baseVersions.AddRange(baseDBUtils.GetMasterProfileVersions2(baseDBPath));
            var deviceIDs = new Dictionary<Guid, int>();
            var profileIDs = new Dictionary<Guid, int>();
            var masterProfileIDs = new Dictionary<Guid, int>();

            // Using dictionaries here, as in UpdateUserDatabase, makes a duplicate id within one
            // kind throw.
            foreach (var iv in baseVersions)
            {
                switch (iv.Item)
                {
                    case ItemVersion.ItemType.Driver:
                        deviceIDs.Add(iv.Id, iv.Version);
                        break;
                    case ItemVersion.ItemType.Profile:
                        profileIDs.Add(iv.Id, iv.Version);
                        break;
                    case ItemVersion.ItemType.MasterProfile:
                        masterProfileIDs.Add(iv.Id, iv.Version);
                        break;
                }
            }

            // Each kind is cleaned in its own transaction, so a failure in one leaves the others'
            // deletions committed.
            cleanRemovedDevices(new List<Guid>(deviceIDs.Keys), userDBUtils);

            cleanRemovedProfiles(new List<Guid>(profileIDs.Keys), userDBUtils);

            cleanRemovedMasterProfiles(new List<Guid>(masterProfileIDs.Keys), userDBUtils);
            
        }

        /// <summary>
        /// Deletes user devices whose id is not among currentDeviceIDs, then child rows whose
        /// DeviceID is not among them, all in one transaction.
        /// </summary>
        private static void cleanRemovedDevices(List<Guid> currentDeviceIDs, DBUtils dbUtils)
        {
            try
            {
                dbUtils.DBM.BeginTransaction();

                string sqlWhere;
                var prms = new List<SQLiteParameter>();
                createDeleteStatementParams("id", currentDeviceIDs, out sqlWhere, out prms);

                dbUtils.DBM.ExecuteNonQuery("delete from Devices where " + sqlWhere, prms.ToArray());

                // Rebuilt because the child tables key on DeviceID rather than id. The bound
                // values are the same ids.
                createDeleteStatementParams("DeviceID", currentDeviceIDs, out sqlWhere, out prms);

                // Child rows are matched on DeviceID directly, so rows whose device was already
                // missing are removed as well.
                dbUtils.DBM.ExecuteNonQuery("delete from DeviceAlternators where " + sqlWhere, prms.ToArray());
                dbUtils.DBM.ExecuteNonQuery("delete from DeviceActions where " + sqlWhere, prms.ToArray());
                dbUtils.DBM.ExecuteNonQuery("delete from DeviceHotspots where " + sqlWhere, prms.ToArray());
                dbUtils.DBM.ExecuteNonQuery("delete from DeviceMappings where " + sqlWhere, prms.ToArray());
                dbUtils.DBM.ExecuteNonQuery("delete from CustomDeviceData where " + sqlWhere, prms.ToArray());

                dbUtils.DBM.CommitTransaction();
            }
            catch 
            {
                // Any error rolls back without logging, including the one
                // createDeleteStatementParams raises for an empty list. The user database then
                // stays as the Store calls left it.
                dbUtils.DBM.RollbackTransaction();
            }
        }

        private static void cleanRemovedProfiles(List<Guid> currentProfileIDs, DBUtils dbUtils)
        {
            try
            {
                dbUtils.DBM.BeginTransaction();

                string sqlWhere;
                var prms = new List<SQLiteParameter>();

                // Built on id because every delete below filters through the Profiles table.
                createDeleteStatementParams("id", currentProfileIDs, out sqlWhere, out prms);
                
                // Child rows go first. Their subqueries read Profiles, so deleting Profiles first
                // would leave nothing to match and those child rows would stay.
                dbUtils.DBM.ExecuteNonQuery("delete from ProfileAlternators where ProfileID in (select id from Profiles where State = 1 and " + sqlWhere + ")", prms.ToArray());
                dbUtils.DBM.ExecuteNonQuery("delete from ProfileActions where ProfileID in (select id from Profiles where State = 1 and " + sqlWhere + ")", prms.ToArray());
                dbUtils.DBM.ExecuteNonQuery("delete from ProfileMappings where ProfileID in (select id from Profiles where State = 1 and " + sqlWhere + ")", prms.ToArray());
                // Profiles whose State is not 1 are kept. They are also absent from the base list,
                // which holds only State = 1 ids, so filtering on State spares them.
                dbUtils.DBM.ExecuteNonQuery("delete from Profiles where State = 1 and " + sqlWhere, prms.ToArray());


                dbUtils.DBM.CommitTransaction();
            }
            catch
            {
                // Rolls back the profile deletions only; device cleanup has already committed on
                // its own.
                dbUtils.DBM.RollbackTransaction();
            }
        }

        private static void cleanRemovedMasterProfiles(List<Guid> currentMasterProfileIDs, DBUtils dbUtils)
        {
            try
            {
                dbUtils.DBM.BeginTransaction();

                string sqlWhere;
                var prms = new List<SQLiteParameter>();

                createDeleteStatementParams("id", currentMasterProfileIDs, out sqlWhere, out prms);

                // Deleted before MasterProfiles for the same reason as in cleanRemovedProfiles:
                // the subquery needs the parent rows still present.
                dbUtils.DBM.ExecuteNonQuery("delete from MasterProfileProfiles where MasterProfileID in (select id from MasterProfiles where State = 1 and " + sqlWhere + ")", prms.ToArray());
                dbUtils.DBM.ExecuteNonQuery("delete from MasterProfiles where State = 1 and " + sqlWhere, prms.ToArray());

                dbUtils.DBM.CommitTransaction();
            }
            catch
            {
                // Rolls back master profile deletions quietly, like the other cleanup methods.
                dbUtils.DBM.RollbackTransaction();
            }
        }

        private static void createDeleteStatementParams(string fieldName, List<Guid> ids, out string sqlWhere, out List<SQLiteParameter> prms)
        {
            sqlWhere = "";
            prms = new List<SQLiteParameter>();

            int counter = 1;
            foreach (var id in ids)
            {
                sqlWhere = sqlWhere + " (" + fieldName + " <> @p" + counter.ToString() + " ) and ";
                prms.Add(new SQLiteParameter("@p" + counter.ToString(), id));
                counter++;
            }
            // Cuts the trailing " and ". An empty list leaves an empty string, so Substring throws
            // ArgumentOutOfRangeException, which the callers' catch turns into a rollback, and
            // nothing is deleted.
            sqlWhere = sqlWhere.Substring(0, sqlWhere.Length - 5);
        }

        /// <summary>
        /// Copies the content of one stream to another
        /// </summary>
        /// <param name="input">Stream to read from</param>
        /// <param name="output">Stream to write to</param>
        public static void CopyStream(Stream input, Stream output)
        {
            // Copies in 32 KB chunks. Only as many bytes as Read returned are written, since a
            // read may fill just part of the buffer.
            byte[] buffer = new byte[32768];
            while (true)
            {
                int read = input.Read(buffer, 0, buffer.Length);
                // Read returns 0 at end of stream, which ends the copy. output is neither flushed
                // nor closed here.
                if (read <= 0)
                    return;
                output.Write(buffer, 0, read);
            }
        }
    }
}
