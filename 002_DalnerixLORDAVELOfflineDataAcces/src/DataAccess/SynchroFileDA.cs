/*
 * Stores and loads one binary synchronization payload per branch and direction in CDN.PicoDaneAS,
 * and runs the SQL-side XML export and import procedures. AddSynchroData inserts a row with a
 * one-byte placeholder and gets a text pointer to it. It then writes the payload in 32768-byte
 * chunks with UPDATETEXT and deletes older rows of the same branch and direction. GetSynchroData
 * looks up that row's pointer and length and reads the payload back with READTEXT in chunks of the
 * same size. GenerateXmlSynchroFile picks an export procedure by branch type and streams the
 * SQLXML result into a file. The import methods pass XML to stored procedures and return an
 * integer taken from an output or return parameter.
 */
using System;
using System.IO;
using System.Xml;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using Microsoft.Data.SqlXml;
using Dalnerix.LORDAVEL.Offline.DataAccess.Common;

namespace Dalnerix.LORDAVEL.Offline.DataAccess.DataAccess
{
    /// <summary>
    /// Has no fields: each method creates and disposes its own DBText, DBSp, SqlXmlCommand or
    /// SqlConnection, so the methods share no state between calls.
    /// </summary>
    public static class SynchroFileDA
    {
        #region SaveFile

