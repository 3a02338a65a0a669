/*
 * Wraps the CDN.Log_* stored procedures that record synchronization logs, and builds the XML text
 * of such logs. Start returns a value from Log_Start for a branch and mode. AddGroup, Add,
 * CloseGroup and Stop each pass a log id to their procedure. SaveSynchroLog stores a whole log
 * string and returns the log id. The Select methods read Log_Pobierz results into SynchroLog
 * objects or collections. CreateParentNode wraps child XML in an ACTION element, and
 * MergeSynchroLogs picks or combines two log strings. FormatLogImport turns a flat run of leveled
 * ACTION elements from clarionLog into nested ACTION elements with start and finish times,
 * inserting sqlLog at one point.
 */
using System;
using System.Data;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Dalnerix.LORDAVEL.Offline.DataAccess.Common;
using Dalnerix.LORDAVEL.Offline.DataAccess.DataObjects;

namespace Dalnerix.LORDAVEL.Offline.DataAccess.DataAccess
{
    /// <summary>
    /// Has no fields: each method opens and disposes its own DBSp, so calls share nothing except
    /// what the procedures keep in the database.
    /// </summary>
    public static class SynchroLogDA
    {
        #region Synchro
        /// <summary>
        /// Converts the value ExecS returns to int; Convert.ToInt32 throws if that value is DBNull.
        /// </summary>
        public static int Start(int branchId, SynchroMode mode)
        {
            using (DBSp sp = new DBSp("CDN.Log_Start"))
            {
                //@ID int = 0,          -dla FK z logiem
                //@Typ int = 0,          --Dla FK
                sp.Parameters.Add(DB.UtworzParametr("@ID", DbType.Int32, 4, branchId, "", sp.Cmd, DataRowVersion.Current));
                sp.Parameters.Add(DB.UtworzParametr("@Typ", DbType.Int32, 4, (int)mode, "", sp.Cmd, DataRowVersion.Current));
                return Convert.ToInt32(sp.ExecS());
            }            
        }

        /// <summary>
        /// Same as the two-argument overload, but also sends a description of up to 511 characters.
        /// </summary>
        public static int Start(int branchId, SynchroMode mode, string description)
        {
            using (DBSp sp = new DBSp("CDN.Log_Start"))
            {
                //@ID int = 0,          -dla FK z logiem
                //@Typ int = 0,          --Dla FK             
                sp.Parameters.Add(DB.UtworzParametr("@ID", DbType.Int32, 4, branchId, "", sp.Cmd, DataRowVersion.Current));
                sp.Parameters.Add(DB.UtworzParametr("@Typ", DbType.Int32, 4, (int)mode, "", sp.Cmd, DataRowVersion.Current));
                sp.Parameters.Add(DB.UtworzParametr("@Opis", DbType.String, 511, description, "", sp.Cmd, DataRowVersion.Current));
                return Convert.ToInt32(sp.ExecS());
            }
        }

        /// <summary>
        /// Sends the log id and a description of up to 511 characters to Log_OtworzPoziom and
        /// returns nothing.
        /// </summary>
        public static void AddGroup(int logId, string description)
        {
            using (DBSp sp = new DBSp("CDN.Log_OtworzPoziom"))
            {
                //dodaje nowy poziom do loga, jeżeli w loga został wprowadzony opis, to jest dopisywany do aktualnego poziomu
                sp.Parameters.Add(DB.UtworzParametr("@LogID", DbType.Int32, 4, logId, "", sp.Cmd, DataRowVersion.Current));
                sp.Parameters.Add(DB.UtworzParametr("@Opis", DbType.String, 511, description, "", sp.Cmd, DataRowVersion.Current));
                sp.ExecNonQuery();
            }            
        }

        /// <summary>
        /// The status is sent as its int enum value together with the description.
        /// </summary>
        public static void Add(int logId, SynchroLogStatus status, string description)
        {
            using (DBSp sp = new DBSp("CDN.Log_Dopisz"))
            {
                sp.Parameters.Add(DB.UtworzParametr("@LogID", DbType.Int32, 4, logId, "", sp.Cmd, DataRowVersion.Current));
                sp.Parameters.Add(DB.UtworzParametr("@Opis", DbType.String, 511, description, "", sp.Cmd, DataRowVersion.Current));
                sp.Parameters.Add(DB.UtworzParametr("@Status", DbType.Int32, 4, (int)status, "", sp.Cmd, DataRowVersion.Current));
                sp.ExecNonQuery();
            }
        }
        
        /// <summary>
        /// Passes only the log id; which level is closed is decided by the procedure.
        /// </summary>
        public static void CloseGroup(int logId)
        {
            using (DBSp sp = new DBSp("CDN.Log_ZamknijPoziom"))
            {
                sp.Parameters.Add(DB.UtworzParametr("@LogID", DbType.Int32, 4, logId, "", sp.Cmd, DataRowVersion.Current));
                sp.ExecNonQuery();
            }           
        }
            
