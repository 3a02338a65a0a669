/*
 * Helpers for the e-shop branch synchronizer that look up ERP keys and values and write customer
 * changes back. Most methods build one short SQL statement in two dialects, chosen by DB.IsPSQL,
 * and run it through DBText. On the SQL Server path the SELECT assigns its result into an output
 * parameter. On the PSQL path the query returns a plain column that lands in the same output
 * parameter. Every such lookup reads a DBNull result as 0. The methods share the class's branch
 * (PicoID, CompanyId), its XL API sessionID and its log. Config and document lookups flatten their
 * result into a dictionary keyed by lowercased column name, or return null when nothing matches.
 */
using System;
using System.Data;
using Dalnerix.LORDAVEL.Offline.DataAccess.Common;
using Dalnerix.LORDAVEL.Offline.DataAccess.DataObjects;
using Dalnerix.LORDAVEL.Offline.XLConnection;
using cdn_api;
using System.Collections.Generic;

namespace Dalnerix.LORDAVEL.Offline.Synchro
{
    public partial class SynchroEShopBranch
    {
        /// <summary>
        /// Resolves the customer number and contact-person Lp (KnS_KntNumer, KnS_KntLp) for a
        /// contact person. Both ref values come back as 0 when no row matches, so callers must
        /// treat 0 as "not found".
        /// </summary>
        private void GetKntNumeriLpOsoby(int KnsSyncID, int EsklepID, ref int KntNumer, ref int KntLp)
        {
            KntNumer = 0;
            string SQL = "";
            // A negative KnsSyncID means there is no local sync ID to use. The person is then
            // found through CDN.PicoLog, by this branch's PicoID and the e-shop object ID, with
            // the object type fixed to EOUzytkownik.
            if (KnsSyncID < 0 )
            {
                // On the PSQL path the query returns a plain result set instead of assigning
                // output parameters; Npgsql fills the output parameters from the columns of its
                // first row, in order.
                if (DB.IsPSQL)
                {
                    SQL = string.Format("SELECT KnS_KntNumer, KnS_KntLp FROM CDN.KntOsoby JOIN CDN.PicoLog ON PCL_ObiNumer = KnS_SyncID AND PCL_ObiTyp = " + ((short)ObiektyTypy.EOUzytkownik).ToString() + " AND PCL_PckId = {0} WHERE PCL_ObiektId = {1}",
                            DB.ParamName("@PcKID"),
                            DB.ParamName("@EsklepID"));
                }
                else
                {
                    SQL = string.Format("SELECT {0} = KnS_KntNumer,{1} = KnS_KntLp FROM CDN.KntOsoby JOIN CDN.PicoLog ON PCL_ObiNumer = KnS_SyncID AND PCL_ObiTyp = " + ((short)ObiektyTypy.EOUzytkownik).ToString() + " AND PCL_PckId = {2} WHERE PCL_ObiektId = {3}",
                            DB.ParamName("@GIDNumer"),
                            DB.ParamName("@GIDLp"),
                            DB.ParamName("@PcKID"),
                            DB.ParamName("@EsklepID"));
                }
            }
            else
            {
                // A non-negative KnsSyncID is matched directly against Kns_SyncID, and EsklepID is
                // ignored.
                if (DB.IsPSQL)
                {
                    SQL = string.Format("SELECT  KnS_KntNumer, KnS_KntLp FROM CDN.KntOsoby WHERE Kns_SyncID = {0}", DB.ParamName("@SyncID"));
                }
                else
                {
                    SQL = string.Format("SELECT {0} = KnS_KntNumer,{1} = KnS_KntLp FROM CDN.KntOsoby WHERE Kns_SyncID = {2}",
                        DB.ParamName("@GIDNumer"),
                        DB.ParamName("@GIDLp"),
                        DB.ParamName("@SyncID"));
                }
            }

            using (DBText db = new DBText(SQL))
            {
                // Both output parameters are added on both dialects. Each result is read back from
                // them by name, whichever dialect produced it.
                IDbDataParameter GIDNumer = DB.UtworzParametr("@GIDNumer", DbType.Int32, 4, 0, "", db.Cmd, DataRowVersion.Current);
                GIDNumer.Direction = ParameterDirection.Output;
                IDbDataParameter GIDLp = DB.UtworzParametr("@GIDLp", DbType.Int32, 2, 0, "", db.Cmd, DataRowVersion.Current);
                GIDLp.Direction = ParameterDirection.Output;
                db.Parameters.Add(GIDNumer);
                db.Parameters.Add(GIDLp);

                // Only the parameters named in the chosen SQL are bound: PcKID and EsklepID for
                // the PicoLog path, or SyncID for the direct path.
                if (KnsSyncID < 0)
                {
                        db.Parameters.Add(DB.UtworzParametr("@PcKID", DbType.Int32, 4, branch.PicoID, "", db.Cmd, DataRowVersion.Current));
                        db.Parameters.Add(DB.UtworzParametr("@EsklepID", DbType.Int32, 4, EsklepID, "", db.Cmd, DataRowVersion.Current));
                }
                else
                {
                    db.Parameters.Add(DB.UtworzParametr("@SyncID", DbType.Int32, 4, KnsSyncID, "", db.Cmd, DataRowVersion.Current));
                }

                db.ExecNonQuery();

                // With no matching row the outputs keep DBNull. They then map to 0, as does the
                // reset of KntNumer at the top of the method.
                KntNumer = GIDNumer.Value == DBNull.Value ? 0 : Convert.ToInt32(GIDNumer.Value);
                KntLp = GIDLp.Value == DBNull.Value ? 0 : Convert.ToInt32(GIDLp.Value);

            }

        }

