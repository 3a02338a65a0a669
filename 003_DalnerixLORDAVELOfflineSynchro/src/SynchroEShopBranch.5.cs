/*
 * Imports one e-shop order, given as an XML string, through the order API and records its side
 * data. ImportOrder reads the root element's attributes into a header, two address structures and
 * a contact record. It stops early if OrderExists finds the shop order ID already stored or if
 * CustomerExists gives no usable customer. Otherwise it opens a header with XLNowyDokumentZam,
 * adds a line per ZAE element plus a delivery line when none was sent, may attach the raw XML
 * through ShouldSaveOrderXML, GetXMLTypeID and SetExtension, and closes the document. The handle
 * from XLNowyDokumentZam is the state every later line and close call shares; on an exception the
 * open header is discarded, the error is logged and the exception is rethrown.
 */
using System;
using System.Data;
using Dalnerix.LORDAVEL.Offline.DataAccess.DataObjects;
using cdn_api;
using System.Xml;
using Dalnerix.LORDAVEL.Offline.DataAccess.Common;
using Microsoft.Win32;

namespace Dalnerix.LORDAVEL.Offline.Synchro
{
    public partial class SynchroEShopBranch
    {

        #region Import

        /// <summary>
        /// Ends without creating anything in three cases: the order is already stored (logged as
        /// info), a positive KntID has no match (logged as error), or CustomerExists flags the
        /// customer as new (not logged). Parsing errors such as a non-numeric ID go to the catch
        /// block, which logs, discards any open header and rethrows.
        /// </summary>
        private void ImportOrder(string xmlData)
        {
            // Reads the order XML and is closed in the finally block whatever happens; xc gives it
            // an empty context so the string parses as an element fragment.
            XmlTextReader xr = null;

            XmlParserContext xc = null;

            // Order header built from root attributes and fixed settings; after the lines are
            // added its GID fields feed the document number lookup, the XML attachment and
            // UpdateOrder.
            XLDokumentZamNagInfo_20230 zamNag = new XLDokumentZamNagInfo_20230();

            // Customer's main address from the Knt* attributes; after UpdateAddress its GID fields
            // become the header's Adr* fields and its GIDNumer is kept for a new contact person.
            XLAdresInfo_20230 adServ = new XLAdresInfo_20230();

            // Delivery address from the KntDoc* attributes, linked to the header through the Adw*
            // fields.
            XLAdresInfo_20230 adDoc = new XLAdresInfo_20230();

            // Stays 0 until XLNowyDokumentZam sets it; the catch block treats non-zero as an open
            // header that must be discarded.
            int handleZamNag = 0;

            // Stays 0 when the root has no ID attribute; OrderExists and UpdateOrder are both
            // keyed on it.
            int orderID = 0;

            // Stays 0 when the XML has no KntID, which later leads to DodajOsobe after a
            // successful close.
            int customerID = 0;

            // Shipping cost as text; it is parsed only when no delivery item came among the ZAE
            // elements.
            string p_cost = "";

            string currency = "";
            string deliveryType = "";

            // Set when any item uses the delivery markers -1 or -2; if still false after the loop,
            // a separate delivery line is built from p_cost.
            bool isDelivery = false;

            int dfeFromID = 0;

            string paymentForm = "";
            string comments = "";
            string adr_Numer = "";
            string adr_NrLokal = "";
            string docAdr_Numer = "";
            string docAdr_NrLokal = "";
            string coupon = "";
            // Declared outside the item loop, so its value carries over from one ZAE element to
            // the next when an element has no JM attribute.
            string jm = "";

            // Contact data from the Login* attributes; it is added as a person only when the order
            // has no KntID and closes without error.
            OsobaInfo osInfo = new OsobaInfo() { LoginGIDNumer = -2, LoginAdmin = 0, KntNumer = 0 };
            try
            {
                
                xc = new XmlParserContext(null, null, null, XmlSpace.None);

                xr = new XmlTextReader(xmlData, XmlNodeType.Element, xc);
                // With no resolver the reader does not fetch external resources such as DTDs.
                xr.XmlResolver = null;

                // Positions the reader on the root element so its attributes can be walked.
                xr.MoveToContent();

                if (xr.HasAttributes)
                {
                    // Every header field comes from attributes of the root element; names not
                    // listed fall to default and are ignored.
                    xr.MoveToFirstAttribute();

                    do
                    {
                        switch (xr.Name)
                        {
                            #region Osoba 
                            case "LoginImie":
                                osInfo.Imie = xr.Value;
                                break;
                            case "LoginID":
                                osInfo.LoginID = Convert.ToInt32(xr.Value);
                                break;
                            case "LoginEmail":
                                osInfo.eMail = xr.Value;
                                break;
                            case "LoginNazwisko":
                                osInfo.Nazwisko = xr.Value;
                                break;
                            case "LoginTel":
                                osInfo.Telefon = xr.Value;
                                break;
                            #endregion

                            #region Dane zamowienia

                            // The shop's ID serves both as OddDokId and as the foreign document
                            // number that appears in every log message below.
                            case "ID":
                                orderID = Convert.ToInt32(xr.Value);
                                zamNag.OddDokId = orderID;
                                zamNag.DokumentObcy = orderID.ToString();
                                break;
                            case "DataWys":
                                // DataWys is seconds after 2000-01-01, and the whole days from
                                // 1800-12-28 to that moment are stored; for example 0 gives 72687,
                                // 86399 still gives 72687, and 86400 gives 72688.
                                TimeSpan _diffDate = new DateTime(2000, 1, 1).AddSeconds(Convert.ToInt32(xr.Value)) - new DateTime(1800, 12, 28);
                                zamNag.DataWystawienia = _diffDate.Days;
                                break;
                            case "SposobDostawy":
                                deliveryType = xr.Value;
                                zamNag.SposobDst = deliveryType;
                                break;
                            case "KosztPrzesylki":
                                p_cost = xr.Value;
                                break;
                            case "FormaPlID":
                                dfeFromID = Convert.ToInt32(xr.Value);
                                // The header's payment form comes from the branch mapping of the
                                // shop payment ID; the FormaPl text is only used in the
                                // description.
                                zamNag.FormaPl = branch.GET_TABLEISHOP_XL_MAPPING_PAYMENT(dfeFromID);
                                break;
                            case "FormaPl":
                                paymentForm = xr.Value;
                                break;
                            case "TerminPlat":
                                // int.Parse throws on a non-numeric term, which sends control to
                                // the catch block.
                                zamNag.TerminPlatnosci = int.Parse(xr.Value);
                                break;
                            case "KntID":
                                customerID = Convert.ToInt32(xr.Value);
                                break;
                            case "KntNazwa1":
                                adServ.Nazwa1 = xr.Value;
                                break;
                            case "KntNazwa2":
                                adServ.Nazwa2 = xr.Value;
                                break;
                            case "KntNazwa3":
                                adServ.Nazwa3 = xr.Value;
                                break;
                            case "KntUlica":
                                adServ.Ulica = xr.Value;
                                break;
                            case "KntNrBudynek":
                                adr_Numer = xr.Value;
                                // The building number is appended to whatever street is set so
                                // far, so KntUlica must come before KntNrBudynek in attribute
                                // order or the later street assignment overwrites it; for example
                                // 'Main', '5' and flat '2' give 'Main 5/2'.
                                adServ.Ulica += (" " + adr_Numer);
                                break;
                            case "KntNrLokal":
                                adr_NrLokal = xr.Value;
                                // An empty flat number adds no slash, so 'Main' and '5' give 'Main
                                // 5'.
                                if (adr_NrLokal != "")
                                    adServ.Ulica += ("/" + adr_NrLokal);
                                break;
                            case "KntKodP":
                                adServ.KodP = xr.Value;
                                break;
                            case "KntMiasto":
                                adServ.Miasto = xr.Value;
                                break;
                            case "KntWojewodztwo":
                                adServ.Wojewodztwo = xr.Value;
                                break;
                            case "KntNIP":
                                adServ.NipE = xr.Value;
                                break;
                            case "KntNIPUE":
                                adServ.NipPrefiks = xr.Value;
                                break;
                            case "KntPESEL":
                                adServ.Pesel = xr.Value;
                                break;
                            case "KntKraj":
                                adServ.Kraj = xr.Value;
                                break;
                            case "KntRegon":
                                adServ.Regon = xr.Value;
                                break;
                            case "KntDocNazwa1":
                                adDoc.Nazwa1 = xr.Value;
                                break;
                            case "KntDocNazwa2":
                                adDoc.Nazwa2 = xr.Value;
                                break;
                            case "KntDocNazwa3":
                                adDoc.Nazwa3 = xr.Value;
                                break;
                            case "KntDocUlica":
                                adDoc.Ulica = xr.Value;
                                break;
                            case "KntDocNrBudynek":
                                docAdr_Numer = xr.Value;
                                // Same appending as for the main address, so KntDocUlica must
                                // precede KntDocNrBudynek.
                                adDoc.Ulica += (" " + docAdr_Numer);
                                break;
                            case "KntDocNrLokal":
                                docAdr_NrLokal = xr.Value;
                                if (docAdr_NrLokal != "")
                                    adDoc.Ulica += ("/" + docAdr_NrLokal);
                                break;
                            case "KntDocKodP":
                                adDoc.KodP = xr.Value;
                                break;
                            case "KntDocMiasto":
                                adDoc.Miasto = xr.Value;
                                break;
                            case "KntDocWojewodztwo":
                                adDoc.Wojewodztwo = xr.Value;
                                break;
                            case "KntDocKraj":
                                adDoc.Kraj = xr.Value;
                                break;
                            case "KntDocEMail":
                                adDoc.EMail = xr.Value;
                                break;
                            case "KntDocTelefon":
                                adDoc.Telefon1 = xr.Value;
                                break;

                            #endregion

                            #region Pozycje zamowienia

                            case "Dokument":
                                // The document code goes into Cecha with a fixed prefix; the code
                                // PA selects 2034 as default realization document and any other
                                // code 2033.
                                zamNag.Cecha = "CDN e-Esklep:" + xr.Value;
                                if (xr.Value == "PA")
                                    zamNag.DomyslnyDokRealizacja = "2034";
                                else
                                    zamNag.DomyslnyDokRealizacja = "2033";
                                break;
                            case "Opis":
                                comments = xr.Value;
                                break;
                            case "Kupon":
                                coupon = xr.Value;
                                break;
                            case "Waluta":
                                zamNag.Waluta = xr.Value;
                                currency = xr.Value;
                                break;
                            case "KursL":
                                zamNag.TypKursu = 2;
                                // The rate is scaled by 100 and truncated toward zero, so '4.2567'
                                // becomes 425; TypKursu is set to 2 only when KursL is present.
                                zamNag.KursL = (int)(decimal.Parse(xr.Value, System.Globalization.CultureInfo.InvariantCulture) * 100);
                                break;
                            case "KursM":
                                // Also truncated, so '1.9' becomes 1.
                                zamNag.KursM = (int)decimal.Parse(xr.Value, System.Globalization.CultureInfo.InvariantCulture);
                                break;
                            case "Typ":
                                // Only the value 1 gives a net order; any other value gives gross,
                                // and without the attribute FlagaNB stays unset, which later
                                // counts as not net.
                                if (Convert.ToInt32(xr.Value) == 1)
                                {
                                    zamNag.FlagaNB = "N";
                                }
                                else
                                    zamNag.FlagaNB = "B";
                                break;
                            case "TypTransakcji":
                                // Values 1, 2 and 3 map to 0, 6 and 1; any other value leaves
                                // ExpoNorm at its default.
                                switch (Convert.ToInt32(xr.Value))
                                {
                                    case 1:
                                        zamNag.ExpoNorm = (byte)0;
                                        break;
                                    case 2:
                                        zamNag.ExpoNorm = (byte)6;
                                        break;
                                    case 3:
                                        zamNag.ExpoNorm = (byte)1;
                                        break;
                                }
                                break;
                            case "Zrodlo":
                                zamNag.ZrodloPochodzeniaESklep = xr.Value;
                                break;
                                
                            #endregion
                            default:
                                break;
                        }
                    }
                    while (xr.MoveToNextAttribute());

                    // Returns to the element so the later ReadToDescendant starts from the root
                    // rather than from an attribute.
                    xr.MoveToElement();

                }

                // The duplicate check comes after parsing because the order ID is only known from
                // the attributes.
                if (OrderExists(orderID))
                {
                    log.Add(SynchroLogStatus.Info, "Zamówienie o ID=" + zamNag.DokumentObcy + " zostało już dodane");
                    return;
                }
                
    
                // Fixed header settings; the same version number is set on every API structure
                // below.
                zamNag.Wersja = 20230;
                zamNag.Tryb = 2;
                zamNag.Typ = 6;
                zamNag.FrsID = branch.Centre.CentreID;
                zamNag.RealWCalosci = -1;
                zamNag.RezerwujZasoby = -1;

                // For example payment 'Transfer', comment 'Ring twice' and coupon 'X1' give 'Forma
                // płatności : Transfer. Uwagi klienta : Ring twice' followed by a new line and
                // 'Kod kuponu:X1'.
                zamNag.Opis = String.Format("Forma płatności : {0}. Uwagi klienta : {1}", paymentForm, comments);
                if (coupon != "")
                {
                    zamNag.Opis = zamNag.Opis + System.Environment.NewLine + "Kod kuponu:" + coupon;
                }



                bool customerIsNew = false;
                // A positive shop customer ID with a zero result ends the import with an error;
                // customerID 0 passes this check whatever the result is.
                int customerExistID = CustomerExists(customerID, ref customerIsNew);
                
                if (customerID > 0 && customerExistID == 0)
                {
                    log.Add(SynchroLogStatus.Error, "Błąd podczas dodawnia zamówienia o ID=" + zamNag.DokumentObcy + " - Kontrahent nie istnieje" + " - " + xmlData);
                    return;
                }

                // No header is opened yet, so returning here leaves nothing to discard.
                if (customerIsNew)
                {
                    return;
                }

                zamNag.KntTyp = 32;
                zamNag.KntFirma = branch.CompanyId;
                // When customerID is 0, the header takes whatever number CustomerExists returned.
                zamNag.KntNumer = customerExistID;
                zamNag.KntLp = 0;

                adServ.Wersja = 20230;
                adServ.Wysylkowy = 0;
                adServ.Tryb = 2;
                adServ.KntTyp = zamNag.KntTyp;
                adServ.KntFirma = zamNag.KntFirma;
                adServ.KntNumer = zamNag.KntNumer;
                adServ.KntLp = zamNag.KntLp;
                // The main address takes the phone from the delivery data because no Knt* phone
                // attribute is read.
                adServ.Telefon1 = adDoc.Telefon1;

                //Adres kontrahenta 
                UpdateAddress(ref adServ);
                // Read after UpdateAddress; used after the close to give the new contact person a
                // login ID.
                int customerGIDNumber = adServ.GIDNumer;

                zamNag.AdrFirma = adServ.GIDFirma;
                zamNag.AdrNumer = adServ.GIDNumer;
                zamNag.AdrTyp = adServ.GIDTyp;
                zamNag.AdrLp = adServ.GIDLp;

                adDoc.Wersja = 20230;
                adDoc.Wysylkowy = 1;
                adDoc.Tryb = 2;
                adDoc.KntTyp = zamNag.KntTyp;
                adDoc.KntFirma = zamNag.KntFirma;
                adDoc.KntNumer = zamNag.KntNumer;
                adDoc.KntLp = zamNag.KntLp;
                // The delivery address takes the tax number from the main address because no
                // KntDoc* tax attribute is read.
                adDoc.NipE = adServ.NipE;

                //Adres wysyłki 
                UpdateAddress(ref adDoc);
                zamNag.AdwFirma = adDoc.GIDFirma;
                zamNag.AdwNumer = adDoc.GIDNumer;
                zamNag.AdwTyp = adDoc.GIDTyp;
                zamNag.AdwLp = adDoc.GIDLp;

                //Automatyczne przeliczanie walut, gdy oddział nie ma wspólnej waluty - ale w zależności od regionalnych (czy udostępniana jest tabela kursów itp.)
                zamNag.WspolnaWaluta = -1;

                // Opens the header and sets handleZamNag; on a non-zero status the error is logged
                // with its description and the import ends with nothing added.
                int iStat = cdn_api.cdn_api.XLNowyDokumentZam(sessionID, ref handleZamNag, zamNag);

                if (iStat != 0)
                {
                    log.Add(SynchroLogStatus.Error, "Błąd podczas dodawnia nagłówka zamówienia o ID=" + zamNag.DokumentObcy + " " + ErrorDescription(20230, FunCode.NowyDokumentZam, iStat) + " " + xmlData);
                    return;
                }

                // Moves to the first ZAE under the root; with none, the loop adds no item and only
                // the delivery line follows.
                xr.ReadToDescendant("ZAE");
                //iteracja po elementach zamówienia - 1 - 1 => ZAE
                //wstawienie poszczególnych elementów do zamówienia
                do {

                    if (xr.Name == "ZAE" && xr.NodeType == XmlNodeType.Element)
                    {
                        XLDokumentZamElemInfo_20230 zamElem = new XLDokumentZamElemInfo_20230();
                        // Each line inherits the header's currency and exchange rates.
                        zamElem.Waluta = zamNag.Waluta;
                        zamElem.KursL = zamNag.KursL;
                        zamElem.KursM = zamNag.KursM;

                        while (xr.MoveToNextAttribute())
                        {
                            switch (xr.Name)
                            {
                            case "EID":
                                zamElem.OddElemId = Convert.ToInt32(xr.Value);
                                break;
                            case "TwrID":
                                zamElem.TwrNumer = Convert.ToInt32(xr.Value);
                                break;
                            case "TwrNazwa":
                                zamElem.Nazwa = xr.Value;
                                break;
                            case "Ilosc":
                                // Quantity and value are kept as text as the API structure takes
                                // them.
                                zamElem.Ilosc = xr.Value;
                                break;
                            case "Wartosc":
                                zamElem.Wartosc = xr.Value;
                                break;
                            case "Opis":
                                zamElem.Opis = xr.Value;
                                break;
                            case "JM":
                                jm = xr.Value;
                                break;
                            case "JMZ":
                                zamElem.JmZ = xr.Value;
                                break;
                            case "Licznik":
                                // Numerator and denominator are truncated, so '2.5' becomes 2.
                                zamElem.PrzeliczL = (int)decimal.Parse(xr.Value, System.Globalization.CultureInfo.InvariantCulture);
                                break;
                            case "Mianownik":
                                zamElem.PrzeliczM = (int)decimal.Parse(xr.Value, System.Globalization.CultureInfo.InvariantCulture);
                                break;
                            }
                        }
                        // A unit that differs from JMZ marks the line with unit type 3 and
                        // JmFormat -1.
                        if(jm != zamElem.JmZ)
                        {
                            zamElem.TypJm = 3;
                            zamElem.JmFormat = -1;
                        }
                        // Back on the element, so ReadToDescendant searches this item's children.
                        xr.MoveToElement();

                        //cechy zamówienia

                        if (xr.ReadToDescendant("ZSB"))
                        {
                            if (xr.Name == "ZSB") {

                                while (xr.MoveToNextAttribute())
                                {

                                    switch (xr.Name)
                                    {
                                        // The attribute class is identified by company, type 192
                                        // and the shop's CechaID.
                                        case "CechaID":
                                            zamElem.CChFirma = branch.CompanyId;
                                            zamElem.CChTyp = 192;
                                            zamElem.CChNumer = Convert.ToInt32(xr.Value);
                                            break;
                                        case "CechaWartosc":
                                            zamElem.Cecha = xr.Value;
                                            break;
                                    }

                                }

                                xr.MoveToElement();
                            }
                        }

                        // Finds the row number of this attribute value within its class; the two
                        // query forms differ by DB.IsPSQL, one returning a column and the other
                        // assigning the output parameter.
                        string cmdText = "";
                        if (DB.IsPSQL)
                        {
                            cmdText = string.Format("select CCh_GIDLp from cdn.Cechy where CCh_GIDNumer = {0} and CCh_Cecha = {1}", DB.ParamName("@IDKlasy"), DB.ParamName("@Wartosc"));
                        }
                        else
                        {
                            cmdText = string.Format("select {0} = CCh_GIDLp from cdn.Cechy where CCh_GIDNumer = {1} and CCh_Cecha = {2}", DB.ParamName("@GIDNumer"), DB.ParamName("@IDKlasy"), DB.ParamName("@Wartosc"));
                        }
                        using (DBText dbCch = new DBText(String.Format(cmdText)))
                        {
                            IDbDataParameter param = DB.UtworzParametr("@GIDNumer", DbType.Int32, 4, 0, "", dbCch.Cmd, DataRowVersion.Current);
                            param.Direction = ParameterDirection.Output;
                            dbCch.Parameters.Add(param);
                            dbCch.Parameters.Add(DB.UtworzParametr("@IDKlasy", DbType.Int32, 4, zamElem.CChNumer, "", dbCch.Cmd, DataRowVersion.Current));
                            // A missing value is sent as an empty string rather than null.
                            dbCch.Parameters.Add(DB.UtworzParametr("@Wartosc", DbType.String, 256, zamElem.Cecha == null ? "" : zamElem.Cecha, "", dbCch.Cmd, DataRowVersion.Current));
                            dbCch.ExecNonQuery();
                            // No match leaves the output parameter as DBNull, giving CChLp 0.
                            zamElem.CChLp = DBNull.Value.Equals(param.Value) ? 0 : Convert.ToInt32(param.Value);
                        }

                        decimal tmp_cena;
                        // The value is parsed with en-US rules and any number style; text that
                        // does not parse gives -1, which matches neither zero test below, so such
                        // a line is kept without a discount.
                        if (!decimal.TryParse(zamElem.Wartosc, System.Globalization.NumberStyles.Any,
                            new System.Globalization.CultureInfo("en-US"), out tmp_cena))
                        {
                            tmp_cena = -1m;
                        }

                        // Marker -1 turns the item into the branch delivery service with quantity
                        // 1; a zero value gets a 100 percent discount so the line stays at zero.
                        if (zamElem.TwrNumer == -1)
                        {
                            isDelivery = true;
                            zamElem.TwrNumer = branch.DeliveryCostService.GidNumer;
                            zamElem.Ilosc = "1";

                            if (tmp_cena == 0m) {
                                zamElem.Rabat = "100";
                                zamElem.RabatReq = 1;
                            }
                        }
                        else if (zamElem.TwrNumer == -2)
                        {
                            isDelivery = true;
                            zamElem.TwrNumer = branch.DeliveryCostService.GidNumer;
                            zamElem.Ilosc = "1";
                            if (tmp_cena == 0m)
                            {
                                continue;
                            }
                        }

                        zamElem.Wersja = 20230;
                        zamElem.TwrTyp = 16;
                        zamElem.TwrFirma = branch.CompanyId;
                        zamElem.TwrLp = 0;
                        zamElem.CenaKatalogowa = "0";
                        // The sale price comes from the branch's current price list and the
                        // catalogue price is fixed at 0.
                        zamElem.CenaSpr = branch.PriceListCurrentPrice.PriceID;

                        // A failed line is only logged; the loop continues and the document is
                        // still closed later.
                        iStat = cdn_api.cdn_api.XLDodajPozycjeZam(handleZamNag, zamElem);

                        if (iStat != 0)
                        {
                            log.Add(SynchroLogStatus.Error, "Błąd podczas dodawnia pozycji zamówienia o ID=" + zamNag.DokumentObcy + " " + ErrorDescription(20230, FunCode.DodajPozycjeZam, iStat) + " " + xmlData);
                        }

                    }

                } while (xr.Read());

                // No delivery item was seen, so one is built from KosztPrzesylki and
                // SposobDostawy.
                if(!isDelivery) 
                {
                    XLDokumentZamElemInfo_20230 zamElem = new XLDokumentZamElemInfo_20230();
                    decimal tmpStawkaPod;
                    // Reads the VAT rate of the delivery service; no row makes the indexing throw,
                    // which goes to the catch block.
                    using(DBText dbZSt = new DBText(String.Format("select Twr_StawkaPod from cdn.TwrKarty where Twr_GIDNumer = {0}", DB.ParamName("@TwrNumer"))))
                    {
                        dbZSt.Parameters.Add( DB.UtworzParametr("@TwrNumer", DbType.Int32, 4, branch.DeliveryCostService.GidNumer, "", dbZSt.Cmd, DataRowVersion.Current));
                        DataTable dt = new DataTable("tmp");
                        dbZSt.FillDT(dt);
                        // The rate feeds the net conversion: with rate 23 and KosztPrzesylki
                        // '12.30', a net order's line value is 12.30 / 1.23 = 10, while
                        // CenaOferowana keeps '12.30'.
                        tmpStawkaPod = Convert.ToInt32(dt.Select("1=1")[0].ItemArray.GetValue(0));
                    }

                    // A net order books the cost without VAT, a gross order as sent.
                    if(zamNag.FlagaNB == "N")
                        zamElem.Wartosc = Convert.ToString(decimal.Parse(p_cost, System.Globalization.CultureInfo.InvariantCulture)/(decimal.One + (tmpStawkaPod/100)), System.Globalization.CultureInfo.InvariantCulture);
                    else
                        zamElem.Wartosc = p_cost;

                    zamElem.Wersja = 20230;
                    zamElem.TwrTyp = 16;
                    zamElem.TwrFirma = branch.CompanyId;
                    zamElem.TwrNumer = branch.DeliveryCostService.GidNumer;
                    zamElem.TwrLp = 0;
                    zamElem.Ilosc = "1";
                    // The offered price is the cost as sent for both net and gross orders.
                    zamElem.CenaOferowana = p_cost;
                    zamElem.Waluta = currency;
                    zamElem.Nazwa = deliveryType;

                    iStat = cdn_api.cdn_api.XLDodajPozycjeZam(handleZamNag, zamElem);

                    if (iStat != 0)
                    {
                        log.Add(SynchroLogStatus.Error, "Błąd podczas dodawnia pozycji (koszt przesyłki) zamówienia o ID=" + zamNag.DokumentObcy + " " + ErrorDescription(20230, FunCode.DodajPozycjeZam, iStat) + " " + xmlData);
                    }
                }



                // The raw XML is attached only when the branch configuration flag is set.
                if (ShouldSaveOrderXML(branch.PicoID))
                {
                    XLNumerDokumentuInfo_20230 numInfo = new XLNumerDokumentuInfo_20230();
                    numInfo.Wersja = 20230;
                    numInfo.GIDFirma = branch.CompanyId;
                    numInfo.GIDLp = zamNag.GIDLp;
                    numInfo.GIDNumer = zamNag.GIDNumer;
                    numInfo.GIDTyp = zamNag.GIDTyp;

                    // The document number is fetched to name the attachment; slashes become
                    // underscores, so 'X/1/2' gives 'X_1_2'.
                    cdn_api.cdn_api.XLPobierzNumerDokumentu(numInfo);

                    // The attachment is stored against the header's GIDNumer with type from
                    // GetXMLTypeID, and its extension is set by a separate update.
                    int dane_binarne_id = DaneBinarneWstawC(960, zamNag.GIDNumer, GetXMLTypeID(), numInfo.NumerDokumentu.Replace('/', '_'), "xml", xmlData);
                    SetExtension(dane_binarne_id, "xml");

                }



                XLZamkniecieDokumentuZamInfo_20230 confirmZamInfo = new XLZamkniecieDokumentuZamInfo_20230();

                confirmZamInfo.Wersja = 20230;
                // Convert.ToInt32 of a boolean gives 1 or 0, so auto-confirm yields mode 2 and
                // otherwise mode 0.
                confirmZamInfo.TrybZamkniecia = 2 * Convert.ToInt32(branch.OrderAutoConfirm);          //2 potwierdzenie zamowienia

                iStat = cdn_api.cdn_api.XLZamknijDokumentZam(handleZamNag, confirmZamInfo);
                
                if(iStat != 0)
                {
                    log.Add(SynchroLogStatus.Error, "Błąd podczas zamykania zamówienia o ID=" + zamNag.DokumentObcy + " " + ErrorDescription(20230, FunCode.ZamknijDokumentZam, iStat) + " " + xmlData);
                }
                else
                {
                    // Runs only after a successful close, so a failed close leaves the shop order
                    // unmarked.
                    UpdateOrder(orderID, zamNag.GIDNumer);
                    if (customerID == 0)        //tworzenie nowego kontrahenta na podstawie listy kontaktowej eCommerce
                    {
                        // The person's login ID is the negated address number, so address 1234
                        // gives -1234.
                        osInfo.LoginID = (-1) * customerGIDNumber;
                        DodajOsobe(osInfo, customerGIDNumber);
                    }
                }
            }  
            catch (Exception e)
            {
                // Logged with the shop ID when parsing has reached it, otherwise with whatever
                // DokumentObcy holds.
                log.Add(SynchroLogStatus.Error, "Błąd podczas dodawnia zamówienia o ID=" + zamNag.DokumentObcy + " - " + e.Message);
                // An order header already opened is discarded, so no document stays open in the
                // API session.
                if (handleZamNag != 0)
                    cdn_api.cdn_api.XLZamknijDokumentZam(handleZamNag, new XLZamkniecieDokumentuZamInfo_20230() { Wersja = 20230, TrybZamkniecia = -1 });
                // Rethrown after cleanup; the finally block still closes the reader.
                throw e;
            }
            finally {
                if (xr != null)
                {
                    xr.Close();
                }
            }
        }

