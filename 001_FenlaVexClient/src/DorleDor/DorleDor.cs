/*
 * Moves XML between a SQL Server database and a SOAP service for a COM client. The Receive methods
 * fetch parameters, categories, attributes, attribute values or orders from the service, then
 * return the XML, write it to a file, or pass it to a caller-named stored procedure.
 * ConnectionString must run before any database work, because it builds the SqlClient and OLE DB
 * strings those paths read. CreateSendXml drives the upload: SQLXML commands build each XML part,
 * SendOrWait posts it with retries, and two procedure checks decide whether more article or binary
 * chunks follow. Most service calls share one lazily created proxy.
 */
using Dalnerix.LORDAVEL.Offline.DataAccess.Common;
using FenlaVexClient.iGaleria24Srv;
using Microsoft.Data.SqlXml;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;

namespace DorleDor
{
    /// <summary>
    /// ClassInterfaceType.None generates no class interface, so COM clients use the object only
    /// through the interfaces it implements. The Guid and ProgId are its registration identity;
    /// changing either breaks existing registrations and any late-bound callers that look it up by
    /// ProgId.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [Guid("f82b0cf2-d4ae-4d6e-afbe-c8b04f724e4a")]
    [ProgId("CDN.DorleDor.2023.0")]
    public class DorleDor : IDorleDor
    {
        /// <summary>
        /// 1000 × 60 × 90 = 5,400,000 ms, i.e. 90 minutes. It is set as the proxy timeout before
        /// each service call in this class, so a single hung request can block for that long.
        /// </summary>
        private const int TimeOut = 1000 * 60 * 90;
        /// <summary>
        /// Created on the first read of iGaleria24Service and reused afterwards. Url and Timeout
        /// written by one method therefore stay on the proxy until the next method writes its own;
        /// every method that calls it sets Url first.
        /// </summary>
        private Service_2_0 _iGaleria24Service;
        private bool _connectionStringSet = false;
        /// <summary>
        /// OLE DB form, read by every SqlXmlCommand; connStringADO is the SqlClient form. Both stay
        /// null until ConnectionString runs.
        /// </summary>
        private string connStringOLEDB;
        private string connStringADO;
        private bool LastChunkSend;

        public Service_2_0 iGaleria24Service
        {
            get { return _iGaleria24Service ?? (_iGaleria24Service = new Service_2_0()); }
        }

        /// <summary>
        /// True once ConnectionString has completed, and nothing resets it. Only the *ToDB methods
        /// check it, and they do so before any network call.
        /// </summary>
        public bool IsConnectionStringSet
        {
            get { return _connectionStringSet; }
        }

        private bool NoChunk = true;

        public DorleDor()
        {
            try
            {
                // Adds TLS 1.2 to the process-wide ServicePointManager protocols while keeping
                // those already enabled. This affects every HttpWebRequest-based connection in the
                // process, not just this object's. A NotSupportedException from the runtime is
                // swallowed and construction still succeeds.
                if ((ServicePointManager.SecurityProtocol & SecurityProtocolType.Tls12) == 0)
                {
                    ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
                }
            }
            catch (NotSupportedException) { }
        }

        /// <summary>
        /// Returns the raw parameter XML.
        /// </summary>
        public string ReceiveParametersToMemory(string url)
        {
            string returnValue = string.Empty;

            try
            {
                // Points the shared proxy at url; a null or empty url throws ArgumentException
                // from GetUrl before any request is made.
                SetUrlAndTimeOut(iGaleria24Service, url, TimeOut);

                var xmlResult = new XmlData();
                xmlResult = iGaleria24Service.GetParameters(false);
                // A null reply and an empty document end in -1 and -2, so the two cases can be
                // told apart; a reply whose Xml member is null throws NullReferenceException
                // instead.
                if (xmlResult == null)
                {
                    throw new Exception("Błąd podczas pobierania danych z serwera. Serwer nie zwrócił żadnych parametrów-1.");
                }

                if (String.IsNullOrEmpty(xmlResult.Xml.OuterXml))
                {
                    throw new Exception("Błąd podczas pobierania danych z serwera. Serwer nie zwrócił żadnych parametrów-2.");
                }

                returnValue = xmlResult.Xml.OuterXml;
            }
            catch (Exception) { throw; }

            return returnValue;
        }

        /// <summary>
        /// File.WriteAllText creates or overwrites filePath and writes UTF-8 without a byte-order
        /// mark, whatever encoding the XML declaration names. Every failure throws, so the only
        /// value returned is (int)Result.Ok.
        /// </summary>
        public int ReceiveParametersToFile(string url, string filePath)
        {
            var result = Result.Error;
            try
            {
                string XMLParametersStr = ReceiveParametersToMemory(url);

                if (String.IsNullOrEmpty(XMLParametersStr))
                {
                    throw new Exception("Błąd podczas pobierania danych z serwera. Serwer nie zwrócił żadnych parametrów.");
                }

                File.WriteAllText(filePath, XMLParametersStr);

                result = Result.Ok;
            }
            catch (Exception) { throw; }
            return (int)result;
        }

        /// <summary>
        /// Checks IsConnectionStringSet before contacting the service. It then passes the whole XML
        /// string to RunImportStoredProcedure under procedureName, which turns a positive return
        /// code into an exception.
        /// </summary>
        public int ReceiveParametersToDB(string url, string procedureName)
        {
            var result = Result.Error;
            if (!IsConnectionStringSet)
            {
                throw new Exception("Nie ustawiono poprawnie połączenia z bazą danych. Przed wykonaniem metody wykonaj metodę: ConnectionString");
            }

            try
            {
                string XMLParametersStr = ReceiveParametersToMemory(url);
                if (String.IsNullOrEmpty(XMLParametersStr))
                {
                    throw new Exception("Błąd podczas pobierania danych z serwera. Serwer nie zwrócił żadnych parametrów.");
                }

                RunImportStoredProcedure(procedureName, XMLParametersStr);

                result = Result.Ok;
            }
            catch (Exception) { throw; }

            return (int)result;
        }

