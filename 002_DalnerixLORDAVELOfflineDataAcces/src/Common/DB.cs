/*
 * Wraps a single database command on a connection built by DBConnector from the static
 * ConnectionString. One constructor opens the connection and starts a transaction at once, while
 * the other leaves the connection closed and attaches no transaction. Each execution method opens
 * the connection when it is not open. Afterwards it closes the connection only if the command has
 * no transaction, so a transactional instance keeps its connection until Dispose. The static
 * IsPSQL flag is shared by all instances and drives parameter naming and placeholders.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Xml.XPath;

namespace Dalnerix.LORDAVEL.Offline.DataAccess.Common
{
    public abstract class DB : IDisposable
    {
        private readonly DBConnector DBConnect = new DBConnector();
        private static string connectionString;
        private static string connectionStringOLEDB;

        public static string ConnectionString
        {
            get { return connectionString; }
            // The flag is a case-insensitive substring test, so a string containing "PostgreSql"
            // anywhere sets it true, and null sets it false.
            set { connectionString = value; IsPSQL = value != null && value.ToUpper().Contains("POSTGRESQL"); }
        }

        public static string ConnectionStringOLEDB
        {
            get { return connectionStringOLEDB; }
            set { connectionStringOLEDB = value; }
        }

        private readonly IDbConnection conn; // polaczenie do bazy danych

        /// <summary>
        /// Changing the text also clears the parameters, so parameters added for the previous
        /// statement are not bound to the new one; while cmd is null the value is dropped.
        /// </summary>
        public string CmdText
        {
            set
            {
                if (cmd != null)
                {
                    cmd.CommandText = value;
                    cmd.Parameters.Clear();
                }
            }
        }

        /// <summary>
        /// Static and overwritten by every constructor from DBConnect.IsPSQL, so the most recently
        /// constructed instance decides what UtworzParametr and ParamName see.
        /// </summary>
        public static bool IsPSQL = false;

        public DbCommand cmd; // zapytanie

        protected DB(string cmdStr, CommandType cmdType, IsolationLevel isolationLevel, int timeout)
        {
            // DBConnect also keeps the provider factory that the adapter-based methods below use.
            conn = DBConnect.UstawPolaczenieSQL(ConnectionString);
            IsPSQL = DBConnect.IsPSQL;

            // The connection is opened here because BeginTransaction needs an open connection. It
            // stays open until Dispose, which rolls back what Cmd.Transaction.Commit() has not
            // committed.
            conn.Open();
            cmd = conn.CreateCommand() as System.Data.Common.DbCommand;

            cmd.CommandText = cmdStr;
            // Commit is left to the caller through cmd.Transaction; the execution methods see a
            // non-null Transaction and leave the connection open between calls.
            cmd.Transaction = conn.BeginTransaction(isolationLevel) as DbTransaction;
            cmd.CommandType = cmdType;
            cmd.CommandTimeout = timeout;           
        }

        /// <summary>
        /// Konstruktor dla Procedur Składowanych
        /// </summary>
        protected DB(string cmdStr, CommandType cmdType, int timeout)
        {       
            // No transaction is created here, so cmd.Transaction stays null and every execution
            // method opens and then closes the connection on each call.
            conn = DBConnect.UstawPolaczenieSQL(ConnectionString);
            IsPSQL = DBConnect.IsPSQL;
           
            cmd =  conn.CreateCommand() as System.Data.Common.DbCommand;
            cmd.CommandText = cmdStr;
            cmd.CommandType = cmdType;
            cmd.CommandTimeout = timeout;
        }

        public DbParameterCollection Parameters
        {
            get { return cmd.Parameters; }
        }

        /// <summary>
        /// Tworzenie parametru zapytania SQL.
        /// </summary>
        /// <param name="_Nazwa">Nazwa parametru. Nazwa musi zawierać znak '@' na początku.</param>
        /// <param name="_Typ">Typ parametru.</param>
        /// <param name="_Rozmiar">Rozmiar danych parametru.</param>
        /// <param name="_Wartosc">Wartość parametru.</param>
        /// <param name="_ColName">Nazwa kolumny w tabeli poszarzającej.</param>
        /// <param name="_WersjaWiersza">Wersja w tabeli poszarzającej.</param>
        /// <returns>Parametr typu SqlParameter.</returns>
        public static IDbDataParameter UtworzParametr(string _Nazwa, DbType _Typ, int _Rozmiar, Object _Wartosc, string _ColName, IDbCommand Zapytanie, DataRowVersion _WersjaWiersza = DataRowVersion.Current)
        {
            IDbDataParameter Par = Zapytanie.CreateParameter();
            // For PostgreSQL the name is lowercased, e.g. "@IdKlienta" becomes "@idklienta"; other
            // providers get the name unchanged.
            Par.ParameterName = IsPSQL ? _Nazwa.ToLower() : _Nazwa;
            Par.DbType = _Typ;
            Par.Size = _Rozmiar;
            Par.Value = _Wartosc;
            Par.SourceColumn = _ColName;
            Par.SourceVersion = _WersjaWiersza;
            // Only DateTime parameters get a scale of 7; other types keep the provider default.
            if (_Typ == DbType.DateTime)
            {
                Par.Scale = 7;
            }
            return Par;
        }

        /// <summary>
        /// Non-PostgreSQL providers get the positional "?" placeholder, so parameters must be added
        /// in the order they appear in the SQL; PostgreSQL keeps the given name.
        /// </summary>
        public static string ParamName(string param)
        {
            if (IsPSQL == false)
                return "?";
            else return param;
        }

        /// <summary>
        /// Wykonanie zapytania SQL.
        /// </summary>
        public void ExecNonQuery()
        {
            try
            {
                if (conn.State != ConnectionState.Open) conn.Open();
                cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                // Closing here while a transaction is attached would end it, so the connection
                // stays open until Dispose.
                if (cmd.Transaction == null) conn.Close();
            }
        }

        /// <summary>
        /// Returns null when the query returns no value; an error of the query is thrown on.
        /// </summary>
        public Object ExecS()
        {
            object retVal;
            try
            {
                if (conn.State != ConnectionState.Open) conn.Open();
                // ExecuteScalar yields the first column of the first row; the connection is still
                // closed in finally when it throws.
                retVal = cmd.ExecuteScalar();
            }
            finally
            {
                if (cmd.Transaction == null) conn.Close();
            }
            return retVal;
        }

        /// <summary>
        /// Wykonanie zapytania SQL.
        /// </summary>
        /// <returns>Obiekt DataSet z ewentualnymi w wynikami zapytania.</returns>
        public DataSet GetDS()
        {
            try
            {
                if (conn.State != ConnectionState.Open) conn.Open();
                // The adapter comes from the same provider factory as the connection, so it can
                // run cmd with its transaction.
                System.Data.Common.DbDataAdapter da = DBConnect.DBFact.CreateDataAdapter();
                da.SelectCommand = cmd;
                System.Data.DataSet ds = new DataSet();
                da.Fill(ds);
                return ds;
            }
            finally
            {
                if (cmd.Transaction == null) conn.Close();
            }
        }

        public int FillDT(DataTable dt)
        {
            System.Data.Common.DbDataAdapter da = null;
            try
            {
                if (conn.State != ConnectionState.Open) conn.Open();
                da = DBConnect.DBFact.CreateDataAdapter();
                da.SelectCommand = cmd;
                // Fill returns the number of rows added to dt; the adapter is disposed in finally
                // even when Fill throws.
                return da.Fill(dt);
            }
            finally
            {
                if (da != null) da.Dispose();
                if (cmd.Transaction == null) conn.Close();
            }
        }

        public byte[] GetBinaryData()
        {
            try
            {
                if (conn.State != ConnectionState.Open) conn.Open();
                DataRow row = null;
                System.Data.Common.DbDataAdapter da = DBConnect.DBFact.CreateDataAdapter();
                da.SelectCommand = cmd;
                DataSet ds = new DataSet();
                da.Fill(ds);
                // An empty result or a query with no result set makes the method return null
                // instead of throwing.
                if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    row = ds.Tables[0].Rows[0];
                    byte[] result;
                    try
                    {
                        // Only the first column of the first row is read; a value that is not a
                        // byte array, such as DBNull, fails the cast and gives null.
                        result = (byte[])row[0];
                    }
                    catch
                    {
                        result = null;
                    }
                    return result;
                }
                else
                {
                    return null;
                }
            }
            finally
            {
                if (cmd.Transaction == null) conn.Close();
            }
        }

        /// <summary>
        /// Wykonanie zapytania SQL.
        /// </summary>
        /// <returns>Obiekt typu DataRow z pierwszym wierszem wyniku zapytania.</returns>
        public DataRow GetRow()
        {
            // Goes through GetDS, so the whole result is loaded before only the first row is kept;
            // no rows gives null.
            DataRow wiersz = null; DataSet ds = GetDS();
            if (ds != null && ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                wiersz = ds.Tables[0].Rows[0];
            }
            return wiersz;
        }
       #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if(disposing)
            {
                // The connection is closed whether or not a transaction was committed.
                conn.Close();
                conn.Dispose();
            }
        }

        #endregion
    }
}