        /// <summary>
        /// Pobranie ID z słownikówiu o danym ID POS
        /// </summary>
        private int GetDemandID(int ID)
        {
            int ID_POS = 0;
            string SQL = "";
            // Looks for the entry of the predefined dictionary structure 65 whose WartoscL1 equals
            // ID. It returns that entry's SLW_ID, or 0 when no entry matches.
            if (DB.IsPSQL)
            {
                SQL = string.Format("SELECT SLW_ID FROM CDN.Slowniki INNER JOIN CDN.SlownikiStruktura ON SLS_Id = SLW_SLSId WHERE SLS_Predefiniowany = 65 AND SLW_WartoscL1 = "+ID);
            }
            else
            {
                SQL = string.Format("SELECT {0} = SLW_ID FROM CDN.Slowniki INNER JOIN CDN.SlownikiStruktura ON SLS_Id = SLW_SLSId WHERE SLS_Predefiniowany = 65 AND SLW_WartoscL1 = " + ID,
                DB.ParamName("@GIDNumer"));
            }

            using (DBText db = new DBText(string.Format(SQL)))
            {
                IDbDataParameter GIDNumer = DB.UtworzParametr("@GIDNumer", DbType.Int32, 4, DBNull.Value, "", db.Cmd, DataRowVersion.Current);
                GIDNumer.Direction = ParameterDirection.Output;
                db.Parameters.Add(GIDNumer);

                db.ExecNonQuery();

                ID_POS = GIDNumer.Value == DBNull.Value ? 0 : Convert.ToInt32(GIDNumer.Value);

            }

            return ID_POS;
        }


