/*
 * Exports data from a SQL Server or PostgreSQL database as XML through stored procedures and sends
 * it to a web shop service, and receives data back from the service into a file or a string.
 * ConnectionString must be called first: it keeps the raw string for DBConnect and derives the OLE
 * DB and ADO strings that the SQL Server paths use, and every export picks its back end by
 * DBConnect.IsPSQL. CreateSendXml drives a multi-package export: it writes each package to a
 * temporary file, sends it through the stream overload of SendOrWait, repeats while
 * BinaryDataChunk reports more binary data, and ends with SendingCompleteMsg. Sends retry with
 * growing delays, and the NoChunk and LastChunkSend flags decide whether a pause follows each
 * successful send.
 */
namespace GarleNor {
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Data.OleDb;
    using System.Data.Common;
    using System.IO;
    using System.Data.SqlTypes;
    using Microsoft.Data.SqlXml;
    using System.Text.RegularExpressions;
    using System.Text;
    using System.Threading;
    using System.Net;

    using Npgsql;
    using Dalnerix.LORDAVEL.Offline.DataAccess.Common;

	/// <summary>
	/// Exposed to COM under a fixed class id and ProgId with no generated class interface, so COM
	/// callers reach the class only through IGarleNor and create it by these two values.
	/// </summary>
	[System.Runtime.InteropServices.ClassInterface(
		System.Runtime.InteropServices.ClassInterfaceType.None)]
	[System.Runtime.InteropServices.Guid("3aa32a05-582e-4a18-8f3a-2db67c13fa5b")]
	[System.Runtime.InteropServices.ProgId("CDN.GarleNor.2023.0")]
	public class GarleNor: IGarleNor {		
        
        /// <summary>
        /// Adds TLS 1.2 to the process-wide ServicePointManager protocols while keeping those
        /// already enabled; the flag test skips the write when TLS 1.2 is already set, and a
        /// NotSupportedException leaves the setting as it was.
        /// </summary>
        public GarleNor() {
            try {
                if ((ServicePointManager.SecurityProtocol & SecurityProtocolType.Tls12) == 0)
                {
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | ServicePointManager.SecurityProtocol;
                }
            } catch (NotSupportedException) { }
        }

        /// <summary>
        /// Wysełanie danych
        /// </summary>
        /// <param name="filename">ścieżka pliku do wysłania</param>
        /// <param name="_eShopId">EShopGID</param>
        /// <param name="_eShopHash">hash sesji</param>
        /// <param name="hostname">nazwa hosta</param>
        public void SendFromFile(string filename, int _eShopId, string _eShopHash, string hostname) {            
            // The whole file is read into memory before sending, and a missing file throws here
            // before any network call is made.
            byte[] data = File.ReadAllBytes(filename);   
            SendFromMemory(data, _eShopId, _eShopHash, hostname);
        }
        /// <summary>
        /// Wysłanie danych
        /// </summary>
        /// <param name="data">tabica bajtów do wysłania</param>
        /// <param name="_eShopId">EShopGID</param>
        /// <param name="_eShopHash">hash sesji</param>
        /// <param name="hostname">nazwa hosta</param>
        public void SendFromMemory(Byte[] data, int _eShopId, string _eShopHash, string hostname)
        {
            // Goes straight to the array overload of SendOrWait; when NoChunk is true, as on a new
            // instance and after CreateSendXml completes, no pause follows the send.
            SendOrWait(data, _eShopId, _eShopHash, hostname);
        }
        
        /// <summary>
        /// Odebranie danych
        /// </summary>
        /// <param name="_eShopId">EShopGID</param>
        /// <param name="_eShopHash">hash sesji</param>
        /// <param name="hostname">nazwa hosta</param>
        /// <returns>tablica bajtów</returns>
        private byte[] ReceiveCommon(int _eShopId, string _eShopHash, string hostname) {
            // A new service client is built for each receive from the address resolved by GetUrl
            // plus the shop id and hash; the options combine three fixed ReceiveOptions flags that
            // callers cannot change.
            FenlaVexClient.DALNERIXShopSrv.DalnerixShopSrvClient proxy = new FenlaVexClient.DALNERIXShopSrv.DalnerixShopSrvClient(GetUrl(hostname), _eShopId, _eShopHash);
            FenlaVexClient.DALNERIXShopSrv.ReceiveOptions options = FenlaVexClient.DALNERIXShopSrv.ReceiveOptions.CDN_INFO | FenlaVexClient.DALNERIXShopSrv.ReceiveOptions.CF_RECEIV_COMPL | FenlaVexClient.DALNERIXShopSrv.ReceiveOptions.CS_FIELDS;
            return proxy.ReceiveData(options);
        }
        
        /// <summary>
        /// Odbiór danych z Dalnerix ERP XL
        /// </summary>
        /// <param name="filename">Ścieżka pliku do zapisu</param>
        /// <param name="_eShopId">EShopGID</param>
        /// <param name="_eShopHash">hash sesji</param>
        /// <param name="hostname">nazwa hosta</param>
        public void ReceiveToFile(string filename, int _eShopId, string _eShopHash, string hostname)
        {
            byte[] data = ReceiveCommon(_eShopId, _eShopHash, hostname);
            // The bytes are written exactly as received, replacing any existing file.
            File.WriteAllBytes(filename, data);
        }
        
        /// <summary>
        /// Odbiór danych z Dalnerix ERP XL
        /// </summary>
        /// <param name="_eShopId">EShopGID</param>
        /// <param name="_eShopHash">hash sesji</param>
        /// <param name="hostname">nazwa hosta</param>
        /// <returns>zwraca wynik w postaci tekstowej</returns>
        public string ReceiveToMemory(int _eShopId, string _eShopHash, string hostname)
        {
            byte[] data = ReceiveCommon(_eShopId, _eShopHash, hostname);
            // Encoding.UTF8 replaces invalid byte sequences with replacement characters instead of
            // throwing.
            return Encoding.UTF8.GetString(data);
        }
        