        public string ReceiveArticleGroupsToMemory(string url, int date)
        {
            string returnValue = string.Empty;
            // -1 means now: the minutes between the local clock and the epoch built here, rounded
            // to even by Convert.ToInt32. For example, one day plus 90.5 minutes after the epoch
            // gives 1440 + 90.5 = 1530.5 → 1530. Any other value, including other negatives, is
            // sent unchanged.
            if (date == -1)
            {
                date = Convert.ToInt32((DateTime.Now - new DateTime(1990, 1, 1, 0, 0, 0)).TotalMinutes);
            }

            try
            {
                SetUrlAndTimeOut(iGaleria24Service, url, TimeOut);

                var xmlResult = new XmlData();
                xmlResult = iGaleria24Service.GetCategories(date, false);
                if (xmlResult == null)
                {
                    throw new Exception("Błąd podczas pobierania danych z serwera. Serwer nie zwrócił żadnych parametrów-1.");
                }

                if (String.IsNullOrEmpty(xmlResult.Xml.OuterXml))
                {
                    throw new Exception("Błąd podczas pobierania danych z serwera. Serwer nie zwrócił żadnych parametrów-2.");
                }

                returnValue = xmlResult.Xml.OuterXml;
            }
            catch (Exception) { throw; }

            return returnValue;
        }

        /// <summary>
        /// File variant for categories: same flow and overwrite rule as ReceiveParametersToFile,
        /// with the date rule of ReceiveArticleGroupsToMemory.
        /// </summary>
        public int ReceiveArticleGroupsToFile(string url, int date, string filePath)
        {
            var result = Result.Error;
            try
            {
                string XMLParametersStr = ReceiveArticleGroupsToMemory(url, date);

                if (String.IsNullOrEmpty(XMLParametersStr))
                {
                    throw new Exception("Błąd podczas pobierania danych z serwera. Serwer nie zwrócił żadnych parametrów.");
                }

                File.WriteAllText(filePath, XMLParametersStr);

                result = Result.Ok;
            }
            catch (Exception) { throw; }
            return (int)result;
        }

        /// <summary>
        /// Database variant for categories, with the same connection check and return-code rule as
        /// ReceiveParametersToDB.
        /// </summary>
        public int ReceiveArticleGroupsToDB(string url, int date, string procedureName)
        {
            var result = Result.Error;
            if (!IsConnectionStringSet)
            {
                throw new Exception("Nie ustawiono poprawnie połączenia z bazą danych. Przed wykonaniem metody wykonaj metodę: ConnectionString");
            }

            try
            {
                string XMLParametersStr = ReceiveArticleGroupsToMemory(url, date);
                if (String.IsNullOrEmpty(XMLParametersStr))
                {
                    throw new Exception("Błąd podczas pobierania danych z serwera. Serwer nie zwrócił żadnych parametrów.");
                }

                RunImportStoredProcedure(procedureName, XMLParametersStr);

                result = Result.Ok;
            }
            catch (Exception) { throw; }

            return (int)result;
        }

        public string ReceiveAttributesToMemory(string url, int date)
        {
            string returnValue = string.Empty;
            // Same -1 rule as for categories; the result goes to GetAttributes.
            if (date == -1)
            {
                date = Convert.ToInt32((DateTime.Now - new DateTime(1990, 1, 1, 0, 0, 0)).TotalMinutes);
            }

            try
            {
                SetUrlAndTimeOut(iGaleria24Service, url, TimeOut);

                var xmlResult = new XmlData();
                xmlResult = iGaleria24Service.GetAttributes(date, false);
                if (xmlResult == null)
                {
                    throw new Exception("Błąd podczas pobierania danych z serwera. Serwer nie zwrócił żadnych parametrów-1.");
                }

                if (String.IsNullOrEmpty(xmlResult.Xml.OuterXml))
                {
                    throw new Exception("Błąd podczas pobierania danych z serwera. Serwer nie zwrócił żadnych parametrów-2.");
                }

                returnValue = xmlResult.Xml.OuterXml;
            }
            catch (Exception) { throw; }

            return returnValue;
        }

        public int ReceiveAttributesToFile(string url, int date, string filePath)
        {
            var result = Result.Error;
            try
            {
                string XMLParametersStr = ReceiveAttributesToMemory(url, date);

                if (String.IsNullOrEmpty(XMLParametersStr))
                {
                    throw new Exception("Błąd podczas pobierania danych z serwera. Serwer nie zwrócił żadnych parametrów.");
                }

                File.WriteAllText(filePath, XMLParametersStr);

                result = Result.Ok;
            }
            catch (Exception) { throw; }
            return (int)result;
        }

        public int ReceiveAttributesToDB(string url, int date, string procedureName)
        {
            var result = Result.Error;
            if (!IsConnectionStringSet)
            {
                throw new Exception("Nie ustawiono poprawnie połączenia z bazą danych. Przed wykonaniem metody wykonaj metodę: ConnectionString");
            }

            try
            {
                string XMLParametersStr = ReceiveAttributesToMemory(url, date);
                if (String.IsNullOrEmpty(XMLParametersStr))
                {
                    throw new Exception("Błąd podczas pobierania danych z serwera. Serwer nie zwrócił żadnych parametrów.");
                }

                RunImportStoredProcedure(procedureName, XMLParametersStr);

                result = Result.Ok;
            }
            catch (Exception) { throw; }

            return (int)result;
        }

        public string ReceiveAttributesValuesToMemory(string url, int date)
        {
            string returnValue = string.Empty;
            // Same -1 rule again; here the value goes to GetAttributeValues.
            if (date == -1)
            {
                date = Convert.ToInt32((DateTime.Now - new DateTime(1990, 1, 1, 0, 0, 0)).TotalMinutes);
            }

            try
            {
                SetUrlAndTimeOut(iGaleria24Service, url, TimeOut);

                var xmlResult = new XmlData();
                xmlResult = iGaleria24Service.GetAttributeValues(date, false);
                if (xmlResult == null)
                {
                    throw new Exception("Błąd podczas pobierania danych z serwera. Serwer nie zwrócił żadnych parametrów-1.");
                }

                if (String.IsNullOrEmpty(xmlResult.Xml.OuterXml))
                {
                    throw new Exception("Błąd podczas pobierania danych z serwera. Serwer nie zwrócił żadnych parametrów-2.");
                }

                returnValue = xmlResult.Xml.OuterXml;
            }
            catch (Exception) { throw; }

            return returnValue;
        }

        public int ReceiveAttributesValuesToFile(string url, int date, string filePath)
        {
            var result = Result.Error;
            try
            {
                string XMLParametersStr = ReceiveAttributesValuesToMemory(url, date);

                if (String.IsNullOrEmpty(XMLParametersStr))
                {
                    throw new Exception("Błąd podczas pobierania danych z serwera. Serwer nie zwrócił żadnych parametrów.");
                }

                File.WriteAllText(filePath, XMLParametersStr);

                result = Result.Ok;
            }
            catch (Exception) { throw; }

            return (int)result;
        }