        /// <summary>
        /// Returns the id of the new row. For a 70000-byte payload the loop writes 32768 bytes at
        /// offset 0, 32768 at 32768 and 4464 at 65536. An empty array still makes one pass with a
        /// zero-length chunk, and a null array throws at data.Length.
        /// </summary>
        public static int AddSynchroData(int branchId, SynchroFileDirection synchroDirection, byte[] data)
        {
            int id = 0;
            int startIndex = 0;
            // This is the chunk size for each UPDATETEXT call and also the declared size of
            // @Bytes, so it must not be smaller than any chunk the loop builds.
            int maxBuffLength = 32768;

            // dodajemy nowy rekord (w bazie danych bedzie puste Blob Field)
            // zarezerwowany jest 100 bajtów na ustalenie pointera
            using (DBText def = new DBText("INSERT INTO CDN.PicoDaneAS(PcA_PicoID, PcA_Typ, PcA_Data, PcA_Opis, PcA_Dane) VALUES(@BranchId, @SynchroDirection, GetDate(), '', 0x0);" +
                                    "SELECT @Id = SCOPE_IDENTITY();" +
                                    "SELECT @Pointer = TEXTPTR(PcA_Dane) FROM CDN.PicoDaneAS WHERE PcA_ID = @ID")) {

                // The direction is sent as a 16-bit value, so the enum's numeric values must fit
                // in a short.
                def.Parameters.Add(DB.UtworzParametr("@BranchId", DbType.Int32, 4, branchId, "", def.Cmd, DataRowVersion.Current));
                def.Parameters.Add(DB.UtworzParametr("@SynchroDirection", DbType.Int16, 2, (short)synchroDirection, "", def.Cmd, DataRowVersion.Current));

                // parametry wyjsciowe
                IDbDataParameter parId = DB.UtworzParametr("@Id", DbType.Int32, 4, 0, "", def.Cmd, DataRowVersion.Current);
                def.Parameters.Add(parId);
                parId.Direction = ParameterDirection.Output;

                // The three statements run as one batch, so SCOPE_IDENTITY and TEXTPTR refer to
                // the row this call has just inserted.
                IDbDataParameter parPointer = DB.UtworzParametr("@Pointer", DbType.Binary, 100, 0, "", def.Cmd, DataRowVersion.Current);
                def.Parameters.Add(parPointer);
                parPointer.Direction = ParameterDirection.Output;

                def.ExecNonQuery();

                // The new id comes back through the output parameter as an object and is parsed
                // from its string form.
                id = int.Parse(parId.Value.ToString());

                // dodajemy dane do Blob Field

                #region UPDATETEXT
                // definiujemy komende UPDATETEXT w celu ustawienia offsetu w miejscu danych, do których bedzie zapisany ciag bajtów
                def.CmdText = "UPDATETEXT CDN.PicoDaneAS.PcA_Dane @Pointer @Offset @Delete @Bytes";

                // Passes the text pointer captured by the insert batch to UPDATETEXT as an input,
                // so every chunk lands in the blob of the row just created.
                def.Parameters.Add(DB.UtworzParametr("@Pointer", DbType.Binary, 100, parPointer.Value, "", def.Cmd, DataRowVersion.Current));

                IDbDataParameter parOffset = DB.UtworzParametr("@Offset", DbType.Int32, 4, 0, "", def.Cmd, DataRowVersion.Current);
                def.Parameters.Add(parOffset);
                // The first chunk starts at offset 0, where @Delete = 1 replaces the placeholder
                // byte written by the INSERT.
                parOffset.Value = startIndex;

                IDbDataParameter parDelete = DB.UtworzParametr("@Delete", DbType.Int32, 4, 0, "", def.Cmd, DataRowVersion.Current);
                def.Parameters.Add(parDelete);
                parDelete.Value = 1; // istniejace dane w Blob wczesniej zostana usuniete

                // @Bytes is reused for every chunk; only its value changes inside the loop.
                IDbDataParameter parBytes = DB.UtworzParametr("@Bytes", DbType.Binary, maxBuffLength, 0, "", def.Cmd, DataRowVersion.Current);
                def.Parameters.Add(parBytes);

                do
                {
                    // Takes a full chunk while one fits, otherwise the rest: with 70000 bytes, the
                    // third pass has 65536 + 32768 > 70000, so it takes 70000 - 65536 = 4464.
                    int packageLength = startIndex + maxBuffLength <= data.Length ? maxBuffLength : data.Length - startIndex;

                    // odczytujemy te bajty z available bytes, których nie zapisalismy do Image                    
                    byte[] temp = new byte[packageLength];

                    // Copies the chunk into an array of exactly that length, so the last, shorter
                    // chunk sends no padding bytes.
                    Array.Copy(data, startIndex, temp, 0, packageLength);

                    parBytes.Value = temp;
                    // The offset equals the number of bytes already written, so each chunk is
                    // appended directly after the previous one.
                    parOffset.Value = startIndex;

                    def.ExecNonQuery();

                    // kolejne paczki dopisujemy bez usuwania istniejacych danych
                    parDelete.Value = 0;
                    // After this step startIndex is the total number of bytes written; the loop
                    // ends once it reaches data.Length.
                    startIndex += packageLength;

                } while (startIndex < data.Length);
                #endregion

                // dodatkowe sprawdzenie czy tabela nie jest zaśmiecona starszymi niezsynchronizowymi rekordami
                def.CmdText = "DELETE FROM CDN.PicoDaneAS WHERE PcA_Typ=@SynchroDirection AND PcA_PicoID = @BranchID AND PcA_ID < @ID";
                // Removes every row of the same branch and direction with a smaller id than the
                // new one. This keeps older payloads out of the lookup in GetSynchroData.
                def.Parameters.Add(DB.UtworzParametr("@BranchId", DbType.Int32, 4, branchId, "", def.Cmd, DataRowVersion.Current));
                def.Parameters.Add(DB.UtworzParametr("@ID", DbType.Int32, 4, parId.Value, "", def.Cmd, DataRowVersion.Current));
                def.Parameters.Add(DB.UtworzParametr("@SynchroDirection", DbType.Int16, 2, (short)synchroDirection, "", def.Cmd, DataRowVersion.Current));
                def.ExecNonQuery();
            }

            // The id is parsed before the chunk loop, so it is the same value used by the final
            // DELETE.
            return id;
        }
        #endregion

        #region LoadData

