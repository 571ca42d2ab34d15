using System;
using System.Data.SQLite;
using System.IO;

namespace RenmeRia.Tests
{
    /// <summary>A database file in the temp folder, made from SQL text.</summary>
    static class TestDb
    {
        public static string Create(string sql)
        {
            var path = Path.Combine(Path.GetTempPath(), "rr_" + Guid.NewGuid().ToString("N") + ".db");
            Exec(path, sql);
            return path;
        }

        public static void Exec(string path, string sql, params SQLiteParameter[] prms)
        {
            Run(path, sql, prms, false);
        }

        public static object Scalar(string path, string sql, params SQLiteParameter[] prms)
        {
            return Run(path, sql, prms, true);
        }

        static object Run(string path, string sql, SQLiteParameter[] prms, bool scalar)
        {
            using (var c = new SQLiteConnection("Data Source=" + path))
            {
                c.Open();
                var cmd = c.CreateCommand();
                cmd.CommandText = sql;
                cmd.Parameters.AddRange(prms);
                return scalar ? cmd.ExecuteScalar() : cmd.ExecuteNonQuery();
            }
        }
    }
}
