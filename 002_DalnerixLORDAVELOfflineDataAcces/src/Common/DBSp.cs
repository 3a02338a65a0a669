/*
 * Runs a stored procedure through the DB base class, fixing the command type to StoredProcedure,
 * and exposes the underlying DbCommand through Cmd.
 */
using System.Data;
using System.Data.Common;

namespace Dalnerix.LORDAVEL.Offline.DataAccess.Common
{ 
    public class DBSp : DB
    {
        public DbCommand Cmd
        {
            get { return cmd; }
        }

        /// <summary>
        /// Passes a timeout of 0 to the base constructor.
        /// </summary>
        public DBSp(string cmdStr) : this(cmdStr, 0) { }

        public DBSp(string cmdStr, int timeout)
            : base(cmdStr, System.Data.CommandType.StoredProcedure, timeout) { }

        public DBSp(string cmdStr, IsolationLevel isolationLevel, int timeout)
            : base(cmdStr, System.Data.CommandType.StoredProcedure, isolationLevel, timeout) { }

    }
}