        public int ReceiveAttributesValuesToDB(string url, int date, string procedureName)
        {
            var result = Result.Error;
            if (!IsConnectionStringSet)
            {
                throw new Exception("Nie ustawiono poprawnie połączenia z bazą danych. Przed wykonaniem metody wykonaj metodę: ConnectionString");
            }

            try
            {
                string XMLParametersStr = ReceiveAttributesValuesToMemory(url, date);
                if (String.IsNullOrEmpty(XMLParametersStr))
                {
                    throw new Exception("Błąd podczas pobierania danych z serwera. Serwer nie zwrócił żadnych parametrów.");
                }

                RunImportStoredProcedure(procedureName, XMLParametersStr);

                result = Result.Ok;
            }
            catch (Exception) { throw; }

            return (int)result;
        }

        public void AddShopCard(int agencyId, int pin, string hash, string url)
        {
            var sendInfo = new XmlData();
            var clientInfoSend = new ClientInfo();
            clientInfoSend.CustomerId = agencyId;
            // ShopId is fixed at 1, and Program and Version are constants, so only agencyId, pin
            // and hash vary between calls.
            clientInfoSend.ShopId = 1;
            clientInfoSend.Pin = pin;
            clientInfoSend.Hash = hash;
            clientInfoSend.Program = "XL";
            clientInfoSend.Version = "2019.0.0";


            try
            {
                // Uses connStringOLEDB, which ConnectionString fills; unlike the *ToDB methods,
                // this one does not check IsConnectionStringSet first.
                var cmd = new SqlXmlCommand(connStringOLEDB);
                cmd.CommandType = SqlXmlCommandType.Text;
                cmd.CommandText = "CDN.IMALL_EksportWizytowki ?";
                var paramId = cmd.CreateParameter();
                paramId.Name = "@ID";
                paramId.Value = agencyId;

                var source = new MemoryStream();
                using (Stream xmlRet = cmd.ExecuteStream())
                {
                    xmlRet.Position = 0;
                    // The stream is decoded as UTF-8, the encoding SQLXML writes it in.
                    using (StreamReader sr = new StreamReader(xmlRet, Encoding.UTF8))
                    {
                        string strRead = sr.ReadToEnd();
                        // Drops anything before the first '<' so that LoadXml starts at markup,
                        // e.g. "ab<x/>" → "<x/>". With no '<' at all, IndexOf gives -1, Substring
                        // throws, and the general catch below wraps the error.
                        string goodXml = strRead.Substring(strRead.IndexOf('<'));

                        var doc = new XmlDocument();
                        // A null XmlResolver stops LoadXml from fetching external DTDs or
                        // entities.
                        doc.XmlResolver = null;
                        doc.LoadXml(goodXml);

                        sendInfo.Xml = doc;
                    }
                }
            }
            catch (SqlXmlException ex)
            {
                // Only the message survives the rewrap; no InnerException is attached, in this
                // catch or the next.
                throw new Exception(String.Format("Wystąpił błąd:[{0}]", ex.Message));
            }
            catch (Exception ex)
            {
                throw new Exception("Wystąpił nieoczekiwany błąd podczas tworzenia danych do wysłania wizytówki:" + ex.Message);
            }

            try
            {
                iGaleria24Service.Url = GetUrl(url);
                iGaleria24Service.Timeout = TimeOut;

                var result = iGaleria24Service.AddShop(clientInfoSend, sendInfo);


                // The service reports errors through Code; anything other than 1 becomes an
                // exception with the reply's Description and Message. Failures in this block are
                // rethrown unwrapped, unlike those in the SQL block above.
                if (result.Code != 1)
                {
                    throw new Exception("Błąd podczas wysyłania wizytówki." + result.Description + "(" + result.Message + ")");
                }
            }
            catch (Exception)
            {
                throw;
            }
        }


        public string ReceiveOrdersToMemory(int agencyId, string hash, int date)
        {
            string returnValue;

            var status = new Status();
            ClientInfo clientInfo = new ClientInfo();
            clientInfo.CustomerId = agencyId;
            clientInfo.ShopId = 1;
            clientInfo.Hash = hash;
            clientInfo.Program = "XL";
            clientInfo.Version = "2015.0.0";

            if (date == -1)
            {
                date = Convert.ToInt32((DateTime.Now - new DateTime(1990, 1, 1, 0, 0, 0)).TotalMinutes);
            }

            // The address is not a parameter here: GetUrlExportImport(false) reads the dictionary
            // row whose second numeric value is 7, so ConnectionString must already have run.
            iGaleria24Service.Url = GetUrlExportImport(false);
            iGaleria24Service.Timeout = TimeOut;
            XmlData resultXml = iGaleria24Service.ExportOrders(clientInfo, false, out status);

            // Only a null reply or an empty document counts as failure, and both end in the same
            // -1 message.
            if (resultXml == null)
            {
                returnValue = "";
            }
            else
            {
                returnValue = resultXml.Xml.OuterXml;
            }

            if (returnValue == "")
            {
                throw new Exception("Błąd podczas pobierania danych z serwera. Serwer nie zwrócił żadnych danych-1.");
            }

            return returnValue;
        }

        /// <summary>
        /// Strips the braces from a pwd value, matched case-insensitively, when a ';' comes before
        /// pwd and right after the closing brace: "SERVER=s;PWD={p1};DATABASE=d" →
        /// "SERVER=s;PWD=p1;DATABASE=d". A pwd that is first in the string, or last with no ';'
        /// after it, keeps its braces. Replace removes the braces from every identical "{value}" in
        /// the string, not only the one after pwd.
        /// </summary>
        public static string UsunKlamryZHasla(string connString)
        {
            Regex r = new Regex(@".*;pwd=\{(.+?)\};.*", RegexOptions.IgnoreCase);
            Match m = r.Match(connString);

            if (m.Success)
            {
                connString = connString.Replace("{" + m.Groups[1].Value + "}", m.Groups[1].Value);
            }
            return connString;
        }