        /// <summary>
        /// Metoda ta tworzy eksport pełny (standalone)  XML Dalnerix Shop
        /// </summary>
        /// <param name="agencyID">Id oddzialu firmy</param>
        /// <param name="optionMask">Opcje eksportu</param>
        /// <returns></returns>
        public byte[] CreateXmlToMemory(int agencyID, int optionMask) {
            // Declared outside the try so the finally block can dispose the stream and close the
            // connection whichever branch or exception ran.
            MemoryStream xmlStream = null;
            IDbConnection conn = null;

            byte[] bufferData, bufferResult;
            try {
                // The connection is created from the raw connection string on both paths;
                // DBConnect.IsPSQL then selects the PostgreSQL stored-procedure path or the SQLXML
                // path over OLE DB.
                conn = DBConnect.UstawPolaczenieSQL(connString);
                if (DBConnect.IsPSQL)
                {
                    // Npgsql path: each parameter name is lowercased before use, so @NrPaczki is
                    // sent as @nrpaczki.
                    var command = (conn as NpgsqlConnection).CreateCommand();
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "CDN.ESKLEP_EksportXML";
                    NpgsqlParameter prm1 = command.CreateParameter();
                    prm1.ParameterName = "@ID".ToLower();
                    prm1.DbType = DbType.Int32;
                    prm1.Value = agencyID;
                    command.Parameters.Add(prm1);

                    NpgsqlParameter prm2 = command.CreateParameter();
                    prm2.ParameterName = "@Opcje".ToLower();
                    prm2.DbType = DbType.Int32;
                    prm2.Value = optionMask;
                    command.Parameters.Add(prm2);

                    NpgsqlParameter prm3 = command.CreateParameter();
                    prm3.ParameterName = "@UniId".ToLower();
                    prm3.DbType = DbType.String;
                    // UniId is this instance's Guid, identical for every export made through the
                    // object, so all packages of one CreateSendXml run carry one id.
                    prm3.Value = GetGuid.ToString();
                    command.Parameters.Add(prm3);

                    NpgsqlParameter prm4 = command.CreateParameter();
                    prm4.ParameterName = "@NrPaczki".ToLower();
                    prm4.DbType = DbType.Int32;
                    // The package number is fixed at 0 here, whereas CreateSendXml requests
                    // packages 1 and 2 through CreateXmlToFileStream.
                    prm4.Value = 0;
                    command.Parameters.Add(prm4);

                    conn.Open();
                    NpgsqlDataReader reader = command.ExecuteReader();
                    xmlStream = new MemoryStream();
                    // Each row's first column is UTF-8 encoded and appended, so the result is the
                    // concatenation of all rows; zero rows yield an empty array.
                    while (reader.Read())
                    {
                        bufferData = Encoding.UTF8.GetBytes(reader[0].ToString());
                        xmlStream.Write(bufferData, 0, bufferData.Length);
                    }
                    reader.Close();
                    // Rewinds and copies the whole stream into an exactly sized array; one Read
                    // call suffices because a MemoryStream returns all requested bytes that it
                    // holds.
                    xmlStream.Position = 0;
                    bufferResult = new byte[xmlStream.Length];
                    xmlStream.Read(bufferResult, 0, (int)xmlStream.Length);
                    return bufferResult;
                }
                else
                {
                    SqlXmlCommand cmd;
                    // SQL Server path: SQLXML runs the procedure through the OLE DB string built
                    // by ConnectionString, with four positional ? markers, and streams the XML
                    // result straight into the memory stream.
                    cmd = new SqlXmlCommand(connStringOLEDB);
                    cmd.CommandType = SqlXmlCommandType.Sql;
                    cmd.CommandText = "EXEC CDN.ESKLEP_EksportXML ?,?,?,?";
                    SqlXmlParameter param1 = cmd.CreateParameter();
                    param1.Name = "@ID";
                    param1.Value = agencyID;

                    SqlXmlParameter param2 = cmd.CreateParameter();
                    param2.Name = "@Opcje";
                    param2.Value = optionMask;

                    xmlStream = new MemoryStream();

                    SqlXmlParameter param3 = cmd.CreateParameter();
                    param3.Name = "@UniId";
                    param3.Value = GetGuid.ToString();

                    SqlXmlParameter param4 = cmd.CreateParameter();
                    param4.Name = "@NrPaczki";
                    param4.Value = 0;

                    // The result is then rewound and copied into the array exactly as in the
                    // PostgreSQL branch.
                    cmd.ExecuteToStream(xmlStream);

                    xmlStream.Position = 0;
                    bufferResult = new byte[xmlStream.Length];
                    xmlStream.Read(bufferResult, 0, (int) xmlStream.Length);
                    return bufferResult;
                }
            } catch (SqlXmlException ex) {
                // Every failure leaves as a plain Exception whose message embeds the original
                // message, so callers can tell cases apart only by message text.
                throw new Exception(string.Format("Wystąpił błąd:[{0}]", ex.Message));
            } catch (OutOfMemoryException ex) {
                // The size in the message is twice the stream length in KB, e.g. a 3,145,728-byte
                // stream reports 3,145,728 * 2 / 1024 = 6144 KB.
                throw new Exception("Zabrakło wolnej pamięci podczas tworzenia struktury XML do wysłania." +
                    "Nie znaleziono ciągłego wolnego bloku pamięci o rozmiarze " + ((int)(xmlStream.Length * 2 / 1024)).ToString() + " KB." +
                    ex.Message);                
            } catch (Exception ex) {
                throw new Exception("Wystąpił nieoczekiwany błąd podczas tworzenia danych do wysłania XML:" + ex.Message);
            } finally {
                // Disposing here also discards the stream on the success path, which is why the
                // bytes were copied into bufferResult before returning.
                if (xmlStream != null)
                    xmlStream.Dispose();
                if (conn != null)
                    conn.Close();
            }
        }
        /// <summary>
        /// Metoda ta tworzy eksport TWR do strumienia
        /// </summary>
        /// <param name="agencyID">Id oddzialu firmy</param>
        /// <param name="optionMask">Opcje eksportu</param>
        /// <param name="twrLastID">TwrGID ostatniego artykulu z poprzedniej porcji</param>
        /// <param name="start">0 - nowa paczka,1 - pierwsza paczka w serii, 2 - dalsza częśc serii</param>
        /// <returns></returns>
        public int CreateTwrXmlToFileStream(int agencyID, int optionMask, FileStream xmlStream, int TwrLastID, int Start)
        {
            // Writes one chunk of product XML into the caller's stream and returns the GIDNumer of
            // the last TWR element in it, or -3 when that id equals TwrLastID, including when the
            // chunk has no TWR element; CreateSendXml loops on this value and passes Start as 1
            // for the first chunk of a run and 0 afterwards.
            IDbConnection conn = null;
            int OldTwrLastID = TwrLastID;
            try
            {
                conn = DBConnect.UstawPolaczenieSQL(connString);
                if(DBConnect.IsPSQL)
                {
                    var command = (conn as NpgsqlConnection).CreateCommand();
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "CDN.ESKLEP_EksportTwrXML";
                    NpgsqlParameter prm1 = command.CreateParameter();
                    prm1.ParameterName = "@ID".ToLower();
                    prm1.DbType = DbType.Int32;
                    prm1.Value = agencyID;
                    command.Parameters.Add(prm1);

                    NpgsqlParameter prm2 = command.CreateParameter();
                    prm2.ParameterName = "@Opcje".ToLower();
                    prm2.DbType = DbType.Int32;
                    prm2.Value = optionMask;
                    command.Parameters.Add(prm2);

                    NpgsqlParameter prm3 = command.CreateParameter();
                    prm3.ParameterName = "@UniId".ToLower();
                    prm3.DbType = DbType.String;
                    prm3.Value = GetGuid.ToString();
                    command.Parameters.Add(prm3);

                    NpgsqlParameter prm4 = command.CreateParameter();
                    // @START carries the Start argument, and @TwrLastID hands the procedure the id
                    // returned by the previous call.
                    prm4.ParameterName = "@START".ToLower();
                    prm4.DbType = DbType.Int32;
                    prm4.Value =  Start;
                    command.Parameters.Add(prm4);

                    NpgsqlParameter prm5 = command.CreateParameter();
                    prm5.ParameterName = "@TwrLastID".ToLower();
                    prm5.DbType = DbType.Int32;
                    prm5.Value = TwrLastID;
                    command.Parameters.Add(prm5);

                    conn.Open();
                    NpgsqlDataReader reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        var bufferData = Encoding.UTF8.GetBytes(reader[0].ToString());
                        xmlStream.Write(bufferData, 0, bufferData.Length);
                    }
                    reader.Close();
                    // Rewinds the caller's FileStream to read back what was just written;
                    // disposing the StreamReader also closes that FileStream, so the caller cannot
                    // write to it afterwards.
                    xmlStream.Position = 0;
                    string xml = "";
                    using (StreamReader sr = new StreamReader(xmlStream))
                    {
                        xml = sr.ReadToEnd();
                    }
                    // Scans the whole chunk and keeps the last match: for a chunk holding TWR
                    // GIDNumer="12" and then GIDNumer="57", TwrLastID ends as 57; only the exact
                    // form with one space and a double-quoted number right after TWR is
                    // recognized.
                    Regex tagName = new Regex(@"\<TWR GIDNumer=""([0-9]+)""");
                    foreach (Match m in tagName.Matches(xml))
                    {
                        TwrLastID = int.Parse(m.Groups[1].Value);
                    }
                    // -3 signals no progress, e.g. the call was made with 57 and the chunk's last
                    // element is also 57, or no element matched at all.
                    if (OldTwrLastID != TwrLastID)
                        return TwrLastID;
                    else
                        return -3;
                }
                else
                {
                    // The SQL Server path mirrors the PostgreSQL one, with five positional
                    // markers, SQLXML streaming the result into the caller's file, and the same
                    // read-back and last-id scan.
                    SqlXmlCommand cmd;
                    cmd = new SqlXmlCommand(connStringOLEDB);
                    cmd.CommandType = SqlXmlCommandType.Sql;
                    cmd.CommandText = "EXEC CDN.ESKLEP_EksportTwrXML ?,?,?,?,?";
                    SqlXmlParameter param1 = cmd.CreateParameter();
                    param1.Name = "@ID";
                    param1.Value = agencyID;

                    SqlXmlParameter param2 = cmd.CreateParameter();
                    param2.Name = "@Opcje";
                    param2.Value = optionMask;

                    SqlXmlParameter param3 = cmd.CreateParameter();
                    param3.Name = "@UniId";
                    param3.Value = GetGuid.ToString();

                    SqlXmlParameter param4 = cmd.CreateParameter();
                    param4.Name = "@START";
                    param4.Value = Start;

                    SqlXmlParameter param5 = cmd.CreateParameter();
                    param5.Name = "@TwrLastID";
                    param5.Value = TwrLastID;

                    cmd.ExecuteToStream(xmlStream);

                    xmlStream.Position = 0;
                    string xml = "";
                    using (StreamReader sr = new StreamReader(xmlStream))
                    {
                        xml = sr.ReadToEnd();
                    }
                    Regex tagName = new Regex(@"\<TWR GIDNumer=""([0-9]+)""");
                    foreach (Match m in tagName.Matches(xml))
                    {
                        TwrLastID = int.Parse(m.Groups[1].Value);
                    }
                    if (OldTwrLastID != TwrLastID)
                        return TwrLastID;
                    else
                        return -3;
                }
            }
            catch (SqlXmlException ex)
            {
                throw new Exception(string.Format("Wystąpił błąd:[{0}]", ex.Message));
            }
            catch (Exception ex)
            {
                throw new Exception("Wystąpił nieoczekiwany błąd podczas tworzenia danych do wysłania XML:" + ex.Message);
            }
            finally
            {
                // The stream belongs to the caller and is not disposed here; only the connection
                // is closed.
                if (conn != null)
                    conn.Close();
            }
        }

