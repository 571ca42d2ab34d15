/*
 * Opens a SQLite database file, brings its structure up to date through DBVersioning before any
 * use, and then runs text SQL commands over that one connection. Each constructor picks a file
 * path (a fixed subfolder of the roaming application data folder, the assembly's own directory, or
 * a path the caller gives), formats it into a connection string and calls openDatabase. A
 * transaction begun with BeginTransaction is kept in a field, and SetupCommand attaches it to
 * every later command until it is committed or rolled back. DBMetadata is a separate serializable
 * holder that pairs a version number with a list of item versions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using Utilities;

namespace DBUtils
{
    public class DBManager : IDisposable
    {
        /// <summary>
        /// Stays -1 until openDatabase passes it as the out argument of
        /// DBVersioning.CheckAndUpdateDB.
        /// </summary>
        public int DBVersion = -1;
        /// <summary>
        /// The path goes in verbatim at {0}, so C:\x\SS.db gives "Data Source = C:\x\SS.db;".
        /// </summary>
        private const string SQL_CONN_STRING = "Data Source = {0};";
        private SQLiteConnection sqlConn;
        /// <summary>
        /// Non-null only between BeginTransaction and CommitTransaction or RollbackTransaction;
        /// SetupCommand reads it for each new command.
        /// </summary>
        private System.Data.Common.DbTransaction sqlTran;

        /// <summary>
        /// Chains with false, so the database file in the application data folder is used.
        /// </summary>
        public DBManager()
            : this(false)
        {
        }

        public DBManager(bool useLocal)
        {
            try
            {
                string dbFile = useLocal ? getLocalDatabaseFile() : getDatabaseFile();
                string sqlConnStr = string.Format(SQL_CONN_STRING, dbFile);
                openDatabase(sqlConnStr);
            }
            catch (Exception ex)
            {
                // Logging and then rethrowing keeps the original exception for the caller, so no
                // half-built manager is returned.
                LogWriter.LogSystem(ex.ToString());
                throw;
            }
        }

        public DBManager(string dbPath)
        {
            try
            {
                string sqlConnStr = string.Format(SQL_CONN_STRING, dbPath);
                openDatabase(sqlConnStr);
            }
            catch (Exception ex)
            {
                LogWriter.LogSystem(ex.ToString());
                throw;
            }
        }
        
        /// <summary>
        /// Despite its name, the parameter holds a full connection string, not a bare path.
        /// </summary>
        private void openDatabase(string dbPath)
        {
            sqlConn = new SQLiteConnection(dbPath);
            sqlConn.Open();

            // A false result makes construction fail with ApplicationException, which the calling
            // constructor logs and rethrows.
            if (!DBVersioning.CheckAndUpdateDB(sqlConn, out DBVersion))
            {
                throw new ApplicationException("DB structure synchronization failed!");
            }
        }

        /// <summary>
        /// Gives the same path as getDatabaseFile.
        /// </summary>
        public static string getWritableDatabaseFileAuto()
        {
            return getDatabaseFile();
        }

        public static string getDatabaseFile()
        {
            string localAppDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

            // FileInfo only turns the combined path into an absolute FullName; the file does not
            // have to exist.
            FileInfo fileOnly = new FileInfo(Path.Combine(localAppDataFolder, "SteelSeries\\SteelSeries Engine\\SS.db"));
            return fileOnly.FullName;
        }

        public static string getLocalDatabaseFile()
        {
            // Location is the file of the assembly holding this code, so the database is expected
            // beside it.
            System.Reflection.Assembly assemblyPath = System.Reflection.Assembly.GetExecutingAssembly();
            string installDirPath = System.IO.Path.GetDirectoryName(assemblyPath.Location);
            installDirPath = Path.Combine(installDirPath, "SS.db");
            return installDirPath;
        }

        ~DBManager()
        {
            // Errors are logged and not rethrown, since an exception escaping a finalizer would
            // end the process.
            try
            {
                if (sqlConn != null && sqlConn.State == ConnectionState.Open)
                {
                    sqlConn.Close();
                    sqlConn.Dispose();
                }
            }
            catch (Exception ex)
            {
                LogWriter.LogSystem(ex.ToString());
            }
        }

        /// <summary>
        /// Nulling the field makes the finalizer's check skip it, and SuppressFinalize stops the
        /// finalizer from running at all.
        /// </summary>
        public void Dispose()
        {
            if (sqlConn != null)
            {
                sqlConn.Dispose();
                sqlConn = null;
            }
            GC.SuppressFinalize(this);
        }

        public void BeginTransaction()
        {
            sqlTran = sqlConn.BeginTransaction();
        }

        public void CommitTransaction()
        {
            sqlTran.Commit();
            // Clearing the field makes commands built afterwards run outside any transaction.
            sqlTran = null;
        }

        public void RollbackTransaction()
        {
            sqlTran.Rollback();
            sqlTran = null;
        }

        public IDataReader ExecuteReader(string sqlText)
        {
            return ExecuteReader(sqlText, null);
        }

        public IDataReader ExecuteReader(string sqlText, SQLiteParameter[] prms)
        {
            System.Data.Common.DbCommand cmd = SetupCommand(sqlText, CommandType.Text, prms);
            // The reader is returned open, and the caller must dispose it.
            return cmd.ExecuteReader();
        }

        public void ExecuteNonQuery(string sqlText)
        {
            ExecuteNonQuery(sqlText, null);
        }

        public void ExecuteNonQuery(string sqlText, SQLiteParameter[] prms)
        {
            System.Data.Common.DbCommand cmd = SetupCommand(sqlText, CommandType.Text, prms);
            cmd.ExecuteNonQuery();
        }

        public object ExecuteScalar(string sqlText)
        {
            return ExecuteScalar(sqlText, null);
        }

        public object ExecuteScalar(string sqlText, SQLiteParameter[] prms)
        {
            System.Data.Common.DbCommand cmd = SetupCommand(sqlText, CommandType.Text, prms);
            // Gives the first column of the first row.
            object obj = cmd.ExecuteScalar();
            return obj;
        }

        private System.Data.Common.DbCommand SetupCommand(string sqlTxt, CommandType cmdType)
        {
            return SetupCommand(sqlTxt, cmdType, null);
        }

        private System.Data.Common.DbCommand SetupCommand(string sqlTxt, CommandType cmdType, SQLiteParameter[] prms)
        {
            System.Data.Common.DbCommand cmd = sqlConn.CreateCommand();
            cmd.CommandType = cmdType;
            cmd.CommandText = sqlTxt;
            if (prms != null)
            {
                cmd.Parameters.AddRange(prms);
            }
            //add transaction if present
            if (sqlTran != null)
            {
                cmd.Transaction = sqlTran;
            }

            return cmd;
        }
    }

    [Serializable]
    public class DBMetadata
    {
        readonly int _dbVersion;
        readonly List<ItemVersion> _items;

        public int DbVersion
        {
            get { return _dbVersion; }
        }

        public List<ItemVersion> Items
        {
            get { return _items; }
        }

        public DBMetadata(int dbVersion, List<ItemVersion> items)
        {
            _dbVersion = dbVersion;
            // The list is stored by reference, so later changes to the caller's list show through
            // Items.
            _items = items;
        }
    }
}