        /// <summary>
        /// Returns the stored payload for the branch and direction, or null when the lookup gives
        /// no pointer. Reading uses the same 32768-byte chunking that AddSynchroData uses for
        /// writing.
        /// </summary>
        public static byte[] GetSynchroData(int branchId, SynchroFileDirection synchroDirection)
        {
            int startIndex = 0;
            int maxBuffLength = 32768;
            // Bytes are collected one by one in an ArrayList and converted to a byte array only at
            // the end; the 32768 passed here is just the starting capacity.
            ArrayList al = new ArrayList(maxBuffLength);

            // pobieramy wskaźnik do tekstu, oraz długośc tekstu
            using (DBText def = new DBText("SELECT @Pointer = TEXTPTR(PcA_Dane), @Length = DataLength(PcA_Dane),@Id = PcA_ID " + 
                                    "FROM CDN.PicoDaneAS WHERE PcA_Typ = @SynchroDirection AND PcA_PicoID = @BranchId")) {
                def.Parameters.Add(DB.UtworzParametr("@BranchId", DbType.Int32, 4, branchId, "", def.Cmd, DataRowVersion.Current));
                def.Parameters.Add(DB.UtworzParametr("@SynchroDirection", DbType.Int16, 2, (short)synchroDirection, "", def.Cmd, DataRowVersion.Current));

                IDbDataParameter parPointer = DB.UtworzParametr("@Pointer", DbType.Binary, 100, 0, "", def.Cmd, DataRowVersion.Current);
                def.Parameters.Add(parPointer);
                parPointer.Direction = ParameterDirection.Output;

                IDbDataParameter parLength = DB.UtworzParametr("@Length", DbType.Int32, 4, 0, "", def.Cmd, DataRowVersion.Current);
                def.Parameters.Add(parLength);
                parLength.Direction = ParameterDirection.Output;

                IDbDataParameter parId = DB.UtworzParametr("@Id", DbType.Int32, 4, 0, "", def.Cmd, DataRowVersion.Current);
                def.Parameters.Add(parId);
                parId.Direction = ParameterDirection.Output;

                def.ExecNonQuery();

                // A DBNull pointer returns null, not an empty array, so callers must handle null.
                if (parPointer.Value == DBNull.Value)
                    return null;

                // A NULL DataLength is treated as 0, which makes the loop run once with a
                // zero-length read.
                int length = parLength.Value == DBNull.Value ? 0 : Convert.ToInt32(parLength.Value);

                // odczytujemy dane z Blob Field
                #region Readtext

                // definiujemy komende READTEXT w celu odczytu danych od okreslonego miejsca
                def.CmdText = "READTEXT CDN.PicoDaneAS.PcA_Dane @Pointer @Offset @Size HOLDLOCK";
                // The pointer read by the SELECT is passed back as an input so READTEXT reads the
                // same blob.
                def.Parameters.Add(DB.UtworzParametr("@Pointer", DbType.Binary, 100, parPointer.Value, "", def.Cmd, DataRowVersion.Current));

                IDbDataParameter parOffset = DB.UtworzParametr("@Offset", DbType.Int32, 4, 0, "", def.Cmd, DataRowVersion.Current);
                def.Parameters.Add(parOffset);

                IDbDataParameter parSize = DB.UtworzParametr("@Size", DbType.Int32, 4, 0, "", def.Cmd, DataRowVersion.Current);
                def.Parameters.Add(parSize);

                do
                {
                    // This uses the same rule as AddSynchroData: 70000 bytes are read as 32768,
                    // 32768 and 4464.
                    int packageLength = startIndex + maxBuffLength <= length ? maxBuffLength : length - startIndex;

                    byte[] temp = new byte[packageLength];
                    // @Size and @Offset are the only values that change between READTEXT calls.
                    parSize.Value = packageLength;
                    parOffset.Value = startIndex;
                    // GetBinaryData returns the chunk, which replaces the freshly allocated array;
                    // only its first packageLength bytes are used.
                    temp = def.GetBinaryData();
                    for (int i = 0; i < packageLength; i++)
                        al.Add(temp[i]);

                    startIndex += packageLength;

                } while (startIndex < length);
                #endregion

                // ToArray with typeof(Byte) unboxes the collected objects into a byte array whose
                // length is the total number of bytes read.
                return al.ToArray(typeof(Byte)) as Byte[];
            }
        }

