using System;
using Dalnerix.LORDAVEL.Offline.DataAccess.Common;
using Npgsql;

namespace Dalnerix.LORDAVEL.Offline.Tests
{
    /// <summary>The stand-in database (stubs/db, loaded by stubs/db/setup.sh) for the tests.</summary>
    public static class TestDb
    {
        static string Setting(string name, string fallback)
        {
            return Environment.GetEnvironmentVariable(name) ?? fallback;
        }

        public static string Host { get { return Setting("ERP_DB_HOST", "127.0.0.1"); } }
        public static string Name { get { return Setting("ERP_DB_NAME", "erp"); } }
        public static string User { get { return Setting("ERP_DB_USER", "erp"); } }
        public static string Password { get { return Setting("ERP_DB_PASSWORD", "erp"); } }

        /// <summary>The connection string in the form Login builds for PostgreSQL; sets it on DB.</summary>
        public static string Use()
        {
            DB.ConnectionString = "DRIVER={PostgreSQL ODBC Driver(ANSI)};SERVER=" + Host + ";Port=" + Setting("ERP_DB_PORT", "5432") + ";Database=" + Name + ";UID=" + User + ";PWD=" + Password + ";";
            return DB.ConnectionString;
        }

        /// <summary>Runs SQL directly on the stand-in database (arrange and check), returning the first value.</summary>
        public static object Scalar(string sql, params object[] values)
        {
            using (var conn = new NpgsqlConnection("Host=" + Host + ";Port=" + Setting("ERP_DB_PORT", "5432") + ";Database=" + Name + ";Username=" + User + ";Password=" + Password))
            {
                conn.Open();
                using (var cmd = new NpgsqlCommand(sql, conn))
                {
                    for (int i = 0; i < values.Length; i++)
                        cmd.Parameters.AddWithValue("p" + i, values[i] ?? DBNull.Value);
                    return cmd.ExecuteScalar();
                }
            }
        }
    }
}
