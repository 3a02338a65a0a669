/*
 * Turns a semicolon-separated connection string into an ADO.NET connection that is not yet opened.
 * It uses Npgsql when the text mentions PostgreSQL and OLE DB with the SQLNCLI11 provider
 * otherwise. As a side effect it stores on the instance the matching DbProviderFactory and a
 * PostgreSQL flag. Callers must call UstawPolaczenieSQL before reading DBFact or IsPSQL, which
 * until then stay null and false.
 */
using System;
using System.Data;
using System.Data.OleDb;
using Npgsql;
using System.Data.Common;

namespace Dalnerix.LORDAVEL.Offline.DataAccess.Common
{
    public class DBConnector
    {
        /// <summary>
        /// Udostępnia zmienną "DBFact", na której zostanie zapisana instancja providera odpowiedniej dla DBMS bazy danych
        /// </summary>
        public DbProviderFactory DBFact { get; private set; }
        /// <summary>
        /// Udostępnia flagę określającą, czy używamy bazy PSQL
        /// </summary>
        public bool IsPSQL { get; private set; }

        /// <summary>
        /// Parses the input with DbConnectionStringBuilder, whose key lookups ignore case, then
        /// rebuilds it for the chosen driver; a malformed string makes the builder throw. The
        /// caller owns the returned connection and must open and dispose it.
        /// </summary>
        public IDbConnection UstawPolaczenieSQL(string _AdoConnAddr)
        {
            IDbConnection cn = null;

            try
            {
                DbConnectionStringBuilder adoConnStrBuilder = new DbConnectionStringBuilder { ConnectionString = _AdoConnAddr };
                // The text is matched anywhere and in any case, e.g. Driver={PostgreSQL
                // Unicode};Server=h;Port=5432;Database=d;UID=u;PWD={p} gives Host=h, Port=5432,
                // Database=d, Username=u, Password=p, and keys that are not read below, such as
                // Driver, are dropped.
                if (_AdoConnAddr.ToUpper().Contains("POSTGRESQL"))
                {
                    #region PSQL
                    object temp = null;

                    NpgsqlConnectionStringBuilder cnCstrB = new NpgsqlConnectionStringBuilder();

                    if (adoConnStrBuilder.TryGetValue("UID", out temp))
                        cnCstrB.Username = temp.ToString();
                    if (adoConnStrBuilder.TryGetValue("PWD", out temp))
                        cnCstrB.Password = temp.ToString().Replace("{", "").Replace("}", "");
                    if (adoConnStrBuilder.TryGetValue("Server", out temp))
                        cnCstrB.Host = temp.ToString();
                    if (adoConnStrBuilder.TryGetValue("Database", out temp))
                        cnCstrB.Database = temp.ToString();
                    if (adoConnStrBuilder.TryGetValue("Integrated Security", out temp))
                        cnCstrB.IntegratedSecurity = (temp.ToString().ToUpper() == "NO" || temp.ToString().ToUpper() == "FALSE" ? false : true);
                    // int.Parse throws FormatException for a port that is not numeric.
                    if (adoConnStrBuilder.TryGetValue("Port", out temp))
                        cnCstrB.Port = int.Parse(temp.ToString());

                    cn = new NpgsqlConnection(cnCstrB.ConnectionString.Replace("\"", ""));

                    // Takes the factory from the connection instance itself, so Npgsql needs no
                    // registration under an invariant name.
                    DBFact = DbProviderFactories.GetFactory((DbConnection)cn);
                    IsPSQL = true;
                    #endregion
                }
                else
                {
                    #region MSSQL
                    // Keeps every key of the original string except for double quotes and appends
                    // the provider; the factory is then looked up by invariant name, which must be
                    // registered with DbProviderFactories.
                    cn = new OleDbConnection(adoConnStrBuilder.ConnectionString.Replace("\"", "") + ";Provider=SQLNCLI11;");
                    DBFact = DbProviderFactories.GetFactory("System.Data.OleDb");
                    IsPSQL = false;
                    #endregion
                }
            }
            catch (Exception ex) { throw ex; }

            return cn;
        }
    }
}