        private Dictionary<string, object> GetPicoConfig()
        {
            // Loads every PicoKonfig column for this branch's PicoID with SELECT *, so the
            // dictionary keys follow the table's columns.
            using (DBText db = new DBText(string.Format("SELECT * FROM CDN.PicoKonfig WHERE PcK_PicoID=" + branch.PicoID)))
            {
                DataTable dtPicoConfig = new DataTable("PicoConfig");

                db.FillDT(dtPicoConfig);

                // The filter "1=1" makes Select return every loaded row.
                string filter = "1=1";
                DataRow[] rows = dtPicoConfig.Select(filter);

                Dictionary<string, object> dicPicoConfig = new Dictionary<string, object>();

                // When no config row exists the method falls through to return null, not an empty
                // dictionary, so callers must check for null.
                if (rows.Length > 0)
                {

                    foreach (DataRow row in rows)
                    {
                        foreach (DataColumn column in dtPicoConfig.Columns)
                        {
                            // Keys are the lowercased column names, for example "pck_mapkntemail".
                            // If more than one row matched, the second row's keys would repeat and
                            // Dictionary.Add would throw ArgumentException.
                            dicPicoConfig.Add(Convert.ToString(column).ToLower(), row[column]);

                        }
                    }

                    return dicPicoConfig;
                }

            }
            return null;
        }

        private Dictionary<string, object> GetDocument(int zamElemID)
        {
            // Finds the transaction documents linked to order items whose ZaE_OddElemId equals
            // zamElemID, through TraSElem's reservation columns (RezTyp/RezNumer/RezLp). Only
            // orders in state WZrealizacji or Zrealizowane count. GROUP BY collapses the several
            // item rows of one document into one.
            using (DBText db = new DBText(string.Format("SELECT TrS_GIDTyp,TrS_GIDNumer,TrS_GIDLp FROM CDN.ZamElem " +
                                                            "INNER JOIN CDN.ZamNag ON ZaE_GIDNumer = ZaN_GIDNumer " +
                                                            "INNER JOIN CDN.TraSElem ON TrS_RezTyp = ZaE_GIDTyp AND TrS_RezNumer = ZaE_GIDNumer AND TrS_RezLp = ZaE_GIDLp " +
                                                        "WHERE ZaN_Stan IN("+((short)ZamowieniaNagStany.WZrealizacji).ToString()+","+((short)ZamowieniaNagStany.Zrealizowane).ToString()+") AND ZaE_OddElemId = "+zamElemID+ " GROUP BY TrS_GIDTyp,TrS_GIDNumer,TrS_GIDLp")))
            {
                DataTable dtDoc = new DataTable("Documents");

                db.FillDT(dtDoc);

                string filter = "1=1";
                DataRow[] rows = dtDoc.Select(filter);

                Dictionary<string, object> dicDocument = new Dictionary<string, object>();

                if (rows.Length > 0)
                {

                    foreach (DataRow row in rows)
                    {
                        foreach (DataColumn column in dtDoc.Columns)
                        {
                            // The result holds the keys "trs_gidtyp", "trs_gidnumer" and
                            // "trs_gidlp" for a single document. Two distinct documents would
                            // repeat these keys and make Add throw. With no document the method
                            // returns null.
                            dicDocument.Add(Convert.ToString(column).ToLower(), row[column]);
                        }
                    }

                    return dicDocument;
                }

            }
            return null;
        }


