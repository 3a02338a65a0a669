/*
 * Synchronises one shop branch with the ERP database in both directions. ImportXml fetches an XML
 * response through the remote client and passes its INFOBLOK element to ImportInfoBlock, which
 * stores selected counters through a stored procedure. It passes each ZAM element to ImportOrder,
 * which skips orders already recorded, resolves the customer, reuses or creates the invoice and
 * delivery addresses, builds the order header, positions and closing through cdn_api, and then
 * records the mapping. ExportXML hands the trimmed connection string and the branch credentials to
 * the same client. The cdn_api calls use the SessionID the caller sets, since nothing in the class
 * assigns it, and one log builder is shared by every method.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Xml;

using System.Windows.Forms;
using System.Xml.Serialization;
using cdn_api;

using Dalnerix.LORDAVEL.Offline.DataAccess.DataObjects;
using Dalnerix.LORDAVEL.Offline.DataAccess.DataManagers;

using Dalnerix.LORDAVEL.Offline.Utils;
using Dalnerix.LORDAVEL.Offline.DataAccess.Common;

using DorleDor;
namespace Dalnerix.LORDAVEL.Offline.Synchro
{
    /// <summary>
    /// Wraps one branch object together with its synchronisation mode, log builder and trimmed
    /// connection string; every import and export goes through an instance of this class.
    /// </summary>
    public class SynchroIMall24Branch
    {
        #region Constants

        /// <summary>
        /// Order lines whose TwrID equals this value are treated by ImportOrder as the delivery
        /// pseudo-position and are remapped to the branch's delivery-cost service.
        /// </summary>
        private const int DELIVERY_POSITION_ID = -1;
        /// <summary>
        /// Order lines whose TwrID equals this value are treated as the payment pseudo-position;
        /// they are remapped like delivery lines but dropped when their value is zero.
        /// </summary>
        private const int PAYMENT_POSITION_ID = -2;
        /// <summary>
        /// Assigned to the Wersja field of every cdn_api structure built here: the order header,
        /// positions, closing info, addresses and address closing.
        /// </summary>
        private const int VERSION = 20230;
        #endregion

        #region Private Properties		
        private IMall24Branch _imall24Branch;
        private SynchroMode _synchroMode;
        private SynchroLogBuilder _logBuilder;
        private DorleDor.DorleDor _iGaleria24Client;
        /// <summary>
        /// Holds only the part of the constructor's connection string that starts at SERVER; every
        /// SQL method and the remote client use this trimmed form.
        /// </summary>
        private string _connectionString;

        #endregion


        #region Public Properties

        public SynchroLogBuilder LogBuilder
        {
            get
            {
                // Created lazily only when the constructor received null; the new builder takes
                // the branch's PicoID, the current mode and the branch's LogId, so an inherited
                // log keeps its identity.
                if (_logBuilder == null)
                {
                    _logBuilder = new SynchroLogBuilder(_imall24Branch.PicoID, this.SynchroMode);
                    _logBuilder.LogId = _imall24Branch.LogId;
                }

                return _logBuilder;
            }
        }
        public IMall24Branch IMall24Branch { get { return _imall24Branch; } }
        public SynchroMode SynchroMode { get { return _synchroMode; } }
        public string ConnectionString { get { return _connectionString; } }

        /// <summary>
        /// Passed to XLNowyDokumentZam and XLNowyAdres; it is never assigned inside the class, so
        /// the caller must set SessionID before ImportXml creates documents.
        /// </summary>
        private int sessionID;
        public int SessionID { get { return sessionID; } set { sessionID = value; } }
        /// <summary>
        /// Obiekt klasy DorleDor.
        /// </summary>
        public DorleDor.DorleDor IGaleria24Client
        {
            get
            {

                // Created on first access and reused afterwards, so ExportXML and ImportXml on one
                // instance share a single client.
                if (_iGaleria24Client == null)
                {
                    _iGaleria24Client = new DorleDor.DorleDor();
                }

                return _iGaleria24Client;

            }
        }


        #endregion

        #region Constructors

        public SynchroIMall24Branch(IMall24Branch branch, SynchroMode synchroMode, SynchroLogBuilder logBuilder, string connectionString)
        {
            _imall24Branch = branch;
            _synchroMode = synchroMode;
            _logBuilder = logBuilder;
            // Cuts everything from ";Application Name" onward, then drops everything up to and
            // including the semicolon before SERVER. For example,
            // "Provider=P;SERVER=s;DATABASE=d;Application Name=a" becomes "SERVER=s;DATABASE=d".
            // The matching is case-sensitive. If ";Application Name" is absent, IndexOf returns -1
            // and Substring throws ArgumentOutOfRangeException. If ";SERVER" is absent, -1 + 1
            // gives 0 and the whole prefix is kept.
            int posKoniecDan = connectionString.IndexOf(";Application Name");
            string str1 = connectionString.Substring(0, posKoniecDan);
            int posPoczatekCon = str1.IndexOf(";SERVER");
            string str2 = str1.Substring(posPoczatekCon + 1);

            _connectionString = str2;
        }
        #endregion

        /********************** Metody **************************/
        private void ImportInfoBlock(string xmlData)
        {
            XmlTextReader importXML = null;
            XmlParserContext pc = null;

            try
            {
                // Parses the string as an element fragment with an empty parser context; DTD
                // processing is prohibited, so a fragment carrying a DTD throws.
                pc = new XmlParserContext(null, null, null, XmlSpace.None);
                importXML = new XmlTextReader(xmlData, XmlNodeType.Element, pc);
                importXML.DtdProcessing = DtdProcessing.Prohibit;
                importXML.MoveToContent();

                // Only attributes of the root element are read. Each of the four listed names
                // becomes its own UpdateInfoBlock call, which is one database round-trip per
                // attribute, and values that do not parse as Int32 are skipped without a log
                // entry.
                if (importXML.HasAttributes)
                {
                    importXML.MoveToFirstAttribute();
                    do
                    {
                        string name = importXML.Name;
                        if (name == "TSSynchrPtw" || name == "TSSynchrTwrPtw" || name == "TSSynchrGrupPtw" || name == "TSSynchrKnt")
                        {
                            int tmpValue = 0;
                            if (Int32.TryParse(importXML.Value, out tmpValue))
                            {
                                UpdateInfoBlock(importXML.Name, tmpValue);
                            }
                        }
                    } while (importXML.MoveToNextAttribute());
                    importXML.MoveToElement();
                }


            }
            catch (Exception ex)
            {
                // The error is logged and rethrown, so ImportXml's catch logs it a second time and
                // aborts the whole import before any ZAM order is processed.
                LogBuilder.Add(SynchroLogStatus.Error, "Błąd podczas importu sekcji INFOBLOK: " + ex.Message);
                throw ex;
            }
            finally
            {
                if (importXML != null)
                    importXML.Close();
            }
        }

        private void UpdateInfoBlock(string _name, int _value)
        {
            // Opens a new connection for each counter and closes it in finally, even when the
            // command throws.
            SqlConnection myConnection = new SqlConnection(this.ConnectionString);
            try
            {
                myConnection.Open();

                // Stores the counter through ESKLEP_AktualizujPtw with the branch PicoID, the
                // attribute name as the object name (VarChar 40) and the fixed arguments 0, -1 and
                // 0 passed as written.
                SqlCommand myCommand = new SqlCommand("EXEC CDN.ESKLEP_AktualizujPtw @ESklepID, 0, -1, 0, @ObiektNazwa, @Wartosc", myConnection);
                myCommand.Parameters.Add("@ESklepID", SqlDbType.Int).Value = _imall24Branch.PicoID;
                myCommand.Parameters.Add("@ObiektNazwa", SqlDbType.VarChar, 40).Value = _name;
                myCommand.Parameters.Add("@Wartosc", SqlDbType.Int).Value = _value;

                myCommand.ExecuteNonQuery();
            }
            finally
            {
                myConnection.Close();
            }
        }

        private void ImportOrder(string xmlData)
        {

            XmlTextReader importXML = null;
            XmlParserContext pc = null;

            // These objects are filled from the root ZAM attributes before any database write. The
            // header, invoice address and delivery address are sent to cdn_api, and the delivery
            // cost fields feed the fallback position.
            XLDokumentZamNagInfo_20230 DokumentInfo = new XLDokumentZamNagInfo_20230();
            XLAdresInfo_20230 DeliveryAdress = new XLAdresInfo_20230();
            XLAdresInfo_20230 InvoiceAdress = new XLAdresInfo_20230();
            // Receives the document handle from XLNowyDokumentZam; XLDodajPozycjeZam and
            // XLZamknijDokumentZam need it to address the open order.
            int lID = 0;
            int orderID = 0;
            int customerID = 0;
            string deliveryCost = "";
            string deliveryCostCurr = "";
            int sposDstId = 0;
            string sposDst = "";
            // Set when any ZAE line is a delivery or payment pseudo-position; if it stays false,
            // one delivery-cost line is added from the root attributes instead.
            bool navDocGenerated = false;
            int zp_id = 0;
            string zp_name = "";
            string sales_notice = "";
            string x, y, z;
            x = y = z = "";
            // Used only to parse position values with a dot as the decimal separator, so "12.50"
            // parses to 12.50 whatever the machine culture is.
            CultureInfo eng = new CultureInfo("en-US");



            try
            {


                pc = new XmlParserContext(null, null, null, XmlSpace.None);
                importXML = new XmlTextReader(xmlData, XmlNodeType.Element, pc);
                importXML.DtdProcessing = DtdProcessing.Prohibit;
                importXML.MoveToContent();

                if (importXML.HasAttributes)
                {
                    importXML.MoveToFirstAttribute();
                    do
                    {
                        string name = importXML.Name;
                        // Street building depends on attribute order: KntNrBudynek and KntNrLokal
                        // append to whatever Ulica holds at that moment, so Ulica must come first.
                        // For example, Ulica "Long", NrBudynek "5" and NrLokal "3" give "Long
                        // 5/3". An empty NrLokal adds nothing, but an empty NrBudynek still adds a
                        // trailing space. Unknown attributes are ignored, and a non-numeric ID
                        // makes Convert.ToInt32 throw into the outer catch.
                        switch (name)
                        {
                            case "ID":
                                orderID = Convert.ToInt32(importXML.Value);
                                DokumentInfo.OddDokId = orderID;
                                DokumentInfo.DokumentObcy = orderID.ToString();
                                break;
                            case "DataWystawienia":
                                DokumentInfo.DataWystawienia = Convert.ToInt32(importXML.Value);
                                break;
                            case "SposobDostID":
                                sposDstId = Convert.ToInt32(importXML.Value);
                                // Shop delivery and payment IDs are translated to ERP values
                                // through the branch's mapping methods; the text attributes are
                                // kept only for the fallback line.
                                DokumentInfo.SposobDst = _imall24Branch.GET_TABLEIMALL_XL_MAPPING_DELIVERY(sposDstId);
                                break;
                            case "SposobDost":
                                sposDst = importXML.Value;
                                break;
                            case "KosztPrzesylki":
                                deliveryCost = importXML.Value;
                                break;
                            case "KosztPrzesylkiWaluta":
                                deliveryCostCurr = importXML.Value;
                                break;
                            case "FormaPlID":
                                zp_id = Convert.ToInt32(importXML.Value);
                                DokumentInfo.FormaPl = _imall24Branch.GET_TABLEIMALL_XL_MAPPING_PAYMENT(zp_id);
                                break;
                            case "FormaPl":
                                zp_name = importXML.Value;
                                break;
                            case "KntID":
                                // The attribute value is not read, so customerID stays 0.
                                // CustomerExists is then queried for 0, and the missing-customer
                                // check below only logs when customerID is above 0.
                                customerID = 0;
                                break;
                            case "KntNazwa1":
                                InvoiceAdress.Nazwa1 = importXML.Value;
                                break;
                            case "KntNazwa2":
                                InvoiceAdress.Nazwa2 = importXML.Value;
                                break;
                            case "KntNazwa3":
                                InvoiceAdress.Nazwa3 = importXML.Value;
                                break;
                            case "KntUlica":
                                InvoiceAdress.Ulica = importXML.Value;
                                break;
                            case "KntNrBudynek":
                                x = importXML.Value;
                                InvoiceAdress.Ulica = InvoiceAdress.Ulica + " " + x;
                                break;
                            case "KntNrLokal":
                                y = importXML.Value;
                                if (y != "")
                                { InvoiceAdress.Ulica = InvoiceAdress.Ulica + "/" + y; }
                                break;
                            case "KntKodP":
                                InvoiceAdress.KodP = importXML.Value;
                                break;
                            case "KntMiasto":
                                InvoiceAdress.Miasto = importXML.Value;
                                break;
                            case "KntWojewodztwo":
                                InvoiceAdress.Wojewodztwo = importXML.Value;
                                break;
                            case "KntNIP":
                                InvoiceAdress.NipE = importXML.Value;
                                break;
                            case "KntKraj":
                                InvoiceAdress.Kraj = importXML.Value;
                                break;
                            case "KntRegon":
                                InvoiceAdress.Regon = importXML.Value;
                                break;
                            case "KntDocNazwa1":
                                DeliveryAdress.Nazwa1 = importXML.Value;
                                break;
                            case "KntDocNazwa2":
                                DeliveryAdress.Nazwa2 = importXML.Value;
                                break;
                            case "KntDocNazwa3":
                                DeliveryAdress.Nazwa3 = importXML.Value;
                                break;
                            case "KntDocUlica":
                                DeliveryAdress.Ulica = importXML.Value;
                                break;
                            case "KntDocNrBudynek":
                                x = importXML.Value;
                                DeliveryAdress.Ulica = DeliveryAdress.Ulica + " " + x;
                                break;
                            case "KntDocNrLokal":
                                y = importXML.Value;
                                if (y != "")
                                { DeliveryAdress.Ulica = DeliveryAdress.Ulica + "/" + y; }
                                break;
                            case "KntDocKodP":
                                DeliveryAdress.KodP = importXML.Value;
                                break;
                            case "KntDocMiasto":
                                DeliveryAdress.Miasto = importXML.Value;
                                break;
                            case "KntDocWojewodztwo":
                                DeliveryAdress.Wojewodztwo = importXML.Value;
                                break;
                            case "KntDocKraj":
                                DeliveryAdress.Kraj = importXML.Value;
                                break;
                            case "KntDocEMail":
                                DeliveryAdress.EMail = importXML.Value;
                                break;
                            case "KntDocTelefon":
                                DeliveryAdress.Telefon1 = importXML.Value;
                                break;
                            case "Dokument":
                                // The shop document number is stored in Cecha behind the fixed
                                // prefix shown.
                                DokumentInfo.Cecha = "CDN iMall24:" + importXML.Value;
                                break;
                            case "Opis":
                                sales_notice = importXML.Value;
                                break;

                        }
                    } while (importXML.MoveToNextAttribute());
                    importXML.MoveToElement();
                }
                // An order whose ID is already recorded for this branch only gets a warning; no
                // header, address or position is created for it.
                if (OrderExists(orderID))
                {
                    LogBuilder.Add(SynchroLogStatus.Warning, "Zamówienie o ID=" + DokumentInfo.DokumentObcy + " zostało już dodane");
                }
                else
                {
                    // Fixed header settings: new-order mode, customer order type, the branch
                    // centre as FrsID, the flag "B", RealWCalosci 1 and RezerwujZasoby -1, passed
                    // as written. The customer note is prefixed with fixed text.
                    DokumentInfo.Wersja = VERSION;
                    DokumentInfo.Tryb = (int)DokumentyZamowien.ZamTryb.ztrNowy;
                    DokumentInfo.Typ = (int)DokumentyZamowien.ZamTypOpcja.ztoKlient;
                    DokumentInfo.FrsID = _imall24Branch.Centre.CentreID;
                    DokumentInfo.FlagaNB = "B";
                    DokumentInfo.RealWCalosci = 1;
                    DokumentInfo.RezerwujZasoby = -1;
                    DokumentInfo.Opis = "Uwagi klienta : " + sales_notice;


                    // customerNumber is 0 when no mapping row exists. With customerID above 0 the
                    // order is skipped with an error; otherwise it proceeds with KntNumer possibly
                    // 0.
                    int customerNumber = CustomerExists(customerID);
                    if (customerID > 0 && customerNumber == 0)
                    {
                        LogBuilder.Add(SynchroLogStatus.Error, "Błąd podczas dodawnia zamówienia o ID=" + DokumentInfo.DokumentObcy + " - Kontrahent nie istnieje - " + xmlData);
                    }
                    else
                    {
                        DokumentInfo.KntTyp = (int)XLKnTPEnum.XLKntPodmiot;
                        DokumentInfo.KntFirma = _imall24Branch.CompanyId;
                        DokumentInfo.KntNumer = customerNumber;
                        DokumentInfo.KntLp = 0;

                        //Tworzenie ADRESU GŁÓWNEGO
                        InvoiceAdress.Wersja = VERSION;
                        // The invoice address gets the same counterparty keys as the header so
                        // that UpdateAddress can search that counterparty's existing addresses.
                        // The GID fields then identify the address for the header's Adr fields.
                        InvoiceAdress.Wysylkowy = 0;
                        InvoiceAdress.Tryb = (int)XLAdresTrybEnum.XLNowyAdres;

                        InvoiceAdress.KntTyp = DokumentInfo.KntTyp;
                        InvoiceAdress.KntFirma = DokumentInfo.KntFirma;
                        InvoiceAdress.KntNumer = DokumentInfo.KntNumer;
                        InvoiceAdress.KntLp = DokumentInfo.KntLp;

                        UpdateAddress(ref InvoiceAdress);

                        DokumentInfo.AdrFirma = InvoiceAdress.GIDFirma;
                        DokumentInfo.AdrNumer = InvoiceAdress.GIDNumer;
                        DokumentInfo.AdrTyp = InvoiceAdress.GIDTyp;
                        DokumentInfo.AdrLp = InvoiceAdress.GIDLp;



                        //Tworzenie ADRESU WYSYŁKOWEGO
                        DeliveryAdress.Wersja = VERSION;
                        // The delivery address takes the same path with Wysylkowy 1, so only
                        // delivery-type rows are searched; its GID fields go into the header's Adw
                        // fields.
                        DeliveryAdress.Wysylkowy = 1;
                        DeliveryAdress.Tryb = (int)XLAdresTrybEnum.XLNowyAdres;

                        DeliveryAdress.KntTyp = DokumentInfo.KntTyp;
                        DeliveryAdress.KntFirma = DokumentInfo.KntFirma;
                        DeliveryAdress.KntNumer = DokumentInfo.KntNumer;
                        DeliveryAdress.KntLp = DokumentInfo.KntLp;

                        UpdateAddress(ref DeliveryAdress);

                        DokumentInfo.AdwFirma = DeliveryAdress.GIDFirma;
                        DokumentInfo.AdwNumer = DeliveryAdress.GIDNumer;
                        DokumentInfo.AdwTyp = DeliveryAdress.GIDTyp;
                        DokumentInfo.AdwLp = DeliveryAdress.GIDLp;

                        //Nagłówek
                        DokumentInfo.WspolnaWaluta = -1;
                        // On a non-complete result the error is logged together with the raw XML,
                        // and no positions or closing call follow for this order.
                        Int32 result = cdn_api.cdn_api.XLNowyDokumentZam(sessionID, ref lID, DokumentInfo);
                        if (result != (int)SynchroResult.SynchroComplete)
                        {
                            LogBuilder.Add(SynchroLogStatus.Error, "Błąd podczas dodawnia nagłówka zamówienia o ID=" + DokumentInfo.DokumentObcy + " - XLNowyDokumentZam(" + result.ToString() + ") " + xmlData);
                        }
                        else
                        {
                            //pozycje dokumentu
                            importXML.ReadToDescendant("ZAE");
                            // ReadToDescendant moves from the root to the first ZAE element, then
                            // Read walks every following node. Only nodes named ZAE are handled;
                            // whitespace and end tags fall through the name check.
                            do
                            {
                                if (importXML.Name == "ZAE")
                                {
                                    XLDokumentZamElemInfo_20230 DokumentElement = new XLDokumentZamElemInfo_20230();

                                    // The first MoveToNextAttribute call from an element lands on
                                    // its first attribute. Quantity, value and currency stay
                                    // strings, as the position structure holds them.
                                    while (importXML.MoveToNextAttribute())
                                    {
                                        switch (importXML.Name)
                                        {

                                            case "TwrID":
                                                DokumentElement.TwrNumer = Convert.ToInt32(importXML.Value);
                                                break;
                                            case "TwrNazwa":
                                                DokumentElement.Nazwa = importXML.Value;
                                                break;
                                            case "Ilosc":
                                                DokumentElement.Ilosc = importXML.Value;
                                                break;
                                            case "Wartosc":
                                                DokumentElement.Wartosc = importXML.Value;
                                                break;
                                            case "Waluta":
                                                DokumentElement.Waluta = importXML.Value;
                                                break;
                                            case "Opis":
                                                DokumentElement.Opis = importXML.Value;
                                                break;
                                        }
                                    }

                                    // tmpVal stays -1 when Wartosc is missing or unparseable, so
                                    // only a value that parses to exactly zero, such as "0.00",
                                    // triggers the zero-cost handling below.
                                    decimal tmpVal = -1;
                                    if (!Decimal.TryParse(DokumentElement.Wartosc, System.Globalization.NumberStyles.Any, eng, out tmpVal))
                                    {
                                        tmpVal = -1;
                                    }

                                    // A delivery line is remapped to the delivery-cost service
                                    // with quantity 1. A zero value still adds the line, with
                                    // Rabat "100" and RabatReq 1.
                                    if (DokumentElement.TwrNumer == DELIVERY_POSITION_ID)
                                    {
                                        navDocGenerated = true;
                                        DokumentElement.TwrNumer = IMall24Branch.DeliveryCostService.GidNumer;
                                        DokumentElement.Ilosc = "1";
                                        if (tmpVal == 0)
                                        {
                                            DokumentElement.Rabat = "100";
                                            DokumentElement.RabatReq = 1;
                                        }
                                    }
                                    else if (DokumentElement.TwrNumer == PAYMENT_POSITION_ID)
                                    {
                                        // Inside a do-while, continue jumps to the
                                        // importXML.Read() condition. A zero-valued payment line
                                        // is therefore dropped while the loop goes on, yet it has
                                        // already set navDocGenerated and so suppresses the
                                        // fallback line.
                                        navDocGenerated = true;
                                        DokumentElement.TwrNumer = IMall24Branch.DeliveryCostService.GidNumer;
                                        DokumentElement.Ilosc = "1";
                                        if (tmpVal == 0)
                                            continue;
                                    }

                                    // These fields are applied to every position whatever its
                                    // source: the service item type from the enum, the branch
                                    // company, Lp 0 and catalogue price "0".
                                    DokumentElement.Wersja = VERSION;
                                    DokumentElement.TwrTyp = ((int)XLTwrTypEnum.XLUslugaTowarowa);
                                    DokumentElement.TwrFirma = _imall24Branch.CompanyId;
                                    DokumentElement.TwrLp = 0;
                                    DokumentElement.CenaKatalogowa = "0";



                                    // A failed position is logged and the loop continues, so the
                                    // order is still closed later with the remaining positions.
                                    result = cdn_api.cdn_api.XLDodajPozycjeZam(lID, DokumentElement);
                                    if (result != (int)SynchroResult.SynchroComplete)
                                    {
                                        LogBuilder.Add(SynchroLogStatus.Error, "Błąd podczas dodawnia pozycji zamówienia o ID=" + DokumentInfo.DokumentObcy + " - XLDodajPozycjeZam(" + result.ToString() + ") " + xmlData);
                                    }

                                }
                            } while (importXML.Read());
                            // The fallback line takes its value, currency and name from
                            // KosztPrzesylki, KosztPrzesylkiWaluta and SposobDost; each stays an
                            // empty string when its attribute was absent.
                            if (!navDocGenerated)
                            {
                                XLDokumentZamElemInfo_20230 DokumentElement = new XLDokumentZamElemInfo_20230();
                                DokumentElement.Wersja = VERSION;
                                DokumentElement.TwrTyp = ((int)XLTwrTypEnum.XLUslugaTowarowa);
                                DokumentElement.TwrFirma = _imall24Branch.CompanyId;
                                DokumentElement.TwrNumer = IMall24Branch.DeliveryCostService.GidNumer;
                                DokumentElement.TwrLp = 0;
                                DokumentElement.Ilosc = "1";
                                DokumentElement.Wartosc = deliveryCost;
                                DokumentElement.Waluta = deliveryCostCurr;
                                DokumentElement.Nazwa = sposDst;
                                DokumentElement.CenaKatalogowa = "0";

                                result = cdn_api.cdn_api.XLDodajPozycjeZam(lID, DokumentElement);
                                if (result != (int)SynchroResult.SynchroComplete)
                                {
                                    LogBuilder.Add(SynchroLogStatus.Error, "Błąd podczas dodawnia pozycji (koszt przesyłki) zamówienia o ID=" + DokumentInfo.DokumentObcy + " - XLDodajPozycjeZam(" + result.ToString() + ") " + xmlData);
                                }
                            }

                            //zamknięcie dokumentu
                            XLZamkniecieDokumentuZamInfo_20230 DokumentClose = new XLZamkniecieDokumentuZamInfo_20230();
                            DokumentClose.Wersja = VERSION;
                            // The closing mode is the Zamknij value multiplied by OrderAutoConfirm
                            // converted to an integer. When that converts to 1 the mode is
                            // Zamknij; when it converts to 0 the mode is 0.
                            DokumentClose.TrybZamkniecia = Convert.ToInt32(XLZamkniecieDokumentuZamTryb.XLZamkniecieDokumentuZamTryb_Zamknij) * Convert.ToInt32(_imall24Branch.OrderAutoConfirm);
                            result = cdn_api.cdn_api.XLZamknijDokumentZam(lID, DokumentClose);
                            if (result != (int)SynchroResult.SynchroComplete)
                            {
                                LogBuilder.Add(SynchroLogStatus.Error, "Błąd podczas zamykania zamówienia o ID=" + DokumentInfo.DokumentObcy + " - XLZamknijDokumentZam(" + result.ToString() + ") " + xmlData);
                            }
                            else
                            {
                                // The mapping is recorded only after a successful close, pairing
                                // the shop order ID with DokumentInfo.GIDNumer.
                                UpdateOrder(orderID, DokumentInfo.GIDNumer);
                            }
                        }
                    }
                }


            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, unlike in ImportInfoBlock, so ImportXml moves
                // on to the next ZAM element.
                LogBuilder.Add(SynchroLogStatus.Error, "Błąd podczas dodawnia zamówienia o ID=" + DokumentInfo.DokumentObcy + " - " + ex.Message);
                return;
            }
            finally
            {
                if (importXML != null)
                    importXML.Close();
            }
        }
        private bool OrderExists(int _orderID)
        {
            bool orderExists = false;
            SqlConnection myConnection = new SqlConnection(_connectionString);

            try
            {
                myConnection.Open();

                // Matches on shop order ID, branch PicoID and a clear 32 bit in ZaN_Stan. When no
                // row matches, the output parameter stays DBNull and the result is false; with
                // several matching rows the SELECT assigns the last one, and the result is still
                // true.
                SqlCommand myCommand = new SqlCommand("SELECT @ZaN_GIDNumer = ZaN_GIDNumer FROM CDN.ZamNag WHERE ZaN_OddDokID = @OrderID AND ZaN_PcKID = @eShopID AND ZaN_Stan&32 = 0", myConnection);
                myCommand.Parameters.Add("@eShopID", SqlDbType.Int).Value = _imall24Branch.PicoID;
                myCommand.Parameters.Add("@OrderID", SqlDbType.Int).Value = _orderID;

                SqlParameter Number = myCommand.Parameters.Add("@ZaN_GIDNumer", SqlDbType.Int);
                Number.Direction = ParameterDirection.Output;

                myCommand.ExecuteNonQuery();

                orderExists = (Number.Value == System.DBNull.Value) ? false : true;
            }
            finally
            {
                myConnection.Close();
            }

            return orderExists;
        }

        private void UpdateOrder(int _orderID, int _orderNumber)
        {
            SqlConnection myConnection = new SqlConnection(_connectionString);
            try
            {
                myConnection.Open();

                // Records the shop-to-ERP pairing through ESKLEP_AktualizujObiekt with the branch
                // ID, the XlDefinition object type, the ERP number and the shop order ID.
                SqlCommand myCommand = new SqlCommand("EXEC CDN.ESKLEP_AktualizujObiekt @ESklepID, @ObiTyp, @ObiNumer, @ObiektID ", myConnection);
                myCommand.Parameters.Add("@ESklepID", SqlDbType.Int).Value = _imall24Branch.PicoID;
                myCommand.Parameters.Add("@ObiTyp", SqlDbType.Int).Value = (int)DataAccess.DataObjects.iMall24Branch.iMall24UpdateObject.XlDefinition;
                myCommand.Parameters.Add("@ObiNumer", SqlDbType.Int).Value = _orderNumber;
                myCommand.Parameters.Add("@ObiektID", SqlDbType.Int).Value = _orderID;
                myCommand.ExecuteNonQuery();
            }
            finally
            {
                myConnection.Close();
            }
        }

        private void UpdateAddress(ref XLAdresInfo_20230 _AdresInfo)
        {
            XLZamkniecieAdresuInfo_20230 AdresClose = new XLZamkniecieAdresuInfo_20230();
            // Reuses an active address of the counterparty whose compared fields all match.
            // Otherwise it creates one through XLNowyAdres and closes it. The GID fields are set
            // here only when a match is found.
            SqlConnection myConnection1 = new SqlConnection(_connectionString);
            AdresClose.Wersja = VERSION;
            Int32 lID = 0;
            bool AdresyZgodne = false;

            try
            {
                myConnection1.Open();

                // With KntNumer 0 the search is skipped, so a new address is always created.
                if (_AdresInfo.KntNumer != 0)
                {
                    string sqlCommand = "";
                    // Delivery addresses are searched only among rows with KnA_GIDTyp 896 and
                    // Wysylkowy 1. Main addresses are searched among types 896 and 864 with
                    // Wysylkowy 0. Archived rows (DataArc not 0) are excluded in both cases.
                    if (_AdresInfo.Wysylkowy == 1)
                    {
                        sqlCommand = "SELECT  KnA_GIDTyp, KnA_GIDNumer, KnA_GIDLp, KnA_Nazwa1, KnA_Nazwa2, KnA_nazwa3, KnA_Miasto, KnA_KodP, KnA_Ulica, KnA_Adres, KnA_NipE, KnA_Telefon1 FROM CDN.KntAdresy WHERE KnA_KntNumer = @KntNumer AND KnA_GIDTyp = 896 AND KnA_Wysylkowy = 1 AND KnA_DataArc = 0 ";
                    }
                    else
                    {
                        sqlCommand = "SELECT KnA_GIDTyp, KnA_GIDNumer, KnA_GIDLp, KnA_Nazwa1, KnA_Nazwa2, KnA_Nazwa3, KnA_Miasto, KnA_KodP, KnA_Ulica, KnA_Adres, KnA_NipE, KnA_Telefon1 FROM CDN.KntAdresy WHERE KnA_KntNumer = @KntNumer AND KnA_GIDTyp IN (896,864) AND KnA_Wysylkowy = 0 AND KnA_DataArc = 0 ";
                    }

                    SqlCommand myCommand1 = new SqlCommand(sqlCommand, myConnection1);
                    myCommand1.Parameters.Add("@KntNumer", SqlDbType.Int).Value = _AdresInfo.KntNumer;

                    SqlDataAdapter adapter = new SqlDataAdapter();
                    DataTable adrTable = new DataTable("Address");

                    adapter.SelectCommand = myCommand1;
                    adapter.Fill(adrTable);

                    //Filtrowanie uzyskanych wierszy
                    string filter = "KnA_Nazwa1 = '" + _AdresInfo.Nazwa1.Replace("'", "''") + "' AND KnA_Nazwa2 = '" + _AdresInfo.Nazwa2.Replace("'", "''") + "' AND KnA_Miasto = '" + _AdresInfo.Miasto.Replace("'", "''") + "' AND KnA_KodP = '" + _AdresInfo.KodP.ToString().Replace("'", "''") + "' AND KnA_Ulica = '" + _AdresInfo.Ulica.Replace("'", "''") + "' AND KnA_NipE = '" + _AdresInfo.NipE.Replace("'", "''") + "' AND KnA_Telefon1 = '" + _AdresInfo.Telefon1.Replace("'", "''") + "'";
                    DataRow[] foundRows = adrTable.Select(filter);
                    if (foundRows.Length > 0)
                    {
                        AdresyZgodne = true;
                        if (foundRows.Length > 1)
                        {
                            // A type 896 row is preferred: the matches are ordered by type, 896
                            // before 864, and the first one is used.
                            foundRows = adrTable.Select(filter, "KnA_GIDTyp DESC");
                        }
                        // Columns 0, 1 and 2 are KnA_GIDTyp, KnA_GIDNumer and KnA_GIDLp, in the
                        // SELECT's order. GIDFirma is taken from the counterparty's firm, not from
                        // the row.
                        _AdresInfo.GIDTyp = Convert.ToInt32(foundRows[0].ItemArray.GetValue(0));
                        _AdresInfo.GIDFirma = _AdresInfo.KntFirma;
                        _AdresInfo.GIDNumer = Convert.ToInt32(foundRows[0].ItemArray.GetValue(1));
                        _AdresInfo.GIDLp = Convert.ToInt32(foundRows[0].ItemArray.GetValue(2));
                    }
                }
                if (!AdresyZgodne)
                {
                    // lID receives the handle that XLZamknijAdres needs. If creation fails, the
                    // error is logged and the method returns, and finally still closes the
                    // connection. The closing call's result is not checked.
                    Int32 result = cdn_api.cdn_api.XLNowyAdres(sessionID, ref lID, _AdresInfo);
                    if (result != (int)SynchroResult.SynchroComplete)
                    {
                        LogBuilder.Add(SynchroLogStatus.Error, "Błąd podczas dodawania adresu - NowyAdres(" + result.ToString() + ")");
                        return;
                    }

                    result = cdn_api.cdn_api.XLZamknijAdres(lID, AdresClose);
                }

            }
            finally
            {
                myConnection1.Close();
            }
        }

        private int CustomerExists(int _customerID)
        {
            int customerNumber = 0;
            SqlConnection myConnection = new SqlConnection(_connectionString);

            try
            {
                myConnection.Open();

                // Looks up the PicoLog mapping for this branch and shop customer ID with object
                // type 32. The join with KntKarty counts only mappings whose counterparty card
                // still exists, and no match yields 0.
                SqlCommand myCommand = new SqlCommand("SELECT @GIDNumer = PcL_ObiNumer FROM CDN.PicoLog JOIN CDN.KntKarty ON PcL_ObiTyp = Knt_GIDTyp AND PcL_ObiNumer = Knt_GIDNumer " +
                                                      "WHERE PcL_PcKID = @PcKID AND PcL_ObiektID = @ObiektID AND PcL_ObiTyp =32", myConnection);
                myCommand.Parameters.Add("@PcKID", SqlDbType.Int).Value = _imall24Branch.PicoID;
                myCommand.Parameters.Add("@ObiektID", SqlDbType.Int).Value = _customerID;

                SqlParameter Number = myCommand.Parameters.Add("@GIDNumer", SqlDbType.Int);
                Number.Direction = ParameterDirection.Output;

                myCommand.ExecuteNonQuery();

                customerNumber = (Number.Value == System.DBNull.Value) ? 0 : Convert.ToInt32(Number.Value);
            }
            finally
            {
                myConnection.Close();
            }

            return customerNumber;
        }


        /// <summary>
        /// Wysyłanie xml do IMall24
        /// </summary>
        public int ExportXML()
        {
            // Uses the export mask stored on the branch.
            return ExportXML(_imall24Branch.ExportOptionMask);
        }
        public int ExportXML(int exportOptionMask)
        {
            int result = (int)SynchroResult.SynchroComplete;
            // The log is started only when LogId is 0; in every case it is closed and stopped in
            // finally.
            if (LogBuilder.LogId == 0)
                LogBuilder.Start();

            LogBuilder.AddGroup(string.Format("Eksport danych do oddziału Dalnerix iMall24 o ID={0}", IMall24Branch.PicoID));
            try
            {
                // The client gets the trimmed connection string first, then the host name, shop
                // ID, Hash and mask for building and sending the export.
                IGaleria24Client.ConnectionString(ConnectionString);
                IGaleria24Client.CreateSendXml(IMall24Branch.HostName, IMall24Branch.IMallID, IMall24Branch.Hash, exportOptionMask);
            }
            catch (Exception ex)
            {
                // Export errors are logged and reported as SynchroGenError instead of being
                // thrown.
                result = (int)SynchroResult.SynchroGenError;
                LogBuilder.Add(SynchroLogStatus.Error, string.Format("Błąd podczas eksportu danych: {0}", ex.Message));
            }
            finally
            {
                LogBuilder.CloseGroup();
                LogBuilder.Stop();
            }
            return result;
        }


        /// <summary>
        /// Pobieranie XML z IMall24
        /// </summary>
        public int ImportXml()
        {
            // Starts the log only when none exists; the group is closed and the log stopped in
            // finally on every path.
            if (LogBuilder.LogId == 0)
                LogBuilder.Start();
            LogBuilder.AddGroup("Import danych z oddziału Dalnerix iMall24 o ID=" + _imall24Branch.PicoID);
            try
            {

                IGaleria24Client.ConnectionString(ConnectionString);
                // The -1 argument is passed through as written, and the whole response is received
                // as one string.
                string xml = IGaleria24Client.ReceiveOrdersToMemory(_imall24Branch.IMallID, _imall24Branch.Hash, -1);
                XmlDocument responseXml = new XmlDocument();
                // With XmlResolver set to null, LoadXml does not resolve external references in
                // the response.
                responseXml.XmlResolver = null;
                responseXml.LoadXml(xml);

                XmlNodeList infoNode = responseXml.GetElementsByTagName("INFOBLOK");
                // Only the first INFOBLOK element is used. If none exists, the indexer returns
                // null, OuterXml throws NullReferenceException, and the catch below logs and
                // rethrows it.
                ImportInfoBlock(infoNode[0].OuterXml);

                XmlNodeList elemList = responseXml.GetElementsByTagName("ZAM");

                // Orders are imported one by one. ImportOrder swallows its own errors, so one bad
                // order does not stop the others.
                for (int i = 0; i < elemList.Count; i++)
                {
                    ImportOrder(elemList[i].OuterXml);
                }
                return (int)SynchroResult.SynchroComplete;

            }
            catch (Exception ex)
            {
                LogBuilder.Add(SynchroLogStatus.Error, "Błąd podczas importu danych - " + ex.Message);
                // After logging, the exception is rethrown, and finally closes the log group and
                // stops the log before the exception reaches the caller.
                throw ex;
            }
            finally
            {
                LogBuilder.CloseGroup();
                LogBuilder.Stop();
            }
        }
    }


}