        /// <summary>
        /// True when a header with this shop order ID and the branch's PicoID exists; the output
        /// parameter starts as DBNull, so no match yields false.
        /// </summary>
        private bool OrderExists(int _orderID)
        {
            bool result = false;
            string saveOrderSchema = "";
            if (DB.IsPSQL)
            {
                saveOrderSchema = String.Format("SELECT ZaN_GIDNumer FROM CDN.ZamNag WHERE ZaN_OddDokID = {0} AND ZaN_PcKID = {1}",
                        DB.ParamName("@OrderID"), DB.ParamName("@eShopID"));
            }
            else
            {
                saveOrderSchema = String.Format("SELECT {0} = ZaN_GIDNumer FROM CDN.ZamNag WHERE ZaN_OddDokID = {1} AND ZaN_PcKID = {2}",
                        DB.ParamName("@ZaN_GIDNumer"), DB.ParamName("@OrderID"), DB.ParamName("@eShopID"));
            }
            using (DBText dbSQL = new DBText(String.Format(saveOrderSchema)))
            {
                IDbDataParameter schemaParam = DB.UtworzParametr("@ZaN_GIDNumer", DbType.Int32, 4, DBNull.Value, "", dbSQL.Cmd, DataRowVersion.Current);
                schemaParam.Direction = ParameterDirection.Output;
                dbSQL.Parameters.Add(schemaParam);

                dbSQL.Parameters.Add(DB.UtworzParametr("@OrderID", DbType.Int32, 4, _orderID, "", dbSQL.Cmd, DataRowVersion.Current));
                // The shop ID is sent as an integer under PSQL and as a string otherwise.
                dbSQL.Parameters.Add(DB.UtworzParametr("@eShopID", DB.IsPSQL ? DbType.Int32 : DbType.String, 256, branch.PicoID, "", dbSQL.Cmd, DataRowVersion.Current));
                dbSQL.ExecNonQuery();
                result = schemaParam.Value == DBNull.Value ? false : true;
            }
            
            return result;
        }

