/*
 * Imports customer data from an e-shop into XL. It reads a customer's shipping address, and a
 * customer's person with that person's consents, from the attributes and ZGD children of small XML
 * elements. It also registers consent kinds with their translations and links attachment binaries
 * to consents. The address path parses attributes into an XLAdresInfo_20230, resolves the customer
 * through CustomerExists, skips addresses that CheckAddress finds already stored, then opens the
 * address with XLNowyAdres and closes it with XLZamknijAdres. A new consent's ID from XLNowaZgoda
 * feeds the attachment lookup and linking. Every step shares the instance's sessionID, branch and
 * log.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Xml;

using cdn_api;

using Dalnerix.LORDAVEL.Offline.DataAccess.Common;
using Dalnerix.LORDAVEL.Offline.DataAccess.DataObjects;
using DateTime = System.DateTime;

namespace Dalnerix.LORDAVEL.Offline.Synchro
{
    /// <summary>
    /// Synchronizacja:<br/>
    /// 1)	Kontrahentów i ich Adresów,<br/>
    /// 2)  Osób Kontrahentów<br/>
    /// </summary>
    public partial class SynchroEShopBranch
    {
        private bool ShouldUpdateCustomer()
        {
            string SQL = "";
            if (DB.IsPSQL)
                SQL = string.Format("select PcK_MapAktualizujDane from cdn.PicoKonfig where PcK_PicoID = {0} ", DB.ParamName("@EsklepID"));
            else
                SQL = string.Format("select {0} = PcK_MapAktualizujDane from cdn.PicoKonfig where PcK_PicoID = {1} ", DB.ParamName("@Update"), DB.ParamName("@EsklepID")); 
            using (DBText db = new DBText(string.Format(SQL)))
            {
                IDbDataParameter pUpdate = DB.UtworzParametr("@Update", DbType.Int32, 4, 0, "", db.Cmd, DataRowVersion.Current);
                pUpdate.Direction = ParameterDirection.Output;

                db.Parameters.Add(pUpdate);
                db.Parameters.Add(DB.UtworzParametr("@EsklepID", DbType.Int32, 4, branch.PicoID, "", db.Cmd, DataRowVersion.Current));
                db.ExecNonQuery();

                // Convert.ToInt32 turns the boxed provider value into an int so the unboxing cast
                // below succeeds. A null value converts to 0, which gives false, as does any value
                // other than 1.
                pUpdate.Value = Convert.ToInt32(pUpdate.Value);
                return (int)pUpdate.Value == 1;
            }
        }

        /// <summary>
        /// Gets the customer's acronym from the scalar function CDN.ESKLEP_KntAkronim, called with
        /// the branch's PicoID and the given customer ID.
        /// </summary>
        private string CreateAcronym(int _customerID)
        {
            string sAkronim = "";

            using (DBText db = new DBText(string.Format("SELECT CDN.ESKLEP_KntAkronim({0},{1})", DB.ParamName("@ESklepID"), DB.ParamName("@KntID"))))
            {
                db.Parameters.Add(DB.UtworzParametr("@ESklepID", DbType.Int32, 4, branch.PicoID, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@KntID", DbType.Int32, 4, _customerID, "", db.Cmd, DataRowVersion.Current));

                // Formatting with "{0}" turns a null scalar result into an empty string instead of
                // throwing.
                sAkronim = string.Format("{0}", db.ExecS());
            }
            return sAkronim;
        }

        /// <summary>
        /// Calls CDN.ESKLEP_AktualizujPtw for the current branch with the object's ID, type,
        /// number, name and a value. The value defaults to 0. The name is passed as a string
        /// parameter of size 40.
        /// </summary>
        private void UpdateConfirmation(int _ObiektID, int _ObiTyp, int _ObiNumer, string _ObiektNazwa, int _value = 0)
        {
            using (DBSp sProc = new DBSp("CDN.ESKLEP_AktualizujPtw", 0))
            {
                sProc.Parameters.Add(DB.UtworzParametr("@ESklepID", DbType.Int32, 4, branch.PicoID, "", sProc.Cmd, DataRowVersion.Current));
                sProc.Parameters.Add(DB.UtworzParametr("@ObiNumer", DbType.Int32, 4, _ObiNumer, "", sProc.Cmd, DataRowVersion.Current));
                sProc.Parameters.Add(DB.UtworzParametr("@ObiTyp", DbType.Int32, 4, _ObiTyp, "", sProc.Cmd, DataRowVersion.Current));
                sProc.Parameters.Add(DB.UtworzParametr("@ObiektID", DbType.Int32, 4, _ObiektID, "", sProc.Cmd, DataRowVersion.Current));
                sProc.Parameters.Add(DB.UtworzParametr("@ObiektNazwa", DbType.String, 40, _ObiektNazwa, "", sProc.Cmd, DataRowVersion.Current));
                sProc.Parameters.Add(DB.UtworzParametr("@Wartosc", DbType.Int32, 4, _value, "", sProc.Cmd, DataRowVersion.Current));
                sProc.ExecNonQuery();

            }
        }

        /// <summary>
        /// Expects one XML element whose attributes hold the address; child nodes are not read. If
        /// the customer is not found, only an error is logged and the method returns normally. Any
        /// exception is logged with the ID parsed so far and then rethrown to the caller.
        /// </summary>
        private void ImportCustomerAdress(string xmlData)
        {
            XmlTextReader xmlReader = null;
            XmlParserContext xmlParserContext= null;

            XLAdresInfo_20230 customerAddress = new XLAdresInfo_20230();
            XLZamkniecieAdresuInfo_20230 tagFinalize = new XLZamkniecieAdresuInfo_20230();
            tagFinalize.Wersja = 20230;
            int ID = 0;
            int tabelaId = 0;
            try
            {

                // Giving XmlNodeType.Element lets XmlTextReader parse the string as a fragment, so
                // xmlData can be a bare element without an XML declaration. MoveToContent then
                // positions the reader on that element.
                xmlParserContext = new XmlParserContext(null, null, null, XmlSpace.None);
                xmlReader = new XmlTextReader(xmlData, XmlNodeType.Element, xmlParserContext);
                xmlReader.MoveToContent();

                if (xmlReader.HasAttributes)
                {
                    xmlReader.MoveToFirstAttribute();

                    // Attribute order matters for the street: NrBudynek and NrLokal append to
                    // Ulica, so they must come after Ulica. For example, Ulica="Polna"
                    // NrBudynek="5" NrLokal="2" gives "Polna 5/2", and an empty NrLokal gives
                    // "Polna 5". A Ulica attribute that comes later overwrites what the number
                    // attributes added.
                    do
                    {
                        switch (xmlReader.Name)
                        {
                            // IDA and ID must be numeric strings; otherwise Convert.ToInt32 throws
                            // FormatException, which the catch below logs and rethrows.
                            case "IDA":
                                int IDA = Convert.ToInt32(xmlReader.Value);
                                break;
                            case "ID":
                                ID = Convert.ToInt32(xmlReader.Value);
                                break;
                            case "Nazwa":
                                customerAddress.Nazwa1 = xmlReader.Value;
                                break;
                            case "Nazwa2":
                                customerAddress.Nazwa2 = xmlReader.Value;
                                break;
                            case "Nazwa3":
                                customerAddress.Nazwa3 = xmlReader.Value;
                                break;
                            case "Miasto":
                                customerAddress.Miasto = xmlReader.Value;
                                break;
                            case "KodP":
                                customerAddress.KodP = xmlReader.Value;
                                break;
                            case "Ulica":
                                customerAddress.Ulica = xmlReader.Value;
                                break;
                            case "NrBudynek":
                                customerAddress.Ulica = customerAddress.Ulica + " " + xmlReader.Value;
                                break;
                            case "NrLokal":
                                if (string.IsNullOrWhiteSpace(xmlReader.Value)) break;
                                customerAddress.Ulica = customerAddress.Ulica + "/" + xmlReader.Value;
                                break;
                            case "Wojewodztwo":
                                customerAddress.Wojewodztwo = xmlReader.Value;
                                break;
                            case "Kraj":
                                customerAddress.Kraj = xmlReader.Value;
                                break;
                            case "Telefon":
                                customerAddress.Telefon1 = xmlReader.Value;
                                break;
                        }
                    }
                    while (xmlReader.MoveToNextAttribute());

                    xmlReader.MoveToElement(); //Moves  the reader back to the element node.                    
                }

                // The same fixed values are set for every imported address: shipping flag 1,
                // structure version 20230, KntTyp 32, KntLp 0, and the company taken from the
                // branch.
                customerAddress.Wysylkowy = 1;
                customerAddress.Wersja = 20230;
                customerAddress.KntTyp = 32;
                customerAddress.KntFirma = branch.CompanyId;
                customerAddress.KntLp = 0;
                bool isSpawning = false;
                // CustomerExists maps the e-shop ID to an XL customer number. It also sets
                // isSpawning through ref; when isSpawning comes back true, no address is added.
                customerAddress.KntNumer = this.CustomerExists(ID, ref isSpawning);
                if (customerAddress.KntNumer == 0)
                {
                    //użytkownik nie istnieje
                    log.Add(SynchroLogStatus.Error, "Błąd podczas dodawnia adresu kontrahenta (" + customerAddress.Nazwa1 + ") - Kontrahent nie istnieje w bazie XL-a");
                }
                else
                {
                    //Odsiewa adresy tylko te ktore maja takie same atrybuty.
                    
                    if (!isSpawning&&!CheckAddress(customerAddress))
                    {
                        // XLNowyAdres returns the new entry's handle in tabelaId. Tryb is set to
                        // -1 on a non-zero return code and to 0 on success, and XLZamknijAdres is
                        // then called with that same handle in both cases.
                        if (cdn_api.cdn_api.XLNowyAdres(sessionID, ref tabelaId, customerAddress) != 0)
                        {
                            log.Add(SynchroLogStatus.Error, "Błąd podczas dodawnia adresu kontrahenta o ID=" + customerAddress.KntNumer);
                            tagFinalize.Tryb = -1;
                        }
                        else
                        {
                            tagFinalize.Tryb = 0;
                        }
                        cdn_api.cdn_api.XLZamknijAdres(tabelaId, tagFinalize);
                    }
                }
                return;
            }
            catch (Exception ex)
            {
                // ID is still 0 here if the failure happened before the ID attribute was parsed.
                log.Add(SynchroLogStatus.Error, "Błąd podczas dodawnia adresu kontrahenta o ID=" + ID + " - " + ex.Message);
                throw (ex);
            }
            finally
            {
                // Runs on every path, including the early return and the rethrow, so the reader is
                // always closed.
                if (xmlReader != null)
                    xmlReader.Close();
            }
        }

        /// <summary>
        /// Loads the customer's rows from CDN.KntAdresy with KnA_GIDTyp 896, KnA_Wysylkowy 1 and
        /// KnA_DataArc 0, then filters them in memory. It returns true when any row matches Nazwa1,
        /// Nazwa2, Miasto, KodP, Ulica and Telefon1. Nazwa3, Wojewodztwo and Kraj are not compared,
        /// so an address that differs only in those fields counts as already existing.
        /// </summary>
        private bool CheckAddress(XLAdresInfo_20230 _AdresInfo)
        {
            bool istnieje = false;
            using (DBText db = new DBText(string.Format("SELECT KnA_GIDNumer, KnA_Nazwa1, KnA_Nazwa2, KnA_Miasto, KnA_KodP, KnA_Ulica, KnA_NipE, KnA_Telefon1 " +
                                                                                "FROM CDN.KntAdresy " +
                                                                                "WHERE KnA_KntNumer = {0} AND KnA_GIDTyp = 896 AND KnA_Wysylkowy = 1 AND KnA_DataArc = 0", DB.ParamName("@KntNumer"))))
            {
                db.Parameters.Add(DB.UtworzParametr("@KntNumer", DbType.Int32, 4, _AdresInfo.KntNumer, "", db.Cmd, DataRowVersion.Current));

                DataTable dtAdress = new DataTable("Address");
                db.FillDT(dtAdress);

                // Quotes are doubled to form valid DataTable.Select literals. A missing attribute
                // leaves its field null, which is compared as an empty string.
                string filter = "KnA_Nazwa1 = '" + (_AdresInfo.Nazwa1 ?? "").Replace("'", "''") + "' AND KnA_Nazwa2 = '" + (_AdresInfo.Nazwa2 ?? "").Replace("'", "''") + "' AND KnA_Miasto = '" + (_AdresInfo.Miasto ?? "").Replace("'", "''") + "' " +
                                 "AND KnA_KodP = '" + (_AdresInfo.KodP ?? "").Replace("'", "''") + "' AND KnA_Ulica = '" + (_AdresInfo.Ulica ?? "").Replace("'", "''") + "' AND KnA_Telefon1 = '" + (_AdresInfo.Telefon1 ?? "").Replace("'", "''") + "'"; 
                // DataTable.Select compares strings case-insensitively while the table's
                // CaseSensitive property keeps its default of false, so "Polna" matches a stored
                // "POLNA".
                DataRow[] dataRows = dtAdress.Select(filter);
                
                if (dataRows.Length != 0)
                {
                    istnieje = true;
                }
            }
            return istnieje;
        }

        /// <summary>
        /// Fills OsobaInfo from the element's attributes, adds the person, then processes each ZGD
        /// consent element. Unlike the address import, exceptions are logged here and not rethrown.
        /// A failing consent therefore stops the remaining ZGD elements, but the caller carries on.
        /// </summary>
        private void ImportCustomerPersons(string xmlData, int KntNumer)
        {
            XmlTextReader xmlReader = null;
            XmlParserContext xmlParserContext= null;

            OsobaInfo osoba = new OsobaInfo();
            ZgodaInfo zgoda = new ZgodaInfo();
            KanalInfo kanal = new KanalInfo();

            // LoginID starts at 0 and only changes if WypelnijOsobeZXMLa sets it; the error
            // message below reports whatever value it holds at that point.
            osoba.KntNumer = KntNumer;
            osoba.LoginID = 0;

            try
            {
                xmlParserContext = new XmlParserContext(null, null, null, XmlSpace.None);
                xmlReader = new XmlTextReader(xmlData, XmlNodeType.Element, xmlParserContext);
                xmlReader.MoveToContent();

                if (xmlReader.HasAttributes)
                {
                    xmlReader.MoveToFirstAttribute();

                    do
                    {
                        WypelnijOsobeZXMLa(xmlReader, osoba);
                    }
                    while (xmlReader.MoveToNextAttribute());

                    xmlReader.MoveToElement(); //Moves  the reader back to the element node.  
                }

                // The person is added before any consent, because DodajZgodeDoOsoby resolves the
                // person through the login identifiers held in osoba.
                DodajOsobe(osoba, 0); // Dodaje osobe Kontrahenta
                // ReadToDescendant finds the first ZGD at any depth below the element; with none,
                // only the person is added. ReadToNextSibling then moves only across ZGD elements
                // at that same depth.
                if (!xmlReader.ReadToDescendant("ZGD")) return;// nie ma zgod                
                do
                {
                    WypelnijZgodeOsobyZXMLa(xmlReader, zgoda);
                    // The same zgoda instance is refilled for each ZGD. A Stan of 1 adds the
                    // consent to the person, and any other value withdraws an existing consent
                    // with that VerID.
                    if (zgoda.Stan == 1) DodajZgodeDoOsoby(osoba, zgoda); // Dodaje zgode do osoby
                    else WycofajZgodeOsoby(zgoda);
                } while (xmlReader.ReadToNextSibling("ZGD"));
                return;
            }
            catch (Exception ex)
            {
                log.Add(SynchroLogStatus.Error, "Błąd podczas dodawania osoby kontrahenta o ID=" + osoba.LoginID + " - " + ex.Message);
            }
            finally
            {
                if (xmlReader != null)
                    xmlReader.Close();
            }
        }

        /// <summary>
        /// Finds the stored consent by VerID; an ID of 0 means there is nothing to withdraw, so it
        /// returns silently. The withdrawal date comes from DataOd, converted to a Clarion day
        /// number and passed as a string. A non-zero API code throws, and ImportCustomerPersons
        /// catches and logs that exception.
        /// </summary>
        private void WycofajZgodeOsoby(ZgodaInfo Zgoda)
        {
            XLModyfikujZgodeInfo_20230 pTagZgodaInfo = new XLModyfikujZgodeInfo_20230();

            pTagZgodaInfo.Wersja = 20230;
            pTagZgodaInfo.Id = GetZgodaOsobyID(Zgoda.VerID);
            if (pTagZgodaInfo.Id == 0) return;
            pTagZgodaInfo.DataWycofania = DataClarion(Zgoda.DataOd).ToString();
            int ret = cdn_api.cdn_api.XLModyfikujZgode(sessionID, pTagZgodaInfo);
            if (ret != 0)
            {
                throw new Exception("Błąd podczas wycofywania zgody " + Zgoda.VerID + " (" + ret + ").");
            }
        }

        /// <summary>
        /// Builds an XLZgodaInfo_20230 with ObiTyp 8211, fixed Tryb 2 and ESklepSync 1.
        /// GetKntNumeriLpOsoby fills ObiNumer and ObiLp through ref from the person's login
        /// identifiers, and the consent kind is looked up from VerID. The grant date is a Clarion
        /// day number, and a non-zero return code throws with that code.
        /// </summary>
        private void DodajZgodeDoOsoby(OsobaInfo Osoba, ZgodaInfo Zgoda)
        {
            XLZgodaInfo_20230 pTagZgodaInfo = new XLZgodaInfo_20230();

            pTagZgodaInfo.Wersja = 20230;
            pTagZgodaInfo.ObiTyp = 8211;
            GetKntNumeriLpOsoby(Osoba.LoginGIDNumer, Osoba.LoginID, ref pTagZgodaInfo.ObiNumer, ref pTagZgodaInfo.ObiLp);
            pTagZgodaInfo.RodzajZgody = GetRodzajZgodySlwID(Zgoda.VerID);           
            pTagZgodaInfo.DataUdzielenia = DataClarion(Zgoda.DataOd);
            pTagZgodaInfo.IP = Zgoda.IP;
            pTagZgodaInfo.Tryb = 2;
            pTagZgodaInfo.ESklepSync = 1;
            int ObiId = 0;

            int ret = cdn_api.cdn_api.XLNowaZgoda(sessionID, ref ObiId, pTagZgodaInfo);

            if (ret != 0)
            {
                throw new Exception("Błąd podczas dodawnia zgody " + Zgoda.VerID + " (" + ret + ").");
            }

            // Attachments are linked to the new consent, whose identifier XLNowaZgoda returns in ObiId.
            foreach(ZgodaZalaczniki _zal in Zgoda.Zalaczniki){
                // Each attachment entry runs its own lookup query and its own linking procedure.
                WczytajZalacznikiZGrupyZgody(ObiId, _zal.VerID);
            }
        }

        /// <summary>
        /// The query returns DAB_ID values from CDN.DaneBinarne joined to CDN.Picolog rows that
        /// have the given GUID and object type. Its parameters are added by
        /// WczytajZalacznikiZGrupy, so the command must be passed there before it runs. The command
        /// is disposed only after the IDs have been linked.
        /// </summary>
        private void WczytajZalacznikiZGrupyZgody(int ZgodaID, Guid guid)
        {        
            List<int> dabs;
            using (DBText db = new DBText(string.Format("SELECT DAB_ID FROM CDN.Picolog JOIN CDN.DaneBinarne ON DAB_DBGID = Pcl_ObiNumer WHERE Pcl_ObiektGUID = {0} AND Pcl_ObiTyp = {1}", DB.ParamName("@VerID"), DB.ParamName("@TypDABGrp"))))
            {
                dabs = WczytajZalacznikiZGrupy(guid, db);
                DodajZalacznikiDoZgodyNaOsobie(ZgodaID, dabs);
            }
        }

        private void DodajZalacznikiDoZgodyNaOsobie(int ZgodaID, List<int> DabIDZGrupy)
        {
            if (DabIDZGrupy == null) return;
            using (DBSp db = new DBSp("CDN.OFFLXLSrv_ImportDAO", 0))
            {
                db.Parameters.Add(DB.UtworzParametr("@FRSID", DbType.Int32, 4, branch.Centre.CentreID, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@DAO_ObiNumer", DbType.Int32, 4, ZgodaID, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@DAO_ObiTyp", DbType.Int16, 2, (short)6560, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@DAO_ObiLp", DbType.Int32, 4, 0, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@DAO_ZEWID", DbType.Int32, 4, 0, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@ZewTyp", DbType.Int32, 4, 0, "", db.Cmd, DataRowVersion.Current));
                db.Parameters.Add(DB.UtworzParametr("@DAO_DABID", DbType.Int32, 4, 0, "", db.Cmd, DataRowVersion.Current));

                foreach (int DabID in DabIDZGrupy)
                {
                    db.Parameters["@DAO_DABID"].Value = DabID;
                    db.ExecNonQuery();
                }
            }
        }

        private List<int> WczytajZalacznikiZGrupy(Guid guid, DBText sp)
        {
            List<int> dabs = new List<int>(); ;                               
            sp.Parameters.Add(DB.UtworzParametr("@VerID", DbType.String, 256, guid.ToString(), "", sp.Cmd, DataRowVersion.Current));
            sp.Parameters.Add(DB.UtworzParametr("@TypDABGrp", DbType.Int32, 4, -14400, "", sp.Cmd, DataRowVersion.Current));            
            DataTable Dt = new DataTable("Zalaczniki");
            sp.FillDT(Dt);
            string filter = "1=1";
            DataRow[] dataRows = Dt.Select(filter);

            if (dataRows.Length != 0)
            {
                foreach (DataRow dr in dataRows)
                {
                    foreach (DataColumn t in Dt.Columns)
                    {
                        dabs.Add(Convert.ToInt32(dr[t]));
                    }
                }
                return dabs;
            }
            else
                return null;
        }

        /// <summary>
        /// Konwersja daty na datę Clarion używaną w XL
        /// </summary>
        /// <param name="Data"></param>
        /// <returns></returns>
        private static Int32 DataClarion(DateTime Data)
        {
            // Counts whole days from 1800-12-28. For example, 1801-01-01 gives 4, the time of day
            // is dropped so 1801-01-01 18:00 also gives 4, and earlier dates give negative
            // numbers.
            DateTime bazowa = new DateTime(1800, 12, 28);
            return (Int32)(Data - bazowa).Days;
        }

        /// <summary>
        /// Returns true on an empty element such as &lt;ZGD/&gt;, or on a ZGD end tag; any other
        /// node gives false.
        /// </summary>
        private static bool CzyKoniecWezlaZGD(XmlTextReader xmlReader)
        {
            return xmlReader.IsEmptyElement || (xmlReader.Name.Equals("ZGD") && xmlReader.NodeType.Equals(XmlNodeType.EndElement));
        }

        private void DodajKanal(KanalInfo Kanal)
        {
        }

        /// <summary>
        /// The ID attribute must be GUID text; new Guid throws ArgumentNullException when the
        /// attribute is missing and FormatException when it is malformed. Typ uses TryParse, so a
        /// missing or invalid value leaves Kanal.Typ at 0.
        /// </summary>
        private static void WypelnijKanalZXMLa(XmlTextReader xmlReader, KanalInfo Kanal)
        {
            Kanal.ID = new Guid(xmlReader.GetAttribute("ID"));
            Int16.TryParse(xmlReader.GetAttribute("Typ"), out Kanal.Typ);
        }
        
        private void DodajRodzajZgody(ZgodaInfo Zgoda)
        {
            int NewSlwID = 0;
            int NewSlwIDVer = 0;

            try
            {
                ZgodaTlumaczenia translate = Zgoda.Tlumaczenia.Find(x => x.JezykID == 1);
                if (translate == null) { translate = new ZgodaTlumaczenia(); }
                using (DBSp db = new DBSp("CDN.ESKLEP_ImportRodzajowZgod", 0))
                {
                    db.Parameters.Add(DB.UtworzParametr("@eSklepID", DbType.Int32, 4, branch.PicoID, "", db.Cmd, DataRowVersion.Current));
                    db.Parameters.Add(DB.UtworzParametr("@RodzajID", DbType.String, 38, Zgoda.ID.ToString(), "", db.Cmd, DataRowVersion.Current));
                    db.Parameters.Add(DB.UtworzParametr("@RodzajVerID", DbType.String, 38, Zgoda.VerID.ToString(), "", db.Cmd, DataRowVersion.Current));
                    db.Parameters.Add(DB.UtworzParametr("@Kategoria", DbType.Int32, 4, MapujKatZgodyEsklepNaXL(Zgoda.Kategoria), "", db.Cmd, DataRowVersion.Current));
                    db.Parameters.Add(DB.UtworzParametr("@Nazwa", DbType.String, 256, translate.Nazwa, "", db.Cmd, DataRowVersion.Current));
                    db.Parameters.Add(DB.UtworzParametr("@Tresc", DbType.String, 2048, translate.Tresc, "", db.Cmd, DataRowVersion.Current));
                    // DataOd is passed as whole seconds since 1990-01-01; for example, 1990-01-02
                    // 00:00 gives 86400. This reference point differs from the one DataClarion
                    // uses.
                    db.Parameters.Add(DB.UtworzParametr("@DataOd", DbType.Int32, 4, (int)(Zgoda.DataOd - new System.DateTime(1990, 1, 1)).TotalSeconds, "", db.Cmd, DataRowVersion.Current));
                    IDbDataParameter pSlwID = DB.UtworzParametr("@SlwId", DbType.Int32, 4, 0, "", db.Cmd, DataRowVersion.Current);
                    pSlwID.Direction = ParameterDirection.Output;
                    db.Parameters.Add(pSlwID);
                    IDbDataParameter pSlwIDVer = DB.UtworzParametr("@SlwVerId", DbType.Int32, 4, 0, "", db.Cmd, DataRowVersion.Current);
                    pSlwIDVer.Direction = ParameterDirection.Output;
                    db.Parameters.Add(pSlwIDVer);
                    db.ExecNonQuery();
                    // DBNull output values become 0, and translations are added only for
                    // identifiers that are not 0, once for each.
                    NewSlwID = (System.DBNull.Value.Equals(pSlwID.Value) ? 0 : Convert.ToInt32(pSlwID.Value));
                    NewSlwIDVer = (System.DBNull.Value.Equals(pSlwIDVer.Value) ? 0 : Convert.ToInt32(pSlwIDVer.Value));
                    if (NewSlwID != 0) DodajTlumaczeniaRodzajowZgod(Zgoda, NewSlwID);
                    if (NewSlwIDVer != 0) DodajTlumaczeniaRodzajowZgod(Zgoda, NewSlwIDVer);
                }
            }
            catch (Exception ex)
            {
                this.log.Add(SynchroLogStatus.Error, "Błąd podczas dodawania rodzaju zgody - (" + ex.Message + ")");
            }
        }
        private static void DodajTlumaczeniaRodzajowZgod(ZgodaInfo Zgoda, int SlwId)
        {
            // For each translation other than language 1, the same command runs twice: first with
            // PoleTlm 2 and the name, then with PoleTlm 3 and the content. The characters è, À and
            // à are replaced with e, A and a first, so "Crème" becomes "Creme". A null Nazwa or
            // Tresc throws NullReferenceException.
            foreach (ZgodaTlumaczenia translate in Zgoda.Tlumaczenia.FindAll( x => x.JezykID != 1 ))
            {
                using (DBSp db = new DBSp("CDN.ESKLEP_ImportTlumaczenRodzajowZgod", 0))
                {
                    db.Parameters.Add(DB.UtworzParametr("@SlwId", DbType.Int32, 4, SlwId, "", db.Cmd, DataRowVersion.Current));
                    db.Parameters.Add(DB.UtworzParametr("@PoleTlm", DbType.Int16, 2, 2, "", db.Cmd, DataRowVersion.Current));
                    db.Parameters.Add(DB.UtworzParametr("@JezykSklepID", DbType.Int16, 2, translate.JezykID, "", db.Cmd, DataRowVersion.Current));
                    db.Parameters.Add(DB.UtworzParametr("@Tekst", DbType.String, 2048, translate.Nazwa.Replace("è", "e").Replace("\u00C0", "A").Replace("à", "a"), "", db.Cmd, DataRowVersion.Current));

                    db.ExecNonQuery();
                    db.Parameters["@PoleTlm"].Value = 3;
                    db.Parameters["@Tekst"].Value = translate.Tresc.Replace("è", "e").Replace("\u00C0", "A").Replace("à", "a");
                    db.ExecNonQuery();
                }
            }
        }

        /// <summary>
        /// Category values outside 1–7 pass through unchanged; for example, 9 returns 9. Categories
        /// 1, 6 and 7 all map to 0.
        /// </summary>
        private short MapujKatZgodyEsklepNaXL(short KategoriaeSklep)
        {
            short KategoriaeXL = KategoriaeSklep;
            //Kategoria | e - sklep | Optima
            //Marketing | 1         | 0 - Marketingowa
            //Biznesowe | 2         | 5 - Rozliczenia
            //Informacje | 3        | 4 - Wysyłka
            //IO Transakcje | 4     | 1 - Biznesowa
            //RODO Handlowe | 5     | 3 - Regulaminowa
            //F.RejHandlowy | 6     | 0 - Marketingowa
            //F.RejRozliczenia | 7  | 0 - Marketingowa
            //eSklep mapowanie
            switch (KategoriaeSklep)
            {
                case 1: //Marketing
                    KategoriaeXL = 0;//Marketingowa
                    break;
                case 2: //Biznesowe
                    KategoriaeXL = 5;//Rozliczenia
                    break;
                case 3: //Informacje
                    KategoriaeXL = 4;//Wyslka
                    break;
                case 4: //IO_Transakcje
                    KategoriaeXL = 1;//Biznesowa
                    break;
                case 5: //RODO_Handlowe
                    KategoriaeXL = 3;// Regulaminowe
                    break;
                case 6:
                    KategoriaeXL = 0;//Marketingowa
                    break;
                case 7:
                    KategoriaeXL = 0;//Marketingowa
                    break;
                default:
                    break;
            }
            return KategoriaeXL;
        }
    }
}