        /// <summary>
        /// Metoda ta tworzy część eksportu XML Dalnerix Shop do strumienia
        /// </summary>
        /// <param name="agencyID">Id oddzialu firmy</param>
        /// <param name="optionMask">Opcje eksportu</param>
        /// <param name="xmlStream">Strumien</param>
        /// <param name="nrPaczki">Czesc eksportu</param>
        public void CreateXmlToFileStream(int agencyID, int optionMask, FileStream xmlStream, int nrPaczki)
        {
            // Streams one numbered package of the main export into the caller's stream without
            // rewinding or reading it back, so the stream is left positioned at its end;
            // CreateSendXml passes 1 for the first package and 2 for the one after the product
            // chunks.
            IDbConnection conn = null;

            try {
                conn = DBConnect.UstawPolaczenieSQL(connString);
                if (DBConnect.IsPSQL)
                {
                    var command = (conn as NpgsqlConnection).CreateCommand();
                    command.CommandType = CommandType.StoredProcedure;
                    command.CommandText = "CDN.ESKLEP_EksportXML";
                    NpgsqlParameter prm1 = command.CreateParameter();
                    prm1.ParameterName = "@ID".ToLower();
                    prm1.DbType = DbType.Int32;
                    prm1.Value = agencyID;
                    command.Parameters.Add(prm1);

                    NpgsqlParameter prm2 = command.CreateParameter();
                    prm2.ParameterName = "@Opcje".ToLower();
                    prm2.DbType = DbType.Int32;
                    prm2.Value = optionMask;
                    command.Parameters.Add(prm2);

                    NpgsqlParameter prm3 = command.CreateParameter();
                    prm3.ParameterName = "@UniId".ToLower();
                    prm3.DbType = DbType.String;
                    prm3.Value = GetGuid.ToString();
                    command.Parameters.Add(prm3);

                    NpgsqlParameter prm4 = command.CreateParameter();
                    prm4.ParameterName = "@NrPaczki".ToLower();
                    prm4.DbType = DbType.Int32;
                    prm4.Value = nrPaczki;
                    command.Parameters.Add(prm4);

                    conn.Open();
                    NpgsqlDataReader reader = command.ExecuteReader();
                    while (reader.Read())
                    {
                        var bufferData = Encoding.UTF8.GetBytes(reader[0].ToString());
                        xmlStream.Write(bufferData, 0, bufferData.Length);
                    }
                    reader.Close();
                }
                else
                {
                    SqlXmlCommand cmd;
                    cmd = new SqlXmlCommand(connStringOLEDB);
                    cmd.CommandType = SqlXmlCommandType.Sql;
                    // Only this SQL Server call sets READ UNCOMMITTED for the batch, so the
                    // package is read without waiting on locks held by other transactions and may
                    // include rows not yet committed.
                    cmd.CommandText = "SET TRANSACTION ISOLATION LEVEL READ UNCOMMITTED;EXEC CDN.ESKLEP_EksportXML ?,?,?,?";
                    SqlXmlParameter param1 = cmd.CreateParameter();
                    param1.Name = "@ID";
                    param1.Value = agencyID;

                    SqlXmlParameter param2 = cmd.CreateParameter();
                    param2.Name = "@Opcje";
                    param2.Value = optionMask;

                    SqlXmlParameter param3 = cmd.CreateParameter();
                    param3.Name = "@UniId";
                    param3.Value = GetGuid.ToString();

                    SqlXmlParameter param4 = cmd.CreateParameter();
                    param4.Name = "@NrPaczki";
                    param4.Value = nrPaczki;

                    cmd.ExecuteToStream(xmlStream);
                }
            } catch (SqlXmlException ex) {
                throw new Exception(string.Format("Wystąpił błąd:[{0}]", ex.Message));
            } catch (Exception ex) {
                throw new Exception("Wystąpił nieoczekiwany błąd podczas tworzenia danych do wysłania XML:" + ex.Message);
            } finally {
                if (conn != null)
                    conn.Close();
            }
        }

