/*
 * Pulls one XML package from the e-shop branch, writes its contents into the ERP database, and
 * holds helpers that each work on a single record. ImportXml drives the run. It opens a log group,
 * downloads the document and hands each kind of element to its importer in a fixed order, ending
 * with the complaint dictionary and complaints. It closes the group and stops the log even when a
 * step throws. UpdateAddress looks for a matching existing customer address before creating one
 * through cdn_api, and writes the found identifiers back into the caller's address struct.
 * UpdateOrder and DodajOsobe each pass values to one stored procedure, and ImportDemandDict may
 * call one; the shared branch object supplies the shop ID wherever it is sent.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml;
using FenlaVex;
using Dalnerix.LORDAVEL.Offline.DataAccess.Common;
using Dalnerix.LORDAVEL.Offline.DataAccess.DataObjects;
using GarleNor;

namespace Dalnerix.LORDAVEL.Offline.Synchro
{
    public partial class SynchroEShopBranch
    {
        /// <summary>
        /// Aktualizacja zamówienia
        /// </summary>
        /// <param name="_orderID"></param>
        /// <param name="_orderNumber"></param>
        private void UpdateOrder(int _orderID, int _orderNumber)
        {
            // Links the order to the e-shop by passing the branch's shop ID, the fixed object type
            // 960, and the order number and ID to the procedure. Nothing is returned, and an error
            // from the call is not caught here, so it reaches the caller.
            using (DBSp spESklep_AktualizujObiekt = new DBSp("CDN.ESKLEP_AktualizujObiekt", 0))
            {
                spESklep_AktualizujObiekt.Parameters.Add(DBSp.UtworzParametr("@ESklepID", DbType.Int32, 4, branch.PicoID, "", spESklep_AktualizujObiekt.Cmd, DataRowVersion.Current));
                spESklep_AktualizujObiekt.Parameters.Add(DBSp.UtworzParametr("@ObiTyp", DbType.Int32, 4, 960, "", spESklep_AktualizujObiekt.Cmd, DataRowVersion.Current));
                spESklep_AktualizujObiekt.Parameters.Add(DBSp.UtworzParametr("@ObiNumer", DbType.Int32, 4, _orderNumber, "", spESklep_AktualizujObiekt.Cmd, DataRowVersion.Current));
                spESklep_AktualizujObiekt.Parameters.Add(DBSp.UtworzParametr("@ObiektID", DbType.Int32, 4, _orderID, "", spESklep_AktualizujObiekt.Cmd, DataRowVersion.Current));
                spESklep_AktualizujObiekt.ExecNonQuery();
            }
        }

        /// <summary>
        /// Finds or creates an address for the customer in _AdresInfo. When a matching existing row
        /// is found, its GIDTyp, GIDNumer and GIDLp are written back through the ref parameter and
        /// nothing is created. Otherwise a new address is added through cdn_api and then closed. A
        /// KntNumer of 0 skips the lookup, so a new address is always created. A failed create is
        /// logged, and the method returns without throwing.
        /// </summary>
        private void UpdateAddress(ref cdn_api.XLAdresInfo_20230 _AdresInfo)
        {
            cdn_api.XLZamkniecieAdresuInfo_20230 XLZamkniecieAdresuInfo = new cdn_api.XLZamkniecieAdresuInfo_20230();

            IDbConnection DBConn = DBConnect.UstawPolaczenieSQL(this.connectionString);
            // Set to 20230, the same number as the suffix of the struct type, before the struct is
            // handed to XLZamknijAdres.
            XLZamkniecieAdresuInfo.Wersja = 20230;

            // Receives the handle that XLNowyAdres gives the new address; XLZamknijAdres is then
            // called with it.
            int Guid = 0;
            // Set only when the in-memory match finds a row; it alone decides whether a new
            // address is created.
            bool addressExist = false;

            try
            {
                // Opened here and closed in the finally block, which also runs on the early return
                // after a failed create.
                DBConn.Open();

                if (_AdresInfo.KntNumer != 0)
                {
                    // Shipping addresses: only type 896 rows flagged KnA_Wysylkowy = 1 and not
                    // archived (KnA_DataArc = 0). Only this query also returns KnA_Email, so only
                    // the shipping match can compare e-mail.
                    string sqlScriptWysylkowy = "SELECT  KnA_GIDTyp, KnA_GIDNumer, KnA_GIDLp, KnA_Nazwa1, KnA_Nazwa2, KnA_nazwa3, KnA_Miasto, KnA_KodP, KnA_Ulica, KnA_Adres, KnA_NipE, KnA_Telefon1, KnA_Email FROM CDN.KntAdresy WHERE KnA_KntNumer = {0} AND KnA_GIDTyp = 896 AND KnA_Wysylkowy = 1 AND KnA_DataArc = 0 ";
                    // Other addresses: rows of type 896 or 864 that are not shipping addresses and
                    // not archived. There is no e-mail column, so the match below leaves e-mail
                    // out.
                    string sqlScriptAll = "SELECT KnA_GIDTyp, KnA_GIDNumer, KnA_GIDLp, KnA_Nazwa1, KnA_Nazwa2, KnA_Nazwa3, KnA_Miasto, KnA_KodP, KnA_Ulica, KnA_Adres, KnA_NipE, KnA_Telefon1 FROM CDN.KntAdresy WHERE KnA_KntNumer = {0} AND KnA_GIDTyp IN (896,864) AND KnA_Wysylkowy = 0 AND KnA_DataArc = 0 ";
                    string sqlScript = "";
                    if (_AdresInfo.Wysylkowy == 1)
                    {
                        sqlScript = sqlScriptWysylkowy;
                    }
                    else
                    {
                        sqlScript = sqlScriptAll;
                    }

                    // The {0} placeholder becomes the provider's parameter name for @KntNumer, so
                    // the customer number is bound as a parameter rather than pasted into the SQL
                    // text.
                    using (DBText sqlSelectAddress = new DBText(string.Format(sqlScript, DB.ParamName("@KntNumer"))))
                    {
                        sqlSelectAddress.Parameters.Add(DBText.UtworzParametr("@KntNumer", DbType.Int32, 4, _AdresInfo.KntNumer, "", sqlSelectAddress.Cmd, DataRowVersion.Current));

                        DataTable dtAddress = new DataTable("Address");

                        // Loads every candidate row for this customer; the choice between them is
                        // made in memory below.
                        sqlSelectAddress.FillDT(dtAddress);

                        // This is a DataTable.Select filter, not SQL. Single quotes are doubled so
                        // a value like O'Neil becomes O''Neil and stays a literal. A field the
                        // message left unset (null) is compared as an empty string.
                        string searchAddressQuery = "";
                        // Both filters compare names 1 and 2, city, postal code, street and tax
                        // number, and the shipping variant also compares e-mail. Any differing
                        // field means no match, which leads to a new address being created.
                        if (_AdresInfo.Wysylkowy == 1)
                        {
                            searchAddressQuery = "KnA_Nazwa1 = '" + (_AdresInfo.Nazwa1 ?? string.Empty).Replace("'", "''") + "' AND KnA_Nazwa2 = '" + (_AdresInfo.Nazwa2 ?? string.Empty).Replace("'", "''") + "' AND KnA_Miasto = '" + (_AdresInfo.Miasto ?? string.Empty).Replace("'", "''") + "' AND KnA_KodP = '" + (_AdresInfo.KodP ?? string.Empty) + "' AND KnA_Ulica = '" + (_AdresInfo.Ulica ?? string.Empty).Replace("'", "''") + "' AND KnA_NipE = '" + (_AdresInfo.NipE ?? string.Empty).Replace("'", "''") + "' AND KnA_Email = '" + (_AdresInfo.EMail ?? string.Empty).Replace("'", "''") + "'";
                        }
                        else
                        {
                            searchAddressQuery = "KnA_Nazwa1 = '" + (_AdresInfo.Nazwa1 ?? string.Empty).Replace("'", "''") + "' AND KnA_Nazwa2 = '" + (_AdresInfo.Nazwa2 ?? string.Empty).Replace("'", "''") + "' AND KnA_Miasto = '" + (_AdresInfo.Miasto ?? string.Empty).Replace("'", "''") + "' AND KnA_KodP = '" + (_AdresInfo.KodP ?? string.Empty) + "' AND KnA_Ulica = '" + (_AdresInfo.Ulica ?? string.Empty).Replace("'", "''") + "' AND KnA_NipE = '" + (_AdresInfo.NipE ?? string.Empty).Replace("'", "''") + "'";
                        }

                        // Phone is compared only when Telefon1 is not the empty string. A null
                        // Telefon1 also passes this test and adds a condition for an empty phone,
                        // because null is turned into an empty string before quoting.
                        searchAddressQuery += _AdresInfo.Telefon1 != string.Empty ? string.Format(" AND KnA_Telefon1 = '{0}'", (_AdresInfo.Telefon1 ?? string.Empty).Replace("'", "''")) : "";

                        // Runs against the rows already loaded, with no further database call.
                        DataRow[] addresses = dtAddress.Select(searchAddressQuery);

                        // When several rows match, a type 896 row is preferred: the matches are
                        // ordered by type, 896 before 864, and the first one is reused.
                        if (addresses.Length > 0)
                        {
                            addressExist = true;

                            if (addresses.Length > 1)
                            {
                                addresses = dtAddress.Select(searchAddressQuery, "KnA_GIDTyp DESC");
                            }

                            // ItemArray positions 0, 1 and 2 follow the SELECT column order:
                            // KnA_GIDTyp, KnA_GIDNumer, KnA_GIDLp. Reordering the query columns
                            // would change what lands in these fields.
                            _AdresInfo.GIDTyp = Convert.ToInt32(addresses[0].ItemArray.GetValue(0));
                            // The firm part of the identifier is taken from the customer's
                            // KntFirma, not from the address row.
                            _AdresInfo.GIDFirma = _AdresInfo.KntFirma;
                            _AdresInfo.GIDNumer = Convert.ToInt32(addresses[0].ItemArray.GetValue(1));
                            _AdresInfo.GIDLp = Convert.ToInt32(addresses[0].ItemArray.GetValue(2));
                        }
                    }
                }


                // Also reached when KntNumer is 0, since then no lookup runs.
                if (!addressExist)
                {
                    // Creates the address in the session held in sessionID; any nonzero r is
                    // treated as failure.
                    int r = cdn_api.cdn_api.XLNowyAdres(this.sessionID, ref Guid, _AdresInfo);

                    if (r != 0)
                    {
                        // The return code goes into the log message, and the method then leaves
                        // without calling XLZamknijAdres and without throwing.
                        log.Add(SynchroLogStatus.Error, "Błąd podczas dodawania adresu - NowyAdres(" + r.ToString() + ")");
                        return;
                    }
                    // Closes the address opened by XLNowyAdres, using the handle it returned in
                    // Guid.
                    cdn_api.cdn_api.XLZamknijAdres(Guid, XLZamkniecieAdresuInfo);
                }

            }
            finally
            {
                DBConn.Close();
            }
        }

        /// <summary>
        /// Sends one contact person of a customer to CDN.ESKLEP_ImportKns, together with the shop
        /// ID, firm ID, customer number and the caller's address ID. Any exception is logged and
        /// swallowed, so a failed person does not stop the caller.
        /// </summary>
        private void DodajOsobe(OsobaInfo _Osoba, int _AdresID)
        {
            try
            {
                using (DBSp spESklep_AktualizujObiekt = new DBSp("CDN.ESKLEP_ImportKns", 0))
                {
                    spESklep_AktualizujObiekt.Parameters.Add(DBSp.UtworzParametr("@ESklepID", DbType.Int32, 4, branch.PicoID, "", spESklep_AktualizujObiekt.Cmd, DataRowVersion.Current));
                    spESklep_AktualizujObiekt.Parameters.Add(DBSp.UtworzParametr("@LoginGIDNumer", DbType.Int32, 4, _Osoba.LoginGIDNumer, "", spESklep_AktualizujObiekt.Cmd, DataRowVersion.Current));
                    spESklep_AktualizujObiekt.Parameters.Add(DBSp.UtworzParametr("@LoginID", DbType.Int32, 4, _Osoba.LoginID, "", spESklep_AktualizujObiekt.Cmd, DataRowVersion.Current));
                    spESklep_AktualizujObiekt.Parameters.Add(DBSp.UtworzParametr("@LoginImie", DbType.String, 50, _Osoba.Imie, "", spESklep_AktualizujObiekt.Cmd, DataRowVersion.Current));
                    spESklep_AktualizujObiekt.Parameters.Add(DBSp.UtworzParametr("@LoginNaz", DbType.String, 50, _Osoba.Nazwisko, "", spESklep_AktualizujObiekt.Cmd, DataRowVersion.Current));
                    spESklep_AktualizujObiekt.Parameters.Add(DBSp.UtworzParametr("@LoginTel", DbType.String, 50, _Osoba.Telefon, "", spESklep_AktualizujObiekt.Cmd, DataRowVersion.Current));
                    spESklep_AktualizujObiekt.Parameters.Add(DBSp.UtworzParametr("@LoginEmail", DbType.String, 192, _Osoba.eMail, "", spESklep_AktualizujObiekt.Cmd, DataRowVersion.Current));
                    spESklep_AktualizujObiekt.Parameters.Add(DBSp.UtworzParametr("@LoginAdmin", DbType.Int16, 1, _Osoba.LoginAdmin, "", spESklep_AktualizujObiekt.Cmd, DataRowVersion.Current));
                    spESklep_AktualizujObiekt.Parameters.Add(DBSp.UtworzParametr("@FirmaID", DbType.Int32, 4, branch.CompanyId, "", spESklep_AktualizujObiekt.Cmd, DataRowVersion.Current));
                    spESklep_AktualizujObiekt.Parameters.Add(DBSp.UtworzParametr("@KntNumer", DbType.Int32, 4, _Osoba.KntNumer, "", spESklep_AktualizujObiekt.Cmd, DataRowVersion.Current));
                    spESklep_AktualizujObiekt.Parameters.Add(DBSp.UtworzParametr("@AdresID", DbType.Int32, 4, _AdresID, "", spESklep_AktualizujObiekt.Cmd, DataRowVersion.Current));

                    // Output parameter; its starting value 0 is replaced by whatever the procedure
                    // returns.
                    IDbDataParameter parKnsSyncID = DBSp.UtworzParametr("@KnsSyncID", DbType.Int32, 4, 0, "", spESklep_AktualizujObiekt.Cmd, DataRowVersion.Current);
                    parKnsSyncID.Direction = ParameterDirection.Output;
                    spESklep_AktualizujObiekt.Parameters.Add(parKnsSyncID);

                    spESklep_AktualizujObiekt.ExecNonQuery();

                    // A DBNull result leaves LoginGIDNumer at the value that was sent in
                    // @LoginGIDNumer.
                    if (!parKnsSyncID.Value.Equals(DBNull.Value))
                    {
                        // The returned sync ID becomes the person's LoginGIDNumer.
                        _Osoba.LoginGIDNumer = System.Convert.ToInt32(parKnsSyncID.Value);
                    }
                }
            }
            catch (Exception ex)
            {
                log.Add(SynchroLogStatus.Error, "Błąd podczas dodawania osoby - (" + ex.Message + ")");
            }

        }


        /// <summary>
        /// Metoda pobiera dane z e-Sklepu w formie dokumentu xml i importuje je do bazy.
        /// </summary>
        /// <returns>Identyfikator logu,</returns>
        public int ImportXml()
        {
            // A log started earlier is reused; a new one is started only while LogId is 0.
            if (log.LogId == 0)
                log.LogId = log.Start();

            //Grupujemy
            log.AddGroup("Import danych z oddziału CDN e-Sklep o ID=" + branch.PicoID);

            try
            {
                XLPdfTypeID = GetPDFTypeID();
                ////Pobranie informacji z e-Sklepu w formie dokumentu xml.
                string xml = eShopClient.ReceiveToMemory(branch.ISklepId, branch.Hash, branch.AutoSynchroServer);

                ////Załadowanie pobranych informacji do dokumentu typu Xml.
                XmlDocument xmlDoc = new XmlDocument();
                // A download or parse failure throws here and goes to the catch below, which logs
                // the error and rethrows it.
                xmlDoc.LoadXml(xml);

                //blok informacji - import nie wymagany
                XmlNodeList octINFOBLOK = xmlDoc.GetElementsByTagName("INFOBLOK");
                // Only the first INFOBLOK is imported. If the document has none, indexing gives
                // null, and reading OuterXml throws, which ends the whole import through the
                // catch.
                ImportInfoBlock(octINFOBLOK[0].OuterXml);

                //potwierdzenie odeberania - import nie wymagany.
                XmlNodeList potwierdzenie = xmlDoc.GetElementsByTagName("PTW");
                // GetElementsByTagName matches elements at any depth, so every PTW in the document
                // is imported, each one as its own fragment.
                for (int k = 0; k < potwierdzenie.Count; k++)
                {
                    ImportConfirmation(potwierdzenie[k].OuterXml);
                }

                //rodzaje zgód
                XmlNodeList rodzajeZgodRozszerzonych = xmlDoc.GetElementsByTagName("ZGD");

                for (int k = 0; k < rodzajeZgodRozszerzonych.Count; k++)
                {
                    // Only ZGD elements whose grandparent is ROOT are taken. ZGD elements found at
                    // any other depth are skipped.
                    if (rodzajeZgodRozszerzonych[k].ParentNode.ParentNode.Name.Equals("ROOT"))
                    {
                        ImportRodzajowZgod(rodzajeZgodRozszerzonych[k].OuterXml);
                    }
                }

                XmlNodeList zalacznikiZgod = xmlDoc.GetElementsByTagName("ZDP");

                for (int k = 0; k < zalacznikiZgod.Count; k++)
                {
                    // Same grandparent check as for ZGD, applied to ZDP elements.
                    if (zalacznikiZgod[k].ParentNode.ParentNode.Name.Equals("ROOT"))
                    {
                        ImportZalacznikowDlaZgod(zalacznikiZgod[k].OuterXml);
                    }
                }

                //kontrahenci
                XmlNodeList octKNT = xmlDoc.GetElementsByTagName("KNT");
                for (int k = 0; k < octKNT.Count; k++)
                {
                    // The customer is imported first because the persons below are linked to the
                    // ID it returns.
                    int newCustomerId = ImportCustomer(octKNT[k].OuterXml);

                    // Each child of a KNTP element is imported as a contact person of the customer
                    // just imported.
                    foreach (XmlNode nodeKNT in octKNT[k].ChildNodes)
                    {
                        if (nodeKNT.Name.Equals("KNTP"))
                        {
                            foreach (XmlNode nodeKontaktowa in nodeKNT.ChildNodes)
                            {
                                ImportCustomerPersons(nodeKontaktowa.OuterXml, newCustomerId);
                            }
                        }
                    }
                }

                //adresy kontrahentów 
                XmlNodeList octKNA = xmlDoc.GetElementsByTagName("KNA");
                // Addresses are imported only after all customers and their persons have been
                // processed.
                for (int k = 0; k < octKNA.Count; k++)
                {
                    ImportCustomerAdress(octKNA[k].OuterXml);
                }

                //zamówienia
                XmlNodeList octZAM = xmlDoc.GetElementsByTagName("ZAM");
                // Orders follow customers and addresses in this sequence.
                for (int k = 0; k < octZAM.Count; k++)
                {
                    ImportOrder(octZAM[k].OuterXml);
                }

                //definicje żądań
                XmlNodeList octRED = xmlDoc.GetElementsByTagName("RED");
                // Each RED node is passed as an XmlNode, not as text like the other elements.
                for (int k = 0; k < octRED.Count; k++)
                {
                    ImportDemandDict(octRED[k]);
                }

                //żądania
                XmlNodeList octREK = xmlDoc.GetElementsByTagName("REK");
                for (int k = 0; k < octREK.Count; k++)
                {
                    // Every complaint also receives the full list of RED nodes.
                    ImportComplaint(octREK[k].OuterXml, octRED);
                }

                // Returned from inside try; the finally block still closes the group and stops the
                // log before the value reaches the caller.
                return log.LogId;
            }
            catch (Exception ex)
            {
                // A failure in any step ends the whole import, so later element kinds are not
                // processed. The error is logged and the exception rethrown.
                log.Add(SynchroLogStatus.Error, "Błąd podczas importu danych - " + ex.Message);
                throw ex;
            }
            finally
            {
                // Runs on both success and failure, so the group opened above is always closed.
                log.CloseGroup();
                log.Stop();
            }
        }

        /// <summary>
        /// Parses one ZDP fragment and stores each consent record through DodajRodzajZgody, the
        /// same call used for ZGD. One ZgodaInfo is reused for every element, so the ID in an error
        /// message is the one filled last. Errors are logged and rethrown, and the reader is closed
        /// in every case.
        /// </summary>
        private void ImportZalacznikowDlaZgod(string xmlData)
        {
            XmlParserContext context = null;
            XmlTextReader r = null;

            ZgodaInfo zgoda = new ZgodaInfo();

            try
            {

                context = new XmlParserContext(null, null, null, XmlSpace.None);
                // Parses the string as an element fragment rather than as a whole document.
                r = new XmlTextReader(xmlData, XmlNodeType.Element, context);
                // Moves to the first element so that HasAttributes reads that element's
                // attributes.
                r.MoveToContent();

                // An element without attributes is skipped, and nothing is stored.
                if (r.HasAttributes)
                {
                    do
                    {
                        // The loop continues while a following ZDP sibling exists in the fragment.
                        WypelnijZgodeZXMLa(r, zgoda);
                        DodajRodzajZgody(zgoda);
                    } while (r.ReadToNextSibling("ZDP"));
                }
            }
            catch (Exception ex)
            {
                log.Add(SynchroLogStatus.Error, "Błąd podczas dodawnia definicji zgody o ID=" + zgoda.ID + " - " + ex.Message);
                throw ex;
            }
            finally
            {
                if (r != null)
                {
                    r.Close();
                }
            }
        }

        /// <summary>
        /// Same steps as ImportZalacznikowDlaZgod, but over ZGD elements and their ZGD siblings.
        /// </summary>
        private void ImportRodzajowZgod(string xmlData)
        {
            XmlParserContext context = null;
            XmlTextReader r = null;

            ZgodaInfo zgoda = new ZgodaInfo();

            try
            {

                context = new XmlParserContext(null, null, null, XmlSpace.None);
                r = new XmlTextReader(xmlData, XmlNodeType.Element, context);
                r.MoveToContent();

                if (r.HasAttributes)
                {
                    do
                    {
                        WypelnijZgodeZXMLa(r, zgoda);
                        DodajRodzajZgody(zgoda);
                    } while (r.ReadToNextSibling("ZGD"));
                }
            }
            catch (Exception ex)
            {
                log.Add(SynchroLogStatus.Error, "Błąd podczas dodawnia definicji zgody o ID=" + zgoda.ID + " - " + ex.Message);
                throw ex;
            }
            finally
            {
                if (r != null)
                {
                    r.Close();
                }
            }
        }

        /// <summary>
        /// Maps one complaint dictionary entry from a RED node onto the ERP dictionary through
        /// CDN.ESKLEP_AktualizujSlwReklamacje. Entries whose RekTypID is neither 0 nor 1 are
        /// ignored. Three e-shop names paired with a fixed ID are stored under a fixed ERP name.
        /// Other entries are written with the same name on both sides, and only when RekJezykID is
        /// 1.
        /// </summary>
        public void ImportDemandDict(XmlNode demandNode)
        {
            XmlAttributeCollection xar = demandNode.Attributes;

            // A missing or non-numeric attribute throws here, before anything is written, and the
            // exception is not caught in this method.
            int rekSlownikID = int.Parse(xar["RekSlownikID"].Value);
            int rekTypID = int.Parse(xar["RekTypID"].Value);
            int rekJezykID = int.Parse(xar["RekJezykID"].Value);
            string rekNazwa = xar["RekNazwa"].Value;

            if (rekTypID != 1 && rekTypID != 0)
            {
                return;
            }

            // A name counts as a special case only together with its expected ID; a matching name
            // with another ID breaks out of the switch and takes the generic path. Example:
            // Wymiana with RekSlownikID 3 is stored as Wymiana na nowy. Wymiana with ID 7 and
            // RekJezykID 1 is stored as Wymiana under ID 7.
            switch (rekNazwa)
            {
                case "Naprawa":
                    if (rekSlownikID == 2)
                    {
                        using (DBSp spESklep_AktualizujSlwReklamacje = new DBSp("CDN.ESKLEP_AktualizujSlwReklamacje", 0))
                        {
                            try
                            {
                                spESklep_AktualizujSlwReklamacje.Parameters.Add(DBSp.UtworzParametr("@RekNazwa", DbType.String, 256, "Usunięcie wad", "", spESklep_AktualizujSlwReklamacje.Cmd, DataRowVersion.Current));
                                spESklep_AktualizujSlwReklamacje.Parameters.Add(DBSp.UtworzParametr("@RekSlownikID", DbType.Int32, 4, 2, "", spESklep_AktualizujSlwReklamacje.Cmd, DataRowVersion.Current));
                                spESklep_AktualizujSlwReklamacje.Parameters.Add(DBSp.UtworzParametr("@RekNazwaESklep", DbType.String, 256, "Naprawa", "", spESklep_AktualizujSlwReklamacje.Cmd, DataRowVersion.Current));
                                spESklep_AktualizujSlwReklamacje.ExecNonQuery();
                            }
                            catch (Exception ex)
                            {
                                log.Add(SynchroLogStatus.Error, "Błąd podczas aktualizacji słownika żądań (1) - " + ex.Message);
                                throw ex;
                            }
                        }
                        // Returns so that the generic update below does not write the same entry a
                        // second time.
                        return;
                    }
                    break;

                case "Wymiana":
                    if (rekSlownikID == 3)
                    {
                        using (DBSp spESklep_AktualizujSlwReklamacje = new DBSp("CDN.ESKLEP_AktualizujSlwReklamacje", 0))
                        {
                            try
                            {
                                spESklep_AktualizujSlwReklamacje.Parameters.Add(DBSp.UtworzParametr("@RekNazwa", DbType.String, 256, "Wymiana na nowy", "", spESklep_AktualizujSlwReklamacje.Cmd, DataRowVersion.Current));
                                spESklep_AktualizujSlwReklamacje.Parameters.Add(DBSp.UtworzParametr("@RekSlownikID", DbType.Int32, 4, 3, "", spESklep_AktualizujSlwReklamacje.Cmd, DataRowVersion.Current));
                                spESklep_AktualizujSlwReklamacje.Parameters.Add(DBSp.UtworzParametr("@RekNazwaESklep", DbType.String, 256, "Wymiana", "", spESklep_AktualizujSlwReklamacje.Cmd, DataRowVersion.Current));
                                spESklep_AktualizujSlwReklamacje.ExecNonQuery();
                            }
                            catch (Exception ex)
                            {
                                log.Add(SynchroLogStatus.Error, "Błąd podczas aktualizacji słownika żądań (1) - " + ex.Message);
                                throw ex;
                            }
                        }
                        return;
                    }
                    break;

                case "Zwrot zapłaty":
                    if (rekSlownikID == 4)
                    {
                        using (DBSp spESklep_AktualizujSlwReklamacje = new DBSp("CDN.ESKLEP_AktualizujSlwReklamacje", 0))
                        {
                            try
                            {
                                spESklep_AktualizujSlwReklamacje.Parameters.Add(DBSp.UtworzParametr("@RekNazwa", DbType.String, 256, "Zwrot pieniędzy", "", spESklep_AktualizujSlwReklamacje.Cmd, DataRowVersion.Current));
                                spESklep_AktualizujSlwReklamacje.Parameters.Add(DBSp.UtworzParametr("@RekSlownikID", DbType.Int32, 4, 4, "", spESklep_AktualizujSlwReklamacje.Cmd, DataRowVersion.Current));
                                spESklep_AktualizujSlwReklamacje.Parameters.Add(DBSp.UtworzParametr("@RekNazwaESklep", DbType.String, 256, "Zwrot zapłaty", "", spESklep_AktualizujSlwReklamacje.Cmd, DataRowVersion.Current));
                                spESklep_AktualizujSlwReklamacje.ExecNonQuery();
                            }
                            catch (Exception ex)
                            {
                                log.Add(SynchroLogStatus.Error, "Błąd podczas aktualizacji słownika żądań (1) - " + ex.Message);
                                throw ex;
                            }
                        }
                        return;
                    }
                    break;
            }

            // Generic path: only language 1 entries are written, with the e-shop name used
            // unchanged as the ERP name. Entries in any other language end without a write.
            if (rekJezykID == 1)
            {
                using (DBSp spESklep_AktualizujSlwReklamacje = new DBSp("CDN.ESKLEP_AktualizujSlwReklamacje", 0))
                {
                    try
                    {
                        spESklep_AktualizujSlwReklamacje.Parameters.Add(DBSp.UtworzParametr("@RekNazwa", DbType.String, 256, rekNazwa, "", spESklep_AktualizujSlwReklamacje.Cmd, DataRowVersion.Current));
                        spESklep_AktualizujSlwReklamacje.Parameters.Add(DBSp.UtworzParametr("@RekSlownikID", DbType.Int32, 4, rekSlownikID, "", spESklep_AktualizujSlwReklamacje.Cmd, DataRowVersion.Current));
                        spESklep_AktualizujSlwReklamacje.Parameters.Add(DBSp.UtworzParametr("@RekNazwaESklep", DbType.String, 256, rekNazwa, "", spESklep_AktualizujSlwReklamacje.Cmd, DataRowVersion.Current));
                        spESklep_AktualizujSlwReklamacje.ExecNonQuery();
                    }
                    catch (Exception ex)
                    {
                        log.Add(SynchroLogStatus.Error, "Błąd podczas aktualizacji słownika żądań (2) - " + ex.Message);
                        throw ex;
                    }
                }
            }
        }
    }
}