        /// <summary>
        /// Reads the branch's XML-import flag; NULL or 0 means do not save, any other byte means
        /// save.
        /// </summary>
        private bool ShouldSaveOrderXML(int picoID)
        {
            string cmdText = "";
            if (DB.IsPSQL)
            {
                cmdText = String.Format("SELECT PcK_ImpZamXML FROM CDN.PicoKonfig WHERE PcK_PicoID={0}",
                DB.ParamName("@PicoID"));
            }
            else
            {
                cmdText = String.Format("SELECT {0} = PcK_ImpZamXML FROM CDN.PicoKonfig WHERE PcK_PicoID={1}",
                    DB.ParamName("@ImpZamXML"), DB.ParamName("@PicoID"));
            }
            using (DBText dbSQL = new DBText(String.Format(cmdText)))
            {
                IDbDataParameter schemaParam = DB.UtworzParametr("@ImpZamXML", DbType.Byte, 1, 0, "", dbSQL.Cmd, DataRowVersion.Current);
                schemaParam.Direction = ParameterDirection.Output;
                dbSQL.Parameters.Add(schemaParam);

                dbSQL.Parameters.Add(DB.UtworzParametr("@PicoID", DbType.Int32, 4, picoID, "", dbSQL.Cmd, DataRowVersion.Current));
                dbSQL.ExecNonQuery();
                if (schemaParam.Value == DBNull.Value || Convert.ToByte(schemaParam.Value) == 0)
                {
                    return false;
                }
                return true;
            }
        }
        #endregion