        public void ConnectionString(string connectionString)
        {
            // ODBC-style input (case-sensitive "DRIVER" prefix) keeps only the part from SERVER up
            // to Application Name: "DRIVER=x;SERVER=s;UID=u;PWD={p};DATABASE=d;Application Name=a"
            // → "SERVER=s;UID=u;PWD=p;DATABASE=d". Without ";Application Name", IndexOf gives -1
            // and Substring throws ArgumentOutOfRangeException. Without ";SERVER", the start index
            // is 0, the DRIVER key stays, and the builder below rejects it. A null argument throws
            // at StartsWith.
            if (connectionString.StartsWith("DRIVER"))
            {
                int pos = connectionString.IndexOf(";Application Name");
                string connWithOutName = connectionString.Substring(0, pos);
                connectionString = connWithOutName.Substring(connWithOutName.IndexOf(";SERVER") + 1);
                connectionString = UsunKlamryZHasla(connectionString);
            }

            // SqlConnectionStringBuilder accepts the SERVER, UID, PWD and DATABASE synonyms and
            // throws ArgumentException on keywords it does not know.
            var conn = new System.Data.SqlClient.SqlConnectionStringBuilder(connectionString);
            var dataSource = conn.DataSource;
            var dbName = conn.InitialCatalog;
            var user = conn.UserID;
            var password = conn.Password;
            var isIntegratedSecurity = conn.IntegratedSecurity;

            // Only server, database and credentials carry over; any other keyword in the input,
            // such as timeouts or encryption settings, is absent from both results.
            System.Data.SqlClient.SqlConnectionStringBuilder sqlConnectionStringBuilder = new System.Data.SqlClient.SqlConnectionStringBuilder();
            System.Data.Common.DbConnectionStringBuilder oledbConnectionStringBuilder = new System.Data.Common.DbConnectionStringBuilder();


            sqlConnectionStringBuilder["Data Source"] = dataSource;
            sqlConnectionStringBuilder["Initial Catalog"] = dbName;

            if (!isIntegratedSecurity)
            {
                sqlConnectionStringBuilder["User ID"] = user;
                sqlConnectionStringBuilder["Password"] = password;
            }
            else
            {
                // With integrated security, the user and password are not copied, even when the
                // input also held them.
                sqlConnectionStringBuilder["Integrated Security"] = "SSPI";
            }

            oledbConnectionStringBuilder["Provider"] = "SQLOLEDB";
            oledbConnectionStringBuilder["Data Source"] = dataSource;
            oledbConnectionStringBuilder["Initial Catalog"] = dbName;

            if (!isIntegratedSecurity)
            {
                oledbConnectionStringBuilder["User ID"] = user;
                oledbConnectionStringBuilder["Password"] = password;
            }
            else
            {
                oledbConnectionStringBuilder["Integrated Security"] = "SSPI";
            }

            connStringADO = sqlConnectionStringBuilder.ConnectionString;
            connStringOLEDB = oledbConnectionStringBuilder.ConnectionString;

            // Set last, so a parse failure earlier leaves the flag and both strings as they were.
            _connectionStringSet = true;
        }

        public bool ChangeErp(int customerId, int shopId, string hash, int pin, string url)
        {
            ClientInfo clientInfo = new ClientInfo();
            clientInfo.CustomerId = customerId;
            clientInfo.ShopId = shopId;
            clientInfo.Hash = hash;
            clientInfo.Pin = pin;

            clientInfo.Program = "XL";
            clientInfo.Version = "2019.0.0";

            var sendInfo = new XmlData();

            iGaleria24Service.Url = GetUrl(url);
            iGaleria24Service.Timeout = TimeOut;


            var status = iGaleria24Service.ChangeErp(clientInfo, true, out sendInfo);

            // Code 11 has its own message; any other code except 1 reports the reply's Message and
            // Description. The method returns true or throws, never false.
            if (status.Code == 11)
            {
                throw new Exception("Nie powiodło się przeniesienie obsługi konta wszystko.pl z Dalnerix e-Sklep do Dalnerix ERP XL. Prawdopodobnie konto wszystko.pl jest już powiązane z systemem Dalnerix ERP XL. Skontaktuj się z asystą wszystko.pl.");
            }

            if (status.Code != 1)
            {
                throw new Exception(String.Format("{0}\r\n{1}", status.Message, status.Description));
            }
            return true;
        }

        public void CreateSendXml(string url, int customerid, string hash, int optionMask)
        {
            NoChunk = false;
            LastChunkSend = false;

            int counter = 0;
            XmlNode xml;
            int temp_optionMask = optionMask;

            // Adds 60 only when bits 4, 8, 16 and 32 are all set ((mask & 60) / 60 is 1 only
            // then), then adds 256: 61 → 121 → 377, and 5 → 5 → 261. This adjusted mask is used
            // for the first two parts; the article loop uses the caller's optionMask.
            temp_optionMask = temp_optionMask - (((temp_optionMask & 60) / 60 == 0) ? 0 : -60);
            temp_optionMask = temp_optionMask + 256;

            try
            {
                // The first part goes with _bPtw set, so SendOrWait calls ImportOrders on the
                // shared proxy at the address in PicoKonfig; every later part goes to the address
                // in the dictionary table.
                xml = CreatePtwXmlToMemory(customerid, temp_optionMask);
            }
            catch (System.IO.FileNotFoundException ex)
            {
                // A FileNotFoundException reaching here, as when the SQLXML assembly cannot be
                // loaded, becomes a request to install that component; each export below maps it
                // the same way.
                throw new Exception("Funkcja nie może być uruchomiona, ponieważ na komputerze nie jest zainstalowany niezbędny komponent. Przed jej uruchomieniem proszę zainstalować Microsoft SQLXML 3.0.");
            }

            // The package id starts at 0 and the ids returned by the first two sends are
            // discarded, so counter is still 0 when the article loop begins.
            SendFromMemory(customerid, hash, xml, 0, url, temp_optionMask, true);

            try
            {
                xml = CreateXmlToMemory(customerid, temp_optionMask);
            }
            catch (System.IO.FileNotFoundException ex)
            {
                throw new Exception("Funkcja nie może być uruchomiona, ponieważ na komputerze nie jest zainstalowany niezbędny komponent. Przed jej uruchomieniem proszę zainstalować Microsoft SQLXML 3.0.");
            }
            //wysyłamy informację o nowym sklepie
            SendFromMemory(customerid, hash, xml, 0, url, temp_optionMask, false);
            // Runs at least once. Each pass builds the article XML and sends it, threading counter
            // through as the package id that ImportXML hands back by ref. ArticlesDataChunk then
            // runs the article procedure, and a non-zero id from it means another pass. A null
            // node skips the send but not the check.
            do
            {
                XmlNode xmlKontr;
                try
                {
                    xmlKontr = CreateTwrXmlToMemory(customerid, optionMask);
                }
                catch (System.IO.FileNotFoundException ex)
                {
                    throw new Exception("Funkcja nie może być uruchomiona, ponieważ na komputerze nie jest zainstalowany niezbędny komponent. Przed jej uruchomieniem proszę zainstalować Microsoft SQLXML 3.0.");
                }
                if (xmlKontr != null)
                {
                    counter = SendFromMemory(customerid, hash, xmlKontr, counter, url, optionMask);
                }
            } while (ArticlesDataChunk(customerid)); // dopóki jest paczkowanie

            //wysyłamy informację o nowym sklepie binaria oraz uaktualniamy konfigurację
            do
            {
                // 0x50 maps to 0x80 in SendOrWait, the only mask for which it asks BinaryDataChunk
                // whether this is the last package. BinaryDataChunk therefore runs at least once
                // inside the send and once more in this loop's condition on every pass.
                optionMask = 0x50;
                try
                {
                    xml = CreateXmlToMemory(customerid, optionMask);
                }
                catch (System.IO.FileNotFoundException ex)
                {
                    throw new Exception("Funkcja nie może być uruchomiona, ponieważ na komputerze nie jest zainstalowany niezbędny komponent. Przed jej uruchomieniem proszę zainstalować Microsoft SQLXML 3.0.");
                }
                if (xml != null)
                {
                    counter = SendFromMemory(customerid, hash, xml, counter, url, optionMask);
                }
            } while (BinaryDataChunk(customerid)); // dopóki jest paczkowanie
        }