        /// <summary>
        /// Ends the log with the given id; nothing is returned.
        /// </summary>
        public static void Stop(int logId)
        {
            using (DBSp sp = new DBSp("CDN.Log_Stop"))
            {
                sp.Parameters.Add(DB.UtworzParametr("@LogID", DbType.Int32, 4, logId, "", sp.Cmd, DataRowVersion.Current));
                sp.ExecNonQuery();
            }
        }
        #endregion

        public static int SaveSynchroLog(int picoID, short type, int mode, string log, int logId)
        {
            using (DBSp def = new DBSp("CDN.Log_Zapisz"))
            {
                def.Parameters.Add(DB.UtworzParametr("@ID", DbType.Int32, 4, picoID, "", def.Cmd, DataRowVersion.Current));
                def.Parameters.Add(DB.UtworzParametr("@Typ", DbType.Int32, 4, type, "", def.Cmd, DataRowVersion.Current));
                def.Parameters.Add(DB.UtworzParametr("@Tryb", DbType.Int32, 4, mode, "", def.Cmd, DataRowVersion.Current));
                def.Parameters.Add(DB.UtworzParametr("@Log", DbType.String, -1, log, "", def.Cmd, DataRowVersion.Current));
                IDbDataParameter parId = DB.UtworzParametr("@LogID", DbType.Int32, 4, logId, "", def.Cmd, DataRowVersion.Current);
                parId.Direction = ParameterDirection.InputOutput;
                def.Parameters.Add(parId);
                def.ExecNonQuery();

                return int.Parse(parId.Value.ToString());
            }
        }

        /// <summary>
        /// Returns only the first row of the first table; with no rows, an empty SynchroLog is
        /// returned instead of null.
        /// </summary>
        public static SynchroLog SelectSynchroLog(int id)
        {
            using (DBSp def = new DBSp("CDN.Log_Pobierz"))
            {
                def.Parameters.Add(DB.UtworzParametr("@ID", DbType.Int32, 4, id, "", def.Cmd, DataRowVersion.Current));
                DataSet ds = def.GetDS();
                if (ds.Tables[0].Rows.Count > 0)
                    return new SynchroLog(ds.Tables[0].Rows[0]);
                else
                    return new SynchroLog();

            }
        }
        /// <summary>
        /// Funkcja służy do pozyskania ostatniego logu synchronizacji dla danego PicoID (u nas zawsze dla ROOT)
        /// </summary>
        /// <returns>SynchroLog</returns>
        public static SynchroLog SelectLastSynchroLog(int picoID)
        {
            using (DBSp def = new DBSp("CDN.Log_Pobierz"))
            {
                // Passes -1 as @ID together with @picoID. The row picked is whatever Log_Pobierz
                // returns first for those arguments.
                def.Parameters.Add(DB.UtworzParametr("@ID", DbType.Int32, 4, -1, "", def.Cmd, DataRowVersion.Current));
                def.Parameters.Add(DB.UtworzParametr("@picoID", DbType.Int32, 4, picoID, "", def.Cmd, DataRowVersion.Current));
                DataSet ds = def.GetDS();
                if (ds.Tables[0].Rows.Count > 0)
                    return new SynchroLog(ds.Tables[0].Rows[0]);
                else
                    return new SynchroLog();

            }
        }

        /// <summary>
        /// Calls Log_Pobierz with no parameters and wraps the first table; when no table comes
        /// back, the collection is empty.
        /// </summary>
        public static SynchroLogCollection SelectAllManagerSynchroLogs()
        {
            using (DBSp def = new DBSp("CDN.Log_Pobierz"))
            {
                DataSet ds = def.GetDS();
                if (ds.Tables.Count > 0)
                    return new SynchroLogCollection(ds.Tables[0]);
                else
                    return new SynchroLogCollection();

            }
        }

        /// <summary>
        /// Makes the same parameterless Log_Pobierz call as SelectAllManagerSynchroLogs, so both
        /// return the same data.
        /// </summary>
        public static SynchroLogCollection SelectAllClientSynchroLogs()
        {
            using (DBSp def = new DBSp("CDN.Log_Pobierz"))
            {
                DataSet ds = def.GetDS();
                if (ds.Tables.Count > 0)
                    return new SynchroLogCollection(ds.Tables[0]);
                else
                    return new SynchroLogCollection();

            }
        }

        /// <summary>
        /// Uses status 0 and the current time for both StartedAt and FinishedAt.
        /// </summary>
        public static string CreateParentNode(string childXml, string description)
        {
            return CreateParentNode(childXml, description, 0, DateTime.Now, DateTime.Now);
        }