        /// <summary>
        /// Looks up the dictionary ID of the attachment type by category and value; when absent,
        /// falls back to lTypDanych under the current user's registry key, and returns 0 if neither
        /// gives a value or the registry read throws.
        /// </summary>
        private int GetXMLTypeID()
        {
            using (DBText dbSQL = new DBText("SELECT SLW_ID FROM CDN.SLOWNIKI WHERE slw_kategoria = 'Typy załączników' AND SLW_WartoscS='Wydruki POS'"))
            {
                
                object result = dbSQL.ExecS();
                // A query that returns no row gives null, and then the registry is consulted.
                if (result != null && result != DBNull.Value)
                    return Convert.ToInt32(result);
                try
                {
                    // Opening the key first confirms it exists before GetValue reads the same
                    // path.
                    using(RegistryKey subKey = Registry.CurrentUser.OpenSubKey(@"Software\CDN\LORDAVEL\Administrator oddziałów\DaneBinarneEdycja"))
                    {
                        if (subKey != null)
                        {
                            object value = null;
                            value = Registry.GetValue(@"HKEY_CURRENT_USER\Software\CDN\LORDAVEL\Administrator oddziałów\DaneBinarneEdycja", "lTypDanych", null);
                            if (value != null)
                                return Convert.ToInt32(value);
                        }
                    }
                }
                catch
                {
                    return 0;
                }
                
                return 0;
            }
        }
        /// <summary>
        /// Looks up the ID of the PDF file type through the dictionary structure flagged 64; a
        /// DBNull result gives 0 and there is no registry fallback.
        /// </summary>
        private int GetPDFTypeID()
        {
            using (DBText dbSQL = new DBText("SELECT SLW_ID FROM CDN.Slowniki JOIN CDN.SlownikiStruktura ON SLS_ID = SLW_SLSID WHERE SLS_Predefiniowany = 64 AND SLW_WartoscS = 'Plik PDF'"))
            {

                object result = dbSQL.ExecS();
                if (result != DBNull.Value)
                    return Convert.ToInt32(result);

                return 0;
            }
        }

