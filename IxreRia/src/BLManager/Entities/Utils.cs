/*
 * Helper routines for turning bytes into images, exporting query results as XML and rebuilding
 * SQLite inserts from that XML. GetTableXML writes each reader row as an r element holding one f
 * element per column. Each f records the column name, the value as text (omitted when NULL), the
 * CLR type name and a NULL flag. GetInsertStatement reads one such r node back into an insert
 * statement plus parameters, using ParseDouble for doubles. ReplaceParamValue and GetParamValue
 * then adjust or read those parameters by name, with or without the @ prefix.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

namespace IxreRia.BLManager.Entities
{
    public class Utils
    {
        /// <summary>
        /// Converts a byte array to a bitmap
        /// </summary>
        /// <param name="byteArrayIn"></param>
        /// <returns></returns>
        public static Bitmap ByteArrayToImage(Byte[] byteArrayIn)
        {
            // The stream is not disposed because GDI+ needs the source stream to stay open for the
            // bitmap's lifetime.
            MemoryStream ms = new MemoryStream(byteArrayIn);
            Bitmap returnImage = (Bitmap)System.Drawing.Image.FromStream(ms);
            return returnImage;
        }

        /// <summary>
        /// Converts a datareader to XML
        /// </summary>
        /// <param name="w"></param>
        /// <param name="rdr"></param>
        public static void GetTableXML(ref XmlWriter w, DbDataReader rdr)
        {
            // Column names are captured once before reading, so every row is written in ordinal
            // order. The loop consumes all remaining rows, and the reader is left for the caller
            // to close.
            int fc = rdr.FieldCount;
            Dictionary<int, string> fldNames = new Dictionary<int, string>();
            for (int i = 0; i < fc; i++)
            {
                fldNames.Add(i, rdr.GetName(i));
            }
            while (rdr.Read())
            {
                w.WriteStartElement("r");
                foreach (KeyValuePair<int, string> kvp in fldNames)
                {
                    w.WriteStartElement("f");//start parameter
                    w.WriteAttributeString("n", kvp.Value);//parameter name.
                    Type t = rdr.GetFieldType(kvp.Key);
                    string val;
                    // Only Guid, int, double, string, byte[] and bool are handled, and any other
                    // non-NULL type throws ApplicationException partway through writing. Doubles
                    // use the round-trip R format in the invariant culture so ParseDouble restores
                    // the exact value. Byte arrays become Base64.
                    if (!rdr.IsDBNull(kvp.Key))
                    {
                        if (t == typeof(Guid))
                            val = ((Guid)rdr[kvp.Key]).ToString();
                        else if (t == typeof(int))
                            val = ((int)rdr[kvp.Key]).ToString();
                        else if (t == typeof(double))
                            val = ((double)rdr[kvp.Key]).ToString("R", CultureInfo.InvariantCulture);
                        else if (t == typeof(string))
                            val = ((string)rdr[kvp.Key]);
                        else if (t == typeof(byte[]))
                        {
                            byte[] binVal = ((byte[])rdr[kvp.Key]);
                            val = Convert.ToBase64String(binVal);
                        }
                        else if (t == typeof(bool))
                            val = ((bool)rdr[kvp.Key]).ToString();
                        else
                            throw new System.ApplicationException("Data type was not handled");
                        w.WriteAttributeString("v", val);//parameter value.
                    }
                    // t is the CLR full name, for example System.Int32 or System.Byte[], which
                    // GetInsertStatement resolves with Type.GetType. z is written for every field,
                    // so a NULL is marked explicitly rather than inferred from a missing v.
                    w.WriteAttributeString("t", t.ToString());//parameter type.
                    w.WriteAttributeString("z", rdr.IsDBNull(kvp.Key) ? "1" : "0");//one denotes a null value
                    w.WriteEndElement();//end parameter.
                }
                w.WriteEndElement();//end row
            }
        }

        // inverse of GetTableXML() above.
        /// <summary>
        /// Creates an insert statement from XML nodes, which were created by GetTableXML
        /// </summary>
        /// <param name="prms"></param>
        /// <param name="tblName"></param>
        /// <param name="xNode"></param>
        /// <returns></returns>
        public static string GetInsertStatement(ref List<SQLiteParameter> prms, string tblName, XmlNode xNode)
        {
            // Example: fields id (Guid) and Name (z="1") give insert into T (id, Name) values(@id,
            // @Name), adding @id with a Guid value and @Name with DBNull to prms. prms is appended
            // to, not cleared. A node with no f children makes the Substring below throw
            // ArgumentOutOfRangeException.
            string sql = "insert into " + tblName;
            string cols = "";
            string vals = "";
            XmlNodeList fldNodes = xNode.SelectNodes("./f");

            foreach (XmlNode fldNode in fldNodes)
            {
                string fldName = fldNode.Attributes["n"].Value;
                // Field names are concatenated into the SQL text, so they are limited to
                // identifier characters. tblName is used as given.
                if (!Regex.IsMatch(fldName, @"^[A-Za-z_][A-Za-z0-9_]*$"))
                    throw new System.ApplicationException("Invalid field name");
                string fldType = fldNode.Attributes["t"].Value;
                string fldNull = fldNode.Attributes["z"].Value;
                object objVal = DBNull.Value;
                if (fldNull == "0")
                {
                    string val = fldNode.Attributes["v"].Value;
                    // An unresolvable type name makes Type.GetType return null, which matches no
                    // branch and throws the unhandled-type exception.
                    Type objType = Type.GetType(fldType);
                    //similar to a switch
                    if (objType == typeof(Guid))
                        objVal = new Guid(val);
                    else if (objType == typeof(int))
                        objVal = int.Parse(val);
                    else if (objType == typeof(double))
                        objVal = ParseDouble(val);
                    else if (objType == typeof(string))
                        objVal = val;
                    else if (objType == typeof(byte[]))
                        objVal = Convert.FromBase64String(val);
                    else if (objType == typeof(bool))
                        objVal = bool.Parse(val);
                    else
                        throw new System.ApplicationException("Data type was not handled");
                }
                else
                {
                    objVal = DBNull.Value;
                }
                cols += fldName + ", ";
                vals += "@" + fldName + ", ";
                prms.Add(new SQLiteParameter("@" + fldName, objVal));
            }
            // Substring drops the trailing comma and space from both lists.
            sql += " (" + cols.Substring(0, cols.Length - 2) + ") values(" + vals.Substring(0, vals.Length - 2) + ")";
            return sql;
        }

        /// <summary>
        /// Tries the invariant culture first, matching what GetTableXML writes, then falls back to
        /// the current culture. That fallback throws FormatException if neither culture accepts the
        /// text.
        /// </summary>
        private static double ParseDouble(string val)
        {
            double d;
            if (double.TryParse(val, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
                return d;
            return double.Parse(val);
        }

        public static void ReplaceParamValue(ref List<SQLiteParameter> prms, string paramName, object value)
        {
            foreach (SQLiteParameter sp in prms)
            {
                if (sp.ParameterName.Equals(paramName, StringComparison.InvariantCultureIgnoreCase)
                 || sp.ParameterName.Equals("@" + paramName, StringComparison.InvariantCultureIgnoreCase))
                {
                    sp.Value = value;
                    break;
                }
            }
        }

        /// <summary>
        /// Matches names the same way as ReplaceParamValue. It returns null when nothing matches,
        /// the same result as a parameter whose Value is null.
        /// </summary>
        public static object GetParamValue(ref List<SQLiteParameter> prms, string paramName)
        {
            foreach (SQLiteParameter sp in prms)
            {
                if (sp.ParameterName.Equals(paramName, StringComparison.InvariantCultureIgnoreCase)
                 || sp.ParameterName.Equals("@" + paramName, StringComparison.InvariantCultureIgnoreCase))
                {
                    return sp.Value;
                }
            }
            return null;
        }
    }
}
