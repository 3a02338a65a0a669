/*
 * Exposes, through COM, XL's calls to the wszystko.pl REST server for the account, offers, offer
 * parameters and categories, and mirrors each answer into CDN tables of the XL database. Most
 * public methods first point DB.ConnectionString at that database, then send requests through
 * Wyslij, then store the reply with Sql. A refusal either throws or returns 0 and reports the
 * reason through PokazKomunikat. PokazKomunikat uses the XL callback stored by
 * SetCallbackXLShowMessage, so that callback must be set beforehand or the message is dropped.
 * Komunikat pulls the "message" field out of a JSON error body and falls back to the raw body. One
 * HttpClient serves every instance, and each request carries its own bearer header.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Dalnerix.LORDAVEL.Offline.DataAccess.Common;
using FenlaVexClient.Parameters;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FenlaVexClient
{
    /// <summary>
    /// Klasa do komunikacji zewnętrznych programów XL z serwerem wszystko.pl (REST, JSON): konto,
    /// oferty towarów, parametry i kategorie. adresSrv to adres bazowy serwera, accessToken idzie jako
    /// token "Bearer", a sConnectionString to baza XL, w której klasa zapisuje to, czego XL potrzebuje
    /// później. Metody void zgłaszają odmowę serwera wyjątkiem; metody int zwracają 1, a przy odmowie 0
    /// z komunikatem (w parametrze message albo przez XLShowMessage).
    /// </summary>
    [Guid("5C1E4F7A-3B8D-4E26-9A51-7D0C2B6E8F14")]
    [ProgId("CDN.XLWszystkoPL.2023.0")]
    [ClassInterface(ClassInterfaceType.None)]
    public class XLWszystkoPL : IXLWszystkoPL
    {
        #region Fields

        /// <summary>
        /// Co ile milisekund GetAccessToken pyta serwer, czy właściciel konta potwierdził kod urządzenia.
        /// </summary>
        private const int OdstepOdpytywania = 5000;

        /// <summary>
        /// Wyslij builds a fresh HttpRequestMessage for every call, so the bearer token is attached
        /// per request and never stored on this shared client.
        /// </summary>
        private static readonly HttpClient http = new HttpClient();

        /// <summary>
        /// Null properties are left out of request bodies. For example, UpdateOffer's PATCH with
        /// TAPKontrolaStanow 0 sends no quantity field at all rather than "quantity": null.
        /// </summary>
        private static readonly JsonSerializerSettings ustawieniaJson = new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore };

        /// <summary>
        /// These hold one class/method address pair for each of the three XL callbacks, filled by
        /// the SetCallback methods. A method address still at its default of 0 makes Wywolaj skip
        /// the call.
        /// </summary>
        private int showMessageClass, showMessageMethod, getCategoriesClass, getCategoriesMethod, getCategoriesParametersClass, getCategoriesParametersMethod;

        /// <summary>
        /// Funkcja zwrotna XL: adres klasy, potem tekst (komunikat albo JSON kategorii lub parametru kategorii).
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate void XLCallback(int classAdress, [MarshalAs(UnmanagedType.BStr)] string tekst);

        #endregion

        #region Konto

        /// <summary>
        /// The server is checked before the database, and a server error returns its message
        /// without touching the database. Any exception, from the network or SQL, becomes the
        /// returned text, so a string comes back in every case.
        /// </summary>
        public string TestConnection(string adresSrv, string sConnectionString)
        {
            try
            {
                string odpowiedz;
                // No token is passed, so Wyslij adds no Authorization header to this status
                // request.
                if (!Wyslij(HttpMethod.Get, Adres(adresSrv, "status"), null, null, out odpowiedz))
                    return "Serwer wszystko.pl odpowiedział błędem: " + Komunikat(odpowiedz);
                DB.ConnectionString = sConnectionString;
                // Counting the token table proves both that the connection string works and that
                // the table exists; the count itself is discarded.
                Sql("SELECT COUNT(*) FROM CDN.WszystkoPLTokeny");
                return "Połączenie z serwerem wszystko.pl i z bazą danych działa poprawnie.";
            }
            catch (Exception ex)
            {
                return "Brak połączenia: " + ex.Message;
            }
        }

        /// <summary>
        /// Pyta serwer kodem urządzenia, aż właściciel konta go potwierdzi (tokeny trafiają do bazy,
        /// wynik 1) albo kod wygaśnie lub zostanie odrzucony (wynik 0).
        /// </summary>
        public int GetAccessToken(string adresSrv, string deviceCode, string sConnectionString)
        {
            DB.ConnectionString = sConnectionString;
            string odpowiedz = null;
            bool potwierdzony = false;
            Exception blad = null;
            // The calling thread blocks on koniec until polling ends. The timer has AutoReset
            // false, so it fires once per Start: each pending answer schedules exactly one more
            // poll OdstepOdpytywania (5000 ms) later, and polls never overlap.
            using (ManualResetEvent koniec = new ManualResetEvent(false))
            using (System.Timers.Timer odpytywanie = new System.Timers.Timer(OdstepOdpytywania) { AutoReset = false })
            {
                Action odpytaj = () =>
                {
                    try
                    {
                        potwierdzony = Wyslij(HttpMethod.Post, Adres(adresSrv, "token"), null, new { deviceCode }, out odpowiedz);
                        // Only the error code "authorization_pending" keeps polling. Any other
                        // refusal falls through to koniec.Set with potwierdzony false and
                        // odpowiedz holding the error body, and so does a success.
                        if (!potwierdzony && Blad(odpowiedz).code == "authorization_pending")
                        {
                            // The timer restarts only after this poll has finished, which keeps
                            // the 5000 ms gap between one answer and the next request.
                            odpytywanie.Start();
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Catching here keeps koniec.Set reachable; without it WaitOne would never
                        // return. The exception is rethrown on the calling thread after the wait,
                        // because a System.Timers.Timer handler's exception would not reach the
                        // caller.
                        blad = ex;
                    }
                    koniec.Set();
                };
                odpytywanie.Elapsed += (s, e) => odpytaj();
                // The first poll runs synchronously on the calling thread; later polls run on
                // timer threads.
                odpytaj();
                koniec.WaitOne();
            }
            // Only the inner message survives into the new exception.
            if (blad != null)
                throw new Exception("Wystąpił błąd podczas pobierania tokenu wszystko.pl: " + blad.Message);
            if (!potwierdzony)
            {
                // A refusal such as an expired or rejected code is shown through XL's message
                // callback instead of being thrown.
                PokazKomunikat(Komunikat(odpowiedz));
                return 0;
            }
            Token token = JsonConvert.DeserializeObject<Token>(odpowiedz);
            // Each confirmed device adds a new token row, and nothing here removes older rows.
            // RefreshAccessToken and DeleteSession later find this row by its refresh token or
            // access token.
            Sql("INSERT INTO CDN.WszystkoPLTokeny (WTk_AccessToken, WTk_RefreshToken) VALUES ({0}, {1})", token.accessToken, token.refreshToken);
            return 1;
        }

        /// <summary>
        /// Nowy token dostępu wraca w receivedAccessToken i zastępuje w bazie token sesji o tym tokenie odświeżania.
        /// </summary>
        public int RefreshAccessToken(string adresSrv, string refreshToken, string accessToken, string sConnectionString, out string receivedAccessToken)
        {
            DB.ConnectionString = sConnectionString;
            string odpowiedz;
            // The out value is set before the request, so it is empty when the server refuses.
            receivedAccessToken = "";
            // The refresh call is authorised with the old access token and carries the refresh
            // token in the JSON body.
            if (!Wyslij(HttpMethod.Post, Adres(adresSrv, "token/refresh"), accessToken, new { refreshToken }, out odpowiedz))
            {
                PokazKomunikat(Komunikat(odpowiedz));
                return 0;
            }
            receivedAccessToken = JsonConvert.DeserializeObject<Token>(odpowiedz).accessToken;
            // Only the access token column changes, and the row is found by the refresh token,
            // whose stored value is kept as it was. A later refresh can therefore find the row
            // with the same refreshToken.
            Sql("UPDATE CDN.WszystkoPLTokeny SET WTk_AccessToken = {0} WHERE WTk_RefreshToken = {1}", receivedAccessToken, refreshToken);
            return 1;
        }

        /// <summary>
        /// The server's JSON is round-tripped through a List&lt;ConnectedDevice&gt;, so XL receives
        /// it in the shape that type serialises to rather than the raw body.
        /// </summary>
        public int GetConnectedDevices(string adresSrv, string accessToken, string sConnectionString, out string connectedDeviceJSON)
        {
            connectedDeviceJSON = "";
            string odpowiedz;
            if (!Wyslij(HttpMethod.Get, Adres(adresSrv, "sessions"), accessToken, null, out odpowiedz))
            {
                PokazKomunikat(Komunikat(odpowiedz));
                return 0;
            }
            connectedDeviceJSON = JsonConvert.SerializeObject(JsonConvert.DeserializeObject<List<ConnectedDevice>>(odpowiedz));
            return 1;
        }

        /// <summary>
        /// The session of accessToken is ended on the server first; its token row is deleted only
        /// after success, so a refusal leaves the row in place.
        /// </summary>
        public int DeleteSession(string adresSrv, string accessToken, string sConnectionString)
        {
            DB.ConnectionString = sConnectionString;
            string odpowiedz;
            if (!Wyslij(HttpMethod.Delete, Adres(adresSrv, "session"), accessToken, null, out odpowiedz))
            {
                PokazKomunikat(Komunikat(odpowiedz));
                return 0;
            }
            Sql("DELETE FROM CDN.WszystkoPLTokeny WHERE WTk_AccessToken = {0}", accessToken);
            return 1;
        }

        #endregion

        #region Oferty

        /// <summary>
        /// Wystawia ofertę towaru z podanymi wartościami i parametrami towaru zapisanymi w XL; identyfikator
        /// i status oferty trafiają do bazy przy towarze (gidtyp, gidnumer).
        /// </summary>
        public void SendOffer(string EAN, string twrkod, int gidtyp, int gidfirma, int gidnumer, string title, string description, int categoryId, string price, string vatRate, string leadTime, string stockQuantityUnit, int stockQuantity, string priceWithTheLowestShippingCost, bool isDraft, string adresSrv, string accessToken, string refreshToken, string sConnectionString, int sessionID, int PckID, string TAPWszystkoplJM, string TAPWszystkoplCzasR, string TAPWszystkoPLCennik, string TAPWszystkoPlWarGw, string TAPWszystkoplWarZwr, string TAPWszystkoPlWarRekl)
        {
            DB.ConnectionString = sConnectionString;
            // Oferta reads the goods item's saved parameter values from the database, which is why
            // the connection string has to be set on the line above first.
            Offer oferta = Oferta(gidnumer, title, description, categoryId, price, vatRate, leadTime, stockQuantityUnit, stockQuantity, priceWithTheLowestShippingCost, isDraft,
                TAPWszystkoplJM, TAPWszystkoplCzasR, TAPWszystkoPLCennik, TAPWszystkoPlWarGw, TAPWszystkoplWarZwr, TAPWszystkoPlWarRekl);
            string odpowiedz;
            // Unlike UpdateOffer, which returns 0, a refusal here throws, with the goods code
            // twrkod in the message.
            if (!Wyslij(HttpMethod.Post, Adres(adresSrv, "offers"), accessToken, oferta, out odpowiedz))
                throw new Exception("Nie udało się wystawić oferty towaru " + twrkod + " w wszystko.pl: " + Komunikat(odpowiedz));
            // The reply's offer id and status replace any earlier offer row of this goods item;
            // UpdateOffer later reads the id from that row.
            ZapiszOferte(gidtyp, gidnumer, JsonConvert.DeserializeObject<OfferInfo>(odpowiedz));
        }

        /// <summary>
        /// Aktualizuje ofertę zapisaną w bazie przy towarze: synchroType 0 wysyła całą ofertę, inny tylko cenę
        /// i (przy TAPKontrolaStanow) stan opublikowanej oferty.
        /// </summary>
        public int UpdateOffer(string OfferStatus, int toUpdate, int synchroType, string EAN, string twrkod, int gidtyp, int gidfirma, int gidnumer, string title, string description, int categoryId, string price, string vatRate, string leadTime, string stockQuantityUnit, int stockQuantity, string priceWithTheLowestShippingCost, bool isDraft, string adresSrv, string accessToken, string refreshToken, string sConnectionString, int sessionID, int PckID, string TAPWszystkoplJM, string TAPWszystkoplCzasR, string TAPWszystkoPLCennik, string TAPWszystkoPlWarGw, string TAPWszystkoplWarZwr, string TAPWszystkoPlWarRekl, int TAPKontrolaStanow)
        {
            DB.ConnectionString = sConnectionString;
            // The offer id comes from the row ZapiszOferte wrote. A goods item never sent through
            // SendOffer has no row and gets 0 here.
            DataTable oferty = Sql("SELECT WOf_OfertaId FROM CDN.WszystkoPLOferty WHERE WOf_GIDTyp = {0} AND WOf_GIDNumer = {1}", gidtyp, gidnumer);
            if (oferty.Rows.Count == 0)
            {
                PokazKomunikat("Towar " + twrkod + " nie ma oferty w wszystko.pl.");
                return 0;
            }
            // Only the first matching row is used; ZapiszOferte deletes before inserting, which
            // normally leaves one row per goods GID.
            int ofertaId = Convert.ToInt32(oferty.Rows[0][0]);
            string odpowiedz;
            // With synchroType 0, the full offer goes by PUT to offers/{id}. With any other value,
            // a PATCH to offers carries a one-id list and price set to Kwota(price), for example
            // "12,50" becoming 12.5. Quantity is added only when TAPKontrolaStanow is nonzero;
            // otherwise it is null and ustawieniaJson omits it.
            bool wyslano = synchroType == 0
                ? Wyslij(HttpMethod.Put, Adres(adresSrv, "offers/" + ofertaId), accessToken, Oferta(gidnumer, title, description, categoryId, price, vatRate, leadTime, stockQuantityUnit, stockQuantity,
                    priceWithTheLowestShippingCost, isDraft, TAPWszystkoplJM, TAPWszystkoplCzasR, TAPWszystkoPLCennik, TAPWszystkoPlWarGw, TAPWszystkoplWarZwr, TAPWszystkoPlWarRekl), out odpowiedz)
                : Wyslij(new HttpMethod("PATCH"), Adres(adresSrv, "offers"), accessToken, new PublishedOffersUpdate
                {
                    id = new List<int> { ofertaId },
                    price = new OfferUpdatePrice { value = Kwota(price), change = "set" },
                    quantity = TAPKontrolaStanow != 0 ? new OfferUpdateStock { value = stockQuantity, change = "set" } : null
                }, out odpowiedz);
            if (!wyslano)
            {
                PokazKomunikat("Nie udało się zaktualizować oferty towaru " + twrkod + " w wszystko.pl: " + Komunikat(odpowiedz));
                return 0;
            }
            // Only the PUT reply is read as an OfferInfo and saved. After a PATCH the stored offer
            // row, including its status, stays as it was.
            if (synchroType == 0)
                ZapiszOferte(gidtyp, gidnumer, JsonConvert.DeserializeObject<OfferInfo>(odpowiedz));
            return 1;
        }

        /// <summary>
        /// Pobiera statusy ofert o identyfikatorach offersID (rozdzielonych przecinkami) do bazy; message
        /// wymienia je.
        /// </summary>
        public int RetrieveStatuses(string adresSrv, string accessToken, string sConnectionString, string offersID, string gidnumer, string gidtyp, string twrkod, int sessionID, out string message)
        {
            DB.ConnectionString = sConnectionString;
            string odpowiedz;
            // offersID is escaped as one value, so its commas travel as %2C inside the single id
            // query parameter.
            if (!Wyslij(HttpMethod.Get, Adres(adresSrv, "offers/statuses?id=" + Uri.EscapeDataString(offersID)), accessToken, null, out odpowiedz))
            {
                message = Komunikat(odpowiedz);
                return 0;
            }
            StringBuilder statusy = new StringBuilder();
            foreach (OfferStatus status in JsonConvert.DeserializeObject<List<OfferStatus>>(odpowiedz))
            {
                // Each returned status updates its row by offer id. An id with no local row
                // updates nothing but still appears in message.
                Sql("UPDATE CDN.WszystkoPLOferty SET WOf_Status = {0} WHERE WOf_OfertaId = {1}", status.status, status.id);
                statusy.AppendLine("Oferta " + status.id + ": " + status.status);
            }
            // TrimEnd drops the last line break. An empty status list gives an empty message with
            // result 1.
            message = statusy.ToString().TrimEnd();
            return 1;
        }

        public int DeleteOffer(string adresSrv, string accessToken, string sConnectionString, out string message, int GIDNumer, int GIDTyp, int offerID)
        {
            DB.ConnectionString = sConnectionString;
            string odpowiedz;
            bool usunieto = Wyslij(HttpMethod.Delete, Adres(adresSrv, "offers/" + offerID), accessToken, null, out odpowiedz);
            // message is filled from the reply whether or not the delete succeeded, so XL gets the
            // server's text in both cases.
            message = Komunikat(odpowiedz);
            if (!usunieto)
                return 0;
            // The local row is removed by goods GID, not by offerID, so it goes whichever offer id
            // it held.
            Sql("DELETE FROM CDN.WszystkoPLOferty WHERE WOf_GIDTyp = {0} AND WOf_GIDNumer = {1}", GIDTyp, GIDNumer);
            return 1;
        }

        #endregion

        #region Parametry i kategorie

        /// <summary>
        /// Pobiera listy, którymi opisuje się ofertę (cenniki dostaw, gwarancje, warunki zwrotów i reklamacji),
        /// i zastępuje nimi te zapisane w bazie.
        /// </summary>
        public void GetParameters(string adresSrv, string accessToken, string sConnectionString)
        {
            DB.ConnectionString = sConnectionString;
            string odpowiedz;
            if (!Wyslij(HttpMethod.Get, Adres(adresSrv, "parameters"), accessToken, null, out odpowiedz))
                throw new Exception("Nie udało się pobrać parametrów wszystko.pl: " + Komunikat(odpowiedz));
            // The table is emptied before the refill, so lists or items the server no longer
            // returns disappear from the database.
            Sql("DELETE FROM CDN.WszystkoPLParametry");
            // The reply is read as an object whose keys name lists and whose values are arrays of
            // items with id and name, all read through ShippingTariffs. For example, a key "A"
            // holding two items gives two rows with WPa_Lista "A".
            foreach (KeyValuePair<string, List<ShippingTariffs>> lista in JsonConvert.DeserializeObject<Dictionary<string, List<ShippingTariffs>>>(odpowiedz))
                foreach (ShippingTariffs pozycja in lista.Value)
                    Sql("INSERT INTO CDN.WszystkoPLParametry (WPa_Lista, WPa_Id, WPa_Nazwa) VALUES ({0}, {1}, {2})", lista.Key, pozycja.id, pozycja.name);
        }

        /// <summary>
        /// PokazKomunikat uses this pair; until it is set, every method's messages are skipped by
        /// Wywolaj.
        /// </summary>
        public void SetCallbackXLShowMessage(int classAdress, int methodAdress)
        {
            showMessageClass = classAdress;
            showMessageMethod = methodAdress;
        }

        /// <summary>
        /// GetCategories passes each category's JSON to this callback.
        /// </summary>
        public void SetCallbackXLGetCategories(int classAdress, int methodAdress)
        {
            getCategoriesClass = classAdress;
            getCategoriesMethod = methodAdress;
        }

        /// <summary>
        /// GetCategoriesParameters passes each parameter's JSON to this callback.
        /// </summary>
        public void SetCallbackXLGetCategoriesParameters(int classAdress, int methodAdress)
        {
            getCategoriesParametersClass = classAdress;
            getCategoriesParametersMethod = methodAdress;
        }

        /// <summary>
        /// Czyta ileStronKategorii stron kategorii do bazy; każdą kategorię przekazuje XLGetCategories.
        /// </summary>
        public void GetCategories(string adresSrv, string accessToken, string sConnectionString, int ileStronKategorii)
        {
            DB.ConnectionString = sConnectionString;
            // Pages are numbered from 1, and ileStronKategorii 0 or less fetches nothing. A failed
            // page throws after the earlier pages have already been saved.
            for (int strona = 1; strona <= ileStronKategorii; strona++)
            {
                string odpowiedz;
                if (!Wyslij(HttpMethod.Get, Adres(adresSrv, "categories?page=" + strona), accessToken, null, out odpowiedz))
                    throw new Exception("Nie udało się pobrać kategorii wszystko.pl: " + Komunikat(odpowiedz));
                foreach (JObject kategoria in JArray.Parse(odpowiedz))
                {
                    // Delete-then-insert by id makes this an upsert, so rereading a page replaces
                    // names and parents. The id is passed twice because each placeholder is used
                    // once, and a missing or null parentId is stored as 0.
                    Sql("DELETE FROM CDN.WszystkoPLKategorie WHERE WKt_Id = {0}; INSERT INTO CDN.WszystkoPLKategorie (WKt_Id, WKt_Nazwa, WKt_RodzicId) VALUES ({1}, {2}, {3})",
                        (int)kategoria["id"], (int)kategoria["id"], (string)kategoria["name"], (int?)kategoria["parentId"] ?? 0);
                    // Each category goes to XL as one-line JSON, and only after its row has been
                    // written.
                    Wywolaj(getCategoriesClass, getCategoriesMethod, kategoria.ToString(Formatting.None));
                }
            }
        }

        /// <summary>
        /// Pobiera parametry kategorii wszystkoPLKatId dla towaru twrId: parametry towaru trafiają do bazy
        /// (wartości już wpisane w XL zostają), wartości słownikowe do CDN.KgtSlownik; każdy parametr
        /// przekazuje XLGetCategoriesParameters.
        /// </summary>
        public void GetCategoriesParameters(string adresSrv, string sConnectionString, int twrId, int wszystkoPLKatId)
        {
            DB.ConnectionString = sConnectionString;
            string odpowiedz;
            // The category parameters are requested without a token.
            if (!Wyslij(HttpMethod.Get, Adres(adresSrv, "categories/" + wszystkoPLKatId + "/parameters"), null, null, out odpowiedz))
                throw new Exception("Nie udało się pobrać parametrów kategorii wszystko.pl: " + Komunikat(odpowiedz));
            // This removes the goods item's parameters that belong to other categories and keeps
            // those of wszystkoPLKatId with their values. A change of category therefore drops the
            // old parameters.
            Sql("DELETE FROM CDN.WszystkoPLTwrParametry WHERE WTP_TwrNumer = {0} AND WTP_KatId <> {1}", twrId, wszystkoPLKatId);
            foreach (JObject parametr in JArray.Parse(odpowiedz))
            {
                // NOT EXISTS adds a parameter only if this goods item has none with that id, so a
                // value already entered in WTP_Wartosc survives a reread. twrId and the parameter
                // id are passed twice because each placeholder is used once.
                Sql("INSERT INTO CDN.WszystkoPLTwrParametry (WTP_TwrNumer, WTP_KatId, WTP_ParametrId, WTP_Nazwa, WTP_Typ) SELECT {0}, {1}, {2}, {3}, {4} " +
                    "WHERE NOT EXISTS (SELECT 1 FROM CDN.WszystkoPLTwrParametry WHERE WTP_TwrNumer = {5} AND WTP_ParametrId = {6})",
                    twrId, wszystkoPLKatId, (int)parametr["id"], (string)parametr["name"], (int)parametr["type"], twrId, (int)parametr["id"]);
                // A parameter without a values array adds no dictionary entries.
                foreach (JObject wartosc in parametr["values"] ?? new JArray())
                    Sql("INSERT INTO CDN.KgtSlownik (KSlo_Id, KSlo_Nazwa, KSlo_WszystkoPlId, KSlo_WszystkoPlParametrId) SELECT COALESCE(MAX(KSlo_Id), 0) + 1, {0}, {1}, {2} FROM CDN.KgtSlownik " +
                        "HAVING NOT EXISTS (SELECT 1 FROM CDN.KgtSlownik WHERE KSlo_WszystkoPlId = {3})",
                        (string)wartosc["name"], (int)wartosc["id"], (int)parametr["id"], (int)wartosc["id"]);
                // The callback gets every parameter, including ones the insert above skipped.
                Wywolaj(getCategoriesParametersClass, getCategoriesParametersMethod, parametr.ToString(Formatting.None));
            }
        }

        #endregion

        #region Private Members

        /// <summary>
        /// Oferta z podanymi wartościami; wartości TAP (atrybuty towaru) mają pierwszeństwo przed jednostką
        /// i czasem realizacji, parametry to wartości zapisane w XL dla towaru.
        /// </summary>
        private static Offer Oferta(int gidnumer, string title, string description, int categoryId, string price, string vatRate, string leadTime, string stockQuantityUnit, int stockQuantity, string priceWithTheLowestShippingCost, bool isDraft,
            string TAPWszystkoplJM, string TAPWszystkoplCzasR, string TAPWszystkoPLCennik, string TAPWszystkoPlWarGw, string TAPWszystkoplWarZwr, string TAPWszystkoPlWarRekl)
        {
            List<Parameter> parametry = new List<Parameter>();
            // Only parameters with a non-empty value are sent. ParameterCreator turns each stored
            // text and type number into a typed parameter.
            foreach (DataRow wiersz in Sql("SELECT WTP_ParametrId, WTP_Wartosc, WTP_Typ FROM CDN.WszystkoPLTwrParametry WHERE WTP_TwrNumer = {0} AND WTP_Wartosc <> ''", gidnumer).Rows)
                parametry.Add(ParameterCreator.StringToParameter(Convert.ToInt32(wiersz[0]), wiersz[1].ToString(), Convert.ToInt32(wiersz[2])));

            return new Offer
            {
                title = title,
                description = new List<Description> { new Description { items = new List<DescriptionItems> { new DescriptionItems { type = "TEXT", value = description } } } },
                categoryId = categoryId,
                price = Kwota(price),
                vatRate = vatRate,
                leadTime = string.IsNullOrEmpty(TAPWszystkoplCzasR) ? leadTime : TAPWszystkoplCzasR,
                stockQuantityUnit = string.IsNullOrEmpty(TAPWszystkoplJM) ? stockQuantityUnit : TAPWszystkoplJM,
                stockQuantity = stockQuantity,
                priceWithTheLowestShippingCost = Kwota(priceWithTheLowestShippingCost),
                isDraft = isDraft,
                parameters = parametry,
                shippingTariffId = TAPWszystkoPLCennik,
                guaranteeId = TAPWszystkoPlWarGw,
                returnPolicyId = TAPWszystkoplWarZwr,
                complaintPolicyId = TAPWszystkoPlWarRekl
            };
        }

        private static void ZapiszOferte(int gidtyp, int gidnumer, OfferInfo oferta)
        {
            // Delete-then-insert keeps at most one offer row per goods GID. The GID pair appears
            // twice because each placeholder is used once.
            Sql("DELETE FROM CDN.WszystkoPLOferty WHERE WOf_GIDTyp = {0} AND WOf_GIDNumer = {1}; INSERT INTO CDN.WszystkoPLOferty (WOf_GIDTyp, WOf_GIDNumer, WOf_OfertaId, WOf_Status) VALUES ({2}, {3}, {4}, {5})",
                gidtyp, gidnumer, gidtyp, gidnumer, Convert.ToInt32(oferta.id), oferta.status);
        }

        /// <summary>
        /// Kwota z XL: przecinek albo kropka dziesiętna; pusta to 0.
        /// </summary>
        private static double Kwota(string kwota)
        {
            // The value is parsed with the invariant culture after the comma is replaced, so
            // "12,50" and "12.50" both give 12.5 whatever the machine's culture.
            return string.IsNullOrEmpty(kwota) ? 0 : double.Parse(kwota.Replace(',', '.'), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Wykonuje SQL na bazie XL; {0}, {1}... w tekście to kolejne wartości (każda raz, w kolejności).
        /// </summary>
        private static DataTable Sql(string sql, params object[] wartosci)
        {
            // For Sql("...{0}...{1}", 5, "x"), the text is formatted with the provider's names for
            // @p0 and @p1, then 5 is bound as Int32 and "x" as String.
            string[] nazwy = new string[wartosci.Length];
            for (int i = 0; i < wartosci.Length; i++)
                nazwy[i] = DB.ParamName("@p" + i);
            using (DBText db = new DBText(string.Format(sql, nazwy)))
            {
                for (int i = 0; i < wartosci.Length; i++)
                    db.Parameters.Add(DB.UtworzParametr("@p" + i, wartosci[i] is int ? DbType.Int32 : DbType.String, 0, wartosci[i] ?? "", "", db.Cmd));
                DataTable wynik = new DataTable();
                // Statements that return no rows, such as DELETE or INSERT, give an empty table.
                db.FillDT(wynik);
                return wynik;
            }
        }

        private static string Adres(string adresSrv, string sciezka)
        {
            // Trailing slashes are stripped so exactly one joins the parts: "srv/" with "status"
            // gives "srv/status".
            return adresSrv.TrimEnd('/') + "/" + sciezka;
        }

        /// <summary>
        /// Jedno zapytanie do serwera; true dla odpowiedzi z sukcesem. Treść odpowiedzi wraca w odpowiedz.
        /// </summary>
        private static bool Wyslij(HttpMethod metoda, string adres, string accessToken, object tresc, out string odpowiedz)
        {
            using (HttpRequestMessage zapytanie = new HttpRequestMessage(metoda, adres))
            {
                // With a null or empty token no Authorization header is sent.
                if (!string.IsNullOrEmpty(accessToken))
                    zapytanie.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
                if (tresc != null)
                    zapytanie.Content = new StringContent(JsonConvert.SerializeObject(tresc, ustawieniaJson), Encoding.UTF8, "application/json");
                // The call blocks the calling thread until the reply arrives. A transport failure
                // throws instead of returning false.
                using (HttpResponseMessage wynik = http.SendAsync(zapytanie).GetAwaiter().GetResult())
                {
                    // The body is read for every status, so error bodies reach Blad and Komunikat.
                    odpowiedz = wynik.Content.ReadAsStringAsync().GetAwaiter().GetResult();
                    // True for any 2xx status.
                    return wynik.IsSuccessStatusCode;
                }
            }
        }

        private static JSonMessage Blad(string odpowiedz)
        {
            try
            {
                // A JSON null body yields an empty JSonMessage rather than null, so callers can
                // read .code and .message directly.
                return JsonConvert.DeserializeObject<JSonMessage>(odpowiedz) ?? new JSonMessage();
            }
            catch (JsonException)
            {
                // A body that isn't JSON, such as plain text or an HTML page, becomes the message
                // itself.
                return new JSonMessage { message = odpowiedz };
            }
        }

        private static string Komunikat(string odpowiedz)
        {
            // When the body has no message field, the whole body is returned.
            return Blad(odpowiedz).message ?? odpowiedz;
        }

        private void PokazKomunikat(string komunikat)
        {
            Wywolaj(showMessageClass, showMessageMethod, komunikat);
        }

        /// <summary>
        /// Wywołuje funkcję zwrotną XL pod adresem methodAdress; nieustawiona (0) jest pomijana.
        /// </summary>
        private static void Wywolaj(int classAdress, int methodAdress, string tekst)
        {
            if (methodAdress != 0)
                Marshal.GetDelegateForFunctionPointer<XLCallback>(new IntPtr(methodAdress))(classAdress, tekst);
        }

        #endregion
    }
}