        public System.Xml.XmlNode CreateXmlToMemory(int agencyID, int optionMask)
        {
            Stream outputStream = null;
            try
            {
                // EXEC with two ? markers, filled by the parameters in creation order: agencyID,
                // then optionMask.
                SqlXmlCommand cmd = new SqlXmlCommand(connStringOLEDB);
                cmd.CommandType = SqlXmlCommandType.Text;
                cmd.CommandText = "EXEC CDN.IMALL_EksportXML ?,?";
                SqlXmlParameter param = cmd.CreateParameter();
                param.Name = "@ID";
                param.Value = agencyID;
                SqlXmlParameter param2 = cmd.CreateParameter();
                param2.Name = "@Opcje";
                param2.Value = optionMask;

                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                XmlNode node;
                using (XmlReader reader = cmd.ExecuteXmlReader())
                {
                    // ReadNode returns the first node the reader yields, or null when there is
                    // none, and does not append it to doc; the binary loop in CreateSendXml skips
                    // a null.
                    node = doc.ReadNode(reader);

                }
                return node;
            }
            catch (SqlXmlException ex)
            {
                // Both catches turn any failure into a plain Exception carrying only the message,
                // so callers cannot tell SQL errors from other errors by type.
                throw new Exception(String.Format("Wystąpił błąd:[{0}]", ex.Message));
            }
            catch (Exception ex)
            {
                throw new Exception("Wystąpił nieoczekiwany błąd podczas tworzenia danych do wysłania XML:" + ex.Message);
            }
            finally
            {
                if (outputStream != null)
                {
                    outputStream.Dispose();
                }
            }
        }

        public static string RemoveInvalidXMLChars(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return "";
            }

            return _invalidXMLChars.Replace(text, "");
        }

        /// <summary>
        /// Matches three kinds of UTF-16 code unit: a low surrogate with no high surrogate before
        /// it, a high surrogate with no low surrogate after it, and the listed control and
        /// noncharacter units. Tab, LF and CR (\x09, \x0A, \x0D) fall outside the last class and
        /// survive, while \x7F-\x9F and U+FEFF are also removed. The pattern is compiled once, when
        /// the type is initialized.
        /// </summary>
        static Regex _invalidXMLChars = new Regex(
            @"(?<![\uD800-\uDBFF])[\uDC00-\uDFFF]" +                               // xml verion 1.0
             @"|[\uD800-\uDBFF](?![\uDC00-\uDFFF])" +                              // xml verion 1.0
             @"|[\x00-\x08\x0B\x0C\x0E-\x1F\x7F-\x9F\uFEFF\uFFFE\uFFFF]"           // xml verion 1.0
             , RegexOptions.Compiled);

        public System.Xml.XmlNode CreateTwrXmlToMemory(int agencyID, int optionMask)
        {
            Stream outputStream = null;
            try
            {

                XmlNode node;
                SqlXmlCommand cmd = new SqlXmlCommand(connStringOLEDB);
                cmd.CommandType = SqlXmlCommandType.Text;
                // One batch writes several results into a single stream: the literal SELECTs
                // supply <ROOT>, <TWRI> and the closing tags, so the info block sits in ROOT and
                // the article output sits inside TWRI. The ? markers take the parameters in
                // creation order: InfoBlok(agencyID, 0) and EksportTwr(agencyID, optionMask, 0).
                cmd.CommandText = @"SELECT '<ROOT>' EXEC CDN.IMALL_EksportInfoBlok ?,0 SELECT '<TWRI>' EXEC CDN.IMALL_EksportTwr ?,?,? SELECT '</TWRI></ROOT>'";

                var param0 = cmd.CreateParameter();
                param0.Name = "@PicoID";
                param0.Value = agencyID;

                var param1 = cmd.CreateParameter();
                param1.Name = "@ID";
                param1.Value = agencyID;

                var param2 = cmd.CreateParameter();
                param2.Name = "@Opcje";
                param2.Value = optionMask;

                var param3 = cmd.CreateParameter();
                param3.Name = "@TwrID";
                param3.Value = 0;

                String plik = "";
                using (outputStream = cmd.ExecuteStream())
                {
                    outputStream.Position = 0;
                    // StreamReader defaults to UTF-8 and switches encoding if the stream starts
                    // with a byte-order mark.
                    using (StreamReader sr = new StreamReader(outputStream))
                    {
                        // W usłudze co wiersz jest usuwany niepoprawny znak
                        plik = RemoveInvalidXMLChars(sr.ReadToEnd());


                        // The cleaned text is re-encoded as UTF-16 without a byte-order mark,
                        // which XmlReader detects from the leading bytes. Reading into a string
                        // first is what lets invalid characters be dropped before the parser sees
                        // them.
                        MemoryStream stream = new MemoryStream(UnicodeEncoding.Unicode.GetBytes(plik));

                        XmlDocument doc = new XmlDocument();
                        doc.XmlResolver = null;
                        stream.Position = 0;
                        XmlReader reader = XmlReader.Create(stream);
                        node = doc.ReadNode(reader);
                    }
                }

                return node;
            }
            catch (SqlXmlException ex)
            {
                throw new Exception(String.Format("Wystąpił błąd:[{0}]", ex.Message));
            }
            catch (Exception ex)
            {
                throw new Exception("Wystąpił nieoczekiwany błąd podczas tworzenia danych do wysłania XML:" + ex.Message);
            }
            finally
            {
                if (outputStream != null)
                {
                    outputStream.Dispose();
                }
            }
        }

