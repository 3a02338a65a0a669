/*
 * Wraps the external API login. Each constructor fills an XLLoginInfo_20230 with a fixed version,
 * a program ID and a log file in the temp folder. XLLogin opens the session, then builds the
 * connection strings handed to DataAccess.Common.DB, and XLLogout closes the session. The
 * two-argument constructor takes an existing session ID and connection string instead of creating
 * a session.
 */
using System;
using cdn_api;
using Dalnerix.LORDAVEL.Offline.DataAccess.Common;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace Dalnerix.LORDAVEL.Offline.Utils
{
    public class Login
    {
        private XLLoginInfo_20230 login;

        private int sesjaID;
        private string connectString;
        private string Baza;
        private string Serwer;

        public string LoginSQLAPP;
        public string HasloSQLAPP;
        public bool ZintegrowaneLogowanie;

        public string ConnectionString
        {
            get
            {
                // Built on first read and cached. The driver text reported by the API picks the
                // PostgreSQL or the SQL Server Native Client form. For SQL Server,
                // ZintegrowaneLogowanie chooses Trusted_Connection over user and password.
                if (connectString == null)
                {
                    if (IsPostgresConnection())
                    { 
                        connectString = "DRIVER={PostgreSQL ODBC Driver(ANSI)};SERVER=" + Serwer + ";Database=" + Baza + ";UID=" + LoginSQLAPP + ";PWD=" + HasloSQLAPP + ";";
                    }
                    else
                    {
                        connectString = "DRIVER={SQL Server Native Client 11.0};" +
                                        "Provider=SQLNCLI11;" +
                                        "Server=" + Serwer + ";" +
                                        "Database=" + Baza;

                        if (ZintegrowaneLogowanie)
                        {
                            connectString += ";Trusted_Connection=Yes;";
                        }
                        else
                        {
                            connectString += ";User Id=" + LoginSQLAPP + ";" +
                                             "Password=" + HasloSQLAPP + ";";
                        }
                    }

                }
                else
                {
                    // Once the string is cached, every later read strips the SQL Server/SQLOLEDB
                    // prefix wherever it appears, e.g. in a string given to the two-argument
                    // constructor.
                    connectString = connectString.Replace("DRIVER={SQL Server};Provider=SQLOLEDB;", "");
                }

                return connectString;
            }
        }

        private static bool IsPostgresConnection()
        {
            var polInfo = new XLPolaczenieInfo_20230 { Wersja = 20230 };
            cdn_api.cdn_api.XLPolaczenie(polInfo);
            // The result depends only on whether the API's current connect string contains the
            // PostgreSQL ODBC driver name.
            bool IsPostgres = polInfo.ConnectString.Contains("PostgreSQL ODBC Driver(ANSI)");
            return IsPostgres;
        }

        public string ConnectionStringOLEDB
        {
            get
            {
                // Returns the cached field as is, without building it. It stays null until
                // ConnectionString has been read or the two-argument constructor has set it.
                return (connectString);
            }
        }
        public int SessionID
        {
            get { return sesjaID; }
            set { sesjaID = value; }
        }
        public string PlikLog
        {
            get { return login.PlikLog; }
            set { login.PlikLog = value; }
        }

        public Login()
        {
            login = new XLLoginInfo_20230();
            login.Wersja = 20230;
            login.ProgramID = "OFFL";
            login.UtworzWlasnaSesje = 1;
            login.Winieta = 10;

            login.PlikLog = UstalPlikLoga();

            sesjaID = 0;
        }

        private string UstalPlikLoga()
        {
            try
            {
                // The log file is named after the calling assembly and placed in the temp folder.
                // If that fails, a fresh temp file name is used instead.
                return Path.Combine(Path.GetTempPath(), Assembly.GetCallingAssembly().GetName().Name + ".log");
            }
            catch
            {
                return Path.GetTempFileName();
            }
        }

        public Login(int sessionID, string connectString)
        {
            login = new XLLoginInfo_20230();
            login.Wersja = 20230;
            login.ProgramID = "OFFL"; 
            login.UtworzWlasnaSesje = 0;
            login.Winieta = 10;
            login.PlikLog = UstalPlikLoga();

            sesjaID = sessionID;
            this.connectString = connectString;
        }

        public Login(string DatabaseName, string User, string Password)
        {
            login = new XLLoginInfo_20230();
            login.Wersja = 20230;
            login.ProgramID = "OFFL";
            login.UtworzWlasnaSesje = 1;
 
             // Credentials, along with TrybWsadowy = 1, are set only when both DatabaseName and
             // User differ from the empty string. Null values pass this check.
             if (DatabaseName != String.Empty && User != String.Empty)
             {
                 login.OpeIdent = User;
                 login.OpeHaslo = Password;
                 login.Baza = DatabaseName;
                 login.TrybWsadowy = 1;
            }
            login.Winieta = 10;
            login.PlikLog = UstalPlikLoga();

            sesjaID = 0;

        }
        public int XLLogin()
        {
            // XLLogin writes the new session ID back into sesjaID through the ref parameter.
            int wynik = cdn_api.cdn_api.XLLogin(login, ref sesjaID); //ustala ConnectionString

            if (wynik == 0)
            {
                XLPolaczenieInfo_20230 infoPolaczenia = new XLPolaczenieInfo_20230();

                infoPolaczenia.Wersja = 20230;
                // Baza and Serwer are updated only when this call succeeds. Otherwise earlier
                // values, possibly null, go into the connection string.
                if (cdn_api.cdn_api.XLPolaczenie(infoPolaczenia) == 0)
                {
                    Baza = infoPolaczenia.Baza;
                    Serwer = infoPolaczenia.Serwer;
                }

                // ConnectionString must be read first, because it builds the cached field that
                // ConnectionStringOLEDB then returns.
                DataAccess.Common.DB.ConnectionString = ConnectionString;
                DataAccess.Common.DB.ConnectionStringOLEDB = ConnectionStringOLEDB;
            }
            else
            {
                // A failed login shows the numeric code and returns it, leaving the DB connection
                // strings untouched.
                MessageBox.Show("Wystapił błąd podczas logowania: [" + wynik + "]",
                                "Logowanie do LORDAVEL",
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
            }

            return wynik;
        }

        public void XLLogout()
        {
            try
            {
                // Only a positive session ID is logged out, and any exception from the call is
                // swallowed.
                if (sesjaID > 0)
                {
                    cdn_api.cdn_api.XLLogout(sesjaID);
                }
            }
            catch
            { }
        }
    }
}