        /// <summary>
        /// Metoda ta tworzy eksport pełny (standalone)  XML Dalnerix Shop 
        /// </summary>
        /// <param name="filename">Ścieżka pliku do zapisu</param>
        /// <param name="agencyID">Id oddzialu firmy</param>
        /// <param name="optionMask">Opcje eksportu</param>
        public void CreateXmlToFile(string filename, int agencyID, int optionMask) {
            // The whole export is built in memory first, so a failed export leaves an existing
            // file untouched and the file is overwritten only after success.
            byte[] data = CreateXmlToMemory(agencyID, optionMask);
            File.WriteAllBytes(filename, data);
        }

        /// <summary>
        /// Metoda ta tworzy eksport pełny oraz seryjny (przyrostowy) XML i wysyła go do internetowego sklepu firmy Dalnerix.
        /// </summary>
        /// <param name="_eShopId">EShopGID</param>
        /// <param name="_eShopHash">hash sesji</param>
        /// <param name="hostname">nazwa hosta</param>
        /// <param name="agencyID">Id oddzialu firmy</param>
        /// <param name="optionMask">Opcje eksportu</param>
        public void CreateSendXml(int _eShopId, string _eShopHash, string hostname, int agencyID, int optionMask)
        {
            // With NoChunk and LastChunkSend both false, every SendOrWait in this run pauses after
            // a successful send; SendingCompleteMsg resets both flags at the end.
            this.NoChunk = false;
            LastChunkSend = false;

            bool FullForce = false;
            int LastTwrId = -1;
            // FullForce records bit 0x0002 of the caller's mask before the mask is replaced:
            // (optionMask & 2) / 2 is 0 or 1, e.g. 1306 & 2 = 2 gives true, while 1304 gives
            // false.
            if ((optionMask & 0x0002) / 2 == 0)
                FullForce = false;
            else
                FullForce = true;
            // i is 0 only on the first pass; it becomes 1 once package 1 is sent and then stays 1,
            // which switches later passes to the series mask. yes is the Start value for product
            // chunks: 1 for the first chunk of the run, then 0.
            int i = 0;
            int yes = 1;
            do
            {
                // Temporary names use the whole seconds elapsed since the fixed base in beforeDT;
                // DateTime subtraction ignores DateTimeKind, so local time is measured against
                // that base, and a name may repeat within one second while each file is deleted
                // right after use.
                DateTime beforeDT = new DateTime(1990, 01, 01, 00, 00, 00, 00, DateTimeKind.Utc);
                TimeSpan ts = DateTime.Now.ToLocalTime() - beforeDT;
                string tempFile = Path.GetTempPath() + "esklep_exp_" + Math.Floor(ts.TotalSeconds) + ".xml";
                // Passes after the first replace the caller's mask with 64 + 8 + 16 = 88, or 90
                // when FullForce is set.
                if (i == 1)
                {
                    // dla serii
                    optionMask = (int)(64 + 8 + 16);
                    if (FullForce)
                    {
                        optionMask += (int)2;
                    }
                }
                // Package 1 is built and sent only on the first pass.
                if (i == 0)
                {
                    try
                    {
                        // tworzenie pliku XML
                        using (FileStream xmlStream = new FileStream(tempFile, FileMode.Create))
                        {
                            this.CreateXmlToFileStream(agencyID, optionMask, xmlStream, 1);
                        }
                    }
                    catch (FileNotFoundException)
                    {
                        // FileNotFoundException is caught before the general handler, since it
                        // also derives from Exception, and is reported with the SQLXML install
                        // message.
                        throw new Exception("Funkcja nie może być uruchomiona, ponieważ na komputerze nie jest zainstalowany niezbędny komponent. Przed jej uruchomieniem proszę zainstalować Microsoft SQLXML 3.0.");
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Błąd podczas tworzenia pliku XML:" + ex.Message);
                    }
                    // wysłanie standardowych danych (bez technologii i towarów, które wysyłane są porcjami)
                    using (FileStream xmlStream = File.Open(tempFile, FileMode.Open))
                    {
                        // The temp file is reopened for reading, so SendOrWait starts at position
                        // 0 and can rewind it on retries.
                        this.SendOrWait(xmlStream, _eShopId, _eShopHash, hostname);
                    }
                    // usunięcie pliku tymczasowego
                    File.Delete(tempFile);
                    i++;
                }
                // przygotowanie towarów
                switch (optionMask)
                {
                    // Only the mask of the first pass can match: 80 or 82 skip the product chunks,
                    // while 88 and 90 used on later passes fall to the default, so later passes
                    // always run the product loop.
                    case 80: // dla paczki only seria, pomin twry
                    case 82:
                        break;
                    default:
                        // Product loop trace: starting at -1 the call returns 57 and the chunk is
                        // sent, the next call gets 57 and returns 103 and is sent, then a call
                        // returns -3, that chunk is not sent, and -3 ends the loop because it is
                        // not above -2.
                        do
                        {
                            ts = DateTime.Now.ToLocalTime() - beforeDT;
                            tempFile = Path.GetTempPath() + "esklep_exp_" + Math.Floor(ts.TotalSeconds) + ".xml";
                            try
                            {
                                // tworzenie pliku XML
                                using (FileStream xmlStream = new FileStream(tempFile, FileMode.Create))
                                {
                                    LastTwrId = this.CreateTwrXmlToFileStream(agencyID, optionMask, xmlStream, LastTwrId, yes);
                                }
                            }
                            catch (FileNotFoundException)
                            {
                                throw new Exception("Funkcja nie może być uruchomiona, ponieważ na komputerze nie jest zainstalowany niezbędny komponent. Przed jej uruchomieniem proszę zainstalować Microsoft SQLXML 3.0.");
                            }
                            catch (Exception ex)
                            {
                                throw new Exception("Błąd podczas tworzenia pliku XML:" + ex.Message);
                            }
                            // wysyłanie pliku temp
                            if (LastTwrId != -3)
                            {
                                // wysłanie danych
                                using (FileStream xmlStream = File.Open(tempFile, FileMode.Open))
                                {
                                    this.SendOrWait(xmlStream, _eShopId, _eShopHash, hostname);
                                }
                            }
                            // usunięcie pliku tymczasowego
                            File.Delete(tempFile);
                            yes = 0; //wszystkie dalsze maja byc pakietami serii
                        }
                        while (LastTwrId > -2);
                        break;
                }
                // wysłanie seryjnych danych
                if (i > 0 && optionMask != 1306)
                {
                    try
                    {
                        // tworzenie kolejnego pliku XML
                        using (FileStream xmlStream = new FileStream(tempFile, FileMode.Create))
                        {
                            this.CreateXmlToFileStream(agencyID, optionMask, xmlStream, 2);
                        }
                    }
                    catch (FileNotFoundException)
                    {
                        throw new Exception("Funkcja nie może być uruchomiona, ponieważ na komputerze nie jest zainstalowany niezbędny komponent. Przed jej uruchomieniem proszę zainstalować Microsoft SQLXML 3.0.");
                    }
                    catch (Exception ex)
                    {
                        throw new Exception("Błąd podczas tworzenia pliku XML:" + ex.Message);
                    }
                    using (FileStream xmlStream = File.Open(tempFile, FileMode.Open))
                    {
                        // Packages of 460 bytes or fewer are not sent.
                        if (xmlStream.Length > 460)
                            this.SendOrWait(xmlStream, _eShopId, _eShopHash, hostname);
                    }
                    // usunięcie pliku tymczasowego
                    File.Delete(tempFile);
                }
            }
            while (BinaryDataChunk(agencyID));
            // LastChunkSend true makes SendingCompleteMsg send the final export.
            LastChunkSend = true;
            this.SendingCompleteMsg(agencyID, optionMask, _eShopId, _eShopHash, hostname);
        }

