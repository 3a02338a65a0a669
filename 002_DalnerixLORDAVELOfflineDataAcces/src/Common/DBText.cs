using System.Data;
using System.Data.Common;

namespace Dalnerix.LORDAVEL.Offline.DataAccess.Common
{
    /// <summary>
    /// Command wrapper for plain SQL text with a fixed 60-second timeout.
    /// </summary>
    public class DBText : DB
    {
        public DbCommand Cmd
        {
            get { return cmd; }
        }
        public DBText(string cmdStr) : base(cmdStr, System.Data.CommandType.Text, 60) { }
        public DBText(string cmdStr, IsolationLevel isolationLevel) : base(cmdStr, System.Data.CommandType.Text, isolationLevel, 60) { }

        /// <summary>
        /// Adds a parameter of the given SQL Server type (mapped to its DbType) and returns it, so
        /// the caller can set its value.
        /// </summary>
        public IDbDataParameter AddParam(string name, SqlDbType type)
        {
            IDbDataParameter par = UtworzParametr(name, new System.Data.SqlClient.SqlParameter { SqlDbType = type }.DbType, 0, null, "", cmd);
            Parameters.Add(par);
            return par;
        }
    }
}