        public System.Xml.XmlNode CreatePtwXmlToMemory(int agencyID, int optionMask)
        {
            Stream outputStream = null;
            try
            {
                SqlXmlCommand cmd = new SqlXmlCommand(connStringOLEDB);
                cmd.CommandType = SqlXmlCommandType.Text;
                // Same wrapping as the article export, but with PTWI: InfoBlok(agencyID, 0), then
                // EksportPtw(agencyID, 0, 0). Unlike the article export, the result is parsed
                // straight from ExecuteXmlReader with no character cleaning.
                cmd.CommandText = "SELECT '<ROOT>' EXEC CDN.IMALL_EksportInfoBlok ?,0 SELECT '<PTWI>' EXEC CDN.IMALL_EksportPtw ?,0,0 SELECT '</PTWI></ROOT>'";
                var param0 = cmd.CreateParameter();
                param0.Name = "@InfoID";
                param0.Value = agencyID;
                var param1 = cmd.CreateParameter();
                param1.Name = "@ID";
                param1.Value = agencyID;
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                XmlNode node;
                using (XmlReader reader = cmd.ExecuteXmlReader())
                {
                    node = doc.ReadNode(reader);

                }
                return node;
            }
            catch (SqlXmlException ex)
            {
                throw new Exception(String.Format("Wystąpił błąd:[{0}]", ex.Message));
            }
            catch (Exception ex)
            {
                throw new Exception("Wystąpił nieoczekiwany błąd podczas tworzenia danych do wysłania XML:" + ex.Message);
            }
            finally
            {
                if (outputStream != null)
                {
                    outputStream.Dispose();
                }
            }
        }

        /// <summary>
        /// Public pass-through to SendOrWait; the returned int is the package id after the send,
        /// which CreateSendXml feeds into the next chunk.
        /// </summary>
        public int SendFromMemory(int customerid, string hash, XmlNode xml, int packageid, string url, int optionmask, bool _bPtw = false)
        {
            packageid = SendOrWait(customerid, hash, xml, packageid, url, optionmask, _bPtw);
            return packageid;
        }

        #region private functions

        private void RunImportStoredProcedure(string procedureName, string xml)
        {
            SqlCommand cmd = new SqlCommand();
            cmd.Connection = new SqlConnection(connStringADO);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.CommandText = procedureName;
            var xmlParam = cmd.CreateParameter();
            xmlParam.ParameterName = "@XML";
            xmlParam.Direction = ParameterDirection.Input;
            // Typed as xml, so the server parses the string before the procedure runs and
            // malformed text fails as a SqlException.
            xmlParam.DbType = DbType.Xml;
            xmlParam.Value = xml;
            cmd.Parameters.Add(xmlParam);

            var returnParam = cmd.CreateParameter();
            // Reads the procedure's RETURN value: 0 or a negative value counts as success, and a
            // positive one throws with that code, e.g. RETURN 3 → "Kod błędu [3]".
            returnParam.ParameterName = "ReturnValue";
            returnParam.Direction = ParameterDirection.ReturnValue;
            returnParam.DbType = DbType.Int32;
            cmd.Parameters.Add(returnParam);

            try
            {
                cmd.Connection.Open();
                cmd.ExecuteNonQuery();

                int returnValue = Convert.ToInt32(cmd.Parameters["ReturnValue"].Value);

                if (returnValue > 0)
                {
                    throw new Exception(string.Format("Wystąpił błąd podczas dodawania parametrów do bazy. Kod błędu [{0}]", returnValue));
                }
            }
            catch (Exception) { throw; }
            finally
            {
                // Closing in finally releases the connection even when the call or the return-code
                // check throws.
                if (cmd.Connection.State == ConnectionState.Open)
                {
                    cmd.Connection.Close();
                }
            }
        }