        /// <summary>
        /// Ustawienie połączenia do Bazy danych
        /// </summary>
        /// <param name="connectionString">Connection string lub nazwa Skału Dns</param>
        public void ConnectionString(string connectionString)
        {
            // A generic builder parses the input, so key lookups ignore case; missing keys leave
            // the out values null.
            DbConnectionStringBuilder _connStringOLEDB = new DbConnectionStringBuilder { ConnectionString = connectionString };
            // The raw string is kept for DBConnect, which creates the connection for every export
            // and for BinaryDataChunk.
            this.connString = connectionString;

            bool UseWindowsAuthentication = false;
            SqlConnectionStringBuilder _connStringADO = new SqlConnectionStringBuilder();
            DbConnectionStringBuilder _builder = new DbConnectionStringBuilder();

            object _serwer = "";
            object _baza = "";
            object _login = "";
            object _password = "";
            _connStringOLEDB.TryGetValue("Server", out _serwer);
            _connStringOLEDB.TryGetValue("Database", out _baza);
            _connStringOLEDB.TryGetValue("UID", out _login);
            _connStringOLEDB.TryGetValue("PWD", out _password);
            object tmp;
            // Windows authentication is chosen only for the exact value Yes; yes, true or SSPI
            // leave the UID and PWD values in use.
            if (_connStringOLEDB.TryGetValue("trusted_connection", out tmp))
                UseWindowsAuthentication = "Yes".Equals(tmp.ToString());

            // The ADO string is used only by the SqlConnection in BinaryDataChunk.
            _connStringADO["Data Source"] = _serwer;
            _connStringADO["Initial Catalog"] = _baza;
            if (!UseWindowsAuthentication)
            {
                _connStringADO["User ID"] = _login;
                _connStringADO["Password"] = _password;
            }
            else
            {
                _connStringADO["Integrated Security"] = "SSPI";
            }

            // The OLE DB string with the SQLOLEDB provider feeds the SQLXML commands; both
            // builders receive the same server, database and credentials.
            _builder["Provider"] = "SQLOLEDB";
            _builder["Data Source"] = _serwer;
            _builder["Initial Catalog"] = _baza;
            if (!UseWindowsAuthentication)
            {
                _builder["User ID"] = _login;
                _builder["Password"] = _password;
            }
            else
            {
                _builder["Integrated Security"] = "SSPI";
            }

            // Both derived strings are overwritten on every call, so later exports use the strings
            // set last.
            connStringADO = _connStringADO.ConnectionString;
            connStringOLEDB = _builder.ConnectionString;
        }
        