        /// <summary>
        /// Sets the file extension of one stored binary row by its ID; ImportOrder calls it with
        /// 'xml' right after storing the order XML, and any exception reaches the caller.
        /// </summary>
        private void SetExtension(Int32 DataID, String extension) {

            try
            {
                using (DBText dbCmd = new DBText(String.Format("UPDATE CDN.DaneBinarne SET DAB_Rozszerzenie={0} WHERE DAB_ID={1}", DB.ParamName("@Extension"), DB.ParamName("@DataID"))))
                {
                    dbCmd.Parameters.Add(DB.UtworzParametr("@Extension", DbType.String, 32, extension, "", dbCmd.Cmd, DataRowVersion.Current));
                    dbCmd.Parameters.Add(DB.UtworzParametr("@DataID", DbType.Int32, 4, DataID, "", dbCmd.Cmd, DataRowVersion.Current));
                    dbCmd.ExecNonQuery();
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }


        }
        /// <summary>
        /// Assigns one stored binary row to a group ID with the same single update pattern, passing
        /// any exception to the caller.
        /// </summary>
        private void SetDabGrp(Int32 DataID, Int32 GrpID)
        {

            try
            {
                using (DBText dbCmd = new DBText(String.Format("UPDATE CDN.DaneBinarne SET DAB_DBGId={0} WHERE DAB_ID={1}", DB.ParamName("@GrpId"), DB.ParamName("@DataID"))))
                {
                    dbCmd.Parameters.Add(DB.UtworzParametr("@GrpId", DbType.Int32, 4, GrpID, "", dbCmd.Cmd, DataRowVersion.Current));
                    dbCmd.Parameters.Add(DB.UtworzParametr("@DataID", DbType.Int32, 4, DataID, "", dbCmd.Cmd, DataRowVersion.Current));
                    dbCmd.ExecNonQuery();
                }

            }
            catch (Exception ex)
            {
                throw ex;
            }


        }
    }
}