        private int SendOrWait(int customerid, string hash, XmlNode xml, int packageid, string url, int optionmask, bool _bPtw)
        {
            FenlaVexClient.iGaleria24ERPSrv.ClientInfo clientInfoPost = null;
            FenlaVexClient.iGaleria24Srv.ClientInfo clientInfoPost1 = null;
            FenlaVexClient.iGaleria24Srv.XmlData xmlDataSend1 = null;
            FenlaVexClient.iGaleria24ERPSrv.XmlData xmlDataPost = null;
            // _bPtw sends use the iGaleria24Srv types and the shared proxy; all other sends use
            // the iGaleria24ERPSrv types with a new proxy for each attempt.
            if (_bPtw)
            {
                clientInfoPost1 = new FenlaVexClient.iGaleria24Srv.ClientInfo();
                clientInfoPost1.CustomerId = customerid;
                clientInfoPost1.ShopId = 1;
                clientInfoPost1.Hash = hash;
                clientInfoPost1.Program = "XL";
                clientInfoPost1.Version = "2016.0.0";

                xmlDataSend1 = new FenlaVexClient.iGaleria24Srv.XmlData();
                xmlDataSend1.Xml = xml;
            }
            else
            {
                clientInfoPost = new FenlaVexClient.iGaleria24ERPSrv.ClientInfo();
                clientInfoPost.CustomerId = customerid;
                clientInfoPost.ShopId = 1;
                clientInfoPost.Hash = hash;
                clientInfoPost.Program = "XL";
                clientInfoPost.Version = "2016.0.0";

                xmlDataPost = new FenlaVexClient.iGaleria24ERPSrv.XmlData();
                xmlDataPost.Xml = xml;
            }

            int localoptionmask;

            // Maps the caller's mask to the service's: 1 → 0x20, 3 → 0x40, 0x50 → 0x80, and
            // anything else → 0x20; for example, the adjusted 261 from CreateSendXml becomes 0x20.
            switch (optionmask)
            {
                case 1:
                    localoptionmask = 0x20;
                    break;
                case 3:
                    localoptionmask = 0x40;
                    break;
                case 0x50:
                    localoptionmask = 0x80;
                    break;
                default:
                    localoptionmask = 0x20;
                    break;
            }
            bool partialPackage = false;

            try
            {
                string ret = string.Empty;
                // timeCounter gains the current delay both before and after each sleep. Failures
                // therefore sleep 5, 10, 20 and 40 s, with the counter at 10, 30, 70 and 150 s.
                // The fourth failure passes 90 s and throws with all gathered messages, so at most
                // four attempts are made. Time spent inside each request, up to TimeOut, is not
                // counted.
                int StartDelayTime = 5000;
                int MaxDelayTime = 8 * StartDelayTime;
                int TimeOutCounter = 90000;

                int timeCounter = 0;
                Boolean blLoop = false;

                while (!blLoop)
                {
                    // using accepts null, so a _bPtw send has no ERP proxy to dispose; other sends
                    // build a fresh proxy on each attempt and set its Url and Timeout again.
                    using (FenlaVexClient.iGaleria24ERPSrv.Service_2_0 service = _bPtw ? null : new FenlaVexClient.iGaleria24ERPSrv.Service_2_0())
                    {
                        try
                        {
                            // Set before the call so that only the three retryable catches below
                            // turn it back to false; any other exception is wrapped and leaves the
                            // method at once.
                            blLoop = true;
                            if (_bPtw)
                            {
                                SqlCommand cmd = new SqlCommand();
                                using (cmd.Connection = new SqlConnection(connStringADO))
                                {
                                    cmd.CommandType = CommandType.Text;
                                    // The _bPtw address is read from PicoKonfig, matched on the
                                    // customer id as text.
                                    cmd.CommandText = "SELECT PcK_iMallSerwer FROM CDN.PicoKonfig WHERE PcK_iMallID = @CustID";
                                    cmd.Parameters.AddWithValue("@CustID", SqlDbType.VarChar);
                                    cmd.Parameters["@CustID"].Value = customerid.ToString();
                                    cmd.Connection.Open();

                                    // If PicoKonfig has no row, ExecuteScalar returns null, ToString
                                    // throws, and this ends the send with no retry; the connection
                                    // is closed either way.
                                    iGaleria24Service.Url = GetUrl(cmd.ExecuteScalar().ToString());
                                    cmd.Connection.Close();
                                }
                                iGaleria24Service.Timeout = TimeOut;
                            }
                            else
                            {
                                service.Url = GetUrlExportImport(true);
                                service.Timeout = TimeOut;
                            }
                            // Computed only for non-_bPtw sends with mask 0x80. BinaryDataChunk
                            // runs its export procedure here, and a zero from it marks this as the
                            // final package for ImportXML. A retried attempt runs it again.
                            bool lastPackage = ((!_bPtw) && (localoptionmask == 0x80) && (!BinaryDataChunk(customerid)));
                            partialPackage = lastPackage;
                            // ImportXML takes packageid by ref, so the value the service leaves
                            // there is what this method returns.
                            if (_bPtw)
                                iGaleria24Service.ImportOrders(clientInfoPost1, xmlDataSend1);
                            else
                                service.ImportXML(clientInfoPost, xmlDataPost, ref packageid, localoptionmask, partialPackage);
                        }
                        catch (System.Web.Services.Protocols.SoapException e)
                        {
                            ret += e.Message + "\n";
                            blLoop = false;
                        }
                        catch (TimeoutException e)
                        {
                            ret += e.Message + "\n";
                            blLoop = false;
                        }
                        catch (WebException e)
                        {
                            ret += e.Message + "\n";
                            blLoop = false;
                        }
                        catch (Exception ex)
                        {
                            throw new Exception("Wystąpił nieoczekiwany błąd podczas wysyłania danych:" + ex.Message);
                        }
                    }

                    timeCounter += StartDelayTime;
                    if (blLoop)
                    {
                        break;
                    }

                    //czekamy na serwerze
                    Thread.Sleep(StartDelayTime);
                    timeCounter += StartDelayTime;
                    StartDelayTime *= 2;
                    if (StartDelayTime > MaxDelayTime)
                    {
                        StartDelayTime = MaxDelayTime;
                    }

                    if (timeCounter >= TimeOutCounter)
                    {
                        throw new Exception("Został przekroczony czas na kolejne próby wysłania.\n" + ret);
                    }
                }
            }
            catch (System.IO.FileNotFoundException ex)
            {
                // Reached only for a FileNotFoundException thrown outside the inner try, such as
                // while the ERP proxy is created in the using header.
                throw new Exception("Funkcja nie może być uruchomiona, ponieważ na komputerze nie jest zainstalowany niezbędny komponent. Przed jej uruchomieniem proszę zainstalować Web Services Enhancements 3.0 runtime, który dostępny jest na płycie instalacyjnej CDN OPT!MA.");
            }

            return packageid;
        }

        /// <summary>
        /// Wysyłanie danych binarnych
        /// </summary>
        /// <param name="agencyID"></param>
        /// <returns></returns>
        private bool BinaryDataChunk(int agencyID)
        {
            var errMsg = string.Empty;
            // Delays start at 15 s and the counter gains each delay twice. The first failure
            // sleeps 15 s (counter 30 s); the second sleeps 30 s (counter 90 s) and throws, so at
            // most two attempts are made. Only SqlException is retried; other errors, including an
            // invalid connection string, propagate at once.
            int StartDelayTime = 15000;
            int MaxDelayTime = 8 * StartDelayTime;
            int TimeOutCounter = 90000;

            int timeCounter = 0;
            Boolean blLoop = false;
            while (!blLoop)
            {
                var conn = new System.Data.SqlClient.SqlConnection(connStringADO);

                try
                {
                    conn.Open();
                    var cmd = new System.Data.SqlClient.SqlCommand("CDN.IMALL_EksportDaneBinarne", conn);
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.Add("@ID", System.Data.SqlDbType.Int).Value = agencyID;
                    cmd.Parameters.Add("@TypExp", System.Data.SqlDbType.Int).Value = 0;
                    // @DABID goes in as -1 and is read back after the call: 0 means no binary
                    // chunk remains, and anything else means another pass.
                    System.Data.SqlClient.SqlParameter TwrIDParam = cmd.Parameters.Add("@DABID", System.Data.SqlDbType.Int);
                    TwrIDParam.Direction = System.Data.ParameterDirection.InputOutput;
                    TwrIDParam.Value = -1;
                    cmd.ExecuteNonQuery();
                    blLoop = true;
                    // The finally block still closes the connection after this return.
                    return Convert.ToInt32(TwrIDParam.Value) == 0 ? false : true;
                }
                catch (System.Data.SqlClient.SqlException ex)
                {
                    blLoop = false;
                    errMsg = errMsg + "Błąd SQL:" + ex.Message;
                }
                finally
                {
                    conn.Close();
                }

                timeCounter += StartDelayTime;
                if (blLoop)
                {
                    break;
                }

                //czekamy na serwerze
                Thread.Sleep(StartDelayTime);
                timeCounter += StartDelayTime;
                StartDelayTime *= 2;
                if (StartDelayTime > MaxDelayTime)
                {
                    StartDelayTime = MaxDelayTime;
                }

                if (timeCounter >= TimeOutCounter)
                {
                    throw new Exception("Został przekroczony czas na kolejne próby połączenia z serwerem SQL.\n" + errMsg);
                }
            }
            throw new Exception("Został przekroczony czas na kolejne próby połączenia z serwerem SQL.\n" + errMsg);
        }