        /// <summary>
        /// Ustawienie shopId i hash
        /// </summary>
        /// <param name="acronym">Akronim firmy</param>
        /// <param name="pin">Pin</param>
        /// <param name="shopName">Nazwa sklepu</param>
        /// <param name="shopId">Id sklepu (-1 jeżeli nie ustawiono, nadanie Id)</param>
        /// <param name="hash">Hasło</param>
        /// <param name="hostname">Nazwa hosta</param>
        /// <returns></returns>
        public int SetHash(string acronym, string pin, string shopName, int shopId, string hash, string hostname)
        {
            try
            {
                // Uses shopId when it is positive and 1 otherwise, e.g. -1 for a shop not yet
                // registered; the id returned by the service is stored in ShopId and returned.
                FenlaVexClient.DALNERIXShopSrv.DalnerixShopSrvClient data = new FenlaVexClient.DALNERIXShopSrv.DalnerixShopSrvClient(GetUrl(hostname), (shopId > 0 ? shopId : 1), hash);
                this.ShopId = data.SetHash(acronym, pin, shopName, hash);
            }
            catch (Exception)
            {
                // Rethrows unchanged, keeping the original stack trace; ShopId then keeps its
                // previous value.
                throw;
            }
            return this.ShopId;
        }

        /// <summary>
        /// Only affects addresses that GetUrl builds for its one recognized host name, on the next
        /// send or receive.
        /// </summary>
        public void SetSSL(bool enable)
        {
            this.UseSSL = enable;
        }
        