        /// <summary>
        /// Produces one ACTION element with no XML declaration. The times are written with
        /// DateTime.ToString, so their format follows the current culture, and FormatLogImport
        /// parses them back with Convert.ToDateTime.
        /// </summary>
        public static string CreateParentNode(string childXml, string description, int status, DateTime startedAt, DateTime finishedAt)
        {
            StringBuilder sb = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.OmitXmlDeclaration = true;

            XmlWriter writer = XmlWriter.Create(sb, settings);
            writer.WriteStartElement("ACTION");
            writer.WriteAttributeString("Status", status.ToString());
            writer.WriteAttributeString("Description", description);
            writer.WriteAttributeString("StartedAt", startedAt.ToString());
            writer.WriteAttributeString("FinishedAt", finishedAt.ToString());
            // WriteRaw inserts childXml without escaping, so it must already be well-formed XML
            // for the result to be.
            writer.WriteRaw(childXml);            
            writer.WriteEndElement();
            
            // Flush pushes the buffered output into the StringBuilder; without it the returned
            // string could be incomplete.
            writer.Flush();

            return sb.ToString();
        }

        /// <summary>
        /// There are three cases. When both strings are non-empty, the result is clarionLog with
        /// one exact declaration-plus-ROOT opening and all closing ROOT tags removed, and sqlLog is
        /// dropped. When only sqlLog is non-empty, sqlLog is returned. When sqlLog is empty,
        /// clarionLog is returned. Null counts as non-empty in these tests.
        /// </summary>
        public static string MergeSynchroLogs(string sqlLog, string clarionLog)
        {
            StringBuilder sb = new StringBuilder();
            if (sqlLog != string.Empty)
            {
                if (clarionLog != string.Empty)
                    sb.Append(clarionLog.Replace("<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n<ROOT xmlns=\"&quot;http://www.dalnerix.pl/cdn&quot;\">", "").Replace("</ROOT>",""));
                else sb.Append(sqlLog);                
            }
            else sb.Append(clarionLog);
            return sb.ToString();
        }