        /// <summary>
        /// Wysyłanie danych artykułowych
        /// </summary>
        /// <param name="agencyID"></param>
        /// <returns></returns>
        private bool ArticlesDataChunk(int agencyID)
        {
            var errMsg = string.Empty;
            // Same loop, timing and result rule as BinaryDataChunk, but calling the article export
            // procedure.
            int StartDelayTime = 15000;
            int MaxDelayTime = 8 * StartDelayTime;
            int TimeOutCounter = 90000;

            int timeCounter = 0;
            Boolean blLoop = false;
            while (!blLoop)
            {
                var conn = new System.Data.SqlClient.SqlConnection(connStringADO);

                try
                {
                    conn.Open();
                    var cmd = new System.Data.SqlClient.SqlCommand("CDN.IMALL_EksportTwr", conn);
                    cmd.CommandType = System.Data.CommandType.StoredProcedure;
                    cmd.Parameters.Add("@ID", System.Data.SqlDbType.Int).Value = agencyID;
                    cmd.Parameters.Add("@TypExp", System.Data.SqlDbType.Int).Value = 0;
                    // @TwrID is the in/out marker here: -1 goes in, and a non-zero value coming
                    // back means another article pass in CreateSendXml.
                    System.Data.SqlClient.SqlParameter TwrIDParam = cmd.Parameters.Add("@TwrID", System.Data.SqlDbType.Int);
                    TwrIDParam.Direction = System.Data.ParameterDirection.InputOutput;
                    TwrIDParam.Value = -1;
                    cmd.ExecuteNonQuery();
                    blLoop = true;
                    return Convert.ToInt32(TwrIDParam.Value) == 0 ? false : true;
                }
                catch (System.Data.SqlClient.SqlException ex)
                {
                    blLoop = false;
                    errMsg = errMsg + "Błąd SQL:" + ex.Message;
                }
                finally
                {
                    conn.Close();
                }

                timeCounter += StartDelayTime;
                if (blLoop)
                {
                    break;
                }

                //czekamy na serwerze
                Thread.Sleep(StartDelayTime);
                timeCounter += StartDelayTime;
                StartDelayTime *= 2;
                if (StartDelayTime > MaxDelayTime)
                {
                    StartDelayTime = MaxDelayTime;
                }

                if (timeCounter >= TimeOutCounter)
                {
                    throw new Exception("Został przekroczony czas na kolejne próby połączenia z serwerem SQL.\n" + errMsg);
                }
            }
            throw new Exception("Został przekroczony czas na kolejne próby połączenia z serwerem SQL.\n" + errMsg);
        }



        private void SendingCompleteMsg(int agencyID, string hash, string hostname, int counter)
        {
            if (NoChunk || LastChunkSend)
            {
                NoChunk = true;
                LastChunkSend = false;
                XmlNode xml;

                xml = CreateXmlToMemory(agencyID, 0);

                counter = SendFromMemory(agencyID, hash, xml, counter, hostname, 0);
            }
        }

        /// <summary>
        /// Zwraca URL Webservice'u bez walidacji SKD.
        /// </summary>
        /// <param name="hostname"></param>
        /// <returns></returns>
        private string GetUrl(string hostname)
        {
            // Only null or empty is rejected; any other string is used as the URL unchanged, so a
            // malformed address fails later, when the proxy sends.
            if (hostname == null || hostname.Length == 0)
            {
                throw new ArgumentException("Parameter cannot be null or have zero length", "hostname");
            }
            string url = hostname;
            return url;
        }

        private string GetUrlExportImport(bool forExport)
        {

            string serwer = "";
            System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(connStringADO);
            try
            {
                System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand();
                conn.Open();
                cmd.Connection = conn;
                cmd.CommandType = CommandType.Text;
                // ExecuteScalar gives the first column of the first matching row. With no row it
                // returns null, ToString throws, and the catch reports that the address could not
                // be read. forExport picks the row whose second numeric value is 8; otherwise the
                // row with 7 is used.
                cmd.CommandText = "select SLW_WartoscS from cdn.Slowniki join cdn.SlownikiStruktura on SLW_SLSId = SLS_Id where SLS_Predefiniowany = 124 and SLW_WartoscN1 = 1 and SLW_WartoscN2 = @WartoscN2";
                cmd.Parameters.AddWithValue("@WartoscN2", SqlDbType.Decimal);
                cmd.Parameters["@WartoscN2"].Value = forExport ? 8 : 7;
                serwer = cmd.ExecuteScalar().ToString();
            }
            catch (Exception ex)
            {
                throw new Exception("Nie udało się pobrać ze słowników adresu serwisu dla eksportu.\n" + ex.Message);
            }
            finally
            {
                conn.Close();
            }

            return serwer;
        }

        /// <summary>
        /// Every caller passes the shared iGaleria24Service, so Url and Timeout both land on that
        /// one proxy.
        /// </summary>
        private void SetUrlAndTimeOut(Service_2_0 service, string url, int timeout)
        {
            service.Url = GetUrl(url);
            iGaleria24Service.Timeout = timeout;
        }

        #endregion
    }
}