        #endregion

        #region Client Methods
        /// <summary>
        /// Metoda generuje plik xml dla synchronizacji na PICO
        /// </summary>
        /// <param name="branchId">ID synchronizowanego PICO</param>
        /// <param name="branchType">Typ PICO</param>
        /// <param name="optionMask">Maska opcji generowania pliku</param>
        /// <param name="fileName">Na input nazwę generowanego pliku</param>
        public static void GenerateXmlSynchroFile(int branchId, BranchType branchType, int optionMask, string fileName, int logId)
        {
            try
            {
              
                // The SQLXML command uses the OLE DB connection string, not the one the DBText and
                // DBSp wrappers use.
                SqlXmlCommand cmd = new SqlXmlCommand(DB.ConnectionStringOLEDB);

                cmd.CommandType = SqlXmlCommandType.Sql;

                // XL and Altum share the server export with three positional parameters. Their
                // creation order must match the three question marks: id, option mask, log id.
                if (branchType == BranchType.XL || branchType == BranchType.Altum)
                {
                    cmd.CommandText = "EXEC CDN.OFFLXLSrv_EksportXML ?,?,?";
                    SqlXmlParameter parID = cmd.CreateParameter();
                    parID.Name = "@ID";
                    parID.Value = branchId;
                    SqlXmlParameter parOpcje = cmd.CreateParameter();
                    parOpcje.Name = "@Opcje";
                    parOpcje.Value = optionMask;
                    SqlXmlParameter parLOG = cmd.CreateParameter();
                    parLOG.Name = "@LogId";
                    parLOG.Value = logId;

                }
                else if (branchType == BranchType.XLClient)
                {
                    // The client export takes only the log id; branchId and optionMask are not
                    // sent.
                    cmd.CommandText = "EXEC CDN.OFFLXLCli_EksportXML ?";
                    SqlXmlParameter parLOG = cmd.CreateParameter();
                    parLOG.Name = "@LogId";
                    parLOG.Value = logId;
                }
                else if (branchType == BranchType.EShop)
                {
                    // The e-shop export takes the id and the option mask but no log id. Any other
                    // branch type leaves CommandText unset before execution.
                    cmd.CommandText = "EXEC CDN.ESKLEP_EksportXML ?,?";

                    SqlXmlParameter parID = cmd.CreateParameter();
                    parID.Name = "@ID";
                    parID.Value = branchId;

                    SqlXmlParameter parOpcje = cmd.CreateParameter();
                    parOpcje.Name = "@Opcje";
                    parOpcje.Value = optionMask;
                }

                // Creates a missing target directory first, because File.Create does not create
                // directories.
                if (!File.Exists(fileName))
                {
                   
                    FileInfo filepat = new FileInfo(fileName);
                    if (!filepat.Directory.Exists)
                    {                       
                        filepat.Directory.Create();
                    } 
              
                }
               
                // Create truncates an existing file, so no bytes of an older, longer export remain
                // after the new content.
                using (FileStream stream = File.Create(fileName))
                {
                    // The XML result of the procedure is written straight into the file stream,
                    // with no copy in memory here.
                    cmd.ExecuteToStream(stream);
                }

            }
            catch (SqlXmlException ex)
            {
                // After an SQLXML failure, EksportZakonczEtap is called for the branch on a
                // separate SqlClient connection, whatever the branch type.
                SqlConnection sqlcn = null;

                try
                {
                    sqlcn = new SqlConnection(DB.ConnectionString);
                    sqlcn.Open();
                    SqlCommand cmd = new SqlCommand("EXEC CDN.OFFLXLSrv_EksportZakonczEtap @BranchId", sqlcn);
                    cmd.Parameters.AddWithValue("@BranchId", branchId);
                    cmd.ExecuteNonQuery();
                }
                catch (Exception ex2)
                {
                    // If that follow-up call also fails, both messages are combined into one new
                    // exception, numbered 1 and 2.
                    throw new Exception("1." + ex.Message + "\n2." + ex2.Message);
                }
                finally
                {
                    // The null-conditional calls cover the case where constructing the connection
                    // failed before sqlcn was assigned.
                    sqlcn?.Close();
                    sqlcn?.Dispose();
                }


                // When the follow-up call succeeds, the original SqlXmlException is rethrown to
                // the caller.
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }
        /// <summary>
        /// Calls the full overload with log id 0.
        /// </summary>
        public static int SQLImportXmlSrv(int branchId, string xmlData)
        {
            return SQLImportXmlSrv(branchId, xmlData, 0);
        }
        public static int SQLImportXmlSrv(int branchId, string xmlData, int logId)
        {

            using (DBSp SQL_SRV_DA = new DBSp("CDN.OFFLXLSrv_ImportXml"))
            {
                SQL_SRV_DA.Parameters.Add(DB.UtworzParametr("@ID", DbType.Int32, 4, branchId, "", SQL_SRV_DA.Cmd, DataRowVersion.Current));
                // The XML is sent as a typed Xml parameter, so the string must be well-formed XML
                // for the call to succeed.
                SQL_SRV_DA.Parameters.Add(DB.UtworzParametr("@Xml", DbType.Xml, 0, xmlData, "", SQL_SRV_DA.Cmd, DataRowVersion.Current));
                IDbDataParameter parId = DB.UtworzParametr("@LogID", DbType.Int32, 4, 0, "", SQL_SRV_DA.Cmd, DataRowVersion.Current);
                SQL_SRV_DA.Parameters.Add(parId);
                parId.Direction = ParameterDirection.InputOutput;
                parId.Value = logId;
                SQL_SRV_DA.ExecNonQuery();

                return int.Parse(parId.Value.ToString());
            }
        }


        /// <summary>
        /// Metoda wykonuje procedurę importu danych na PICO
        /// </summary>
        /// <param name="xmlData">W input przyjmuje XML'a do zapisu na PICO. W output zwraca wygenerowane przez PICO XML'e.</param>
        public static int SQLImportXmlCli(ref string xmlData)
        {
            using (DBSp SQL_CLI_DA = new DBSp("CDN.OFFLXLCli_ImportXml"))
            {
                // @xml is InputOutput: it carries the package in and is read back after execution,
                // replacing the caller's string.
                IDbDataParameter parPackageXml = DB.UtworzParametr("@xml", DbType.Xml, 0, null, "", SQL_CLI_DA.Cmd, DataRowVersion.Current);
                SQL_CLI_DA.Parameters.Add(parPackageXml);
                parPackageXml.Direction = ParameterDirection.InputOutput;
                parPackageXml.Value = xmlData;

                IDbDataParameter parRes = SQL_CLI_DA.Cmd.CreateParameter();
                // Npgsql fills no ReturnValue parameter: on PostgreSQL the function's OUT column carries it.
                parRes.Direction = DB.IsPSQL ? ParameterDirection.Output : ParameterDirection.ReturnValue;
                SQL_CLI_DA.Parameters.Add(parRes);

                SQL_CLI_DA.ExecNonQuery();
                // This overwrites the ref argument, so the caller's input XML is replaced by the
                // XML the procedure returns.
                xmlData = parPackageXml.Value.ToString();

                // The procedure's integer result comes back through the unnamed parParameter res
                // and is parsed from its string form.
                return int.Parse(parRes.Value.ToString());
            }

        }
        #endregion
    }
}