        /// <summary>
        /// sqlLog is read only for its root StartedAt and FinishedAt, to get its duration. The
        /// result is clarionLog rebuilt as nested ACTION elements, with sqlLog written in raw
        /// before the first timed action described as Zamówienia.
        /// </summary>
        public static string FormatLogImport(int branchId, string sqlLog, string clarionLog)
        {
            //sqlLog - jest to zalogowana synchronizacja w bazie           

            XmlTextReader reader = null;
            // The context has no name table or namespace manager; the readers parse each string as
            // an element fragment.
            XmlParserContext context = new XmlParserContext(null, null,
                null, XmlSpace.None);
         
            
            var logBuilder = new StringBuilder();
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.OmitXmlDeclaration = true;

            XmlWriter writer = XmlWriter.Create(logBuilder, settings);

            // MinValue is never used: the duration is read only while the flag is false, and the
            // flag stays false only when sqlLog was parsed.
            TimeSpan sqlLogTimeSpan = TimeSpan.MinValue;

            bool flagaDodanoSqlLog = false;
           
            if (sqlLog != string.Empty)
            {
                //otrzymujemy log dla danego branchID               
                reader = new XmlTextReader(sqlLog, XmlNodeType.Element, context);

                reader.MoveToContent();

                // Convert.ToDateTime uses the current culture, which matches how CreateParentNode
                // wrote these attributes.
                DateTime startedAt = Convert.ToDateTime(reader.GetAttribute("StartedAt"));
                DateTime finishedAt = Convert.ToDateTime(reader.GetAttribute("FinishedAt"));
                int status = int.Parse(reader.GetAttribute("Status"));

                sqlLogTimeSpan = finishedAt.Subtract(startedAt);


                if (reader != null)
                    reader.Close();

                // With no clarionLog there is nothing to merge, so sqlLog is returned unchanged.
                if (clarionLog == string.Empty)
                    return sqlLog;

            }
            else
                flagaDodanoSqlLog = true;

            

            // lastLevel is the Level of the previous ACTION; 0 means no element has been opened
            // yet, or the last one was level 0.
            int lastLevel = 0;
            int thisLevel = 0;

            try
            {
                reader = new XmlTextReader(clarionLog, XmlNodeType.Element, context);

                // The loop's Read moves past the element MoveToContent lands on, and stops at the
                // first node whose name is not ACTION. Each node read must carry Level, Date,
                // Description and Status.
                reader.MoveToContent();

                //wyszukujemy wszystkie pierwszak ACTIONY (wszystkie grupy akcji poza ZAPISZ I ZAKODUJ

                while (reader.Read())
                {
                    //jeżeli nie znaleźliśmy żadnego ACTION'a to wychodzimy z pętli
                    if (reader.Name != "ACTION")
                        break;

                    //wszystkie poziomy oprócz 0 poziomu mają czas Wykonania
                    thisLevel = int.Parse(reader.GetAttribute("Level"));
                    // Each Date is read as seconds after 1 January 1990: for example, 86400 gives
                    // 2 January 1990, 00:00:00.
                    string description = reader.GetAttribute("Description");
                    string status = reader.GetAttribute("Status");

                    //każdy ACTION musi mieć datę
                    DateTime currentLevelTime = new DateTime(1990, 1, 1).AddSeconds(int.Parse(reader.GetAttribute("Date")));
                    DateTime currentLevelFinish = currentLevelTime; //przypisujemy do tej zmiennej domyślne wartosci

                    //sprawdzamy czy jest jakiś czas wykonania
                    int lastIndex = description.IndexOf(": czas");

                    //wiemy, że zmieniamy kolumny, jak jesteśmy na tej samym poziomie trzeba zakończyć poprzednia kolumnę
                    if (lastLevel > 0 && (lastLevel - thisLevel) >= 0)
                    {
                        for (int i = 0; i <= (lastLevel - thisLevel); i++)
                        {
                            writer.WriteEndElement();
                        }
                    }


                    //jeżeli jest czas wykonania to tworzymy początek i koniec do tworzenia node'a, w przeciwninym zaś wypadku node pozostaje bez zmian
                    //czas wykonania podmieniamy dla bezpieczeństwa.
                    if (lastIndex > 0)
                    {
                        // For a description such as "Export: czas wykonania: 00:01:05, ok", this
                        // leaves "00:01:05, ok". The cut at the comma then gives hours 0, minutes
                        // 1 and seconds 5, a span of 65 seconds. Without a comma, IndexOf returns
                        // -1 and Remove throws.
                        string time = description.Remove(0, lastIndex).Replace(": czas wykonania: ", "");
                        string[] arr = time.Remove(time.IndexOf(",")).Split(':');

                        TimeSpan ts = new TimeSpan(int.Parse(arr[0]), int.Parse(arr[1]), int.Parse(arr[2]));

                        // The finish time is the Date value plus the parsed duration; the
                        // description keeps only the text before the time suffix.
                        currentLevelFinish = currentLevelTime.Add(ts);

                        //tworzymy node 

                        description = description.Remove(lastIndex);

                        
                        if (!flagaDodanoSqlLog)
                        {

                            // The raw sqlLog is inserted once, at the current nesting depth, just
                            // before the timed element whose trimmed description is Zamówienia.
                            if (description.Trim() == "Zamówienia")
                            {
                                //dodajemy wszystkie WEZŁY ESKLEPU z SQLXML                       
                                writer.WriteRaw(sqlLog);

                                flagaDodanoSqlLog = true;
                            }

                            
                        }

                        if (!flagaDodanoSqlLog)
                        {
                            // Nodes before the SQL log is written in are moved back by its
                            // duration.
                            currentLevelTime = currentLevelTime.Subtract(sqlLogTimeSpan);
                            currentLevelFinish = currentLevelFinish.Subtract(sqlLogTimeSpan);
                        }

                        // Timed elements get StartedAt and FinishedAt; untimed ones below get a
                        // single Date and are never shifted.
                        writer.WriteStartElement("ACTION");
                        writer.WriteAttributeString("Status", status);
                        writer.WriteAttributeString("Description", description);
                        writer.WriteAttributeString("StartedAt", currentLevelTime.ToString());
                        writer.WriteAttributeString("FinishedAt", currentLevelFinish.ToString());
                    }
                    else
                    {
                        writer.WriteStartElement("ACTION");
                        writer.WriteAttributeString("Status", status);
                        writer.WriteAttributeString("Description", description);
                        writer.WriteAttributeString("Date", currentLevelTime.ToString());
                    }                    
                    // The current level is remembered so the next ACTION knows how many elements
                    // to close.
                    lastLevel = thisLevel;
                }

                // Closes the elements still open after the last ACTION; for example, a final level
                // of 2 closes two.
                if (lastLevel > 0)
                    for (int i = 1; i <= lastLevel; i++)
                        writer.WriteEndElement();

                // Flush pushes the writer's output into logBuilder before it is read.
                writer.Flush(); 
            }
            catch (Exception ex)
            {
                // Parsing errors, such as a missing attribute or a malformed time, are rethrown
                // after the finally block closes the reader.
                throw ex;
            }
            finally
            {
                // Closes the clarionLog reader on both the normal and the failing path.
                if (reader != null)
                    reader.Close();
            }

            //log musi zawierać:
            //0 element (ACTION)
            //wszystkie zaimportowane operacje oraz pobierz
            return logBuilder.ToString();
        }

      

    }
}
