/*
 * Wraps one SQLite connection to a database file under the user's application-data folder and
 * exposes it as a lazily created shared instance. The constructor opens the connection, runs a
 * structure check that also reports the schema version, and then compacts the file. Callers pass
 * SQL text and optional parameters to the Execute methods, which all build their commands through
 * SetupCommand. While a transaction started by BeginTransaction is pending, every such command
 * joins it until CommitTransaction or RollbackTransaction clears it.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SQLite;
using System.IO;
using System.Reflection;
using Utilities;

namespace IxreRia.DBManager
{
    public class DBManager
    {
        private const string SQL_CONN_STRING = "Data Source = {0};";

        private readonly SQLiteConnection sqlConn;
        private DbTransaction sqlTran;

        //Singleton
        private static DBManager instance;
        /// <summary>
        /// The instance is created on the first read. If the constructor throws, the exception
        /// reaches the caller and the field stays null, so the next read tries again.
        /// </summary>
        public static DBManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new DBManager();
                }
                return instance;
            }
        }

        /// <summary>
        /// Stays -1 until CheckAndUpdateDB sets it through its out argument during construction.
        /// </summary>
        public int DBVersion = -1;

        protected DBManager()
        {
            var localDB = false;
            try
            {
                var dataBase = localDB ? getLocalDatabaseFile() : getDatabaseFile();
                var cs = string.Format(SQL_CONN_STRING, dataBase);
                sqlConn = new SQLiteConnection(cs);
                sqlConn.Open();

                // A false result becomes an exception, so no instance is handed out for a database
                // whose structure did not synchronize.
                if (!DBUtils.DBVersioning.CheckAndUpdateDB(sqlConn, out DBVersion))
                {
                    throw new ApplicationException("DB structure synchronization failed!");
                }
                // Runs after the version check on the same connection; no transaction can be
                // pending yet, so the command runs on its own.
                ExecuteNonQuery("vacuum;");
            }
            catch (Exception ex)
            {
                // Logs the failure and then rethrows, so the caller still receives the original
                // exception.
                LogWriter.LogSystem(ex.ToString());
                throw;
            }
        }

        private static string getDatabaseFile()
        {
            var commonAppData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            // Builds an absolute path under the roaming application-data folder with a fixed
            // relative file location.
            var dbFile = new FileInfo(Path.Combine(commonAppData, "SteelSeries\\SteelSeries Engine\\SS.db"));
            return dbFile.FullName;
        }

        /// <summary>
        /// Used for a few testing purposes.
        /// </summary>
        /// <returns></returns>
        private static string getLocalDatabaseFile()
        {
            var entryAssembly = Assembly.GetExecutingAssembly();
            var path = Path.GetDirectoryName(entryAssembly.Location);

            path = Path.Combine(path, "SS.db");
            return path;
        }

        /// <summary>
        /// Closes and disposes the connection only when it is still open.
        /// </summary>
        ~DBManager()
        {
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

        #region Transactions
        public void BeginTransaction()
        {
            // Replaces any earlier transaction reference without ending that transaction, since
            // only one transaction is tracked at a time.
            sqlTran = sqlConn.BeginTransaction();
        }

        public void CommitTransaction()
        {
            // Does nothing when no transaction is pending; after committing, the field is reset so
            // later commands run outside any transaction.
            if (sqlTran != null)
            {
               sqlTran.Commit();
               sqlTran.Dispose();
               sqlTran = null; 
            }
        }

        public void RollbackTransaction()
        {
            if (sqlTran != null)
            {
                sqlTran.Rollback();
                sqlTran.Dispose();
                sqlTran = null;
            }
        }
        #endregion

        public IDataReader ExecuteReader(string sqlText)
        {
            return ExecuteReader(sqlText, null);
        }

        public IDataReader ExecuteReader(string sqlText, SQLiteParameter[] prms)
        {
            var cmd = SetupCommand(sqlText, CommandType.Text, prms);

            // The command is disposed once the reader exists; the caller owns the returned reader
            // and must close it.
            var dbDataReader = cmd.ExecuteReader();

            cmd.Dispose();

            return dbDataReader;
        }

        public void ExecuteNonQuery(string sqlText)
        {
            ExecuteNonQuery(sqlText, null);
        }

        public void ExecuteNonQuery(string sqlText, SQLiteParameter[] prms)
        {
            var cmd = SetupCommand(sqlText, CommandType.Text, prms);
            
            cmd.ExecuteNonQuery();

            cmd.Dispose();
        }

        public object ExecuteScalar(string sqlText)
        {
            return ExecuteScalar(sqlText, null);
        }

        public object ExecuteScalar(string sqlText, SQLiteParameter[] prms)
        {
            var cmd = SetupCommand(sqlText, CommandType.Text, prms);

            // Returns the first column of the first row, or null when the query yields no rows.
            var val = cmd.ExecuteScalar();

            cmd.Dispose();

            return val;
        }

        private System.Data.Common.DbCommand SetupCommand(string sqlTxt, CommandType cmdType)
        {
            return SetupCommand(sqlTxt, cmdType, null);
        }

        private System.Data.Common.DbCommand SetupCommand(string sqlTxt, CommandType cmdType, SQLiteParameter[] prms)
        {
            System.Data.Common.DbCommand command = sqlConn.CreateCommand();
            command.CommandType = cmdType;
            command.CommandText = sqlTxt;
            // A null array adds no parameters; otherwise each given parameter object is attached
            // to this command in order.
            if (prms != null)
            {
                foreach (var param in prms)
                {
                    command.Parameters.Add(param);
                }
            }

            // This is how commands made between BeginTransaction and Commit or Rollback become
            // part of the pending transaction.
            if (sqlTran != null)
            {
                command.Transaction = sqlTran;
            }

            return command;
        }
    }
}