        /// <summary>
        /// Brings the customer card in line with the incoming data. It reads the stored fields
        /// first, and only when at least one of eleven fields differs does it open the card through
        /// the XL API. It then changes each differing field and closes the card.
        /// </summary>
        private void UpdateCustomer(XLKontrahentSQLInfo_20230 _KntSQLInfo)
        {
            int error = 0;

            // A single modification struct is used for the open, every field change and the close.
            // NazwaPola and Wartosc are overwritten before each XLZmienPoleKntSQL call, so both
            // must be set together for each field.
            XLModyfikacjaKntSQLInfo_20230 _modKntSQLInfo = new XLModyfikacjaKntSQLInfo_20230();
            _modKntSQLInfo.Wersja = 20230;
            _modKntSQLInfo.GIDTyp = (int)Rozszerzenia.ElementySlownika.Kontrahent;
            _modKntSQLInfo.GIDFirma = branch.CompanyId;
            _modKntSQLInfo.GIDNumer = _KntSQLInfo.GIDNumer;

            try
            {
                using (DBText db = new DBText(string.Format(
                    "SELECT  Knt_Nazwa1 AS Nazwa1, Knt_Nazwa2 AS Nazwa2, Knt_Miasto AS Miasto, "+
                    " Knt_KodP AS KodP, Knt_Ulica AS Ulica, Knt_Adres AS Adres, Knt_Wojewodztwo As Wojewodztwo, "+
                    "Knt_NipE AS NipE, Knt_Kraj As Kraj, Knt_Regon AS Regon, Knt_Telefon1 AS Telefon1 "+
                    "FROM CDN.KntKarty WHERE Knt_GIDNumer={0} ", DB.ParamName("@GIDNumer"))))
                {
                    db.Parameters.Add(DB.UtworzParametr("@GIDNumer", DbType.Int32, 4 , _KntSQLInfo.GIDNumer, "", db.Cmd, DataRowVersion.Current));
                    // The customer card is expected to exist. Read's result is not checked, so
                    // reading the columns after an empty result throws.
                    db.Cmd.Connection.Open();

                    IDataReader reader = db.Cmd.ExecuteReader();
                    reader.Read();

                    // A database NULL becomes "". A null in the incoming struct still compares
                    // unequal to "", so for example Nazwa2 = null against an empty stored Nazwa2
                    // counts as a change.
                    string Nazwa1 = reader.IsDBNull(reader.GetOrdinal("Nazwa1")) ? "" : reader["Nazwa1"].ToString();
                    string Nazwa2 = reader.IsDBNull(reader.GetOrdinal("Nazwa2")) ? "" : reader["Nazwa2"].ToString();
                    string Miasto = reader.IsDBNull(reader.GetOrdinal("Miasto")) ? "" : reader["Miasto"].ToString();
                    string KodP = reader.IsDBNull(reader.GetOrdinal("KodP")) ? "" : reader["KodP"].ToString();
                    string Ulica = reader.IsDBNull(reader.GetOrdinal("Ulica")) ? "" : reader["Ulica"].ToString();
                    string Adres = reader.IsDBNull(reader.GetOrdinal("Adres")) ? "" : reader["Adres"].ToString();
                    string Wojewodztwo = reader.IsDBNull(reader.GetOrdinal("Wojewodztwo")) ? "" : reader["Wojewodztwo"].ToString();
                    string NipE = reader.IsDBNull(reader.GetOrdinal("NipE")) ? "" : reader["NipE"].ToString();
                    string Kraj = reader.IsDBNull(reader.GetOrdinal("Kraj")) ? "" : reader["Kraj"].ToString();
                    string Regon = reader.IsDBNull(reader.GetOrdinal("Regon")) ? "" : reader["Regon"].ToString();
                    string Telefon1 = reader.IsDBNull(reader.GetOrdinal("Telefon1")) ? "" : reader["Telefon1"].ToString();

                    // The same eleven comparisons are repeated inside, so only the fields that
                    // actually differ are sent, one XLZmienPoleKntSQL call each.
                    if (Nazwa1 != _KntSQLInfo.Nazwa1 || Nazwa2 != _KntSQLInfo.Nazwa2 || KodP != _KntSQLInfo.KodP || Ulica != _KntSQLInfo.Ulica || Adres != _KntSQLInfo.Adres || Wojewodztwo != _KntSQLInfo.Wojewodztwo || Miasto != _KntSQLInfo.Miasto || NipE != _KntSQLInfo.NipE || Kraj != _KntSQLInfo.Kraj || Regon != _KntSQLInfo.Regon || Telefon1 != _KntSQLInfo.Telefon1 )
                    {
                        //Otwórz do modyfikacji
                        error = cdn_api.cdn_api.XLOtworzKontrahentaSQL(sessionID, _modKntSQLInfo);
                        // If opening fails, the error is logged and no field is changed or closed.
                        // Once open, a failing field change is only logged: the remaining fields
                        // are still attempted, and XLZamknijKontrahentaSQL is then called with its
                        // return value ignored.
                        if (error != 0)
                            log.Add(SynchroLogStatus.Error, "Błąd podczas aktualizacji kontrahenta " + _KntSQLInfo.Akronim + " - XLOtworzKontrahentaSQL(" + error + ")");
                        else
                        {
                            //Nazwa1
                            if (Nazwa1 != _KntSQLInfo.Nazwa1)
                            {
                                _modKntSQLInfo.NazwaPola = "Nazwa1";
                                _modKntSQLInfo.Wartosc = _KntSQLInfo.Nazwa1;

                                error = cdn_api.cdn_api.XLZmienPoleKntSQL(sessionID, _modKntSQLInfo);
                                if (error != 0)
                                    log.Add(SynchroLogStatus.Error, "Błąd podczas aktualizacji kontrahenta " + _KntSQLInfo.Akronim + " - XLZmienPoleKntSQL(" + error + ")");

                            }
                            //Nazwa2
                            if (Nazwa2 != _KntSQLInfo.Nazwa2)
                            {
                                _modKntSQLInfo.NazwaPola = "Nazwa2";
                                _modKntSQLInfo.Wartosc = _KntSQLInfo.Nazwa2;

                                error = cdn_api.cdn_api.XLZmienPoleKntSQL(sessionID, _modKntSQLInfo);
                                if (error != 0)
                                    log.Add(SynchroLogStatus.Error, "Błąd podczas aktualizacji kontrahenta " + _KntSQLInfo.Akronim + " - XLZmienPoleKntSQL(" + error + ")");
                            }

                            //KodP
                            if (KodP != _KntSQLInfo.KodP)
                            {
                                _modKntSQLInfo.NazwaPola = "KodP";
                                _modKntSQLInfo.Wartosc = _KntSQLInfo.KodP;

                                error = cdn_api.cdn_api.XLZmienPoleKntSQL(sessionID, _modKntSQLInfo);
                                if (error != 0)
                                    log.Add(SynchroLogStatus.Error, "Błąd podczas aktualizacji kontrahenta " + _KntSQLInfo.Akronim + " - XLZmienPoleKntSQL(" + error + ")");
                            }

                            //Ulica
                            if (Ulica != _KntSQLInfo.Ulica)
                            {
                                _modKntSQLInfo.NazwaPola = "Ulica";
                                _modKntSQLInfo.Wartosc = _KntSQLInfo.Ulica;

                                error = cdn_api.cdn_api.XLZmienPoleKntSQL(sessionID, _modKntSQLInfo);
                                if (error != 0)
                                    log.Add(SynchroLogStatus.Error, "Błąd podczas aktualizacji kontrahenta " + _KntSQLInfo.Akronim + " - XLZmienPoleKntSQL(" + error + ")");
                            }

                            //Adres
                            if (Adres != _KntSQLInfo.Adres)
                            {
                                _modKntSQLInfo.NazwaPola = "Adres";
                                _modKntSQLInfo.Wartosc = _KntSQLInfo.Adres;

                                error = cdn_api.cdn_api.XLZmienPoleKntSQL(sessionID, _modKntSQLInfo);
                                if (error != 0)
                                    log.Add(SynchroLogStatus.Error, "Błąd podczas aktualizacji kontrahenta " + _KntSQLInfo.Akronim + " - XLZmienPoleKntSQL(" + error + ")");
                            }

                            //Miasto
                            if (Miasto != _KntSQLInfo.Miasto)
                            {
                                _modKntSQLInfo.NazwaPola = "Miasto";
                                _modKntSQLInfo.Wartosc = _KntSQLInfo.Miasto;

                                error = cdn_api.cdn_api.XLZmienPoleKntSQL(sessionID, _modKntSQLInfo);
                                if (error != 0)
                                    log.Add(SynchroLogStatus.Error, "Błąd podczas aktualizacji kontrahenta " + _KntSQLInfo.Akronim + " - XLZmienPoleKntSQL(" + error + ")");
                            }

                            //Wojewodztwo
                            if (Wojewodztwo != _KntSQLInfo.Wojewodztwo)
                            {
                                _modKntSQLInfo.NazwaPola = "Wojewodztwo";
                                _modKntSQLInfo.Wartosc = _KntSQLInfo.Wojewodztwo;

                                error = cdn_api.cdn_api.XLZmienPoleKntSQL(sessionID, _modKntSQLInfo);
                                if (error != 0)
                                    log.Add(SynchroLogStatus.Error, "Błąd podczas aktualizacji kontrahenta " + _KntSQLInfo.Akronim + " - XLZmienPoleKntSQL(" + error + ")");
                            }

                            //NipE
                            if (NipE != _KntSQLInfo.NipE)
                            {
                                _modKntSQLInfo.NazwaPola = "NipE";
                                _modKntSQLInfo.Wartosc = _KntSQLInfo.NipE;

                                error = cdn_api.cdn_api.XLZmienPoleKntSQL(sessionID, _modKntSQLInfo);
                                if (error != 0)
                                    log.Add(SynchroLogStatus.Error, "Błąd podczas aktualizacji kontrahenta " + _KntSQLInfo.Akronim + " - XLZmienPoleKntSQL(" + error + ")");
                            }

                            //Kraj
                            if (Kraj != _KntSQLInfo.Kraj)
                            {
                                _modKntSQLInfo.NazwaPola = "Kraj";
                                _modKntSQLInfo.Wartosc = _KntSQLInfo.Kraj;

                                error = cdn_api.cdn_api.XLZmienPoleKntSQL(sessionID, _modKntSQLInfo);
                                if (error != 0)
                                    log.Add(SynchroLogStatus.Error, "Błąd podczas aktualizacji kontrahenta " + _KntSQLInfo.Akronim + " - XLZmienPoleKntSQL(" + error + ")");
                            }

                            //Regon
                            if (Regon != _KntSQLInfo.Regon)
                            {
                                _modKntSQLInfo.NazwaPola = "Regon";
                                _modKntSQLInfo.Wartosc = _KntSQLInfo.Regon;

                                error = cdn_api.cdn_api.XLZmienPoleKntSQL(sessionID, _modKntSQLInfo);
                                if (error != 0)
                                    log.Add(SynchroLogStatus.Error, "Błąd podczas aktualizacji kontrahenta " + _KntSQLInfo.Akronim + " - XLZmienPoleKntSQL(" + error + ")");
                            }
                            //Telefon1
                            if (Telefon1 != _KntSQLInfo.Telefon1)
                            {
                                _modKntSQLInfo.NazwaPola = "Telefon1";
                                _modKntSQLInfo.Wartosc = _KntSQLInfo.Telefon1;

                                error = cdn_api.cdn_api.XLZmienPoleKntSQL(sessionID, _modKntSQLInfo);
                                if (error != 0)
                                    log.Add(SynchroLogStatus.Error, "Błąd podczas aktualizacji kontrahenta " + _KntSQLInfo.Akronim + " - XLZmienPoleKntSQL(" + error + ")");
                            }

                            //Zapisz zmiany i zamknij
                            cdn_api.cdn_api.XLZamknijKontrahentaSQL(sessionID, _modKntSQLInfo);
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Passes the customer number to the stored procedure CDN.ESKLEP_AktualizujObiekt for this
        /// branch's PicoID, with the object type set to Kontrahent.
        /// </summary>
        private void UpdateCustomer(int _customerNumber)
        {
            try
            {
                using (DBSp db = new DBSp("CDN.ESKLEP_AktualizujObiekt", 0))
                {
                    db.Parameters.Add(DB.UtworzParametr("@ESklepID", DbType.Int32, 4, branch.PicoID, "", db.Cmd, DataRowVersion.Current));
                    db.Parameters.Add(DB.UtworzParametr("@ObiTyp", DbType.Int32, 4, (int)Rozszerzenia.ElementySlownika.Kontrahent, "", db.Cmd, DataRowVersion.Current));
                    db.Parameters.Add(DB.UtworzParametr("@ObiNumer", DbType.Int32, 4, _customerNumber, "", db.Cmd, DataRowVersion.Current));
                    // ObiektID is sent as 0; only the customer number identifies the object here.
                    db.Parameters.Add(DB.UtworzParametr("@ObiektID", DbType.Int32, 4, 0, "", db.Cmd, DataRowVersion.Current));
                    db.ExecNonQuery();

                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Finds an active (non-archived, non-zero) customer card that matches the e-shop customer,
        /// following the branch's PicoKonfig mapping flags. It returns 0 when no card matches or
        /// mapping is off.
        /// </summary>
        private int GetKntMappedId(string NIP, string email)
        {
            try
            {
                string SQL = "";
                if(DB.IsPSQL){
                    // POWER(match, flag) = 1 makes each flag optional. With flag 0 the power is
                    // always 1, so that criterion is ignored. With flag 1 the criterion must
                    // match. For example, MapKntEmail = 1 and MapKntNIP = 0 require an equal
                    // non-empty e-mail whatever the NIP. The sum > 0 rejects a config with both
                    // flags off. An empty e-mail or NIP never matches. Without ORDER BY, the card
                    // picked among several matches is not fixed.
                    SQL = string.Format("SELECT ISNULL((SELECT Knt_GIDNumer FROM CDN.KntKarty JOIN CDN.PicoKonfig ON Pck_PicoID = {0} WHERE (PcK_MapKntEmail+PcK_MapKntNIP) > 0 AND Knt_Archiwalny = 0 AND POWER((CASE WHEN Knt_EMail = {1} AND {2} <> '' THEN 1 ELSE 0 END),PcK_MapKntEmail)=1 AND  POWER((CASE WHEN Knt_Nip = {3} AND {4} <> '' THEN 1 ELSE 0 END),PcK_MapKntNIP)=1 AND Knt_GIDNumer != 0 LIMIT 1),0)",
                                             DB.ParamName("@ESklepID"),
                                             DB.ParamName("@Email"),
                                             DB.ParamName("@Email2"),
                                             DB.ParamName("@NIP"),
                                             DB.ParamName("@NIP2"));
                }else{
                    SQL = string.Format("SELECT {0} = ISNULL((SELECT TOP 1 Knt_GIDNumer FROM CDN.KntKarty JOIN CDN.PicoKonfig ON Pck_PicoID = {1} WHERE (PcK_MapKntEmail+PcK_MapKntNIP) > 0 AND Knt_Archiwalny = 0 AND POWER((CASE WHEN Knt_EMail = {2} AND {3} <> '' THEN 1 ELSE 0 END),PcK_MapKntEmail)=1 AND  POWER((CASE WHEN Knt_Nip = {4} AND {5} <> '' THEN 1 ELSE 0 END),PcK_MapKntNIP)=1 AND Knt_GIDNumer != 0),0)",
                                             DB.ParamName("@KntID"),
                                             DB.ParamName("@ESklepID"),
                                             DB.ParamName("@Email"),
                                             DB.ParamName("@Email2"),
                                             DB.ParamName("@NIP"),
                                             DB.ParamName("@NIP2"));
                }
                using (DBText db = new DBText(SQL))
                {
                    // On the PSQL path Npgsql fills this output from the selected value; it stays
                    // DBNull only when no row comes back.
                    IDbDataParameter KntID = DB.UtworzParametr("@KntID", DbType.Int32, 4, DBNull.Value, "", db.Cmd, DataRowVersion.Current);
                    KntID.Direction = ParameterDirection.Output;

                    db.Parameters.Add(KntID);
                    // Each placeholder has its own parameter name, so the e-mail and the NIP are
                    // each bound twice with the same value.
                    db.Parameters.Add(DB.UtworzParametr("@ESklepID", DbType.Int32, 4, branch.PicoID, "", db.Cmd, DataRowVersion.Current));
                    db.Parameters.Add(DB.UtworzParametr("@Email", DbType.String, 256, email, "", db.Cmd, DataRowVersion.Current));
                    db.Parameters.Add(DB.UtworzParametr("@Email2", DbType.String, 256, email, "", db.Cmd, DataRowVersion.Current));
                    // NIP parameters are sized 11 characters and e-mail parameters 256.
                    db.Parameters.Add(DB.UtworzParametr("@NIP", DbType.String, 11, NIP, "", db.Cmd, DataRowVersion.Current));
                    db.Parameters.Add(DB.UtworzParametr("@NIP2", DbType.String, 11, NIP, "", db.Cmd, DataRowVersion.Current));

                    db.ExecNonQuery();

                    // The outer ISNULL(..., 0) turns "no card" into 0 inside SQL, so the DBNull
                    // check only covers a missing result.
                    return KntID.Value == DBNull.Value ? 0 : Convert.ToInt32(KntID.Value);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Converts a quantity from the item's shop unit (Twr_JMiSklep) to the base unit by
        /// multiplying by TwJ_PrzeliczL / TwJ_PrzeliczM. For example, L = 12 and M = 1 turn Ilosc 3
        /// into 36. The result is returned boxed as object.
        /// </summary>
        private object GetAmountInBaseUnit(int TwrNumer, decimal Ilosc)
        {
            using (DBText db = new DBText(String.Format("SELECT ISNULL(TwJ_PrzeliczL/TwJ_PrzeliczM,1) FROM CDN.TwrJm JOIN CDN.TwrKarty ON Twr_GIDNumer = TwJ_TwrNumer AND Twr_JMiSklep = TwJ_TwrLp WHERE TwJ_TwrNumer = {0}",
                                        DB.ParamName("@TwrNumer"))))

            {
                db.Parameters.Add(DB.UtworzParametr("@TwrNumer", DbType.Int32, 4, TwrNumer, "", db.Cmd, DataRowVersion.Current));
                // ISNULL in the SQL gives 1 when the ratio is NULL.
                decimal przelicz = Convert.ToDecimal(db.ExecS());

                // A zero factor is replaced by 1, so the quantity comes back unchanged instead of
                // as 0.
                return Ilosc * ((przelicz == decimal.Zero) ? decimal.One : przelicz);
            }
        }

        /// <summary>
        /// Returns the operator GID for the current API session, or 0 when no session row with an
        /// operator card exists.
        /// </summary>
        private int GetOperatorID()
        {
            string SQL = "";
            // The session is this class's sessionID. The operator comes from joining the session's
            // SES_OpeIdent to OpeKarty.
            if (DB.IsPSQL)
            {
                SQL = string.Format("select Ope_GIDNumer from cdn.Sesje inner join cdn.OpeKarty on Ope_Ident = SES_OpeIdent where SES_SesjaID = {0} LIMIT 1",
                                DB.ParamName("@SessionID"));
            }
            else
            {
                SQL = string.Format("select top 1 {0} = Ope_GIDNumer from cdn.Sesje inner join cdn.OpeKarty on Ope_Ident = SES_OpeIdent where SES_SesjaID = {1}",
                                DB.ParamName("@GIDNumer"),
                                DB.ParamName("@SessionID"));
            }
            using (DBText db = new DBText(SQL))
            {
                // On the PSQL path @GIDNumer is not named in the SQL. The selected Ope_GIDNumer
                // still reaches this output parameter, as in the other lookups.
                IDbDataParameter GIDNumer = DB.UtworzParametr("@GIDNumer", DbType.Int32, 4, DBNull.Value, "", db.Cmd, DataRowVersion.Current);
                GIDNumer.Direction = ParameterDirection.Output;

                db.Parameters.Add(GIDNumer);
                db.Parameters.Add(DB.UtworzParametr("@SessionID", DbType.Int32, 4, sessionID, "", db.Cmd, DataRowVersion.Current));

                db.ExecNonQuery();

                // DBNull here means no session row joined to an operator card, which the summary
                // reports as 0.
                return GIDNumer.Value == DBNull.Value ? 0 : Convert.ToInt32(GIDNumer.Value);
            }
        }
    }
}