        /// <summary>
        /// Tworzenie url serwera
        /// </summary>
        /// <param name="hostname">Nazwa hosta</param>
        /// <returns></returns>
        private string GetUrl(string hostname)
        {
            // A null or empty host fails before any service client is created.
            if (string.IsNullOrEmpty(hostname))
                throw new ArgumentException("Parameter cannot be null or have zero length", "hostname");
            // Only this exact, case-sensitive host name is expanded into an address made of the
            // scheme chosen by UseSSL, the host and the shopsrv path; any other value is returned
            // unchanged and must already be a full service address.
            if (hostname.Equals("eshop-service.example"))
            {
                return string.Format("{0}{1}/shopsrv/", (UseSSL ? "https://" : "http://"), hostname);
            }
            return hostname;
        }
        /// <summary>
        /// Metoda próbuje wejść do eksportu danych binarnych
        /// </summary>
        /// <param name="agencyID">Id oddzialu firmy</param>
        /// <returns>true - znaleziono przetworzone dane binarne do wysłania</returns>
        private bool BinaryDataChunk(int agencyID)
        {
            // Asks the export procedure for the next binary data block with TypExp 0 and DABID
            // starting at -1, and returns true when the procedure sets DABID to a non-zero value;
            // CreateSendXml repeats its whole pass while this is true. Only SqlException is
            // retried, and any other exception leaves the method at once.
            string sw = string.Empty;
            int delay = 15000;
            int cap = 8 * delay;
            bool retVal = false;
            int timeout = 90000;
            int sumDelay = 0;
            bool done = false;
            SqlConnection connection = null;
            IDbConnection conn = null;
            while (!done)
            {
                try
                {
                    conn = DBConnect.UstawPolaczenieSQL(connString);
                    if (DBConnect.IsPSQL)
                    {
                        // The PostgreSQL call also declares an XML output parameter, XMLRes, whose
                        // value is never read; only DABID decides the result.
                        var cmd = (conn as NpgsqlConnection).CreateCommand() as NpgsqlCommand;
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.CommandText = "CDN.ESKLEP_EksportDaneBinarne";
                        NpgsqlParameter p0 = cmd.CreateParameter();
                        p0.ParameterName = "@ID".ToLower();
                        p0.DbType = DbType.Int32;
                        p0.Value = agencyID;
                        cmd.Parameters.Add(p0);
                        NpgsqlParameter p1 = cmd.CreateParameter();
                        p1.ParameterName = "@TypExp".ToLower();
                        p1.DbType = DbType.Int32;
                        p1.Value = 0;
                        cmd.Parameters.Add(p1);
                        NpgsqlParameter p2 = cmd.CreateParameter();
                        p2.ParameterName = "@DABID".ToLower();
                        p2.Direction = ParameterDirection.InputOutput;
                        p2.DbType = DbType.Int32;
                        p2.Value = -1;
                        cmd.Parameters.Add(p2);
                        NpgsqlParameter p3 = cmd.CreateParameter();
                        p3.ParameterName = "@XMLRes".ToLower();
                        p3.Direction = ParameterDirection.Output;
                        p3.DbType = DbType.Xml;
                        p3.Value = 0;
                        cmd.Parameters.Add(p3);

                        conn.Open();
                        cmd.ExecuteNonQuery();
                        retVal = (Convert.ToInt32(p2.Value) == 0 ? false : true);
                    }
                    else
                    {
                        // The SQL Server call uses a plain ADO SqlConnection on connStringADO
                        // rather than SQLXML.
                        connection = new SqlConnection(connStringADO);
                        connection.Open();
                        SqlCommand cmd = new SqlCommand("CDN.ESKLEP_EksportDaneBinarne", connection);
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.Parameters.Add("@ID", SqlDbType.Int).Value = agencyID;
                        cmd.Parameters.Add("@TypExp", SqlDbType.Int).Value = 0;
                        SqlParameter dabIdParam = cmd.Parameters.Add("@DABID", SqlDbType.Int);
                        dabIdParam.Direction = ParameterDirection.InputOutput;
                        dabIdParam.Value = -1;
                        cmd.ExecuteNonQuery();
                        retVal = (Convert.ToInt32(dabIdParam.Value) == 0 ? false : true);
                    }
                    done = true;
                    return retVal;
                }
                catch (SqlException ex)
                {
                    // The message is collected in sw so the final timeout error lists every failed
                    // attempt.
                    done = false;
                    sw = sw + "Błąd SQL:" + ex.Message;
                }
                finally
                {
                    // Both connections are closed after every attempt, success or failure, so each
                    // retry opens fresh ones.
                    if (connection != null) connection.Close();
                    if (conn != null) conn.Close();
                }
                // Each failure adds the delay to sumDelay twice: from 15000 ms, the first failure
                // brings sumDelay to 30000 and delay to 30000, and the second sleeps 30000 ms and
                // brings sumDelay to 90000, reaching the timeout, so the method throws; the 120000
                // ms cap is never reached.
                sumDelay += delay;
                if (done)
                    break;
                Thread.Sleep(delay);
                sumDelay += delay;
                delay *= 2;
                if (delay > cap) delay = cap;
                if (sumDelay >= timeout)
                    throw new Exception("Został przekroczony czas na kolejne próby połączenia z serwerem SQL.\n" + sw);
            }
            throw new Exception("Został przekroczony czas na kolejne próby połączenia z serwerem SQL.\n" + sw);
        }
        /// <summary>
        /// Próba wysłania danych w tablicy
        /// </summary>
        /// <param name="data">tablica bajtów</param>
        /// <param name="_eShopId">EShopGID</param>
        /// <param name="_eShopHash">hash sesji</param>
        /// <param name="hostname">nazwa hosta</param>
        private void SendOrWait(byte[] data, int _eShopId, string _eShopHash, string hostname) {
            try {
                // Sends the array with a fresh client per attempt; SOAP faults, timeouts and
                // WebExceptions are retried, and any other exception becomes an error at once,
                // with the failing XML fragment appended when the message reports a parsing
                // position.
                string sw = string.Empty;
                int delay = 5000;
                int cap = 8 * delay;
                int timeout = 90000;
                int sumDelay = 0;
                bool done = false;
                while (!done) {
                    FenlaVexClient.DALNERIXShopSrv.DalnerixShopSrvClient xlt = new FenlaVexClient.DALNERIXShopSrv.DalnerixShopSrvClient(GetUrl(hostname), _eShopId, _eShopHash);
                    try {
                        // done is set before the call so a successful SendData ends the loop; each
                        // retried catch sets it back to false.
                        done = true;
                        xlt.SendData(data, Encoding.UTF8);
                    } catch (System.Web.Services.Protocols.SoapException ex) {
                        sw = sw + ex.Message + "\n";
                        done = false;
                    } catch (TimeoutException ex) {
                        sw = sw + ex.Message + "\n";
                        done = false;
                    } catch (System.Net.WebException ex) {
                        sw = sw + ex.Message + "\n";
                        done = false;
                    } catch (Exception ex) {
                        string parse = "XML parsing: line";
                        int line = 0;
                        int character = 0;
                        int tmpind = 0;
                        if (ex.Message.Contains(parse)) {
                            string strLine;
                            int multiplyMargins;
                            try {
                                tmpind = ex.Message.IndexOf(parse) + parse.Length;
                                string character1 = ", character";
                                int tmpind2 = ex.Message.IndexOf(character1);
                                line = int.Parse(ex.Message.Substring(tmpind, tmpind2 - tmpind));
                                try {
                                    character = int.Parse(ex.Message.Substring(tmpind2 + character1.Length, ex.Message.IndexOf(",", tmpind2 + character1.Length) - (tmpind2 + character1.Length)));
                                } catch {
                                    throw new Exception("Wystąpił nieoczekiwany błąd podczas wysyłania danych-2:" + ex.Message);
                                }
                            } catch (Exception sim) {
                                throw new Exception("Wystąpił nieoczekiwany błąd podczas wysyłania danych-1:" + sim.Message);
                            }
                            try {
                                // GetLine numbers lines from 1 and returns null past the end. The
                                // data is decoded as UTF-8, as it is sent.
                                strLine = GetLine(Encoding.UTF8.GetString(data), line);
                            } catch {
                                throw new Exception("Wystąpił nieoczekiwany błąd podczas wysyłania danych-OOM:" + ex.Message);
                            }
                            multiplyMargins = 1;
                            // Walks back from the reported column to the nearest <: with character
                            // 17 it checks index 16, then 15 and so on down to 0; the appended
                            // fragment starts at that <, or at the line start when none is found.
                            while (strLine[character - multiplyMargins] != '<') {
                                multiplyMargins++;
                                if (multiplyMargins > character)
                                    break;
                            }
                            if ((character - multiplyMargins) <= 0) { character = multiplyMargins; }
                            throw new Exception("Wystąpił nieoczekiwany błąd podczas wysyłania danych:" + ex.Message + strLine.Substring(character - multiplyMargins));
                        } else {
                            throw new Exception("Wystąpił nieoczekiwany błąd podczas wysyłania danych:" + ex.Message);
                        }
                    }
                    // From 5000 ms with a 40000 ms cap, sumDelay after successive failures is
                    // 10000, 30000, 70000 and then 150000, so the fourth failure ends in the
                    // timeout error after four attempts.
                    sumDelay += delay;
                    if (done)
                        break;
                    Thread.Sleep(delay);
                    sumDelay += delay;
                    delay *= 2;
                    if (delay > cap) delay = cap;
                    if (sumDelay >= timeout)
                        throw new Exception("Został przekroczony czas na kolejne próby wysłania.\n" + sw);
                }

                // Inside CreateSendXml both flags are false, so a pause of the current delay
                // follows each successful send, e.g. 5000 ms when the first attempt succeeds;
                // standalone and final sends skip it.
                if (!this.NoChunk && !LastChunkSend)
                    Thread.Sleep(delay);
            } catch (FileNotFoundException) {
                // Reached only by a FileNotFoundException from outside the inner try, such as
                // while constructing the client; one thrown by SendData is handled by the general
                // catch above.
                throw new Exception("Funkcja nie może być uruchomiona, ponieważ na komputerze nie jest zainstalowany niezbędny komponent. Przed jej uruchomieniem proszę zainstalować Web Services Enhancements 3.0 runtime.");
            }
        }
        /// <summary>
        /// Metoda próbuje wysłać pakiet danych
        /// </summary>
        /// <param name="xmlStream">Strumień pliku tymczasowego, zawierającego dane do wysłania w pakiecie</param>
        /// <param name="_eShopId">EShopGID</param>
        /// <param name="_eShopHash">hash sesji</param>
        /// <param name="hostname">nazwa hosta</param>
        private void SendOrWait(FileStream xmlStream, int _eShopId, string _eShopHash, string hostname) {
            // Same retry and error handling as the array overload, but starting at 1000 ms with a
            // 40000 ms cap and rewinding the stream before each retry.
            try {
                string sw = string.Empty;
                int delay = 1000;
                int cap = 40 * delay;
                int timeout = 90000;
                int sumDelay = 0;
                bool done = false;
                while (!done) {
                    FenlaVexClient.DALNERIXShopSrv.DalnerixShopSrvClient xlt = new FenlaVexClient.DALNERIXShopSrv.DalnerixShopSrvClient(GetUrl(hostname), _eShopId, _eShopHash);
                    try {
                        done = true;
                        xlt.SendData(xmlStream, Encoding.UTF8);
                    } catch (System.Web.Services.Protocols.SoapException ex) {
                        sw = sw + ex.Message + "\n";
                        done = false;
                        xmlStream.Position = 0;
                    } catch (TimeoutException ex) {
                        sw = sw + ex.Message + "\n";
                        done = false;
                        xmlStream.Position = 0;
                    } catch (System.Net.WebException ex) {
                        sw = sw + ex.Message + "\n";
                        done = false;
                        // Every retried failure rewinds the stream, so the retry sends the
                        // whole package again.
                        xmlStream.Position = 0;
                    } catch (Exception ex) {
                        string parse = "XML parsing: line";
                        // Line and column start at 1 here, and a parsed column of 0 or less is
                        // raised to 1, so the backward scan never starts below index 0.
                        int line = 1;
                        int character = 1;
                        int tmpind = 0;
                        if (ex.Message.Contains(parse)) {
                            string strLine;
                            int multiplyMargins;
                            try {
                                tmpind = ex.Message.IndexOf(parse) + parse.Length;
                                string character1 = ", character";
                                int tmpind2 = ex.Message.IndexOf(character1);
                                line = int.Parse(ex.Message.Substring(tmpind, tmpind2 - tmpind));
                                try {
                                    character = int.Parse(ex.Message.Substring(tmpind2 + character1.Length, ex.Message.IndexOf(",", tmpind2 + character1.Length) - (tmpind2 + character1.Length)));
                                    if (character <= 0)
                                        character = 1;
                                } catch {
                                    throw new Exception("Wystąpił nieoczekiwany błąd podczas wysyłania danych-2:" + ex.Message);
                                }
                            } catch (Exception sim) {
                                throw new Exception("Wystąpił nieoczekiwany błąd podczas wysyłania danych-1:" + sim.Message);
                            }
                            try {
                                string dump;
                                try {
                                    // The stream is rewound and read in full as text to find the
                                    // reported line; disposing the reader closes the stream, which
                                    // is not used again because an exception follows on every
                                    // path.
                                    using (StreamReader sr = new StreamReader(xmlStream)) {
                                        xmlStream.Seek(0, SeekOrigin.Begin);
                                        dump = sr.ReadToEnd();
                                    }
                                } catch (OutOfMemoryException) {
                                    // This exception is itself caught by the enclosing catch, so
                                    // any failure here, running out of memory included, surfaces
                                    // with the OOM-suffixed message.
                                    throw new Exception("Wystąpił nieoczekiwany błąd podczas wysyłania danych-3:" + ex.Message);
                                }

                                strLine = GetLine(dump, line);
                            } catch {
                                throw new Exception("Wystąpił nieoczekiwany błąd podczas wysyłania danych-OOM:" + ex.Message);
                            }
                            multiplyMargins = 1;
                            while (strLine[character - multiplyMargins] != '<') {
                                multiplyMargins++;
                                if (multiplyMargins > character)
                                    break;
                            }
                            if ((character - multiplyMargins) <= 0) { character = multiplyMargins; }
                            throw new Exception("Wystąpił nieoczekiwany błąd podczas wysyłania danych-4:" + ex.Message + strLine.Substring(character - multiplyMargins));
                        } else {
                            throw new Exception("Wystąpił nieoczekiwany błąd podczas wysyłania danych-5:" + ex.Message);
                        }
                    }
                    // From 1000 ms, sumDelay after successive failures is 2000, 6000, 14000,
                    // 30000, 62000 and 126000, sleeping 1, 2, 4, 8, 16 and 32 seconds, so the
                    // sixth failure ends in the timeout error.
                    sumDelay += delay;
                    if (done)
                        break;
                    Thread.Sleep(delay);
                    sumDelay += delay;
                    delay *= 2;
                    if (delay > cap) delay = cap;
                    if (sumDelay >= timeout)
                        throw new Exception("Został przekroczony czas na kolejne próby wysłania.\n" + sw);
                }
                // Paces CreateSendXml's packages: after a first-try success the pause is 1000 ms,
                // after one retry 2000 ms.
                if (!NoChunk && !LastChunkSend)
                    Thread.Sleep(delay);
            } catch (FileNotFoundException) {
                throw new Exception("Funkcja nie może być uruchomiona, ponieważ na komputerze nie jest zainstalowany niezbędny komponent. Przed jej uruchomieniem proszę zainstalować Web Services Enhancements 3.0 runtime.");
            }
        }
        /// <summary>
        /// Pobiera linię wskazaną
        /// </summary>
        /// <param name="text">Tekst</param>
        /// <param name="lineNo">Linia (min. 1)</param>
        /// <returns></returns>
        private string GetLine(string text, int lineNo) {
            if (lineNo <= 0)
                lineNo = 1;
            string[] lines = text.Replace("\r", "").Split('\n');
            return lines.Length < lineNo ? null : lines[lineNo - 1];
        }

        /// <summary>
        /// Runs after CreateSendXml sets LastChunkSend, and whenever NoChunk is true; it sets
        /// NoChunk and clears LastChunkSend before sending, so the final standalone export, built
        /// with mask 0, goes out without the trailing pause and the flags are back as on a new
        /// instance.
        /// </summary>
        private void SendingCompleteMsg(int agencyID, int optionMask, int _eShopId, string _eShopHash, string hostname) {
            if (this.NoChunk || LastChunkSend) {
                this.NoChunk = true;
                LastChunkSend = false;
                byte[] data = CreateXmlToMemory(agencyID, 0);
                this.SendFromMemory(data, _eShopId, _eShopHash, hostname);
            }
        }

        #region Private Members

        /// <summary>
        /// True only between the end of CreateSendXml's loop and SendingCompleteMsg; while it and
        /// NoChunk are both false, each successful send is followed by a pause.
        /// </summary>
        private bool LastChunkSend;
        private int ShopId { get { return _shopId; } set {
            _shopId = value; } }
        private string Hash { get { return _hash; } set { _hash = value; } }
        private bool UseSSL { get { return _useSSL; } set { _useSSL = value; } }
        private string connString = "";
        private string connStringOLEDB;
        private string connStringADO;
        /// <summary>
        /// True outside CreateSendXml; CreateSendXml clears it for the run and SendingCompleteMsg
        /// sets it again.
        /// </summary>
        private bool NoChunk = true;
        /// <summary>
        /// Chooses the back end through IsPSQL and creates the connection from connString for every
        /// export and for BinaryDataChunk.
        /// </summary>
        DBConnector DBConnect = new DBConnector();
        /// <summary>
        /// Stays -1 until SetHash stores the id returned by the service.
        /// </summary>
        private int _shopId = -1;
        private string _hash = string.Empty;
        /// <summary>
        /// SSL is on by default; SetSSL changes it for later calls.
        /// </summary>
        private bool _useSSL = true;
        /// <summary>
        /// Created once per instance, so every export from one object sends the same UniId.
        /// </summary>
        private Guid globalID = Guid.NewGuid();

        private Guid GetGuid
        {
            get
            {
                return globalID;
            }
        }
        #endregion
    }
}
